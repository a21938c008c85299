using System;
using System.Collections.Generic;
using System.Drawing;
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Mail;
using MailClient.Storage.Query;

namespace MailClient.UI.History.Provider.Modules
{
	/// <summary>
	/// The stored messages from or to any of the owner's mail addresses, in every folder.
	/// </summary>
	public class EmailHistoryProvider : BaseHistoryProvider<CommunicationHistoryItem>
	{
		/// <summary>
		/// One provider for all addresses of the owner; none when the owner has no address.
		/// </summary>
		public static IEnumerable<BaseHistoryProvider> GetProviders(HistoryOwner owner)
		{
			if (owner.MailAddresses.Count > 0)
				yield return new EmailHistoryProvider { Owner = owner };
		}

		public override IEnumerable<CommunicationHistoryItem> Load(HistoryOwner owner, CancellationToken token)
		{
			Image icon = Properties.Resources.email;

			foreach (MailItem mail in FindMails(owner))
			{
				if (token.IsCanceled)
					yield break;

				yield return new CommunicationHistoryItem(icon, mail.ReceivedDate, mail.Envelope.Subject,
					GetDirection(owner, mail), CommunicationHistoryItemType.Email, mail);
			}
		}

		/// <summary>
		/// The messages that name one of the owner's addresses as sender or recipient.
		/// </summary>
		internal static IEnumerable<MailItem> FindMails(HistoryOwner owner)
		{
			List<QueryCondition> conditions = new List<QueryCondition>();
			foreach (string address in owner.MailAddresses)
			{
				conditions.Add(new MailAddressQuery(MailAddressType.From, null, address));
				conditions.Add(new MailAddressQuery(MailAddressType.To, null, address));
				conditions.Add(new MailAddressQuery(MailAddressType.Cc, null, address));
				conditions.Add(new MailAddressQuery(MailAddressType.Bcc, null, address));
			}

			Folder folder = Folder.AllItems.CreateFilteredFolder(new QueryDefinition(new BooleanQuery(false, conditions)));
			return folder.MailItems;
		}

		/// <summary>
		/// A message is incoming when the owner sent it, outgoing otherwise.
		/// </summary>
		internal static HistoryItemDirection GetDirection(HistoryOwner owner, MailItem mail)
		{
			MailClient.Mail.MailAddress from = mail.Envelope.From;
			if (from != null)
			{
				foreach (string address in owner.MailAddresses)
				{
					if (String.Equals(address, from.Address, StringComparison.OrdinalIgnoreCase))
						return HistoryItemDirection.Incoming;
				}
			}

			return HistoryItemDirection.Outgoing;
		}
	}
}
