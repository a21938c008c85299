using System;
using System.Collections.Generic;

using MailClient.Mail;
using MailClient.Categories;

namespace MailClient.Storage.Data
{
	/// <summary>
	/// Repository item that contains e-mail message.
	/// </summary>
	public class MailRepositoryItem : RepositoryItem, IMailRepositoryItem
	{
		#region Private fields
		/// <summary>
		/// Envelope of the message.
		/// </summary>
		private IMailEnvelope envelope;
		/// <summary>
		/// Structure of the message.
		/// </summary>
		private IMimePart structure;
		/// <summary>
		/// Flags of the message.
		/// </summary>
		private MailFlags flags;
		/// <summary>
		/// Type of the message.
		/// </summary>
		private MailType type;
		/// <summary>
		/// Size of the message.
		/// </summary>
		private long size;
		/// <summary>
		/// Number of operations performed on the message.
		/// </summary>
		private long operationsPerformed;
		/// <summary>
		/// Time spend editing the message.
		/// </summary>
		private TimeSpan editTime;
		/// <summary>
		/// Account identifier where the message is stored.
		/// </summary>
		private string accountId;
		/// <summary>
		/// Folder identifier where the message is stored.
		/// </summary>
		private ulong folderId;
		/// <summary>
		/// Unique identifier of the message.
		/// </summary>
		private object uniqueId;
		/// <summary>
		/// Synchronization token of the message.
		/// </summary>
		private object versionId;
		/// <summary>
		/// Synchronization flags of the message.
		/// </summary>
		private ulong synchronizationFlags;
		/// <summary>
		/// Old folder identifier of the message.
		/// </summary>
		private ulong oldFolderId;
		/// <summary>
		/// Date and time of the message reception.
		/// </summary>
		private DateTime receivedDate;
        /// <summary>
        /// Synchronization target folder identifier of the message.
        /// </summary>
        private ulong moveFolderId;


        /// <summary>
        /// Gets a list of category relations for this mail
        /// </summary>
        protected CategoryRelationList categoryRelations;
		#endregion

		/// <summary>
		/// Initializes a new instance of the MailRepositoryItem class.
		/// </summary>
		/// <param name="envelope">Envelope of the message.</param>
		/// <param name="structure">Structure of the message.</param>
		/// <param name="flags">Flags of the message.</param>
		/// <param name="type">Type of the message.</param>
		/// <param name="size">Size of the message.</param>
		/// <param name="operationsPerformed">Number of operations performed on the message.</param>
		/// <param name="editTime">Time spend editing the message.</param>
		/// <param name="accountId">Account identifier where the message is stored.</param>
		/// <param name="folderId">Folder identifier where the message is stored.</param>
		/// <param name="uniqueId">Unique identifier of the message.</param>
		/// <param name="versionId">Synchronization token of the message.</param>
		/// <param name="synchronizationFlags">Synchronization flags of the message.</param>
		/// <param name="oldFolderId">Old folder identifier of the message.</param>
		/// <param name="receivedDate">Date and time of the message reception.</param>
		/// <param name="categoryRelations">Category relations of the message.</param>
		public MailRepositoryItem(IMailEnvelope envelope, IMimePart structure, MailFlags flags, MailType type, long size, long operationsPerformed, TimeSpan editTime, string accountId, ulong folderId, object uniqueId, object versionId, ulong synchronizationFlags, ulong oldFolderId, DateTime receivedDate, CategoryRelationList categoryRelations)
			: this(0, envelope, structure, flags, type, size, operationsPerformed, editTime, accountId, folderId, uniqueId, versionId, synchronizationFlags, oldFolderId, receivedDate, categoryRelations)
		{
		}

        /// <summary>
        /// Guards lazy loading and changes of categoryRelations in derived classes; this base class
        /// never takes it.
        /// </summary>
        protected Object instanceLock = new Object();

