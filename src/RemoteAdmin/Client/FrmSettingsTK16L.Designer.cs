namespace RemoteAdmin.Client
{
	partial class FrmSettingsTK16L
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button btnUploadSettings;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.OpenFileDialog uploadFileDialog;
		private System.Windows.Forms.ListView lvSettings;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ComboBox cbxTypeSettings;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnDownloadSettings;
		private System.Windows.Forms.Button btnDefault;
		private System.Windows.Forms.Button btnModifySettings;
		private System.Windows.Forms.CheckBox chbxShutdownController;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox tbxSettingsFileName;
		private System.Windows.Forms.ToolTip toolTip;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.tbxSettingsFileName = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.chbxShutdownController = new System.Windows.Forms.CheckBox();
			this.btnModifySettings = new System.Windows.Forms.Button();
			this.btnDefault = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.cbxTypeSettings = new System.Windows.Forms.ComboBox();
			this.lvSettings = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.btnDownloadSettings = new System.Windows.Forms.Button();
			this.btnUploadSettings = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.uploadFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this.tbxSettingsFileName);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.chbxShutdownController);
			this.groupBox1.Controls.Add(this.btnModifySettings);
			this.groupBox1.Controls.Add(this.btnDefault);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.cbxTypeSettings);
			this.groupBox1.Controls.Add(this.lvSettings);
			this.groupBox1.Location = new System.Drawing.Point(12, 3);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(410, 322);
			this.groupBox1.TabIndex = 8;
			this.groupBox1.TabStop = false;
			// 
			// tbxSettingsFileName
			// 
			this.tbxSettingsFileName.Location = new System.Drawing.Point(203, 80);
			this.tbxSettingsFileName.Name = "tbxSettingsFileName";
			this.tbxSettingsFileName.ReadOnly = true;
			this.tbxSettingsFileName.Size = new System.Drawing.Size(146, 20);
			this.tbxSettingsFileName.TabIndex = 12;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(200, 64);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(120, 13);
			this.label2.TabIndex = 11;
			this.label2.Text = "Имя файла настройки";
			// 
			// chbxShutdownController
			// 
			this.chbxShutdownController.AutoSize = true;
			this.chbxShutdownController.Location = new System.Drawing.Point(18, 30);
			this.chbxShutdownController.Name = "chbxShutdownController";
			this.chbxShutdownController.Size = new System.Drawing.Size(304, 17);
			this.chbxShutdownController.TabIndex = 10;
			this.chbxShutdownController.Text = "Перегрузить контроллер после закачивания настроек";
			this.chbxShutdownController.UseVisualStyleBackColor = true;
			// 
			// btnModifySettings
			// 
			this.btnModifySettings.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnModifySettings.Location = new System.Drawing.Point(207, 279);
			this.btnModifySettings.Name = "btnModifySettings";
			this.btnModifySettings.Size = new System.Drawing.Size(88, 23);
			this.btnModifySettings.TabIndex = 9;
			this.btnModifySettings.Text = "Изменить";
			this.toolTip.SetToolTip(this.btnModifySettings, "Изменить текущий параметр настройки");
			this.btnModifySettings.UseVisualStyleBackColor = true;
			this.btnModifySettings.Click += new System.EventHandler(this.btnModifySettings_Click);
			// 
			// btnDefault
			// 
			this.btnDefault.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnDefault.Location = new System.Drawing.Point(113, 279);
			this.btnDefault.Name = "btnDefault";
			this.btnDefault.Size = new System.Drawing.Size(88, 23);
			this.btnDefault.TabIndex = 5;
			this.btnDefault.Text = "По умолчанию";
			this.toolTip.SetToolTip(this.btnDefault, "Установить текущие настройки по умолчанию");
			this.btnDefault.UseVisualStyleBackColor = true;
			this.btnDefault.Click += new System.EventHandler(this.btnDefault_Click);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(15, 64);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(82, 13);
			this.label1.TabIndex = 4;
			this.label1.Text = "Тип настройки";
			// 
			// cbxTypeSettings
			// 
			this.cbxTypeSettings.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxTypeSettings.Location = new System.Drawing.Point(18, 80);
			this.cbxTypeSettings.Name = "cbxTypeSettings";
			this.cbxTypeSettings.Size = new System.Drawing.Size(179, 21);
			this.cbxTypeSettings.TabIndex = 3;
			this.cbxTypeSettings.SelectedIndexChanged += new System.EventHandler(this.cbxTypeSettings_SelectedIndexChanged);
			// 
			// lvSettings
			// 
			this.lvSettings.Alignment = System.Windows.Forms.ListViewAlignment.Default;
			this.lvSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lvSettings.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.columnHeader1,
				this.columnHeader2});
			this.lvSettings.FullRowSelect = true;
			this.lvSettings.HideSelection = false;
			this.lvSettings.Location = new System.Drawing.Point(6, 117);
			this.lvSettings.MultiSelect = false;
			this.lvSettings.Name = "lvSettings";
			this.lvSettings.Size = new System.Drawing.Size(398, 145);
			this.lvSettings.TabIndex = 2;
			this.lvSettings.UseCompatibleStateImageBehavior = false;
			this.lvSettings.View = System.Windows.Forms.View.Details;
			this.lvSettings.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lvSettings_MouseDoubleClick);
			this.lvSettings.Resize += new System.EventHandler(this.lvSettings_Resize);
			this.lvSettings.SelectedIndexChanged += new System.EventHandler(this.lvSettings_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Параметр";
			this.columnHeader1.Width = 258;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Значение";
			this.columnHeader2.Width = 106;
			// 
			// btnDownloadSettings
			// 
			this.btnDownloadSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnDownloadSettings.Location = new System.Drawing.Point(93, 343);
			this.btnDownloadSettings.Name = "btnDownloadSettings";
			this.btnDownloadSettings.Size = new System.Drawing.Size(75, 23);
			this.btnDownloadSettings.TabIndex = 6;
			this.btnDownloadSettings.Text = "Скачать";
			this.toolTip.SetToolTip(this.btnDownloadSettings, "Скачать настройки из контроллера");
			this.btnDownloadSettings.UseVisualStyleBackColor = true;
			this.btnDownloadSettings.Click += new System.EventHandler(this.btnDownload_Click);
			// 
			// btnUploadSettings
			// 
			this.btnUploadSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnUploadSettings.Location = new System.Drawing.Point(184, 343);
			this.btnUploadSettings.Name = "btnUploadSettings";
			this.btnUploadSettings.Size = new System.Drawing.Size(75, 23);
			this.btnUploadSettings.TabIndex = 0;
			this.btnUploadSettings.Text = "Сохранить";
			this.toolTip.SetToolTip(this.btnUploadSettings, "Закачать настройки на контроллер");
			this.btnUploadSettings.UseVisualStyleBackColor = true;
			this.btnUploadSettings.Click += new System.EventHandler(this.btnUpdate_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(275, 343);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 1;
			this.btnCancel.Text = "Отмена";
			this.toolTip.SetToolTip(this.btnCancel, "Закрыть форму");
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// FrmSettingsTK16L
			// 
			this.AcceptButton = this.btnUploadSettings;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(434, 388);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.btnDownloadSettings);
			this.Controls.Add(this.btnUploadSettings);
			this.Controls.Add(this.btnCancel);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(450, 426);
			this.Name = "FrmSettingsTK16L";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Настройки TK16L";
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
