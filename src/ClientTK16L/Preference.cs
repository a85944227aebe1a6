namespace ClientTK16L
{
  using System;
  using System.ComponentModel;
  using System.Windows.Forms;
  using System.IO.Ports;
  using Quarerio.Common.Shared;

  public class Preference : Form
  {
    private IContainer components;
    private Button btnOK;
    private Button btnCancel;
    private GroupBox gbx1;
    private ComboBox cbxUserType;
    private Label label1;
    private TextBox tbxPassword;
    private Label label2;
    private GroupBox gbx2;
    private ComboBox cbxMeasureActiveEnergy;
    private Label label3;
    private ComboBox cbxMeasureReactiveEnergy;
    private Label label4;
    private GroupBox gbx3;
    private ComboBox cbxModemPort;
    private Label label5;
    private ComboBox cbxModemSpeed;
    private Label label6;
    private GroupBox gbx4;
    private CheckBox chbxTrace;
    private ComboBox cbxTraceLevel;
    private Label label7;
    private ErrorProvider errorProvider;

    public Preference()
    {
      InitializeComponent();
      Init();
    }

    /// <summary>
    /// On cancel it returns false and nothing changes. On OK the configuration is marked for
    /// saving and the trace level applies at once.
    /// </summary>
    public static bool ShowPreference()
    {
      using (var form = new Preference())
      {
        if (form.ShowDialog() != DialogResult.OK)
        {
          return false;
        }
      }
      // IsCorrect already wrote Config and Settings before OK closed the dialog. Only the trace
      // level still has to be applied and saving enabled here.
      BelrilixDiagnose.TraceLevel = Settings.AppParams.TraceLevel;
      Config.SaveEnabled = true;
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
          // An empty attribute text leaves the default enum name displayed.
          if (text != string.Empty)
          {
            e.Value = text;
          }
        };
      comboBox.SelectedItem = value;
    }

    private void Init()
    {
      FillEnum(cbxUserType, typeof(UserType), Config.Params.UserType);
      // None cannot be chosen. If the stored type is None, no valid item stays selected, and
      // IsCorrect asks for a type.
      cbxUserType.Items.Remove(UserType.None);
      tbxPassword.Text = Config.Params.Password;
      FillEnum(cbxMeasureActiveEnergy, typeof(MeasureActiveEnergy), Config.Params.MeasureActiveEnergy);
      FillEnum(cbxMeasureReactiveEnergy, typeof(MeasureReactiveEnergy), Config.Params.MeasureReactiveEnergy);
      cbxModemPort.Items.AddRange(SerialPort.GetPortNames());
      // The port box is editable, so a stored port stays shown even when GetPortNames does not
      // list it.
      cbxModemPort.Text = Config.Params.ModemPort;
      cbxModemSpeed.Items.AddRange(new object[] {"9600", "19200", "38400", "57600", "115200"});
      // The listed speeds are only suggestions. IsCorrect accepts any positive whole number typed
      // here.
      cbxModemSpeed.Text = Config.Params.ModemSpeed.ToString();
      chbxTrace.Checked = Settings.AppParams.Trace;
      FillEnum(cbxTraceLevel, typeof(TraceLevel), Settings.AppParams.TraceLevel);
    }

    /// <summary>
    /// A user type must be chosen, and the modem speed is a whole number of bauds.
    /// </summary>
    private bool IsCorrect()
    {
      string userMessage = string.Empty;
      if (cbxUserType.SelectedItem == null)
      {
        userMessage = "Выберите тип пользователя";
      }
      // An empty message clears an earlier error mark. Both checks run on every OK so that each
      // mark reflects the current input.
      errorProvider.SetError(cbxUserType, userMessage);

      string speedMessage = string.Empty;
      int speed;
      // Surrounding spaces are ignored, so " 9600 " gives 9600. Zero and negative values are
      // rejected.
      if (!int.TryParse(cbxModemSpeed.Text.Trim(), out speed) || speed <= 0)
      {
        speedMessage = "Введите скорость модема, бод";
      }
      errorProvider.SetError(cbxModemSpeed, speedMessage);

      // Nothing is written until both checks pass, so a rejected OK leaves the configuration
      // untouched.
      if (userMessage != string.Empty || speedMessage != string.Empty)
      {
        return false;
      }
      Config.Params.UserType = (UserType) cbxUserType.SelectedItem;
      Config.Params.Password = tbxPassword.Text;
      // With no selection the previous value is kept, and no null is unboxed.
      if (cbxMeasureActiveEnergy.SelectedItem != null)
      {
        Config.Params.MeasureActiveEnergy = (MeasureActiveEnergy) cbxMeasureActiveEnergy.SelectedItem;
      }
      if (cbxMeasureReactiveEnergy.SelectedItem != null)
      {
        Config.Params.MeasureReactiveEnergy = (MeasureReactiveEnergy) cbxMeasureReactiveEnergy.SelectedItem;
      }
      Config.Params.ModemPort = cbxModemPort.Text.Trim();
      Config.Params.ModemSpeed = speed;
      Settings.AppParams.Trace = chbxTrace.Checked;
      if (cbxTraceLevel.SelectedItem != null)
      {
        Settings.AppParams.TraceLevel = (TraceLevel) cbxTraceLevel.SelectedItem;
      }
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
      this.cbxUserType = new System.Windows.Forms.ComboBox();
      this.label1 = new System.Windows.Forms.Label();
      this.tbxPassword = new System.Windows.Forms.TextBox();
      this.label2 = new System.Windows.Forms.Label();
      this.gbx1 = new System.Windows.Forms.GroupBox();
      this.cbxMeasureActiveEnergy = new System.Windows.Forms.ComboBox();
      this.label3 = new System.Windows.Forms.Label();
      this.cbxMeasureReactiveEnergy = new System.Windows.Forms.ComboBox();
      this.label4 = new System.Windows.Forms.Label();
      this.gbx2 = new System.Windows.Forms.GroupBox();
      this.cbxModemPort = new System.Windows.Forms.ComboBox();
      this.label5 = new System.Windows.Forms.Label();
      this.cbxModemSpeed = new System.Windows.Forms.ComboBox();
      this.label6 = new System.Windows.Forms.Label();
      this.gbx3 = new System.Windows.Forms.GroupBox();
      this.chbxTrace = new System.Windows.Forms.CheckBox();
      this.cbxTraceLevel = new System.Windows.Forms.ComboBox();
      this.label7 = new System.Windows.Forms.Label();
      this.gbx4 = new System.Windows.Forms.GroupBox();
      this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
      this.gbx4.SuspendLayout();
      this.gbx3.SuspendLayout();
      this.gbx2.SuspendLayout();
      this.gbx1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(17, 24);
      this.label1.Name = "label1";
      this.label1.Text = "Тип пользователя";
      // 
      // cbxUserType
      // 
      this.cbxUserType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbxUserType.Location = new System.Drawing.Point(20, 40);
      this.cbxUserType.Name = "cbxUserType";
      this.cbxUserType.Size = new System.Drawing.Size(220, 20);
      this.cbxUserType.TabIndex = 0;
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(17, 68);
      this.label2.Name = "label2";
      this.label2.Text = "Пароль";
      // 
      // tbxPassword
      // 
      this.tbxPassword.UseSystemPasswordChar = true;
      this.tbxPassword.Location = new System.Drawing.Point(20, 84);
      this.tbxPassword.Name = "tbxPassword";
      this.tbxPassword.Size = new System.Drawing.Size(220, 20);
      this.tbxPassword.TabIndex = 1;
      // 
      // gbx1
      // 
      this.gbx1.Controls.Add(this.label1);
      this.gbx1.Controls.Add(this.cbxUserType);
      this.gbx1.Controls.Add(this.label2);
      this.gbx1.Controls.Add(this.tbxPassword);
      this.gbx1.Location = new System.Drawing.Point(12, 12);
      this.gbx1.Name = "gbx1";
      this.gbx1.Size = new System.Drawing.Size(260, 118);
      this.gbx1.TabStop = false;
      this.gbx1.Text = "Пользователь";
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(17, 24);
      this.label3.Name = "label3";
      this.label3.Text = "Активная энергия";
      // 
      // cbxMeasureActiveEnergy
      // 
      this.cbxMeasureActiveEnergy.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbxMeasureActiveEnergy.Location = new System.Drawing.Point(20, 40);
      this.cbxMeasureActiveEnergy.Name = "cbxMeasureActiveEnergy";
      this.cbxMeasureActiveEnergy.Size = new System.Drawing.Size(220, 20);
      this.cbxMeasureActiveEnergy.TabIndex = 2;
      // 
      // label4
      // 
      this.label4.AutoSize = true;
      this.label4.Location = new System.Drawing.Point(17, 68);
      this.label4.Name = "label4";
      this.label4.Text = "Реактивная энергия";
      // 
      // cbxMeasureReactiveEnergy
      // 
      this.cbxMeasureReactiveEnergy.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbxMeasureReactiveEnergy.Location = new System.Drawing.Point(20, 84);
      this.cbxMeasureReactiveEnergy.Name = "cbxMeasureReactiveEnergy";
      this.cbxMeasureReactiveEnergy.Size = new System.Drawing.Size(220, 20);
      this.cbxMeasureReactiveEnergy.TabIndex = 3;
      // 
      // gbx2
      // 
      this.gbx2.Controls.Add(this.label3);
      this.gbx2.Controls.Add(this.cbxMeasureActiveEnergy);
      this.gbx2.Controls.Add(this.label4);
      this.gbx2.Controls.Add(this.cbxMeasureReactiveEnergy);
      this.gbx2.Location = new System.Drawing.Point(12, 138);
      this.gbx2.Name = "gbx2";
      this.gbx2.Size = new System.Drawing.Size(260, 118);
      this.gbx2.TabStop = false;
      this.gbx2.Text = "Единицы измерения";
      // 
      // label5
      // 
      this.label5.AutoSize = true;
      this.label5.Location = new System.Drawing.Point(17, 24);
      this.label5.Name = "label5";
      this.label5.Text = "COM порт";
      // 
      // cbxModemPort
      // 
      this.cbxModemPort.Location = new System.Drawing.Point(20, 40);
      this.cbxModemPort.Name = "cbxModemPort";
      this.cbxModemPort.Size = new System.Drawing.Size(220, 20);
      this.cbxModemPort.TabIndex = 4;
      // 
      // label6
      // 
      this.label6.AutoSize = true;
      this.label6.Location = new System.Drawing.Point(17, 68);
      this.label6.Name = "label6";
      this.label6.Text = "Скорость, бод";
      // 
      // cbxModemSpeed
      // 
      this.cbxModemSpeed.Location = new System.Drawing.Point(20, 84);
      this.cbxModemSpeed.Name = "cbxModemSpeed";
      this.cbxModemSpeed.Size = new System.Drawing.Size(220, 20);
      this.cbxModemSpeed.TabIndex = 5;
      // 
      // gbx3
      // 
      this.gbx3.Controls.Add(this.label5);
      this.gbx3.Controls.Add(this.cbxModemPort);
      this.gbx3.Controls.Add(this.label6);
      this.gbx3.Controls.Add(this.cbxModemSpeed);
      this.gbx3.Location = new System.Drawing.Point(12, 264);
      this.gbx3.Name = "gbx3";
      this.gbx3.Size = new System.Drawing.Size(260, 118);
      this.gbx3.TabStop = false;
      this.gbx3.Text = "GSM модем";
      // 
      // chbxTrace
      // 
      this.chbxTrace.AutoSize = true;
      this.chbxTrace.Text = "Вести журнал трассировки";
      this.chbxTrace.UseVisualStyleBackColor = true;
      this.chbxTrace.Location = new System.Drawing.Point(20, 24);
      this.chbxTrace.Name = "chbxTrace";
      this.chbxTrace.TabIndex = 6;
      // 
      // label7
      // 
      this.label7.AutoSize = true;
      this.label7.Location = new System.Drawing.Point(17, 50);
      this.label7.Name = "label7";
      this.label7.Text = "Уровень трассировки";
      // 
      // cbxTraceLevel
      // 
      this.cbxTraceLevel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbxTraceLevel.Location = new System.Drawing.Point(20, 66);
      this.cbxTraceLevel.Name = "cbxTraceLevel";
      this.cbxTraceLevel.Size = new System.Drawing.Size(220, 20);
      this.cbxTraceLevel.TabIndex = 7;
      // 
      // gbx4
      // 
      this.gbx4.Controls.Add(this.chbxTrace);
      this.gbx4.Controls.Add(this.label7);
      this.gbx4.Controls.Add(this.cbxTraceLevel);
      this.gbx4.Location = new System.Drawing.Point(12, 390);
      this.gbx4.Name = "gbx4";
      this.gbx4.Size = new System.Drawing.Size(260, 100);
      this.gbx4.TabStop = false;
      this.gbx4.Text = "Трассировка";
      // 
      // btnOK
      // 
      this.btnOK.Location = new System.Drawing.Point(110, 502);
      this.btnOK.Name = "btnOK";
      this.btnOK.Size = new System.Drawing.Size(75, 23);
      this.btnOK.TabIndex = 8;
      this.btnOK.Text = "ОК";
      this.btnOK.UseVisualStyleBackColor = true;
      this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
      // 
      // btnCancel
      // 
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnCancel.Location = new System.Drawing.Point(197, 502);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(75, 23);
      this.btnCancel.TabIndex = 9;
      this.btnCancel.Text = "Отмена";
      this.btnCancel.UseVisualStyleBackColor = true;
      // 
      // errorProvider
      // 
      this.errorProvider.ContainerControl = this;
      // 
      // Preference
      // 
      this.AcceptButton = this.btnOK;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.btnCancel;
      this.ClientSize = new System.Drawing.Size(284, 538);
      this.Controls.Add(this.gbx1);
      this.Controls.Add(this.gbx2);
      this.Controls.Add(this.gbx3);
      this.Controls.Add(this.gbx4);
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.btnOK);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "Preference";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Настройки";
      this.gbx4.ResumeLayout(false);
      this.gbx4.PerformLayout();
      this.gbx3.ResumeLayout(false);
      this.gbx3.PerformLayout();
      this.gbx2.ResumeLayout(false);
      this.gbx2.PerformLayout();
      this.gbx1.ResumeLayout(false);
      this.gbx1.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
      this.ResumeLayout(false);

    }
  }
}
