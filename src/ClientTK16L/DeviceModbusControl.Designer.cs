using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ClientTK16L
{
	public partial class DeviceModbusControl : UserControl
	{
		private static readonly DeviceModbusControl _deviceModbusControl = new DeviceModbusControl();
		private IContainer components;
		private ImageList imageList;
		private TabControl tabControl;
		private TabPage tabPage2;
		private TabPage tabPage1;
		private System.Windows.Forms.PropertyGrid propsDeviceParams;
		private Splitter splitter1;
		private Panel panel6;
		private Button btnReadState;
		private GroupBox groupBox1;
		private Panel panel4;
		private System.Windows.Forms.PropertyGrid propsStateCommand;
		private Panel panel5;
		private Label lblStateCommand;
		private Splitter splitter2;
		private Panel panel2;
		private ListBox lbxCommands;
		private Panel panel3;
		private Label label2;
		private Panel panel1;
		private TextBox tbxDateTime;
		private Label label1;
		private Splitter splitter3;
		private Timer tmTimeout;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeviceModbusControl));
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.tmTimeout = new System.Windows.Forms.Timer(this.components);
			this.tabControl = new System.Windows.Forms.TabControl();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.splitter3 = new System.Windows.Forms.Splitter();
			this.panel4 = new System.Windows.Forms.Panel();
			this.propsStateCommand = new System.Windows.Forms.PropertyGrid();
			this.panel5 = new System.Windows.Forms.Panel();
			this.lblStateCommand = new System.Windows.Forms.Label();
			this.splitter2 = new System.Windows.Forms.Splitter();
			this.panel2 = new System.Windows.Forms.Panel();
			this.lbxCommands = new System.Windows.Forms.ListBox();
			this.panel3 = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.tbxDateTime = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.panel6 = new System.Windows.Forms.Panel();
			this.btnReadState = new System.Windows.Forms.Button();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.propsDeviceParams = new System.Windows.Forms.PropertyGrid();
			this.tabControl.SuspendLayout();
			this.tabPage2.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.panel4.SuspendLayout();
			this.panel5.SuspendLayout();
			this.panel2.SuspendLayout();
			this.panel3.SuspendLayout();
			this.panel1.SuspendLayout();
			this.panel6.SuspendLayout();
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
			this.tabControl.Dock = DockStyle.Fill;
			this.tabControl.Location = new System.Drawing.Point(0, 0);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(590, 336);
			this.tabControl.TabIndex = 0;
			// 
			// tabPage2
			// 
			this.tabPage2.Controls.Add(this.groupBox1);
			this.tabPage2.Controls.Add(this.panel6);
			this.tabPage2.Location = new System.Drawing.Point(4, 22);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage2.Size = new System.Drawing.Size(582, 310);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "Состояние ModbusUniversal";
			this.tabPage2.UseVisualStyleBackColor = true;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.splitter3);
			this.groupBox1.Controls.Add(this.panel4);
			this.groupBox1.Controls.Add(this.splitter2);
			this.groupBox1.Controls.Add(this.panel2);
			this.groupBox1.Controls.Add(this.panel1);
			this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBox1.Location = new System.Drawing.Point(3, 53);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(576, 254);
			this.groupBox1.TabIndex = 24;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Состояние ModbusUniversal";
			// 
			// splitter3
			// 
			this.splitter3.Location = new System.Drawing.Point(469, 50);
			this.splitter3.Name = "splitter3";
			this.splitter3.Size = new System.Drawing.Size(3, 201);
			this.splitter3.TabIndex = 51;
			this.splitter3.TabStop = false;
			// 
			// panel4
			// 
			this.panel4.Controls.Add(this.propsStateCommand);
			this.panel4.Controls.Add(this.panel5);
			this.panel4.Dock = System.Windows.Forms.DockStyle.Left;
			this.panel4.Location = new System.Drawing.Point(174, 50);
			this.panel4.Name = "panel4";
			this.panel4.Size = new System.Drawing.Size(295, 201);
			this.panel4.TabIndex = 50;
			// 
			// propsStateCommand
			// 
			this.propsStateCommand.CommandsDisabledLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(133)))), ((int)(((byte)(133)))), ((int)(((byte)(133)))));
			this.propsStateCommand.Dock = DockStyle.Fill;
			this.propsStateCommand.HelpBackColor = System.Drawing.SystemColors.Info;
			this.propsStateCommand.Location = new System.Drawing.Point(0, 15);
			this.propsStateCommand.Name = "propsStateCommand";
			this.propsStateCommand.Size = new System.Drawing.Size(295, 186);
			this.propsStateCommand.TabIndex = 15;
			this.propsStateCommand.ToolbarVisible = false;
			// 
			// panel5
			// 
			this.panel5.Controls.Add(this.lblStateCommand);
			this.panel5.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel5.Location = new System.Drawing.Point(0, 0);
			this.panel5.Name = "panel5";
			this.panel5.Size = new System.Drawing.Size(295, 15);
			this.panel5.TabIndex = 1;
			// 
			// lblStateCommand
			// 
			this.lblStateCommand.AutoSize = true;
			this.lblStateCommand.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblStateCommand.Location = new System.Drawing.Point(0, 0);
			this.lblStateCommand.Name = "lblStateCommand";
			this.lblStateCommand.Size = new System.Drawing.Size(109, 13);
			this.lblStateCommand.TabIndex = 46;
			this.lblStateCommand.Text = "Параметы команды";
			// 
			// splitter2
			// 
			this.splitter2.Location = new System.Drawing.Point(171, 50);
			this.splitter2.Name = "splitter2";
			this.splitter2.Size = new System.Drawing.Size(3, 201);
			this.splitter2.TabIndex = 49;
			this.splitter2.TabStop = false;
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.lbxCommands);
			this.panel2.Controls.Add(this.panel3);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Left;
			this.panel2.Location = new System.Drawing.Point(3, 50);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(168, 201);
			this.panel2.TabIndex = 48;
			// 
			// lbxCommands
			// 
			this.lbxCommands.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lbxCommands.FormattingEnabled = true;
			this.lbxCommands.Location = new System.Drawing.Point(0, 15);
			this.lbxCommands.Name = "lbxCommands";
			this.lbxCommands.Size = new System.Drawing.Size(168, 186);
			this.lbxCommands.TabIndex = 45;
			this.lbxCommands.SelectedIndexChanged += new System.EventHandler(this.lbxCommands_SelectedIndexChanged);
			// 
			// panel3
			// 
			this.panel3.Controls.Add(this.label2);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel3.Location = new System.Drawing.Point(0, 0);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(168, 15);
			this.panel3.TabIndex = 0;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Dock = System.Windows.Forms.DockStyle.Top;
			this.label2.Location = new System.Drawing.Point(0, 0);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(85, 13);
			this.label2.TabIndex = 46;
			this.label2.Text = "Список команд";
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.tbxDateTime);
			this.panel1.Controls.Add(this.label1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(3, 16);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(570, 34);
			this.panel1.TabIndex = 47;
			// 
			// tbxDateTime
			// 
			this.tbxDateTime.Location = new System.Drawing.Point(104, 8);
			this.tbxDateTime.Name = "tbxDateTime";
			this.tbxDateTime.ReadOnly = true;
			this.tbxDateTime.Size = new System.Drawing.Size(120, 20);
			this.tbxDateTime.TabIndex = 45;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(11, 10);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(87, 13);
			this.label1.TabIndex = 44;
			this.label1.Text = "Текущее время";
			// 
			// panel6
			// 
			this.panel6.Controls.Add(this.btnReadState);
			this.panel6.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel6.Location = new System.Drawing.Point(3, 3);
			this.panel6.Name = "panel6";
			this.panel6.Size = new System.Drawing.Size(576, 50);
			this.panel6.TabIndex = 23;
			// 
			// btnReadState
			// 
			this.btnReadState.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnReadState.ImageIndex = 0;
			this.btnReadState.ImageList = this.imageList;
			this.btnReadState.Location = new System.Drawing.Point(22, 14);
			this.btnReadState.Name = "btnReadState";
			this.btnReadState.Size = new System.Drawing.Size(75, 23);
			this.btnReadState.TabIndex = 9;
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
			this.tabPage1.Size = new System.Drawing.Size(582, 310);
			this.tabPage1.TabIndex = 2;
			this.tabPage1.Text = "Параметры ModbusUniversal";
			this.tabPage1.UseVisualStyleBackColor = true;
			// 
			// splitter1
			// 
			this.splitter1.Location = new System.Drawing.Point(353, 3);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(3, 304);
			this.splitter1.TabIndex = 15;
			this.splitter1.TabStop = false;
			// 
			// propsDeviceParams
			// 
			this.propsDeviceParams.Dock = System.Windows.Forms.DockStyle.Left;
			this.propsDeviceParams.HelpBackColor = System.Drawing.SystemColors.Info;
			this.propsDeviceParams.Location = new System.Drawing.Point(3, 3);
			this.propsDeviceParams.Name = "propsDeviceParams";
			this.propsDeviceParams.Size = new System.Drawing.Size(350, 304);
			this.propsDeviceParams.TabIndex = 14;
			this.propsDeviceParams.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propsDeviceParams_PropertyValueChanged);
			// 
			// DeviceModbusControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoScroll = true;
			this.Controls.Add(this.tabControl);
			this.Name = "DeviceModbusControl";
			this.Size = new System.Drawing.Size(590, 336);
			this.tabControl.ResumeLayout(false);
			this.tabPage2.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.panel4.ResumeLayout(false);
			this.panel5.ResumeLayout(false);
			this.panel5.PerformLayout();
			this.panel2.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.panel3.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.panel6.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion
	}
}
