/*
 * Mail item backed by the SQLite store, whose category relations are loaded lazily from
 * categoryStore and whose relation changes are passed on to it. A null categoryRelations field
 * means the relations are not loaded yet; the first read or add fills it through LoadRelations
 * under instanceLock. With a null store the item acts as detached: reads give an empty list, and
 * adds only touch a list that is already loaded. Copy produces a plain MailRepositoryItem with
 * cloned relations and no link to any store.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using MailClient.Mail;

namespace MailClient.Storage.Data.SQLite
{
    internal class DbMailRepositoryItem : global::MailClient.Storage.Data.MailRepositoryItem
    {
        internal DbMailRepository store;
        internal ICategoryRepository categoryStore;

        public DbMailRepositoryItem(ulong oid, DbMailRepository store, ICategoryRepository categoryStore, IMailEnvelope envelope, IMimePart structure, MailFlags flags, MailType type, long size, long operationsPerformed, TimeSpan editTime, string accountId, ulong folderId, object uniqueId, object versionId, ulong synchronizationFlags, ulong oldFolderId, DateTime receivedDate, CategoryRelationList categoryRelations)
            : base(oid, envelope, structure, flags, type, size, operationsPerformed, editTime, accountId, folderId, uniqueId, versionId, synchronizationFlags, oldFolderId, receivedDate, categoryRelations)
        {
            this.store = store;
            this.categoryStore = categoryStore;
        }

        /// <summary>
        /// Relations start null so they are loaded from the category store on first access.
        /// </summary>
        public DbMailRepositoryItem(ulong oid, DbMailRepository store, ICategoryRepository categoryStore, IMailEnvelope envelope, IMimePart structure, MailFlags flags, MailType type, long size, long operationsPerformed, TimeSpan editTime, string accountId, ulong folderId, object uniqueId, object versionId, ulong synchronizationFlags, ulong oldFolderId, DateTime receivedDate)
            : this(oid, store, categoryStore, envelope, structure, flags, type, size, operationsPerformed, editTime, accountId, folderId, uniqueId, versionId, synchronizationFlags, oldFolderId, receivedDate, null)
        {
        }
        /// <summary>
        /// Takes every field value from item but passes null for the relations, so they come from
        /// categoryStore on first access instead of from item.
        /// </summary>
        public DbMailRepositoryItem(ulong oid, DbMailRepository store, ICategoryRepository categoryStore, IMailRepositoryItem item)
            : base(oid, item.Envelope, item.Structure, item.Flags, item.Type, item.Size, item.OperationsPerformed, item.EditTime, item.AccountId, item.FolderId, item.UniqueId, item.VersionId, item.SynchronizationFlags, item.OldFolderId, item.ReceivedDate, null)
        {
            this.store = store;
            this.categoryStore = categoryStore;
        }

        public override ICollection<CategoryRelation> CategoryRelations
        {
            get
            {
                // The check is on store, yet loading below uses categoryStore, so both must be set
                // for relations to load.
                if (this.store == null)
                    return new List<CategoryRelation>().AsReadOnly();

                // The lock keeps two threads from both loading the list and assigning it at once.
                lock (instanceLock)
                {
                    if (this.categoryRelations == null)
                        this.categoryRelations = this.categoryStore.LoadRelations(this);
                    // Returns a read-only snapshot copy, so callers can enumerate while other
                    // threads add or remove relations.
                    return new List<CategoryRelation>(this.categoryRelations).AsReadOnly();
                }
            }
        }

        public override IEnumerable<CategoryRelation> AddCategoryRelation(IEnumerable<CategoryRelation> items)
        {
            lock (instanceLock)
            {
                if (this.store != null)
                {
                    // The list is loaded first so the store receives the current relations along
                    // with the new items.
                    if (this.categoryRelations == null)
                        this.categoryRelations = this.categoryStore.LoadRelations(this);
                    // The returned sequence comes from the store and need not be items itself.
                    var retVal = this.categoryStore.AddRelation(this, items, this.categoryRelations);
                    return retVal;
                }
                else
                {
                    // Without a store, items are kept only if the list already exists; on a null
                    // list they are not stored but are still returned.
                    if (this.categoryRelations != null)
                    {
                        this.categoryRelations.AddRange(items);
                    }
                    return items;
                }


            }
        }

        public override bool RemoveCategoryRelation(IEnumerable<CategoryRelation> items)
        {
            lock (instanceLock)
            {
                bool retVal = false;

                // Only an already loaded list is edited; removal never triggers a load.
                if (this.categoryRelations != null)
                {
                    foreach (CategoryRelation item in items)
                    {
                        if (!this.categoryRelations.Remove(item))
                            retVal = true;
                    }
                }
                if (this.store != null)
                {
                    // Sent to the store whether or not the local list was loaded, so stored
                    // relations are removed in both cases.
                    this.categoryStore.RemoveRelations(items);
                }
                return retVal;
            }
        }

        /// <summary>
        /// Creates a shallow copy of this object
        /// </summary>
        /// <returns>Returns a shallow copy of the current repository item.</returns>
        public override IRepositoryItem Copy()
        {
            // Reading CategoryRelations loads the relations if needed, and its snapshot supplies
            // the count used as the initial capacity.
            CategoryRelationList categoryRelations = new CategoryRelationList(this.CategoryRelations.Count);
            foreach (CategoryRelation rel in this.CategoryRelations)
            {
                // Each relation is copied with 0 as its first argument, just as the copied item
                // itself is created with oid 0.
                categoryRelations.Add(new CategoryRelation(0, rel));
            }
            // The copy is a base MailRepositoryItem, so it has no store and keeps its relations
            // only in memory.
            return new MailRepositoryItem(0, Envelope, Structure, Flags, Type, Size, OperationsPerformed, EditTime, AccountId, FolderId, UniqueId, VersionId, SynchronizationFlags, OldFolderId, ReceivedDate, categoryRelations);
        }
    }
}