		/// <summary>
		/// Initializes a new instance of the MailRepositoryItem class.
		/// </summary>
		/// <param name="oid">OID of the item.</param>
		/// <param name="envelope">Envelope of the message.</param>
		/// <param name="structure">Structure of the message.</param>
		/// <param name="flags">Flags of the message.</param>
		/// <param name="type">Type of the message.</param>
		/// <param name="size">Size of the message.</param>
		/// <param name="operationsPerformed">Number of operations performed on the message.</param>
		/// <param name="editTime">Time spend editing the message.</param>
		/// <param name="accountId">Account identifier where the message is stored.</param>
		/// <param name="folderId">Folder identifier where the message is stored.</param>
		/// <param name="uniqueId">Unique identifier of the message.</param>
		/// <param name="versionId">Synchronization token of the message.</param>
		/// <param name="synchronizationFlags">Synchronization flags of the message.</param>
		/// <param name="oldFolderId">Old folder identifier of the message.</param>
		/// <param name="receivedDate">Date and time of the message reception.</param>
		/// <param name="categoryRelations">Category relations of the message.</param>
		public MailRepositoryItem(ulong oid, IMailEnvelope envelope, IMimePart structure, MailFlags flags, MailType type, long size, long operationsPerformed, TimeSpan editTime, string accountId, ulong folderId, object uniqueId, object versionId, ulong synchronizationFlags, ulong oldFolderId, DateTime receivedDate, CategoryRelationList categoryRelations)
			: base(oid)
		{
			this.envelope = envelope;
			this.structure = structure;
			this.flags = flags;
			this.size = size;
			this.type = type;
			this.operationsPerformed = operationsPerformed;
			this.editTime = editTime;
			this.accountId = accountId;
			this.folderId = folderId;
			this.versionId = versionId;
			this.uniqueId = uniqueId;
			this.synchronizationFlags = synchronizationFlags;
			this.oldFolderId = oldFolderId;
			this.receivedDate = receivedDate;
            this.categoryRelations = categoryRelations;
		}

		#region Properties
		/// <summary>
		/// Gets the envelope of the message.
		/// </summary>
		public IMailEnvelope Envelope
		{
			get 
			{
				return envelope;
			}
		}

		/// <summary>
		/// Gets the structure of the message.
		/// </summary>
		public IMimePart Structure
		{
			get 
			{
				return structure;
			}
		}

		/// <summary>
		/// Gets or sets the flags of the message.
		/// </summary>
		public MailFlags Flags
		{
			get
			{
				return flags;
			}
			set
			{
				flags = value;
			}
		}
		/// <summary>
		/// Gets or sets the flags of the message as item flags.
		/// </summary>
		ItemFlags ISynchronizableRepositoryItem.Flags
		{
			get
			{
				// Casts between MailFlags and ItemFlags keep the numeric value, so the two enums
				// must give the same meaning to each bit.
				return (ItemFlags)flags;
			}
			set
			{
				flags = (MailFlags)value;
			}
		}

		/// <summary>
		/// Gets the type of the message.
		/// </summary>
		public MailType Type
		{
			get
			{
				return type;
			}
		}

		/// <summary>
		/// Gets the size of the message.
		/// </summary>
		public long Size
		{
			get 
			{
				return size;
			}
		}

		/// <summary>
		/// Gets the number of operations performed on the message.
		/// </summary>
		public long OperationsPerformed
		{
			get 
			{
				return operationsPerformed;
			}
		}

		/// <summary>
		/// Gets the time spend editing the message.
		/// </summary>
		public TimeSpan EditTime
		{
			get 
			{
				return editTime;
			}
		}

