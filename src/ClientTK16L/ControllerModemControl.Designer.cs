namespace ClientTK16L
{
	partial class ControllerModemControl
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox gbxParams;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.NumericUpDown numNumberTK;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox tbxPathToTK;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.NumericUpDown numTimeout;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox tbxHeader;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox tbxComment;
		private System.Windows.Forms.Button btnConnect;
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
			this.numNumberTK = new System.Windows.Forms.NumericUpDown();
			this.label2 = new System.Windows.Forms.Label();
			this.tbxPathToTK = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.numTimeout = new System.Windows.Forms.NumericUpDown();
			this.label4 = new System.Windows.Forms.Label();
			this.tbxHeader = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.tbxComment = new System.Windows.Forms.TextBox();
			this.btnConnect = new System.Windows.Forms.Button();
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.gbxParams.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numNumberTK)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numTimeout)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(17, 24);
			this.label1.Name = "label1";
			this.label1.Text = "Номер в радиосети";
			// 
			// numNumberTK
			// 
			this.numNumberTK.Maximum = new decimal(new int[] {255, 0, 0, 0});
			this.numNumberTK.Location = new System.Drawing.Point(20, 40);
			this.numNumberTK.Name = "numNumberTK";
			this.numNumberTK.Size = new System.Drawing.Size(220, 20);
			this.numNumberTK.TabIndex = 1;
			this.numNumberTK.Validated += new System.EventHandler(this.Control_Validated);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(17, 68);
			this.label2.Name = "label2";
			this.label2.Text = "Маршрут (ретрансляторы через пробел)";
			// 
			// tbxPathToTK
			// 
			this.tbxPathToTK.Location = new System.Drawing.Point(20, 84);
			this.tbxPathToTK.Name = "tbxPathToTK";
			this.tbxPathToTK.Size = new System.Drawing.Size(220, 20);
			this.tbxPathToTK.TabIndex = 2;
			this.tbxPathToTK.Validated += new System.EventHandler(this.Control_Validated);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(17, 112);
			this.label3.Name = "label3";
			this.label3.Text = "Таймаут ответа, с";
			// 
			// numTimeout
			// 
			this.numTimeout.Maximum = new decimal(new int[] {600, 0, 0, 0});
			this.numTimeout.Location = new System.Drawing.Point(20, 128);
			this.numTimeout.Name = "numTimeout";
			this.numTimeout.Size = new System.Drawing.Size(220, 20);
			this.numTimeout.TabIndex = 3;
			this.numTimeout.Validated += new System.EventHandler(this.Control_Validated);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(17, 156);
			this.label4.Name = "label4";
			this.label4.Text = "Заголовок";
			// 
			// tbxHeader
			// 
			this.tbxHeader.Location = new System.Drawing.Point(20, 172);
			this.tbxHeader.Name = "tbxHeader";
			this.tbxHeader.Size = new System.Drawing.Size(220, 20);
			this.tbxHeader.TabIndex = 4;
			this.tbxHeader.Validated += new System.EventHandler(this.Control_Validated);
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(17, 200);
			this.label5.Name = "label5";
			this.label5.Text = "Комментарии";
			// 
			// tbxComment
			// 
			this.tbxComment.Multiline = true;
			this.tbxComment.Location = new System.Drawing.Point(20, 216);
			this.tbxComment.Name = "tbxComment";
			this.tbxComment.Size = new System.Drawing.Size(220, 48);
			this.tbxComment.TabIndex = 5;
			this.tbxComment.Validated += new System.EventHandler(this.Control_Validated);
			// 
			// btnConnect
			// 
			this.btnConnect.Location = new System.Drawing.Point(20, 276);
			this.btnConnect.Name = "btnConnect";
			this.btnConnect.Size = new System.Drawing.Size(110, 23);
			this.btnConnect.Text = "Проверить связь";
			this.btnConnect.UseVisualStyleBackColor = true;
			this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
			// 
			// gbxParams
			// 
			this.gbxParams.Controls.Add(this.label1);
			this.gbxParams.Controls.Add(this.numNumberTK);
			this.gbxParams.Controls.Add(this.label2);
			this.gbxParams.Controls.Add(this.tbxPathToTK);
			this.gbxParams.Controls.Add(this.label3);
			this.gbxParams.Controls.Add(this.numTimeout);
			this.gbxParams.Controls.Add(this.label4);
			this.gbxParams.Controls.Add(this.tbxHeader);
			this.gbxParams.Controls.Add(this.label5);
			this.gbxParams.Controls.Add(this.tbxComment);
			this.gbxParams.Controls.Add(this.btnConnect);
			this.gbxParams.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gbxParams.Location = new System.Drawing.Point(0, 0);
			this.gbxParams.Name = "gbxParams";
			this.gbxParams.Size = new System.Drawing.Size(300, 312);
			this.gbxParams.TabStop = false;
			this.gbxParams.Text = "Контроллер TK16L (радиомодем)";
			// 
			// errorProvider
			// 
			this.errorProvider.ContainerControl = this;
			// 
			// ControllerModemControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoScroll = true;
			this.Controls.Add(this.gbxParams);
			this.Name = "ControllerModemControl";
			this.Size = new System.Drawing.Size(300, 312);
			this.gbxParams.ResumeLayout(false);
			this.gbxParams.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.numNumberTK)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numTimeout)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.ResumeLayout(false);
		}
	}
}
