using System.Windows.Forms;
using MailClient.Mail;
using MailClient.Storage.Application.Mail;
using MailClient.UI.Controls;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// The message pane of the main window, below the message list: the selected message; a
	/// message file opens in a message window.
	/// </summary>
	public partial class formMain
	{
		private controlMessageDetail messageDetail;

		partial void InitializeMessagePane()
		{
			messageDetail = new controlMessageDetail();
			messageDetail.Name = "messageDetail";
			messageDetail.Dock = DockStyle.Fill;
			messageDetail.UpdateMarkInterval();
			splitMail.Panel2.Controls.Add(messageDetail);
			splitMail.Panel2Collapsed = false;
		}

		partial void ShowMessage(MailItem mail)
		{
			messageDetail.Refresh(mail);
		}

		partial void ShowMailWindow(IMail mail)
		{
			formMail.ShowMailForm(mail).Activate();
		}
	}
}
