/*
 * Converts between the application's schedule objects (events and tasks) and iCalendar components,
 * in both directions. UpdateScheduleObjectFromComponent reads a VEVENT or VTODO into an
 * IScheduleObject and resolves each TZID against the calendar's VTIMEZONEs. It passes end or due
 * handling to the event or task helper, then merges recurrence, alarms, recurrence id, attachments
 * and categories. UpdateComponentFromScheduleObject goes the other way: it creates the component
 * and calendar when they are missing, writes dates with TZIDs and VTIMEZONEs, alarms, rules and
 * exceptions, and reports whether key scheduling data changed. Both directions share sentinels: a
 * reminder advance of -1 tick for absolute or missing reminders, DateTime.MaxValue for no next
 * reminder or no completion, and DateTime.MinValue for absent component dates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using MailClient.iCalendar;
using MailClient.Protocols.Common;
using MailClient.Resources.Protocols.CalDav;

using MailClient.Schedule.Attendee;
using MailClient.Schedule.Recurrence;
using MailClient.Schedule.Event;
using MailClient.Schedule.Task;
using MailClient.TimeZone;
using MailClient.Attachments;
using MailClient.Categories;
using MailClient.Resources;

using TimeZoneInfo = MailClient.TimeZone.TimeZoneInfo;

namespace MailClient.Schedule
{
	public class ScheduleConvert
	{

		/// <summary>
		/// Returns the calendar the schedule object already carries, with no conversion.
		/// </summary>
		public MailClient.iCalendar.Calendar ToCalendar(IScheduleObject scheduleObject)
		{
			return scheduleObject.Calendar;
		}

		/// <summary>
		/// Overwrites the schedule object from one component of the calendar. The calendar is
		/// needed so TZIDs, exception dates and overridden recurrence ids can be resolved against
		/// it. When newObject is false, the recurrence id and its zone are left alone, so an
		/// existing item keeps its identity.
		/// </summary>
		public static void UpdateScheduleObjectFromComponent(IScheduleObject scheduleObject, Calendar calendar,
			ScheduleComponent updatingComponent, bool newObject)
		{
			string tzid;

			// A TZID must name a VTIMEZONE inside the same calendar, otherwise the data is
			// rejected with a FormatException. Without a TZID, a UTC-kind start (written with a
			// trailing Z) maps to UTC and any other start is treated as floating.
			tzid = updatingComponent.StartTzId;
			if (tzid != null) {
				MailClient.iCalendar.TimeZone iz;

				iz = calendar.GetTimeZone(tzid);
				if (iz == null) {
					throw new FormatException(Synchronizer.TheCalendarDoesntContainATimezone);
				}

				scheduleObject.StartTimeZone = new MailClient.TimeZone.TimeZoneInfo(iz);
			}
			else {
				if (updatingComponent.Start.Kind == DateTimeKind.Utc) {
					scheduleObject.StartTimeZone = TimeZoneInfo.Utc;
				}
				else {
					scheduleObject.StartTimeZone = TimeZoneInfo.Floating;
				}
			}

			// A recurring item keeps its first start in the recurrence pattern rather than in
			// Start. UpdateEventFromComponent and UpdateTaskFromComponent read RecurrenceStart
			// back to compute the duration, so this assignment must happen before they are called.
			if (scheduleObject.Type == RecurringItemType.Recurring) {
				scheduleObject.Recurrence.RecurrenceStart = updatingComponent.Start;
			}
			else {
				scheduleObject.Start = updatingComponent.Start;
			}

			MailClient.iCalendar.Event vevent;
			MailClient.iCalendar.Task vtask;

			// The as-casts give null when the component is of the other kind; only the cast
			// matching the schedule object's interface is used below.
			vevent = updatingComponent as MailClient.iCalendar.Event;
			vtask = updatingComponent as MailClient.iCalendar.Task;

			if (scheduleObject is IEvent) {
				UpdateEventFromComponent(scheduleObject as IEvent, calendar, vevent);
			}
			else if (scheduleObject is ITask) {
				UpdateTaskFromComponent(scheduleObject as ITask, calendar, vtask);
			}
			scheduleObject.Created = updatingComponent.Created;
			scheduleObject.Summary = updatingComponent.Summary;
			scheduleObject.Description = updatingComponent.Description;
			scheduleObject.Location = updatingComponent.Location;
			scheduleObject.Class = updatingComponent.Class;

			List<IAttendee> attendees;
			
			// Merges attendees by address, ignoring case. The copy starts as every current
			// attendee, and each match is updated in place and removed from the copy. Incoming
			// attendees with no match are added, and whatever is still in the copy afterwards was
			// not in the component, so it is removed from the object. An incoming duplicate
			// address finds its earlier match already gone from the copy and is added as a second
			// attendee.
			attendees = new List<IAttendee>(scheduleObject.Attendees);
			foreach (IAttendee attendee in updatingComponent.Attendees) {
				IAttendee a;

				a = null;
				foreach (IAttendee attd in attendees) {
					if (attd.AttendeeAddress.Equals(attendee.AttendeeAddress, StringComparison.InvariantCultureIgnoreCase)) {

						attd.DelegatedFrom = attendee.DelegatedFrom;
						attd.DelegatedTo = attendee.DelegatedTo;
						attd.DisplayName = attendee.DisplayName;
						attd.PartStatus = attendee.PartStatus;
						attd.Role = attendee.Role;
						attd.Rsvp = attendee.Rsvp;
						attd.SentBy = attendee.SentBy;
						attd.Type = attendee.Type;

						a = attd;

						attendees.Remove(attd);
						break;
					}
				}

				if (a == null) {
					scheduleObject.Attendees.Add(attendee);
				}
			}
			foreach (IAttendee attendee in attendees) {
				scheduleObject.Attendees.Remove(attendee);
			}

			scheduleObject.OrganizerAddress = updatingComponent.Organizer;
			scheduleObject.OrganizerDisplayName = updatingComponent.OrganizerDisplayName;

			// Get the recurrence.
			if (scheduleObject.Type == RecurringItemType.Single || scheduleObject.Type == RecurringItemType.Recurring) {
				UpdateRecurrence(scheduleObject, calendar, updatingComponent);
			}
			scheduleObject.Recurrence.CalculateRuleBoundaries();

			// One tick below zero. The reminder code uses it as the "no relative advance" marker,
			// which UpdateComponentFromScheduleObject checks through Ticks == -1.
			TimeSpan defaultAdvance = new TimeSpan(-1);

			// Only the first VALARM defines the reminder. A second one is read below as a snooze
			// time.
			IList<Component> alarms = updatingComponent.Components.FindAll("VALARM");
			if (alarms.Count > 0) {
				Alarm alrm = alarms[0] as Alarm;

				IProperty prop = alrm.Properties.Find("TRIGGER");
				if (prop != null) {

					// Is the trigger absolute datetime?
					if (prop.Values[0] as DateTimeValue != null) {
						scheduleObject.ReminderAdvance = new TimeSpan(-1);
						scheduleObject.NextReminder = alrm.LastAck > ((DateTimeValue)prop.Values[0]).DateTimeData
							? DateTime.MaxValue
							: ((DateTimeValue)prop.Values[0]).DateTimeData;
					}
					else {
						// Is TRIGGER relative to end of object?
						IParameter parameter = prop.Parameters.Find("RELATED");
						if (parameter != null && ((Value)parameter.Values[0]).Data == "END") {
							// Converts an end-relative trigger into an advance from Start.
							// Example: Start 10:00, End 11:00, TRIGGER -PT15M; negating gives 15
							// min, End minus 15 min is 10:45, and 10:00 minus 10:45 gives an
							// advance of -45 min, which puts the reminder 45 minutes after the
							// start.
							scheduleObject.ReminderAdvance = scheduleObject.Start - (scheduleObject.End - ((DurationValue)prop.Values[0]).DurationData.Negate());
						}
						else {
							// A start-relative TRIGGER of -PT15M becomes an advance of +15
							// minutes, so a positive advance means "before the start".
							scheduleObject.ReminderAdvance = ((DurationValue)prop.Values[0]).DurationData.Negate();
						}

						// The next reminder is computed from now when no acknowledgement is
						// stored, and otherwise from one tick before the last acknowledgement.
						scheduleObject.UpdateNextReminder(alrm.LastAck == default(DateTime) ? DateTime.Now : alrm.LastAck + defaultAdvance);

						// A second VALARM with an absolute trigger is the snooze alarm that
						// UpdateComponentFromScheduleObject inserts at index 1, and its time
						// overrides the computed next reminder.
						if (alarms.Count >= 2) {
							if (((Alarm)alarms[1]).TriggerDateTime != default(DateTime)) {
								scheduleObject.NextReminder = ((Alarm)alarms[1]).TriggerDateTime;
							}
						}
					}
				}
				else {
					scheduleObject.ReminderAdvance = new TimeSpan(-1);
					scheduleObject.NextReminder = DateTime.MaxValue;
				}
			}
			else {
				// Without an alarm both markers say "no reminder", so HasReminder reads false.
				scheduleObject.ReminderAdvance = new TimeSpan(-1);
				scheduleObject.NextReminder = DateTime.MaxValue;
			}

			// Retrieve recurrence id.
			if (updatingComponent.RecurrenceId != DateTime.MinValue) {
				if (newObject) {
					string recId;

					recId = updatingComponent.RecurrenceIdTzId;
					if (recId != null) {
						MailClient.iCalendar.TimeZone iz;

						iz = calendar.GetTimeZone(recId);
						if (iz == null) {
							throw new FormatException(Synchronizer.TheCalendarDoesntContainATimezone);
						}

						scheduleObject.RecurrenceIdTimeZone = new TimeZoneInfo(iz);
					}
					else  if (updatingComponent.RecurrenceId.Kind == DateTimeKind.Utc) {
						scheduleObject.RecurrenceIdTimeZone = TimeZoneInfo.Utc;
					}
					else {
						scheduleObject.RecurrenceIdTimeZone = TimeZoneInfo.Floating;
					}

					scheduleObject.RecurrenceId = updatingComponent.RecurrenceId;
				}
			}
			else {
				// A new item that is not a recurrence instance reuses its start zone as its
				// recurrence-id zone.
				if (newObject) {
					scheduleObject.RecurrenceIdTimeZone = scheduleObject.StartTimeZone;
				}
			}

			// Update attachments.
			List<IAttachment> attachments;

			// Attachments are reconciled with the same copy-and-remove scheme as attendees. A pair
			// can only match when both have the same attachment type.
			attachments = new List<IAttachment>(scheduleObject.Attachments);
			foreach (IAttachment attachment in updatingComponent.Attachments) {
				IAttachment a = null;
				foreach (IAttachment attach in attachments) {
					// Must have the same type.
					if (attach.AttachmentType == attachment.AttachmentType) {
						if (attach.AttachmentType == AttachmentType.Reference) {
							// URI attachment is equal in case it has the same URI value.
							if (attach.ReferenceUri == attachment.ReferenceUri) {
								a = attach;
								attachments.Remove(attach);
							}
							break;
						}
						else {
							// Binary attachment.

							// Compare the content of the streams.
							// When both streams are exhausted then the two objects are equal.
							bool differ = false;

							// Binary contents are compared in 4096-byte blocks. The two
							// attachments match only when every block is equal and both streams
							// reach their end on the same read. Both streams are disposed by the
							// using blocks once the comparison ends.
							byte[] cache1 = new byte[4096];
							byte[] cache2 = new byte[4096];

							using (Stream current = attach.ContentStream)
							using (Stream updating = attachment.ContentStream) {
								while (true) {
									int i1_read = current.Read(cache1, 0, cache1.Length);
									int i2_read = updating.Read(cache2, 0, cache2.Length);

									// If the streams have different length then surely there is some difference.
									// This condition implies that if the number of bytes read is different then we compare different parts of the stream.
									if (i1_read != i2_read) {
										break;
									}

									// If there are no more bytes in the streams to read, then progress.
									if (i1_read == 0) {
										a = attach;
										break;
									}

									// Compare the bytes.
									for (int i = 0; i < i1_read; i++) {
										if (cache1[i] != cache2[i]) {
											differ = true;
											break;
										}
									}

									// Compare next block of bytes.
									if (differ) {
										break;
									}
								}
							}

							if (a != null) {
								attachments.Remove(attach);
								break;
							}
						}
					}
				}

				if (a == null) {
					scheduleObject.Attachments.Add(attachment);
				}
			}
			foreach (IAttachment attachment in attachments) {
				scheduleObject.Attachments.Remove(attachment);
			}

			// Category links are rebuilt from scratch each time, not merged.
			scheduleObject.CategoryRelations.Clear();

			bool foundByLabel = false;

			// Add all categories found in the iCalendar object.
			ICategory label = CategoriesManager.Instance.GetCategoryByFixedName(updatingComponent.Label);
			foreach (string cat in updatingComponent.Categories) {
				// If this is the corresponding category to the LABEL property,
				// then link it as a label.
				if (label != null && cat.Equals(label.Name, StringComparison.InvariantCultureIgnoreCase)) {
					// This category is also labeled by the iCalendar.
					scheduleObject.CategoryRelations.Add(new MailClient.Categories.CategoryRelation(label, true, true));
					foundByLabel = true;
				}
				else {
					scheduleObject.CategoryRelations.Add(new MailClient.Categories.CategoryRelation(
						CategoriesManager.Instance.GetCategory(cat, scheduleObject.CategoryParentType), true, false));
				}
			}

			// Gmail doesn't store CATEGORIES properties, but the LABEL property.
			if (!foundByLabel && label != null) {
				// Labels appear without a matching CATEGORIES entry, as Gmail writes them, so they
				// get their own link with the first flag false and the second true.
				scheduleObject.CategoryRelations.Add(new MailClient.Categories.CategoryRelation(label, false, true));
			}
		}

		/// <summary>
		/// Works out the event's end and its zone, then the transparency. The order of precedence
		/// is DTEND with its own zone, then DTSTART plus DURATION in the start zone, then a default
		/// length.
		/// </summary>
		private static void UpdateEventFromComponent(IEvent scheduleObject, Calendar calendar, MailClient.iCalendar.Event updatingComponent)
		{
			string tzid;
			DateTime end;
			TimeSpan duration;

			end = updatingComponent.End;
			// DateTime.MinValue means the component has no DTEND.
			if (end != DateTime.MinValue) {
				tzid = updatingComponent.EndTzId;
				if (tzid != null) {
					MailClient.iCalendar.TimeZone iz;

					iz = calendar.GetTimeZone(tzid);
					if (iz == null) {
						throw new FormatException(Synchronizer.TheCalendarDoesntContainATimezone);
					}

					scheduleObject.EndTimeZone = new MailClient.TimeZone.TimeZoneInfo(iz);
				}
				else {
					if (end.Kind == DateTimeKind.Utc) {
						scheduleObject.EndTimeZone = TimeZoneInfo.Utc;
					}
					else {
						scheduleObject.EndTimeZone = TimeZoneInfo.Floating;
					}
				}
			}
			else {
				duration = updatingComponent.Duration;
				if (duration != TimeSpan.Zero) {
					// An end computed from DTSTART plus DURATION inherits the start zone. Example:
					// a 09:00 start with PT1H30M ends at 10:30 in that zone.
					scheduleObject.EndTimeZone = scheduleObject.StartTimeZone;
					end = updatingComponent.Start + duration;
				}
				else {
					// Events with no duration (ending time) and having DTSTART with DATE valueType have to last 1 day.
					scheduleObject.EndTimeZone = scheduleObject.StartTimeZone;
					if (updatingComponent.StartIsDate) {
						end = updatingComponent.Start;
						end = end.AddDays(1);
					}
					else {
						end = updatingComponent.Start;
					}
				}
			}

			// For a recurring event, the end is converted into the start zone and turned into a
			// duration from RecurrenceStart. Example: a 09:00 start and a 10:30 end in the same
			// zone give a RecurrenceDuration of 1:30.
			if (scheduleObject.Type == RecurringItemType.Recurring) {
				scheduleObject.Recurrence.RecurrenceDuration = scheduleObject.EndTimeZone.ConvertTimeToTimeZone(end,
					scheduleObject.StartTimeZone) - scheduleObject.Recurrence.RecurrenceStart;
			}
			else {
				scheduleObject.End = end;
			}

			// A missing TRANSP is opaque, and any value other than the two known ones raises a
			// FormatException.
			switch (updatingComponent.Transparency) {
				case "OPAQUE":
					scheduleObject.Transparency = ScheduleTransparency.Opaque;
					break;
				case "TRANSPARENT":
					scheduleObject.Transparency = ScheduleTransparency.Transparent;
					break;
				case null:
					scheduleObject.Transparency = ScheduleTransparency.Opaque;
					break;
				default:
					throw new FormatException("The TRANSP property has incorrect value.");
			}
		}

		/// <summary>
		/// Does the same job as UpdateEventFromComponent, with DUE in place of DTEND, and then maps
		/// the completion, percent and status properties.
		/// </summary>
		private static void UpdateTaskFromComponent(ITask scheduleObject, Calendar calendar, MailClient.iCalendar.Task updatingComponent)
		{
			string tzid;
			DateTime due;
			TimeSpan duration;

			due = updatingComponent.Due;
			if (due != DateTime.MinValue) {
				tzid = updatingComponent.DueTzId;
				if (tzid != null) {
					MailClient.iCalendar.TimeZone iz;

					iz = calendar.GetTimeZone(tzid);
					if (iz == null) {
						throw new FormatException(Synchronizer.TheCalendarDoesntContainATimezone);
					}

					scheduleObject.EndTimeZone = new MailClient.TimeZone.TimeZoneInfo(iz);
				}
				else {
					if (updatingComponent.Due.Kind == DateTimeKind.Utc) {
						scheduleObject.EndTimeZone = TimeZoneInfo.Utc;
					}
					else {
						scheduleObject.EndTimeZone = TimeZoneInfo.Floating;
					}
				}
			}
			else {
				duration = updatingComponent.Duration;
				if (duration != TimeSpan.Zero) {
					scheduleObject.EndTimeZone = scheduleObject.StartTimeZone;
					due = updatingComponent.Start + duration;
				}
				else {
					scheduleObject.EndTimeZone = scheduleObject.StartTimeZone;
					// The default length depends on DTSTART's value: a DATE-TIME value gives a
					// zero-length task, any other value (such as a DATE) gives one day, and a task
					// with no DTSTART value gives zero.
					IProperty i = updatingComponent.Properties.Find("DTSTART");
					if (i != null && i.Values.Count > 0) {
						if (i.Values[0] is DateTimeValue) {
							due = updatingComponent.Start;
						}
						else {
							due = updatingComponent.Start;
							due = due.AddDays(1);
						}
					}
					else {
						due = updatingComponent.Start;
					}
				}
			}

			if (scheduleObject.Type == RecurringItemType.Recurring) {
				scheduleObject.Recurrence.RecurrenceDuration = scheduleObject.EndTimeZone.ConvertTimeToTimeZone(due,
					scheduleObject.StartTimeZone) - scheduleObject.Recurrence.RecurrenceStart;
			}
			else {
				scheduleObject.End = due;
			}

			// A missing COMPLETED (MinValue) is stored as MaxValue. UpdateComponentFromTask
			// reverses this mapping.
			scheduleObject.Completed = updatingComponent.Completed == DateTime.MinValue ? DateTime.MaxValue : updatingComponent.Completed;
			// Clamps the percentage into 0 to 100: for example 150 becomes 100 and -5 becomes 0.
			scheduleObject.PercentComplete = Math.Min(100, Math.Max(0, updatingComponent.Percent));

			// Unknown or missing STATUS values map to NoStatus rather than failing.
			switch (updatingComponent.Status) {
				case "NEEDS-ACTION":
					scheduleObject.Status = MailClient.Schedule.Task.TaskStatus.NeedsAction;
					break;
				case "COMPLETED":
					scheduleObject.Status = MailClient.Schedule.Task.TaskStatus.Completed;
					break;
				case "IN-PROCESS":
					scheduleObject.Status = MailClient.Schedule.Task.TaskStatus.InProcess;
					break;
				case "CANCELLED":
					scheduleObject.Status = MailClient.Schedule.Task.TaskStatus.Cancelled;
					break;
				default:
					scheduleObject.Status = MailClient.Schedule.Task.TaskStatus.NoStatus;
					break;
			}
		}

		/// <summary>
		/// Copies RRULE, EXDATE and overridden instances into the object's recurrence, then handles
		/// a change between single and recurring. It runs after the event or task helper, so End
		/// and RecurrenceDuration are already set when the type change is handled.
		/// </summary>
		private static void UpdateRecurrence(IScheduleObject scheduleObject, Calendar calendar, ScheduleComponent updatingComponent)
		{
			RecurringItemType type;

			type = scheduleObject.Type;

			// Retrieve recurrence if any.
			if (updatingComponent.Recurrence != null) {
				// A rule needs a DTSTART to anchor its occurrences; an unset start raises a
				// FormatException.
				if (updatingComponent.Start == default(DateTime)) {
					throw new FormatException(Schedule_base.RecurringComponentMustHave);
				}

				scheduleObject.Recurrence.Frequency = updatingComponent.Recurrence.Frequency;

				// A local-kind UNTIL is kept as it is; any other kind is converted from UTC into
				// the start zone.
				if (updatingComponent.Recurrence.Until.Kind == DateTimeKind.Local) {
					scheduleObject.Recurrence.Until = updatingComponent.Recurrence.Until;
				}
				else {
					scheduleObject.Recurrence.Until = scheduleObject.StartTimeZone.ConvertTimeFromUtc(updatingComponent.Recurrence.Until);
				}

				scheduleObject.Recurrence.Count = updatingComponent.Recurrence.Count;
				scheduleObject.Recurrence.Interval = updatingComponent.Recurrence.Interval;
				scheduleObject.Recurrence.BySecond = updatingComponent.Recurrence.BySecond;
				scheduleObject.Recurrence.ByMinute = updatingComponent.Recurrence.ByMinute;
				scheduleObject.Recurrence.ByHour = updatingComponent.Recurrence.ByHour;
				scheduleObject.Recurrence.ByDay = updatingComponent.Recurrence.ByDay;
				scheduleObject.Recurrence.ByMonthDay = updatingComponent.Recurrence.ByMonthDay;
				scheduleObject.Recurrence.ByYearDay = updatingComponent.Recurrence.ByYearDay;
				scheduleObject.Recurrence.ByWeekNo = updatingComponent.Recurrence.ByWeekNo;
				scheduleObject.Recurrence.ByMonth = updatingComponent.Recurrence.ByMonth;
				scheduleObject.Recurrence.BySetpos = updatingComponent.Recurrence.BySetpos;
				scheduleObject.Recurrence.WeekStart = updatingComponent.Recurrence.WeekStart;

				// Each EXDATE pairs a date with an optional TZID. Every exception is converted
				// into the start zone so it can be compared with occurrences generated from
				// RecurrenceStart.
				var exceptions = new List<DateTime>();

				foreach (var exdate in updatingComponent.ExceptionDates) {
					TimeZoneInfo tz;
					if (exdate.Value != null) {
						var iz = calendar.GetTimeZone(exdate.Value);
						if (iz == null) {
							throw new FormatException(Synchronizer.TheCalendarDoesntContainATimezone);
						}

						tz = new TimeZoneInfo(iz);
					}
					else {
						if (exdate.Key.Kind == DateTimeKind.Utc) {
							tz = TimeZoneInfo.Utc;
						}
						else {
							tz = TimeZoneInfo.Floating;
						}
					}

					exceptions.Add(tz.ConvertTimeToTimeZone(exdate.Key, scheduleObject.StartTimeZone));
				}

				scheduleObject.Recurrence.ExceptionRecurrenceIds = exceptions.ToArray();

				// Overridden instances are components in the same calendar sharing this UID, and
				// their recurrence ids are expressed in the start zone.
				scheduleObject.Recurrence.OverriddenRecurrenceIds = ScheduleUtils.GetCalendarRecurrenceIds(calendar,
					updatingComponent.Uid, scheduleObject.StartTimeZone).ToArray();
			}
			else {
				scheduleObject.Recurrence.Frequency = RecurrenceFrequency.NoRecurrence;
			}

			// The rule has been removed from a recurring item, so its first start and its duration
			// are turned back into a plain Start and End. The end is converted into the end zone,
			// and the method returns before the single-to-recurring branch.
			if (type == RecurringItemType.Recurring && updatingComponent.Recurrence == null) {
				scheduleObject.Start = scheduleObject.Recurrence.RecurrenceStart;
				scheduleObject.End = scheduleObject.StartTimeZone.ConvertTimeToTimeZone(
					scheduleObject.Recurrence.RecurrenceStart + scheduleObject.Recurrence.RecurrenceDuration, scheduleObject.EndTimeZone);
				return;
			}

			// A single item that now has a rule moves its Start and End into RecurrenceStart and
			// RecurrenceDuration, measured in the start zone.
			if (type == RecurringItemType.Single && updatingComponent.Recurrence != null) {
				scheduleObject.Recurrence.RecurrenceStart = scheduleObject.Start;
				scheduleObject.Recurrence.RecurrenceDuration = scheduleObject.EndTimeZone.ConvertTimeToTimeZone(
					scheduleObject.End, scheduleObject.StartTimeZone) - scheduleObject.Recurrence.RecurrenceStart;
			}
		}

		/// <summary>
		/// Builds a calendar holding only the given component and all VTIMEZONEs from the source,
		/// using clones so later edits do not touch the source calendar.
		/// </summary>
		public static Calendar CreateScheduleObjectCalendar(Calendar calendar, ScheduleComponent updatingComponent)
		{
			Calendar c;

			c = new Calendar();
			// The source's own PRODID and VERSION are copied below; two VERSIONs are refused.
			c.Properties.Clear();

			// Add properties except METHOD. METHOD property is for iTIP purposes and has no use here.
			foreach (IProperty property in calendar.Properties) {
				if (property.CapitalizedName != "METHOD") {
					c.Properties.Add(property.Clone() as IProperty);
				}
			}
			foreach (Component component in calendar.Components) {
				if (component is MailClient.iCalendar.TimeZone || component == updatingComponent) {
					c.Components.Add(component.Clone() as Component);
				}
			}

			return c;
		}

		/// <summary>
		/// UTC, or a zone named UTC (the local zone of a system set to UTC): its times are written
		/// in UTC form, with no TZID (RFC 5545 3.3.5).
		/// </summary>
		private static bool IsUtc(TimeZoneInfo timeZone)
		{
			return timeZone == TimeZoneInfo.Utc || timeZone.TimeZoneName == "UTC";
		}

		/// <summary>
		/// Writes the schedule object into the component, creating the component (and the calendar,
		/// if null) when it is missing. Both are ref so the caller receives what was created.
		/// Returns true when the component is new or its dates, time zones, location or recurrence
		/// changed, and false otherwise.
		/// </summary>
		public static bool UpdateComponentFromScheduleObject(ref ScheduleComponent component, ref Calendar calendar, IScheduleObject updatingObject)
		{
			bool differ = false;

			if (component == null) {
				if (calendar == null) {
					calendar = new Calendar();
				}

				if (updatingObject is IEvent) {
					component = new MailClient.iCalendar.Event();
				}
				else if (updatingObject is ITask) {
					component = new MailClient.iCalendar.Task();
				}

				// Fill in key values.
				component.Sequence = 0;

				// An instance of a recurring item takes its parent's UID and gets a RECURRENCE-ID
				// written in its own zone. For an all-day parent it is written as a DATE value.
				// Its VTIMEZONE is added when a named zone is used.
				if (updatingObject.Type == RecurringItemType.Overriden || updatingObject.Type == RecurringItemType.Occurrence) {
					component.Uid = ((IScheduleObject)updatingObject.ParentItem).Calendar.GetFirstScheduleComponent().Uid;

					DateTime recurrenceId;

					if (IsUtc(updatingObject.RecurrenceIdTimeZone)) {
						recurrenceId = DateTime.SpecifyKind(updatingObject.RecurrenceId, DateTimeKind.Utc);
						component.RecurrenceIdTzId = null;
					}
					else if (updatingObject.RecurrenceIdTimeZone == TimeZoneInfo.Floating) {
						recurrenceId = updatingObject.RecurrenceId;
						component.RecurrenceIdTzId = null;
					}
					else {
						recurrenceId = updatingObject.RecurrenceId;
						component.RecurrenceIdTzId = updatingObject.RecurrenceIdTimeZone.TimeZoneName;
						calendar.AddTimeZone(updatingObject.RecurrenceIdTimeZone.TimeZone);
					}

					if (((IScheduleObject)updatingObject.ParentItem).IsAllDay) {
						component.RecurrenceIdAsDate = recurrenceId;
					}
					else {
						component.RecurrenceId = recurrenceId;
					}
				}
				else {
					// Any other item gets a freshly generated UID.
					component.CreateUid();
				}

				calendar.Components.Add(component);

				differ = true;
			}

			if (updatingObject is IEvent) {
				// Equivalent to OR-ing the helper's result into differ.
				differ = UpdateComponentFromEvent(component as MailClient.iCalendar.Event, calendar, updatingObject as IEvent)
					? true : differ;
			}
			else if (updatingObject is ITask) {
				differ = UpdateComponentFromTask(component as MailClient.iCalendar.Task, calendar, updatingObject as ITask) ? true : differ;
			}

			// Fill in other values.
			component.LastModified = DateTime.UtcNow;
			component.Stamp = DateTime.UtcNow;
			component.Created = DateTime.SpecifyKind(updatingObject.Created, DateTimeKind.Utc);

			// An empty summary is written as a single space rather than left empty.
			component.Summary = string.IsNullOrEmpty(updatingObject.Summary) ? " " : updatingObject.Summary;
			component.Description = updatingObject.Description;
			// Location is the only one of these fields compared before it is overwritten, so it
			// alone adds to the result here.
			if (component.Location != updatingObject.Location) {
				differ = true;
			}
			component.Location = updatingObject.Location;

			component.Attendees = updatingObject.Attendees;

			component.OrganizerDisplayName = updatingObject.OrganizerDisplayName;
			component.Organizer = updatingObject.OrganizerAddress;
			component.Class = updatingObject.Class;

			// Store categories.
			List<string> cats = new List<string>();
			foreach (ICategory cat in updatingObject.Categories) {
				cats.Add(cat.Name);
			}
			component.Categories = cats.ToArray();

			// Store category labels in LABEL.
			{
				// Only one LABEL property is possible.
				string label = null;
				// Only the first label with a fixed name is written, because a component carries a
				// single LABEL.
				foreach (ICategory lbl in updatingObject.Categories.Labels) {
					// The category needs to have a fixed id to be a label.
					if (!string.IsNullOrEmpty(lbl.FixedName)) {
						label = lbl.FixedName;
						break;
					}
				}

				component.Label = label;
			}

			if (updatingObject.HasReminder) {
				// The first VALARM is reused; a new one gets ACTION and DESCRIPTION properties.
				Alarm valarm = component.GetFirstAlarm();

				if (valarm == null) {
					valarm = new Alarm();
					component.Components.Add(valarm);

					valarm.Properties.Add(new Property("ACTION", new TextValue("DISPLAY", true)));
					valarm.Properties.Add(new Property("DESCRIPTION", new TextValue("Alarm", true)));
				}

				// The list is captured after any new alarm is added, so index 1 is the possible
				// snooze alarm.
				IList<Component> alarms = component.Components.FindAll("VALARM");

				// The -1 tick advance marks an absolute reminder. LastAck is set one minute before
				// the trigger so that reading it back keeps the reminder pending.
				if (updatingObject.ReminderAdvance.Ticks == -1) {
					valarm.Related = null;
					valarm.TriggerDateTime = updatingObject.NextReminder;
					valarm.LastAck = updatingObject.NextReminder.AddMinutes(-1);
				}
				else {
					// The advance is written as a negative duration relative to START; an advance
					// of 15 minutes becomes TRIGGER -PT15M. With no next reminder, LastAck is set
					// to MaxValue in UTC.
					valarm.TriggerDuration = updatingObject.ReminderAdvance.Negate();
					valarm.Related = "START";
					if (updatingObject.NextReminder == DateTime.MaxValue) {
						valarm.LastAck = DateTime.SpecifyKind(DateTime.MaxValue, DateTimeKind.Utc);
					}
					else {
						valarm.LastAck = updatingObject.NextReminder.AddMinutes(-1);
					}

					// Snooze? Create another VALARM and set it as the next alarm.
					if (updatingObject.IsSnoozed()) {

						Alarm snoozeAlarm = null;

						// See if a previously created next alarm exists.
						if (alarms.Count >= 2) {
							if (((Alarm)alarms[1]).TriggerDateTime != default(DateTime)) {
								snoozeAlarm = alarms[1] as Alarm;
							}
						}

						if (snoozeAlarm == null) {
							snoozeAlarm = new Alarm();
							component.Components.Insert(1, snoozeAlarm);

							snoozeAlarm.Properties.Add(new Property("ACTION", new TextValue("DISPLAY", true)));
							snoozeAlarm.Properties.Add(new Property("DESCRIPTION", new TextValue("Alarm", true)));
						}

						snoozeAlarm.TriggerDateTime = updatingObject.NextReminder;
						snoozeAlarm.LastAck = updatingObject.NextReminder.AddMinutes(-1);
					}
					else if (alarms.Count >= 2) {
						if (((Alarm)alarms[1]).TriggerDateTime != default(DateTime)) {
							component.Components.Remove(alarms[1]);
						}
					}
				}
			}
			else {
				// Without a reminder, VALARM components are removed.
				component.Components.Remove("VALARM");
			}

			// Store recurrence.
			if (updatingObject.Type == RecurringItemType.Recurring) {
				// Determine whether recurrence changed.
				if (component.Recurrence == null || !component.Recurrence.Equals(updatingObject.Recurrence)) {
					differ = true;
				}

				component.Recurrence = updatingObject.Recurrence;

				var exdates = new List<KeyValuePair<DateTime, string>>();

				string tzid = "";
				// The start zone is named in EXDATE only when it is neither UTC nor floating. UTC
				// exceptions get UTC kind, and all others get Unspecified kind.
				if (!IsUtc(updatingObject.StartTimeZone) && updatingObject.StartTimeZone != TimeZoneInfo.Floating) {
					tzid = updatingObject.StartTimeZone.TimeZoneName;
				}

				foreach (DateTime dt in updatingObject.Recurrence.ExceptionRecurrenceIds) {
					exdates.Add(new KeyValuePair<DateTime, string>(
						IsUtc(updatingObject.StartTimeZone) ? DateTime.SpecifyKind(dt, DateTimeKind.Utc) : DateTime.SpecifyKind(dt, DateTimeKind.Unspecified),
						tzid));
				}

				component.ExceptionDates = exdates;
			}
			else {
				// Removing a rule that the component had counts as a change.
				if (component.Recurrence != null) {
					differ = true;
				}
				component.Properties.Remove("RRULE");
				component.Properties.Remove("EXDATE");
			}

			// Store attachments.
			component.Attachments = updatingObject.Attachments;

			return differ;
		}

		/// <summary>
		/// Writes DTSTART and DTEND with their zones and VTIMEZONEs, plus TRANSP. Returns whether
		/// the dates or zones differ from what the component held.
		/// </summary>
		private static bool UpdateComponentFromEvent(MailClient.iCalendar.Event component, Calendar calendar, IEvent updatingObject)
		{
			bool differ = false;

			DateTime dt_start = DateTime.MinValue;
			DateTime dt_end = DateTime.MinValue;
			string tz_start = null;
			string tz_end = null;

			// A recurring event writes its first occurrence: a single occurrence generated over
			// the whole date range. Its end is that occurrence plus the duration, converted into
			// the end zone.
			if (updatingObject.Type == RecurringItemType.Recurring) {
				// Take only the first generated recurrence.
				foreach (DateTime dt in updatingObject.Recurrence.GenerateOccurrences(new[] { new TimeInterval(DateTime.MinValue, DateTime.MaxValue) }, 1)) {
					dt_start = dt;
					dt_end = updatingObject.StartTimeZone.ConvertTimeToTimeZone(dt + updatingObject.Recurrence.RecurrenceDuration, updatingObject.EndTimeZone);
					break;
				}
			}
			else {
				dt_start = updatingObject.Start;
				dt_end = updatingObject.End;
			}

			// Set the start time zone info.
			if (IsUtc(updatingObject.StartTimeZone)) {
				dt_start = DateTime.SpecifyKind(dt_start, DateTimeKind.Utc);
			}
			else if (updatingObject.StartTimeZone == TimeZoneInfo.Floating) {
				dt_start = DateTime.SpecifyKind(dt_start, DateTimeKind.Unspecified);
			}
			else {
				dt_start = DateTime.SpecifyKind(dt_start, DateTimeKind.Unspecified);
				tz_start = updatingObject.StartTimeZone.TimeZoneName;
				calendar.AddTimeZone(updatingObject.StartTimeZone.TimeZone);
			}

			// Store dates.
			component.Properties.Remove("DURATION");

			// Set the end time zone info.
			if (IsUtc(updatingObject.EndTimeZone)) {
				dt_end = DateTime.SpecifyKind(dt_end, DateTimeKind.Utc);
				tz_end = null;
			}
			else if (updatingObject.EndTimeZone == TimeZoneInfo.Floating) {
				dt_end = DateTime.SpecifyKind(dt_end, DateTimeKind.Unspecified);
				tz_end = null;
			}
			else {
				dt_end = DateTime.SpecifyKind(dt_end, DateTimeKind.Unspecified);
				tz_end = updatingObject.EndTimeZone.TimeZoneName;
				calendar.AddTimeZone(updatingObject.EndTimeZone.TimeZone);
			}

			// The comparison is made before the new values are assigned, so it compares old values
			// with new.
			if (component.Start != dt_start || component.End != dt_end) {
				differ = true;
			}

			component.StartTzId = tz_start;
			component.EndTzId = tz_end;

			// All-day events are written as DATE values.
			if (updatingObject.IsAllDay) {
				component.StartAsDate = dt_start;
				component.EndAsDate = dt_end;
			}
			else {
				component.Start = dt_start;
				component.End = dt_end;
			}

			if (component.StartTzId != tz_start || component.EndTzId != tz_end) {
				differ = true;
			}
			
			// Any other transparency value leaves TRANSP as it was.
			switch (updatingObject.Transparency) {
				case ScheduleTransparency.Opaque:
					component.Transparency = "OPAQUE";
					break;
				case ScheduleTransparency.Transparent:
					component.Transparency = "TRANSPARENT";
					break;
			}

			return differ;
		}

		/// <summary>
		/// Does the same for tasks, using DUE in place of DTEND, and then writes the completion,
		/// percent and status.
		/// </summary>
		private static bool UpdateComponentFromTask(MailClient.iCalendar.Task component, Calendar calendar, ITask updatingObject)
		{
			bool differ = false;

			DateTime dt_start = DateTime.MinValue;
			DateTime dt_due = DateTime.MinValue;
			string tz_start = null;
			string tz_end = null;

			if (updatingObject.Type == RecurringItemType.Recurring) {
				// Take only the first generated recurrence.
				foreach (DateTime dt in updatingObject.Recurrence.GenerateOccurrences(new[] { new TimeInterval(DateTime.MinValue, DateTime.MaxValue) }, 1)) {
					dt_start = dt;
					dt_due = updatingObject.StartTimeZone.ConvertTimeToTimeZone(dt + updatingObject.Recurrence.RecurrenceDuration, updatingObject.EndTimeZone);
					break;
				}
			}
			else {
				dt_start = updatingObject.Start;
				dt_due = updatingObject.End;
			}

			// Set the start time zone info.
			if (IsUtc(updatingObject.StartTimeZone)) {
				dt_start = DateTime.SpecifyKind(dt_start, DateTimeKind.Utc);
			}
			else if (updatingObject.StartTimeZone == TimeZoneInfo.Floating) {
				dt_start = DateTime.SpecifyKind(dt_start, DateTimeKind.Unspecified);
			}
			else {
				dt_start = DateTime.SpecifyKind(dt_start, DateTimeKind.Unspecified);
				tz_start = updatingObject.StartTimeZone.TimeZoneName;
				calendar.AddTimeZone(updatingObject.StartTimeZone.TimeZone);
			}

			// Set the end time zone info.
			if (IsUtc(updatingObject.EndTimeZone)) {
				dt_due = DateTime.SpecifyKind(dt_due, DateTimeKind.Utc);
				tz_end = null;
			}
			else if (updatingObject.EndTimeZone == TimeZoneInfo.Floating) {
				dt_due = DateTime.SpecifyKind(dt_due, DateTimeKind.Unspecified);
				tz_end = null;
			}
			else {
				dt_due = DateTime.SpecifyKind(dt_due, DateTimeKind.Unspecified);
				tz_end = updatingObject.EndTimeZone.TimeZoneName;
				calendar.AddTimeZone(updatingObject.EndTimeZone.TimeZone);
			}

			if (component.Start != dt_start || component.Due != dt_due) {
				differ = true;
			}

			component.StartTzId = tz_start;
			component.DueTzId = tz_end;

			if (updatingObject.IsAllDay) {
				component.StartAsDate = dt_start;
				component.DueAsDate = dt_due;
			}
			else {
				component.Start = dt_start;
				component.Due = dt_due;
			}

			if (component.StartTzId != tz_start || component.DueTzId != tz_end) {
				differ = true;
			}

			// Store the task properties.
			component.Completed = updatingObject.Completed == DateTime.MaxValue ? DateTime.MinValue : updatingObject.Completed;
			component.Percent = updatingObject.PercentComplete;

			// NoStatus clears STATUS by setting it to null.
			switch (updatingObject.Status) {
				case TaskStatus.Cancelled:
					component.Status = "CANCELLED";
					break;
				case TaskStatus.Completed:
					component.Status = "COMPLETED";
					break;
				case TaskStatus.InProcess:
					component.Status = "IN-PROCESS";
					break;
				case TaskStatus.NeedsAction:
					component.Status = "NEEDS-ACTION";
					break;
				case TaskStatus.NoStatus:
					component.Status = null;
					break;
			}

			return differ;
		}
	}
}
