using System;
using System.Collections.Generic;
using MailClient.Resources.Protocols.CalDav;
using MailClient.iCalendar;
using MailClient.Resources;
using MailClient.Schedule.Attendee;
using MailClient.Schedule.Recurrence;
using MailClient.TimeZone;
using TimeZoneInfo = MailClient.TimeZone.TimeZoneInfo;

namespace MailClient.Schedule
{
	public class ScheduleUtils
	{
		/// <summary>
		/// All-day means start and end both fall exactly on midnight. A recurring item is judged by
		/// its first occurrence (RecurrenceStart + RecurrenceDuration). A default start or end
		/// gives false. Example: 00:00 to the next day's 00:00 is all-day, and 00:00 to 00:30 is
		/// not.
		/// </summary>
		public static bool IsAllDay(IScheduleObject scheduleObject)
		{
			DateTime start;
			DateTime end;

			if (scheduleObject.Type == RecurringItemType.Recurring)
			{
				start = scheduleObject.Recurrence.RecurrenceStart;
				end = scheduleObject.Recurrence.RecurrenceStart + scheduleObject.Recurrence.RecurrenceDuration;
			}
			else
			{
				start = scheduleObject.Start;
				end = scheduleObject.End;
			}
			
			// not valid, so not all-day
			if (start == default(DateTime))
				return false;

			return (end != default(DateTime) &&
					start.Hour == 0 && start.Minute == 0 && start.Second == 0 && start.Millisecond == 0 &&
					end.Hour == 0 && end.Minute == 0 && end.Second == 0 && end.Millisecond == 0);
		}

		/// <summary>
		/// Time zones are added only when no zone with the same id is already present. All other
		/// components are appended without any duplicate check.
		/// </summary>
		public static void MergeCalendars(Calendar baseCalendar, Calendar mergedCalendar)
		{
			// Merge contained VTimeZones
			foreach (var component in mergedCalendar.Components)
			{
				var timezone = component as iCalendar.TimeZone; 
				if(timezone != null)
				{
					if(baseCalendar.GetTimeZone(timezone.TimeZoneId) == null)
					{
						baseCalendar.AddTimeZone(timezone);
					}
				}
				else
				{
					baseCalendar.Components.Add(component);
				}
			}
		}

		/// <summary>
		/// Organizer takes precedence over attendee, and matchedAttendee is still filled if the
		/// organizer also appears as an attendee. Comparisons ignore case. userAddress must not be
		/// null.
		/// </summary>
		public static ScheduleUserRole GetScheduleUserRole(ScheduleComponent component, string userAddress, out IAttendee matchedAttendee)
		{
			matchedAttendee = null;

			foreach (var attendee in component.Attendees)
			{
				// The first matching attendee wins.
				if (userAddress.Equals(attendee.AttendeeAddress, StringComparison.InvariantCultureIgnoreCase))
				{
					matchedAttendee = attendee;
					break;
				}
			}

			// We ignore the independent case for now (its not supported at all)

			if (userAddress.Equals(component.Organizer, StringComparison.InvariantCultureIgnoreCase))
				return ScheduleUserRole.Organizer;
			
			return matchedAttendee == null ? ScheduleUserRole.Independent : ScheduleUserRole.Attendee;
		}

		/// <summary>
		/// Returns a list of recurrenceIds of events of the Calendar. The ids of the overriden event occurences are returned.
		/// </summary>
		/// <param name="calendarObject">The calendar that will be searched through</param>
		/// <param name="setUid">Uid of the recurrence set's members that will be returned</param>
		/// <param name="targetTimeZone"></param>
		/// <returns>List of DateTime containing the recurrence ids of the overriden occurencies of a recurring event.</returns>
		public static List<DateTime> GetCalendarRecurrenceIds(Calendar calendarObject, string setUid, TimeZoneInfo targetTimeZone)
		{
			// Only overrides are collected: components with this uid and no Recurrence. The master
			// series is skipped.
			List<DateTime> ret = new List<DateTime>();

			foreach (iCalendar.ScheduleComponent scheduleComponent in calendarObject.ScheduleComponents)
			{
				// recurrence override will be on two places: 
				// 1. in the CalendarObject without recurring info (but with recurrence id)
				// 2. in the CalendarObject with recurring info on server _in_addition_ of event's recurring info or VEVENT-extend function - ownCloud

				if (scheduleComponent.Uid != setUid)
					continue;
				
				TimeZoneInfo eventTimeZone;
				// only resource with true recurrences and resources with overriden recurrences
				if (scheduleComponent.Recurrence == null) // overriden recurrence
				{
					// MinValue means the override carries no recurrence id.
					if (scheduleComponent.RecurrenceId == DateTime.MinValue)
						throw new FormatException(Synchronizer.TheRecurringResourceComponent);

					// The zone is resolved in order: explicit TZID, which must exist in this
					// calendar, then a UTC-kind value, otherwise floating.
					if (scheduleComponent.RecurrenceIdTzId != null)
					{
						iCalendar.TimeZone timeZone = calendarObject.GetTimeZone(scheduleComponent.RecurrenceIdTzId);
						if (timeZone == null)
							throw new FormatException(Synchronizer.TheCalendarDoesntContainATimezone);

						eventTimeZone = new TimeZoneInfo(timeZone);
					}
					else if (scheduleComponent.RecurrenceId.Kind == DateTimeKind.Utc)
					{
						eventTimeZone = TimeZoneInfo.Utc;
					}
					else
					{
						eventTimeZone = TimeZoneInfo.Floating;
					}

					// Every returned id is expressed in targetTimeZone, whatever zone the override
					// used.
					ret.Add(eventTimeZone.ConvertTimeToTimeZone(scheduleComponent.RecurrenceId, targetTimeZone));
				}
			}

			return ret;
		}
	}
}
