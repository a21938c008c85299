/*
 * Keeps a read-only, sorted list of a folder's items as object ids paired with sort keys, and
 * raises collection-change events as the folder's item collection reports new, removed and
 * refreshed items. The constructor loads and sorts the ids once; after that each folder event
 * becomes a change request for UpdateAndNotify, queued through the UI dispatcher when raised off
 * its thread. UpdateAndNotify edits the sorted list under listLock and groups neighbouring
 * positions into runs, raising one event per run. Items are built from the repository only when
 * read, so an id whose record is gone reads as the shared ghost item.
 */
using System;
using System.Collections.Generic;

using MailClient.Collections;
using MailClient.Storage.Data;
using MailClient.Storage.Query;

namespace MailClient.Storage.Application
{
	public sealed class ItemCollectionView<TItem, TStorageItem> : IItemCollectionView<TItem>
		where TItem : Item<TItem, TStorageItem>, new()
		where TStorageItem : IRepositoryItemWithFolder, IRepositoryItemWithAccount, ISynchronizableRepositoryItem
	{
		/// <summary>
		/// Orders sort keys field by field, in the order the sort fields were given, and stops at
		/// the first field that differs.
		/// </summary>
		private class KeyComparer : Comparer<SortKey>
		{
			private SortField[] sortFields;

			public KeyComparer(params SortField[] sortFields)
			{
				this.sortFields = sortFields;
			}

			public override int Compare(SortKey x, SortKey y)
			{
				for (int i = 0; i < this.sortFields.Length; i++)
				{
					SortField sortField = this.sortFields[i];
					int result = 0;
					// With a localization callback the mapped values are compared instead of the
					// stored ones, so the order can change when the callback's output changes;
					// Resort relies on this.
					IComparable xKey = (sortField.LocalizationCallback != null) ? sortField.LocalizationCallback(x.Keys[i]) : x.Keys[i];
					IComparable yKey = (sortField.LocalizationCallback != null) ? sortField.LocalizationCallback(y.Keys[i]) : y.Keys[i];
					// Strings compare ignoring case, so "abc" and "ABC" tie and fall through to
					// the next field.
					if (xKey is string)
					{
						result = string.Compare(xKey as string, yKey as string, true);
					}
					else
					{
						result = xKey.CompareTo(yKey);
					}
					if (result != 0)
					{
						// A descending field flips the sign, so a result of 1 becomes -1.
						return (sortField.Sort != SortField.SortOrder.Descending) ? result : (-result);
					}
				}
				// Ties on every field fall back to the object ids: Oid 7 against Oid 5 gives 2,
				// placing 7 after 5.
				return (int)(x.Oid - y.Oid);
			}
		}

		private delegate void UpdateAndNotifyDelegate(NotifyCollectionChangedEventArgs<TItem> changeEvent);

		private readonly Folder folder;

		private readonly ItemCollection<TItem, TStorageItem> items;

		private readonly IUIDispatcher dispatcher;

		private readonly SortField[] sortFields;

		private readonly List<string> sortProperties;

		private readonly IComparer<SortKey> comparer;

		/// <summary>
		/// Guards sortedIds; UpdateAndNotify raises events while holding it, and since the lock is
		/// reentrant, handlers on the same thread can read the view again.
		/// </summary>
		private readonly object listLock;

		/// <summary>
		/// Kept sorted by comparer, because IndexOf and the update paths locate entries with
		/// BinarySearch.
		/// </summary>
		private readonly List<SortKey> sortedIds;

		/// <summary>
		/// One shared instance, returned for every id whose record the repository no longer finds.
		/// </summary>
		private readonly TItem ghostItem;

		private readonly IRepository<TStorageItem> repository;

		private EventHandler<NotifyCollectionChangedEventArgs<TItem>> collectionChanged;

		/// <summary>
		/// Copies the ids under the lock and yields outside it, so later updates do not disturb a
		/// running enumeration.
		/// </summary>
		public IEnumerable<ulong> ObjectIds
		{
			get
			{
				SortKey[] sortedIdsCopy;
				lock (this.listLock)
					sortedIdsCopy = sortedIds.ToArray();

				foreach (SortKey sortKey in sortedIdsCopy)
				{
					yield return sortKey.Oid;
				}
			}
		}

		/// <summary>
		/// Wraps the live list without copying or locking, so the wrapper shows later inserts and
		/// removals.
		/// </summary>
		public IList<SortKey> SortKeys
		{
			get
			{
				return this.sortedIds.AsReadOnly();
			}
		}

		private IRepository<TStorageItem> Repository
		{
			get
			{
				return this.repository;
			}
		}

		internal ItemCollectionView(Folder folder, IUIDispatcher dispatcher, SortField[] sortFields)
		{
			this.folder = folder;
			this.dispatcher = dispatcher;
			this.listLock = new object();
			this.sortFields = sortFields;
			this.comparer = new KeyComparer(this.sortFields);
			this.ghostItem = Activator.CreateInstance<TItem>();
			this.sortProperties = new List<string>();
			for (int i = 0; i < this.sortFields.Length; i++)
			{
				SortField sortField = this.sortFields[i];
				this.sortProperties.AddRange(sortField.Fields);
			}
			// Sorted so folder_RefreshItems can test changed property names with BinarySearch.
			this.sortProperties.Sort();
			lock (this.listLock)
			{
				// A ghost folder gets an empty list, and items and repository stay null, which
				// Dispose checks.
				if (!folder.IsGhost)
				{
					this.items = (ItemCollection<TItem, TStorageItem>)this.folder.GetItems<TItem>();
					this.items.NewItems += new EventHandler<ItemEventArgs<TItem>>(folder_NewItems);
					this.items.RemoveItems += new EventHandler<ItemEventArgs<TItem>>(folder_RemoveItems);
					this.items.RefreshItems += new EventHandler<ItemPropertyChangedEventArgs<TItem>>(folder_RefreshItems);
					this.items.Activate();
					this.repository = this.items.ItemRepository;
					// The repository's order is not relied on; the ids are sorted with the same
					// comparer that later searches use.
					this.sortedIds = Repository.FindOids(this.folder.Query.Condition, this.sortFields);
					this.sortedIds.Sort(this.comparer);
				}
				else
				{
					this.sortedIds = new List<SortKey>();
				}
			}
		}

		private SortKey CreateSortKey(TItem item)
		{
			IComparable[] keys = new IComparable[this.sortFields.Length];
			for (int i = 0; i < this.sortFields.Length; i++)
			{
				keys[i] = item.GetKeyFromObject(this.sortFields[i]);
			}
			return new SortKey(item.DataObject.Oid, keys);
		}

		private void UpdateAndNotify(NotifyCollectionChangedEventArgs<TItem> changeEvent)
		{
			lock (this.listLock)
			{
				// Change: the sort keys are unchanged, so the list is left as it is and only the
				// positions are reported.
				if (changeEvent.Action == NotifyCollectionChangedAction.Change)
				{
					int runStart = -1;
					int index = -1;
					List<TItem> run = new List<TItem>();
					using (IEnumerator<TItem> enumerator = changeEvent.OldItems.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							TItem item = enumerator.Current;
							// If the freshly built key is not found, fall back to a linear search
							// by object id; items found neither way are skipped.
							index = this.sortedIds.BinarySearch(this.CreateSortKey(item), this.comparer);
							if (index < 0)
							{
								index = this.sortedIds.FindIndex((SortKey i) => i.Oid == item.DataObject.Oid);
							}
							if (index != -1 && this.collectionChanged != null)
							{
								if (runStart != -1)
								{
									// An index inside [runStart, runStart + run.Count] extends the
									// current run; with runStart 4 and two items, indexes 4 to 6
									// extend it and 7 flushes it.
									if (index < runStart || index > runStart + run.Count)
									{
										this.collectionChanged(this, new NotifyCollectionChangedEventArgs<TItem>(changeEvent.Action, run, run, runStart));
										run.Clear();
										runStart = -1;
									}
								}
								if (runStart == -1)
								{
									runStart = index;
								}
								run.Insert(index - runStart, item);
							}
						}
					}
					// Flushes the last run; if no item matched, it is raised with an empty list
					// and start -1.
					if (this.collectionChanged != null)
					{
						this.collectionChanged(this, new NotifyCollectionChangedEventArgs<TItem>(changeEvent.Action, run, run, runStart));
					}
				}
				else
				{
					// Replace: a sort property changed, so each item is moved. It is found by id
					// because its old key is unknown, removed, then inserted where its new key
					// belongs.
					if (changeEvent.Action == NotifyCollectionChangedAction.Replace)
					{
						using (IEnumerator<TItem> enumerator = changeEvent.OldItems.GetEnumerator())
						{
							while (enumerator.MoveNext())
							{
								TItem item = enumerator.Current;
								int oldIndex = this.sortedIds.FindIndex((SortKey i) => i.Oid == item.DataObject.Oid);
								if (oldIndex != -1)
								{
									this.sortedIds.RemoveAt(oldIndex);
									SortKey sortKey = this.CreateSortKey(item);
									int searchResult = this.sortedIds.BinarySearch(sortKey, this.comparer);
									// With the item removed its key is absent, so BinarySearch
									// returns the complement of the insertion point and ~ turns it
									// back. One event per item carries the new and the old
									// position.
									this.sortedIds.Insert(~searchResult, sortKey);
									if (this.collectionChanged != null)
									{
										this.collectionChanged(this, new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Replace, item, ~searchResult, oldIndex));
									}
								}
							}
							// Returns here, so a Replace request never reaches the remove and add
							// handling below.
							return;
						}
					}
					if (changeEvent.OldItems != null)
					{
						int runStart = -1;
						List<TItem> run = new List<TItem>();
						using (IEnumerator<TItem> enumerator = changeEvent.OldItems.GetEnumerator())
						{
							while (enumerator.MoveNext())
							{
								TItem item = enumerator.Current;
								int index = this.sortedIds.BinarySearch(this.CreateSortKey(item), this.comparer);
								if (index < 0)
								{
									index = this.sortedIds.FindIndex((SortKey i) => i.Oid == item.DataObject.Oid);
								}
								if (index != -1)
								{
									// Indexes are measured after earlier removals, so the next
									// item of a run starting at runStart turns up at runStart itself.
									this.sortedIds.RemoveAt(index);
									if (this.collectionChanged != null)
									{
										// The next index continues the run when it equals runStart
										// (the item followed the run) or runStart - 1 (it preceded
										// it); anything else flushes the run first.
										if (runStart != -1 && runStart != index + 1 && runStart != index)
										{
											this.collectionChanged(this, new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Remove, run, runStart));
											run.Clear();
											runStart = -1;
										}
										if (runStart == index || runStart == -1)
										{
											run.Add(item);
											if (runStart == -1)
											{
												runStart = index;
											}
										}
										else
										{
											// Removing positions 5, 4, 3 in that order: 5 starts
											// the run; 4 is runStart - 1, so it goes to the front
											// and runStart drops to 4; then 3 does the same.
											run.Insert(0, item);
											runStart--;
										}
									}
								}
							}
						}
						if (this.collectionChanged != null)
						{
							this.collectionChanged(this, new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Remove, run, runStart));
						}
					}
					if (changeEvent.NewItems != null)
					{
						int runStart = -1;
						List<TItem> run = new List<TItem>();
						foreach (TItem current in changeEvent.NewItems)
						{
							SortKey sortKey = this.CreateSortKey(current);
							// ~ of a negative result is the insertion point; a key already present
							// gives a non-negative result, which ~ makes negative, so that item is
							// skipped.
							int index = ~this.sortedIds.BinarySearch(sortKey, this.comparer);
							if (index >= 0)
							{
								this.sortedIds.Insert(index, sortKey);
								if (this.collectionChanged != null)
								{
									// Runs grow as in the Change case; an insert at runStart lands
									// before the run's items, hence run.Insert at index -
									// runStart.
									if (runStart != -1 && (index < runStart || index > runStart + run.Count))
									{
										this.collectionChanged(this, new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Add, run, runStart));
										run.Clear();
										runStart = -1;
									}
									if (runStart == -1)
									{
										runStart = index;
									}
									run.Insert(index - runStart, current);
								}
							}
						}
						if (this.collectionChanged != null)
						{
							this.collectionChanged(this, new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Add, run, runStart));
						}
					}
				}
			}
		}

		/// <summary>
		/// When a dispatcher exists and this thread lacks access, the update runs later on the
		/// dispatcher's thread, so the list and CollectionChanged are touched there; otherwise it
		/// runs at once on the caller's thread.
		/// </summary>
		private void folder_NewItems(object sender, ItemEventArgs<TItem> e)
		{
			NotifyCollectionChangedEventArgs<TItem> changeEvent = new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Add, e.Items);
			if (this.dispatcher != null && !this.dispatcher.CheckAccess())
			{
				this.dispatcher.Dispatch(new ItemCollectionView<TItem, TStorageItem>.UpdateAndNotifyDelegate(this.UpdateAndNotify), new object[]
				{
					changeEvent
				});
				return;
			}
			this.UpdateAndNotify(changeEvent);
		}

		private void folder_RemoveItems(object sender, ItemEventArgs<TItem> e)
		{
			NotifyCollectionChangedEventArgs<TItem> changeEvent = new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Remove, e.Items);
			if (this.dispatcher != null && !this.dispatcher.CheckAccess())
			{
				this.dispatcher.Dispatch(new ItemCollectionView<TItem, TStorageItem>.UpdateAndNotifyDelegate(this.UpdateAndNotify), new object[]
				{
					changeEvent
				});
				return;
			}
			this.UpdateAndNotify(changeEvent);
		}

		/// <summary>
		/// Raises at most one request per refresh, and none when every changed name is one of the
		/// ignored bookkeeping names.
		/// </summary>
		private void folder_RefreshItems(object sender, ItemPropertyChangedEventArgs<TItem> e)
		{
			string[] propertyNames = new List<string>(e.PropertyNames).ToArray();
			for (int i = 0; i < propertyNames.Length; i++)
			{
				string propertyName = propertyNames[i];
				// The first name outside the ignored set triggers the update; the whole name list
				// is then checked against the sort properties.
				if (!propertyName.Equals("versionId") && !propertyName.Equals("syncFlags") && !propertyName.StartsWith("partContent:") && !propertyName.StartsWith("partHeader:"))
				{
					bool sortPropertyChanged = false;
					string[] changedNames = new List<string>(e.PropertyNames).ToArray();
					for (int j = 0; j < changedNames.Length; j++)
					{
						string changedName = changedNames[j];
						if (this.sortProperties.BinarySearch(changedName) >= 0)
						{
							sortPropertyChanged = true;
							break;
						}
					}
					NotifyCollectionChangedEventArgs<TItem> changeEvent;
					// Replace when any changed name is a sort property, since the item may have to
					// move; Change otherwise.
					if (sortPropertyChanged)
					{
						changeEvent = new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Replace, e.Items, e.Items);
					}
					else
					{
						changeEvent = new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Change, e.Items, e.Items);
					}
					if (this.dispatcher != null && !this.dispatcher.CheckAccess())
					{
						this.dispatcher.Dispatch(new ItemCollectionView<TItem, TStorageItem>.UpdateAndNotifyDelegate(this.UpdateAndNotify), new object[]
						{
							changeEvent
						});
						break;
					}
					this.UpdateAndNotify(changeEvent);
					break;
				}
			}
		}

		/// <summary>
		/// Searches with the item's current key, so an item whose sort values changed since it was
		/// stored gives -1 until a Replace moves it.
		/// </summary>
		public int IndexOf(TItem item)
		{
			lock (this.listLock)
			{
				int index = this.sortedIds.BinarySearch(this.CreateSortKey(item), this.comparer);
				return (index < 0) ? -1 : index;
			}
		}

		public void Insert(int index, TItem item)
		{
			throw new NotSupportedException();
		}

		public void RemoveAt(int index)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Loads the record for the id at that position under the lock and wraps it in a new item
		/// object, or returns the ghost item when the record is gone.
		/// </summary>
		public TItem this[int index]
		{
			get
			{
				lock (this.listLock)
				{
					TStorageItem storageItem = this.Repository.FindByOid(this.sortedIds[index].Oid);
					if (storageItem != null)
					{
						return this.items.CreateItemObject(storageItem);
					}
					return this.ghostItem;
				}
			}
			set
			{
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
			return this.IndexOf(item) >= 0;
		}

		/// <summary>
		/// Writes every item from arrayIndex onward without a length check; an array that is too
		/// short throws IndexOutOfRangeException part-way through.
		/// </summary>
		public void CopyTo(TItem[] array, int arrayIndex)
		{
			foreach (TItem item in this)
			{
				array[arrayIndex++] = item;
			}
		}

		public int Count
		{
			get
			{
				int count;
				lock (this.listLock)
				{
					count = this.sortedIds.Count;
				}
				return count;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return true;
			}
		}

		public bool Remove(TItem item)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Snapshots the ids under the lock, then loads each record lazily outside it, so items
		/// removed in the meantime come back as the ghost item.
		/// </summary>
		public IEnumerator<TItem> GetEnumerator()
		{
			SortKey[] sortedIdsCopy;
			lock (this.listLock)
				sortedIdsCopy = sortedIds.ToArray();

			foreach (SortKey sortKey in sortedIdsCopy)
			{
				TStorageItem storageItem = this.Repository.FindByOid(sortKey.Oid);
				yield return (storageItem != null) ? items.CreateItemObject(storageItem) : this.ghostItem;
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		/// <summary>
		/// The Synchronized accessors lock on the instance itself, not on listLock.
		/// </summary>
		public event EventHandler<NotifyCollectionChangedEventArgs<TItem>> CollectionChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				this.collectionChanged += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				this.collectionChanged -= value;
			}
		}

		/// <summary>
		/// Deactivates the item collection and detaches the three handlers; returns at once for a
		/// ghost folder, whose collection is null.
		/// </summary>
		public void Dispose()
		{
			lock (this.listLock)
			{
				if (this.items == null)
					return;

				this.items.Deactivate();
				this.items.NewItems -= new EventHandler<ItemEventArgs<TItem>>(this.folder_NewItems);
				this.items.RemoveItems -= new EventHandler<ItemEventArgs<TItem>>(this.folder_RemoveItems);
				this.items.RefreshItems -= new EventHandler<ItemPropertyChangedEventArgs<TItem>>(this.folder_RefreshItems);
			}
		}

		/// <summary>
		/// Re-sorts only when some sort field has a localization callback, since only mapped keys
		/// can change order without a refresh; it raises a single Move event with no items.
		/// </summary>
		public void Resort()
		{
			for (int i = 0; i < this.sortFields.Length; i++)
			{
				SortField sortField = this.sortFields[i];
				if (sortField.LocalizationCallback != null)
				{
					lock (this.listLock)
					{
						this.sortedIds.Sort(this.comparer);
					}
					if (this.collectionChanged != null)
					{
						this.collectionChanged(this, new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Move));
					}
					break;
				}
			}
		}
	}
}
