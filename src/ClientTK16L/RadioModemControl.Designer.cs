namespace ClientTK16L
{
    partial class RadioModemControl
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.numAnswerTimeout = new System.Windows.Forms.NumericUpDown();
            this.label9 = new System.Windows.Forms.Label();
            this.numMaxCommandSize = new System.Windows.Forms.NumericUpDown();
            this.label8 = new System.Windows.Forms.Label();
            this.numRsSwitchTime = new System.Windows.Forms.NumericUpDown();
            this.label7 = new System.Windows.Forms.Label();
            this.numNetNumber = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.tbxIpAddress = new System.Windows.Forms.TextBox();
            this.cbxBaudRate = new System.Windows.Forms.ComboBox();
            this.lblBaudRate = new System.Windows.Forms.Label();
            this.cbxPortName = new System.Windows.Forms.ComboBox();
            this.cbxModemType = new System.Windows.Forms.ComboBox();
            this.lblPortName = new System.Windows.Forms.Label();
            this.numTcpPort = new System.Windows.Forms.NumericUpDown();
            this.lblTcpPort = new System.Windows.Forms.Label();
            this.lblIpAddress = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numAnswerTimeout)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxCommandSize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numRsSwitchTime)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numNetNumber)).BeginInit();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numTcpPort)).BeginInit();
            this.SuspendLayout();
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.numAnswerTimeout);
            this.groupBox2.Controls.Add(this.label9);
            this.groupBox2.Controls.Add(this.numMaxCommandSize);
            this.groupBox2.Controls.Add(this.label8);
            this.groupBox2.Controls.Add(this.numRsSwitchTime);
            this.groupBox2.Controls.Add(this.label7);
            this.groupBox2.Controls.Add(this.numNetNumber);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Location = new System.Drawing.Point(284, 3);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(245, 217);
            this.groupBox2.TabIndex = 27;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Параметры связи";
            // 
            // numAnswerTimeout
            // 
            this.numAnswerTimeout.Location = new System.Drawing.Point(34, 175);
            this.numAnswerTimeout.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            this.numAnswerTimeout.Minimum = new decimal(new int[] { 100, 0, 0, 0 });
            this.numAnswerTimeout.Name = "numAnswerTimeout";
            this.numAnswerTimeout.Size = new System.Drawing.Size(100, 20);
            this.numAnswerTimeout.TabIndex = 8;
            this.numAnswerTimeout.Value = new decimal(new int[] { 100, 0, 0, 0 });
            this.numAnswerTimeout.Validated += new System.EventHandler(this.numAnswerTimeout_Validated);
            this.numAnswerTimeout.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(31, 159);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(160, 13);
            this.label9.TabIndex = 28;
            this.label9.Text = "Таймаут ожидания ответа, мс";
            // 
            // numMaxCommandSize
            // 
            this.numMaxCommandSize.Location = new System.Drawing.Point(34, 130);
            this.numMaxCommandSize.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            this.numMaxCommandSize.Minimum = new decimal(new int[] { 10, 0, 0, 0 });
            this.numMaxCommandSize.Name = "numMaxCommandSize";
            this.numMaxCommandSize.Size = new System.Drawing.Size(100, 20);
            this.numMaxCommandSize.TabIndex = 7;
            this.numMaxCommandSize.Value = new decimal(new int[] { 10, 0, 0, 0 });
            this.numMaxCommandSize.Validated += new System.EventHandler(this.numMaxCommandSize_Validated);
            this.numMaxCommandSize.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(31, 114);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(176, 13);
            this.label8.TabIndex = 26;
            this.label8.Text = "Максимальный размер команды";
            // 
            // numRsSwitchTime
            // 
            this.numRsSwitchTime.Location = new System.Drawing.Point(34, 85);
            this.numRsSwitchTime.Maximum = new decimal(new int[] { 250, 0, 0, 0 });
            this.numRsSwitchTime.Name = "numRsSwitchTime";
            this.numRsSwitchTime.Size = new System.Drawing.Size(100, 20);
            this.numRsSwitchTime.TabIndex = 6;
            this.numRsSwitchTime.Validated += new System.EventHandler(this.numRsSwitchTime_Validated);
            this.numRsSwitchTime.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(31, 69);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(210, 13);
            this.label7.TabIndex = 24;
            this.label7.Text = "Время переключения радиостанции, мс";
            // 
            // numNetNumber
            // 
            this.numNetNumber.Location = new System.Drawing.Point(34, 40);
            this.numNetNumber.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            this.numNetNumber.Name = "numNetNumber";
            this.numNetNumber.Size = new System.Drawing.Size(100, 20);
            this.numNetNumber.TabIndex = 5;
            this.numNetNumber.Validated += new System.EventHandler(this.numNetNumber_Validated);
            this.numNetNumber.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(31, 24);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(67, 13);
            this.label6.TabIndex = 18;
            this.label6.Text = "Номер сети";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.tbxIpAddress);
            this.groupBox1.Controls.Add(this.cbxBaudRate);
            this.groupBox1.Controls.Add(this.lblBaudRate);
            this.groupBox1.Controls.Add(this.cbxPortName);
            this.groupBox1.Controls.Add(this.cbxModemType);
            this.groupBox1.Controls.Add(this.lblPortName);
            this.groupBox1.Controls.Add(this.numTcpPort);
            this.groupBox1.Controls.Add(this.lblTcpPort);
            this.groupBox1.Controls.Add(this.lblIpAddress);
            this.groupBox1.Controls.Add(this.label14);
            this.groupBox1.Location = new System.Drawing.Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(275, 217);
            this.groupBox1.TabIndex = 26;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Параметры радиомодема";
            // 
            // tbxIpAddress
            // 
            this.tbxIpAddress.Location = new System.Drawing.Point(149, 85);
            this.tbxIpAddress.Name = "tbxIpAddress";
            this.tbxIpAddress.Size = new System.Drawing.Size(100, 20);
            this.tbxIpAddress.TabIndex = 3;
            this.tbxIpAddress.Validated += new System.EventHandler(this.tbxIpAddress_Validated);
            this.tbxIpAddress.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // cbxBaudRate
            // 
            this.cbxBaudRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxBaudRate.FormattingEnabled = true;
            this.cbxBaudRate.Location = new System.Drawing.Point(25, 130);
            this.cbxBaudRate.Name = "cbxBaudRate";
            this.cbxBaudRate.Size = new System.Drawing.Size(100, 21);
            this.cbxBaudRate.TabIndex = 2;
            this.cbxBaudRate.Validated += new System.EventHandler(this.cbxBaudRate_Validated);
            this.cbxBaudRate.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // lblBaudRate
            // 
            this.lblBaudRate.AutoSize = true;
            this.lblBaudRate.Location = new System.Drawing.Point(24, 114);
            this.lblBaudRate.Name = "lblBaudRate";
            this.lblBaudRate.Size = new System.Drawing.Size(55, 13);
            this.lblBaudRate.TabIndex = 23;
            this.lblBaudRate.Text = "Скорость";
            // 
            // cbxPortName
            // 
            this.cbxPortName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxPortName.FormattingEnabled = true;
            this.cbxPortName.Location = new System.Drawing.Point(25, 85);
            this.cbxPortName.Name = "cbxPortName";
            this.cbxPortName.Size = new System.Drawing.Size(100, 21);
            this.cbxPortName.TabIndex = 1;
            this.cbxPortName.Validated += new System.EventHandler(this.cbxPortName_Validated);
            this.cbxPortName.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // cbxModemType
            // 
            this.cbxModemType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxModemType.FormattingEnabled = true;
            this.cbxModemType.Location = new System.Drawing.Point(25, 40);
            this.cbxModemType.Name = "cbxModemType";
            this.cbxModemType.Size = new System.Drawing.Size(100, 21);
            this.cbxModemType.TabIndex = 0;
            this.cbxModemType.SelectedIndexChanged += new System.EventHandler(this.ParamsChanged);
            this.cbxModemType.Validated += new System.EventHandler(this.cbxModemType_Validated);
            this.cbxModemType.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // lblPortName
            // 
            this.lblPortName.AutoSize = true;
            this.lblPortName.Location = new System.Drawing.Point(22, 69);
            this.lblPortName.Name = "lblPortName";
            this.lblPortName.Size = new System.Drawing.Size(57, 13);
            this.lblPortName.TabIndex = 20;
            this.lblPortName.Text = "COM порт";
            // 
            // numTcpPort
            // 
            this.numTcpPort.Location = new System.Drawing.Point(149, 130);
            this.numTcpPort.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            this.numTcpPort.Name = "numTcpPort";
            this.numTcpPort.Size = new System.Drawing.Size(100, 20);
            this.numTcpPort.TabIndex = 4;
            this.numTcpPort.Validated += new System.EventHandler(this.numTcpPort_Validated);
            this.numTcpPort.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // lblTcpPort
            // 
            this.lblTcpPort.AutoSize = true;
            this.lblTcpPort.Location = new System.Drawing.Point(146, 114);
            this.lblTcpPort.Name = "lblTcpPort";
            this.lblTcpPort.Size = new System.Drawing.Size(54, 13);
            this.lblTcpPort.TabIndex = 18;
            this.lblTcpPort.Text = "TCP порт";
            // 
            // lblIpAddress
            // 
            this.lblIpAddress.AutoSize = true;
            this.lblIpAddress.Location = new System.Drawing.Point(146, 69);
            this.lblIpAddress.Name = "lblIpAddress";
            this.lblIpAddress.Size = new System.Drawing.Size(50, 13);
            this.lblIpAddress.TabIndex = 17;
            this.lblIpAddress.Text = "IP адрес";
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(22, 24);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(69, 13);
            this.label14.TabIndex = 16;
            this.label14.Text = "Тип модема";
            // 
            // RadioModemControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Name = "RadioModemControl";
            this.Size = new System.Drawing.Size(555, 258);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numAnswerTimeout)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxCommandSize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numRsSwitchTime)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numNetNumber)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numTcpPort)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.NumericUpDown numAnswerTimeout;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.NumericUpDown numMaxCommandSize;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.NumericUpDown numRsSwitchTime;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.NumericUpDown numNetNumber;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox tbxIpAddress;
        private System.Windows.Forms.ComboBox cbxBaudRate;
        private System.Windows.Forms.Label lblBaudRate;
        private System.Windows.Forms.ComboBox cbxPortName;
        private System.Windows.Forms.ComboBox cbxModemType;
        private System.Windows.Forms.Label lblPortName;
        private System.Windows.Forms.NumericUpDown numTcpPort;
        private System.Windows.Forms.Label lblTcpPort;
        private System.Windows.Forms.Label lblIpAddress;
        private System.Windows.Forms.Label label14;
    }
}
