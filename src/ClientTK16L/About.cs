namespace ClientTK16L
{
  using System;
  using System.ComponentModel;
  using System.Reflection;
  using System.Windows.Forms;

  /// <summary>
  /// О программе: название, версия сборки, среда исполнения
  /// </summary>
  public class About : Form
  {
    private IContainer components;
    private Label lblName;
    private Label lblVersion;
    private Label lblRuntime;
    private Button btnOK;

    public About()
    {
      InitializeComponent();
      lblName.Text = "Конфигуратор ТК16Л";
      // Version of this assembly, not of the calling one or of the runtime.
      lblVersion.Text = "Версия " + Assembly.GetExecutingAssembly().GetName().Version;
      lblRuntime.Text = "Среда исполнения " + Environment.Version;
    }

    public static void ShowAbout()
    {
      // A form shown with ShowDialog is not disposed when closed, so using releases it.
      using (var form = new About())
      {
        form.ShowDialog();
      }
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
      this.lblName = new System.Windows.Forms.Label();
      this.lblVersion = new System.Windows.Forms.Label();
      this.lblRuntime = new System.Windows.Forms.Label();
      this.btnOK = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // lblName
      // 
      this.lblName.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
      this.lblName.Location = new System.Drawing.Point(12, 15);
      this.lblName.Name = "lblName";
      this.lblName.Size = new System.Drawing.Size(276, 20);
      this.lblName.TabIndex = 0;
      // 
      // lblVersion
      // 
      this.lblVersion.Location = new System.Drawing.Point(12, 45);
      this.lblVersion.Name = "lblVersion";
      this.lblVersion.Size = new System.Drawing.Size(276, 16);
      this.lblVersion.TabIndex = 1;
      // 
      // lblRuntime
      // 
      this.lblRuntime.Location = new System.Drawing.Point(12, 65);
      this.lblRuntime.Name = "lblRuntime";
      this.lblRuntime.Size = new System.Drawing.Size(276, 16);
      this.lblRuntime.TabIndex = 2;
      // 
      // btnOK
      // 
      this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.btnOK.Location = new System.Drawing.Point(213, 95);
      this.btnOK.Name = "btnOK";
      this.btnOK.Size = new System.Drawing.Size(75, 23);
      this.btnOK.TabIndex = 3;
      this.btnOK.Text = "ОК";
      this.btnOK.UseVisualStyleBackColor = true;
      // 
      // About
      // 
      this.AcceptButton = this.btnOK;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.btnOK;
      this.ClientSize = new System.Drawing.Size(300, 130);
      this.Controls.Add(this.btnOK);
      this.Controls.Add(this.lblRuntime);
      this.Controls.Add(this.lblVersion);
      this.Controls.Add(this.lblName);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "About";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "О программе";
      this.ResumeLayout(false);

    }
  }
}
