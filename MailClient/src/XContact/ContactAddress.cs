/*
 * Holds one postal address of a contact as nine strings: the printed address lines plus a purpose
 * and a description. An instance is built from all values at once or copied from another address,
 * and each value can later be read or replaced through a virtual property. ToString joins the
 * non-empty address lines into one multi-line block.
 */
namespace MailClient.XContact
{
    public class ContactAddress
    {

        #region constructor
        /// <summary>
        /// Create constructor for new object
        /// </summary>
        public ContactAddress(string mailingName, string street, string streetNumber, string city, string county, string country, string zip, string purpose, string description)
        {
            // Values are stored exactly as given; nothing is trimmed or checked for null.
            this.mailingName = mailingName;
            this.street = street;
            this.streetNumber = streetNumber;
            this.city = city;
            this.county = county;
            this.country = country;
            this.zip = zip;
            this.purpose = purpose;
            this.description = description;
        }

        /// <summary>
        /// Create constructor for new object by copying an existing one
        /// </summary>
        /// <param name="item">object to copy</param>
        public ContactAddress(ContactAddress item)
            : this(item.MailingName, item.Street, item.StreetNumber, item.City, item.County, item.Country, item.Zip, item.Purpose, item.Description)
        {
        }
        #endregion


        #region ContactAddress Members

        /// <summary>
        /// Every property is virtual, and the copy constructor reads through these properties, so a
        /// subclass override changes what a copy receives.
        /// </summary>
        public virtual string MailingName
        {
            get
            {
                return mailingName;
            }
            set
            {
                mailingName = value;
            }
        }

        public virtual string Street
        {
            get
            {
                return street;
            }
            set
            {
                street = value;
            }
        }

        public virtual string StreetNumber
        {
            get
            {
                return streetNumber;
            }
            set
            {
                streetNumber = value;
            }
        }

        public virtual string City
        {
            get
            {
                return city;
            }
            set
            {
                city = value;
            }
        }

        public virtual string County
        {
            get
            {
                return county;
            }
            set
            {
                county = value;
            }
        }

        public virtual string Country
        {
            get
            {
                return country;
            }
            set
            {
                country = value;
            }
        }

        public virtual string Zip
        {
            get
            {
                return zip;
            }
            set
            {
                zip = value;
            }
        }

        public virtual string Purpose
        {
            get
            {
                return purpose;
            }
            set
            {
                purpose = value;
            }
        }

        public virtual string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }
        #endregion

        /// <summary>
        /// Return Itam in string
        /// </summary>
        /// <returns> string with properties in the item </returns>
        public override string ToString()
        {
            // Builds one line for each filled field, in the order name, street, city, county,
            // country, zip. Purpose and Description are never printed.
            string text = "";

            // Only string.Empty is skipped. A null field passes this check, and since
            // concatenating null gives an empty string, it adds an empty line.
            if (this.mailingName != string.Empty)
                text += this.mailingName + "\n";
            if (this.street != string.Empty)
            {
                // The number follows the street after one space, so street High Road with number
                // 12 prints as High Road 12. A number given without a street is dropped along with
                // the skipped street.
                if (this.streetNumber == string.Empty)
                    text += this.street + "\n";
                else
                    text += string.Format("{0} {1}\n", this.street, this.streetNumber);
            }
            if (this.city != string.Empty)
                text += city + "\n";
            if (this.county != string.Empty)
                text += this.county + "\n";
            if (this.country != string.Empty)
                text += this.country + "\n";
            if (this.zip != string.Empty)
                text += this.zip + "\n";
            // Every printed line, the last included, ends in a newline. An address whose fields
            // are all empty gives an empty string.
            return text;
        }

        /// <summary>
        /// Backing fields for the properties above. ToString reads these fields directly, not
        /// through the virtual properties, so overrides do not change its output.
        /// </summary>
        protected string mailingName;
        protected string street;
        protected string streetNumber;
        protected string city;
        protected string county;
        protected string country;
        protected string zip;
        protected string purpose;
        protected string description;
    }
}
