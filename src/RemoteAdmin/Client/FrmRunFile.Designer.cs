namespace RemoteAdmin.Client
{
    partial class FrmRunFile
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblFileName;
        private System.Windows.Forms.TextBox tbxFileName;
        private System.Windows.Forms.Label lblArguments;
        private System.Windows.Forms.TextBox tbxArguments;
        private System.Windows.Forms.CheckBox chbxWaitForExit;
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
            this.lblFileName = new System.Windows.Forms.Label();
            this.tbxFileName = new System.Windows.Forms.TextBox();
            this.lblArguments = new System.Windows.Forms.Label();
            this.tbxArguments = new System.Windows.Forms.TextBox();
            this.chbxWaitForExit = new System.Windows.Forms.CheckBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // lblFileName
            //
            this.lblFileName.Location = new System.Drawing.Point(12, 15);
            this.lblFileName.Name = "lblFileName";
            this.lblFileName.Size = new System.Drawing.Size(150, 20);
            this.lblFileName.TabIndex = 0;
            this.lblFileName.Text = "Файл на контроллере";
            //
            // tbxFileName
            //
            this.tbxFileName.Location = new System.Drawing.Point(168, 12);
            this.tbxFileName.Name = "tbxFileName";
            this.tbxFileName.Size = new System.Drawing.Size(240, 20);
            this.tbxFileName.TabIndex = 1;
            //
            // lblArguments
            //
            this.lblArguments.Location = new System.Drawing.Point(12, 43);
            this.lblArguments.Name = "lblArguments";
            this.lblArguments.Size = new System.Drawing.Size(150, 20);
            this.lblArguments.TabIndex = 2;
            this.lblArguments.Text = "Аргументы";
            //
            // tbxArguments
            //
            this.tbxArguments.Location = new System.Drawing.Point(168, 40);
            this.tbxArguments.Name = "tbxArguments";
            this.tbxArguments.Size = new System.Drawing.Size(240, 20);
            this.tbxArguments.TabIndex = 3;
            //
            // chbxWaitForExit
            //
            this.chbxWaitForExit.AutoSize = true;
            this.chbxWaitForExit.Location = new System.Drawing.Point(168, 68);
            this.chbxWaitForExit.Name = "chbxWaitForExit";
            this.chbxWaitForExit.TabIndex = 4;
            this.chbxWaitForExit.Text = "Ждать завершения";
            this.chbxWaitForExit.UseVisualStyleBackColor = true;
            //
            // btnCancel
            //
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.Location = new System.Drawing.Point(321, 104);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(81, 25);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Отмена";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            //
            // btnOK
            //
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Location = new System.Drawing.Point(234, 104);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(81, 25);
            this.btnOK.TabIndex = 6;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            //
            // FrmRunFile
            //
            this.ClientSize = new System.Drawing.Size(420, 141);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.chbxWaitForExit);
            this.Controls.Add(this.tbxArguments);
            this.Controls.Add(this.lblArguments);
            this.Controls.Add(this.tbxFileName);
            this.Controls.Add(this.lblFileName);
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmRunFile";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Выполнение файла";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
