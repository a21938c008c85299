using System.Collections.Generic;
using MailClient.Storage;

namespace MailClient.Imap
{
	/// <summary>
	/// The IMAP flags of a message, as APPEND and STORE write them.
	/// </summary>
	public static class ImapFlags
	{
		/// <summary>
		/// Returns the space-separated system and keyword flags, e.g. "\Seen \Answered".
		/// </summary>
		public static string FromMailFlags(MailFlags flags)
		{
			return FromMailFlags(flags, MailType.Undefined);
		}

		/// <summary>
		/// As FromMailFlags(flags), with \Draft for a draft.
		/// </summary>
		public static string FromMailFlags(MailFlags flags, MailType type)
		{
			List<string> result = new List<string>();
			if ((flags & MailFlags.HasBeenRead) != 0)
				result.Add("\\Seen");
			if ((flags & MailFlags.RepliedTo) != 0)
				result.Add("\\Answered");
			if ((flags & MailFlags.Flagged) != 0)
				result.Add("\\Flagged");
			if ((flags & MailFlags.Deleted) != 0)
				result.Add("\\Deleted");
			if (type == MailType.Draft)
				result.Add("\\Draft");
			if ((flags & MailFlags.Forwarded) != 0)
				result.Add("$Forwarded");
			if ((flags & MailFlags.DispositionNotified) != 0)
				result.Add("$MDNSent");
			return string.Join(" ", result.ToArray());
		}
	}
}
