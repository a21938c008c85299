/*
 * Generic contract for accounts that fetch items of type TItem, either blocking or asynchronously.
 * Received items go to a caller-supplied handler as ItemEventArgs. Each pair of calls has an
 * overload taking explicit Credentials.
 */
using System;

namespace MailClient.Accounts
{
    public interface IReceiveAccount<TItem> : IAccount
    {
        void Receive(EventHandler<MailClient.Storage.ItemEventArgs<TItem>> receivedItem);
        void ReceiveAsync(EventHandler<MailClient.Storage.ItemEventArgs<TItem>> receivedItem);
        void Receive(EventHandler<MailClient.Storage.ItemEventArgs<TItem>> receivedItem, Credentials credentials);
        void ReceiveAsync(EventHandler<MailClient.Storage.ItemEventArgs<TItem>> receivedItem, Credentials credentials);
    }
}
