using System;
using System.IO;
using System.Windows.Forms;
using MailClient.Mail;
using MailClient.Schedule.Imip;
using MailClient.Schedule.Itip;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Mail;
using MailClient.UI.Forms;

namespace MailClient.Accounts
{
	public partial class MailAccount
	{
		/// <summary>
		/// Asks the user for the calendar that the invitations of the mail account are filed in;
		/// cancelling leaves the setting as it was.
		/// </summary>
		public static void AskForDefaultSchedulingFolder(MailAccount account)
		{
			using (formSelectFolder form = new formSelectFolder(null, FolderType.Event, false, false))
			{
				if (form.ShowDialog() == DialogResult.OK && form.SelectedFolder != null)
					account.MailConfiguration.DefaultSchedulingFolder = form.SelectedFolder;
			}
		}

		/// <summary>
		/// A reply to an invitation sets the attendee's participation status when it arrives, as
		/// the message pane does when it shows the reply (a page Mono's browser never loads). The
		/// other scheduling messages wait for the user; a reply that cannot be read stays as mail.
		/// </summary>
		private void ProcessReplies(MailItem item)
		{
			try
			{
				foreach (IMimePart part in UI.Controls.controlMessageDetail.FindImipParts(item.MimeStructure))
				{
					// Reading the results (a lazy list) is what updates the attendee.
					if (String.Equals(part.ContentType.Parameters["method"], "REPLY", StringComparison.OrdinalIgnoreCase))
						new System.Collections.Generic.List<ItipMessage>(ImipProcessor.ProcessMessage(part, item, this));
				}
			}
			catch (MailExceptions.Exception)
			{
			}
			catch (IOException)
			{
			}
			catch (FormatException)
			{
			}
		}
	}
}
