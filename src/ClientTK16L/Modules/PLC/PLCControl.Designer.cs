namespace ClientTK16L.Modules.PLC
{
    partial class PLCControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PLCControl));
            this.gbxParams = new System.Windows.Forms.GroupBox();
            this.propsDeviceParams = new System.Windows.Forms.PropertyGrid();
            this.btnWrite = new System.Windows.Forms.Button();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.btnRead = new System.Windows.Forms.Button();
            this.tmTimeout = new System.Windows.Forms.Timer(this.components);
            this.gbxParams.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbxParams
            // 
            this.gbxParams.Controls.Add(this.propsDeviceParams);
            this.gbxParams.Controls.Add(this.btnWrite);
            this.gbxParams.Controls.Add(this.btnRead);
            this.gbxParams.Location = new System.Drawing.Point(13, 3);
            this.gbxParams.Name = "gbxParams";
            this.gbxParams.Size = new System.Drawing.Size(303, 243);
            this.gbxParams.TabIndex = 2;
            this.gbxParams.TabStop = false;
            this.gbxParams.Text = "Параметры модуля PLC";
            // 
            // propsDeviceParams
            // 
            this.propsDeviceParams.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.propsDeviceParams.HelpBackColor = System.Drawing.SystemColors.Info;
            this.propsDeviceParams.Location = new System.Drawing.Point(3, 88);
            this.propsDeviceParams.Name = "propsDeviceParams";
            this.propsDeviceParams.Size = new System.Drawing.Size(297, 152);
            this.propsDeviceParams.TabIndex = 19;
            this.propsDeviceParams.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propsDeviceParams_PropertyValueChanged);
            // 
            // btnWrite
            // 
            this.btnWrite.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnWrite.ImageKey = "pencil_16.bmp";
            this.btnWrite.ImageList = this.imageList;
            this.btnWrite.Location = new System.Drawing.Point(124, 41);
            this.btnWrite.Name = "btnWrite";
            this.btnWrite.Size = new System.Drawing.Size(80, 23);
            this.btnWrite.TabIndex = 9;
            this.btnWrite.Text = "Сохранить";
            this.btnWrite.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnWrite.UseVisualStyleBackColor = true;
            this.btnWrite.Click += new System.EventHandler(this.btnWrite_Click);
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Magenta;
            this.imageList.Images.SetKeyName(0, "refresh_16.bmp");
            this.imageList.Images.SetKeyName(1, "pencil_16.bmp");
            // 
            // btnRead
            // 
            this.btnRead.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnRead.ImageIndex = 0;
            this.btnRead.ImageList = this.imageList;
            this.btnRead.Location = new System.Drawing.Point(24, 41);
            this.btnRead.Name = "btnRead";
            this.btnRead.Size = new System.Drawing.Size(75, 23);
            this.btnRead.TabIndex = 8;
            this.btnRead.Text = "Считать ";
            this.btnRead.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnRead.UseVisualStyleBackColor = true;
            this.btnRead.Click += new System.EventHandler(this.btnRead_Click);
            // 
            // tmTimeout
            // 
            this.tmTimeout.Interval = 1000;
            this.tmTimeout.Tick += new System.EventHandler(this.tmTimeout_Tick);
            // 
            // PLCControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.gbxParams);
            this.Name = "PLCControl";
            this.Size = new System.Drawing.Size(369, 284);
            this.gbxParams.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.GroupBox gbxParams;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.Timer tmTimeout;
        private System.Windows.Forms.Button btnWrite;
        private System.Windows.Forms.Button btnRead;
        private System.Windows.Forms.PropertyGrid propsDeviceParams;
    }
}
