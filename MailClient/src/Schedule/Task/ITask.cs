/*
 * Task item that adds completion time, percent complete and status to a schedule object.
 */
namespace MailClient.Schedule.Task {
    using MailClient.Attachments;
    using MailClient.Categories;
    using MailClient.Schedule.Recurrence;
    using System;

    public interface ITask : IScheduleObject, IRecurringItem, IAttachmentsItem, ICategoriesItem {
        DateTime Completed { get; set; }
        int PercentComplete { get; set; }
        TaskStatus Status { get; set; }
    }
}
