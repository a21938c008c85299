using MailClient.Storage;
using MailClient.Collections;
using MailClient.Contact;

namespace MailClient.Storage.Data {
	/// <summary>
	/// Represents a telephone of a contact record.
	/// </summary>
	public class ContactTelephone : RepositoryItem
	{
		///	<summary> Stores prefix. </summary>
		protected string prefix;

		///	<summary> Stores telephone. </summary>
		protected string telephone;

		///	<summary> Stores suffix. </summary>
		protected string suffix;

		///	<summary> Stores purpose. </summary>
		protected string purpose;

		///	<summary> Stores description. </summary>
		protected string description;

		///	<summary> Stores isPrimary. </summary>
		protected bool isPrimary;
		

		/// <summary>
		/// Initializes a new instance of the ContactTelephone class that is a copy of the specified ContactTelephone.
		/// </summary>
		public ContactTelephone(ulong oid, ContactTelephone item)
			: this(oid, item.Prefix, item.Telephone, item.Suffix, item.Purpose, item.Description, item.IsPrimary)
		{
		}

		/// <summary>
		/// Initializes a new instance of the ContactTelephone class that is a copy of the specified IContactTelephone.
		/// </summary>
		public ContactTelephone(ulong oid, IContactTelephone item)
			: this(oid, item.Prefix, item.Telephone, item.Suffix, item.Purpose, item.Description, item.IsPrimary)
		{
		}
	
		/// <summary>
		/// Initializes a new instance of the ContactTelephone class with the specified values.
		/// </summary>
		public ContactTelephone(ulong oid, string prefix, string telephone, string suffix, string purpose, string description, bool isPrimary)
			: base(oid)
		{
			// Values are stored as given; null is accepted for every string and no check is made
			// that Telephone is set.
			this.prefix = prefix;
			this.telephone = telephone;
			this.suffix = suffix;
			this.purpose = purpose;
			this.description = description;
			this.isPrimary = isPrimary;
		}
	
		/// <summary>
		/// Gets or sets prefix.
		/// </summary>
		public virtual string Prefix
		{
			get { return prefix; }
			set { prefix = value; }
		}
	
		/// <summary>
		/// Gets or sets telephone.
		/// </summary>
		public virtual string Telephone
		{
			get { return telephone; }
			set { telephone = value; }
		}
	
		/// <summary>
		/// Gets or sets suffix.
		/// </summary>
		public virtual string Suffix
		{
			get { return suffix; }
			set { suffix = value; }
		}
	
		/// <summary>
		/// Gets or sets purpose.
		/// </summary>
		public virtual string Purpose
		{
			get { return purpose; }
			set { purpose = value; }
		}
	
		/// <summary>
		/// Gets or sets description.
		/// </summary>
		public virtual string Description
		{
			get { return description; }
			set { description = value; }
		}

		/// <summary>
		/// Gets or sets isPrimary.
		/// </summary>
		public virtual bool IsPrimary
		{
			get { return isPrimary; }
			set { isPrimary = value; }
		}
	
		/// <summary>
		/// Returns copy of this record instance.
		/// </summary>
		public override IRepositoryItem Copy()
		{
			// The copy gets oid 0 rather than this record's oid, so it is not tied to the stored
			// original until the repository assigns it one.
			return new ContactTelephone(0, this.Prefix, this.Telephone, this.Suffix, this.Purpose, this.Description, this.IsPrimary);
		}

		/// <summary>
		/// Whether telephone record is empty
		/// </summary>
		public virtual bool IsEmpty()
		{
			// Purpose, Description and IsPrimary are ignored here: a record with only a
			// description still counts as empty. Null and "" are treated alike.
			return string.IsNullOrEmpty(Telephone) && string.IsNullOrEmpty(Prefix) && string.IsNullOrEmpty(Suffix);
		}
	}

}
