namespace Quarerio.Common.Shared
{
  using System;
  using System.ComponentModel;
  using System.Windows.Forms;
  using ClientTK16L;

  public class AddVirtualPort : Form
  {
    private IContainer components;
    private Button btnOK;
    private Button btnCancel;
    private GroupBox gbx1;
    private ComboBox cbxPortType;
    private Label label1;
    private NumericUpDown numLineNumber;
    private Label label2;
    private NumericUpDown numTcpPort;
    private Label label3;
    private ErrorProvider errorProvider;

    /// <summary>
    /// A struct: the form edits its own copy, which ShowAddVirtualPort hands back on OK.
    /// </summary>
    private VirtualPortParams _portParams;

    public AddVirtualPort(VirtualPortParams portParams)
    {
      _portParams = portParams;
      InitializeComponent();
      Init();
    }

    /// <summary>
    /// On cancel it returns false. The values accepted become the defaults of the next call.
    /// </summary>
    public static bool ShowAddVirtualPort(out VirtualPortParams portParams)
    {
      portParams = new VirtualPortParams();
      portParams.PortType = Settings.AppParams.AddPortType;
      portParams.LineNumber = Settings.AppParams.AddPortLineNumber;
      portParams.TcpPort = Settings.AppParams.AddPortTcpPort;
      using (var form = new AddVirtualPort(portParams))
      {
        if (form.ShowDialog() != DialogResult.OK)
        {
          return false;
        }
        portParams = form._portParams;
      }
      Settings.AppParams.AddPortType = portParams.PortType;
      Settings.AppParams.AddPortLineNumber = portParams.LineNumber;
      Settings.AppParams.AddPortTcpPort = portParams.TcpPort;
      return true;
    }

    /// <summary>
    /// DialogResult is set only when input is valid, so an invalid entry keeps the dialog open.
    /// </summary>
    private void btnOK_Click(object sender, EventArgs e)
    {
      if (IsCorrect())
      {
        DialogResult = DialogResult.OK;
      }
    }

    /// <summary>
    /// Список значений перечисления показывается текстом их атрибута Settings.
    /// </summary>
    private static void FillEnum(ComboBox comboBox, Type type, object value)
    {
      foreach (object item in Enum.GetValues(type))
      {
        comboBox.Items.Add(item);
      }
      comboBox.FormattingEnabled = true;
      comboBox.Format += delegate(object sender, ListControlConvertEventArgs e)
        {
          string text = SettingsAttribute.EnumToStr(e.ListItem);
          // An enum value with no Settings text keeps its default display.
          if (text != string.Empty)
          {
            e.Value = text;
          }
        };
      comboBox.SelectedItem = value;
    }

    private void Init()
    {
      FillEnum(cbxPortType, typeof(PortType), _portParams.PortType);
      // PortType.None is never offered. If the stored type was None or matches no remaining item,
      // nothing stays selected and the first remaining type is taken.
      cbxPortType.Items.Remove(PortType.None);
      if (cbxPortType.SelectedIndex < 0)
      {
        cbxPortType.SelectedIndex = 0;
      }
      numLineNumber.Value = _portParams.LineNumber;
      numTcpPort.Value = _portParams.TcpPort;
      // This is attached after the values are set, so SetEnabled is called once by hand below.
      cbxPortType.SelectedIndexChanged += delegate { SetEnabled(); };
      SetEnabled();
    }

    /// <summary>
    /// Only the serial lines have a line number.
    /// </summary>
    private bool IsSerial
    {
      get { return Equals(cbxPortType.SelectedItem, PortType.RS485) || Equals(cbxPortType.SelectedItem, PortType.RS232); }
    }

    private void SetEnabled()
    {
      numLineNumber.Enabled = IsSerial;
    }

