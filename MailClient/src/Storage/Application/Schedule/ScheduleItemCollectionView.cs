/*
 * Keeps a sorted, read-only list over the items of a schedule folder and keeps it in step with the
 * folder's add, remove and refresh events. The constructor subscribes to the folder, activates it,
 * and builds sortedIds from each item paired with its sort key. Dispose undoes both. Each folder
 * event becomes a change description that runs through UpdateAndNotify, on the dispatcher's thread
 * when the caller is not on it. UpdateAndNotify patches sortedIds under listLock, using binary
 * searches with the comparer the list was sorted by. It then raises CollectionChanged: as
 * index-based batches when a sort field is set, or as the incoming change unchanged when it is
 * not.
 */
using System;
using System.Collections.Generic;
using MailClient.Storage.Data;
using System.Linq;
using MailClient.Storage.Query;
using MailClient.Storage.Finder;

namespace MailClient.Storage.Application.Schedule
{
    public class ScheduleItemCollectionView<TItem, TFolder, TItemCollection> : IItemCollectionView<TItem>, IList<TItem>, INotifyCollectionChanged<TItem>, IDisposable
        where TItem : ScheduleItem<TItem, TFolder, TItemCollection>, new()
        where TFolder : ScheduleItemFolder<TItem, TFolder, TItemCollection>
        where TItemCollection : ScheduleItemCollection<TItem, TFolder, TItemCollection>
    {
        /// <summary>
        /// Source of the items; its NewItems, RemoveItems and RefreshItems events drive every later
        /// change to sortedIds.
        /// </summary>
        private ItemFolder<TItem, TFolder, TItemCollection, IScheduleRepositoryItem> folder;
        /// <summary>
        /// May be null, in which case every update runs on the thread that raised the folder event.
        /// </summary>
        private IUIDispatcher dispatcher;
        private SortField sortField;
        /// <summary>
        /// Orders the key/item pairs; Sort and every BinarySearch must use this same instance, or
        /// the searches return wrong positions.
        /// </summary>
        private IComparer<KeyValuePair<object, TItem>> comparer;

        /// <summary>
        /// Guards sortedIds; each entry pairs the key from GetKeyFromObject for the sort field with
        /// the item itself.
        /// </summary>
        private object listLock;
        private List<KeyValuePair<object, TItem>> sortedIds;

        private event EventHandler<NotifyCollectionChangedEventArgs<TItem>> NotifyCollectionChanged;

    	private ScheduleItemCollectionView(ScheduleItemFolder<TItem, TFolder, TItemCollection> folder, IUIDispatcher dispatcher, SortField sortOrder, IComparer<TItem> comparer)
    	{
    		this.folder = folder;
    		this.dispatcher = dispatcher;
    		this.sortField = sortOrder;

    		// A supplied item comparer takes precedence over the sort direction, and the stored
    		// keys are then ignored when ordering.
    		if (comparer != null)
    		{
    			this.comparer = new CustomComparer(comparer);
    		}
    		else
    		{
    			// Without a sort field the order is ascending by key, with ties broken by the
    			// items' ToString text.
    			if (sortField == null || sortField.Sort == SortField.SortOrder.Ascending)
    			{
    				this.comparer = new KeyComparer();
    			}
    			else
    			{
    				this.comparer = new ReverseKeyComparer();
    			}
    		}

    		listLock = new object();
    		// Holding the lock while subscribing makes events handled on other threads wait until
    		// the initial list has been built and sorted.
    		lock (listLock)
    		{
    			// With no item repository the view stays empty and is never subscribed, so it
    			// receives no updates.
    			if (this.folder.dataObject.ItemRepository != null)
    			{
    				this.folder.NewItems += new EventHandler<ItemEventArgs<TItem>>(folder_NewItems);
    				this.folder.RemoveItems += new EventHandler<ItemEventArgs<TItem>>(folder_RemoveItems);
    				this.folder.RefreshItems += new EventHandler<ItemPropertyChangedEventArgs<TItem>>(folder_RefreshItems);

    				this.folder.Activate();

    				OrderModifier orderModifier;
    				if (sortField == null)
    				{
    					orderModifier = new OrderModifier(new SortField("id", SortField.SortOrder.Ascending));
    				}
    				else
    				{
    					orderModifier = new OrderModifier(new SortField[]{ sortField, new SortField("id", sortField.Sort)});
    				}

    				sortedIds = new List<KeyValuePair<object, TItem>>();
    				// The list is filled first and sorted once, rather than inserting each item at
    				// its sorted position.
    				foreach (TItem item in this.folder.Items)
    				{
    					sortedIds.Add(new KeyValuePair<object, TItem>(folder.GetKeyFromObject(item, sortField), item));
    				}

    				sortedIds.Sort(this.comparer);
    			}
    			else
    			{
    				sortedIds = new List<KeyValuePair<object, TItem>>();
    			}
    		}
    	}

        internal ScheduleItemCollectionView(ScheduleItemFolder<TItem, TFolder, TItemCollection> folder, IUIDispatcher dispatcher, IComparer<TItem> comparer) : this(folder, dispatcher, null, comparer)
        {
        }

        internal ScheduleItemCollectionView(ScheduleItemFolder<TItem, TFolder, TItemCollection> folder, IUIDispatcher dispatcher, SortField sortOrder) : this(folder, dispatcher, sortOrder, null)
        {
        }

        /// <summary>
        /// Re-sorts in place after keys have changed outside the folder events; no
        /// CollectionChanged event is raised for it.
        /// </summary>
        public void Resort()
        {
            sortedIds.Sort(comparer);
        }

        #region NotifyCollectionChanged

		private delegate void UpdateAndNotifyDelegate(NotifyCollectionChangedEventArgs<TItem> changeEvent);

		/// <summary>
		/// For each of Replace, Move, Remove and Add, the list is patched first and listeners are
		/// told the affected indices afterwards, all while holding listLock.
		/// </summary>
		private void UpdateAndNotify(NotifyCollectionChangedEventArgs<TItem> changeEvent)
        {
			lock (listLock)
			{
				// Replace leaves the order alone. Items found at the same index are batched into
				// one event, and a change of index flushes the batch, so items found at 4, 4 and 7
				// give one event for two items at 4 and another at 7.
				if (changeEvent.Action == NotifyCollectionChangedAction.Replace)
				{
					int firstIndex = -1;

					List<TItem> replacedItems = new List<TItem>();
					foreach (TItem item in changeEvent.OldItems)
					{
						int index = sortedIds.BinarySearch(new KeyValuePair<object, TItem>(folder.GetKeyFromObject(item, sortField), item), comparer);
						if (index >= 0)
						{
							if (NotifyCollectionChanged != null)
							{
								if (sortField != null)
								{
									if (firstIndex != -1 && firstIndex != index)
									{
										NotifyCollectionChanged(this, new NotifyCollectionChangedEventArgs<TItem>(changeEvent.Action, replacedItems, replacedItems, firstIndex));
										replacedItems.Clear();
									}
									firstIndex = index;
									replacedItems.Add(item);
								}
							}
						}
					}
					if (NotifyCollectionChanged != null && sortField != null)
					{
						NotifyCollectionChanged(this, new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Replace, replacedItems, replacedItems, firstIndex));
					}
				}
				else if (changeEvent.Action == NotifyCollectionChangedAction.Move)
				{
					// The item's key has changed, so a binary search on the new key cannot find
					// its old slot. The old slot is found instead by a linear match on ToString
					// text.
					foreach (TItem item in changeEvent.OldItems)
					{
						int index = 0;	
						for (; index < sortedIds.Count; index++)
						{
							KeyValuePair<object, TItem> pair = sortedIds[index];

							if (pair.Value.ToString() == item.ToString())
							{
								break;
							}
						}

						if (index != sortedIds.Count)
						{
							sortedIds.RemoveAt(index);

							KeyValuePair<object, TItem> objItem = new KeyValuePair<object, TItem>(folder.GetKeyFromObject(item, sortField), item);
							int i = sortedIds.BinarySearch(objItem, comparer);
							// After the removal this entry is no longer in the list, but an equal
							// entry may be found; either way ~i is made the insertion point.
							if (i >= 0) i = ~i;
							// The item is reinserted at its new sorted position, and the event
							// reports the new index (~i) and the old one (index).
							sortedIds.Insert(~i, objItem);

							if (NotifyCollectionChanged != null && sortField != null)
							{
								NotifyCollectionChanged(this, new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Move, item, ~i, index));
							}
						}
					}
				}
				else
				{
					// Removal happens before insertion, so a refresh that supplies both old and
					// new items is applied as a remove followed by an add.
					if (changeEvent.OldItems != null)
					{
						int firstIndex = -1;

						List<TItem> removedItems = new List<TItem>();
						foreach (TItem item in changeEvent.OldItems)
						{
							// The binary search uses the item's current key; if that key no longer
							// matches the stored entry, the ToString match below finds it.
							int index = sortedIds.BinarySearch(new KeyValuePair<object, TItem>(folder.GetKeyFromObject(item, sortField), item), comparer);
							if (index < 0)
							{
								//find in list if indexOf is different (used for example POP3 retrieve when the first email deleted, it remove and add new one, this email has another ID)
								index = sortedIds.FindIndex((i) => { return i.Value.ToString().Equals(item.ToString()); });
							}
							
							if (index >= 0)
							{
								sortedIds.RemoveAt(index);

								if (NotifyCollectionChanged != null)
								{
									if (sortField != null)
									{
										// After a removal at an index, the following item slides
										// into that index. Consecutive removals therefore repeat
										// the same index: removing the items at 3 and 4 finds both
										// at 3 and yields one Remove event of two items at 3.
										if (firstIndex != -1 && firstIndex != index)
										{
											NotifyCollectionChanged(this, new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Remove, removedItems, firstIndex));
											removedItems.Clear();
										}
										firstIndex = index;
										removedItems.Add(item);
									}
								}
							}
						}
						if (NotifyCollectionChanged != null)
						{
							if (sortField != null)
							{
								NotifyCollectionChanged(this, new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Remove, removedItems, firstIndex));
							}
						}
					}
					if (changeEvent.NewItems != null)
					{
						int firstIndex = -1;

						List<TItem> insertedItems = new List<TItem>();
						foreach (TItem item in changeEvent.NewItems)
						{
							KeyValuePair<object, TItem> objItem = new KeyValuePair<object, TItem>(folder.GetKeyFromObject(item, sortField), item);
							// The complement of a failed search is the insertion point. If an
							// equal entry already exists, the search succeeds and the complement
							// is negative, so that item is skipped.
							int index = ~sortedIds.BinarySearch(objItem, comparer);
							if (index >= 0)
							{
								sortedIds.Insert(index, objItem);

								if (NotifyCollectionChanged != null)
								{
									if (sortField != null)
									{
										// A run continues while each insertion lands just after
										// the previous one. Inserting at 5, 6 and 7 leaves
										// firstIndex 7 and three items, so the Add event starts at
										// 7 - (3 - 1) = 5.
										if (firstIndex != -1 && firstIndex != index - 1)
										{
											NotifyCollectionChanged(this, new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Add, insertedItems, firstIndex - (insertedItems.Count - 1)));
											insertedItems.Clear();
										}
										firstIndex = index;
										insertedItems.Add(item);
									}
								}
							}
						}

