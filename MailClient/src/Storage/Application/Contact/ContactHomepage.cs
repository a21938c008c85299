/*
 * Wraps a stored contact homepage record so that reads come straight from the record and every
 * change to it goes through the owning contact item. Each setter writes only when the value
 * differs, and brackets the write with BeginUpdate and EndUpdate on the parent, reporting the
 * changed field to the parent by a lowercase name in between.
 */
using MailClient.Categories;
using MailClient.Mail;
using MailClient.Security;
using MailClient.Storage.Data;
using MailClient.Storage.Xml;
using MailClient.Cloud;
using MailClient.Contact;

namespace MailClient.Storage.Application.Contact
{
	public class ContactHomepage : IContactHomepage
	{
		internal ContactItem parentItem;
		internal MailClient.Storage.Data.ContactHomepage dataObject;

		/// <summary>
		/// Wraps an existing storage record, so reads and writes act on that record directly.
		/// </summary>
		public ContactHomepage(MailClient.Storage.Data.ContactHomepage storageItem, ContactItem parentItem)
		{
			this.dataObject = storageItem;
			this.parentItem = parentItem;
		}

		/// <summary>
		/// Builds a fresh storage record from another homepage, passing 0 as the record's first
		/// argument.
		/// </summary>
		public ContactHomepage(IContactHomepage homepage, ContactItem parentItem)
		{
			this.parentItem = parentItem;
			this.dataObject = new MailClient.Storage.Data.ContactHomepage(0, homepage);
		}

        public string Description
        {
            get { return this.dataObject.Description; }
            // Comparing through the getter first means setting an equal value makes no parent
            // calls at all.
            set { if (Description != value) { this.parentItem.BeginUpdate(); this.dataObject.Description = value; this.parentItem.UpdateField(this, "description"); this.parentItem.EndUpdate(); } }
        }

        public string Purpose
        {
            get { return this.dataObject.Purpose; }
            set { if (Purpose != value) { this.parentItem.BeginUpdate(); this.dataObject.Purpose = value; this.parentItem.UpdateField(this, "purpose"); this.parentItem.EndUpdate(); } }
        }

        public string Url
        {
            get { return this.dataObject.Url; }
            set { if (Url != value) { this.parentItem.BeginUpdate(); this.dataObject.Url = value; this.parentItem.UpdateField(this, "url"); this.parentItem.EndUpdate(); } }
        }
	}
}
