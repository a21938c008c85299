using System;
using System.Collections.Generic;
using MailClient.Data.QueryObjects;
using MailClient.Storage;
using MailClient.Storage.Core;

namespace MailClient
{
    /// <summary>
    /// Represents a list of contacts.
    /// </summary>
    public abstract class ContactList
    {
        /// <summary>
        /// Gets the synchronization container for this object.
        /// </summary>
        protected object instanceLock = new object();

        /// <summary>
        /// Occurs when one or more items are added to this contact list.
        /// </summary>
        public abstract event EventHandler<ItemEventArgs<Contact>> NewItems;

        /// <summary>
        /// Occurs when one or more items are removed from this contact list.
        /// </summary>
        public abstract event EventHandler<ItemEventArgs<Contact>> RemoveItems;

        /// <summary>
        /// Occurs when one or more items in this contact list are changed.
        /// </summary>
        public abstract event EventHandler<ItemEventArgs<Contact>> RefreshItems;

        /// <summary>
        /// Gets the Contacts count.
        /// </summary>
        public abstract int Count
        {
            // Derived lists supply the count. Nothing here ties it to the NewItems and RemoveItems
            // events or to what GetContactEnumerator returns for a query.
            get;
        }

        /// <summary>
        /// Adds a specified contact to this contact list.
        /// </summary>
        public abstract void AddContact(Contact contact);

        /// <summary>
        /// Deletes a specified contact from this contact list.
        /// </summary>
        public abstract void DeleteContact(Contact contact);

        /// <summary>
        /// Gets an enumerator for this contact list using the specified query.
        /// </summary>
        public abstract IEnumerator<Contact> GetContactEnumerator(Query query);
    }
}
