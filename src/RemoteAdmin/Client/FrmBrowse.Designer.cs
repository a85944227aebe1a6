namespace RemoteAdmin.Client
{
    partial class FrmBrowse
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblRootDirectory;
        private System.Windows.Forms.TextBox tbxRootDirectory;
        private System.Windows.Forms.CheckBox chbxBrowseChild;
        private System.Windows.Forms.Label lblSizePortion;
        private System.Windows.Forms.NumericUpDown numSizePortion;
        private System.Windows.Forms.CheckBox chbxCompress;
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
            this.lblRootDirectory = new System.Windows.Forms.Label();
            this.tbxRootDirectory = new System.Windows.Forms.TextBox();
            this.chbxBrowseChild = new System.Windows.Forms.CheckBox();
            this.lblSizePortion = new System.Windows.Forms.Label();
            this.numSizePortion = new System.Windows.Forms.NumericUpDown();
            this.chbxCompress = new System.Windows.Forms.CheckBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.numSizePortion)).BeginInit();
            this.SuspendLayout();
            //
            // lblRootDirectory
            //
            this.lblRootDirectory.Location = new System.Drawing.Point(12, 15);
            this.lblRootDirectory.Name = "lblRootDirectory";
            this.lblRootDirectory.Size = new System.Drawing.Size(150, 20);
            this.lblRootDirectory.TabIndex = 0;
            this.lblRootDirectory.Text = "Каталог";
            //
            // tbxRootDirectory
            //
            this.tbxRootDirectory.Location = new System.Drawing.Point(168, 12);
            this.tbxRootDirectory.Name = "tbxRootDirectory";
            this.tbxRootDirectory.Size = new System.Drawing.Size(240, 20);
            this.tbxRootDirectory.TabIndex = 1;
            //
            // chbxBrowseChild
            //
            this.chbxBrowseChild.AutoSize = true;
            this.chbxBrowseChild.Location = new System.Drawing.Point(168, 40);
            this.chbxBrowseChild.Name = "chbxBrowseChild";
            this.chbxBrowseChild.TabIndex = 2;
            this.chbxBrowseChild.Text = "Включая подкаталоги";
            this.chbxBrowseChild.UseVisualStyleBackColor = true;
            //
            // lblSizePortion
            //
            this.lblSizePortion.Location = new System.Drawing.Point(12, 71);
            this.lblSizePortion.Name = "lblSizePortion";
            this.lblSizePortion.Size = new System.Drawing.Size(150, 20);
            this.lblSizePortion.TabIndex = 3;
            this.lblSizePortion.Text = "Размер порции, символов";
            //
            // numSizePortion
            //
            this.numSizePortion.Location = new System.Drawing.Point(168, 68);
            this.numSizePortion.Name = "numSizePortion";
            this.numSizePortion.Size = new System.Drawing.Size(240, 20);
            this.numSizePortion.TabIndex = 4;
            this.numSizePortion.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            this.numSizePortion.Minimum = new decimal(new int[] { 0, 0, 0, 0 });
            //
            // chbxCompress
            //
            this.chbxCompress.AutoSize = true;
            this.chbxCompress.Location = new System.Drawing.Point(168, 96);
            this.chbxCompress.Name = "chbxCompress";
            this.chbxCompress.TabIndex = 5;
            this.chbxCompress.Text = "Сжатие";
            this.chbxCompress.UseVisualStyleBackColor = true;
            //
            // btnCancel
            //
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.Location = new System.Drawing.Point(321, 132);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(81, 25);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Отмена";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            //
            // btnOK
            //
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Location = new System.Drawing.Point(234, 132);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(81, 25);
            this.btnOK.TabIndex = 7;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            //
            // FrmBrowse
            //
            this.ClientSize = new System.Drawing.Size(420, 169);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.chbxCompress);
            this.Controls.Add(this.numSizePortion);
            this.Controls.Add(this.lblSizePortion);
            this.Controls.Add(this.chbxBrowseChild);
            this.Controls.Add(this.tbxRootDirectory);
            this.Controls.Add(this.lblRootDirectory);
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmBrowse";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Просмотр файловой системы";
            ((System.ComponentModel.ISupportInitialize)(this.numSizePortion)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
