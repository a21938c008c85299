using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using MailClient.UI.Themes;
using MailClient.Utils;

namespace MailClient.UI.Forms.SidebarForms
{
	public partial class FormSidebarDetails : ThemeForm
	{
		private System.ComponentModel.IContainer components;

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSidebarDetails));
			this.timerFade = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// timerFade
			// 
			this.timerFade.Interval = 30;
			this.timerFade.Tick += new System.EventHandler(this.timerFade_Tick);
			// 
			// FormSidebarDetails
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.ControlBox = false;
			this.DoubleBuffered = true;
			this.ForeColor = Color.FromArgb(48, 51, 81);
			this.FormBorderStyle = FormBorderStyle.None;
			this.Name = "FormSidebarDetails";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
		}

		protected override void Dispose(bool disposing)
		{
			if (components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
