/*
 * Opens a double-clicked or Enter-opened message: drafts go to the compose window, other messages
 * to their own window.
 */
using MailClient.Storage;
using MailClient.Storage.Application.Mail;
using MailClient.UI.Forms;

namespace MailClient.UI.Controls
{
	public partial class controlMails
	{
		partial void openMail(MailItem mail)
		{
			if (mail.Type == MailType.Draft)
				formSendMail.CreateDraft(mail).Show();
			else
				formMail.ShowMailForm(mail);
		}
	}
}
