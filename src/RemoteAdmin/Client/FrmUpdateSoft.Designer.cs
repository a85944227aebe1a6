namespace RemoteAdmin.Client 
{
	partial class FrmUpdateSoft
	{
		/// <summary>
		/// Designer variable used to keep track of non-visual components.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		
		/// <summary>
		/// Disposes resources used by the form.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnChangeIpAddress = new System.Windows.Forms.Button();
            this.btnDeeleteIpAddress = new System.Windows.Forms.Button();
            this.btnAddIpAddress = new System.Windows.Forms.Button();
            this.tbxProgramDirectory = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.btnBrowseNewVersion = new System.Windows.Forms.Button();
            this.tbxProgramNewVersionDirectory = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.lbxIpAddress = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.browserNewVersion = new System.Windows.Forms.FolderBrowserDialog();
            this.openFileStartup = new System.Windows.Forms.OpenFileDialog();
            this.gbxParams = new System.Windows.Forms.GroupBox();
            this.chbxCompress = new System.Windows.Forms.CheckBox();
            this.chbxReplaceShutdown = new System.Windows.Forms.CheckBox();
            this.numCountTry = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.chbxAutoMode = new System.Windows.Forms.CheckBox();
            this.label5 = new System.Windows.Forms.Label();
            this.numSizePortion = new System.Windows.Forms.NumericUpDown();
            this.btnBrowseStartup = new System.Windows.Forms.Button();
            this.tbxFileStartup = new System.Windows.Forms.TextBox();
            this.btnParams = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.gbxParams.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numCountTry)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numSizePortion)).BeginInit();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(211, 265);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Отмена";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(130, 265);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "ОК";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btnChangeIpAddress);
            this.groupBox1.Controls.Add(this.btnDeeleteIpAddress);
            this.groupBox1.Controls.Add(this.btnAddIpAddress);
            this.groupBox1.Controls.Add(this.tbxProgramDirectory);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.btnBrowseNewVersion);
            this.groupBox1.Controls.Add(this.tbxProgramNewVersionDirectory);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.lbxIpAddress);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(12, 7);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(274, 240);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            // 
            // btnChangeIpAddress
            // 
            this.btnChangeIpAddress.Location = new System.Drawing.Point(202, 89);
            this.btnChangeIpAddress.Name = "btnChangeIpAddress";
            this.btnChangeIpAddress.Size = new System.Drawing.Size(66, 23);
            this.btnChangeIpAddress.TabIndex = 22;
            this.btnChangeIpAddress.Text = "Изменить";
            this.btnChangeIpAddress.UseVisualStyleBackColor = true;
            this.btnChangeIpAddress.Click += new System.EventHandler(this.btnChangeIpAddress_Click);
            // 
            // btnDeeleteIpAddress
            // 
            this.btnDeeleteIpAddress.Location = new System.Drawing.Point(202, 60);
            this.btnDeeleteIpAddress.Name = "btnDeeleteIpAddress";
            this.btnDeeleteIpAddress.Size = new System.Drawing.Size(66, 23);
            this.btnDeeleteIpAddress.TabIndex = 15;
            this.btnDeeleteIpAddress.Text = "Удалить";
            this.btnDeeleteIpAddress.UseVisualStyleBackColor = true;
            this.btnDeeleteIpAddress.Click += new System.EventHandler(this.btnDeeleteIpAddress_Click);
            // 
            // btnAddIpAddress
            // 
            this.btnAddIpAddress.Location = new System.Drawing.Point(202, 31);
            this.btnAddIpAddress.Name = "btnAddIpAddress";
            this.btnAddIpAddress.Size = new System.Drawing.Size(66, 23);
            this.btnAddIpAddress.TabIndex = 14;
            this.btnAddIpAddress.Text = "Добавить";
            this.btnAddIpAddress.UseVisualStyleBackColor = true;
            this.btnAddIpAddress.Click += new System.EventHandler(this.btnAddIpAddress_Click);
            // 
            // tbxProgramDirectory
            // 
            this.tbxProgramDirectory.Location = new System.Drawing.Point(23, 146);
            this.tbxProgramDirectory.Name = "tbxProgramDirectory";
            this.tbxProgramDirectory.Size = new System.Drawing.Size(227, 20);
            this.tbxProgramDirectory.TabIndex = 13;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(20, 130);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(183, 13);
            this.label4.TabIndex = 12;
            this.label4.Text = "Путь к программе на контроллере";
            // 
            // btnBrowseNewVersion
            // 
            this.btnBrowseNewVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btnBrowseNewVersion.Location = new System.Drawing.Point(226, 194);
            this.btnBrowseNewVersion.Name = "btnBrowseNewVersion";
            this.btnBrowseNewVersion.Size = new System.Drawing.Size(24, 23);
            this.btnBrowseNewVersion.TabIndex = 11;
            this.btnBrowseNewVersion.Text = "...";
            this.btnBrowseNewVersion.UseVisualStyleBackColor = true;
            this.btnBrowseNewVersion.Click += new System.EventHandler(this.btnBrowseNewVersion_Click);
            // 
            // tbxProgramNewVersionDirectory
            // 
            this.tbxProgramNewVersionDirectory.Location = new System.Drawing.Point(23, 196);
            this.tbxProgramNewVersionDirectory.Name = "tbxProgramNewVersionDirectory";
            this.tbxProgramNewVersionDirectory.Size = new System.Drawing.Size(203, 20);
            this.tbxProgramNewVersionDirectory.TabIndex = 7;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(22, 180);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(174, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "Путь к новой версии программы";
            // 
            // lbxIpAddress
            // 
            this.lbxIpAddress.FormattingEnabled = true;
            this.lbxIpAddress.Location = new System.Drawing.Point(23, 31);
            this.lbxIpAddress.Name = "lbxIpAddress";
            this.lbxIpAddress.Size = new System.Drawing.Size(173, 82);
            this.lbxIpAddress.TabIndex = 5;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(20, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(176, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Список IP адресов контроллеров";
            // 
            // openFileStartup
            // 
            this.openFileStartup.FileName = "openFileDialog1";
            // 
            // gbxParams
            // 
            this.gbxParams.Controls.Add(this.chbxCompress);
            this.gbxParams.Controls.Add(this.chbxReplaceShutdown);
            this.gbxParams.Controls.Add(this.numCountTry);
            this.gbxParams.Controls.Add(this.label6);
            this.gbxParams.Controls.Add(this.chbxAutoMode);
            this.gbxParams.Controls.Add(this.label5);
            this.gbxParams.Controls.Add(this.numSizePortion);
            this.gbxParams.Controls.Add(this.btnBrowseStartup);
            this.gbxParams.Controls.Add(this.tbxFileStartup);
            this.gbxParams.Location = new System.Drawing.Point(12, 298);
            this.gbxParams.Name = "gbxParams";
            this.gbxParams.Size = new System.Drawing.Size(274, 222);
            this.gbxParams.TabIndex = 8;
            this.gbxParams.TabStop = false;
            this.gbxParams.Text = "Параметры";
            // 
            // chbxCompress
            // 
            this.chbxCompress.AutoSize = true;
            this.chbxCompress.Location = new System.Drawing.Point(24, 106);
            this.chbxCompress.Name = "chbxCompress";
            this.chbxCompress.Size = new System.Drawing.Size(113, 17);
            this.chbxCompress.TabIndex = 32;
            this.chbxCompress.Text = "Сжимать данные";
            this.chbxCompress.UseVisualStyleBackColor = true;
            // 
            // chbxReplaceShutdown
            // 
            this.chbxReplaceShutdown.AutoSize = true;
            this.chbxReplaceShutdown.Location = new System.Drawing.Point(23, 24);
            this.chbxReplaceShutdown.Name = "chbxReplaceShutdown";
            this.chbxReplaceShutdown.Size = new System.Drawing.Size(232, 43);
            this.chbxReplaceShutdown.TabIndex = 31;
            this.chbxReplaceShutdown.Text = "Заменить файл автозапуска и\r\nперегрузиться перед обновлением\r\n(используется для TK" +
                "16L-31 c экраном).";
            this.chbxReplaceShutdown.UseVisualStyleBackColor = true;
            this.chbxReplaceShutdown.Click += new System.EventHandler(this.chbxReplaceShutdown_CheckedChanged);
            // 
            // numCountTry
            // 
            this.numCountTry.Location = new System.Drawing.Point(151, 150);
            this.numCountTry.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numCountTry.Name = "numCountTry";
            this.numCountTry.Size = new System.Drawing.Size(99, 20);
            this.numCountTry.TabIndex = 30;
            this.numCountTry.Value = new decimal(new int[] {
            3,
            0,
            0,
            0});
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(148, 134);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(87, 13);
            this.label6.TabIndex = 29;
            this.label6.Text = "Кол-во попыток";
            // 
            // chbxAutoMode
            // 
            this.chbxAutoMode.AutoSize = true;
            this.chbxAutoMode.Location = new System.Drawing.Point(24, 184);
            this.chbxAutoMode.Name = "chbxAutoMode";
            this.chbxAutoMode.Size = new System.Drawing.Size(147, 17);
            this.chbxAutoMode.TabIndex = 28;
            this.chbxAutoMode.Text = "Автоматический режим";
            this.chbxAutoMode.UseVisualStyleBackColor = true;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(21, 134);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(114, 13);
            this.label5.TabIndex = 27;
            this.label5.Text = "Размер порции, байт";
            // 
            // numSizePortion
            // 
            this.numSizePortion.Location = new System.Drawing.Point(24, 150);
            this.numSizePortion.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.numSizePortion.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numSizePortion.Name = "numSizePortion";
            this.numSizePortion.Size = new System.Drawing.Size(109, 20);
            this.numSizePortion.TabIndex = 26;
            this.numSizePortion.Value = new decimal(new int[] {
            32768,
            0,
            0,
            0});
            // 
            // btnBrowseStartup
            // 
            this.btnBrowseStartup.Enabled = false;
            this.btnBrowseStartup.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btnBrowseStartup.Location = new System.Drawing.Point(227, 71);
            this.btnBrowseStartup.Name = "btnBrowseStartup";
            this.btnBrowseStartup.Size = new System.Drawing.Size(24, 23);
            this.btnBrowseStartup.TabIndex = 25;
            this.btnBrowseStartup.Text = "...";
            this.btnBrowseStartup.UseVisualStyleBackColor = true;
            this.btnBrowseStartup.Click += new System.EventHandler(this.btnBrowseStartup_Click);
            // 
            // tbxFileStartup
            // 
            this.tbxFileStartup.Enabled = false;
            this.tbxFileStartup.Location = new System.Drawing.Point(49, 72);
            this.tbxFileStartup.Name = "tbxFileStartup";
            this.tbxFileStartup.Size = new System.Drawing.Size(178, 20);
            this.tbxFileStartup.TabIndex = 24;
            // 
            // btnParams
            // 
            this.btnParams.Location = new System.Drawing.Point(12, 265);
            this.btnParams.Name = "btnParams";
            this.btnParams.Size = new System.Drawing.Size(75, 23);
            this.btnParams.TabIndex = 9;
            this.btnParams.Text = "Параметры";
            this.btnParams.UseVisualStyleBackColor = true;
            this.btnParams.Click += new System.EventHandler(this.btnParams_Click);
            // 
            // FrmUpdateSoft
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(298, 532);
            this.Controls.Add(this.btnParams);
            this.Controls.Add(this.gbxParams);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmUpdateSoft";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Обновление ПО";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.gbxParams.ResumeLayout(false);
            this.gbxParams.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numCountTry)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numSizePortion)).EndInit();
            this.ResumeLayout(false);

		}

		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ListBox lbxIpAddress;
		private System.Windows.Forms.TextBox tbxProgramNewVersionDirectory;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox tbxProgramDirectory;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Button btnBrowseNewVersion;
		private System.Windows.Forms.Button btnAddIpAddress;
		private System.Windows.Forms.Button btnDeeleteIpAddress;
		private System.Windows.Forms.FolderBrowserDialog browserNewVersion;
		private System.Windows.Forms.OpenFileDialog openFileStartup;
		private System.Windows.Forms.Button btnChangeIpAddress;
		private System.Windows.Forms.GroupBox gbxParams;
		private System.Windows.Forms.CheckBox chbxCompress;
		private System.Windows.Forms.CheckBox chbxReplaceShutdown;
		private System.Windows.Forms.NumericUpDown numCountTry;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.CheckBox chbxAutoMode;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.NumericUpDown numSizePortion;
		private System.Windows.Forms.Button btnBrowseStartup;
		private System.Windows.Forms.TextBox tbxFileStartup;
		private System.Windows.Forms.Button btnParams;
	}
}
