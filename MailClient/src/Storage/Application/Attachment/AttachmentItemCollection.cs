/*
 * Exposes a parent item's attachments as an ICollection by querying the attachment repository on
 * two fields, attachmentsItemId equal to the parent's Oid and type equal to the parent's item type
 * value. Count and enumeration run a fresh query on every call. Enumeration caches one
 * AttachmentItem wrapper per repository record in items, so repeated passes return the same
 * objects. Add, Remove and Clear only record changes through the parent's BeginUpdate, UpdateAdd
 * or UpdateRemove and EndUpdate. AddAttachment and RemoveAttachment receive an ItemUpdateAction
 * and perform the repository writes. DependentObjectRemoved drops a record's cached wrapper.
 */
using System.Collections.Generic;
using MailClient.Storage.Data;
using MailClient.Attachments;
using MailClient.Storage.Query;

namespace MailClient.Storage.Application.Attachment
{
    public class AttachmentItemCollection<TItem,TStorageItem>: ICollection<IAttachment>
        where TItem : Item<TItem, TStorageItem>, IAttachmentsItem, new()
        where TStorageItem : IRepositoryItemWithFolder, IRepositoryItemWithAccount, ISynchronizableRepositoryItem
    {
        protected TItem parentItem;
        /// <summary>
        /// Wrapper cache keyed by repository record; it keeps object identity stable across
        /// enumerations, which Contains relies on.
        /// </summary>
        internal Dictionary<RepositoryItem, IAttachment> items = new Dictionary<RepositoryItem, IAttachment>();

        public AttachmentItemCollection(TItem parentItem)
        {
            this.parentItem = parentItem;
        }
        /// <summary>
        /// Forgets the cached wrapper, so a later enumeration that finds the record again builds a
        /// new one.
        /// </summary>
        internal void DependentObjectRemoved(RepositoryItem repositoryItem)
        {
            items.Remove(repositoryItem);
        }

        public virtual void Add(IAttachment item)
        {
            parentItem.BeginUpdate();
            // The incoming attachment is wrapped in a new AttachmentItem with copied content and
            // Oid 0; nothing is stored until the update reaches AddAttachment.
            parentItem.UpdateAdd(CreateApplicationItem(item));
            parentItem.EndUpdate();

        }
        /// <summary>
        /// Every attachment the repository holds for the parent is listed first and then removed.
        /// </summary>
        public virtual void Clear()
        {
            // The current results are copied into a list first, so the removals do not run while
            // the repository query is still being enumerated.
            List<IAttachment> allItems = new List<IAttachment>(this);
            parentItem.BeginUpdate();
            foreach (IAttachment item in allItems)
            {
                parentItem.UpdateRemove(item);
            }
            parentItem.EndUpdate();
        }
        public bool Contains(IAttachment item)
        {
            // Uses reference equality, so it matches only wrappers obtained by enumerating this
            // collection.
            foreach(IAttachment _item in this)
                if (_item == item) { return true; }
            return false;
        }

        public void CopyTo(IAttachment[] array, int arrayIndex)
        {
            foreach (IAttachment _item in this)
                array[arrayIndex++] = _item;
        }
        
        public virtual int Count
        {
            // The count query uses the same two-field filter as GetEnumerator; for example, an
            // event parent with Oid 42 counts records whose attachmentsItemId is "42" and whose
            // type is the Event value as a number. The long result is cast to int.
            get { return (int)RepositoryFactory.AttachmentRepository.GetCount(new QueryDefinition(new BooleanQuery(true, new FieldQuery("attachmentsItemId", parentItem.DataObject.Oid.ToString()),new FieldQuery("type",((int)AttachmentItem<TItem,TStorageItem>.GetItemType(typeof(TItem))).ToString())))); }
        }
        
        public bool IsReadOnly
        {
            get { return false; }
        }

        public virtual bool Remove(IAttachment item)
        {
            parentItem.BeginUpdate();
            parentItem.UpdateRemove(item);
            parentItem.EndUpdate();
            return true;
        }

        public virtual IEnumerator<IAttachment> GetEnumerator()
        {
            // Each pass queries the repository again, so attachments added or removed elsewhere
            // show up on the next enumeration.
            using (IEnumerator<IAttachmentRepositoryItem> itemEnumerator = RepositoryFactory.AttachmentRepository.Find(new QueryDefinition(new BooleanQuery(true, new FieldQuery("attachmentsItemId", parentItem.DataObject.Oid.ToString()), new FieldQuery("type", ((int)AttachmentItem<TItem, TStorageItem>.GetItemType(typeof(TItem))).ToString())))).GetEnumerator())
            {
                while (itemEnumerator.MoveNext())
                {
                    AttachmentRepositoryItem item = (AttachmentRepositoryItem)itemEnumerator.Current;
                    IAttachment attachmentItem;
                    // An existing wrapper is reused, so earlier references stay tied to this
                    // record.
                    if (!items.TryGetValue(item, out attachmentItem))
                    {
                        attachmentItem = new AttachmentItem<TItem, TStorageItem>(item, parentItem);
                        items[item] = attachmentItem;
                    }
                    yield return attachmentItem;
                }
            }
        }


        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        protected IAttachment CreateApplicationItem(IAttachment item)
        {
            return new AttachmentItem<TItem, TStorageItem>(item, parentItem);
        }

        /// <summary>
        /// The record is added and the wrapper takes the returned record. If several come back, the
        /// last one wins. If none come back, the wrapper keeps its Oid 0 record, so Modify stays a
        /// no-op.
        /// </summary>
        internal void AddAttachment(ItemUpdateAction action)
        {
            AttachmentItem<TItem, TStorageItem> item = action.UpdatedObject as AttachmentItem<TItem, TStorageItem>;
            IEnumerable<IAttachmentRepositoryItem> items = RepositoryFactory.AttachmentRepository.Add(new AttachmentRepositoryItem[] { item.dataObject });
            foreach (AttachmentRepositoryItem dataitem in items)
            {
                item.dataObject = dataitem;
                item.parentItem = parentItem;
            }
        }
        /// <summary>
        /// Deletes the wrapper's record from the repository; the wrapper cache is left as it is
        /// here.
        /// </summary>
        internal virtual void RemoveAttachment(ItemUpdateAction action)
        {
            AttachmentItem<TItem, TStorageItem> item = action.UpdatedObject as AttachmentItem<TItem, TStorageItem>;
            RepositoryFactory.AttachmentRepository.Remove(new IAttachmentRepositoryItem[] {item.dataObject });
        }

    }
}
