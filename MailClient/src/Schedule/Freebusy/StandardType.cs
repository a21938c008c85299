/*
 * Free/busy states a time slot can take, from None through BusyTentative.
 */
namespace MailClient.Schedule.Freebusy
{
    public enum StandardType : int
    {
        None = 0,
        Free = 1,
        Busy = 2,
        BusyUnavailable = 3,
        BusyTentative = 4,
    }
}
