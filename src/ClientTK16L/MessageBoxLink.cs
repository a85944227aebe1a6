namespace ClientTK16L
{
  using System;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.Windows.Forms;

  /// <summary>
  /// Сообщение со ссылкой, которая открывается в браузере (например, страница загрузки ПО)
  /// </summary>
  public class MessageBoxLink : Form
  {
    private IContainer components;
    private Label lblText;
    private LinkLabel lnkLink;
    private Button btnOK;

    public MessageBoxLink(string text, string caption, string link)
    {
      InitializeComponent();
      // The caption is also reused as the title of the warning shown when the link fails to open.
      Text = caption;
      lblText.Text = text;
      lnkLink.Text = link;
    }

    public static void Show(string text, string caption, string link)
    {
      using (var form = new MessageBoxLink(text, caption, link))
      {
        // A form shown with ShowDialog is not disposed on close, so the using block releases it.
        form.ShowDialog();
      }
    }

    /// <summary>
    /// The link opens in the program the system associates with it; a failure is reported and
    /// the message stays open.
    /// </summary>
    private void lnkLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      try
      {
        // The displayed link text is what gets opened, so changing the label changes the target.
        Process.Start(lnkLink.Text);
        // Reached only when Process.Start did not throw, so a failed attempt leaves the link
        // unvisited.
        lnkLink.LinkVisited = true;
      }
      catch (Exception ex)
      {
        MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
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
      this.lblText = new System.Windows.Forms.Label();
      this.lnkLink = new System.Windows.Forms.LinkLabel();
      this.btnOK = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // lblText
      // 
      this.lblText.Location = new System.Drawing.Point(12, 12);
      this.lblText.Name = "lblText";
      this.lblText.Size = new System.Drawing.Size(316, 60);
      this.lblText.TabIndex = 0;
      // 
      // lnkLink
      // 
      this.lnkLink.AutoSize = true;
      this.lnkLink.Location = new System.Drawing.Point(12, 80);
      this.lnkLink.Name = "lnkLink";
      this.lnkLink.TabIndex = 1;
      this.lnkLink.TabStop = true;
      this.lnkLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkLink_LinkClicked);
      // 
      // btnOK
      // 
      this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.btnOK.Location = new System.Drawing.Point(253, 110);
      this.btnOK.Name = "btnOK";
      this.btnOK.Size = new System.Drawing.Size(75, 23);
      this.btnOK.TabIndex = 2;
      this.btnOK.Text = "ОК";
      this.btnOK.UseVisualStyleBackColor = true;
      // 
      // MessageBoxLink
      // 
      this.AcceptButton = this.btnOK;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.btnOK;
      this.ClientSize = new System.Drawing.Size(340, 145);
      this.Controls.Add(this.btnOK);
      this.Controls.Add(this.lnkLink);
      this.Controls.Add(this.lblText);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "MessageBoxLink";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.ResumeLayout(false);
      this.PerformLayout();

    }
  }
}
