using System;

namespace MailClient.Contact
{
    /// <summary>
    /// Every string part is guaranteed non-null: constructors and setters reject null, and the
    /// default constructor uses empty strings.
    /// </summary>
    public sealed class ContactName : IContactName
    {
        /// <summary>
        /// Birthday has no null check and defaults to DateTime.MinValue when never set.
        /// </summary>
        private DateTime birthday;
        private string firstName;
        private string middleName;
        private string lastName;
        private string prefix;
        private string suffix;
        private string displayName;
        private string nickName;
        private string initials;
        private string salutation;

        public ContactName()
        {
            this.prefix = String.Empty;
            this.firstName = String.Empty;
            this.middleName = String.Empty;
            this.lastName = String.Empty;
            this.suffix = String.Empty;
            this.displayName = String.Empty;
            this.nickName = String.Empty;
            this.initials = String.Empty;
            this.salutation = String.Empty;
        }

        /// <summary>
        /// Each argument is checked for null before any field is assigned, so a failed call leaves
        /// nothing half-built.
        /// </summary>
        public ContactName(String prefix, String firstName, String middleName, String lastName, String suffix,
            String displayName, String nickName, String initials, String salutation)
        {
            if (prefix == null)
            {
                throw new ArgumentNullException("prefix");
            }
            if (firstName == null)
            {
                throw new ArgumentNullException("firstName");
            }
            if (middleName == null)
            {
                throw new ArgumentNullException("middleName");
            }
            if (lastName == null)
            {
                throw new ArgumentNullException("lastName");
            }
            if (suffix == null)
            {
                throw new ArgumentNullException("suffix");
            }
            if (displayName == null)
            {
                throw new ArgumentNullException("displayName");
            }
            if (nickName == null)
            {
                throw new ArgumentNullException("nickName");
            }
            if (initials == null)
            {
                throw new ArgumentNullException("initials");
            }
            if (salutation == null)
            {
                throw new ArgumentNullException("salutation");
            }

            this.prefix = prefix;
            this.firstName = firstName;
            this.middleName = middleName;
            this.lastName = lastName;
            this.suffix = suffix;
            this.displayName = displayName;
            this.nickName = nickName;
            this.initials = initials;
            this.salutation = salutation;
        }

        /// <summary>
        /// Copies through the validating constructor, so a source item with any null part throws
        /// ArgumentNullException.
        /// </summary>
        public ContactName(IContactName item)
            : this(item.Prefix, item.FirstName, item.MiddleName, item.LastName, item.Suffix,
                item.DisplayName, item.NickName, item.Initials, item.Salutation)
        {

        }

        /// <summary>
        /// Gets or sets the person's birthday.
        /// </summary>
        /// <value>The birthday.</value>
        /// <returns>A DateTime containing the person's birthday.</returns>
        public DateTime Birthday
        {
            get
            {
                return this.birthday;
            }
            set
            {
                this.birthday = value;
            }
        }

        /// <summary>
        /// Gets or sets the prefix to a person's name.
        /// </summary>
        /// <value>The prefix.</value>
        /// <returns>A prefix to the person's name such as Mr or Dr.</returns>
        public String Prefix
        {
            get
            {
                return this.prefix;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                this.prefix = value;
            }
        }

        /// <summary>
        /// Gets or sets the first name.
        /// </summary>
        /// <value>The first name.</value>
        /// <returns>The first name of the contact.</returns>
        public String FirstName
        {
            get
            {
                return this.firstName;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                this.firstName = value;
            }
        }

        /// <summary>
        /// Gets or sets the middle name.
        /// </summary>
        /// <value>The middle name.</value>
        /// <returns>The middle name of the contact.</returns>
        public String MiddleName
        {
            get
            {
                return this.middleName;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                this.middleName = value;
            }
        }

        /// <summary>
        /// Gets or sets the last name or surname of the contact.
        /// </summary>
        /// <value>The last name.</value>
        /// <returns>The last name of the contact.</returns>
        public String LastName
        {
            get
            {
                return this.lastName;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                this.lastName = value;
            }
        }

        /// <summary>
        /// Gets or sets the suffix to the person's name.
        /// </summary>
        /// <value>The suffix.</value>
        /// <returns>A suffix to the person's name such as Jr or III.</returns>
        public String Suffix
        {
            get
            {
                return this.suffix;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                this.suffix = value;
            }
        }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>The display name.</value>
        /// <returns>The name under which the person is displayed.</returns>
        public String DisplayName
        {
            get
            {
                return this.displayName;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                this.displayName = value;
            }
        }

        /// <summary>
        /// Gets or sets the nick name.
        /// </summary>
        /// <value>The nick name.</value>
        /// <returns>The computer-friendly version of the person's name.</returns>
        public String NickName
        {
            get
            {
                return this.nickName;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                this.nickName = value;
            }
        }

        /// <summary>
        /// Gets or sets the initials.
        /// </summary>
        /// <value>The initials.</value>
        /// <returns>A String containing the person's initials.</returns>
        public String Initials
        {
            get
            {
                return this.initials;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                this.initials = value;
            }
        }

        /// <summary>
        /// Gets or sets the salutation.
        /// </summary>
        /// <value>The salutation.</value>
        /// <returns>The salutation used for the person in correspondence.</returns>
        public String Salutation
        {
            get
            {
                return this.salutation;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                this.salutation = value;
            }
        }

        /// <summary>
        /// Splits on spaces and tabs; leading words ending in '.' become the prefix and trailing
        /// ones the suffix. Null text throws from Split.
        /// </summary>
        public static bool TryParse(string text, out ContactName name)
        {
            string[] words = text.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            string prefix = String.Empty;
            string suffix = String.Empty;
            string first = String.Empty;
            string middle = String.Empty;
            string last;
            int i;

            // Empty loop body: it only advances i past the leading dotted words.
            for (i = 0; i < words.Length && words[i].EndsWith(".", StringComparison.OrdinalIgnoreCase); i++);
            // Always true, since i starts at 0; with no dotted words the prefix is joined from
            // zero words and stays empty.
            if (i >= 0)
            {
                prefix = String.Join(" ", words, 0, i);
            }

            int j;
            // Scans back from the end; if every word is dotted, j falls to -1.
            for (j = words.Length - 1; j >= 0 && words[j].EndsWith(".", StringComparison.OrdinalIgnoreCase); j--);
            if (j < words.Length - 1)
            {
                // Example: "Dr. John Smith Jr." gives i=1 and j=2, so the suffix is "Jr." and the
                // core words are "John Smith".
                suffix = String.Join(" ", words, j + 1, words.Length - j - 1);
            }

            // Core word count between prefix and suffix; zero or less when every word ends in '.',
            // for example "Dr. Jr.".
            int count = j + 1 - i;

            // Empty, whitespace-only or all-dotted text fails and sets name to null.
            if (count <= 0)
            {
                name = null;
                return false;
            }

            // A single core word is treated as the last name.
            if (count == 1)
            {
                last = words[i];
            }
            else
            {
                first = words[i++];
                // Only one middle name is taken; with four core words "A B C D", last becomes "C
                // D".
                if (count > 2)
                {
                    middle = words[i++];
                }

                last = String.Join(" ", words, i, j + 1 - i);
            }

            // The original text, including any extra whitespace, becomes the display name; nick,
            // initials and salutation stay empty.
            name = new ContactName(prefix, first, middle, last, suffix, text,
                String.Empty, String.Empty, String.Empty);

            return true;
        }
    }
}
