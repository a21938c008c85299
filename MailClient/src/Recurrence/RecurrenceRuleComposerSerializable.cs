/*
 * Holds every part of a recurrence rule in plain fields so that an instance can be serialized, and
 * exposes them through the IRecurrenceRule properties. A rule is built either by copying the
 * properties of another IRecurrenceRule or from parts passed one by one; after that, callers read
 * and change it through the properties, which check nothing. The qualifier arrays and recurrence
 * id lists are stored as given, null included, but every getter turns a null field into an empty
 * array.
 */
using System;
using System.Collections.Generic;

namespace MailClient.Recurrence
{
    [Serializable]
	public class RecurrenceRuleComposerSerializable : IRecurrenceRule
	{
        protected DateTime recurrenceStart;
        protected TimeSpan recurrenceDuration;

        protected RecurrenceFrequency frequency;
        protected DateTime until;
        protected int count;
        protected int interval = 1;
        protected int[] bySecond = null;
        protected int[] byMinute = null;
        protected int[] byHour = null;
        protected WeekDayNum[] byDay = null;
        protected int[] byMonthDay = null;
        protected int[] byYearDay = null;
        protected int[] byWeekNo = null;
        protected int[] byMonth = null;
        protected int[] bySetpos = null;
        protected DateTime[] exceptionRecurrenceIds = null;
        /// <summary>
        /// Overridden recurrence ids are not part of IRecurrenceRule, so they are reachable only
        /// through this class's own OverriddenRecurrenceIds property.
        /// </summary>
        protected DateTime[] overriddenRecurrenceIds;

	    protected DayOfWeek weekStart = DayOfWeek.Monday;

 
	    /// <summary>
	    /// As a field-like event, its delegate is serialized with the object, so any handler
	    /// subscribed when the rule is serialized must belong to a serializable target.
	    /// </summary>
	    public event EventHandler<ItemBoundaryArgs> BoundariesChanged;

		public DateTime RecurrenceStart
		{
			get { return this.recurrenceStart; }
			set { this.recurrenceStart = value; }
		}

		public TimeSpan RecurrenceDuration
		{
			get { return this.recurrenceDuration; }
			set { this.recurrenceDuration = value; }
		}

		public RecurrenceFrequency Frequency
		{
			get { return this.frequency; }
			set { this.frequency = value; }
		}

		public DateTime Until
		{
			get { return this.until; }
			set { this.until = value; }
		}

		public int Count
		{
			get { return this.count; }
			set { this.count = value; }
		}

		public int Interval
		{
			get { return this.interval; }
			set { this.interval = value; }
		}

		/// <summary>
		/// A null field reads as a new zero-length array, so callers can loop without a null check.
		/// The empty array is created on each read, so writing into it does not change the rule.
		/// Every array property below follows the same pattern.
		/// </summary>
		public int[] BySecond
		{
			get { return bySecond ?? new int[0]; }
			set { this.bySecond = value; }
		}
		
		public int[] ByMinute
		{
			get { return byMinute ?? new int[0]; }
			set { this.byMinute = value; }
		}

		public int[] ByHour
		{
			get { return byHour ?? new int[0]; }
			set { this.byHour = value; }
		}

		public WeekDayNum[] ByDay
		{
			get { return byDay ?? new WeekDayNum[0]; }
			set { this.byDay = value; }
		}

		public int[] ByMonthDay
		{
			get { return byMonthDay ?? new int[0]; }
			set { this.byMonthDay = value; }
		}

		public int[] ByYearDay
		{
			get { return byYearDay ?? new int[0]; }
			set { this.byYearDay = value; }
		}

		public int[] ByWeekNo
		{
			get { return byWeekNo ?? new int[0]; }
			set { this.byWeekNo = value; }
		}

		public int[] ByMonth
		{
			get { return byMonth ?? new int[0]; }
			set { this.byMonth = value; }
		}

		public int[] BySetpos
		{
			get { return bySetpos ?? new int[0]; }
			set { this.bySetpos = value; }
		}

		public DateTime[] ExceptionRecurrenceIds
		{
			get { return exceptionRecurrenceIds ?? new DateTime[0]; }
			set { this.exceptionRecurrenceIds = value; }
		}

		public DateTime[] OverriddenRecurrenceIds
		{
			get { return overriddenRecurrenceIds ?? new DateTime[0]; }
			set { this.overriddenRecurrenceIds = value; }
		}

		public DayOfWeek WeekStart
		{
			get { return this.weekStart; }
			set { this.weekStart = value; }
		}

		/// <summary>
		/// Copies each interface property of the source rule. The source's getters decide what
		/// arrives here, so a null qualifier on a rule of this class arrives as an empty array
		/// rather than null.
		/// </summary>
		public RecurrenceRuleComposerSerializable(IRecurrenceRule rule)
		{
			this.recurrenceStart = rule.RecurrenceStart;
			this.recurrenceDuration = rule.RecurrenceDuration;
			this.frequency = rule.Frequency;
			this.until = rule.Until;
			this.count = rule.Count;
			this.interval = rule.Interval;
			this.bySecond = rule.BySecond;
			this.byMinute = rule.ByMinute;
			this.byHour = rule.ByHour;
			this.byDay = rule.ByDay;
			this.byMonthDay = rule.ByMonthDay;
			this.byYearDay = rule.ByYearDay;
			this.byWeekNo = rule.ByWeekNo;
			this.byMonth = rule.ByMonth;
			this.bySetpos = rule.BySetpos;
			this.weekStart = rule.WeekStart;
			this.exceptionRecurrenceIds = rule.ExceptionRecurrenceIds;
			// The interface has no overridden ids to copy, so the copy starts with none.
			this.overriddenRecurrenceIds = new DateTime[0];
		}

		/// <summary>
		/// Builds a rule from separate parts; null arrays are accepted and later read back as
		/// empty. Start and duration are not parameters, so they keep DateTime.MinValue and
		/// TimeSpan.Zero until they are set through RecurrenceStart and RecurrenceDuration.
		/// </summary>
		public RecurrenceRuleComposerSerializable(RecurrenceFrequency freq,
            DateTime until,
			int count,
			int interval,
			int[] bySecond,
			int[] byMinute,
			int[] byHour,
			WeekDayNum[] byDay,
			int[] byMonthDay,
			int[] byYearDay,
			int[] byWeekNo,
			int[] byMonth,
			int[] bySetpos,
			DateTime[] exceptionRecurrenceIds,
			DateTime[] overriddenRecurrenceIds,
			DayOfWeek weekStart
			)
		{
			this.frequency = freq;
			this.until = until;
			this.count = count;
			// Stored as given; zero or negative values are not rejected here.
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
		}

        public List<DateTime> GenerateOccurrencesInternal(Int32 maxElements)
        {
            return null;
        }

		/// <summary>
		/// Get the occurences as DateTime values
		/// </summary>
		public List<DateTime> GenerateOccurrences(TimeInterval[] boundaries, Int32 maxElements)
		{
			return null;
		}
        
        /// <summary>
		/// Get the occurences as DateTime values
		/// </summary>
		public List<DateTime> GenerateOccurrences(TimeInterval[] boundaries, DateTime[] exceptions, Int32 maxElements, bool includeStartOverlapping)
		{
			return null;
		}
	}
}
