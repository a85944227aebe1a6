namespace ClientTK16L
{
  using System;
  using System.ComponentModel;
  using System.Windows.Forms;
  using System.Net;

  public class AddDeviceRP : Form
  {
    private IContainer components;
    private Button btnOK;
    private Button btnCancel;
    private GroupBox gbx1;
    private TextBox tbxIPAddress;
    private Label label1;
    private NumericUpDown numTcpPort;
    private Label label2;
    private ErrorProvider errorProvider;

    private readonly DeviceRPParams _deviceParams;

    public AddDeviceRP(DeviceRPParams deviceParams)
    {
      _deviceParams = deviceParams;
      InitializeComponent();
      Init();
    }

    /// <summary>
    /// On cancel it returns false.
    /// </summary>
    public static bool ShowAddDeviceRP(out DeviceRPParams deviceParams)
    {
      // Filled in place by IsCorrect; on cancel the caller gets the defaults.
      deviceParams = new DeviceRPParams();
      using (var form = new AddDeviceRP(deviceParams))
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
      // TryParse also accepts short forms such as "10.1" or a bare number; requiring four dotted
      // parts rejects them.
      return text.Split('.').Length == 4 && IPAddress.TryParse(text, out address);
    }

    private void Init()
    {
      tbxIPAddress.Text = _deviceParams.DeviceParams.IpAddress;
      numTcpPort.Value = _deviceParams.DeviceParams.TcpPort;
    }

    private bool IsCorrect()
    {
      string ipMessage = string.Empty;
      if (!IsIPAddress(tbxIPAddress.Text.Trim()))
      {
        ipMessage = "Введите IP адрес устройства";
      }
      // Both fields are checked before returning, so both marks can show at once; an empty message
      // clears one.
      errorProvider.SetError(tbxIPAddress, ipMessage);

      string portMessage = string.Empty;
      // Zero counts as not entered, so accepted ports are 1..65535.
      if (numTcpPort.Value == 0)
      {
        portMessage = "Введите TCP порт устройства";
      }
      errorProvider.SetError(numTcpPort, portMessage);

      if (ipMessage != string.Empty || portMessage != string.Empty)
      {
        return false;
      }
      _deviceParams.DeviceParams.IpAddress = tbxIPAddress.Text.Trim();
      // Maximum is 65535, so the value fits ushort.
      _deviceParams.DeviceParams.TcpPort = (ushort) numTcpPort.Value;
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
      this.tbxIPAddress = new System.Windows.Forms.TextBox();
      this.label1 = new System.Windows.Forms.Label();
      this.numTcpPort = new System.Windows.Forms.NumericUpDown();
      this.label2 = new System.Windows.Forms.Label();
      this.gbx1 = new System.Windows.Forms.GroupBox();
      this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
      this.gbx1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.numTcpPort)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(17, 24);
      this.label1.Name = "label1";
      this.label1.Text = "IP адрес";
      // 
      // tbxIPAddress
      // 
      this.tbxIPAddress.Location = new System.Drawing.Point(20, 40);
      this.tbxIPAddress.Name = "tbxIPAddress";
      this.tbxIPAddress.Size = new System.Drawing.Size(220, 20);
      this.tbxIPAddress.TabIndex = 0;
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(17, 68);
      this.label2.Name = "label2";
      this.label2.Text = "TCP порт";
      // 
      // numTcpPort
      // 
      this.numTcpPort.Maximum = new decimal(new int[] {65535, 0, 0, 0});
      this.numTcpPort.Location = new System.Drawing.Point(20, 84);
      this.numTcpPort.Name = "numTcpPort";
      this.numTcpPort.Size = new System.Drawing.Size(220, 20);
      this.numTcpPort.TabIndex = 1;
      // 
      // gbx1
      // 
      this.gbx1.Controls.Add(this.label1);
      this.gbx1.Controls.Add(this.tbxIPAddress);
      this.gbx1.Controls.Add(this.label2);
      this.gbx1.Controls.Add(this.numTcpPort);
      this.gbx1.Location = new System.Drawing.Point(12, 12);
      this.gbx1.Name = "gbx1";
      this.gbx1.Size = new System.Drawing.Size(260, 118);
      this.gbx1.TabStop = false;
      this.gbx1.Text = "Адрес устройства";
      // 
      // btnOK
      // 
      this.btnOK.Location = new System.Drawing.Point(110, 142);
      this.btnOK.Name = "btnOK";
      this.btnOK.Size = new System.Drawing.Size(75, 23);
      this.btnOK.TabIndex = 2;
      this.btnOK.Text = "ОК";
      this.btnOK.UseVisualStyleBackColor = true;
      this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
      // 
      // btnCancel
      // 
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnCancel.Location = new System.Drawing.Point(197, 142);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(75, 23);
      this.btnCancel.TabIndex = 3;
      this.btnCancel.Text = "Отмена";
      this.btnCancel.UseVisualStyleBackColor = true;
      // 
      // errorProvider
      // 
      this.errorProvider.ContainerControl = this;
      // 
      // AddDeviceRP
      // 
      this.AcceptButton = this.btnOK;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.btnCancel;
      this.ClientSize = new System.Drawing.Size(284, 178);
      this.Controls.Add(this.gbx1);
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.btnOK);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "AddDeviceRP";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Добавить устройство РП-422";
      this.gbx1.ResumeLayout(false);
      this.gbx1.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.numTcpPort)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
      this.ResumeLayout(false);

    }
  }
}
