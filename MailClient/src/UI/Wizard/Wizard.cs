using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MailClient.UI.Wizard
{
	/// <summary>
	/// Shows a row of pages one at a time, with Back, Next, Finish and Cancel buttons below
	/// them. Finish and Cancel close the form the wizard is on unless a handler of
	/// CloseFromFinish or CloseFromCancel cancels.
	/// </summary>
	public class Wizard : UserControl
	{
		/// <summary>
		/// The pages in order. A page added to an empty wizard is shown; a page removed is
		/// hidden.
		/// </summary>
		public class PageCollection : Collection<WizardPage>
		{
			private readonly Wizard owner;

			internal PageCollection(Wizard owner)
			{
				this.owner = owner;
			}

			public void AddRange(WizardPage[] pages)
			{
				foreach (WizardPage page in pages)
					this.Add(page);
			}

			protected override void InsertItem(int index, WizardPage item)
			{
				base.InsertItem(index, item);
				item.Dock = DockStyle.Fill;
				if (this.owner.page == null)
					this.owner.ActivatePage(item, false);
				else if (item != this.owner.page)
					item.Visible = false;
				this.owner.UpdateButtons();
			}

			protected override void RemoveItem(int index)
			{
				WizardPage item = this[index];
				base.RemoveItem(index);
				item.Visible = false;
				if (item == this.owner.page)
				{
					this.owner.page = null;
					if (this.Count > 0)
						this.owner.ActivatePage(this[Math.Min(index, this.Count - 1)], false);
				}
				this.owner.UpdateButtons();
			}
		}

		private readonly PageCollection pages;
		private WizardPage page;

		private readonly Panel panelButtons;
		private readonly Button buttonBack;
		private readonly Button buttonNext;
		private readonly Button buttonFinish;
		private readonly Button buttonCancel;
		// What UpdateButtons chose; Control.Visible reads false while the form is not shown.
		private bool nextShown = true;
		private bool finishShown;

		public Wizard()
		{
			this.pages = new PageCollection(this);

			this.panelButtons = new Panel();
			this.buttonBack = new Button();
			this.buttonNext = new Button();
			this.buttonFinish = new Button();
			this.buttonCancel = new Button();

			this.panelButtons.Dock = DockStyle.Bottom;
			this.panelButtons.Height = 40;
			this.panelButtons.Name = "panelButtons";

			this.buttonBack.Text = "< &Back";
			this.buttonBack.Name = "buttonBack";
			this.buttonBack.Click += (sender, e) => this.Back();

			this.buttonNext.Text = "&Next >";
			this.buttonNext.Name = "buttonNext";
			this.buttonNext.Click += (sender, e) => this.Next();

			this.buttonFinish.Text = "&Finish";
			this.buttonFinish.Name = "buttonFinish";
			this.buttonFinish.Click += (sender, e) => this.Finish();

			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Click += (sender, e) => this.Cancel();

			foreach (Button button in new Button[] { this.buttonCancel, this.buttonFinish, this.buttonNext, this.buttonBack })
			{
				button.Anchor = AnchorStyles.Top | AnchorStyles.Right;
				button.Size = new Size(80, 25);
				this.panelButtons.Controls.Add(button);
			}
			this.panelButtons.Layout += (sender, e) => this.LayoutButtons();

			this.Controls.Add(this.panelButtons);
		}

		public event CancelEventHandler CloseFromCancel;

		public event CancelEventHandler CloseFromFinish;

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public PageCollection Pages
		{
			get { return this.pages; }
		}

		/// <summary>
		/// The page shown, null while the wizard has no pages.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public WizardPage Page
		{
			get { return this.page; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool NextEnabled
		{
			get { return this.buttonNext.Enabled; }
			set { this.buttonNext.Enabled = value; }
		}

		/// <summary>
		/// Shows the page (one of Pages) and hides the others; with focus set, the page takes the
		/// focus.
		/// </summary>
		public void ActivatePage(WizardPage page, bool focus)
		{
			if (!this.pages.Contains(page))
				throw new ArgumentException("The page is not a page of this wizard.", "page");

			if (page.Parent != this)
				this.Controls.Add(page);
			foreach (WizardPage other in this.pages)
			{
				if (other != page)
					other.Visible = false;
			}
			this.page = page;
			page.Visible = true;
			// The page is docked last, into the space the buttons leave.
			page.BringToFront();
			this.UpdateButtons();
			if (focus)
				page.SelectNextControl(page, true, true, true, false);
		}

		/// <summary>
		/// Goes on to the next page, or finishes on the last page. CloseFromNext of the page may
		/// choose another page; ShowFromNext of the page reached is raised.
		/// </summary>
		public void Next()
		{
			if (this.page == null)
				return;

			int index = this.pages.IndexOf(this.page);
			if (this.page.IsFinishPage || index == this.pages.Count - 1)
			{
				this.Finish();
				return;
			}

			PageEventArgs e = new PageEventArgs(this.pages[index + 1]);
			this.page.OnCloseFromNext(e);
			if (e.Page == null || e.Page == this.page)
				return;

			this.ActivatePage(e.Page, true);
			e.Page.OnShowFromNext(this);
		}

		/// <summary>
		/// Goes back to the page before.
		/// </summary>
		public void Back()
		{
			int index = this.page == null ? -1 : this.pages.IndexOf(this.page);
			if (index > 0)
				this.ActivatePage(this.pages[index - 1], true);
		}

		/// <summary>
		/// Finishes the wizard; on the last page, its CloseFromNext is raised first (where a wizard
		/// does its work), and a handler that names another page keeps the wizard open.
		/// </summary>
		public void Finish()
		{
			if (this.page != null && (this.page.IsFinishPage || this.pages.IndexOf(this.page) == this.pages.Count - 1))
			{
				PageEventArgs e = new PageEventArgs(this.page);
				this.page.OnCloseFromNext(e);
				if (e.Page != this.page)
					return;
			}
			this.Close(this.CloseFromFinish, DialogResult.OK);
		}

		public void Cancel()
		{
			this.Close(this.CloseFromCancel, DialogResult.Cancel);
		}

		private void Close(CancelEventHandler handler, DialogResult result)
		{
			CancelEventArgs e = new CancelEventArgs();
			handler?.Invoke(this, e);
			if (e.Cancel)
				return;

			Form form = this.FindForm();
			if (form != null)
			{
				form.DialogResult = result;
				form.Close();
			}
		}

		internal void UpdateButtons()
		{
			int index = this.page == null ? -1 : this.pages.IndexOf(this.page);
			bool last = this.page != null && (this.page.IsFinishPage || index == this.pages.Count - 1);
			this.buttonBack.Enabled = index > 0;
			this.buttonNext.Visible = this.nextShown = !last;
			this.buttonFinish.Visible = this.finishShown = this.page != null && (last || this.page.ShowFinish);
			this.LayoutButtons();
		}

		/// <summary>
		/// The visible buttons stand right-aligned in the order Back, Next, Finish, Cancel.
		/// </summary>
		private void LayoutButtons()
		{
			int right = this.panelButtons.ClientSize.Width - 8;
			foreach (Button button in new Button[] { this.buttonCancel, this.buttonFinish, this.buttonNext, this.buttonBack })
			{
				if ((button == this.buttonNext && !this.nextShown) || (button == this.buttonFinish && !this.finishShown))
					continue;
				button.Location = new Point(right - button.Width, (this.panelButtons.ClientSize.Height - button.Height) / 2);
				right -= button.Width + 6;
			}
		}
	}
}
