/*
 * Base for folders whose typed items live in a storage repository; it turns repository change
 * events into item events for this folder. Activate and Deactivate are counted: the first Activate
 * subscribes to the repository and activates the item synchronizer, and the last Deactivate undoes
 * both. FilterMembers narrows each repository event to the items that match the folder's query.
 * Removals and modifications arrive as before/after pairs, so the before handler pushes its result
 * on a stack and the matching after handler pops it. Modifications are diffed so that items
 * entering or leaving the query raise NewItems or RemoveItems.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

using MailClient.Storage.Query;
using MailClient.Storage.Data;
using MailClient.Storage.Synchronization;
using MailClient.UI;
using MailClient.Accounts;

namespace MailClient.Storage.Application
{
	/// <summary>
	/// The generic constraints tie the item, folder, collection and storage types together;
	/// GetItemFolder and Equals depend on this instance being a TFolder.
	/// </summary>
	public abstract class ItemFolder<TItem, TFolder, TItemCollection, TStorageItem>: Folder, IItemFolder<TItem, TFolder, TItemCollection>, IUIColumnFolder
		where TItem: Item<TItem, TFolder, TItemCollection, TStorageItem>, new()
		where TFolder: ItemFolder<TItem, TFolder, TItemCollection, TStorageItem>
		where TItemCollection: ItemCollection<TItem, TFolder, TItemCollection, TStorageItem>
		where TStorageItem: IRepositoryItemWithFolder
	{
		protected IAccount account;
		/// <summary>
		/// Number of outstanding Activate calls; the repository handlers stay attached only while
		/// it is above zero.
		/// </summary>
		protected int activationCount = 0;
		/// <summary>
		/// Set in the constructor from the account. It is null when no synchronizable account
		/// provides one, after Invalidate, and in folders returned by SyncFolder.
		/// </summary>
		protected IItemSynchronizer<TStorageItem> itemSynchronizer;

		public abstract TItemCollection Items
		{
			get;
		}

		protected internal abstract TStorageItem CreateStorageObject(TItem item);
		protected internal abstract TItem CreateItemObject(TStorageItem storageItem);
		protected internal abstract Object GetKeyFromObject(TItem item, SortField field);

		public abstract TFolder CreateFilteredFolder(QueryDefinition query);

		/// <summary>
		/// Repository containing items in this folder.
		/// </summary>
		protected IRepository<TStorageItem> ItemRepository
		{
			// Null when the data object's repository is not one for TStorageItem; Activate and
			// Deactivate then neither count nor subscribe.
			get { return (this.dataObject.ItemRepository as IRepository<TStorageItem>); }
		}

		public TFolder SyncFolder
		{
			get 
			{
				// Not allowed while the folder is still being created.
				if (creatingDataObject != null)
					throw new InvalidOperationException();
					
				// Builds a second folder object over the same data object and clears its
				// synchronizer, so Synchronize and Activate on that copy never reach a
				// synchronizer.
				TFolder itemFolder = CreateFolderObject(this.dataObject) as TFolder;
				itemFolder.itemSynchronizer = null;
				return itemFolder;
			}
		}

		internal ItemFolder(IFolder folder, IFolder creatingFolder)
			: base(folder, creatingFolder)
		{
			// For a binding account, takes the synchronizer of the first bound account that is
			// synchronizable and returns a non-null one; otherwise asks the account itself. A
			// folder with no account folder keeps a null synchronizer.
			RootFolder foldSet = this.AccountFolder;
			if (foldSet != null)
			{
				IBindingAccount bindingAccount = (foldSet.Account as IBindingAccount);
				if (bindingAccount != null)
				{
					foreach (IBindableAccount bindable in (bindingAccount.Configuration as IBindingAccountConfiguration).Accounts)
					{
						ISynchronizableAccount synchronizable = (bindable as ISynchronizableAccount);
						if (synchronizable != null)
						{
							this.itemSynchronizer = synchronizable.GetItemSynchronizer<TStorageItem>();
							if (this.itemSynchronizer != null)
								break;
						}
					}
				}
				else
				{
					ISynchronizableAccount synchronizable = (this.AccountFolder.Account as ISynchronizableAccount);

					this.itemSynchronizer = (synchronizable == null ? null : synchronizable.GetItemSynchronizer<TStorageItem>());
				}
			}
		}

		internal ItemFolder(IFolder folder)
			: this(folder, null)
		{
		}

		/// <summary>
		/// Item synchronizer that can be used along with this folder. May be null
		/// if this folder doesn't belong to a synchronized account.
		/// </summary>
		internal virtual IItemSynchronizer<TStorageItem> ItemSynchronizer
		{
			get { return this.itemSynchronizer; }
		}

		/// <summary>
		/// Opaque value kept for the synchronizer; this class only stores it.
		/// </summary>
		private Object itemSynchronizerContext;

		public object ItemSynchronizerContext
		{
			get { return itemSynchronizerContext; }
			set { itemSynchronizerContext = value; }
		}

		/// <summary>
		/// Starts synchronization of this folder by its ItemSynchronizer (if there
		/// is one).
		/// </summary>
		internal virtual void Synchronize()
		{
			// Skips folders that are not yet persisted (Oid 0), have no synchronizer, or are
			// marked deleted.
			if ((this.dataObject.Oid != 0) && (this.ItemSynchronizer != null) && ((this.dataObject.Flags & FolderFlags.Deleted) == 0))
				this.ItemSynchronizer.Synchronize(this);
		}
		#region Events

		public event EventHandler<ItemEventArgs<TItem>> NewItems;
		public event EventHandler<ItemEventArgs<TItem>> RemovingItems;
		public event EventHandler<ItemEventArgs<TItem>> RemoveItems;
		public event EventHandler<ItemPropertyChangedEventArgs<TItem>> RefreshItems;
		#endregion

		public void Activate()
		{
			lock (this.instanceLock)
			{
				// Only the 0→1 transition subscribes, so repeated calls never attach the handlers
				// twice. For example, Activate, Activate, Deactivate leaves the count at 1 with
				// the handlers still attached.
				if ((this.ItemRepository != null) && (Interlocked.Increment(ref this.activationCount) == 1))
				{
					this.ItemRepository.AddedItems += this.repository_AddedItems;
					this.ItemRepository.RemovingItems += this.repository_RemovingItems;
					this.ItemRepository.RemovedItems += this.repository_RemovedItems;
					this.ItemRepository.ModifyingItems += this.repository_ModifyingItems;
					this.ItemRepository.ModifiedItems += this.repository_ModifiedItems;
					if(this.itemSynchronizer != null)
						this.itemSynchronizer.Activate(this);
				}
			}
		}

		public void Deactivate()
		{
			lock (this.instanceLock)
			{
				// Only the 1→0 transition detaches. The synchronizer is deactivated before the
				// handlers are removed, the reverse of the order in Activate.
				if ((this.ItemRepository != null) && (Interlocked.Decrement(ref this.activationCount) == 0))
				{
					if (this.itemSynchronizer != null)
						this.itemSynchronizer.Deactivate(this);
					this.ItemRepository.AddedItems -= this.repository_AddedItems;
					this.ItemRepository.RemovedItems -= this.repository_RemovedItems;
					this.ItemRepository.RemovingItems -= this.repository_RemovingItems;
					this.ItemRepository.ModifiedItems -= this.repository_ModifiedItems;
					this.ItemRepository.ModifyingItems -= this.repository_ModifyingItems;
				}
			}
		}

		/// <summary>
		/// Re-queries the repository with the folder's item query merged with an id list built from
		/// the event's items, so only those items that still match this folder come back, converted
		/// to view items. Returns null rather than an empty list for a deleted folder or when
		/// nothing matches, and the handlers treat null as nothing for this folder.
		/// </summary>
		protected virtual List<TItem> FilterMembers(IEnumerable<TStorageItem> items)
		{
			List<TItem> filteredItems = new List<TItem>();
			List<String> idList = new List<String>();

			if ((dataObject.Flags & FolderFlags.Deleted) != 0)
				return null;

			// Oids are formatted with the invariant culture so the id list does not depend on the
			// current locale.
			foreach (TStorageItem storageItem in items)
				idList.Add(storageItem.Oid.ToString(CultureInfo.InvariantCulture));

			
			foreach (TStorageItem storageItem in ItemRepository.Find(
				QueryDefinition.Merge(dataObject.ItemQuery, new QueryDefinition(new ListQuery("id", idList)))
				))
			{
				filteredItems.Add(CreateItemObject(storageItem));
			}

			if(filteredItems.Count > 0)
				return filteredItems;
			else
				return null;
		}

		protected virtual void repository_AddedItems(Object sender, ItemEventArgs<TStorageItem> e)
		{
			List<TItem> filteredItems = this.FilterMembers(e.Items);
			if (filteredItems != null)
				this.OnNewItems(new ItemEventArgs<TItem>(filteredItems));
		}

		/// <summary>
		/// Pairs each RemovingItems with its RemovedItems. The before handler always pushes, even
		/// null, so the Pop in the after handler stays aligned, and the LIFO order pairs nested
		/// notifications correctly.
		/// </summary>
		protected Stack<ItemEventArgs<TItem>> removedItemsStack = new Stack<ItemEventArgs<TItem>>();

		protected virtual void repository_RemovingItems(Object sender, ItemEventArgs<TStorageItem> e)
		{
			// Filtering happens here, before the removal; RemovedItems reuses this result instead
			// of querying again.
			List<TItem> filteredItems = this.FilterMembers(e.Items);
			if (filteredItems != null)
			{
				ItemEventArgs<TItem> args = new ItemEventArgs<TItem>(filteredItems);
				this.removedItemsStack.Push(args);
				this.OnRemovingItems(args);
			}
			else
				this.removedItemsStack.Push(null);
		}

		protected virtual void repository_RemovedItems(Object sender, ItemEventArgs<TStorageItem> e)
		{
			// Pops even when nobody listens to RemoveItems, which keeps the stack balanced.
			ItemEventArgs<TItem> filteredItems = this.removedItemsStack.Pop();
			if ((this.RemoveItems != null) && (filteredItems != null))
			{
				this.OnRemoveItems(filteredItems);
			}
		}

		private void repository_ModifyingItems(Object sender, ItemPropertyChangedEventArgs<TStorageItem> e)
		{
			// Records which items matched the query before the change, for RepositoryItemsMoved to
			// compare against afterwards.
			List<TItem> filteredItems = this.FilterMembers(e.Items);
			this.RepositoryItemsMoving(filteredItems);
		}

		protected virtual void repository_ModifiedItems(Object sender, ItemPropertyChangedEventArgs<TStorageItem> e)
		{
			// After the change, items that still match get RefreshItems with the changed property
			// names; then RepositoryItemsMoved works out which items entered or left.
			List<TItem> filteredItems = this.FilterMembers(e.Items);
			
			if (filteredItems != null)
				this.OnRefreshItems(new ItemPropertyChangedEventArgs<TItem>(filteredItems, e.PropertyNames));

			this.RepositoryItemsMoved(filteredItems);
		}

		protected virtual void RepositoryItemsMoving(List<TItem> filteredItems)
		{
			if (filteredItems != null)
			{
				ItemEventArgs<TItem> args = new ItemEventArgs<TItem>(filteredItems);
				this.modifiedItemsStack.Push(args);
			}
			else
				this.modifiedItemsStack.Push(null);
		}

		/// <summary>
		/// Same push/pop pairing as removedItemsStack, between the ModifyingItems and ModifiedItems
		/// handlers.
		/// </summary>
		protected Stack<ItemEventArgs<TItem>> modifiedItemsStack = new Stack<ItemEventArgs<TItem>>();

		protected void RepositoryItemsMoved(List<TItem> filteredItems)
		{
			// Example: the before set is {A,B} and the after set is {B,C}; C is raised as new and
			// A as removed. If nothing matched before, every after item is new; if nothing matches
			// after, every before item is removed.
			ItemEventArgs<TItem> oldItems = this.modifiedItemsStack.Pop();

			if ((filteredItems != null) && (oldItems != null))
			{
				// Each diff list is built only when someone listens to the event it feeds.
				if (this.NewItems != null)
				{
					List<TItem> addedItems = new List<TItem>();
					foreach (TItem item in filteredItems)
						if (!oldItems.Items.Contains(item))
							addedItems.Add(item);
					if (addedItems.Count > 0)
						this.OnNewItems(new ItemEventArgs<TItem>(addedItems));
				}
				if (this.RemoveItems != null)
				{
					List<TItem> removedItems = new List<TItem>();
					foreach (TItem item in oldItems.Items)
						if (!filteredItems.Contains(item))
							removedItems.Add(item);
					if (removedItems.Count > 0)
						this.OnRemoveItems(new ItemEventArgs<TItem>(removedItems));
				}
			}
			else if (filteredItems != null)
			{
				this.OnNewItems(new ItemEventArgs<TItem>(filteredItems));
			}
			else if (oldItems != null)
			{
				this.OnRemoveItems(new ItemEventArgs<TItem>(oldItems.Items));
			}
		}

		protected internal virtual TFolder GetItemFolder(TStorageItem storageItem)
		{
			// By default every storage item maps to this folder.
			return (this as TFolder);
		}

		public virtual TItemCollection GetFilteredItems(QueryDefinition query)
		{
			// Builds a separate folder for the query and returns that folder's collection.
			TFolder folder = this.CreateFilteredFolder(query);
			return folder.Items;
		}

		public virtual IItemCollectionView<TItem> CreateView(IUIDispatcher dispatcher, SortField sortOrder)
		{
			IItemCollectionView<TItem> view = new ItemCollectionView<TItem, TFolder, TItemCollection, TStorageItem>(this, dispatcher, sortOrder);

			// Creating a view also starts synchronization of this folder.
			this.Synchronize();

			return view;
		}

		internal void OnRemoveItems(ItemEventArgs<TItem> e)
		{
			// Each raiser skips empty item lists, so listeners never receive an empty event.
			if ((this.RemoveItems != null) && (e.Items.Count > 0))
				this.RemoveItems(this, e);
		}

		internal void OnRemovingItems(ItemEventArgs<TItem> e)
		{
			if ((this.RemovingItems != null) && (e.Items.Count > 0))
				this.RemovingItems(this, e);
		}

		internal void OnNewItems(ItemEventArgs<TItem> e)
		{
			if ((this.NewItems != null) && (e.Items.Count > 0))
				this.NewItems(this, e);
		}

		internal void OnRefreshItems(ItemPropertyChangedEventArgs<TItem> e)
		{
			if ((this.RefreshItems != null) && (e.Items.Count > 0))
				this.RefreshItems(this, e);
		}

		public override Folder Copy(Folder destinationFolder)
		{
			// Copies the items into the new folder. If this folder has a column configuration, the
			// copy gets its own duplicate, and that property change is saved to the folder
			// repository.
			Folder newFolder = base.Copy(destinationFolder);
			Object ColumnConfigId;
			TItemCollection items = this.Items;
			items.CopyRange(this.Items, (TFolder)newFolder);

			if (this.dataObject.Properties.TryGetValue("columnConfigId", out ColumnConfigId))
			{
				//for duplicated folder create duplicate column config to be sure that this folder
				//has his own column config
				newFolder.dataObject.Properties["columnConfigId"] = ColumnConfig.CreateDuplicateConfig(this);
				((IRepository<IFolder>)RepositoryFactory.FolderRepository).Modify<IFolder>(new IFolder[1] { newFolder.dataObject }, "properties");
			}
			return newFolder;
		}

		public override void Delete()
		{
			// Items are removed and the column configuration deleted before the folder itself.
			TItemCollection items = this.Items;
			items.RemoveRange(this.Items);
			//delete column configuration
			ColumnConfig.DeleteConfiguration(this);
			base.Delete();
		}

		protected override void Invalidate()
		{
			// Drops the synchronizer so an invalidated folder no longer starts synchronization.
			this.itemSynchronizer = null;
			base.Invalidate();
		}

		public virtual long ColumnConfigId
		{
			get
			{
				Object ColumnConfigId;
				// On first read for a persisted folder, creates a default configuration and saves
				// its id in the folder properties. A folder with Oid 0 returns 0 and creates
				// nothing.
				if (dataObject.Properties.TryGetValue("columnConfigId", out ColumnConfigId))
					return (long)ColumnConfigId;
				if (dataObject.Oid == 0)
					return 0;
				//if column config id is not in dictionary, create default config
				ColumnConfigId = ColumnConfig.CreateDefaultConfig(this);
				dataObject.Properties.Add("columnConfigId", ColumnConfigId);
				// While the folder is being created, the id is also added to the creating data
				// object, and that object is saved instead.
				if (creatingDataObject != null)
				{
					creatingDataObject.Properties.Add("columnConfigId", ColumnConfigId);
					((IRepository<IFolder>)RepositoryFactory.FolderRepository).Modify<IFolder>(new IFolder[] { creatingDataObject }, "properties");
				}
				else
					((IRepository<IFolder>)RepositoryFactory.FolderRepository).Modify<IFolder>(new IFolder[] { dataObject }, "properties");
				return (long)ColumnConfigId;
			}
		}

		public override bool Equals(Object obj)
		{
			// Two TFolder instances are equal when their data objects share an Oid; any other
			// object falls back to base equality.
			TFolder castedObj = (obj as TFolder);
			if ((object)castedObj != null)
			{
				return castedObj.dataObject.Oid == this.dataObject.Oid;
			}

			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			// The Oid is cast to int; folders that are equal have the same Oid and so the same
			// hash.
			return (int)dataObject.Oid;
		}

		public override string ToString()
		{
			return dataObject.Oid.ToString(CultureInfo.InvariantCulture);
		}
	}
}
