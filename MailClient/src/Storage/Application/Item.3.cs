using System;
using MailClient.Storage.Data;


namespace MailClient.Storage.Application
{
  /// <summary>
  /// Represents an item (eg. of the e-mail folder) with the particular folder type. Maintains an interaction with Item Repository.
  /// </summary>
  public abstract class Item<TItem, TFolder, TItemCollection, TSpecializationType, TStorageItem>
    where TItem : Item<TItem, TFolder, TItemCollection, TSpecializationType, TStorageItem>
    where TFolder : ItemFolder<TItem, TFolder, TItemCollection, TSpecializationType, TStorageItem>
    where TItemCollection : ItemCollection<TItem, TFolder, TItemCollection, TSpecializationType, TStorageItem>
    where TStorageItem : IRepositoryItemWithFolder
  {
    internal TFolder folder;
    internal TStorageItem dataObject;
    #region Constructors

    /// <param name="folder">A folder containing an item</param>
    /// <param name="dataObject">An item dataobject from the repository</param>
    protected Item(TFolder folder, TStorageItem dataObject)
    {
      this.folder = folder;
      this.dataObject = dataObject;
    }

    protected Item()
    { }

    #endregion


    /// <summary>
    /// Return a folder in which an item is stored.
    /// </summary>
    public TFolder Folder
    {
      get { return folder; }
    }


    protected internal IRepository<TStorageItem> Repository
    {
      // This is null when the folder's repository does not hold TStorageItem.
      get { return folder.dataObject.ItemRepository as IRepository<TStorageItem>; }
    }

    public override bool Equals(object obj)
    {
      // Two items are equal when they share a storage Oid, even if they wrap different data
      // objects; the collection Contains checks used when items move depend on this.
      TItem other = obj as TItem;
      if (other != null)
        return other.dataObject.Oid == dataObject.Oid;

      return base.Equals(obj);
    }
    public override int GetHashCode()
    {
      // The hash keeps only the low 32 bits of the Oid, so two different Oids can share a hash
      // while Equals still tells them apart.
      return (int)dataObject.Oid;
    }

    public override string ToString()
    {
      return dataObject.Oid.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }  
  }
}
