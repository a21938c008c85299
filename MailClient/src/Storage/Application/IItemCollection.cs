/*
 * Contract for an item collection. It is a standard ICollection with added bulk add and remove,
 * moving or copying items into another Folder, four change events, and an Activate/Deactivate
 * pair. The range methods accept any IEnumerable, not only lists.
 */
using System;
using System.Net.Mime;
using System.Collections;
using System.Collections.Generic;
using MailClient.Storage;
using MailClient.Storage.Data;
using MailClient.Storage.Journal;
using MailClient.Storage.Synchronization;
using MailClient.Storage.Application;
using MailClient.Storage.Query;
using MailClient.AccessControl;
using MailClient.Attachments;
using MailClient.Categories;
using MailClient.Commands;
using MailClient.Accounts;
using MailClient.Collections;
using MailClient.Contact;
using MailClient.Mail;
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
	public interface IItemCollection<TItem> : ICollection<TItem>, IEnumerable<TItem>, IEnumerable
	{
		void AddRange(IEnumerable<TItem> items);

		/// <summary>
		/// RemoveRange reports a bool, while AddRange returns nothing.
		/// </summary>
		bool RemoveRange(IEnumerable<TItem> items);

		void Move(TItem item, Folder destinationFolder);

		void MoveRange(IEnumerable<TItem> items, Folder destinationFolder);

		void Copy(TItem item, Folder destinationFolder);

		void CopyRange(IEnumerable<TItem> items, Folder destinationFolder);

		event EventHandler<ItemEventArgs<TItem>> NewItems;

		/// <summary>
		/// RemovingItems and RemoveItems are separate events with the same argument type, so a
		/// handler has to subscribe to the one it means.
		/// </summary>
		event EventHandler<ItemEventArgs<TItem>> RemovingItems;

		event EventHandler<ItemEventArgs<TItem>> RemoveItems;

		/// <summary>
		/// Unlike the other three events, RefreshItems uses ItemPropertyChangedEventArgs rather
		/// than ItemEventArgs.
		/// </summary>
		event EventHandler<ItemPropertyChangedEventArgs<TItem>> RefreshItems;

		void Activate();

		void Deactivate();
	}
}
