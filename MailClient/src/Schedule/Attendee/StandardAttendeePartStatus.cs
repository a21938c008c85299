/*
 * Attendee participation states, with None as the default value 0.
 */
namespace MailClient.Schedule.Attendee {
    public enum StandardAttendeePartStatus {
        None,
        NeedsAction,
        Accepted,
        Declined,
        Tentative,
        Delegated,
        Completed,
        InProcess
    }
}
