namespace ClientTK16L.Modules.Energy
{
  using System;
  using System.ComponentModel;
  using System.Windows.Forms;
  using Quarerio.Common.Shared;
  using Quarerio.Energy.Common;

  public class AddMeter : Form
  {
    private IContainer components;
    private Button btnOK;
    private Button btnCancel;
    private GroupBox gbx1;
    private ComboBox cbxMeterType;
    private Label label1;
    private TextBox tbxSerialNumber;
    private Label label2;
    private TextBox tbxLinkNumber;
    private Label label3;
    private TextBox tbxPassword;
    private Label label4;
    private TextBox tbxPhoneNumber;
    private Label label5;
    private ErrorProvider errorProvider;

    private readonly MeterEnergyParams _meterParams;

    public AddMeter(MeterEnergyParams meterParams)
    {
      // Stored before Init runs, because Init reads it to fill the controls.
      _meterParams = meterParams;
      InitializeComponent();
      Init();
    }

    /// <summary>
    /// On cancel it returns false.
    /// </summary>
    public static bool ShowAddMeter(out MeterEnergyParams meterParams)
    {
      // The caller gets this object even on cancel; its fields are overwritten only after
      // validation passes.
      meterParams = new MeterEnergyParams();
      using (var form = new AddMeter(meterParams))
      {
        // The params object outlives the form; only the form is disposed here.
        return form.ShowDialog() == DialogResult.OK;
      }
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
          // An empty text means the value has no Settings text, and the default display is left in
          // place.
          string text = SettingsAttribute.EnumToStr(e.ListItem);
          if (text != string.Empty)
          {
            e.Value = text;
          }
        };
      // If the value is not among the items, nothing is selected, and Init falls back to the first
      // entry.
      comboBox.SelectedItem = value;
    }

    private void Init()
    {
      FillEnum(cbxMeterType, typeof(enum_Energy_Meter_Type), _meterParams.MeterType);
      // Picks the first meter type when the stored value matched none of the enum values.
      if (cbxMeterType.SelectedIndex < 0 && cbxMeterType.Items.Count > 0)
      {
        cbxMeterType.SelectedIndex = 0;
      }
      tbxSerialNumber.Text = _meterParams.SerialNumber;
      tbxLinkNumber.Text = _meterParams.LinkNumber;
      tbxPassword.Text = _meterParams.Password;
      tbxPhoneNumber.Text = _meterParams.PhoneNumber;
    }

