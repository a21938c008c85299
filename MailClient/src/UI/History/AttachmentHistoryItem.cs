using System;
using System.Drawing;
using MailClient.Mail;
using MailClient.Storage.Application.Mail;

namespace MailClient.UI.History
{
	/// <summary>
	/// One attachment of a message exchanged with a contact.
	/// </summary>
	public class AttachmentHistoryItem
	{
		private readonly Attachment attachment;
		private readonly MailItem mail;
		private readonly DateTime date;
		private readonly HistoryItemDirection direction;
		private readonly Image icon;

		public AttachmentHistoryItem(Attachment attachment, MailItem mail, DateTime date, HistoryItemDirection direction, Image icon)
		{
			this.attachment = attachment;
			this.mail = mail;
			this.date = date;
			this.direction = direction;
			this.icon = icon;
		}

		public Attachment Attachment
		{
			get { return attachment; }
		}

		/// <summary>
		/// The message the attachment belongs to.
		/// </summary>
		public MailItem Mail
		{
			get { return mail; }
		}

		public string Filename
		{
			get { return attachment.FileName; }
		}

		public DateTime Date
		{
			get { return date; }
		}

		public HistoryItemDirection Direction
		{
			get { return direction; }
		}

		/// <summary>
		/// The large icon of the file type.
		/// </summary>
		public Image Icon
		{
			get { return icon; }
		}
	}
}
