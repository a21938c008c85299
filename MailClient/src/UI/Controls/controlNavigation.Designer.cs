#pragma warning disable 1591

namespace MailClient.UI.Controls
{
	partial class controlNavigation
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose( bool disposing )
		{
			MailClient.Utils.CultureChanger.Instance.CultureChanged -= new System.EventHandler(this.cultureChanger_CultureChanged);
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		
		#region Designer generated code
		
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(controlNavigation));
			this.labelRange = new System.Windows.Forms.Label();
			this.buttonNext = new MailClient.UI.Controls.controlButton();
			this.buttonPrevious = new MailClient.UI.Controls.controlButton();
			this.SuspendLayout();
			// 
			// labelRange
			// 
			this.labelRange.AutoEllipsis = true;
			resources.ApplyResources(this.labelRange, "labelRange");
			this.labelRange.ForeColor = System.Drawing.Color.FromArgb(90, 90, 90);
			this.labelRange.Name = "labelRange";
			// 
			// buttonNext
			// 
			this.buttonNext.BitmapSource = MailClient.Properties.Resources.right;
			resources.ApplyResources(this.buttonNext, "buttonNext");
			this.buttonNext.Name = "buttonNext";
			this.buttonNext.Type = MailClient.UI.Controls.controlButton.ButtonType.PushOnly;
			this.buttonNext.Click += new System.EventHandler(this.buttonNext_Click);
			// 
			// buttonPrevious
			// 
			this.buttonPrevious.BitmapSource = MailClient.Properties.Resources.left;
			resources.ApplyResources(this.buttonPrevious, "buttonPrevious");
			this.buttonPrevious.Name = "buttonPrevious";
			this.buttonPrevious.Type = MailClient.UI.Controls.controlButton.ButtonType.PushOnly;
			this.buttonPrevious.Click += new System.EventHandler(this.buttonPrevious_Click);
			// 
			// controlNavigation
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.FromArgb(247, 247, 247);
			this.Controls.Add(this.labelRange);
			this.Controls.Add(this.buttonNext);
			this.Controls.Add(this.buttonPrevious);
			this.DoubleBuffered = true;
			this.Name = "controlNavigation";
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.controlNavigation_Paint);
			this.Resize += new System.EventHandler(this.controlNavigation_Resize);
			this.ResumeLayout(false);
		}

		private controlButton buttonPrevious;
		private controlButton buttonNext;
		private System.Windows.Forms.Label labelRange;
		#endregion
	}

}

#pragma warning restore 1591
