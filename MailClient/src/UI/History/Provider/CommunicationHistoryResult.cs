using System.Collections.Generic;

namespace MailClient.UI.History.Provider
{
	/// <summary>
	/// A batch of communication history entries one provider found for an owner.
	/// </summary>
	public class CommunicationHistoryResult
	{
		private readonly HistoryOwner owner;
		private readonly IList<CommunicationHistoryItem> items;

		public CommunicationHistoryResult(HistoryOwner owner, IList<CommunicationHistoryItem> items)
		{
			this.owner = owner;
			this.items = items;
		}

		public HistoryOwner Owner
		{
			get { return owner; }
		}

		public IList<CommunicationHistoryItem> Items
		{
			get { return items; }
		}
	}
}
