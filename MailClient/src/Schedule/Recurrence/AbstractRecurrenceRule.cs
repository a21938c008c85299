using System;
using System.Collections.Generic;

namespace MailClient.Schedule.Recurrence
{
    /// <summary>
    /// The RFC 5545 recurrence engine. Derived classes keep the rule fields (in memory or in
    /// storage); this class expands them into occurrences.
    /// Occurrences are recurrence ids: wall times in the zone of RecurrenceStart. Boundaries are
    /// in local time, so each occurrence is converted through the item's start time zone before
    /// it is compared with them.
    /// </summary>
    [Serializable]
    public abstract class AbstractRecurrenceRule : IRecurrenceRule
    {
        /// <summary>
        /// A rule that yields nothing for this long after its last occurrence is taken as
        /// finished (one Gregorian cycle).
        /// </summary>
        private static readonly TimeSpan maxEmptySpan = TimeSpan.FromDays(146097);

        #region Rule fields

        public abstract DateTime RecurrenceStart { get; set; }
        public abstract TimeSpan RecurrenceDuration { get; set; }

        public abstract WeekDayNum[] ByDay { get; set; }
        public abstract int[] ByHour { get; set; }
        public abstract int[] ByMinute { get; set; }
        public abstract int[] ByMonth { get; set; }
        public abstract int[] ByMonthDay { get; set; }
        public abstract int[] BySecond { get; set; }
        public abstract int[] BySetpos { get; set; }
        public abstract int[] ByWeekNo { get; set; }
        public abstract int[] ByYearDay { get; set; }

        public abstract DateTime[] ExceptionRecurrenceIds { get; set; }
        public abstract DateTime[] OverriddenRecurrenceIds { get; set; }

        public abstract int Count { get; set; }
        public abstract RecurrenceFrequency Frequency { get; set; }
        public abstract int Interval { get; set; }
        public abstract DateTime Until { get; set; }
        public abstract DayOfWeek WeekStart { get; set; }

        /// <summary>
        /// The item the rule belongs to; its start time zone places the occurrences in local
        /// time. May be null, then occurrences are compared with the boundaries as they are.
        /// </summary>
        protected abstract IRecurringItem recurringItem { get; }

        #endregion

        #region Events

        [field: NonSerialized]
        public event EventHandler<ItemBoundaryArgs> BoundariesChanged;

        protected virtual void OnBoundariesChanged(ItemBoundaryArgs e)
        {
            EventHandler<ItemBoundaryArgs> handler = BoundariesChanged;
            if (handler != null)
                handler(this, e);
        }

        #endregion

        #region IRecurrenceRule methods

        /// <summary>
        /// Works out where the series starts (its first occurrence) and ends (the end of its last
        /// occurrence, DateTime.MaxValue when neither COUNT nor UNTIL ends it) and raises
        /// BoundariesChanged with them. Both are wall times in the start zone. A rule without
        /// recurrence has no boundaries: the item keeps its own start and end.
        /// </summary>
        public virtual void CalculateRuleBoundaries()
        {
            if (Frequency == RecurrenceFrequency.NoRecurrence)
                return;

            bool unbounded = Count == 0 && Until == DateTime.MinValue;
            List<DateTime> occurrences = Expand(new TimeInterval[0], null, int.MaxValue, false, unbounded);
            DateTime start = RecurrenceStart;
            DateTime end = AddSafe(RecurrenceStart, RecurrenceDuration);

            if (occurrences.Count > 0)
            {
                start = occurrences[0];
                end = unbounded ? DateTime.MaxValue : AddSafe(occurrences[occurrences.Count - 1], RecurrenceDuration);
            }

            OnBoundariesChanged(new ItemBoundaryArgs(start, end));
        }

        public List<DateTime> GenerateOccurrences(TimeInterval[] boundariesLocal, int maxElements)
        {
            return GenerateOccurrences(boundariesLocal, null, maxElements, false);
        }

