using System;
using System.Collections.Generic;
using System.IO;
using MailClient.Mail.Streams;

namespace MailClient.Mail
{
	/// <summary>
	/// What a message shows: the whole message as it is sent or saved, and its attachments in
	/// the order of the MIME structure. Which part is shown as the text is left to the display
	/// handlers (MailClient.UI.Mail.DisplayHandlerRegistry).
	/// </summary>
	public class MailView
	{
		private readonly IMail mail;
		private readonly List<Attachment> attachments = new List<Attachment>();

		public MailView(IMail mail)
		{
			this.mail = mail;
			this.CollectAttachments(mail.MimeStructure, null);
		}

		/// <summary>
		/// The message in RFC 5322 form: the header of the top-level part and its encoded body. A
		/// new stream on each call; the caller disposes it.
		/// </summary>
		public Stream Stream
		{
			get
			{
				IMimePart root = this.mail.MimeStructure;
				AggregatedStream result = new AggregatedStream();
				result.AddStream(root.HeaderStream);
				result.AddStream(root.EncodedStream);
				return result;
			}
		}

		public IList<Attachment> Attachments
		{
			get { return this.attachments.AsReadOnly(); }
		}

		/// <summary>
		/// A single part is an attachment when its disposition says so, when it has a file name,
		/// when it is an embedded message, or when it is not text and is neither inline nor a
		/// piece of a multipart/alternative or multipart/related. The children of a multipart are
		/// searched in order.
		/// </summary>
		private void CollectAttachments(IMimePart part, IMimePart parent)
		{
			ContentType type = part.ContentType;
			if (type.Type == "multipart")
			{
				foreach (IMimePart subpart in part.Subparts)
					this.CollectAttachments(subpart, part);
				return;
			}

			ContentDisposition disposition = part.ContentDisposition;
			bool attachment;
			if (disposition != null && !disposition.Inline)
				attachment = true;
			else if (!String.IsNullOrEmpty(disposition == null ? null : disposition.FileName) || !String.IsNullOrEmpty(type.Name))
				attachment = true;
			else if (type.MediaType == "message/rfc822")
				attachment = true;
			else if (type.Type == "text" || disposition != null)
				attachment = false;
			else
			{
				string parentType = parent == null ? null : parent.ContentType.MediaType;
				attachment = parentType != "multipart/alternative" && parentType != "multipart/related";
			}

			if (attachment)
				this.attachments.Add(new Attachment(part));
		}
	}
}
