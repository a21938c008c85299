/*
 * Turns item-level repository notifications into folder-level events, so subscribers only see
 * items that match this folder's item query. Activate and Deactivate count activations and
 * subscribe to the repository and synchronizer only while that count is above zero. Each
 * repository event is narrowed by FilterMembers and then raised as NewItems, RemovingItems,
 * RemoveItems or RefreshItems. Paired before/after notifications share state through two stacks:
 * the "before" handler pushes one entry, null when nothing matched, and the "after" handler pops
 * it. A modification is turned into additions and removals by comparing the matches before and
 * after the change. The folder's column configuration, kept in its properties under
 * "columnConfigId", is created lazily and is also duplicated by Copy and deleted by Delete.
 */
using System;
using System.Collections.Generic;
using MailClient.Storage.Data;
using MailClient.Accounts;
using System.Globalization;
using MailClient.UI;
using MailClient.Storage.Synchronization;
using MailClient.Data.QueryObjects;
using System.Threading;

namespace MailClient.Storage.Application
{
  /// <summary>
  /// Encapsulates a folder and its items. To access to folder's methods as well as to items' methods.
  /// </summary>
  public abstract class ItemFolder<TItem, TFolder, TItemCollection, TSpecializationType, TStorageItem> : Folder, IItemFolder<TItem, TFolder, TItemCollection>, IUIColumnFolder
    where TItem : Item<TItem, TFolder, TItemCollection, TSpecializationType, TStorageItem>
    where TFolder : ItemFolder<TItem, TFolder, TItemCollection, TSpecializationType, TStorageItem>
    where TItemCollection : ItemCollection<TItem, TFolder, TItemCollection, TSpecializationType, TStorageItem>
    where TStorageItem : IRepositoryItemWithFolder
  {

    protected IAccount account;    
    /// <summary>
    /// Number of Activate calls not yet matched by Deactivate; repository handlers are attached
    /// only while it is above zero.
    /// </summary>
    protected int activationCount;
    /// <summary>
    /// Holds the matched items between a RemovingItems and its RemovedItems notification; a null
    /// entry is pushed when nothing matched, so pushes and pops stay paired.
    /// </summary>
    protected Stack<ItemEventArgs<TItem>> removedItemsStack = new Stack<ItemEventArgs<TItem>>();

    /// <summary>
    /// Holds the items that matched the query before a modification; RepositoryItemsMoving pushes
    /// an entry and RepositoryItemsMoved pops it.
    /// </summary>
    protected Stack<ItemEventArgs<TItem>> modifiedItemsStack = new Stack<ItemEventArgs<TItem>>();

    internal ItemFolder(IFolder folder, IFolder creatingFolder)
      : base(folder, creatingFolder)
    {
      // Without an account folder, itemSynchronizer stays null, and Synchronize, Activate and
      // Deactivate skip all synchronizer work.
      if (AccountFolder != null)
      {
        ISynchronizableAccount synchronizableAccount = AccountFolder.Account as ISynchronizableAccount;
        // Only accounts that implement ISynchronizableAccount supply a synchronizer for this
        // storage item type.
        this.itemSynchronizer = synchronizableAccount == null ? null : synchronizableAccount.GetItemSynchronizer<TStorageItem>();
      }
    }

    internal ItemFolder(IFolder folder)
      : this(folder, null)
    {
    }

    public abstract TItemCollection Items
    {
      get;
    }

    protected internal abstract TStorageItem CreateStorageObject(TItem item);

    protected internal abstract TItem CreateItemObject(TStorageItem storageItem);

    /// <summary>
    /// Used to generate a new folder containing a virtual list of items, corresponding to the passed query
    /// </summary>
    public abstract TFolder CreateFilteredFolder(Query query);

    public abstract TSpecializationType Type 
    {
      get;
    }

    /// <summary>
    /// Null when the folder's repository is not an IRepository&lt;TStorageItem&gt;; Activate and
    /// Deactivate then do nothing at all.
    /// </summary>
    private IRepository<TStorageItem> ItemRepository
    {
      get { return dataObject.ItemRepository as IRepository<TStorageItem>; }
    }

    internal virtual IItemSynchronizer<TStorageItem> ItemSynchronizer
    {
      get { return itemSynchronizer; }
    }
    protected IItemSynchronizer<TStorageItem> itemSynchronizer;

    /// <summary>
    /// Stores a value for the synchronizer to use; this class only keeps it and hands it back.
    /// </summary>
    object itemSynchronizerContext;

    public object ItemSynchronizerContext
    {
      get { return itemSynchronizerContext; }
      set { itemSynchronizerContext = value; }
    }

    internal virtual void Synchronize()
    {
      // Skipped for a folder not yet stored (Oid 0), a folder without a synchronizer, or a folder
      // flagged as deleted.
      if ((dataObject.Oid != 0UL) && (ItemSynchronizer != null) && ((dataObject.Flags & FolderFlags.Deleted) == 0))
      {
        ItemSynchronizer.Synchronize(this);
      }
    }

    #region Events

    private EventHandler<ItemEventArgs<TItem>> newItems;
    public event EventHandler<ItemEventArgs<TItem>> NewItems
    {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add
      {
        newItems += value;
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove
      {
        newItems -= value;
      }
    }

    private EventHandler<ItemEventArgs<TItem>> removingItems;
    public event EventHandler<ItemEventArgs<TItem>> RemovingItems
    {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add
      {
        removingItems += value;
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove
      {
        removingItems -= value;
      }
    }

    private EventHandler<ItemEventArgs<TItem>> removeItems;
    public event EventHandler<ItemEventArgs<TItem>> RemoveItems
    {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add
      {
        removeItems += value;
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove
      {
        removeItems -= value;
      }
    }

    private EventHandler<ItemPropertyChangedEventArgs<TItem>> refreshItems;
    public event EventHandler<ItemPropertyChangedEventArgs<TItem>> RefreshItems
    {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add
      {
        refreshItems += value;
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove
      {
        refreshItems -= value;
      }
    }



    #endregion

    #region IActivatable Members

    /// <summary>
    /// Listen for item changes
    /// </summary>
    public void Activate()
    {
      lock (instanceLock)
      {
        // The first activation subscribes and later ones only raise the count. For example,
        // Activate, Activate, Deactivate leaves the count at 1 with the handlers still attached.
        // When ItemRepository is null, the count is not touched, because the check short-circuits.
        if ((ItemRepository != null) && (Interlocked.Increment(ref activationCount) == 1))
        {
          ItemRepository.AddedItems += repository_AddedItems;
          ItemRepository.RemovingItems += repository_RemovingItems;
          ItemRepository.RemovedItems += repository_RemovedItems;
          ItemRepository.ModifyingItems += repository_ModifyingItems;
          ItemRepository.ModifiedItems += repository_ModifiedItems;
          if (itemSynchronizer != null)
          {
            itemSynchronizer.Activate(this);
          }
        }
      }
    }

    /// <summary>
    /// Stop listening for item changes.
    /// </summary>
    public void Deactivate()
    {
      lock (instanceLock)
      {
        // Only the call that brings the count back to 0 detaches the handlers. The synchronizer is
        // deactivated first, which is the reverse of the order used in Activate.
        if ((ItemRepository != null) && (Interlocked.Decrement(ref activationCount) == 0))
        {
          if (itemSynchronizer != null)
          {
            itemSynchronizer.Deactivate(this);
          }
          ItemRepository.AddedItems -= repository_AddedItems;
          ItemRepository.RemovedItems -= repository_RemovedItems;
          ItemRepository.RemovingItems -= repository_RemovingItems;
          ItemRepository.ModifiedItems -= repository_ModifiedItems;
          ItemRepository.ModifyingItems -= repository_ModifyingItems;
        }
      }
    }

    /// <summary>
    /// Queries the repository again with the folder's ItemQuery merged with an "id" list of the
    /// incoming Oids, and wraps the results with CreateItemObject. For example, if an event carries
    /// Oids 5, 7 and 9 and only 7 matches, the result holds one item. It returns null, never an
    /// empty list, for a deleted folder or when nothing matches.
    /// </summary>
    protected virtual List<TItem> FilterMembers(IEnumerable<TStorageItem> items)
    {
      List<TItem> filteredItems = new List<TItem>();
      List<string> storageItemsId = new List<string>();

      if ((dataObject.Flags & FolderFlags.Deleted) != 0)
        return null;

      foreach (TStorageItem storageItem in items)
      {
        // The Oids are formatted with the invariant culture so that the ListQuery on "id" does not
        // depend on the current locale.
        storageItemsId.Add(storageItem.Oid.ToString(CultureInfo.InvariantCulture));
      }

      IEnumerable<TStorageItem> results = ItemRepository.Find(Query.Merge(
        dataObject.ItemQuery,
        new Query(new ListQuery("id", storageItemsId))));

      foreach (TStorageItem storageItem in results)
      {
        filteredItems.Add(CreateItemObject(storageItem));
      }

      if (filteredItems.Count > 0)
        return filteredItems;
      else
        return null;
    }

    protected virtual void repository_AddedItems(object sender, ItemEventArgs<TStorageItem> e)
    {
      List<TItem> filteredItems = FilterMembers(e.Items);
      if (filteredItems != null)
      {
        OnNewItems(new ItemEventArgs<TItem>(filteredItems));
      }
    }

    protected virtual void repository_RemovingItems(object sender, ItemEventArgs<TStorageItem> e)
    {
      List<TItem> filteredItems = FilterMembers(e.Items);
      if (filteredItems != null)
      {
        ItemEventArgs<TItem> itemEventArgs = new ItemEventArgs<TItem>(filteredItems);

        // The entry is pushed before the event is raised, so repository_RemovedItems finds it even
        // if a handler fails.
        removedItemsStack.Push(itemEventArgs);

        OnRemovingItems(itemEventArgs);
      }
      else
      {
        // push to stack in any case
        removedItemsStack.Push(null);
      }
    }

    protected virtual void repository_RemovedItems(object sender, ItemEventArgs<TStorageItem> e)
    {
      // Relies on the RemovingItems handler having pushed one entry for this notification. The pop
      // happens even when RemoveItems has no subscribers, so the stack stays balanced.
      ItemEventArgs<TItem> itemEventArgs = removedItemsStack.Pop();
      if ((removeItems != null) && (itemEventArgs != null))
      {
        OnRemoveItems(itemEventArgs);
      }
    }

    void repository_ModifyingItems(object sender, ItemPropertyChangedEventArgs<TStorageItem> e)
    {
      // Captures which items match before the change, so that repository_ModifiedItems can compare
      // them with the matches after the change.
      List<TItem> filteredItems = FilterMembers(e.Items);
      RepositoryItemsMoving(filteredItems);
    }

    /// <summary>
    /// Called when an item from a repository is modified (moved)
    /// </summary>
    protected virtual void repository_ModifiedItems(object sender, ItemPropertyChangedEventArgs<TStorageItem> e)
    {

      List<TItem> filteredItems = FilterMembers(e.Items);

      if (filteredItems != null)
      {
        // Items that match after the change are refreshed with the changed property names.
        OnRefreshItems(new ItemPropertyChangedEventArgs<TItem>(filteredItems, e.PropertyNames));
      }

      RepositoryItemsMoved(filteredItems);
    }

    protected virtual void RepositoryItemsMoving(List<TItem> filteredItems)
    {
      if (filteredItems != null)
      {
        ItemEventArgs<TItem> itemEventArgs = new ItemEventArgs<TItem>(filteredItems);

        modifiedItemsStack.Push(itemEventArgs);
      }
      else
      {
        // push to stack in any case
        modifiedItemsStack.Push(null);
      }
    }
    /// <summary>
    /// Compares the matches from before the change (popped) with those after the change. Contains
    /// uses Item.Equals, which compares Oids, so new wrappers equal the earlier ones. For example,
    /// before {1,2} and after {2,3} raise NewItems {3} and RemoveItems {1}, and item 2 is only
    /// refreshed by the caller. If both sides are null, nothing is raised.
    /// </summary>
    protected void RepositoryItemsMoved(List<TItem> filteredItems)
    {
      ItemEventArgs<TItem> itemEventArgs = modifiedItemsStack.Pop();

      if (filteredItems != null && itemEventArgs != null)
      {
        // additions
        if (newItems != null)
        {
          // The difference is computed only when NewItems has subscribers.
          List<TItem> itemsToAdd = new List<TItem>();
          foreach (TItem item in filteredItems)
          {
            if (!itemEventArgs.Items.Contains(item))
              itemsToAdd.Add(item);
          }
          if (itemsToAdd.Count > 0)
            OnNewItems(new ItemEventArgs<TItem>(itemsToAdd));          
        }

        // removes
        if (removeItems != null)
        {
          List<TItem> itemsToRemove = new List<TItem>();
          foreach (TItem item in itemEventArgs.Items)
          {
            if (!filteredItems.Contains(item))
              itemsToRemove.Add(item);
          }
          if (itemsToRemove.Count > 0)
            OnRemoveItems(new ItemEventArgs<TItem>(itemsToRemove));
        }
      }
      else if (filteredItems != null)
      {
        // Nothing matched before the change, so every item that matches now has moved into this
        // folder.
        OnNewItems(new ItemEventArgs<TItem>(filteredItems));
      }
      else if (itemEventArgs != null)
      {
        // Nothing matches after the change, so every item that matched before has left this
        // folder.
        OnRemoveItems(new ItemEventArgs<TItem>(itemEventArgs.Items));
      }
    }

    #endregion

    /// <summary>
    /// Determine the folder containing the storageItem passed
    /// </summary>
    protected internal virtual TFolder GetItemFolder(TStorageItem storageItem)
    {
      // Derived folders may return a different folder for a storage item; the base class always
      // answers with itself.
      return this as TFolder;
    }
    
    /// <summary>
    /// Creates a filtered folder via CreateFilteredFolder() and a corresponding query. Returns filtered items of a new folder.
    /// </summary>
    public virtual TItemCollection GetFilteredItems(Query query)
    {
      // Builds a new folder for the query and returns that folder's collection; this folder's own
      // Items are not changed.
      TFolder filteredFolder = CreateFilteredFolder(query);

      return filteredFolder.Items;
    }

    /// <summary>
    /// Each On* method raises its event only when there are subscribers and the list is not empty,
    /// so callers may pass empty lists safely.
    /// </summary>
    internal void OnRemoveItems(ItemEventArgs<TItem> e)
    {
      if (removeItems != null && e.Items.Count > 0)
        removeItems(this, e);
    }

    internal void OnRemovingItems(ItemEventArgs<TItem> e)
    {
      if (removingItems != null && e.Items.Count > 0)
        removingItems(this, e);
    }

    internal void OnNewItems(ItemEventArgs<TItem> e)
    {
      if (newItems != null && e.Items.Count > 0)
        newItems(this, e);
    }

    internal void OnRefreshItems(ItemPropertyChangedEventArgs<TItem> e)
    {
      if (refreshItems != null && e.Items.Count > 0)
        refreshItems(this, e);
    }

    public override Folder Copy(Folder destinationFolder)
    {
      Folder newFolder = base.Copy(destinationFolder);

      object uiColumnConfigId;

      TItemCollection items = Items;
      // The cast requires the copy made by base.Copy to be a TFolder; the items are then copied
      // into the new folder.
      items.CopyRange(Items, (TFolder)newFolder);



      // The copy gets its own duplicated column configuration rather than sharing the source's id,
      // and its properties are saved to the folder repository.
      if (dataObject.Properties.TryGetValue("columnConfigId", out uiColumnConfigId))
      {
        newFolder.dataObject.Properties["columnConfigId"] = MailClient.UI.ColumnConfig.CreateDuplicateConfig(this);
        RepositoryFactory.FolderRepository.Modify(new IFolder[] { newFolder.dataObject }, "properties");
      }

      return newFolder;
    }

    public override void Delete()
    {
      // Items are removed and the column configuration is deleted before base.Delete removes the
      // folder itself.
      TItemCollection items = Items;
      items.RemoveRange(Items);
      MailClient.UI.ColumnConfig.DeleteConfiguration(this);
      base.Delete();
    }

    protected override void Invalidate()
    {
      // Once the synchronizer is cleared, later Synchronize, Activate and Deactivate calls skip
      // it.
      itemSynchronizer = null;
      base.Invalidate();
    }

    #region IUIColumnFolder Members

    /// <summary>
    /// Returns the stored configuration id, or for a stored folder creates a default configuration
    /// and saves it. When creatingDataObject exists, the id is also added to that object, and only
    /// that object is sent to the repository. A folder not yet stored (Oid 0) gets 0 and nothing is
    /// recorded.
    /// </summary>
    public virtual long ColumnConfigId
    {
      get
      {
        object value;

        if (dataObject.Properties.TryGetValue("columnConfigId", out value))
          return (long)value;

        if (dataObject.Oid != 0)
        {
          // we want to store the default configuration
          value = MailClient.UI.ColumnConfig.CreateDefaultConfig(this);
          dataObject.Properties.Add("columnConfigId", value);

          if (creatingDataObject != null)
          {
            creatingDataObject.Properties.Add("columnConfigId", value);
            RepositoryFactory.FolderRepository.Modify(new IFolder[] { creatingDataObject }, "properties");
          }
          else
          {
            RepositoryFactory.FolderRepository.Modify(new IFolder[] { dataObject }, "properties");
          }
          return (long)value;
        }
        else
        {
          return 0;
        }
      }
    }
    #endregion    
    /// <summary>
    /// Two folders are equal when their Oids are equal. GetHashCode truncates the Oid to int, so
    /// equal folders still get equal hashes.
    /// </summary>
    public override bool Equals(object obj)
    {
      TFolder other = obj as TFolder;
      if (other != null)
        return other.dataObject.Oid == dataObject.Oid;

      return base.Equals(obj);
    }
    public override int GetHashCode()
    {
      return (int)dataObject.Oid;
    }

    public override string ToString()
    {
      return dataObject.Oid.ToString(CultureInfo.InvariantCulture);
    }
  }
}
