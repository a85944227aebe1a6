namespace ClientTK16L
{
	partial class ControllerControl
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ControllerControl));
			this.gbxParams = new System.Windows.Forms.GroupBox();
			this.numPortRemoteAdmin = new System.Windows.Forms.NumericUpDown();
			this.label5 = new System.Windows.Forms.Label();
			this.numTimeout = new System.Windows.Forms.NumericUpDown();
			this.label4 = new System.Windows.Forms.Label();
			this.numPortTK16L = new System.Windows.Forms.NumericUpDown();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.tbxIPAddress = new System.Windows.Forms.TextBox();
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.tbxSerialNumber = new System.Windows.Forms.TextBox();
			this.lblSerialNumber = new System.Windows.Forms.Label();
			this.lblOSVersion = new System.Windows.Forms.Label();
			this.tbxOSVersion = new System.Windows.Forms.TextBox();
			this.lblProgramVersion = new System.Windows.Forms.Label();
			this.tbxProgramVersion = new System.Windows.Forms.TextBox();
			this.lblProtocolVersion = new System.Windows.Forms.Label();
			this.tbxProtocolVersion = new System.Windows.Forms.TextBox();
			this.btnReadDeviceInfo = new System.Windows.Forms.Button();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.tbxComment = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.tbxHeader = new System.Windows.Forms.TextBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.lblMetrologyMD5 = new System.Windows.Forms.Label();
			this.tbxMetrologyMD5 = new System.Windows.Forms.TextBox();
			this.lblMetrologyVersion = new System.Windows.Forms.Label();
			this.tbxMetrologyVersion = new System.Windows.Forms.TextBox();
			this.buttonGoDialup = new System.Windows.Forms.Button();
			this.btnWriteDeviceInfo = new System.Windows.Forms.Button();
			this.buttonExcel = new System.Windows.Forms.Button();
			this.gbxParams.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numPortRemoteAdmin)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numTimeout)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numPortTK16L)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.SuspendLayout();
			// 
			// gbxParams
			// 
			this.gbxParams.Controls.Add(this.numPortRemoteAdmin);
			this.gbxParams.Controls.Add(this.label5);
			this.gbxParams.Controls.Add(this.numTimeout);
			this.gbxParams.Controls.Add(this.label4);
			this.gbxParams.Controls.Add(this.numPortTK16L);
			this.gbxParams.Controls.Add(this.label2);
			this.gbxParams.Controls.Add(this.label1);
			this.gbxParams.Controls.Add(this.tbxIPAddress);
			this.gbxParams.Location = new System.Drawing.Point(0, 0);
			this.gbxParams.Name = "gbxParams";
			this.gbxParams.Size = new System.Drawing.Size(141, 238);
			this.gbxParams.TabIndex = 0;
			this.gbxParams.TabStop = false;
			this.gbxParams.Text = "Параметры контроллера";
			// 
			// numPortRemoteAdmin
			// 
			this.numPortRemoteAdmin.Location = new System.Drawing.Point(20, 152);
			this.numPortRemoteAdmin.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
			this.numPortRemoteAdmin.Name = "numPortRemoteAdmin";
			this.numPortRemoteAdmin.Size = new System.Drawing.Size(98, 20);
			this.numPortRemoteAdmin.TabIndex = 2;
			this.numPortRemoteAdmin.Validated += new System.EventHandler(this.numPortRemoteAdmin_Validated);
			this.numPortRemoteAdmin.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(17, 136);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(101, 13);
			this.label5.TabIndex = 9;
			this.label5.Text = "Порт RemoteAdmin";
			// 
			// numTimeout
			// 
			this.numTimeout.Location = new System.Drawing.Point(19, 201);
			this.numTimeout.Maximum = new decimal(new int[] {
            600,
            0,
            0,
            0});
			this.numTimeout.Name = "numTimeout";
			this.numTimeout.Size = new System.Drawing.Size(99, 20);
			this.numTimeout.TabIndex = 3;
			this.numTimeout.Validated += new System.EventHandler(this.numTimeout_Validated);
			this.numTimeout.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(17, 185);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(99, 13);
			this.label4.TabIndex = 7;
			this.label4.Text = "Таймаут ответа, с";
			// 
			// numPortTK16L
			// 
			this.numPortTK16L.Location = new System.Drawing.Point(20, 101);
			this.numPortTK16L.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
			this.numPortTK16L.Name = "numPortTK16L";
			this.numPortTK16L.Size = new System.Drawing.Size(98, 20);
			this.numPortTK16L.TabIndex = 1;
			this.numPortTK16L.Validated += new System.EventHandler(this.numPort_Validated);
			this.numPortTK16L.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(17, 85);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(67, 13);
			this.label2.TabIndex = 3;
			this.label2.Text = "Порт TK16L";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(17, 34);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(50, 13);
			this.label1.TabIndex = 1;
			this.label1.Text = "IP адрес";
			// 
			// tbxIPAddress
			// 
			this.tbxIPAddress.Location = new System.Drawing.Point(20, 50);
			this.tbxIPAddress.Name = "tbxIPAddress";
			this.tbxIPAddress.Size = new System.Drawing.Size(98, 20);
			this.tbxIPAddress.TabIndex = 0;
			this.tbxIPAddress.Validated += new System.EventHandler(this.tbxIPAddress_Validated);
			this.tbxIPAddress.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
			// 
			// errorProvider
			// 
			this.errorProvider.ContainerControl = this;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.tbxSerialNumber);
			this.groupBox1.Controls.Add(this.lblSerialNumber);
			this.groupBox1.Controls.Add(this.lblOSVersion);
			this.groupBox1.Controls.Add(this.tbxOSVersion);
			this.groupBox1.Controls.Add(this.lblProgramVersion);
			this.groupBox1.Controls.Add(this.tbxProgramVersion);
			this.groupBox1.Controls.Add(this.lblProtocolVersion);
			this.groupBox1.Controls.Add(this.tbxProtocolVersion);
			this.groupBox1.Location = new System.Drawing.Point(316, 0);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(306, 134);
			this.groupBox1.TabIndex = 1;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Состояние";
			// 
			// tbxSerialNumber
			// 
			this.tbxSerialNumber.Location = new System.Drawing.Point(21, 100);
			this.tbxSerialNumber.Name = "tbxSerialNumber";
			this.tbxSerialNumber.ReadOnly = true;
			this.tbxSerialNumber.Size = new System.Drawing.Size(265, 20);
			this.tbxSerialNumber.TabIndex = 23;
			// 
			// lblSerialNumber
			// 
			this.lblSerialNumber.AutoSize = true;
			this.lblSerialNumber.Location = new System.Drawing.Point(19, 69);
			this.lblSerialNumber.Name = "lblSerialNumber";
			this.lblSerialNumber.Size = new System.Drawing.Size(58, 26);
			this.lblSerialNumber.TabIndex = 22;
			this.lblSerialNumber.Text = "Серийный\r\nномер";
			// 
			// lblOSVersion
			// 
			this.lblOSVersion.AutoSize = true;
			this.lblOSVersion.Location = new System.Drawing.Point(82, 18);
			this.lblOSVersion.Name = "lblOSVersion";
			this.lblOSVersion.Size = new System.Drawing.Size(61, 26);
			this.lblOSVersion.TabIndex = 21;
			this.lblOSVersion.Text = "Версия\r\nобраза ОС";
			// 
			// tbxOSVersion
			// 
			this.tbxOSVersion.Location = new System.Drawing.Point(84, 46);
			this.tbxOSVersion.Name = "tbxOSVersion";
			this.tbxOSVersion.ReadOnly = true;
			this.tbxOSVersion.Size = new System.Drawing.Size(59, 20);
			this.tbxOSVersion.TabIndex = 20;
			// 
			// lblProgramVersion
			// 
			this.lblProgramVersion.AutoSize = true;
			this.lblProgramVersion.Location = new System.Drawing.Point(146, 19);
			this.lblProgramVersion.Name = "lblProgramVersion";
			this.lblProgramVersion.Size = new System.Drawing.Size(78, 26);
			this.lblProgramVersion.TabIndex = 19;
			this.lblProgramVersion.Text = "Программное\r\nобеспечение";
			// 
			// tbxProgramVersion
			// 
			this.tbxProgramVersion.Location = new System.Drawing.Point(149, 46);
			this.tbxProgramVersion.Name = "tbxProgramVersion";
			this.tbxProgramVersion.ReadOnly = true;
			this.tbxProgramVersion.Size = new System.Drawing.Size(137, 20);
			this.tbxProgramVersion.TabIndex = 18;
			// 
			// lblProtocolVersion
			// 
			this.lblProtocolVersion.AutoSize = true;
			this.lblProtocolVersion.Location = new System.Drawing.Point(18, 18);
			this.lblProtocolVersion.Name = "lblProtocolVersion";
			this.lblProtocolVersion.Size = new System.Drawing.Size(60, 26);
			this.lblProtocolVersion.TabIndex = 14;
			this.lblProtocolVersion.Text = "Версия\r\nпротокола";
			// 
			// tbxProtocolVersion
			// 
			this.tbxProtocolVersion.Location = new System.Drawing.Point(20, 46);
			this.tbxProtocolVersion.Name = "tbxProtocolVersion";
			this.tbxProtocolVersion.ReadOnly = true;
			this.tbxProtocolVersion.Size = new System.Drawing.Size(58, 20);
			this.tbxProtocolVersion.TabIndex = 13;
			// 
			// btnReadDeviceInfo
			// 
			this.btnReadDeviceInfo.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnReadDeviceInfo.ImageIndex = 0;
			this.btnReadDeviceInfo.ImageList = this.imageList;
			this.btnReadDeviceInfo.Location = new System.Drawing.Point(147, 244);
			this.btnReadDeviceInfo.Name = "btnReadDeviceInfo";
			this.btnReadDeviceInfo.Size = new System.Drawing.Size(75, 23);
			this.btnReadDeviceInfo.TabIndex = 15;
			this.btnReadDeviceInfo.Text = "Считать";
			this.btnReadDeviceInfo.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnReadDeviceInfo.UseVisualStyleBackColor = true;
			this.btnReadDeviceInfo.Click += new System.EventHandler(this.btnReadDeviceInfo_Click);
			// 
			// imageList
			// 
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Magenta;
			this.imageList.Images.SetKeyName(0, "refresh_16.bmp");
			this.imageList.Images.SetKeyName(1, "pencil_16.bmp");
			this.imageList.Images.SetKeyName(2, "Excel.gif");
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.tbxComment);
			this.groupBox2.Controls.Add(this.label7);
			this.groupBox2.Controls.Add(this.label6);
			this.groupBox2.Controls.Add(this.tbxHeader);
			this.groupBox2.Location = new System.Drawing.Point(147, 0);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(158, 238);
			this.groupBox2.TabIndex = 2;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Описание";
			// 
			// tbxComment
			// 
			this.tbxComment.Location = new System.Drawing.Point(21, 101);
			this.tbxComment.Multiline = true;
			this.tbxComment.Name = "tbxComment";
			this.tbxComment.ReadOnly = true;
			this.tbxComment.Size = new System.Drawing.Size(118, 72);
			this.tbxComment.TabIndex = 5;
			this.tbxComment.Validated += new System.EventHandler(this.tbxComment_Validated);
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(17, 85);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(77, 13);
			this.label7.TabIndex = 4;
			this.label7.Text = "Комментарии";
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(17, 31);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(61, 13);
			this.label6.TabIndex = 3;
			this.label6.Text = "Заголовок";
			// 
			// tbxHeader
			// 
			this.tbxHeader.Location = new System.Drawing.Point(20, 46);
			this.tbxHeader.Name = "tbxHeader";
			this.tbxHeader.ReadOnly = true;
			this.tbxHeader.Size = new System.Drawing.Size(119, 20);
			this.tbxHeader.TabIndex = 4;
			this.tbxHeader.Validated += new System.EventHandler(this.tbxHeader_Validated);
			this.tbxHeader.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.lblMetrologyMD5);
			this.groupBox3.Controls.Add(this.tbxMetrologyMD5);
			this.groupBox3.Controls.Add(this.lblMetrologyVersion);
			this.groupBox3.Controls.Add(this.tbxMetrologyVersion);
			this.groupBox3.Location = new System.Drawing.Point(316, 150);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(306, 88);
			this.groupBox3.TabIndex = 24;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Метрологически значимая часть ПО";
			// 
			// lblMetrologyMD5
			// 
			this.lblMetrologyMD5.AutoSize = true;
			this.lblMetrologyMD5.Location = new System.Drawing.Point(81, 23);
			this.lblMetrologyMD5.Name = "lblMetrologyMD5";
			this.lblMetrologyMD5.Size = new System.Drawing.Size(52, 13);
			this.lblMetrologyMD5.TabIndex = 19;
			this.lblMetrologyMD5.Text = "MD5 хэш";
			// 
			// tbxMetrologyMD5
			// 
			this.tbxMetrologyMD5.Location = new System.Drawing.Point(84, 39);
			this.tbxMetrologyMD5.Name = "tbxMetrologyMD5";
			this.tbxMetrologyMD5.ReadOnly = true;
			this.tbxMetrologyMD5.Size = new System.Drawing.Size(202, 20);
			this.tbxMetrologyMD5.TabIndex = 18;
			// 
			// lblMetrologyVersion
			// 
			this.lblMetrologyVersion.AutoSize = true;
			this.lblMetrologyVersion.Location = new System.Drawing.Point(18, 23);
			this.lblMetrologyVersion.Name = "lblMetrologyVersion";
			this.lblMetrologyVersion.Size = new System.Drawing.Size(44, 13);
			this.lblMetrologyVersion.TabIndex = 14;
			this.lblMetrologyVersion.Text = "Версия";
			// 
			// tbxMetrologyVersion
			// 
			this.tbxMetrologyVersion.Location = new System.Drawing.Point(20, 39);
			this.tbxMetrologyVersion.Name = "tbxMetrologyVersion";
			this.tbxMetrologyVersion.ReadOnly = true;
			this.tbxMetrologyVersion.Size = new System.Drawing.Size(58, 20);
			this.tbxMetrologyVersion.TabIndex = 13;
			// 
			// buttonGoDialup
			// 
			this.buttonGoDialup.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.buttonGoDialup.ImageList = this.imageList;
			this.buttonGoDialup.Location = new System.Drawing.Point(19, 244);
			this.buttonGoDialup.Name = "buttonGoDialup";
			this.buttonGoDialup.Size = new System.Drawing.Size(122, 23);
			this.buttonGoDialup.TabIndex = 25;
			this.buttonGoDialup.Text = "Перевести в DialUp";
			this.buttonGoDialup.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.buttonGoDialup.UseVisualStyleBackColor = true;
			this.buttonGoDialup.Click += new System.EventHandler(this.buttonGoDialup_Click);
			// 
			// btnWriteDeviceInfo
			// 
			this.btnWriteDeviceInfo.Enabled = false;
			this.btnWriteDeviceInfo.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnWriteDeviceInfo.ImageIndex = 1;
			this.btnWriteDeviceInfo.ImageList = this.imageList;
			this.btnWriteDeviceInfo.Location = new System.Drawing.Point(230, 244);
			this.btnWriteDeviceInfo.Name = "btnWriteDeviceInfo";
			this.btnWriteDeviceInfo.Size = new System.Drawing.Size(92, 23);
			this.btnWriteDeviceInfo.TabIndex = 26;
			this.btnWriteDeviceInfo.Text = "Установить";
			this.btnWriteDeviceInfo.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnWriteDeviceInfo.UseVisualStyleBackColor = true;
			this.btnWriteDeviceInfo.Click += new System.EventHandler(this.btnWriteDeviceInfo_Click);
			// 
			// buttonExcel
			// 
			this.buttonExcel.Enabled = false;
			this.buttonExcel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.buttonExcel.ImageIndex = 2;
			this.buttonExcel.ImageList = this.imageList;
			this.buttonExcel.Location = new System.Drawing.Point(328, 244);
			this.buttonExcel.Name = "buttonExcel";
			this.buttonExcel.Size = new System.Drawing.Size(121, 23);
			this.buttonExcel.TabIndex = 27;
			this.buttonExcel.Text = "Экспорт в Excel";
			this.buttonExcel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.buttonExcel.UseVisualStyleBackColor = true;
			this.buttonExcel.Click += new System.EventHandler(this.buttonExcel_Click);
			// 
			// ControllerControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.buttonExcel);
			this.Controls.Add(this.btnWriteDeviceInfo);
			this.Controls.Add(this.buttonGoDialup);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.gbxParams);
			this.Controls.Add(this.btnReadDeviceInfo);
			this.Name = "ControllerControl";
			this.Size = new System.Drawing.Size(645, 327);
			this.gbxParams.ResumeLayout(false);
			this.gbxParams.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.numPortRemoteAdmin)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numTimeout)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numPortTK16L)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.GroupBox gbxParams;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox tbxIPAddress;
		private System.Windows.Forms.NumericUpDown numTimeout;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.NumericUpDown numPortTK16L;
		private System.Windows.Forms.ErrorProvider errorProvider;
		private System.Windows.Forms.NumericUpDown numPortRemoteAdmin;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label lblProtocolVersion;
		private System.Windows.Forms.TextBox tbxProtocolVersion;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox tbxHeader;
		private System.Windows.Forms.TextBox tbxComment;
		private System.Windows.Forms.Button btnReadDeviceInfo;
		private System.Windows.Forms.ImageList imageList;
		private System.Windows.Forms.Label lblProgramVersion;
		private System.Windows.Forms.TextBox tbxProgramVersion;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Label lblMetrologyMD5;
		private System.Windows.Forms.TextBox tbxMetrologyMD5;
		private System.Windows.Forms.Label lblMetrologyVersion;
		private System.Windows.Forms.TextBox tbxMetrologyVersion;
		private System.Windows.Forms.Label lblOSVersion;
		private System.Windows.Forms.TextBox tbxOSVersion;
		private System.Windows.Forms.TextBox tbxSerialNumber;
		private System.Windows.Forms.Label lblSerialNumber;
		private System.Windows.Forms.Button buttonGoDialup;
		private System.Windows.Forms.Button btnWriteDeviceInfo;
		private System.Windows.Forms.Button buttonExcel;
	}
}
