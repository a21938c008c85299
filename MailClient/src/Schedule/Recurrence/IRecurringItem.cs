/*
 * Timing of an item that may recur. Start and end each come as a plain, a UTC and a local value
 * with a time zone. It also gives the parent item, the item type, the recurrence rule and the
 * recurrence ID.
 */
namespace MailClient.Schedule.Recurrence {
    using MailClient.TimeZone;
    using System;
    using TimeZoneInfo = MailClient.TimeZone.TimeZoneInfo;

    public interface IRecurringItem {
        DateTime Start { get; set; }
        DateTime StartUtc { get; set; }
        DateTime StartLocal { get; set; }
        TimeZoneInfo StartTimeZone { get; set; }

        DateTime End { get; set; }
        DateTime EndUtc { get; set; }
        DateTime EndLocal { get; set; }
        TimeZoneInfo EndTimeZone { get; set; }

        bool IsAllDay { get; }

        IRecurringItem ParentItem { get; }

        RecurringItemType Type { get; }

        IRecurrenceRule Recurrence { get; }

        DateTime RecurrenceId { get; set; }
        DateTime RecurrenceIdUtc { get; set; }
        TimeZoneInfo RecurrenceIdTimeZone { get; set; }
    }
}
