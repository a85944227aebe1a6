namespace RemoteAdmin.Client
{
    partial class FrmSetPassword
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblUserType;
        private System.Windows.Forms.ComboBox cbxUserType;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.TextBox tbxPassword;
        private System.Windows.Forms.Label lblConfirm;
        private System.Windows.Forms.TextBox tbxConfirm;
        private System.Windows.Forms.CheckBox chbxShutdown;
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
            this.lblUserType = new System.Windows.Forms.Label();
            this.cbxUserType = new System.Windows.Forms.ComboBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.tbxPassword = new System.Windows.Forms.TextBox();
            this.lblConfirm = new System.Windows.Forms.Label();
            this.tbxConfirm = new System.Windows.Forms.TextBox();
            this.chbxShutdown = new System.Windows.Forms.CheckBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // lblUserType
            //
            this.lblUserType.Location = new System.Drawing.Point(12, 15);
            this.lblUserType.Name = "lblUserType";
            this.lblUserType.Size = new System.Drawing.Size(150, 20);
            this.lblUserType.TabIndex = 0;
            this.lblUserType.Text = "Пользователь";
            //
            // cbxUserType
            //
            this.cbxUserType.Location = new System.Drawing.Point(168, 12);
            this.cbxUserType.Name = "cbxUserType";
            this.cbxUserType.Size = new System.Drawing.Size(240, 20);
            this.cbxUserType.TabIndex = 1;
            this.cbxUserType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxUserType.FormattingEnabled = true;
            //
            // lblPassword
            //
            this.lblPassword.Location = new System.Drawing.Point(12, 43);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(150, 20);
            this.lblPassword.TabIndex = 2;
            this.lblPassword.Text = "Пароль";
            //
            // tbxPassword
            //
            this.tbxPassword.Location = new System.Drawing.Point(168, 40);
            this.tbxPassword.Name = "tbxPassword";
            this.tbxPassword.Size = new System.Drawing.Size(240, 20);
            this.tbxPassword.TabIndex = 3;
            this.tbxPassword.PasswordChar = '*';
            //
            // lblConfirm
            //
            this.lblConfirm.Location = new System.Drawing.Point(12, 71);
            this.lblConfirm.Name = "lblConfirm";
            this.lblConfirm.Size = new System.Drawing.Size(150, 20);
            this.lblConfirm.TabIndex = 4;
            this.lblConfirm.Text = "Подтверждение";
            //
            // tbxConfirm
            //
            this.tbxConfirm.Location = new System.Drawing.Point(168, 68);
            this.tbxConfirm.Name = "tbxConfirm";
            this.tbxConfirm.Size = new System.Drawing.Size(240, 20);
            this.tbxConfirm.TabIndex = 5;
            this.tbxConfirm.PasswordChar = '*';
            //
            // chbxShutdown
            //
            this.chbxShutdown.AutoSize = true;
            this.chbxShutdown.Location = new System.Drawing.Point(168, 96);
            this.chbxShutdown.Name = "chbxShutdown";
            this.chbxShutdown.TabIndex = 6;
            this.chbxShutdown.Text = "Перезагрузить контроллер";
            this.chbxShutdown.UseVisualStyleBackColor = true;
            //
            // btnCancel
            //
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.Location = new System.Drawing.Point(321, 132);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(81, 25);
            this.btnCancel.TabIndex = 7;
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
            this.btnOK.TabIndex = 8;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            //
            // FrmSetPassword
            //
            this.ClientSize = new System.Drawing.Size(420, 169);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.chbxShutdown);
            this.Controls.Add(this.tbxConfirm);
            this.Controls.Add(this.lblConfirm);
            this.Controls.Add(this.tbxPassword);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.cbxUserType);
            this.Controls.Add(this.lblUserType);
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmSetPassword";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Установка пароля";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
