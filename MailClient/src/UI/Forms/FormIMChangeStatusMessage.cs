/*
 * Edits or shows an IM status message. The first constructor edits the text for a chosen status,
 * and OK sets it on one account or on every local IM account. The second shows a contact's current
 * text read-only, with only an OK button that closes the window. Both modes close with Close
 * rather than through a DialogResult.
 */
using System.Drawing;
using System.Windows.Forms;

using MailClient.Accounts;
using MailClient.Contact;
using MailClient.IM;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// The status message: after the user picked a presence, the text sent with it (for one IM
	/// account, or all when none is given); for a contact, the text the contact sent, read only.
	/// </summary>
	public class FormIMChangeStatusMessage : Form
	{
		private TextBox textMessage;
		private Button buttonOk;
		private Button buttonCancel;

		private readonly IIMAccount account;
		private readonly OnlineStatus status;

		public FormIMChangeStatusMessage(IIMAccount account, OnlineStatus status)
		{
			InitializeComponent();
			this.account = account;
			this.status = status;
			this.Text = "Status message";
			// With an account the box starts with that account's current text; without one, with
			// the default text for the chosen status.
			this.textMessage.Text = account != null ? account.Status.Text : MailClient.IM.Common.GetDefaultOnlineStatusText(status);
			this.buttonOk.Click += delegate { apply(); };
		}

		public FormIMChangeStatusMessage(IContactIM im)
		{
			InitializeComponent();
			this.Text = string.IsNullOrEmpty(im.DisplayName) ? im.SpecificUin : im.DisplayName;
			// Read-only mode: Cancel is hidden and OK only closes the window.
			this.textMessage.ReadOnly = true;
			this.textMessage.Text = IMManager.Instance.GetItemStatus(im).Text;
			this.buttonCancel.Visible = false;
			this.buttonOk.Click += delegate { this.Close(); };
		}

		private void apply()
		{
			ExtendedOnlineStatus newStatus = new ExtendedOnlineStatus(this.status, this.textMessage.Text);
			if (this.account != null)
			{
				this.account.Status = newStatus;
			}
			else
			{
				// With no account given, the same status object is set on each local account that
				// implements IIMAccount; other accounts are skipped.
				foreach (IAccount each in AccountManager.Instance.LocalIMAccounts)
				{
					IIMAccount imAccount = each as IIMAccount;
					if (imAccount != null)
						imAccount.Status = newStatus;
				}
			}
			this.Close();
		}

		private void InitializeComponent()
		{
			this.textMessage = new TextBox();
			this.buttonOk = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();

			this.textMessage.Multiline = true;
			this.textMessage.Location = new Point(12, 12);
			this.textMessage.Size = new Size(336, 60);

			this.buttonOk.Text = "OK";
			this.buttonOk.Location = new Point(192, 82);
			this.buttonOk.Size = new Size(75, 23);

			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.Location = new Point(273, 82);
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.Click += delegate { this.Close(); };

			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(360, 115);
			this.Controls.AddRange(new Control[] { this.textMessage, this.buttonOk, this.buttonCancel });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}
	}
}
