// Stand-in for the GData extension elements of a contact entry: the fields the contact importer
// reads.
namespace Google.GData.Extensions
{
    public class EMail
    {
        public string Address { get; set; }

        public bool Primary { get; set; }
    }

    public class PhoneNumber
    {
        public string Value { get; set; }

        /// <summary>
        /// The kind of number, such as "http://schemas.google.com/g/2005#mobile".
        /// </summary>
        public string Rel { get; set; }

        public bool Primary { get; set; }

        public bool Home
        {
            get { return Rel == "http://schemas.google.com/g/2005#home"; }
        }

        public bool Work
        {
            get { return Rel == "http://schemas.google.com/g/2005#work"; }
        }
    }

    public class PostalAddress
    {
        /// <summary>
        /// The address as lines of text.
        /// </summary>
        public string Value { get; set; }

        public string Rel { get; set; }

        public bool Home
        {
            get { return Rel == "http://schemas.google.com/g/2005#home"; }
        }

        public bool Work
        {
            get { return Rel == "http://schemas.google.com/g/2005#work"; }
        }
    }

    public class IMAddress
    {
        public string Address { get; set; }

        /// <summary>
        /// The network, such as "http://schemas.google.com/g/2005#JABBER".
        /// </summary>
        public string Protocol { get; set; }
    }

    public class Organization
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// A contact's membership of a group: the group's address.
    /// </summary>
    public class GroupMembership
    {
        public string HRef { get; set; }
    }
}
