/*
 * Repository record for one contact homepage, holding a URL, a purpose and a description as plain
 * settable strings. The constructors take an oid together with another record, an
 * IContactHomepage, or the three strings. Copy returns a new record with the same strings and oid
 * 0.
 */
using MailClient.Contact;

namespace MailClient.Storage.Data
{
    public class ContactHomepage : RepositoryItem
    {
        private string url;
        private string purpose;
        private string description;
        
        public ContactHomepage(ulong oid, ContactHomepage item)
            : this(oid, item.Url, item.Purpose, item.Description)
        {
        }

		public ContactHomepage(ulong oid, IContactHomepage item)
			: this(oid, item.Url, item.Purpose, item.Description)
		{
		}

        public ContactHomepage(ulong oid, string url, string purpose, string description)
            : base(oid)
        {
            this.url = url;
            this.purpose = purpose;
            this.description = description;
        }

        public virtual string Url
        {
            get { return url; }
            set { url = value; }
        }

        public virtual string Purpose
        {
            get { return purpose; }
            set { purpose = value; }
        }

        public virtual string Description
        {
            get { return description; }
            set { description = value; }
        }

        /// <summary>
        /// The copy gets oid 0 rather than this record's oid.
        /// </summary>
        public override IRepositoryItem Copy()
        {
            return new ContactHomepage(0, Url, Purpose, Description);
        }
    }
}
