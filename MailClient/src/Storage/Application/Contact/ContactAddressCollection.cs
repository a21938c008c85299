/*
 * Exposes a contact's stored addresses as application-level address items. Count reads the data
 * list directly. Enumeration wraps each data address and caches the wrapper in items, keyed by the
 * data object.
 */
using System.Collections.Generic;
using MailClient.Contact;
using MailClient.Storage.Data;
using MailClient.Storage.Data.Sorting;

namespace MailClient.Storage.Application.Contact
{
	public class ContactAddressCollection : DependentItemCollection<IContactAddress, ContactItem, IContactRepositoryItem>
	{
		public ContactAddressCollection(ContactItem parentItem)
			:base(parentItem)
		{
		}

		public override int Count
		{
			get { return parentItem.DataObject.Addresses.Count; }
		}

		public override IEnumerator<IContactAddress> GetEnumerator()
		{
			foreach (MailClient.Storage.Data.ContactAddress address in parentItem.DataObject.Addresses)
			{
				IContactAddress addressItem;

				// Caching means repeated enumeration returns the same wrapper for the same stored
				// address instead of a new one each time.
				if (!items.TryGetValue(address, out addressItem))
				{
					addressItem = new ContactAddress(address, parentItem);

					items[address] = addressItem;
				}

				yield return addressItem;
			}
		}

		protected override IContactAddress CreateApplicationItem(IContactAddress item)
		{
			return new ContactAddress(item, parentItem);
		}
	}
}
