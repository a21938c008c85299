using System;
using System.Collections.Generic;

namespace MailClient.XContact
{
    /// <summary>
    /// Interface for all contact types, contains properties that are common to all types of contacts.
    /// </summary>
    public interface IContact
    {
        /// <summary>
        /// Check Type before relying on the List members below, which apply only to mailing lists.
        /// The default ContactType, 0, is Contact. The collection properties are get-only, so
        /// entries are added to or removed from the returned collections rather than replaced.
        /// </summary>
        ContactType Type { get; }
        ContactName Name { get; }
        
        // The following members are only valid for mailing lists

        /// <summary>
        /// The mailing list's email address for subscribing.
        /// </summary>
        String ListSubscribe { set; get; }
        /// <summary>
        /// The mailing list's email address for unsubscribing.
        /// </summary>
        String ListUnsubscribe { set; get; }
        /// <summary>
        /// The mailing list's email address for help.
        /// </summary>
        String ListHelp { set; get; }
        /// <summary>
        /// Whether the user is subscribed or not.
        /// </summary>
        bool ListSubscribed { set; get; }

        /// <summary>
        /// Emails for this contact
        /// </summary>
        ICollection<ContactEmail> Emails { get; }

        /// <summary>
        /// Homepages for this contact
        /// </summary>
        ICollection<ContactHomepage> HomePages { get; }

        /// <summary>
        /// Telephone numbers for this contact.
        /// </summary>
        ICollection<ContactTelephone> Telephones { get; }

       /// <summary>
        /// Addresses for this contact
        /// </summary>
        ICollection<ContactAddress> Addresses { get; }

        /// <summary>
        /// The optional comment.
        /// </summary>
        String Comment {get; set;}

        /// <summary>
        /// The optional description.
        /// </summary>
        String Description {get; set;}

        /// <summary>
        /// The optional organization.
        /// </summary>
        String Organization {get; set;}

        /// <summary>
        /// The optional title.
        /// </summary>
        String Title {get; set;}
        
        /// <summary>
        /// The languages for this contact.
        /// </summary>
        ICollection<String> LanguageList {get;}       
    }
}
