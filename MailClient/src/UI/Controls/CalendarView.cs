using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using MailClient.Schedule.Recurrence;
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Event;
using MailClient.UI.Controls.Calendar;
using MailClient.UI.Forms;
using MailClient.UI.Schedule;
using MailClient.UI.Themes;

namespace MailClient.UI.Controls
{
    /// <summary>
    /// One way of drawing the calendar (the hour grid of days, or the weeks of a month). The
    /// calendar control routes its paint, size, scroll, mouse, key, text box and drag events to
    /// the active view. The view reads the events of the folder query from the calendar's cached
    /// events, lets the user select an event or a time, open or create an event, type the subject
    /// of a new event into the in-place text box and drag an event to another time.
    /// </summary>
    public abstract class CalendarView
    {
        /// <summary>
        /// An event as laid out for drawing and hit testing.
        /// </summary>
        protected class EventBox
        {
            public EventItem Item;
            public Rectangle Bounds;
            public bool Top;

            public EventBox(EventItem item, Rectangle bounds, bool top)
            {
                Item = item;
                Bounds = bounds;
                Top = top;
            }
        }

        protected readonly controlCalendar calendar;
        protected readonly AlphaBlendTextBox textBox;
        protected readonly UnselectableScrollbar scrollBar;

        protected readonly List<EventBox> eventBoxes = new List<EventBox>();
        protected bool layoutDirty = true;

        int updateCount;

        // Set while the view itself changes the calendar's selected date, so the visible part
        // stays where it is.
        bool selectingInView;
        bool refreshVisiblePart = true;

        // The time (or the days, when selectionAllDay) the user selected; a new event gets it.
        protected bool hasSelection;
        protected DateTime selectionStart;
        protected DateTime selectionEnd;
        protected bool selectionAllDay;
        DateTime selectionAnchor;
        bool selectingRange;

        // The new event whose subject is being typed into the text box.
        DateTime newEventStart;
        DateTime newEventEnd;
        bool newEventAllDay;
        bool editingNewEvent;

        // Moving an event with the mouse.
        protected EventItem dragItem;
        protected bool dragging;
        protected DateTime dragNewStart;
        Point dragOrigin;
        DateTime dragAnchor;

        DateTime selectedDateTimeByRightClick = DateTime.MinValue;

        Dictionary<Color, ColorPreset> presets = new Dictionary<Color, ColorPreset>();

        protected CalendarView(controlCalendar calendar, AlphaBlendTextBox textBox, UnselectableScrollbar scrollBar)
        {
            this.calendar = calendar;
            this.textBox = textBox;
            this.scrollBar = scrollBar;

            textBox.Visible = false;

            calendar.SelectedDateChanged += new EventHandler(calendar_SelectedDateChanged);
            calendar.ViewTypeChanged += new controlCalendar.DelegateViewTypeChanged(calendar_ViewTypeChanged);
            calendar.ShowWorkDaysChanged += new EventHandler(calendar_ShowWorkDaysChanged);
            calendar.NewItems += new EventHandler<ItemEventArgs<EventItem>>(calendar_ItemsChanged);
            calendar.RemoveItems += new EventHandler<ItemEventArgs<EventItem>>(calendar_ItemsChanged);
            calendar.RefreshItems += new EventHandler<ItemEventArgs<EventItem>>(calendar_ItemsChanged);
            calendar.ChangedActiveFolder += new EventHandler<FolderEventArgs>(calendar_ChangedActiveFolder);
        }

        /// <summary>
        /// Whether the calendar shows this view now.
        /// </summary>
        protected abstract bool IsActive { get; }

        /// <summary>
        /// The time of the slot (or the day) last right-clicked; DateTime.MinValue when the right
        /// click was not on a time.
        /// </summary>
        public DateTime SelectedDateTimeByRightClick
        {
            get { return selectedDateTimeByRightClick; }
        }

        #region Visible part

        /// <summary>
        /// Works out the days to show from the calendar's selected date. Returns whether they
        /// changed.
        /// </summary>
        protected abstract bool UpdateVisiblePart(bool fromView);

