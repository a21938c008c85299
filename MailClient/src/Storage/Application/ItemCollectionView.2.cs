/*
 * Keeps a sorted list of (oid, sort key) pairs for one folder's items, loaded from the repository
 * when the view is built and then kept current from the folder's NewItems, RemoveItems and
 * RefreshItems events. The indexer and the enumerator only turn an oid into an item when it is
 * read, through Repository.FindByOid and folder.CreateItemObject. Folder events that arrive on a
 * thread the dispatcher does not accept are passed to the dispatcher. UpdateAndNotify then changes
 * sortedIds under listLock and raises CollectionChanged in batches of adjacent positions. Every
 * mutating list member throws NotSupportedException, and Dispose undoes the constructor's
 * subscriptions and activation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using MailClient.Storage.Data;
using MailClient.Storage.Query;

namespace MailClient.Storage.Application
	{
	public sealed class ItemCollectionView<TItem, TFolder, TItemCollection, TStorageItem> : IItemCollectionView<TItem>
		where TItem : Item<TItem, TFolder, TItemCollection, TStorageItem>, new()
		where TFolder : ItemFolder<TItem, TFolder, TItemCollection, TStorageItem>
		where TItemCollection : ItemCollection<TItem, TFolder, TItemCollection, TStorageItem>
		where TStorageItem : IRepositoryItemWithFolder
		{
		/// <summary>
		/// Source of the query, the repository, the item objects and the change events; the sort
		/// key of each item is taken from it by GetKeyFromObject.
		/// </summary>
		ItemFolder<TItem, TFolder, TItemCollection, TStorageItem> folder;
		/// <summary>
		/// May be null, in which case every update runs on the thread that raised the folder event.
		/// </summary>
		IUIDispatcher dispatcher;
		/// <summary>
		/// Descending order: the roles of x and y are swapped compared with KeyComparer, so values
		/// and oid tie-breaks both run from high to low; with equal values and oids 5 and 7,
		/// (int)(7 - 5) = 2, so oid 7 comes first.
		/// </summary>
		private class ReverseKeyComparer : Comparer<KeyValuePair<UInt64, Object>>
			{
			public override int Compare(KeyValuePair<UInt64, Object> x, KeyValuePair<UInt64, Object> y)
				{
				IComparable cfirst = x.Value as IComparable;
				int cmp = 0;
				// A null first value is ordered against a comparable second value by that value;
				// otherwise cmp stays at 0, so only the oid decides.
				if (cfirst is string)
					cmp = String.CompareOrdinal(y.Value as string, (cfirst as string));
				else if (cfirst != null)
					cmp = -cfirst.CompareTo(y.Value);
				else if (y.Value is IComparable)
					cmp = (y.Value as IComparable).CompareTo(x.Value);
				// Equal values fall back to the oid, so two entries compare equal only when both
				// value and oid match, which BinarySearch relies on to find one exact item.
				if (cmp == 0)
					cmp = (int)(y.Key - x.Key);
				return cmp;
				}
			}

		/// <summary>
		/// Ascending order: strings compare ordinally, other comparables through CompareTo, and a
		/// null first value against a comparable second through the negated reverse comparison;
		/// with equal values, oids 5 and 7 give (int)(5 - 7) = -2, so oid 5 comes first.
		/// </summary>
		private class KeyComparer : Comparer<KeyValuePair<UInt64, Object>>
			{
			public override int Compare(KeyValuePair<UInt64, Object> x, KeyValuePair<UInt64, Object> y)
				{
				IComparable cfirst = x.Value as IComparable;
				int cmp = 0;
				if (cfirst is string)
					cmp = String.CompareOrdinal(cfirst as string, y.Value as string);
				else if (cfirst != null)
					cmp = cfirst.CompareTo(y.Value);
				else if (y.Value is IComparable)
					cmp = -(y.Value as IComparable).CompareTo(x.Value);
				if (cmp == 0)
					cmp = (int)(x.Key - y.Key);
				return cmp;
				}
			}
		/// <summary>
		/// Null means the items are ordered by oid alone and no refresh is ever treated as a move.
		/// </summary>
		SortField sortField;
		/// <summary>
		/// The single ordering used both for the initial Sort and for every later BinarySearch, so
		/// the list and the searches always agree.
		/// </summary>
		IComparer<KeyValuePair<UInt64, Object>> comparer;

		/// <summary>
		/// Guards sortedIds in every member that reads or changes it.
		/// </summary>
		object listLock;
		List<KeyValuePair<UInt64, Object>> sortedIds;

		/// <summary>
		/// Placeholder returned by the indexer when the repository has no object for a listed oid;
		/// the same instance is returned each time.
		/// </summary>
		TItem ghostItem;

		event EventHandler<NotifyCollectionChangedEventArgs<TItem>> collectionChanged;

		public event EventHandler<NotifyCollectionChangedEventArgs<TItem>> CollectionChanged {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				collectionChanged += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				collectionChanged -= value;
			}
		}

		internal ItemCollectionView(ItemFolder<TItem, TFolder, TItemCollection, TStorageItem> folder, IUIDispatcher dispatcher, SortField sortOrder)
			{
			this.folder = folder;
			this.dispatcher = dispatcher;

			this.listLock = new object();

			this.sortField = sortOrder;
			// A missing sort field counts as ascending.
			if (this.sortField == null || this.sortField.Sort == SortField.SortOrder.Ascending)
				this.comparer = new KeyComparer();
			else
				this.comparer = new ReverseKeyComparer();
			ghostItem = new TItem();
			// Holding listLock while subscribing and loading keeps an UpdateAndNotify on another
			// thread from touching sortedIds before the list exists.
			lock (listLock)
				{
				// Without a repository the view stays empty and subscribes to nothing.
				if (Repository != null)
					{
					this.folder.NewItems += folder_NewItems;
					this.folder.RemoveItems += folder_RemoveItems;
					this.folder.RefreshItems += folder_RefreshItems;
					this.folder.Activate();
					OrderModifier om;
					// The repository ordering ends with id in the same direction as the sort
					// field, matching the oid tie-break of the comparer.
					if (sortField == null)
						om = new OrderModifier(new SortField("id", SortField.SortOrder.Ascending));
					else
						om = new OrderModifier(new SortField[] { sortField, new SortField("id", sortField.Sort) });
					this.sortedIds = new List<KeyValuePair<UInt64, object>>(Repository.FindOids(QueryDefinition.Merge(this.folder.dataObject.ItemQuery, new QueryDefinition((QueryCondition)null, (LimitModifier)null, om))));
					// Re-sorting with the in-memory comparer makes the list order match
					// BinarySearch exactly, whatever order the repository returned.
					this.sortedIds.Sort(this.comparer);
					} else {
					this.sortedIds = new List<KeyValuePair<UInt64, object>>();
					}
				}
			}

		IRepository<TStorageItem> Repository {
			get {
				return this.folder.dataObject.ItemRepository as IRepository<TStorageItem>;
				}
			}

		delegate void UpdateAndNotifyDelegate(NotifyCollectionChangedEventArgs<TItem> changeEvent);

		/// <summary>
		/// Runs under listLock and raises CollectionChanged while still holding it, so handlers
		/// already see the updated list, and their calls back into Count or the indexer on the same
		/// thread re-enter the lock.
		/// </summary>
		void UpdateAndNotify(NotifyCollectionChangedEventArgs<TItem> changeEvent)
			{
			lock (listLock)
				{
				// A Replace keeps positions; found items that share one index are batched, and
				// each change of index sends the pending batch first.
				if (changeEvent.Action == NotifyCollectionChangedAction.Replace)
					{
					int lastItemIndex = -1;
					List<TItem> lastItems = new List<TItem>();
					foreach (TItem i in changeEvent.OldItems)
						{
						int index = this.sortedIds.BinarySearch(new KeyValuePair<UInt64, Object>(i.dataObject.Oid, this.folder.GetKeyFromObject(i, this.sortField)), this.comparer);
						if (index >= 0)
							{
							if (this.collectionChanged != null)
								{
								if (lastItemIndex != -1 && lastItemIndex != index)
									{
									this.collectionChanged(this, new NotifyCollectionChangedEventArgs<TItem>(changeEvent.Action, lastItems, lastItems, lastItemIndex));
									lastItems.Clear();
									}
								lastItemIndex = index;
								lastItems.Add(i);
								}
							}
						}
					// Raised whenever handlers exist, even if no item was found, in which case it
					// carries an empty list and index -1.
					if (this.collectionChanged != null)
						this.collectionChanged(this, new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Replace, lastItems, lastItems, lastItemIndex));
					} else if (changeEvent.Action == NotifyCollectionChangedAction.Move)
					{
					// The entry still holds the old sort key while the item reports its new one,
					// so a BinarySearch with the new key would miss it; a linear search by oid
					// finds it instead.
					foreach (TItem i in changeEvent.OldItems)
						{
						int oldIndex;
						for (oldIndex = 0; oldIndex < this.sortedIds.Count; oldIndex++)
							if (this.sortedIds[oldIndex].Key == i.dataObject.Oid)
								break;
						if (oldIndex != this.sortedIds.Count)
							{
							this.sortedIds.RemoveAt(oldIndex);
							KeyValuePair<UInt64, Object> ent = new KeyValuePair<ulong, object>(i.dataObject.Oid, this.folder.GetKeyFromObject(i, this.sortField));
							int newIndex = this.sortedIds.BinarySearch(ent, this.comparer);
							// BinarySearch gives the complement of the insertion point: if the new
							// key sorts before every entry it returns -1, and ~(-1) = 0.
							this.sortedIds.Insert(~newIndex, ent);
							if (this.collectionChanged != null)
								this.collectionChanged(this, new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Move, i, ~newIndex, oldIndex));
							}
						}
					} else
					{
					if (changeEvent.OldItems != null)
						{
						int lastItemIndex = -1;
						List<TItem> lastItems = new List<TItem>();
						// After a removal the following entries shift down, so a contiguous block
						// removed in order keeps hitting the same index: removing positions 4 and
						// 5 finds both at 4 and sends one Remove of two items at 4.
						foreach (TItem i in changeEvent.OldItems)
							{
							int oldIndex = this.sortedIds.BinarySearch(new KeyValuePair<UInt64, Object>(i.dataObject.Oid, this.folder.GetKeyFromObject(i, this.sortField)), this.comparer);
							if (oldIndex >= 0)
								{
								this.sortedIds.RemoveAt(oldIndex);
								if (this.collectionChanged != null)
									{
									if (lastItemIndex != -1 && lastItemIndex != oldIndex)
										{
										this.collectionChanged(this, new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Remove, lastItems, lastItemIndex));
										lastItems.Clear();
										}
									lastItemIndex = oldIndex;
									if (this.collectionChanged != null)
										lastItems.Add(i);
									}
								}
							}
						if (this.collectionChanged != null)
							this.collectionChanged(this, new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Remove, lastItems, lastItemIndex));
						}
					if (changeEvent.NewItems != null)
						{
						int lastItemIndex = -1;
						List<TItem> lastItems = new List<TItem>();
						foreach (TItem i in changeEvent.NewItems)
							{
							KeyValuePair<UInt64, Object> ent = new KeyValuePair<ulong, object>(i.dataObject.Oid, this.folder.GetKeyFromObject(i, this.sortField));
							// An entry already present gives a non-negative search result, whose
							// complement is negative, so duplicates are skipped.
							int newIndex = ~this.sortedIds.BinarySearch(ent, this.comparer);
							if (newIndex >= 0)
								{
								this.sortedIds.Insert(newIndex, ent);
								if (this.collectionChanged != null)
									{
									// Only insertions at consecutive increasing positions are
									// batched; the batch starts at lastItemIndex - count + 1, so
									// inserts at 2, 3 and 4 give 4 - 3 + 1 = 2.
									if (lastItemIndex != -1 && lastItemIndex != newIndex - 1)
										{
										this.collectionChanged(this, new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Add, lastItems, lastItemIndex - lastItems.Count + 1));
										lastItems.Clear();
										}
									lastItemIndex = newIndex;
									if (this.collectionChanged != null)
										lastItems.Add(i);
									}
								}
							}
						if (this.collectionChanged != null)
							this.collectionChanged(this, new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Add, lastItems, lastItemIndex - lastItems.Count + 1));
						}
					}
				}
			}

		void folder_NewItems(object sender, ItemEventArgs<TItem> e)
			{
			NotifyCollectionChangedEventArgs<TItem> changeEvent = new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Add, e.Items);
			// When the dispatcher refuses the current thread, the update is handed to it with the
			// event as its single argument; otherwise it runs inline.
			if (dispatcher != null && !dispatcher.CheckAccess())
				dispatcher.Dispatch(new UpdateAndNotifyDelegate(this.UpdateAndNotify), new Object[] { changeEvent });
			else
				UpdateAndNotify(changeEvent);
			}

		void folder_RemoveItems(object sender, ItemEventArgs<TItem> e)
			{
			NotifyCollectionChangedEventArgs<TItem> changeEvent = new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Remove, e.Items);
			if (dispatcher != null && !dispatcher.CheckAccess())
				dispatcher.Dispatch(new UpdateAndNotifyDelegate(this.UpdateAndNotify), new Object[] { changeEvent });
			else
				UpdateAndNotify(changeEvent);
			}

		void folder_RefreshItems(object sender, ItemPropertyChangedEventArgs<TItem> e)
			{
			NotifyCollectionChangedEventArgs<TItem> changeEvent;
			// A change to the sorted property means the item may need a new position, so it is
			// sent as a Move; sort fields whose text starts with "(flags" are matched against the
			// "flags" property name.
			if (sortField != null && e.PropertyNames.Contains(sortField.Field.StartsWith("(flags") ? "flags" : sortField.Field))
				changeEvent = new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Move, e.Items, e.Items);
			else
				changeEvent = new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Replace, e.Items, e.Items);
			if (dispatcher != null && !dispatcher.CheckAccess())
				dispatcher.Dispatch(new UpdateAndNotifyDelegate(this.UpdateAndNotify), new Object[] { changeEvent });
			else
				UpdateAndNotify(changeEvent);
			}

		/// <summary>
		/// Searches with the item's current sort key; a miss returns the negative complement of the
		/// insertion point, not necessarily -1, which Contains treats as absent.
		/// </summary>
		public int IndexOf(TItem item)
			{
			int rv;
			lock (listLock)
				{
				rv = this.sortedIds.BinarySearch(new KeyValuePair<UInt64, Object>(item.dataObject.Oid, this.folder.GetKeyFromObject(item, this.sortField)), this.comparer);
				}
			return rv;
			}

		public void Insert(int index, TItem item)
			{
			throw new NotSupportedException();
			}

		public void RemoveAt(int index)
			{
			throw new NotSupportedException();
			}

		public TItem this[int index] {
			get {
				TStorageItem storageObject;
				TItem rv;
				// With no repository the list is empty, so any index fails on sortedIds before
				// Repository is read.
				lock (this.listLock)
					{
					storageObject = Repository.FindByOid(this.sortedIds[index].Key);
					if (storageObject == null)
						return ghostItem;
					rv = this.folder.CreateItemObject(storageObject);
					}
				return rv;
				}
			set {
				throw new NotSupportedException();
				}
			}

		public void Add(TItem item)
			{
			throw new NotSupportedException();
			}

		public void Clear()
			{
			throw new NotSupportedException();
			}

		public bool Contains(TItem item)
			{
			return IndexOf(item) >= 0;
			}

		public void CopyTo(TItem[] array, int arrayIndex)
			{
			throw new NotSupportedException();
			}

		public int Count {
			get {
				int rv;
				lock (this.listLock)
					{
					rv = this.sortedIds.Count;
					}
				return rv;
				}
			}

		public bool IsReadOnly {
			get {
				return true;
				}
			}

		public bool Remove(TItem item)
			{
			throw new NotSupportedException();
			}

		public IEnumerator<TItem> GetEnumerator()
			{
			// The entries are copied under the lock and turned into items outside it, so later
			// updates do not change an enumeration already under way.
			KeyValuePair<UInt64, Object>[] entries;
			lock (listLock)
				entries = this.sortedIds.ToArray();
			foreach (KeyValuePair<UInt64, object> id in entries)
				yield return this.folder.CreateItemObject(Repository.FindByOid(id.Key));
			}

		System.Collections.IEnumerator IEnumerable.GetEnumerator()
			{
			return GetEnumerator();
			}

		public void Dispose()
			{
			// Taking listLock makes Dispose wait for any UpdateAndNotify already running.
			lock (listLock)
				{
				this.folder.Deactivate();
				folder.NewItems -= this.folder_NewItems;
				folder.RemoveItems -= this.folder_RemoveItems;
				folder.RefreshItems -= this.folder_RefreshItems;
				}
			}
		}
	}
