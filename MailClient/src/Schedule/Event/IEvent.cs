namespace MailClient.Schedule.Event {
    using MailClient.Attachments;
    using MailClient.Categories;
    using MailClient.Schedule.Recurrence;
    using System;

    /// <summary>
    /// An event: a schedule object with an end and a transparency, shown in the calendar.
    /// </summary>
    public interface IEvent : IScheduleObject, IRecurringItem, IAttachmentsItem, ICategoriesItem {
    }
}
