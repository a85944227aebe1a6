namespace ClientTK16L.Modules.PIKA16
{
  using System;
  using System.ComponentModel;
  using System.Windows.Forms;

  public class AddDevicePIKA16 : Form
  {
    private IContainer components;
    private Button btnOK;
    private Button btnCancel;
    private GroupBox gbx1;
    private TextBox tbxBaseAddress;
    private Label label1;
    private ErrorProvider errorProvider;

    private readonly DevicePIKA16Params _deviceParams;

    public AddDevicePIKA16(DevicePIKA16Params deviceParams)
    {
      _deviceParams = deviceParams;
      InitializeComponent();
      Init();
    }

    /// <summary>
    /// On cancel it returns false.
    /// </summary>
    public static bool ShowAddDevicePIKA16(out DevicePIKA16Params deviceParams)
    {
      // A fresh params object is returned even on cancel, so the caller must go by the return
      // value.
      deviceParams = new DevicePIKA16Params();
      using (var form = new AddDevicePIKA16(deviceParams))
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
      tbxBaseAddress.Text = _deviceParams.DeviceParams.BaseAddress.ToString();
    }

    /// <summary>
    /// The base address is the device's number on the line, 1 to 255.
    /// </summary>
    private bool IsCorrect()
    {
      string message = string.Empty;
      byte address;
      // byte.TryParse already fails on empty text, negative numbers and values over 255 such as
      // "256". Zero parses, so it is refused here.
      if (!byte.TryParse(tbxBaseAddress.Text.Trim(), out address) || address == 0)
      {
        message = "Введите адрес устройства от 1 до 255";
      }
      // An empty message clears the error icon, so a corrected entry loses the earlier mark.
      errorProvider.SetError(tbxBaseAddress, message);
      if (message != string.Empty)
      {
        return false;
      }
      // The params are written only after validation passes, so invalid input leaves them
      // unchanged.
      _deviceParams.DeviceParams.BaseAddress = address;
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
      this.tbxBaseAddress = new System.Windows.Forms.TextBox();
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
      this.label1.Text = "Сетевой адрес";
      // 
      // tbxBaseAddress
      // 
      this.tbxBaseAddress.Location = new System.Drawing.Point(20, 40);
      this.tbxBaseAddress.Name = "tbxBaseAddress";
      this.tbxBaseAddress.Size = new System.Drawing.Size(220, 20);
      this.tbxBaseAddress.TabIndex = 0;
      // 
      // gbx1
      // 
      this.gbx1.Controls.Add(this.label1);
      this.gbx1.Controls.Add(this.tbxBaseAddress);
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
      // AddDevicePIKA16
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
      this.Name = "AddDevicePIKA16";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Добавить устройство ПИКА16";
      this.gbx1.ResumeLayout(false);
      this.gbx1.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
      this.ResumeLayout(false);

    }
  }
}