        /// <summary>
        /// The time intervals whose events the folder query must fetch.
        /// </summary>
        public abstract TimeInterval[] GenerateVisibleIntervals();

        /// <summary>
        /// Works out the visible part again and queries the folder for it even when it did not
        /// change (after a change of settings such as the first day of the week).
        /// </summary>
        public void ForceVisiblePortionUpdate()
        {
            if (!IsActive)
                return;

            UpdateVisiblePart(false);
            refreshVisiblePart = false;
            ConfigureScrollBar();
            calendar.UpdateFolderQuery();
            InvalidateLayout();
        }

        void calendar_SelectedDateChanged(object sender, EventArgs e)
        {
            if (!IsActive)
                return;

            bool force = refreshVisiblePart;
            refreshVisiblePart = false;

            if (force)
            {
                LayoutScrollBar();
                ConfigureScrollBar();
            }

            if (UpdateVisiblePart(selectingInView && !force) || force)
                calendar.UpdateFolderQuery();

            InvalidateLayout();
        }

        void calendar_ViewTypeChanged(bool refreshvisibledays)
        {
            CancelDrag();
            CancelTextBox();

            if (!IsActive)
                return;

            // With refreshvisibledays the selected-date change that follows sets the days and
            // queries; otherwise the calendar set the days itself and queries them.
            if (refreshvisibledays)
                refreshVisiblePart = true;

            hasSelection = false;
            LayoutScrollBar();
            ConfigureScrollBar();
            InvalidateLayout();
        }

        void calendar_ShowWorkDaysChanged(object sender, EventArgs e)
        {
            if (!IsActive)
                return;

            if (UpdateVisiblePart(false))
                calendar.UpdateFolderQuery();

            InvalidateLayout();
        }

        void calendar_ItemsChanged(object sender, ItemEventArgs<EventItem> e)
        {
            InvalidateLayout();
        }

        void calendar_ChangedActiveFolder(object sender, FolderEventArgs e)
        {
            InvalidateLayout();
        }

        /// <summary>
        /// Changes the calendar's selected date without moving the visible part, unless the day
        /// lies outside it.
        /// </summary>
        protected void SelectDate(DateTime day, bool keepVisiblePart)
        {
            if (calendar.SelectedDate == day.Date)
                return;

            selectingInView = keepVisiblePart;
            try
            {
                calendar.SelectedDate = day;
            }
            finally
            {
                selectingInView = false;
            }
        }

        #endregion

        #region Updates and layout

        public void BeginUpdate()
        {
            updateCount++;
        }

        public void EndUpdate()
        {
            if (updateCount > 0)
                updateCount--;

            if (updateCount == 0)
                InvalidateLayout();
        }


        protected void InvalidateLayout()
        {
            layoutDirty = true;

            if (IsActive && updateCount == 0)
                calendar.Invalidate();
        }

        protected void EnsureLayout()
        {
            if (layoutDirty)
            {
                layoutDirty = false;
                eventBoxes.Clear();
                Layout(calendar.ClientRectangle);
            }
        }

        /// <summary>
        /// Computes the positions of the grid and of the events for the given client area and
        /// fills eventBoxes.
        /// </summary>
        protected abstract void Layout(Rectangle client);

        /// <summary>
        /// The events of the folder query; none before a folder is set.
        /// </summary>
        protected IList<EventItem> Events
        {
            get
            {
                IList<EventItem> events = calendar.CachedEvents;
                if (events == null)
                    return new List<EventItem>();

                return new List<EventItem>(events);
            }
        }

        protected static bool IsTopEvent(EventItem item)
        {
            return CalendarLayout.IsTopEvent(item.StartLocal, item.EndLocal, item.IsAllDay);
        }

        public virtual void Resize(object sender, EventArgs e)
        {
            if (IsActive)
                LayoutScrollBar();

            InvalidateLayout();
        }

        /// <summary>
        /// Puts the scroll bar at the right edge beside the part it scrolls.
        /// </summary>
        protected abstract void LayoutScrollBar();

        /// <summary>
        /// Sets the scroll bar's range and position for this view.
        /// </summary>
        protected abstract void ConfigureScrollBar();

