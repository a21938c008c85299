using System.Collections.Generic;

using MailClient.Contact;
using MailClient.Storage.Data;

namespace MailClient.Storage.Application.Contact
{
	/// <summary>
	/// Implementation of <see cref="IContactTelephoneCollection"/> for <see cref="ContactItem"/>.
	/// </summary>
	public class ContactTelephoneCollection : DependentItemCollection
		<IContactTelephone, ContactItem, IContactRepositoryItem>
	{
		/// <summary>
		/// Initializes a new instance of <see cref="ContactTelephoneCollection"/> class.
		/// </summary>
		/// <param name="parentItem">
		/// A <see cref="ContactItem"/> that holds the telephones.
		/// </param>
		public ContactTelephoneCollection(ContactItem parentItem)
			: base(parentItem)
		{
		}

		/// <summary>
		/// Counts the stored telephones directly, so it holds even before any wrapper has been
		/// created by enumeration.
		/// </summary>
		public override int Count
		{
			get { return this.parentItem.DataObject.Telephones.Count; }
		}

		public override IEnumerator<IContactTelephone> GetEnumerator()
		{
			foreach (MailClient.Storage.Data.ContactTelephone storeItem in this.parentItem.DataObject.Telephones)
			{
				IContactTelephone telephoneItem;
				// Wrappers are cached per storage object, so enumerating twice hands back the same
				// IContactTelephone instance for the same stored entry and edits made through it
				// are not split across copies.
				if (!this.items.TryGetValue(storeItem, out telephoneItem))
				{
					telephoneItem = new MailClient.Storage.Application.Contact.ContactTelephone(storeItem, this.parentItem);
					this.items[storeItem] = telephoneItem; 
				}
				yield return telephoneItem;
			}
		}

		/// <summary>
		/// Wraps the <paramref name="item"/> into the <see cref="ContactTelephone"/>.
		/// </summary>
		/// <param name="item">
		/// A <see cref="IContactTelephone"/> to wrap.
		/// </param>
		/// <returns>
		/// A <see cref="ContactTelephone"/> with the given <paramref name="item"/> and
		/// <see cref="ContactTelephoneCollection.parentItem"/>.
		/// </returns>
		protected override IContactTelephone CreateApplicationItem(IContactTelephone item)
		{
			return new MailClient.Storage.Application.Contact.ContactTelephone(item, this.parentItem);
		}
	}
}
