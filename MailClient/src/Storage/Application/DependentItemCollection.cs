using System.Collections;
using System.Collections.Generic;

using MailClient.Collections;
using MailClient.Storage.Data;

namespace MailClient.Storage.Application {
	/// <summary>
	/// Provides access to a collection of dependent items.
	/// </summary>
	public abstract class DependentItemCollection<TDependentItem, TItem, TStorageItem>
		: ICollection<TDependentItem>
			where TDependentItem: class
			where TItem: Item<TItem, TStorageItem>, new()
			where TStorageItem: IRepositoryItemWithFolder, IRepositoryItemWithAccount, ISynchronizableRepositoryItem
	{
		/// <summary>
		/// Caches one application wrapper per data record so enumeration hands out the same
		/// instance each time; DependentObjectRemoved drops an entry when its record goes away.
		/// </summary>
		internal Dictionary<RepositoryItem, TDependentItem> items = new Dictionary<RepositoryItem, TDependentItem>();

		/// <summary>
		/// Parent item of this collection.
		/// </summary>
		protected TItem parentItem;

		/// <summary>
		/// Initializes a new instance of the DependentItemCollection class.
		/// </summary>
		public DependentItemCollection(TItem parentItem)
		{
			this.parentItem = parentItem;
		}

		internal void DependentObjectRemoved(RepositoryItem repositoryItem)
		{
			items.Remove(repositoryItem);
		}

		/// <summary>
		/// Gets the number of elements in the collection.
		/// </summary>
		public abstract int Count
		{
			get;
		}

		/// <summary>
		/// Adds an item to the collection.
		/// </summary>
		public virtual void Add(TDependentItem item)
		{
			// Add stores a copy made by CreateApplicationItem, not the passed object, so a later
			// Contains(item) on the original returns false.
			parentItem.BeginUpdate();
			parentItem.UpdateAdd(CreateApplicationItem(item));
			parentItem.EndUpdate();
		}

		/// <summary>
		/// Removes all items from the collection.
		/// </summary>
		public virtual void Clear()
		{
			parentItem.BeginUpdate();
			// Removes while enumerating this collection; this relies on the parent applying
			// removals only at EndUpdate, otherwise the underlying list changes mid-loop.
			foreach (TDependentItem item in this)
			{
				parentItem.UpdateRemove(item);
			}
			parentItem.EndUpdate();
		}


		/// <summary>
		/// Determines whether an item is in the collection.
		/// </summary>
		public bool Contains(TDependentItem item)
		{
			foreach (TDependentItem value in this)
			{
				// Reference comparison only; two wrappers holding equal values do not match.
				if (value == (object)item)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Copies the collection to an array, starting at a particular array index.
		/// </summary>
		public void CopyTo(TDependentItem[] array, int arrayIndex)
		{
			foreach (TDependentItem item in this)
			{
				// No bounds check is made beyond the array's own, so a short array throws partway
				// through after some elements are already copied.
				array[arrayIndex++] = item;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the collection is read-only.
		/// </summary>
		public bool IsReadOnly
		{
			get { return false; }
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		public abstract IEnumerator<TDependentItem> GetEnumerator();

		/// <summary>
		/// Removes a specific item from the collection.
		/// </summary>
		public virtual bool Remove(TDependentItem item)
		{
			parentItem.BeginUpdate();
			parentItem.UpdateRemove(item);
			parentItem.EndUpdate();
			// Always reports true, even when the item was not in the collection.
			return true;
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		
		/// <summary>
		/// Returns an item that is a copy of the specified object.
		/// </summary>
		protected abstract TDependentItem CreateApplicationItem(TDependentItem item);
	}

}