        public abstract void Scroll(object sender, ScrollEventArgs e);

        public abstract void MouseWheel(object sender, MouseEventArgs e);

        public abstract void Paint(object sender, PaintEventArgs e);

        #endregion

        #region Hit testing

        /// <summary>
        /// The event drawn at location, the topmost when several are; null when none is.
        /// </summary>
        public EventItem GetEventAtLocation(Point location)
        {
            EnsureLayout();

            for (int i = eventBoxes.Count - 1; i >= 0; i--)
            {
                if (eventBoxes[i].Bounds.Contains(location))
                    return eventBoxes[i].Item;
            }

            return null;
        }

        /// <summary>
        /// The day at location; false when location is on no day.
        /// </summary>
        public bool GetDayAtLocation(Point location, out DateTime day)
        {
            DateTime end;
            bool allDay;
            bool found = SlotAtLocation(location, out day, out end, out allDay);
            day = day.Date;
            return found;
        }

        /// <summary>
        /// The slot at location as a selection: a time range in the hour grid, or whole days.
        /// Returns false when location is on no day.
        /// </summary>
        protected abstract bool SlotAtLocation(Point location, out DateTime start, out DateTime end, out bool allDay);

        /// <summary>
        /// The time location stands for when item is dragged there: a slot for timed events in
        /// the hour grid, a day otherwise.
        /// </summary>
        protected abstract bool DragTimeAtLocation(EventItem item, Point location, out DateTime time);

        /// <summary>
        /// Where the text box for the subject of a new event from start to end goes.
        /// </summary>
        protected abstract Rectangle NewEventBounds(DateTime start, DateTime end, bool allDay);

        /// <summary>
        /// Moves the selection for an arrow key; returns false when the key does not move it.
        /// </summary>
        protected abstract bool MoveSelection(Keys key);

        #endregion

        #region Mouse

        public virtual void MouseDown(object sender, MouseEventArgs e)
        {
            calendar.Focus();
            CommitTextBox();

            EventItem item = GetEventAtLocation(e.Location);

            if (e.Button == MouseButtons.Right)
            {
                DateTime start, end;
                bool allDay;
                selectedDateTimeByRightClick = SlotAtLocation(e.Location, out start, out end, out allDay) ? start : DateTime.MinValue;

                if (item != null && !calendar.SelectedEventsContainsItem(item))
                {
                    calendar.SelectedEvent = item;
                    calendar.Invalidate();
                }

                calendar.ShowContextMenu(item);
                return;
            }

            if (e.Button != MouseButtons.Left)
                return;

            if (item != null)
            {
                hasSelection = false;

                if ((Control.ModifierKeys & Keys.Control) != 0)
                {
                    if (calendar.SelectedEventsContainsItem(item))
                        calendar.RemoveSelectedEvent(item);
                    else
                        calendar.AddSelectedEvent(item);
                }
                else
                {
                    if (!calendar.SelectedEventsContainsItem(item))
                        calendar.SelectedEvent = item;
                    else
                        calendar.AddSelectedEvent(item);

                    if (e.Clicks == 1 && DragTimeAtLocation(item, e.Location, out dragAnchor))
                    {
                        dragItem = item;
                        dragOrigin = e.Location;
                        dragNewStart = item.StartLocal;
                    }
                }

                calendar.Invalidate();
                return;
            }

            DateTime slotStart, slotEnd;
            bool slotAllDay;
            if (SlotAtLocation(e.Location, out slotStart, out slotEnd, out slotAllDay))
            {
                calendar.SelectedEvent = null;
                SetSelection(slotStart, slotEnd, slotAllDay);
                selectionAnchor = slotStart;
                selectingRange = true;
                SelectDate(slotStart, true);
                calendar.Invalidate();
            }
        }

