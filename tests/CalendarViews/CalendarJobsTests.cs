/*
 * Drives the calendar panel on a real form the way the window would. Events are stored straight
 * into the local calendar folder. Where they are drawn is found by sampling GetEventAtLocation
 * over the whole control, and the time under a point is read back through a simulated right click.
 * Protected mouse and key handlers are raised by reflection, each followed by a message pump. The
 * settings and profile are created once per process under a lock and shared with the task pane
 * tests, so tests pick out their items by unique summaries.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MailClient.Accounts;
using MailClient.Schedule.Recurrence;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Event;
using MailClient.Storage.Data;
using Folder = MailClient.Storage.Application.Folder;
using MailClient.UI.Controls;
using MailClient.UI.Forms;
using Xunit;

namespace MailClient.Tests.CalendarViews
{
    /// <summary>
    /// The calendar jobs through controlCalendar as the main window hosts it (in a
    /// controlCalendarPanel, its folder a search folder over the local account's calendar), with
    /// the mouse and keys as the calendar receives them.
    /// </summary>
    public class CalendarJobsTests : IDisposable
    {
        /// <summary>
        /// Serializes the lazy creation of the process-wide settings and database folder when tests
        /// in several classes ask for a local folder at once.
        /// </summary>
        static readonly object profileLock = new object();

        readonly Form host;
        readonly controlCalendarPanel panel;
        readonly controlCalendar calendar;
        /// <summary>
        /// The real calendar folder; tests store into it directly, while the calendar sees it only
        /// through the search folder.
        /// </summary>
        readonly Folder calendarFolder;

        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own form, panel and
        /// search folder, and Dispose closes them afterwards.
        /// </summary>
        public CalendarJobsTests()
        {
            calendarFolder = CalendarFolder();
            // As the start does: the storage's notifications reach the views through it.
            MailClient.UI.Marshaling.Initialize();
            host = new Form();
            host.ClientSize = new Size(900, 640);
            panel = new controlCalendarPanel();
            panel.Dock = DockStyle.Fill;
            host.Controls.Add(panel);
            host.Show();
            // Processes the messages that Show queued, so the form has been created and laid out
            // before the calendar is taken from the panel.
            Application.DoEvents();

            calendar = panel.ControlCalendar;
            SearchFolder search = new SearchFolder(FolderType.Event);
            search.AddMonitoredFolder(calendarFolder);
            search.ActiveFolder = calendarFolder;
            // The calendar gets the search folder, not the calendar folder itself, so what it
            // shows comes through the monitored folder.
            calendar.Folder = search;
        }

        public void Dispose()
        {
            host.Close();
            host.Dispose();
        }

        /// <summary>
        /// The calendar folder of the local account in a profile in a temporary folder (shared
        /// with the other tests that open one).
        /// </summary>
        static Folder CalendarFolder()
        {
            return LocalFolder(SpecialFolderType.DefaultCalendar);
        }

        /// <summary>
        /// A special folder of the local account in that profile.
        /// </summary>
        internal static Folder LocalFolder(SpecialFolderType type)
        {
            lock (profileLock)
            {
                // Settings.Instance is process-wide, so only the first caller creates it; every
                // later caller, in any test class, reuses that settings file and profile.
                if (Settings.Settings.Instance == null)
                {
                    string folder = Path.Combine(Path.GetTempPath(), "mailclient-tests-" + Guid.NewGuid().ToString("N"));
                    Directory.CreateDirectory(folder);
                    Settings.Settings.Instance = new Settings.Settings(new DataStore(Path.Combine(folder, "settings.dat")));
                }
                // The database location is set only while it is still empty, to a second fresh
                // temporary folder, and the stored value keeps a trailing separator.
                if (string.IsNullOrEmpty(Settings.Settings.Instance.GetValue("DBLocation", null)))
                {
                    string folder = Path.Combine(Path.GetTempPath(), "mailclient-tests-" + Guid.NewGuid().ToString("N"));
                    Directory.CreateDirectory(folder);
                    Settings.Settings.Instance.SetValue("DBLocation", folder + Path.DirectorySeparatorChar);
                }
                // The calendar and the tasks folders both come from the same default local
                // account, so they share one store.
                return AccountManager.Instance.DefaultLocalAccount.GetSpecialFolder(type);
            }
        }

        EventItem Store(string summary, DateTime start, DateTime end)
        {
            EventItem item = new EventItem();
            item.Summary = summary;
            item.SetStartAndEndLocal(start, end);
            calendarFolder.EventItems.Add(item);
            return item;
        }

        /// <summary>
        /// The stored events of that summary, read again from the store.
        /// </summary>
        static List<EventItem> Stored(string summary)
        {
            // Fetches the folder again through the account manager and filters by summary, so a
            // duplicate store shows up as more than one item.
            return CalendarFolder().EventItems.Where(item => item.Summary == summary).ToList();
        }

        CalendarView ActiveView
        {
            get
            {
                // The day and week views both draw through WeekView; only the month view has its
                // own.
                return calendar.ActualViewType == controlCalendar.ViewType.Month ? (CalendarView)calendar.MonthView : calendar.WeekView;
            }
        }

        void Show(DateTime date, controlCalendar.ViewType view)
        {
            calendar.SelectedDate = date;
            calendar.ActualViewType = view;
            calendar.Refresh();
            // Pumps messages after the forced repaint, so the view has handled the new date and
            // type before it is queried.
            Application.DoEvents();
        }

        /// <summary>
        /// Where each event is drawn: the points of the calendar at which the view finds it.
        /// </summary>
        Dictionary<EventItem, List<Point>> Scan()
        {
            var found = new Dictionary<EventItem, List<Point>>();
            // Samples every 5 pixels across and every 3 down, row by row, so an event drawn
            // narrower than that step can be missed.
            for (int y = 0; y < calendar.ClientSize.Height; y += 3)
            {
                for (int x = 0; x < calendar.ClientSize.Width; x += 5)
                {
                    EventItem item = ActiveView.GetEventAtLocation(new Point(x, y));
                    if (item == null)
                        continue;
                    // Keys are the items the view returns, so occurrences it returns as separate
                    // items are counted separately; the standup check expects five.
                    if (!found.ContainsKey(item))
                        found.Add(item, new List<Point>());
                    found[item].Add(new Point(x, y));
                }
            }
            return found;
        }

        static void Raise(Control control, string method, EventArgs e)
        {
            // The On… handlers are protected on Control and are reached by reflection; DoEvents
            // then runs whatever the handler queued.
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
            Application.DoEvents();
        }

        /// <summary>
        /// The time the calendar takes a right click at point for (a slot, or a day in the month).
        /// </summary>
        DateTime TimeAt(Point point)
        {
            Raise(calendar, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, point.X, point.Y, 0));
            Raise(calendar, "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, point.X, point.Y, 0));
            // Closes the context menu in case the right click opened it, so it cannot take the
            // next input.
            calendar.ContextMenuStrip.Close();
            // The view keeps the time under the last right click; in the month view only its date
            // part is checked.
            return ActiveView.SelectedDateTimeByRightClick;
        }

        static Point Middle(List<Point> points)
        {
            // Points are listed in scan order, so the middle entry lies about halfway down the
            // event, away from its edges.
            return points[points.Count / 2];
        }

        [Fact]
        public void StoredEventsShowOnTheirDaysAndHoursInDayWeekAndMonthView()
        {
            DateTime monday = new DateTime(2024, 3, 4);
            Store("Dentist", monday.AddDays(1).AddHours(10), monday.AddDays(1).AddHours(11));

            EventItem standup = new EventItem();
            standup.Summary = "Standup";
            standup.SetStartAndEndLocal(monday.AddHours(9), monday.AddHours(9.5));
            standup.BeginUpdate();
            standup.Recurrence.RecurrenceStart = standup.Start;
            standup.Recurrence.RecurrenceDuration = TimeSpan.FromMinutes(30);
            standup.Recurrence.Frequency = RecurrenceFrequency.Daily;
            // Daily from Monday with a count of 5 gives occurrences at 9:00–9:30 from Monday to
            // Friday, all in the shown Tuesday's week.
            standup.Recurrence.Count = 5;
            standup.EndUpdate();
            calendarFolder.EventItems.Add(standup);

            foreach (controlCalendar.ViewType view in new[] { controlCalendar.ViewType.Week, controlCalendar.ViewType.Day, controlCalendar.ViewType.Month })
            {
                Show(monday.AddDays(1), view);
                Dictionary<EventItem, List<Point>> shown = Scan();

                // Day view: Tuesday only; week and month: the five standups of the week.
                var standups = shown.Keys.Where(item => item.Summary == "Standup").ToList();
                Assert.Equal(view == controlCalendar.ViewType.Day ? 1 : 5, standups.Count);
                foreach (EventItem item in standups.Concat(shown.Keys.Where(item => item.Summary == "Dentist")))
                {
                    DateTime time = TimeAt(Middle(shown[item]));
                    Assert.Equal(item.StartLocal.Date, time.Date);
                    // Outside the month view the clicked time must lie within the event;
                    // AddTicks(-1) makes the end exclusive, so for the dentist it is 10:00 up to
                    // just before 11:00.
                    if (view != controlCalendar.ViewType.Month)
                        Assert.InRange(time, item.StartLocal, item.EndLocal.AddTicks(-1));
                }
                // Exactly one dentist item must be drawn in each view, because Tuesday is shown in
                // all three views.
                Assert.Single(shown.Keys.Where(item => item.Summary == "Dentist"));
            }
        }

        [Fact]
        public void ThePanelOpensOnToday()
        {
            // The constructor never sets a date, so this checks the panel's own initial selection.
            Assert.Equal(DateTime.Today, calendar.SelectedDate.Date);
        }

        [Fact]
        public void TypingASubjectIntoAFreeSlotStoresAnEvent()
        {
            Show(new DateTime(2024, 5, 8), controlCalendar.ViewType.Week);

            // A free slot in the middle of the hour grid.
            Point point = new Point(calendar.ClientSize.Width * 3 / 5, calendar.ClientSize.Height * 2 / 3);
            // The point must start empty, so the event found there afterwards can only have come
            // from the typing.
            Assert.Null(ActiveView.GetEventAtLocation(point));
            DateTime slot = TimeAt(point);

            Raise(calendar, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0));
            Raise(calendar, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0));
            // The left click selects the slot, and a typed character then opens the inline text
            // box that is checked below.
            Raise(calendar, "OnKeyPress", new KeyPressEventArgs('P'));

            TextBox textBox = (TextBox)calendar.Controls["textBoxEdit"];
            Assert.True(textBox.Visible);
            textBox.Text = "Planning";
            // Enter alone commits the text box and stores the event.
            Raise(textBox, "OnKeyDown", new KeyEventArgs(Keys.Enter));

            EventItem stored = Assert.Single(Stored("Planning"));
            Assert.Equal(slot, stored.StartLocal);
            // The new event spans one grid slot, with GridHeight taken as minutes; with a
            // GridHeight of 30, for example, the end is the slot start plus 30 minutes.
            Assert.Equal(slot.AddMinutes(calendar.GridHeight), stored.EndLocal);
            Assert.Equal("Planning", ActiveView.GetEventAtLocation(point).Summary);
        }

        [Fact]
        public void DraggingAnEventToAnotherHourStoresTheNewTime()
        {
            DateTime day = new DateTime(2024, 6, 4);
            Store("Review", day.AddHours(10), day.AddHours(11));
            Show(day, controlCalendar.ViewType.Week);

            List<Point> points = Scan().Single(pair => pair.Key.Summary == "Review").Value;
            // With a 3-pixel vertical step, bottom − top can fall up to 3 pixels short of the
            // drawn height; the +3 below makes up for that.
            int top = points.Min(p => p.Y), bottom = points.Max(p => p.Y);
            // A point in the 10:15 slot, and one two hours (twice the event's height) below.
            Point from = new Point(points[0].X, top + (bottom - top) * 3 / 8);
            Point to = new Point(from.X, from.Y + 2 * (bottom - top + 3));
            // Three eighths of the way down a one-hour event is 10:22:30, which lies in the 10:15
            // slot; the drop point is two event heights, so two hours, lower.
            Assert.Equal(day.AddHours(10.25), TimeAt(from));
            Assert.Equal(day.AddHours(12.25), TimeAt(to));

            Raise(calendar, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, from.X, from.Y, 0));
            // A 20-pixel move comes before the move to the target, as in a real drag.
            Raise(calendar, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, from.X, from.Y + 20, 0));
            Raise(calendar, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, to.X, to.Y, 0));
            Raise(calendar, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, to.X, to.Y, 0));

            EventItem stored = Assert.Single(Stored("Review"));
            // The event moves by the slot difference, 12:15 − 10:15 = 2 hours, so 10:00–11:00
            // becomes 12:00–13:00 and keeps its length.
            Assert.Equal(day.AddHours(12), stored.StartLocal);
            Assert.Equal(day.AddHours(13), stored.EndLocal);
        }

        [Fact]
        public void GoToDateShowsTheChosenDateInTheChosenView()
        {
            Show(new DateTime(2024, 3, 5), controlCalendar.ViewType.Week);

            // The test expects Go To Date to block PerformClick below in a dialog; this timer
            // ticks inside that dialog's message loop, fills in the form and presses OK.
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                formGoToDate form = Application.OpenForms.OfType<formGoToDate>().FirstOrDefault();
                if (form == null)
                    return;
                // Stops before acting, so a later tick cannot fill in the form a second time.
                timer.Stop();
                ((System.Windows.Forms.DateTimePicker)form.Controls["dateTimePicker"]).Value = new DateTime(2024, 4, 17);
                ((ComboBox)form.Controls["comboBoxShowIn"]).SelectedIndex = (int)formGoToDate.CalendarViewType.MonthView;
                ((Button)form.Controls["buttonOk"]).PerformClick();
            };
            timer.Start();
            calendar.ContextMenuStrip.Items["menuItem_Context_GoToDate"].PerformClick();
            timer.Dispose();

            Assert.Equal(new DateTime(2024, 4, 17), calendar.SelectedDate);
            Assert.Equal(controlCalendar.ViewType.Month, calendar.ActualViewType);
            // April 2024 starts on a Monday and ends on a Tuesday: five weeks from April 1st.
            Assert.Equal(new DateTime(2024, 4, 1), calendar.VisiblePartStart);
            Assert.Equal(new DateTime(2024, 5, 5), calendar.VisiblePartEnd);
        }

        [Fact]
        public void TheNavigationButtonsStepTheMonthViewByOneMonth()
        {
            Show(new DateTime(2024, 1, 31), controlCalendar.ViewType.Month);

            // From the last day of January, next shows February (its last day), not March.
            Raise(panel.Controls.Find("buttonNext", true)[0], "OnClick", EventArgs.Empty);
            // February has no 31st, so the selected day is clamped to February's last day, the
            // 29th.
            Assert.Equal(new DateTime(2024, 2, 29), calendar.SelectedDate);

            Raise(panel.Controls.Find("buttonPrevious", true)[0], "OnClick", EventArgs.Empty);
            // Going back keeps the clamped day 29; it does not return to the 31st.
            Assert.Equal(new DateTime(2024, 1, 29), calendar.SelectedDate);
        }
    }
}
