/*
 * Schedule attendee: linked contact, display name and address, type, role and participation
 * status, plus RSVP, delegation and sent-by data. LastSequence and LastDtStamp keep a sequence
 * number and a timestamp for each attendee.
 */
namespace MailClient.Schedule.Attendee {
    using MailClient.Contact;
    using System;

    public interface IAttendee {
        IContact Contact { get; set; }
        
        string DisplayName { get; set; }
        string AttendeeAddress { get; set; }

        AttendeeType Type { get; set; }
        AttendeeRole Role { get; set; }
        AttendeePartStatus PartStatus { get; set; }

        bool Rsvp { get; set; }
        string[] DelegatedTo { get; set; }
        string[] DelegatedFrom { get; set; }
        string SentBy { get; set; }

        int LastSequence { get; set; }
        DateTime LastDtStamp { get; set; }
    }
}
