/*
 * Builds and draws the month view as a grid of whole weeks that starts at monthStart, seven
 * columns wide and weeks rows high. Layout turns Events into eventBoxes, one line per event in
 * each day cell it covers, and counts the events that do not fit into hiddenEvents, which Paint
 * draws as "+n". Hit testing, new-event placement and drag feedback map between points and days
 * through CellBounds and DayAt, so each calls EnsureLayout first. The shown range is set from the
 * selected date by UpdateVisiblePart, or moved by whole weeks by the scroll bar and mouse wheel,
 * which move the selection along.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;
using MailClient.Schedule.Recurrence;
using MailClient.Storage.Application.Event;
using MailClient.UI.Controls.Calendar;
using MailClient.UI.Themes;

namespace MailClient.UI.Controls
{
    /// <summary>
    /// The month view: the weeks of the selected date's month, a row per week and a cell per day
    /// with the day's events, all-day and longer events first. The scroll bar scrolls by weeks.
    /// </summary>
    public class MonthCalendarView : CalendarView
    {
        /// <summary>
        /// The scroll bar rests at this value between scrolls. With Maximum 103 and LargeChange 4,
        /// the highest value the bar can reach is 103 - 4 + 1 = 100, so 50 is exactly in the middle
        /// of 0..100.
        /// </summary>
        const int ScrollCenter = 50;

        /// <summary>
        /// Every cell is found by its day count from monthStart, so this must be the first day of
        /// the top row. weeks is the row count; the initial 5 is overwritten by the constructor.
        /// </summary>
        DateTime monthStart;
        int weeks = 5;

        // Layout, computed by Layout.
        int headerHeight;
        int dayHeaderHeight;
        int lineHeight;
        int gridRight;
        float cellWidth;
        float cellHeight;
        /// <summary>
        /// Holds, per day, how many events did not fit in its cell. Each Layout clears and refills
        /// it.
        /// </summary>
        Dictionary<DateTime, int> hiddenEvents = new Dictionary<DateTime, int>();

        public MonthCalendarView(controlCalendar calendar, AlphaBlendTextBox textBox, UnselectableScrollbar scrollBar)
            : base(calendar, textBox, scrollBar)
        {
            // Monday is used here; UpdateVisiblePart later recomputes the range from the selected
            // date and the calendar's own first day of the week.
            monthStart = CalendarLayout.MonthWeeks(DateTime.Today, DayOfWeek.Monday, out weeks);
        }

        protected override bool IsActive
        {
            get { return calendar.ActualViewType == controlCalendar.ViewType.Month; }
        }

        /// <summary>
        /// The first day shown.
        /// </summary>
        public DateTime MonthStartDate
        {
            get { return monthStart; }
        }

        /// <summary>
        /// The last day shown (its midnight).
        /// </summary>
        public DateTime MonthEndDate
        {
            // For example, with 5 weeks this is monthStart plus 34 days.
            get { return monthStart.AddDays(weeks * 7 - 1); }
        }

        #region Visible part

        /// <summary>
        /// When fromView is set, the range is left as it is. Otherwise the weeks are recomputed
        /// around the selected date, and true is returned only if the start or the row count
        /// changed.
        /// </summary>
        protected override bool UpdateVisiblePart(bool fromView)
        {
            if (fromView)
                return false;

            int newWeeks;
            DateTime newStart = CalendarLayout.MonthWeeks(calendar.SelectedDate, calendar.WeekFirstDayOfWeek, out newWeeks);

            if (newStart == monthStart && newWeeks == weeks)
                return false;

            monthStart = newStart;
            weeks = newWeeks;
            return true;
        }

        public override TimeInterval[] GenerateVisibleIntervals()
        {
            // The end is exclusive: it is the midnight after the last shown day.
            return new TimeInterval[] { new TimeInterval(monthStart, monthStart.AddDays(weeks * 7)) };
        }

        /// <summary>
        /// Shows the weeks delta weeks later (earlier when negative) and moves the selected date
        /// with them.
        /// </summary>
        void ScrollWeeks(int delta)
        {
            if (delta == 0)
                return;

            // The start, the selected date and any event selection all move by the same number of
            // days, so the selection stays on the same weekday cell.
            monthStart = monthStart.AddDays(7 * delta);
            SelectDate(calendar.SelectedDate.AddDays(7 * delta), true);
            if (hasSelection)
                SetSelection(selectionStart.AddDays(7 * delta), selectionEnd.AddDays(7 * delta), selectionAllDay);

            // The calendar is asked to query the new range, and the layout is rebuilt so the event
            // boxes match the new days.
            calendar.UpdateFolderQuery();
            InvalidateLayout();
        }

        #endregion

        #region Layout

        protected override void Layout(Rectangle client)
        {
            Font font = calendar.Font;

            headerHeight = font.Height + 8;
            dayHeaderHeight = font.Height + 4;
            lineHeight = font.Height + 4;
            // The grid stops one pixel left of the scroll bar.
            gridRight = client.Right - scrollBar.Width - 1;
            // The floors of 1 keep the divisions in DayAt away from zero on a tiny control. For
            // example, gridRight 700 gives cells 100 wide.
            cellWidth = Math.Max(1f, gridRight / 7f);
            cellHeight = Math.Max(1f, (client.Bottom - headerHeight) / (float)weeks);
            hiddenEvents.Clear();

            // The events of each shown day, all-day and longer ones first, then by start.
            Dictionary<DateTime, List<EventItem>> dayEvents = new Dictionary<DateTime, List<EventItem>>();
            DateTime end = monthStart.AddDays(weeks * 7);

            foreach (EventItem item in Events)
            {
                DateTime start = item.StartLocal;
                DateTime itemEnd = item.EndLocal;

                // An event is added to each shown day from its start date (or monthStart, if it
                // started earlier) up to its end; IsOnDay decides whether it really covers each
                // day. An event from Tuesday 10:00 to Thursday 09:00 can thus appear in three
                // cells.
                for (DateTime day = start.Date < monthStart ? monthStart : start.Date; day < end && day <= itemEnd; day = day.AddDays(1))
                {
                    if (!CalendarLayout.IsOnDay(start, itemEnd, day))
                        continue;

                    List<EventItem> list;
                    if (!dayEvents.TryGetValue(day, out list))
                        dayEvents.Add(day, list = new List<EventItem>());
                    list.Add(item);
                }
            }

            foreach (KeyValuePair<DateTime, List<EventItem>> pair in dayEvents)
            {
                List<EventItem> list = pair.Value;
                list.Sort(delegate(EventItem a, EventItem b)
                {
                    // Comparing b with a puts events for which IsTopEvent is true before the rest;
                    // ties are ordered by start time.
                    int result = IsTopEvent(b).CompareTo(IsTopEvent(a));
                    return result != 0 ? result : a.StartLocal.CompareTo(b.StartLocal);
                });

                Rectangle cell = CellBounds(pair.Key);
                // The number of event lines that fit below the day header. If not all events fit,
                // one line is left free for the "+n" count. For example, a cell 100 high with a
                // header and lines of 17 fits (100-17-2)/17 = 4 lines; with 6 events, 3 are shown
                // and "+3" is drawn.
                int lines = Math.Max(0, (cell.Height - dayHeaderHeight - 2) / lineHeight);
                int shown = list.Count <= lines ? list.Count : Math.Max(0, lines - 1);

                for (int i = 0; i < shown; i++)
                {
                    // Lines start just below the day header, inset 2 pixels at each side and 1
                    // pixel apart.
                    Rectangle bounds = new Rectangle(cell.X + 2, cell.Y + dayHeaderHeight + 1 + i * lineHeight, cell.Width - 4, lineHeight - 1);
                    eventBoxes.Add(new EventBox(list[i], bounds, IsTopEvent(list[i])));
                }

                if (shown < list.Count)
                    hiddenEvents[pair.Key] = list.Count - shown;
            }
        }

        /// <summary>
        /// The cell's row and column follow from the day's index from monthStart: index 9 is row 1,
        /// column 2. Both edges are rounded from the same products, so neighbouring cells share an
        /// edge with no gap or overlap.
        /// </summary>
        Rectangle CellBounds(DateTime day)
        {
            int index = (day.Date - monthStart).Days;
            int column = index % 7;
            int row = index / 7;

            int x1 = (int)Math.Round(column * cellWidth);
            int x2 = (int)Math.Round((column + 1) * cellWidth);
            int y1 = headerHeight + (int)Math.Round(row * cellHeight);
            int y2 = headerHeight + (int)Math.Round((row + 1) * cellHeight);

            return new Rectangle(x1, y1, x2 - x1, y2 - y1);
        }

        bool DayAt(Point location, bool clamp, out DateTime day)
        {
            day = DateTime.MinValue;

            // Without clamp, points in the header, right of the grid or left of it give no day.
            // With clamp, as when dragging, they are pulled to the nearest edge row or column, so
            // a drag past the grid lands on an edge day.
            if (!clamp && (location.X < 0 || location.X >= gridRight || location.Y < headerHeight))
                return false;

            int column = Math.Max(0, Math.Min(6, (int)Math.Floor(location.X / cellWidth)));
            int row = Math.Max(0, Math.Min(weeks - 1, (int)Math.Floor((location.Y - headerHeight) / cellHeight)));

            day = monthStart.AddDays(row * 7 + column);
            return true;
        }

        protected override void LayoutScrollBar()
        {
            Font font = calendar.Font;
            // This repeats Layout's headerHeight formula, so the bar starts right below the day
            // names even before a layout has run.
            int top = font.Height + 8;

            scrollBar.Left = calendar.ClientSize.Width - scrollBar.Width;
            scrollBar.Top = top;
            scrollBar.Height = Math.Max(0, calendar.ClientSize.Height - top);
        }

        protected override void ConfigureScrollBar()
        {
            scrollBar.Minimum = 0;
            scrollBar.Maximum = 2 * ScrollCenter + 3;
            scrollBar.SmallChange = 1;
            scrollBar.LargeChange = 4;
            scrollBar.Value = ScrollCenter;
        }

        #endregion

        #region Hit testing

        protected override bool SlotAtLocation(Point location, out DateTime start, out DateTime end, out bool allDay)
        {
            EnsureLayout();

            // In this view a slot is a whole day: all-day, ending at the next midnight.
            allDay = true;
            end = DateTime.MinValue;

            if (!DayAt(location, false, out start))
                return false;

            end = start.AddDays(1);
            return true;
        }

        protected override bool DragTimeAtLocation(EventItem item, Point location, out DateTime time)
        {
            EnsureLayout();

            return DayAt(location, true, out time);
        }

        protected override Rectangle NewEventBounds(DateTime start, DateTime end, bool allDay)
        {
            EnsureLayout();

            Rectangle cell = CellBounds(start);
            // A new event is shown on the first event line of its start day's cell.
            return new Rectangle(cell.X + 2, cell.Y + dayHeaderHeight + 1, cell.Width - 4, lineHeight);
        }

        protected override bool MoveSelection(Keys key)
        {
            int days;
            switch (key)
            {
                case Keys.Left: days = -1; break;
                case Keys.Right: days = 1; break;
                case Keys.Up: days = -7; break;
                case Keys.Down: days = 7; break;
                default: return false;
            }

            // The selection becomes a single all-day day. inView tells SelectDate whether that day
            // is still among the shown cells.
            DateTime day = selectionStart.Date.AddDays(days);
            bool inView = day >= monthStart && day <= MonthEndDate;

            SetSelection(day, day.AddDays(1), true);
            SelectDate(day, inView);
            InvalidateLayout();
            return true;
        }

        #endregion

        #region Scrolling

        public override void Scroll(object sender, ScrollEventArgs e)
        {
            // Setting NewValue puts the thumb back at ScrollCenter, and this event moves no weeks.
            if (e.Type == ScrollEventType.EndScroll)
            {
                // Back to the middle, so the bar can always scroll both ways.
                e.NewValue = ScrollCenter;
                return;
            }

            // The change in value is a count of weeks: an arrow click moves 1 week and a page
            // click moves 4.
            ScrollWeeks(e.NewValue - e.OldValue);
        }

        public override void MouseWheel(object sender, MouseEventArgs e)
        {
            // A wheel notch forward (positive Delta) shows one week earlier. Only the sign of
            // Delta is used, so any delta moves one week.
            ScrollWeeks(-Math.Sign(e.Delta));
        }

        #endregion

        #region Drawing

        public override void Paint(object sender, PaintEventArgs e)
        {
            EnsureLayout();

            Graphics g = e.Graphics;
            IColorTheme theme = Theme;
            Font font = calendar.Font;
            Rectangle client = calendar.ClientRectangle;

            using (Brush brush = new SolidBrush(theme.CalendarBackground))
                g.FillRectangle(brush, client);

            // Names of the days of the week.
            using (Brush brush = new LinearGradientBrush(new Rectangle(0, 0, Math.Max(1, gridRight), headerHeight),
                theme.CalendarHeaderStart, theme.CalendarHeaderEnd, LinearGradientMode.Vertical))
                g.FillRectangle(brush, 0, 0, gridRight, headerHeight - 1);

            for (int column = 0; column < 7; column++)
            {
                DateTime day = monthStart.AddDays(column);
                // The first row's days give the weekday of each column. The full day name is used
                // unless it is wider than the column less 4 pixels, in which case the abbreviation
                // is used.
                Rectangle bounds = new Rectangle((int)Math.Round(column * cellWidth), 0, (int)Math.Round(cellWidth), headerHeight - 1);
                string text = CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(day.DayOfWeek);
                if (TextRenderer.MeasureText(text, font).Width > bounds.Width - 4)
                    text = CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedDayName(day.DayOfWeek);

                TextRenderer.DrawText(g, text, font, bounds, theme.CalendarHeaderFontDark,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            }

            using (Pen pen = new Pen(theme.CalendarHeaderBorder))
                g.DrawLine(pen, 0, headerHeight - 1, gridRight, headerHeight - 1);

            // The bold font, used for today's number, is created once for all cells and disposed
            // after the loop.
            using (Font boldFont = new Font(font, FontStyle.Bold))
            {
                for (int i = 0; i < weeks * 7; i++)
                    DrawDay(g, theme, monthStart.AddDays(i), font, boldFont);
            }

            // The selection is filled only when not dragging and when its day is among the shown
            // cells.
            if (hasSelection && !dragging && selectionStart.Date >= monthStart && selectionStart.Date <= MonthEndDate)
                FillSelection(g, CellBounds(selectionStart.Date));

            foreach (EventBox box in eventBoxes)
                DrawEvent(g, box.Item, box.Bounds, !box.Item.IsAllDay, font);

            foreach (KeyValuePair<DateTime, int> pair in hiddenEvents)
            {
                Rectangle cell = CellBounds(pair.Key);
                // The count is drawn right-aligned on the cell's bottom line, which Layout left
                // free.
                TextRenderer.DrawText(g, "+" + pair.Value.ToString(CultureInfo.CurrentCulture), font,
                    new Rectangle(cell.X + 2, cell.Bottom - lineHeight - 1, cell.Width - 4, lineHeight),
                    theme.CalendarMonthViewDayHeaderFontColor, TextFormatFlags.Right | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
            }

            if (dragging && dragItem != null)
            {
                // The frame marks the day the dragged event would start on, if that day is shown.
                DateTime day = dragNewStart.Date;
                if (day >= monthStart && day <= MonthEndDate)
                    DrawDragFrame(g, CellBounds(day));
            }
        }

        void DrawDay(Graphics g, IColorTheme theme, DateTime day, Font font, Font boldFont)
        {
            Rectangle cell = CellBounds(day);
            bool today = day == DateTime.Today;

            // Months alternate their background, so where one ends is plain to see; the month in
            // the middle of the view gets the brighter one.
            DateTime middle = monthStart.AddDays(weeks * 7 / 2);
            int months = (day.Year - middle.Year) * 12 + day.Month - middle.Month;
            Color background = today ? theme.CalendarMonthViewTodayBackground
                : months % 2 == 0 ? theme.CalendarEvenMonthBackground : theme.CalendarBackground;

            using (Brush brush = new SolidBrush(background))
                g.FillRectangle(brush, cell);

            Rectangle header = new Rectangle(cell.X, cell.Y, cell.Width, dayHeaderHeight);
            if (header.Width > 0)
            {
                using (Brush brush = new LinearGradientBrush(new Rectangle(header.X, header.Y, header.Width, header.Height + 1),
                    today ? theme.CalendarMonthViewTodayHeaderStart : theme.CalendarMonthViewDayHeaderStart,
                    today ? theme.CalendarMonthViewTodayHeaderEnd : theme.CalendarMonthViewDayHeaderEnd, LinearGradientMode.Vertical))
                    g.FillRectangle(brush, header);

                // The first of a month and the first shown cell also show the month name, so every
                // month in the view is named.
                string text = day.Day == 1 || day == monthStart
                    ? day.ToString("d MMM", CultureInfo.CurrentCulture)
                    : day.Day.ToString(CultureInfo.CurrentCulture);

                TextRenderer.DrawText(g, text, today ? boldFont : font, new Rectangle(header.X + 2, header.Y, header.Width - 4, header.Height),
                    theme.CalendarMonthViewDayHeaderFontColor, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
            }

            using (Pen pen = new Pen(theme.CalendarGridDarkLine))
                g.DrawRectangle(pen, cell.X, cell.Y, cell.Width - 1, cell.Height - 1);
        }

        #endregion
    }
}