        public virtual void MouseMove(object sender, MouseEventArgs e)
        {
            if (dragItem != null && (e.Button & MouseButtons.Left) != 0)
            {
                if (!dragging)
                {
                    Size dragSize = SystemInformation.DragSize;
                    if (Math.Abs(e.X - dragOrigin.X) <= dragSize.Width / 2 && Math.Abs(e.Y - dragOrigin.Y) <= dragSize.Height / 2)
                        return;

                    dragging = true;
                    calendar.Cursor = Cursors.SizeAll;
                }

                DateTime time;
                if (DragTimeAtLocation(dragItem, e.Location, out time))
                {
                    DateTime newStart = dragItem.StartLocal + (time - dragAnchor);
                    if (newStart != dragNewStart)
                    {
                        dragNewStart = newStart;
                        calendar.Invalidate();
                    }
                }

                return;
            }

            if (selectingRange && (e.Button & MouseButtons.Left) != 0)
            {
                DateTime start, end;
                bool allDay;
                if (SlotAtLocation(e.Location, out start, out end, out allDay) && allDay == selectionAllDay)
                {
                    // The range runs from the slot first clicked to the slot under the mouse,
                    // whichever way the mouse went.
                    if (start < selectionAnchor)
                        SetSelection(start, selectionAnchor + (end - start), allDay);
                    else
                        SetSelection(selectionAnchor, end, allDay);

                    calendar.Invalidate();
                }
                return;
            }

            calendar.Cursor = GetEventAtLocation(e.Location) != null ? Cursors.Hand : Cursors.Default;
        }

        public virtual void MouseUp(object sender, MouseEventArgs e)
        {
            selectingRange = false;

            if (dragItem == null)
                return;

            EventItem item = dragItem;
            bool moved = dragging && dragNewStart != item.StartLocal;
            DateTime newStart = dragNewStart;

            CancelDrag();

            if (moved)
                MoveEvent(item, newStart);
        }

        public virtual void MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;

            CancelDrag();

            EventItem item = GetEventAtLocation(e.Location);
            if (item != null)
            {
                CommonOperations.ShowEditScheduleObjectDialog(item);
                return;
            }

            DateTime start, end;
            bool allDay;
            if (SlotAtLocation(e.Location, out start, out end, out allDay) && calendar.Folder != null && calendar.Folder.ActiveFolder != null)
                formEvent.ShowEventForm(calendar.Folder.ActiveFolder, start, allDay);
        }

        public virtual void MouseEnter(object sender, EventArgs e)
        {
        }

        public virtual void MouseLeave(object sender, EventArgs e)
        {
            if (!dragging)
                calendar.Cursor = Cursors.Default;
        }

        /// <summary>
        /// A drag of an event ends when Escape is pressed.
        /// </summary>
        public void QueryContinueDrag(QueryContinueDragEventArgs e)
        {
            if (e.EscapePressed)
            {
                CancelDrag();
                e.Action = DragAction.Cancel;
            }
        }

        protected void CancelDrag()
        {
            bool wasDragging = dragging;

            dragItem = null;
            dragging = false;
            calendar.Cursor = Cursors.Default;

            if (wasDragging)
                calendar.Invalidate();
        }

        /// <summary>
        /// Moves item so that it starts at newStart (local time), keeping its length; an
        /// occurrence of a recurring event is moved alone.
        /// </summary>
        protected virtual void MoveEvent(EventItem item, DateTime newStart)
        {
            TimeSpan duration = item.EndLocal - item.StartLocal;

            item.SetStartAndEndLocal(newStart, newStart + duration);
            InvalidateLayout();
        }

        /// <summary>
        /// The selected event was removed from the folder: a drag of it stops.
        /// </summary>
        public void RemovingSelectedEvent()
        {
            if (dragItem != null && dragItem.Equals(calendar.SelectedEvent))
                CancelDrag();
        }

        #endregion

        #region Keyboard and the text box

        protected void SetSelection(DateTime start, DateTime end, bool allDay)
        {
            hasSelection = true;
            selectionStart = start;
            selectionEnd = end;
            selectionAllDay = allDay;
        }

