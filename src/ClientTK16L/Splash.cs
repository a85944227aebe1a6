namespace Quarerio.Common.Shared
{
  using System;
  using System.ComponentModel;
  using System.Reflection;
  using System.Windows.Forms;

  /// <summary>
  /// Заставка при запуске программы: название и версия, закрывается сама через две секунды
  /// или по щелчку
  /// </summary>
  public class Splash : Form
  {
    private IContainer components;
    private Label lblName;
    private Label lblVersion;
    private Timer timer;

    public Splash()
    {
      InitializeComponent();
      lblName.Text = "Конфигуратор ТК16Л";
      lblVersion.Text = "Версия " + Assembly.GetExecutingAssembly().GetName().Version;
    }

    /// <summary>
    /// Shown modally before the main window, so it runs its own message loop until it closes.
    /// </summary>
    public static void ShowSplash()
    {
      using (var form = new Splash())
      {
        form.ShowDialog();
      }
    }

    private void Splash_Load(object sender, EventArgs e)
    {
      // The two-second countdown starts at Load, so it runs only once the dialog is up, not from
      // construction.
      timer.Start();
    }

    private void timer_Tick(object sender, EventArgs e)
    {
      // Stopped first so that no second tick can call Close again while the form is closing.
      timer.Stop();
      Close();
    }

    private void Splash_Click(object sender, EventArgs e)
    {
      Close();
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
      this.lblName = new System.Windows.Forms.Label();
      this.lblVersion = new System.Windows.Forms.Label();
      this.timer = new System.Windows.Forms.Timer(this.components);
      this.SuspendLayout();
      // 
      // lblName
      // 
      this.lblName.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold);
      this.lblName.Location = new System.Drawing.Point(12, 40);
      this.lblName.Name = "lblName";
      this.lblName.Size = new System.Drawing.Size(336, 30);
      this.lblName.TabIndex = 0;
      this.lblName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.lblName.Click += new System.EventHandler(this.Splash_Click);
      // 
      // lblVersion
      // 
      this.lblVersion.Location = new System.Drawing.Point(12, 80);
      this.lblVersion.Name = "lblVersion";
      this.lblVersion.Size = new System.Drawing.Size(336, 20);
      this.lblVersion.TabIndex = 1;
      this.lblVersion.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.lblVersion.Click += new System.EventHandler(this.Splash_Click);
      // 
      // timer
      // 
      this.timer.Interval = 2000;
      this.timer.Tick += new System.EventHandler(this.timer_Tick);
      // 
      // Splash
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.SystemColors.Window;
      this.ClientSize = new System.Drawing.Size(360, 140);
      this.Controls.Add(this.lblVersion);
      this.Controls.Add(this.lblName);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.Name = "Splash";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Load += new System.EventHandler(this.Splash_Load);
      this.Click += new System.EventHandler(this.Splash_Click);
      this.ResumeLayout(false);

    }
  }
}
