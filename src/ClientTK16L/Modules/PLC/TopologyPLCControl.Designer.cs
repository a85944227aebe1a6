namespace ClientTK16L.Modules.PLC
{
    partial class TopologyPLCControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TopologyPLCControl));
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnExportHtml = new System.Windows.Forms.Button();
            this.btnRead = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.propsDeviceParams = new System.Windows.Forms.PropertyGrid();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.tvTopology = new System.Windows.Forms.TreeView();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.imageTree = new System.Windows.Forms.ImageList(this.components);
            this.tmTimeout = new System.Windows.Forms.Timer(this.components);
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Magenta;
            this.imageList.Images.SetKeyName(0, "refresh_16.bmp");
            this.imageList.Images.SetKeyName(1, "pencil_16.bmp");
            this.imageList.Images.SetKeyName(2, "File-XLS-icon.png");
            this.imageList.Images.SetKeyName(3, "html_export.bmp");
            // 
            // splitter1
            // 
            this.splitter1.Location = new System.Drawing.Point(0, 0);
            this.splitter1.Margin = new System.Windows.Forms.Padding(6);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(6, 646);
            this.splitter1.TabIndex = 20;
            this.splitter1.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnExportHtml);
            this.panel1.Controls.Add(this.btnRead);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(6, 0);
            this.panel1.Margin = new System.Windows.Forms.Padding(6);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1638, 121);
            this.panel1.TabIndex = 21;
            // 
            // btnExportHtml
            // 
            this.btnExportHtml.Enabled = false;
            this.btnExportHtml.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnExportHtml.ImageIndex = 3;
            this.btnExportHtml.ImageList = this.imageList;
            this.btnExportHtml.Location = new System.Drawing.Point(275, 40);
            this.btnExportHtml.Margin = new System.Windows.Forms.Padding(6);
            this.btnExportHtml.Name = "btnExportHtml";
            this.btnExportHtml.Size = new System.Drawing.Size(164, 44);
            this.btnExportHtml.TabIndex = 6;
            this.btnExportHtml.Text = "Экспорт";
            this.btnExportHtml.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnExportHtml.UseVisualStyleBackColor = true;
            this.btnExportHtml.Click += new System.EventHandler(this.btnExportHtml_Click);
            // 
            // btnRead
            // 
            this.btnRead.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnRead.ImageIndex = 0;
            this.btnRead.ImageList = this.imageList;
            this.btnRead.Location = new System.Drawing.Point(46, 40);
            this.btnRead.Margin = new System.Windows.Forms.Padding(6);
            this.btnRead.Name = "btnRead";
            this.btnRead.Size = new System.Drawing.Size(150, 44);
            this.btnRead.TabIndex = 5;
            this.btnRead.Text = "Считать";
            this.btnRead.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnRead.UseVisualStyleBackColor = true;
            this.btnRead.Click += new System.EventHandler(this.btnRead_Click);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.groupBox2);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(576, 121);
            this.panel2.Margin = new System.Windows.Forms.Padding(6);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(1068, 525);
            this.panel2.TabIndex = 23;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.propsDeviceParams);
            this.groupBox2.Location = new System.Drawing.Point(0, 0);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(6);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(6);
            this.groupBox2.Size = new System.Drawing.Size(550, 438);
            this.groupBox2.TabIndex = 22;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Параметры счетчика";
            // 
            // propsDeviceParams
            // 
            this.propsDeviceParams.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propsDeviceParams.HelpBackColor = System.Drawing.SystemColors.Info;
            this.propsDeviceParams.Location = new System.Drawing.Point(6, 30);
            this.propsDeviceParams.Margin = new System.Windows.Forms.Padding(6);
            this.propsDeviceParams.Name = "propsDeviceParams";
            this.propsDeviceParams.Size = new System.Drawing.Size(538, 402);
            this.propsDeviceParams.TabIndex = 16;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.tvTopology);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Left;
            this.groupBox1.Location = new System.Drawing.Point(6, 121);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(6);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(6);
            this.groupBox1.Size = new System.Drawing.Size(570, 525);
            this.groupBox1.TabIndex = 22;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Топология сети";
            // 
            // tvTopology
            // 
            this.tvTopology.ContextMenuStrip = this.contextMenuStrip1;
            this.tvTopology.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvTopology.HideSelection = false;
            this.tvTopology.ImageIndex = 0;
            this.tvTopology.ImageList = this.imageTree;
            this.tvTopology.Location = new System.Drawing.Point(6, 30);
            this.tvTopology.Margin = new System.Windows.Forms.Padding(6);
            this.tvTopology.Name = "tvTopology";
            this.tvTopology.SelectedImageIndex = 0;
            this.tvTopology.ShowNodeToolTips = true;
            this.tvTopology.Size = new System.Drawing.Size(558, 489);
            this.tvTopology.TabIndex = 0;
            this.tvTopology.MouseClick += new System.Windows.Forms.MouseEventHandler(this.tvTopology_MouseClick);
            this.tvTopology.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvTopology_AfterSelect);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem1});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(261, 40);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(260, 36);
            this.toolStripMenuItem1.Text = "Сохранить в xls";
            // 
            // imageTree
            // 
            this.imageTree.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageTree.ImageStream")));
            this.imageTree.TransparentColor = System.Drawing.Color.Magenta;
            this.imageTree.Images.SetKeyName(0, "node_24.bmp");
            this.imageTree.Images.SetKeyName(1, "calculator_24.bmp");
            // 
            // tmTimeout
            // 
            this.tmTimeout.Interval = 1000;
            // 
            // TopologyPLCControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 25F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.splitter1);
            this.Margin = new System.Windows.Forms.Padding(6);
            this.Name = "TopologyPLCControl";
            this.Size = new System.Drawing.Size(1644, 646);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.Splitter splitter1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.PropertyGrid propsDeviceParams;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button btnRead;
        private System.Windows.Forms.TreeView tvTopology;
        private System.Windows.Forms.Timer tmTimeout;
        private System.Windows.Forms.ImageList imageTree;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private System.Windows.Forms.Button btnExportHtml;
    }
}
