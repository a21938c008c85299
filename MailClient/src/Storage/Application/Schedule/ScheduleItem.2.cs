namespace MailClient.Storage.Application.Schedule
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using MailClient.Accounts;
    using MailClient.iCalendar;
    using MailClient.Schedule;
    using MailClient.Schedule.Recurrence;
    using MailClient.Storage.Application.Recurrence;
    using MailClient.Storage.Application.TimeZone;
    using MailClient.Storage.Data;
    using MailClient.Storage.Data.SQLite;
    using MailClient.Storage.Query;
    using MailClient.TimeZone;
    using ExceptionsLocalization = MailClient.Resources.MailExceptions;
    using ApplicationLocalization = MailClient.Resources.Storage.Application.Schedule;
    using TimeZoneInfo = MailClient.TimeZone.TimeZoneInfo;
    using Calendar = MailClient.iCalendar.Calendar;
    using MailExceptions;

    public partial class ScheduleItem<TItem, TFolder, TItemCollection> : Item<TItem, TFolder, TItemCollection, IScheduleRepositoryItem>, IScheduleObject, IRecurringItem
        where TItem : ScheduleItem<TItem, TFolder, TItemCollection>, new()
        where TFolder : ScheduleItemFolder<TItem, TFolder, TItemCollection>
        where TItemCollection : ScheduleItemCollection<TItem, TFolder, TItemCollection>
    {
        /// <summary>
        /// Specifies an object that can be synchronized on from the main thread and the storage threads.
        /// </summary>
        protected object instanceLock = new object();

        /// <summary>
        /// The recurrence rule of this item.
        /// </summary>
        internal ScheduleRecurrenceRule<TItem, TFolder, TItemCollection> recurrence;

        /// <summary>
        /// Contains the number of nested updates being executed currently.
        /// </summary>
        protected int updateCount = 0;

        /// <summary>
        /// A list of field names that will be updated after the end of the update.
        /// </summary>
        protected List<string> updatedFields;

        private IScheduleRepositoryItem oldDataObject;

        protected TItem parentItem;

        protected TimeZoneInfo startTimeZone;
        protected TimeZoneInfo endTimeZone;
        protected TimeZoneInfo recurrenceIdTimeZone;
        protected DateTime recurrenceId;
        protected DateTime recurrenceIdUtc;
        protected DateTime recurrenceIdLocal;

        #region Constructors

        /// <summary>
        /// It is used internally by the schedule to create an item that represents an occurrence.
        /// </summary>
        /// <param name="parentItem"></param>
        /// <param name="recurrenceId"></param>
        /// <param name="recurrenceIdTimeZone"></param>
        internal ScheduleItem(TItem parentItem, DateTime recurrenceId, TimeZoneInfo recurrenceIdTimeZone)
            : base(parentItem.Folder, null)
        {
            // Store the item from which this occurrence originates so that we can query its parentItem.dataObject
            // properties when trying to access values we don't have stored.
            this.parentItem = parentItem;
            this.recurrenceId = recurrenceId;
            // An occurrence keeps its recurrence id in three forms: its own zone, UTC and local
            // time. These stand in for the start fields it does not store.
            this.recurrenceIdUtc = recurrenceIdTimeZone.ConvertTimeToUtc(recurrenceId);
            this.recurrenceIdTimeZone = recurrenceIdTimeZone;
            this.recurrenceIdLocal = recurrenceIdTimeZone.ConvertTimeToLocalTimeZone(recurrenceId);
        }

        /// <summary>
        /// It is used when the item is returned from the database.
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="storageItem"></param>
        internal ScheduleItem(TFolder folder, IScheduleRepositoryItem storageItem)
            : base(folder, storageItem)
        {
            // If this non-recurring item is an overriden occurrence of a recurrence, find its parent item.
            IScheduleRepositoryItem parentStorageItem = (folder.dataObject.ItemRepository as DbScheduleRepository).FindByOid(this.dataObject.ParentItem);

            if (parentStorageItem != null)
            {
                // A stored record that points to a parent is an override. It has no recurrence
                // rule of its own, and reads unset fields from that parent.
                this.parentItem = folder.CreateItemObject(parentStorageItem);
            }
            else
            {
                // Init the recurrence rule for the current item.
                this.recurrence = new ScheduleRecurrenceRule<TItem, TFolder, TItemCollection>(this);
                this.recurrence.BoundariesChanged += this.recurrence_BoundariesChanged;
            }

            this.recurrenceIdLocal = this.RecurrenceIdTimeZone.ConvertTimeToLocalTimeZone(this.recurrenceId);
        }

        /// <summary>
        /// It is used when the item is initially created and not returned from the DB.
        /// </summary>
        public ScheduleItem()
        {
            // parentItem needs to be here explicitly, because the DataObject has a copy constructor
            this.parentItem = null;

            // Create a new internal object and assign the fallback account to it.
            dataObject = new ScheduleRepositoryItem(0, ScheduleObjectFlags.None, RecurringItemType.Single, null, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, TimeZoneRegistry.Instance.LocalTimeZone.TimeZoneId, TimeZoneRegistry.Instance.LocalTimeZone, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, TimeZoneRegistry.Instance.LocalTimeZone.TimeZoneId, TimeZoneRegistry.Instance.LocalTimeZone, DateTime.MinValue, String.Empty, String.Empty, string.Empty, null, TimeSpan.Zero, DateTime.MinValue, 0, 0, null, DateTime.MinValue, DateTime.MinValue, TimeZoneRegistry.Instance.LocalTimeZone.TimeZoneId, TimeZoneRegistry.Instance.LocalTimeZone, AccountManager.Instance.FallbackMailAccount.Configuration.ConfigurationUID, 0, null, null, 0, 0);
        }

        /// <summary>
        /// Creates a new ScheduleItem - copies all the values from the given IScheduleObject.
        /// </summary>
        public ScheduleItem(IScheduleObject item, string uniqueId, string versionId)
        {
            var duplicatedItem = item as ScheduleItem<TItem, TFolder, TItemCollection>;

            if (duplicatedItem != null)
            {
                this.parentItem = duplicatedItem.ParentItem as TItem;
                // A copy of an override keeps the same parent, so the copy is also an override.
                // Its creation date and the start fields are copied as they are.
                this.dataObject = new ScheduleRepositoryItem(this.parentItem != null ? this.parentItem.dataObject.Oid : duplicatedItem.dataObject.ParentItem, duplicatedItem.Flags, duplicatedItem.Type, this.parentItem != null ? null : new RepositoryRecurrenceRule(duplicatedItem.Recurrence), duplicatedItem.Created, duplicatedItem.Start, duplicatedItem.StartUtc, duplicatedItem.StartLocal, duplicatedItem.StartTimeZone.TimeZoneId, duplicatedItem.StartTimeZone, duplicatedItem.End, duplicatedItem.EndUtc, duplicatedItem.EndLocal, duplicatedItem.EndTimeZone.TimeZoneId, duplicatedItem.EndTimeZone, DateTime.MinValue, duplicatedItem.Summary, duplicatedItem.Description, duplicatedItem.Location, duplicatedItem.Category, duplicatedItem.ReminderAdvance, duplicatedItem.NextReminder, 0, 0, duplicatedItem.Calendar, duplicatedItem.RecurrenceId, duplicatedItem.RecurrenceIdUtc, duplicatedItem.RecurrenceIdTimeZone.TimeZoneId, duplicatedItem.RecurrenceIdTimeZone, duplicatedItem.Account.Configuration.ConfigurationUID, 0, null, null, 0, 0);
            }
            else
            {
                var parentTypedItem = item.ParentItem as ScheduleItem<TItem, TFolder, TItemCollection>;
                this.parentItem = parentTypedItem as TItem;

                RepositoryRecurrenceRule repRecurrenceRule;
                RecurrenceRuleComposer recRuleComposer;

                if ((recRuleComposer = item.Recurrence as RecurrenceRuleComposer) != null)
                {
                    repRecurrenceRule = new RepositoryRecurrenceRule(recRuleComposer);
                }
                else
                {
                    repRecurrenceRule = new RepositoryRecurrenceRule(item.Recurrence);
                }
                // An item of another type gets the default local account, not the source's
                // account. The given unique and version ids are also stored.
                this.dataObject = new ScheduleRepositoryItem(0, parentTypedItem == null ? 0 : parentTypedItem.dataObject.Oid, ScheduleObjectFlags.None, item.Type, repRecurrenceRule, item.Created, item.Start, item.StartUtc, item.StartLocal, item.StartTimeZone.TimeZoneId, item.StartTimeZone, item.End, item.EndUtc, item.EndLocal, item.EndTimeZone.TimeZoneId, item.EndTimeZone, DateTime.MinValue, item.Summary, item.Description, item.Location, item.Category, item.ReminderAdvance, item.NextReminder, 0, 0, item.Calendar, item.RecurrenceId, item.RecurrenceIdUtc, item.RecurrenceIdTimeZone.TimeZoneId, item.RecurrenceIdTimeZone, AccountManager.Instance.DefaultLocalAccount.Configuration.ConfigurationUID, 0, uniqueId, versionId, 0, 0);
            }

            this.recurrence = new ScheduleRecurrenceRule<TItem, TFolder, TItemCollection>(this);
            this.recurrence.BoundariesChanged += this.recurrence_BoundariesChanged;

            this.recurrenceIdLocal = this.RecurrenceIdTimeZone.ConvertTimeToLocalTimeZone(this.recurrenceId);

            // A source with no reminder time gets one computed from now.
            if (item.NextReminder == DateTime.MinValue)
            {
                this.UpdateNextReminder(DateTime.Now, true);
            }
        }
        #endregion

        #region IScheduleObject implementation

        /// <summary>
        /// Gets the creation date and time of this <see cref="ScheduleItem"/>.
        /// </summary>
        public DateTime Created
        {
            get
            {
                // An occurrence or override reads each unset field from its parent. An unset value
                // is a missing data object or a default or null field. Setters call
                // SetupRepository first, so an unedited occurrence gets its own record before it
                // is written to.
                if (this.parentItem != null && (this.dataObject == null || this.dataObject.Created == default(DateTime)))
                {
                    return this.parentItem.dataObject.Created;
                }
                
                return this.dataObject.Created;
            }

            set
            {
                if (this.Created != value)
                {
                    this.SetupRepository();

                    this.BeginUpdate();
                    this.dataObject.Created = value;
                    this.UpdateField("created");
                    this.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the duration of this <see cref="ScheduleItem"/> item.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                return this.End - this.Start;
            }

            set
            {
                // dataObject can be null if this used to be a recurrence exception where SetupRepository would fail.
                if (this.dataObject == null || this.Duration != value)
                {
                    this.SetupRepository();

                    this.BeginUpdate();
                    // The end is computed in the start zone and then converted to the end zone.
                    // This keeps the duration true when the two zones differ.
                    this.dataObject.End = StartTimeZone.ConvertTimeToTimeZone(this.dataObject.Start + value, EndTimeZone);
                    this.dataObject.EndUtc = EndTimeZone.ConvertTimeToUtc(this.dataObject.End);
                    this.dataObject.EndLocal = EndTimeZone.ConvertTimeToLocalTimeZone(this.dataObject.End);
                    this.UpdateField("end", "endUtc");
                    this.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the user-friendly short name of this <see cref="ScheduleItem"/>.
        /// </summary>
        public string Summary
        {
            get
            {
                if (this.parentItem != null && (this.dataObject == null || this.dataObject.Summary == null))
                {
                    return this.parentItem.dataObject.Summary ?? "";
                }
                
                return this.dataObject.Summary ?? "";
            }

            set
            {
                if (this.Summary != value)
                {
                    this.SetupRepository();

                    this.BeginUpdate();
                    this.dataObject.Summary = value;
                    this.UpdateField("summary");
                    this.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Gets or sets a longer user-friendly text description for this <see cref="ScheduleItem"/>.
        /// </summary>
        public string Description
        {
            get
            {
                if (this.parentItem != null && (this.dataObject == null || this.dataObject.Description == null))
                {
                    return this.parentItem.dataObject.Description ?? "";
                }

                return this.dataObject.Description ?? "";
            }

            set
            {
                if (this.Description != value)
                {
                    this.SetupRepository();

                    this.BeginUpdate();
                    this.dataObject.Description = value;
                    this.UpdateField("description");
                    this.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the description of where the event will take place of this <see cref="ScheduleItem"/>.
        /// </summary>
        public string Location
        {
            get
            {
                if (this.parentItem != null && (this.dataObject == null || this.dataObject.Location == null))
                {
                    return this.parentItem.dataObject.Location ?? "";
                }

                return this.dataObject.Location ?? "";
            }

            set
            {
                if (this.Location != value)
                {
                    this.SetupRepository();

                    this.BeginUpdate();
                    this.dataObject.Location = value;
                    this.UpdateField("location");
                    this.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the category of this <see cref="ScheduleItem"/>.
        /// </summary>
        public ScheduleCategory Category
        {
            get
            {
                if (this.parentItem != null && (this.dataObject == null || this.dataObject.Category == null))
                {
                    return this.parentItem.dataObject.Category;
                }

                return this.dataObject.Category;
            }

            set
            {
                if (this.Category.ID != value.ID)
                {
                    this.SetupRepository();

                    this.BeginUpdate();
                    this.dataObject.Category = value;
                    this.UpdateField("category");
                    this.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the reminder advance of this <see cref="ScheduleItem"/>.
        /// </summary>
        public TimeSpan ReminderAdvance
        {
            get
            {
                // For an overridden item, a zero advance means "not set here" and the parent's
                // advance is used. So an override cannot hold a zero advance of its own that
                // differs from its parent's.
                if (this.parentItem != null && (this.dataObject == null || this.dataObject.ReminderAdvance == default(TimeSpan)))
                {
                    return this.parentItem.dataObject.ReminderAdvance;
                }

                return this.dataObject.ReminderAdvance;
            }

            set
            {
                if (this.ReminderAdvance != value)
                {
                    this.SetupRepository();

                    this.BeginUpdate();
                    
                    // If this is a recurring item and the reminder advance has been -1 then setup the next 
                    // reminded occurrence to current time.
                    if (this.Type == RecurringItemType.Recurring && this.dataObject.ReminderAdvance.Ticks == -1)
                    {
                        this.dataObject.ReminderAdvance = value;
                        this.dataObject.Recurrence.NextRemindedOccurrence = DateTime.Now;
                        this.UpdateField("reminderAdvance", "nextRemindedOccurrence");
                    }
                    else
                    {
                        this.dataObject.ReminderAdvance = value;
                        this.UpdateField("reminderAdvance");            
                    }
                    
                    this.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Gets the date and time this <see cref="ScheduleItem"/> when the reminder pops up.
        /// </summary>
        public DateTime NextReminder
        {
            get
            {
                if (this.parentItem != null && this.dataObject == null)
                {
                    // Only the occurrence the parent is currently reminding for shares the
                    // parent's reminder, which may be snoozed. Other occurrences compute start
                    // minus advance, and are never snoozed or dismissed.
                    if (this.parentItem.recurrence.NextRemindedOccurrence == this.recurrenceId)
                    {
                        return this.parentItem.NextReminder;
                    }
                    else
                    {
                        return this.StartUtc - this.ReminderAdvance;
                    }
                }

                return this.dataObject.NextReminder;
            }
        }

        /// <summary>
        /// Gets the date and time this <see cref="ScheduleItem"/> when the reminder pops up in the local tiem zone.
        /// </summary>
        public DateTime NextReminderLocal
        {
            get
            {
                return TimeZoneRegistry.Instance.LocalTimeZone.ConvertTimeFromUtc(this.NextReminder);
            }
        }

        /// <summary>
        /// Gets the date and time of this <see cref="ScheduleItem"/> when the reminder popped up last.
        /// </summary>
        public DateTime RemindedStart
        {
            get
            {
                if (this.Type == RecurringItemType.Recurring)
                {
                    return this.recurrence.NextRemindedOccurrence;
                }
                else
                {
                    return this.Start;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ScheduleItem"/> has reminder.
        /// </summary>
        public bool HasReminder
        {
            get
            { 
                // -1 tick is the marker for "no reminder". A zero advance still counts as a
                // reminder that fires at the start.
                return this.ReminderAdvance.Ticks != -1;
            }

            set
            {
                if (value != this.HasReminder)
                {
                    this.BeginUpdate();

                    if (value)
                    {
                        // Turning a reminder on always sets a five-minute advance, replacing any
                        // earlier value.
                        this.ReminderAdvance = new TimeSpan(0,5,0);
                    }
                    else
                    {
                        this.ReminderAdvance = new TimeSpan(-1);
                    }

                    this.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Dismisses the next reminder of this <see cref="ScheduleItem"/>.
        /// </summary>
        public void DismissReminder()
        {
            if (!this.HasReminder)
            {
                throw new InvalidOperationException(ApplicationLocalization.ThisItemDoesnTHaveReminder);
            }

            this.BeginUpdate();

            if (this.Type == RecurringItemType.Recurring)
            {
                // Dismiss the reminded occurrence and move the reminder to the next occurrence.
                var remindedStart = this.StartTimeZone.ConvertTimeToLocalTimeZone(this.Recurrence.NextRemindedOccurrence);
                // A reminded occurrence still in the future is moved past by one tick, so the
                // search finds the next occurrence and not the same one again. One already past is
                // searched from now.
                UpdateNextReminder(remindedStart > DateTime.Now ? remindedStart.AddTicks(1) : DateTime.Now, true);
            }
            else if (this.Type == RecurringItemType.Occurrence)
            {
                // An unedited occurrence has no record of its own, so dismissing it acts on the
                // parent series.
                this.parentItem.DismissReminder();
            }
            else
            {
                // MaxValue marks a dismissed single item: no reminder time will be reached.
                this.dataObject.NextReminder = DateTime.MaxValue;
                this.UpdateField("nextReminder");
            }

            this.EndUpdate();
        }

        /// <summary>
        /// Postpones the next reminder for this <see cref="ScheduleItem"/>.
        /// </summary>
        public void SnoozeReminder(TimeSpan snoozeTime)
        {
            this.BeginUpdate();

            if (this.Type == RecurringItemType.Recurring)
            {
                // The snoozed time is taken from the current UTC time, as reminders are stored
                // in UTC.
                this.dataObject.NextReminder = DateTime.UtcNow.Add(snoozeTime);
                this.UpdateField("nextReminder");
            }
            else if (this.Type == RecurringItemType.Occurrence)
            {
                this.parentItem.SnoozeReminder(snoozeTime);
            }
            else
            {
                this.dataObject.NextReminder = DateTime.UtcNow.Add(snoozeTime);
                this.UpdateField("nextReminder");
            }

            this.EndUpdate();
        }

        /// <summary>
        /// Gets the content of this <see cref="ScheduleItem"/> from an iCalendar representation.
        /// </summary>
        public Calendar Calendar
        {
            get
            {
                // Occurrences have no stored calendar. An overridden item's event carries
                // RECURRENCE-ID and no UID of its own. The UID is copied from the series when the
                // series exports it.
                if (this.Type != RecurringItemType.Occurrence)
                {
                    if (this.dataObject.Calendar == null)
                    {
                        Calendar cal = new Calendar();
                        Event evt = new Event();

                        if (this.Type == RecurringItemType.Overriden)
                        {
                            // UTC and floating zones are written without a TZID. Any other zone
                            // also needs its VTIMEZONE added to the calendar.
                            if (this.RecurrenceIdTimeZone == TimeZoneRegistry.Instance.UtcTimeZone)
                            {
                                evt.RecurrenceId = DateTime.SpecifyKind(this.RecurrenceId, DateTimeKind.Utc);
                                evt.RecurrenceIdTzId = null;
                            }
                            else if (this.RecurrenceIdTimeZone == TimeZoneRegistry.Instance.FloatingTimeZone)
                            {
                                evt.RecurrenceId = this.RecurrenceId;
                                evt.RecurrenceIdTzId = null;
                            }
                            else
                            {
                                evt.RecurrenceId = this.RecurrenceId;
                                evt.RecurrenceIdTzId = this.RecurrenceIdTimeZone.TimeZoneName;
                                cal.AddTimeZone(this.RecurrenceIdTimeZone.TimeZone);
                            }
                        }
                        else
                        {
                            evt.CreateUID(this.Created);
                        }

                        cal.Components.Add(evt);
                        this.dataObject.Calendar = cal;
                    }

                    // The event is refreshed from the current fields on every read. So reading
                    // Calendar on a series or single item raises its SEQUENCE.
                    this.UpdateCalendar();

                    return this.dataObject.Calendar;
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }
        }
        #endregion

        #region IScheduleObject implementation

        /// <summary>
        /// Gets or sets the start date and time for this <see cref="ScheduleItem"/>.
        /// </summary>
        public DateTime Start
        {
            get
            {
                // An occurrence starts at its recurrence id. Its end, further down, is that plus
                // the parent's recurrence duration. For example, an id of 9:00 with a 1:30
                // duration gives an end of 10:30.
                if (this.parentItem != null && (this.dataObject == null || this.dataObject.Start == default(DateTime)))
                {
                    return this.recurrenceId;
                }
                
                return this.dataObject.Start;
            }

            set
            {
                // A recurring item's start comes from its recurrence rule through the
                // BoundariesChanged event, so it cannot be set directly.
                if (this.Type == RecurringItemType.Recurring)
                {
                    throw new InvalidOperationException(ApplicationLocalization.CannotSetStartOfARecurring);
                }
                
                if (this.Start != value)
                {
                    this.SetupRepository();

                    this.BeginUpdate();
                    this.dataObject.Start = value;
                    // The stored time, its UTC form and its local form must change together. Only
                    // "start" and "startUtc" are listed as changed, because the local form has no
                    // field of its own.
                    this.dataObject.StartUtc = this.StartTimeZone.ConvertTimeToUtc(value);
                    this.dataObject.StartLocal = StartTimeZone.ConvertTimeToLocalTimeZone(this.dataObject.Start);
                    this.UpdateField("start", "startUtc");
                    this.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the start date and time in UTC for this <see cref="ScheduleItem"/>.
        /// </summary>
        public DateTime StartUtc
        {
            get
            {
                if (this.parentItem != null && (this.dataObject == null || this.dataObject.StartUtc == default(DateTime)))
                {
                    return this.recurrenceIdUtc;
                }

                return this.dataObject.StartUtc;
            }

            set
            {
                if (this.Type == RecurringItemType.Recurring)
                {
                    throw new InvalidOperationException(ApplicationLocalization.CannotSetStartOfARecurring);
                }

                if (this.StartUtc != value)
                {
                    this.SetupRepository();

                    this.BeginUpdate();
                    this.dataObject.StartUtc = value;
                    this.dataObject.Start = this.StartTimeZone.ConvertTimeFromUtc(value);
                    this.dataObject.StartLocal = StartTimeZone.ConvertTimeToLocalTimeZone(this.dataObject.Start);
                    this.UpdateField("startUtc", "start");
                    this.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the start date and time in Local time for this <see cref="ScheduleItem"/>.
        /// </summary>
        public DateTime StartLocal
        {
            get
            {
                if (this.parentItem != null && (this.dataObject == null || this.dataObject.StartLocal == default(DateTime)))
                {
                    return this.recurrenceIdLocal;
                }

                return this.dataObject.StartLocal;
            }

            set
            {
                this.Start = TimeZoneRegistry.Instance.LocalTimeZone.ConvertTimeToTimeZone(value, this.StartTimeZone);
            }
        }

        /// <summary>
        /// Gets or sets the time zone of the start date and time for this <see cref="ScheduleItem"/>.
        /// </summary>
        public TimeZoneInfo StartTimeZone
        {
            get
            {
                if (this.parentItem != null && (this.dataObject == null || this.dataObject.StartTimeZone == null))
                {
                    return this.RecurrenceIdTimeZone;
                }

                return this.dataObject.StartTimeZone;
            }

            set
            {
                if (this.StartTimeZone != value)
                {
                    this.SetupRepository();

                    this.BeginUpdate();
                    this.dataObject.StartTimeZone = value;
                    this.UpdateField("startTzId");
                    this.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the end date and time for this <see cref="ScheduleItem"/>.
        /// </summary>
        public DateTime End
        {
            get
            {
                if (this.parentItem != null && (this.dataObject == null || this.dataObject.End == default(DateTime)))
                {
                    return this.RecurrenceId + this.parentItem.dataObject.Recurrence.RecurrenceDuration;
                }
                
                return this.dataObject.End;
            }

            set
            {
                // Once a recurrence has a frequency, its end comes from the rule's duration.
                if (this.recurrence != null && this.recurrence.Frequency != RecurrenceRuleFrequency.None)
                {
                    throw new InvalidOperationException(ApplicationLocalization.CannotSetStartOfARecurring2);
                }

                if (this.End != value)
                {
                    this.SetupRepository();

                    this.BeginUpdate();
                    this.dataObject.End = value;
                    this.dataObject.EndUtc = this.EndTimeZone.ConvertTimeToUtc(value);
                    this.dataObject.EndLocal = EndTimeZone.ConvertTimeToLocalTimeZone(this.dataObject.End);
                    this.UpdateField("end", "endUtc");
                    this.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the end date and time in UTC for this <see cref="ScheduleItem"/>.
        /// </summary>
        public DateTime EndUtc
        {
            get
            {
                if (this.parentItem != null && (this.dataObject == null || this.dataObject.EndUtc == default(DateTime)))
                {
                    return this.RecurrenceIdUtc + this.parentItem.dataObject.Recurrence.RecurrenceDuration;
                }

                return this.dataObject.EndUtc;
            }

            set
            {
                if (this.recurrence != null && this.recurrence.Frequency != RecurrenceRuleFrequency.None)
                {
                    throw new InvalidOperationException(ApplicationLocalization.CannotSetStartOfARecurring2);
                }

                if (this.EndUtc != value)
                {
                    this.SetupRepository();

                    this.BeginUpdate();
                    this.dataObject.EndUtc = value;
                    this.dataObject.End = EndTimeZone.ConvertTimeFromUtc(value);
                    this.dataObject.EndLocal = EndTimeZone.ConvertTimeToLocalTimeZone(this.dataObject.End);
                    this.UpdateField("endUtc", "end");
                    this.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the end date and time in Local time for this <see cref="ScheduleItem"/>.
        /// </summary>
        public DateTime EndLocal
        {
            get
            {
                if (this.parentItem != null && (this.dataObject == null || this.dataObject.EndLocal == default(DateTime)))
                {
                    return this.recurrenceIdLocal + this.parentItem.dataObject.Recurrence.RecurrenceDuration;
                }

                return this.dataObject.EndLocal;
            }

            set
            {
                this.End = TimeZoneRegistry.Instance.LocalTimeZone.ConvertTimeToTimeZone(value, this.EndTimeZone);
            }
        }

        /// <summary>
        /// Gets or sets the time zone of the end date and time for this <see cref="ScheduleItem"/>.
        /// </summary>
        public TimeZoneInfo EndTimeZone
        {
            get
            {
                // The fallback tests StartTimeZone, not EndTimeZone. An override with a start zone
                // but a null end zone returns null.
                if (this.parentItem != null && (this.dataObject == null || this.dataObject.StartTimeZone == null))
                {
                    return this.RecurrenceIdTimeZone;
                }

                return this.dataObject.EndTimeZone;
            }

            set
            {
                if (this.EndTimeZone != value)
                {
                    this.SetupRepository();

                    this.BeginUpdate();
                    this.dataObject.EndTimeZone = value;
                    this.UpdateField("endTzId");
                    this.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Gets the <see cref="ScheduleItem"/> from which this ScheduleItem was overriden.
        /// </summary>
        public IRecurringItem ParentItem
        {
            get
            {
                return this.parentItem;
            }
        }

        /// <summary>
        /// Gets the type of this <see cref="ScheduleItem"/>.
        /// </summary>
        public RecurringItemType Type
        {
            get
            {
                if (this.dataObject == null)
                {
                    return RecurringItemType.Occurrence;
                }
                else if (this.parentItem != null)
                {
                    return RecurringItemType.Overriden;
                }
                else
                {
                    return this.dataObject.Type;
                }
            }
        }

        /// <summary>
        /// Gets the recurrence rule defining what recurrences or overriden events are contained in this <see cref="ScheduleItem"/>.
        /// </summary>
        public ScheduleRecurrenceRule<TItem, TFolder, TItemCollection> Recurrence
        {
            get
            {
                if (this.parentItem != null)
                {
                    // An override or occurrence has no rule of its own. Callers must use the
                    // parent's rule.
                    throw new InvalidOperationException(ApplicationLocalization.CannotAccessRecurrence2);
                }

                return this.recurrence;
            }
        }

        /// <summary>
        /// Gets the recurrence rule defining what recurrences or overriden events are contained in this <see cref="ScheduleItem"/>.
        /// </summary>
        IRecurrenceRule IRecurringItem.Recurrence
        {
            get
            {
                if (this.parentItem != null)
                {
                    throw new InvalidOperationException(ApplicationLocalization.CannotAccessRecurrence);
                }

                return this.recurrence;
            }
        }

        /// <summary>
        /// Gets the recurrence id of this <see cref="ScheduleItem"/>.
        /// </summary>
        public DateTime RecurrenceId
        {
            get
            {
                if (this.dataObject == null)
                {
                    return this.recurrenceId;
                }

                return this.dataObject.RecurrenceId;
            }
        }

        /// <summary>
        /// Gets the recurrence id in UTC of this <see cref="ScheduleItem"/>.
        /// </summary>
        public DateTime RecurrenceIdUtc
        {
            get
            {
                if (this.dataObject == null)
                {
                    return this.recurrenceIdUtc;
                }

                return this.dataObject.RecurrenceIdUtc;
            }
        }

        /// <summary>
        /// Gets time zone of the recurrence id of this <see cref="ScheduleItem"/>.
        /// </summary>
        public TimeZoneInfo RecurrenceIdTimeZone
        {
            get
            {
                if (this.dataObject == null)
                {
                    return this.recurrenceIdTimeZone;
                }

                return this.dataObject.RecurrenceIdTimeZone;
            }
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>true if the specified object is equal to the current object; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            ScheduleItem<TItem, TFolder, TItemCollection> typedItem = obj as ScheduleItem<TItem, TFolder, TItemCollection>;

            if (typedItem != null)
            {
                // Two items are equal when their ToString values match. For occurrences this is
                // the parent oid together with the UTC recurrence id, so two objects for the same
                // occurrence are equal.
                return this.ToString() == obj.ToString();
            }

            return base.Equals(obj);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for the current object.</returns>
        public override int GetHashCode()
        {
            // An occurrence hashes on its parent's oid, so every occurrence of a series shares one
            // hash code.
            return (int) (this.parentItem != null ? this.parentItem.dataObject : this.dataObject).Oid;
        }

        /// <summary>
        /// Returns a <see cref="String"/> that represents the current <see cref="Object"/>.
        /// </summary>
        /// <returns>A <see cref="String"/> that represents the current <see cref="Object"/>.</returns>
        public override string ToString()
        {
            if (this.parentItem != null)
            {
                // The recurrence id is written in binary form, so the text does not depend on
                // culture and keeps the DateTime kind.
                return this.parentItem.dataObject.Oid + "-" + Convert.ToString(this.RecurrenceIdUtc.ToBinary(), CultureInfo.InvariantCulture);
            }
            else
            {
                return base.ToString();
            }
        }

        /// <summary>
        /// Begins the series of changes to this <see cref="ScheduleItem"/>.
        /// </summary>
        public void BeginUpdate()
        {
            // Only the outermost BeginUpdate starts a new batch: it clears the list of changed
            // fields and keeps the data object as it was before the changes. Nested calls only
            // raise the count, so fields changed inside them join the outer batch.
            lock (this.instanceLock)
            {
                if (++this.updateCount == 1)
                {
                    this.updatedFields = new List<string>();
                    this.oldDataObject = this.dataObject;
                }
            }
        }
        
        /// <summary>
        /// Records which stored fields changed in the current batch. Each name is kept once,
        /// however often it is passed. Calling this outside a BeginUpdate/EndUpdate pair throws, so
        /// every setter must open a batch before it calls this.
        /// </summary>
        internal void UpdateField(params string[] fieldNames)
        {
            lock (this.instanceLock)
            {
                if (this.updatedFields != null)
                {
                    foreach (string fieldName in fieldNames)
                    {
                        if (!this.updatedFields.Contains(fieldName))
                        {
                            this.updatedFields.Add(fieldName);
                        }
                    }
                }
                else
                {
                    throw new InvalidOperationException(ApplicationLocalization.CannotChangeFieldOutside);
                }
            }
        }

        /// <summary>
        /// Recalculates the date and time of the next reminder starting from the given range.
        /// </summary>
        internal void UpdateNextReminder(DateTime reminderRange, bool invokeUpdate)
        {
            // MaxValue means no reminder is pending. It stays so when the item has no reminder,
            // when a single or overridden item starts before reminderRange, or when a recurrence
            // has no occurrence from reminderRange onward.
            DateTime newNextReminder = DateTime.MaxValue;

            if (invokeUpdate)
            {
                this.BeginUpdate();
            }

            if (this.HasReminder)
            {
                if ((this.Type == RecurringItemType.Single || this.Type == RecurringItemType.Overriden) && this.StartLocal >= reminderRange)
                {
                    newNextReminder = this.StartUtc - this.ReminderAdvance;
                }
                else if (this.Type == RecurringItemType.Recurring)
                {
                    // Overridden recurrence ids are passed so that an edited occurrence does not
                    // also set the parent's reminder. Only the first occurrence at or after
                    // reminderRange is asked for.
                    List<DateTime> reminderOccurrences = this.Recurrence.GenerateOccurrences(new TimeInterval[] { new TimeInterval(reminderRange, DateTime.MaxValue) }, this.recurrence.OverriddenRecurrenceIds, 1, false);
                    if (reminderOccurrences.Count > 0)
                    {
                        // The occurrence is in the start time zone, so the reminder time is
                        // converted to UTC after the advance is subtracted. For example, with an
                        // occurrence at 10:00 and an advance of 0:15, the reminder is 09:45 in
                        // that zone, converted to UTC.
                        this.dataObject.NextReminder = this.StartTimeZone.ConvertTimeToUtc(reminderOccurrences[0] - this.ReminderAdvance);
                        this.dataObject.Recurrence.NextRemindedOccurrence = reminderOccurrences[0];
                        this.UpdateField("nextReminder", "nextRemindedOccurrence");

                        if (invokeUpdate)
                        {
                            this.EndUpdate();
                        }
                        // Returns early because the reminder fields are already written. The batch
                        // is closed first, so the nested count stays balanced.
                        return;
                    }
                    else
                    {
                       newNextReminder = DateTime.MaxValue;
                    }
                }
            }

            // The field is marked changed only when the value really differs. This stops a
            // recalculation that gives the same result from causing a needless write.
            if (newNextReminder != this.dataObject.NextReminder)
            {
                this.dataObject.NextReminder = newNextReminder;
                this.UpdateField("nextReminder");
            }

            if (invokeUpdate)
            {
                this.EndUpdate();
            }
        }

        /// <summary>
        /// Gets the account that owns the parent of this <see cref="ScheduleItem"/>.
        /// </summary>
        public IAccount Account
        {
            get
            {
                if (this.parentItem != null)
                {
                    // Overrides and occurrences belong to their parent's account. The stored
                    // account id must parse as an integer.
                    return AccountManager.Instance.LocalAccounts.GetAccountById(int.Parse(this.parentItem.dataObject.AccountId));
                }

                return AccountManager.Instance.LocalAccounts.GetAccountById(int.Parse(this.dataObject.AccountId));
            }
        }

        /// <summary>
        /// Flags of this <see cref="ScheduleItem"/>.
        /// </summary>
        public ScheduleObjectFlags Flags
        {
            get
            {
                if (this.parentItem != null)
                {
                    return this.parentItem.dataObject.Flags;
                }

                return this.dataObject.Flags;
            }

            set
            {
                // Check if the operation is permitted.
                if (this.Flags != value)
                {
                    this.SetupRepository();

                    // Bit 131072 can never be changed through this setter. Any change that flips
                    // it throws, while all other bits may change freely.
                    if (((int) this.Flags & 131072) != ((int) value & 131072))
                    {
                        throw new OperationException(ApplicationLocalization.InvalidOperation);
                    }

                    this.BeginUpdate();
                    this.dataObject.Flags = value;
                    this.UpdateField("flags");
                    this.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this is an all-day <see cref="ScheduleItem"/>.
        /// </summary>
        public bool IsAllDay
        {
            get
            {
                DateTime newStart;
                DateTime newEnd;

                if (this.Type == RecurringItemType.Recurring)
                {
                    newStart = this.Recurrence.RecurrenceStart;
                    newEnd = this.Recurrence.RecurrenceStart + this.Recurrence.RecurrenceDuration;
                }
                else
                {
                    newStart = this.Start;
                    newEnd = this.End;
                }

                // Any item whose start and end both fall exactly at midnight counts as all day.
                // This includes one that runs over several days.
                if (newStart.Hour == 0 && newStart.Minute == 0 && newStart.Second == 0 &&
                    newStart.Millisecond == 0 && newEnd.Hour == 0 && newEnd.Minute == 0 &&
                    newEnd.Second == 0 && newEnd.Millisecond == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            set
            {
                // Setting true on an item that is not all day makes it span whole days, from
                // midnight on its start date to midnight after its end date.
                if (value && !this.IsAllDay)
                {
                    this.SetStartAndEnd(this.Start.Date, this.End.Date.AddDays(1));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ScheduleItem"/> has category.
        /// </summary>
        public bool HasCategory
        {
            get
            {
                return this.Category.ID != 0;
            }
        }

        /// <summary>
        /// Sets the start and end date and time for this <see cref="ScheduleItem"/>.
        /// </summary>
        /// <param name="start">Start date and time in local time zone.</param>
        /// <param name="end">End date and time in local time zone.</param>
        public void SetStartAndEnd(DateTime start, DateTime end)
        {
            if (this.Type == RecurringItemType.Recurring)
            {
                throw new InvalidOperationException(ApplicationLocalization.CannotSetStartAndEndOf);
            }

            // Start is set before End. If End were set first, the duration-related checks would
            // see a mix of old and new values. Both are written inside one batch.
            if (this.Start != start || this.End != end)
            {
                this.SetupRepository();

                this.BeginUpdate();
                this.Start = start;
                this.End = end;
                this.EndUpdate();
            }
        }

        /// <summary>
        /// Sets the start and end date and time in UTC for this <see cref="ScheduleItem"/>.
        /// </summary>
        /// <param name="start">Start date and time in UTC.</param>
        /// <param name="end">End date and time in UTC.</param>
        public void SetStartAndEndUtc(DateTime start, DateTime end)
        {
            if (this.Type == RecurringItemType.Recurring)
            {
                throw new InvalidOperationException(ApplicationLocalization.CannotSetStartAndEndOf);
            }

            if (this.StartUtc != start || this.EndUtc != end)
            {
                this.SetupRepository();

                this.BeginUpdate();
                this.StartUtc = start;
                this.EndUtc = end;
                this.EndUpdate();
            }
        }

        /// <summary>
        /// Sets the start and end date and time in Local time for this <see cref="ScheduleItem"/>.
        /// </summary>
        /// <param name="start">Start date and time in local time zone.</param>
        /// <param name="end">End date and time in local time zone.</param>
        public void SetStartAndEndLocal(DateTime start, DateTime end)
        {
            if (this.Type == RecurringItemType.Recurring)
            {
                throw new InvalidOperationException(ApplicationLocalization.CannotSetStartAndEndOf);
            }

            if (this.StartLocal != start || this.EndLocal != end)
            {
                this.SetupRepository();

                this.BeginUpdate();
                this.StartLocal = start;
                this.EndLocal = end;
                this.EndUpdate();
            }
        }

        #endregion

        #region Internal & Protected members

        protected void UpdateCalendar()
        {
            var firstEvent = this.dataObject.Calendar.GetFirstEvent();
            DateTime begin = DateTime.MinValue, end = DateTime.MinValue;
            string startTzID = null;
            string endTzID = null;

            if (this.Type == RecurringItemType.Recurring)
            {
                // Get the first recurrence and save it's start and end boundaries
                foreach (var recurrenceStart in this.Recurrence.GenerateOccurrences(new TimeInterval[] { new TimeInterval(DateTime.MinValue, DateTime.MaxValue) }, 1))
                {
                    begin = recurrenceStart;
                    // For a series, the exported start and end are those of its first occurrence,
                    // with the end converted into the end time zone.
                    end = this.StartTimeZone.ConvertTimeToTimeZone(recurrenceStart + this.Recurrence.RecurrenceDuration, this.EndTimeZone);
                    break;
                }
            }
            else
            {
                begin = this.Start;
                end = this.End;
            }

            if (this.StartTimeZone == TimeZoneRegistry.Instance.UtcTimeZone)
            {
                begin = DateTime.SpecifyKind(begin, DateTimeKind.Utc);
            }
            else if (this.StartTimeZone == TimeZoneRegistry.Instance.FloatingTimeZone)
            {
                begin = DateTime.SpecifyKind(begin, DateTimeKind.Unspecified);
            }
            else
            {
                begin = DateTime.SpecifyKind(begin, DateTimeKind.Unspecified);
                startTzID = this.StartTimeZone.TimeZoneName;
                this.dataObject.Calendar.AddTimeZone(this.StartTimeZone.TimeZone);
            }

            // DURATION is removed because DTEND is always written, and an event must not hold
            // both.
            firstEvent.Properties.Remove("DURATION");
            if (this.EndTimeZone == TimeZoneRegistry.Instance.UtcTimeZone)
            {
                end = DateTime.SpecifyKind(end, DateTimeKind.Utc);
                endTzID = null;
            }
            else if (this.EndTimeZone == TimeZoneRegistry.Instance.FloatingTimeZone)
            {
                end = DateTime.SpecifyKind(end, DateTimeKind.Unspecified);
                endTzID = null;
            }
            else
            {
                end = DateTime.SpecifyKind(end, DateTimeKind.Unspecified);
                endTzID = this.EndTimeZone.TimeZoneName;
                this.dataObject.Calendar.AddTimeZone(this.EndTimeZone.TimeZone);
            }

            if (this.IsAllDay)
            {
                firstEvent.StartAsDate = begin;
                firstEvent.EndAsDate = end;
            }
            else
            {
                firstEvent.Start = begin;
                firstEvent.End = end;
            }
            
            firstEvent.StartTzId = startTzID;
            firstEvent.EndTzId = endTzID;

            // Overridden events take their sequence from the series when it exports them, at the
            // foot of this method. So they are not raised here.
            if (this.Type != RecurringItemType.Overriden)
            {
                firstEvent.Sequence += 1;
            }

            firstEvent.LastModified = DateTime.UtcNow;
            firstEvent.Stamp = DateTime.UtcNow;
            firstEvent.Created = DateTime.SpecifyKind(this.dataObject.Created, DateTimeKind.Utc);
            firstEvent.Summary = this.dataObject.Summary;
            firstEvent.Description = this.dataObject.Description;
            firstEvent.Location = this.dataObject.Location;

            if (this.dataObject.Category != null && this.dataObject.Category.ID != 0)
            {
                firstEvent.CategoryId = this.dataObject.Category.ID;
                firstEvent.CategoryText = this.dataObject.Category.Name;
            }
            else
            {
                firstEvent.Properties.Remove("CATEGORIES");
            }

            // An override with a zero advance inherits the parent's reminder, so it gets no alarm
            // of its own. A series or single item writes an alarm unless its advance is the -1
            // tick marker.
            if ((this.Type != RecurringItemType.Overriden && this.dataObject.ReminderAdvance.Ticks != -1)
                    || (this.Type == RecurringItemType.Overriden && this.dataObject.ReminderAdvance.Ticks != 0))
            {
                var firstAlarm = firstEvent.GetFirstAlarm();

                if (firstAlarm == null)
                {
                    firstAlarm = new Alarm();
                    firstEvent.Components.Add(firstAlarm);

                    firstAlarm.Properties.Add(new Property("ACTION", new TextValue("DISPLAY", true)));
                    firstAlarm.Properties.Add(new Property("DESCRIPTION", new TextValue("Alarm", true)));
                }

                // The trigger is negative because the alarm fires before the start.
                firstAlarm.TriggerDuration = this.dataObject.ReminderAdvance.Negate();
                firstAlarm.Related = "START";
            }
            else
            {
                firstEvent.Components.Remove("VALARM");
            }

            if (this.Type == RecurringItemType.Recurring)
            {
                firstEvent.Recurrence = this.Recurrence;

                List<KeyValuePair<DateTime, string>> exceptionDates = new List<KeyValuePair<DateTime, string>>();
                string tzName = "";
                if (this.StartTimeZone != TimeZoneRegistry.Instance.UtcTimeZone && this.StartTimeZone != TimeZoneRegistry.Instance.FloatingTimeZone)
                {
                    tzName = this.StartTimeZone.TimeZoneName;
                }

                foreach (var exceptionDateTime in this.Recurrence.ExceptionRecurrenceIds)
                {
                    // Exception dates use the series start zone. They are written as UTC only for
                    // the UTC zone, and otherwise without a kind, together with the zone name.
                    exceptionDates.Add(new KeyValuePair<DateTime, string>(this.StartTimeZone != TimeZoneRegistry.Instance.UtcTimeZone ? DateTime.SpecifyKind(exceptionDateTime, DateTimeKind.Unspecified) : DateTime.SpecifyKind(exceptionDateTime, DateTimeKind.Utc), tzName));
                }

                firstEvent.ExceptionDates = exceptionDates;

                // Remove any other events from the calendar.
                List<IComponent> comps = new List<IComponent>(this.dataObject.Calendar.Components);
                foreach (var comp in comps)
                {
                    if (comp is Event && comp != firstEvent)
                    {
                        this.dataObject.Calendar.Components.Remove(comp);
                    }
                }

                // Find any overriden events for this recurrence in this folder and add them to the calendar.
                foreach (TItem item in this.folder.Items.GetEnumerator(new QueryDefinition(new BooleanQuery(true, 
                    new FieldQuery("parent", Convert.ToString(this.dataObject.Oid, CultureInfo.InvariantCulture), FieldQuery.QueryMatchType.Equal),
                    new NotQuery(new FieldQuery("flags", ((long) ScheduleObjectFlags.DeletedItem).ToString(CultureInfo.InvariantCulture), FieldQuery.QueryMatchType.BitAnd)))),
                    false))
                {
                    var occurrenceEvent = item.Calendar.GetFirstEvent();
                    occurrenceEvent.Uid = firstEvent.Uid;
                    occurrenceEvent.Sequence = firstEvent.Sequence;

                    this.dataObject.Calendar.Components.Add(occurrenceEvent);
                }
            }
            else
            {
                firstEvent.Properties.Remove("RRULE");
                firstEvent.Properties.Remove("EXDATE");
            }
        }

        // if this item is an overriden instance then we need to add the overriden date and time to the overriden dates in the parent.
        internal void SetupRepository()
        {
            // An occurrence has no data object of its own. The first edit turns it into an
            // overridden item: its recurrence id is added to the parent's overridden list, and a
            // stored record is created that copies the occurrence's start, end and time zone.
            // Later calls find dataObject already set and do nothing, so this conversion happens
            // only once.
            lock (this.instanceLock)
            {
                if (this.dataObject == null)
                {
                    // The parent's batch stays open until the new item is in the collection. Its
                    // overridden list change and reminder update are then committed together with
                    // the new item.
                    parentItem.BeginUpdate();

                    DateTime[] overridens = this.parentItem.Recurrence.OverriddenRecurrenceIds;
                    DateTime[] newOverridens = new DateTime[overridens.Length + 1];

                    Array.Copy(overridens, newOverridens, overridens.Length);
                    // Overridden ids are kept in the parent's start time zone, so the occurrence's
                    // recurrence id is converted from its own zone. The array is sorted after the
                    // append, so the list stays in ascending order.
                    newOverridens[newOverridens.Length - 1] = this.recurrenceIdTimeZone.ConvertTimeToTimeZone(this.RecurrenceId, this.parentItem.StartTimeZone);

                    Array.Sort(newOverridens);
                    this.parentItem.Recurrence.OverriddenRecurrenceIds = newOverridens;

                    // The range is passed in local time, as the other callers do
                    this.parentItem.UpdateNextReminder(this.parentItem.StartTimeZone.ConvertTimeToLocalTimeZone(this.parentItem.Recurrence.NextRemindedOccurrence), true);

                    // Summary, description, location, category and reminder advance are left null
                    // or zero. The getters then fall back to the parent's values until they are
                    // set on this item.
                    this.dataObject = new ScheduleRepositoryItem(this.parentItem.dataObject.Oid, ScheduleObjectFlags.None, RecurringItemType.Overriden, null, DateTime.UtcNow, this.recurrenceId, this.recurrenceIdUtc, this.recurrenceIdLocal, this.recurrenceIdTimeZone.TimeZoneId, this.recurrenceIdTimeZone, (this.recurrenceId + this.parentItem.dataObject.Recurrence.RecurrenceDuration), (this.recurrenceIdUtc + this.parentItem.dataObject.Recurrence.RecurrenceDuration), (this.recurrenceIdLocal + this.parentItem.dataObject.Recurrence.RecurrenceDuration), this.recurrenceIdTimeZone.TimeZoneId, this.recurrenceIdTimeZone, default(DateTime), null, null, null, null, default(TimeSpan), default(DateTime), 0, 0, null, this.recurrenceId, this.recurrenceIdUtc, this.recurrenceIdTimeZone.TimeZoneId, this.recurrenceIdTimeZone, null, 0, null, null, 0, 0);
                    // The parent's reminder must be recalculated before this item's, because this
                    // occurrence is now excluded from the parent's generated occurrences.
                    this.UpdateNextReminder(DateTime.Now, true);

                    TItemCollection collection = this.folder.Items;
                    collection.Add(this as TItem);
                    this.parentItem.EndUpdate();
                }
            }
        }

        protected void recurrence_BoundariesChanged(object sender, ItemBoundaryArgs e)
        {
            this.BeginUpdate();

            this.dataObject.Start = e.StartBoundary;
            this.dataObject.StartUtc = this.StartTimeZone.ConvertTimeToUtc(this.dataObject.Start);
            this.dataObject.StartLocal = StartTimeZone.ConvertTimeToLocalTimeZone(this.dataObject.Start);
            // The boundaries are given in the start zone. The end is converted to the end zone
            // before its UTC and local forms are derived from it.
            this.dataObject.End = StartTimeZone.ConvertTimeToTimeZone(e.EndBoundary, this.EndTimeZone);
            this.dataObject.EndUtc = EndTimeZone.ConvertTimeToUtc(this.dataObject.End);
            this.dataObject.EndLocal = EndTimeZone.ConvertTimeToLocalTimeZone(this.dataObject.End);

            this.UpdateField("start", "end", "startUtc", "endUtc");
            this.EndUpdate();
        }

        /// <summary>
        /// Changes to time zones, type or any rule part invalidate the generated occurrences. Other
        /// fields do not.
        /// </summary>
        internal static bool PropertyInvalidatesRecurrence(IEnumerable<string> properties)
        {
            foreach (string propertyName in properties)
            {
                if (propertyName == "startTzId" || propertyName == "endTzId" || propertyName == "type" || propertyName == "recurrenceStart" || propertyName == "frequency" ||
                    propertyName == "until" || propertyName == "count" || propertyName == "interval" || propertyName == "bySecond" || propertyName == "byMinute" ||
                    propertyName == "byHour" || propertyName == "byDay" || propertyName == "byMonthDay" || propertyName == "byYearDay" || propertyName == "byWeekNo" ||
                    propertyName == "byMonth" || propertyName == "bySetPos" || propertyName == "weekStart")
                {
                    return true;
                }
            }

            return false;
        }
        #endregion
    }
}
