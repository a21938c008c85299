/*
 * Holds one stored contact e-mail entry: address, purpose, description and a primary flag, each
 * readable and settable through a virtual property. Two constructors copy these fields from
 * another stored entry or from an application-level IContactEmail under a caller-supplied object
 * id, and Copy makes a duplicate with id 0.
 */
using MailClient.Mail;
using System.ComponentModel;

namespace MailClient.Storage.Data
{
    public class ContactEmail : RepositoryItem
    {
        private MailAddress email;
        private string purpose;
        private string description;
        private bool isPrimary;

        /// <summary>
        /// The object id comes from the argument, not from the source entry, so a copy can carry a
        /// different id.
        /// </summary>
        public ContactEmail(ulong oid, ContactEmail item)
            : this(oid, item.Email, item.Purpose, item.Description, item.IsPrimary)
        { }

        public ContactEmail(ulong oid, MailClient.Contact.IContactEmail item)
            : this(oid, item.Email, item.Purpose, item.Description, item.IsPrimary)
        { }

        public ContactEmail(ulong oid, MailAddress email, string purpose, string description, bool isPrimary): base(oid)
        {
            this.email = email;
            this.purpose = purpose;
            this.description = description;
            this.isPrimary = isPrimary;
        }

        public virtual MailAddress Email
        {
            get { return this.email; }
            set { this.email = value; }
        }

        public virtual string Purpose
        {
            get { return this.purpose; }
            set { this.purpose = value; }
        }

        public virtual string Description
        {
            get { return this.description; }
            set { this.description = value; }
        }

        public virtual bool IsPrimary
        {
            get { return this.isPrimary; }
            set { this.isPrimary = value; }
        }

        public override IRepositoryItem Copy()
        {
            // Object id 0 is passed instead of this entry's id; the four field values are carried
            // over unchanged.
            return new ContactEmail(0, this.Email, this.Purpose, this.Description, this.IsPrimary);
        }
    }
}
