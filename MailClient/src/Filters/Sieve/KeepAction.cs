using System;

using MailClient.Mail;
using MailClient.Storage;
using MailClient.Storage.Application.Mail;

namespace MailClient.Filters.Sieve
{
	/// <summary>
	/// Represents a <b>SIEVE</b> <c>keep</c> action, explicit or implicit: the message stays where
	/// it is, with the flags the script gave it.
	/// </summary>
	internal class KeepAction : ISieveAction
	{
		private readonly IMail mail;

		private readonly MailFlags flags;

		public KeepAction(IMail mail, MailFlags flags)
		{
			this.mail = mail;
			this.flags = flags;
		}

		/// <summary>
		/// Only a stored MailItem has flags to set; any other message is kept as it is.
		/// </summary>
		public void Perform()
		{
			MailItem mailItem = this.mail as MailItem;
			if (mailItem != null)
			{
				mailItem.Flags = this.flags;
			}
		}

		public override string ToString()
		{
			if (MailClient.Imap.ImapFlags.FromMailFlags(this.flags).Length != 0)
			{
				return string.Format("keep with flags {0}", MailClient.Imap.ImapFlags.FromMailFlags(this.flags));
			}
			return "keep";
		}
	}
}
