using System;
using System.Collections.Generic;
using System.Collections;

using MailClient.Storage.Data;
using MailClient.Storage.Query;
using MailClient.Storage.Synchronization;
using MailClient.Storage.Synchronization.Servers;

using MailClient.Accounts;

namespace MailClient.Storage.Application
{
	/// <summary>
	/// Represents a collection of <see cref="Item{TItem, TFolder, TItemCollection, TStorageItem}"/> s.
	/// </summary>
	/// <typeparam name="TItem">
	/// The <see cref="Item{TItem, TFolder, TItemCollection, TStorageItem}"/>.
	/// </typeparam>
	/// <typeparam name="TFolder">
	/// The <see cref="ItemFolder{TItem, TFolder, TItemCollection, TStorageItem}"/> that <typeparamref name="TItem"/> resides in.
	/// </typeparam>
	/// <typeparam name="TStorageItem">
	/// The <see cref="IRepositoryItem"/> type.
	/// </typeparam>
	public abstract class ItemCollection<TItem, TFolder, TItemCollection, TStorageItem> : IItemCollection<TItem, TFolder, TItemCollection>
		where TItem : Item<TItem, TFolder, TItemCollection, TStorageItem>, new()
		where TFolder : ItemFolder<TItem, TFolder, TItemCollection, TStorageItem>
		where TItemCollection : ItemCollection<TItem, TFolder, TItemCollection, TStorageItem>
		where TStorageItem : IRepositoryItemWithFolder
	{
		#region Fields

		/// <summary>
		/// The folder the collection resides in.
		/// </summary>
		protected TFolder folder;

		#endregion

		#region Properties

		/// <summary>
		/// Gets the data object of this instance.
		/// </summary>
		protected IRepository<TStorageItem> dataObject
		{
			get
			{
				// Null when the repository is not an IRepository of TStorageItem; the callers
				// below treat null as a deleted folder.
				return this.folder.dataObject.ItemRepository as IRepository<TStorageItem>;
			}
		}

		/// <summary>
		/// Specifies that this collection is not read-only.
		/// </summary>
		public bool IsReadOnly
		{
			get { return false; }
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Gets the number of items.
		/// </summary>
		public virtual int Count
		{
			get
			{
				if (this.dataObject == null)
				{
					return 0;
				}
				// Synchronize runs before counting so items pending on the server are reflected.
				this.folder.Synchronize();
				// The store count is a long; the cast truncates it to int for ICollection.Count.
				return (int)this.dataObject.GetCount(this.folder.dataObject.ItemQuery);
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ItemCollection{TItem, TFolder, TItemCollection, TStorageItem}"/> class.
		/// </summary>
		/// <param name="folder">The folder the collection resides in.</param>
		internal ItemCollection(TFolder folder)
		{
			this.folder = folder;
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Adds an <see cref="Item{TItem, TFolder, TItemCollection, TStorageItem}"/> to the collection.
		/// </summary>
		/// <param name="item">
		/// The <see cref="Item{TItem, TFolder, TItemCollection, TStorageItem}"/> to add.
		/// </param>
		public virtual void Add(TItem item)
		{
			lock (this.folder.instanceLock)
			{
				if (this.dataObject == null)
				{
					throw new MailExceptions.OperationException(Resources.Storage.Application_base.FolderHasBeenDeleted);
				}
				// Each returned storage item is bound back to the one item passed in;
				// GetItemFolder may place it in a different folder than this one.
				foreach (TStorageItem newItem in this.dataObject.Add(new TStorageItem[] { this.folder.CreateStorageObject(item) }))
				{
					item.dataObject = newItem;
					item.folder = this.folder.GetItemFolder(newItem);

					// If the folder has a synchronizer, we use it to add the item.
					if (this.folder.ItemSynchronizer != null)
					{
						// The synchronizer gets the folder the item actually landed in, which may
						// differ from this.folder.
						this.folder.ItemSynchronizer.Add(item.Folder, new TStorageItem[] { item.dataObject });
					}
				}
			}
		}

		/// <summary>
		/// Adds a number of <see cref="Item{TItem, TFolder, TItemCollection, TStorageItem}"/> s to the collection.
		/// </summary>
		/// <param name="items">
		/// The <see cref="Item{TItem, TFolder, TItemCollection, TStorageItem}"/> s to add.
		/// </param>
		public virtual void AddRange(IEnumerable<TItem> items)
		{
			lock (this.folder.instanceLock)
			{
				if (this.dataObject == null)
				{
					throw new MailExceptions.OperationException(Resources.Storage.Application_base.FolderHasBeenDeleted2);
				}
				List<TStorageItem> rangeWithStorageObjects = new List<TStorageItem>();
				foreach (TItem item in items)
				{
					rangeWithStorageObjects.Add(this.folder.CreateStorageObject(item));
				}

				// Items are paired with results by position, so the repository must return added
				// items in the order they were given.
				IEnumerable<TStorageItem> newItems = this.dataObject.Add(rangeWithStorageObjects);
				// items is enumerated a second time here, so it must yield the same sequence on
				// repeated enumeration.
				using (IEnumerator<TItem> itemEnumerator = items.GetEnumerator())
				{
					foreach (TStorageItem item in newItems)
					{
						// If the repository returned more items than were passed, Current is read
						// past the end.
						itemEnumerator.MoveNext();
						itemEnumerator.Current.dataObject = item;
						itemEnumerator.Current.folder = this.folder.GetItemFolder(item);
					}
				}

				// If the folder has a synchronizer, we use it to add the items.
				foreach (TItem item in items)
				{
					if (this.folder.ItemSynchronizer != null)
					{
						this.folder.ItemSynchronizer.Add(item.Folder, newItems);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Removes an <see cref="Item{TItem, TFolder, TItemCollection, TStorageItem}"/> from its folder's collection.
		/// </summary>
		/// <param name="item">
		/// The <see cref="Item{TItem, TFolder, TItemCollection, TStorageItem}"/> to remove.
		/// </param>
		public virtual bool Remove(TItem item)
		{
			lock (this.folder.instanceLock)
			{
				// An item that lives in another folder is left alone and reported as not removed.
				if (item.Folder != this.folder)
				{
					return false;
				}

				// If the folder has a synchronizer, we use it to remove the item.
				if (this.folder.ItemSynchronizer != null)
				{
					// When the removal is pending on the server, the local record is kept until
					// the synchronizer completes it.
					if (this.folder.ItemSynchronizer.Remove(item.Folder, new TStorageItem[] { item.dataObject }) == RemoveResult.RemovePending)
					{
						return true;
					}
				}

				this.dataObject.Remove(new TStorageItem[] { item.dataObject });
				return true;
			}
		}

		/// <summary>
		/// Removes one or more <see cref="Item{TItem, TFolder, TItemCollection, TStorageItem}"/> s from their respective folders' collections.
		/// </summary>
		/// <param name="items">
		/// The <see cref="Item{TItem, TFolder, TItemCollection, TStorageItem}"/> s to remove.
		/// </param>
		public virtual bool RemoveRange(IEnumerable<TItem> items)
		{
			lock (this.folder.instanceLock)
			{
				if (this.dataObject == null)
				{
					throw new MailExceptions.OperationException(Resources.Storage.Application_base.FolderHasBeenDeleted3);
				}
				
				// Items are grouped by their own folder, so one call can remove from several
				// folders, each using its own synchronizer.
				Dictionary<TFolder, List<TStorageItem>> platos = new Dictionary<TFolder, List<TStorageItem>>();
				foreach (TItem item in items)
				{
					List<TStorageItem> storageItems = null;
					if (!platos.ContainsKey(item.Folder))
					{
						platos[item.Folder] = (storageItems = new List<TStorageItem>());
					}
					else
					{
						storageItems = platos[item.Folder];
					}
					storageItems.Add(item.dataObject);
				}

				foreach (KeyValuePair<TFolder, List<TStorageItem>> plato in platos)
				{
					// If the folder has a synchronizer, we use it to remove the items.
					if (plato.Key.ItemSynchronizer != null)
					{
						if (plato.Key.ItemSynchronizer.Remove(plato.Key, plato.Value) == RemoveResult.RemovePending)
						{
							continue;
						}
					}
					// Local removal uses this collection's repository, even for groups from other
					// folders.
					this.dataObject.Remove(plato.Value);
				}
				return true;
			}
		}

		/// <summary>
		/// Copies an item to a destination folder.
		/// </summary>
		/// <param name="item">
		/// The item to copy.
		/// </param>
		/// <param name="destinationFolder">
		/// The destination folder.
		/// </param>
		public void Copy(TItem item, TFolder destinationFolder)
		{
			this.CopyRange(new TItem[] { item }, destinationFolder);
		}

		/// <summary>
		/// Copies a series of items to a destination folder.
		/// </summary>
		/// <param name="items">
		/// The items to copy.
		/// </param>
		/// <param name="destinationFolder">
		/// The destination folder.
		/// </param>
		public virtual void CopyRange(IEnumerable<TItem> items, TFolder destinationFolder)
		{
			if (this.dataObject == null)
			{
				throw new MailExceptions.OperationException(Resources.Storage.Application_base.FolderHasBeenDeleted4);
			}
			// Deleted destination folders still have their data object and are marked by a flag
			// rather than nulled.
			if (((destinationFolder).dataObject.Flags & FolderFlags.Deleted) != 0)
			{
				throw new MailExceptions.OperationException(Resources.Storage.Application_base.DestinationFolderHasBeen);
			}

			Dictionary<TFolder, List<TStorageItem>> platos = new Dictionary<TFolder, List<TStorageItem>>();
			foreach (TItem item in items)
			{
				List<TStorageItem> storageItems = null;
				if (!platos.ContainsKey(item.Folder))
				{
					platos[item.Folder] = (storageItems = new List<TStorageItem>());
				}
				else
				{
					storageItems = platos[item.Folder];
				}
				storageItems.Add(item.dataObject);
			}

			try
			{

				// Prefetch items from remote servers
				foreach (KeyValuePair<TFolder, List<TStorageItem>> plato in platos)
				{
					if (plato.Key.ItemSynchronizer != null
						&& destinationFolder.AccountFolder != plato.Key.AccountFolder)
					{
						// Items are fetched in full only when they cross accounts, because the
						// copy cannot be made on the same server.
						plato.Key.ItemSynchronizer.PrefetchItems(plato.Key, plato.Value);
					}
				}
	
				List<TItem> createdItems = new List<TItem>();
				foreach (KeyValuePair<TFolder, List<TStorageItem>> plato in platos)
				{
					List<RepositoryItemPair<TStorageItem>> itemPairs = new List<RepositoryItemPair<TStorageItem>>();
					foreach (TStorageItem sourceItem in plato.Value)
					{
						TStorageItem item = (TStorageItem)sourceItem.Copy();
						itemPairs.Add(new RepositoryItemPair<TStorageItem>(item, sourceItem));
						createdItems.Add(destinationFolder.CreateItemObject(item));
					}
					if (destinationFolder.AccountFolder != plato.Key.AccountFolder
						&& typeof(IRepositoryItemWithAccount).IsAssignableFrom(typeof(TStorageItem)))
					{
						// Copies into another account take that account's ID, or the fallback mail
						// account if the folder has none; the sync IDs are cleared so the copies
						// are treated as new on the destination server.
						string accountId = (destinationFolder.AccountFolder.Account ?? AccountManager.Instance.FallbackMailAccount).Configuration.ConfigurationUID;
						foreach (RepositoryItemPair<TStorageItem> i in itemPairs)
						{
							(i.Item as IRepositoryItemWithAccount).AccountId = accountId;
							(i.Item as ISynchronizableRepositoryItem).UniqueId = null;
							(i.Item as ISynchronizableRepositoryItem).VersionId = null;
						}
					}
					
					// Let the item synchronizer for the collection's folder to handle the rest
					// of the copy operation.
					if (plato.Key.ItemSynchronizer != null)
					{
						// The synchronizer sees the source and copy pairs before the copies are
						// stored locally.
						plato.Key.ItemSynchronizer.Copy(plato.Key, itemPairs, destinationFolder);
					}
				}
				// The copies are stored in one batch after every group is processed, so a failure
				// in any group leaves none of the copies stored.
				destinationFolder.Items.AddRange(createdItems);
			}
			catch (MailExceptions.OperationException ex)
			{
				throw new MailExceptions.OperationException(string.Format(Resources.Storage.Application_base.UnableToCompleteMoveOperation0, ex.Message), ex);
			}
		}

		/// <summary>
		/// Changes the destination folder of the item.
		/// </summary>
		/// <param name="item">The item to move.</param>
		/// <param name="destinationFolder">The destination folder.</param>
		public virtual void Move(TItem item, TFolder destinationFolder)
		{
			this.MoveRange(new TItem[] { item }, destinationFolder);
		}

		/// <summary>
		/// Changes the destination folder of a range of items.
		/// </summary>
		/// <param name="items">The items to move.</param>
		/// <param name="destinationFolder">The destination folder.</param>
		public virtual void MoveRange(IEnumerable<TItem> items, TFolder destinationFolder)
		{
			// Moving the items only makes sense if they are being moved to a different folder.
			if (destinationFolder != this.folder)
			{

				lock (this.folder.instanceLock)
				{
					// Cannot move items from a folder that has been deleted.
					if (this.dataObject == null)
					{
						throw new MailExceptions.OperationException(Resources.Storage.Application_base.FolderHasBeenDeleted5);
					}

					// Cannot move items to a folder that has been deleted.
					if (((destinationFolder).dataObject.Flags & FolderFlags.Deleted) != 0)
					{
						throw new MailExceptions.OperationException(Resources.Storage.Application_base.DestinationFolderHasBeen2);
					}

					// We split the items up in groups based on what previous folder they came from.
					// Some synchronizers might handle different source folders differently, since each
					// source folders invoke a different underlying folder on the server.

					Dictionary<TFolder, KeyValuePair<List<TItem>, List<TStorageItem>>> platos =
						new Dictionary<TFolder, KeyValuePair<List<TItem>, List<TStorageItem>>>();

					foreach (TItem item in items)
					{
						// Set the MoveFolderId of the item object (used for replication/merging).
						item.dataObject.MoveFolderId = item.dataObject.FolderId;

						KeyValuePair<List<TItem>, List<TStorageItem>> plato = new KeyValuePair<List<TItem>, List<TStorageItem>>();
						// Grouping uses item.Folder but lookup uses item.folder; both refer to the
						// item's current folder.
						if (!platos.ContainsKey(item.Folder))
						{
							platos[item.Folder] = plato = new KeyValuePair<List<TItem>, List<TStorageItem>>(new List<TItem>(), new List<TStorageItem>());
						}
						else
						{
							plato = platos[item.folder];
						}
						plato.Key.Add(item);
						plato.Value.Add(item.dataObject);
					}

					// Let each synchronizer unique to the source folders handle the move operation.
					foreach (KeyValuePair<TFolder, KeyValuePair<List<TItem>, List<TStorageItem>>> plato in platos)
					{
						if (plato.Key.ItemSynchronizer != null)
						{
							MoveResult result;
							try
							{
								result = plato.Key.ItemSynchronizer.Move(plato.Key, plato.Value.Value, destinationFolder);
							}
							catch (MailExceptions.OperationException ex)
							{
								throw new MailExceptions.OperationException(string.Format(Resources.Storage.Application_base.UnableToCompleteMoveOperation0, ex.Message), ex);
							}
							if (result == MoveResult.DeleteAndCopy)
							{
								// Copy and delete the items.
								this.CopyRange(plato.Value.Key, destinationFolder);
								// With DeleteAndCopy the move becomes copy plus delete; clearing
								// the storage list makes the second pass skip this group.
								this.RemoveRange(plato.Value.Key);
								plato.Value.Value.Clear();
							}
						}
					}

					// Let all other synchronizers handle the move operation in whatever way.
					foreach (KeyValuePair<TFolder, KeyValuePair<List<TItem>, List<TStorageItem>>> plato in platos)
					{
						KeyValuePair<List<TItem>, List<TStorageItem>> tcPlato = plato.Value;
						// Groups already handled by copy and delete are skipped.
						if (tcPlato.Value.Count == 0)
						{
							continue;
						}
						
						// Reset parent account ID to that of the receiving service
						if (destinationFolder.AccountFolder != plato.Key.AccountFolder
							&& typeof(IRepositoryItemWithAccount).IsAssignableFrom(typeof(TStorageItem)))
						{
							string accountId = (destinationFolder.AccountFolder.Account ?? AccountManager.Instance.FallbackMailAccount).Configuration.ConfigurationUID;
							foreach (TItem item in plato.Value.Key)
							{
								(item.dataObject as IRepositoryItemWithAccount).AccountId = accountId;
								(item.dataObject as ISynchronizableRepositoryItem).UniqueId = null;
								(item.dataObject as ISynchronizableRepositoryItem).VersionId = null;
							}
						}

						// If the result is DefaultAction, update the source items to use the new folder instead.
						foreach (TItem item in plato.Value.Key)
						{
							item.dataObject.FolderId = destinationFolder.dataObject.Oid;
							item.folder = destinationFolder;
						}

						// If an account update is needed, we forcibly update the account ID as well.
						if (destinationFolder.AccountFolder != plato.Key.AccountFolder
							&& typeof(IRepositoryItemWithAccount).IsAssignableFrom(typeof(TStorageItem)))
						{
							// Across accounts, the account and sync ID fields are written too,
							// matching the values reset above.
							this.dataObject.Modify(plato.Value.Value, new string[] { "folder", "account", "syncUid", "syncVid" });
						}
						else
						{
							this.dataObject.Modify(plato.Value.Value, "folder");
						}

						// If we have moved to another service, ensure the item is placed in the outbox.
						if (destinationFolder.ItemSynchronizer != null && destinationFolder.ItemSynchronizer != plato.Key.ItemSynchronizer)
						{
							destinationFolder.ItemSynchronizer.Add(destinationFolder, plato.Value.Value);
						}
					}
				}
			}
		}

		/// <summary>
		/// Determines whether a specific item is contained in this collection.
		/// </summary>
		/// <param name="item">
		/// The item to test for.
		/// </param>
		public virtual bool Contains(TItem item)
		{
			if (this.dataObject == null)
			{
				return false;
			}
			// Counts only rows matching both the folder's query and the item's ID, formatted with
			// the invariant culture.
			return this.dataObject.GetCount(QueryDefinition.Merge
				(this.folder.dataObject.ItemQuery, new QueryDefinition(new FieldQuery("id", item.dataObject.Oid.ToString
				(System.Globalization.CultureInfo.InvariantCulture))))) > 0;
		}

		/// <summary>
		/// Gets an enumerator that iterates through the collection.
		/// </summary>
		public virtual IEnumerator<TItem> GetEnumerator()
		{
			if (this.dataObject != null)
			{
				this.folder.Synchronize();
				// Items are built lazily, so Synchronize and the query run on the first MoveNext,
				// not when the method is called.
				foreach (TStorageItem item in this.dataObject.Find(this.folder.dataObject.ItemQuery))
				{
					yield return this.folder.CreateItemObject(item);
				}
			}
		}

		/// <summary>
		/// Gets an enumerator that iterates through the collection.
		/// </summary>
		internal virtual IEnumerator<TItem> GetEnumerator(QueryDefinition customQuery)
		{
			if (this.dataObject != null)
			{
				this.folder.Synchronize();
				foreach (TStorageItem item in this.dataObject.Find(customQuery))
				{
					yield return this.folder.CreateItemObject(item);
				}
			}
		}

		/// <summary>
		/// Gets an enumerator that iterates through the collection.
		/// </summary>
		internal virtual IEnumerator<TItem> GetEnumerator(QueryDefinition customQuery, bool invokeSynchronize)
		{
			if (this.dataObject != null)
			{
				// Callers can skip the server round-trip when they only need locally stored items.
				if (invokeSynchronize)
				{
					this.folder.Synchronize();
				}
				foreach (TStorageItem item in this.dataObject.Find(customQuery))
				{
					yield return this.folder.CreateItemObject(item);
				}
			}
		}

		/// <summary>
		/// Gets an enumerator that iterates through the collection.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		/// <summary>
		/// Copies the contents of the collection to the specified array, starting at the specified index.
		/// </summary>
		/// <param name="array">The destination array.</param>
		/// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
		public void CopyTo(TItem[] array, int arrayIndex)
		{
			using (IEnumerator<TItem> enumerator = this.GetEnumerator())
			{
				// Copying stops at the end of the array; extra items are silently dropped, not
				// reported.
				for (int i = arrayIndex; i < array.Length && enumerator.MoveNext(); i++)
				{
					array[i] = enumerator.Current;
				}
			}
		}

		/// <summary>
		/// Clears the collection.
		/// </summary>
		/// <remarks>
		/// Clears are not allowed on item collections, use Items.RemoveRange(folder.Items) instead.
		/// </remarks>
		public void Clear()
		{
			// Clear always throws; items must be removed through RemoveRange so the synchronizers
			// take part.
			throw new MailExceptions.OperationException(Resources.Storage.Application_base.InvalidOperation);
		}

		#endregion
	}
}
