/*
 * Presents a folder's schedule items either as stored records or, when expansion boundaries are
 * set, as a list in which each recurring item is replaced by its generated occurrences. Three
 * static caches, one per closed generic type, map each recurring parent item to its occurrences
 * keyed by recurrence time and held through weak references, so that later expansions return the
 * same occurrence objects. Every method that reads or changes these caches locks
 * recurringItemsList. Remove, copy and move group stored records by source folder, pull in each
 * recurring parent's child records, and hand each group to the folder's ItemSynchronizer when
 * there is one. Occurrences are never removed, copied or moved as records: removing one adds an
 * exception recurrence id to its parent.
 */
using System;
using System.Collections.Generic;
using MailClient.Schedule.Recurrence;
using MailClient.Storage.Data;
using MailClient.Storage.Query;
using MailClient.Storage.Synchronization;
using MailClient.Plugins;

namespace MailClient.Storage.Application.Schedule
{
    public class ScheduleItemCollection<TItem, TFolder, TItemCollection> : ItemCollection<TItem, TFolder, TItemCollection, IScheduleRepositoryItem>
        where TItem : ScheduleItem<TItem, TFolder, TItemCollection>, new()
        where TFolder : ScheduleItemFolder<TItem, TFolder, TItemCollection>
        where TItemCollection : ScheduleItemCollection<TItem, TFolder, TItemCollection>
    {
        /// <summary>
        /// Cache of expanded occurrences for each recurring parent item, keyed by recurrence time.
        /// A null dictionary for a parent makes GetRecurrencesList return null, so that parent then
        /// expands to nothing. A null WeakReference for a time makes GetItemList and
        /// GenerateOccurrences skip that time.
        /// </summary>
        internal static Dictionary<TItem, Dictionary<DateTime, WeakReference>> recurringItemsList = new Dictionary<TItem, Dictionary<DateTime, WeakReference>>();
        /// <summary>
        /// Holds a parent's old occurrence cache after ResetOccurrences has replaced it, so a
        /// repeated reset finds it here and raises the removal events again without deleting child
        /// records a second time.
        /// </summary>
        internal static Dictionary<TItem, Dictionary<DateTime, WeakReference>> modifiedRecurringItemsList = new Dictionary<TItem, Dictionary<DateTime, WeakReference>>();
        /// <summary>
        /// Holds a parent's occurrence cache between RecurringItemRemoving and RecurringItemRemove,
        /// so both phases report the same occurrence objects.
        /// </summary>
        internal static Dictionary<TItem, Dictionary<DateTime, WeakReference>> deletedRecurringItemsList = new Dictionary<TItem, Dictionary<DateTime, WeakReference>>();
        /// <summary>
        /// Time intervals used for expansion; a null or empty array turns ExpandingMode off and the
        /// collection acts on stored records only.
        /// </summary>
        protected TimeInterval[] boundaries;
        /// <summary>
        /// Cap on occurrences generated for one recurring item when a query gives no limit;
        /// Int32.MaxValue puts no practical cap on it.
        /// </summary>
        protected int occurrenceCount = Int32.MaxValue;

        internal ScheduleItemCollection(TFolder folder)
            : base(folder)
        {

        }

        /// <summary>
        /// In expanding mode the count is the length of the fully expanded list, so each read
        /// synchronizes the folder and generates every occurrence inside the boundaries.
        /// </summary>
        public override int Count
        {
            get
            {
                // A null data object means the collection has no backing store, which is reported
                // as empty rather than as an error.
                if (dataObject == null)
                    return 0;

                if (!ExpandingMode)
                    return base.Count;

                folder.Synchronize();
                return GetItemList().Count;
            }
        }

        /// <summary>
        /// Occurrences are not stored themselves, so membership is tested through their parent
        /// recurring item.
        /// </summary>
        public override bool Contains(TItem folderItem)
        {
            if (folderItem.Type == RecurringItemType.Occurrence)
                return base.Contains(folderItem.ParentItem as TItem);

            return base.Contains(folderItem);
        }

        /// <summary>
        /// Runs in two phases. Under the cache lock it collects records per folder and updates the
        /// parents' exception and overridden id lists. After the lock it removes the records. It
        /// always returns true.
        /// </summary>
        public override bool RemoveRange(IEnumerable<TItem> items)
        {
            Dictionary<TFolder, List<IScheduleRepositoryItem>> dataToRemove = new Dictionary<TFolder, List<IScheduleRepositoryItem>>();

            lock (recurringItemsList)
            {
                List<IScheduleRepositoryItem> foldersList;

                foreach (TItem folderItem in items)
                {
                    // An occurrence is not added to any record list; it is removed further down by
                    // adding its time to the parent's exception list.
                    if (folderItem.Type == RecurringItemType.Occurrence)
                        continue;

                    foldersList = null;

                    if (!dataToRemove.ContainsKey(folderItem.Folder))
                        dataToRemove[folderItem.Folder] = foldersList = new List<IScheduleRepositoryItem>();
                    else
                        foldersList = dataToRemove[folderItem.Folder];

                    foldersList.Add(folderItem.dataObject);

                    // A recurring parent's child records (those with the matching parent Oid and
                    // without the 65536 flag bit) are removed along with it. They are looked up in
                    // this collection's folder repository, not in the item's folder.
                    if (folderItem.Type == RecurringItemType.Recurring)
                    {
                        foreach (IScheduleRepositoryItem childItem in (folder.dataObject.ItemRepository as IRepository<IScheduleRepositoryItem>).Find(
                            new QueryDefinition(new BooleanQuery(true,
                            new FieldQuery("parent", Convert.ToString(folderItem.dataObject.Oid, System.Globalization.CultureInfo.InvariantCulture), FieldQuery.QueryMatchType.Equal),
                            new NotQuery(new FieldQuery("flags", 65536L.ToString(System.Globalization.CultureInfo.InvariantCulture), FieldQuery.QueryMatchType.BitAnd))
                            ))))
                            foldersList.Add(childItem);
                    }
                }

                #region Remove exception recurrence ids
                
                // Recurring items being removed in this call are gathered first, so the loop below
                // can skip their own children and leave the deleted parent unchanged.
                List<IRecurringItem> removingRecurringItems = new List<IRecurringItem>();
                foreach (TItem folderItem in items)
                    if (folderItem.Type == RecurringItemType.Recurring)
                        removingRecurringItems.Add(folderItem);

                foreach (TItem folderItem in items)
                {
                    if (folderItem.ParentItem != null 
                        && removingRecurringItems.Contains(folderItem.ParentItem))
                        continue;

                    // An overridden item counts as an occurrence here too, so it also gets an
                    // exception id. It is then also taken out of the overridden list.
                    bool isOccurrence = folderItem.Type == RecurringItemType.Occurrence 
                        || folderItem.Type == RecurringItemType.Overriden;
                    bool isOverriden = folderItem.Type == RecurringItemType.Overriden;

                    // Only overridden items bracket the parent edits with BeginUpdate and
                    // EndUpdate, which groups the exception and overridden changes into one update
                    // of the parent.
                    if (isOccurrence)
                        if (isOverriden)
                        {
                            TItem parentItem = folderItem.ParentItem as TItem;
                            parentItem.BeginUpdate();
                        }

                    if (isOccurrence)
                    {
                        // The exception array is grown by one and the new time goes last. For
                        // example, exceptions [A, B] plus a removed occurrence at C become [A, B,
                        // C].
                        DateTime[] currentExceptionRecurrenceIds = new DateTime[folderItem.ParentItem.Recurrence.ExceptionRecurrenceIds.Length + 1];
                        Array.Copy(folderItem.ParentItem.Recurrence.ExceptionRecurrenceIds, currentExceptionRecurrenceIds, folderItem.ParentItem.Recurrence.ExceptionRecurrenceIds.Length);

                        // The occurrence's RecurrenceId is converted from the parent's
                        // RecurrenceIdTimeZone to its StartTimeZone, the zone in which the
                        // parent's recurrence ids are stored and compared.
                        currentExceptionRecurrenceIds[currentExceptionRecurrenceIds.Length - 1] = folderItem.ParentItem.RecurrenceIdTimeZone.ConvertTimeToTimeZone(folderItem.RecurrenceId, folderItem.ParentItem.StartTimeZone);
                        folderItem.ParentItem.Recurrence.ExceptionRecurrenceIds = currentExceptionRecurrenceIds;
                    }

                    if (isOverriden)
                    {
                        TItem parentItem = folderItem.ParentItem as TItem;
                        DateTime[] overridenRecurrenceIds = parentItem.Recurrence.OverriddenRecurrenceIds;

                        if (overridenRecurrenceIds.Length > 0)
                        {
                            // The new array is one shorter, on the assumption that exactly one
                            // stored id matches this item's converted recurrence id. For example,
                            // [X, Y, Z] with Y removed becomes [X, Z].
                            DateTime[] currentOverriddenRecurrenceIds = new DateTime[overridenRecurrenceIds.Length - 1];
                            int i = 0, j = 0;

                            for (; i < overridenRecurrenceIds.Length; ++i)
                            {
                                if (overridenRecurrenceIds[i] != folderItem.ParentItem.RecurrenceIdTimeZone.ConvertTimeToTimeZone(folderItem.RecurrenceId, folderItem.ParentItem.StartTimeZone))
                                    currentOverriddenRecurrenceIds[j++] = overridenRecurrenceIds[i];
                            }

                            // The remaining overridden ids are kept sorted before they are written
                            // back to the parent's recurrence.
                            Array.Sort(currentOverriddenRecurrenceIds);

                            (folderItem.ParentItem as TItem).Recurrence.OverriddenRecurrenceIds = currentOverriddenRecurrenceIds;
                        }
                    }

                    if (isOccurrence)
                        if (isOverriden)
                        {
                            TItem parentItem = folderItem.ParentItem as TItem;
                            parentItem.EndUpdate();
                        }
                }

                #endregion
            }

            // Runs outside the cache lock. A folder without a synchronizer, or whose synchronizer
            // does not answer RemovePending, has its records removed at once. A pending removal is
            // left to the synchronizer.
            foreach (KeyValuePair<TFolder, List<IScheduleRepositoryItem>> keySet in dataToRemove)
            {
                if (keySet.Key.ItemSynchronizer == null || keySet.Key.ItemSynchronizer.Remove(keySet.Key, keySet.Value) != RemoveResult.RemovePending)
                    dataObject.Remove(keySet.Value);
            }

            return true;
        }

        /// <summary>
        /// Remove item from collection
        /// </summary>
        /// <remarks>This method will ignore any expanding boundaries</remarks>
        /// <param name="item">Item</param>
        public override bool Remove(TItem item)
        {
            // Delegates to RemoveRange, so a single recurring item also takes its child records
            // and a single occurrence becomes an exception on its parent.
            return RemoveRange(new TItem[] { item });
        }

        /// <summary>
        /// Copies stored records, not occurrences. Each source record is cloned, the clone is
        /// wrapped as a new item of the destination folder, and all new items are added to the
        /// destination collection in one call at the end.
        /// </summary>
        public override void CopyRange(IEnumerable<TItem> items, TFolder destinationFolder)
        {
            // Both this collection and the destination folder must still exist; a deleted
            // destination is detected by its Deleted flag.
            if (dataObject == null)
                throw new MailExceptions.OperationException(Resources.Storage.Application.Schedule.FolderHasBeenDeleted);

            if ((destinationFolder.dataObject.Flags & FolderFlags.Deleted) != 0)
                throw new MailExceptions.OperationException(Resources.Storage.Application.Schedule.DestinationFolderHasBeen);

            Dictionary<TFolder, List<IScheduleRepositoryItem>> dataToCopy = new Dictionary<TFolder, List<IScheduleRepositoryItem>>();

            List<IScheduleRepositoryItem> foldersList;
            foreach (TItem folderItem in items)
            {
                if (folderItem.Type == RecurringItemType.Occurrence)
                    continue;

                foldersList = null;

                if (!dataToCopy.ContainsKey(folderItem.Folder))
                    dataToCopy[folderItem.Folder] = foldersList = new List<IScheduleRepositoryItem>();
                else
                    foldersList = dataToCopy[folderItem.Folder];

                foldersList.Add(folderItem.dataObject);

                // A recurring parent brings its child records into the copy, found with the same
                // parent and flag query that RemoveRange uses.
                if (folderItem.Type == RecurringItemType.Recurring)
                {
                    foreach (IScheduleRepositoryItem childItem in (folder.dataObject.ItemRepository as IRepository<IScheduleRepositoryItem>).Find(
                        new QueryDefinition(new BooleanQuery(true,
                        new FieldQuery("parent", Convert.ToString(folderItem.dataObject.Oid, System.Globalization.CultureInfo.InvariantCulture), FieldQuery.QueryMatchType.Equal),
                        new NotQuery(new FieldQuery("flags", 65536L.ToString(System.Globalization.CultureInfo.InvariantCulture), FieldQuery.QueryMatchType.BitAnd))
                        ))))
                        foldersList.Add(childItem);
                }
            }

            List<TItem> newItems = new List<TItem>();
            foreach (KeyValuePair<TFolder, List<IScheduleRepositoryItem>> keySet in dataToCopy)
            {
                List<RepositoryItemPair<IScheduleRepositoryItem>> clones =
                    new List<RepositoryItemPair<IScheduleRepositoryItem>>();

                foreach (IScheduleRepositoryItem folderItem in keySet.Value)
                {
                    // Each clone is paired with its source record, so the synchronizer can tell
                    // which original each copy came from.
                    IScheduleRepositoryItem cloneFolderItem = (IScheduleRepositoryItem)folderItem.Copy();
                    clones.Add(new RepositoryItemPair<IScheduleRepositoryItem>(cloneFolderItem, folderItem));
                    newItems.Add(destinationFolder.CreateItemObject(cloneFolderItem));
                }

                // The synchronizer is told about the copies for each source folder, but the new
                // items are added to the destination regardless of its answer.
                if (keySet.Key.ItemSynchronizer != null)
                    keySet.Key.ItemSynchronizer.Copy(keySet.Key, clones, destinationFolder);
            }

            destinationFolder.Items.AddRange(newItems);
        }

        public override void Move(TItem item, TFolder destinationFolder)
        {
            MoveRange(new TItem[] { item }, destinationFolder);
        }

        /// <summary>
        /// Moving to the same folder does nothing. Otherwise all work runs under the folder's
        /// instance lock: items are grouped per source folder, each group may be handled by its
        /// synchronizer, and the rest are re-homed by changing their folder id.
        /// </summary>
        public override void MoveRange(IEnumerable<TItem> items, TFolder destinationFolder)
        {
            if (destinationFolder != folder)
            {
                Dictionary<TFolder, KeyValuePair<List<TItem>, List<IScheduleRepositoryItem>>> dataToMove = new Dictionary<TFolder, KeyValuePair<List<TItem>, List<IScheduleRepositoryItem>>>();

                lock (folder.instanceLock)
                {
                    MoveResult moveResult;

                    if (dataObject == null)
                        throw new MailExceptions.OperationException(Resources.Storage.Application.Schedule.FolderHasBeenDeleted2);

                    if ((destinationFolder.dataObject.Flags & FolderFlags.Deleted) != 0)
                        throw new MailExceptions.OperationException(Resources.Storage.Application.Schedule.DestinationFolderHasBeen2);

                    foreach (TItem folderItem in items)
                    {
                        if (folderItem.Type == RecurringItemType.Occurrence)
                            continue;

                        // Each group keeps the item objects (Key) and their records (Value) side
                        // by side, because the copy and remove path needs items while Modify needs
                        // records.
                        KeyValuePair<List<TItem>, List<IScheduleRepositoryItem>> foldersList;
                        if (!dataToMove.ContainsKey(folderItem.Folder))
                            dataToMove[folderItem.Folder] = foldersList = new KeyValuePair<List<TItem>, List<IScheduleRepositoryItem>>(new List<TItem>(), new List<IScheduleRepositoryItem>());
                        else
                            foldersList = dataToMove[folderItem.folder];

                        foldersList.Key.Add(folderItem);
                        foldersList.Value.Add(folderItem.dataObject);

                        // Child items are read through the base enumerator with the same parent
                        // and flag query, so they come back as stored items, not expanded
                        // occurrences.
                        if (folderItem.Type == RecurringItemType.Recurring)
                            using (IEnumerator<TItem> childItems = base.GetEnumerator(new QueryDefinition(
                                new BooleanQuery(true,
                                    new FieldQuery("parent", Convert.ToString(folderItem.dataObject.Oid, System.Globalization.CultureInfo.InvariantCulture), FieldQuery.QueryMatchType.Equal),
                                    new NotQuery(new FieldQuery("flags", 65536L.ToString(System.Globalization.CultureInfo.InvariantCulture), FieldQuery.QueryMatchType.BitAnd
                                ))
                                ))))
                                while (childItems.MoveNext())
                                {
                                    foldersList.Key.Add(childItems.Current);
                                    foldersList.Value.Add(childItems.Current.dataObject);
                                }
                    }

                    foreach (KeyValuePair<TFolder, KeyValuePair<List<TItem>, List<IScheduleRepositoryItem>>> keySet in dataToMove)
                    {
                        if (keySet.Key.ItemSynchronizer != null)
                        {
                            moveResult = keySet.Key.ItemSynchronizer.Move(keySet.Key, keySet.Value.Value, destinationFolder);

                            // Only DeleteAndCopy is acted on here. The items are copied to the
                            // destination and removed from the source, and the record list is
                            // cleared, so the later Modify call for that folder receives no
                            // records. Any other result falls through to the folder reassignment
                            // below.
                            switch (moveResult)
                            {
                                case MoveResult.DeleteAndCopy:
                                    CopyRange(keySet.Value.Key, destinationFolder);
                                    RemoveRange(keySet.Value.Key);

                                    keySet.Value.Value.Clear();

                                    break;
                            }
                        }
                    }

                    // Runs for every group, including folders without a synchronizer. Each item's
                    // FolderId and folder link are pointed at the destination, and the records are
                    // then saved with the "folder" field marked as modified.
                    foreach (KeyValuePair<TFolder, KeyValuePair<List<TItem>, List<IScheduleRepositoryItem>>> keySet in dataToMove)
                    {
                        if (keySet.Value.Key.Count > 0)
                        {
                            foreach (TItem folderItem in keySet.Value.Key)
                            {
                                folderItem.dataObject.FolderId = destinationFolder.dataObject.Oid;
                                folderItem.folder = destinationFolder;
                            }
                            dataObject.Modify(keySet.Value.Value, "folder");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get enumerator on all folder items
        /// </summary>
        /// <returns>Items enumerator</returns>
        public override IEnumerator<TItem> GetEnumerator()
        {
            // Without boundaries this returns stored items. With boundaries the folder is
            // synchronized first and the enumerator walks a materialized, expanded list, so later
            // changes do not show in it.
            if (!ExpandingMode)
                return base.GetEnumerator();

            folder.Synchronize();
            return GetItemList().GetEnumerator();
        }

        internal override IEnumerator<TItem> GetEnumerator(QueryDefinition customQuery)
        {
            if (!ExpandingMode)
                return base.GetEnumerator(customQuery);

            folder.Synchronize();
            return GetItemList(customQuery).GetEnumerator();
        }

        /// <summary>
        /// Lets internal callers skip the folder synchronization when they expand with a custom
        /// query.
        /// </summary>
        internal override IEnumerator<TItem> GetEnumerator(QueryDefinition customQuery, bool invokeSynchronize)
        {
            if (!ExpandingMode)
                return base.GetEnumerator(customQuery, invokeSynchronize);

            if (invokeSynchronize)
                folder.Synchronize();

            return GetItemList(customQuery).GetEnumerator();
        }

        protected List<TItem> GetItemList()
        {
            return GetItemList(null);
        }

        /// <summary>
        /// Walks the stored items once and builds the expanded list. A query's limit caps the
        /// total; without a query each recurring item is capped by OccurrenceCount. For example,
        /// with a limit of 10 and 4 items already listed, the next recurring item may add at most 6
        /// occurrences.
        /// </summary>
        protected List<TItem> GetItemList(QueryDefinition customQuery)
        {
            lock (recurringItemsList)
            {
                List<TItem> returnList = new List<TItem>();

                // The limit is read once from the query, and every append below compares it with
                // the current list length.
                LimitModifier originalLimit = customQuery == null ? null : customQuery.Limit;

                using (IEnumerator<TItem> folderItems = customQuery == null ? base.GetEnumerator() : base.GetEnumerator(customQuery))
                {
                    lock (recurringItemsList)
                    {
                        Dictionary<DateTime, WeakReference> folderItemRecurrences;

                        while (folderItems.MoveNext())
                        {
                            if (folderItems.Current.Type == RecurringItemType.Recurring)
                                returnList.AddRange(GenerateOccurrences(folderItems.Current, boundaries, originalLimit != null ? originalLimit.Limit - returnList.Count : OccurrenceCount));
                            else if (folderItems.Current.Type == RecurringItemType.Overriden)
                            {
                                TItem parentItem = folderItems.Current.ParentItem as TItem;
                                folderItemRecurrences = GetRecurrencesList(parentItem);

                                if (folderItemRecurrences != null)
                                {
                                    DateTime recurrenceId = parentItem.RecurrenceIdTimeZone.ConvertTimeToTimeZone(folderItems.Current.RecurrenceId, parentItem.StartTimeZone);
                                    if (folderItemRecurrences.ContainsKey(recurrenceId))
                                    {
                                        // A null cache entry marks an ignored time, so the
                                        // overridden item is not listed.
                                        if (folderItemRecurrences[recurrenceId] == null)
                                            continue; //We ignore
                                        else
                                            if (folderItemRecurrences[recurrenceId].Target as TItem != null)
                                                returnList.Remove(folderItemRecurrences[recurrenceId].Target as TItem);
                                    }

                                    // The cache now points at the overridden item, so a later
                                    // GenerateOccurrences call for the parent finds it and does
                                    // not list it a second time.
                                    folderItemRecurrences[recurrenceId] = new WeakReference(folderItems.Current);
                                    if (originalLimit == null || originalLimit.Limit > returnList.Count)
                                        returnList.Add(folderItems.Current);
                                }
                            }
                            else if (folderItems.Current.Type != RecurringItemType.Recurring)
                            {
                                if (originalLimit == null || originalLimit.Limit > returnList.Count)
                                    returnList.Add(folderItems.Current);
                            }
                        }
                    }
                }

                return returnList;
            }
        }

        /// <summary>
        /// Discards a recurring item's cached occurrences, for example after its recurrence has
        /// changed, and raises removing and removed events for those that are still alive. The
        /// stored child records are deleted only on the first reset of an attached item; repeated
        /// resets reuse the cache saved in modifiedRecurringItemsList.
        /// </summary>
        internal void ResetOccurrences(TItem item)
        {
            lock (recurringItemsList)
            {
                Dictionary<DateTime, WeakReference> itemOccurrence = null;

                if (modifiedRecurringItemsList.ContainsKey(item))
                    itemOccurrence = modifiedRecurringItemsList[item];
                else if ((item.dataObject as Data.SQLite.DbScheduleRepositoryItem).store != null)//Do not remove recurring items in detached mode
                    if (recurringItemsList.ContainsKey(item))
                    {
                        bool removed = false;

                        List<IScheduleRepositoryItem> data = new List<IScheduleRepositoryItem>();
                        foreach (IScheduleRepositoryItem childItem in (folder.dataObject.ItemRepository as IRepository<IScheduleRepositoryItem>).Find(
                            new QueryDefinition(new BooleanQuery(true,
                            new FieldQuery("parent", Convert.ToString(item.dataObject.Oid, System.Globalization.CultureInfo.InvariantCulture), FieldQuery.QueryMatchType.Equal),
                            new NotQuery(new FieldQuery("flags", 65536L.ToString(System.Globalization.CultureInfo.InvariantCulture), FieldQuery.QueryMatchType.BitAnd))
                        ))))
                            data.Add(childItem);

                        // As in RemoveRange, the child records are removed directly unless the
                        // synchronizer reports RemovePending.
                        if (folder.ItemSynchronizer != null)
                            removed = folder.ItemSynchronizer.Remove(item.Folder, data) != RemoveResult.RemovePending;
                        else
                            removed = true;

                        if (removed)
                            dataObject.Remove(data);

                        // The old cache moves into modifiedRecurringItemsList and the item gets a
                        // fresh empty one, so its next expansion builds new occurrence objects.
                        itemOccurrence = recurringItemsList[item];
                        recurringItemsList[item] = new Dictionary<DateTime, WeakReference>();

                        modifiedRecurringItemsList.Add(item, itemOccurrence);
                    }
                    else
                        recurringItemsList[item] = new Dictionary<DateTime, WeakReference>();

                if (itemOccurrence != null)
                {
                    List<TItem> folderItems = new List<TItem>();
                    foreach (WeakReference folderItem in itemOccurrence.Values)
                        if (folderItem != null)
                        {
                            TItem folderItemTarget;

                            // Only live targets of type Occurrence are reported. Overridden items
                            // in the old cache are left out of the events, and entries whose
                            // targets were collected are skipped.
                            if ((folderItemTarget = folderItem.Target as TItem) != null &&
                                folderItemTarget.Type == RecurringItemType.Occurrence)
                                folderItems.Add((TItem)folderItemTarget);
                        }

                    // The removing event is raised before the removed event, both with the same
                    // list.
                    folder.OnRemovingItems(new ItemEventArgs<TItem>(folderItems));
                    folder.OnRemoveItems(new ItemEventArgs<TItem>(folderItems));
                }
            }
        }

        internal List<TItem> GenerateOccurrences(TItem item)
        {
            // Uses the Boundaries property and the virtual OccurrenceCount, so a derived
            // collection can change the default cap.
            return GenerateOccurrences(item, Boundaries, OccurrenceCount);
        }

        /// <summary>
        /// Turns one recurring item into occurrence objects within the given boundaries, reusing
        /// cached objects where they are still alive. For example, if the cached 9:00 occurrence is
        /// still referenced it is returned again; if it has been collected, a new virtual object is
        /// created and cached.
        /// </summary>
        internal List<TItem> GenerateOccurrences(TItem item, TimeInterval[] boundaries, int maxElements)
        {
            lock (recurringItemsList)
            {
                List<TItem> itemOccurrences = new List<TItem>();
                TItem itemOccurrenceTarget;

                Dictionary<DateTime, WeakReference> itemRecurrences = GetRecurrencesList(item);

                // A null cache means the parent was marked removed by RecurringItemRemoval, so it
                // expands to nothing.
                if (itemRecurrences == null)
                    return new List<TItem>();

                // The parent's recurrence produces the occurrence times, given the overridden ids
                // and at most maxElements entries.
                List<DateTime> occurrenceTimeList = item.Recurrence.GenerateOccurrences(boundaries, item.Recurrence.OverriddenRecurrenceIds, maxElements, true);
                foreach (DateTime occurrenceTime in occurrenceTimeList)
                {
                    if (itemRecurrences.ContainsKey(occurrenceTime))
                    {
                        // A null weak reference marks a time that is ignored, so no object is
                        // created for it.
                        if (itemRecurrences[occurrenceTime] == null)
                            continue; //Ignore the occurrence

                        itemOccurrenceTarget = itemRecurrences[occurrenceTime].Target as TItem;
                    }
                    else
                        itemOccurrenceTarget = null;

                    // Reached both when no entry exists and when the cached target has been
                    // collected. In both cases a new virtual occurrence is created and cached
                    // weakly, so the cache never keeps occurrences alive by itself.
                    if (itemOccurrenceTarget == null)
                    {
                        itemOccurrenceTarget = folder.CreateVirtualObject(item, occurrenceTime);
                        itemRecurrences[occurrenceTime] = new WeakReference(itemOccurrenceTarget);

                        itemOccurrences.Add(itemOccurrenceTarget);
                    }
                    else if (itemOccurrenceTarget.Type != RecurringItemType.Overriden)
                        itemOccurrences.Add(itemOccurrenceTarget);
                }

                return itemOccurrences;
            }
        }

        /// <summary>
        /// Only looks up the cache. It returns null when the parent is unknown or removed, when the
        /// time is not cached or is ignored, or when the object has been collected; it never
        /// creates an occurrence.
        /// </summary>
        internal TItem GetExistingOccurrence(TItem parentItem, DateTime recurrenceId)
        {
            lock (recurringItemsList)
            {
                if (recurringItemsList.ContainsKey(parentItem)
                    && recurringItemsList[parentItem] != null
                    && recurringItemsList[parentItem].ContainsKey(recurrenceId)
                    && recurringItemsList[parentItem][recurrenceId] != null)
                    return recurringItemsList[parentItem][recurrenceId].Target as TItem;

                return null;
            }
        }

        /// <summary>
        /// Creates an empty cache on first use. An entry explicitly set to null is returned as
        /// null, which callers treat as a removed parent. The lock is re-entered when called from
        /// methods that already hold it.
        /// </summary>
        protected Dictionary<DateTime, WeakReference> GetRecurrencesList(TItem item)
        {
            Dictionary<DateTime, WeakReference> foundItems;

            lock (recurringItemsList)
            {
                if (recurringItemsList.ContainsKey(item))
                    foundItems = recurringItemsList[item];
                else
                    recurringItemsList[item] = foundItems = new Dictionary<DateTime, WeakReference>();
            }

            return foundItems;
        }

        /// <summary>
        /// First phase of removing a recurring item; RecurringItemRemove is the second. Both go
        /// through RecurringItemRemoval so that they report the same occurrences.
        /// </summary>
        internal void RecurringItemRemoving(TItem item)
        {
            RecurringItemRemoval(item, true);
        }

        internal void RecurringItemRemove(TItem item)
        {
            RecurringItemRemoval(item, false);
        }

        /// <summary>
        /// On the first call, the item's cache moves to deletedRecurringItemsList and its entry
        /// becomes null, so later expansions produce nothing for it. The second call finds the
        /// saved cache and reports the same live objects. If the item was never expanded, no event
        /// is raised.
        /// </summary>
        protected void RecurringItemRemoval(TItem item, bool removingEvent)
        {
            lock (recurringItemsList)
            {
                Dictionary<DateTime, WeakReference> itemOccurrence = null;

                if (deletedRecurringItemsList.ContainsKey(item))
                    itemOccurrence = deletedRecurringItemsList[item];
                else if (!deletedRecurringItemsList.ContainsKey(item) && recurringItemsList.ContainsKey(item))
                {
                    itemOccurrence = recurringItemsList[item];

                    deletedRecurringItemsList.Add(item, itemOccurrence);
                    recurringItemsList[item] = null;
                }

                if (itemOccurrence != null)
                {
                    List<TItem> folderItems = new List<TItem>();
                    TItem occurrenceTarget;

                    // All live targets are reported, overridden items included, unlike
                    // ResetOccurrences, which reports only plain occurrences.
                    foreach (WeakReference folderItem in itemOccurrence.Values)
                        if (folderItem != null)
                            if ((occurrenceTarget = folderItem.Target as TItem) != null)
                                folderItems.Add(occurrenceTarget);

                    // The flag chooses which folder event fires: the removing event when true, the
                    // removed event when false.
                    if (removingEvent)
                        folder.OnRemovingItems(new ItemEventArgs<TItem>(folderItems));
                    else
                        folder.OnRemoveItems(new ItemEventArgs<TItem>(folderItems));
                }
            }
        }

        /// <summary>
        /// Does nothing in this class; a derived collection may override it.
        /// </summary>
        internal virtual void RecurringItemOccurrenceRemoved(TItem item)
        {
        }

        /// <summary>
        /// Set or get the boundaries used for expanding recurring items
        /// </summary>
        public TimeInterval[] Boundaries
        {
            get { return boundaries; }
            // Setting this to null or to an empty array turns expansion off for Count and the
            // enumerators.
            set { boundaries = value; }
        }

        internal bool ExpandingMode
        {
            get
            {
                return boundaries != null && boundaries.Length > 0;
            }
        }

        /// <summary>
        /// Used as the cap for each recurring item when a query gives no limit, and as the default
        /// by GenerateOccurrences(item).
        /// </summary>
        public virtual int OccurrenceCount
        {
            get
            {
                return occurrenceCount;
            }
            set
            {
                occurrenceCount = value;
            }
        }
    }
}
