/*
 * Reads the stored chat messages for one chat handle and hands them out as communication entries.
 * GetProviders makes one provider per handle in the owner's InstantMessengers list, and the base
 * class's Load batches each one's entries separately.
 */
using System.Collections.Generic;
using System.Drawing;
using MailClient.Contact;
using MailClient.IM;
using MailClient.Storage.Application.IM;

namespace MailClient.UI.History.Provider.Modules
{
	/// <summary>
	/// The stored chat messages with one of the owner's chat handles.
	/// </summary>
	public class IMHistoryProvider : BaseHistoryProvider<CommunicationHistoryItem>
	{
		private readonly IContactIM instantMessenger;

		public IMHistoryProvider(IContactIM instantMessenger)
		{
			this.instantMessenger = instantMessenger;
		}

		/// <summary>
		/// One provider for each chat handle of the owner.
		/// </summary>
		public static IEnumerable<BaseHistoryProvider> GetProviders(HistoryOwner owner)
		{
			foreach (IContactIM im in owner.InstantMessengers)
				yield return new IMHistoryProvider(im) { Owner = owner };
		}

		public override IEnumerable<CommunicationHistoryItem> Load(HistoryOwner owner, CancellationToken token)
		{
			Image icon = Properties.Resources.bubble;

			// The query uses the handle given to the constructor; the owner parameter is not read
			// in this method.
			foreach (IMMessage message in new IMHistory().FindIMMessages(instantMessenger.IMType, instantMessenger.Uin))
			{
				// Checked before each message becomes an entry, so a cancelled look-up stops at
				// the next stored message.
				if (token.IsCanceled)
					yield break;

				// A message with the Incoming flag set counts as from the contact; any other
				// counts as sent to them.
				HistoryItemDirection direction = (message.Flags & IMFlags.Incoming) != 0 ? HistoryItemDirection.Incoming : HistoryItemDirection.Outgoing;
				yield return new CommunicationHistoryItem(icon, message.Time, message.Message, direction,
					CommunicationHistoryItemType.IM, message.IMType, message);
			}
		}
	}
}
