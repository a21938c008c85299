using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using MailClient.Accounts;
using MailClient.Collections;
using MailClient.Data.Database;
using MailClient.Data.QueryObjects;
using MailClient.Data.Sql;
using MailClient.Mail;
using MailClient.Settings.Data;
using MailClient.Storage.Core;
using MailClient.Storage.Data;
using MailClient.Storage.Synchronization;

namespace MailClient.Storage.Application
{
    /// <summary>
    /// Represents a collection of <see cref="Item{TItem, TFolder, TItemCollection, TSpecializationType, TStorageItem}"/> objects.
    /// </summary>
    /// <typeparam name="TItem">The type of <see cref="Item{TItem, TFolder, TItemCollection, TSpecializationType, TStorageItem}"/> objects stored by this collection.</typeparam>
    /// <typeparam name="TFolder">The type of <see cref="ItemFolder{TItem, TFolder, TItemCollection, TSpecializationType, TStorageItem}"/> object the <typeparamref name="TItem"/> stores.</typeparam>
    /// <typeparam name="TItemCollection">The type of the <see cref="ItemCollection{TItem, TFolder, TItemCollection, TSpecializationType, TStorageItem}"/> that inherits from this class.</typeparam>
    /// <typeparam name="TSpecializationType">The specialization type of the <typeparamref name="TItem"/> object.</typeparam>
    /// <typeparam name="TStorageItem">The type of the underlying storage object for the <typeparamref name="TItem"/> object.</typeparam>
    public abstract class ItemCollection<TItem, TFolder, TItemCollection, TSpecializationType, TStorageItem> : IItemCollection<TItem, TFolder, TItemCollection>
        where TItem : Item<TItem, TFolder, TItemCollection, TSpecializationType, TStorageItem>
        where TFolder : ItemFolder<TItem, TFolder, TItemCollection, TSpecializationType, TStorageItem>
        where TItemCollection : ItemCollection<TItem, TFolder, TItemCollection, TSpecializationType, TStorageItem>
        where TStorageItem : IRepositoryItemWithFolder
    {
        /// <summary>
        /// The folder that owns this collection.
        /// </summary>
        protected TFolder folder;

        /// <summary>
        /// The underlying storage object for this collection.
        /// </summary>
        protected IRepository<TStorageItem> dataObject
        {
            get
            {
                // The as cast gives null when the folder's repository is not an
                // IRepository<TStorageItem>. Every member here treats that null as a deleted
                // folder.
                return folder.dataObject.ItemRepository as IRepository<TStorageItem>;
            }
        }

        /// <summary>
        /// Gets whether this collection is read only and doesn't support modifications.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the number of items in this collection.
        /// </summary>
        public virtual int Count
        {
            get
            {
                // A deleted folder counts as empty instead of throwing.
                if (dataObject == null)
                    return 0;

                // Synchronizes before counting, so the count is taken after whatever Synchronize
                // stores.
                folder.Synchronize();

                return (int)dataObject.GetCount(folder.dataObject.ItemQuery);
            }
        }

        /// <summary>
        /// Every member dereferences folder, so it must not be null.
        /// </summary>
        internal ItemCollection(TFolder folder)
        {
            this.folder = folder;
        }

        /// <summary>
        /// Adds the specified item into this collection.<br/>
        /// Note that the item must not be already added to another collection. This method throws an exception if it is.<br/>
        /// This method also throws an exception if the underlying storage folder of this collection is deleted.
        /// </summary>
        public void Add(TItem item)
        {
            // Locks on the owning folder's lock, not on this collection, so all changes to one
            // folder are serialized.
            lock (folder.instanceLock)
            {
                if (dataObject == null)
                    throw new MailExceptions.OperationException(Resources.Storage.Application_base.FolderHasBeenDeleted);

                // The item is stored first. The storage object that comes back is then attached to
                // it, and its folder is taken from that object, so it can differ from this folder.
                IEnumerable<TStorageItem> addedItems = dataObject.Add(new[] { folder.CreateStorageObject(item) });
                // Add gets one object. Each returned object is attached to the same item in turn.
                foreach (TStorageItem obj in addedItems)
                {
                    item.dataObject = obj;
                    item.folder = folder.GetItemFolder(obj);
                    // The synchronizer is told only after storage accepted the item.
                    if (item.folder.ItemSynchronizer != null)
                        item.folder.ItemSynchronizer.Add(item.Folder, new[] { item.dataObject });
                }
            }
        }

        /// <summary>
        /// Adds the specified items into this collection.<br/>
        /// Note that the item must not be already added to another collection. This method throws an exception if it is.<br/>
        /// This method also throws an exception if the underlying storage folder of this collection is deleted.
        /// </summary>
        public void AddRange(IEnumerable<TItem> items)
        {
            lock (folder.instanceLock)
            {
                if (dataObject == null)
                    throw new MailExceptions.OperationException(Resources.Storage.Application_base.FolderHasBeenDeleted2);

                List<TStorageItem> itemList = new List<TStorageItem>();

                // items is enumerated here and twice more below. It must give the same items in
                // the same order each time, or storage objects are attached to the wrong items.
                foreach (TItem item in items)
                    itemList.Add(folder.CreateStorageObject(item));

                IEnumerable<TStorageItem> addedItems = dataObject.Add(itemList);

                // Due to the caching mechanism that is used in SqlQuery, we can be 100%
                // sure that the collection returned by the Add function above
                // points to the same list, as long as the Add does NOT specify
                // 'duplicateStorageEndpoint == true' (which will not create a duplicate list in the cache).

                using (IEnumerator<TItem> enumerator = items.GetEnumerator())
                foreach (TStorageItem obj in addedItems)
                {
                    // Pairs the n-th stored object with the n-th input item. This assumes Add
                    // returns one object per input, in input order.
                    enumerator.MoveNext();
                    enumerator.Current.dataObject = obj;
                    enumerator.Current.folder = folder.GetItemFolder(obj);
                }

                // Only the first item whose folder has a synchronizer triggers a notification, and
                // it covers every added object. With three items added, Add is called once with
                // three objects.
                foreach (TItem item in items)
                    if (item.folder.ItemSynchronizer != null)
                    {
                        item.folder.ItemSynchronizer.Add(item.Folder, addedItems);
                        break;
                    }
            }
        }

        /// <summary>
        /// Removes the specified item from this collection.<br/>
        /// Note that the underlying folder of the removed item does not necessarily have to
        /// be this folder. This method also throws an exception if the underlying storage folder of this collection is deleted.
        /// </summary>
        /// <return>Returns whether the item has been removed.</return>
        public virtual bool Remove(TItem item)
        {
            lock (folder.instanceLock)
            {
                // An item from another folder is left alone and the result is false.
                if (item.Folder != folder)
                    return false;

                // When the synchronizer reports RemovePending, the local record is not removed
                // here, and the call still returns true.
                if (folder.ItemSynchronizer != null)
                    if (folder.ItemSynchronizer.Remove(item.Folder, new[] { item.dataObject }) == RemoveResult.RemovePending)
                        return true;

                dataObject.Remove(new[] { item.dataObject });
                return true;
            }
        }

        /// <summary>
        /// Removes the specified items from this collection.<br/>
        /// Note that the underlying folder of the removed items does not necessarily have to
        /// be this folder. This method also throws an exception if the underlying storage folder of this collection is deleted.
        /// </summary>
        /// <return>Returns whether the items have been removed.</return>
        public virtual bool RemoveRange(IEnumerable<TItem> items)
        {
            lock (folder.instanceLock)
            {
                if (dataObject == null)
                    throw new MailExceptions.OperationException(Resources.Storage.Application_base.FolderHasBeenDeleted3);

                // IEnumerable can only be traversed once.
                // However, we may need to iterate over the collection
                // two or more times; hence we first write the items
                // into a list, then use the list instead.

                // Do not use ItemList<T> for collecting items, must be multidirectional
                // and contain no duplicates (and old items have all been discarded already at this point);
                // hence the simple list is best suited.

                Dictionary<TFolder, List<TStorageItem>> itemFolderList = new Dictionary<TFolder, List<TStorageItem>>();

                // Groups storage objects by each item's own folder. Items in folders A, A, B give
                // two groups: A with two objects and B with one.
                foreach (TItem item in items)
                {
                    List<TStorageItem> folderItems = null;
                    if (!itemFolderList.ContainsKey(item.Folder))
                    {
                        itemFolderList[item.Folder] = folderItems = new List<TStorageItem>();
                    }
                    else
                    {
                        folderItems = itemFolderList[item.Folder];
                    }

                    folderItems.Add(item.dataObject);
                }

                foreach (KeyValuePair<TFolder, List<TStorageItem>> item in itemFolderList)
                {
                    // Each folder's synchronizer gets one Remove call for its group. Groups it
                    // reports as pending are skipped.
                    if (item.Key.ItemSynchronizer != null)
                        if (item.Key.ItemSynchronizer.Remove(item.Key, item.Value) == RemoveResult.RemovePending)
                            continue;

                    dataObject.Remove(item.Value);
                }

                // Always true, even for empty input or pending removals.
                return true;
            }
        }

        /// <summary>
        /// Copies the specified item from this collection to the specified destination folder.
        /// Note that the item must not be added in another collection. This method throws an exception if it is.<br/>
        /// This method also throws an exception if the underlying storage folder of this collection is deleted, or if
        /// the destination folder or the underlying storage folder of this collection is deleted.
        /// </summary>
        public void Copy(TItem item, TFolder destinationFolder)
        {
            CopyRange(new[] { item }, destinationFolder);
        }

        /// <summary>
        /// Copies the specified items from this collection to the specified destination folder.<br/>
        /// Note that the item must not be added in another collection. This method throws an exception if it is.<br/>
        /// This method also throws an exception if the underlying storage folder of this collection is deleted, or if
        /// the destination folder or the underlying storage folder of this collection is deleted.
        /// </summary>
        public virtual void CopyRange(IEnumerable<TItem> items, TFolder destinationFolder)
        {
            if (dataObject == null)
                throw new MailExceptions.OperationException(Resources.Storage.Application_base.FolderHasBeenDeleted4);

            // The destination is checked through its Deleted flag, because its repository is never
            // read here.
            if ((destinationFolder.dataObject.Flags & FolderFlags.Deleted) != 0)
                throw new MailExceptions.OperationException(Resources.Storage.Application_base.DestinationFolderHasBeen);

            // IEnumerable can only be traversed once.
            // However, we may need to iterate over the collection
            // two or more times; hence we first write the items
            // into a list, then use the list instead.

            // Do not use ItemList<T> for collecting items, must be multidirectional
            // and contain no duplicates (and old items have all been discarded already at this point);
            // hence the simple list is best suited.

            Dictionary<TFolder, List<TStorageItem>> itemFolderList = new Dictionary<TFolder, List<TStorageItem>>();

            foreach (TItem item in items)
            {
                List<TStorageItem> folderItems = null;

                if (!itemFolderList.ContainsKey(item.Folder))
                {
                    itemFolderList[item.Folder] = folderItems = new List<TStorageItem>();
                }
                else
                {
                    folderItems = itemFolderList[item.Folder];
                }

                folderItems.Add(item.dataObject);
            }

            // Prefetching runs only for source groups in a different account folder from the
            // destination. Copies within one account skip it.
            foreach (KeyValuePair<TFolder, List<TStorageItem>> item in itemFolderList)
            {
                if (item.Key.ItemSynchronizer != null)
                {
                    if (destinationFolder.AccountFolder != item.Key.AccountFolder)
                    {
                        item.Key.ItemSynchronizer.PrefetchItems(item.Key, item.Value);
                    }
                }
            }

            // Perform copy

            List<TItem> result = new List<TItem>();
            foreach (KeyValuePair<TFolder, List<TStorageItem>> element in itemFolderList)
            {
                List<RepositoryItemPair<TStorageItem>> list = new List<RepositoryItemPair<TStorageItem>>();
                foreach (TStorageItem item in element.Value)
                {
                    // The pair keeps the new object together with its original, so the
                    // synchronizer can relate the two.
                    var newItem = (TStorageItem)item.Copy();

                    list.Add(new RepositoryItemPair<TStorageItem>(newItem, item));
                    // The item objects are built from the copies now and stored in one call at the
                    // end.
                    result.Add(destinationFolder.CreateItemObject(newItem));
                }

                if (destinationFolder.AccountFolder != element.Key.AccountFolder)
                {
                    // TStorageItem is not constrained to IRepositoryItemWithAccount, so this is
                    // checked at run time.
                    if (typeof(IRepositoryItemWithAccount).IsAssignableFrom(typeof(TStorageItem)))
                    {
                        // A destination account folder without an Account takes the fallback mail
                        // account's configuration id.
                        string key = (destinationFolder.AccountFolder.Account ?? AccountManager.Instance.FallbackMailAccount).Configuration.ConfigurationUID;

                        foreach (RepositoryItemPair<TStorageItem> item in list)
                        {
                            // The cast is safe because of the type check above.
                            ((IRepositoryItemWithAccount)item.Item).AccountId = key;
                        }
                    }
                }

                // The synchronizer receives the copies before they are stored by the AddRange
                // below.
                if (element.Key.ItemSynchronizer != null)
                    element.Key.ItemSynchronizer.Copy(element.Key, list, destinationFolder);
            }

            // Copies from every source folder are stored in one AddRange. That call assigns
            // storage objects and folders back to the items and notifies the destination's
            // synchronizer.
            destinationFolder.Items.AddRange(result);
        }

        /// <summary>
        /// Moves the specified item from this collection to the specified destination folder.<br/>
        /// This method also throws an exception if the underlying storage folder of this collection is deleted, or if
        /// the destination folder or the underlying storage folder of this collection is deleted.
        /// </summary>
        public virtual void Move(TItem item, TFolder destinationFolder)
        {
            MoveRange(new[] { item }, destinationFolder);
        }

        /// <summary>
        /// Moves the specified items from this collection to the specified destination folder.<br/>
        /// This method also throws an exception if the underlying storage folder of this collection is deleted, or if
        /// the destination folder or the underlying storage folder of this collection is deleted.
        /// </summary>
        public virtual void MoveRange(IEnumerable<TItem> items,
            TFolder destinationFolder)
        {
            // Moving into this same folder does nothing.
            if (destinationFolder != folder)
            {
                lock (folder.instanceLock)
                {
                    if (dataObject == null)
                        throw new MailExceptions.OperationException(Resources.Storage.Application_base.FolderHasBeenDeleted5);

                    if ((destinationFolder.dataObject.Flags & FolderFlags.Deleted) != 0)
                        throw new MailExceptions.OperationException(Resources.Storage.Application_base.DestinationFolderHasBeen2);

                    // IEnumerable can only be traversed once.
                    // However, we may need to iterate over the collection
                    // two or more times; hence we first write the items
                    // into a list, then use the list instead.

                    // Do not use ItemList<T> for collecting items, must be multidirectional
                    // and contain no duplicates (and old items have all been discarded already at this point);
                    // hence the simple list is best suited.

                    Dictionary<TFolder, KeyValuePair<List<TItem>, List<TStorageItem>>> itemFolderList =
                        new Dictionary<TFolder, KeyValuePair<List<TItem>, List<TStorageItem>>>();

                    // For each source folder, collects the items and their storage objects in
                    // matching order.
                    foreach (TItem item in items)
                    {
                        // This default is replaced in both branches below.
                        KeyValuePair<List<TItem>, List<TStorageItem>> folderItems = new KeyValuePair<List<TItem>, List<TStorageItem>>();

                        if (!itemFolderList.ContainsKey(item.Folder))
                        {
                            itemFolderList[item.Folder] = folderItems = new KeyValuePair<List<TItem>, List<TStorageItem>>(new List<TItem>(), new List<TStorageItem>());
                        }
                        else
                        {
                            folderItems = itemFolderList[item.folder];
                        }

                        folderItems.Key.Add(item);
                        folderItems.Value.Add(item.dataObject);
                    }

                    foreach (var item in itemFolderList)
                    {
                        if (item.Key.ItemSynchronizer != null)
                        {
                            var moveResult = item.Key.ItemSynchronizer.Move(item.Key, item.Value.Value, destinationFolder);
                            // DeleteAndCopy makes the move a copy followed by a remove. Both calls
                            // take folder.instanceLock again, which works because Monitor locks
                            // are reentrant on the same thread. Clearing the list makes the loop
                            // below skip this group.
                            if (moveResult == MoveResult.DeleteAndCopy)
                            {
                                CopyRange(item.Value.Key, destinationFolder);
                                RemoveRange(item.Value.Key);

                                item.Value.Value.Clear();
                            }
                        }
                    }

                    // And move them
                    foreach (KeyValuePair<TFolder, KeyValuePair<List<TItem>, List<TStorageItem>>> element in itemFolderList)
                    {
                        // Groups that were already handled by copy and remove have empty lists.
                        if (element.Value.Value.Count > 0)
                        {
                            if (destinationFolder.AccountFolder != element.Key.AccountFolder)
                            {
                                if (typeof(IRepositoryItemWithAccount).IsAssignableFrom(typeof(TStorageItem)))
                                {
                                    string key = (destinationFolder.AccountFolder.Account ?? AccountManager.Instance.FallbackMailAccount).Configuration.ConfigurationUID;

                                    // The account id is set before Modify so the "account" field
                                    // has the new value to write.
                                    foreach (TItem item in element.Value.Key)
                                    {
                                        ((IRepositoryItemWithAccount)item.dataObject).AccountId = key;
                                    }
                                }
                            }

                            foreach (TItem item in element.Value.Key)
                            {
                                // The folder is updated in memory first. Modify then writes only
                                // the named fields.
                                item.dataObject.FolderId = destinationFolder.dataObject.Oid;
                                item.folder = destinationFolder;
                            }

                            // The "account" field is listed under the same condition that changed
                            // the account id above.
                            if (destinationFolder.AccountFolder != element.Key.AccountFolder && typeof(IRepositoryItemWithAccount).IsAssignableFrom(typeof(TStorageItem)))
                            {
                                dataObject.Modify(element.Value.Value, new[] { "folder", "account" });
                            }
                            else
                            {
                                dataObject.Modify(element.Value.Value, "folder");
                            }

                            // A synchronizer shared by source and destination already received
                            // this move through Move above, so it is not also sent Add.
                            if (destinationFolder.ItemSynchronizer != null && destinationFolder.ItemSynchronizer != element.Key.ItemSynchronizer)
                                destinationFolder.ItemSynchronizer.Add(destinationFolder, element.Value.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the specified item exists in this collection.
        /// Note that this member doesn't invoke synchronizing the collection.
        /// </summary>
        /// <returns>Returns whether the item exists in this collection.</returns>
        public virtual bool Contains(TItem item)
        {
            if (dataObject == null)
                return false;

            // No Synchronize here, so the answer reflects only what storage holds now. The id is
            // formatted with the invariant culture so the query does not change with locale.
            return dataObject.GetCount(Query.Merge(folder.dataObject.ItemQuery, new Query(new FieldQuery("id", item.dataObject.Oid.ToString(System.Globalization.CultureInfo.InvariantCulture))))) != 0;
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// This member blocks until all items in the collection are loaded.
        /// </summary>
        public virtual IEnumerator<TItem> GetEnumerator()
        {
            // Iterator: Synchronize runs on the first MoveNext, not when GetEnumerator is called.
            // A deleted folder yields nothing.
            if (dataObject != null)
            {
                folder.Synchronize();

                foreach (TStorageItem obj in dataObject.Find(folder.dataObject.ItemQuery))
                    yield return folder.CreateItemObject(obj);
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection after
        /// using the specified custom query.
        /// This member blocks until all items in the collection are loaded.
        /// </summary>
        internal virtual IEnumerator<TItem> GetEnumerator(Query customQuery)
        {
            // customQuery replaces the folder's item query entirely, so it must limit results to
            // this folder itself if that is wanted.
            if (dataObject != null)
            {
                folder.Synchronize();

                foreach (TStorageItem item in dataObject.Find(customQuery))
                    yield return folder.CreateItemObject(item);
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection after
        /// using the specified custom query.
        /// This member blocks until all items in the collection are loaded.
        /// </summary>
        internal virtual IEnumerator<TItem> GetEnumerator(Query customQuery, bool invokeSynchronize)
        {
            if (dataObject != null)
            {
                if (invokeSynchronize)
                    folder.Synchronize();

                foreach (TStorageItem item in dataObject.Find(customQuery))
                    yield return folder.CreateItemObject(item);
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Copies the items of this collection into the specified array, starting at the specified index.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public void CopyTo(TItem[] array, int arrayIndex)
        {
            // Fills from arrayIndex until the array ends or the items run out. Extra items are
            // dropped and unfilled slots keep their values. With length 5, index 2 and ten items,
            // slots 2 to 4 get the first three items.
            using (IEnumerator<TItem> enumerator = GetEnumerator())
                for (int i = arrayIndex; i < array.Length; i++)
                {
                    if (enumerator.MoveNext())
                        array[i] = enumerator.Current;
                }
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        public void Clear()
        {
            // Always throws, even though IsReadOnly reports false.
            throw new MailExceptions.OperationException(Resources.Storage.Application_base.InvalidOperation);
        }

    }
}
