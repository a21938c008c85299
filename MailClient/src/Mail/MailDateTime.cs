using System;
using MimeKit.Utils;

namespace MailClient.Mail
{
	/// <summary>
	/// A date as a Date header writes it (RFC 5322). It converts to a UTC DateTime, and to
	/// DateTime.MinValue when the value is not a date.
	/// </summary>
	public class MailDateTime
	{
		private readonly DateTime value;

		public MailDateTime(string value)
		{
			DateTimeOffset parsed;
			if (value != null && DateUtils.TryParse(value.Trim(), out parsed))
				this.value = parsed.UtcDateTime;
			else
				this.value = DateTime.MinValue;
		}

		public static explicit operator DateTime(MailDateTime date)
		{
			return date.value;
		}
	}
}
