/*
 * Holds an editable calendar event and keeps each local time paired with its UTC value through the
 * time zone stored beside it. Setters for start, end and recurrence id update both halves, then
 * call the OnRefresh hook. The recurrence composer pushes boundary changes back through a
 * subscribed handler. Reminder state is an advance plus a next reminder time in UTC, and recurring
 * events also track which occurrence is reminded next. The event is built from values or from an
 * iCalendar component, and it converts back to a cloned Calendar through ScheduleConvert, raising
 * the sequence when the converter reports a change.
 */
using System;
using System.Collections.Generic;

using MailClient;
using MailClient.iCalendar;
using MailClient.Collections;
using MailClient.Schedule.Attendee;
using MailClient.Schedule.Recurrence;
using MailClient.TimeZone;
using MailClient.Categories;
using MailClient.Attachments;

namespace MailClient.Schedule.Event
{
    [Serializable]
    public class EventComposer : IEvent
    {
        /// <summary>
        /// When set, ReminderAdvance falls back to this event, and Occurrence-type reminder calls
        /// are forwarded to it.
        /// </summary>
        private IEvent parentEvent;
        /// <summary>
        /// Non-null after either constructor runs: both of them wrap or create a composer and hook
        /// its BoundariesChanged event.
        /// </summary>
        private RecurrenceRuleComposer recurrence;

        private DateTime created;
        /// <summary>
        /// Each local time (start, end, recurrence id) is kept on the wall clock of its own time
        /// zone field. Every setter recomputes the matching UTC value.
        /// </summary>
        private DateTime start;
        private DateTime startUtc;
        private MailClient.TimeZone.TimeZoneInfo startTimeZone;
        private DateTime end;
        private DateTime endUtc;
        private MailClient.TimeZone.TimeZoneInfo endTimeZone;

        private string summary;
        private string description;
        private string location;
        private List<IAttendee> attendees;
        private string organizerDisplayName;
        private string organizerAddress;
        private ScheduleClass scheduleClass;
        private ScheduleTransparency transparency;

        /// <summary>
        /// A tick count of -1 means no reminder. Zero means the parent's advance is used whenever a
        /// parent exists.
        /// </summary>
        private TimeSpan reminderAdvance;
        /// <summary>
        /// Stored in UTC; DateTime.MaxValue means nothing is scheduled.
        /// </summary>
        private DateTime nextReminder;

        private DateTime recurrenceId;
        private DateTime recurrenceIdUtc;
        private MailClient.TimeZone.TimeZoneInfo recurrenceIdTimeZone;

        /// <summary>
        /// Identity of the source component. The value constructor starts with no uid, sequence 0
        /// and DateTime.MinValue as the stamp.
        /// </summary>
        private string componentUid;
        private int componentSequence;
        private DateTime componentDtStamp;
        private Calendar calendar;

