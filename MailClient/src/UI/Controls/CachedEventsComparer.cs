/*
 * Orders calendar events for a controlCalendar. The comparer reads the calendar's filtered folder,
 * so it reflects whichever folder is active when the sort runs. The keys, in order, are membership
 * in the active folder, folder order, local start time, creation time and finally string form.
 */
using System;
using System.Collections.Generic;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Event;
using MailClient.UI;
using MailClient.Storage.Query;
using MailClient.Storage;

namespace MailClient.UI.Controls
{
    internal class CachedEventsComparer : IComparer<EventItem>
    {
        controlCalendar calendar;

        public CachedEventsComparer(controlCalendar calendar)
        {
            this.calendar = calendar;
        }

        public int Compare(EventItem x, EventItem y)
        {
            int res=0;

            // folder diff
            res += calendar.filteredFolder.ActiveFolder.Equals(x.Folder) ? 1 : 0;
            // An event in the active folder compares greater and sorts after the others: x active
            // and y not gives 1, while both active gives 1-1=0 and falls through to the next key.
            res += calendar.filteredFolder.ActiveFolder.Equals(y.Folder) ? -1 : 0;
            if (res != 0) return res;

            // Events from different non-active folders are ordered by the filtered folder's
            // GetFolderOrder values.
            res = calendar.filteredFolder.GetFolderOrder(x.Folder).CompareTo(calendar.filteredFolder.GetFolderOrder(y.Folder));
            if (res != 0) return res;

            // start time diff
            res = x.StartLocal.CompareTo(y.StartLocal);
            if (res != 0) return res;

            // created diff
            res = x.Created.CompareTo(y.Created);
            if (res != 0) return res;

            // When every earlier key ties, the final result comes from the events' ToString text,
            // compared with string CompareTo.
            return x.ToString().CompareTo(y.ToString());
        }
    }
}
