namespace ClientTK16L.Modules.Energy
{
	partial class AdminGlobalControl
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.GroupBox gbxParams;
		private System.Windows.Forms.DataGridView dataGridView;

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
			this.gbxParams = new System.Windows.Forms.GroupBox();
			this.dataGridView = new System.Windows.Forms.DataGridView();
			this.gbxParams.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
			this.SuspendLayout();
			// 
			// gbxParams
			// 
			this.gbxParams.Controls.Add(this.dataGridView);
			this.gbxParams.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gbxParams.Location = new System.Drawing.Point(0, 0);
			this.gbxParams.Name = "gbxParams";
			this.gbxParams.Size = new System.Drawing.Size(500, 250);
			this.gbxParams.TabIndex = 0;
			this.gbxParams.TabStop = false;
			this.gbxParams.Text = "Общие параметры группы счетчиков";
			// 
			// dataGridView
			// 
			this.dataGridView.AllowUserToAddRows = false;
			this.dataGridView.AllowUserToDeleteRows = false;
			this.dataGridView.AllowUserToResizeRows = false;
			this.dataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dataGridView.Name = "dataGridView";
			this.dataGridView.ReadOnly = true;
			this.dataGridView.RowHeadersVisible = false;
			this.dataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.dataGridView.TabIndex = 0;
			// 
			// AdminGlobalControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.gbxParams);
			this.Name = "AdminGlobalControl";
			this.Size = new System.Drawing.Size(500, 250);
			this.gbxParams.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
			this.ResumeLayout(false);
		}
	}
}
