/*
 * Contract for a bindable, sortable list view of items. It combines IList, a bindable-list
 * interface and collection-change notification, and adds the ids of its objects, its sort keys and
 * a Resort call. Because it is IDisposable, whoever creates a view should dispose it.
 */
using System;
using System.Net.Mime;
using System.Collections;
using System.Collections.Generic;
using MailClient.Storage.Data;
using MailClient.Storage.Journal;
using MailClient.Storage.Query;
using MailClient.AccessControl;
using MailClient.Attachments;
using MailClient.Categories;
using MailClient.Commands;
using MailClient.Accounts;
using MailClient.Collections;
using MailClient.Contact;
using MailClient.Mail;
using MailClient.Xml.Schema;
using MailClient.Xml.Xpath;
using MailClient.Security;
using MailClient.Templates;
using MailClient.UI.Collections;
using MailClient.UI.Themes;
using MailClient.Schedule;
using MailClient.Schedule.Recurrence;
using MailClient.Journal;
using MailClient.TimeZone;
using MailClient.iCalendar;
using MailClient.Tasks;
using MailClient.Templates.Email;

namespace MailClient.Storage.Application
{
	public interface IItemCollectionView<TItem> : Collections.IBindableList<TItem>, IList<TItem>, IEnumerable<TItem>, IEnumerable, INotifyCollectionChanged<TItem>, IDisposable
	{
		/// <summary>
		/// ObjectIds is a plain enumerable of ulong values, not a list, so it offers no count or
		/// index of its own.
		/// </summary>
		IEnumerable<ulong> ObjectIds { get; }

		IList<SortKey> SortKeys { get; }

		void Resort();
	}
}
