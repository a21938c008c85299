using System;
using System.Collections.Generic;
using MailClient.UI.Controls.Calendar;
using Xunit;

namespace MailClient.Tests.CalendarViews
{
    /// <summary>
    /// The layout rules the day, week and month views draw by.
    /// </summary>
    public class CalendarLayoutTests
    {
        static readonly DateTime Day = new DateTime(2024, 3, 5);

        static int[] Columns(out int[] counts, params (int from, int to)[] hours)
        {
            return CalendarLayout.AssignColumns(hours, h => Day.AddHours(h.from).Ticks, h => Day.AddHours(h.to).Ticks, out counts);
        }

        [Fact]
        public void OverlappingEventsStandSideBySide()
        {
            // 9-11 and 10-12 overlap; 11-13 takes the column 9-11 freed; 13-14 touches 11-13 only
            // at its end, so it stands alone in full width.
            int[] counts;
            int[] columns = Columns(out counts, (10, 12), (9, 11), (11, 13), (13, 14));

            Assert.Equal(new[] { 1, 0, 0, 0 }, columns);
            Assert.Equal(new[] { 2, 2, 2, 1 }, counts);
        }

        [Fact]
        public void EventsStartingTogetherPutTheLongerOneLeft()
        {
            int[] counts;
            int[] columns = Columns(out counts, (9, 10), (9, 12), (9, 11));

            Assert.Equal(new[] { 2, 0, 1 }, columns);
            Assert.Equal(new[] { 3, 3, 3 }, counts);
        }

        [Fact]
        public void AllDayEventsAndEventsOfADayOrMoreGoOnTop()
        {
            Assert.True(CalendarLayout.IsTopEvent(Day, Day.AddDays(1), true));
            Assert.True(CalendarLayout.IsTopEvent(Day.AddHours(20), Day.AddHours(44), false));
            Assert.False(CalendarLayout.IsTopEvent(Day.AddHours(9), Day.AddHours(17), false));

            // An all-day event ends at the next midnight, which belongs to the next day.
            Assert.True(CalendarLayout.IsOnDay(Day, Day.AddDays(1), Day));
            Assert.False(CalendarLayout.IsOnDay(Day, Day.AddDays(1), Day.AddDays(1)));
            Assert.True(CalendarLayout.IsOnDay(Day.AddHours(9), Day.AddHours(9), Day));
        }

        [Fact]
        public void AMonthStartingMidWeekShowsTheDaysBeforeItFromItsFirstWeek()
        {
            // March 2024 starts on a Friday and ends on a Sunday.
            int weeks;
            DateTime start = CalendarLayout.MonthWeeks(new DateTime(2024, 3, 20), DayOfWeek.Monday, out weeks);
            Assert.Equal(new DateTime(2024, 2, 26), start);
            Assert.Equal(5, weeks);

            start = CalendarLayout.MonthWeeks(new DateTime(2024, 3, 20), DayOfWeek.Sunday, out weeks);
            Assert.Equal(new DateTime(2024, 2, 25), start);
            Assert.Equal(6, weeks);

            // February 2021 starts on a Monday and fills exactly four weeks.
            start = CalendarLayout.MonthWeeks(new DateTime(2021, 2, 28), DayOfWeek.Monday, out weeks);
            Assert.Equal(new DateTime(2021, 2, 1), start);
            Assert.Equal(4, weeks);
        }

        [Fact]
        public void WorkWeekKeepsTheWorkDaysOfTheSelectedWeek()
        {
            bool[] workDays = { false, true, true, true, true, true, false };

            List<DateTime> days = CalendarLayout.WeekDays(new DateTime(2024, 3, 10), DayOfWeek.Monday, true, workDays);

            Assert.Equal(5, days.Count);
            Assert.Equal(new DateTime(2024, 3, 4), days[0]);
            Assert.Equal(new DateTime(2024, 3, 8), days[4]);
            Assert.Equal(7, CalendarLayout.WeekDays(new DateTime(2024, 3, 10), DayOfWeek.Monday, false, workDays).Count);
        }

        [Fact]
        public void APointInTheHourGridFallsOnItsSlot()
        {
            // Grid from 8:00, 15-minute slots: 1.6 hours down is 9:36, in the slot from 9:30.
            Assert.Equal(Day.AddHours(9.5), CalendarLayout.SlotAt(Day, TimeSpan.FromHours(8), 1.6, 15));
            // Below the last hour the last slot of the day is kept.
            Assert.Equal(Day.AddHours(23.75), CalendarLayout.SlotAt(Day, TimeSpan.FromHours(8), 20, 15));
        }

        [Fact]
        public void VisibleDaysAreQueriedAsRunsOfDays()
        {
            var intervals = CalendarLayout.DayIntervals(new[] { Day.AddDays(1), Day, Day.AddDays(3) });

            Assert.Equal(2, intervals.Length);
            Assert.Equal(Day, intervals[0].Start);
            Assert.Equal(Day.AddDays(2), intervals[0].End);
            Assert.Equal(Day.AddDays(3), intervals[1].Start);
            Assert.Equal(Day.AddDays(4), intervals[1].End);
        }
    }
}
