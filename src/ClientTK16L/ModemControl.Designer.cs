namespace ClientTK16L
{
  partial class ModemControl
  {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose( bool disposing )
    {
      if ( disposing && ( components != null ) )
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModemControl));
      this.gbxParams = new System.Windows.Forms.GroupBox();
      this.groupBox2 = new System.Windows.Forms.GroupBox();
      this.propsSignalLevel = new System.Windows.Forms.PropertyGrid();
      this.panel2 = new System.Windows.Forms.Panel();
      this.btnReadLevel = new System.Windows.Forms.Button();
      this.imageList = new System.Windows.Forms.ImageList(this.components);
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.propsStateModem = new System.Windows.Forms.PropertyGrid();
      this.panel1 = new System.Windows.Forms.Panel();
      this.btnReadState = new System.Windows.Forms.Button();
      this.gbxParams.SuspendLayout();
      this.groupBox2.SuspendLayout();
      this.panel2.SuspendLayout();
      this.groupBox1.SuspendLayout();
      this.panel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // gbxParams
      // 
      this.gbxParams.Controls.Add(this.groupBox2);
      this.gbxParams.Controls.Add(this.groupBox1);
      this.gbxParams.Dock = System.Windows.Forms.DockStyle.Fill;
      this.gbxParams.Location = new System.Drawing.Point(0, 0);
      this.gbxParams.Name = "gbxParams";
      this.gbxParams.Size = new System.Drawing.Size(596, 306);
      this.gbxParams.TabIndex = 0;
      this.gbxParams.TabStop = false;
      this.gbxParams.Text = "Модем";
      // 
      // groupBox2
      // 
      this.groupBox2.Controls.Add(this.propsSignalLevel);
      this.groupBox2.Controls.Add(this.panel2);
      this.groupBox2.Dock = System.Windows.Forms.DockStyle.Left;
      this.groupBox2.Location = new System.Drawing.Point(303, 16);
      this.groupBox2.Name = "groupBox2";
      this.groupBox2.Size = new System.Drawing.Size(290, 287);
      this.groupBox2.TabIndex = 5;
      this.groupBox2.TabStop = false;
      this.groupBox2.Text = "Уровень сигнала";
      // 
      // propsSignalLevel
      // 
      this.propsSignalLevel.CommandsDisabledLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(133)))), ((int)(((byte)(133)))), ((int)(((byte)(133)))));
      this.propsSignalLevel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.propsSignalLevel.HelpBackColor = System.Drawing.SystemColors.Info;
      this.propsSignalLevel.Location = new System.Drawing.Point(3, 66);
      this.propsSignalLevel.Name = "propsSignalLevel";
      this.propsSignalLevel.Size = new System.Drawing.Size(284, 218);
      this.propsSignalLevel.TabIndex = 19;
      this.propsSignalLevel.ToolbarVisible = false;
      // 
      // panel2
      // 
      this.panel2.Controls.Add(this.btnReadLevel);
      this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
      this.panel2.Location = new System.Drawing.Point(3, 16);
      this.panel2.Name = "panel2";
      this.panel2.Size = new System.Drawing.Size(284, 50);
      this.panel2.TabIndex = 18;
      // 
      // btnReadLevel
      // 
      this.btnReadLevel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.btnReadLevel.ImageIndex = 0;
      this.btnReadLevel.ImageList = this.imageList;
      this.btnReadLevel.Location = new System.Drawing.Point(21, 14);
      this.btnReadLevel.Name = "btnReadLevel";
      this.btnReadLevel.Size = new System.Drawing.Size(75, 23);
      this.btnReadLevel.TabIndex = 7;
      this.btnReadLevel.Text = "Считать";
      this.btnReadLevel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      this.btnReadLevel.UseVisualStyleBackColor = true;
      this.btnReadLevel.Click += new System.EventHandler(this.btnReadLevel_Click);
      // 
      // imageList
      // 
      this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
      this.imageList.TransparentColor = System.Drawing.Color.Magenta;
      this.imageList.Images.SetKeyName(0, "refresh_16.bmp");
      this.imageList.Images.SetKeyName(1, "pencil_16.bmp");
      // 
      // groupBox1
      // 
      this.groupBox1.Controls.Add(this.propsStateModem);
      this.groupBox1.Controls.Add(this.panel1);
      this.groupBox1.Dock = System.Windows.Forms.DockStyle.Left;
      this.groupBox1.Location = new System.Drawing.Point(3, 16);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(300, 287);
      this.groupBox1.TabIndex = 4;
      this.groupBox1.TabStop = false;
      this.groupBox1.Text = "Состояние GSM/GPRS/VPN";
      // 
      // propsStateModem
      // 
      this.propsStateModem.CommandsDisabledLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(133)))), ((int)(((byte)(133)))), ((int)(((byte)(133)))));
      this.propsStateModem.Dock = System.Windows.Forms.DockStyle.Fill;
      this.propsStateModem.HelpBackColor = System.Drawing.SystemColors.Info;
      this.propsStateModem.Location = new System.Drawing.Point(3, 66);
      this.propsStateModem.Name = "propsStateModem";
      this.propsStateModem.Size = new System.Drawing.Size(294, 218);
      this.propsStateModem.TabIndex = 17;
      this.propsStateModem.ToolbarVisible = false;
      // 
      // panel1
      // 
      this.panel1.Controls.Add(this.btnReadState);
      this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
      this.panel1.Location = new System.Drawing.Point(3, 16);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(294, 50);
      this.panel1.TabIndex = 6;
      // 
      // btnReadState
      // 
      this.btnReadState.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.btnReadState.ImageIndex = 0;
      this.btnReadState.ImageList = this.imageList;
      this.btnReadState.Location = new System.Drawing.Point(21, 14);
      this.btnReadState.Name = "btnReadState";
      this.btnReadState.Size = new System.Drawing.Size(75, 23);
      this.btnReadState.TabIndex = 7;
      this.btnReadState.Text = "Считать";
      this.btnReadState.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      this.btnReadState.UseVisualStyleBackColor = true;
      this.btnReadState.Click += new System.EventHandler(this.btnReadState_Click);
      // 
      // ModemControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.AutoScroll = true;
      this.Controls.Add(this.gbxParams);
      this.Name = "ModemControl";
      this.Size = new System.Drawing.Size(596, 306);
      this.gbxParams.ResumeLayout(false);
      this.groupBox2.ResumeLayout(false);
      this.panel2.ResumeLayout(false);
      this.groupBox1.ResumeLayout(false);
      this.panel1.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    private System.Windows.Forms.GroupBox gbxParams;
    private System.Windows.Forms.ImageList imageList;
    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.GroupBox groupBox2;
    private System.Windows.Forms.PropertyGrid propsStateModem;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.Button btnReadState;
    private System.Windows.Forms.PropertyGrid propsSignalLevel;
    private System.Windows.Forms.Panel panel2;
    private System.Windows.Forms.Button btnReadLevel;
  }
}
