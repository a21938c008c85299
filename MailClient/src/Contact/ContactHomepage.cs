using System;

namespace MailClient.Contact
{
    /// <summary>
    /// Represents a homepage in the personal information managment.
    /// </summary>
    public sealed class ContactHomepage : IContactHomepage
    {
        private string url;
        private string purpose;
        private string description;

        /// <summary>
        /// All three values are required; an empty string is allowed, but null throws.
        /// </summary>
        public ContactHomepage(string url, string purpose, string description)
        {
            if (url == null)
            {
                throw new ArgumentNullException("url");
            }
            if (purpose == null)
            {
                throw new ArgumentNullException("purpose");
            }
            if (description == null)
            {
                throw new ArgumentNullException("description");
            }
            this.url = url;
            this.purpose = purpose;
            this.description = description;
        }

        /// <summary>
        /// Copies the values of another homepage; a null member of the source throws as in the main
        /// constructor.
        /// </summary>
        public ContactHomepage(IContactHomepage item)
            : this(item.Url, item.Purpose, item.Description)
        {
        }

        /// <summary>
        /// Gets or sets the URL to the homepage.
        /// </summary>
        public string Url
        {
            get { return url; }
            set
            {
                // The field rules stay the same after construction, so null is rejected here too.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                url = value;
            }
        }

        /// <summary>
        /// Gets or sets the purpose of the homepage.
        /// </summary>
        public string Purpose
        {
            get { return purpose; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                purpose = value;
            }
        }

        /// <summary>
        /// Gets or sets a description of the homepage.
        /// </summary>
        public string Description
        {
            get { return description; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                description = value;
            }
        }
    }
}
