/*
 * Predefined sort fields for schedule queries, all in ascending order, each naming a column. Two
 * of them sort by an SQL expression instead of the plain column, and Folder also carries a
 * callback.
 */
using System;

using MailClient.Storage.Query;

namespace MailClient.Storage.Application.Schedule
{
    public static class ScheduleSort
    {
        public static readonly SortField Start = new SortField("start", SortField.SortOrder.Ascending);
        public static readonly SortField End = new SortField("end", SortField.SortOrder.Ascending);
        public static readonly SortField Description = new SortField("description", SortField.SortOrder.Ascending);
        public static readonly SortField Summary = new SortField("summary", SortField.SortOrder.Ascending);
        public static readonly SortField Location = new SortField("location", SortField.SortOrder.Ascending);
        public static readonly SortField Created = new SortField("created", SortField.SortOrder.Ascending);
        public static readonly SortField Account = new SortField("account", SortField.SortOrder.Ascending);
        /// <summary>
        /// Orders by the flags &amp; 4 mask alone, so entries without that bit come before entries
        /// with it.
        /// </summary>
        public static readonly SortField Flagged = new SortField("flags", "(flags & 4)", SortField.SortOrder.Ascending);
        public static readonly SortField Type = new SortField("type", SortField.SortOrder.Ascending);
        /// <summary>
        /// Orders by the result of a subquery on the folders table and passes
        /// FolderSort.LocalizeFolder as the callback for this field.
        /// </summary>
        public static readonly SortField Folder = new SortField("folder", "(select id from folders.Folders where id=folder)",
            SortField.SortOrder.Ascending, new SortFieldCallback(FolderSort.LocalizeFolder));
    }
}