        public virtual void KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Escape:
                    CancelDrag();
                    break;
                case Keys.Delete:
                    if (!e.Shift)
                    {
                        calendar.DeleteSelected();
                        e.Handled = true;
                    }
                    break;
                case Keys.Enter:
                    if (calendar.SelectedEvent != null)
                    {
                        CommonOperations.ShowEditScheduleObjectDialog(calendar.SelectedEvent);
                        e.Handled = true;
                    }
                    break;
                case Keys.Left:
                case Keys.Right:
                case Keys.Up:
                case Keys.Down:
                    if (calendar.SelectedEvent != null && !hasSelection)
                    {
                        SetSelection(calendar.SelectedEvent.StartLocal.Date, calendar.SelectedEvent.StartLocal.Date.AddDays(1), true);
                        calendar.SelectedEvent = null;
                    }

                    if (hasSelection && MoveSelection(e.KeyCode))
                    {
                        calendar.SelectedEvent = null;
                        calendar.Invalidate();
                    }
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Typing on a selected time opens the text box for the subject of a new event there,
        /// starting with the typed character.
        /// </summary>
        public virtual void KeyPress(object sender, KeyPressEventArgs e)
        {
            if (char.IsControl(e.KeyChar) || editingNewEvent || !hasSelection)
                return;

            if (calendar.Folder == null || calendar.Folder.ActiveFolder == null)
                return;

            BeginNewEvent(e.KeyChar.ToString());
            e.Handled = true;
        }

        void BeginNewEvent(string text)
        {
            newEventStart = selectionStart;
            newEventEnd = selectionEnd;
            newEventAllDay = selectionAllDay;
            editingNewEvent = true;

            ColorPreset preset = GetPreset(calendar.Folder.ActiveFolder);
            Rectangle bounds = NewEventBounds(newEventStart, newEventEnd, newEventAllDay);

            textBox.BackAlpha = 255;
            textBox.BackColor = preset.ActiveBackgroundLeft;
            textBox.ForeColor = preset.ContentText;
            textBox.Bounds = new Rectangle(bounds.X + 2, bounds.Y + 2, Math.Max(20, bounds.Width - 4), textBox.Height);
            textBox.Text = text;
            textBox.Visible = true;
            textBox.BringToFront();
            textBox.Focus();
            textBox.SelectionStart = textBox.Text.Length;
            textBox.SelectionLength = 0;
        }