        /// <summary>
        /// Lists the occurrences, in order, that fall in any of the boundaries, leaving out the
        /// exception ids of the rule and the given exceptions (the callers pass the overridden ids,
        /// whose items are stored on their own). An occurrence falls in a boundary when it starts
        /// in it, or, with includeStartOverlapping, when it is still running at its start.
        /// COUNT counts the occurrences before any are left out, as RFC 5545 says.
        /// </summary>
        public List<DateTime> GenerateOccurrences(TimeInterval[] boundariesLocal, DateTime[] exceptions, int maxElements, bool includeStartOverlapping)
        {
            return Expand(boundariesLocal, exceptions, maxElements, includeStartOverlapping, false);
        }

        #endregion

        #region Expansion

        private List<DateTime> Expand(TimeInterval[] boundaries, DateTime[] exceptions, int maxElements, bool includeStartOverlapping, bool firstOnly)
        {
            List<DateTime> result = new List<DateTime>();

            if (maxElements <= 0)
                return result;

            if (boundaries == null || boundaries.Length == 0)
                boundaries = new TimeInterval[] { new TimeInterval(DateTime.MinValue, DateTime.MaxValue) };

            HashSet<DateTime> excluded = new HashSet<DateTime>(ExceptionRecurrenceIds ?? new DateTime[0]);
            if (exceptions != null)
                excluded.UnionWith(exceptions);

            DateTime windowStart = DateTime.MaxValue;
            DateTime windowEnd = DateTime.MinValue;
            foreach (TimeInterval interval in boundaries)
            {
                if (interval.Start < windowStart)
                    windowStart = interval.Start;
                if (interval.End > windowEnd)
                    windowEnd = interval.End;
            }

            // A zone change shifts local times by hours at most, so two days of margin are enough
            // to stop the walk or to skip to the window.
            DateTime stopAfter = windowEnd < DateTime.MaxValue.AddDays(-2) ? windowEnd.AddDays(2) : DateTime.MaxValue;

            foreach (DateTime occurrence in EnumerateRule(Count == 0 ? SkipTarget(windowStart) : DateTime.MinValue))
            {
                if (occurrence > stopAfter)
                    break;

                if (excluded.Contains(occurrence))
                    continue;

                if (InBoundaries(occurrence, boundaries, includeStartOverlapping))
                {
                    result.Add(occurrence);

                    if (result.Count >= maxElements || firstOnly)
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// The time from which an unbounded rule can start its walk and still reach every
        /// occurrence that runs into windowStart.
        /// </summary>
        private DateTime SkipTarget(DateTime windowStart)
        {
            if (windowStart == DateTime.MinValue)
                return DateTime.MinValue;

            try
            {
                return windowStart - RecurrenceDuration - TimeSpan.FromDays(2);
            }
            catch (ArgumentOutOfRangeException)
            {
                return DateTime.MinValue;
            }
        }

        private bool InBoundaries(DateTime occurrence, TimeInterval[] boundaries, bool includeStartOverlapping)
        {
            DateTime startLocal = ToLocal(occurrence);
            DateTime endLocal = includeStartOverlapping ? ToLocal(AddSafe(occurrence, RecurrenceDuration)) : startLocal;

            foreach (TimeInterval interval in boundaries)
            {
                if (startLocal >= interval.End)
                    continue;

                if (startLocal >= interval.Start || (includeStartOverlapping && endLocal > interval.Start))
                    return true;
            }

            return false;
        }

        private DateTime ToLocal(DateTime time)
        {
            IRecurringItem item = recurringItem;

            if (item == null || item.StartTimeZone == null)
                return time;

            return item.StartTimeZone.ConvertTimeToLocalTimeZone(time);
        }

        private static DateTime AddSafe(DateTime time, TimeSpan span)
        {
            return (DateTime.MaxValue - time) > span ? time + span : DateTime.MaxValue;
        }

        /// <summary>
        /// Yields the occurrences of the rule in order, from RecurrenceStart on, ending with COUNT
        /// or UNTIL. Without COUNT the walk may start at the period holding skipTo.
        /// </summary>
        private IEnumerable<DateTime> EnumerateRule(DateTime skipTo)
        {
            DateTime dtStart = RecurrenceStart;
            RecurrenceFrequency frequency = Frequency;
            int count = Count;
            DateTime until = Until;
            int interval = Interval < 1 ? 1 : Interval;

            if (until != DateTime.MinValue && until.Kind == DateTimeKind.Utc && recurringItem != null && recurringItem.StartTimeZone != null)
                until = recurringItem.StartTimeZone.ConvertTimeFromUtc(until);

            if (frequency == RecurrenceFrequency.NoRecurrence)
            {
                yield return dtStart;
                yield break;
            }

            DateTime basePeriod;
            long period = 0;
            DateTime lastFound;

            try
            {
                basePeriod = PeriodBase(dtStart, frequency);

                if (skipTo > dtStart)
                    period = Math.Max(0, UnitsBetween(basePeriod, skipTo, frequency) / interval - 1);

                lastFound = PeriodStart(basePeriod, period * interval, frequency);
            }
            catch (ArgumentOutOfRangeException)
            {
                yield break;
            }

            int produced = 0;

            while (true)
            {
                DateTime periodStart;
                try
                {
                    periodStart = PeriodStart(basePeriod, period * interval, frequency);
                }
                catch (ArgumentOutOfRangeException)
                {
                    yield break;
                }

                if (periodStart - lastFound > maxEmptySpan)
                    yield break;

                foreach (DateTime candidate in PeriodSet(periodStart, dtStart, frequency))
                {
                    if (candidate < dtStart)
                        continue;

                    if (until != DateTime.MinValue && candidate > until)
                        yield break;

                    lastFound = candidate;
                    yield return DateTime.SpecifyKind(candidate, dtStart.Kind);

                    if (count > 0 && ++produced >= count)
                        yield break;
                }

                period++;
            }
        }

        private DateTime PeriodBase(DateTime dtStart, RecurrenceFrequency frequency)
        {
            switch (frequency)
            {
                case RecurrenceFrequency.Yearly:
                    return new DateTime(dtStart.Year, 1, 1);
                case RecurrenceFrequency.Monthly:
                    return new DateTime(dtStart.Year, dtStart.Month, 1);
                case RecurrenceFrequency.Weekly:
                    return dtStart.Date.AddDays(-(((int)dtStart.DayOfWeek - (int)WeekStart + 7) % 7));
                case RecurrenceFrequency.Daily:
                    return dtStart.Date;
                case RecurrenceFrequency.Hourly:
                    return dtStart.Date.AddHours(dtStart.Hour);
                case RecurrenceFrequency.Minutely:
                    return dtStart.Date.AddHours(dtStart.Hour).AddMinutes(dtStart.Minute);
                default:
                    return dtStart.Date.AddHours(dtStart.Hour).AddMinutes(dtStart.Minute).AddSeconds(dtStart.Second);
            }
        }

        private static DateTime PeriodStart(DateTime basePeriod, long units, RecurrenceFrequency frequency)
        {
            switch (frequency)
            {
                case RecurrenceFrequency.Yearly:
                    return basePeriod.AddYears((int)Math.Min(units, 10000));
                case RecurrenceFrequency.Monthly:
                    return basePeriod.AddMonths((int)Math.Min(units, 120000));
                case RecurrenceFrequency.Weekly:
                    return basePeriod.AddDays(7.0 * units);
                case RecurrenceFrequency.Daily:
                    return basePeriod.AddDays(units);
                case RecurrenceFrequency.Hourly:
                    return basePeriod.AddHours(units);
                case RecurrenceFrequency.Minutely:
                    return basePeriod.AddMinutes(units);
                default:
                    return basePeriod.AddSeconds(units);
            }
        }

        private static long UnitsBetween(DateTime from, DateTime to, RecurrenceFrequency frequency)
        {
            switch (frequency)
            {
                case RecurrenceFrequency.Yearly:
                    return to.Year - from.Year;
                case RecurrenceFrequency.Monthly:
                    return (to.Year - from.Year) * 12L + to.Month - from.Month;
                case RecurrenceFrequency.Weekly:
                    return (long)((to - from).TotalDays / 7);
                case RecurrenceFrequency.Daily:
                    return (long)(to - from).TotalDays;
                case RecurrenceFrequency.Hourly:
                    return (long)(to - from).TotalHours;
                case RecurrenceFrequency.Minutely:
                    return (long)(to - from).TotalMinutes;
                default:
                    return (long)(to - from).TotalSeconds;
            }
        }

        /// <summary>
        /// The occurrences of one period, in order: the days the BY rules keep, each at every time
        /// the BYHOUR, BYMINUTE and BYSECOND rules give, then BYSETPOS picked from that set.
        /// </summary>
        private List<DateTime> PeriodSet(DateTime periodStart, DateTime dtStart, RecurrenceFrequency frequency)
        {
            DateTime firstDay = periodStart.Date;
            int dayCount;

            switch (frequency)
            {
                case RecurrenceFrequency.Yearly:
                    dayCount = DateTime.IsLeapYear(firstDay.Year) ? 366 : 365;
                    break;
                case RecurrenceFrequency.Monthly:
                    dayCount = DateTime.DaysInMonth(firstDay.Year, firstDay.Month);
                    break;
                case RecurrenceFrequency.Weekly:
                    dayCount = 7;
                    break;
                default:
                    dayCount = 1;
                    break;
            }

            int[] hours = TimeParts(ByHour, frequency >= RecurrenceFrequency.Daily, dtStart.Hour, periodStart.Hour, 24);
            int[] minutes = TimeParts(ByMinute, frequency >= RecurrenceFrequency.Hourly, dtStart.Minute, periodStart.Minute, 60);
            int[] seconds = TimeParts(BySecond, frequency >= RecurrenceFrequency.Minutely, dtStart.Second, periodStart.Second, 60);

            List<DateTime> set = new List<DateTime>();

            for (int i = 0; i < dayCount; i++)
            {
                DateTime day;
                try
                {
                    day = firstDay.AddDays(i);
                }
                catch (ArgumentOutOfRangeException)
                {
                    break;
                }

                if (!DayMatches(day, dtStart, frequency))
                    continue;

                foreach (int hour in hours)
                    foreach (int minute in minutes)
                        foreach (int second in seconds)
                            set.Add(day.AddHours(hour).AddMinutes(minute).AddSeconds(second));
            }

            set.Sort();

            int[] bySetpos = BySetpos;
            if (bySetpos == null || bySetpos.Length == 0 || set.Count == 0)
                return set;

            SortedSet<DateTime> picked = new SortedSet<DateTime>();
            foreach (int position in bySetpos)
            {
                int index = position > 0 ? position - 1 : set.Count + position;
                if (position != 0 && index >= 0 && index < set.Count)
                    picked.Add(set[index]);
            }

            return new List<DateTime>(picked);
        }

        /// <summary>
        /// For a frequency coarser than the part, the BY list (or the start's value) expands it;
        /// otherwise the period's own value is kept if the BY list allows it.
        /// </summary>
        private static int[] TimeParts(int[] byList, bool expands, int startValue, int periodValue, int range)
        {
            bool hasList = byList != null && byList.Length > 0;

            if (expands)
            {
                if (!hasList)
                    return new int[] { startValue };

                List<int> values = new List<int>();
                foreach (int value in byList)
                    if (value >= 0 && value < range && !values.Contains(value))
                        values.Add(value);
                values.Sort();
                return values.ToArray();
            }

            if (hasList && Array.IndexOf(byList, periodValue) < 0)
                return new int[0];

            return new int[] { periodValue };
        }

        /// <summary>
        /// Whether a day of the period is kept by BYMONTH, BYWEEKNO, BYYEARDAY, BYMONTHDAY and
        /// BYDAY; without any day rule the start's day (of the year, month or week) is taken.
        /// </summary>
        private bool DayMatches(DateTime day, DateTime dtStart, RecurrenceFrequency frequency)
        {
            int[] byMonth = ByMonth;
            int[] byWeekNo = ByWeekNo;
            int[] byYearDay = ByYearDay;
            int[] byMonthDay = ByMonthDay;
            WeekDayNum[] byDay = ByDay;

            bool hasMonth = byMonth != null && byMonth.Length > 0;
            bool hasWeekNo = byWeekNo != null && byWeekNo.Length > 0;
            bool hasYearDay = byYearDay != null && byYearDay.Length > 0;
            bool hasMonthDay = byMonthDay != null && byMonthDay.Length > 0;
            bool hasDay = byDay != null && byDay.Length > 0;

            if (hasMonth && Array.IndexOf(byMonth, day.Month) < 0)
                return false;

            if (hasWeekNo && !WeekNoMatches(day, byWeekNo))
                return false;

            if (hasYearDay)
            {
                int daysInYear = DateTime.IsLeapYear(day.Year) ? 366 : 365;
                if (Array.IndexOf(byYearDay, day.DayOfYear) < 0 && Array.IndexOf(byYearDay, day.DayOfYear - daysInYear - 1) < 0)
                    return false;
            }

            if (hasMonthDay)
            {
                int daysInMonth = DateTime.DaysInMonth(day.Year, day.Month);
                if (Array.IndexOf(byMonthDay, day.Day) < 0 && Array.IndexOf(byMonthDay, day.Day - daysInMonth - 1) < 0)
                    return false;
            }

            if (hasDay && !WeekDayMatches(day, byDay, frequency, hasMonth))
                return false;

            if (!hasWeekNo && !hasYearDay && !hasMonthDay && !hasDay)
            {
                switch (frequency)
                {
                    case RecurrenceFrequency.Yearly:
                        return (hasMonth || day.Month == dtStart.Month) && day.Day == dtStart.Day;
                    case RecurrenceFrequency.Monthly:
                        return day.Day == dtStart.Day;
                    case RecurrenceFrequency.Weekly:
                        return day.DayOfWeek == dtStart.DayOfWeek;
                }
            }

            return true;
        }

        /// <summary>
        /// A numbered weekday ("2MO", "-1FR") counts within the month for MONTHLY rules and for
        /// YEARLY rules with BYMONTH, else within the year; other frequencies ignore the number.
        /// </summary>
        private static bool WeekDayMatches(DateTime day, WeekDayNum[] byDay, RecurrenceFrequency frequency, bool hasMonth)
        {
            foreach (WeekDayNum weekDay in byDay)
            {
                if (weekDay.Day != day.DayOfWeek)
                    continue;

                if (weekDay.OrderWeek == 0 ||
                    (frequency != RecurrenceFrequency.Monthly && frequency != RecurrenceFrequency.Yearly))
                    return true;

                DateTime first, last;
                if (frequency == RecurrenceFrequency.Monthly || hasMonth)
                {
                    first = new DateTime(day.Year, day.Month, 1);
                    last = first.AddMonths(1).AddDays(-1);
                }
                else
                {
                    first = new DateTime(day.Year, 1, 1);
                    last = new DateTime(day.Year, 12, 31);
                }

                int fromStart = (day - first).Days / 7 + 1;
                int fromEnd = -((last - day).Days / 7 + 1);

                if (weekDay.OrderWeek == fromStart || weekDay.OrderWeek == fromEnd)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Week numbers as RFC 5545 counts them: weeks begin on WKST and week 1 is the first with
        /// at least four days of the year.
        /// </summary>
        private bool WeekNoMatches(DateTime day, int[] byWeekNo)
        {
            int year = day.Year;
            DateTime week1 = FirstWeekStart(year);

            if (day < week1)
                week1 = FirstWeekStart(--year);
            else if (day >= FirstWeekStart(year + 1))
                week1 = FirstWeekStart(++year);

            int weekNo = (day - week1).Days / 7 + 1;
            int weeksInYear = (FirstWeekStart(year + 1) - week1).Days / 7;

            return Array.IndexOf(byWeekNo, weekNo) >= 0 || Array.IndexOf(byWeekNo, weekNo - weeksInYear - 1) >= 0;
        }

        private DateTime FirstWeekStart(int year)
        {
            DateTime january1 = new DateTime(year, 1, 1);
            int offset = ((int)january1.DayOfWeek - (int)WeekStart + 7) % 7;

            return offset <= 3 ? january1.AddDays(-offset) : january1.AddDays(7 - offset);
        }

        #endregion
    }
}
