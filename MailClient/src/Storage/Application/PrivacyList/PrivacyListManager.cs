/*
 * Stores the privacy lists of IM accounts in a repository and hands out one cached PrivacyList
 * object per stored item. Each lookup queries the repository, then reuses the cached object whose
 * repository item has the same Oid, or creates and caches a new one, so repeated calls return the
 * same instance. GetPrivacyList also creates a missing list, with default actions that depend on
 * its name.
 */
using System;
using System.Collections.Generic;
using MailClient.Storage.Data;
using MailClient.Storage.Query;
using MailClient.Accounts;
using MailClient.IM;

namespace MailClient.Storage.Application.PrivacyList
{
    public class PrivacyListManager
    {
        private IPrivacyListRepository privacyListRepository;
        /// <summary>
        /// Searched linearly by Oid; this class adds entries and never removes them.
        /// </summary>
        private List<PrivacyList> listCachedPrivacyLists;

        internal PrivacyListManager()
        {
            privacyListRepository = RepositoryFactory.PrivacyListRepository;
            listCachedPrivacyLists = new List<PrivacyList>();
        }

        /// <summary>
        /// Writes a new repository item without touching the cache; a list with no account is
        /// stored with an empty account string.
        /// </summary>
        public void AddPrivacyList(PrivacyList privacyList)
        {
            this.privacyListRepository.Add(new IPrivacyListRepositoryItem[] { 
                new PrivacyListRepositoryItem(privacyList.Account != null ? privacyList.Account.Configuration.ConfigurationUID : "",
                privacyList.Name, privacyList.Flags) });       
        }

        /// <summary>
        /// Runs lazily: the query starts when enumeration begins, and only the items actually
        /// enumerated are looked up in or added to the cache.
        /// </summary>
        public IEnumerable<PrivacyList> GetPrivacyLists(IIMAccount account)
        {
            // account must not be null, since its configuration is read to build the query.
            foreach (IPrivacyListRepositoryItem storageItem in privacyListRepository.Find(new QueryDefinition(new FieldQuery("account", account.Configuration.ConfigurationUID))))
            {
                PrivacyList tempList = findPrivacyListInCache(storageItem);
                if (tempList == null)
                {
                    tempList = new PrivacyList(storageItem);
                    listCachedPrivacyLists.Add(tempList);
                }
                yield return tempList;
            }
        }

        /// <summary>
        /// Matches on the repository Oid rather than the reference, so a freshly queried item maps
        /// to the object already handed out.
        /// </summary>
        private PrivacyList findPrivacyListInCache(IPrivacyListRepositoryItem storageItem)
        {
            foreach (PrivacyList list in listCachedPrivacyLists)
            {
                if (list.privacyListRepositoryItem.Oid == storageItem.Oid)
                {
                    return list;
                }
            }

            return null;
        }

        public PrivacyList GetPrivacyList(IIMAccount account, string name)
        {

            // Both account and name conditions go into one query, and only the first result is
            // used, since the loop returns on its first pass.
            foreach (IPrivacyListRepositoryItem storageItem in privacyListRepository.Find(new QueryDefinition(
                new BooleanQuery(true, new FieldQuery("account", account.Configuration.ConfigurationUID),
               new FieldQuery("name", name)))))
            {
                PrivacyList list = findPrivacyListInCache(storageItem);
                if (list == null)
                {
                    list = new PrivacyList(storageItem);
                    listCachedPrivacyLists.Add(list);
                }
                return list;
            }

            PrivacyListFlags defaultListFlags;

            // Example: "invisibility" gets DenyPresenceOutAsDefaultAction in place of the allow;
            // every other name allows presence in, presence out and messages.
            if (name == "invisibility")
            {
                defaultListFlags = PrivacyListFlags.AllowPresenceInAsDefaultAction
                                    | PrivacyListFlags.DenyPresenceOutAsDefaultAction
                                    | PrivacyListFlags.AllowMessagesAsDefaultAction;
            }
            else
            {
                defaultListFlags = PrivacyListFlags.AllowPresenceInAsDefaultAction
                                    | PrivacyListFlags.AllowPresenceOutAsDefaultAction
                                    | PrivacyListFlags.AllowMessagesAsDefaultAction;
            }

            // Add returns the stored items; the first is wrapped, cached and returned, and if Add
            // returns none, null is returned.
            foreach (var storageItem in privacyListRepository.Add(new IPrivacyListRepositoryItem[] { new PrivacyListRepositoryItem(account != null ? account.Configuration.ConfigurationUID : "", name, defaultListFlags) }))
            {
                PrivacyList list = new PrivacyList(storageItem);
                listCachedPrivacyLists.Add(list);
                return list;
            }

            return null;
        }

    }
}
