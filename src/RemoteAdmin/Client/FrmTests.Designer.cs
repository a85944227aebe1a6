namespace RemoteAdmin.Client
{
    partial class FrmTests
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblTestsDirectory;
        private System.Windows.Forms.TextBox tbxTestsDirectory;
        private System.Windows.Forms.CheckBox chbxDebugMode;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblTestsDirectory = new System.Windows.Forms.Label();
            this.tbxTestsDirectory = new System.Windows.Forms.TextBox();
            this.chbxDebugMode = new System.Windows.Forms.CheckBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // lblTestsDirectory
            //
            this.lblTestsDirectory.Location = new System.Drawing.Point(12, 15);
            this.lblTestsDirectory.Name = "lblTestsDirectory";
            this.lblTestsDirectory.Size = new System.Drawing.Size(150, 20);
            this.lblTestsDirectory.TabIndex = 0;
            this.lblTestsDirectory.Text = "Каталог тестов";
            //
            // tbxTestsDirectory
            //
            this.tbxTestsDirectory.Location = new System.Drawing.Point(168, 12);
            this.tbxTestsDirectory.Name = "tbxTestsDirectory";
            this.tbxTestsDirectory.Size = new System.Drawing.Size(240, 20);
            this.tbxTestsDirectory.TabIndex = 1;
            //
            // chbxDebugMode
            //
            this.chbxDebugMode.AutoSize = true;
            this.chbxDebugMode.Location = new System.Drawing.Point(168, 40);
            this.chbxDebugMode.Name = "chbxDebugMode";
            this.chbxDebugMode.TabIndex = 2;
            this.chbxDebugMode.Text = "Режим отладки";
            this.chbxDebugMode.UseVisualStyleBackColor = true;
            //
            // btnCancel
            //
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.Location = new System.Drawing.Point(321, 76);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(81, 25);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Отмена";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            //
            // btnOK
            //
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Location = new System.Drawing.Point(234, 76);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(81, 25);
            this.btnOK.TabIndex = 4;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            //
            // FrmTests
            //
            this.ClientSize = new System.Drawing.Size(420, 113);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.chbxDebugMode);
            this.Controls.Add(this.tbxTestsDirectory);
            this.Controls.Add(this.lblTestsDirectory);
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmTests";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Выполнение тестов";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
