/*
 * Whether an item is single, a recurring series, one occurrence, or an overridden occurrence.
 */
namespace MailClient.Schedule.Recurrence {
    public enum RecurringItemType {
        Single,
        Recurring,
        Occurrence,
        Overriden
    }
}
