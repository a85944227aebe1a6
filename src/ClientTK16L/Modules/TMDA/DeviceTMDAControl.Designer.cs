namespace ClientTK16L.Modules.TMDA
{
	partial class DeviceTMDAControl
	{
		private System.ComponentModel.IContainer components;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeviceTMDAControl));
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.tmTimeout = new System.Windows.Forms.Timer(this.components);
			this.tabControl = new System.Windows.Forms.TabControl();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.tbxState = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.tbxDateTime = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.lbxStateTIR = new System.Windows.Forms.ListBox();
			this.lblStateTIR = new System.Windows.Forms.Label();
			this.lbxStateTIT = new System.Windows.Forms.ListBox();
			this.lblStateTIT = new System.Windows.Forms.Label();
			this.lbxStateTS = new System.Windows.Forms.ListBox();
			this.lblStateTS = new System.Windows.Forms.Label();
			this.btnReadState = new System.Windows.Forms.Button();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.propsDeviceParams = new System.Windows.Forms.PropertyGrid();
			this.tabControl.SuspendLayout();
			this.tabPage2.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.SuspendLayout();
			// 
			// imageList
			// 
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Magenta;
			this.imageList.Images.SetKeyName(0, "refresh_16.bmp");
			this.imageList.Images.SetKeyName(1, "pencil_16.bmp");
			// 
			// tmTimeout
			// 
			this.tmTimeout.Interval = 1000;
			this.tmTimeout.Tick += new System.EventHandler(this.tmTimeout_Tick);
			// 
			// tabControl
			// 
			this.tabControl.Controls.Add(this.tabPage2);
			this.tabControl.Controls.Add(this.tabPage1);
			this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl.Location = new System.Drawing.Point(0, 0);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(455, 289);
			this.tabControl.TabIndex = 0;
			// 
			// tabPage2
			// 
			this.tabPage2.Controls.Add(this.groupBox1);
			this.tabPage2.Controls.Add(this.btnReadState);
			this.tabPage2.Location = new System.Drawing.Point(4, 22);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage2.Size = new System.Drawing.Size(447, 263);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "Состояние ТМДА";
			this.tabPage2.UseVisualStyleBackColor = true;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.tbxState);
			this.groupBox1.Controls.Add(this.label6);
			this.groupBox1.Controls.Add(this.tbxDateTime);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.lbxStateTIR);
			this.groupBox1.Controls.Add(this.lblStateTIR);
			this.groupBox1.Controls.Add(this.lbxStateTIT);
			this.groupBox1.Controls.Add(this.lblStateTIT);
			this.groupBox1.Controls.Add(this.lbxStateTS);
			this.groupBox1.Controls.Add(this.lblStateTS);
			this.groupBox1.Location = new System.Drawing.Point(6, 61);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(332, 176);
			this.groupBox1.TabIndex = 22;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Состояние ТМДА";
			// 
			// tbxState
			// 
			this.tbxState.Location = new System.Drawing.Point(142, 40);
			this.tbxState.Name = "tbxState";
			this.tbxState.ReadOnly = true;
			this.tbxState.Size = new System.Drawing.Size(150, 20);
			this.tbxState.TabIndex = 45;
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(139, 24);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(61, 13);
			this.label6.TabIndex = 44;
			this.label6.Text = "Состояние";
			// 
			// tbxDateTime
			// 
			this.tbxDateTime.Location = new System.Drawing.Point(14, 40);
			this.tbxDateTime.Name = "tbxDateTime";
			this.tbxDateTime.ReadOnly = true;
			this.tbxDateTime.Size = new System.Drawing.Size(120, 20);
			this.tbxDateTime.TabIndex = 43;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(11, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(87, 13);
			this.label1.TabIndex = 42;
			this.label1.Text = "Текущее время";
			// 
			// lbxStateTIR
			// 
			this.lbxStateTIR.FormattingEnabled = true;
			this.lbxStateTIR.Location = new System.Drawing.Point(215, 79);
			this.lbxStateTIR.Name = "lbxStateTIR";
			this.lbxStateTIR.Size = new System.Drawing.Size(100, 82);
			this.lbxStateTIR.TabIndex = 41;
			// 
			// lblStateTIR
			// 
			this.lblStateTIR.AutoSize = true;
			this.lblStateTIR.Location = new System.Drawing.Point(212, 63);
			this.lblStateTIR.Name = "lblStateTIR";
			this.lblStateTIR.Size = new System.Drawing.Size(80, 13);
			this.lblStateTIR.TabIndex = 40;
			this.lblStateTIR.Text = "Значение ТИР";
			// 
			// lbxStateTIT
			// 
			this.lbxStateTIT.FormattingEnabled = true;
			this.lbxStateTIT.Location = new System.Drawing.Point(114, 79);
			this.lbxStateTIT.Name = "lbxStateTIT";
			this.lbxStateTIT.Size = new System.Drawing.Size(100, 82);
			this.lbxStateTIT.TabIndex = 37;
			// 
			// lblStateTIT
			// 
			this.lblStateTIT.AutoSize = true;
			this.lblStateTIT.Location = new System.Drawing.Point(111, 63);
			this.lblStateTIT.Name = "lblStateTIT";
			this.lblStateTIT.Size = new System.Drawing.Size(80, 13);
			this.lblStateTIT.TabIndex = 36;
			this.lblStateTIT.Text = "Значение ТИТ";
			// 
			// lbxStateTS
			// 
			this.lbxStateTS.BackColor = System.Drawing.SystemColors.Window;
			this.lbxStateTS.FormattingEnabled = true;
			this.lbxStateTS.Location = new System.Drawing.Point(13, 79);
			this.lbxStateTS.Name = "lbxStateTS";
			this.lbxStateTS.Size = new System.Drawing.Size(100, 82);
			this.lbxStateTS.TabIndex = 35;
			// 
			// lblStateTS
			// 
			this.lblStateTS.AutoSize = true;
			this.lblStateTS.Location = new System.Drawing.Point(10, 63);
			this.lblStateTS.Name = "lblStateTS";
			this.lblStateTS.Size = new System.Drawing.Size(78, 13);
			this.lblStateTS.TabIndex = 34;
			this.lblStateTS.Text = "Состояние ТС";
			// 
			// btnReadState
			// 
			this.btnReadState.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnReadState.ImageIndex = 0;
			this.btnReadState.ImageList = this.imageList;
			this.btnReadState.Location = new System.Drawing.Point(21, 21);
			this.btnReadState.Name = "btnReadState";
			this.btnReadState.Size = new System.Drawing.Size(75, 23);
			this.btnReadState.TabIndex = 8;
			this.btnReadState.Text = "Считать";
			this.btnReadState.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnReadState.UseVisualStyleBackColor = true;
			this.btnReadState.Click += new System.EventHandler(this.btnReadState_Click);
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.splitter1);
			this.tabPage1.Controls.Add(this.propsDeviceParams);
			this.tabPage1.Location = new System.Drawing.Point(4, 22);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage1.Size = new System.Drawing.Size(447, 263);
			this.tabPage1.TabIndex = 2;
			this.tabPage1.Text = "Параметры ТМДА";
			this.tabPage1.UseVisualStyleBackColor = true;
			// 
			// splitter1
			// 
			this.splitter1.Location = new System.Drawing.Point(353, 3);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(3, 257);
			this.splitter1.TabIndex = 15;
			this.splitter1.TabStop = false;
			// 
			// propsDeviceParams
			// 
			this.propsDeviceParams.Dock = System.Windows.Forms.DockStyle.Left;
			this.propsDeviceParams.HelpBackColor = System.Drawing.SystemColors.Info;
			this.propsDeviceParams.Location = new System.Drawing.Point(3, 3);
			this.propsDeviceParams.Name = "propsDeviceParams";
			this.propsDeviceParams.Size = new System.Drawing.Size(350, 257);
			this.propsDeviceParams.TabIndex = 14;
			this.propsDeviceParams.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propsDeviceParams_PropertyValueChanged);
			// 
			// DeviceTMDAControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoScroll = true;
			this.Controls.Add(this.tabControl);
			this.Name = "DeviceTMDAControl";
			this.Size = new System.Drawing.Size(455, 289);
			this.tabControl.ResumeLayout(false);
			this.tabPage2.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.tabPage1.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.ImageList imageList;
		private System.Windows.Forms.Timer tmTimeout;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.Button btnReadState;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.PropertyGrid propsDeviceParams;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.ListBox lbxStateTIR;
		private System.Windows.Forms.Label lblStateTIR;
		private System.Windows.Forms.ListBox lbxStateTIT;
		private System.Windows.Forms.Label lblStateTIT;
		private System.Windows.Forms.ListBox lbxStateTS;
		private System.Windows.Forms.Label lblStateTS;
		private System.Windows.Forms.TextBox tbxState;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox tbxDateTime;
		private System.Windows.Forms.Label label1;
	}
}
