/*
 * Generic repository contract for one item type T. It covers add, remove, modify, find, count, max
 * and revert, with before and after events for each kind of change and completion events for
 * remove and modify. Each change call has one overload that takes a senderContext object and one
 * that does not. The ST : T constraint lets callers pass a sequence of a more derived type without
 * converting it.
 */
using System;
using System.Collections.Generic;
using MailClient.Contact;
using MailClient.Mail;
using MailClient.Storage.Journal;

using MailClient.Storage;
using MailClient.Storage.Query;

namespace MailClient.Storage.Data
{
	public interface IRepository<T> : IRepositoryBase, IDisposable
	{
		event EventHandler<ItemEventArgs<T>> AddingItems;

		event EventHandler<ItemEventArgs<T>> AddedItems;

		event EventHandler<ItemEventArgs<T>> RemovingItems;

		event EventHandler<ItemEventArgs<T>> RemovedItems;

		event EventHandler<ItemPropertyChangedEventArgs<T>> ModifyingItems;

		event EventHandler<ItemPropertyChangedEventArgs<T>> ModifiedItems;

		event EventHandler<ItemEventArgs<T>> RemoveComplete;

		event EventHandler<ItemPropertyChangedEventArgs<T>> ModifyComplete;
		
		IEnumerable<T> Add<ST>(object senderContext, IEnumerable<ST> items) where ST : T;

		void Remove<ST>(object senderContext, IEnumerable<ST> items) where ST : T;

		void Modify<ST>(object senderContext, IEnumerable<ST> items, IEnumerable<string> propertyNames) where ST : T;

		IEnumerable<T> Find(QueryDefinition query);

		/// <summary>
		/// FindOids returns sort keys rather than items. Because sortKeys is a params array, it
		/// accepts zero or more fields.
		/// </summary>
		List<SortKey> FindOids(QueryCondition condition, params SortField[] sortKeys);

		void ModifyItem<ST>(object senderContext, ST item, string propertyName) where ST : T;

		void ModifyItem<ST>(object senderContext, ST item, IEnumerable<string> propertyNames) where ST : T;

		void Modify<ST>(object senderContext, IEnumerable<ST> items, string propertyName) where ST : T;

		IEnumerable<T> Add<ST>(IEnumerable<ST> items) where ST : T;

		void Remove<ST>(IEnumerable<ST> items) where ST : T;
		
		void ModifyItem<ST>(ST item, string propertyName) where ST : T;

		void ModifyItem<ST>(ST item, IEnumerable<string> propertyNames) where ST : T;

		void Modify<ST>(IEnumerable<ST> items, string propertyName) where ST : T;

		void Modify<ST>(IEnumerable<ST> items, IEnumerable<string> propertyNames) where ST : T;

		/// <summary>
		/// Revert and FindByOid each take one oid and return a single T.
		/// </summary>
		T Revert(ulong oid);

		T FindByOid(ulong oid);

		ulong GetCount(QueryDefinition query);

		ulong GetMax(string propertyName, QueryDefinition query);
	}
}
