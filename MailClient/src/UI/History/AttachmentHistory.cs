/*
 * Lists the attachments a HistoryProvider finds for the owner set on the base class, dropped by
 * direction and file name and sorted by date or name. Each batch the provider raises through
 * AttachmentHistoryUpdated goes to AddItems. The base class then runs Matches on every gathered
 * item and sorts the matches with this class's own Compare. Setting TypeFilter, SortType or
 * SortOrder re-runs that Update over the items already gathered, without a new look-up.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using MailClient.UI.History.Provider;

namespace MailClient.UI.History
{
	/// <summary>
	/// The attachments of the messages exchanged with a contact.
	/// </summary>
	public class AttachmentHistory : BaseHistory<AttachmentHistoryItem>, IComparer<AttachmentHistoryItem>
	{
		private AttachmentHistoryFilterOut typeFilter = AttachmentHistoryFilterOut.Nothing;
		private AttachmentHistorySortType sortType = AttachmentHistorySortType.Date;
		private SortOrder sortOrder = SortOrder.Ascending;

		public AttachmentHistory()
		{
			// The base constructor has already built the provider, so the subscription can be made
			// here; without it no batch would reach the list.
			Provider.AttachmentHistoryUpdated += provider_AttachmentHistoryUpdated;
		}

		public AttachmentHistory(IContainer container)
			: base(container)
		{
			Provider.AttachmentHistoryUpdated += provider_AttachmentHistoryUpdated;
		}

		/// <summary>
		/// The directions of attachments left out.
		/// </summary>
		public AttachmentHistoryFilterOut TypeFilter
		{
			get { return typeFilter; }
			set
			{
				typeFilter = value;
				Update();
			}
		}

		public AttachmentHistorySortType SortType
		{
			get { return sortType; }
			set
			{
				sortType = value;
				Update();
			}
		}

		/// <summary>
		/// Ascending lists the oldest (or the first name) first; anything else the reverse.
		/// </summary>
		public SortOrder SortOrder
		{
			get { return sortOrder; }
			set
			{
				sortOrder = value;
				Update();
			}
		}

		protected override HistoryType HistoryType
		{
			get { return HistoryType.Attachment; }
		}

		protected override IComparer<AttachmentHistoryItem> Comparer
		{
			get { return this; }
		}

		protected override bool Matches(AttachmentHistoryItem item)
		{
			// Each set flag drops one direction, so Incoming | Outgoing (1 | 2 = 3) drops items of
			// either direction and leaves the list empty.
			if (item.Direction == HistoryItemDirection.Incoming && (typeFilter & AttachmentHistoryFilterOut.Incoming) != 0)
				return false;
			if (item.Direction == HistoryItemDirection.Outgoing && (typeFilter & AttachmentHistoryFilterOut.Outgoing) != 0)
				return false;

			return MatchesText(item.Filename);
		}

		public int Compare(AttachmentHistoryItem x, AttachmentHistoryItem y)
		{
			int result = sortType == AttachmentHistorySortType.Filename
				? String.Compare(x.Filename, y.Filename, StringComparison.CurrentCultureIgnoreCase)
				: DateTime.Compare(x.Date, y.Date);

			// Negating reverses the order for anything but Ascending; a result of 0 stays 0, so
			// equal dates or names tie in both orders.
			return sortOrder == SortOrder.Ascending ? result : -result;
		}

		private void provider_AttachmentHistoryUpdated(object sender, AttachmentHistoryUpdatedEventArgs e)
		{
			AddItems(e.Result.Items);
		}
	}
}
