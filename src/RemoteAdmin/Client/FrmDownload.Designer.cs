namespace RemoteAdmin.Client
{
    partial class FrmDownload
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblFileSource;
        private System.Windows.Forms.TextBox tbxFileSource;
        private System.Windows.Forms.Label lblPathTarget;
        private System.Windows.Forms.TextBox tbxPathTarget;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.Label lblSizePortion;
        private System.Windows.Forms.NumericUpDown numSizePortion;
        private System.Windows.Forms.CheckBox chbxCompress;
        private System.Windows.Forms.Label lblCountTry;
        private System.Windows.Forms.NumericUpDown numCountTry;
        private System.Windows.Forms.CheckBox chbxAutoMode;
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
            this.lblFileSource = new System.Windows.Forms.Label();
            this.tbxFileSource = new System.Windows.Forms.TextBox();
            this.lblPathTarget = new System.Windows.Forms.Label();
            this.tbxPathTarget = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.lblSizePortion = new System.Windows.Forms.Label();
            this.numSizePortion = new System.Windows.Forms.NumericUpDown();
            this.chbxCompress = new System.Windows.Forms.CheckBox();
            this.lblCountTry = new System.Windows.Forms.Label();
            this.numCountTry = new System.Windows.Forms.NumericUpDown();
            this.chbxAutoMode = new System.Windows.Forms.CheckBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.numSizePortion)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numCountTry)).BeginInit();
            this.SuspendLayout();
            //
            // lblFileSource
            //
            this.lblFileSource.Location = new System.Drawing.Point(12, 15);
            this.lblFileSource.Name = "lblFileSource";
            this.lblFileSource.Size = new System.Drawing.Size(150, 20);
            this.lblFileSource.TabIndex = 0;
            this.lblFileSource.Text = "Файл на контроллере";
            //
            // tbxFileSource
            //
            this.tbxFileSource.Location = new System.Drawing.Point(168, 12);
            this.tbxFileSource.Name = "tbxFileSource";
            this.tbxFileSource.Size = new System.Drawing.Size(240, 20);
            this.tbxFileSource.TabIndex = 1;
            //
            // lblPathTarget
            //
            this.lblPathTarget.Location = new System.Drawing.Point(12, 43);
            this.lblPathTarget.Name = "lblPathTarget";
            this.lblPathTarget.Size = new System.Drawing.Size(150, 20);
            this.lblPathTarget.TabIndex = 2;
            this.lblPathTarget.Text = "Локальный каталог";
            //
            // tbxPathTarget
            //
            this.tbxPathTarget.Location = new System.Drawing.Point(168, 40);
            this.tbxPathTarget.Name = "tbxPathTarget";
            this.tbxPathTarget.Size = new System.Drawing.Size(204, 20);
            this.tbxPathTarget.TabIndex = 3;
            //
            // btnBrowse
            //
            this.btnBrowse.Location = new System.Drawing.Point(378, 39);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(30, 22);
            this.btnBrowse.TabIndex = 4;
            this.btnBrowse.Text = "...";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            //
            // lblSizePortion
            //
            this.lblSizePortion.Location = new System.Drawing.Point(12, 71);
            this.lblSizePortion.Name = "lblSizePortion";
            this.lblSizePortion.Size = new System.Drawing.Size(150, 20);
            this.lblSizePortion.TabIndex = 5;
            this.lblSizePortion.Text = "Размер порции, байт";
            //
            // numSizePortion
            //
            this.numSizePortion.Location = new System.Drawing.Point(168, 68);
            this.numSizePortion.Name = "numSizePortion";
            this.numSizePortion.Size = new System.Drawing.Size(240, 20);
            this.numSizePortion.TabIndex = 6;
            this.numSizePortion.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            this.numSizePortion.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            //
            // chbxCompress
            //
            this.chbxCompress.AutoSize = true;
            this.chbxCompress.Location = new System.Drawing.Point(168, 96);
            this.chbxCompress.Name = "chbxCompress";
            this.chbxCompress.TabIndex = 7;
            this.chbxCompress.Text = "Сжатие";
            this.chbxCompress.UseVisualStyleBackColor = true;
            //
            // lblCountTry
            //
            this.lblCountTry.Location = new System.Drawing.Point(12, 127);
            this.lblCountTry.Name = "lblCountTry";
            this.lblCountTry.Size = new System.Drawing.Size(150, 20);
            this.lblCountTry.TabIndex = 8;
            this.lblCountTry.Text = "Количество попыток";
            //
            // numCountTry
            //
            this.numCountTry.Location = new System.Drawing.Point(168, 124);
            this.numCountTry.Name = "numCountTry";
            this.numCountTry.Size = new System.Drawing.Size(240, 20);
            this.numCountTry.TabIndex = 9;
            this.numCountTry.Maximum = new decimal(new int[] { 100, 0, 0, 0 });
            this.numCountTry.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            //
            // chbxAutoMode
            //
            this.chbxAutoMode.AutoSize = true;
            this.chbxAutoMode.Location = new System.Drawing.Point(168, 152);
            this.chbxAutoMode.Name = "chbxAutoMode";
            this.chbxAutoMode.TabIndex = 10;
            this.chbxAutoMode.Text = "Без запросов при ошибках";
            this.chbxAutoMode.UseVisualStyleBackColor = true;
            //
            // btnCancel
            //
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.Location = new System.Drawing.Point(321, 188);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(81, 25);
            this.btnCancel.TabIndex = 11;
            this.btnCancel.Text = "Отмена";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            //
            // btnOK
            //
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Location = new System.Drawing.Point(234, 188);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(81, 25);
            this.btnOK.TabIndex = 12;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            //
            // FrmDownload
            //
            this.ClientSize = new System.Drawing.Size(420, 225);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.chbxAutoMode);
            this.Controls.Add(this.numCountTry);
            this.Controls.Add(this.lblCountTry);
            this.Controls.Add(this.chbxCompress);
            this.Controls.Add(this.numSizePortion);
            this.Controls.Add(this.lblSizePortion);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.tbxPathTarget);
            this.Controls.Add(this.lblPathTarget);
            this.Controls.Add(this.tbxFileSource);
            this.Controls.Add(this.lblFileSource);
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmDownload";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Скачивание файла";
            ((System.ComponentModel.ISupportInitialize)(this.numSizePortion)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numCountTry)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