						if (NotifyCollectionChanged != null)
						{
							if (sortField != null)
							{
								NotifyCollectionChanged(this, new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Add, insertedItems, firstIndex - (insertedItems.Count - 1)));
							}
						}
					}
				}

				// With no sort field, no index-based batches are raised above; the original change
				// is forwarded to listeners instead.
				if (sortField == null && NotifyCollectionChanged != null)
				{
					NotifyCollectionChanged(this, changeEvent);
				}
			}
        }

        private void folder_NewItems(object sender, ItemEventArgs<TItem> e)
        {
            NotifyCollectionChangedEventArgs<TItem> changeEvent = new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Add, e.Items);

            // Calls from off the dispatcher's thread are marshalled to it, so listeners always see
            // changes on that thread.
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.Dispatch(new UpdateAndNotifyDelegate(this.UpdateAndNotify), changeEvent);
            }
            else
            {
                this.UpdateAndNotify(changeEvent);
            }
        }

        private void folder_RemoveItems(object sender, ItemEventArgs<TItem> e)
        {
            NotifyCollectionChangedEventArgs<TItem> changeEvent = new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Remove, e.Items);

            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.Dispatch(new UpdateAndNotifyDelegate(this.UpdateAndNotify), changeEvent);
            }
            else
            {
                this.UpdateAndNotify(changeEvent);
            }
        }

        private void folder_RefreshItems(object sender, ItemPropertyChangedEventArgs<TItem> e)
        {
            NotifyCollectionChangedEventArgs<TItem> changeEvent;
            
            // Move is used when the changed properties include the sort field, because the item's
            // position may then shift. A sort field beginning with "(flags" is matched against the
            // property name "flags". With no sort field a refresh is always treated as a Move.
            if (sortField == null || e.PropertyNames.Contains(sortField.Field.StartsWith("(flags") ? "flags" : sortField.Field))
            {
                changeEvent = new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Move, e.Items, e.Items);
            }
            else
            {
                changeEvent = new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Replace, e.Items, e.Items);
            }

            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.Dispatch(new UpdateAndNotifyDelegate(this.UpdateAndNotify), changeEvent);
            }
            else
            {
                this.UpdateAndNotify(changeEvent);
            }
        }
        
        #endregion

        #region IList<TItem> Members

        /// <summary>
        /// Returns the raw BinarySearch result, which is negative (the complement of the insertion
        /// point) when the item is absent; Contains relies on that sign.
        /// </summary>
        public int IndexOf(TItem item)
        {
            return sortedIds.BinarySearch(new KeyValuePair<object, TItem>(folder.GetKeyFromObject(item, sortField), item), comparer);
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
                TItem item;

				lock (listLock)
				{
					// An index past the end yields a newly constructed empty TItem rather than an
					// exception.
					if (index >= sortedIds.Count)
					{
						item = new TItem();
					}
					else
					{
						item = sortedIds[index].Value;
					}
				}

				return item;
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        #endregion

        #region ICollection<TItem> Members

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
            // Copies from an enumeration snapshot; the array must have room for Count items
            // starting at arrayIndex.
            foreach (TItem item in this)
            {
                array[arrayIndex++] = item;
            }
        }

        public int Count
        {
            get
            {
                return sortedIds.Count;
            }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public bool Remove(TItem item)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IEnumerable<TItem> Members

        /// <summary>
        /// Enumerates a copy taken under the lock, so folder updates during enumeration neither
        /// throw nor show up in it.
        /// </summary>
        public IEnumerator<TItem> GetEnumerator()
        {
            KeyValuePair<object, TItem>[] collectionCopy;
			lock (listLock)
			{
				collectionCopy = sortedIds.ToArray();
			}

			foreach (KeyValuePair<object, TItem> pair in collectionCopy)
            {
                yield return pair.Value;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

        #region INotifyCollectionChanged<TItem> Members

        public event EventHandler<NotifyCollectionChangedEventArgs<TItem>> CollectionChanged
        {
            add { NotifyCollectionChanged += value; }
            remove { NotifyCollectionChanged -= value; }
        }

        #endregion

        /// <summary>
        /// Orders by key descending. When x's key is not IComparable, or the keys compare equal,
        /// ties are broken by ToString text in reverse, so items keyed 2, 5, 5 come out as 5, 5, 2.
        /// </summary>
        private class ReverseKeyComparer : Comparer<KeyValuePair<object, TItem>>
        {
            public override int Compare(KeyValuePair<object, TItem> x, KeyValuePair<object, TItem> y)
            {
                IComparable comparable = x.Key as IComparable;

                int result = 0;
                if (comparable != null)
                {
                    result = -comparable.CompareTo(y.Key);
                }
                if (result == 0)
                {
                    result = y.Value.ToString().CompareTo(x.Value.ToString());
                }
                return result;
            }
        }

        /// <summary>
        /// Orders by key ascending, with ties broken by ordinal-insensitive culture comparison of
        /// the items' ToString text, giving a stable, total order for binary searches.
        /// </summary>
        private class KeyComparer : Comparer<KeyValuePair<object, TItem>>
        {
            public override int Compare(KeyValuePair<object, TItem> x, KeyValuePair<object, TItem> y)
            {
                IComparable comparable = x.Key as IComparable;

                int result = 0;
                if (comparable != null)
                {
                    result = comparable.CompareTo(y.Key);
                }
                if (result == 0)
                {
                    result = x.Value.ToString().CompareTo(y.Value.ToString());
                }
                return result;
            }
        }

        /// <summary>
        /// Adapts an item comparer to the pair list by comparing only the items, ignoring the
        /// stored keys.
        /// </summary>
        private class CustomComparer : Comparer<KeyValuePair<object, TItem>>
        {
            private IComparer<TItem> baseComparer;

            public CustomComparer(IComparer<TItem> baseComparer)
            {
                this.baseComparer = baseComparer;
            }

            public override int Compare(KeyValuePair<object, TItem> x, KeyValuePair<object, TItem> y)
            {
                return baseComparer.Compare(x.Value, y.Value);
            }
        }

		/// <summary>
		/// Deactivates the folder and detaches all three handlers under the lock, so no update is
		/// in progress while unsubscribing.
		/// </summary>
		public void Dispose()
		{
			lock (listLock)
			{
				this.folder.Deactivate();
				this.folder.NewItems -= new EventHandler<ItemEventArgs<TItem>>(folder_NewItems);
				this.folder.RemoveItems -= new EventHandler<ItemEventArgs<TItem>>(folder_RemoveItems);
				this.folder.RefreshItems -= new EventHandler<ItemPropertyChangedEventArgs<TItem>>(folder_RefreshItems);
			}
		}
    }
}
