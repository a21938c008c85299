using MailClient.Contact;

namespace MailClient.Storage.Data
{
	/// <summary>
	/// A class representing a contact address.
	/// </summary>
	public class ContactAddress : RepositoryItem
	{
		#region Private member variables
		/// <summary>
		/// Fields are set only through the constructors and the plain properties; none are checked,
		/// so any may be null.
		/// </summary>
		protected string mailingName;
		protected string street;
		protected string city;
		protected string county;
		protected string country;
		protected string zip;
		protected string purpose;
		protected string description;
		protected string geo;
		/// <summary>
		/// Nothing here keeps a single address primary; several addresses of a contact may all be
		/// flagged.
		/// </summary>
		protected bool isPrimary;
		#endregion

		#region Public constructors
		/// <summary>
		/// Initializes a new instance of the ContactAddress class from an existing ContactAddress instance.
		/// </summary>
		/// <param name="item">A ContactAddress instance from which the new instance will be constructed.</param>
		public ContactAddress(ulong oid, ContactAddress item) : this(oid, item.MailingName, item.Street, item.City, item.County, item.Country, item.Zip, item.Purpose, item.Description, item.GEO, item.IsPrimary)
		{
		}

		/// <summary>
		/// Initializes a new instance of the ContactAddress class from an existing instance of an object implementing the IContactAddress interface.
		/// </summary>
		/// <param name="item">Instance of an object implementing the IContactAddress interface containing the data that will be stored into the newly constructed instance.</param>
		public ContactAddress(ulong oid, IContactAddress item) : this(oid, item.MailingName, item.Street, item.City, item.County, item.Country, item.Zip, item.Purpose, item.Description, item.GEO, item.IsPrimary)
		{
		}

		/// <summary>
		/// Initializes a new instance of the ContactAddress class.
		/// </summary>
		/// <param name="mailingName">The full mailing name associated with the address.</param>
		/// <param name="street">The street adress.</param>
		/// <param name="city">The city.</param>
		/// <param name="county">The county.</param>
		/// <param name="country">The country.</param>
		/// <param name="zip">The postal zip/postal code.</param>
		/// <param name="purpose">The purpose of the contact address.</param>
		/// <param name="description">The description for the contact's address, for example "Headquarters".</param>
		/// <param name="geo">The GEO data for the contact's address.</param>
		/// <param name="isPrimary">Determines whether or not the address is the primary contact address.</param>
		public ContactAddress(ulong oid, string mailingName, string street, string city, string county, string country, string zip, string purpose, string description, string geo, bool isPrimary) : base(oid)
		{
			// Strings are stored as given, with no trimming or validation.
			this.mailingName = mailingName;
			this.street = street;
			this.city = city;
			this.county = county;
			this.country = country;
			this.zip = zip;
			this.purpose = purpose;
			this.description = description;
			this.geo = geo;
			this.isPrimary = isPrimary;
		}
		#endregion

		#region Public properties
		/// <summary>
		/// Gets or sets the mailing name associated with the address.
		/// </summary>
		public string MailingName
		{
			get { return this.mailingName; }
			set { this.mailingName = value; }
		}

		/// <summary>
		/// Gets or sets the street for the contact's address.
		/// </summary>
		public string Street
		{
			get { return this.street; }
			set { this.street = value; }
		}

		/// <summary>
		/// Gets or sets the city for the contact's address.
		/// </summary>
		public string City
		{
			get { return this.city; }
			set { this.city = value; }
		}

		/// <summary>
		/// Gets or sets the county for the contact's address.
		/// </summary>
		public string County
		{
			get { return this.county; }
			set { this.county = value; }
		}

		/// <summary>
		/// Gets or sets the country for the contact's address.
		/// </summary>
		public string Country
		{
			get { return this.country; }
			set { this.country = value; }
		}

		/// <summary>
		/// Gets or sets the postal zip/postal code for the contact's address.
		/// </summary>
		public string Zip
		{
			get { return this.zip; }
			set { this.zip = value; }
		}

		/// <summary>
		/// Gets or sets the purpose of the contact address.
		/// </summary>
		public string Purpose
		{
			get { return this.purpose; }
			set { this.purpose = value; }
		}

		/// <summary>
		/// Gets or sets the description of the contact address.
		/// </summary>
		public string Description
		{
			get { return this.description; }
			set { this.description = value; }
		}

		/// <summary>
		/// Gets or sets the GEO data for the contact's address.
		/// </summary>
		public string GEO
		{
			get { return this.geo; }
			set { this.geo = value; }
		}

		/// <summary>
		/// Gets or sets the is primary value.
		/// </summary>
		public bool IsPrimary
		{
			get { return this.isPrimary; }
			set { this.isPrimary = value; }
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Creates a copy of this ContactAddress.
		/// </summary>
		/// <returns>A copy of this ContactAddress object.</returns>
		public override IRepositoryItem Copy()
		{
			// The copy gets oid 0, so storing it creates a new record instead of overwriting this
			// one.
			return new ContactAddress(0, this.MailingName, this.Street, this.City, this.County, this.Country, this.Zip, this.Purpose, this.Description, this.GEO, this.IsPrimary);
		}

		#endregion
	}
}
