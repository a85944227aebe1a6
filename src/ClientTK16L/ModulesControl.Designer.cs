using System;

using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using Quarerio.Common.Shared;

namespace ClientTK16L
{
	partial class ModulesControl
	{
		private IContainer components;
		private GroupBox gbxParams;
		private Button btnRead;
		private ImageList imageList;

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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModulesControl));
			this.gbxParams = new System.Windows.Forms.GroupBox();
			this.btnRead = new System.Windows.Forms.Button();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.gbxParams.SuspendLayout();
			this.SuspendLayout();
			// 
			// gbxParams
			// 
			this.gbxParams.Controls.Add(this.btnRead);
			this.gbxParams.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gbxParams.Location = new System.Drawing.Point(0, 0);
			this.gbxParams.Name = "gbxParams";
			this.gbxParams.Size = new System.Drawing.Size(245, 155);
			this.gbxParams.TabIndex = 3;
			this.gbxParams.TabStop = false;
			this.gbxParams.Text = "Список модулей";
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
			// imageList
			// 
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Magenta;
			this.imageList.Images.SetKeyName(0, "refresh_16.bmp");
			this.imageList.Images.SetKeyName(1, "pencil_16.bmp");
			// 
			// ModulesControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoScroll = true;
			this.Controls.Add(this.gbxParams);
			this.Name = "ModulesControl";
			this.Size = new System.Drawing.Size(245, 155);
			this.gbxParams.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

	}
}
