/*
 * Holds the parts of a schedule item's recurrence rule as plain settable fields that the
 * repository fills from storage and writes back. There are three ways to build one: the first
 * constructor takes every field as given, and the other two read an existing rule and pass it on
 * to the first. The two reading constructors put every array through Copy, so the new rule does
 * not share arrays with its source. Taking an IRecurrenceRule also sets NextRemindedOccurrence to
 * DateTime.MinValue. Apart from Copy, no member checks or changes a value, so ranges such as Count
 * against Until, or the by-lists against Frequency, are left to whoever reads the rule.
 */
using System;
using MailClient.Schedule.Recurrence;

namespace MailClient.Storage.Data
{
	/// <summary>
	/// The recurrence rule of a stored schedule item, as the repository reads and writes it.
	/// </summary>
	public class RepositoryRecurrenceRule : IRepositoryRecurrenceRule
	{
		private DateTime recurrenceStart;
		private TimeSpan recurrenceDuration;
		private RecurrenceFrequency frequency;
		private DateTime until;
		private Int32 count;
		private Int32 interval;
		private Int32[] bySecond;
		private Int32[] byMinute;
		private Int32[] byHour;
		private WeekDayNum[] byDay;
		private Int32[] byMonthDay;
		private Int32[] byYearDay;
		private Int32[] byWeekNo;
		private Int32[] byMonth;
		private Int32[] bySetpos;
		private DayOfWeek weekStart;
		private DateTime[] exceptionRecurrenceIds;
		private DateTime[] overriddenRecurrenceIds;
		private DateTime nextRemindedOccurrence;

		/// <summary>
		/// Stores each argument as it comes, so the arrays passed here are shared with the caller.
		/// Changing one of them later changes this rule too, unlike the two copying constructors
		/// below.
		/// </summary>
		public RepositoryRecurrenceRule(DateTime recurrenceStart, TimeSpan recurrenceDuration, RecurrenceFrequency frequency, DateTime until, Int32 count, Int32 interval,
			Int32[] bySecond, Int32[] byMinute, Int32[] byHour, WeekDayNum[] byDay, Int32[] byMonthDay, Int32[] byYearDay, Int32[] byWeekNo, Int32[] byMonth, Int32[] bySetpos,
			DayOfWeek weekStart, DateTime[] exceptionRecurrenceIds, DateTime[] overriddenRecurrenceIds, DateTime nextRemindedOccurrence)
		{
			this.recurrenceStart = recurrenceStart;
			this.recurrenceDuration = recurrenceDuration;
			this.frequency = frequency;
			this.until = until;
			this.count = count;
			this.interval = interval;
			this.bySecond = bySecond;
			this.byMinute = byMinute;
			this.byHour = byHour;
			this.byDay = byDay;
			this.byMonthDay = byMonthDay;
			this.byYearDay = byYearDay;
			this.byWeekNo = byWeekNo;
			this.byMonth = byMonth;
			this.bySetpos = bySetpos;
			this.weekStart = weekStart;
			this.exceptionRecurrenceIds = exceptionRecurrenceIds;
			this.overriddenRecurrenceIds = overriddenRecurrenceIds;
			this.nextRemindedOccurrence = nextRemindedOccurrence;
		}

		/// <summary>
		/// Copies a stored rule; the arrays are copied too, so changing one rule leaves the other.
		/// </summary>
		public RepositoryRecurrenceRule(IRepositoryRecurrenceRule rule)
			: this(rule.RecurrenceStart, rule.RecurrenceDuration, rule.Frequency, rule.Until, rule.Count, rule.Interval,
				Copy(rule.BySecond), Copy(rule.ByMinute), Copy(rule.ByHour), Copy(rule.ByDay), Copy(rule.ByMonthDay), Copy(rule.ByYearDay), Copy(rule.ByWeekNo), Copy(rule.ByMonth), Copy(rule.BySetpos),
				rule.WeekStart, Copy(rule.ExceptionRecurrenceIds), Copy(rule.OverriddenRecurrenceIds), rule.NextRemindedOccurrence)
		{
		}

