namespace ClientTK16L
{
  using System;
  using System.ComponentModel;
  using System.Windows.Forms;

  public class AddDeviceModbus : Form
  {
    private IContainer components;
    private Button btnOK;
    private Button btnCancel;
    private GroupBox gbx1;
    private TextBox tbxDeviceID;
    private Label label1;
    private ErrorProvider errorProvider;

    private readonly DeviceModbusParams _deviceParams;

    public AddDeviceModbus(DeviceModbusParams deviceParams)
    {
      _deviceParams = deviceParams;
      InitializeComponent();
      Init();
    }

    /// <summary>
    /// On cancel it returns false.
    /// </summary>
    public static bool ShowAddDeviceModbus(out DeviceModbusParams deviceParams)
    {
      // Filled in place by IsCorrect; on cancel the caller gets the defaults.
      deviceParams = new DeviceModbusParams();
      using (var form = new AddDeviceModbus(deviceParams))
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

    private void Init()
    {
      tbxDeviceID.Text = _deviceParams.DeviceParams.DeviceID;
    }

    /// <summary>
    /// The identifier names the device in the tree and in the module's configuration.
    /// </summary>
    private bool IsCorrect()
    {
      string message = string.Empty;
      // Whitespace-only input counts as empty; the stored identifier is trimmed.
      if (tbxDeviceID.Text.Trim() == string.Empty)
      {
        message = "Введите идентификатор устройства";
      }
      // An empty message clears the mark from an earlier attempt.
      errorProvider.SetError(tbxDeviceID, message);
      if (message != string.Empty)
      {
        return false;
      }
      // Written only after the check passes, so a rejected attempt leaves the parameters
      // unchanged.
      _deviceParams.DeviceParams.DeviceID = tbxDeviceID.Text.Trim();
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
      this.tbxDeviceID = new System.Windows.Forms.TextBox();
      this.label1 = new System.Windows.Forms.Label();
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
      this.label1.Text = "Идентификатор устройства";
      // 
      // tbxDeviceID
      // 
      this.tbxDeviceID.Location = new System.Drawing.Point(20, 40);
      this.tbxDeviceID.Name = "tbxDeviceID";
      this.tbxDeviceID.Size = new System.Drawing.Size(220, 20);
      this.tbxDeviceID.TabIndex = 0;
      // 
      // gbx1
      // 
      this.gbx1.Controls.Add(this.label1);
      this.gbx1.Controls.Add(this.tbxDeviceID);
      this.gbx1.Location = new System.Drawing.Point(12, 12);
      this.gbx1.Name = "gbx1";
      this.gbx1.Size = new System.Drawing.Size(260, 74);
      this.gbx1.TabStop = false;
      this.gbx1.Text = "Устройство";
      // 
      // btnOK
      // 
      this.btnOK.Location = new System.Drawing.Point(110, 98);
      this.btnOK.Name = "btnOK";
      this.btnOK.Size = new System.Drawing.Size(75, 23);
      this.btnOK.TabIndex = 1;
      this.btnOK.Text = "ОК";
      this.btnOK.UseVisualStyleBackColor = true;
      this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
      // 
      // btnCancel
      // 
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnCancel.Location = new System.Drawing.Point(197, 98);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(75, 23);
      this.btnCancel.TabIndex = 2;
      this.btnCancel.Text = "Отмена";
      this.btnCancel.UseVisualStyleBackColor = true;
      // 
      // errorProvider
      // 
      this.errorProvider.ContainerControl = this;
      // 
      // AddDeviceModbus
      // 
      this.AcceptButton = this.btnOK;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.btnCancel;
      this.ClientSize = new System.Drawing.Size(284, 134);
      this.Controls.Add(this.gbx1);
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.btnOK);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "AddDeviceModbus";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Добавить устройство Modbus";
      this.gbx1.ResumeLayout(false);
      this.gbx1.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
      this.ResumeLayout(false);

    }
  }
}
