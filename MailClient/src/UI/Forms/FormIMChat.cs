using System.Drawing;
using System.Windows.Forms;
using MailClient.Accounts;
using MailClient.Contact;
using MailClient.IM;
using MailClient.UI.Controls.Chat;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// The window of a chat (ControlChat), opened when the user starts a chat with a contact
	/// (IMManager.ChatStarted); a chat already open is brought to the front.
	/// </summary>
	public class FormIMChat : Form
	{
		private readonly ControlChat controlChat;
		private readonly IIMAccount account;
		private readonly string uin;

		public FormIMChat(IIMAccount account, IContactIM contact)
		{
			this.account = account;
			this.uin = contact.SpecificUin;
			this.controlChat = new ControlChat();
			this.controlChat.Dock = DockStyle.Fill;
			this.Controls.Add(this.controlChat);
			this.ClientSize = new Size(450, 350);
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = string.IsNullOrEmpty(contact.DisplayName) ? contact.SpecificUin : contact.DisplayName;
			this.controlChat.SetChannel(account, contact);
			this.ActiveControl = this.controlChat.TextBox;
		}

		/// <summary>
		/// Chats open in windows from now on.
		/// </summary>
		public static void Initialize()
		{
			IMManager.Instance.ChatStarted += IMManager_ChatStarted;
		}

		private static void IMManager_ChatStarted(object sender, IMChatEventArgs e)
		{
			foreach (Form open in Application.OpenForms)
			{
				FormIMChat chat = open as FormIMChat;
				if (chat != null && chat.account == e.Account && chat.uin == e.Contact.SpecificUin)
				{
					chat.Activate();
					return;
				}
			}
			new FormIMChat(e.Account, e.Contact).Show();
		}
	}
}
