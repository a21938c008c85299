/*
 * All the work happens in the constructor. It reads the displayed message's headers and envelope,
 * builds the receipt envelope and a multipart/report, and hands both to a MailComposer. Every
 * IMail member then just passes on to that composer.
 */
using System;
using System.Net;
using System.Text;

namespace MailClient.Mail
{
	/// <summary>
	/// The read receipt of a message (a message disposition notification, RFC 8098): sent from
	/// the reader's address to the address the message's Disposition-Notification-To asked for,
	/// as a multipart/report with a readable part and the message/disposition-notification part
	/// that names the message (Original-Message-ID) and says it was displayed.
	/// </summary>
	public class ReceiptMail : IMail
	{
		private readonly MailComposer composed;

		public ReceiptMail(IMail mail, MailAddress from)
		{
			MailHeaderDictionary headers = mail.Headers;
			// With no Disposition-Notification-To header, the To list is empty.
			MailAddressCollection to = MailAddressCollection.FromEncodedString(headers["disposition-notification-to"]);
			string subject = mail.Envelope.Subject ?? String.Empty;
			string messageId = mail.Envelope.MessageId;

			// The reader's address fills From, Sender and Reply-To. The original Message-ID goes
			// into In-Reply-To, and null is passed as this receipt's own Message-ID.
			MailEnvelope envelope = new MailEnvelope(DateTime.Now, "Read: " + subject, from, from, from,
				to, new MailAddressCollection(), new MailAddressCollection(), messageId, null);

			StringBuilder text = new StringBuilder();
			text.Append("The message\r\n\r\n");
			text.Append("  Subject: ").Append(subject).Append("\r\n");
			// "f" is the current culture's long date with short time; a message without a readable
			// Date shows DateTime.MinValue.
			text.Append("  Sent: ").Append(mail.Envelope.OriginationDate.ToString("f")).Append("\r\n");
			text.Append("  To: ").Append(from.ToDisplayString()).Append("\r\n\r\n");
			text.Append("was displayed on ").Append(DateTime.Now.ToString("f")).Append(". ");
			text.Append("This is no guarantee that the message has been read or understood.\r\n");
			MailComposer.MimePart textPart = new MailComposer.MimePart(Encoding.UTF8.GetBytes(text.ToString()));
			textPart.MediaType = "text/plain";
			textPart.CharSet = "utf-8";

			StringBuilder fields = new StringBuilder();
			fields.Append("Reporting-UA: ").Append(Dns.GetHostName()).Append("; ").Append(typeof(ReceiptMail).Assembly.GetName().Name).Append("\r\n");
			string originalRecipient = headers["original-recipient"];
			if (!String.IsNullOrEmpty(originalRecipient))
				fields.Append("Original-Recipient: ").Append(originalRecipient).Append("\r\n");
			fields.Append("Final-Recipient: rfc822;").Append(from.Address).Append("\r\n");
			if (!String.IsNullOrEmpty(messageId))
				fields.Append("Original-Message-ID: <").Append(messageId).Append(">\r\n");
			fields.Append("Disposition: manual-action/MDN-sent-manually; displayed\r\n");
			// Encoding.ASCII turns any non-ASCII character, for example in the host name or an
			// address, into '?'.
			MailComposer.MimePart notificationPart = new MailComposer.MimePart(Encoding.ASCII.GetBytes(fields.ToString()));
			notificationPart.MediaType = "message/disposition-notification";

			MailComposer.MimePart report = new MailComposer.MimePart(System.IO.Stream.Null);
			report.MediaType = "multipart/report";
			report.ContentType.Parameters.Add("report-type", "disposition-notification");
			// The readable part is added before the notification part, because multipart/report
			// puts the human-readable part first.
			report.Subparts.Add(textPart);
			report.Subparts.Add(notificationPart);

			composed = new MailComposer(envelope, report);
		}

		public IMailEnvelope Envelope
		{
			get { return composed.Envelope; }
		}

		public IMimePart MimeStructure
		{
			get { return composed.MimeStructure; }
		}

		public MailHeaderDictionary Headers
		{
			get { return composed.Headers; }
		}

		public long Size
		{
			get { return composed.Size; }
		}
	}
}
