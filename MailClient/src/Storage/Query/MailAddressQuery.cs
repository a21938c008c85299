using System;

namespace MailClient.Storage.Query
{
    /// <summary>
    /// Condition that should match mail address.
    /// </summary>
    [Serializable]
    public class MailAddressQuery : QueryCondition
    {
        /// <summary>
        /// Prefix search flag.
        /// </summary>
        private bool prefix;
        /// <summary>
        /// Type of association between the mail address and the mail message.
        /// </summary>
        private MailAddressType type;
        /// <summary>
        /// Display name of the mail address.
        /// </summary>
        private string displayName;
        /// <summary>
        /// Address of the mail address.
        /// </summary>
        private string address;
        /// <summary>
        /// Initializes a new instance of the MailAddressQuery class.
        /// </summary>
        /// <param name="type">Type of association between the mail address and the mail message.</param>
        /// <param name="displayName">Display name of the mail address.</param>
        /// <param name="address">Address of mail address.</param>
        public MailAddressQuery(MailAddressType type, string displayName, string address)
            : this(type, displayName, address, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the MailAddressQuery class.
        /// </summary>
        /// <param name="type">Type of association between the mail address and the mail message.</param>
        /// <param name="displayName">Display name of the mail address.</param>
        /// <param name="address">Address of mail address.</param>
        /// <param name="isPrefixSearch">Prefix search is enabled.</param>
        public MailAddressQuery(MailAddressType type, string displayName, string address, bool isPrefixSearch)
        {
            // At least one of display name and address is required; either one alone may be null.
            if (displayName == null && address == null)
            {
                throw new ArgumentNullException();
            }
            this.type = type;
            this.displayName = displayName;
            this.address = address;
            // Prefix search defaults to false through the shorter constructor.
            this.prefix = isPrefixSearch;
        }
        /// <summary>
        /// Gets the prefix enable flag.
        /// </summary>
        /// Retrurn true if prefix is enabled, false otherwise.
        public bool IsPrefixSearch
        {
            get 
            {
                return prefix;
            }
        }

        /// <summary>
        /// Gets the type of association between the mail address and the mail message.
        /// </summary>
        public MailAddressType Type
        {
            get
            {
                return type;
            }
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return displayName;
            }
        }

        /// <summary>
        /// Gets the address.
        /// </summary>
        public string Address
        {
            get
            {
                return address;
            }
        }
    }
}