		/// <summary>
		/// Takes the rule of a schedule object, which has not been reminded of yet.
		/// </summary>
		public RepositoryRecurrenceRule(IRecurrenceRule rule)
			: this(rule.RecurrenceStart, rule.RecurrenceDuration, rule.Frequency, rule.Until, rule.Count, rule.Interval,
				Copy(rule.BySecond), Copy(rule.ByMinute), Copy(rule.ByHour), Copy(rule.ByDay), Copy(rule.ByMonthDay), Copy(rule.ByYearDay), Copy(rule.ByWeekNo), Copy(rule.ByMonth), Copy(rule.BySetpos),
				rule.WeekStart, Copy(rule.ExceptionRecurrenceIds), Copy(rule.OverriddenRecurrenceIds), DateTime.MinValue)
		{
		}

		/// <summary>
		/// A null array stays null rather than becoming an empty one, so a by-list that was never
		/// set still reads as absent after a copy. Array.Clone makes a new array of the same length
		/// holding the same elements (a shallow copy). For example, the array {1, 15} comes back as
		/// another array {1, 15}, and setting one of its items leaves the source unchanged.
		/// </summary>
		private static T[] Copy<T>(T[] array)
		{
			return array == null ? null : (T[])array.Clone();
		}

		public DateTime RecurrenceStart
		{
			get { return recurrenceStart; }
			set { recurrenceStart = value; }
		}

		public TimeSpan RecurrenceDuration
		{
			get { return recurrenceDuration; }
			set { recurrenceDuration = value; }
		}

		/// <summary>
		/// Like every array property below, the setter keeps the array reference it is given
		/// without copying it. Only the copying constructors make the rule independent of its
		/// source.
		/// </summary>
		public WeekDayNum[] ByDay
		{
			get { return byDay; }
			set { byDay = value; }
		}

		public Int32[] ByHour
		{
			get { return byHour; }
			set { byHour = value; }
		}

		public Int32[] ByMinute
		{
			get { return byMinute; }
			set { byMinute = value; }
		}

		public Int32[] ByMonth
		{
			get { return byMonth; }
			set { byMonth = value; }
		}

		public Int32[] ByMonthDay
		{
			get { return byMonthDay; }
			set { byMonthDay = value; }
		}

		public Int32[] BySecond
		{
			get { return bySecond; }
			set { bySecond = value; }
		}

		public Int32[] BySetpos
		{
			get { return bySetpos; }
			set { bySetpos = value; }
		}

		public Int32[] ByWeekNo
		{
			get { return byWeekNo; }
			set { byWeekNo = value; }
		}

		public Int32[] ByYearDay
		{
			get { return byYearDay; }
			set { byYearDay = value; }
		}

		/// <summary>
		/// Like OverriddenRecurrenceIds below, this is copied by the reading constructors but kept
		/// by reference here. Adding an id means assigning a new array, because resizing in place
		/// is not possible.
		/// </summary>
		public DateTime[] ExceptionRecurrenceIds
		{
			get { return exceptionRecurrenceIds; }
			set { exceptionRecurrenceIds = value; }
		}

		public DateTime[] OverriddenRecurrenceIds
		{
			get { return overriddenRecurrenceIds; }
			set { overriddenRecurrenceIds = value; }
		}

		/// <summary>
		/// Stays DateTime.MinValue for a rule built from an IRecurrenceRule until something assigns
		/// it. A rule copied from a stored rule keeps the stored value.
		/// </summary>
		public DateTime NextRemindedOccurrence
		{
			get { return nextRemindedOccurrence; }
			set { nextRemindedOccurrence = value; }
		}

		/// <summary>
		/// Count and Until are stored side by side and neither setter checks the other, so both can
		/// be set at once.
		/// </summary>
		public Int32 Count
		{
			get { return count; }
			set { count = value; }
		}

		public RecurrenceFrequency Frequency
		{
			get { return frequency; }
			set { frequency = value; }
		}

		public Int32 Interval
		{
			get { return interval; }
			set { interval = value; }
		}

		public DateTime Until
		{
			get { return until; }
			set { until = value; }
		}

		public DayOfWeek WeekStart
		{
			get { return weekStart; }
			set { weekStart = value; }
		}
	}
}
