/*
 * Orders communication history items by date: oldest first for Ascending, and newest first for any
 * other sort order, including None.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MailClient.UI.History
{
	public class CommunicationHistoryComparer : IComparer<CommunicationHistoryItem>
	{
		private SortOrder sortOrder;

		public CommunicationHistoryComparer(SortOrder sortOrder)
		{
			this.sortOrder = sortOrder;
		}

		public int Compare(CommunicationHistoryItem x, CommunicationHistoryItem y)
		{
            // For example, an earlier x gives a negative result when ascending and a positive one
            // otherwise.
            if (this.sortOrder == SortOrder.Ascending)
                return DateTime.Compare(x.Date, y.Date);
            else
                return -DateTime.Compare(x.Date, y.Date);
        }
	}
}
