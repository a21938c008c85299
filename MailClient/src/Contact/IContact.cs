/*
 * Full contact record built on the attachment and category contracts. It adds a name, typed
 * collections of emails, web addresses, phones, postal addresses and IM handles, personal and work
 * details, and Card objects. Type, Caption, Updated and HasAttachments are getter-only, while
 * Created can be set. ContactUtils reads Type and Emails to build address strings.
 */
using MailClient.Attachments;
using MailClient.iCalendar;
using MailClient.Schedule;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace MailClient.Contact
{
    public interface IContact : IAttachmentsItem, MailClient.Categories.ICategoriesItem
    {
        ContactType Type { get; }

        ScheduleClass PrivacyClass { get; set; }

        Gender Gender { get; set; }

        /// <summary>
        /// As a DateTime, the birthday cannot be null; the same holds for Anniversary, Created and
        /// Updated.
        /// </summary>
        DateTime Birthday { get; set; }

        MailClient.Contact.IContactName Name { get; }

        string FileAs { get; set; }

        string ListSubscribe { get; set; }

        string ListUnsubscribe { get; set; }

        string ListHelp { get; set; }

        ICollection<IContactEmail> Emails { get; }

        /// <summary>
        /// URIs is the only editable collection of web addresses; the four that follow are
        /// getter-only enumerations.
        /// </summary>
        ICollection<IContactHomepage> URIs { get; }

        IEnumerable<IContactHomepage> HomePageURLs { get; }

        IEnumerable<IContactHomepage> FreeBusyURIs { get; }

        IEnumerable<IContactHomepage> CalendarRequestURIs { get; }

        IEnumerable<IContactHomepage> CalendarURIs { get; }

        ICollection<IContactTelephone> Telephones { get; }

        ICollection<IContactAddress> Addresses { get; }

        ICollection<IContactIM> InstantMessengers { get; }

        string Comment { get; set; }

        string Description { get; set; }

        string Organization { get; set; }

        string Title { get; set; }

        ICollection<string> LanguageList { get; }

        Image Avatar { get; set; }

        string Caption { get; }

        Card OriginalCard { get; }

        Card Card { get; }

        /// <summary>
        /// Card and OriginalCard are getter-only; GetCard takes a System.Version to request a
        /// particular card version.
        /// </summary>
        Card GetCard(Version version);

        string AssistantsName { get; set; }

        string AssistantsPhone { get; set; }

        string ManagersName { get; set; }

        string ManagersPhone { get; set; }

        string ReferredBy { get; set; }

        string Spouse { get; set; }

        string Children { get; set; }

        DateTime Anniversary { get; set; }

        string Hobbies { get; set; }

        string Department { get; set; }

        DateTime Created { get; set; }

        DateTime Updated { get; }

        string Profession { get; set; }

        string Office { get; set; }

        string BankAccount { get; set; }

        bool HasAttachments { get; }
    }
}
