namespace ClientTK16L
{
  using System;
  using System.ComponentModel;
  using System.Windows.Forms;
  using System.IO.Ports;
  using System.Net;
  using Radiokanal.Client;
  using static Quarerio.TK_16L.RK.RK_Modem_Support;
  using Quarerio.Common.Shared;

  public class AddRadioModem : Form
  {
    private IContainer components;
    private Button btnOK;
    private Button btnCancel;
    private GroupBox gbx1;
    private ComboBox cbxModemType;
    private Label label1;
    private TextBox tbxIPAddress;
    private Label label2;
    private NumericUpDown numTcpPort;
    private Label label3;
    private ComboBox cbxPortName;
    private Label label4;
    private ComboBox cbxBaudRate;
    private Label label5;
    private GroupBox gbx2;
    private NumericUpDown numNetNumber;
    private Label label6;
    private NumericUpDown numAnswerTimeout;
    private Label label7;
    private ErrorProvider errorProvider;

    private readonly RadioModemParams _modemParams;

    public AddRadioModem(RadioModemParams modemParams)
    {
      _modemParams = modemParams;
      InitializeComponent();
      Init();
    }

    /// <summary>
    /// On cancel it returns false.
    /// </summary>
    public static bool ShowAddModem(out RadioModemParams modemParams)
    {
      // Filled in place by IsCorrect; on cancel the caller gets the defaults.
      modemParams = new RadioModemParams();
      using (var form = new AddRadioModem(modemParams))
      {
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
    /// IP адрес в виде четырех чисел через точку, например 127.0.0.1
    /// </summary>
    private static bool IsIPAddress(string text)
    {
      IPAddress address;
      return text.Split('.').Length == 4 && IPAddress.TryParse(text, out address);
    }

    private void Init()
    {
      cbxModemType.Items.Add(eRK_Modem_Type.IP);
      cbxModemType.Items.Add(eRK_Modem_Type.RS232);
      // A type not in the list leaves SelectedIndex at -1, so the first item, IP, is taken.
      cbxModemType.SelectedItem = _modemParams.ModemType;
      if (cbxModemType.SelectedIndex < 0)
      {
        cbxModemType.SelectedIndex = 0;
      }
      tbxIPAddress.Text = _modemParams.IpAddress;
      numTcpPort.Value = _modemParams.TcpPort;
      cbxPortName.Items.AddRange(SerialPort.GetPortNames());
      // The port box is editable, so a stored name shows even when that port is absent now.
      cbxPortName.Text = _modemParams.PortName;
      foreach (object item in Enum.GetValues(typeof(ModemBaudRate)))
      {
        cbxBaudRate.Items.Add(item);
      }
      // A rate not among the enum values leaves nothing selected; IsCorrect then keeps the stored
      // rate.
      cbxBaudRate.SelectedItem = _modemParams.BaudRate;
      numNetNumber.Value = _modemParams.NetNumber;
      // This timeout is shown in milliseconds, up to 600000, not converted to seconds.
      numAnswerTimeout.Value = _modemParams.AnswerTimeout;
      // Attached after the initial values are set; the call below covers the initial state.
      cbxModemType.SelectedIndexChanged += delegate { SetEnabled(); };
      SetEnabled();
    }

    private bool IsIP
    {
      // SelectedItem is a boxed object, so Equals compares values where == would compare
      // references.
      get { return Equals(cbxModemType.SelectedItem, eRK_Modem_Type.IP); }
    }

    private void SetEnabled()
    {
      tbxIPAddress.Enabled = numTcpPort.Enabled = IsIP;
      cbxPortName.Enabled = cbxBaudRate.Enabled = !IsIP;
    }

    /// <summary>
    /// A modem on the network needs its IP address and port, one on a serial line its COM port.
    /// </summary>
    private bool IsCorrect()
    {
      string ipMessage = string.Empty;
      string portMessage = string.Empty;
      if (IsIP)
      {
        if (!IsIPAddress(tbxIPAddress.Text.Trim()))
        {
          ipMessage = "Введите IP адрес радиомодема";
        }
        else if (numTcpPort.Value == 0)
        {
          portMessage = "Введите TCP порт радиомодема";
        }
      }
      else if (cbxPortName.Text.Trim() == string.Empty)
      {
        portMessage = "Выберите COM порт радиомодема";
      }
      errorProvider.SetError(tbxIPAddress, ipMessage);
      errorProvider.SetError(IsIP ? (Control) numTcpPort : cbxPortName, portMessage);
      if (ipMessage != string.Empty || portMessage != string.Empty)
      {
        return false;
      }
      // Fields of both connection kinds are stored whatever the type, so the inactive ones are
      // kept as entered.
      _modemParams.ModemType = (eRK_Modem_Type) cbxModemType.SelectedItem;
      _modemParams.IpAddress = tbxIPAddress.Text.Trim();
      _modemParams.TcpPort = (int) numTcpPort.Value;
      _modemParams.PortName = cbxPortName.Text.Trim();
      if (cbxBaudRate.SelectedItem != null)
      {
        _modemParams.BaudRate = (ModemBaudRate) cbxBaudRate.SelectedItem;
      }
      _modemParams.NetNumber = (byte) numNetNumber.Value;
      _modemParams.AnswerTimeout = (int) numAnswerTimeout.Value;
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
      this.cbxModemType = new System.Windows.Forms.ComboBox();
      this.label1 = new System.Windows.Forms.Label();
      this.tbxIPAddress = new System.Windows.Forms.TextBox();
      this.label2 = new System.Windows.Forms.Label();
      this.numTcpPort = new System.Windows.Forms.NumericUpDown();
      this.label3 = new System.Windows.Forms.Label();
      this.cbxPortName = new System.Windows.Forms.ComboBox();
      this.label4 = new System.Windows.Forms.Label();
      this.cbxBaudRate = new System.Windows.Forms.ComboBox();
      this.label5 = new System.Windows.Forms.Label();
      this.gbx1 = new System.Windows.Forms.GroupBox();
      this.numNetNumber = new System.Windows.Forms.NumericUpDown();
      this.label6 = new System.Windows.Forms.Label();
      this.numAnswerTimeout = new System.Windows.Forms.NumericUpDown();
      this.label7 = new System.Windows.Forms.Label();
      this.gbx2 = new System.Windows.Forms.GroupBox();
      this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
      this.gbx2.SuspendLayout();
      this.gbx1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.numTcpPort)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.numNetNumber)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.numAnswerTimeout)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(17, 24);
      this.label1.Name = "label1";
      this.label1.Text = "Тип подключения";
      // 
      // cbxModemType
      // 
      this.cbxModemType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbxModemType.Location = new System.Drawing.Point(20, 40);
      this.cbxModemType.Name = "cbxModemType";
      this.cbxModemType.Size = new System.Drawing.Size(220, 20);
      this.cbxModemType.TabIndex = 0;
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(17, 68);
      this.label2.Name = "label2";
      this.label2.Text = "IP адрес";
      // 
      // tbxIPAddress
      // 
      this.tbxIPAddress.Location = new System.Drawing.Point(20, 84);
      this.tbxIPAddress.Name = "tbxIPAddress";
      this.tbxIPAddress.Size = new System.Drawing.Size(220, 20);
      this.tbxIPAddress.TabIndex = 1;
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(17, 112);
      this.label3.Name = "label3";
      this.label3.Text = "TCP порт";
      // 
      // numTcpPort
      // 
      this.numTcpPort.Maximum = new decimal(new int[] {65535, 0, 0, 0});
      this.numTcpPort.Location = new System.Drawing.Point(20, 128);
      this.numTcpPort.Name = "numTcpPort";
      this.numTcpPort.Size = new System.Drawing.Size(220, 20);
      this.numTcpPort.TabIndex = 2;
      // 
      // label4
      // 
      this.label4.AutoSize = true;
      this.label4.Location = new System.Drawing.Point(17, 156);
      this.label4.Name = "label4";
      this.label4.Text = "COM порт";
      // 
      // cbxPortName
      // 
      this.cbxPortName.Location = new System.Drawing.Point(20, 172);
      this.cbxPortName.Name = "cbxPortName";
      this.cbxPortName.Size = new System.Drawing.Size(220, 20);
      this.cbxPortName.TabIndex = 3;
      // 
      // label5
      // 
      this.label5.AutoSize = true;
      this.label5.Location = new System.Drawing.Point(17, 200);
      this.label5.Name = "label5";
      this.label5.Text = "Скорость";
      // 
      // cbxBaudRate
      // 
      this.cbxBaudRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbxBaudRate.Location = new System.Drawing.Point(20, 216);
      this.cbxBaudRate.Name = "cbxBaudRate";
      this.cbxBaudRate.Size = new System.Drawing.Size(220, 20);
      this.cbxBaudRate.TabIndex = 4;
      // 
      // gbx1
      // 
      this.gbx1.Controls.Add(this.label1);
      this.gbx1.Controls.Add(this.cbxModemType);
      this.gbx1.Controls.Add(this.label2);
      this.gbx1.Controls.Add(this.tbxIPAddress);
      this.gbx1.Controls.Add(this.label3);
      this.gbx1.Controls.Add(this.numTcpPort);
      this.gbx1.Controls.Add(this.label4);
      this.gbx1.Controls.Add(this.cbxPortName);
      this.gbx1.Controls.Add(this.label5);
      this.gbx1.Controls.Add(this.cbxBaudRate);
      this.gbx1.Location = new System.Drawing.Point(12, 12);
      this.gbx1.Name = "gbx1";
      this.gbx1.Size = new System.Drawing.Size(260, 250);
      this.gbx1.TabStop = false;
      this.gbx1.Text = "Подключение";
      // 
      // label6
      // 
      this.label6.AutoSize = true;
      this.label6.Location = new System.Drawing.Point(17, 24);
      this.label6.Name = "label6";
      this.label6.Text = "Номер сети";
      // 
      // numNetNumber
      // 
      this.numNetNumber.Maximum = new decimal(new int[] {255, 0, 0, 0});
      this.numNetNumber.Location = new System.Drawing.Point(20, 40);
      this.numNetNumber.Name = "numNetNumber";
      this.numNetNumber.Size = new System.Drawing.Size(220, 20);
      this.numNetNumber.TabIndex = 5;
      // 
      // label7
      // 
      this.label7.AutoSize = true;
      this.label7.Location = new System.Drawing.Point(17, 68);
      this.label7.Name = "label7";
      this.label7.Text = "Таймаут ответа, мс";
      // 
      // numAnswerTimeout
      // 
      this.numAnswerTimeout.Maximum = new decimal(new int[] {600000, 0, 0, 0});
      this.numAnswerTimeout.Location = new System.Drawing.Point(20, 84);
      this.numAnswerTimeout.Name = "numAnswerTimeout";
      this.numAnswerTimeout.Size = new System.Drawing.Size(220, 20);
      this.numAnswerTimeout.TabIndex = 6;
      // 
      // gbx2
      // 
      this.gbx2.Controls.Add(this.label6);
      this.gbx2.Controls.Add(this.numNetNumber);
      this.gbx2.Controls.Add(this.label7);
      this.gbx2.Controls.Add(this.numAnswerTimeout);
      this.gbx2.Location = new System.Drawing.Point(12, 270);
      this.gbx2.Name = "gbx2";
      this.gbx2.Size = new System.Drawing.Size(260, 118);
      this.gbx2.TabStop = false;
      this.gbx2.Text = "Радиосеть";
      // 
      // btnOK
      // 
      this.btnOK.Location = new System.Drawing.Point(110, 400);
      this.btnOK.Name = "btnOK";
      this.btnOK.Size = new System.Drawing.Size(75, 23);
      this.btnOK.TabIndex = 7;
      this.btnOK.Text = "ОК";
      this.btnOK.UseVisualStyleBackColor = true;
      this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
      // 
      // btnCancel
      // 
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnCancel.Location = new System.Drawing.Point(197, 400);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(75, 23);
      this.btnCancel.TabIndex = 8;
      this.btnCancel.Text = "Отмена";
      this.btnCancel.UseVisualStyleBackColor = true;
      // 
      // errorProvider
      // 
      this.errorProvider.ContainerControl = this;
      // 
      // AddRadioModem
      // 
      this.AcceptButton = this.btnOK;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.btnCancel;
      this.ClientSize = new System.Drawing.Size(284, 436);
      this.Controls.Add(this.gbx1);
      this.Controls.Add(this.gbx2);
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.btnOK);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "AddRadioModem";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Добавить радиомодем";
      this.gbx2.ResumeLayout(false);
      this.gbx2.PerformLayout();
      this.gbx1.ResumeLayout(false);
      this.gbx1.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.numTcpPort)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.numNetNumber)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.numAnswerTimeout)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
      this.ResumeLayout(false);

    }
  }
}
