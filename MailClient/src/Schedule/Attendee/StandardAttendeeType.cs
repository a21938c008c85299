/*
 * Kinds of attendee, with None as value 0 and Unknown declared last.
 */
namespace MailClient.Schedule.Attendee {
    public enum StandardAttendeeType {
        None,
        Individual,
        Group,
        Resource, 
        Room,
        Unknown
    }
}
