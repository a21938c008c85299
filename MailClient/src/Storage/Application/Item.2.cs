/*
 * Generic base for items backed by a repository record. Each item holds its folder and record and
 * reaches the record's repository through the folder. Its equality, hash and text form all come
 * from the record's Oid.
 */
using System;
using System.Globalization;

using MailClient.Storage.Query;
using MailClient.Storage.Data;
using MailClient.Locales;

namespace MailClient.Storage.Application
{
	public abstract class Item<TItem, TFolder, TItemCollection, TStorageItem>
			where TItem : Item<TItem, TFolder, TItemCollection, TStorageItem>, new()
			where TFolder : ItemFolder<TItem, TFolder, TItemCollection, TStorageItem>
			where TItemCollection : ItemCollection<TItem, TFolder, TItemCollection, TStorageItem>
			where TStorageItem : IRepositoryItemWithFolder
	{
		internal TFolder folder;
		public TFolder Folder { get { return folder; } }
		
		protected Item(TFolder folder, TStorageItem dataObject)
		{
			this.folder = folder;
			this.dataObject = dataObject;
		}

		/// <summary>
		/// Leaves folder and record null; it serves the new() constraint on TItem.
		/// </summary>
		protected Item()
		{

		}

		#region Cached Storing Fields
		internal TStorageItem dataObject;
		protected internal IRepository<TStorageItem> Repository
		{
			get
			{
				// Null when the folder's repository is not an IRepository of TStorageItem, because
				// of the as cast.
				return folder.dataObject.ItemRepository as IRepository<TStorageItem>;
			}
		}
		#endregion Cached Storing Fields

		public override bool Equals(object obj)
		{
			TItem item = obj as TItem;
			// Two wrappers built separately over records with the same Oid compare equal, so a
			// freshly created object can find its entry in Oid-keyed collections.
			return item != null ? item.dataObject.Oid == dataObject.Oid : base.Equals(obj);
		}
		public override int GetHashCode()
		{
			return (int) dataObject.Oid;
		}

		public override string ToString()
		{
			return dataObject.Oid.ToString( CultureInfo.InvariantCulture);
		}

		public TFolder MoveFolder
		{
			get
			{
				// A MoveFolderId of 0 means no move target and gives null.
				return dataObject.MoveFolderId != 0 ? MailClient.Storage.Application.Folder.GetFolderObjectByOid(dataObject.MoveFolderId) as TFolder : null;
			}
		}
	}
}
