using System;
using System.Collections.Generic;

using MailClient.Collections;
using MailClient.Storage.Data;
using MailClient.Storage.Query;

namespace MailClient.Storage.Application
{
	/// <summary>
	/// Read-only list of sort keys for one folder, held in sort order. Items are not held: each is
	/// rebuilt from the repository by Oid when it is read, so reads see current data. Modifying
	/// members throw NotSupportedException.
	/// </summary>
	public sealed class ItemCollectionView<TItem, TStorageItem> : IItemCollectionView<TItem>
		where TItem : Item<TItem, TStorageItem>, new()
		where TStorageItem : IRepositoryItemWithFolder, IRepositoryItemWithAccount, ISynchronizableRepositoryItem
	{
		private class KeyComparer : Comparer<SortKey>
		{
			private SortField[] sortFields;

			public KeyComparer(params SortField[] sortFields)
			{
				this.sortFields = sortFields;
			}

			/// <summary>
			/// Keys are compared field by field in sortFields order. Ties on every field fall back
			/// to Oid, so no two keys compare equal, and BinarySearch finds only the exact entry or
			/// an insertion point.
			/// </summary>
			public override int Compare(SortKey x, SortKey y)
			{
				for (int i = 0; i < this.sortFields.Length; i++)
				{
					SortField sortField = this.sortFields[i];
					int num = 0;
					// When a field has a localization callback, the mapped value is compared
					// instead of the stored one. That is why Resort is needed once the mapping
					// changes.
					IComparable x2 = (sortField.LocalizationCallback != null) ? sortField.LocalizationCallback(x.Keys[i]) : x.Keys[i];
					IComparable y2 = (sortField.LocalizationCallback != null) ? sortField.LocalizationCallback(y.Keys[i]) : y.Keys[i];
					if (x2 is string)
					{
						num = string.Compare(x2 as string, y2 as string, true);
					}
					else
					{
						num = x2.CompareTo(y2);
					}
					if (num != 0)
					{
						// Descending fields flip the sign, so a field that compares 3 becomes -3.
						return (sortField.Sort != SortField.SortOrder.Descending) ? num : (-num);
					}
				}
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

		private readonly object listLock;

		private readonly List<SortKey> sortedIds;

		private readonly TItem ghostItem;

		private readonly IRepository<TStorageItem> repository;

		private EventHandler<NotifyCollectionChangedEventArgs<TItem>> collectionChanged;

		/// <summary>
		/// The snapshot is taken when enumeration starts, not when the property is read, because
		/// the getter is an iterator.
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
		/// Read-only wrapper over the live list, taken without the lock. Later inserts and removals
		/// show through it.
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
			SortField[] array = this.sortFields;
			for (int i = 0; i < array.Length; i++)
			{
				SortField sortField = array[i];
				this.sortProperties.AddRange(sortField.Fields);
			}
			// Must stay sorted: folder_RefreshItems uses BinarySearch on this list.
			this.sortProperties.Sort();
			lock (this.listLock)
			{
				// A ghost folder gets an empty list and no items or repository. Dispose relies on
				// items being null here.
				if (!folder.IsGhost)
				{
					this.items = (ItemCollection<TItem, TStorageItem>)this.folder.GetItems<TItem>();
					this.items.NewItems += new EventHandler<ItemEventArgs<TItem>>(folder_NewItems);
					this.items.RemoveItems += new EventHandler<ItemEventArgs<TItem>>(folder_RemoveItems);
					this.items.RefreshItems += new EventHandler<ItemPropertyChangedEventArgs<TItem>>(folder_RefreshItems);
					this.items.Activate();
					this.repository = this.items.ItemRepository;
					this.sortedIds = Repository.FindOids(this.folder.Query.Condition, this.sortFields);
					// FindOids does not sort with this comparer, so sort here or the later
					// BinarySearch calls fail.
					this.sortedIds.Sort(this.comparer);
				}
				else
				{
					this.sortedIds = new List<SortKey>();
				}
			}
		}

		/// <summary>
		/// Built from the item's current values. After an edit this key can differ from the stored
		/// one, hence the Oid scans that follow lookups.
		/// </summary>
		private SortKey CreateSortKey(TItem item)
		{
			IComparable[] array = new IComparable[this.sortFields.Length];
			for (int i = 0; i < this.sortFields.Length; i++)
			{
				array[i] = item.GetKeyFromObject(this.sortFields[i]);
			}
			return new SortKey(item.DataObject.Oid, array);
		}

		private void UpdateAndNotify(NotifyCollectionChangedEventArgs<TItem> changeEvent)
		{
			lock (this.listLock)
			{
				// Change means no sort field changed, so positions stay fixed. Items at adjacent
				// indexes are grouped into one event: 4, 5, 6 give one event at 4 with three
				// items, then 9 starts a new run.
				if (changeEvent.Action == NotifyCollectionChangedAction.Change)
				{
					int num = -1;
					int num2 = -1;
					List<TItem> list = new List<TItem>();
					using (IEnumerator<TItem> enumerator = changeEvent.OldItems.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							TItem item = enumerator.Current;
							num2 = this.sortedIds.BinarySearch(this.CreateSortKey(item), this.comparer);
							if (num2 < 0)
							{
								// The stored key may no longer match, so fall back to a linear Oid
								// scan.
								num2 = this.sortedIds.FindIndex((SortKey i) => i.Oid == item.DataObject.Oid);
							}
							if (num2 != -1 && this.collectionChanged != null)
							{
								if (num != -1)
								{
									if (num2 < num || num2 > num + list.Count)
									{
										this.collectionChanged(this, new NotifyCollectionChangedEventArgs<TItem>(changeEvent.Action, list, list, num));
										list.Clear();
										num = -1;
									}
								}
								if (num == -1)
								{
									num = num2;
								}
								list.Insert(num2 - num, item);
							}
						}
					}
					if (this.collectionChanged != null)
					{
						this.collectionChanged(this, new NotifyCollectionChangedEventArgs<TItem>(changeEvent.Action, list, list, num));
					}
				}
				else
				{
					// A sort field changed. The old entry is found by Oid, since its key is stale,
					// then reinserted at the position of its new key. The event carries the new
					// index and the old one.
					if (changeEvent.Action == NotifyCollectionChangedAction.Replace)
					{
						using (IEnumerator<TItem> enumerator2 = changeEvent.OldItems.GetEnumerator())
						{
							while (enumerator2.MoveNext())
							{
								TItem item2 = enumerator2.Current;
								int num3 = this.sortedIds.FindIndex((SortKey i) => i.Oid == item2.DataObject.Oid);
								if (num3 != -1)
								{
									this.sortedIds.RemoveAt(num3);
									SortKey sortKey = this.CreateSortKey(item2);
									int num4 = this.sortedIds.BinarySearch(sortKey, this.comparer);
									// The entry was just removed and ties break on Oid, so
									// BinarySearch is negative and its complement is the insertion
									// point.
									this.sortedIds.Insert(~num4, sortKey);
									if (this.collectionChanged != null)
									{
										this.collectionChanged(this, new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Replace, item2, ~num4, num3));
									}
								}
							}
							// Replace never falls through to the remove and add handling.
							return;
						}
					}
					if (changeEvent.OldItems != null)
					{
						int num5 = -1;
						List<TItem> list2 = new List<TItem>();
						using (IEnumerator<TItem> enumerator3 = changeEvent.OldItems.GetEnumerator())
						{
							while (enumerator3.MoveNext())
							{
								TItem item3 = enumerator3.Current;
								int num6 = this.sortedIds.BinarySearch(this.CreateSortKey(item3), this.comparer);
								if (num6 < 0)
								{
									num6 = this.sortedIds.FindIndex((SortKey i) => i.Oid == item3.DataObject.Oid);
								}
								if (num6 != -1)
								{
									// Indexes are measured after earlier removals, so the next
									// item of a run starting at num5 turns up at num5 itself.
									this.sortedIds.RemoveAt(num6);
									if (this.collectionChanged != null)
									{
										if (num5 != -1 && num5 != num6 + 1 && num5 != num6)
										{
											this.collectionChanged(this, new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Remove, list2, num5));
											list2.Clear();
											num5 = -1;
										}
										if (num5 == num6 || num5 == -1)
										{
											list2.Add(item3);
											if (num5 == -1)
											{
												num5 = num6;
											}
										}
										else
										{
											list2.Insert(0, item3);
											num5--;
										}
									}
								}
							}
						}
						if (this.collectionChanged != null)
						{
							this.collectionChanged(this, new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Remove, list2, num5));
						}
					}
					if (changeEvent.NewItems != null)
					{
						int num7 = -1;
						List<TItem> list3 = new List<TItem>();
						foreach (TItem current in changeEvent.NewItems)
						{
							SortKey sortKey2 = this.CreateSortKey(current);
							// A key already present gives a non-negative search result, so this is
							// negative and the item is skipped. An add therefore never duplicates
							// an entry.
							int num8 = ~this.sortedIds.BinarySearch(sortKey2, this.comparer);
							if (num8 >= 0)
							{
								this.sortedIds.Insert(num8, sortKey2);
								if (this.collectionChanged != null)
								{
									// Continue the run only if the new index lies within it or
									// right after it. Run at 3 with 2 items: 5 appends, 8 flushes
									// it and starts anew.
									if (num7 != -1 && (num8 < num7 || num8 > num7 + list3.Count))
									{
										this.collectionChanged(this, new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Add, list3, num7));
										list3.Clear();
										num7 = -1;
									}
									if (num7 == -1)
									{
										num7 = num8;
									}
									list3.Insert(num8 - num7, current);
								}
							}
						}
						if (this.collectionChanged != null)
						{
							this.collectionChanged(this, new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Add, list3, num7));
						}
					}
				}
			}
		}

		/// <summary>
		/// Store events may come from any thread. They are marshalled to the dispatcher so the list
		/// and its handlers change on that thread. With no dispatcher the update runs inline.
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

		private void folder_RefreshItems(object sender, ItemPropertyChangedEventArgs<TItem> e)
		{
			string[] propertyNames = new List<string>(e.PropertyNames).ToArray();
			for (int i = 0; i < propertyNames.Length; i++)
			{
				string text = propertyNames[i];
				// Version, sync flags and part content or headers alone raise no event. The first
				// other name sends one event for the whole batch.
				if (!text.Equals("versionId") && !text.Equals("syncFlags") && !text.StartsWith("partContent:") && !text.StartsWith("partHeader:"))
				{
					bool flag = false;
					string[] propertyNames2 = new List<string>(e.PropertyNames).ToArray();
					for (int j = 0; j < propertyNames2.Length; j++)
					{
						string text2 = propertyNames2[j];
						if (this.sortProperties.BinarySearch(text2) >= 0)
						{
							flag = true;
							break;
						}
					}
					NotifyCollectionChangedEventArgs<TItem> changeEvent;
					// If any changed name is a sort property, positions may shift (Replace).
					// Otherwise only contents changed.
					if (flag)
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

		public int IndexOf(TItem item)
		{
			lock (this.listLock)
			{
				// Uses the item's current values, so an item edited since its key was stored can
				// give -1.
				int num = this.sortedIds.BinarySearch(this.CreateSortKey(item), this.comparer);
				return (num < 0) ? -1 : num;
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

		public TItem this[int index]
		{
			get
			{
				lock (this.listLock)
				{
					TStorageItem tStorageItem = this.Repository.FindByOid(this.sortedIds[index].Oid);
					if (tStorageItem != null)
					{
						return this.items.CreateItemObject(tStorageItem);
					}
					// The Oid may have been deleted from the store since it was listed. The shared
					// ghost item stands in for it.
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

		public void CopyTo(TItem[] array, int arrayIndex)
		{
			// Uses the snapshot enumerator. The array must have room for Count items from
			// arrayIndex.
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

		public IEnumerator<TItem> GetEnumerator()
		{
			SortKey[] sortedIdsCopy;
			// Copy under the lock so concurrent updates cannot break the iteration. Items are
			// loaded lazily per step.
			lock (this.listLock)
				sortedIdsCopy = sortedIds.ToArray();

			foreach (SortKey sortKey in sortedIdsCopy)
			{
				TStorageItem tStorageItem = this.Repository.FindByOid(sortKey.Oid);
				yield return (tStorageItem != null) ? items.CreateItemObject(tStorageItem) : this.ghostItem;
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		public event EventHandler<NotifyCollectionChangedEventArgs<TItem>> CollectionChanged
		{
			// Synchronized locks on this instance, not on listLock.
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

		public void Dispose()
		{
			lock (this.listLock)
			{
				if (this.items == null)
					return;

				// Deactivate before unsubscribing. Both happen under the lock so no update runs
				// halfway through.
				this.items.Deactivate();
				this.items.NewItems -= new EventHandler<ItemEventArgs<TItem>>(this.folder_NewItems);
				this.items.RemoveItems -= new EventHandler<ItemEventArgs<TItem>>(this.folder_RemoveItems);
				this.items.RefreshItems -= new EventHandler<ItemPropertyChangedEventArgs<TItem>>(this.folder_RefreshItems);
			}
		}

		/// <summary>
		/// Only localized fields can change order without data changes, so sort only if one exists.
		/// Move carries no indexes, so listeners must reload everything.
		/// </summary>
		public void Resort()
		{
			SortField[] array = this.sortFields;
			for (int i = 0; i < array.Length; i++)
			{
				SortField sortField = array[i];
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
