using System;

namespace MailClient.UI.Wizard
{
	/// <summary>
	/// The page the wizard is about to show; a handler of WizardPage.CloseFromNext may set another
	/// (its own page to stay where it is).
	/// </summary>
	public class PageEventArgs : EventArgs
	{
		private WizardPage page;

		public PageEventArgs(WizardPage page)
		{
			this.page = page;
		}

		public WizardPage Page
		{
			get { return this.page; }
			set { this.page = value; }
		}
	}

	public delegate void PageEventHandler(object sender, PageEventArgs e);
}