        private List<IAttachment> attachments;
        /// <summary>
        /// Created lazily by the Categories getter; the constructors fill only categoryRelations.
        /// </summary>
        private ItemCategoryCollection categories;
        private List<ICategoryRelation> categoryRelations;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventComposer"/> class.
        /// </summary>
        /// <param name="parentEvent">The parent event.</param>
        /// <param name="recurrence">The recurrence.</param>
        /// <param name="created">The created.</param>
        /// <param name="start">The start.</param>
        /// <param name="startUtc">The start UTC.</param>
        /// <param name="startTimeZone">The start time zone.</param>
        /// <param name="end">The end.</param>
        /// <param name="endUtc">The end UTC.</param>
        /// <param name="endTimeZone">The end time zone.</param>
        /// <param name="summary">The summary.</param>
        /// <param name="description">The description.</param>
        /// <param name="location">The location.</param>
        /// <param name="calendar">The calendar object.</param>
        /// <param name="categories">The categories.</param>
        /// <param name="attendees">The attendees.</param>
        /// <param name="organizerDisplayName">Display name of the organizer.</param>
        /// <param name="organizerAdddress">The organizer adddress.</param>
        /// <param name="scheduleClass">The schedule class.</param>
        /// <param name="transparency">The transparency.</param>
        /// <param name="reminderAdvance">The reminder advance.</param>
        /// <param name="nextReminder">The next reminder.</param>
        /// <param name="recurrenceId">The recurrence id.</param>
        /// <param name="recurrenceIdUtc">The recurrence id UTC.</param>
        /// <param name="recurrenceIdTimeZone">The recurrence id time zone.</param>
        /// <param name="attachments">The attachments.</param>
        public EventComposer(IEvent parentEvent, IRecurrenceRule recurrence,
            DateTime created, DateTime start, DateTime startUtc, MailClient.TimeZone.TimeZoneInfo startTimeZone, DateTime end, DateTime endUtc, MailClient.TimeZone.TimeZoneInfo endTimeZone,
            string summary, string description, string location, Calendar calendar, ICollection<ICategory> categories,
            ICollection<IAttendee> attendees, string organizerDisplayName, string organizerAdddress, ScheduleClass scheduleClass,
            ScheduleTransparency transparency, TimeSpan reminderAdvance, DateTime nextReminder, DateTime recurrenceId, DateTime recurrenceIdUtc,
            MailClient.TimeZone.TimeZoneInfo recurrenceIdTimeZone, ICollection<IAttachment> attachments)
        {
            // Incoming attendees, attachments and categories go into new lists, each item wrapped
            // in AttendeeComposer, AttachmentComposer or CategoryRelation. A null collection
            // becomes an empty list.
            this.parentEvent = parentEvent;

            // A null rule gives a composer built from this event alone; otherwise the given rule
            // is passed in as well.
            if (recurrence == null)
                this.recurrence = new RecurrenceRuleComposer(this);
            else
                this.recurrence = new RecurrenceRuleComposer(this, recurrence);
            // The handler writes boundary changes straight into the time fields and bypasses the
            // property setters.
            this.recurrence.BoundariesChanged += new EventHandler<ItemBoundaryArgs>(recurrence_BoundariesChanged);

            this.created = created;
            this.start = start;
            this.startUtc = startUtc;
            this.startTimeZone = startTimeZone;
            this.end = end;
            this.endUtc = endUtc;
            this.endTimeZone = endTimeZone;
            
            this.summary = summary;
            this.description = description;
            this.location = location;

            if (attendees != null)
            {
                this.attendees = new List<IAttendee>(attendees.Count);
                foreach (IAttendee attendee in attendees)
                    this.attendees.Add(new AttendeeComposer(attendee));
            }
            else
                this.attendees = new List<IAttendee>();

            this.organizerDisplayName = organizerDisplayName;
            this.organizerAddress = organizerAdddress;
            this.scheduleClass = scheduleClass;
            this.transparency = transparency;

            this.componentUid = null;
            this.componentSequence = 0;
            this.componentDtStamp = DateTime.MinValue;
            this.calendar = calendar;

            this.reminderAdvance = reminderAdvance;
            this.nextReminder = nextReminder;

            this.recurrenceId = recurrenceId;
            this.recurrenceIdUtc = recurrenceIdUtc;
            this.recurrenceIdTimeZone = recurrenceIdTimeZone;

            if (attachments != null)
            {
                this.attachments = new List<IAttachment>(attachments.Count);
                foreach (IAttachment attachment in attachments)
                    this.attachments.Add(new AttachmentComposer(attachment));
            }
            else
                this.attachments = new List<IAttachment>();

            if (categories != null)
            {
                this.categoryRelations = new List<ICategoryRelation>(categories.Count);
                foreach (ICategory category in categories)
                    this.categoryRelations.Add(new CategoryRelation(category));
            }
            else
                this.categoryRelations = new List<ICategoryRelation>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EventComposer"/> class from a calendar component.
        /// </summary>
        /// <param name="calendarObject">The calendar object.</param>
        /// <param name="clonedComponent">The event component.</param>
        /// <param name="parentItem">The parent event.</param>
        public EventComposer(Calendar calendarObject, MailClient.iCalendar.Event clonedComponent, IEvent parentItem)
        {
            // The lists and the recurrence composer are created before
            // ScheduleConvert.UpdateScheduleObjectFromComponent receives this object, so none of
            // them is null during that call.
            parentEvent = parentItem;
            recurrence = new RecurrenceRuleComposer(this);
            recurrence.BoundariesChanged += new EventHandler<ItemBoundaryArgs>(recurrence_BoundariesChanged);
            attendees = new List<IAttendee>();
            attachments = new List<IAttachment>();
            categoryRelations = new List<ICategoryRelation>();

            ScheduleConvert.UpdateScheduleObjectFromComponent(this, calendarObject, clonedComponent, true);

            // Uid, sequence and stamp are read from the first schedule component of the calendar
            // produced by CreateScheduleObjectCalendar.
            calendar = ScheduleConvert.CreateScheduleObjectCalendar(calendarObject, clonedComponent);
            ScheduleComponent parentScheduleComponent = calendar.GetFirstScheduleComponent();
            componentUid = parentScheduleComponent.Uid;
            componentSequence = parentScheduleComponent.Sequence;
            componentDtStamp = parentScheduleComponent.Stamp;
        }

        #region IRecurringItem Members

        public virtual RecurringItemType Type
        {
            get
            {
                // Recurrence takes precedence, so an event with a frequency is Recurring even if
                // it also has a recurrence id. Otherwise a recurrence id other than
                // DateTime.MinValue marks an override. This getter yields only Recurring,
                // Overriden or Single, so Occurrence branches elsewhere are taken only when a
                // subclass overrides Type.
                if (recurrence.Frequency != RecurrenceFrequency.NoRecurrence)
                    return RecurringItemType.Recurring;
                else if (RecurrenceId != DateTime.MinValue)
                    return RecurringItemType.Overriden;
                else
                    return RecurringItemType.Single;
            }
        }

        public virtual IRecurringItem ParentItem { get { return this.parentEvent; } }

        public virtual IRecurrenceRule Recurrence { get { return this.recurrence; } }

        #endregion

        #region ITimedItem Members

        public virtual DateTime Created
        {
            get { return created; }
            set { created = value; OnRefresh(); }
        }

        public DateTime Start
        {
            get { return start; }
            set
            {
                start = value;
                // The wall-clock value is read in startTimeZone. For example, 09:00 in a zone at
                // UTC+2 gives a startUtc of 07:00.
                startUtc = startTimeZone.ConvertTimeToUtc(value);
                OnRefresh();
            }
        }

        public DateTime StartUtc
        {
            get { return startUtc; }
            set
            {
                startUtc = value;
                // Here the UTC value is authoritative, and the local start is derived from it.
                start = startTimeZone.ConvertTimeFromUtc(value);
                OnRefresh();
            }
        }

        public DateTime StartLocal
        {
            get { return StartTimeZone.ConvertTimeToLocalTimeZone(Start); }
            // The local wall time is converted into StartTimeZone and routed through Start, so
            // startUtc is recomputed and OnRefresh runs.
            set { Start = MailClient.TimeZone.TimeZoneInfo.Local.ConvertTimeToTimeZone(value, StartTimeZone); }
        }

        public MailClient.TimeZone.TimeZoneInfo StartTimeZone
        {
            get { return startTimeZone; }
            set
            {
                // Changing the zone keeps the wall-clock start and moves the UTC instant. For
                // example, 09:00 stays 09:00 while startUtc shifts by the difference between the
                // two zones' offsets.
                startTimeZone = value;
                startUtc = startTimeZone.ConvertTimeToUtc(start);
                OnRefresh();
            }
        }

        public DateTime End
        {
            get { return end; }
            set
            {
                // Same pairing as Start, using endTimeZone.
                end = value;
                endUtc = endTimeZone.ConvertTimeToUtc(value);
                OnRefresh();
            }
        }

        public DateTime EndUtc
        {
            get { return endUtc; }
            set
            {
                endUtc = value;
                end = endTimeZone.ConvertTimeFromUtc(value);
                OnRefresh();
            }
        }

        public DateTime EndLocal
        {
            get { return EndTimeZone.ConvertTimeToLocalTimeZone(End); }
            set { End = MailClient.TimeZone.TimeZoneInfo.Local.ConvertTimeToTimeZone(value, EndTimeZone); }
        }

        public MailClient.TimeZone.TimeZoneInfo EndTimeZone
        {
            get { return endTimeZone; }
            set
            {
                endTimeZone = value;
                endUtc = endTimeZone.ConvertTimeToUtc(end);
                OnRefresh();
            }
        }

        public virtual DateTime RecurrenceId
        {
            get { return recurrenceId; }
            set
            {
                // The recurrence id uses its own recurrenceIdTimeZone, independent of the start
                // zone.
                recurrenceId = value;
                recurrenceIdUtc = recurrenceIdTimeZone.ConvertTimeToUtc(value);
                OnRefresh();
            }
        }

        public virtual DateTime RecurrenceIdUtc
        {
            get { return recurrenceIdUtc; }
            set
            {
                recurrenceIdUtc = value;
                recurrenceId = recurrenceIdTimeZone.ConvertTimeFromUtc(value);
                OnRefresh();
            }
        }

        public MailClient.TimeZone.TimeZoneInfo RecurrenceIdTimeZone
        {
            get { return recurrenceIdTimeZone; }
            set
            {
                recurrenceIdTimeZone = value;
                recurrenceIdUtc = recurrenceIdTimeZone.ConvertTimeToUtc(recurrenceId);
                OnRefresh();
            }
        }

        public bool IsAllDay { get { return ScheduleUtils.IsAllDay(this); } }

        public TimeSpan Duration
        {
            // Both getter and setter work on wall-clock values. Start 10:00 with a Duration of
            // 1:30 sets end to 11:30 in endTimeZone, so with differing zones this is not the
            // elapsed UTC span.
            get { return End - Start; }
            set
            {
                // Only the end is moved here; endUtc is recomputed from it.
                end = Start + value;
                endUtc = endTimeZone.ConvertTimeToUtc(end);
                OnRefresh();
            }
        }

        #endregion

        #region IScheduleObject Members

        /// <summary>
        /// Summary, Description and Location call OnRefresh; the organizer, class and transparency
        /// setters below do not.
        /// </summary>
        public string Summary
        {
            get { return this.summary; }
            set
            {
                this.summary = value;
                OnRefresh();
            }
        }

        public string Description
        {
            get { return this.description; }
            set
            {
                this.description = value; OnRefresh();
            }
        }

        public string Location
        {
            get { return this.location; }
            set
            {
                this.location = value; OnRefresh();
            }
        }

        /// <summary>
        /// Returns the live list, so callers add or remove attendees on it directly.
        /// </summary>
        public ICollection<IAttendee> Attendees
        {
            get { return this.attendees; }
        }

        public string OrganizerDisplayName
        {
            get { return this.organizerDisplayName; }
            set { this.organizerDisplayName = value; }
        }

        public string OrganizerAddress
        {
            get { return this.organizerAddress; }
            set { this.organizerAddress = value; }
        }

        public ScheduleClass Class
        {
            get { return this.scheduleClass; }
            set { this.scheduleClass = value; }
        }

        public ScheduleTransparency Transparency
        {
            get { return this.transparency; }
            set { this.transparency = value; }
        }

        public TimeSpan ReminderAdvance
        {
            get
            {
                // A zero advance on an event with a parent is read as unset, and the parent's
                // value is used. For example, a parent at 15 minutes and an own value of zero
                // yield 15 minutes.
                if (this.parentEvent != null && this.reminderAdvance == default(TimeSpan))
                    return this.parentEvent.ReminderAdvance;
                else
                    return this.reminderAdvance;
            }

            set
            {
                // The new value is compared with the effective one, so explicitly setting the
                // inherited parent value stores nothing. A changed value on a recurring event also
                // resets the reminded occurrence to DateTime.Now. OnRefresh runs even when nothing
                // changed.
                if (ReminderAdvance != value)
                {
                    if (Type == RecurringItemType.Recurring)
                    {
                        reminderAdvance = value;
                        recurrence.NextRemindedOccurrence = DateTime.Now;
                    }
                    else
                        reminderAdvance = value;
                }
                OnRefresh();
            }
        }

        public DateTime NextReminder
        {
            get { return nextReminder; }
            set { nextReminder = value; OnRefresh(); }
        }

        public DateTime NextReminderLocal
        {
            // nextReminder is held in UTC; this view converts it to and from the local zone.
            get { return MailClient.TimeZone.TimeZoneInfo.Local.ConvertTimeFromUtc(NextReminder); }
            set { NextReminder = MailClient.TimeZone.TimeZoneInfo.Local.ConvertTimeToUtc(value); }
        }

        public DateTime RemindedStart
        {
            get
            {
                // For recurring events this is the recurrence composer's next reminded occurrence,
                // which the code here treats as a start-zone wall time. Otherwise it is the plain
                // Start.
                if (Type == RecurringItemType.Recurring)
                    return recurrence.NextRemindedOccurrence;
                else
                    return Start;
            }
        }

        public bool HasReminder
        {
            // A reminder counts as absent only when the advance is -1 ticks and no time is
            // scheduled. Either marker alone leaves it on.
            get { return ReminderAdvance.Ticks != -1 || NextReminder != DateTime.MaxValue; }
            set
            {
                if (value != HasReminder)
                {
                    // Turning the reminder on sets a 5-minute advance but leaves NextReminder
                    // unchanged. Turning it off writes both absence markers.
                    if (value)
                        this.ReminderAdvance = new TimeSpan(0, 5, 0);
                    else
                    {
                        this.ReminderAdvance = new TimeSpan(-1);
                        this.NextReminder = DateTime.MaxValue;
                    }
                }
            }
        }

        public void DismissReminder()
        {
            if (!HasReminder)
                throw new InvalidOperationException(Resources.Storage.Application.Schedule.ThisItemDoesnTHaveReminder);

            if (Type == RecurringItemType.Recurring)
            {
                // The pending occurrence is moved to the local zone. If it lies in the future, the
                // search starts one tick past it; if it has passed, the search starts at now.
                DateTime nextReminded = this.StartTimeZone.ConvertTimeToLocalTimeZone(this.recurrence.NextRemindedOccurrence);
                UpdateNextReminder(nextReminded > DateTime.Now ? nextReminded.AddTicks(1) : DateTime.Now);
            }
            else if (Type == RecurringItemType.Occurrence)
                parentEvent.DismissReminder();
            else
            {
                // Single and overridden events clear the scheduled time but keep the advance.
                this.nextReminder = DateTime.MaxValue;
            }
        }

        public void SnoozeReminder(TimeSpan snoozeTime)
        {
            // Snoozing sets the next reminder to UTC now plus the delay, so a 10-minute snooze at
            // 14:00 UTC gives 14:10 UTC. Occurrences defer to the parent instead.
            if (Type == RecurringItemType.Recurring)
                nextReminder = DateTime.UtcNow + snoozeTime;
            else if (Type == RecurringItemType.Occurrence)
                parentEvent.SnoozeReminder(snoozeTime);
            else
                nextReminder = DateTime.UtcNow + snoozeTime;
        }

        public bool IsSnoozed()
        {
            // Snoozed means a reminder is active and the scheduled time differs from the one the
            // advance alone would give.
            if (ReminderAdvance.Ticks != -1 && NextReminder != DateTime.MaxValue)
            {
                if (Type == RecurringItemType.Single || Type == RecurringItemType.Overriden)
                    return NextReminder != StartUtc - ReminderAdvance;
                else if (Type == RecurringItemType.Recurring)
                    return this.StartTimeZone.ConvertTimeFromUtc(NextReminder + ReminderAdvance) != recurrence.NextRemindedOccurrence;
                else
                {
                    // An occurrence counts as snoozed only when two things hold. It must be the
                    // parent's pending occurrence, compared in the parent's start zone, and the
                    // parent itself must be snoozed.
                    RecurrenceRuleComposer parentRecurrence = this.parentEvent.Recurrence as RecurrenceRuleComposer;
                    return parentRecurrence != null && this.RecurrenceIdTimeZone.ConvertTimeToTimeZone(this.RecurrenceId, this.parentEvent.StartTimeZone) == parentRecurrence.NextRemindedOccurrence && this.parentEvent.IsSnoozed();
                }
            }
            return false;
        }

        public void UpdateNextReminder(DateTime remindedStartRange)
        {
            // Resetting first means several cases leave DateTime.MaxValue: a -1-tick advance, a
            // past single start, an empty occurrence search, or an Occurrence-type event.
            this.nextReminder = DateTime.MaxValue;
            if (ReminderAdvance.Ticks != -1)
            {
                if (Type == RecurringItemType.Single || Type == RecurringItemType.Overriden)
                {
                    // The range is compared with StartLocal, so callers pass a local time. For
                    // example, a 10:00 local start with a range starting at 09:00 schedules
                    // StartUtc minus the advance.
                    if (this.StartLocal >= remindedStartRange)
                        nextReminder = StartUtc - ReminderAdvance;
                }
                else if (Type == RecurringItemType.Recurring)
                {
                    // Asks for at most one occurrence from the range onward and passes along the
                    // composer's overridden recurrence ids.
                    List<DateTime> occurrences = this.Recurrence.GenerateOccurrences(new TimeInterval[] { new TimeInterval(remindedStartRange, DateTime.MaxValue) }, recurrence.OverriddenRecurrenceIds, 1, false);

                    if (occurrences.Count > 0)
                    {
                        // The advance is subtracted on the start-zone wall clock before converting
                        // to UTC. The occurrence is then stored for RemindedStart and IsSnoozed.
                        nextReminder = StartTimeZone.ConvertTimeToUtc(occurrences[0] - ReminderAdvance);
                        recurrence.NextRemindedOccurrence = occurrences[0];
                    }
                    else
                        nextReminder = DateTime.MaxValue;
                }
            }
        }

        #region Calendar/Component Members

        public string ComponentUid { get { return componentUid; } }

        public int ComponentSequence { get { return componentSequence; } }

        public DateTime ComponentDtStamp { get { return componentDtStamp; } }

        public Calendar OriginalCalendar { get { return calendar; } }

        public Calendar Calendar
        {
            get
            {
                // A clone of the stored calendar is passed to the converter, which may replace it
                // through ref. The converter's result is returned, and the stored field is not
                // reassigned.
                Calendar cal = calendar == null ? null : calendar.Clone() as Calendar;
                ScheduleComponent component = cal == null ? null : cal.GetFirstScheduleComponent();

                ScheduleConvert.UpdateComponentFromScheduleObject(ref component, ref cal, this);

                return cal;
            }
        }

        public void UpdateCalendar()
        {
            Calendar cal = calendar == null ? null : calendar.Clone() as Calendar;
            ScheduleComponent component = cal == null ? null : cal.GetFirstScheduleComponent();

            // Runs the same conversion as the Calendar getter, but keeps only the sequence and
            // stamp. A true result from the converter counts as a change and raises the sequence
            // by one, so 3 becomes 4.
            bool sequence = ScheduleConvert.UpdateComponentFromScheduleObject(ref component, ref cal, this);

            if (sequence) component.Sequence = component.Sequence + 1;
            componentSequence = component.Sequence;
            componentDtStamp = component.Stamp;
        }

        public void UpdateObject(Calendar calendarObject, ScheduleComponent updatingComponent)
        {
            // Refreshes fields from an incoming component, passing false as the last flag where
            // the component constructor passes true. It then stores the new calendar, sequence and
            // stamp, leaving componentUid unchanged.
            ScheduleConvert.UpdateScheduleObjectFromComponent(this, calendarObject, updatingComponent, false);

            calendar = ScheduleConvert.CreateScheduleObjectCalendar(calendarObject, updatingComponent);
            componentSequence = updatingComponent.Sequence;
            componentDtStamp = updatingComponent.Stamp;
        }

        #endregion

        #endregion

        public bool HasAttachments
        {
            get { return this.attachments != null && this.attachments.Count != 0; }
        }

        private void recurrence_BoundariesChanged(object sender, ItemBoundaryArgs e)
        {
            // The start boundary is taken in the start zone. The end boundary is also read in the
            // start zone and then shifted into the end zone, so 11:00 in UTC+1 becomes 12:00 in
            // UTC+2. OnRefresh is not called.
            this.start = e.StartBoundary;
            this.startUtc = this.StartTimeZone.ConvertTimeToUtc(this.start);
            this.end = this.StartTimeZone.ConvertTimeToTimeZone(e.EndBoundary, this.EndTimeZone);
            this.endUtc = this.EndTimeZone.ConvertTimeToUtc(this.end);
        }

        /// <summary>
        /// Shows a Yes/No/Cancel task dialog naming the event and the category. Only Yes returns
        /// true, so No and Cancel are treated alike.
        /// </summary>
        private bool AskUserCreateCategory(string summary, string categoryName)
        {
            // There is no category, dialog to be shown
            UI.TaskDialog.TaskDialog dialog = new UI.TaskDialog.TaskDialog();
            dialog.WindowTitle = Resources.Protocols.CalDav.Synchronizer.NewEventCreation;
            dialog.MainInstruction = string.Format(Resources.Protocols.CalDav.Synchronizer.NewCategoryHasBeenFound, Summary);
            dialog.Content = string.Format(Resources.Protocols.CalDav.Synchronizer.Item0UsesCategoryWhich, summary, categoryName);
            dialog.CommonButtons = UI.TaskDialog.TaskDialogCommonButtons.Yes | UI.TaskDialog.TaskDialogCommonButtons.No | UI.TaskDialog.TaskDialogCommonButtons.Cancel;
            return dialog.Show() == UI.TaskDialog.TaskDialogResult.Yes;
        }

        /// <summary>
        /// Hook invoked after most field changes. It is empty here, so subclasses decide what a
        /// refresh does.
        /// </summary>
        protected virtual void OnRefresh()
        {
        }
        #region ICategoriesItem Members
        public CategoryParentTypes CategoryParentType
        {
            get { return CategoryParentTypes.Calendar; }
        }

        public MailClient.Categories.ItemCategoryCollection Categories
        {
            get
            {
                // Built on first access around this item and reused after that.
                if (this.categories == null)
                    this.categories = new ItemCategoryCollection(this);
                return this.categories;
            }
        }

        public ICollection<ICategoryRelation> CategoryRelations { get { return this.categoryRelations; } }

        public ICollection<IAttachment> Attachments { get { return this.attachments; } }
        #endregion
    }
}
