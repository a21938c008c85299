/*
 * Holds the envelope fields of a message, either as given to the constructors or as parsed from a
 * MailHeaderDictionary. Parsing turns the Date into UTC through MailDateTime, decodes encoded
 * words in the subject, reads addresses through MailAddressCollection.FromEncodedString, and
 * strips angle brackets from ids through MessageId. The fields never change after construction,
 * and the address lists are only handed out as read-only views.
 */
using System;

namespace MailClient.Mail
{
	/// <summary>
	/// An envelope given field by field, or read from the header fields of a message.
	/// </summary>
	public class MailEnvelope : IMailEnvelope
	{
		private readonly DateTime originationDate;
		private readonly string subject;
		private readonly MailAddress from;
		private readonly MailAddress sender;
		private readonly MailAddress replyTo;
		private readonly MailAddressCollection to;
		private readonly MailAddressCollection cc;
		private readonly MailAddressCollection bcc;
		private readonly string inReplyTo;
		private readonly string messageId;
		private readonly MailImportance importance;

		public MailEnvelope(DateTime originationDate, string subject, MailAddress from, MailAddress sender, MailAddress replyTo, MailAddressCollection to, MailAddressCollection cc, MailAddressCollection bcc, string inReplyTo, string messageId)
			: this(originationDate, subject, from, sender, replyTo, to, cc, bcc, inReplyTo, messageId, MailImportance.Normal)
		{
		}

		/// <summary>
		/// A null subject or null lists become empty values, but a null From, Sender or Reply-To
		/// stays null; only the header constructor falls back to From.
		/// </summary>
		public MailEnvelope(DateTime originationDate, string subject, MailAddress from, MailAddress sender, MailAddress replyTo, MailAddressCollection to, MailAddressCollection cc, MailAddressCollection bcc, string inReplyTo, string messageId, MailImportance importance)
		{
			this.originationDate = originationDate;
			this.subject = subject ?? String.Empty;
			this.from = from;
			this.sender = sender;
			this.replyTo = replyTo;
			this.to = to ?? new MailAddressCollection();
			this.cc = cc ?? new MailAddressCollection();
			this.bcc = bcc ?? new MailAddressCollection();
			this.inReplyTo = inReplyTo;
			this.messageId = messageId;
			this.importance = importance;
		}

		/// <summary>
		/// Reads Date, Subject, From, Sender, Reply-To, To, Cc, Bcc, In-Reply-To, Message-ID and
		/// the importance (Importance, X-Priority or Priority). A missing Sender or Reply-To is the
		/// From address.
		/// </summary>
		public MailEnvelope(MailHeaderDictionary headers)
		{
			// A missing or unparseable Date header gives DateTime.MinValue.
			this.originationDate = (DateTime)new MailDateTime(headers["date"]);
			this.subject = MailHeaderDictionary.DecodeRfc2047Value(headers["subject"]) ?? String.Empty;
			// From is never null here: with no parseable address it is a MailAddress of an empty
			// string, and Sender and Reply-To then share that same object.
			this.from = FirstAddress(headers["from"]) ?? new MailAddress(String.Empty);
			this.sender = FirstAddress(headers["sender"]) ?? this.from;
			this.replyTo = FirstAddress(headers["reply-to"]) ?? this.from;
			this.to = MailAddressCollection.FromEncodedString(headers["to"]);
			this.cc = MailAddressCollection.FromEncodedString(headers["cc"]);
			this.bcc = MailAddressCollection.FromEncodedString(headers["bcc"]);
			// "<abc@host>" gives "abc@host"; a missing header gives null.
			this.inReplyTo = new MessageId(headers["in-reply-to"]).Id;
			this.messageId = new MessageId(headers["message-id"]).Id;
			this.importance = ReadImportance(headers);
		}

		/// <summary>
		/// Gives the first mailbox of a parsed list, or null when the value is null or empty or
		/// holds no mailbox; "a@x, b@y" gives a@x.
		/// </summary>
		private static MailAddress FirstAddress(string value)
		{
			MailAddressCollection list = MailAddressCollection.FromEncodedString(value);
			return list.Count > 0 ? list[0] : null;
		}

		private static MailImportance ReadImportance(MailHeaderDictionary headers)
		{
			// The headers are checked in this order. A present Importance header decides alone: an
			// unknown value such as "medium" gives Normal without looking at X-Priority or
			// Priority.
			string value = headers["importance"];
			if (value != null)
			{
				value = value.Trim().ToLowerInvariant();
				if (value == "high")
					return MailImportance.High;
				if (value == "low")
					return MailImportance.Low;
				return MailImportance.Normal;
			}

			// X-Priority: 1 (highest) to 5 (lowest), often followed by a word.
			value = headers["x-priority"];
			if (value != null)
			{
				value = value.Trim();
				// Only the first character counts: "2 (High)" gives 2, so High; "4" gives Low;
				// "3", "0" or a leading word give Normal.
				if (value.Length > 0 && value[0] >= '1' && value[0] <= '5')
				{
					int priority = value[0] - '0';
					if (priority < 3)
						return MailImportance.High;
					if (priority > 3)
						return MailImportance.Low;
				}
				return MailImportance.Normal;
			}

			value = headers["priority"];
			if (value != null)
			{
				value = value.Trim().ToLowerInvariant();
				if (value == "urgent")
					return MailImportance.High;
				if (value == "non-urgent")
					return MailImportance.Low;
			}
			// Any other Priority value, such as "normal", gives Normal, as does a message with
			// none of the three headers.
			return MailImportance.Normal;
		}

		public DateTime OriginationDate
		{
			get { return this.originationDate; }
		}

		public string Subject
		{
			get { return this.subject; }
		}

		public MailAddress From
		{
			get { return this.from; }
		}

		public MailAddress Sender
		{
			get { return this.sender; }
		}

		public MailAddress ReplyTo
		{
			get { return this.replyTo; }
		}

		public MailAddressCollection To
		{
			// Each call wraps the same list again, so the view shows the envelope's list, and any
			// Add or Remove through it throws NotSupportedException.
			get { return this.to.AsReadOnly(); }
		}

		public MailAddressCollection CC
		{
			get { return this.cc.AsReadOnly(); }
		}

		public MailAddressCollection Bcc
		{
			get { return this.bcc.AsReadOnly(); }
		}

		public string InReplyTo
		{
			get { return this.inReplyTo; }
		}

		public string MessageId
		{
			get { return this.messageId; }
		}

		public MailImportance Importance
		{
			get { return this.importance; }
		}
	}
}
