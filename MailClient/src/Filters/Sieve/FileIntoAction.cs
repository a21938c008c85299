/*
 * Files one message into a folder for a Sieve fileinto rule. The destination string is resolved to
 * a Folder and the stored flags are applied to the message. The message is then either moved there
 * (PerformMove) or stored there as a new copy (Perform), and mail-layer exceptions from either
 * path are rethrown as SieveException.
 */
using System;

using MailClient.Accounts;
using MailClient.Mail;
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Mail;


namespace MailClient.Filters.Sieve
{
	internal class FileIntoAction : ISieveAction
	{
		private readonly IMail mail;

		private readonly string destination;

		private readonly MailFlags flags;

		public FileIntoAction(IMail mail, string destination, MailFlags flags)
		{
			this.destination = destination;
			this.mail = mail;
			this.flags = flags;
		}

		private Folder GetDestinationFolder()
		{
			MailItem mailItem = this.mail as MailItem;
			if (this.destination == "special://Trash")
			{
				if (mailItem != null)
				{
					MailAccount bindingMailAccount = MailClient.Utils.Accounts.GetBindingMailAccount(mailItem.Account);
					if (bindingMailAccount != null)
					{
						return bindingMailAccount.GetSpecialFolder(SpecialFolderType.Trash);
					}
				}
			}
			else
			{
				if (this.destination == "special://Spam")
				{
					if (mailItem != null)
					{
						MailAccount bindingMailAccount = MailClient.Utils.Accounts.GetBindingMailAccount(mailItem.Account);
						if (bindingMailAccount != null)
						{
							return bindingMailAccount.GetSpecialFolder(SpecialFolderType.Spam);
						}
					}
				}
			}
			return Folder.GetFolder(this.destination);
		}

		public void PerformMove()
		{
			try
			{
				Folder destinationFolder = this.GetDestinationFolder();
				// Unlike Perform, a move needs a MailItem, since the item leaves its current
				// folder, and the direct cast requires that.
				MailItem mailItem = (MailItem)this.mail;
				if (destinationFolder == null)
				{
					throw new SieveException(string.Format(Resources.Filters.Sieve.DestinationFolderForFileinto, this.destination));
				}
				// A move is refused when the folder's Type lacks the Mail bit; Perform has no such
				// check.
				if ((destinationFolder.Type & FolderType.Mail) == 0)
				{
					throw new SieveException(string.Format(Resources.Filters.Sieve.DestinationFolderForFileinto1, this.destination));
				}
				// The flags are set before the move, so the item arrives with them.
				mailItem.Flags = this.flags;
				mailItem.Folder.MailItems.Move(mailItem, destinationFolder);
			}
			catch (MailExceptions.Exception ex)
			{
				throw new SieveException(Resources.Filters.Sieve.SavingMailFailed, ex);
			}
		}

		public void Perform()
		{
			try
			{
				Folder destinationFolder = this.GetDestinationFolder();
				MailItem mailItem = this.mail as MailItem;
				if (destinationFolder == null)
				{
					throw new SieveException(string.Format(Resources.Filters.Sieve.DestinationFolderForFileinto, this.destination));
				}
				if (mailItem != null)
				{
					mailItem.Flags = this.flags;
				}
				// The copy is built from this.mail after the flags were set on a MailItem source.
				destinationFolder.MailItems.Add(new MailItem(this.mail));
			}
			catch (MailExceptions.Exception ex)
			{
				throw new SieveException(Resources.Filters.Sieve.SavingMailFailed, ex);
			}
		}

		public override string ToString()
		{
			// Only the flags that have an IMAP name are listed.
			string result;
			if (MailClient.Imap.ImapFlags.FromMailFlags(this.flags).Length != 0)
			{
				result = string.Format("fileinto with flags {1} -> {0}", this.destination, MailClient.Imap.ImapFlags.FromMailFlags(this.flags));
			}
			else
			{
				result = string.Format("fileinto -> {0}", this.destination);
			}
			return result;
		}
	}
}
