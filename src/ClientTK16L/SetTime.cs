namespace ConfigTK16L
{
  using System;
  using System.ComponentModel;
  using System.Windows.Forms;
  using ClientTK16L;

  public class SetTime : Form
  {
    private IContainer components;
    private Button btnOK;
    private Button btnCancel;
    private GroupBox gbx1;
    private NumericUpDown numMaxDeltaDT;
    private Label label1;
    private NumericUpDown numMinDeltaDT;
    private Label label2;
    private NumericUpDown numMaxDelayChannel;
    private Label label3;
    private TextBox tbxPassword;
    private Label label4;
    private ErrorProvider errorProvider;

    public SetTime()
    {
      InitializeComponent();
      Init();
    }

    /// <summary>
    /// On cancel it returns false. The values accepted are kept in the settings as the defaults
    /// of the next call.
    /// </summary>
    public static bool ShowSetTime(out uint maxDeltaDtSec, out uint minDeltaDtSec, out ushort maxDelayChannel, out string password)
    {
      maxDeltaDtSec = minDeltaDtSec = 0;
      maxDelayChannel = 0;
      password = string.Empty;
      using (var form = new SetTime())
      {
        if (form.ShowDialog() != DialogResult.OK)
        {
          return false;
        }
      }
      maxDeltaDtSec = Settings.AppParams.SetTimeMaxDeltaDT;
      minDeltaDtSec = Settings.AppParams.SetTimeMinDeltaDT;
      maxDelayChannel = Settings.AppParams.SetTimeMaxDelayChannel;
      password = Settings.AppParams.SetTimePassword;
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

    private void Init()
    {
      numMaxDeltaDT.Value = Settings.AppParams.SetTimeMaxDeltaDT;
      numMinDeltaDT.Value = Settings.AppParams.SetTimeMinDeltaDT;
      numMaxDelayChannel.Value = Settings.AppParams.SetTimeMaxDelayChannel;
      tbxPassword.Text = Settings.AppParams.SetTimePassword;
    }

    /// <summary>
    /// The time is set when the difference lies between the minimum and the maximum, so the
    /// minimum must not exceed the maximum.
    /// </summary>
    private bool IsCorrect()
    {
      string message = string.Empty;
      if (numMinDeltaDT.Value > numMaxDeltaDT.Value)
      {
        message = "Минимальное расхождение больше максимального";
      }
      errorProvider.SetError(numMinDeltaDT, message);
      if (message != string.Empty)
      {
        return false;
      }
      Settings.AppParams.SetTimeMaxDeltaDT = (uint) numMaxDeltaDT.Value;
      Settings.AppParams.SetTimeMinDeltaDT = (ushort) numMinDeltaDT.Value;
      Settings.AppParams.SetTimeMaxDelayChannel = (ushort) numMaxDelayChannel.Value;
      Settings.AppParams.SetTimePassword = tbxPassword.Text;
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
      this.numMaxDeltaDT = new System.Windows.Forms.NumericUpDown();
      this.label1 = new System.Windows.Forms.Label();
      this.numMinDeltaDT = new System.Windows.Forms.NumericUpDown();
      this.label2 = new System.Windows.Forms.Label();
      this.numMaxDelayChannel = new System.Windows.Forms.NumericUpDown();
      this.label3 = new System.Windows.Forms.Label();
      this.tbxPassword = new System.Windows.Forms.TextBox();
      this.label4 = new System.Windows.Forms.Label();
      this.gbx1 = new System.Windows.Forms.GroupBox();
      this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
      this.gbx1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.numMaxDeltaDT)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.numMinDeltaDT)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.numMaxDelayChannel)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(17, 24);
      this.label1.Name = "label1";
      this.label1.Text = "Максимальное расхождение, с";
      // 
      // numMaxDeltaDT
      // 
      this.numMaxDeltaDT.Maximum = new decimal(new int[] {864000, 0, 0, 0});
      this.numMaxDeltaDT.Location = new System.Drawing.Point(20, 40);
      this.numMaxDeltaDT.Name = "numMaxDeltaDT";
      this.numMaxDeltaDT.Size = new System.Drawing.Size(220, 20);
      this.numMaxDeltaDT.TabIndex = 0;
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(17, 68);
      this.label2.Name = "label2";
      this.label2.Text = "Минимальное расхождение, мс";
      // 
      // numMinDeltaDT
      // 
      this.numMinDeltaDT.Maximum = new decimal(new int[] {65535, 0, 0, 0});
      this.numMinDeltaDT.Location = new System.Drawing.Point(20, 84);
      this.numMinDeltaDT.Name = "numMinDeltaDT";
      this.numMinDeltaDT.Size = new System.Drawing.Size(220, 20);
      this.numMinDeltaDT.TabIndex = 1;
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(17, 112);
      this.label3.Name = "label3";
      this.label3.Text = "Максимальная задержка канала, мс";
      // 
      // numMaxDelayChannel
      // 
      this.numMaxDelayChannel.Maximum = new decimal(new int[] {65535, 0, 0, 0});
      this.numMaxDelayChannel.Location = new System.Drawing.Point(20, 128);
      this.numMaxDelayChannel.Name = "numMaxDelayChannel";
      this.numMaxDelayChannel.Size = new System.Drawing.Size(220, 20);
      this.numMaxDelayChannel.TabIndex = 2;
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
      // gbx1
      // 
      this.gbx1.Controls.Add(this.label1);
      this.gbx1.Controls.Add(this.numMaxDeltaDT);
      this.gbx1.Controls.Add(this.label2);
      this.gbx1.Controls.Add(this.numMinDeltaDT);
      this.gbx1.Controls.Add(this.label3);
      this.gbx1.Controls.Add(this.numMaxDelayChannel);
      this.gbx1.Controls.Add(this.label4);
      this.gbx1.Controls.Add(this.tbxPassword);
      this.gbx1.Location = new System.Drawing.Point(12, 12);
      this.gbx1.Name = "gbx1";
      this.gbx1.Size = new System.Drawing.Size(260, 206);
      this.gbx1.TabStop = false;
      this.gbx1.Text = "Параметры установки времени";
      // 
      // btnOK
      // 
      this.btnOK.Location = new System.Drawing.Point(110, 230);
      this.btnOK.Name = "btnOK";
      this.btnOK.Size = new System.Drawing.Size(75, 23);
      this.btnOK.TabIndex = 4;
      this.btnOK.Text = "ОК";
      this.btnOK.UseVisualStyleBackColor = true;
      this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
      // 
      // btnCancel
      // 
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnCancel.Location = new System.Drawing.Point(197, 230);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(75, 23);
      this.btnCancel.TabIndex = 5;
      this.btnCancel.Text = "Отмена";
      this.btnCancel.UseVisualStyleBackColor = true;
      // 
      // errorProvider
      // 
      this.errorProvider.ContainerControl = this;
      // 
      // SetTime
      // 
      this.AcceptButton = this.btnOK;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.btnCancel;
      this.ClientSize = new System.Drawing.Size(284, 266);
      this.Controls.Add(this.gbx1);
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.btnOK);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "SetTime";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Установка времени";
      this.gbx1.ResumeLayout(false);
      this.gbx1.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.numMaxDeltaDT)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.numMinDeltaDT)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.numMaxDelayChannel)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
      this.ResumeLayout(false);

    }
  }
}
