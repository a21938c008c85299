/*
 * Generic contracts for item folders and their item collections. A folder exposes its collection
 * through Items, creates sorted views and query-filtered folders, and raises events as items are
 * added, removed or changed. The collection adds bulk add and remove, plus moving and copying
 * items to another folder.
 */
using System;
using System.Collections.Generic;

using MailClient.Storage.Query;

namespace MailClient.Storage.Application
{
    /// <summary>
    /// The self-referencing constraint makes TItemCollection the collection type that implements
    /// this interface.
    /// </summary>
    public interface IItemCollection<TItem, TFolder, TItemCollection> : ICollection<TItem>
        where TItemCollection : IItemCollection<TItem, TFolder, TItemCollection>
    {
        void AddRange(IEnumerable<TItem> items);
        bool RemoveRange(IEnumerable<TItem> items);
        void Move(TItem item, TFolder destinationFolder);
        void MoveRange(IEnumerable<TItem> items, TFolder destinationFolder);
        void Copy(TItem item, TFolder destinationFolder);
        void CopyRange(IEnumerable<TItem> items, TFolder destinationFolder);
    }

    /// <summary>
    /// Here TItemCollection only has to be an ICollection of TItem, a looser constraint than the
    /// one on IItemCollection.
    /// </summary>
    public interface IItemFolder<TItem, TFolder, TItemCollection>
        where TItemCollection : ICollection<TItem>
    {
        TFolder CreateFilteredFolder(QueryDefinition query);
        IItemCollectionView<TItem> CreateView(IUIDispatcher dispatcher, SortField sortOrder);

        event EventHandler<ItemEventArgs<TItem>> NewItems;
        event EventHandler<ItemEventArgs<TItem>> RemovingItems;
        event EventHandler<ItemEventArgs<TItem>> RemoveItems;
        event EventHandler<ItemPropertyChangedEventArgs<TItem>> RefreshItems;

        TItemCollection Items { get; }

        void Activate();
        void Deactivate();
    }
}
