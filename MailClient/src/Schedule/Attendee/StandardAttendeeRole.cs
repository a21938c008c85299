/*
 * Attendee roles in a meeting, with None as the default value 0.
 */
namespace MailClient.Schedule.Attendee {
    public enum StandardAttendeeRole {
        None,
        Chair,
        RequiredParticipant,
        OptionalParticipant,
        NonParticipant
    }
}
