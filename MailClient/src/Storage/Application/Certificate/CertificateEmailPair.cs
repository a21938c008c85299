/*
 * Wraps a storage-layer certificate email pair for the application layer, tied to its parent
 * certificate item. Getters read through to the wrapped data object. The Updated and Priority
 * setters change the data object and, only when the value differs, write that one column through
 * the repository along with the parent's data object. Equality and hash code come from the data
 * object alone.
 */
using System;
using MailClient.Security;
using MailClient.Storage.Data;
using MailClient.Storage.Application.Certificate;

namespace MailClient.Storage.Application.Certificate
{
    public class CertificateEmailPair : ICertificateEmailPair
    {
        /// <summary>
        /// The setters pass this item's DataObject to the repository; the one-argument constructor
        /// passes null for it.
        /// </summary>
        internal CertificateItem parentItem;
        internal Data.CertificateEmailPair dataObject;
        /// <summary>
        /// Assigned only by the constructor that wraps an existing storage object; the other
        /// constructors leave it unset.
        /// </summary>
        internal ICertificateRepository repository;
        public CertificateEmailPair(ICertificateEmailPair certificateEmailPair) : this(certificateEmailPair, null)
        {
        }
        /// <summary>
        /// Wraps the given storage object as is and takes the repository from RepositoryFactory.
        /// </summary>
        public CertificateEmailPair(Data.CertificateEmailPair storageItem, CertificateItem parentItem)
        {
            this.dataObject = storageItem;
            this.parentItem = parentItem;
            this.repository = RepositoryFactory.CertificateRepository;
        }
        /// <summary>
        /// Builds a new storage object from the given pair instead of wrapping an existing one.
        /// </summary>
        public CertificateEmailPair(ICertificateEmailPair certificateEmailPair, CertificateItem parentItem)
        {
            this.parentItem = parentItem;
            this.dataObject = new Data.CertificateEmailPair(certificateEmailPair);
        }
        public CertificateEmailPair(string email, DateTime time, CertificateEmailPairPriorities priority, CertificateItem parentItem)
        {
            this.parentItem = parentItem;
            this.dataObject = new Data.CertificateEmailPair(email, time, priority);
        }
        public string Email
        {
            get
            {
                return this.dataObject.Email;
            }
        }
        public DateTime Updated
        {
            get
            {
                return this.dataObject.Updated;
            }
            set
            {
                // Equal values skip the repository write; otherwise only the "updated" column is
                // named in the update.
                if (dataObject.Updated != value)
                {
                    dataObject.Updated = value;
                    Repository.ModifyEmailPairs(parentItem.DataObject, new Data.CertificateEmailPair[] { dataObject }, new String[] { "updated" });
                }
            }
        }
        public CertificateEmailPairPriorities Priority
        {
            get
            {
                return this.dataObject.Priority;
            }
            set
            {
                if (dataObject.Priority != value)
                {
                    dataObject.Priority = value;
                    // Follows the same write-through pattern as Updated, naming only the
                    // "priority" column.
                    Repository.ModifyEmailPairs(parentItem.DataObject, new Data.CertificateEmailPair[] { dataObject }, new String[] { "priority" });
                }
            }
        }
        public Data.CertificateEmailPair DataObject
        {
            get
            {
                return dataObject;
            }
            // Replaces the wrapped object without any repository write.
            set
            {
                this.dataObject = value;
            }
        }
        protected ICertificateRepository Repository
        {
            get
            {
                return this.repository;
            }
        }
        public override bool Equals(object obj)
        {
            var other = obj as CertificateEmailPair;

            if (other == null)
            {
                return false;
            }

            // Only the data objects are compared, so the parent and repository play no part.
            return this.DataObject.Equals(other.DataObject);
        }
        public override int GetHashCode()
        {
            return this.DataObject.GetHashCode();
        }
        public bool DiffersOnlyByUpdate(ICertificateEmailPair pair)
        {
            // Delegates to the data object, which accepts any ICertificateEmailPair.
            return this.DataObject.DiffersOnlyByUpdate(pair);
        }
    }
}
