namespace ClientTK16L
{
    partial class AdminControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdminControl));
            this.gbxParams = new System.Windows.Forms.GroupBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.btnRunTest = new System.Windows.Forms.Button();
            this.btnCommandRunTests = new System.Windows.Forms.Button();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.btnSettingsTK16L = new System.Windows.Forms.Button();
            this.btnUpdateSoft = new System.Windows.Forms.Button();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.btnSetDateTime = new System.Windows.Forms.Button();
            this.btnSetPassword = new System.Windows.Forms.Button();
            this.btnShutdown = new System.Windows.Forms.Button();
            this.btnCommandDelete = new System.Windows.Forms.Button();
            this.btnCommandBrowse = new System.Windows.Forms.Button();
            this.btnCommandRun = new System.Windows.Forms.Button();
            this.btnCommandDownload = new System.Windows.Forms.Button();
            this.btnCommandUpload = new System.Windows.Forms.Button();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.tvFileTree = new System.Windows.Forms.TreeView();
            this.cmFileTree = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.cmiCopyPath = new System.Windows.Forms.ToolStripMenuItem();
            this.ilImages = new System.Windows.Forms.ImageList(this.components);
            this.lblRootDirectory = new System.Windows.Forms.Label();
            this.gbxParams.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.cmFileTree.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbxParams
            // 
            this.gbxParams.Controls.Add(this.panel2);
            this.gbxParams.Controls.Add(this.splitter1);
            this.gbxParams.Controls.Add(this.groupBox3);
            this.gbxParams.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbxParams.Location = new System.Drawing.Point(0, 0);
            this.gbxParams.Name = "gbxParams";
            this.gbxParams.Size = new System.Drawing.Size(544, 284);
            this.gbxParams.TabIndex = 0;
            this.gbxParams.TabStop = false;
            this.gbxParams.Text = "Администрирование контроллера";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.panel1);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(161, 16);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(380, 265);
            this.panel2.TabIndex = 19;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.groupBox5);
            this.panel1.Controls.Add(this.groupBox6);
            this.panel1.Controls.Add(this.groupBox4);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(386, 265);
            this.panel1.TabIndex = 18;
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.btnRunTest);
            this.groupBox5.Controls.Add(this.btnCommandRunTests);
            this.groupBox5.Location = new System.Drawing.Point(194, 3);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(185, 85);
            this.groupBox5.TabIndex = 16;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Тесты";
            // 
            // btnRunTest
            // 
            this.btnRunTest.Location = new System.Drawing.Point(6, 55);
            this.btnRunTest.Name = "btnRunTest";
            this.btnRunTest.Size = new System.Drawing.Size(172, 23);
            this.btnRunTest.TabIndex = 7;
            this.btnRunTest.Text = "Выполнить тест";
            this.btnRunTest.UseVisualStyleBackColor = true;
            this.btnRunTest.Click += new System.EventHandler(this.btnRunTest_Click);
            // 
            // btnCommandRunTests
            // 
            this.btnCommandRunTests.Location = new System.Drawing.Point(6, 26);
            this.btnCommandRunTests.Name = "btnCommandRunTests";
            this.btnCommandRunTests.Size = new System.Drawing.Size(172, 23);
            this.btnCommandRunTests.TabIndex = 6;
            this.btnCommandRunTests.Text = "Выполнить тесты";
            this.btnCommandRunTests.UseVisualStyleBackColor = true;
            this.btnCommandRunTests.Click += new System.EventHandler(this.btnCommandRunTests_Click);
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.btnSettingsTK16L);
            this.groupBox6.Controls.Add(this.btnUpdateSoft);
            this.groupBox6.Location = new System.Drawing.Point(3, 3);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(185, 85);
            this.groupBox6.TabIndex = 15;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "Конфигурирование ПО";
            // 
            // btnSettingsTK16L
            // 
            this.btnSettingsTK16L.Location = new System.Drawing.Point(7, 55);
            this.btnSettingsTK16L.Name = "btnSettingsTK16L";
            this.btnSettingsTK16L.Size = new System.Drawing.Size(172, 23);
            this.btnSettingsTK16L.TabIndex = 8;
            this.btnSettingsTK16L.Text = "Настройка TK16L";
            this.btnSettingsTK16L.UseVisualStyleBackColor = true;
            this.btnSettingsTK16L.Click += new System.EventHandler(this.btnSettingsTK16L_Click);
            // 
            // btnUpdateSoft
            // 
            this.btnUpdateSoft.Location = new System.Drawing.Point(6, 26);
            this.btnUpdateSoft.Name = "btnUpdateSoft";
            this.btnUpdateSoft.Size = new System.Drawing.Size(172, 23);
            this.btnUpdateSoft.TabIndex = 7;
            this.btnUpdateSoft.Text = "Обновить ПО";
            this.btnUpdateSoft.UseVisualStyleBackColor = true;
            this.btnUpdateSoft.Click += new System.EventHandler(this.btnUpdateSoft_Click);
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.btnSetDateTime);
            this.groupBox4.Controls.Add(this.btnSetPassword);
            this.groupBox4.Controls.Add(this.btnShutdown);
            this.groupBox4.Controls.Add(this.btnCommandDelete);
            this.groupBox4.Controls.Add(this.btnCommandBrowse);
            this.groupBox4.Controls.Add(this.btnCommandRun);
            this.groupBox4.Controls.Add(this.btnCommandDownload);
            this.groupBox4.Controls.Add(this.btnCommandUpload);
            this.groupBox4.Location = new System.Drawing.Point(3, 87);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(376, 147);
            this.groupBox4.TabIndex = 14;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Команды";
            // 
            // btnSetDateTime
            // 
            this.btnSetDateTime.Location = new System.Drawing.Point(7, 109);
            this.btnSetDateTime.Name = "btnSetDateTime";
            this.btnSetDateTime.Size = new System.Drawing.Size(172, 23);
            this.btnSetDateTime.TabIndex = 9;
            this.btnSetDateTime.Text = "Установить время";
            this.btnSetDateTime.UseVisualStyleBackColor = true;
            this.btnSetDateTime.Visible = false;
            this.btnSetDateTime.Click += new System.EventHandler(this.btnSetDateTime_Click);
            // 
            // btnSetPassword
            // 
            this.btnSetPassword.Location = new System.Drawing.Point(6, 80);
            this.btnSetPassword.Name = "btnSetPassword";
            this.btnSetPassword.Size = new System.Drawing.Size(172, 23);
            this.btnSetPassword.TabIndex = 8;
            this.btnSetPassword.Text = "Установить пароль";
            this.btnSetPassword.UseVisualStyleBackColor = true;
            this.btnSetPassword.Click += new System.EventHandler(this.btnSetPassword_Click);
            // 
            // btnShutdown
            // 
            this.btnShutdown.Location = new System.Drawing.Point(6, 51);
            this.btnShutdown.Name = "btnShutdown";
            this.btnShutdown.Size = new System.Drawing.Size(172, 23);
            this.btnShutdown.TabIndex = 7;
            this.btnShutdown.Text = "Перегрузить контроллер";
            this.btnShutdown.UseVisualStyleBackColor = true;
            this.btnShutdown.Click += new System.EventHandler(this.btnShutdown_Click);
            // 
            // btnCommandDelete
            // 
            this.btnCommandDelete.Location = new System.Drawing.Point(197, 109);
            this.btnCommandDelete.Name = "btnCommandDelete";
            this.btnCommandDelete.Size = new System.Drawing.Size(172, 23);
            this.btnCommandDelete.TabIndex = 6;
            this.btnCommandDelete.Text = "Удалить файл";
            this.btnCommandDelete.UseVisualStyleBackColor = true;
            this.btnCommandDelete.Click += new System.EventHandler(this.btnCommandDelete_Click);
            // 
            // btnCommandBrowse
            // 
            this.btnCommandBrowse.Location = new System.Drawing.Point(6, 22);
            this.btnCommandBrowse.Name = "btnCommandBrowse";
            this.btnCommandBrowse.Size = new System.Drawing.Size(172, 23);
            this.btnCommandBrowse.TabIndex = 4;
            this.btnCommandBrowse.Text = "Просмотр файловой системы";
            this.btnCommandBrowse.UseVisualStyleBackColor = true;
            this.btnCommandBrowse.Click += new System.EventHandler(this.btnCommandBrowse_Click);
            // 
            // btnCommandRun
            // 
            this.btnCommandRun.Location = new System.Drawing.Point(198, 80);
            this.btnCommandRun.Name = "btnCommandRun";
            this.btnCommandRun.Size = new System.Drawing.Size(172, 23);
            this.btnCommandRun.TabIndex = 3;
            this.btnCommandRun.Text = "Выполнить файл";
            this.btnCommandRun.UseVisualStyleBackColor = true;
            this.btnCommandRun.Click += new System.EventHandler(this.btnCommandRun_Click);
            // 
            // btnCommandDownload
            // 
            this.btnCommandDownload.Location = new System.Drawing.Point(197, 22);
            this.btnCommandDownload.Name = "btnCommandDownload";
            this.btnCommandDownload.Size = new System.Drawing.Size(172, 23);
            this.btnCommandDownload.TabIndex = 1;
            this.btnCommandDownload.Text = "Скачать файл";
            this.btnCommandDownload.UseVisualStyleBackColor = true;
            this.btnCommandDownload.Click += new System.EventHandler(this.btnCommandDownload_Click);
            // 
            // btnCommandUpload
            // 
            this.btnCommandUpload.Location = new System.Drawing.Point(197, 51);
            this.btnCommandUpload.Name = "btnCommandUpload";
            this.btnCommandUpload.Size = new System.Drawing.Size(172, 23);
            this.btnCommandUpload.TabIndex = 0;
            this.btnCommandUpload.Text = "Закачать файл";
            this.btnCommandUpload.UseVisualStyleBackColor = true;
            this.btnCommandUpload.Click += new System.EventHandler(this.btnCommandUpload_Click);
            // 
            // splitter1
            // 
            this.splitter1.Location = new System.Drawing.Point(158, 16);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(3, 265);
            this.splitter1.TabIndex = 18;
            this.splitter1.TabStop = false;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.tvFileTree);
            this.groupBox3.Controls.Add(this.lblRootDirectory);
            this.groupBox3.Dock = System.Windows.Forms.DockStyle.Left;
            this.groupBox3.Location = new System.Drawing.Point(3, 16);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(155, 265);
            this.groupBox3.TabIndex = 16;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Файловая система";
            // 
            // tvFileTree
            // 
            this.tvFileTree.ContextMenuStrip = this.cmFileTree;
            this.tvFileTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvFileTree.ImageIndex = 0;
            this.tvFileTree.ImageList = this.ilImages;
            this.tvFileTree.Location = new System.Drawing.Point(3, 29);
            this.tvFileTree.Name = "tvFileTree";
            this.tvFileTree.SelectedImageIndex = 0;
            this.tvFileTree.Size = new System.Drawing.Size(149, 233);
            this.tvFileTree.TabIndex = 2;
            // 
            // cmFileTree
            // 
            this.cmFileTree.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmiCopyPath});
            this.cmFileTree.Name = "cmFileTree";
            this.cmFileTree.Size = new System.Drawing.Size(163, 26);
            // 
            // cmiCopyPath
            // 
            this.cmiCopyPath.Name = "cmiCopyPath";
            this.cmiCopyPath.Size = new System.Drawing.Size(162, 22);
            this.cmiCopyPath.Text = "Копировать путь";
            this.cmiCopyPath.Click += new System.EventHandler(this.cmiCopy_Click);
            // 
            // ilImages
            // 
            this.ilImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilImages.ImageStream")));
            this.ilImages.TransparentColor = System.Drawing.Color.Transparent;
            this.ilImages.Images.SetKeyName(0, "folder_closed_16x16.gif");
            this.ilImages.Images.SetKeyName(1, "flag1_16x16.gif");
            // 
            // lblRootDirectory
            // 
            this.lblRootDirectory.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblRootDirectory.Location = new System.Drawing.Point(3, 16);
            this.lblRootDirectory.Name = "lblRootDirectory";
            this.lblRootDirectory.Size = new System.Drawing.Size(149, 13);
            this.lblRootDirectory.TabIndex = 1;
            // 
            // AdminControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.gbxParams);
            this.Name = "AdminControl";
            this.Size = new System.Drawing.Size(544, 284);
            this.gbxParams.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.groupBox5.ResumeLayout(false);
            this.groupBox6.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.cmFileTree.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox gbxParams;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.TreeView tvFileTree;
        private System.Windows.Forms.Label lblRootDirectory;
        private System.Windows.Forms.ImageList ilImages;
        private System.Windows.Forms.ContextMenuStrip cmFileTree;
        private System.Windows.Forms.ToolStripMenuItem cmiCopyPath;
        private System.Windows.Forms.Splitter splitter1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.Button btnRunTest;
        private System.Windows.Forms.Button btnCommandRunTests;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.Button btnSettingsTK16L;
        private System.Windows.Forms.Button btnUpdateSoft;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.Button btnSetDateTime;
        private System.Windows.Forms.Button btnSetPassword;
        private System.Windows.Forms.Button btnShutdown;
        private System.Windows.Forms.Button btnCommandDelete;
        private System.Windows.Forms.Button btnCommandBrowse;
        private System.Windows.Forms.Button btnCommandRun;
        private System.Windows.Forms.Button btnCommandDownload;
        private System.Windows.Forms.Button btnCommandUpload;
    }
}
