/*
 * Defines an abstract ICollection over items that belong to a ContactItem. Changes are not stored
 * locally but forwarded to the parent item, each inside a BeginUpdate/EndUpdate pair. Subclasses
 * supply the enumerator, Count and the conversion applied to an added item. Contains and CopyTo
 * walk the subclass enumerator.
 */
using System.Collections.Generic;
using MailClient.Storage.Data;

namespace MailClient.Storage.Application.Contact {
  public abstract class DependentItemCollection<TDependentItem> : ICollection<TDependentItem> where TDependentItem : class {
    protected ContactItem parentItem;

    public DependentItemCollection(ContactItem parentItem) {
      this.parentItem = parentItem;
    }

    /// <summary>
    /// Maps repository records to their dependent items; DependentObjectRemoved drops an entry by
    /// its record key.
    /// </summary>
    internal Dictionary<RepositoryItem, TDependentItem> items = new Dictionary<RepositoryItem, TDependentItem>();

    internal void DependentObjectRemoved(RepositoryItem repositoryItem) {
      items.Remove(repositoryItem);
    }

    public abstract int Count { get; }

    #region ICollection<TDependentItem> Members

    public void Add(TDependentItem item) {
      parentItem.BeginUpdate();
      // The parent receives the subclass-converted item from CreateApplicationItem, not the
      // caller's own instance.
      parentItem.UpdateAdd(CreateApplicationItem(item));
      parentItem.EndUpdate();
    }

    public void Clear() {
      // Snapshots the items first so the removals below do not run against a live enumeration of
      // the same collection.
      List<TDependentItem> allItems = new List<TDependentItem>(this);
      parentItem.BeginUpdate();
      foreach (TDependentItem item in allItems) {
        parentItem.UpdateRemove(item);
      }
      parentItem.EndUpdate();
    }

    public bool Contains(TDependentItem item) {
      // Compares by reference, since with only a class constraint == is a reference check here.
      foreach (TDependentItem d in this) if (d == item) return true;
      return false;
    }

    public void CopyTo(TDependentItem[] array, int arrayIndex) {
      foreach (TDependentItem d in this) array[arrayIndex++] = d;
    }

    public bool IsReadOnly {
      get { return false; }
    }

    public bool Remove(TDependentItem item) {
      parentItem.BeginUpdate();
      parentItem.UpdateRemove(item);
      parentItem.EndUpdate();
      // Returns true without checking whether the item was present.
      return true;
    }

    #endregion

    #region IEnumerable<TDependentItem> Members

    public abstract IEnumerator<TDependentItem> GetEnumerator();

    #endregion

    #region IEnumerable Members

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
      return GetEnumerator();
    }

    #endregion

    protected abstract TDependentItem CreateApplicationItem(TDependentItem item);
  }
}
