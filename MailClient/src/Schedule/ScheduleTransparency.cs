/*
 * Time transparency of a schedule item, with None as 0 before Opaque and Transparent.
 */
namespace MailClient.Schedule {
    public enum ScheduleTransparency {
        None        = 0,
        Opaque      = 1,
        Transparent = 2
    }
}
