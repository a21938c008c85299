/*
 * Shows a single line of text on the Info system colour. Setting Message resizes the bar, and
 * every paint draws a shadow-coloured border along the top, left and right edges with the text
 * vertically centred.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Permissions;

using MailClient.UI.Forms;
using MailClient.Mail;

namespace MailClient.UI.Controls
{
	public class InformationBar : UserControl
	{
		private System.ComponentModel.IContainer components;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// InformationBar
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Info;
			this.DoubleBuffered = true;
			this.Name = "InformationBar";
			this.Size = new System.Drawing.Size(389, 48);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.InformationBar_Paint);
			this.Resize += new System.EventHandler(this.InformationBar_Resize);
			this.ResumeLayout(false);
		}
		#region Constructing
		public InformationBar()
		{
			InitializeComponent();
		}
		#endregion
		
		private string message;
		public string Message
		{
			get { return message; }
			set { 
				message = value;
				// Only string.Empty collapses the bar to zero height; null or any other text makes
				// it 20 pixels tall.
				if (message == string.Empty)
					this.Height = 0;
				else
					this.Height = 20;
				
				Invalidate();
			}
				
		}
		void InformationBar_Resize(object sender, EventArgs e)
		{
			this.Invalidate();
		}
		void InformationBar_Paint(object sender, PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			// Half of the spare height is the text's top offset; if the bar is 20 pixels and the
			// font 13, offsetTop is 7 and the text starts at y = 3.
			int offsetTop = this.Height - SystemFonts.DefaultFont.Height;
			
			g.DrawLine(new Pen(SystemColors.ButtonShadow), 0, 0, this.Width, 0);
			g.DrawLine(new Pen(SystemColors.ButtonShadow), 0, 0, 0, this.Height - 1);
			g.DrawLine(new Pen(SystemColors.ButtonShadow), this.Width - 1, 0, this.Width - 1, this.Height - 1);
			
			TextRenderer.DrawText(g, message, SystemFonts.DefaultFont, new Point(5, offsetTop/2), Color.Black);
		}
	}
}
