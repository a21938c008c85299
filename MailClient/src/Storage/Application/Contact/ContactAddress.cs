/*
 * Presents one stored contact address through IContactAddress and sends every change through its
 * owning ContactItem. Getters read straight from the storage data object. Each setter does nothing
 * when the value is unchanged; otherwise it calls BeginUpdate, writes the data object, reports the
 * field key through UpdateField, and then calls EndUpdate. One constructor wraps an existing
 * storage record; the other builds a new data object from any IContactAddress. IsEmpty looks only
 * at the string fields.
 */
using MailClient.Contact;
using System;

namespace MailClient.Storage.Application.Contact
{
    public class ContactAddress : IContactAddress
    {
        /// <summary>
        /// Internal, so other classes in the assembly can reach the owner and the storage record
        /// directly.
        /// </summary>
        internal ContactItem parentItem;
        internal MailClient.Storage.Data.ContactAddress dataObject;

        /// <summary>
        /// Wraps the given storage object as it is, so later setters write into that same object.
        /// </summary>
        public ContactAddress(MailClient.Storage.Data.ContactAddress storageItem, ContactItem parentItem)
        {
            this.dataObject = storageItem;
            this.parentItem = parentItem;
        }

        /// <summary>
        /// Builds a fresh storage data object from the given address instead of wrapping an
        /// existing one.
        /// </summary>
        public ContactAddress(IContactAddress address, ContactItem parentItem)
        {
            this.parentItem = parentItem;
            dataObject = new MailClient.Storage.Data.ContactAddress(0, address);
        }

        #region Properties
        /// <summary>
        /// Factoid containing name of the city in which contact live and work
        /// </summary>
        public string City
        {
            get
            {
                return dataObject.City;
            }
            set
            {
                // Compares through the getter, so setting an equal value makes no parent calls at
                // all. UpdateField runs after the write, so the parent sees the new value, and the
                // whole change sits between BeginUpdate and EndUpdate.
                if (City != value)
                {
                    parentItem.BeginUpdate();
                    dataObject.City = value;
                    // The string names the changed field to the parent; each property passes its
                    // own key.
                    parentItem.UpdateField(this, "city");
                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Factoid containing name of the country in which contact live and work
        /// </summary>
        public string Country
        {
            get
            {
                return dataObject.Country;
            }
            set
            {
                // Same change-guarded update sequence as City, reported under "country".
                if (Country != value)
                {
                    parentItem.BeginUpdate();
                    dataObject.Country = value;
                    parentItem.UpdateField(this, "country");
                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Factoid containing name of the county in which contact live and work
        /// </summary>
        public string County
        {
            get
            {
                return dataObject.County;
            }
            set
            {
                // Same sequence, reported under "county".
                if (County != value)
                {
                    parentItem.BeginUpdate();
                    dataObject.County = value;
                    parentItem.UpdateField(this, "county");
                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Factoid containing description of the address
        /// </summary>
        public string Description
        {
            get
            {
                return dataObject.Description;
            }
            set
            {
                // Same sequence, reported under "description".
                if (Description != value)
                {
                    parentItem.BeginUpdate();
                    dataObject.Description = value;
                    parentItem.UpdateField(this, "description");
                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Factoid containing name of the receiver
        /// </summary>
        public string MailingName
        {
            get
            {
                return dataObject.MailingName;
            }
            set
            {
                // Same sequence, reported under "mailingName".
                if (MailingName != value)
                {
                    parentItem.BeginUpdate();
                    dataObject.MailingName = value;
                    parentItem.UpdateField(this, "mailingName");
                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Factoid containing purpose of the address (condominium, office, etc.)
        /// </summary>
        public string Purpose
        {
			get
			{
                return dataObject.Purpose;
			}
			set
			{
                // Same sequence, reported under "purpose".
                if (Purpose != value)
                {
                    parentItem.BeginUpdate();
                    dataObject.Purpose = value;
                    parentItem.UpdateField(this, "purpose");
                    parentItem.EndUpdate();
                }
			}
        }

        /// <summary>
        /// Factoid containing address of the building and apartment number
        /// </summary>
        public string Street
        {
			get
			{
                return dataObject.Street;
			}
			set
			{
                // Same sequence, reported under "street".
                if (Street != value)
                {
                    parentItem.BeginUpdate();
                    dataObject.Street = value;
                    parentItem.UpdateField(this, "street");
                    parentItem.EndUpdate();
                }
			}
        }

        /// <summary>
        /// Factoid containing post number or zip of the address
        /// </summary>
        public string Zip
        {
			get
			{
                return dataObject.Zip;
			}
			set
			{
                // Same sequence, reported under "zip".
                if (Zip != value)
                {
                    parentItem.BeginUpdate();
                    dataObject.Zip = value;
                    parentItem.UpdateField(this, "zip");
                    parentItem.EndUpdate();
                }
			}
        }

		/// <summary>
		/// Factoid containing an address geographical position of the address
		/// </summary>
		public string GEO
		{
			get
			{
                return dataObject.GEO;
			}
			set
			{
                // Same sequence, reported under "geo".
                if (GEO != value)
                {
                    parentItem.BeginUpdate();
                    dataObject.GEO = value;
                    parentItem.UpdateField(this, "geo");
                    parentItem.EndUpdate();
                }
			}
		}

        /// <summary>
        /// Factoid to determinate if the address is primary
        /// </summary>
        public bool IsPrimary
        {
            get
            {
                return dataObject.IsPrimary;
            }
            set
            {
                // Same sequence for the flag, reported under "isPrimary". IsEmpty ignores this
                // flag.
                if (IsPrimary != value)
                {
                    parentItem.BeginUpdate();
                    dataObject.IsPrimary = value;
                    parentItem.UpdateField(this, "isPrimary");
                    parentItem.EndUpdate();
                }
            }
        }
        #endregion

        /// <summary>
        /// Check if contact address is empty
        /// </summary>
        public bool IsEmpty()
        {
            // Returns true only when all nine string fields are null or empty. For example,
            // setting only Zip to "12345" makes it false, while an address with just IsPrimary set
            // still counts as empty.
            return
                String.IsNullOrEmpty(MailingName) &&
                String.IsNullOrEmpty(Street) &&
                String.IsNullOrEmpty(City) &&
                String.IsNullOrEmpty(County) &&
                String.IsNullOrEmpty(Country) &&
                String.IsNullOrEmpty(Zip) &&
                String.IsNullOrEmpty(Purpose) &&
                String.IsNullOrEmpty(Description) &&
                String.IsNullOrEmpty(GEO);
        }
    }
}
