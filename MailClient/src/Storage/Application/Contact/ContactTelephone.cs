using MailClient.Alias;
using MailClient.Contact;
using MailClient.Storage.Data;

namespace MailClient.Storage.Application.Contact
{
	/// <summary>
	/// Implementation of <see cref="IContactTelephone"/> for <see cref="ContactItem"/>.
	/// </summary>
	public class ContactTelephone : IContactTelephone
	{
		/// <summary>
		/// The contact item with the telephone
		/// </summary>
		internal ContactItem parentItem;

		/// <summary>
		/// The initialized instance of storage item
		/// <remarks>
		/// May NOT be null.
		/// </remarks>
		/// </summary>
		internal MailClient.Storage.Data.ContactTelephone dataObject;

		/// <summary>
		/// Initializes a new instace of the <see cref="ContactTelephone"/> class.
		/// </summary>
		/// <param name="storageItem">
		/// A <see cref="MailClient.Storage.Data.ContactTelephone"/> that holds the data from
		/// the database.
		/// </param>
		/// <param name="parentItem">
		/// A <see cref="ContactItem"/> that owns the telephone.
		/// </param>
		public ContactTelephone(MailClient.Storage.Data.ContactTelephone storageItem, ContactItem parentItem)
		{
			// The storage item is kept as given, so edits through this wrapper change the very
			// object the parent contact holds.
			this.dataObject = storageItem;
			this.parentItem = parentItem;
		}

		/// <summary>
		/// Initializes a new instace of the <see cref="ContactTelephone"/> class.
		/// </summary>
		/// <param name="telephone">
		/// A <see cref="IContactTelephone"/> to use to initialize the
		/// <see cref="dataObject"/>.
		/// </param>
		/// <param name="parentItem">
		/// A <see cref="ContactItem"/> that owns the telephone.
		/// </param>
		public ContactTelephone(IContactTelephone telephone, ContactItem parentItem)
		{
			this.parentItem = parentItem;
			// A new storage entry with id 0 is built from the given telephone's values, so this
			// wrapper does not share state with the source; the id is 0 until the entry is stored.
			this.dataObject = new MailClient.Storage.Data.ContactTelephone(0UL, telephone);
		}

		/// <summary>
		/// Gets or sets the user description
		/// </summary>
		public string Description
		{
			get { return this.dataObject.Description; }
			set
			{
				// Writing the same value again is skipped, so no update is reported for it.
				if (this.Description != value)
				{
					// The change is bracketed by BeginUpdate and EndUpdate on the contact, with
					// UpdateField naming the field in between; each setter below repeats this
					// order with its own field name.
					this.parentItem.BeginUpdate();
					this.dataObject.Description = value;
					this.parentItem.UpdateField(this, "description");
					this.parentItem.EndUpdate();
				}
			}
		}

		/// <summary>
		/// Gets or sets the prefix.
		/// </summary>
		public string Prefix
		{
			get { return this.dataObject.Prefix; }
			set
			{
				if (this.Prefix != value)
				{
					this.parentItem.BeginUpdate();
					this.dataObject.Prefix = value;
					this.parentItem.UpdateField(this, "prefix");
					this.parentItem.EndUpdate();
				}
			}
		}

		/// <summary>
		/// Gets or sets if telephone is home, business, or other
		/// </summary>
		public string Purpose
		{
			get { return this.dataObject.Purpose; }
			set
			{
				if (this.Purpose != value)
				{
					this.parentItem.BeginUpdate();
					this.dataObject.Purpose = value;
					this.parentItem.UpdateField(this, "purpose");
					this.parentItem.EndUpdate();
				}
			}
		}
		/// <summary>
		/// Gets or sets the suffix.
		/// </summary>
		public string Suffix
		{
			get { return this.dataObject.Suffix; }
			set
			{
				if (this.Suffix != value)
				{
					this.parentItem.BeginUpdate();
					this.dataObject.Suffix = value;
					this.parentItem.UpdateField(this, "suffix");
					this.parentItem.EndUpdate();
				}
			}
		}

		/// <summary>
		/// Gets or sets the phone telephone
		/// </summary>
		public string Telephone
		{
			get { return this.dataObject.Telephone; }
			set
			{
				if (this.Telephone != value)
				{
					this.parentItem.BeginUpdate();
					this.dataObject.Telephone = value;
					this.parentItem.UpdateField(this, "telephone");
					this.parentItem.EndUpdate();
				}
			}
		}


		/// <summary>
		/// Gets or sets this is primary telephone
		/// </summary>
		public bool IsPrimary
		{
			get { return this.dataObject.IsPrimary; }
			set
			{
				if (this.IsPrimary != value)
				{
					this.parentItem.BeginUpdate();
					this.dataObject.IsPrimary = value;
					this.parentItem.UpdateField(this, "isPrimary");
					this.parentItem.EndUpdate();
				}
			}
		}

		/// <summary>
		/// Returns true if the underlying telephone data is empty.
		/// </summary>
		public virtual bool IsEmpty()
		{
			// Emptiness is decided by the storage item, not by this wrapper.
			return this.dataObject.IsEmpty();
		}
	}
}
