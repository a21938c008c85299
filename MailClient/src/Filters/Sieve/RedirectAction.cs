/*
 * Carries out a Sieve redirect by composing a new message that reuses the original mail's MIME
 * structure, sent from the owning account's address to the one stored address with a "Fw: "
 * subject. Perform puts that message in the account's Outbox and then starts an asynchronous send.
 */
using System;
using MailClient;
using MailClient.Accounts;
using MailClient.Collections;
using MailClient.Mail;
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Mail;
using MailClient.Utils;

namespace MailClient.Filters.Sieve {
	/// <summary>
	/// Represents a <b>SIEVE</b> <c>redirect</c> <a href="http://tools.ietf.org/html/rfc5228#section-4.1">action</a>.
	/// </summary>
	class RedirectAction : ISieveAction {

		readonly string address;

		readonly IMail mail;
	
		/// <summary>
		/// Constructor.
		/// </summary>
		public RedirectAction(IMail mail, string address)
		{
			this.mail = mail;
			this.address = address;
		}
	
		/// <summary>
		/// Performs the action.
		/// </summary>
		public void Perform()
		{
			MailItem mailItem = mail as MailItem;
			MailAccount account;
			// Short-circuit || assigns account only when mailItem is non-null; a mail that is not
			// a MailItem or has no bound account raises SieveException.
			if (mailItem == null || (account = MailClient.Utils.Accounts.GetBindingMailAccount(mailItem.Account)) == null)
				throw new SieveException(MailClient.Resources.Filters.Sieve.UnableToRedirectMailThat);

			// The redirect has exactly this one recipient; the Cc and Bcc lists passed below stay
			// empty.
			MailAddressCollection to = new MailAddressCollection();
			to.Add((MailClient.Mail.MailAddress)address);

			// compose the new mail
			MailComposer message = new MailComposer(
				new MailEnvelope(DateTime.Now, "Fw: " + mail.Envelope.Subject,
					account.MailConfiguration.EmailAddress,
					account.MailConfiguration.EmailAddress,
					account.MailConfiguration.EmailAddress, to, new MailAddressCollection(),
					new MailAddressCollection(), null, null, mail.Envelope.Importance
				), mail.MimeStructure
			);

			// add it to outbox and send
			account.GetSpecialFolder(SpecialFolderType.Outbox).MailItems.Add(
				new MailItem(message, account, MailType.Outbox, DateTime.UtcNow, null, null, null)
			);

			account.SendAsync();
		}

		/// <summary>
		/// For internal use.
		/// </summary>
		public override string ToString()
		{
			// For example, address "x" gives "redirect -> x".
			return string.Format("redirect -> {0}", address);
		}
	}

}
