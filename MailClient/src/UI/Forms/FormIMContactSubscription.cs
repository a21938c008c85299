/*
 * One shared window collects presence subscription requests from Jabber contacts. Instance creates
 * the window on first use and again after disposal. AddContactAndShow queues a request and shows
 * the window, and answer sends the reply through the request's RosterManager and removes the
 * request. When the user closes the window it only hides, so requests not yet answered stay
 * listed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using jabber.client;
using jabber.protocol.client;
using MailClient.Contact;
using MailClient.Jabber;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// The requests of contacts to see the user's presence, gathered in one window: each can be
	/// allowed or denied. Closing the window keeps the requests not yet answered.
	/// </summary>
	public class FormIMContactSubscription : Form
	{
		private static FormIMContactSubscription instance;

		private ListBox listRequests;
		private Button buttonAllow;
		private Button buttonDeny;
		private Button buttonClose;

		public static FormIMContactSubscription Instance
		{
			get
			{
				// A disposed window is replaced with a new, empty one.
				if (instance == null || instance.IsDisposed)
					instance = new FormIMContactSubscription();
				return instance;
			}
		}

		private FormIMContactSubscription()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Adds a request and brings the window up.
		/// </summary>
		public void AddContactAndShow(IContactIM im, JabberAccount account, RosterManager manager, Presence presence)
		{
			// A second request from the same contact through the same manager is ignored, and the
			// window is not brought up for it.
			foreach (Request pending in this.listRequests.Items)
			{
				if (pending.Manager == manager && pending.Contact.SpecificUin == im.SpecificUin)
					return;
			}

			this.listRequests.Items.Add(new Request(im, account, manager, presence));
			// Selecting the first row makes the Allow and Deny buttons usable.
			if (this.listRequests.SelectedIndex == -1)
				this.listRequests.SelectedIndex = 0;
			if (!this.Visible)
				this.Show(UIUtils.FindMainForm());
			this.Activate();
		}

		private void answer(bool allow)
		{
			Request request = this.listRequests.SelectedItem as Request;
			if (request == null)
				return;

			// The reply goes through the request's own manager, using the presence that carried
			// the request.
			if (allow)
				request.Manager.ReplyAllow(request.Presence);
			else
				request.Manager.ReplyDeny(request.Presence);

			this.listRequests.Items.Remove(request);
			// The next request is selected automatically, and the window hides once none are left.
			if (this.listRequests.Items.Count > 0)
				this.listRequests.SelectedIndex = 0;
			else
				this.Hide();
		}

		/// <summary>
		/// Only a close by the user is cancelled and turned into Hide; other close reasons let the
		/// form close and be disposed.
		/// </summary>
		private void InitializeComponent()
		{
			this.listRequests = new ListBox();
			this.buttonAllow = new Button();
			this.buttonDeny = new Button();
			this.buttonClose = new Button();
			this.SuspendLayout();

			this.listRequests.Location = new Point(12, 12);
			this.listRequests.Size = new Size(336, 108);
			this.listRequests.SelectedIndexChanged += (sender, e) => refreshButtons();

			this.buttonAllow.Text = "Allow";
			this.buttonAllow.Location = new Point(111, 130);
			this.buttonAllow.Size = new Size(75, 23);
			this.buttonAllow.Click += (sender, e) => answer(true);

			this.buttonDeny.Text = "Deny";
			this.buttonDeny.Location = new Point(192, 130);
			this.buttonDeny.Size = new Size(75, 23);
			this.buttonDeny.Click += (sender, e) => answer(false);

			this.buttonClose.Text = "Close";
			this.buttonClose.Location = new Point(273, 130);
			this.buttonClose.Size = new Size(75, 23);
			this.buttonClose.Click += (sender, e) => this.Hide();

			this.ClientSize = new Size(360, 165);
			this.Controls.AddRange(new Control[] { this.listRequests, this.buttonAllow, this.buttonDeny, this.buttonClose });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			this.ShowInTaskbar = false;
			this.Text = "Authorization requests";
			this.FormClosing += delegate(object sender, FormClosingEventArgs e)
			{
				if (e.CloseReason == CloseReason.UserClosing)
				{
					e.Cancel = true;
					this.Hide();
				}
			};
			this.ResumeLayout(false);
			refreshButtons();
		}

		private void refreshButtons()
		{
			this.buttonAllow.Enabled = this.listRequests.SelectedItem != null;
			this.buttonDeny.Enabled = this.listRequests.SelectedItem != null;
		}

		/// <summary>
		/// One request: who asks, through which account.
		/// </summary>
		private class Request
		{
			public readonly IContactIM Contact;
			public readonly JabberAccount Account;
			public readonly RosterManager Manager;
			public readonly Presence Presence;

			public Request(IContactIM contact, JabberAccount account, RosterManager manager, Presence presence)
			{
				this.Contact = contact;
				this.Account = account;
				this.Manager = manager;
				this.Presence = presence;
			}

			public override string ToString()
			{
				// The ListBox displays each request with this text, such as "Ann (uin) - account
				// name".
				return string.Format("{0} ({1}) - {2}", contact(), this.Contact.SpecificUin, this.Account.Configuration.AccountName);
			}

			private string contact()
			{
				return string.IsNullOrEmpty(this.Contact.DisplayName) ? this.Contact.SpecificUin : this.Contact.DisplayName;
			}
		}
	}
}
