/*
 * Schedule item contract that ITask builds on. It adds timing, text, attendees, organizer, class
 * and transparency to the recurrence, attachment and category interfaces. It also carries reminder
 * state, and its iCalendar members move data between the item and a Calendar through
 * UpdateCalendar and UpdateObject.
 */
namespace MailClient.Schedule {
    using MailClient.Attachments;
    using MailClient.Categories;
    using MailClient.iCalendar;
    using MailClient.Schedule.Attendee;
    using MailClient.Schedule.Recurrence;
    using System;
    using System.Collections.Generic;

    public interface IScheduleObject : IRecurringItem, IAttachmentsItem, ICategoriesItem {
        DateTime Created { get; set; }
        
        TimeSpan Duration { get; set; }

        string Summary { get; set; }
        string Description { get; set; }
        string Location { get; set; }
        ICollection<IAttendee> Attendees { get; }
        string OrganizerDisplayName { get; set; }
        string OrganizerAddress { get; set; }

        ScheduleClass Class { get; set; }

        ScheduleTransparency Transparency { get; set; }
        
        #region Reminder

        /// <summary>
        /// NextReminder and NextReminderLocal hold one reminder time in two forms; RemindedStart
        /// has no setter.
        /// </summary>
        TimeSpan ReminderAdvance { get; set; }
        DateTime NextReminder { get; set; }
        DateTime NextReminderLocal { get; set; }
        DateTime RemindedStart { get; }
        bool HasReminder { get; set; }

        /// <summary>
        /// DismissReminder, SnoozeReminder and IsSnoozed act on the same reminder state as the
        /// properties above.
        /// </summary>
        void DismissReminder();
        void SnoozeReminder(TimeSpan snoozeTime);
        bool IsSnoozed();

        void UpdateNextReminder(DateTime remindedStartRange);

        #endregion

        #region iCalendar related

        /// <summary>
        /// Read-only identity of the iCalendar component: its UID, sequence number and timestamp.
        /// </summary>
        string ComponentUid { get; }
        int ComponentSequence { get; }
        DateTime ComponentDtStamp { get; }

        /// <summary>
        /// Neither OriginalCalendar nor Calendar has a setter; UpdateObject takes a new Calendar
        /// and the component being updated.
        /// </summary>
        Calendar OriginalCalendar { get; }
        void UpdateCalendar();
        void UpdateObject(Calendar calendarObject, ScheduleComponent updatingComponent);

        Calendar Calendar { get; }

        #endregion

        #region Has Attachments

        bool HasAttachments { get; }
        #endregion  
    }
}