    /// <summary>
    /// The serial number names the meter in the tree; a phone number holds only digits and a
    /// leading '+'.
    /// </summary>
    private bool IsCorrect()
    {
      string serialMessage = string.Empty;
      if (tbxSerialNumber.Text.Trim() == string.Empty)
      {
        serialMessage = "Введите заводской номер счетчика";
      }
      // An empty message clears an error left by an earlier attempt.
      errorProvider.SetError(tbxSerialNumber, serialMessage);

      string phoneMessage = string.Empty;
      string phone = tbxPhoneNumber.Text.Trim();
      // Only index 0 may hold '+': "+123" passes, "12+3" fails. An empty number, or a lone "+",
      // passes.
      for (int i = 0; i < phone.Length; i++)
      {
        if (!char.IsDigit(phone[i]) && !(i == 0 && phone[i] == '+'))
        {
          phoneMessage = "Номер телефона - цифры, в начале может стоять +";
          break;
        }
      }
      errorProvider.SetError(tbxPhoneNumber, phoneMessage);

      // Both fields are checked before returning, so both errors show at once; nothing is written
      // to the params until both pass.
      if (serialMessage != string.Empty || phoneMessage != string.Empty)
      {
        return false;
      }
      if (cbxMeterType.SelectedItem != null)
      {
        _meterParams.MeterType = (enum_Energy_Meter_Type) cbxMeterType.SelectedItem;
      }
      _meterParams.SerialNumber = tbxSerialNumber.Text.Trim();
      _meterParams.LinkNumber = tbxLinkNumber.Text.Trim();
      // The password is stored as typed, so leading and trailing spaces stay part of it.
      _meterParams.Password = tbxPassword.Text;
      // The trimmed value that passed the check is what gets stored.
      _meterParams.PhoneNumber = phone;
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
      this.cbxMeterType = new System.Windows.Forms.ComboBox();
      this.label1 = new System.Windows.Forms.Label();
      this.tbxSerialNumber = new System.Windows.Forms.TextBox();
      this.label2 = new System.Windows.Forms.Label();
      this.tbxLinkNumber = new System.Windows.Forms.TextBox();
      this.label3 = new System.Windows.Forms.Label();
      this.tbxPassword = new System.Windows.Forms.TextBox();
      this.label4 = new System.Windows.Forms.Label();
      this.tbxPhoneNumber = new System.Windows.Forms.TextBox();
      this.label5 = new System.Windows.Forms.Label();
      this.gbx1 = new System.Windows.Forms.GroupBox();
      this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
      this.gbx1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(17, 24);
      this.label1.Name = "label1";
      this.label1.Text = "Тип счетчика";
      // 
      // cbxMeterType
      // 
      this.cbxMeterType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbxMeterType.Location = new System.Drawing.Point(20, 40);
      this.cbxMeterType.Name = "cbxMeterType";
      this.cbxMeterType.Size = new System.Drawing.Size(220, 20);
      this.cbxMeterType.TabIndex = 0;
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(17, 68);
      this.label2.Name = "label2";
      this.label2.Text = "Заводской номер";
      // 
      // tbxSerialNumber
      // 
      this.tbxSerialNumber.Location = new System.Drawing.Point(20, 84);
      this.tbxSerialNumber.Name = "tbxSerialNumber";
      this.tbxSerialNumber.Size = new System.Drawing.Size(220, 20);
      this.tbxSerialNumber.TabIndex = 1;
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(17, 112);
      this.label3.Name = "label3";
      this.label3.Text = "Сетевой адрес";
      // 
      // tbxLinkNumber
      // 
      this.tbxLinkNumber.Location = new System.Drawing.Point(20, 128);
      this.tbxLinkNumber.Name = "tbxLinkNumber";
      this.tbxLinkNumber.Size = new System.Drawing.Size(220, 20);
      this.tbxLinkNumber.TabIndex = 2;
      // 
      // label4
      // 
      this.label4.AutoSize = true;
      this.label4.Location = new System.Drawing.Point(17, 156);
      this.label4.Name = "label4";
      this.label4.Text = "Пароль";
      // 
      // tbxPassword
      // 
      this.tbxPassword.UseSystemPasswordChar = true;
      this.tbxPassword.Location = new System.Drawing.Point(20, 172);
      this.tbxPassword.Name = "tbxPassword";
      this.tbxPassword.Size = new System.Drawing.Size(220, 20);
      this.tbxPassword.TabIndex = 3;
      // 
      // label5
      // 
      this.label5.AutoSize = true;
      this.label5.Location = new System.Drawing.Point(17, 200);
      this.label5.Name = "label5";
      this.label5.Text = "Номер телефона";
      // 
      // tbxPhoneNumber
      // 
      this.tbxPhoneNumber.Location = new System.Drawing.Point(20, 216);
      this.tbxPhoneNumber.Name = "tbxPhoneNumber";
      this.tbxPhoneNumber.Size = new System.Drawing.Size(220, 20);
      this.tbxPhoneNumber.TabIndex = 4;
      // 
      // gbx1
      // 
      this.gbx1.Controls.Add(this.label1);
      this.gbx1.Controls.Add(this.cbxMeterType);
      this.gbx1.Controls.Add(this.label2);
      this.gbx1.Controls.Add(this.tbxSerialNumber);
      this.gbx1.Controls.Add(this.label3);
      this.gbx1.Controls.Add(this.tbxLinkNumber);
      this.gbx1.Controls.Add(this.label4);
      this.gbx1.Controls.Add(this.tbxPassword);
      this.gbx1.Controls.Add(this.label5);
      this.gbx1.Controls.Add(this.tbxPhoneNumber);
      this.gbx1.Location = new System.Drawing.Point(12, 12);
      this.gbx1.Name = "gbx1";
      this.gbx1.Size = new System.Drawing.Size(260, 250);
      this.gbx1.TabStop = false;
      this.gbx1.Text = "Счетчик";
      // 
      // btnOK
      // 
      this.btnOK.Location = new System.Drawing.Point(110, 274);
      this.btnOK.Name = "btnOK";
      this.btnOK.Size = new System.Drawing.Size(75, 23);
      this.btnOK.TabIndex = 5;
      this.btnOK.Text = "ОК";
      this.btnOK.UseVisualStyleBackColor = true;
      this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
      // 
      // btnCancel
      // 
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnCancel.Location = new System.Drawing.Point(197, 274);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(75, 23);
      this.btnCancel.TabIndex = 6;
      this.btnCancel.Text = "Отмена";
      this.btnCancel.UseVisualStyleBackColor = true;
      // 
      // errorProvider
      // 
      this.errorProvider.ContainerControl = this;
      // 
      // AddMeter
      // 
      this.AcceptButton = this.btnOK;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.btnCancel;
      this.ClientSize = new System.Drawing.Size(284, 310);
      this.Controls.Add(this.gbx1);
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.btnOK);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "AddMeter";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Добавить счетчик";
      this.gbx1.ResumeLayout(false);
      this.gbx1.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
      this.ResumeLayout(false);

    }
  }
}
