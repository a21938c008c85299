using System.Collections.Generic;

namespace MailClient.UI.History.Provider
{
	/// <summary>
	/// A batch of attachments one provider found for an owner.
	/// </summary>
	public class AttachmentHistoryResult
	{
		private readonly HistoryOwner owner;
		private readonly IList<AttachmentHistoryItem> items;

		public AttachmentHistoryResult(HistoryOwner owner, IList<AttachmentHistoryItem> items)
		{
			this.owner = owner;
			this.items = items;
		}

		public HistoryOwner Owner
		{
			get { return owner; }
		}

		public IList<AttachmentHistoryItem> Items
		{
			get { return items; }
		}
	}
}