    private bool IsCorrect()
    {
      string lineMessage = string.Empty;
      // Zero means no line was entered. For non-serial types the line number is not checked, and
      // whatever the disabled field holds is stored.
      if (IsSerial && numLineNumber.Value == 0)
      {
        lineMessage = "Введите номер линии";
      }
      // An empty message clears the mark from an earlier attempt, so both fields are checked again
      // on every press.
      errorProvider.SetError(numLineNumber, lineMessage);

      string portMessage = string.Empty;
      if (numTcpPort.Value == 0)
      {
        portMessage = "Введите локальный TCP порт";
      }
      errorProvider.SetError(numTcpPort, portMessage);

      if (lineMessage != string.Empty || portMessage != string.Empty)
      {
        return false;
      }
      // This is reached only when both checks pass, so a rejected attempt leaves the copy
      // unchanged.
      _portParams.PortType = (PortType) cbxPortType.SelectedItem;
      // The casts cannot overflow: the controls' Maximum values, 255 and 65535, are the byte and
      // ushort limits.
      _portParams.LineNumber = (byte) numLineNumber.Value;
      _portParams.TcpPort = (ushort) numTcpPort.Value;
      return true;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.btnOK = new System.Windows.Forms.Button();
      this.btnCancel = new System.Windows.Forms.Button();
      this.cbxPortType = new System.Windows.Forms.ComboBox();
      this.label1 = new System.Windows.Forms.Label();
      this.numLineNumber = new System.Windows.Forms.NumericUpDown();
      this.label2 = new System.Windows.Forms.Label();
      this.numTcpPort = new System.Windows.Forms.NumericUpDown();
      this.label3 = new System.Windows.Forms.Label();
      this.gbx1 = new System.Windows.Forms.GroupBox();
      this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
      this.gbx1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.numLineNumber)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.numTcpPort)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(17, 24);
      this.label1.Name = "label1";
      this.label1.Text = "Тип порта";
      // 
      // cbxPortType
      // 
      this.cbxPortType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbxPortType.Location = new System.Drawing.Point(20, 40);
      this.cbxPortType.Name = "cbxPortType";
      this.cbxPortType.Size = new System.Drawing.Size(220, 20);
      this.cbxPortType.TabIndex = 0;
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(17, 68);
      this.label2.Name = "label2";
      this.label2.Text = "Номер линии";
      // 
      // numLineNumber
      // 
      this.numLineNumber.Maximum = new decimal(new int[] {255, 0, 0, 0});
      this.numLineNumber.Location = new System.Drawing.Point(20, 84);
      this.numLineNumber.Name = "numLineNumber";
      this.numLineNumber.Size = new System.Drawing.Size(220, 20);
      this.numLineNumber.TabIndex = 1;
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(17, 112);
      this.label3.Name = "label3";
      this.label3.Text = "Локальный TCP порт";
      // 
      // numTcpPort
      // 
      this.numTcpPort.Maximum = new decimal(new int[] {65535, 0, 0, 0});
      this.numTcpPort.Location = new System.Drawing.Point(20, 128);
      this.numTcpPort.Name = "numTcpPort";
      this.numTcpPort.Size = new System.Drawing.Size(220, 20);
      this.numTcpPort.TabIndex = 2;
      // 
      // gbx1
      // 
      this.gbx1.Controls.Add(this.label1);
      this.gbx1.Controls.Add(this.cbxPortType);
      this.gbx1.Controls.Add(this.label2);
      this.gbx1.Controls.Add(this.numLineNumber);
      this.gbx1.Controls.Add(this.label3);
      this.gbx1.Controls.Add(this.numTcpPort);
      this.gbx1.Location = new System.Drawing.Point(12, 12);
      this.gbx1.Name = "gbx1";
      this.gbx1.Size = new System.Drawing.Size(260, 162);
      this.gbx1.TabStop = false;
      this.gbx1.Text = "Порт";
      // 
      // btnOK
      // 
      this.btnOK.Location = new System.Drawing.Point(110, 186);
      this.btnOK.Name = "btnOK";
      this.btnOK.Size = new System.Drawing.Size(75, 23);
      this.btnOK.TabIndex = 3;
      this.btnOK.Text = "ОК";
      this.btnOK.UseVisualStyleBackColor = true;
      this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
      // 
      // btnCancel
      // 
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnCancel.Location = new System.Drawing.Point(197, 186);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(75, 23);
      this.btnCancel.TabIndex = 4;
      this.btnCancel.Text = "Отмена";
      this.btnCancel.UseVisualStyleBackColor = true;
      // 
      // errorProvider
      // 
      this.errorProvider.ContainerControl = this;
      // 
      // AddVirtualPort
      // 
      this.AcceptButton = this.btnOK;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.btnCancel;
      this.ClientSize = new System.Drawing.Size(284, 222);
      this.Controls.Add(this.gbx1);
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.btnOK);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "AddVirtualPort";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Добавить виртуальный порт";
      this.gbx1.ResumeLayout(false);
      this.gbx1.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.numLineNumber)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.numTcpPort)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
      this.ResumeLayout(false);

    }
  }
}
