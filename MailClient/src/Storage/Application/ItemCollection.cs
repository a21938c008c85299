/*
 * Presents the items of one folder as a mutable collection backed by a repository of storage
 * records, and optionally mirrors changes to an account synchronizer. Add, remove, copy and move
 * write records through the repository inside an EventScope and the folder's instance lock. Items
 * are grouped by their own folder so each group reaches that folder's synchronizer. Reads call
 * Synchronize first, then query the repository with the folder's query and wrap each record
 * through the subclass's CreateItemObject. While activated, the collection listens to repository
 * events and narrows them to records that match this folder's query. It then raises its own
 * NewItems, RemovingItems, RemoveItems and RefreshItems events, queued either on the caller's
 * event scope or on the shared folder task queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using MailClient.Accounts;
using MailClient.Commands;
using MailClient.Settings;
using MailClient.Storage.Data;
using MailClient.Storage.Query;
using MailClient.Storage.Synchronization;
using System.Globalization;

namespace MailClient.Storage.Application
{
	/// <summary>
	/// TItem wraps a TStorageItem held in its DataObject; subclasses must supply CreateItemObject
	/// and may override the virtual hooks and handlers.
	/// </summary>
	public abstract class ItemCollection<TItem, TStorageItem> : IItemCollection<TItem>
		where TItem : Item<TItem, TStorageItem>, new()
		where TStorageItem : IRepositoryItemWithFolder, IRepositoryItemWithAccount, ISynchronizableRepositoryItem
	{
		/// <summary>
		/// Its query defines which records belong here, and its instanceLock serializes writes.
		/// Non-physical folders are rejected as copy and move destinations.
		/// </summary>
		protected Folder folder;

		/// <summary>
		/// The write methods treat a null repository as a deleted folder and throw before doing
		/// anything else.
		/// </summary>
		protected readonly IRepository<TStorageItem> itemRepository;

		/// <summary>
		/// Null when the folder has no account folder or its account is not an
		/// ISynchronizableAccount; every operation then stays local.
		/// </summary>
		protected IItemSynchronizer<TStorageItem> itemSynchronizer;

		/// <summary>
		/// Opaque value held for callers; this class only stores and returns it.
		/// </summary>
		private object itemSynchronizerContext;

		#region Properties

		#region ItemRepository

		public IRepository<TStorageItem> ItemRepository
		{
			get
			{
				return this.itemRepository;
			}
		}

		#endregion

		#region IsReadOnly

		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		#endregion

		#region Count

		public virtual int Count
		{
			get
			{
				// Synchronize runs first, and its completion callback is ignored, so the count is
				// taken as soon as the synchronizer's Synchronize call returns.
				Synchronize();

				return (int)this.ItemRepository.GetCount(folder.Query);
			}
		}

		#endregion

		#region Folder

		public Folder Folder
		{
			get
			{
				return this.folder;
			}
		}

		#endregion

		#endregion

		/// <summary>
		/// resourceType selects which synchronizer the account hands out.
		/// </summary>
		internal ItemCollection(Folder folder, FolderType resourceType, IRepository<TStorageItem> repository)
		{
			this.folder = folder;
			this.itemRepository = repository;

			var accountFolder = folder.AccountFolder;

			if (accountFolder != null)
			{
				var synchronizableAccount = accountFolder.Account as ISynchronizableAccount;

				this.itemSynchronizer = synchronizableAccount == null ? null : synchronizableAccount.GetItemSynchronizer<TStorageItem>(resourceType);
			}
		}

		#region CreateItemObject

		protected internal abstract TItem CreateItemObject(TStorageItem storageItem);

		#endregion

		#region CreateStorageObject

		/// <summary>
		/// Prepares the item's own DataObject for this folder and returns that same instance, not a
		/// copy. When the folder's account is null, the fallback account is used and the record's
		/// account id is left as it is. For any other account whose id differs from the record's,
		/// the id is rewritten and UniqueId and VersionId are cleared, so the record carries no
		/// identifiers from its previous account.
		/// </summary>
		protected internal virtual TStorageItem CreateStorageObject(TItem item)
		{
			// FolderId is always reassigned, even when the item came from another folder.
			item.DataObject.FolderId = this.folder.dataObject.Oid;

			var fallbackAccount = AccountManager.Instance.FallbackMailAccount;

			var account = this.folder.AccountFolder.Account ?? fallbackAccount;

			if (account != fallbackAccount)
			{
				if (!account.Configuration.ConfigurationUID.Equals(item.DataObject.AccountId))
				{
					item.DataObject.AccountId = account.Configuration.ConfigurationUID;
					item.DataObject.UniqueId = null;
					item.DataObject.VersionId = null;
				}
			}

			return item.DataObject;
		}

		#endregion

		#region GetItemFolder

		/// <summary>
		/// Returns this.folder directly when the record lives here, which avoids a lookup;
		/// otherwise resolves the folder by Oid.
		/// </summary>
		protected internal virtual Folder GetItemFolder(TStorageItem storageItem)
		{
			if (storageItem.FolderId == this.folder.dataObject.Oid) return this.folder;

			return Folder.GetFolderObjectByOid(storageItem.FolderId);
		}

		#endregion

		#region EnumerateStorageItems

		/// <summary>
		/// Lazy projection that re-reads each item's DataObject on every enumeration, so it
		/// reflects later reassignments.
		/// </summary>
		private IEnumerable<TStorageItem> EnumerateStorageItems(IEnumerable<TItem> items)
		{
			foreach (TItem item in items)
			{
				yield return item.DataObject;
			}
		}

		#endregion

		/// <summary>
		/// Receives one folder group: the folder, its items, the synchronizer of that folder's own
		/// collection (possibly null) and the items' records in the same order.
		/// </summary>
		protected delegate void PerFolderAction(Folder folder, IEnumerable<TItem> items, IItemSynchronizer<TStorageItem> synchronizer, IEnumerable<TStorageItem> storageItems);

		#region ExecutePerFolder

		/// <summary>
		/// Groups items by item.Folder and invokes action once per folder, taking the synchronizer
		/// from that folder's own collection rather than from this one. Items with a null Folder
		/// are skipped. Example: A and B in Inbox plus C in Sent give two calls, Inbox with [A,B]
		/// and Sent with [C], in dictionary order.
		/// </summary>
		protected void ExecutePerFolder(IEnumerable<TItem> items, PerFolderAction action)
		{
			// we don't need to go through all items just to find out that they all belong to the same folder
			var listItems = items as IList<TItem>;

			// A one-element list skips the dictionary; its record sequence is a fixed one-element
			// array rather than a lazy projection.
			if (listItems != null && listItems.Count == 1)
			{
				if (listItems[0].Folder != null)
				{
					// GetItems must return an ItemCollection with these type arguments, or the
					// cast throws InvalidCastException.
					var destinationItems = (ItemCollection<TItem, TStorageItem>)listItems[0].Folder.GetItems<TItem>();

					action(listItems[0].Folder, listItems, destinationItems.ItemSynchronizer, new[] { listItems[0].DataObject });
				}
				return;
			}

			// Grouping relies on Folder's Equals and GetHashCode.
			var perFolderItems = new Dictionary<Folder, List<TItem>>();

			List<TItem> folderItems;

			foreach (var item in items)
			{
				var itemFolder = item.Folder;
				if (itemFolder != null)
				{
					if (!perFolderItems.ContainsKey(itemFolder))
					{
						perFolderItems[itemFolder] = folderItems = new List<TItem>();
					}
					else
					{
						folderItems = perFolderItems[itemFolder];
					}
					folderItems.Add(item);
				}
			}

			foreach (var perFolderItemsEntry in perFolderItems)
			{
				var destinationItems = (ItemCollection<TItem, TStorageItem>)perFolderItemsEntry.Key.GetItems<TItem>();

				action(perFolderItemsEntry.Key, perFolderItemsEntry.Value, destinationItems.ItemSynchronizer, this.EnumerateStorageItems(perFolderItemsEntry.Value));
			}
		}

		#endregion

		#region Add

		/// <summary>
		/// The order of steps is: the AddingItems hook, the repository add, then for each returned
		/// record update the item, call AddedItems and notify the synchronizer. eventScope goes to
		/// the repository; repository events that arrive with an EventScope as sender are queued on
		/// it by the On* methods.
		/// </summary>
		public virtual void Add(TItem item)
		{
			using (var eventScope = new EventScope())
			{
				lock (this.folder.instanceLock)
				{
					// Throws before any hook runs, so the item is left untouched.
					if (this.ItemRepository == null) throw new MailExceptions.OperationException(Resources.Storage.Application_base.FolderHasBeenDeleted);

					this.AddingItems(new TItem[] { item });

					// Each returned record replaces the item's DataObject and Folder, so the item
					// reflects what the repository stored.
					var addedItems = this.ItemRepository.Add(eventScope, new TStorageItem[] { this.CreateStorageObject(item) });

					foreach (TStorageItem addedItem in addedItems)
					{
						item.DataObject = addedItem;
						item.Folder = this.GetItemFolder(addedItem);

						this.AddedItems(new TItem[] { item });

						if (this.ItemSynchronizer != null)
						{
							// The synchronizer is told only after the local add, using the folder
							// resolved from the stored record.
							this.ItemSynchronizer.Add(item.Folder, new TStorageItem[] { item.DataObject });
						}
					}
				}
			}
		}

		#endregion

		#region AddRange

		/// <summary>
		/// items is enumerated several times: by the hook, to build records, for pairing, by
		/// AddedItems and for the synchronizer. It must therefore yield the same objects in the
		/// same order on every pass.
		/// </summary>
		public virtual void AddRange(IEnumerable<TItem> items)
		{
			using (var eventScope = new EventScope())
			{
				lock (this.folder.instanceLock)
				{
					// If we get there and the item repository is null, the folder has been deleted.
					if (this.ItemRepository == null) throw new MailExceptions.OperationException(Resources.Storage.Application_base.FolderHasBeenDeleted2);

					this.AddingItems(items);

					var storageItems = new List<TStorageItem>();

					foreach (TItem item in items)
					{
						storageItems.Add(this.CreateStorageObject(item));
					}

					var addedStorageItems = ItemRepository.Add(eventScope, storageItems);

					// Stored records are matched back to items by position, which requires the
					// repository to return one record per input in input order. If it returns
					// fewer, the trailing items keep their prepared DataObject and Folder.
					using (var itemsEnumerator = items.GetEnumerator())
					using (var addedStorageItemsEnumerator = addedStorageItems.GetEnumerator())
					{
						while (addedStorageItemsEnumerator.MoveNext())
						{
							var addedStorageItem = addedStorageItemsEnumerator.Current;

							itemsEnumerator.MoveNext();
							itemsEnumerator.Current.DataObject = addedStorageItem;
							itemsEnumerator.Current.Folder = this.GetItemFolder(addedStorageItem);
						}
					}

					this.AddedItems(items);

					// The loop body runs at most once: all added records go to the synchronizer
					// under the first item's folder, and the loop then breaks. Example: three
					// items give one Add call with three records. An empty sequence never reaches
					// the synchronizer.
					foreach (TItem item in items)
					{
						// We don't need to call the synchronizer for them all.
						if (this.ItemSynchronizer != null)
						{
							this.ItemSynchronizer.Add(item.Folder, addedStorageItems);

							break;
						}
					}
				}
			}
		}

		#endregion

		#region Remove

		/// <summary>
		/// Returns true whenever RemoveRange does not throw, whether or not the item was present.
		/// </summary>
		public virtual bool Remove(TItem item)
		{
			return RemoveRange(new TItem[] { item });
		}

		#endregion

		#region RemoveRange

		/// <summary>
		/// Each folder group is deleted from the repository only when it has no synchronizer or its
		/// synchronizer answers RemoveResult.Local. Any other result leaves the repository
		/// untouched here.
		/// </summary>
		public virtual bool RemoveRange(IEnumerable<TItem> itemsToRemove)
		{
			using (var eventScope = new EventScope())
			{
				lock(this.folder.instanceLock)
				{
					if (this.ItemRepository == null) throw new MailExceptions.OperationException(Resources.Storage.Application_base.FolderHasBeenDeleted3);

					ExecutePerFolder(itemsToRemove, (folder, items, synchronizer, storageItems) =>
					{
						if (synchronizer == null || synchronizer.Remove(folder, storageItems) == RemoveResult.Local)
						{
							ItemRepository.Remove(eventScope, storageItems);
						}
					});

					return true;
				}
			}
		}

		#endregion

		#region Copy

		public void Copy(TItem item, Folder destinationFolder)
		{
			this.CopyRange(new TItem[] { item }, destinationFolder);
		}

		#endregion

		#region CopyRange

		/// <summary>
		/// Clones each source record, lets the source synchronizer copy the clones when there is
		/// one, then stores them through the destination collection's AddRange, which takes the
		/// destination's lock and event scope. This method takes no lock of its own, and its three
		/// precondition checks throw unwrapped.
		/// </summary>
		public virtual void CopyRange(IEnumerable<TItem> itemsToCopy, Folder destinationFolder)
		{
			if (this.ItemRepository == null) throw new MailExceptions.OperationException(Resources.Storage.Application_base.FolderHasBeenDeleted4);
			if ((destinationFolder.dataObject.Flags & FolderFlags.Deleted) != 0) throw new MailExceptions.OperationException(Resources.Storage.Application_base.DestinationFolderHasBeen);
			if (!destinationFolder.IsPhysical) throw new MailExceptions.OperationException(Resources.Storage.Application_base.CannotAddItemsToVirtualFolder);
			// Only OperationException is rewrapped with the operation message; other exception
			// types propagate as they are.
			try
			{
				var destinationFolderItems = (ItemCollection<TItem, TStorageItem>)destinationFolder.GetItems<TItem>();

				// Firstly, try to prefetch all the items from the origin
				// to be able to Copy them to a different account
				ExecutePerFolder(itemsToCopy, (folder, items, synchronizer, storageItems) =>
				{
					// Across accounts, bodies and attachments are prefetched before cloning. The
					// asynchronous prefetch is made blocking by waiting on an event that its
					// completion callback sets.
					if (synchronizer != null && destinationFolder.AccountFolder != folder.AccountFolder)
					{
						using (var prefetchCompleted = new ManualResetEvent(false))
						{
							Exception prefetchException = null;

							synchronizer.PrefetchItems(folder,
								storageItems,
								PrefetchType.BodyAndAttachments,
								PrefetchPriority.Foreground,
								e =>
								{
									prefetchException = e.Exception;
									prefetchCompleted.Set();
								});

							// WaitOne has no timeout, so the copy resumes only after the
							// synchronizer invokes the callback.
							prefetchCompleted.WaitOne();

							// A failed prefetch aborts this group before any clone is made; groups
							// handled earlier stay copied.
							if (prefetchException != null) throw prefetchException;
						}
					}

					var itemsCopiedStorageItems = new List<RepositoryItemPair<TStorageItem>>();
					var itemsCopiedItems = new List<TItem>();

					foreach (var sourceItem in storageItems)
					{
						// Copy returns object, so it is cast back; the pair keeps clone and source
						// together for the synchronizer.
						var sourceClone = (TStorageItem)sourceItem.Copy();
						itemsCopiedStorageItems.Add(new RepositoryItemPair<TStorageItem>(sourceClone, sourceItem));
						// The destination collection creates the item objects, so its subclass
						// decides how they are wrapped.
						itemsCopiedItems.Add(destinationFolderItems.CreateItemObject(sourceClone));
					}

					// Clones bound for another account get the destination account id, and their
					// UniqueId and VersionId are cleared; the source records are not changed.
					if (destinationFolder.AccountFolder != folder.AccountFolder)
					{
						var destinationAccountUid = (destinationFolder.AccountFolder.Account ?? AccountManager.Instance.FallbackMailAccount).Configuration.ConfigurationUID;

						foreach (var pair in itemsCopiedStorageItems)
						{
							pair.Item.AccountId = destinationAccountUid;
							pair.Item.UniqueId = null;
							pair.Item.VersionId = null;
						}
					}

					if (synchronizer != null)
					{
						// The synchronizer sees the clones before they are stored locally, so
						// anything it sets on them is saved by the AddRange below.
						synchronizer.Copy(folder, itemsCopiedStorageItems, destinationFolder);
					}

					// AddRange sends each clone through the destination's CreateStorageObject,
					// which sets FolderId to the destination.
					destinationFolderItems.AddRange(itemsCopiedItems);
				});
			}
			catch (MailExceptions.OperationException ex)
			{
				throw new MailExceptions.OperationException(String.Format(Resources.Storage.Application_base.UnableToCompleteMoveOperation0, ex.Message), ex);
			}
		}
		#endregion

		#region Move

		public virtual void Move(TItem item, Folder destinationFolder)
		{
			this.MoveRange(new TItem[] { item }, destinationFolder);
		}

		#endregion

		#region MoveRange

		/// <summary>
		/// Moves by rewriting FolderId on the existing records instead of cloning, unless the
		/// synchronizer answers DeleteAndCopy. Only this folder's lock is taken; the destination
		/// collection is consulted only for its synchronizer. A move to the same folder returns at
		/// once.
		/// </summary>
		public virtual void MoveRange(IEnumerable<TItem> itemsToMove, Folder destinationFolder)
		{
			if (destinationFolder == this.folder) return;

			using (var eventScope = new EventScope())
			{
				lock (this.folder.instanceLock)
				{
					if (this.ItemRepository == null) throw new MailExceptions.OperationException(Resources.Storage.Application_base.FolderHasBeenDeleted5);
					if ((destinationFolder.dataObject.Flags & FolderFlags.Deleted) != 0) throw new MailExceptions.OperationException(Resources.Storage.Application_base.DestinationFolderHasBeen2);
					if (!destinationFolder.IsPhysical) throw new MailExceptions.OperationException(Resources.Storage.Application_base.CannotAddItemsToVirtualFolder);

					var destinationFolderItems = (ItemCollection<TItem, TStorageItem>)destinationFolder.GetItems<TItem>();

					ExecutePerFolder(itemsToMove, (folder, items, synchronizer, storageItems) =>
					{
						if (synchronizer != null)
						{
							MoveResult result;

							try
							{
								result = synchronizer.Move(folder, storageItems, destinationFolder);
							}
							catch (MailExceptions.OperationException ex)
							{
								throw new MailExceptions.OperationException(String.Format(Resources.Storage.Application_base.UnableToCompleteMoveOperation0, ex.Message), ex);
							}

							// For DeleteAndCopy the group is copied, then removed through this
							// collection. Both calls re-enter this folder's lock, which Monitor
							// allows on the same thread, and return skips the in-place update.
							if (result == MoveResult.DeleteAndCopy)
							{
								this.CopyRange(items, destinationFolder);
								this.RemoveRange(items);

								return;
							}
						}

						// Account fields are changed before Modify so that they are persisted
						// together with the folder change.
						if (destinationFolder.AccountFolder != folder.AccountFolder)
						{
							var destinationAccountUid = (destinationFolder.AccountFolder.Account ?? AccountManager.Instance.FallbackMailAccount).Configuration.ConfigurationUID;

							foreach (var storageItem in storageItems)
							{
								storageItem.AccountId = destinationAccountUid;
								storageItem.UniqueId = null;
								storageItem.VersionId = null;
							}
						}

						foreach (TItem item in items)
						{
							// MoveFolderId keeps the previous folder id on the record.
							item.DataObject.MoveFolderId = item.DataObject.FolderId;
							item.DataObject.FolderId = destinationFolder.dataObject.Oid;
							item.Folder = destinationFolder;
						}

						// The field names tell Modify what changed; within one account only the
						// folder changes.
						if (destinationFolder.AccountFolder != folder.AccountFolder)
						{
							this.ItemRepository.Modify(eventScope, storageItems, new string[] { "folder", "account", "uniqueId", "versionId" });
						}
						else
						{
							this.ItemRepository.Modify(eventScope, storageItems, "folder");
						}

						// The destination synchronizer gets the records only when it differs from
						// the source synchronizer, which was already given the move. A source
						// without a synchronizer therefore still notifies a synchronized
						// destination.
						if (destinationFolderItems.ItemSynchronizer != null && destinationFolderItems.ItemSynchronizer != synchronizer)
						{
							destinationFolderItems.ItemSynchronizer.Add(destinationFolder, storageItems);
						}
					});
				}
			}
		}
		#endregion

		#region Prefetch

		/// <summary>
		/// Prefetches only the groups whose folder has a synchronizer. completed fires once, from
		/// whichever group's callback arrives last, and carries that group's arguments. Example:
		/// three groups start the counter at 3, and the callback that brings it to 0 calls
		/// completed. With no synchronized groups, completed runs synchronously with
		/// RanToCompletion.
		/// </summary>
		public void Prefetch(IEnumerable<TItem> itemsToPrefetch, PrefetchType prefetchType, PrefetchPriority priority, Action<CompletionEventArgs> completed)
		{
			if (completed == null) throw new ArgumentNullException("completed");

			var itemsListList = new List<KeyValuePair<Folder, IEnumerable<TStorageItem>>>();

			this.ExecutePerFolder(itemsToPrefetch, (folder, items, synchronizer, storageItems) =>
			{
				if (synchronizer != null)
				{
					itemsListList.Add(new KeyValuePair<Folder, IEnumerable<TStorageItem>>(folder, storageItems));
				}
			});

			if (itemsListList.Count > 0)
			{
				int completedCounter = itemsListList.Count;

				foreach (var itemsListEntry in itemsListList)
				{
					// The folder's own collection is looked up again to reach its synchronizer,
					// which was non-null when the group was collected.
					var destinationItems = (ItemCollection<TItem, TStorageItem>)itemsListEntry.Key.GetItems<TItem>();

					destinationItems.ItemSynchronizer.PrefetchItems(itemsListEntry.Key, itemsListEntry.Value, prefetchType, priority, e =>
					{
						if (Interlocked.Decrement(ref completedCounter) == 0) completed(e);
					});
				}
			}
			else
			{
				completed(new CompletionEventArgs(CompletionStatus.RanToCompletion));
			}
		}
		#endregion

		#region Contains

		public virtual bool Contains(TItem item)
		{
			// Counts records that match both the folder query and the item's Oid. Unlike Count, it
			// does not synchronize first. The invariant culture keeps the id string independent of
			// the thread's culture.
			return this.ItemRepository.GetCount(QueryDefinition.Merge(this.folder.Query, new QueryDefinition(new FieldQuery("id", item.DataObject.Oid.ToString(CultureInfo.InvariantCulture))))) != 0;
		}

		#endregion

		#region GetEnumerator

		public virtual IEnumerator<TItem> GetEnumerator()
		{
			// As an iterator, nothing runs, not even Synchronize, until the first MoveNext. Each
			// enumeration creates new item objects.
			Synchronize();

			foreach (TStorageItem item in this.ItemRepository.Find(folder.Query))
			{
				yield return this.CreateItemObject(item);
			}
		}

		/// <summary>
		/// The custom query replaces the folder query entirely, so results are limited to this
		/// folder only if the caller's query says so.
		/// </summary>
		internal virtual IEnumerator<TItem> GetEnumerator(QueryDefinition customQuery)
		{
			Synchronize();

			foreach (TStorageItem item in this.ItemRepository.Find(customQuery))
			{
				yield return this.CreateItemObject(item);
			}
		}

		internal virtual IEnumerator<TItem> GetEnumerator(QueryDefinition customQuery, bool invokeSynchronize )
		{
			// When false, the enumeration reads only what the repository already holds.
			if (invokeSynchronize)
			{
				Synchronize();
			}

			foreach (TStorageItem item in this.ItemRepository.Find(customQuery))
			{
				yield return this.CreateItemObject(item);
			}
		}

		#endregion

		#region IEnumerable.GetEnumerator

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion

		#region CopyTo

		/// <summary>
		/// Copies until either the array ends or the items run out; any extra items are dropped
		/// without an exception.
		/// </summary>
		public void CopyTo(TItem[] array, int arrayIndex)
		{
			using (var enumerator = this.GetEnumerator())
			{
				for (int index = arrayIndex; index < array.Length && enumerator.MoveNext(); index++)
				{
					array[index] = enumerator.Current;
				}
			}
		}

		#endregion

		/// <summary>
		/// Always throws; items must be removed through Remove or RemoveRange.
		/// </summary>
		public void Clear()
		{
			throw new MailExceptions.OperationException(Resources.Storage.Application_base.InvalidOperation);
		}

		#region Events

		#region NewItems
		/// <summary>
		/// Each Has property reports whether any handler is currently attached to its event.
		/// </summary>
		public event EventHandler<ItemEventArgs<TItem>> NewItems;

		public bool HasNewItems
		{
			get { return this.NewItems != null; }
		}
		#endregion

		#region RemovingItems
		public event EventHandler<ItemEventArgs<TItem>> RemovingItems;

		public bool HasRemovingItems
		{
			get { return this.RemovingItems != null; }
		}
		#endregion

		#region RemoveItems
		public event EventHandler<ItemEventArgs<TItem>> RemoveItems;

		public bool HasRemoveItems
		{
			get { return this.RemoveItems != null; }
		}
		#endregion

		#region RefreshItems
		public event EventHandler<ItemPropertyChangedEventArgs<TItem>> RefreshItems;

		public bool HasRefreshItems
		{
			get { return this.RefreshItems != null; }
		}
		#endregion

		#region OnRemoveItems

		/// <summary>
		/// The four On* methods follow the same rule. Inside an EventScope, the handler delegate
		/// captured now is queued with a null sender. Otherwise a task on the static folder task
		/// queue reads the event field when it runs, so handlers attached or detached in between
		/// are honored.
		/// </summary>
		protected internal void OnRemoveItems(object senderContext, ItemEventArgs<TItem> e)
		{
			// Don't bother for an empty event
			if (e.Items.Count == 0) return;

			var eventScope = senderContext as EventScope;

			if (eventScope != null)
			{
				if (this.RemoveItems != null) eventScope.Enqueue(this.RemoveItems, null, e);
			}
			else
			{
				Folder.taskQueue.Enqueue(() =>
				{
					if (this.RemoveItems != null) this.RemoveItems(this, e);
				});
			}
		}
		#endregion

		#region OnRemovingItems

		/// <summary>
		/// Raised before the repository removal completes, with items resolved while they still
		/// matched this folder.
		/// </summary>
		protected internal void OnRemovingItems(object senderContext, ItemEventArgs<TItem> e)
		{
			// Don't bother for an empty event
			if (e.Items.Count == 0) return;

			var eventScope = senderContext as EventScope;

			if (eventScope != null)
			{
				if (this.RemovingItems != null) eventScope.Enqueue(this.RemovingItems, null, e);
			}
			else
			{
				Folder.taskQueue.Enqueue(() =>
				{
					if (this.RemovingItems != null) this.RemovingItems(this, e);
				});
			}
		}
		#endregion

		#region OnNewItems

		/// <summary>
		/// Used for direct additions and for items that start to match this folder after a
		/// modification.
		/// </summary>
		protected internal void OnNewItems(object senderContext, ItemEventArgs<TItem> e)
		{
			// Don't bother for an empty event
			if (e.Items.Count == 0) return;

			var eventScope = senderContext as EventScope;

			if (eventScope != null)
			{
				if (this.NewItems != null) eventScope.Enqueue(this.NewItems, null, e);
			}
			else
			{
				Folder.taskQueue.Enqueue(() =>
				{
					if (this.NewItems != null) this.NewItems(this, e);
				});
			}
		}
		#endregion

		#region OnRefreshItems

		/// <summary>
		/// Carries the property names from the repository's modified event along with the items.
		/// </summary>
		protected internal void OnRefreshItems(object senderContext, ItemPropertyChangedEventArgs<TItem> e)
		{
			// Don't bother for an empty event
			if (e.Items.Count == 0) return;

			var eventScope = senderContext as EventScope;

			if (eventScope != null)
			{
				if (this.RefreshItems != null) eventScope.Enqueue(this.RefreshItems, null, e);
			}
			else
			{
				Folder.taskQueue.Enqueue(() =>
				{
					if (this.RefreshItems != null) this.RefreshItems(this, e);
				});
			}
		}
		#endregion

		#endregion

		#region Activation

		/// <summary>
		/// Activation is reference counted. Only the 0-to-1 and 1-to-0 transitions subscribe or
		/// unsubscribe, so Activate and Deactivate must be called in pairs.
		/// </summary>
		int activationCount;

		public void Activate()
		{
			lock (this.folder.instanceLock)
			{
				if (Interlocked.Increment(ref this.activationCount) == 1)
				{
					// Removing/removed and modifying/modified are paired through the stacks below,
					// so both halves of each pair are subscribed together.
					this.ItemRepository.AddedItems += this.repository_AddedItems;
					this.ItemRepository.RemovingItems += this.repository_RemovingItems;
					this.ItemRepository.RemovedItems += this.repository_RemovedItems;
					this.ItemRepository.ModifyingItems += this.repository_ModifyingItems;
					this.ItemRepository.ModifiedItems += this.repository_ModifiedItems;

					if (this.ItemSynchronizer != null)
					{
						this.ItemSynchronizer.Activate(folder);
					}

					this.ActivateInternal();
				}
			}
		}

		public void Deactivate()
		{
			lock (this.folder.instanceLock)
			{
				if (Interlocked.Decrement(ref this.activationCount) == 0)
				{
					// Teardown reverses Activate: the subclass hook first, then the synchronizer,
					// then the repository handlers.
					DeactivateInternal();

					if (this.ItemSynchronizer != null)
					{
						this.ItemSynchronizer.Deactivate(folder);
					}

					this.ItemRepository.AddedItems -= this.repository_AddedItems;
					this.ItemRepository.RemovedItems -= this.repository_RemovedItems;
					this.ItemRepository.RemovingItems -= this.repository_RemovingItems;
					this.ItemRepository.ModifiedItems -= this.repository_ModifiedItems;
					this.ItemRepository.ModifyingItems -= this.repository_ModifyingItems;
				}
			}
		}

		/// <summary>
		/// Subclass hooks, called under the lock on the first activation and the last deactivation.
		/// </summary>
		protected virtual void ActivateInternal()
		{

		}

		protected virtual void DeactivateInternal()
		{

		}
		#endregion

		#region FilterMembers

		/// <summary>
		/// Turns repository records into items of this collection by re-querying their Oids merged
		/// with the folder query, so only records that currently match this folder survive. Returns
		/// null instead of an empty list when nothing matches or the folder is flagged Deleted.
		/// Example: records 5, 7 and 9, with only 7 matching, give a one-item list.
		/// </summary>
		protected virtual List<TItem> FilterMembers(IEnumerable<TStorageItem> items)
		{
			var filtered = new List<TItem>();
			var needFetch = new List<string>();

			// This folder has been marked for deletion before it actually got deleted (refiltering/GC).
			if ((this.folder.dataObject.Flags & FolderFlags.Deleted) != 0) return null;

			foreach (TStorageItem item in items)
			{
				needFetch.Add(item.Oid.ToString(CultureInfo.InvariantCulture));
			}

			foreach (TStorageItem item in this.ItemRepository.Find(QueryDefinition.Merge(this.folder.Query, new QueryDefinition(new ListQuery("id", needFetch)))))
			{
				filtered.Add(this.CreateItemObject(item));
			}

			if (filtered.Count > 0) return filtered;

			return null;
		}
		#endregion

		#region AllFoldersInCondition
		/// <summary>
		/// Walks a condition tree and yields the folders named by equality tests on the folder
		/// field. A matching FieldQuery whose folder exists yields it and stops; one whose folder
		/// is not found yields nothing. BooleanQuery children are searched recursively in order, so
		/// a folder can be yielded more than once.
		/// </summary>
		private IEnumerable<Folder> AllFoldersInCondition(QueryCondition condition)
		{
			var fieldQuery = condition as FieldQuery;

			if (fieldQuery != null)
			{
				if (fieldQuery.Match == FieldQuery.QueryMatchType.Equal && fieldQuery.Name.Equals("folder"))
				{
					// Convert.ToUInt64 throws FormatException if the value is not numeric.
					var folder = Folder.GetFolderObjectByOid(Convert.ToUInt64(fieldQuery.Value));
					if (folder != null)
					{
						yield return folder;
						yield break;
					}
				}
			}

			var booleanQuery = condition as BooleanQuery;

			if (booleanQuery != null)
			{
				foreach (QueryCondition condition2 in booleanQuery.Queries)
				{
					foreach (Folder folder in AllFoldersInCondition(condition2))
					{
						yield return folder;
					}
				}
			}
		}

		#endregion

		#region Events Handlers

		protected virtual void repository_AddedItems(object sender, ItemEventArgs<TStorageItem> e)
		{
			// NewItems is raised only for added records that match this folder's query; the
			// repository sender is passed on as the event context.
			var items = FilterMembers(e.Items);

			if (items != null)
			{
				OnNewItems(sender, new ItemEventArgs<TItem>(items));
			}
		}

		/// <summary>
		/// Carries the filtered items from RemovingItems to the matching RemovedItems. Filtering
		/// has to happen before removal, because FilterMembers queries the repository. A null is
		/// pushed when nothing matched, so every removed event pops exactly one entry; this
		/// requires the two events to arrive nested, last in first out.
		/// </summary>
		protected Stack<ItemEventArgs<TItem>> removedItemsStack = new Stack<ItemEventArgs<TItem>>();

		protected virtual void repository_RemovingItems(object sender, ItemEventArgs<TStorageItem> e)
		{
			var items = FilterMembers(e.Items);

			if (items != null)
			{
				var eventArgs = new ItemEventArgs<TItem>(items);
				removedItemsStack.Push(eventArgs);
				OnRemovingItems(sender, eventArgs);
			}
			else
			{
				removedItemsStack.Push(null);
			}
		}

		protected virtual void repository_RemovedItems(object sender, ItemEventArgs<TStorageItem> e)
		{
			// Pops even when no RemoveItems handler is attached, which keeps the stack balanced.
			var eventArgs = removedItemsStack.Pop();

			if (RemoveItems != null && eventArgs != null)
			{
				OnRemoveItems(sender, eventArgs);
			}
		}

		private void repository_ModifyingItems(object sender, ItemPropertyChangedEventArgs<TStorageItem> e)
		{
			// Captures which records belonged to this folder before the change;
			// repository_ModifiedItems pairs with it through modifiedItemsStack.
			var items = FilterMembers(e.Items);

			RepositoryItemsMoving(sender, items);
		}

		protected virtual void repository_ModifiedItems(object sender, ItemPropertyChangedEventArgs<TStorageItem> e)
		{
			// Items that match after the change get RefreshItems. RepositoryItemsMoved then
			// compares membership before and after to detect items entering or leaving this
			// folder.
			var items = FilterMembers(e.Items);

			if (items != null)
			{
				OnRefreshItems(sender, new ItemPropertyChangedEventArgs<TItem>(items, e.PropertyNames));
			}

			RepositoryItemsMoved(sender, items);
		}

		/// <summary>
		/// Follows the same null-padded, last-in-first-out pairing as removedItemsStack, between
		/// modifying and modified events.
		/// </summary>
		protected Stack<ItemEventArgs<TItem>> modifiedItemsStack = new Stack<ItemEventArgs<TItem>>();

		protected virtual void RepositoryItemsMoving(object sender, List<TItem> filteredItems)
		{
			if (filteredItems != null)
			{
				var eventArgs = new ItemEventArgs<TItem>(filteredItems);
				modifiedItemsStack.Push(eventArgs);
			}
			else
			{
				modifiedItemsStack.Push(null);
			}
		}


		/// <summary>
		/// Computes the differences between membership after the change (filteredItems) and before
		/// it (the popped snapshot). Lists are sorted and searched with the default comparer, so
		/// TItem must be comparable, and items that compare equal count as the same. Example:
		/// before [A,B] and after [B,C] give NewItems [C] and RemoveItems [A]; B only received
		/// RefreshItems.
		/// </summary>
		protected void RepositoryItemsMoved(object sender, List<TItem> filteredItems)
		{
			var eventArgs = modifiedItemsStack.Pop();

			if (filteredItems != null && eventArgs != null)
			{
				if (NewItems != null)
				{
					var newItems = new List<TItem>(filteredItems);
					newItems.Sort();

					foreach (var removedItem in eventArgs.Items)
					{
						var foundId = newItems.BinarySearch(removedItem);
						if (foundId >= 0)
						{
							newItems.RemoveAt(foundId);
						}
					}

					if (newItems.Count > 0)
					{
						OnNewItems(sender, new ItemEventArgs<TItem>(newItems));
					}
				}
				if (RemoveItems != null)
				{
					var oldItems = new List<TItem>(eventArgs.Items);
					oldItems.Sort();
					foreach (var newItem in filteredItems)
					{
						var foundId = oldItems.BinarySearch(newItem);
						if (foundId >= 0)
						{
							oldItems.RemoveAt(foundId);
						}
					}
					if (oldItems.Count > 0)
					{
						OnRemoveItems(sender, new ItemEventArgs<TItem>(oldItems));
					}
				}
			}
			else if (filteredItems != null)
			{
				// Just a notification that items were added into the folder
				OnNewItems(sender, new ItemEventArgs<TItem>(filteredItems));
			}
			else if (eventArgs != null)
			{
				// Just a notification that items were removed from the folder
				OnRemoveItems(sender, new ItemEventArgs<TItem>(eventArgs.Items));
			}
		}

		#endregion

		#region ItemSynchronizer

		/// <summary>
		/// Every synchronizer call in this class goes through this virtual property, so an override
		/// changes which synchronizer they use.
		/// </summary>
		internal virtual IItemSynchronizer<TStorageItem> ItemSynchronizer
		{
			get
			{
				return this.itemSynchronizer;
			}
		}

		#endregion

		#region ItemSynchronizerContext

		public virtual object ItemSynchronizerContext
		{
			get
			{
				return this.itemSynchronizerContext;
			}
			set
			{
				this.itemSynchronizerContext = value;
			}
		}

		#endregion

		#region Synchronize

		public void Synchronize()
		{
			// The completion result is discarded.
			this.Synchronize(delegate(CompletionEventArgs e)
			{
			});
		}

		/// <summary>
		/// For a physical folder, asks its own synchronizer unless it has none or is flagged
		/// Deleted; otherwise it completes at once. For a virtual folder, synchronizes each folder
		/// named in its query that has a synchronizer, and calls completed once, after the last
		/// callback, with that callback's arguments. Example: a query over folders 3 and 8, both
		/// synchronized, starts the counter at 2.
		/// </summary>
		public void Synchronize(Action<CompletionEventArgs> completed)
		{
			if (completed == null) throw new ArgumentNullException("completed");

			if (this.folder.IsPhysical)
			{
				if (this.ItemSynchronizer != null && (this.folder.dataObject.Flags & FolderFlags.Deleted) == 0)
				{
					this.ItemSynchronizer.Synchronize(this.folder, completed);
				}
				else
				{
					completed(new CompletionEventArgs(CompletionStatus.RanToCompletion));
				}

				return;
			}

			// A virtual folder without a query names no source folders, so it completes
			// immediately.
			if (this.folder.Query == null)
			{
				completed(new CompletionEventArgs(CompletionStatus.RanToCompletion));

				return;
			}

			var itemSynchronizerList = new List<ItemCollection<TItem, TStorageItem>>();

			foreach (var itemSynchronizerFolder in AllFoldersInCondition(this.folder.Query.Condition))
			{
				var itemCollection = itemSynchronizerFolder.GetItems<TItem>() as ItemCollection<TItem, TStorageItem>;

				if (itemCollection.ItemSynchronizer != null)
				{
					itemSynchronizerList.Add(itemCollection);
				}
			}

			if (itemSynchronizerList.Count > 0)
			{
				// The captured counter is decremented atomically, so whichever callback reaches
				// zero is the only one that calls completed.
				int completedCounter = itemSynchronizerList.Count;

				foreach (var itemSynchronizerEntry in itemSynchronizerList)
				{
					var itemSynchronizer = itemSynchronizerEntry.ItemSynchronizer;
					var itemSynchronizerFolder = itemSynchronizerEntry.Folder;

					itemSynchronizer.Synchronize(itemSynchronizerFolder, e =>
					{
						if (Interlocked.Decrement(ref completedCounter) == 0) completed(e);
					});
				}
			}
			else
			{
				completed(new CompletionEventArgs(CompletionStatus.RanToCompletion));
			}
		}

		#endregion


		/// <summary>
		/// Both hooks run under the folder lock during Add and AddRange: AddingItems before records
		/// are prepared, AddedItems after the items carry their stored DataObject and Folder.
		/// </summary>
		public virtual void AddingItems(IEnumerable<TItem> items) { }

		public virtual void AddedItems(IEnumerable<TItem> items) { }
	}
}
