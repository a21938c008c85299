/*
 * Lists the messages, chats and calls a HistoryProvider finds for the owner. Entries are dropped
 * by direction and kind, then by whether their message text contains the text filter. Batches
 * arrive through CommunicationHistoryUpdated and go to AddItems. Setting TypeFilter re-filters the
 * items already gathered through the base class's Update.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using MailClient.UI.History.Provider;

namespace MailClient.UI.History
{
	/// <summary>
	/// The messages, chats and calls exchanged with a contact, oldest first.
	/// </summary>
	public class CommunicationHistory : BaseHistory<CommunicationHistoryItem>
	{
		/// <summary>
		/// Built once with Ascending and returned by Comparer on every sort; nothing in this class
		/// replaces it, so the order cannot be changed from here.
		/// </summary>
		private readonly CommunicationHistoryComparer comparer = new CommunicationHistoryComparer(SortOrder.Ascending);
		private CommunicationHistoryFilterOut typeFilter = CommunicationHistoryFilterOut.Nothing;

		public CommunicationHistory()
		{
			Provider.CommunicationHistoryUpdated += provider_CommunicationHistoryUpdated;
		}

		public CommunicationHistory(IContainer container)
			: base(container)
		{
			Provider.CommunicationHistoryUpdated += provider_CommunicationHistoryUpdated;
		}

		/// <summary>
		/// The directions and kinds of entries left out.
		/// </summary>
		public CommunicationHistoryFilterOut TypeFilter
		{
			get { return typeFilter; }
			set
			{
				typeFilter = value;
				Update();
			}
		}

		protected override HistoryType HistoryType
		{
			get { return HistoryType.Communication; }
		}

		protected override IComparer<CommunicationHistoryItem> Comparer
		{
			get { return comparer; }
		}

		protected override bool Matches(CommunicationHistoryItem item)
		{
			// Direction flags and kind flags apply independently: Outgoing | Call (2 | 8 = 10)
			// drops every outgoing entry and also every call, whichever its direction.
			if (item.Direction == HistoryItemDirection.Incoming && (typeFilter & CommunicationHistoryFilterOut.Incoming) != 0)
				return false;
			if (item.Direction == HistoryItemDirection.Outgoing && (typeFilter & CommunicationHistoryFilterOut.Outgoing) != 0)
				return false;
			if (item.Type == CommunicationHistoryItemType.Email && (typeFilter & CommunicationHistoryFilterOut.Email) != 0)
				return false;
			if (item.Type == CommunicationHistoryItemType.Call && (typeFilter & CommunicationHistoryFilterOut.Call) != 0)
				return false;
			if (item.Type == CommunicationHistoryItemType.IM && (typeFilter & CommunicationHistoryFilterOut.IM) != 0)
				return false;

			return MatchesText(item.Message);
		}

		private void provider_CommunicationHistoryUpdated(object sender, CommunicationHistoryUpdatedEventArgs e)
		{
			AddItems(e.Result.Items);
		}
	}
}
