using System;
using System.Collections.Generic;
using MailClient.Storage;

namespace MailClient.Accounts
{
    /// <summary>
    /// The accounts of the profile; enumeration skips deleted ones.
    /// </summary>
    public interface IAccountCollection : IEnumerable<IAccount>
    {
        event EventHandler<ItemEventArgs<IAccount>> AccountsAdded;
        /// <summary>
        /// Returns the account with the id, or null.
        /// </summary>
        IAccount GetAccountById(int id);
        /// <summary>
        /// Stores the account's configuration and adds the account.
        /// </summary>
        void Add(IAccount item);
    }
}
