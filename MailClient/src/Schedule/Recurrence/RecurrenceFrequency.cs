/*
 * Recurrence frequencies with explicit values 0 to 7, NoRecurrence first. The type is
 * serializable, so the stored numbers depend on these values.
 */
namespace MailClient.Schedule.Recurrence {
    using System;

    [Serializable]
    public enum RecurrenceFrequency {
        NoRecurrence = 0,
        Secondly = 1,
        Minutely = 2,
        Hourly = 3,
        Daily = 4,
        Weekly = 5,
        Monthly = 6,
        Yearly = 7,
    }
}
