/*
 * Presents a contact's stored homepages as application-level IContactHomepage wrappers. Each
 * enumeration reads the list from the parent's data object and reuses one cached wrapper per
 * stored homepage from the inherited items dictionary, so repeated passes return the same wrapper
 * instances.
 */
using System.Collections.Generic;
using MailClient.Contact;
using MailClient.Storage.Data;

namespace MailClient.Storage.Application.Contact
{
    public class ContactHomepageCollection : DependentItemCollection<IContactHomepage, ContactItem, IContactRepositoryItem>
    {
        public ContactHomepageCollection(ContactItem parentItem)
            : base(parentItem)
        { }

        public override int Count
        {
            get
            {
                // Reads the stored list directly, so the count does not depend on whether wrappers
                // exist yet.
                return this.parentItem.DataObject.HomePages.Count;
            }
        }

        #region IEnumerable<IContactHomepage> Members

        public override IEnumerator<IContactHomepage> GetEnumerator()
        {
            foreach (MailClient.Storage.Data.ContactHomepage item in this.parentItem.DataObject.HomePages)
            {
                IContactHomepage homepageItem;
                if (!this.items.TryGetValue(item, out homepageItem))
                {
                    // A wrapper is built only the first time its stored homepage is enumerated.
                    homepageItem = new ContactHomepage(item, this.parentItem);
                    this.items[item] = homepageItem;
                }
                yield return homepageItem;
            }
        }

        #endregion

        protected override IContactHomepage CreateApplicationItem(IContactHomepage item)
        {
            // Unlike enumeration, this builds a fresh wrapper and does not add it to the cache.
            return new ContactHomepage(item, this.parentItem);
        }

    }
}
