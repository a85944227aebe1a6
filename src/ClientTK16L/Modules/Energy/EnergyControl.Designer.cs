namespace ClientTK16L.Modules.Energy
{
	partial class EnergyControl
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox gbxParams;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button btnRead;
		private System.Windows.Forms.Button btnWrite;
		private System.Windows.Forms.Timer tmTimeout;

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
			this.gbxParams = new System.Windows.Forms.GroupBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.btnRead = new System.Windows.Forms.Button();
			this.btnWrite = new System.Windows.Forms.Button();
			this.tmTimeout = new System.Windows.Forms.Timer(this.components);
			this.gbxParams.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// gbxParams
			// 
			this.gbxParams.Controls.Add(this.panel1);
			this.gbxParams.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gbxParams.Location = new System.Drawing.Point(0, 0);
			this.gbxParams.Name = "gbxParams";
			this.gbxParams.Size = new System.Drawing.Size(400, 300);
			this.gbxParams.TabIndex = 0;
			this.gbxParams.TabStop = false;
			this.gbxParams.Text = "Параметры модуля энергоучета";
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.btnWrite);
			this.panel1.Controls.Add(this.btnRead);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(3, 16);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(394, 40);
			this.panel1.TabIndex = 0;
			// 
			// btnRead
			// 
			this.btnRead.Location = new System.Drawing.Point(10, 6);
			this.btnRead.Name = "btnRead";
			this.btnRead.Size = new System.Drawing.Size(80, 23);
			this.btnRead.TabIndex = 0;
			this.btnRead.Text = "Считать";
			this.btnRead.UseVisualStyleBackColor = true;
			this.btnRead.Click += new System.EventHandler(this.btnRead_Click);
			// 
			// btnWrite
			// 
			this.btnWrite.Location = new System.Drawing.Point(96, 6);
			this.btnWrite.Name = "btnWrite";
			this.btnWrite.Size = new System.Drawing.Size(80, 23);
			this.btnWrite.TabIndex = 1;
			this.btnWrite.Text = "Сохранить";
			this.btnWrite.UseVisualStyleBackColor = true;
			this.btnWrite.Click += new System.EventHandler(this.btnWrite_Click);
			// 
			// tmTimeout
			// 
			this.tmTimeout.Interval = 1000;
			this.tmTimeout.Tick += new System.EventHandler(this.tmTimeout_Tick);
			// 
			// UKControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.gbxParams);
			this.Name = "EnergyControl";
			this.Size = new System.Drawing.Size(400, 300);
			this.gbxParams.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
