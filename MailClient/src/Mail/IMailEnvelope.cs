using System;

namespace MailClient.Mail
{
	/// <summary>
	/// The header fields of a message that describe it: dates, addresses, subject and ids.
	/// </summary>
	public interface IMailEnvelope
	{
		/// <summary>
		/// The Date field, in UTC.
		/// </summary>
		DateTime OriginationDate { get; }

		/// <summary>
		/// The decoded subject.
		/// </summary>
		string Subject { get; }

		MailAddress From { get; }

		MailAddress Sender { get; }

		MailAddress ReplyTo { get; }

		MailAddressCollection To { get; }

		MailAddressCollection CC { get; }

		MailAddressCollection Bcc { get; }

		/// <summary>
		/// The first id of In-Reply-To, without angle brackets.
		/// </summary>
		string InReplyTo { get; }

		/// <summary>
		/// The Message-ID, without angle brackets.
		/// </summary>
		string MessageId { get; }

		MailImportance Importance { get; }
	}
}
