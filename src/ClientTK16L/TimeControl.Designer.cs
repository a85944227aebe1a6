namespace ClientTK16L
{
    partial class TimeControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TimeControl));
            this.gbxParams = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.tbxLastSyncDateTimeUTC = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.tbxLastClockOffset = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.tbxLastSyncDateTime = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.tbxTimeSyncLinkState = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.tbxTimeSyncType = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.tbxDelta = new System.Windows.Forms.TextBox();
            this.lblDelta = new System.Windows.Forms.Label();
            this.tbxDateTimeUTC = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tbxTimeZone = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tbxDateTime = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnReadTimeRtc = new System.Windows.Forms.Button();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.btnSetTime = new System.Windows.Forms.Button();
            this.btnReadTime = new System.Windows.Forms.Button();
            this.tmTimeout = new System.Windows.Forms.Timer(this.components);
            this.gbxParams.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbxParams
            // 
            this.gbxParams.Controls.Add(this.groupBox2);
            this.gbxParams.Controls.Add(this.groupBox1);
            this.gbxParams.Controls.Add(this.panel1);
            this.gbxParams.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbxParams.Location = new System.Drawing.Point(0, 0);
            this.gbxParams.Margin = new System.Windows.Forms.Padding(6);
            this.gbxParams.Name = "gbxParams";
            this.gbxParams.Padding = new System.Windows.Forms.Padding(6);
            this.gbxParams.Size = new System.Drawing.Size(1132, 538);
            this.gbxParams.TabIndex = 0;
            this.gbxParams.TabStop = false;
            this.gbxParams.Text = "Время";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.tbxLastSyncDateTimeUTC);
            this.groupBox2.Controls.Add(this.label8);
            this.groupBox2.Controls.Add(this.tbxLastClockOffset);
            this.groupBox2.Controls.Add(this.label7);
            this.groupBox2.Controls.Add(this.tbxLastSyncDateTime);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Controls.Add(this.tbxTimeSyncLinkState);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Controls.Add(this.tbxTimeSyncType);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Location = new System.Drawing.Point(520, 135);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(6);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(6);
            this.groupBox2.Size = new System.Drawing.Size(600, 348);
            this.groupBox2.TabIndex = 5;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Синхронизация времени";
            // 
            // tbxLastSyncDateTimeUTC
            // 
            this.tbxLastSyncDateTimeUTC.Location = new System.Drawing.Point(34, 269);
            this.tbxLastSyncDateTimeUTC.Margin = new System.Windows.Forms.Padding(6);
            this.tbxLastSyncDateTimeUTC.Name = "tbxLastSyncDateTimeUTC";
            this.tbxLastSyncDateTimeUTC.ReadOnly = true;
            this.tbxLastSyncDateTimeUTC.Size = new System.Drawing.Size(236, 31);
            this.tbxLastSyncDateTimeUTC.TabIndex = 11;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(28, 238);
            this.label8.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(284, 25);
            this.label8.TabIndex = 10;
            this.label8.Text = "Время синхронизации UTC";
            // 
            // tbxLastClockOffset
            // 
            this.tbxLastClockOffset.Location = new System.Drawing.Point(316, 173);
            this.tbxLastClockOffset.Margin = new System.Windows.Forms.Padding(6);
            this.tbxLastClockOffset.Name = "tbxLastClockOffset";
            this.tbxLastClockOffset.ReadOnly = true;
            this.tbxLastClockOffset.Size = new System.Drawing.Size(174, 31);
            this.tbxLastClockOffset.TabIndex = 9;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(310, 142);
            this.label7.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(271, 25);
            this.label7.TabIndex = 8;
            this.label7.Text = "Сдвиг при синхронизации";
            // 
            // tbxLastSyncDateTime
            // 
            this.tbxLastSyncDateTime.Location = new System.Drawing.Point(34, 173);
            this.tbxLastSyncDateTime.Margin = new System.Windows.Forms.Padding(6);
            this.tbxLastSyncDateTime.Name = "tbxLastSyncDateTime";
            this.tbxLastSyncDateTime.ReadOnly = true;
            this.tbxLastSyncDateTime.Size = new System.Drawing.Size(236, 31);
            this.tbxLastSyncDateTime.TabIndex = 7;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(28, 142);
            this.label6.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(235, 25);
            this.label6.TabIndex = 6;
            this.label6.Text = "Время синхронизации";
            // 
            // tbxTimeSyncLinkState
            // 
            this.tbxTimeSyncLinkState.Location = new System.Drawing.Point(316, 77);
            this.tbxTimeSyncLinkState.Margin = new System.Windows.Forms.Padding(6);
            this.tbxTimeSyncLinkState.Name = "tbxTimeSyncLinkState";
            this.tbxTimeSyncLinkState.ReadOnly = true;
            this.tbxTimeSyncLinkState.Size = new System.Drawing.Size(174, 31);
            this.tbxTimeSyncLinkState.TabIndex = 5;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(310, 25);
            this.label5.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(222, 50);
            this.label5.TabIndex = 4;
            this.label5.Text = "Состояние связи с \r\nисточником времени";
            // 
            // tbxTimeSyncType
            // 
            this.tbxTimeSyncType.Location = new System.Drawing.Point(34, 77);
            this.tbxTimeSyncType.Margin = new System.Windows.Forms.Padding(6);
            this.tbxTimeSyncType.Name = "tbxTimeSyncType";
            this.tbxTimeSyncType.ReadOnly = true;
            this.tbxTimeSyncType.Size = new System.Drawing.Size(236, 31);
            this.tbxTimeSyncType.TabIndex = 3;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(28, 46);
            this.label4.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(208, 25);
            this.label4.TabIndex = 2;
            this.label4.Text = "Тип синхронизации";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.tbxDelta);
            this.groupBox1.Controls.Add(this.lblDelta);
            this.groupBox1.Controls.Add(this.tbxDateTimeUTC);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.tbxTimeZone);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.tbxDateTime);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(12, 135);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(6);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(6);
            this.groupBox1.Size = new System.Drawing.Size(496, 348);
            this.groupBox1.TabIndex = 4;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Время контроллера";
            // 
            // tbxDelta
            // 
            this.tbxDelta.Location = new System.Drawing.Point(307, 77);
            this.tbxDelta.Margin = new System.Windows.Forms.Padding(6);
            this.tbxDelta.Name = "tbxDelta";
            this.tbxDelta.ReadOnly = true;
            this.tbxDelta.Size = new System.Drawing.Size(131, 31);
            this.tbxDelta.TabIndex = 7;
            // 
            // lblDelta
            // 
            this.lblDelta.AutoSize = true;
            this.lblDelta.Location = new System.Drawing.Point(302, 46);
            this.lblDelta.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblDelta.Name = "lblDelta";
            this.lblDelta.Size = new System.Drawing.Size(0, 25);
            this.lblDelta.TabIndex = 6;
            // 
            // tbxDateTimeUTC
            // 
            this.tbxDateTimeUTC.Location = new System.Drawing.Point(38, 173);
            this.tbxDateTimeUTC.Margin = new System.Windows.Forms.Padding(6);
            this.tbxDateTimeUTC.Name = "tbxDateTimeUTC";
            this.tbxDateTimeUTC.ReadOnly = true;
            this.tbxDateTimeUTC.Size = new System.Drawing.Size(236, 31);
            this.tbxDateTimeUTC.TabIndex = 5;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(34, 142);
            this.label3.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(216, 25);
            this.label3.TabIndex = 4;
            this.label3.Text = "Текущее время UTC";
            // 
            // tbxTimeZone
            // 
            this.tbxTimeZone.Location = new System.Drawing.Point(38, 269);
            this.tbxTimeZone.Margin = new System.Windows.Forms.Padding(6);
            this.tbxTimeZone.Name = "tbxTimeZone";
            this.tbxTimeZone.ReadOnly = true;
            this.tbxTimeZone.Size = new System.Drawing.Size(400, 31);
            this.tbxTimeZone.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(34, 237);
            this.label2.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(177, 25);
            this.label2.TabIndex = 2;
            this.label2.Text = "Временная зона";
            // 
            // tbxDateTime
            // 
            this.tbxDateTime.Location = new System.Drawing.Point(38, 77);
            this.tbxDateTime.Margin = new System.Windows.Forms.Padding(6);
            this.tbxDateTime.Name = "tbxDateTime";
            this.tbxDateTime.ReadOnly = true;
            this.tbxDateTime.Size = new System.Drawing.Size(236, 31);
            this.tbxDateTime.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(32, 46);
            this.label1.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(167, 25);
            this.label1.TabIndex = 0;
            this.label1.Text = "Текущее время";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnReadTimeRtc);
            this.panel1.Controls.Add(this.btnSetTime);
            this.panel1.Controls.Add(this.btnReadTime);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(6, 30);
            this.panel1.Margin = new System.Windows.Forms.Padding(6);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1120, 96);
            this.panel1.TabIndex = 3;
            // 
            // btnReadTimeRtc
            // 
            this.btnReadTimeRtc.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnReadTimeRtc.ImageIndex = 0;
            this.btnReadTimeRtc.ImageList = this.imageList;
            this.btnReadTimeRtc.Location = new System.Drawing.Point(547, 27);
            this.btnReadTimeRtc.Margin = new System.Windows.Forms.Padding(6);
            this.btnReadTimeRtc.Name = "btnReadTimeRtc";
            this.btnReadTimeRtc.Size = new System.Drawing.Size(203, 44);
            this.btnReadTimeRtc.TabIndex = 9;
            this.btnReadTimeRtc.Text = "Считать RTC";
            this.btnReadTimeRtc.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnReadTimeRtc.UseVisualStyleBackColor = true;
            this.btnReadTimeRtc.Visible = false;
            this.btnReadTimeRtc.Click += new System.EventHandler(this.btnReadTimeRtc_Click);
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Magenta;
            this.imageList.Images.SetKeyName(0, "refresh_16.bmp");
            this.imageList.Images.SetKeyName(1, "pencil_16.bmp");
            // 
            // btnSetTime
            // 
            this.btnSetTime.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnSetTime.ImageKey = "pencil_16.bmp";
            this.btnSetTime.ImageList = this.imageList;
            this.btnSetTime.Location = new System.Drawing.Point(210, 27);
            this.btnSetTime.Margin = new System.Windows.Forms.Padding(6);
            this.btnSetTime.Name = "btnSetTime";
            this.btnSetTime.Size = new System.Drawing.Size(184, 44);
            this.btnSetTime.TabIndex = 8;
            this.btnSetTime.Text = "Установить";
            this.btnSetTime.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnSetTime.UseVisualStyleBackColor = true;
            this.btnSetTime.Click += new System.EventHandler(this.btnSetTime_Click);
            // 
            // btnReadTime
            // 
            this.btnReadTime.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnReadTime.ImageIndex = 0;
            this.btnReadTime.ImageList = this.imageList;
            this.btnReadTime.Location = new System.Drawing.Point(44, 27);
            this.btnReadTime.Margin = new System.Windows.Forms.Padding(6);
            this.btnReadTime.Name = "btnReadTime";
            this.btnReadTime.Size = new System.Drawing.Size(150, 44);
            this.btnReadTime.TabIndex = 4;
            this.btnReadTime.Text = "Считать";
            this.btnReadTime.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnReadTime.UseVisualStyleBackColor = true;
            this.btnReadTime.Click += new System.EventHandler(this.btnReadTime_Click);
            // 
            // tmTimeout
            // 
            this.tmTimeout.Interval = 1000;
            this.tmTimeout.Tick += new System.EventHandler(this.tmTimeout_Tick);
            // 
            // TimeControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 25F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.gbxParams);
            this.Margin = new System.Windows.Forms.Padding(6);
            this.Name = "TimeControl";
            this.Size = new System.Drawing.Size(1132, 538);
            this.gbxParams.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.GroupBox gbxParams;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.Timer tmTimeout;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btnReadTime;
        private System.Windows.Forms.Button btnSetTime;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TextBox tbxDateTime;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tbxTimeZone;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tbxDateTimeUTC;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox tbxTimeSyncType;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox tbxTimeSyncLinkState;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox tbxLastSyncDateTime;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox tbxLastClockOffset;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox tbxLastSyncDateTimeUTC;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox tbxDelta;
        private System.Windows.Forms.Label lblDelta;
        private System.Windows.Forms.Button btnReadTimeRtc;
    }
}
