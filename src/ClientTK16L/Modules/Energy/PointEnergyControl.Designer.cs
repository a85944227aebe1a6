namespace ClientTK16L.Modules.Energy
{
	partial class PointEnergyControl
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox gbxParams;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox tbxID;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox tbxDescription;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.NumericUpDown numI1;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.NumericUpDown numI2;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.NumericUpDown numU1;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.NumericUpDown numU2;
		private System.Windows.Forms.ErrorProvider errorProvider;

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
			this.label1 = new System.Windows.Forms.Label();
			this.tbxID = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.tbxDescription = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.numI1 = new System.Windows.Forms.NumericUpDown();
			this.label4 = new System.Windows.Forms.Label();
			this.numI2 = new System.Windows.Forms.NumericUpDown();
			this.label5 = new System.Windows.Forms.Label();
			this.numU1 = new System.Windows.Forms.NumericUpDown();
			this.label6 = new System.Windows.Forms.Label();
			this.numU2 = new System.Windows.Forms.NumericUpDown();
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.gbxParams.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numI1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numI2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numU1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numU2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(17, 24);
			this.label1.Name = "label1";
			this.label1.Text = "Идентификатор";
			// 
			// tbxID
			// 
			this.tbxID.Location = new System.Drawing.Point(20, 40);
			this.tbxID.Name = "tbxID";
			this.tbxID.Size = new System.Drawing.Size(220, 20);
			this.tbxID.TabIndex = 1;
			this.tbxID.Validated += new System.EventHandler(this.Control_Validated);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(17, 68);
			this.label2.Name = "label2";
			this.label2.Text = "Описание";
			// 
			// tbxDescription
			// 
			this.tbxDescription.Multiline = true;
			this.tbxDescription.Location = new System.Drawing.Point(20, 84);
			this.tbxDescription.Name = "tbxDescription";
			this.tbxDescription.Size = new System.Drawing.Size(220, 48);
			this.tbxDescription.TabIndex = 2;
			this.tbxDescription.Validated += new System.EventHandler(this.Control_Validated);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(17, 140);
			this.label3.Name = "label3";
			this.label3.Text = "Ток в первичной цепи";
			// 
			// numI1
			// 
			this.numI1.Maximum = new decimal(new int[] {100000, 0, 0, 0});
			this.numI1.Minimum = new decimal(new int[] {1, 0, 0, 0});
			this.numI1.Location = new System.Drawing.Point(20, 156);
			this.numI1.Name = "numI1";
			this.numI1.Size = new System.Drawing.Size(220, 20);
			this.numI1.TabIndex = 3;
			this.numI1.Validated += new System.EventHandler(this.Control_Validated);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(17, 184);
			this.label4.Name = "label4";
			this.label4.Text = "Ток во вторичной цепи";
			// 
			// numI2
			// 
			this.numI2.Maximum = new decimal(new int[] {100000, 0, 0, 0});
			this.numI2.Minimum = new decimal(new int[] {1, 0, 0, 0});
			this.numI2.Location = new System.Drawing.Point(20, 200);
			this.numI2.Name = "numI2";
			this.numI2.Size = new System.Drawing.Size(220, 20);
			this.numI2.TabIndex = 4;
			this.numI2.Validated += new System.EventHandler(this.Control_Validated);
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(17, 228);
			this.label5.Name = "label5";
			this.label5.Text = "Напряжение в первичной цепи";
			// 
			// numU1
			// 
			this.numU1.Maximum = new decimal(new int[] {1000000, 0, 0, 0});
			this.numU1.Minimum = new decimal(new int[] {1, 0, 0, 0});
			this.numU1.Location = new System.Drawing.Point(20, 244);
			this.numU1.Name = "numU1";
			this.numU1.Size = new System.Drawing.Size(220, 20);
			this.numU1.TabIndex = 5;
			this.numU1.Validated += new System.EventHandler(this.Control_Validated);
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(17, 272);
			this.label6.Name = "label6";
			this.label6.Text = "Напряжение во вторичной цепи";
			// 
			// numU2
			// 
			this.numU2.Maximum = new decimal(new int[] {1000000, 0, 0, 0});
			this.numU2.Minimum = new decimal(new int[] {1, 0, 0, 0});
			this.numU2.Location = new System.Drawing.Point(20, 288);
			this.numU2.Name = "numU2";
			this.numU2.Size = new System.Drawing.Size(220, 20);
			this.numU2.TabIndex = 6;
			this.numU2.Validated += new System.EventHandler(this.Control_Validated);
			// 
			// gbxParams
			// 
			this.gbxParams.Controls.Add(this.label1);
			this.gbxParams.Controls.Add(this.tbxID);
			this.gbxParams.Controls.Add(this.label2);
			this.gbxParams.Controls.Add(this.tbxDescription);
			this.gbxParams.Controls.Add(this.label3);
			this.gbxParams.Controls.Add(this.numI1);
			this.gbxParams.Controls.Add(this.label4);
			this.gbxParams.Controls.Add(this.numI2);
			this.gbxParams.Controls.Add(this.label5);
			this.gbxParams.Controls.Add(this.numU1);
			this.gbxParams.Controls.Add(this.label6);
			this.gbxParams.Controls.Add(this.numU2);
			this.gbxParams.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gbxParams.Location = new System.Drawing.Point(0, 0);
			this.gbxParams.Name = "gbxParams";
			this.gbxParams.Size = new System.Drawing.Size(300, 356);
			this.gbxParams.TabStop = false;
			this.gbxParams.Text = "Точка учета";
			// 
			// errorProvider
			// 
			this.errorProvider.ContainerControl = this;
			// 
			// PointEnergyControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoScroll = true;
			this.Controls.Add(this.gbxParams);
			this.Name = "PointEnergyControl";
			this.Size = new System.Drawing.Size(300, 356);
			this.gbxParams.ResumeLayout(false);
			this.gbxParams.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.numI1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numI2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numU1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numU2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.ResumeLayout(false);
		}
	}
}
