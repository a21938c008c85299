/*
 * Holds the values of a recurrence rule in plain fields so a rule can be kept or passed on as an
 * object the runtime can serialize, while still satisfying IRecurrenceRule. Each value sits in a
 * protected field behind a get/set property, and every array property returns a new empty array
 * when its field is null, so readers never get null. One constructor copies the values out of
 * another IRecurrenceRule; the other takes them as separate arguments. Subscribing to
 * BoundariesChanged has no effect on an instance of this class.
 */
namespace MailClient.Schedule.Recurrence
{
    using System;
    using System.Collections.Generic;


    /// <summary>
    /// Serialization writes every field, including the arrays the fields point to, so the element
    /// types of those arrays must be serializable as well.
    /// </summary>
    [Serializable]
    public class RecurrenceRuleComposerSerializable : IRecurrenceRule
    {
        #region properties
        protected DateTime recurrenceStart;

        protected TimeSpan recurrenceDuration;

        protected RecurrenceFrequency frequency;

        protected DateTime until;

        protected int count;

        protected int[] bySecond;

        protected int[] byMinute;

        protected int[] byHour;

        /// <summary>
        /// Unlike the other By arrays, the day list holds WeekDayNum values rather than plain
        /// integers.
        /// </summary>
        protected WeekDayNum[] byDay;

        protected int[] byMonthDay;
 
        protected int[] byYearDay;

        protected int[] byWeekNo;

        protected int[] byMonth;

        protected int[] bySetpos;

        /// <summary>
        /// Exception and overridden recurrence ids are kept in separate arrays; the copy
        /// constructor fills the first from the source rule but always starts the second empty.
        /// </summary>
        protected DateTime[] exceptionRecurrenceIds;

        protected DateTime[] overriddenRecurrenceIds;
        #endregion

        #region interface implementations

        /// <summary>
        /// The accessors keep no handler, so nothing added here is ever called and removing a
        /// handler does nothing.
        /// </summary>
        event EventHandler<ItemBoundaryArgs> IRecurrenceRule.BoundariesChanged
        {
            add { }
            remove { }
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

        public RecurrenceFrequency Frequency
        {
            get { return frequency; }
            set { frequency = value; }
        }

        public DateTime Until
        {
            get { return until; }
            set { until = value; }
        }

        public int Count
        {
            get { return count; }
            set { count = value; }
        }

        protected int interval = 1;
        public int Interval
        {
            get { return interval; }
            set { interval = value; }
        }

        public int[] BySecond
        {
            // A null field is read back as a new zero-length array on each call. A non-null field
            // is returned itself, so a caller that changes its elements changes the rule's data.
            get { return bySecond == null ? new int[] { } : bySecond; }
            set { bySecond = value; }
        }

        public int[] ByMinute
        {
            get { return byMinute == null ? new int[] { } : byMinute; }
            set { byMinute = value; }
        }

        public int[] ByHour
        {
            get { return byHour == null ? new int[] { } : byHour; }
            set { byHour = value; }
        }

        public WeekDayNum[] ByDay
        {
            get { return byDay == null ? new WeekDayNum[] { } : byDay; }
            set { byDay = value; }
        }

        public int[] ByMonthDay
        {
            get { return byMonthDay == null ? new int[] { } : byMonthDay; }
            set { byMonthDay = value; }
        }

        public int[] ByYearDay
        {
            get { return byYearDay == null ? new int[] { } : byYearDay; }
            set { byYearDay = value; }
        }

        public int[] ByWeekNo
        {
            get { return byWeekNo == null ? new int[] { } : byWeekNo; }
            set { byWeekNo = value; }
        }

        public int[] ByMonth
        {
            get { return byMonth == null ? new int[] { } : byMonth; }
            set { byMonth = value; }
        }

        public int[] BySetpos
        {
            get { return bySetpos == null ? new int[] { } : bySetpos; }
            set { bySetpos = value; }
        }

        public DateTime[] ExceptionRecurrenceIds
        {
            get { return exceptionRecurrenceIds == null ? new DateTime[] { } : exceptionRecurrenceIds; }
            set { exceptionRecurrenceIds = value; }
        }

        public DateTime[] OverriddenRecurrenceIds
        {
            get { return overriddenRecurrenceIds == null ? new DateTime[] { } : overriddenRecurrenceIds; }
            set { overriddenRecurrenceIds = value; }
        }

        protected System.DayOfWeek weekStart = DayOfWeek.Monday;
        public System.DayOfWeek WeekStart
        {
            get { return weekStart; }
            set { weekStart = value; }
        }
        #endregion

        /// <summary>
        /// Reads each value through the source rule's public properties, so a null array in the
        /// source arrives here as whatever that source's getter returns.
        /// </summary>
        public RecurrenceRuleComposerSerializable(IRecurrenceRule rule)
        {
            this.recurrenceStart = rule.RecurrenceStart;
            this.recurrenceDuration = rule.RecurrenceDuration;
            this.frequency = rule.Frequency;
            this.until = rule.Until;
            this.count = rule.Count;
            this.interval = rule.Interval;
            // Only the references the source's getters hand out are stored; the arrays themselves
            // are not duplicated by this code.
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
            // Overridden ids are never taken from the source rule; the copy always starts with
            // none.
            this.overriddenRecurrenceIds = new DateTime[0];
        }

        /// <summary>
        /// RecurrenceStart and RecurrenceDuration are not among the arguments and stay at
        /// default(DateTime) and TimeSpan.Zero until set through their properties.
        /// </summary>
        public RecurrenceRuleComposerSerializable(MailClient.Schedule.Recurrence.RecurrenceFrequency freq, DateTime until, int count, int interval, int[] bySecond, int[] byMinute, int[] byHour, WeekDayNum[] byDay, int[] byMonthDay, int[] byYearDay, int[] byWeekNo, int[] byMonth, int[] bySetpos, DateTime[] exceptionRecurrenceIds, DateTime[] overriddenRecurrenceIds, DayOfWeek weekStart)
        {
            this.frequency = freq;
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
            // Arguments are stored as given, including nulls, which the array properties later
            // read back as empty arrays.
            this.overriddenRecurrenceIds = overriddenRecurrenceIds;
        }

        #region methods

        public List<DateTime> GenerateOccurrencesInternal(int maxElements)
        {
            return null;
        }


        public List<DateTime> GenerateOccurrences(TimeInterval[] boundaries, int maxElements)
        {
            return null;
        }


        public List<DateTime> GenerateOccurrences(TimeInterval[] boundaries, DateTime[] exceptions, int maxElements, bool includeStartOverlapping)
        {
            return null;
        }


        public void CalculateRuleBoundaries()
        {
        }
        #endregion
    }
}
