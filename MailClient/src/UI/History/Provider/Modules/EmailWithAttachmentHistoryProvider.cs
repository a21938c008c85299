using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MailClient.Mail;
using MailClient.Storage.Application.Mail;

namespace MailClient.UI.History.Provider.Modules
{
	/// <summary>
	/// The attachments of the stored messages from or to any of the owner's mail addresses.
	/// </summary>
	public class EmailWithAttachmentHistoryProvider : BaseHistoryProvider<AttachmentHistoryItem>
	{
		private readonly IconListManager iconListManager;
		private readonly ImageList largeIcons;

		public EmailWithAttachmentHistoryProvider(IconListManager iconListManager, ImageList largeIcons)
		{
			this.iconListManager = iconListManager;
			this.largeIcons = largeIcons;
		}

		/// <summary>
		/// One provider for all addresses of the owner; none when the owner has no address. The
		/// icons of the file types are gathered in the image lists.
		/// </summary>
		public static IEnumerable<BaseHistoryProvider> GetProviders(HistoryOwner owner, IconListManager iconListManager, ImageList smallIcons, ImageList largeIcons)
		{
			if (owner.MailAddresses.Count > 0)
				yield return new EmailWithAttachmentHistoryProvider(iconListManager, largeIcons) { Owner = owner };
		}

		public override IEnumerable<AttachmentHistoryItem> Load(HistoryOwner owner, CancellationToken token)
		{
			foreach (MailItem mail in EmailHistoryProvider.FindMails(owner))
			{
				if (token.IsCanceled)
					yield break;

				if (!mail.HasAttachments)
					continue;

				HistoryItemDirection direction = EmailHistoryProvider.GetDirection(owner, mail);
				foreach (Attachment attachment in new MailView(mail).Attachments)
				{
					Image icon;
					lock (iconListManager)
						icon = largeIcons.Images[iconListManager.AddNonexistingFileIcon(attachment.FileName)];

					yield return new AttachmentHistoryItem(attachment, mail, mail.ReceivedDate, direction, icon);
				}
			}
		}
	}
}
