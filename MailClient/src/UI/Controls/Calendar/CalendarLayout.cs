using System;
using System.Collections.Generic;
using MailClient.Schedule.Recurrence;

namespace MailClient.UI.Controls.Calendar
{
    /// <summary>
    /// The layout rules the calendar views draw by: which days a week or a month shows, which
    /// column an overlapping event gets and which time a point in the hour grid stands for. They
    /// work on dates and numbers only, so they need no window.
    /// </summary>
    public static class CalendarLayout
    {
        /// <summary>
        /// The first day of the week that holds date, at midnight. For example, with Monday as the
        /// first day, Sunday 2024-03-10 gives Monday 2024-03-04.
        /// </summary>
        public static DateTime WeekStart(DateTime date, DayOfWeek firstDayOfWeek)
        {
            int back = ((int)date.DayOfWeek - (int)firstDayOfWeek + 7) % 7;

            return date.Date.AddDays(-back);
        }

        /// <summary>
        /// The days of the week that holds date. With workDaysOnly, only the days marked in
        /// workDays (indexed by DayOfWeek) are kept; if none is marked, the whole week is shown.
        /// </summary>
        public static List<DateTime> WeekDays(DateTime date, DayOfWeek firstDayOfWeek, bool workDaysOnly, bool[] workDays)
        {
            DateTime start = WeekStart(date, firstDayOfWeek);
            List<DateTime> days = new List<DateTime>(7);

            for (int i = 0; i < 7; i++)
            {
                DateTime day = start.AddDays(i);

                if (!workDaysOnly || workDays[(int)day.DayOfWeek])
                    days.Add(day);
            }

            if (days.Count == 0)
                return WeekDays(date, firstDayOfWeek, false, workDays);

            return days;
        }

        /// <summary>
        /// The weeks the month of date takes: from the week that holds its first day to the week
        /// that holds its last day. Returns the first day shown; weeks is 4 to 6. For example,
        /// March 2024 with Monday first starts on Friday the 1st, so it shows 5 weeks from
        /// Monday 2024-02-26.
        /// </summary>
        public static DateTime MonthWeeks(DateTime date, DayOfWeek firstDayOfWeek, out int weeks)
        {
            DateTime first = new DateTime(date.Year, date.Month, 1);
            DateTime last = first.AddMonths(1).AddDays(-1);

            DateTime start = WeekStart(first, firstDayOfWeek);
            DateTime end = WeekStart(last, firstDayOfWeek).AddDays(7);

            weeks = (end - start).Days / 7;

            return start;
        }

        /// <summary>
        /// Gives overlapping items columns side by side: each item takes the first column that is
        /// free at its start, and every item of a group of overlapping items gets the number of
        /// columns that group needs in columnCounts. Items touching end to start do not overlap.
        /// The result is indexed like items.
        /// </summary>
        public static int[] AssignColumns<T>(IList<T> items, Func<T, long> start, Func<T, long> end, out int[] columnCounts)
        {
            int count = items.Count;
            int[] columns = new int[count];
            columnCounts = new int[count];

            List<int> order = new List<int>(count);
            for (int i = 0; i < count; i++)
                order.Add(i);

            // Earlier items first; of two that start together the longer one goes left.
            order.Sort(delegate(int a, int b)
            {
                int result = start(items[a]).CompareTo(start(items[b]));
                if (result != 0)
                    return result;

                result = end(items[b]).CompareTo(end(items[a]));
                if (result != 0)
                    return result;

                return a.CompareTo(b);
            });

            List<long> columnEnds = new List<long>();
            List<int> group = new List<int>();
            long groupEnd = long.MinValue;

            foreach (int index in order)
            {
                long itemStart = start(items[index]);
                long itemEnd = Math.Max(end(items[index]), itemStart + 1);

                if (group.Count > 0 && itemStart >= groupEnd)
                {
                    CloseGroup(group, columnEnds.Count, columnCounts);
                    columnEnds.Clear();
                }

                int column = 0;
                while (column < columnEnds.Count && columnEnds[column] > itemStart)
                    column++;

                if (column == columnEnds.Count)
                    columnEnds.Add(itemEnd);
                else
                    columnEnds[column] = itemEnd;

                columns[index] = column;
                group.Add(index);
                groupEnd = group.Count == 1 ? itemEnd : Math.Max(groupEnd, itemEnd);
            }

            if (group.Count > 0)
                CloseGroup(group, columnEnds.Count, columnCounts);

            return columns;
        }

        static void CloseGroup(List<int> group, int columns, int[] columnCounts)
        {
            foreach (int index in group)
                columnCounts[index] = columns;

            group.Clear();
        }

        /// <summary>
        /// Whether an event is drawn in the band above the hour grid: all-day events and events
        /// of a day or longer.
        /// </summary>
        public static bool IsTopEvent(DateTime start, DateTime end, bool isAllDay)
        {
            return isAllDay || (end - start) >= TimeSpan.FromDays(1);
        }

        /// <summary>
        /// Whether an event from start to end (end exclusive) shows on day. An event of no length
        /// shows on the day it starts.
        /// </summary>
        public static bool IsOnDay(DateTime start, DateTime end, DateTime day)
        {
            DateTime dayStart = day.Date;
            DateTime dayEnd = dayStart.AddDays(1);

            if (end <= start)
                return start >= dayStart && start < dayEnd;

            return start < dayEnd && end > dayStart;
        }

        /// <summary>
        /// The start of the slot at hoursFromTop hours below the first shown hour of day,
        /// rounded down to whole slots of slotMinutes and kept inside the day.
        /// </summary>
        public static DateTime SlotAt(DateTime day, TimeSpan firstHour, double hoursFromTop, int slotMinutes)
        {
            double minutes = firstHour.TotalMinutes + hoursFromTop * 60;
            int slot = (int)Math.Floor(minutes / slotMinutes);
            int lastSlot = 24 * 60 / slotMinutes - 1;

            slot = Math.Max(0, Math.Min(lastSlot, slot));

            return day.Date.AddMinutes(slot * slotMinutes);
        }

        /// <summary>
        /// Hours from the first shown hour of day down to time; negative above the grid. The next
        /// midnight gives 24 hours less the first hour.
        /// </summary>
        public static double HoursFromTop(DateTime day, TimeSpan firstHour, DateTime time)
        {
            return (time - day.Date - firstHour).TotalHours;
        }

        /// <summary>
        /// The intervals a folder query needs for the given days: runs of consecutive days make
        /// one interval each, from the first day's midnight to the midnight after the last.
        /// </summary>
        public static TimeInterval[] DayIntervals(IList<DateTime> days)
        {
            List<DateTime> sorted = new List<DateTime>();
            foreach (DateTime day in days)
                sorted.Add(day.Date);
            sorted.Sort();

            List<TimeInterval> intervals = new List<TimeInterval>();
            int i = 0;
            while (i < sorted.Count)
            {
                DateTime start = sorted[i];
                DateTime end = start.AddDays(1);

                while (++i < sorted.Count && sorted[i] <= end)
                    end = sorted[i].AddDays(1);

                intervals.Add(new TimeInterval(start, end));
            }

            return intervals.ToArray();
        }
    }
}
