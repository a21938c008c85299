/*
 * Generic contract for accounts that send a sequence of TItem, either blocking or asynchronously.
 * Sent items are reported to a caller-supplied handler through ItemEventArgs. Each form also has
 * an overload that takes an explicit Credentials argument.
 */
using MailClient.Storage;
using System;
using System.Collections.Generic;

namespace MailClient.Accounts
{
    public interface ISendAccount<TItem> : IAccount
    {
        void Send(IEnumerable<TItem> items, EventHandler<ItemEventArgs<TItem>> sentItem);
        void SendAsync(IEnumerable<TItem> items, EventHandler<ItemEventArgs<TItem>> sentItem);
        void Send(IEnumerable<TItem> items, EventHandler<ItemEventArgs<TItem>> sentItem, Credentials credentials);
        void SendAsync(IEnumerable<TItem> items, EventHandler<ItemEventArgs<TItem>> sentItem, Credentials credentials);
    }
}
