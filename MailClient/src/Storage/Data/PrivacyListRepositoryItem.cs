/*
 * A privacy list belonging to an account, holding its privacy items in memory. Additions go
 * through the privacy list repository from RepositoryFactory together with the internal list.
 * Removals update both that list and the repository. Copy yields a detached duplicate with oid 0.
 */
using System;
using System.Collections.Generic;

using MailClient.Utils;
using MailClient.IM;

namespace MailClient.Storage.Data
{
    public class PrivacyListRepositoryItem : RepositoryItem, IPrivacyListRepositoryItem
    {
        /// <summary>
        /// Protected so a subclass can replace it or set it to null to load it lazily.
        /// </summary>
        protected List<PrivacyItemRepositoryItem> items = new List<PrivacyItemRepositoryItem>();

        private string accountId;
        private PrivacyListFlags flags;
        private string name;

        public PrivacyListRepositoryItem(string accountId, string name, PrivacyListFlags flags)
            : this(0, accountId, name, flags)
        { }

        public PrivacyListRepositoryItem(ulong oid, string accountId, string name, PrivacyListFlags flags) : base(oid)
        {
            this.accountId = accountId;
            this.name = name;
            this.flags = flags;
        }

        #region IPrivacyListRepositoryItem Members

        public string AccountId
        {
            get
            {
                return accountId;
            }
            set
            {
                accountId = value;
            }
        }

        public string Name
        {
            get { return name; }
        }

        public PrivacyListFlags Flags
        {
            get
            {
                return flags;
            }
            set
            {

            }
        }

        public virtual ICollection<PrivacyItemRepositoryItem> Items
        {
            // A read-only view over the live list, so later additions and removals show through
            // it.
            get { return items.AsReadOnly(); }
        }

        #endregion

        public override IRepositoryItem Copy()
        {
            // Read through the virtual Items so an override can supply the contents; the new list
            // is a shallow copy that shares the same item objects.
            List<PrivacyItemRepositoryItem> templist = new List<PrivacyItemRepositoryItem>(Items);
            PrivacyListRepositoryItem newpl = new PrivacyListRepositoryItem(0, AccountId, name, flags);
            newpl.items = templist;
            return newpl;
        }

        public virtual IEnumerable<PrivacyItemRepositoryItem> AddPrivacyItem(
            IPrivacyListRepositoryItem parentItem, IEnumerable<IPrivacyItem> newItems)
        {
            return RepositoryFactory.PrivacyListRepository.AddPrivacyItem(parentItem, newItems, items);
        }

        /// <summary>
        /// Removes the item from the list and from the repository.
        /// </summary>
        public virtual void RemovePrivacyItem(PrivacyItemRepositoryItem privacyItem)
        {
            // List.Remove returns false without error if the item is absent, and the repository
            // removal still runs.
            items.Remove(privacyItem);
            RepositoryFactory.PrivacyListRepository.RemovePrivacyItem(privacyItem);
        }
    }
}