		/// <summary>
		/// Gets the account identifier.
		/// </summary>
		public string AccountId
		{
			get
			{
				return accountId;
			}
            set{
                accountId=value;
            }
		}
		/// <summary>
		/// Gets the folder identifier.
		/// </summary>
		public ulong FolderId
		{
			get
			{
				return folderId;
			}
			set
			{
				folderId = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the unique identifier of the message.
		/// </summary>
		public object UniqueId
		{
			get 
			{ 
				return uniqueId; 
			}
            set
            {
                uniqueId = value;
            }
		}
		
		/// <summary>
		/// Gets or sets the synchronization token of the message.
		/// </summary>
		public object VersionId
		{
			get 
			{ 
				return versionId; 
			}
            set
            {
                versionId = value;
            }
		}

		/// <summary>
		/// Gets or sets the synchronization flags of the message.
		/// </summary>
		public ulong SynchronizationFlags
		{
            get
            {
                return this.synchronizationFlags;
            }
            set
            {
                this.synchronizationFlags = value;
            }
		}
		/// <summary>
		/// Gets or sets the old folder identifier of the message.
		/// </summary>
		public ulong OldFolderId
		{
			get 
			{ 
				return oldFolderId; 
			}
            set
            {
                oldFolderId = value;
            }
		}
		
		/// <summary>
		/// Gets the date and time of the message reception.
		/// </summary>
		public DateTime ReceivedDate
		{
			get 
			{ 
				return receivedDate; 
			}
		}

        #endregion

        #region ICategorizableRepositoryItem Members

        /// <summary>
        /// Marks the parent of these category relations as an e-mail.
        /// </summary>
        public CategoryParentTypes CategoryParentType
        {
            get { return CategoryParentTypes.Email; }
        }

        /// <summary>
        /// Gets an enumerator containing the category relation items related with this item
        /// </summary>
        public virtual System.Collections.Generic.ICollection<CategoryRelation> CategoryRelations
        {
            get
            {
                // Never returns null: with no list it returns an empty read-only view. Callers
                // cannot add through it; use AddCategoryRelation.
                return (categoryRelations ?? new CategoryRelationList()).AsReadOnly();
            }
        }

        /// <summary>
        /// Adds new category relation items
        /// </summary>
        /// <param name="items"></param>
        public virtual IEnumerable<CategoryRelation> AddCategoryRelation(IEnumerable<CategoryRelation> items)
        {
            // categoryRelations may be null from the constructor argument, in which case an
            // empty list is created first.
            if (categoryRelations == null)
                categoryRelations = new CategoryRelationList();
            categoryRelations.AddRange(items);
            // The given items are returned unchanged.
            return items;
        }

        /// <summary>
        /// Removes existing category relation items.
        /// </summary>
        /// <param name="items"></param>
        public virtual bool RemoveCategoryRelation(IEnumerable<CategoryRelation> items)
        {
            // Returns true when at least one item was not found, not when something was removed.
            bool retVal = false;

            foreach (CategoryRelation item in items)
            {
                if (!categoryRelations.Remove(item))
                    retVal = true;
            }
            return retVal;
        }

        public void SortCategories()
        {
            // A null list is left as it is, with nothing to sort.
            if (categoryRelations != null) categoryRelations.Sort();
        }
        #endregion

        /// <summary>
        /// Creates a shallow copy of this object
        /// </summary>
        /// <returns>Returns a shallow copy of the current repository item.</returns>
        public override IRepositoryItem Copy()
        {
            // Relations are copied with id 0, so the copy shares no relation records with this
            // item.
            CategoryRelationList categoryRelations = new CategoryRelationList(this.CategoryRelations.Count);
            foreach (CategoryRelation rel in this.CategoryRelations)
            {
                categoryRelations.Add(new CategoryRelation(0, rel));
            }
            // The new item also gets OID 0, so it is a new unsaved item; envelope, structure and
            // the ids are shared, not cloned.
            return new MailRepositoryItem(0, envelope, structure, flags, type, size, operationsPerformed, editTime, accountId, folderId, uniqueId, versionId, synchronizationFlags, oldFolderId, receivedDate, categoryRelations);
        }

        /// <summary>
        /// Synchronization target folder identifier of the message.
        /// </summary>
        public ulong MoveFolderId
        {
            // Not taken by the constructors or by Copy, so a copy starts at 0.
            get
            {
                return this.moveFolderId;
            }

            set
            {
                moveFolderId = value;
            }
        }

    }
}
