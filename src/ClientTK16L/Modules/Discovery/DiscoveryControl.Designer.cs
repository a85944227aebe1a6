namespace ClientTK16L.Modules.Discovery
{
    partial class DiscoveryControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DiscoveryControl));
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.tmTimeout = new System.Windows.Forms.Timer(this.components);
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnWriteConfig = new System.Windows.Forms.Button();
            this.btnReadConfig = new System.Windows.Forms.Button();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.propsDeviceParams = new System.Windows.Forms.PropertyGrid();
            this.tabControl.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.panel1.SuspendLayout();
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
            this.tabControl.Controls.Add(this.tabPage3);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(562, 333);
            this.tabControl.TabIndex = 0;
            this.tabControl.TabStop = false;
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.panel1);
            this.tabPage3.Controls.Add(this.splitter1);
            this.tabPage3.Controls.Add(this.propsDeviceParams);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage3.Size = new System.Drawing.Size(554, 307);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Параметры Discovery";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnWriteConfig);
            this.panel1.Controls.Add(this.btnReadConfig);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(306, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(245, 301);
            this.panel1.TabIndex = 15;
            // 
            // btnWriteConfig
            // 
            this.btnWriteConfig.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnWriteConfig.ImageKey = "pencil_16.bmp";
            this.btnWriteConfig.ImageList = this.imageList;
            this.btnWriteConfig.Location = new System.Drawing.Point(17, 56);
            this.btnWriteConfig.Name = "btnWriteConfig";
            this.btnWriteConfig.Size = new System.Drawing.Size(80, 23);
            this.btnWriteConfig.TabIndex = 16;
            this.btnWriteConfig.Text = "Сохранить";
            this.btnWriteConfig.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnWriteConfig.UseVisualStyleBackColor = true;
            this.btnWriteConfig.Click += new System.EventHandler(this.btnWriteConfig_Click);
            // 
            // btnReadConfig
            // 
            this.btnReadConfig.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnReadConfig.ImageIndex = 0;
            this.btnReadConfig.ImageList = this.imageList;
            this.btnReadConfig.Location = new System.Drawing.Point(17, 27);
            this.btnReadConfig.Name = "btnReadConfig";
            this.btnReadConfig.Size = new System.Drawing.Size(80, 23);
            this.btnReadConfig.TabIndex = 15;
            this.btnReadConfig.Text = "Считать";
            this.btnReadConfig.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnReadConfig.UseVisualStyleBackColor = true;
            this.btnReadConfig.Click += new System.EventHandler(this.btnReadConfig_Click);
            // 
            // splitter1
            // 
            this.splitter1.Location = new System.Drawing.Point(303, 3);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(3, 301);
            this.splitter1.TabIndex = 14;
            this.splitter1.TabStop = false;
            // 
            // propsDeviceParams
            // 
            this.propsDeviceParams.Dock = System.Windows.Forms.DockStyle.Left;
            this.propsDeviceParams.HelpBackColor = System.Drawing.SystemColors.Info;
            this.propsDeviceParams.Location = new System.Drawing.Point(3, 3);
            this.propsDeviceParams.Name = "propsDeviceParams";
            this.propsDeviceParams.Size = new System.Drawing.Size(300, 301);
            this.propsDeviceParams.TabIndex = 13;
            this.propsDeviceParams.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propsDeviceParams_PropertyValueChanged);
            // 
            // DiscoveryControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.tabControl);
            this.Name = "DiscoveryControl";
            this.Size = new System.Drawing.Size(562, 333);
            this.tabControl.ResumeLayout(false);
            this.tabPage3.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.Timer tmTimeout;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.PropertyGrid propsDeviceParams;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btnWriteConfig;
        private System.Windows.Forms.Button btnReadConfig;
        private System.Windows.Forms.Splitter splitter1;
    }
}
