/*
 * The user's role toward a schedule item: independent, attendee or organizer.
 */
namespace MailClient.Schedule {
    public enum ScheduleUserRole {
        Independent,  // no attendees
        Attendee,
        Organizer
    }
}
