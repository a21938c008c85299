using System;
using System.Collections.Generic;
using MailClient.Storage.Data;
using MailClient.Mail;
using MailClient.Categories;
using MailClient.Contact;
using System.Globalization;

using ResourceContact = MailClient.Resources.Storage.Application.Contact;
using MailClient.Storage.Query;
using System.Linq;

namespace MailClient.Storage.Application
{
	/// <summary>
	/// Base for application items that wrap a storage record; edits are queued between BeginUpdate
	/// and EndUpdate and applied together at the end.
	/// </summary>
	public abstract class Item<TItem, TStorageItem> : IComparable<TItem> 
		where TItem : Item<TItem, TStorageItem>, new()
		where TStorageItem : IRepositoryItemWithFolder, IRepositoryItemWithAccount, ISynchronizableRepositoryItem
	{
		protected Folder folder;
		/// <summary>
		/// Gets items contained in the folder
		/// </summary>
		protected ItemCollection<TItem, TStorageItem> items;

		/// <summary>
		/// Raw data associated with this item.
		/// </summary>
		protected TStorageItem dataObject;

		/// <summary>
		/// Nesting depth of the update mode.
		/// </summary>
		protected int updateCount;

		/// <summary>
		/// Actions collected during the update mode.
		/// </summary>
		protected List<ItemUpdateAction> pendingOperations;

		/// <summary>
		/// Copy of the raw data taken when the update mode started.
		/// </summary>
		protected TStorageItem oldDataObject;

		/// <summary>
		/// Applies an action that adds a dependent object
		/// </summary>
		/// <param name="action">Pending add action</param>
		protected abstract void Add(ItemUpdateAction action);

		/// <summary>
		/// Applies an action that removes a dependent object
		/// </summary>
		/// <param name="action">Pending remove action</param>
		protected abstract void Remove(ItemUpdateAction action);

		/// <summary>
		/// Gets key from object
		/// </summary>
		/// <param name="field">Field to get key from</param>
		/// <returns>Value of the key</returns>
		/// <exception cref="InvalidOperationException">Thrown if the field is not supported.</exception>
		public abstract IComparable GetKeyFromObject(SortField field);

		/// <summary>
		/// Instance lock to prevent concurrent modification of the item.
		/// </summary>
		protected object instanceLock = new object();

		/// <summary>
		/// Constructs a storage application item
		/// </summary>
		/// <param name="folder">Folder</param>
		/// <param name="dataObject">Data object</param>
		protected Item(Folder folder, TStorageItem dataObject)
		{
			// A null folder falls back to Folder.AllItems, so items and Repository resolve through
			// it.
			folder = folder ?? Folder.AllItems;

			this.folder = folder;
			items = folder.GetItems<TItem>() as ItemCollection<TItem, TStorageItem>;
			this.dataObject = dataObject;
		}

		/// <summary>
		/// Constructs a storage application item
		/// </summary>
		protected Item()
		{
		}

		/// <summary>
		/// Gets/sets raw storage object.
		/// </summary>
		internal virtual TStorageItem DataObject
		{
			get { return dataObject;  }
			set { dataObject = value; }
		}

		/// <summary>
		/// Gets this item's folder.
		/// </summary>	
		public Folder Folder
		{
			get 
			{ 
				return folder;
			}
			internal set
			{
				folder = value;
				// The item collection is re-read so Repository follows the new folder.
				items = folder.GetItems<TItem>() as ItemCollection<TItem, TStorageItem>;
			}
		}

		/// <summary>
		/// Gets the repository containing this item
		/// </summary>
		protected internal IRepository<TStorageItem> Repository
		{
			get { return items == null ? null : items.ItemRepository; }
		}

		/// <summary>
		/// Comparer 
		/// NOTE: compares OIds, using this method to sort with keys generated upon item creation will have unwanted results
		/// </summary>
		/// <param name="other">Object to be compared to. Returns less than 0 is this object is lesser, 0 if equal, and greater than 0 if this object is greater.</param>
		public virtual int CompareTo(TItem other)
		{
			// The order is descending by Oid, and the cast to int keeps only the low 32 bits of
			// the difference, so large Oid gaps can give the wrong sign.
			return (int)(other.dataObject.Oid - dataObject.Oid);
		}

		public override bool Equals(object obj)
		{
			TItem o = obj as TItem;
			if (o != null) 
				return o.dataObject.Oid == dataObject.Oid;
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			// Items with the same Oid share a hash, which matches Equals.
			return (int)dataObject.Oid;
		}

		/// <summary>
		/// Converts this item to a string.
		/// </summary>
		/// <returns>String possibly containing the item's Oid.</returns>
		public override string ToString()
		{
			return dataObject.Oid.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Starts the update mode
		/// </summary>
		public virtual void BeginUpdate()
		{		
			lock (instanceLock) 
			{
				// Only the outermost call opens a session; nested calls just raise the depth.
				if (++updateCount == 1) 
				{
					pendingOperations = new List<ItemUpdateAction>();
					//save  state of the item
					oldDataObject = (TStorageItem)dataObject.Copy();
				}
			}			
		}

		/// <summary>
		/// End update
		/// </summary>
		/// <returns>True if the outermost update was completed, false for a nested call.</returns>
		/// <exception cref="System.InvalidOperationException">Thrown if this is called when EndUpdate has already been called.</exception>
		public virtual bool EndUpdate()
		{
			lock (instanceLock) 
			{
				// A nested EndUpdate only lowers the depth; queued actions wait for the outermost
				// call.
				if (updateCount > 1)
				{
					updateCount--;
					return false;
				}

				if (updateCount < 1)
					throw new InvalidOperationException();

				try 
				{
					// Validation runs before any queued action is applied, so a throw here leaves
					// storage unchanged and the record is reverted.
					Validate();

					// This starts as true, so the synchronizer is notified whenever one is set,
					// even with an empty queue.
					bool metadataChanged = true;
					List<string> propertiesChanged = new List<string>();				
					while (pendingOperations.Count > 0)
					{
						// Actions are applied in the order they were queued.
						ItemUpdateAction action = pendingOperations[0];

						switch (action.Operation)
						{
							case ItemUpdateOperation.Update:
								metadataChanged = true;
								Modify(action);
								propertiesChanged.AddRange(action.Fields);
								break;
							case ItemUpdateOperation.Add:
								metadataChanged = true;
								Add(action);
								propertiesChanged.Add("dependentItemAdd");
								break;
							case ItemUpdateOperation.Remove:
								metadataChanged = true;
								Remove(action);
								propertiesChanged.Add("dependentItemRemove");
								break;
						}
						this.pendingOperations.RemoveAt(pendingOperations.IndexOf(action));
					}

					// Every changed field name goes to the synchronizer in one call, together with
					// the old and new records.
					if (metadataChanged && this.Folder !=null && items.ItemSynchronizer != null)
					{
						RepositoryItemPair<TStorageItem> pair = new RepositoryItemPair<TStorageItem>(dataObject, oldDataObject);
						items.ItemSynchronizer.Modify(this.Folder, new RepositoryItemPair<TStorageItem>[] { pair }, propertiesChanged);
					}
				}
				catch
				{
					//revert origin dataObject fields
					if (this.Repository != null)
						dataObject = this.Repository.Revert(dataObject.Oid);

					// On failure the record is reloaded from the repository and the exception is
					// rethrown; the finally block still ends the session.
					throw;
				}
				finally
				{
					// The session always ends here, whether the actions succeeded or failed.
					updateCount--;
					oldDataObject = default(TStorageItem);
					pendingOperations = null; //dispose
				}

				return true;
			}
		}

		public virtual void Validate() { }

		/// <summary>
		/// Update field of the item
		/// </summary>
		/// <param name="fieldNames">Name of contact field</param>
		internal void UpdateField(object modifiedObject, params string[] fieldNames)
		{
			lock (instanceLock) 
			{
				if (pendingOperations != null)
				{
					// Repeated edits to one object merge into a single Update action, and field
					// names are not duplicated.
					ItemUpdateAction updateAction = pendingOperations.Find(delegate(ItemUpdateAction action)
					{ return action.UpdatedObject == modifiedObject && action.Operation == ItemUpdateOperation.Update; });

					if (updateAction != null)
					{
						foreach (string field in fieldNames)
						{
							if (!updateAction.Fields.Contains(field))
								updateAction.Fields.Add(field);
						}
					}
					else
					{
						pendingOperations.Add(new ItemUpdateAction(modifiedObject, ItemUpdateOperation.Update, fieldNames));
					}
				}
				else
				{
					// A field can only be changed while an update session is open.
					throw new InvalidOperationException(ResourceContact.CannotChangeFieldOutside);
				}
			}
		}
		
		/// <summary>
		/// Adding dependency action.
		/// </summary>
		/// <param name="addedObject">Reference to object for the drive collection.</param>
		internal virtual void UpdateAdd(object addedObject)
		{
			lock (instanceLock) 
			{
				if (pendingOperations != null)
					pendingOperations.Add(new ItemUpdateAction(addedObject, ItemUpdateOperation.Add, null));
				else
					throw new InvalidOperationException(ResourceContact.CannotChangeFieldOutside);
			}
		}
		/// <summary>
		/// Remove dependency action.
		/// </summary>
		/// <param name="removedObject">Reference to object for the drive collection.</param>
		internal virtual void UpdateRemove(object removedObject)
		{
			lock (instanceLock)
			{
				if (pendingOperations != null)
					pendingOperations.Add(new ItemUpdateAction(removedObject, ItemUpdateOperation.Remove, null));
				else
					throw new InvalidOperationException(ResourceContact.CannotChangeFieldOutside);
			}
		}

		/// <summary>
		/// Update contact to the repository
		/// </summary>
		/// <param name="action">Return last action from pendingOperations</param>
		protected virtual void Modify(ItemUpdateAction action)
		{
			// A record that was never stored has Oid 0, so no repository write is made for it.
			if (dataObject.Oid != 0)
				Repository.Modify(new[] { dataObject }, action.Fields);
		}

		/// <summary>
		/// Gets item's move folder.
		/// </summary>
		public Folder MoveFolder
		{
			get
			{
				// A MoveFolderId of 0 means no move folder is set.
				if (dataObject.MoveFolderId != 0)
					return Folder.GetFolderObjectByOid(dataObject.MoveFolderId);
				else
					return null;
			}
		}
	}
}
