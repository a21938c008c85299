/*
 * Presents one stored attachment record as an IAttachment that belongs to a parent contact, event
 * or task item. Getters read straight from the wrapped AttachmentRepositoryItem. The Filename and
 * Description setters make their change between the parent's BeginUpdate and EndUpdate and report
 * the changed field through UpdateField. Modify later writes those fields to the attachment
 * repository, but only for records that already have a nonzero Oid. The second constructor builds
 * a new, unsaved record (Oid 0) from any IAttachment, linked to the parent's Oid and item type.
 */
using System;
using MailClient.Attachments;
using System.IO;
using System.Security.Cryptography;
using MailClient.Utils;
using MailClient.Storage.Data;

namespace MailClient.Storage.Application.Attachment
{
    public class AttachmentItem<TItem, TStorageItem> : IAttachment where TItem : Item<TItem, TStorageItem>, IAttachmentsItem, new() where TStorageItem : IRepositoryItemWithFolder, IRepositoryItemWithAccount,  ISynchronizableRepositoryItem
    {
        /// <summary>
        /// The owning item whose update bracket records changes;
        /// AttachmentItemCollection.AddAttachment reassigns it after a repository add.
        /// </summary>
        internal TItem parentItem;
        /// <summary>
        /// The stored record behind every getter; AttachmentItemCollection.AddAttachment replaces
        /// it with the record the repository returns.
        /// </summary>
        internal AttachmentRepositoryItem dataObject;
        
        public AttachmentItem(AttachmentRepositoryItem storageItem, TItem parentItem)
        {
            this.dataObject = storageItem;
            this.parentItem = parentItem;
        }
        /// <summary>
        /// The source content is read fully into memory, so the new record holds its own byte copy
        /// rather than the source stream.
        /// </summary>
        public AttachmentItem(IAttachment attachment, TItem parentItem)
        {
            MemoryStream stream = new MemoryStream();
            Utils.Utils.CopyStream(attachment.ContentStream, stream);
            this.parentItem = parentItem;
            this.dataObject = new AttachmentRepositoryItem(0, parentItem.DataObject.Oid, GetItemType(typeof(TItem)), attachment.AttachmentType, attachment.Filename, attachment.Size, attachment.Description, attachment.ReferenceUri, stream.ToArray());
        }
        /// <summary>
        /// Maps the parent item type to the value stored in each record's type field; any type
        /// other than ContactItem, EventItem or TaskItem throws NotImplementedException, which also
        /// breaks the collection's Count and enumeration queries.
        /// </summary>
        internal static AttachmentsItemType GetItemType(Type type)
        {
            if (type == typeof(Contact.ContactItem))
                return AttachmentsItemType.Contact;
            else if (type == typeof(Event.EventItem))
                return AttachmentsItemType.Event;
            else if (type == typeof(Task.TaskItem))
                return AttachmentsItemType.Task;
            else
                throw new NotImplementedException();
        }

        #region IAttachment Members

        public AttachmentType AttachmentType
        {
            get { return dataObject.AttachmentType; }
        }

        public string Filename
        {
            get { return dataObject.Filename; }
            set 
            {
                // Setting the same name again opens no update, so no field change is recorded.
                if (this.Filename != value)
                {
                    parentItem.BeginUpdate();
                    
                    dataObject.Filename = value as string;
                    // The "filename" name passed here is what the parent's update action lists,
                    // and Modify later passes those fields to the repository.
                    parentItem.UpdateField(this, "filename");
                    
                    
                    parentItem.EndUpdate();
                }
            }
        }

        public long Size
        {
            get { return dataObject.Size; }
        }

        public string Description
        {
            get { return dataObject.Description; }
            set 
            {
                if (this.Description != value)
                {
                    parentItem.BeginUpdate();
                    
                    dataObject.Description = value as string;
                    parentItem.UpdateField(this, "description");
                   
                    parentItem.EndUpdate();
                }
            }
        }

        public Stream ContentStream
        {
            get { return dataObject.ContentStream; }
        }

        public string ReferenceUri
        {
            get { return dataObject.ReferenceUri; }
        }

        public IAttachmentsItem ParentItem
        {
            get { return parentItem as IAttachmentsItem; }
        }

        #endregion

        #region Internal methods for updates
        /// <summary>
        /// Writes only the fields named in the update action, not the whole record.
        /// </summary>
        internal void Modify(ItemUpdateAction action)
        {

            // Oid 0 marks a record that has not been added yet, so there is nothing to modify.
            if (dataObject.Oid != 0)
                RepositoryFactory.AttachmentRepository.Modify(new AttachmentRepositoryItem[] { dataObject }, action.Fields);
        }
        #endregion
    }
}
