/*
 * A privacy list backed by the SQLite repository that loads its items from the store only on the
 * first read of Items and then caches them. Without a store it reports an empty list.
 */
using System;
using System.Collections.Generic;

using MailClient.Utils;
using MailClient.IM;

namespace MailClient.Storage.Data.SQLite
{
    internal class DbPrivacyListRepositoryItem : PrivacyListRepositoryItem
    {
        internal DbPrivacyListRepository store;

        public DbPrivacyListRepositoryItem(ulong oid, DbPrivacyListRepository store,
            string accountId, string name, PrivacyListFlags flags)
            : base(oid, accountId, name, flags)
        {
            this.store = store;
            // Left null so the first read of Items loads the list from the store.
            items = null;
        }

        /// <summary>
        /// Copies account, name and flags from another list; its items are not copied and come from
        /// the store instead.
        /// </summary>
        public DbPrivacyListRepositoryItem(ulong oid, DbPrivacyListRepository store, IPrivacyListRepositoryItem privacyList)
            : base(oid, privacyList.AccountId, privacyList.Name, privacyList.Flags)
        {
            this.store = store;
            items = null;
        }

        /// <summary>
        /// The result is a plain PrivacyListRepositoryItem with oid 0, not tied to the store.
        /// </summary>
        public override IRepositoryItem Copy()
        {
            // The base copy takes its items from Items, so they are loaded from the store first.
            return base.Copy();
        }

        public override ICollection<PrivacyItemRepositoryItem> Items
        {
            get
            {
                if (store == null)
                    return new List<PrivacyItemRepositoryItem>().AsReadOnly();

                if (items == null)
                    items = store.LoadPrivacyItems(this);

                // Unlike the base, this returns a copy, so a collection the caller holds does not
                // change when the cached list later does.
                return new List<PrivacyItemRepositoryItem>(items).AsReadOnly();
            }
        }

        public override IEnumerable<PrivacyItemRepositoryItem> AddPrivacyItem(
            IPrivacyListRepositoryItem parentItem, IEnumerable<IPrivacyItem> newItems)
        {
            return RepositoryFactory.PrivacyListRepository.AddPrivacyItem(parentItem, newItems, items);
        }
    }
}
