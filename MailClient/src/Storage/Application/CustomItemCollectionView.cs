/*
 * Keeps a sorted, optionally filtered, read-only list view of one folder's items and raises
 * collection-change events as the folder reports new, removed or refreshed items. The constructor
 * loads the folder's items, drops filtered ones, computes a sort key for each and sorts the pairs
 * once. After that, folder events are marshalled through the dispatcher to UpdateAndNotify, which
 * updates the sorted pair list under a lock and groups adjacent changes into range notifications.
 * Dispose unhooks the folder events, and SortKeyList exposes the keys of the same live list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MailClient.Storage.Query;
using System.Collections;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using MailClient.Collections;
using MailClient.Storage.Data;

namespace MailClient.Storage.Application
{
  /// <summary>
  /// TItem must have a parameterless constructor because the indexer returns a fresh TItem for an
  /// index at or past Count.
  /// </summary>
  public class CustomItemCollectionView<TItem, TStorageItem> : IItemCollectionView<TItem>, IBindableList<TItem>
    where TItem : Item<TItem, TStorageItem>, new()
    where TStorageItem : IRepositoryItemWithFolder, IRepositoryItemWithAccount, Data.ISynchronizableRepositoryItem
  {
    Folder folder;
    IItemCollection<TItem> items;
    IUIDispatcher dispatcher;    
    
    /// <summary>
    /// Either these fields or sortCallback supply the sort key, and KeyComparer reads one key slot
    /// per field.
    /// </summary>
    private SortField[] sortFields;
    /// <summary>
    /// Sorted in the constructor so folder_RefreshItems can find changed property names with
    /// BinarySearch.
    /// </summary>
    private readonly List<string> sortProperties;

    private SortKeyCallback<TItem> sortCallback;
    private FilterCallback<TItem> filterCallback;

    /// <summary>
    /// Built once from sortFields, so the field order and directions are fixed for the lifetime of
    /// the view.
    /// </summary>
    private IComparer<KeyValuePair<SortKey, TItem>> comparer;
    
    /// <summary>
    /// Guards sortedIds for the constructor, UpdateAndNotify, the indexer, enumeration and Dispose;
    /// the CollectionChanged accessors use a separate per-instance lock.
    /// </summary>
    private object listLock = new object();
    private EventHandler<NotifyCollectionChangedEventArgs<TItem>> collectionChanged;
    /// <summary>
    /// Pairs of precomputed sort key and item, kept in comparer order so lookups and insert
    /// positions can use BinarySearch.
    /// </summary>
    private List<KeyValuePair<SortKey, TItem>> sortedIds;
    
    #region Generic SortKey creator

    /// <summary>
    /// A sortCallback yields a single-slot key; otherwise there is one slot per sort field, read
    /// from the item in field order.
    /// </summary>
    private SortKey CreateSortKey(TItem item)
    {
        if (this.sortCallback != null)
            return new SortKey(0, new IComparable[] { this.sortCallback(item) });

      IComparable[] objectKeys;
      
      objectKeys = new IComparable[this.sortFields.Length];

      for (int i = 0; i < this.sortFields.Length; i++)
        objectKeys[i] = item.GetKeyFromObject(this.sortFields[i]);

      return new SortKey(0, objectKeys);
    }

    #endregion

    private KeyValuePair<SortKey, TItem> CreateItemPair(TItem item)
    {
      return new KeyValuePair<SortKey, TItem>(CreateSortKey(item), item);
    }
  
    /// <summary>
    /// Orders pairs by their precomputed key slots, one slot per sort field, and falls back to the
    /// items' own CompareTo when every slot ties.
    /// </summary>
    class KeyComparer : Comparer<KeyValuePair<SortKey, TItem>>
    {
      SortField[] sortFields;
      
      public KeyComparer(params SortField[] sortFields)
      {
        this.sortFields = sortFields;
      }

      /// <summary>
      /// The first slot that differs decides the result, and Descending only negates it. For
      /// example, with fields (A ascending, B descending) and keys (1, 5) against (1, 7), slot A
      /// ties and slot B gives -1, so the result is 1.
      /// </summary>
      public override int Compare(KeyValuePair<SortKey, TItem> x, KeyValuePair<SortKey, TItem> y)
      {
        int result = 0;

        for (int index = 0; index < sortFields.Length; index++)
        {
          var field = sortFields[index];
          
          result = 0;

          // An optional per-field LocalizationCallback maps the stored key before comparison, so
          // the displayed order can differ from the raw value order.
          var xKey = field.LocalizationCallback != null ? field.LocalizationCallback(x.Key.Keys[index]) : x.Key.Keys[index];
          var yKey = field.LocalizationCallback != null ? field.LocalizationCallback(y.Key.Keys[index]) : y.Key.Keys[index];
          
          // String keys compare case-insensitively, so "abc" and "ABC" tie on this slot and the
          // next slot decides.
          if (xKey is string) 
            result = string.Compare(xKey as string, yKey as string, true);
          else
            result = ((IComparable)xKey).CompareTo(y.Key.Keys[index]);

          if (result != 0)
          {
            if (field.Sort != SortField.SortOrder.Descending)
              return result;
            else
              return -result;
          }
        }
   
        //Last resort, compare the items themselves
        return x.Value.CompareTo(y.Value);
      }
    }

    #region Constructors/Destructor

    /// <summary>
    /// The sort key comes entirely from sortCallback; a single unnamed SortField only supplies the
    /// direction for that one key slot.
    /// </summary>
    internal CustomItemCollectionView(Folder folder, IUIDispatcher dispatcher, FilterCallback<TItem> filterCallback, SortKeyCallback<TItem> sortCallback, SortField.SortOrder sortOrder)
      : this(folder, dispatcher, new SortField[] { new SortField(string.Empty, sortOrder) }, sortCallback, filterCallback)
    {
    }

    internal CustomItemCollectionView(Folder folder, IUIDispatcher dispatcher, FilterCallback<TItem> filterCallback, SortField[] sortFields)
		  : this(folder, dispatcher, sortFields, null, filterCallback)
    {
    }

    /// <summary>
    /// Chains to the callback-and-filter overload with no filter, so every folder item appears in
    /// the view.
    /// </summary>
    internal CustomItemCollectionView(Folder folder, IUIDispatcher dispatcher, SortKeyCallback<TItem> sortCallback, SortField.SortOrder sortOrder)
		  : this(folder, dispatcher, null, sortCallback, sortOrder)
    {
    }

    internal CustomItemCollectionView(Folder folder, IUIDispatcher dispatcher, SortField[] sortFields)
		  : this(folder, dispatcher, sortFields, null, null)
    {
    }

    /// <summary>
    /// Every public constructor ends here; the comparer and the sorted property list depend on
    /// sortFields, so both are built before any items are loaded.
    /// </summary>
    CustomItemCollectionView(Folder folder, IUIDispatcher dispatcher, SortField[] sortFields, SortKeyCallback<TItem> sortCallback, FilterCallback<TItem> filterCallback)
    {
      this.folder = folder;
      this.dispatcher = dispatcher;
      this.sortFields = sortFields;      
      this.sortCallback = sortCallback;
      this.filterCallback = filterCallback;
      this.comparer = new KeyComparer(this.sortFields);

      this.sortProperties = new List<string>();
      foreach (var field in this.sortFields)
        sortProperties.AddRange(field.Fields);
      this.sortProperties.Sort();

      // Loading runs under listLock because folder events subscribed below may already call
      // UpdateAndNotify on another thread.
      lock (listLock)
      {
        // A ghost folder gets an empty list and no subscriptions, so items stays null and Dispose
        // has nothing to unhook.
        if (!folder.IsGhost)
        {
          items = this.folder.GetItems<TItem>();
          items.NewItems += folder_NewItems;
          items.RemoveItems += folder_RemoveItems;
          items.RefreshItems += folder_RefreshItems;
          // Handlers are attached before Activate and before the initial enumeration, so updates
          // raised during loading are still handled.
          items.Activate();

          sortedIds = new List<KeyValuePair<SortKey,TItem>>();
          foreach (TItem item in items)
          {
            if (!IsFilteredItem(item))
              sortedIds.Add(CreateItemPair(item));
          }

          // One full sort after loading is cheaper than a binary insert per item; later changes
          // keep the order incrementally.
          sortedIds.Sort(comparer);
        }
        else
          sortedIds = new List<KeyValuePair<SortKey, TItem>>();
      }
    }
    
    /// <summary>
    /// Recomputes every key from the current item values and re-sorts everything, then raises a
    /// single Reset, so listeners must reread the whole view rather than track indices.
    /// </summary>
    public void Resort()
    {
      for (int i = 0; i < this.sortedIds.Count; i++)
        this.sortedIds[i] = CreateItemPair(this.sortedIds[i].Value);

      this.sortedIds.Sort(this.comparer);

      if (this.collectionChanged != null)
        this.collectionChanged(this, new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Reset));
    }
    #endregion

    #region Private Routines
    public IEnumerable<ulong> ObjectIds
    {
      get { throw new NotSupportedException(); }
    }

    /// <summary>
    /// Wraps the live sortedIds list rather than a copy, so the keys reflect later updates.
    /// </summary>
    public IList<SortKey> SortKeys
    {
      get { return new SortKeyList(sortedIds); }
    }

    /// <summary>
    /// Returns true for items to hide; without a filter callback nothing is hidden.
    /// </summary>
    public bool IsFilteredItem(TItem item)
    {
      return filterCallback != null && filterCallback(item);
    }
      
    #region Change routines
    delegate void UpdateAndNotifyDelegate(NotifyCollectionChangedEventArgs<TItem> changeEvent);
    
    /// <summary>
    /// Applies one change to sortedIds and raises range-grouped events. Replace keeps positions,
    /// Move re-sorts single items, and Add/Remove insert or delete. Items whose filter state
    /// changed are gathered and handled by recursive Add or Remove calls at the end.
    /// </summary>
    void UpdateAndNotify(NotifyCollectionChangedEventArgs<TItem> changeEvent)
    {
      int startInsertIndex;
      List<TItem> addedItems, deletedItems;
      int index;
      List<TItem> pendingChangeItems;
      int startRemoveIndex;
      int startUpdateIndex;

      lock (listLock)
      {
        addedItems = new List<TItem>();
        deletedItems = new List<TItem>();

        // Replace is used when no sort-relevant property changed, so the item keeps its position
        // and only listeners are notified.
        if (changeEvent.Action == NotifyCollectionChangedAction.Replace)
        {
          startInsertIndex = -1;
          pendingChangeItems = new List<TItem>();
          foreach (TItem item in changeEvent.OldItems)
          {
            //Find active view if it exists
            index = sortedIds.BinarySearch(CreateItemPair(item), comparer);

            //If not found, try to find it another way
            if (index < 0)
              index = sortedIds.FindIndex(i => i.Value.Equals(item));

            //Item filtered away
            if (index < 0)
            {
              // The item was not shown but now passes the filter, so it is queued for the Add pass
              // at the end.
              if (!IsFilteredItem(item))
                addedItems.Add(item);              
            }
            else
            {
              // The item stays in the list for the Replace event and is then removed by the Remove
              // pass at the end.
              if (IsFilteredItem(item))
                deletedItems.Add(item);

              //Item has changed, collect it for notification
              if (collectionChanged != null)
              {
                //If valid start index
                if (startInsertIndex != -1)
                {
                  //If not inside the current range or at the start/end of it, notify, otherwise it will be added to the range
                  if (index < startInsertIndex || index > startInsertIndex + pendingChangeItems.Count)
                  {
                    // Runs are contiguous: an item at an index inside or just next to the current
                    // run extends it; anything else flushes the run. For example, indices 4, 5 and
                    // 9 give one event for 4–5 and another for 9.
                    collectionChanged(this, new NotifyCollectionChangedEventArgs<TItem>(changeEvent.Action, pendingChangeItems, pendingChangeItems, startInsertIndex));
                    pendingChangeItems.Clear();
                    startInsertIndex = -1;
                  }
                }

                //No current initialized start index, set it
                if (startInsertIndex == -1)
                  startInsertIndex = index;

                //Insert at correct relative position
                pendingChangeItems.Insert(index-startInsertIndex, item);
              }
            }
          }

          //Notify about changed items
          if (collectionChanged != null)
              collectionChanged(this, new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Replace, pendingChangeItems, pendingChangeItems, startInsertIndex));
        }
        else if (changeEvent.Action == NotifyCollectionChangedAction.Move)
        {
          // Move is used when a sort-relevant property changed, so the stored key is stale and a
          // linear search by item equality is needed instead of BinarySearch.
          foreach (TItem item in changeEvent.OldItems)
          {
            //Find the item
            index = sortedIds.FindIndex(i => i.Value.Equals(item));

            //Not found
            if (index == -1)
            {
              if (!IsFilteredItem(item))
                addedItems.Add(item);
            }
            else
            {
              // A newly filtered item is still moved here and is removed afterwards by the Remove
              // pass.
              if (IsFilteredItem(item))
                deletedItems.Add(item);

              //Move the element in the array only

              sortedIds.RemoveAt(index);

              // The key is rebuilt from the item's current values so the item lands at its new
              // sorted position.
              var comparePair = CreateItemPair(item);
              
              var idx = sortedIds.BinarySearch(comparePair, comparer);
              // The item was just removed, so BinarySearch normally returns a negative value and
              // its complement is the insertion point.
              sortedIds.Insert(~idx, comparePair);

              if (collectionChanged != null)
                  collectionChanged(this,
                      new NotifyCollectionChangedEventArgs<TItem>(changeEvent.Action, item, ~idx, index));
            }
          }
        }
        else
        {
          // The Remove path handles both direct removals and the deletedItems gathered by the
          // Replace and Move passes.
          if (changeEvent.OldItems != null)
          {
            startRemoveIndex = -1;
            pendingChangeItems = new List<TItem>();
            foreach (TItem item in changeEvent.OldItems)
            {
              //Find active view if it exists
              index = sortedIds.BinarySearch(CreateItemPair(item), comparer);

              //If not found, try to find it another way
              if (index < 0)
                index = sortedIds.FindIndex(i => i.Value.Equals(item));

              //Found
              if (index >= 0)
              {
                // Removing at once shifts later entries down, which is why run tracking compares
                // against the post-removal index.
                sortedIds.RemoveAt(index);

                // Because each removal shifts the list, the next item in a run appears at
                // startRemoveIndex, and the item just before a run appears at startRemoveIndex -
                // 1. For example, removing original indices 5, 6 and then 4 yields 5, 5 and 4,
                // which gives one event starting at 4.
                if (collectionChanged != null)
                {
                  //If we have a start index that is not the same as the current index or one index above it
                  if (startRemoveIndex != -1 && startRemoveIndex != index + 1 && startRemoveIndex != index)
                  {
                    //Notify about removal
                    collectionChanged(this, new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Remove, pendingChangeItems, startRemoveIndex));
                    pendingChangeItems.Clear();
                    startRemoveIndex = -1;
                  }

                  //If this is the first item or the same index then
                  if (startRemoveIndex == index || startRemoveIndex == -1)
                  {
                    //Register item
                    pendingChangeItems.Add(item);

                    //Set default start index
                    if (startRemoveIndex == -1)
                      startRemoveIndex = index;
                  }
                  else
                  {
                    //Saving an item at the beginning of the list, adjust start index
                    pendingChangeItems.Insert(0, item);
                    // The item sits directly before the run, so it goes to the front and the run
                    // start moves back by one.
                    startRemoveIndex--;
                  }
                }
              }
            }

            //Notify about items removed
            if (collectionChanged != null)
              collectionChanged(this, new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Remove, pendingChangeItems, startRemoveIndex));
          }

          // The Add path serves direct additions and the addedItems gathered by the Replace and
          // Move passes.
          if (changeEvent.NewItems != null)
          {
            startUpdateIndex = -1;
            pendingChangeItems = new List<TItem>();
            foreach (TItem item in changeEvent.NewItems)
            {
              if (!IsFilteredItem(item))
              {
                KeyValuePair<SortKey, TItem> itemPair;
                
                // A non-negative BinarySearch result means an equal pair is already present; its
                // complement is then negative, so the item is skipped rather than inserted twice.
                itemPair = CreateItemPair(item);
                //Find the index the item should be inserted at
                index = ~sortedIds.BinarySearch(itemPair, comparer);

                //If not already present
                if (index >= 0)
                {
                  //Item is new so add it
                  sortedIds.Insert(index, itemPair);

                  // Grouping follows the same contiguous-run rule as Replace, using insertion
                  // indices.
                  if (collectionChanged != null)
                  {
                    //If valid start index
                    if (startUpdateIndex != -1)
                    {
                      //If not inside the current range or at the start/end of it, notify, otherwise it will be added to the range
                      if (index < startUpdateIndex || index > startUpdateIndex + pendingChangeItems.Count)
                      {
                        collectionChanged(this, new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Add, pendingChangeItems, startUpdateIndex));
                        pendingChangeItems.Clear();
                        startUpdateIndex = -1;
                      }
                    }

                    //No current initialized start index, set it
                    if (startUpdateIndex == -1)
                      startUpdateIndex = index;

                    //Insert at correct relative position
                    pendingChangeItems.Insert(index - startUpdateIndex, item);
                  }
                }
              }
            }

            //Notify about new items inserted
            if (collectionChanged != null)
                collectionChanged(this, new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Add, pendingChangeItems, startUpdateIndex));
          }
        }

        //Notify
        if (addedItems.Count > 0)
          UpdateAndNotify(new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Add, addedItems));
        // These recursive calls re-enter listLock on the same thread, which C# lock allows. Added
        // items are processed before deleted items.
        if (deletedItems.Count > 0)
          UpdateAndNotify(new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Remove, deletedItems));      
      }
    }
    #endregion

    #region Events
    /// <summary>
    /// When the dispatcher exists and the caller is not on its thread, the update is queued to the
    /// dispatcher; otherwise it runs on the calling thread.
    /// </summary>
    void folder_NewItems(object sender, MailClient.Storage.ItemEventArgs<TItem> e)
    {
      var changeEvent = new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Add, e.Items);
      if (dispatcher != null && !dispatcher.CheckAccess())
        dispatcher.Dispatch(new UpdateAndNotifyDelegate(UpdateAndNotify), changeEvent);
      else
        UpdateAndNotify(changeEvent);
    }

    void folder_RemoveItems(object sender, MailClient.Storage.ItemEventArgs<TItem> e)
    {
      var changeEvent = new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Remove, e.Items);
      if (dispatcher != null && !dispatcher.CheckAccess())
        dispatcher.Dispatch(new UpdateAndNotifyDelegate(UpdateAndNotify), changeEvent);
      else
        UpdateAndNotify(changeEvent);
    }

    /// <summary>
    /// Decides whether a property refresh needs re-sorting (Move) or only a change notice
    /// (Replace).
    /// </summary>
    void folder_RefreshItems(object sender, ItemPropertyChangedEventArgs<TItem> e)
    {
      NotifyCollectionChangedEventArgs<TItem> changeEvent;
      bool containsSortableField = false;
      
      // With a sortCallback, the properties the key depends on are not known, so every refresh is
      // treated as sort-relevant.
      if (this.sortCallback == null)
      {
        foreach (var name in e.PropertyNames)
        {
          if (this.sortProperties.BinarySearch(name) >= 0)
          {
            containsSortableField = true;
            break;
          }
        }
      }
      else
        containsSortableField = true;

      //If it contains sortable fields, the items have to be moved
      if (containsSortableField)
        changeEvent = new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Move, e.Items, e.Items);
      else
        //else just notify about change          
        changeEvent = new NotifyCollectionChangedEventArgs<TItem>(NotifyCollectionChangedAction.Replace, e.Items, e.Items);

      //Notify about the change
      if (dispatcher != null && !dispatcher.CheckAccess())
        dispatcher.Dispatch(new UpdateAndNotifyDelegate(UpdateAndNotify), changeEvent);
      else
        UpdateAndNotify(changeEvent);
    }
    #endregion

    #endregion

    #region IList<TItem> & ICollection<TItem> Members

    /// <summary>
    /// Searches with a key built from the item's current values; an item whose sort properties
    /// changed since insertion may not be found.
    /// </summary>
    public int IndexOf(TItem item)
    {
      int index = this.sortedIds.BinarySearch(CreateItemPair(item), this.comparer);

      if (index >= 0)
        return index;
      return -1;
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
    /// Indexing at or past Count returns a new default item instead of throwing; a negative index
    /// still throws from the underlying list.
    /// </summary>
    public TItem this[int index]
    {
      get
      {
        lock (listLock)
        {
          if (index >= sortedIds.Count)
            return new TItem();

          return sortedIds[index].Value;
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
      return IndexOf(item) >= 0;
    }

    /// <summary>
    /// Copies through the snapshot enumerator, so the array must have room for Count items from
    /// arrayIndex.
    /// </summary>
    public void CopyTo(TItem[] array, int arrayIndex)
    {
      foreach (var item in this)
        array[arrayIndex++] = item;
    }

    public int Count
    {
      get { return this.sortedIds.Count; }
    }

    public bool IsReadOnly
    {
      get { return true; }
    }

    public bool Remove(TItem item)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// The snapshot is taken under the lock on the first MoveNext, so later changes do not disturb
    /// an enumeration already in progress.
    /// </summary>
    public IEnumerator<TItem> GetEnumerator()
    {
      KeyValuePair<SortKey, TItem>[] pairs;

      lock (listLock)
        pairs = sortedIds.ToArray();

      foreach (var pair in pairs)
        yield return pair.Value;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    public event EventHandler<NotifyCollectionChangedEventArgs<TItem>> CollectionChanged
    {
      // Synchronized locks the instance for add and remove, so handler changes from several
      // threads do not lose subscriptions.
      [MethodImpl(MethodImplOptions.Synchronized)]
      add
      {
        collectionChanged += value;
      }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove
      {
        collectionChanged -= value;
      }
    }

    #endregion

    #region IDisposable Members

    /// <summary>
    /// Unhooks the folder events under listLock, so no update can be mid-way while handlers are
    /// detached; the list contents are left as they are.
    /// </summary>
    public void Dispose()
    {
      lock (listLock)
      {
        if (items != null)
        {
          items.Deactivate();
          items.NewItems -= folder_NewItems;
          items.RemoveItems -= folder_RemoveItems;
          items.RefreshItems -= folder_RefreshItems;
        }
      }
    }
    #endregion

    #region Sort key collection provider

    /// <summary>
    /// A read-only view over the shared pair list that exposes only the sort keys, in the same
    /// order as the items.
    /// </summary>
    class SortKeyList : IList<SortKey>
    {
      private List<KeyValuePair<SortKey, TItem>> sortedIds;

      public SortKeyList(List<KeyValuePair<SortKey, TItem>> sortedIds)
      {
        this.sortedIds = sortedIds;
      }

      #region IList<SortKey> Members

      /// <summary>
      /// A linear match on key length and on each slot's CompareTo, with no localization or case
      /// folding, so it can disagree with KeyComparer on string keys.
      /// </summary>
      public int IndexOf(SortKey key)
      {
        return this.sortedIds.FindIndex(item =>
        {
          if (item.Key.Keys.Length != key.Keys.Length)
            return false;

          for (int i = 0; i < key.Keys.Length; i++)
            if (item.Key.Keys[i].CompareTo(key.Keys[i]) != 0)
              return false;

          return true;
        });
      }

      public void Insert(int index, SortKey item)
      {
        throw new NotSupportedException();
      }

      public void RemoveAt(int index)
      {
        throw new NotSupportedException();
      }

      public SortKey this[int index]
      {
        get
        {
          return this.sortedIds[index].Key;
        }
        set
        {
          throw new NotSupportedException();
        }
      }

      #endregion

      #region ICollection<SortKey> Members

      public void Add(SortKey item)
      {
        throw new NotSupportedException();
      }

      public void Clear()
      {
        throw new NotSupportedException();
      }

      public bool Contains(SortKey item)
      {
        return this.IndexOf(item) >= 0;
      }

      /// <summary>
      /// Reads the live list without listLock, so the destination needs room for Count keys from
      /// arrayIndex.
      /// </summary>
      public void CopyTo(SortKey[] array, int arrayIndex)
      {
        foreach (var pair in this.sortedIds)
          array[arrayIndex++] = pair.Key;
      }

      public int Count
      {
        get { return this.sortedIds.Count; }
      }

      public bool IsReadOnly
      {
        get { return true; }
      }

      public bool Remove(SortKey item)
      {
        throw new NotSupportedException();
      }

      #endregion

      #region IEnumerable<SortKey> Members

      public IEnumerator<SortKey> GetEnumerator()
      {
        foreach (var pair in this.sortedIds)
          yield return pair.Key;
      }

      #endregion

      #region IEnumerable Members

      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
      {
        return this.GetEnumerator();
      }

      #endregion
    }
    #endregion
  }
}
