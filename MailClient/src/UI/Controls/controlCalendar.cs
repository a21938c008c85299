/*
 * Shows event items from a search folder either in a week-style grid, used for both day and week
 * modes, or in a month grid, and passes paint, mouse, keyboard, scroll and drag handling to
 * whichever of the two view objects matches the current view type. Setting Folder builds a
 * filtered copy of that folder and narrows it with a query made from the view's visible time
 * intervals plus an optional Filter. It also keeps a sorted cached view whose changes are raised
 * again as NewItems, RemoveItems and RefreshItems. A selection list, whose first entry is the
 * primary SelectedEvent, drives the delete, move, copy, clipboard, flag, print and save actions,
 * and deletions fill two lists that Undo and Redo hand items back and forth between. The control
 * also reads work-day and week settings, fetches weather for a stored or looked-up location, and
 * shows an event or forecast balloon once the pointer comes to rest.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Event;
using MailClient.UI.Controls.Calendar;
using MailClient.UI.BalloonDetail;
using MailClient.Schedule;
using MailClient.Schedule.Recurrence;
using MailClient.Actions;
using MailClient.MemoryManagement;
using MailClient.Schedule.ICalendar;
using MailClient.UI.Forms;
using MailClient.UI.Schedule.Recurrence;
using MailClient.UI.Schedule;
using MailClient.AddressFormats;
using MailClient.AddressFormats.String;
using MailClient.Utils;
using MailClient.Attachments;
using MailClient.Common;
using MailClient.Importers.Ics;
using MailClient.Configuration;
using MailClient.Categories;
using MailClient.UI.Controls.ToolStripControls;
using MailClient.UI.Forms.PrintingForms;
using MailClient.Storage.Query;
using MailClient.UI.Controls.Calendar.DateTimePicker;
using MailClient.UI.Forms.MoveCopyFolderForms;

namespace MailClient.UI.Controls
{
	/// <summary>
	/// Defines data-bound calendar view; displays items and permits user to create new items and update existing items 
    /// and reschedule items in the calendar
	/// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
	public class controlCalendar : UserControl, IUIDispatcher, ICategoryGroupEditable
    {
        /// <summary>
        /// Undo state reported through UndoStatusChanged: CanUseUndo after a delete or a Redo,
        /// CanUseRedo after an Undo, and CannotUseUndo after ResetUndo.
        /// </summary>
        public enum UndoStatus
        {
            CanUseUndo,
            CannotUseUndo,
            CanUseRedo
        }

        /// <summary>
        /// Day and Week are both drawn by weekCalendarView, and Month by monthCalendarView (see
        /// activeView).
        /// </summary>
        public enum ViewType
        {
            Day,
            Week,
            Month
        }

        public delegate void DelegateUndoStatusChanged(UndoStatus undostatus);
        /// <summary>
        /// ActualViewType passes true. ToggleVisibleDay and SetVisibleDaysRange pass false, because
        /// they have already filled visibleDays themselves before switching to Day.
        /// </summary>
        public delegate void DelegateViewTypeChanged(bool refreshvisibledays);

        public event EventHandler SelectedDateChanged;
        public event EventHandler ShownHoursChanged;
        public event DelegateViewTypeChanged ViewTypeChanged;
        public event EventHandler ShowWorkDaysChanged;

        /// <summary>
        /// Raised from RefreshCachedEvents and cachedEvents_CollectionChanged, so subscribers
        /// follow the cached view's contents without reading the folder directly.
        /// </summary>
        public event EventHandler<ItemEventArgs<EventItem>> NewItems;
        public event EventHandler<ItemEventArgs<EventItem>> RemoveItems;
        public event EventHandler<ItemEventArgs<EventItem>> RefreshItems;
        public event EventHandler<FolderEventArgs> ChangedActiveFolder;
        public event EventHandler FolderRefresh;

        /// <summary>
        /// Handlers get the new status as an argument; in Undo and Redo the event is raised before
        /// undoStatus is assigned.
        /// </summary>
        public event DelegateUndoStatusChanged UndoStatusChanged;
        public event EventHandler CalendarPreferencesChanged;

        public UndoStatus CurrentUndoStatus
        {
            get { return undoStatus; }
        }

        /// <summary>
        /// Sorted view over filteredFolder, rebuilt by RefreshCachedEvents whenever Folder is set;
        /// its CollectionChanged is hooked and unhooked together with the folder callbacks.
        /// </summary>
        private IItemCollectionView<EventItem> cachedEvents = null;

        internal IItemCollectionView<EventItem> CachedEvents
        {
            get { return cachedEvents; }
        }

        /// <summary>
        /// Folder as assigned by the caller; the control queries and edits through filteredFolder,
        /// which is derived from it.
        /// </summary>
        SearchFolder baseFolder;
        internal SearchFolder filteredFolder;

        /// <summary>
        /// Extra condition combined with the visible-interval query in UpdateFolderQuery; the
        /// Folder setter resets it to null.
        /// </summary>
        QueryCondition filter;

        const int WM_CUT = 0x0300;
        const int WM_COPY = 0x0301;
        const int WM_PASTE = 0x0302;
        const int WM_CLEAR = 0x0303;
        const int WM_UNDO = 0x0304;

        /// <summary>
        /// Index 0 holds the primary event returned by SelectedEvent; AddSelectedEvent inserts at
        /// the front to keep that order.
        /// </summary>
        List<EventItem> selectedEvents;
        /// <summary>
        /// Items removed by the last delete or Redo, which Undo puts back into the folder.
        /// undeletedEvents holds the items an Undo restored, which Redo removes again.
        /// </summary>
        List<EventItem> deletedEvents;
        List<EventItem> undeletedEvents;
        /// <summary>
        /// The event passed to ShowContextMenu, or null for empty space; the Open, Save As, Delete
        /// and iCalendar menu handlers act on it.
        /// </summary>
        EventItem contextMenuEvent;
        UndoStatus undoStatus = UndoStatus.CannotUseUndo;
        /// <summary>
        /// Set while this control adds or removes items for delete, Undo or Redo. While it is set,
        /// ResetUndo returns without clearing the undo lists.
        /// </summary>
        bool deletingEvent;
        /// <summary>
        /// True only while ActualViewType raises ViewTypeChanged, so handlers can tell that a view
        /// switch is in progress.
        /// </summary>
        public bool ChangingView;
        /// <summary>
        /// Number of SelectedEventsBeginUpdate calls not yet matched; SelectedEventsEndUpdate
        /// counts it back down to zero.
        /// </summary>
        internal int beginUpdateCount;

        /// <summary>
        /// Grid step in minutes, 15 by default. The GridHeight setter makes the active view lay
        /// itself out again.
        /// </summary>
        int gridHeightInMinutes;
        WeekCalendarView weekCalendarView;
        MonthCalendarView monthCalendarView;
        ViewType activeViewType;
        /// <summary>
        /// Days shown in Day mode, kept sorted by ToggleVisibleDay and in date order by
        /// SetVisibleDaysRange; the public getter hands out this same list.
        /// </summary>
        List<DateTime> visibleDays;
        DateTime workTimeStart;
        DateTime workTimeEnd;
        /// <summary>
        /// Number of hours the week grid shows at once, 8 by default; the ShownHours setter moves
        /// WeekStartHour so the window stays within one day.
        /// </summary>
        int shownHours;
        /// <summary>
        /// Indexed by DayOfWeek value, so index 0 is Sunday; filled by RefreshWorkDaysSettings.
        /// </summary>
        bool[] workDays;
        bool showWorkDaysOnly;
        DateTime selectedDate;
        /// <summary>
        /// Fixed in the constructor from the culture's long time pattern and not changed
        /// afterwards.
        /// </summary>
        bool use12HoursMode;

        /// <summary>
        /// Created only outside design mode, so RefreshWeather needs the control to run outside the
        /// designer.
        /// </summary>
        AccuWeatherProvider weatherProvider;
        /// <summary>
        /// These weather values are written under weatherLocker by
        /// weatherProvider_GetWeatherCompleted and keep their last values when a request fails.
        /// </summary>
        internal int currentTemperature;
        internal int currentHumidity;
        Bitmap currentWeatherIcon;
        internal string currentWeatherText;

        /// <summary>
        /// Determine if the calendar control will show work days only or all seven days of the week
        /// </summary>
        public bool ShowWorkDaysOnly
        {
            get
            {
                return showWorkDaysOnly;
            }

            set
            {
                // The event is raised only on a real change, with a null sender; assigning the
                // current value does nothing.
                if (value != showWorkDaysOnly)
                {
                    showWorkDaysOnly = value;

                    if (ShowWorkDaysChanged != null)
                        ShowWorkDaysChanged(null, EventArgs.Empty);
                }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SearchFolder Folder
        {
            get
            {
                return filteredFolder;
            }
            // Order matters here: callbacks come off the old filtered folder while the old cache
            // still exists, because DetachCallbacks unhooks cachedEvents. The new cache has to
            // exist before AttachCallbacks hooks it. Any Filter set earlier is dropped.
            set
            {
                filter = null;
                baseFolder = value;

                if (filteredFolder != null)
                    DetachCallbacks(filteredFolder);

                if (cachedEvents != null)
                    cachedEvents.Dispose();

                // The new filtered folder starts from a null query and is narrowed at once by
                // UpdateFolderQuery.
                filteredFolder = baseFolder.CreateFilteredFolder(null) as SearchFolder;

                // Passes false so that no BeginUpdate or EndUpdate pair runs here;
                // RefreshCachedEvents below wraps its own update.
                UpdateFolderQuery(activeView, false);
                RefreshCachedEvents();

                if (filteredFolder != null)
                    AttachCallbacks(filteredFolder);
            }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public QueryCondition Filter
        {
            get
            {
                return filter;
            }
            // The comparison is by reference, so only assigning a different condition object
            // rebuilds the folder query.
            set
            {
                if (filter != value)
                {
                    filter = value;
                    UpdateFolderQuery();
                }
            }
        }

        /// <summary>
        /// Gets or sets the last selected event. Setter method propagates changes, set null to reset all selections
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public EventItem SelectedEvent
        {            
            // Returns the front entry of the selection list, which is the event most recently
            // added through AddSelectedEvent.
            get
            {
                if (selectedEvents.Count == 0)
                    return null;

                return selectedEvents[0];
            }

            // Replaces the whole selection with at most one event. Assigning null empties it, and
            // no repaint is requested here.
            set
            {
                selectedEvents.Clear();
                if (value != null)
                    selectedEvents.Add(value);
            }
        }

        /// <summary>
        /// Gets all selected events
        /// </summary>
        public List<EventItem> SelectedEvents
        {
            get
            {
                return selectedEvents;
            }
        }

        /// <summary>
        /// Compares with Equals rather than by reference, so an equal item from a different
        /// collection still counts as selected.
        /// </summary>
        public bool SelectedEventsContainsItem(EventItem item)
        {
            foreach (EventItem eventItem in selectedEvents)
            {
                if (eventItem.Equals(item))
                    return true;
            }

            return false;
        }

        public TimeSpan WeekStartHour
        {
            get { return weekCalendarView.WeekStartHour; }
            // Refresh repaints synchronously so the grid shows the new first hour at once.
            set { weekCalendarView.WeekStartHour = value; this.Refresh(); }
        }

        public DateTime WorkTimeStart
        {
            get { return workTimeStart; }
            set { workTimeStart = value; this.Invalidate(); }
        }

        public DateTime WorkTimeEnd
        {
            get { return workTimeEnd; }
            set { workTimeEnd = value; this.Invalidate(); }
        }

        public List<DateTime> VisibleDays
        {           
            get { return visibleDays; }
        }

        public int WeekDaysInView
        {
            get { return visibleDays.Count; }
        }

        public int GridHeight
        {
            get { return gridHeightInMinutes; }
            set {               
                gridHeightInMinutes = value;
                // Passing null sender and arguments makes the active view recompute its layout for
                // the new grid step.
                activeView.Resize(null, null);
            }
        }

        public int ShownHours
        {
            get
            {
                return shownHours;
            }
            set
            {
                // A value outside 1 and above, or equal to the current count, leaves the state
                // unchanged and raises no event.
                if ((1 <= value) && (shownHours <= 24)
                     && (value != shownHours))
                {
                    shownHours = value;

                    // For example, with a start of 20:00 and 8 shown hours, 20 + 8 = 28 > 24, so
                    // the start moves to 24 - 8 = 16:00 and the window ends exactly at midnight.
                    if (WeekStartHour.Hours + shownHours > 24)
                    {
                        //Move WeekStartHour visible time window up if it is necessary to fill the entire day
                        WeekStartHour = new TimeSpan(24 - shownHours, 0, 0);
                    }

                    ShownHoursChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The designer always sees Sunday. Otherwise the stored value is read as zero-based from
        /// Monday: a stored 0 becomes 1, Monday, and a stored 6 becomes 7, which maps to Sunday
        /// because DayOfWeek.Sunday is 0.
        /// </summary>
        public DayOfWeek WeekFirstDayOfWeek
        {
            get
            {
                if (UIUtils.DesignMode)
                    return DayOfWeek.Sunday;

                int firstDayOfWeek = Settings.Settings.Instance.GetIntValue("CalendarFirstDayOfWeek", 0) + 1;

                return (firstDayOfWeek == 7 ? DayOfWeek.Sunday : (DayOfWeek)firstDayOfWeek);
            }
        }

        [Browsable(false)]
        public DateTime SelectedDate
        {
            get
            {
                return selectedDate;
            }
            set
            {
                // Drops the time of day, so 14:35 becomes midnight of the same day; the
                // SelectedDateChanged handlers always see a date without a time.
                selectedDate = new DateTime(value.Year, value.Month, value.Day, 0, 0, 0);

                SelectedDateChanged(this, EventArgs.Empty); ;
            }
        }

        /// <summary>
        /// Day and Week both read their range from the week view, and Month reads it from the month
        /// view, the same split activeView uses.
        /// </summary>
        public DateTime VisiblePartStart
        {
            get
            {
                return ((activeViewType == ViewType.Week) || (activeViewType == ViewType.Day)) ?
                            weekCalendarView.WeekStartDate : monthCalendarView.MonthStartDate;
            }
        }

        public DateTime VisiblePartEnd
        {
            get
            {
                return ((activeViewType == ViewType.Week) || (activeViewType == ViewType.Day)) ?
                            weekCalendarView.WeekEndDate : monthCalendarView.MonthEndDate;
            }
        }

        public ViewType ActualViewType
        {
            get
            {
                return activeViewType;
            }
            // ChangingView is true only while ViewTypeChanged runs. SelectedDateChanged follows
            // afterwards so listeners can read the range of the new view.
            set
            {
                ChangingView = true;
                activeViewType = value;

                ViewTypeChanged(true);
                ChangingView = false;
                SelectedDateChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Every forwarded input, paint and update call goes through this, so changing
        /// activeViewType swaps the target of all of them at once.
        /// </summary>
        CalendarView activeView
        {
            get
            {
                return ((activeViewType == ViewType.Day) || (activeViewType == ViewType.Week)) ?
                        (CalendarView)weekCalendarView : monthCalendarView;
            }
        }

        public WeekCalendarView WeekView
        {
            get
            {
                return weekCalendarView;
            }
        }

        public MonthCalendarView MonthView
        {
            get
            {
                return monthCalendarView;
            }
        }

        public Bitmap CurrentWeatherIcon
        {
            get
            {
                lock (weatherLocker)
                {
                    return currentWeatherIcon;
                }
            }
        }

        /// <summary>
        /// Returns a copy made under the lock, so callers can enumerate it while a weather result
        /// replaces the stored dictionary.
        /// </summary>
        public Dictionary<DateTime, AccuWeatherProvider.DayForecast> DayForecasts
        {
            get
            {
                lock (weatherLocker)
                {
                    return new Dictionary<DateTime, AccuWeatherProvider.DayForecast>(dayForecasts);
                }
            }
        }

        public bool[] WorkDays
        {
            get
            {
                return workDays;
            }
        }

        public bool Use12HoursMode
        {
            get
            {
                return use12HoursMode;
            }
        }

        /// <summary>
        /// Keyed by forecast date; balloonTimer_Tick looks up the day under the pointer in the copy
        /// from DayForecasts.
        /// </summary>
        private Dictionary<DateTime, AccuWeatherProvider.DayForecast> dayForecasts = new Dictionary<DateTime, AccuWeatherProvider.DayForecast>();
        
        /// <summary>
        /// Guards currentWeatherIcon and dayForecasts between the weather callback and the readers
        /// of CurrentWeatherIcon and DayForecasts.
        /// </summary>
        private object weatherLocker = new object();

        /// <summary>
        /// Sets up designer parts first, then the collections and defaults the views depend on,
        /// then the two views, and only then events, the selected date and weather.
        /// </summary>
        public controlCalendar()
		{
			InitializeComponent();

            // Sizes the scroll bar to the system width and pins it to the right edge of the client
            // area, one pixel in.
            scrollBar.Width = SystemInformation.VerticalScrollBarWidth;
            scrollBar.Left = this.ClientSize.Width - this.scrollBar.Size.Width - 1;           

            this.SetStyle(ControlStyles.Selectable, true);

            this.DoubleBuffered = true;

            visibleDays = new List<DateTime>();

            selectedEvents = new List<EventItem>();

            deletedEvents = new List<EventItem>();
            undeletedEvents = new List<EventItem>();

            // Must exist before RefreshWorkDaysSettings writes into it.
            workDays = new bool[7];

            workTimeStart = new DateTime(1900, 1, 1, 8, 0, 0);
            workTimeEnd = new DateTime(1900, 1, 1, 16, 30, 0);
            shownHours = 8;
            gridHeightInMinutes = 15;
            // "tt" is the AM/PM designator in .NET time format strings, so a pattern such as
            // "h:mm:ss tt" turns on 12-hour display.
            use12HoursMode = (System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern.Contains("tt") ? true : false);
            showWorkDaysOnly = false;
            RefreshWorkDaysSettings();

            // Both views share the single edit text box and scroll bar; only the view selected by
            // activeViewType handles input.
            weekCalendarView = new WeekCalendarView(this, textBoxEdit, scrollBar);
            monthCalendarView = new MonthCalendarView(this, textBoxEdit, scrollBar);

            activeViewType = ViewType.Week;

            MouseWheel += new MouseEventHandler(controlCalendar_MouseWheel);
            // The rest delay equals the system mouse hover time, and each pointer move starts the
            // timer again.
            balloonTimer.Interval = SystemInformation.MouseHoverTime;
            balloonTimer.Tick += new EventHandler(balloonTimer_Tick);
            // balloonTimer is not in the components container, so it is disposed here instead of
            // in Dispose.
            Disposed += delegate { balloonTimer.Dispose(); };

            // Goes through the setter, so the date is truncated to midnight and
            // SelectedDateChanged is raised.
            SelectedDate = DateTime.Now;

            menuItem_Context_Categorize.SetCategoryGroup(this, CategoryParentTypes.Calendar, true);

            // No weather requests run in the designer; outside it, the first request starts here.
            if (!UIUtils.DesignMode)
            {
                weatherProvider = new AccuWeatherProvider(Settings.Settings.Instance.GetBoolValue("UseCelsiusWeatherFormat", false) ?
                                    AccuWeatherProvider.TemperatureFormat.Celsius : AccuWeatherProvider.TemperatureFormat.Farenheit);
                weatherProvider.GetWeatherCompleted += weatherProvider_GetWeatherCompleted;
                weatherProvider.IPCityLookupCompleted += weatherProvider_IPCityLookupCompleted;

                RefreshWeather();
            }
        }

        /// <summary>
        /// A failed request leaves all earlier weather values and forecasts unchanged, but the
        /// control still repaints.
        /// </summary>
        private void weatherProvider_GetWeatherCompleted(object sender, AccuWeatherProvider.WeatherResultEventArgs e)
        {
            lock (weatherLocker)
            {
                if (e.Error == null)
                {
                    currentTemperature = e.Temperature;
                    currentHumidity = e.Humidity;
                    currentWeatherText = e.Text;
                    currentWeatherIcon = e.Icon;

                    // A new dictionary replaces the old one instead of being filled in place, so a
                    // copy already handed out by DayForecasts keeps its contents. Dictionary.Add
                    // throws on a date that is already present.
                    dayForecasts = new Dictionary<DateTime, AccuWeatherProvider.DayForecast>();
                    foreach (AccuWeatherProvider.DayForecast forecast in e.DayForecasts)
                    {
                        dayForecasts.Add(forecast.Date, forecast);
                    }
                }
            }

            // Runs outside the lock so painting, which reads the weather properties, does not wait
            // on this handler.
            Invalidate();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
        }

        /// <summary>
        /// Typed characters are the subject of a new event (KeyPress); Mono would otherwise hand
        /// them to the menu's mnemonics without Alt.
        /// </summary>
        protected override bool IsInputChar(char charCode)
        {
            return true;
        }

        void controlCalendar_MouseWheel(object sender, MouseEventArgs e)
        {
            activeView.MouseWheel(sender, e);
        }

		void controlCalendar_Load(System.Object sender, System.EventArgs e)
        {
            BalloonManager.Instance.Initialize(ParentForm);

            if (!UIUtils.DesignMode)
                this.ParentForm.Deactivate += new EventHandler(ParentForm_Deactivate);
		}

        /// <summary>
        /// WinForms treats the bare arrow keys as dialog keys for focus movement; returning true
        /// after handing them to the active view keeps focus in the calendar. Arrow keys with
        /// modifiers carry other keyData values and go to the default branch.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            Keys key = keyData;

            switch (key)
            {
                case Keys.Left:
                    activeView.KeyDown(null, new KeyEventArgs(keyData));
                    return true;
                case Keys.Right:
                    activeView.KeyDown(null, new KeyEventArgs(keyData));
                    return true;
                case Keys.Up:
                    activeView.KeyDown(null, new KeyEventArgs(keyData));
                    return true;
                case Keys.Down:
                    activeView.KeyDown(null, new KeyEventArgs(keyData));
                    return true;

                // Process all other keys normally

                default:
                    return base.ProcessDialogKey(keyData);
            }
        }

        /// <summary>
        /// The views are created in the constructor after InitializeComponent, so a resize before
        /// that point finds them null. Any open balloon is hidden because its position no longer
        /// matches the layout.
        /// </summary>
        void controlCalendar_Resize(object sender, EventArgs e)
        {
            if(weekCalendarView != null)
                weekCalendarView.Resize(sender, e);

            if (monthCalendarView != null)
                monthCalendarView.Resize(sender, e);

            if (BalloonManager.Instance.IsBalloonShown)
                BalloonManager.Instance.HideBalloon();
        }

        void controlCalendar_Paint(object sender, PaintEventArgs e)
        {
            activeView.Paint(sender, e);
        }

        void scrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            activeView.Scroll(sender, e);
        }

        void controlCalendar_MouseDown(object sender, MouseEventArgs e)
        {
            activeView.MouseDown(sender, e);
        }

        void controlCalendar_MouseMove(object sender, MouseEventArgs e)
        {
            // Repeated MouseMove calls at the same point are ignored, so they neither reach the
            // view nor restart the balloon timer.
            if ((e.Location != lastMouseMoveLocation))
            {
                activeView.MouseMove(null, e);

                lastMouseMoveLocation = e.Location;
                // Where the pointer comes to rest, a balloon shows (balloonTimer_Tick).
                balloonTimer.Stop();
                balloonTimer.Start();
            }
        }

        /// <summary>
        /// Starts off-client so the first real move always counts as a change; balloonTimer_Tick
        /// reads it as the resting point.
        /// </summary>
        Point lastMouseMoveLocation = new Point(-1, -1);

        void controlCalendar_MouseUp(object sender, MouseEventArgs e)
        {
            activeView.MouseUp(sender, e);
        }

        void controlCalendar_KeyDown(object sender, KeyEventArgs e)
        {
            activeView.KeyDown(sender, e);
        }

        void controlCalendar_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            activeView.MouseDoubleClick(sender, e);
        }

        private void textBoxEdit_KeyDown_1(object sender, KeyEventArgs e)
        {
            activeView.TextBoxKeyDown(sender, e);
        }

        private void controlCalendar_Enter(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// After the view recomputes its visible range, SelectedDateChanged lets listeners pick up
        /// the new range.
        /// </summary>
        public void ForceVisiblePortionUpdate()
        {
            activeView.ForceVisiblePortionUpdate();

            SelectedDateChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Unlike the ShowWorkDaysOnly setter, this raises ShowWorkDaysChanged even when nothing
        /// changed, so listeners re-read freshly loaded settings.
        /// </summary>
        public void ForceRefreshWorkDaysSettings()
        {
            this.RefreshWorkDaysSettings();

            if (ShowWorkDaysChanged != null)
                ShowWorkDaysChanged(null, EventArgs.Empty);
        }

        /// <summary>
        /// Loop index 0 to 6 stands for Monday to Sunday; weekdays default to working and the
        /// weekend defaults to free.
        /// </summary>
        public void RefreshWorkDaysSettings()
        {
            for (int day = 0; day < 7; day++)
            {
                bool isWorkDay;
                if (day < 5) //Mon - fri
                    isWorkDay = true;
                else
                    isWorkDay = false;

                if (UIUtils.DesignMode)
                {
                    // (day + 1) % 7 turns the Monday-based index into a DayOfWeek index: day 0
                    // writes index 1, Monday, and day 6 writes index 0, Sunday.
                    workDays[(day + 1) % 7] = isWorkDay;
                }
                else
                {
                    // The settings key is numbered from Monday, for example "CalendarWorkDay1" for
                    // Monday and "CalendarWorkDay7" for Sunday; a missing key uses the weekday
                    // default.
                    workDays[(day + 1) % 7] = Settings.Settings.Instance.GetBoolValue("CalendarWorkDay" + (day + 1).ToString(), isWorkDay);
                }
            }
        }

        /// <summary>
        /// Only replaces the list. It neither switches to Day view nor rebuilds the folder query,
        /// so the caller has to follow up.
        /// </summary>
        public void SetVisibleDays(DateTime[] days)
        {
            visibleDays.Clear();
            foreach (DateTime day in days)
                visibleDays.Add(day);
        }

        /// <summary>
        /// Adds the day if absent and removes it if present, but never removes the last remaining
        /// day, returning before any re-sort or query update.
        /// </summary>
        public void ToggleVisibleDay(DateTime day)
        {
            if (!visibleDays.Contains(day))
                visibleDays.Add(day);
            else
            {
                if (visibleDays.Count > 1)
                    visibleDays.Remove(day);
                else
                    return;
            }

            // Keeps the days in date order after an add lands at the end.
            visibleDays.Sort();

            // Toggling days only makes sense in Day mode, so other modes switch to it, with false
            // because visibleDays is already set.
            if (activeViewType != ViewType.Day)
            {
                activeViewType = ViewType.Day;
                ViewTypeChanged(false);
            }

            UpdateFolderQuery();
        }

        /// <summary>
        /// Starts from start's date at midnight and adds whole days while the date is not after
        /// end. For example, start at 14:00 on one day and end at midnight two days later gives
        /// three days. An end before start's date leaves the list empty.
        /// </summary>
        public void SetVisibleDaysRange(DateTime start, DateTime end)
        {
            visibleDays.Clear();

            DateTime dt = new DateTime(start.Year, start.Month, start.Day);
            while (dt <= end)
            {
                visibleDays.Add(dt);
                dt += new TimeSpan(1, 0, 0, 0);
            }

            if (activeViewType != ViewType.Day)
            {
                activeViewType = ViewType.Day;
                ViewTypeChanged(false);
            }

            UpdateFolderQuery();
        }

        /// <summary>
        /// In the designer there is no folder to query, so nothing happens there.
        /// </summary>
        internal void UpdateFolderQuery()
        {
            if (UIUtils.DesignMode)
                return;

            UpdateFolderQuery(activeView, true);
        }

        /// <summary>
        /// Builds one time-overlap condition per visible interval of view, joins them with the
        /// Filter, and hands the result plus the intervals to the filtered folder.
        /// </summary>
        internal void UpdateFolderQuery(CalendarView view, bool useBeginUpdate)
        {
            // The view supplies its visible intervals; the number of intervals sets the number of
            // sub-conditions.
            TimeInterval[] intervalArray = view.GenerateVisibleIntervals();
            var queryList = new List<QueryCondition>(intervalArray.Length);

            foreach (TimeInterval interval in intervalArray)
            {
                // An item matches an interval when its start is at or before the interval's end
                // and its end is at or after the interval's start. The interval bounds are
                // compared unchanged where the tzId field equals "-2", and converted to UTC
                // otherwise.
                var query = new BooleanQuery(true,
                    new BooleanQuery(false,
                        new BooleanQuery(true,
                            new FieldQuery("startTzId", "-2"),
                            new DateQuery("startUtc", DateTime.MinValue, interval.End)),
                        new BooleanQuery(true,
                            new NotQuery(new FieldQuery("startTzId", "-2")),
                            new DateQuery("startUtc", DateTime.MinValue, interval.End.ToUniversalTime()))
                    ),
                    new BooleanQuery(false,
                        new BooleanQuery(true,
                            new FieldQuery("endTzId", "-2"),
                            new DateQuery("endUtc", interval.Start, DateTime.MaxValue)),
                        new BooleanQuery(true,
                            new NotQuery(new FieldQuery("endTzId", "-2")),
                            new DateQuery("endUtc", interval.Start.ToUniversalTime(), DateTime.MaxValue))
                    )
                    );
                queryList.Add(query);
            }

            // The per-interval conditions are joined so that overlapping any one interval is
            // enough.
            QueryCondition realQuery = new BooleanQuery(false, queryList);

            // A set Filter must hold as well as the interval condition.
            if (filter != null)
                realQuery = new BooleanQuery(true, filter, realQuery);

            // Callers that already batch updates, such as the Folder setter, pass false to avoid
            // an extra BeginUpdate and EndUpdate on the view.
            if (useBeginUpdate)
                BeginUpdate();

            if (filteredFolder != null)
                filteredFolder.UpdateSearchQuery(new QueryDefinition(realQuery), intervalArray);

            if (useBeginUpdate)
                EndUpdate();
        }

        /// <summary>
        /// Resort event cache (initiate change events)
        /// </summary>
        public void ResortCachedEvents()
        {
            // Needs cachedEvents to exist, so it is usable only after Folder has been set.
            cachedEvents.Resort();
        }
        /// <summary>
        /// Listeners are first told that every item of the old cache is gone, then that every item
        /// of the new cache is new; the view batches both inside one update.
        /// </summary>
        protected void RefreshCachedEvents()
        {
            BeginUpdate();
            if (cachedEvents != null)
                OnRemoveItems(new ItemEventArgs<EventItem>(cachedEvents));

            // Items are ordered by CacheSortKey in ascending order; this needs a non-null
            // filteredFolder.
            cachedEvents = filteredFolder.CreateView<EventItem>(this, GetCacheSorkKey, SortField.SortOrder.Ascending);
            OnNewItems(new ItemEventArgs<EventItem>(cachedEvents));
            EndUpdate();
        }

        /// <summary>
        /// Sort key for the cached view: items of the active folder first, then by folder order,
        /// then by local start time, then by creation time.
        /// </summary>
        struct CacheSortKey : IComparable
        {
            bool isActiveFolder;
            int folderOrder;
            DateTime startLocal;
            DateTime created;

            /// <summary>
            /// The key is computed when the view asks for it, so a later change of the active
            /// folder needs a Resort, which folder_ChangedActiveFolder performs.
            /// </summary>
            public CacheSortKey(controlCalendar calendar, EventItem item)
            {
                isActiveFolder = calendar.filteredFolder.ActiveFolder.Equals(item.Folder);
                folderOrder = calendar.filteredFolder.GetFolderOrder(item.Folder);
                startLocal = item.StartLocal;
                created = item.Created;
            }

            public int CompareTo(object obj)
            {
                CacheSortKey o = (CacheSortKey)obj;
                int a = 0;

                // a is -1 when only this key belongs to the active folder and +1 when only the
                // other does, so active-folder items sort ahead in ascending order. When both or
                // neither belong to it, a is 0 and the next field decides.
                a += isActiveFolder ? -1 : 0;
                a += o.isActiveFolder ? 1 : 0;

                if (a != 0)
                    return a;

                a = folderOrder.CompareTo(o.folderOrder);
                if (a != 0)
                    return a;

                a = startLocal.CompareTo(o.startLocal);
                if (a != 0)
                    return a;

                return created.CompareTo(o.created);
            }
        }

        /// <summary>
        /// Passed to CreateView as the key selector, binding each key to this control's filtered
        /// folder.
        /// </summary>
        private IComparable GetCacheSorkKey(EventItem item)
        {
            return new CacheSortKey(this, item);
        }

        /// <summary>
        /// Hooks cachedEvents as well as the folder, so it must run after RefreshCachedEvents has
        /// built the cache.
        /// </summary>
        private void AttachCallbacks(SearchFolder folder)
        {
            folder.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(folder_PropertyChanged);
            folder.ChangedActiveFolder += new EventHandler<FolderEventArgs>(folder_ChangedActiveFolder);
            cachedEvents.CollectionChanged += cachedEvents_CollectionChanged;
        }
        private void DetachCallbacks(SearchFolder folder)
        {
            // Removing a new delegate instance still unhooks the handler because delegates compare
            // equal by target and method. This reads the current cachedEvents, so it must run
            // before the cache is replaced.
            cachedEvents.CollectionChanged -= cachedEvents_CollectionChanged;
            folder.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(folder_PropertyChanged);
            folder.ChangedActiveFolder -= new EventHandler<FolderEventArgs>(folder_ChangedActiveFolder);
        }

        /// <summary>
        /// Replace and Change are forwarded only as refreshes of NewItems. Any other action is
        /// split into a removal of OldItems followed by an addition of NewItems.
        /// </summary>
        void cachedEvents_CollectionChanged(object sender, Storage.NotifyCollectionChangedEventArgs<EventItem> e)
        {
            switch (e.Action)
            {
                case Storage.NotifyCollectionChangedAction.Change:
                case Storage.NotifyCollectionChangedAction.Replace:
                    OnRefreshItems(new ItemEventArgs<EventItem>(e.NewItems));
                    break;
                default:
                    if (e.OldItems != null)
                    {
                        // When the primary selected event leaves the view, the view is told first
                        // and then the whole selection is cleared, not just that item.
                        if (e.OldItems.Contains(this.SelectedEvent))
                        {
                            activeView.RemovingSelectedEvent();                            
                            this.SelectedEvents.Clear();
                        }
                        OnRemoveItems(new ItemEventArgs<EventItem>(e.OldItems));
                    }
                    if (e.NewItems != null)
                        OnNewItems(new ItemEventArgs<EventItem>(e.NewItems));
                    break;
            }
        }

        /// <summary>
        /// Runs on the UI thread through SafeBeginInvoke. It resorts because the active folder is
        /// the first sort criterion, then drops the selection, hides and empties the edit box, and
        /// hides any balloon.
        /// </summary>
        private void folder_ChangedActiveFolder(object sender, FolderEventArgs e)
        {
            Marshaling.SafeBeginInvoke(this, (MethodInvoker)delegate()
            {
                this.cachedEvents.Resort();
                this.SelectedEvent = null;
                this.textBoxEdit.Visible = false;
                this.textBoxEdit.Text = "";
                this.OnChangedActiveFolder(e);
                BalloonManager.Instance.HideBalloon();
            });
        }

        /// <summary>
        /// The folder change is raised as FolderRefresh on the UI thread, with the original
        /// PropertyChangedEventArgs as argument.
        /// </summary>
        private void folder_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

            Marshaling.SafeBeginInvoke(this, (MethodInvoker)delegate()
            {
                this.OnRefresh(e);
            });
        }

        private void OnNewItems(ItemEventArgs<EventItem> e)
        {
            if (NewItems != null)
                NewItems(this, e);
        }

        private void OnRemoveItems(ItemEventArgs<EventItem> e)
        {
            if (RemoveItems != null)
                RemoveItems(this, e);
        }

        private void OnRefreshItems(ItemEventArgs<EventItem> e)
        {
            if (RefreshItems != null)
                RefreshItems(this, e);
        }

        private void OnChangedActiveFolder(FolderEventArgs e)
        {
            if (ChangedActiveFolder != null)
                ChangedActiveFolder(this, e);
        }

        private void OnRefresh(EventArgs e)
        {
            if (FolderRefresh != null)
                FolderRefresh(this, e);
        }

        private void controlCalendar_KeyPress(object sender, KeyPressEventArgs e)
        {
            activeView.KeyPress(sender, e);
        }

        private void controlCalendar_MouseEnter(object sender, EventArgs e)
        {
            activeView.MouseEnter(sender, e);
        }

        /// <summary>
        /// Leaving the control stops any pending balloon and hides one already shown before the
        /// view handles the leave.
        /// </summary>
        private void controlCalendar_MouseLeave(object sender, EventArgs e)
        {
            balloonTimer.Stop();
            BalloonManager.Instance.HideBalloon();

            activeView.MouseLeave(sender, e);
        }

        /// <summary>
        /// Started again by each move of the pointer; it ticks once the pointer rests. (Mono
        /// raises MouseHover only once after the pointer enters.)
        /// </summary>
        readonly System.Windows.Forms.Timer balloonTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Created on first use in balloonTimer_Tick and reused afterwards.
        /// </summary>
        FormBalloonEventDetail eventBalloon;
        FormBalloonWeatherDetail weatherBalloon;

        /// <summary>
        /// The pointer resting on an event shows the event's balloon beside it, on a day with a
        /// forecast the forecast's; resting elsewhere hides the balloon.
        /// </summary>
        private void balloonTimer_Tick(object sender, EventArgs e)
        {
            balloonTimer.Stop();
            Point location = lastMouseMoveLocation;
            EventItem item = activeView.GetEventAtLocation(location);
            DateTime day;
            AccuWeatherProvider.DayForecast forecast;
            FormBalloonDetail balloon = null;

            // An event under the pointer takes priority over the forecast of the day beneath it.
            if (item != null)
            {
                eventBalloon = eventBalloon ?? new FormBalloonEventDetail();
                if (eventBalloon.SetValue(item))
                    balloon = eventBalloon;
            }
            else if (activeView.GetDayAtLocation(location, out day) && DayForecasts.TryGetValue(day, out forecast))
            {
                weatherBalloon = weatherBalloon ?? new FormBalloonWeatherDetail();
                if (weatherBalloon.SetValue(forecast))
                    balloon = weatherBalloon;
            }

            // The balloon appears 16 pixels right of and below the resting point, in screen
            // coordinates; when SetValue returns false, or nothing is found, any open balloon is
            // hidden.
            if (balloon != null)
                BalloonManager.Instance.ShowBalloon(balloon, PointToScreen(location) + new Size(16, 16));
            else
                BalloonManager.Instance.HideBalloon();
        }

        /// <summary>
        /// Add event to selected events and put it at the first position
        /// </summary>
        /// <param name="item"></param>
        public void AddSelectedEvent(EventItem item)
        {
            // An event that is already selected is moved to the front without a repaint, because
            // the set of highlighted events does not change. An event that is new to the selection
            // is inserted at the front and triggers a repaint. An event that is already the only
            // selection stays the only entry.
            if (this.SelectedEventsContainsItem(item))
            {
                //Move the selected event to the top of the list
                EventItem foundEvent = null;
                foreach (EventItem eventItem in this.selectedEvents)
                {
                    if (eventItem.Equals(item))
                        foundEvent = eventItem;
                }
                if (foundEvent != null)
                {
                    this.selectedEvents.Remove(foundEvent);
                }
                this.selectedEvents.Insert(0, item);
            }
            else
            {
                this.selectedEvents.Insert(0, item);
                this.Refresh();
            }
        }

        /// <summary>
        /// Remove selected event
        /// </summary>
        /// <param name="item"></param>
        public void RemoveSelectedEvent(EventItem item)
        {
            // If equal items appear more than once, the last match is removed; the control
            // repaints only when something was removed.
            EventItem foundEvent = null;
            foreach (EventItem eventItem in this.selectedEvents)
            {
                if (eventItem.Equals(item))
                    foundEvent = eventItem;
            }
            if (foundEvent != null)
            {
                this.selectedEvents.Remove(foundEvent);
                this.Refresh();
            }
        }

        /// <summary>
        /// Ctrl+Insert copies, Shift+Insert pastes and Shift+Delete cuts, as alternates to the
        /// usual clipboard shortcuts.
        /// </summary>
        private void controlCalendar_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.Insert && e.Control)
            {
                CopyToClipboard();
            }
            else if (e.KeyCode == Keys.Insert && e.Shift)
            {
                PasteFromClipboard();
            }
            else if (e.KeyCode == Keys.Delete && e.Shift)
            {
                CutToClipboard();
            }
        }

        /// <summary>
        /// Does nothing unless a delete or Redo left items in deletedEvents. It puts them back,
        /// records them in undeletedEvents for Redo, and empties deletedEvents.
        /// </summary>
        public void Undo()
        {
            if (deletedEvents.Count > 0)
            {
                if (UndoStatusChanged != null)
                    UndoStatusChanged(UndoStatus.CanUseRedo);
                undoStatus = UndoStatus.CanUseRedo;

                BalloonManager.Instance.HideBalloon();

                // Keeps ResetUndo from clearing the lists while this control's own folder
                // additions are in progress.
                deletingEvent = true;
                BeginUpdate();

                undeletedEvents.Clear();

                foreach (EventItem item in deletedEvents)
                {
                    filteredFolder.EventItems.Add(item);
                    undeletedEvents.Add(item);
                }
                EndUpdate();
                deletingEvent = false;
                deletedEvents.Clear();
            }
        }

        /// <summary>
        /// Mirror of Undo: removes the items the last Undo restored, moves them back to
        /// deletedEvents for another Undo, and empties undeletedEvents.
        /// </summary>
        public void Redo()
        {
            if (undeletedEvents.Count > 0)
            {
                if (UndoStatusChanged != null)
                    UndoStatusChanged(UndoStatus.CanUseUndo);
                undoStatus = UndoStatus.CanUseUndo;

                BalloonManager.Instance.HideBalloon();

                deletingEvent = true;
                BeginUpdate();

                foreach (EventItem item in undeletedEvents)
                {
                    deletedEvents.Add(item);
                }                

                // The items are added to deletedEvents before the removal, so they are already
                // listed for Undo when the removal takes place.
                filteredFolder.EventItems.RemoveRange(undeletedEvents);

                EndUpdate();
                deletingEvent = false;
                undeletedEvents.Clear();
            }
        }

        /// <summary>
        /// Empties both undo lists and raises UndoStatusChanged only when the status really
        /// changes; calls made while deletingEvent is set are ignored.
        /// </summary>
        public void ResetUndo()
        {
            if (!deletingEvent)
            {
                undeletedEvents.Clear();
                deletedEvents.Clear();
                if (undoStatus != UndoStatus.CannotUseUndo)
                {
                    if (UndoStatusChanged != null)
                        UndoStatusChanged(UndoStatus.CannotUseUndo);
                    undoStatus = UndoStatus.CannotUseUndo;
                }
            }
        }

        /// <summary>
        /// Delete selected objects (items).
        /// </summary>
        public void DeleteSelected()
        {
            //Delete event
            List<EventItem> events = new List<EventItem>();
            // With an empty selection, nothing happens.
            if (SelectedEvent != null)
            {
                BalloonManager.Instance.HideBalloon();

                // A new delete replaces whatever the previous one had recorded for Undo.
                deletedEvents.Clear();

                // Loops over a copy because each prompt and the later removal can change
                // selectedEvents.
                foreach (EventItem serItem in new List<EventItem>(selectedEvents))
                {
                    var action = CommonOperations.PromptDeleteAction(serItem);
                    EventItem ei = null;

                    // Each item is prompted separately: Cancel skips that item, Ocurrence deletes
                    // the item itself, and Recurrence deletes its parent series.
                    switch (action)
                    {
                        case DialogRecurrenceChoice.Cancel:
                            continue;
                        case DialogRecurrenceChoice.Ocurrence:
                            ei = serItem;
                            break;
                        case DialogRecurrenceChoice.Recurrence:
                            ei = serItem.ParentItem as EventItem;
                            break;
                    }

                    events.Add(ei);

                    deletedEvents.Add(ei);
                }

                // The confirmation names the item only when exactly one item was collected;
                // otherwise a null name is passed.
                string itemName = null;
                if (deletedEvents.Count == 1)
                {
                    itemName = deletedEvents[0].Summary;
                }

                // Declining the confirmation also clears the lists filled above, so Undo has
                // nothing to restore.
                if (!UIUtils.AllowDelete(UIUtils.ItemTypes.Calednar, itemName))
                {
                    ResetUndo();
                    return;
                }

                // All chosen items are removed in one RemoveRange inside a single view update.
                deletingEvent = true;
                BeginUpdate();

                filteredFolder.EventItems.RemoveRange(events);

                EndUpdate();
                deletingEvent = false;
                undoStatus = UndoStatus.CanUseUndo;

                if (UndoStatusChanged != null)
                    UndoStatusChanged(UndoStatus.CanUseUndo);
            }
        }

        /// <summary>
        /// Toggles as a group: if every selected event is flagged, all are unflagged, otherwise all
        /// are flagged. For example, two of three flagged gives flagged = false, so all three
        /// become flagged.
        /// </summary>
        public void FollowUp()
        {
            Cursor.Current = Cursors.WaitCursor;
            // Starts true so that an empty selection leaves nothing to change.
            bool flagged = true;
            foreach (EventItem ei in selectedEvents)
            {
                if (!ei.Flagged)
                {
                    flagged = false;
                    break;
                }
            }
            foreach (EventItem ei in selectedEvents)
            {
                ei.Flagged = !flagged;
            }
            Cursor.Current = Cursors.Arrow;
        }

        /// <summary>
        /// Yields every selected event when the selection is not empty, since SelectedEvent is then
        /// its first entry, and nothing when it is empty.
        /// </summary>
        public IEnumerable<ICategoriesItem> ActiveCategoriesItems
        {
            get
            {
                if (SelectedEvents.Contains(this.SelectedEvent))
                {
                    ICategoriesItem item = null;
                    foreach (EventItem selItem in SelectedEvents)
                    {
                        item = selItem;
                        yield return item;
                    }
                }
                else if (this.SelectedEvent != null)
                {
                    yield return this.SelectedEvent;
                }
            }
        }

        public IEnumerable<ICategoriesItem> SelectedCategoriesItems
        {
            get
            {
                foreach (ICategoriesItem item in SelectedEvents)
                {
                    yield return item;
                }
            }
        }

        #region viewTypeMethods
        /// <summary>
        /// Forwards to the view active now; the matching EndUpdate is sent to whichever view is
        /// active at that time.
        /// </summary>
        public void BeginUpdate()
        {
            activeView.BeginUpdate();
        }

        public void EndUpdate()
        {
            activeView.EndUpdate();
        }
        #endregion

        /// <summary>
        /// Item-specific entries show only for an event, and the new-event entries only for empty
        /// space.
        /// </summary>
        public void ShowContextMenu(EventItem eventItem)
        {
            if (eventItem == null)
            {
                this.menuItem_Context_Open.Visible = false;
                this.menuItem_Context_SaveAs.Visible = false;
                this.menuItem_Context_NewAllDayEvent.Visible = true;
                this.menuItem_Context_NewEvent.Visible = true;
                this.menuItem_Context_ShowAsICalendar.Visible = false;
                this.menuItem_Context_Separator2.Visible = false;
                this.menuItem_Context_Delete.Visible = false;
            }
            else
            {
                this.menuItem_Context_Open.Visible = true;
                this.menuItem_Context_SaveAs.Visible = true;
                this.menuItem_Context_NewAllDayEvent.Visible = false;
                this.menuItem_Context_NewEvent.Visible = false;
                this.menuItem_Context_ShowAsICalendar.Visible = true;
                this.menuItem_Context_Separator2.Visible = true;
                this.menuItem_Context_Delete.Visible = true;                
            }

            // Kept for the Click handlers, which run after the menu closes and act on this event
            // instead of the selection.
            contextMenuEvent = eventItem;
            this.ContextMenuStrip.Show();
        }

        #region Preferences, etc.
        /// <summary>
        /// Uses the time the view recorded for the right-click. When that is DateTime.MinValue, it
        /// uses the "WorkDayStart" setting on the selected date: "9:30" gives 09:30 on that day. A
        /// stored value not in "H:mm" form makes ParseExact throw.
        /// </summary>
        private void newEventToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DateTime dateTimeStart;
            if (activeView.SelectedDateTimeByRightClick <= DateTime.MinValue)
            {
                DateTime startTime = DateTime.ParseExact(Settings.Settings.Instance.GetValue("WorkDayStart", "8:00"), "H:mm", System.Globalization.CultureInfo.InvariantCulture);
                dateTimeStart = new DateTime(SelectedDate.Year, SelectedDate.Month, SelectedDate.Day, startTime.Hour, startTime.Minute, startTime.Second);
            }
            else
            {
                dateTimeStart = activeView.SelectedDateTimeByRightClick;
            }

            if (Folder.ActiveFolder != null)
                formEvent.ShowEventForm(Folder.ActiveFolder, dateTimeStart, false);
        }

        /// <summary>
        /// Opens the event form with its last argument true, at the right-click time, and only when
        /// an active folder exists.
        /// </summary>
        private void newRecurringEventToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (Folder.ActiveFolder != null)
                formEvent.ShowEventForm(Folder.ActiveFolder, activeView.SelectedDateTimeByRightClick, true);
        }

        private void todayToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SelectedDate = DateTime.Now;
        }

        /// <summary>
        /// Starts the dialog in the view matching the current one; a week showing work days only is
        /// offered as the work-week choice.
        /// </summary>
        private void goToDateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            formGoToDate.CalendarViewType selectedView;
            switch (activeViewType)
            {
                case ViewType.Day:
                    selectedView = formGoToDate.CalendarViewType.DayView;
                    break;
                case ViewType.Week:
                    if (ShowWorkDaysOnly)
                        selectedView = formGoToDate.CalendarViewType.WorkWeekView;
                    else
                        selectedView = formGoToDate.CalendarViewType.WeekView;
                    break;
                default:
                    selectedView = formGoToDate.CalendarViewType.MonthView;
                    break;
            }

            formGoToDate gotoDate = new formGoToDate(SelectedDate, selectedView);
            if (gotoDate.ShowDialog(this.ParentForm) == DialogResult.OK)
            {
                //Go to date
                BeginUpdate();

                // Assigned to the field, so no SelectedDateChanged is raised here; the
                // ActualViewType setter below raises it after the view change.
                selectedDate = gotoDate.SelectedDate;
                switch (gotoDate.SelectedShowIn)
                {
                    case formGoToDate.CalendarViewType.DayView:
                        this.ActualViewType = ViewType.Day;
                        break;
                    case formGoToDate.CalendarViewType.WeekView:
                        // Set directly, so ShowWorkDaysChanged is not raised; the following view
                        // change makes the week view rebuild.
                        showWorkDaysOnly = false;
                        this.ActualViewType = ViewType.Week;
                        break;
                    case formGoToDate.CalendarViewType.WorkWeekView:
                        showWorkDaysOnly = true;
                        this.ActualViewType = ViewType.Week;
                        break;
                    case formGoToDate.CalendarViewType.MonthView:
                        this.ActualViewType = ViewType.Month;
                        break;
                }

                EndUpdate();
            }

            gotoDate.Dispose();
        }

        /// <summary>
        /// CalendarPreferencesChanged is raised only when the settings dialog closes with OK; the
        /// form is disposed either way.
        /// </summary>
        private void calendarPreferencesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            formSettings form = new formSettings(6);

            DialogResult dr = form.ShowDialog(this.ParentForm);
            if (dr == DialogResult.OK)
            {
                if (CalendarPreferencesChanged != null)
                    CalendarPreferencesChanged(this, EventArgs.Empty);
            }

            form.Dispose();
        }
        #endregion

        /// <summary>
        /// Copies the other list's selection in its order, so its first selected item becomes
        /// SelectedEvent; no repaint is requested.
        /// </summary>
        public void SynchronizeSelectedEventsWithEventList(controlEvents eventslist)
        {
            selectedEvents.Clear();
            foreach (EventItem item in eventslist.SelectedItems)
            {
                selectedEvents.Add(item);
            }
        }

        /// <summary>
        /// Method SelectAll
        /// </summary>
        public void SelectAll()
        {
            // Selects every event in the filtered folder, not only the visible ones, in the
            // folder's order.
            selectedEvents.Clear();
            foreach (EventItem item in filteredFolder.EventItems)
                selectedEvents.Add(item);

            Invalidate();
        }

        private void controlCalendar_Leave(object sender, EventArgs e)
        {
        }

        private void textBoxEdit_Leave(object sender, EventArgs e)
        {
            activeView.Leave(sender, e);
        }

        /// <summary>
        /// Switching to another window is handled like the edit box losing focus.
        /// </summary>
        private void ParentForm_Deactivate(object sender, EventArgs e)
        {
            activeView.Leave(sender, e);
        }

        /// <summary>
        /// A right-clicked event that belongs to the selection deletes the whole selection;
        /// otherwise only that one event is deleted and the selection stays.
        /// </summary>
        private void deleteToolStripMenu_Click(object sender, EventArgs e)
        {
            if (SelectedEvents.Contains(contextMenuEvent))
            {
                DeleteSelected();
            }
            else
            {
                deleteEvent(contextMenuEvent);
            }
        }

        /// <summary>
        /// Deletes one event, with the same occurrence or series prompt as DeleteSelected, and
        /// records it as the only item for Undo.
        /// </summary>
        private void deleteEvent(EventItem item)
        {
            if (item != null)
            {
                BalloonManager.Instance.HideBalloon();

                var action = CommonOperations.PromptDeleteAction(item);

                switch (action)
                {
                    case DialogRecurrenceChoice.Cancel:
                        return;
                    case DialogRecurrenceChoice.Recurrence:
                        item = item.ParentItem as EventItem;
                        break;
                }

                // Unlike DeleteSelected, declining here returns without touching the undo lists,
                // so an earlier delete can still be undone.
                if (!UIUtils.AllowDelete(UIUtils.ItemTypes.Calednar, item.Summary))
                {
                    return;
                }


                deletedEvents.Clear();
                deletedEvents.Add(item);
                deletingEvent = true;
                BeginUpdate();

                filteredFolder.EventItems.Remove(item);

                EndUpdate();
                deletingEvent = false;
                undoStatus = UndoStatus.CanUseUndo;

                if (UndoStatusChanged != null)
                    UndoStatusChanged(UndoStatus.CanUseUndo);
            }
        }

        /// <summary>
        /// Every call must be matched by SelectedEventsEndUpdate; the count tracks how many pending
        /// calls there are.
        /// </summary>
        public void SelectedEventsBeginUpdate()
        {
            foreach (EventItem item in SelectedEvents)
            {
                item.BeginUpdate();
            }

            beginUpdateCount++;
        }

        /// <summary>
        /// Ends updates once per pending begin, on each item selected now. Two begins with two
        /// selected events give four EndUpdate calls. The pairs match the items' BeginUpdate calls
        /// only if the selection has the same members as at begin time.
        /// </summary>
        public void SelectedEventsEndUpdate()
        {
            while (beginUpdateCount > 0)
            {
                beginUpdateCount--;

                //Get snapshot of list since it may change while we are iterating over it
                List<EventItem> selectedEventSnapshot = new List<EventItem>(SelectedEvents);

                foreach (EventItem item in selectedEventSnapshot)
                {
                    item.EndUpdate();
                }
            }
        }

        public void MoveToFolder()
        {
            MoveOrCopyToFolder(null, true);
        }

        public void CopyToFolder()
        {
            MoveOrCopyToFolder(null, false);
        }

        public void MoveToFolder(Folder targetFolder)
        {
            MoveOrCopyToFolder(targetFolder, true);
        }

        public void CopyToFolder(Folder targetFolder)
        {
            MoveOrCopyToFolder(targetFolder, false);
        }

        /// <summary>
        /// With targetFolder null, the user picks an event folder in a dialog; a cancelled dialog
        /// or no choice leaves everything unchanged.
        /// </summary>
        private void MoveOrCopyToFolder(Folder targetFolder, bool move)
        {
            Folder sourceFolder = this.Folder;

            //We must make a copy of the list before we start move / copy
            List<EventItem> selectedItems = new List<EventItem>(SelectedEvents);

            if (selectedItems.Count == 0)
                return;

            if (targetFolder == null)
            {
                using (formSelectFolder move_ = new formSelectFolder(null, FolderType.Event, false, false))
                {
                    if (move_.ShowDialog(this.TopLevelControl) == DialogResult.OK)
                    {
                        if(move_.SelectedFolder != null)
                            targetFolder = move_.SelectedFolder;
                    }
                }
            }

            if (targetFolder != null)
            {
                Cursor.Current = Cursors.WaitCursor;

                try
                {
                    // Removals can clear SelectedEvents through cachedEvents_CollectionChanged,
                    // which is why the range comes from the snapshot taken above.
                    if (move)
                        sourceFolder.EventItems.MoveRange(selectedItems, targetFolder);
                    else
                        sourceFolder.EventItems.CopyRange(selectedItems, targetFolder);                    
                }
                catch (MailExceptions.OperationException ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message, System.Windows.Forms.Application.ProductName,
                      System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
                Cursor.Current = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Copy and cut pass the whole selection and do nothing when it is empty; only the last
        /// argument tells them apart.
        /// </summary>
        public void CopyToClipboard()
        {
            if (SelectedEvent != null)
                CommonOperations.CopyToClipboard<EventItem>(this.selectedEvents, false);
        }

        /// <summary>
        /// Pastes into the real folder behind the filtered search folder and passes SelectedDate to
        /// the paste operation.
        /// </summary>
        public void PasteFromClipboard()
        {
            Folder targetFolder = MailClient.Storage.Application.Folder.GetNonsearchFolder(this.filteredFolder);
            CommonOperations.PasteFromClipboard<EventItem>(targetFolder, SelectedDate);
        }

        public void CutToClipboard()
        {
            if (SelectedEvent != null)
                CommonOperations.CopyToClipboard<EventItem>(this.selectedEvents, true);                
        }

        /// <summary>
        /// Hands the live selection list to the preview form and shows it modally; an empty
        /// selection opens nothing.
        /// </summary>
        public void Print()
        {
            if (selectedEvents.Count > 0)
            {
                FormEventPrintPreview form = new FormEventPrintPreview();
                form.Events = selectedEvents;
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Runs the delegate on this control's UI thread through SafeBeginInvoke.
        /// </summary>
        void IUIDispatcher.Dispatch(Delegate methodDelegate, params object[] parameters)
        {
            Marshaling.SafeBeginInvoke(this, methodDelegate, parameters);
        }

        /// <summary>
        /// True when the caller is already on the thread that owns the control's handle.
        /// </summary>
        bool IUIDispatcher.CheckAccess()
        {
            return !InvokeRequired;
        }

        /// <summary>
        /// Ticks every 60000 ms, once a minute, and repaints only while the control is visible.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            if (this.Visible)
                this.Invalidate();
        }

        /// <summary>
        /// A right-clicked event that is part of the selection saves the whole selection, as one
        /// object or as a list. An unselected right-clicked event is saved alone.
        /// </summary>
        private void menuItem_Context_SaveAs_Click(object sender, EventArgs e)
        {
            if (SelectedEvents.Contains(contextMenuEvent))
            {
                if (SelectedEvents.Count == 1)
                {
                    IScheduleObject obj = this.SelectedEvent;
                    if (obj != null)
                    {
                        CommonOperations.SaveAs(obj);
                    }
                }
                else if (SelectedEvents.Count > 1)
                {
                    CommonOperations.SaveAs(SelectedEvents);
                }
            }
            else if(contextMenuEvent != null)
            {
                CommonOperations.SaveAs(contextMenuEvent); 
            }

        }

        private void menuItem_Context_ShowAsICalendar_Click(object sender, EventArgs e)
        {
            if (contextMenuEvent != null)
            {
                formSource.CreateICalendarView(contextMenuEvent).Show();
            }
        }

        private void menuItem_Context_Open_Click(object sender, EventArgs e)
        {
            if(contextMenuEvent != null)
            {
                CommonOperations.ShowEditScheduleObjectDialog(contextMenuEvent);
            }
        }

        /// <summary>
        /// Lets the active view decide whether a drag it started continues, drops or cancels.
        /// </summary>
        protected override void OnQueryContinueDrag(QueryContinueDragEventArgs qcdevent)
        {
            activeView.QueryContinueDrag(qcdevent);
        }

        /// <summary>
        /// Only file drops are accepted, and only as copies; any other data shows the no-drop
        /// cursor.
        /// </summary>
        private void controlCalendar_DragEnter(object sender, DragEventArgs e)
        {
            // Check if the Dataformat of the data can be accepted
            // (we only accept file drops from Explorer, etc.)
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        private void controlCalendar_DragDrop(object sender, DragEventArgs e)
        {
            // Extract the data from the DataObject-Container into a string list
            var filenames = (string[])e.Data.GetData(DataFormats.FileDrop);

            // Iterate the list and add each individual file to the list
            var icsFileList = new List<string>();
            int icsFileCount = 0;
            // Every dropped file goes into the list; the counter tracks only names ending in
            // ".ics", in any letter case.
            foreach (string file in filenames)
            {
                if (Path.GetExtension(file).Equals(".ics", StringComparison.InvariantCultureIgnoreCase))
                {
                    icsFileCount++;
                }
                icsFileList.Add(file);
            }

            // Any non-calendar file makes the whole drop an attachment drop, including any .ics
            // files in it. Dropping one .ics and one other file gives 2 > 1, so both are attached.
            if (icsFileList.Count > icsFileCount)
            {
                //We are adding file(s) as attachments
                EventItem item = activeView.GetEventAtLocation(this.PointToClient(new Point(e.X, e.Y)));

                // DragEventArgs holds screen coordinates, so the point is converted to client
                // coordinates first. With no event under the drop point, nothing is attached.
                if (item != null)
                {
                    // One file is named in the question; several are given only as a count.
                    string question = icsFileList.Count == 1
                                            ? String.Format(MailClient.Resources.UI.Controls_base.DoYouWantToAddFileAsAttachment,
                                                Path.GetFileName(icsFileList[0]),
                                                item.Summary)
                                            : String.Format(MailClient.Resources.UI.Controls_base.DoYouWantToAddFilesAsAttachments,
                                                icsFileList.Count, item.Summary);




                    if (System.Windows.Forms.MessageBox.Show(question, MailClient.Resources.UI.Controls_base.AddAttachment,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        foreach (string file in icsFileList)
                        {
                            item.Attachments.Add(new AttachmentComposer(AttachmentType.Local, Path.GetFileName(file), String.Empty,
                                file, item));
                        }
                    }
                }
            }
            else
            {
                // Only .ics files were dropped: their paths are joined with ';' and imported into
                // the active folder behind a progress dialog.
                if (icsFileCount > 0)
                {
                    StringBuilder builder = new StringBuilder();
                    foreach (string file in icsFileList)
                    {
                        if (builder.Length > 0)
                            builder.Append(';');
                        builder.Append(file);
                    }

                    IcsImport icsImport = new IcsImport(builder.ToString(), this.Folder.ActiveFolder);

                    using (formProgress formProgress = new formProgress(icsImport.Name, icsImport.ImportDataWorker, true))
                    {
                        formProgress.ShowDialog();
                    }
                }
            }

        }

        /// <summary>
        /// Refreshes the Categorize submenu each time the menu opens, so it matches the current
        /// selection.
        /// </summary>
        private void menuContext_Opening(object sender, CancelEventArgs e)
        {
            menuItem_Context_Categorize.RefreshState();
        }

        #region EmbeddedWeather
        /// <summary>
        /// With a stored location code the weather is fetched directly. Without one, a location
        /// lookup runs first, and its completion handler stores a code and calls this method again.
        /// </summary>
        public void RefreshWeather()
        {
            weatherProvider.Format = Settings.Settings.Instance.GetBoolValue("UseCelsiusWeatherFormat", false) ?
                                        AccuWeatherProvider.TemperatureFormat.Celsius : AccuWeatherProvider.TemperatureFormat.Farenheit;

            string locationCode = Settings.Settings.Instance.GetValue("AccuWeatherLocationCode", string.Empty);
            if (locationCode != string.Empty)
            {
                weatherProvider.GetWeather(locationCode);
            }
            else
            {
                weatherProvider.IPCityLookupAsync();
            }
        }

        private void weatherProvider_IPCityLookupCompleted(object sender, AccuWeatherProvider.IPCityLookupEventArgs e)
        {
            // Only a successful lookup with a non-empty code is stored, so the repeated call
            // always finds a code and cannot loop back into another lookup.
            if ((e.Error == null) && (e.City != null) && (e.City.Code != string.Empty))
            {
                Settings.Settings.Instance.SetValue("AccuWeatherLocationCity", e.City.CityName);
                Settings.Settings.Instance.SetValue("AccuWeatherLocationState", e.City.State);
                Settings.Settings.Instance.SetValue("AccuWeatherLocationCode", e.City.Code);

                RefreshWeather();
            }
        }
        #endregion

        /// <summary>
        /// Disposes the designer container, which holds the context menu and the repaint timer;
        /// balloonTimer is disposed through the Disposed handler set in the constructor.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the context menu, repaint timer, scroll bar and edit box, and hooks the control's
        /// events; the views are created after it returns.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(controlCalendar));
            this.menuContext = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuItem_Context_Open = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Context_NewEvent = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Context_NewAllDayEvent = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Context_Separator1 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItem_Context_Today = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Context_GoToDate = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Context_Separator2 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItem_Context_SaveAs = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Context_Delete = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Context_ShowAsICalendar = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Context_Separator3 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItem_Context_Preferences = new System.Windows.Forms.ToolStripMenuItem();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.scrollBar = new MailClient.UI.Controls.UnselectableScrollbar();
            this.textBoxEdit = new MailClient.UI.Controls.Calendar.AlphaBlendTextBox();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItem_Context_Categorize = new MailClient.UI.Controls.ToolStripControls.ToolStripCategorize();
            this.menuContext.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuContext
            // 
            this.menuContext.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItem_Context_Open,
            this.menuItem_Context_NewEvent,
            this.menuItem_Context_NewAllDayEvent,
            this.menuItem_Context_Separator1,
            this.menuItem_Context_Today,
            this.menuItem_Context_GoToDate,
            this.menuItem_Context_Separator2,
            this.menuItem_Context_SaveAs,
            this.menuItem_Context_Delete,
            this.menuItem_Context_ShowAsICalendar,
            this.menuItem_Context_Separator3,
            this.menuItem_Context_Preferences,
            this.toolStripSeparator1,
            this.menuItem_Context_Categorize});
            this.menuContext.Name = "contextMenuStrip";
            resources.ApplyResources(this.menuContext, "menuContext");
            this.menuContext.Opening += new System.ComponentModel.CancelEventHandler(this.menuContext_Opening);
            // 
            // menuItem_Context_Open
            // 
            this.menuItem_Context_Open.Name = "menuItem_Context_Open";
            resources.ApplyResources(this.menuItem_Context_Open, "menuItem_Context_Open");
            this.menuItem_Context_Open.Click += new System.EventHandler(this.menuItem_Context_Open_Click);
            // 
            // menuItem_Context_NewEvent
            // 
            this.menuItem_Context_NewEvent.Name = "menuItem_Context_NewEvent";
            resources.ApplyResources(this.menuItem_Context_NewEvent, "menuItem_Context_NewEvent");
            this.menuItem_Context_NewEvent.Click += new System.EventHandler(this.newEventToolStripMenuItem_Click);
            // 
            // menuItem_Context_NewAllDayEvent
            // 
            this.menuItem_Context_NewAllDayEvent.Name = "menuItem_Context_NewAllDayEvent";
            resources.ApplyResources(this.menuItem_Context_NewAllDayEvent, "menuItem_Context_NewAllDayEvent");
            this.menuItem_Context_NewAllDayEvent.Click += new System.EventHandler(this.newRecurringEventToolStripMenuItem_Click);
            // 
            // menuItem_Context_Separator1
            // 
            this.menuItem_Context_Separator1.Name = "menuItem_Context_Separator1";
            resources.ApplyResources(this.menuItem_Context_Separator1, "menuItem_Context_Separator1");
            // 
            // menuItem_Context_Today
            // 
            this.menuItem_Context_Today.Name = "menuItem_Context_Today";
            resources.ApplyResources(this.menuItem_Context_Today, "menuItem_Context_Today");
            this.menuItem_Context_Today.Click += new System.EventHandler(this.todayToolStripMenuItem_Click);
            // 
            // menuItem_Context_GoToDate
            // 
            this.menuItem_Context_GoToDate.Name = "menuItem_Context_GoToDate";
            resources.ApplyResources(this.menuItem_Context_GoToDate, "menuItem_Context_GoToDate");
            this.menuItem_Context_GoToDate.Click += new System.EventHandler(this.goToDateToolStripMenuItem_Click);
            // 
            // menuItem_Context_Separator2
            // 
            this.menuItem_Context_Separator2.Name = "menuItem_Context_Separator2";
            resources.ApplyResources(this.menuItem_Context_Separator2, "menuItem_Context_Separator2");
            // 
            // menuItem_Context_SaveAs
            // 
            this.menuItem_Context_SaveAs.Name = "menuItem_Context_SaveAs";
            resources.ApplyResources(this.menuItem_Context_SaveAs, "menuItem_Context_SaveAs");
            this.menuItem_Context_SaveAs.Click += new System.EventHandler(this.menuItem_Context_SaveAs_Click);
            // 
            // menuItem_Context_Delete
            // 
            this.menuItem_Context_Delete.Name = "menuItem_Context_Delete";
            resources.ApplyResources(this.menuItem_Context_Delete, "menuItem_Context_Delete");
            this.menuItem_Context_Delete.Click += new System.EventHandler(this.deleteToolStripMenu_Click);
            // 
            // menuItem_Context_ShowAsICalendar
            // 
            this.menuItem_Context_ShowAsICalendar.Name = "menuItem_Context_ShowAsICalendar";
            resources.ApplyResources(this.menuItem_Context_ShowAsICalendar, "menuItem_Context_ShowAsICalendar");
            this.menuItem_Context_ShowAsICalendar.Click += new System.EventHandler(this.menuItem_Context_ShowAsICalendar_Click);
            // 
            // menuItem_Context_Separator3
            // 
            this.menuItem_Context_Separator3.Name = "menuItem_Context_Separator3";
            resources.ApplyResources(this.menuItem_Context_Separator3, "menuItem_Context_Separator3");
            // 
            // menuItem_Context_Preferences
            // 
            this.menuItem_Context_Preferences.Name = "menuItem_Context_Preferences";
            resources.ApplyResources(this.menuItem_Context_Preferences, "menuItem_Context_Preferences");
            this.menuItem_Context_Preferences.Click += new System.EventHandler(this.calendarPreferencesToolStripMenuItem_Click);
            // 
            // timer
            // 
            this.timer.Enabled = true;
            this.timer.Interval = 60000;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // scrollBar
            // 
            resources.ApplyResources(this.scrollBar, "scrollBar");
            this.scrollBar.Name = "scrollBar";
            this.scrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.scrollBar_Scroll);
            // 
            // textBoxEdit
            // 
            this.textBoxEdit.BackAlpha = 0;
            this.textBoxEdit.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(254)))));
            this.textBoxEdit.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.textBoxEdit, "textBoxEdit");
            this.textBoxEdit.ForeColor = System.Drawing.Color.White;
            this.textBoxEdit.Name = "textBoxEdit";
            this.textBoxEdit.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxEdit_KeyDown_1);
            this.textBoxEdit.Leave += new System.EventHandler(this.textBoxEdit_Leave);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // menuItem_Context_Categorize
            // 
            this.menuItem_Context_Categorize.CategoryGroupEditable = null;
            this.menuItem_Context_Categorize.Name = "menuItem_Context_Categorize";
            resources.ApplyResources(this.menuItem_Context_Categorize, "menuItem_Context_Categorize");
            this.menuItem_Context_Categorize.UseActiveItems = false;
            // 
            // controlCalendar
            // 
            this.AllowDrop = true;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ContextMenuStrip = this.menuContext;
            this.Controls.Add(this.scrollBar);
            this.Controls.Add(this.textBoxEdit);
            this.Name = "controlCalendar";
            this.Load += new System.EventHandler(this.controlCalendar_Load);
            this.MouseLeave += new System.EventHandler(this.controlCalendar_MouseLeave);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.controlCalendar_Paint);
            this.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.controlCalendar_PreviewKeyDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.controlCalendar_MouseMove);
            this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.controlCalendar_MouseDoubleClick);
            this.Leave += new System.EventHandler(this.controlCalendar_Leave);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.controlCalendar_DragDrop);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.controlCalendar_MouseDown);
            this.Resize += new System.EventHandler(this.controlCalendar_Resize);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.controlCalendar_KeyPress);
            this.Enter += new System.EventHandler(this.controlCalendar_Enter);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.controlCalendar_MouseUp);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.controlCalendar_DragEnter);
            this.MouseEnter += new System.EventHandler(this.controlCalendar_MouseEnter);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.controlCalendar_KeyDown);
            this.menuContext.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Container whose members Dispose releases.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private MailClient.UI.Controls.Calendar.AlphaBlendTextBox textBoxEdit;
        private UnselectableScrollbar scrollBar;
        private System.Windows.Forms.ContextMenuStrip menuContext;
        private System.Windows.Forms.ToolStripMenuItem menuItem_Context_NewEvent;
        private System.Windows.Forms.ToolStripMenuItem menuItem_Context_NewAllDayEvent;
        private System.Windows.Forms.ToolStripSeparator menuItem_Context_Separator1;
        private System.Windows.Forms.ToolStripMenuItem menuItem_Context_Today;
        private System.Windows.Forms.ToolStripMenuItem menuItem_Context_GoToDate;
        private System.Windows.Forms.ToolStripSeparator menuItem_Context_Separator2;
        private System.Windows.Forms.ToolStripMenuItem menuItem_Context_Preferences;
        private System.Windows.Forms.ToolStripMenuItem menuItem_Context_Delete;
        private System.Windows.Forms.ToolStripSeparator menuItem_Context_Separator3;
        private System.Windows.Forms.Timer timer;
        private System.Windows.Forms.ToolStripMenuItem menuItem_Context_SaveAs;
        private System.Windows.Forms.ToolStripMenuItem menuItem_Context_ShowAsICalendar;
        private System.Windows.Forms.ToolStripMenuItem menuItem_Context_Open;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private MailClient.UI.Controls.ToolStripControls.ToolStripCategorize menuItem_Context_Categorize;
    }
}
