/*
 * Gives storage items nested, transactional editing: BeginUpdate opens or deepens an update and
 * snapshots the storage object on the outermost call. UpdateField, UpdateAdd and UpdateRemove only
 * queue actions, and they throw outside an update. The outermost EndUpdate validates, replays the
 * queue through Modify, Add and Remove, then passes the new and old objects to the item
 * synchronizer. All of this runs under instanceLock.
 */
using System;
using System.Collections.Generic;

namespace MailClient.Storage.Application
{
	/// <summary>
	/// Base class for all items that are updatable
	/// </summary>
	/// <typeparam name="TItem">Item class</typeparam>
	/// <typeparam name="TStorageItem">StorageObject class</typeparam>
	public abstract class UpdatableItem<TItem, TStorageItem> :
		Item<TItem, TStorageItem>
		where TItem : UpdatableItem<TItem, TStorageItem>, new()
		where TStorageItem : Data.IRepositoryItemWithFolder, Data.IRepositoryItemWithAccount, Data.ISynchronizableRepositoryItem
	{
		#region variables & instantiation

		/// <summary>
		/// updateCount is the nesting depth; oldDataObject and pendingOperations exist only while
		/// it is above zero.
		/// </summary>
		protected int updateCount;
		protected List<UpdateAction> pendingOperations;
		protected TStorageItem oldDataObject; // object before start of updates

		protected object instanceLock = new object();

		protected UpdatableItem(Folder folder, TStorageItem dataObject)
			: base(folder, dataObject)
		{

		}

		protected UpdatableItem()
		{

		}

		#endregion

		#region publicmethods

		public virtual void BeginUpdate()
		{
			lock (this.instanceLock)
			{
				// Only the first level creates the queue and snapshot. Begin, Begin, End, End
				// leaves depth 1 after the first End, which returns false; the second End applies
				// everything and returns true.
				if (++this.updateCount == 1)
				{
					this.pendingOperations = new List<UpdateAction>();
					this.oldDataObject = (TStorageItem) this.dataObject.Copy();
				}
			}
		}

		public virtual bool EndUpdate()
		{
			lock (this.instanceLock)
			{
				if (this.updateCount > 1)
				{
					this.updateCount--;
					return false;
				}

				// EndUpdate without a matching BeginUpdate throws.
				if (this.updateCount < 1)
				{
					throw new InvalidOperationException();
				}

				try
				{
					this.Validate();

					var anyUpdates = true;
					var changedFields = new List<string>();
					// Actions run in the order they were queued; each one is taken from the head
					// and then removed.
					while (this.pendingOperations.Count > 0)
					{
						var operation = this.pendingOperations[0];
						switch (operation.Operation)
						{
							case UpdateOperation.Update:
								anyUpdates = true;
								this.Modify(operation);
								changedFields.AddRange(operation.Fields);
								break;
							case UpdateOperation.Add:
								anyUpdates = true;
								this.Add(operation);
								changedFields.Add("dependentItemAdd");
								break;
							case UpdateOperation.Remove:
								anyUpdates = true;
								this.Remove(operation);
								changedFields.Add("dependentItemRemoe");
								break;
						}
						this.pendingOperations.RemoveAt(this.pendingOperations.IndexOf(operation));
					}

					if (anyUpdates && this.Folder != null && items.ItemSynchronizer != null)
					{
                        Data.RepositoryItemPair<TStorageItem> itempair = new Data.RepositoryItemPair<TStorageItem>(this.dataObject, this.oldDataObject);
						items.ItemSynchronizer.Modify(this.Folder, new Data.RepositoryItemPair<TStorageItem>[] { itempair }, changedFields);
					}
				}
				catch
				{
					// On any failure the item is reloaded from the repository by Oid, discarding
					// in-memory edits, and the exception is rethrown.
					this.dataObject = this.Repository.Revert(this.dataObject.Oid);
					throw;
				}
				finally
				{
					// Whether it succeeds or fails, the update closes here, and further
					// UpdateField calls throw until the next BeginUpdate.
					this.updateCount--;
					this.oldDataObject = default(TStorageItem);
					this.pendingOperations = null;
				}
			}

			return true;
		}

		public virtual void Validate()
		{
		}
		#endregion

		#region internal

		internal void UpdateField(object modifiedObject, params string[] fieldNames)
		{
			lock (this.instanceLock)
			{
				if (this.pendingOperations == null)
				{
					throw new InvalidOperationException(Resources.Storage.Application.Contact.CannotChangeFieldOutside);
				}

				// Repeated field changes on the same object merge into one queued Update action
				// without duplicate names; adds and removes are queued separately every time.
				var action = 
					pendingOperations.Find(delegate (UpdateAction pending) { 
						return pending.UpdatedObject == modifiedObject && pending.Operation == UpdateOperation.Update; });
				if (action != null) {
					foreach (var field in fieldNames)
					{
						if (!action.Fields.Contains(field))
						{
							action.Fields.Add(field);
						}
					}
				}
				else
				{
					pendingOperations.Add(new UpdateAction(modifiedObject, UpdateOperation.Update, fieldNames));
				}
			}
		}

		internal virtual void UpdateAdd(object addedObject)
		{
			lock (this.instanceLock)
			{
				if (this.pendingOperations == null)
				{
					throw new InvalidOperationException(Resources.Storage.Application.Contact.CannotChangeFieldOutside);
				}
				this.pendingOperations.Add(new UpdateAction(addedObject, UpdateOperation.Add, null));
			}
		}

		internal virtual void UpdateRemove(object removedObject)
		{
			lock (this.instanceLock)
			{
				if (this.pendingOperations == null)
				{
					throw new InvalidOperationException(Resources.Storage.Application.Contact.CannotChangeFieldOutside);
				}
				this.pendingOperations.Add(new UpdateAction(removedObject, UpdateOperation.Remove, null));
			}
		}

		abstract protected void Add(UpdateAction action);
		abstract protected void Remove(UpdateAction action);

		protected virtual void Modify(UpdateAction action)
		{
			// With an Oid of 0 nothing is written to the repository here, and the change stays
			// only on the in-memory object.
			if (this.dataObject.Oid != 0)
			{
				this.Repository.Modify(new[] { this.dataObject }, action.Fields);
			}
		}

		#endregion
	}
}
