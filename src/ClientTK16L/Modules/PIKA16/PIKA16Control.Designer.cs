namespace ClientTK16L.Modules.PIKA16
{
	partial class PIKA16Control
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox gbxParams;
		private System.Windows.Forms.ImageList imageList;
		private System.Windows.Forms.Timer tmTimeout;
		private System.Windows.Forms.Button btnWrite;
		private System.Windows.Forms.Button btnRead;
		private System.Windows.Forms.Button btnConfig;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PIKA16Control));
			this.gbxParams = new System.Windows.Forms.GroupBox();
			this.btnWrite = new System.Windows.Forms.Button();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.btnRead = new System.Windows.Forms.Button();
			this.tmTimeout = new System.Windows.Forms.Timer(this.components);
			this.btnConfig = new System.Windows.Forms.Button();
			this.gbxParams.SuspendLayout();
			base.SuspendLayout();
			this.gbxParams.Controls.Add(this.btnConfig);
			this.gbxParams.Controls.Add(this.btnWrite);
			this.gbxParams.Controls.Add(this.btnRead);
			this.gbxParams.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gbxParams.Location = new System.Drawing.Point(0, 0);
			this.gbxParams.Name = "gbxParams";
			this.gbxParams.Size = new System.Drawing.Size(308, 159);
			this.gbxParams.TabIndex = 2;
			this.gbxParams.TabStop = false;
			this.gbxParams.Text = "Параметры модуля ПИКА16";
			this.btnWrite.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnWrite.ImageKey = "pencil_16.bmp";
			this.btnWrite.ImageList = this.imageList;
			this.btnWrite.Location = new System.Drawing.Point(103, 33);
			this.btnWrite.Name = "btnWrite";
			this.btnWrite.Size = new System.Drawing.Size(80, 23);
			this.btnWrite.TabIndex = 9;
			this.btnWrite.Text = "Сохранить";
			this.btnWrite.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnWrite.UseVisualStyleBackColor = true;
			this.btnWrite.Click += new System.EventHandler(btnWrite_Click);
			this.imageList.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("imageList.ImageStream");
			this.imageList.TransparentColor = System.Drawing.Color.Magenta;
			this.imageList.Images.SetKeyName(0, "refresh_16.bmp");
			this.imageList.Images.SetKeyName(1, "pencil_16.bmp");
			this.imageList.Images.SetKeyName(2, "config_16.bmp");
			this.btnRead.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnRead.ImageIndex = 0;
			this.btnRead.ImageList = this.imageList;
			this.btnRead.Location = new System.Drawing.Point(22, 33);
			this.btnRead.Name = "btnRead";
			this.btnRead.Size = new System.Drawing.Size(75, 23);
			this.btnRead.TabIndex = 8;
			this.btnRead.Text = "Считать ";
			this.btnRead.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnRead.UseVisualStyleBackColor = true;
			this.btnRead.Click += new System.EventHandler(btnRead_Click);
			this.tmTimeout.Interval = 1000;
			this.tmTimeout.Tick += new System.EventHandler(tmTimeout_Tick);
			this.btnConfig.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnConfig.ImageKey = "config_16.bmp";
			this.btnConfig.ImageList = this.imageList;
			this.btnConfig.Location = new System.Drawing.Point(189, 33);
			this.btnConfig.Name = "btnConfig";
			this.btnConfig.Size = new System.Drawing.Size(80, 23);
			this.btnConfig.TabIndex = 10;
			this.btnConfig.Text = "Настроить";
			this.btnConfig.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnConfig.UseVisualStyleBackColor = true;
			this.btnConfig.Click += new System.EventHandler(btnConfig_Click);
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			base.AutoScroll = true;
			base.Controls.Add(this.gbxParams);
			base.Name = "PIKA16Control";
			base.Size = new System.Drawing.Size(308, 159);
			this.gbxParams.ResumeLayout(false);
			base.ResumeLayout(false);
		}
	}
}
