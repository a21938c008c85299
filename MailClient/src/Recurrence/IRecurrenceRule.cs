using System;
using System.Collections.Generic;

namespace MailClient.Recurrence
{
    /// <summary>
    /// Represents a recurrence rule (e.g. every 8 weeks, but only on Thursday).
    /// </summary>
    public interface IRecurrenceRule
    {
        /// <summary>
        /// Callers of RecurrenceRuleComposerSerializable get empty arrays, never null, from the By
        /// qualifiers and ExceptionRecurrenceIds. Other implementations make no such promise here,
        /// so code holding only this interface should allow for null. Overridden recurrence ids are
        /// not part of this contract, so copying a rule through it drops them.
        /// </summary>
        event EventHandler<ItemBoundaryArgs> BoundariesChanged;

        /// <summary>
        /// Gets or sets the common start of the recurrences. That is, the first event in the range begins at this time.
        /// </summary>
        DateTime RecurrenceStart { get; set; }

        /// <summary>
        /// Gets or sets the duration of occurrences.
        /// </summary>
        TimeSpan RecurrenceDuration { get; set; }

        /// <summary>
        /// Gets or sets the frequency of this recurrence rule.
        /// </summary>
        RecurrenceFrequency Frequency { get; set; }

        /// <summary>
        /// Limiting date to apply repetition end criterion.
        /// </summary>
        DateTime Until { get; set; }

        /// <summary>
        /// Limiting number to apply the repetition end criterion.
        /// </summary>
        Int32 Count { get; set; }

        /// <summary>
        /// Gets or sets the recurrence interval.
        /// </summary>
        Int32 Interval { get; set; }

        /// <summary>
        /// Gets or sets the second qualifier of this recurrence rule.
        /// </summary>
        Int32[] BySecond { get; set; }

        /// <summary>
        /// Gets or sets the minute qualifier of this recurrence rule.
        /// </summary>
        Int32[] ByMinute { get; set; }

        /// <summary>
        /// Gets or sets the hour qualifier of this recurrence rule.
        /// </summary>
        Int32[] ByHour { get; set; }

        /// <summary>
        /// Gets or sets the day qualifier of this recurrence rule.
        /// </summary>
        WeekDayNum[] ByDay { get; set; }

        /// <summary>
        /// Gets or sets the month day qualifier of this recurrence rule.
        /// </summary>
        Int32[] ByMonthDay { get; set; }

        /// <summary>
        /// Gets or sets the year day qualifier of this recurrence rule.
        /// </summary>
        Int32[] ByYearDay { get; set; }

        /// <summary>
        /// Gets or sets the week number qualifier of this recurrence rule.
        /// </summary>
        Int32[] ByWeekNo { get; set; }

        /// <summary>
        /// Gets or sets the month qualifier of this recurrence rule.
        /// </summary>
        Int32[] ByMonth { get; set; }

        /// <summary>
        /// Gets or sets the qualifier of this recurrence rule for filtering the group. It usually is combined with standard qualifiers. E.g. BySetpos = 1, F = MO, BY = YEARLY means the first Monday of the year
        /// </summary>
        Int32[] BySetpos { get; set; }

        /// <summary>
        /// Gets or sets the start of the first week in the month (for W calculations)
        /// </summary>
        DayOfWeek WeekStart { get; set; }

        /// <summary>
        /// Gets or sets the list of recurrence ids where the given recurrence is overriden.
        /// </summary>
        DateTime[] ExceptionRecurrenceIds { get; set; }

        /// <summary>
		/// Get the occurences as DateTime values
		/// </summary>
		List<DateTime> GenerateOccurrences(TimeInterval[] boundaries, Int32 maxElements);
        
        /// <summary>
		/// Get the occurences as DateTime values
		/// </summary>
		List<DateTime> GenerateOccurrences(TimeInterval[] boundaries, DateTime[] exceptions, Int32 maxElements, bool includeStartOverlapping);

    }
}
