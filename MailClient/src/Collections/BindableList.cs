/*
 * Overrides the four Collection hooks so that each change made through this collection's API
 * raises CollectionChanged after the list has changed, carrying the action, the item or items and
 * the index. Changes made straight to a list passed to the constructor bypass these hooks and
 * raise nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MailClient.Storage;

namespace MailClient.Collections
{
	/// <summary>
	/// A Collection that raises CollectionChanged after each insert, removal, replacement and
	/// clear. Built on a given list, it works on that list itself, so changes go straight to it.
	/// </summary>
	public class BindableList<TItem> : Collection<TItem>, IBindableList<TItem>
	{
		public event EventHandler<NotifyCollectionChangedEventArgs<TItem>> CollectionChanged;

		public BindableList()
			: base()
		{
		}

		public BindableList(IList<TItem> list)
			: base(list)
		{
		}

		protected override void InsertItem(int index, TItem item)
		{
			base.InsertItem(index, item);
			OnCollectionChanged(new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Add, item, index));
		}

		protected override void RemoveItem(int index)
		{
			// Read before removal, because afterwards this index holds the next item.
			TItem item = this[index];
			base.RemoveItem(index);
			OnCollectionChanged(new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Remove, item, index));
		}

		protected override void SetItem(int index, TItem item)
		{
			// Captured first, so the Replace event can report both the new and the old item.
			TItem oldItem = this[index];
			base.SetItem(index, item);
			OnCollectionChanged(new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Replace, item, oldItem, index));
		}

		protected override void ClearItems()
		{
			base.ClearItems();
			// Reset carries no items, so listeners must read the whole list again.
			OnCollectionChanged(new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Reset));
		}

		protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs<TItem> e)
		{
			// The local copy keeps a handler unsubscribing between the check and the call from
			// causing a null call.
			EventHandler<NotifyCollectionChangedEventArgs<TItem>> handler = CollectionChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
	}
}
