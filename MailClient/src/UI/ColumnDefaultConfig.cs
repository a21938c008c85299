using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MailClient.Resources;
using MailClient.Storage.Application;

namespace MailClient.UI
{
    /// <summary>
    /// The columns of an item list for one kind of item, in their order, and the column it is
    /// sorted by. The defaults below are what a folder's lists start with (ColumnConfig keeps
    /// each folder's own).
    /// </summary>
    public class ColumnDefaultConfig
    {
        private readonly FolderType kind;
        private readonly ReadOnlyCollection<ColumnItem> columns;
        private readonly string sortColumn;
        private readonly ColumnSort sort;

        public ColumnDefaultConfig(FolderType kind, IList<ColumnItem> columns, string sortColumn, ColumnSort sort)
        {
            this.kind = kind;
            this.columns = new ReadOnlyCollection<ColumnItem>(columns);
            this.sortColumn = sortColumn;
            this.sort = sort;
        }

        /// <summary>
        /// The kind of item the columns show.
        /// </summary>
        public FolderType Kind
        {
            get { return kind; }
        }

        public IList<ColumnItem> Columns
        {
            get { return columns; }
        }

        /// <summary>
        /// The name of the column the list is sorted by at first.
        /// </summary>
        public string SortColumn
        {
            get { return sortColumn; }
        }

        public ColumnSort Sort
        {
            get { return sort; }
        }

        /// <summary>
        /// The default columns of a kind of item; null for kinds without an item list here.
        /// </summary>
        public static ColumnDefaultConfig GetDefault(FolderType kind)
        {
            switch (kind)
            {
                case FolderType.Mail:
                    return MailsDefault;
                case FolderType.Task:
                    return TasksDefault;
                case FolderType.Contact:
                    return ContactsPhoneList;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The message list: read state, attachment, flag, sender, subject, received date and
        /// size, newest first.
        /// </summary>
        public static ColumnDefaultConfig MailsDefault
        {
            get
            {
                return new ColumnDefaultConfig(FolderType.Mail, new ColumnItem[]
                {
                    new ColumnItem("Icon", UI_base.Icon, 24),
                    new ColumnItem("Attachment", UI_base.Attachment, 22),
                    new ColumnItem("Flag", UI_base.Flag, 22),
                    new ColumnItem("From", UI_base.From, 180),
                    new ColumnItem("Subject", UI_base.Subject, 300),
                    new ColumnItem("Received", UI_base.Received, 120),
                    new ColumnItem("Size", UI_base.Size, 70),
                }, "Received", ColumnSort.SortDescending);
            }
        }

        /// <summary>
        /// The task list: state, summary, dates and progress, sorted by due date.
        /// </summary>
        public static ColumnDefaultConfig TasksDefault
        {
            get
            {
                return new ColumnDefaultConfig(FolderType.Task, new ColumnItem[]
                {
                    new ColumnItem("Icon", UI_base.Icon, 24),
                    new ColumnItem("Status", UI_base.Status, 24),
                    new ColumnItem("Flag", UI_base.Flag, 22),
                    new ColumnItem("Summary", UI_base.Summary, 250),
                    new ColumnItem("Start", UI_base.Start, 120),
                    new ColumnItem("Due", UI_base.Due, 120),
                    new ColumnItem("Percent", UI_base.Percent, 60),
                    new ColumnItem("Category", UI_base.Category, 100),
                }, "Due", ColumnSort.SortAscending);
            }
        }

        /// <summary>
        /// The contacts as a phone list: names, company, phone numbers and e-mail, sorted by the
        /// name they are filed as.
        /// </summary>
        public static ColumnDefaultConfig ContactsPhoneList
        {
            get
            {
                return new ColumnDefaultConfig(FolderType.Contact, new ColumnItem[]
                {
                    new ColumnItem("Contact Icon", UI_base.ContactIcon, 24),
                    new ColumnItem("Full Name", UI_base.FullName, 160),
                    new ColumnItem("Company", UI_base.Company, 120),
                    new ColumnItem("File As", UI_base.FileAs, 160),
                    new ColumnItem("Work Phone", UI_base.WorkPhone, 100),
                    new ColumnItem("Home Phone", UI_base.HomePhone, 100),
                    new ColumnItem("Mobile Phone", UI_base.MobilePhone, 100),
                    new ColumnItem("E-mail", UI_base.Email, 160),
                    new ColumnItem("Category", UI_base.Category, 100),
                }, "File As", ColumnSort.SortAscending);
            }
        }
    }
}
