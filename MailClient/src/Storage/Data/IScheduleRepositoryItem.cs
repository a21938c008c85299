/*
 * Stored calendar item. Start, end and recurrence id each come as a plain value, a UTC value, a
 * time zone id and a time zone object, and start and end also as local values. It also holds a
 * recurrence rule, reminder, attendees, organizer, status, and component uid, sequence and stamp.
 * InstanceLock exposes an object for use in lock statements.
 */
using System;
using System.Collections.Generic;
using MailClient.Schedule;
using MailClient.Schedule.Recurrence;
using MailClient.Contact;
using MailClient.TimeZone;
using MailClient.IO;
using MailClient.Storage.Query;
using MailClient.iCalendar;
using TimeZoneInfo = MailClient.TimeZone.TimeZoneInfo;

namespace MailClient.Storage.Data
{
	public interface IScheduleRepositoryItem : IRepositoryItemWithFolder, IRepositoryItemWithAccount, ISynchronizableRepositoryItem, ICategorizableRepositoryItem, IRepositoryItem
	{
		object InstanceLock { get; }

		ulong ParentItem { get; set; }

		DateTime Start { get; set; }

		DateTime StartUtc { get; set; }

		DateTime StartLocal { get; set; }

		long StartTzId { get; set; }

		TimeZoneInfo StartTimeZone { get; set; }

		DateTime End { get; set; }

		DateTime EndUtc { get; set; }

		DateTime EndLocal { get; set; }

		long EndTzId { get; set; }

		TimeZoneInfo EndTimeZone { get; set; }

		RecurringItemType Type { get; set; }

		IRepositoryRecurrenceRule Recurrence { get; }

		DateTime RecurrenceId { get; set; }

		DateTime RecurrenceIdUtc { get; set; }

		long RecurrenceIdTzId { get; set; }

		TimeZoneInfo RecurrenceIdTimeZone { get; set; }

		/// <summary>
		/// This ScheduleObjectFlags Flags hides the ItemFlags Flags of
		/// ISynchronizableRepositoryItem.
		/// </summary>
		ScheduleObjectFlags Flags { get; set; }

		DateTime Created { get; set; }

		DateTime Completed { get; set; }

		string Summary { get; set; }

		string Description { get; set; }

		string Location { get; set; }

		TimeSpan ReminderAdvance { get; set; }

		DateTime NextReminder { get; set; }

		ICollection<Attendee> Attendees { get; }

		string OrganizerDisplayName { get; set; }

		string OrganizerAddress { get; set; }

		ScheduleClass Class { get; set; }

		ScheduleTransparency Transparency { get; set; }

		/// <summary>
		/// PercentComplete is a byte, so its type allows values from 0 to 255.
		/// </summary>
		byte PercentComplete { get; set; }

		int Status { get; set; }

		string ComponentUid { get; set; }

		int ComponentSequence { get; set; }

		DateTime ComponentDtStamp { get; set; }

		Calendar Calendar { get; set; }

		IEnumerable<Attendee> AddAttendee(IEnumerable<Attendee> items);

		bool RemoveAttendee(IEnumerable<Attendee> items);
	}
}
