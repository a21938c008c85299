using MailClient.Mail;

namespace MailClient.XContact {
	/// <summary>
	/// Represents a contact e-mail address.
	/// </summary>
	public class ContactEmail {

		MailAddress email;
		string purpose;
		string description;

		/// <summary>
		/// Constructs a contact e-mail addreess.
		/// </summary>
		/// <param name="email">E-mail address.</param>
		/// <param name="purpose">Purpose, based on vCard.</param>
		/// <param name="description">Description.</param>
		public ContactEmail(MailAddress email, string purpose,
			string description) {
			// Values are stored without checks, so each may be null. The cloning constructor
			// passes on the same MailAddress reference rather than a new one.
			this.email = email;
			this.purpose = purpose;
			this.description = description;
		}

		/// <summary>
		/// Constructs a clone of the given contact e-mail address.
		/// </summary>
		public ContactEmail(ContactEmail item)
			: this(item.Email, item.Purpose, item.Description) {
		}

		/// <summary>
		/// Gets or sets the email address.
		/// </summary>
		public virtual MailAddress Email {
			// Virtual: the cloning constructor reads through these properties, so overrides decide
			// what a copy receives.
			get { return email; }
			set { email = value; }
		}

		/// <summary>
		/// Gets or sets the purpose.
		/// </summary>
		public virtual string Purpose {
			get { return purpose; }
			set { purpose = value; }
		}

		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		public virtual string Description {
			get { return description; }
			set { description = value; }
		}
	}
}
