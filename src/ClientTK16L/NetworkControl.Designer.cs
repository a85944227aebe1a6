namespace ClientTK16L
{
    partial class NetworkControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NetworkControl));
            this.gbxParams = new System.Windows.Forms.GroupBox();
            this.label9 = new System.Windows.Forms.Label();
            this.gbxMACAddress = new System.Windows.Forms.GroupBox();
            this.tbxMACAddress = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.rbtnManualMAC = new System.Windows.Forms.RadioButton();
            this.rbtnMACFromIP = new System.Windows.Forms.RadioButton();
            this.gbxDNS = new System.Windows.Forms.GroupBox();
            this.tbxReserveDNS = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.tbxDefaultDNS = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.gbxIpAddress = new System.Windows.Forms.GroupBox();
            this.tbxDefaultGateway = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.tbxSubnetMask = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.tbxIpAddress = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.rbtnManualIP = new System.Windows.Forms.RadioButton();
            this.rbtnEnableDHCP = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lbxListInterfaces = new System.Windows.Forms.ListBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tbxControllerName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnWriteNetwork = new System.Windows.Forms.Button();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.btnReadNetwork = new System.Windows.Forms.Button();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.gbxParams.SuspendLayout();
            this.gbxMACAddress.SuspendLayout();
            this.gbxDNS.SuspendLayout();
            this.gbxIpAddress.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // gbxParams
            // 
            this.gbxParams.Controls.Add(this.label9);
            this.gbxParams.Controls.Add(this.gbxMACAddress);
            this.gbxParams.Controls.Add(this.gbxDNS);
            this.gbxParams.Controls.Add(this.gbxIpAddress);
            this.gbxParams.Controls.Add(this.groupBox1);
            this.gbxParams.Controls.Add(this.panel1);
            this.gbxParams.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbxParams.Location = new System.Drawing.Point(0, 0);
            this.gbxParams.Name = "gbxParams";
            this.gbxParams.Size = new System.Drawing.Size(628, 280);
            this.gbxParams.TabIndex = 0;
            this.gbxParams.TabStop = false;
            this.gbxParams.Text = "Настройки сети";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(463, 170);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(136, 52);
            this.label9.TabIndex = 9;
            this.label9.Text = "Для установки значения \r\nпо умолчанию оставить \r\nсоответствующее поле \r\nпустым";
            this.label9.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // gbxMACAddress
            // 
            this.gbxMACAddress.Controls.Add(this.tbxMACAddress);
            this.gbxMACAddress.Controls.Add(this.label8);
            this.gbxMACAddress.Controls.Add(this.rbtnManualMAC);
            this.gbxMACAddress.Controls.Add(this.rbtnMACFromIP);
            this.gbxMACAddress.Location = new System.Drawing.Point(214, 158);
            this.gbxMACAddress.Name = "gbxMACAddress";
            this.gbxMACAddress.Size = new System.Drawing.Size(247, 99);
            this.gbxMACAddress.TabIndex = 7;
            this.gbxMACAddress.TabStop = false;
            this.gbxMACAddress.Text = "MAC-адрес";
            // 
            // tbxMACAddress
            // 
            this.tbxMACAddress.Location = new System.Drawing.Point(129, 65);
            this.tbxMACAddress.Name = "tbxMACAddress";
            this.tbxMACAddress.Size = new System.Drawing.Size(90, 20);
            this.tbxMACAddress.TabIndex = 6;
            this.tbxMACAddress.Validated += new System.EventHandler(this.tbxMACAddress_Validated);
            this.tbxMACAddress.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            this.tbxMACAddress.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbxMACAddress_KeyPress);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(60, 68);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(63, 13);
            this.label8.TabIndex = 5;
            this.label8.Text = "MAC-адрес";
            // 
            // rbtnManualMAC
            // 
            this.rbtnManualMAC.AutoSize = true;
            this.rbtnManualMAC.Location = new System.Drawing.Point(22, 42);
            this.rbtnManualMAC.Name = "rbtnManualMAC";
            this.rbtnManualMAC.Size = new System.Drawing.Size(218, 17);
            this.rbtnManualMAC.TabIndex = 4;
            this.rbtnManualMAC.TabStop = true;
            this.rbtnManualMAC.Text = "Использовать следующий MAC-адрес";
            this.rbtnManualMAC.UseVisualStyleBackColor = true;
            this.rbtnManualMAC.CheckedChanged += new System.EventHandler(this.rbtnSettings_CheckedChanged);
            // 
            // rbtnMACFromIP
            // 
            this.rbtnMACFromIP.AutoSize = true;
            this.rbtnMACFromIP.Location = new System.Drawing.Point(22, 20);
            this.rbtnMACFromIP.Name = "rbtnMACFromIP";
            this.rbtnMACFromIP.Size = new System.Drawing.Size(203, 17);
            this.rbtnMACFromIP.TabIndex = 3;
            this.rbtnMACFromIP.TabStop = true;
            this.rbtnMACFromIP.Text = "Формировать на основе IP-адреса";
            this.rbtnMACFromIP.UseVisualStyleBackColor = true;
            this.rbtnMACFromIP.CheckedChanged += new System.EventHandler(this.rbtnMACFromIP_CheckedChanged);
            // 
            // gbxDNS
            // 
            this.gbxDNS.Controls.Add(this.tbxReserveDNS);
            this.gbxDNS.Controls.Add(this.label7);
            this.gbxDNS.Controls.Add(this.tbxDefaultDNS);
            this.gbxDNS.Controls.Add(this.label6);
            this.gbxDNS.Location = new System.Drawing.Point(467, 9);
            this.gbxDNS.Name = "gbxDNS";
            this.gbxDNS.Size = new System.Drawing.Size(127, 149);
            this.gbxDNS.TabIndex = 6;
            this.gbxDNS.TabStop = false;
            this.gbxDNS.Text = "DNS";
            // 
            // tbxReserveDNS
            // 
            this.tbxReserveDNS.Location = new System.Drawing.Point(19, 115);
            this.tbxReserveDNS.Name = "tbxReserveDNS";
            this.tbxReserveDNS.Size = new System.Drawing.Size(90, 20);
            this.tbxReserveDNS.TabIndex = 5;
            this.tbxReserveDNS.Validated += new System.EventHandler(this.tbxReserveDNS_Validated);
            this.tbxReserveDNS.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            this.tbxReserveDNS.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbxIpAddress_KeyPress);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(16, 86);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(92, 26);
            this.label7.TabIndex = 4;
            this.label7.Text = "Альтернативный\r\nDNS сервер";
            // 
            // tbxDefaultDNS
            // 
            this.tbxDefaultDNS.Location = new System.Drawing.Point(19, 53);
            this.tbxDefaultDNS.Name = "tbxDefaultDNS";
            this.tbxDefaultDNS.Size = new System.Drawing.Size(90, 20);
            this.tbxDefaultDNS.TabIndex = 3;
            this.tbxDefaultDNS.Validated += new System.EventHandler(this.tbxDefaultDNS_Validated);
            this.tbxDefaultDNS.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            this.tbxDefaultDNS.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbxIpAddress_KeyPress);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(16, 24);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(95, 26);
            this.label6.TabIndex = 2;
            this.label6.Text = "Предпочитаемый\r\nDNS сервер";
            // 
            // gbxIpAddress
            // 
            this.gbxIpAddress.Controls.Add(this.tbxDefaultGateway);
            this.gbxIpAddress.Controls.Add(this.label5);
            this.gbxIpAddress.Controls.Add(this.tbxSubnetMask);
            this.gbxIpAddress.Controls.Add(this.label4);
            this.gbxIpAddress.Controls.Add(this.tbxIpAddress);
            this.gbxIpAddress.Controls.Add(this.label2);
            this.gbxIpAddress.Controls.Add(this.rbtnManualIP);
            this.gbxIpAddress.Controls.Add(this.rbtnEnableDHCP);
            this.gbxIpAddress.Location = new System.Drawing.Point(214, 9);
            this.gbxIpAddress.Name = "gbxIpAddress";
            this.gbxIpAddress.Size = new System.Drawing.Size(247, 149);
            this.gbxIpAddress.TabIndex = 5;
            this.gbxIpAddress.TabStop = false;
            this.gbxIpAddress.Text = "IP-адрес";
            // 
            // tbxDefaultGateway
            // 
            this.tbxDefaultGateway.Location = new System.Drawing.Point(129, 117);
            this.tbxDefaultGateway.Name = "tbxDefaultGateway";
            this.tbxDefaultGateway.Size = new System.Drawing.Size(90, 20);
            this.tbxDefaultGateway.TabIndex = 7;
            this.tbxDefaultGateway.Validated += new System.EventHandler(this.tbxDefaultGateway_Validated);
            this.tbxDefaultGateway.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            this.tbxDefaultGateway.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbxIpAddress_KeyPress);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(41, 120);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(88, 13);
            this.label5.TabIndex = 6;
            this.label5.Text = "Основной шлюз";
            // 
            // tbxSubnetMask
            // 
            this.tbxSubnetMask.Location = new System.Drawing.Point(129, 91);
            this.tbxSubnetMask.Name = "tbxSubnetMask";
            this.tbxSubnetMask.Size = new System.Drawing.Size(90, 20);
            this.tbxSubnetMask.TabIndex = 5;
            this.tbxSubnetMask.Validated += new System.EventHandler(this.tbxSubnetMask_Validated);
            this.tbxSubnetMask.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            this.tbxSubnetMask.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbxIpAddress_KeyPress);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(41, 94);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(84, 13);
            this.label4.TabIndex = 4;
            this.label4.Text = "Маска подсети";
            // 
            // tbxIpAddress
            // 
            this.tbxIpAddress.Location = new System.Drawing.Point(129, 65);
            this.tbxIpAddress.Name = "tbxIpAddress";
            this.tbxIpAddress.Size = new System.Drawing.Size(90, 20);
            this.tbxIpAddress.TabIndex = 3;
            this.tbxIpAddress.Validated += new System.EventHandler(this.tbxIpAddress_Validated);
            this.tbxIpAddress.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            this.tbxIpAddress.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbxIpAddress_KeyPress);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(41, 68);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(50, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "IP-адрес";
            // 
            // rbtnManualIP
            // 
            this.rbtnManualIP.AutoSize = true;
            this.rbtnManualIP.Location = new System.Drawing.Point(22, 42);
            this.rbtnManualIP.Name = "rbtnManualIP";
            this.rbtnManualIP.Size = new System.Drawing.Size(205, 17);
            this.rbtnManualIP.TabIndex = 1;
            this.rbtnManualIP.TabStop = true;
            this.rbtnManualIP.Text = "Использовать следующий IP-адрес";
            this.rbtnManualIP.UseVisualStyleBackColor = true;
            this.rbtnManualIP.Validated += new System.EventHandler(this.rbtnEnableDHCP_Validated);
            this.rbtnManualIP.CheckedChanged += new System.EventHandler(this.rbtnSettings_CheckedChanged);
            // 
            // rbtnEnableDHCP
            // 
            this.rbtnEnableDHCP.AutoSize = true;
            this.rbtnEnableDHCP.Location = new System.Drawing.Point(22, 20);
            this.rbtnEnableDHCP.Name = "rbtnEnableDHCP";
            this.rbtnEnableDHCP.Size = new System.Drawing.Size(198, 17);
            this.rbtnEnableDHCP.TabIndex = 0;
            this.rbtnEnableDHCP.TabStop = true;
            this.rbtnEnableDHCP.Text = "Получить IP-адрес автоматически";
            this.rbtnEnableDHCP.UseVisualStyleBackColor = true;
            this.rbtnEnableDHCP.Validated += new System.EventHandler(this.rbtnEnableDHCP_Validated);
            this.rbtnEnableDHCP.CheckedChanged += new System.EventHandler(this.rbtnSettings_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lbxListInterfaces);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.tbxControllerName);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(6, 70);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(202, 187);
            this.groupBox1.TabIndex = 4;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Парметры контроллера";
            // 
            // lbxListInterfaces
            // 
            this.lbxListInterfaces.FormattingEnabled = true;
            this.lbxListInterfaces.Location = new System.Drawing.Point(20, 90);
            this.lbxListInterfaces.Name = "lbxListInterfaces";
            this.lbxListInterfaces.Size = new System.Drawing.Size(156, 56);
            this.lbxListInterfaces.TabIndex = 6;
            this.lbxListInterfaces.SelectedIndexChanged += new System.EventHandler(this.lbxListInterfaces_SelectedIndexChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(17, 74);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(159, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Список сетевых интерфейсов";
            // 
            // tbxControllerName
            // 
            this.tbxControllerName.Location = new System.Drawing.Point(19, 40);
            this.tbxControllerName.Name = "tbxControllerName";
            this.tbxControllerName.Size = new System.Drawing.Size(157, 20);
            this.tbxControllerName.TabIndex = 1;
            this.tbxControllerName.Validated += new System.EventHandler(this.tbxControllerName_Validated);
            this.tbxControllerName.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            this.tbxControllerName.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbxControllerName_KeyPress);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(16, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(97, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Имя контроллера";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnWriteNetwork);
            this.panel1.Controls.Add(this.btnReadNetwork);
            this.panel1.Location = new System.Drawing.Point(3, 16);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(205, 50);
            this.panel1.TabIndex = 3;
            // 
            // btnWriteNetwork
            // 
            this.btnWriteNetwork.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnWriteNetwork.ImageKey = "pencil_16.bmp";
            this.btnWriteNetwork.ImageList = this.imageList;
            this.btnWriteNetwork.Location = new System.Drawing.Point(105, 14);
            this.btnWriteNetwork.Name = "btnWriteNetwork";
            this.btnWriteNetwork.Size = new System.Drawing.Size(92, 23);
            this.btnWriteNetwork.TabIndex = 8;
            this.btnWriteNetwork.Text = "Установить";
            this.btnWriteNetwork.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnWriteNetwork.UseVisualStyleBackColor = true;
            this.btnWriteNetwork.Click += new System.EventHandler(this.btnWriteNetwork_Click);
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Magenta;
            this.imageList.Images.SetKeyName(0, "refresh_16.bmp");
            this.imageList.Images.SetKeyName(1, "pencil_16.bmp");
            // 
            // btnReadNetwork
            // 
            this.btnReadNetwork.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnReadNetwork.ImageIndex = 0;
            this.btnReadNetwork.ImageList = this.imageList;
            this.btnReadNetwork.Location = new System.Drawing.Point(22, 14);
            this.btnReadNetwork.Name = "btnReadNetwork";
            this.btnReadNetwork.Size = new System.Drawing.Size(75, 23);
            this.btnReadNetwork.TabIndex = 4;
            this.btnReadNetwork.Text = "Считать";
            this.btnReadNetwork.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnReadNetwork.UseVisualStyleBackColor = true;
            this.btnReadNetwork.Click += new System.EventHandler(this.btnReadNetwork_Click);
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // NetworkControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.gbxParams);
            this.Name = "NetworkControl";
            this.Size = new System.Drawing.Size(628, 280);
            this.gbxParams.ResumeLayout(false);
            this.gbxParams.PerformLayout();
            this.gbxMACAddress.ResumeLayout(false);
            this.gbxMACAddress.PerformLayout();
            this.gbxDNS.ResumeLayout(false);
            this.gbxDNS.PerformLayout();
            this.gbxIpAddress.ResumeLayout(false);
            this.gbxIpAddress.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.GroupBox gbxParams;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btnReadNetwork;
        private System.Windows.Forms.Button btnWriteNetwork;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox gbxIpAddress;
        private System.Windows.Forms.TextBox tbxControllerName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ListBox lbxListInterfaces;
        private System.Windows.Forms.TextBox tbxIpAddress;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.RadioButton rbtnManualIP;
        private System.Windows.Forms.RadioButton rbtnEnableDHCP;
        private System.Windows.Forms.TextBox tbxDefaultGateway;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox tbxSubnetMask;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.GroupBox gbxDNS;
        private System.Windows.Forms.TextBox tbxReserveDNS;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox tbxDefaultDNS;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.GroupBox gbxMACAddress;
        private System.Windows.Forms.RadioButton rbtnManualMAC;
        private System.Windows.Forms.RadioButton rbtnMACFromIP;
        private System.Windows.Forms.TextBox tbxMACAddress;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.ErrorProvider errorProvider;
    }
}
