namespace MailClient.Schedule.Recurrence {
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A recurrence rule with the BY parts, count, until and interval fields.
    /// </summary>
    public interface IRecurrenceRule {
        #region Data Members

        DateTime RecurrenceStart { get; set; }
        TimeSpan RecurrenceDuration { get; set; }

        WeekDayNum[] ByDay { get; set; }
        int[] ByHour { get; set; }
        int[] ByMinute { get; set; }
        int[] ByMonth { get; set; }
        int[] ByMonthDay { get; set; }
        int[] BySecond { get; set; }
        int[] BySetpos { get; set; }
        int[] ByWeekNo { get; set; }
        int[] ByYearDay { get; set; }

        /// <summary>
        /// Exception ids are removed occurrences; overridden ids are occurrences replaced by their
        /// own item.
        /// </summary>
        DateTime[] ExceptionRecurrenceIds { get; set; }
        DateTime[] OverriddenRecurrenceIds { get; set; }

        /// <summary>
        /// Count and Until both end the rule; the shown code does not say which applies when both
        /// are set.
        /// </summary>
        int Count { get; set; }
        RecurrenceFrequency Frequency { get; set; }
        int Interval { get; set; }
        DateTime Until { get; set; }
        DayOfWeek WeekStart { get; set; }

        #endregion

        #region Functional Methods

        /// <summary>
        /// Computes the rule's time boundaries; BoundariesChanged is raised when they change.
        /// </summary>
        void CalculateRuleBoundaries();

        /// <summary>
        /// Generates the occurrences on the given boundaries (in local time).
        /// </summary>
        /// <param name="boundariesLocal">The boundaries.</param>
        /// <param name="maxElements">The max elements.</param>
        List<DateTime> GenerateOccurrences(TimeInterval[] boundariesLocal, int maxElements);

        /// <summary>
        /// Generates the occurrences on the given boundaries (in local time).
        /// </summary>
        /// <param name="boundariesLocal">The boundaries.</param>
        /// <param name="maxElements">The max elements.</param>
        List<DateTime> GenerateOccurrences(TimeInterval[] boundariesLocal, DateTime[] exceptions, int maxElements, bool includeStartOverlapping);
        #endregion

        #region Events
        event EventHandler<ItemBoundaryArgs> BoundariesChanged;
        #endregion
    }
}
