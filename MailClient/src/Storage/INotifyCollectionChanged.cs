using System;

namespace MailClient.Storage
{
    /// <summary>
    /// Interface that is common for all Collections that notifies others of changes.
    /// </summary>
    public interface INotifyCollectionChanged<TItem>
    {
        /// <summary>
        /// This is raised after the collection changes, with arguments describing the change.
        /// </summary>
        event EventHandler<NotifyCollectionChangedEventArgs<TItem>> CollectionChanged;
    }
}
