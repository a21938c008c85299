/*
 * Recurrence rule stored with a schedule item. It holds the start and duration, frequency,
 * interval, count, until and week start, the By filters as arrays, and the exception and
 * overridden occurrence ids. Every member has both a getter and a setter.
 */
using MailClient.Schedule.Recurrence;
using MailClient.Storage.Query;
using System;

namespace MailClient.Storage.Data
{
	public interface IRepositoryRecurrenceRule
	{
		DateTime RecurrenceStart { get; set; }

		TimeSpan RecurrenceDuration { get; set; }

		WeekDayNum[] ByDay { get; set; }

		Int32[] ByHour { get; set; }

		Int32[] ByMinute { get; set; }

		Int32[] ByMonth { get; set; }

		Int32[] ByMonthDay { get; set; }

		Int32[] BySecond { get; set; }

		Int32[] BySetpos { get; set; }

		Int32[] ByWeekNo { get; set; }

		Int32[] ByYearDay { get; set; }

		DateTime[] ExceptionRecurrenceIds { get; set; }

		DateTime[] OverriddenRecurrenceIds { get; set; }

		DateTime NextRemindedOccurrence { get; set; }

		Int32 Count { get; set; }

		RecurrenceFrequency Frequency { get; set; }

		Int32 Interval { get; set; }

		DateTime Until { get; set; }

		DayOfWeek WeekStart { get; set; }
	}
}
