using System.Collections.Generic;
using MailClient.Contact;
using MailClient.Storage.Data;

namespace MailClient.Storage.Application.Contact
{
	/// <summary>
	/// Represents the collection of the messenger ids of a contact.
	/// </summary>
	public class ContactIMCollection : DependentItemCollection<IContactIM, ContactItem, IContactRepositoryItem>
	{
		public ContactIMCollection(ContactItem parentItem)
			: base(parentItem)
		{
		}

		/// <summary>
		/// Reads the data object directly, so the count holds even for entries not yet wrapped.
		/// </summary>
		public override int Count
		{
			get { return parentItem.DataObject.InstantMessengers.Count; }
		}

		/// <summary>
		/// Wrappers are cached per stored entry, so enumerating twice yields the same instances.
		/// </summary>
		public override IEnumerator<IContactIM> GetEnumerator()
		{
			foreach (MailClient.Storage.Data.ContactIM im in parentItem.DataObject.InstantMessengers)
			{
				IContactIM imItem;

				if (!items.TryGetValue(im, out imItem))
				{
					imItem = new ContactIM(im, parentItem);

					items[im] = imItem;
				}

				yield return imItem;
			}
		}

		protected override IContactIM CreateApplicationItem(IContactIM item)
		{
			return new ContactIM(item, parentItem);
		}
	}
}
