using System;
using MailClient.Schedule;
using MailClient.Recurrence;

namespace MailClient.Task
{
    /// <summary>
    /// General definition of a task.
    /// </summary>
    public interface ITask : IScheduleObject, IRecurringItem
    {
        /// <summary>
        /// The date of completion of the task.
        /// </summary>
        DateTime Completed
        {
            set;
            get;
        }

        /// <summary>
        /// Percent of completion expressed in percents (0-100).
        /// </summary>
        Int32 PercentComplete
        {
            // Documented as 0-100, but nothing in the interface enforces that range.
            set;
            get;
        }

        /// <summary>
        /// Task status.
        /// </summary>
        TaskStatus Status
        {
            // TaskStatus starts at 1 (NoStatus), so default(TaskStatus), which is 0, matches no
            // named status.
            set;
            get;
        }
    }
}
