using System.Collections.Generic;

using MailClient.Collections;
using MailClient.Contact;
using MailClient.Storage.Data;

namespace MailClient.Storage.Application.Contact {
	/// <summary>
	/// Represents a collection of <see cref="IContactEmail"/> objects.
	/// </summary>
	public class ContactEmailCollection
		: DependentItemCollection<IContactEmail, ContactItem, IContactRepositoryItem>
	{
		/// <summary>
		/// Initializes a new instance of the ContactEmailCollection class
		/// </summary>
		public ContactEmailCollection(ContactItem parentItem)
			: base(parentItem)
		{
		}

		/// <summary>
		/// Gets the number of elements in the collection.
		/// </summary>
		public override int Count
		{
			// Counts the underlying data records, which may include ones not yet wrapped in the
			// cache.
			get { return parentItem.DataObject.Emails.Count; }
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		public override IEnumerator<IContactEmail> GetEnumerator()
		{
			foreach (MailClient.Storage.Data.ContactEmail item in parentItem.DataObject.Emails)
			{
				IContactEmail emailItem;
				// Wrappers are created lazily on first enumeration and reused afterwards, keeping
				// identity stable for Contains and Remove.
				if (!items.TryGetValue(item, out emailItem))
				{
					emailItem = new Contact.ContactEmail(item, parentItem);
					items[item] = emailItem;
				}
				yield return emailItem;
			}
		}

		/// <summary>
		/// Returns an item that is a copy of the specified object.
		/// </summary>
		protected override IContactEmail CreateApplicationItem(IContactEmail item)
		{
			// Builds a new wrapper from the given item bound to this parent, so Add never inserts
			// the caller's instance itself.
			return new Contact.ContactEmail(item, parentItem);
		}
	}

}
