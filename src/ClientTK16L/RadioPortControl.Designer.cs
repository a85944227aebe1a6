using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using Quarerio.Common.Shared;
using Quarerio.Public;
using ConfigTK16L;
using Quarerio.DM.RadioPort;
using Quarerio.Public.Exceptions;

namespace ClientTK16L
{
    partial class RadioPortControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RadioPortControl));
            this.gbxParams = new System.Windows.Forms.GroupBox();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.tmTimeout = new System.Windows.Forms.Timer(this.components);
            this.btnWrite = new System.Windows.Forms.Button();
            this.btnRead = new System.Windows.Forms.Button();
            this.gbxParams.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbxParams
            // 
            this.gbxParams.Controls.Add(this.btnWrite);
            this.gbxParams.Controls.Add(this.btnRead);
            this.gbxParams.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbxParams.Location = new System.Drawing.Point(0, 0);
            this.gbxParams.Name = "gbxParams";
            this.gbxParams.Size = new System.Drawing.Size(308, 159);
            this.gbxParams.TabIndex = 2;
            this.gbxParams.TabStop = false;
            this.gbxParams.Text = "Параметры модуля радипорта";
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Magenta;
            this.imageList.Images.SetKeyName(0, "refresh_16.bmp");
            this.imageList.Images.SetKeyName(1, "pencil_16.bmp");
            // 
            // tmTimeout
            // 
            this.tmTimeout.Interval = 1000;
            this.tmTimeout.Tick += new System.EventHandler(this.tmTimeout_Tick);
            // 
            // btnWrite
            // 
            this.btnWrite.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnWrite.ImageKey = "pencil_16.bmp";
            this.btnWrite.ImageList = this.imageList;
            this.btnWrite.Location = new System.Drawing.Point(105, 33);
            this.btnWrite.Name = "btnWrite";
            this.btnWrite.Size = new System.Drawing.Size(80, 23);
            this.btnWrite.TabIndex = 9;
            this.btnWrite.Text = "Сохранить";
            this.btnWrite.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnWrite.UseVisualStyleBackColor = true;
            this.btnWrite.Click += new System.EventHandler(this.btnWrite_Click);
            // 
            // btnRead
            // 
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
            this.btnRead.Click += new System.EventHandler(this.btnRead_Click);
            // 
            // RadioPortControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.gbxParams);
            this.Name = "RadioPortControl";
            this.Size = new System.Drawing.Size(308, 159);
            this.gbxParams.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox gbxParams;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.Timer tmTimeout;
        private System.Windows.Forms.Button btnWrite;
        private System.Windows.Forms.Button btnRead;
    }
}
