using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace MailClient.UI.Wizard
{
	/// <summary>
	/// One page of a Wizard. The wizard shows one page at a time, filling the space above its
	/// buttons.
	/// </summary>
	[Designer(typeof(WizardPageDesigner))]
	public class WizardPage : Panel
	{
		private bool isFinishPage;
		private bool showFinish;

		/// <summary>
		/// The last page: its Next button finishes the wizard.
		/// </summary>
		[DefaultValue(false)]
		public bool IsFinishPage
		{
			get { return this.isFinishPage; }
			set { this.isFinishPage = value; this.UpdateWizard(); }
		}

		/// <summary>
		/// The wizard may be finished from this page, besides going on with Next.
		/// </summary>
		[DefaultValue(false)]
		public bool ShowFinish
		{
			get { return this.showFinish; }
			set { this.showFinish = value; this.UpdateWizard(); }
		}

		/// <summary>
		/// Raised when Next leaves this page, with the page to go to.
		/// </summary>
		public event PageEventHandler CloseFromNext;

		/// <summary>
		/// Raised when Next has brought the wizard to this page.
		/// </summary>
		public event EventHandler ShowFromNext;

		internal void OnCloseFromNext(PageEventArgs e)
		{
			this.CloseFromNext?.Invoke(this, e);
		}

		internal void OnShowFromNext(object sender)
		{
			this.ShowFromNext?.Invoke(sender, EventArgs.Empty);
		}

		private void UpdateWizard()
		{
			Wizard wizard = this.Parent as Wizard;
			if (wizard != null && wizard.Page == this)
				wizard.UpdateButtons();
		}
	}
}
