/*
 * Lays out, paints and hit-tests a grid of day columns against the hours of the day, and places
 * the events of the visible days on it. Layout sorts each event either into a band above the
 * hours, where events that share days get separate rows, or into the list of each day it touches,
 * where AssignColumns puts overlapping parts side by side. Layout fills the position fields and
 * eventBoxes, and hit testing, new-event bounds and painting read them after EnsureLayout.
 * weekStartHour is the shared vertical offset: the scroll bar, the mouse wheel, keyboard moves and
 * EnsureTimeVisible change it, and every time-to-pixel conversion measures from it.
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
    /// The day, work-week and week view: a column per visible day with the hours of the day
    /// from top to bottom. Events of a day or longer and all-day events are drawn in a band above
    /// the hours; the others in their time slots, overlapping events side by side. The scroll bar
    /// scrolls the hours.
    /// </summary>
    public class WeekCalendarView : CalendarView
    {
        /// <summary>
        /// First whole hour drawn at the top of the grid. TimeToY, SlotAtY, DrawHours and DrawDay
        /// all measure from it, and every writer in this class stores whole hours clamped so that
        /// it plus ShownHours stays within 24.
        /// </summary>
        TimeSpan weekStartHour = new TimeSpan(8, 0, 0);

        // Layout, computed by Layout.
        int hourColumnWidth;
        int headerHeight;
        int bandTop;
        int bandRowHeight;
        int gridTop;
        int gridBottom;
        int gridRight;
        /// <summary>
        /// Kept as a float so ColumnLeft rounds each column edge separately, and the day columns
        /// then fill the width between the hour column and the scroll bar with no gap left over.
        /// </summary>
        float dayWidth;
        float hourHeight;
        /// <summary>
        /// Sorted copy of the visible days, taken at layout time so that hit testing and painting
        /// use the same days the event boxes were built for.
        /// </summary>
        List<DateTime> days = new List<DateTime>();

        public WeekCalendarView(controlCalendar calendar, AlphaBlendTextBox textBox, UnselectableScrollbar scrollBar)
            : base(calendar, textBox, scrollBar)
        {
            // A change in the number of shown hours can push weekStartHour past midnight and
            // changes the scroll bar's page size, so both are corrected here.
            calendar.ShownHoursChanged += new EventHandler(calendar_ShownHoursChanged);
        }

        protected override bool IsActive
        {
            get
            {
                // Scroll-bar changes made by this view happen only while one of these two view
                // types is shown.
                return calendar.ActualViewType == controlCalendar.ViewType.Day
                    || calendar.ActualViewType == controlCalendar.ViewType.Week;
            }
        }

        /// <summary>
        /// The first hour shown at the top of the hour grid; kept so that the shown hours end by
        /// midnight.
        /// </summary>
        public TimeSpan WeekStartHour
        {
            get { return weekStartHour; }
            set
            {
                // Clamps to 0 through 24 - ShownHours and drops any minutes. With 10 shown hours,
                // a value of 20:00 becomes 14:00, so the grid shows 14:00 to midnight, and 8:30
                // becomes 8:00.
                int hours = Math.Max(0, Math.Min(24 - ShownHours, (int)value.TotalHours));
                weekStartHour = new TimeSpan(hours, 0, 0);

                // Setting Value above Maximum throws in Windows Forms, and an unchanged value
                // needs no update.
                if (IsActive && scrollBar.Value != hours && hours <= scrollBar.Maximum)
                    scrollBar.Value = hours;

                // Every event box and grid line depends on weekStartHour through TimeToY, so the
                // layout has to be rebuilt.
                InvalidateLayout();
            }
        }

        /// <summary>
        /// The first visible day.
        /// </summary>
        public DateTime WeekStartDate
        {
            get
            {
                List<DateTime> visible = VisibleDays;
                // VisibleDays is never empty, because it falls back to the selected date, so index
                // 0 always exists.
                return visible[0];
            }
        }

        /// <summary>
        /// The last visible day (its midnight).
        /// </summary>
        public DateTime WeekEndDate
        {
            get
            {
                List<DateTime> visible = VisibleDays;
                return visible[visible.Count - 1];
            }
        }

        int ShownHours
        {
            // Kept between 1 and 24, so hourHeight never divides by zero and 24 - ShownHours never
            // goes negative.
            get { return Math.Max(1, Math.Min(24, calendar.ShownHours)); }
        }

        int SlotMinutes
        {
            get
            {
                int minutes = calendar.GridHeight;
                // GridHeight is used as a slot length in minutes, and only lengths that divide an
                // hour are accepted, so slots always meet the hour lines. For example 15 gives 15,
                // while 45 (60 % 45 = 15), 0 or 90 fall back to 30.
                return minutes > 0 && minutes <= 60 && 60 % minutes == 0 ? minutes : 30;
            }
        }

        List<DateTime> VisibleDays
        {
            get
            {
                // Copied so the sort below leaves the calendar's own list in its order.
                List<DateTime> visible = new List<DateTime>(calendar.VisibleDays);
                if (visible.Count == 0)
                    visible.Add(calendar.SelectedDate);

                visible.Sort();
                return visible;
            }
        }

        void calendar_ShownHoursChanged(object sender, EventArgs e)
        {
            // For example, a start of 20:00 with the shown hours changed to 8 gives 28 > 24, so
            // the start becomes 16:00. The field is set directly, and the scroll bar is updated
            // only when the view is active.
            if (weekStartHour.Hours + ShownHours > 24)
                weekStartHour = new TimeSpan(24 - ShownHours, 0, 0);

            if (IsActive)
                ConfigureScrollBar();

            InvalidateLayout();
        }

        #region Visible part

        /// <summary>
        /// Returns true only when the calendar's visible days were replaced, and false when they
        /// already match.
        /// </summary>
        protected override bool UpdateVisiblePart(bool fromView)
        {
            List<DateTime> newDays;

            if (calendar.ActualViewType == controlCalendar.ViewType.Day)
            {
                // When the request comes from the view and the selected date is already among the
                // visible days, nothing changes.
                if (fromView && calendar.VisibleDays.Contains(calendar.SelectedDate))
                    return false;

                newDays = new List<DateTime>();
                newDays.Add(calendar.SelectedDate);
            }
            else
            {
                newDays = CalendarLayout.WeekDays(calendar.SelectedDate, calendar.WeekFirstDayOfWeek,
                    calendar.ShowWorkDaysOnly, calendar.WorkDays);
            }

            List<DateTime> current = calendar.VisibleDays;
            // Compared element by element, so the same days in another order count as a change.
            bool same = current.Count == newDays.Count;
            for (int i = 0; same && i < newDays.Count; i++)
                same = current[i] == newDays[i];

            if (same)
                return false;

            calendar.SetVisibleDays(newDays.ToArray());
            return true;
        }

        public override TimeInterval[] GenerateVisibleIntervals()
        {
            return CalendarLayout.DayIntervals(VisibleDays);
        }

        #endregion

        #region Layout

        protected override void Layout(Rectangle client)
        {
            Font font = calendar.Font;
            days = VisibleDays;

            // Sized from the label for hour 23 plus 10 px of margin, never narrower than 44 px.
            hourColumnWidth = Math.Max(44, TextRenderer.MeasureText(FormatHour(23), font).Width + 10);
            headerHeight = font.Height + 8;
            bandTop = headerHeight;
            bandRowHeight = font.Height + 4;
            // The grid ends one pixel left of the scroll bar.
            gridRight = client.Right - scrollBar.Width - 1;
            // For example, gridRight 744, hourColumnWidth 44 and 7 days give 100 px per day. The
            // floor of 1 keeps the width positive when the control is very narrow.
            dayWidth = Math.Max(1f, (gridRight - hourColumnWidth) / (float)days.Count);

            List<EventItem> topEvents = new List<EventItem>();
            List<int> firstColumns = new List<int>();
            List<int> lastColumns = new List<int>();
            List<EventItem>[] timedEvents = new List<EventItem>[days.Count];
            for (int i = 0; i < days.Count; i++)
                timedEvents[i] = new List<EventItem>();

            foreach (EventItem item in Events)
            {
                DateTime start = item.StartLocal;
                DateTime end = item.EndLocal;
                bool top = IsTopEvent(item);
                int first = -1, last = -1;

                // A timed event that covers several visible days goes into the list of each of
                // those days. A band event only records the first and last column it touches.
                for (int i = 0; i < days.Count; i++)
                {
                    if (!CalendarLayout.IsOnDay(start, end, days[i]))
                        continue;

                    if (top)
                    {
                        if (first < 0)
                            first = i;
                        last = i;
                    }
                    else
                    {
                        timedEvents[i].Add(item);
                    }
                }

                // Events that touch none of the visible days are left out of the layout.
                if (top && first >= 0)
                {
                    topEvents.Add(item);
                    firstColumns.Add(first);
                    lastColumns.Add(last);
                }
            }

            // The band above the hours: a row per event that overlaps another in the same days.
            int[] columnCounts;
            // Band events are identified by their index, and each one covers the half-open column
            // range first to last + 1. The value returned for each event is used as its band row.
            int[] rows = CalendarLayout.AssignColumns(new List<int>(Range(topEvents.Count)),
                delegate(int i) { return firstColumns[i]; },
                delegate(int i) { return lastColumns[i] + 1; },
                out columnCounts);

            // At least one row is kept, so the band and its all-day slots stay clickable when
            // there are no band events.
            int rowCount = 1;
            foreach (int row in rows)
                rowCount = Math.Max(rowCount, row + 1);

            int oldGridTop = gridTop;
            gridTop = bandTop + rowCount * bandRowHeight + 4;
            // The grid keeps at least one pixel of height, so hourHeight stays positive.
            gridBottom = Math.Max(gridTop + 1, client.Bottom);
            // For example, a grid 500 px tall with 10 shown hours gives 50 px per hour.
            hourHeight = (gridBottom - gridTop) / (float)ShownHours;

            // The scroll bar starts at gridTop, so it is moved only when the band height changed.
            if (gridTop != oldGridTop && IsActive)
                LayoutScrollBar();

            for (int i = 0; i < topEvents.Count; i++)
            {
                int x = ColumnLeft(firstColumns[i]) + 2;
                // Runs from 2 px inside the first column to 2 px short of the column after the
                // last, so a multi-day event spans the column borders between.
                int right = ColumnLeft(lastColumns[i] + 1) - 2;
                Rectangle bounds = new Rectangle(x, bandTop + 2 + rows[i] * bandRowHeight, right - x, bandRowHeight - 2);
                eventBoxes.Add(new EventBox(topEvents[i], bounds, true));
            }

            // The hours: overlapping events of a day side by side.
            Rectangle grid = GridBounds;
            int minimumTicks = (int)TimeSpan.FromMinutes(SlotMinutes).Ticks;

            for (int column = 0; column < days.Count; column++)
            {
                DateTime day = days[column];
                List<EventItem> dayEvents = timedEvents[column];

                // Each event is cut to the part inside this day before columns are assigned.
                // columns[i] is the event's slot and columnCounts[i] is the number of slots it
                // shares.
                int[] columns = CalendarLayout.AssignColumns(dayEvents,
                    delegate(EventItem item) { return DayPartStart(item, day).Ticks; },
                    delegate(EventItem item) { return Math.Max(DayPartEnd(item, day).Ticks, DayPartStart(item, day).Ticks + minimumTicks); },
                    out columnCounts);

                int left = ColumnLeft(column) + 2;
                // Leaves 2 px on the left and 6 px on the right of each day column free, so a
                // click there still reaches the empty slot.
                int width = ColumnLeft(column + 1) - left - 6;

                for (int i = 0; i < dayEvents.Count; i++)
                {
                    EventItem item = dayEvents[i];
                    DateTime partStart = DayPartStart(item, day);
                    DateTime partEnd = DayPartEnd(item, day);
                    // Short events are drawn at least one slot tall. With 30-minute slots, a
                    // 5-minute event gets a 30-minute box.
                    if (partEnd - partStart < TimeSpan.FromMinutes(SlotMinutes))
                        partEnd = partStart.AddMinutes(SlotMinutes);

                    // Multiplying before dividing makes neighbours share an edge exactly. With
                    // width 90, slot 1 of 3 runs from left + 30 to left + 60.
                    int x1 = left + width * columns[i] / columnCounts[i];
                    int x2 = left + width * (columns[i] + 1) / columnCounts[i];
                    int y1 = TimeToY(day, partStart);
                    int y2 = TimeToY(day, partEnd);

                    // Cut to the grid, so parts before weekStartHour or after the last shown hour
                    // vanish. The - 1 leaves a one-pixel gap between back-to-back events.
                    Rectangle bounds = Rectangle.Intersect(new Rectangle(x1, y1, x2 - x1, y2 - y1 - 1), grid);
                    if (bounds.Width > 0 && bounds.Height > 0)
                        eventBoxes.Add(new EventBox(item, bounds, false));
                }
            }
        }

        /// <summary>
        /// Yields 0 to count - 1, the indices that identify band events in AssignColumns.
        /// </summary>
        static IEnumerable<int> Range(int count)
        {
            for (int i = 0; i < count; i++)
                yield return i;
        }

        /// <summary>
        /// An event from 22:00 the previous day to 02:00 gives a part from 00:00 to 02:00 on this
        /// day.
        /// </summary>
        static DateTime DayPartStart(EventItem item, DateTime day)
        {
            return item.StartLocal < day ? day : item.StartLocal;
        }

        static DateTime DayPartEnd(EventItem item, DateTime day)
        {
            // The end is capped at the next midnight, so a part never runs past its day.
            DateTime end = day.AddDays(1);
            return item.EndLocal > end ? end : item.EndLocal;
        }

        Rectangle GridBounds
        {
            get { return new Rectangle(hourColumnWidth, gridTop, gridRight - hourColumnWidth, gridBottom - gridTop); }
        }

        int ColumnLeft(int column)
        {
            // For example, with dayWidth 100.4 column 1 starts at 144 and column 2 at 44 +
            // round(200.8) = 245.
            return hourColumnWidth + (int)Math.Round(column * dayWidth);
        }

        int TimeToY(DateTime day, DateTime time)
        {
            // The hour offset from HoursFromTop is scaled to pixels. At 50 px per hour, an offset
            // of 2.5 hours lands 125 px below gridTop.
            return gridTop + (int)Math.Round(CalendarLayout.HoursFromTop(day, weekStartHour, time) * hourHeight);
        }

        int ColumnAt(int x)
        {
            // The result is clamped, so points over the hour column or past the last column map to
            // the first or last day.
            int column = (int)Math.Floor((x - hourColumnWidth) / dayWidth);
            return Math.Max(0, Math.Min(days.Count - 1, column));
        }

        DateTime SlotAtY(DateTime day, int y)
        {
            return CalendarLayout.SlotAt(day, weekStartHour, (y - gridTop) / (double)hourHeight, SlotMinutes);
        }

        string FormatHour(int hour)
        {
            // The date is fixed because only the hour is formatted.
            DateTime time = new DateTime(2000, 1, 1, hour, 0, 0);
            return time.ToString(calendar.Use12HoursMode ? "h tt" : "H:mm", CultureInfo.CurrentCulture);
        }

        protected override void LayoutScrollBar()
        {
            // The scroll bar runs only beside the hours, from gridTop to the bottom of the
            // control.
            scrollBar.Left = calendar.ClientSize.Width - scrollBar.Width;
            scrollBar.Top = gridTop;
            scrollBar.Height = Math.Max(0, calendar.ClientSize.Height - gridTop);
        }

        protected override void ConfigureScrollBar()
        {
            scrollBar.Minimum = 0;
            // A Windows Forms scroll bar reaches at most Maximum - LargeChange + 1 through the
            // user, here 24 - ShownHours, which is the same limit WeekStartHour enforces.
            scrollBar.Maximum = 23;
            scrollBar.SmallChange = 1;
            scrollBar.LargeChange = ShownHours;
            scrollBar.Value = Math.Min(weekStartHour.Hours, 24 - ShownHours);
        }

        #endregion

        #region Hit testing

        protected override bool SlotAtLocation(Point location, out DateTime start, out DateTime end, out bool allDay)
        {
            EnsureLayout();

            start = end = DateTime.MinValue;
            allDay = false;

            // Points over the hour column, past the day columns or above the control give no slot.
            if (location.X < hourColumnWidth || location.X >= gridRight || location.Y < 0 || days.Count == 0)
                return false;

            DateTime day = days[ColumnAt(location.X)];

            // The header and the band both select the whole day as an all-day slot.
            if (location.Y < gridTop)
            {
                start = day;
                end = day.AddDays(1);
                allDay = true;
                return true;
            }

            start = SlotAtY(day, location.Y);
            end = start.AddMinutes(SlotMinutes);
            return true;
        }

        protected override bool DragTimeAtLocation(EventItem item, Point location, out DateTime time)
        {
            EnsureLayout();

            time = DateTime.MinValue;
            if (days.Count == 0)
                return false;

            DateTime day = days[ColumnAt(location.X)];

            // A band event is dropped on the midnight of the day. A timed event uses a y clamped
            // into the grid, so dragging above or below it stops at the first or last shown slot.
            if (IsTopEvent(item))
                time = day;
            else
                time = SlotAtY(day, Math.Max(gridTop, Math.Min(gridBottom - 1, location.Y)));

            return true;
        }

        protected override Rectangle NewEventBounds(DateTime start, DateTime end, bool allDay)
        {
            EnsureLayout();

            int column = days.IndexOf(start.Date);
            // If the start date is not visible, the first column is used.
            if (column < 0)
                column = 0;

            int left = ColumnLeft(column) + 2;
            int width = ColumnLeft(column + 1) - left - 6;

            if (allDay)
                return new Rectangle(left, bandTop + 2, width, bandRowHeight);

            // Scrolls before converting, so both y values use the new weekStartHour.
            EnsureTimeVisible(start);
            int y1 = TimeToY(start.Date, start);
            int y2 = TimeToY(start.Date, end);
            // A box is never shorter than one band row.
            return new Rectangle(left, y1, width, Math.Max(bandRowHeight, y2 - y1));
        }

        /// <summary>
        /// Scrolls the hours so that time is shown.
        /// </summary>
        void EnsureTimeVisible(DateTime time)
        {
            TimeSpan timeOfDay = time.TimeOfDay;

            // With a start of 8:00 and 10 shown hours, 6:15 scrolls to 6:00. 19:30 is at or after
            // 18:00, so the start becomes 19 - 10 + 1 = 10, showing 10:00 to 20:00.
            if (timeOfDay < weekStartHour)
                WeekStartHour = new TimeSpan(timeOfDay.Hours, 0, 0);
            else if (timeOfDay >= weekStartHour + TimeSpan.FromHours(ShownHours))
                WeekStartHour = new TimeSpan(timeOfDay.Hours - ShownHours + 1, 0, 0);

            EnsureLayout();
        }

        protected override bool MoveSelection(Keys key)
        {
            int slot = SlotMinutes;

            switch (key)
            {
                case Keys.Up:
                case Keys.Down:
                    // Up from the all-day band is declined. Down goes to the first shown slot of
                    // the same day.
                    if (selectionAllDay)
                    {
                        if (key == Keys.Up)
                            return false;

                        DateTime first = selectionStart.Date + weekStartHour;
                        SetSelection(first, first.AddMinutes(slot), false);
                    }
                    else
                    {
                        // Down starts at the old end and Up one slot before the old start. For
                        // example, 10:00 to 10:30 becomes 10:30 to 11:00, or 9:30 to 10:00.
                        DateTime start = key == Keys.Up ? selectionStart.AddMinutes(-slot) : selectionEnd;
                        // A move that would leave the day is declined, including Down from the
                        // last slot, whose end falls on the next midnight.
                        if (start.Date != selectionStart.Date)
                            return false;

                        SetSelection(start, start.AddMinutes(slot), false);
                    }
                    EnsureTimeVisible(selectionStart);
                    InvalidateLayout();
                    return true;

                case Keys.Left:
                case Keys.Right:
                    List<DateTime> visible = VisibleDays;
                    // IndexOf gives -1 when the selection's day is not visible, so Right then
                    // lands on the first visible day.
                    int index = visible.IndexOf(selectionStart.Date) + (key == Keys.Left ? -1 : 1);
                    DateTime newDay;
                    bool inView = index >= 0 && index < visible.Count;

                    if (inView)
                        newDay = visible[index];
                    else if (calendar.ActualViewType == controlCalendar.ViewType.Day)
                        newDay = selectionStart.Date.AddDays(key == Keys.Left ? -1 : 1);
                    else
                        newDay = key == Keys.Left ? visible[visible.Count - 1].AddDays(-7) : visible[0].AddDays(7);

                    // The time of day and length of the selection are kept on the new day.
                    SetSelection(newDay + selectionStart.TimeOfDay, newDay + selectionStart.TimeOfDay + (selectionEnd - selectionStart), selectionAllDay);
                    SelectDate(newDay, inView);
                    InvalidateLayout();
                    return true;
            }

            return false;
        }

        #endregion

        #region Scrolling

        public override void Scroll(object sender, ScrollEventArgs e)
        {
            // The scroll bar has already moved, so only the field is updated, with the same clamp
            // as the setter.
            weekStartHour = new TimeSpan(Math.Max(0, Math.Min(24 - ShownHours, e.NewValue)), 0, 0);
            InvalidateLayout();
        }

        public override void MouseWheel(object sender, MouseEventArgs e)
        {
            // Each 120 units of wheel delta move one hour, and any smaller movement still moves
            // one hour. A positive delta moves to earlier hours. Going through the setter keeps
            // the scroll bar in step.
            int hours = weekStartHour.Hours - Math.Sign(e.Delta) * Math.Max(1, Math.Abs(e.Delta) / 120);
            WeekStartHour = new TimeSpan(Math.Max(0, Math.Min(24 - ShownHours, hours)), 0, 0);
        }

        #endregion

        #region Drawing

        /// <summary>
        /// Drawn back to front: background, hour column, day columns, separator lines, selection,
        /// events, current-time line, drag frame. Later parts cover earlier ones.
        /// </summary>
        public override void Paint(object sender, PaintEventArgs e)
        {
            EnsureLayout();

            Graphics g = e.Graphics;
            IColorTheme theme = Theme;
            Font font = calendar.Font;
            Rectangle client = calendar.ClientRectangle;
            Rectangle grid = GridBounds;

            using (Brush brush = new SolidBrush(theme.CalendarBackground))
                g.FillRectangle(brush, client);

            DrawHours(g, theme, font);

            using (Font boldFont = new Font(font, FontStyle.Bold))
            {
                for (int column = 0; column < days.Count; column++)
                    DrawDay(g, theme, column, font, boldFont);
            }

            using (Pen pen = new Pen(theme.CalendarHeaderBorder))
            {
                g.DrawLine(pen, 0, headerHeight - 1, gridRight, headerHeight - 1);
                g.DrawLine(pen, 0, gridTop - 1, gridRight, gridTop - 1);
            }

            // The selection is hidden while dragging, since the drag frame shows the target
            // instead.
            if (hasSelection && !dragging)
            {
                int column = days.IndexOf(selectionStart.Date);
                if (column >= 0)
                {
                    int left = ColumnLeft(column) + 1;
                    int right = ColumnLeft(column + 1);

                    if (selectionAllDay)
                        FillSelection(g, new Rectangle(left, bandTop, right - left, gridTop - bandTop - 1));
                    else
                        FillSelection(g, Rectangle.Intersect(grid, new Rectangle(left, TimeToY(selectionStart.Date, selectionStart),
                            right - left, TimeToY(selectionStart.Date, selectionEnd) - TimeToY(selectionStart.Date, selectionStart))));
                }
            }

            foreach (EventBox box in eventBoxes)
            {
                if (box.Top)
                {
                    DrawEvent(g, box.Item, box.Bounds, !box.Item.IsAllDay, font);
                }
                else
                {
                    // Timed boxes are clipped to the grid, so a box near the top cannot paint over
                    // the band or the header.
                    g.SetClip(grid);
                    DrawEvent(g, box.Item, box.Bounds, true, font);
                    g.ResetClip();
                }
            }

            DrawCurrentTime(g, theme, grid);

            if (dragging && dragItem != null)
                DrawDragFrame(g);
        }

        void DrawHours(Graphics g, IColorTheme theme, Font font)
        {
            Rectangle column = new Rectangle(0, gridTop, hourColumnWidth, gridBottom - gridTop);

            using (Brush brush = new SolidBrush(theme.CalendarHoursBackground))
                g.FillRectangle(brush, column);

            using (Pen pen = new Pen(theme.CalendarGridDarkLine))
            {
                // One labelled line per hour from the start hour, stopping at the first line that
                // would fall below the grid.
                for (int hour = weekStartHour.Hours; hour < 24; hour++)
                {
                    int y = gridTop + (int)Math.Round((hour - weekStartHour.Hours) * hourHeight);
                    if (y >= gridBottom)
                        break;

                    g.DrawLine(pen, 4, y, hourColumnWidth - 4, y);
                    TextRenderer.DrawText(g, FormatHour(hour), font, new Rectangle(0, y + 1, hourColumnWidth - 6, font.Height + 2),
                        theme.CalendarHoursFontColor, TextFormatFlags.Right | TextFormatFlags.Top | TextFormatFlags.NoPrefix);
                }

                g.DrawLine(pen, hourColumnWidth - 1, 0, hourColumnWidth - 1, gridBottom);
            }
        }

        void DrawDay(Graphics g, IColorTheme theme, int column, Font font, Font boldFont)
        {
            DateTime day = days[column];
            bool today = day == DateTime.Today;
            int left = ColumnLeft(column);
            int right = ColumnLeft(column + 1);
            int width = right - left;

            // Header with the name of the day.
            Rectangle header = new Rectangle(left, 0, width, headerHeight - 1);
            if (header.Width > 0)
            {
                using (Brush brush = new LinearGradientBrush(new Rectangle(header.X, header.Y, header.Width, header.Height + 1),
                    today ? theme.CalendarMonthViewTodayHeaderStart : theme.CalendarHeaderStart,
                    today ? theme.CalendarMonthViewTodayHeaderEnd : theme.CalendarHeaderEnd, LinearGradientMode.Vertical))
                    g.FillRectangle(brush, header);

                string text = day.ToString("dddd d", CultureInfo.CurrentCulture);
                // The long name is measured in bold, the widest font it may use, and the short
                // form is used if it does not fit. EndEllipsis trims even the short form if the
                // column is too narrow.
                if (TextRenderer.MeasureText(text, boldFont).Width > width - 4)
                    text = day.ToString("ddd d", CultureInfo.CurrentCulture);

                TextRenderer.DrawText(g, text, today ? boldFont : font, header, theme.CalendarHeaderFontDark,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            }

            // The band of all-day events.
            using (Brush brush = new SolidBrush(today ? theme.CalendarActiveDayBackground : theme.CalendarSubheaderBackground))
                g.FillRectangle(brush, left, bandTop, width, gridTop - bandTop - 1);

            // The hours: working hours of working days in the calendar background, the rest
            // darker.
            using (Brush brush = new SolidBrush(theme.CalendarNonWorkingHoursBackground))
                g.FillRectangle(brush, left, gridTop, width, gridBottom - gridTop);

            // WorkDays is indexed by DayOfWeek, where Sunday is 0. The working-hours area is
            // clamped to the grid before it is repainted in the lighter colour.
            if (calendar.WorkDays[(int)day.DayOfWeek])
            {
                int y1 = Math.Max(gridTop, TimeToY(day, day + calendar.WorkTimeStart.TimeOfDay));
                int y2 = Math.Min(gridBottom, TimeToY(day, day + calendar.WorkTimeEnd.TimeOfDay));

                if (y2 > y1)
                {
                    using (Brush brush = new SolidBrush(today ? theme.CalendarActiveDayBackground : theme.CalendarBackground))
                        g.FillRectangle(brush, left, y1, width, y2 - y1);
                }
            }

            using (Pen strong = new Pen(theme.CalendarGridStrongLine))
            using (Pen light = new Pen(theme.CalendarGridLightLine))
            using (Pen dark = new Pen(theme.CalendarGridDarkLine))
            {
                int slot = SlotMinutes;
                // One line per slot from the start hour. Since slots divide an hour and the start
                // is a whole hour, every hour gets a strong line.
                for (int minutes = (int)weekStartHour.TotalMinutes; minutes < 24 * 60; minutes += slot)
                {
                    int y = TimeToY(day, day.AddMinutes(minutes));
                    if (y >= gridBottom)
                        break;

                    g.DrawLine(minutes % 60 == 0 ? strong : light, left, y, right, y);
                }

                // The right border of the column runs from the top of the header to the bottom of
                // the grid.
                g.DrawLine(dark, right - 1, 0, right - 1, gridBottom);
            }
        }

        void DrawCurrentTime(Graphics g, IColorTheme theme, Rectangle grid)
        {
            DateTime now = DateTime.Now;
            // Drawn only when today is visible and the current time falls inside the shown hours.
            int column = days.IndexOf(now.Date);
            if (column < 0)
                return;

            int y = TimeToY(now.Date, now);
            if (y < grid.Top || y >= grid.Bottom)
                return;

            using (Pen pen = new Pen(theme.CalendarCurrentTimeLine, 2))
                g.DrawLine(pen, ColumnLeft(column), y, ColumnLeft(column + 1) - 1, y);
        }

        void DrawDragFrame(Graphics g)
        {
            // The frame keeps the dragged event's length. A band event covers every visible day
            // the moved event touches. A timed event is cut at the next midnight and is drawn at
            // least one band row tall.
            TimeSpan duration = dragItem.EndLocal - dragItem.StartLocal;

            if (IsTopEvent(dragItem))
            {
                int first = -1, last = -1;
                for (int i = 0; i < days.Count; i++)
                {
                    if (CalendarLayout.IsOnDay(dragNewStart, dragNewStart + duration, days[i]))
                    {
                        if (first < 0)
                            first = i;
                        last = i;
                    }
                }

                if (first >= 0)
                    DrawDragFrame(g, new Rectangle(ColumnLeft(first) + 2, bandTop + 2, ColumnLeft(last + 1) - ColumnLeft(first) - 4, bandRowHeight - 2));
                return;
            }

            DateTime day = dragNewStart.Date;
            int column = days.IndexOf(day);
            if (column < 0)
                return;

            DateTime end = dragNewStart + duration;
            if (end > day.AddDays(1))
                end = day.AddDays(1);

            int left = ColumnLeft(column) + 2;
            int y1 = TimeToY(day, dragNewStart);
            int y2 = Math.Max(y1 + bandRowHeight, TimeToY(day, end));

            Rectangle bounds = Rectangle.Intersect(GridBounds, new Rectangle(left, y1, ColumnLeft(column + 1) - left - 6, y2 - y1));
            if (bounds.Width > 0 && bounds.Height > 0)
                DrawDragFrame(g, bounds);
        }

        #endregion
    }
}
