using MailClient.Mail;
using MailClient.Contact;

namespace MailClient.Storage.Application.Contact
{
	/// <summary>
	/// Wraps a stored e-mail row; every setter goes through the owning contact so that changes are
	/// recorded.
	/// </summary>
	public class ContactEmail : IContactEmail
	{
		internal ContactItem parentItem;
		internal MailClient.Storage.Data.ContactEmail dataObject;

		public ContactEmail(MailClient.Storage.Data.ContactEmail storageItem, ContactItem parentItem)
		{
			this.dataObject = storageItem;
			this.parentItem = parentItem;
		}

		public ContactEmail(IContactEmail email, ContactItem parentItem)
		{
			this.parentItem = parentItem;
			// Copies the given e-mail into a new data object with id 0, so it is saved as a new
			// record.
			this.dataObject = new MailClient.Storage.Data.ContactEmail(0, email);
		}

		/// <summary>
		/// The address and its display name are stored in the columns "email" and "displayName".
		/// </summary>
		public MailAddress Email
		{
			get { return this.dataObject.Email; }
			set { if (!Equals(Email, value)) { this.parentItem.BeginUpdate(); this.dataObject.Email = value; this.parentItem.UpdateField(this, "email", "displayName"); this.parentItem.EndUpdate(); } }
		}

		public string Description
		{
			get { return this.dataObject.Description; }
			set { if (Description != value) { this.parentItem.BeginUpdate(); this.dataObject.Description = value; this.parentItem.UpdateField(this, "description"); this.parentItem.EndUpdate(); } }
		}

		public string Purpose
		{
			get { return this.dataObject.Purpose; }
			set { if (Purpose != value) { this.parentItem.BeginUpdate(); this.dataObject.Purpose = value; this.parentItem.UpdateField(this, "purpose"); this.parentItem.EndUpdate(); } }
		}

		public bool IsPrimary
		{
			get { return this.dataObject.IsPrimary; }
			set { if (IsPrimary != value) { this.parentItem.BeginUpdate(); this.dataObject.IsPrimary = value; this.parentItem.UpdateField(this, "isPrimary"); this.parentItem.EndUpdate(); } }
		}
	}
}
