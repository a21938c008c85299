/*
 * Free/busy kinds; None is 0, so Free through BusyTentative are 1 to 4.
 */
namespace MailClient.Schedule.Freebusy {
    public enum StandardFreebusyType {
        None = 0,
        Free,
        Busy,
        BusyUnavailable,
        BusyTentative
    }
}