        public virtual void TextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                CommitTextBox();
                calendar.Focus();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
            else if (e.KeyCode == Keys.Escape)
            {
                CancelTextBox();
                calendar.Focus();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// The text box or the window lost the focus: a typed subject becomes an event, and a
        /// drag stops.
        /// </summary>
        public virtual void Leave(object sender, EventArgs e)
        {
            CommitTextBox();
            CancelDrag();
        }

        /// <summary>
        /// Creates the event whose subject was typed, in the active folder of the calendar, and
        /// selects it. An empty subject creates nothing.
        /// </summary>
        protected void CommitTextBox()
        {
            if (!editingNewEvent)
                return;

            string subject = textBox.Text.Trim();
            CancelTextBox();

            Folder folder = calendar.Folder != null ? calendar.Folder.ActiveFolder : null;
            if (subject.Length == 0 || folder == null)
                return;

            EventItem item = new EventItem();
            item.Summary = subject;
            if (newEventAllDay)
                item.SetStartAndEndLocal(newEventStart.Date, newEventEnd.Date > newEventStart.Date ? newEventEnd.Date : newEventStart.Date.AddDays(1));
            else
                item.SetStartAndEndLocal(newEventStart, newEventEnd);

            folder.EventItems.Add(item);

            hasSelection = false;
            calendar.SelectedEvent = item;
            InvalidateLayout();
        }

        protected void CancelTextBox()
        {
            if (!editingNewEvent)
                return;

            editingNewEvent = false;
            textBox.Visible = false;
            textBox.Text = "";
        }

        #endregion

        #region Drawing

        protected ColorPreset GetPreset(Folder folder)
        {
            Color color = folder != null ? folder.Color : ColorPreset.Default.BaseColor;

            ColorPreset preset;
            if (!presets.TryGetValue(color, out preset))
            {
                preset = new ColorPreset(color);
                presets.Add(color, preset);
            }

            return preset;
        }

        protected bool IsInActiveFolder(EventItem item)
        {
            Folder active = calendar.Folder != null ? calendar.Folder.ActiveFolder : null;

            return active == null || active.Equals(item.Folder);
        }

        /// <summary>
        /// Draws an event: a header in the folder's colour with the time (when showTime) and the
        /// subject and the event's icons, and below it, when the box is high enough, the place.
        /// Selected events get a strong border; events of other folders than the active one are
        /// paler.
        /// </summary>
        protected void DrawEvent(Graphics g, EventItem item, Rectangle bounds, bool showTime, Font font)
        {
            if (bounds.Width <= 2 || bounds.Height <= 2)
                return;

            ColorPreset preset = GetPreset(item.Folder);
            bool active = IsInActiveFolder(item);
            bool selected = calendar.SelectedEventsContainsItem(item);

            Color left = selected ? preset.ActiveBackgroundLeft : active ? preset.BackgroundLeft : preset.NonActiveFolderBackgroundLeft;
            Color right = selected ? preset.ActiveBackgroundRight : active ? preset.BackgroundRight : preset.NonActiveFolderBackgroundRight;

            using (Brush brush = new LinearGradientBrush(bounds, left, right, LinearGradientMode.Horizontal))
                g.FillRectangle(brush, bounds);

            int headerHeight = Math.Min(bounds.Height, font.Height + 2);
            Rectangle header = new Rectangle(bounds.X, bounds.Y, bounds.Width, headerHeight);

            using (Brush brush = new SolidBrush(active ? preset.Header : preset.NonActiveFolderHeader))
                g.FillRectangle(brush, header);

            string label = item.Summary;
            if (showTime && !item.IsAllDay)
                label = FormatTime(item.StartLocal) + " " + label;

            Color headerText = active ? preset.HeaderText : preset.NonActiveFolderHeaderText;
            TextFormatFlags flags = TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine;
            Size labelSize = TextRenderer.MeasureText(g, label, font, header.Size, flags);
            TextRenderer.DrawText(g, label, font, new Rectangle(header.X + 2, header.Y, header.Width - 4, header.Height), headerText, flags);

            HeaderIconsManager.Instance.Draw(item, g, header, Math.Min(labelSize.Width + 2, header.Width), active);

            if (bounds.Height > headerHeight + font.Height && !string.IsNullOrEmpty(item.Location))
            {
                Rectangle body = new Rectangle(bounds.X + 2, header.Bottom + 1, bounds.Width - 4, bounds.Height - headerHeight - 2);
                TextRenderer.DrawText(g, item.Location, font, body, active ? preset.ContentText : preset.NonActiveFolderContentText,
                    TextFormatFlags.Left | TextFormatFlags.Top | TextFormatFlags.WordBreak | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            }

            // A selected event is framed in the colour of its header text, which stands out against
            // the header.
            Color border = selected ? preset.HeaderText : !active ? preset.NonActiveFolderEventBorder : preset.NonactiveEventBorder;
            using (Pen pen = new Pen(border, selected ? 2 : 1))
            {
                pen.Alignment = PenAlignment.Inset;
                g.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
            }
        }

        /// <summary>
        /// Draws where a dragged event would go.
        /// </summary>
        protected void DrawDragFrame(Graphics g, Rectangle bounds)
        {
            using (Brush brush = new SolidBrush(Color.FromArgb(60, SystemColors.Highlight)))
                g.FillRectangle(brush, bounds);

            using (Pen pen = new Pen(SystemColors.Highlight, 2))
            {
                pen.DashStyle = DashStyle.Dash;
                g.DrawRectangle(pen, bounds.X + 1, bounds.Y + 1, bounds.Width - 2, bounds.Height - 2);
            }
        }

        protected void FillSelection(Graphics g, Rectangle bounds)
        {
            using (Brush brush = new SolidBrush(Color.FromArgb(90, SystemColors.Highlight)))
                g.FillRectangle(brush, bounds);
        }

        protected string FormatTime(DateTime time)
        {
            return time.ToString(calendar.Use12HoursMode ? "h:mm tt" : "H:mm", System.Globalization.CultureInfo.CurrentCulture);
        }

        protected static IColorTheme Theme
        {
            get { return ThemeManager.Instance.ActiveTheme; }
        }

        #endregion
    }
}
