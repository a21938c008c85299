/*
 * Wraps a stored calendar record so the client can read and edit single items, recurring series,
 * virtual occurrences and overridden occurrences through one type, and turns edits of saved items
 * into queued iTIP actions. An item with a parent but no record is a virtual occurrence: its times
 * come from its recurrence id and its other fields from the parent. Its first edit runs
 * SetupRepository, which stores it as an override and registers its recurrence id with the parent.
 * Edits run through BeginUpdate, UpdateField and EndUpdate; the Modify, Add and Remove overrides
 * recompute reminders and queue actions, and EndUpdate drains the queue in PerformScheduling.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using MailClient.Storage.Application.Attachment;
using MailClient.Storage.Application.Categories;
using MailClient.Storage.Application.Recurrence;
using MailClient.Storage.Synchronization;
using MailClient.Accounts;
using MailClient.Attachments;
using MailClient.Categories;
using MailClient.iCalendar;
using MailClient.Mail;
using MailClient.Schedule;
using MailClient.Schedule.Attendee;
using MailClient.Schedule.Imip;
using MailClient.Schedule.Itip;
using MailClient.Schedule.Recurrence;
using MailClient.Storage.Data;
using MailClient.Storage.Query;
using MailClient.TimeZone;
using MailClient.UI.Forms;
using MailClient.UI.Schedule;
using MailExceptions;
using Calendar = MailClient.iCalendar.Calendar;
using TimeZoneInfo = MailClient.TimeZone.TimeZoneInfo;

namespace MailClient.Storage.Application.Schedule
{
    /// <summary>
    /// TItem is the concrete derived class. The constraint lets this base cast itself with "this as
    /// TItem" for the dependent collections and compare or copy fields of other instances of the
    /// same concrete type.
    /// </summary>
    public abstract class ScheduleItem<TItem> : Item<TItem, IScheduleRepositoryItem>, IScheduleObject, IRecurringItem, IAttachmentsItem, ICategoriesItem
        where TItem : ScheduleItem<TItem>, new()
    {
        /// <summary>
        /// Non-null only for occurrences and overrides of a series. Type, the getter fallbacks and
        /// SetupRepository all branch on it, so single items and series masters keep it null.
        /// </summary>
        internal TItem parentItem;
        /// <summary>
        /// Created only for items without a parent (and by the copy constructor). The Recurrence
        /// getters throw for items with a parent, so code inside the class reads this field
        /// directly.
        /// </summary>
        internal ScheduleRecurrenceRule<TItem> recurrence;

        /// <summary>
        /// Reentry guard for PerformScheduling. Performing an action can start further updates
        /// whose EndUpdate calls PerformScheduling again on the same thread, which the reentrant
        /// lock alone would let through.
        /// </summary>
        protected bool performingScheduling = false;
        /// <summary>
        /// While above zero, AddSchedulingAction drops every action. UpdateObject raises it around
        /// applying incoming calendar data, so those edits queue nothing.
        /// </summary>
        protected int suspendSchedulingCount = 0;

        protected TimeZoneInfo startTimeZone;
        protected TimeZoneInfo endTimeZone;

        /// <summary>
        /// For a virtual occurrence these hold the occurrence start in its own zone, plus UTC and
        /// local copies computed once. The RecurrenceId getters and the Start and End fallbacks use
        /// them while dataObject is null.
        /// </summary>
        protected TimeZoneInfo recurrenceIdTimeZone;
        protected DateTime recurrenceId;
        protected DateTime recurrenceIdUtc;
        protected DateTime recurrenceIdLocal;

        /// <summary>
        /// The dependent collections are created lazily by their properties. Add, Remove and
        /// SetupRepository test the fields for null so that they don't create a collection only to
        /// notify it.
        /// </summary>
        protected AttendeeCollection<TItem> attendees;
        protected ScheduleAttachmentItemCollection<TItem> attachments;
        protected ItemCategoryCollection categories;
        protected ScheduleCategoryRelationCollection<TItem> categoryRelations;

        /// <summary>
        /// Pending iTIP actions. AddSchedulingAction merges new actions into this list and
        /// PerformScheduling consumes it front first.
        /// </summary>
        protected List<ItipAction> actions = new List<ItipAction>();

        /// <summary>
        /// Builds a virtual occurrence: the base receives no record, so Type reports Occurrence
        /// until SetupRepository creates one. For example a recurrence id of 09:00 in a UTC+2 zone
        /// gives recurrenceIdUtc 07:00.
        /// </summary>
        internal ScheduleItem(TItem parentItem, DateTime recurrenceId, TimeZoneInfo recurrenceIdTimeZone)
            : base(parentItem.Folder, null)
        {
            this.parentItem = parentItem;
            this.recurrenceId = recurrenceId;
            this.recurrenceIdUtc = recurrenceIdTimeZone.ConvertTimeToUtc(recurrenceId);
            this.recurrenceIdTimeZone = recurrenceIdTimeZone;
            this.recurrenceIdLocal = recurrenceIdTimeZone.ConvertTimeToLocalTimeZone(recurrenceId);
        }

        /// <summary>
        /// Wraps a record loaded from the repository. A record that names a parent becomes an
        /// override of that parent; otherwise it gets its own recurrence rule.
        /// </summary>
        internal ScheduleItem(Folder folder, IScheduleRepositoryItem storageItem)
            : base(folder, storageItem)
        {
            IScheduleRepositoryItem parent = null;

            // A ParentItem of 0 means the record has no parent, so no lookup is made.
            if (dataObject.ParentItem != 0)
            {
                parent = ScheduleRepository.FindByOid(dataObject.ParentItem);
            }

            // When the stored parent id finds no record, the item is treated as top-level and gets
            // its own rule.
            if (parent != null)
            {
                parentItem = items.CreateItemObject(parent);
            }
            else
            {
                recurrence = new ScheduleRecurrenceRule<TItem>(this);

                // The handler copies the rule's start and end boundaries into Start and End, which
                // is why the Start setters refuse a recurring item.
                recurrence.BoundariesChanged += recurrence_BoundariesChanged;
            }

            recurrenceIdLocal = RecurrenceIdTimeZone.ConvertTimeToLocalTimeZone(recurrenceId);
        }

        /// <summary>
        /// Creates a new, unsaved single item. Dates start at DateTime.MinValue, both zones are the
        /// local zone, the class is public and the account is the fallback mail account.
        /// </summary>
        public ScheduleItem()
        {
            parentItem = null;

            // ParentItem 0 and type Single mark a top-level item. Empty strings (not null) are
            // stored for the text fields.
            dataObject = new ScheduleRepositoryItem(0, 0, RecurringItemType.Single, new RepositoryRecurrenceRule(new RecurrenceRuleComposer(null)),
                DateTime.MinValue, //created
                DateTime.MinValue, //start
                DateTime.MinValue, //startUtc
                DateTime.MinValue, //startLocal
                TimeZoneInfo.Local.TimeZoneId, //startTzId
                TimeZoneInfo.Local, //startTimeZone
                DateTime.MinValue, //end
                DateTime.MinValue, //endUtc
                DateTime.MinValue, //endLocal
                TimeZoneInfo.Local.TimeZoneId, //endTzId
                TimeZoneInfo.Local, //endTimeZone
                DateTime.MinValue, //completed
                String.Empty, //summary
                String.Empty, //description
                String.Empty, //location
                null, //attendees
                String.Empty, //organizerDisplayName
                String.Empty, //organizerAddress
                new ScheduleClass(StandardScheduleClass.Public), //class
                null, //categories
                ScheduleTransparency.Opaque, //transparency
                TimeSpan.Zero, //reminderAdvance
                DateTime.MinValue, //nextReminder
                0, //percentCompleted - not supported
                0, //status - not supported
                String.Empty, //ComponentUid
                0, //ComponentSequence
                DateTime.MinValue, //ComponentDtStamp
                null, //Calendar
                DateTime.MinValue, //RecurrenceId
                DateTime.MinValue, //RecurrenceIdUtc
                TimeZoneInfo.Local.TimeZoneId, //RecurrenceIdTimeZone.TimeZoneId
                TimeZoneInfo.Local, //RecurrenceIdTimeZone
                AccountManager.Instance.FallbackMailAccount.Configuration.ConfigurationUID, //AccountId
                0, //TreeId
                null, //UniqueId
                null, //VersionId
                0, //ConversationTreeId
                0 //TreeLastModified
                );

            // A fresh rule is attached so a new item can be turned into a series later.
            recurrence = new ScheduleRecurrenceRule<TItem>(this);
            recurrence.BoundariesChanged += recurrence_BoundariesChanged;
        }

        /// <summary>
        /// Copies any IScheduleObject into a new, unsaved item. Attendees and category relations
        /// are copied into new data records with id 0. A source of the same ScheduleItem type is
        /// copied field by field, including its flags and account; any other source supplies
        /// interface values, the fallback account and the given uniqueId and versionId.
        /// </summary>
        public ScheduleItem(IScheduleObject item, string uniqueId, string versionId)
        {
            var convertedItem = item as ScheduleItem<TItem>;

            //Attendees
            var dataAttendees = new List<Attendee>(item.Attendees.Count);

            foreach (var ja in item.Attendees)
            {
                // Id 0 marks each copied attendee as a new record rather than a reference to the
                // source's.
                dataAttendees.Add(new Attendee(0, ja));
            }

            //CategoryRelations
            var dataCategoryRelations = new CategoryRelationList(item.CategoryRelations.Count);

            foreach (var ccr in item.CategoryRelations)
            {
                // Category relations are copied the same way, each with id 0.
                dataCategoryRelations.Add(new MailClient.Storage.Data.CategoryRelation(0, ccr));
            }

            if (convertedItem != null)
            {
                // Keeps the series link: a copy of an occurrence or override points at the same
                // parent object.
                parentItem = convertedItem.ParentItem as TItem;

                // The parent Oid comes from the wrapped parent when one exists, otherwise from the
                // source record's stored parent value. An item with a parent gets no rule. The
                // uniqueId and versionId arguments aren't stored on this path.
                dataObject = new ScheduleRepositoryItem(parentItem != null ? parentItem.dataObject.Oid : convertedItem.dataObject.ParentItem, convertedItem.Flags, convertedItem.Type,
                    parentItem != null ? null : new RepositoryRecurrenceRule((IRecurrenceRule)convertedItem.Recurrence), //recurrence
                    convertedItem.Created, //created
                    convertedItem.Start, //start
                    convertedItem.StartUtc, //startUtc
                    convertedItem.StartLocal, //startLocal
                    convertedItem.StartTimeZone.TimeZoneId, //startTzId
                    convertedItem.StartTimeZone, //startTimeZone
                    convertedItem.End, //end
                    convertedItem.EndUtc, //endUtc
                    convertedItem.EndLocal, //endLocal
                    convertedItem.EndTimeZone.TimeZoneId, //endTzId
                    convertedItem.EndTimeZone, //endTimeZone
                    new DateTime(), //completed
                    convertedItem.Summary, //summary
                    convertedItem.Description, //description
                    convertedItem.Location, //location
                    dataAttendees, //attendees
                    convertedItem.OrganizerDisplayName, //organizerDisplayName
                    convertedItem.OrganizerAddress, //organizerAddress
                    convertedItem.Class, //class
                    dataCategoryRelations, //categories
                    convertedItem.Transparency, //transparency
                    convertedItem.ReminderAdvance, //reminderAdvance
                    convertedItem.NextReminder, //nextReminder
                    0, //percentCompleted - not supported
                    0, //status - not supported
                    item.ComponentUid, //ComponentUid
                    item.ComponentSequence, //ComponentSequence
                    item.ComponentDtStamp, //ComponentDtStamp
                    convertedItem.OriginalCalendar, //Calendar
                    convertedItem.RecurrenceId, //RecurrenceId
                    convertedItem.RecurrenceIdUtc, //RecurrenceIdUtc
                    convertedItem.RecurrenceIdTimeZone.TimeZoneId, //RecurrenceIdTimeZone.TimeZoneId
                    convertedItem.RecurrenceIdTimeZone, //RecurrenceIdTimeZone
                    convertedItem.Account.Configuration.ConfigurationUID, //AccountId
                    0, //TreeId
                    null, //UniqueId
                    null, //VersionId
                    0, //ConversationTreeId
                    0 //TreeLastModified
                    );
            }
            else
            {
                // For a foreign source the parent is only kept when it is a ScheduleItem of this
                // same concrete type.
                var parent = item.ParentItem as ScheduleItem<TItem>;

                parentItem = parent as TItem;

                // Picks the RepositoryRecurrenceRule constructor that matches the rule's runtime
                // type; both branches otherwise store the same values. The HasAttachments flag is
                // derived from the source, as no other flags are copied.
                if (item.Recurrence is RecurrenceRuleComposer)
                {
                    dataObject = new ScheduleRepositoryItem(0, parent == null ? 0ul : parent.dataObject.Oid, item.HasAttachments ? ScheduleObjectFlags.HasAttachments : 0, item.Type,
                        new RepositoryRecurrenceRule((RecurrenceRuleComposer)item.Recurrence), //recurrence
                        item.Created, //created
                        item.Start, //start
                        item.StartUtc, //startUtc
                        item.StartLocal, //startLocal
                        item.StartTimeZone.TimeZoneId, //startTzId
                        item.StartTimeZone, //startTimeZone
                        item.End, //end
                        item.EndUtc, //endUtc
                        item.EndLocal, //endLocal
                        item.EndTimeZone.TimeZoneId, //endTzId
                        item.EndTimeZone, //endTimeZone
                        new DateTime(), //completed
                        item.Summary, //summary
                        item.Description, //description
                        item.Location, //location
                        dataAttendees, //attendees
                        item.OrganizerDisplayName, //organizerDisplayName
                        item.OrganizerAddress, //organizerAddress
                        item.Class, //class
                        dataCategoryRelations, //categories
                        item.Transparency, //transparency
                        item.ReminderAdvance, //reminderAdvance
                        item.NextReminder, //nextReminder
                        0, //percentCompleted - not supported
                        0, //status - not supported
                        item.ComponentUid, //ComponentUid
                        item.ComponentSequence, //ComponentSequence
                        item.ComponentDtStamp, //ComponentDtStamp
                        item.OriginalCalendar, //Calendar
                        item.RecurrenceId, //RecurrenceId
                        item.RecurrenceIdUtc, //RecurrenceIdUtc
                        item.RecurrenceIdTimeZone.TimeZoneId, //RecurrenceIdTimeZone.TimeZoneId
                        item.RecurrenceIdTimeZone, //RecurrenceIdTimeZone
                        AccountManager.Instance.FallbackMailAccount.Configuration.ConfigurationUID, //AccountId
                        0, //TreeId
                        uniqueId, //UniqueId
                        versionId, //VersionId
                        0, //ConversationTreeId
                        0 //TreeLastModified
                        );
                }
                else
                {
                    dataObject = new ScheduleRepositoryItem(0, parent == null ? 0ul : parent.dataObject.Oid, item.HasAttachments ? ScheduleObjectFlags.HasAttachments : 0, item.Type,
                        new RepositoryRecurrenceRule(item.Recurrence), //recurrence
                        item.Created, //created
                        item.Start, //start
                        item.StartUtc, //startUtc
                        item.StartLocal, //startLocal
                        item.StartTimeZone.TimeZoneId, //startTzId
                        item.StartTimeZone, //startTimeZone
                        item.End, //end
                        item.EndUtc, //endUtc
                        item.EndLocal, //endLocal
                        item.EndTimeZone.TimeZoneId, //endTzId
                        item.EndTimeZone, //endTimeZone
                        new DateTime(), //completed
                        item.Summary, //summary
                        item.Description, //description
                        item.Location, //location
                        dataAttendees, //attendees
                        item.OrganizerDisplayName, //organizerDisplayName
                        item.OrganizerAddress, //organizerAddress
                        item.Class, //class
                        dataCategoryRelations, //categories
                        item.Transparency, //transparency
                        item.ReminderAdvance, //reminderAdvance
                        item.NextReminder, //nextReminder
                        0, //percentCompleted - not supported
                        0, //status - not supported
                        item.ComponentUid, //ComponentUid
                        item.ComponentSequence, //ComponentSequence
                        item.ComponentDtStamp, //ComponentDtStamp
                        item.OriginalCalendar, //Calendar
                        item.RecurrenceId, //RecurrenceId
                        item.RecurrenceIdUtc, //RecurrenceIdUtc
                        item.RecurrenceIdTimeZone.TimeZoneId, //RecurrenceIdTimeZone.TimeZoneId
                        item.RecurrenceIdTimeZone, //RecurrenceIdTimeZone
                        AccountManager.Instance.FallbackMailAccount.Configuration.ConfigurationUID, //AccountId
                        0, //TreeId
                        uniqueId, //UniqueId
                        versionId, //VersionId
                        0, //ConversationTreeId
                        0 //TreeLastModified
                        );
                }
            }

            // A rule is created here for every copy, including copies that have a parent.
            recurrence = new ScheduleRecurrenceRule<TItem>(this);
            recurrence.BoundariesChanged += recurrence_BoundariesChanged;

            recurrenceIdLocal = RecurrenceIdTimeZone.ConvertTimeToLocalTimeZone(recurrenceId);

            // A source without a computed reminder gets one computed from the current local time.
            if (item.NextReminder == DateTime.MinValue)
            {
                UpdateNextReminder(DateTime.Now);
            }
        }

        /// <summary>
        /// Returns null when the repository isn't an IScheduleRepository, which Modify guards with
        /// the null-conditional call.
        /// </summary>
        internal IScheduleRepository ScheduleRepository
        {
            get
            {
                return Repository as IScheduleRepository;
            }
        }

        /// <summary>
        /// An override whose Created is unset (MinValue) shows the parent's creation time.
        /// </summary>
        public DateTime Created
        {
            get
            {
                if (parentItem != null)
                {
                    if (dataObject == null || dataObject.Created == DateTime.MinValue)
                    {
                        return parentItem.dataObject.Created;
                    }
                }

                return dataObject.Created;
            }
            set
            {
                // Comparing with the effective value makes a write of the inherited value a no-op,
                // so it doesn't materialise an override.
                if (Created != value)
                {
                    // SetupRepository must run before dataObject is touched: for a virtual
                    // occurrence it creates the record this setter writes to.
                    SetupRepository();

                    BeginUpdate();

                    dataObject.Created = value;

                    // The names passed to UpdateField match the strings that Modify,
                    // IsSchedulingChange and IsRecurrenceInvalidatingChange test.
                    UpdateField(this, "created");

                    EndUpdate();
                }
            }
        }

        /// <summary>
        /// Subtracts the wall-clock values of End and Start, each in its own zone.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                return End - Start;
            }
            set
            {
                // When there is no record yet the write always happens, because SetupRepository
                // will create the override first.
                if (dataObject == null || Duration != value)
                {
                    SetupRepository();

                    BeginUpdate();

                    // The new end is Start plus the duration in the start zone, converted into the
                    // end zone. For example, Start 10:00 with both zones equal and a value of 1:30
                    // gives End 11:30, and EndUtc and EndLocal are recomputed from it.
                    dataObject.End = StartTimeZone.ConvertTimeToTimeZone(dataObject.Start + value, EndTimeZone);
                    dataObject.EndUtc = EndTimeZone.ConvertTimeToUtc(dataObject.End);
                    dataObject.EndLocal = EndTimeZone.ConvertTimeToLocalTimeZone(dataObject.End);

                    // EndLocal isn't reported as a field, only end and endUtc.
                    UpdateField(this, "end", "endUtc");

                    EndUpdate();
                }
            }
        }

        /// <summary>
        /// On an override a null Summary means inherit from the parent. An empty string isn't null,
        /// so it overrides the parent's text. The result is never null.
        /// </summary>
        public string Summary
        {
            get
            {
                if (parentItem != null)
                {
                    if (dataObject == null || dataObject.Summary == null)
                    {
                        return parentItem.dataObject.Summary ?? "";
                    }
                }

                // An item without a parent that has no record would fail here; only occurrences
                // (with a parent) have a null dataObject.
                return dataObject.Summary ?? "";
            }
            set
            {
                if (Summary != value)
                {
                    SetupRepository();

                    BeginUpdate();

                    dataObject.Summary = value;

                    UpdateField(this, "summary");

                    EndUpdate();
                }
            }
        }

        /// <summary>
        /// Same inheritance as Summary: null inherits from the parent, and an empty string
        /// overrides it.
        /// </summary>
        public string Description
        {
            get
            {
                if (parentItem != null)
                {
                    if (dataObject == null || dataObject.Description == null)
                    {
                        return parentItem.dataObject.Description ?? "";
                    }
                }

                return dataObject.Description ?? "";
            }
            set
            {
                // Change detection compares with the effective value, so on an override a write of
                // the parent's text does nothing.
                if (Description != value)
                {
                    SetupRepository();

                    BeginUpdate();

                    dataObject.Description = value;

                    UpdateField(this, "description");

                    EndUpdate();
                }
            }
        }

        /// <summary>
        /// Same inheritance as Summary; the result is never null.
        /// </summary>
        public string Location
        {
            get
            {
                if (parentItem != null)
                {
                    if (dataObject == null || dataObject.Location == null)
                    {
                        return parentItem.dataObject.Location ?? "";
                    }
                }

                return dataObject.Location ?? "";
            }
            set
            {
                if (Location != value)
                {
                    SetupRepository();

                    BeginUpdate();

                    dataObject.Location = value;

                    UpdateField(this, "location");

                    EndUpdate();
                }
            }
        }

        /// <summary>
        /// A null class on an override inherits from the parent, and a null anywhere falls back to
        /// ScheduleClass.None.
        /// </summary>
        public ScheduleClass Class
        {
            get
            {
                if (parentItem != null)
                {
                    if (dataObject == null || dataObject.Class == null)
                    {
                        return parentItem.dataObject.Class ?? ScheduleClass.None;
                    }
                }

                return dataObject.Class ?? ScheduleClass.None;
            }
            set
            {
                // Uses Equals rather than ==, so ScheduleClass values are compared by their own
                // equality.
                if (!Class.Equals(value))
                {
                    SetupRepository();

                    BeginUpdate();

                    dataObject.Class = value;

                    UpdateField(this, "scheduleClass");

                    EndUpdate();
                }
            }
        }

        /// <summary>
        /// For overrides, ScheduleTransparency.None means inherit, which is the value
        /// SetupRepository gives new overrides.
        /// </summary>
        public ScheduleTransparency Transparency
        {
            get
            {
                if (parentItem != null)
                {
                    if (dataObject == null || dataObject.Transparency == ScheduleTransparency.None)
                    {
                        return parentItem.dataObject.Transparency;
                    }
                }

                return dataObject.Transparency;
            }
            set
            {
                if (Transparency != value)
                {
                    SetupRepository();

                    BeginUpdate();

                    dataObject.Transparency = value;

                    UpdateField(this, "transparency");

                    EndUpdate();
                }
            }
        }

        /// <summary>
        /// Created on first access, bound to this item as TItem.
        /// </summary>
        public System.Collections.Generic.ICollection<IAttendee> Attendees
        {
            get
            {
                if (attendees == null)
                {
                    attendees = new AttendeeCollection<TItem>(this as TItem);
                }

                return attendees;
            }
        }

        /// <summary>
        /// Same null-means-inherit rule as the other text fields.
        /// </summary>
        public string OrganizerDisplayName
        {
            get
            {
                if (parentItem != null)
                {
                    if (dataObject == null || dataObject.OrganizerDisplayName == null)
                    {
                        return parentItem.dataObject.OrganizerDisplayName ?? "";
                    }
                }

                return dataObject.OrganizerDisplayName ?? "";
            }
            set
            {
                if (OrganizerDisplayName != value)
                {
                    SetupRepository();

                    BeginUpdate();

                    dataObject.OrganizerDisplayName = value;

                    UpdateField(this, "organizerDisplayName");

                    EndUpdate();
                }
            }
        }

        /// <summary>
        /// The organizer address is also what GetScheduleUserRole compares account addresses
        /// against, so changing it can change this item's role.
        /// </summary>
        public string OrganizerAddress
        {
            get
            {
                if (parentItem != null)
                {
                    if (dataObject == null || dataObject.OrganizerAddress == null)
                    {
                        return parentItem.dataObject.OrganizerAddress ?? "";
                    }
                }

                return dataObject.OrganizerAddress ?? "";
            }
            set
            {
                if (OrganizerAddress != value)
                {
                    SetupRepository();

                    BeginUpdate();

                    dataObject.OrganizerAddress = value;

                    UpdateField(this, "organizerAddress");

                    EndUpdate();
                }
            }
        }

        /// <summary>
        /// On an override a zero advance reads as the parent's advance, because SetupRepository
        /// creates overrides with TimeSpan(0). A value of -1 tick marks "no reminder" (see
        /// HasReminder).
        /// </summary>
        public TimeSpan ReminderAdvance
        {
            get
            {
                if (parentItem != null)
                {
                    if (dataObject == null || dataObject.ReminderAdvance == TimeSpan.Zero)
                    {
                        return parentItem.dataObject.ReminderAdvance;
                    }
                }

                return dataObject.ReminderAdvance;
            }
            set
            {
                if (ReminderAdvance != value)
                {
                    SetupRepository();

                    BeginUpdate();

                    // For a series, the reminded occurrence is reset to the current time and both
                    // fields are reported; Modify's recurring branch reacts to "reminderAdvance"
                    // by recomputing the series' and overrides' reminders.
                    if (Type == RecurringItemType.Recurring)
                    {
                        dataObject.ReminderAdvance = value;

                        dataObject.Recurrence.NextRemindedOccurrence = DateTime.Now;

                        UpdateField(this, "reminderAdvance", "nextRemindedOccurrence");
                    }
                    else
                    {
                        dataObject.ReminderAdvance = value;

                        UpdateField(this, "reminderAdvance");
                    }

                    EndUpdate();
                }
            }
        }

        /// <summary>
        /// The reminder time is in UTC. A virtual occurrence has no stored value and derives one:
        /// if it is the occurrence the parent is reminding about, it uses the parent's stored value
        /// (which may be snoozed); with no reminder it gives MaxValue; otherwise StartUtc minus the
        /// advance. For example StartUtc 14:00 with a 15-minute advance gives 13:45.
        /// </summary>
        public DateTime NextReminder
        {
            get
            {
                if (parentItem != null && dataObject == null)
                {
                    // The parent's reminded occurrence is matched against this occurrence's
                    // recurrence id.
                    if (parentItem.recurrence.NextRemindedOccurrence == recurrenceId)
                    {
                        return parentItem.NextReminder;
                    }

                    if (ReminderAdvance.Ticks == -1)
                    {
                        return DateTime.MaxValue;
                    }

                    return StartUtc - ReminderAdvance;
                }

                return dataObject.NextReminder;
            }
            set
            {
                if (NextReminder != value)
                {
                    SetupRepository();

                    BeginUpdate();

                    dataObject.NextReminder = value;
                    UpdateField(this, "nextReminder");

                    EndUpdate();
                }
            }
        }

        /// <summary>
        /// Local-time view of the UTC NextReminder; the setter converts back and goes through the
        /// NextReminder setter.
        /// </summary>
        public DateTime NextReminderLocal
        {
            get
            {
                return TimeZoneInfo.Local.ConvertTimeFromUtc(NextReminder);
            }
            set
            {
                NextReminder = TimeZoneInfo.Local.ConvertTimeToUtc(value);
            }
        }

        /// <summary>
        /// For a series this is the occurrence whose reminder is pending, in the series start zone,
        /// rather than the series start.
        /// </summary>
        public DateTime RemindedStart
        {
            get
            {
                if (Type == RecurringItemType.Recurring)
                {
                    return recurrence.NextRemindedOccurrence;
                }

                return Start;
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the result is true when an advance is set, or when
        /// a real reminder time is stored. For example an advance of -1 tick with a snoozed time
        /// still counts.
        /// </summary>
        public bool HasReminder
        {
            get
            {
                return ReminderAdvance.Ticks != -1 || NextReminder != DateTime.MaxValue && NextReminder != DateTime.MinValue;
            }
            set
            {
                if (value != HasReminder)
                {
                    SetupRepository();

                    BeginUpdate();

                    if (value)
                    {
                        // Turning a reminder on picks a default advance of 5 minutes.
                        ReminderAdvance = new TimeSpan(0, 5, 0);
                    }
                    else
                    {
                        // Turning it off stores the -1 tick marker and MaxValue. Both assignments
                        // run through their setters inside this outer update, so scheduling runs
                        // once at the final EndUpdate.
                        ReminderAdvance = new TimeSpan(-1);
                        NextReminder = DateTime.MaxValue;
                    }

                    EndUpdate();
                }
            }
        }

        /// <summary>
        /// Throws when no reminder is set.
        /// </summary>
        public void DismissReminder()
        {
            if (!HasReminder)
            {
                throw new InvalidOperationException(MailClient.Resources.Storage.Application.Schedule.ThisItemDoesnTHaveReminder);
            }

            BeginUpdate();

            // BeginUpdate has already run SetupRepository, so Type is read after any virtual
            // occurrence has been given a record.
            if (Type == RecurringItemType.Recurring)
            {
                // A series moves on past the occurrence just reminded. The search starts one tick
                // after that occurrence if it is still in the future, otherwise now. For example,
                // with the reminded occurrence at 10:00 local and the time now 09:50, the search
                // starts at 10:00 plus one tick, so the 10:00 occurrence is skipped.
                var recurrenceIdLocal = StartTimeZone.ConvertTimeToLocalTimeZone(Recurrence.NextRemindedOccurrence);
                UpdateNextReminder(recurrenceIdLocal > DateTime.Now ? recurrenceIdLocal.AddTicks(1) : DateTime.Now);
            }
            else if (Type == RecurringItemType.Occurrence)
            {
                parentItem.DismissReminder();
            }
            else
            {
                // A single item or override gets MaxValue, meaning no further reminder.
                dataObject.NextReminder = DateTime.MaxValue;
                UpdateField(this, "nextReminder");
            }

            EndUpdate();
        }

        /// <summary>
        /// Snooze stores the current UTC time plus the delay. Occurrences snooze through their
        /// parent.
        /// </summary>
        public void SnoozeReminder(TimeSpan snoozeTime)
        {
            BeginUpdate();

            if (Type == RecurringItemType.Recurring)
            {
                // A series stores the snoozed time directly. Because only "nextReminder" is
                // reported, Modify doesn't recompute it.
                dataObject.NextReminder = DateTime.UtcNow + snoozeTime;
                UpdateField(this, "nextReminder");
            }
            else if (Type == RecurringItemType.Occurrence)
            {
                parentItem.SnoozeReminder(snoozeTime);
            }
            else
            {
                dataObject.NextReminder = DateTime.UtcNow + snoozeTime;
                UpdateField(this, "nextReminder");
            }

            EndUpdate();
        }

        /// <summary>
        /// Snoozed means the stored reminder differs from the computed one. For a single item or
        /// override it is compared with StartUtc minus the advance. For a series, the stored time
        /// plus the advance is converted back to the start zone and compared with the reminded
        /// occurrence. For example an occurrence at 10:00 with a 15-minute advance, snoozed to fire
        /// at 09:55, gives 10:10, which differs, so it returns true.
        /// </summary>
        public bool IsSnoozed()
        {
            if (ReminderAdvance.Ticks != -1 && NextReminder != DateTime.MaxValue)
            {
                if (Type == RecurringItemType.Single || Type == RecurringItemType.Overriden)
                {
                    return NextReminder != StartUtc - ReminderAdvance;
                }
                else if (Type == RecurringItemType.Recurring)
                {
                    return StartTimeZone.ConvertTimeFromUtc(NextReminder + ReminderAdvance) != Recurrence.NextRemindedOccurrence;
                }

                // A virtual occurrence is snoozed only when it is the parent's reminded occurrence
                // and the parent is snoozed.
                return RecurrenceIdTimeZone.ConvertTimeToTimeZone(RecurrenceId, parentItem.StartTimeZone) == parentItem.Recurrence.NextRemindedOccurrence && parentItem.IsSnoozed();
            }

            return false;
        }

        /// <summary>
        /// remindedStartRange is a local time, because it is compared with StartLocal and passed to
        /// the rule as an interval start. The update is wrapped in BeginUpdate and EndUpdate.
        /// </summary>
        public void UpdateNextReminder(DateTime remindedStartRange)
        {
            UpdateNextReminder(remindedStartRange, true);
        }

        /// <summary>
        /// On an override a null uid inherits the parent's uid.
        /// </summary>
        public string ComponentUid
        {
            get
            {
                if (parentItem != null)
                {
                    if (dataObject == null || dataObject.ComponentUid == null)
                    {
                        return parentItem.ComponentUid;
                    }
                }

                // Reading Calendar is done only for its side effect: for a stored item without a
                // calendar it creates one and writes uid, stamp and sequence into dataObject, so
                // the value returned below is filled in.
                if (OriginalCalendar == null)
                {
                    var calendar = Calendar;
                }

                return dataObject.ComponentUid;
            }
        }

        /// <summary>
        /// An override with sequence 0 reports 0 rather than the parent's sequence, unlike the uid
        /// and stamp.
        /// </summary>
        public int ComponentSequence
        {
            get
            {
                if (parentItem != null)
                {
                    if (dataObject == null || dataObject.ComponentSequence == 0)
                    {
                        return 0;
                    }
                }

                // Same forced Calendar read as in ComponentUid, so the sequence is filled in on
                // first access.
                if (OriginalCalendar == null)
                {
                    var calendar = Calendar;
                }

                return dataObject.ComponentSequence;
            }
        }

        /// <summary>
        /// On an override a MinValue stamp inherits the parent's stamp.
        /// </summary>
        public DateTime ComponentDtStamp
        {
            get
            {
                if (parentItem != null)
                {
                    if (dataObject == null || dataObject.ComponentDtStamp == DateTime.MinValue)
                    {
                        return parentItem.ComponentDtStamp;
                    }
                }

                if (OriginalCalendar == null)
                {
                    var calendar = Calendar;
                }

                return dataObject.ComponentDtStamp;
            }
        }

        /// <summary>
        /// The stored calendar as last saved, without rebuilding it from current values. A virtual
        /// occurrence returns its parent's.
        /// </summary>
        public Calendar OriginalCalendar
        {
            get
            {
                if (parentItem != null && dataObject == null)
                {
                    return parentItem.OriginalCalendar;
                }

                return dataObject.Calendar;
            }
        }

        /// <summary>
        /// Builds a calendar that reflects this item's current values through ScheduleConvert. A
        /// virtual occurrence builds one from scratch and stores nothing. A stored item works on a
        /// clone of its stored calendar; if none is stored, the new calendar is stored as a clone
        /// together with its uid, stamp and sequence.
        /// </summary>
        public Calendar Calendar
        {
            get
            {
                Calendar calendar = null;

                if (parentItem != null && dataObject == null)
                {
                    ScheduleComponent component = null;

                    ScheduleConvert.UpdateComponentFromScheduleObject(ref component, ref calendar, this);
                }
                else
                {
                    bool set = false;

                    if (dataObject.Calendar == null)
                    {
                        set = true;
                    }
                    else
                    {
                        // Cloning keeps the update below from changing the stored calendar in
                        // place.
                        calendar = (Calendar)dataObject.Calendar.Clone();
                    }

                    // A null component asks ScheduleConvert to create one; otherwise the first
                    // component is updated.
                    var component = set ? null : calendar.GetFirstScheduleComponent();

                    ScheduleConvert.UpdateComponentFromScheduleObject(ref component, ref calendar, this);

                    if (set)
                    {
                        BeginUpdate();

                        dataObject.ComponentUid = component.Uid;
                        dataObject.ComponentDtStamp = component.Stamp;
                        dataObject.ComponentSequence = component.Sequence;
                        // A clone is stored so that changes the caller makes to the returned
                        // calendar don't reach the record.
                        dataObject.Calendar = (Calendar)calendar.Clone();

                        UpdateField(this, "componentUid", "componentSequence", "componentDtStamp");

                        EndUpdate();
                    }
                }

                return calendar;
            }
        }

        /// <summary>
        /// Rebuilds the stored calendar from current values. When ScheduleConvert reports an
        /// update, the component sequence is raised by one and the series' stored overrides are
        /// rebuilt too. Stamp, sequence and calendar are then stored, and the uid too if the
        /// calendar was new.
        /// </summary>
        public void UpdateCalendar()
        {
            // A clone is updated rather than the stored instance, then stored in its place at the
            // end.
            var calendar = dataObject.Calendar;
            if (calendar != null)
            {
                calendar = (Calendar)calendar.Clone();
            }

            bool set = calendar == null;

            var component = set ? null : calendar.GetFirstScheduleComponent();

            if (ScheduleConvert.UpdateComponentFromScheduleObject(ref component, ref calendar, this))
            {
                // Example: a stored sequence of 3 becomes 4 after the item's values have changed.
                component.Sequence++;

                // Only a saved series (Oid not 0) has stored child records to update.
                if (Type == RecurringItemType.Recurring && dataObject.Oid != 0)
                {
                    //update exceptions
                    using (var exceptions = items.GetEnumerator(new QueryDefinition(new BooleanQuery(true,
                        new FieldQuery("parent", Convert.ToString(dataObject.Oid, CultureInfo.InvariantCulture), FieldQuery.QueryMatchType.Equal),
                        new NotQuery(new FieldQuery("flags", ((long)ScheduleObjectFlags.IsException).ToString(CultureInfo.InvariantCulture), FieldQuery.QueryMatchType.BitAnd))
                        ))))
                    {
                        while (exceptions.MoveNext())
                        {
                            exceptions.Current.UpdateCalendar();
                        }
                    }
                }
            }

            BeginUpdate();

            if (set)
            {
                dataObject.ComponentUid = component.Uid;

                UpdateField(this, "componentUid");
            }

            dataObject.ComponentDtStamp = component.Stamp;
            dataObject.ComponentSequence = component.Sequence;
            dataObject.Calendar = calendar;

            UpdateField(this, "componentSequence", "componentDtStamp");

            EndUpdate();
        }

        /// <summary>
        /// Applies an incoming calendar component to this item. Scheduling is suspended before the
        /// update and resumed after EndUpdate, so the field changes made here queue no outgoing
        /// actions.
        /// </summary>
        public void UpdateObject(Calendar calendarObject, ScheduleComponent updatingComponent)
        {
            SetupRepository();

            SuspendScheduling();

            BeginUpdate();

            ScheduleConvert.UpdateScheduleObjectFromComponent(this, calendarObject, updatingComponent, false);

            // The incoming sequence and stamp are taken as they are rather than increased, so this
            // item matches the sender's version.
            dataObject.ComponentSequence = updatingComponent.Sequence;

            dataObject.ComponentDtStamp = updatingComponent.Stamp;

            dataObject.Calendar = ScheduleConvert.CreateScheduleObjectCalendar(calendarObject, updatingComponent);

            UpdateField(this, "componentSequence", "componentDtStamp");

            EndUpdate();

            ResumeScheduling();
        }

        /// <summary>
        /// A virtual occurrence or an override without its own start shows the recurrence id.
        /// </summary>
        public DateTime Start
        {
            get
            {
                if (parentItem != null)
                {
                    if (dataObject == null || dataObject.Start == DateTime.MinValue)
                    {
                        return recurrenceId;
                    }
                }

                return dataObject.Start;
            }
            set
            {
                // A series' start comes from its rule boundaries, written by
                // recurrence_BoundariesChanged, so direct writes are refused.
                if (Type == RecurringItemType.Recurring)
                {
                    throw new InvalidOperationException(MailClient.Resources.Storage.Application.Schedule.CannotSetStartOfARecurring);
                }

                if (Start != value)
                {
                    // The UTC value is worked out before SetupRepository, from the effective start
                    // zone.
                    var utc = StartTimeZone.ConvertTimeToUtc(value);
                    SetupRepository();

                    BeginUpdate();

                    dataObject.Start = value;
                    dataObject.StartUtc = utc;
                    dataObject.StartLocal = StartTimeZone.ConvertTimeToLocalTimeZone(dataObject.Start);

                    // Reporting "start" is what makes Modify recompute the reminder for single
                    // items and overrides.
                    UpdateField(this, "start", "startUtc");

                    EndUpdate();
                }
            }
        }

        /// <summary>
        /// A virtual occurrence or an override without its own value falls back to recurrenceIdUtc.
        /// </summary>
        public DateTime StartUtc
        {
            get
            {
                if (parentItem != null)
                {
                    if (dataObject == null || dataObject.StartUtc == DateTime.MinValue)
                    {
                        return recurrenceIdUtc;
                    }
                }

                return dataObject.StartUtc;
            }
            set
            {
                if (Type == RecurringItemType.Recurring)
                {
                    throw new InvalidOperationException(MailClient.Resources.Storage.Application.Schedule.CannotSetStartOfARecurring);
                }

                if (StartUtc != value)
                {
                    SetupRepository();

                    BeginUpdate();

                    dataObject.StartUtc = value;
                    // The wall-clock start is derived from the UTC value in the start zone, and
                    // the local copy from that.
                    dataObject.Start = StartTimeZone.ConvertTimeFromUtc(value);
                    dataObject.StartLocal = StartTimeZone.ConvertTimeToLocalTimeZone(dataObject.Start);

                    UpdateField(this, "startUtc", "start");

                    EndUpdate();
                }
            }
        }

        /// <summary>
        /// A virtual occurrence or an override without its own value falls back to
        /// recurrenceIdLocal.
        /// </summary>
        public DateTime StartLocal
        {
            get
            {
                if (parentItem != null)
                {
                    if (dataObject == null || dataObject.StartLocal == DateTime.MinValue)
                    {
                        return recurrenceIdLocal;
                    }
                }

                return dataObject.StartLocal;
            }
            set
            {
                // Converts from the local zone into the start zone and goes through the Start
                // setter, so its checks apply. For example 10:00 local in UTC+1 with a UTC+3 start
                // zone sets Start to 12:00.
                Start = TimeZoneInfo.Local.ConvertTimeToTimeZone(value, StartTimeZone);
            }
        }

        /// <summary>
        /// An occurrence, or an override without its own zone, uses the recurrence id's zone.
        /// </summary>
        public TimeZoneInfo StartTimeZone
        {
            get
            {
                if (parentItem != null)
                {
                    if (dataObject == null || dataObject.StartTimeZone == null)
                    {
                        return RecurrenceIdTimeZone;
                    }
                }

                return dataObject.StartTimeZone;
            }
            set
            {
                if (!StartTimeZone.Equals(value))
                {
                    var utc = StartTimeZone.ConvertTimeToUtc(Start);
                    SetupRepository();

                    BeginUpdate();

                    dataObject.StartTimeZone = value;
                    dataObject.StartUtc = utc;
                    dataObject.StartLocal = StartTimeZone.ConvertTimeToLocalTimeZone(Start);

                    // "startTzId" is one of the fields IsRecurrenceInvalidatingChange checks, so
                    // changing a series' zone clears its exceptions and overrides in Modify.
                    UpdateField(this, "startTzId", "startUtc");

                    EndUpdate();
                }
            }
        }

        /// <summary>
        /// A virtual occurrence ends at its recurrence id plus the parent's rule duration. For
        /// example 09:00 with a one-hour duration gives 10:00.
        /// </summary>
        public DateTime End
        {
            get
            {
                if (parentItem != null)
                {
                    if (dataObject == null || dataObject.End == DateTime.MinValue)
                    {
                        return RecurrenceId + parentItem.dataObject.Recurrence.RecurrenceDuration;
                    }
                }

                return dataObject.End;
            }
            set
            {
                // This check uses the rule's frequency rather than Type, so any item with a rule
                // that recurs is refused.
                if (recurrence != null && recurrence.Frequency != RecurrenceFrequency.NoRecurrence)
                {
                    throw new InvalidOperationException(MailClient.Resources.Storage.Application.Schedule.CannotSetStartOfARecurring2);
                }

                if (End != value)
                {
                    // The UTC value is computed from the effective end zone before
                    // SetupRepository.
                    var utc = EndTimeZone.ConvertTimeToUtc(value);

                    SetupRepository();

                    BeginUpdate();

                    dataObject.End = value;
                    dataObject.EndUtc = utc;
                    dataObject.EndLocal = EndTimeZone.ConvertTimeToLocalTimeZone(dataObject.End);

                    UpdateField(this, "end", "endUtc");

                    EndUpdate();
                }
            }
        }

        /// <summary>
        /// Virtual occurrence fallback: recurrenceIdUtc plus the parent's rule duration.
        /// </summary>
        public DateTime EndUtc
        {
            get
            {
                if (parentItem != null)
                {
                    if (dataObject == null || dataObject.EndUtc == DateTime.MinValue)
                    {
                        return RecurrenceIdUtc + parentItem.dataObject.Recurrence.RecurrenceDuration;
                    }
                }

                return dataObject.EndUtc;
            }
            set
            {
                if (recurrence != null && recurrence.Frequency != RecurrenceFrequency.NoRecurrence)
                {
                    throw new InvalidOperationException(MailClient.Resources.Storage.Application.Schedule.CannotSetStartOfARecurring2);
                }

                if (EndUtc != value)
                {
                    SetupRepository();

                    BeginUpdate();

                    dataObject.EndUtc = value;
                    // The wall-clock end is derived from UTC in the end zone, and the local copy
                    // from that.
                    dataObject.End = EndTimeZone.ConvertTimeFromUtc(value);
                    dataObject.EndLocal = EndTimeZone.ConvertTimeToLocalTimeZone(dataObject.End);

                    UpdateField(this, "endUtc", "end");

                    EndUpdate();
                }
            }
        }

        /// <summary>
        /// Virtual occurrence fallback: recurrenceIdLocal plus the parent's rule duration.
        /// </summary>
        public DateTime EndLocal
        {
            get
            {
                if (parentItem != null)
                {
                    if (dataObject == null || dataObject.EndLocal == DateTime.MinValue)
                    {
                        return recurrenceIdLocal + parentItem.dataObject.Recurrence.RecurrenceDuration;
                    }
                }

                return dataObject.EndLocal;
            }
            set
            {
                // Converts from the local zone into the end zone and goes through the End setter.
                End = TimeZoneInfo.Local.ConvertTimeToTimeZone(value, EndTimeZone);
            }
        }

        /// <summary>
        /// For occurrences and overrides the fallback is the recurrence id's zone.
        /// </summary>
        public TimeZoneInfo EndTimeZone
        {
            get
            {
                if (parentItem != null)
                {
                    if (dataObject == null || dataObject.StartTimeZone == null)
                    {
                        return RecurrenceIdTimeZone;
                    }
                }

                return dataObject.EndTimeZone;
            }
            set
            {
                if (!EndTimeZone.Equals(value))
                {
                    var utc = EndTimeZone.ConvertTimeToUtc(End);

                    SetupRepository();

                    BeginUpdate();

                    dataObject.EndTimeZone = value;
                    dataObject.EndUtc = utc;
                    dataObject.EndLocal = EndTimeZone.ConvertTimeToLocalTimeZone(End);

                    // Like "startTzId", "endTzId" counts as a recurrence-invalidating change in
                    // Modify.
                    UpdateField(this, "endTzId", "endUtc");

                    EndUpdate();
                }
            }
        }

        public bool IsAllDay
        {
            get
            {
                return ScheduleUtils.IsAllDay(this);
            }
        }

        public IRecurringItem ParentItem
        {
            get
            {
                return parentItem;
            }
        }

        /// <summary>
        /// The order of the checks decides the kind: no record means a virtual occurrence, a record
        /// with a parent means an override, and otherwise the stored type (single or recurring) is
        /// used.
        /// </summary>
        public RecurringItemType Type
        {
            get
            {
                if (dataObject == null)
                {
                    return RecurringItemType.Occurrence;
                }

                if (parentItem != null)
                {
                    return RecurringItemType.Overriden;
                }

                return dataObject.Type;
            }
        }

        /// <summary>
        /// Occurrences and overrides have no rule of their own, so access throws; use the parent's
        /// rule instead.
        /// </summary>
        public ScheduleRecurrenceRule<TItem> Recurrence
        {
            get
            {
                if (parentItem != null)
                {
                    throw new InvalidOperationException(MailClient.Resources.Storage.Application.Schedule.CannotAccessRecurrence2);
                }

                return recurrence;
            }
        }

        IRecurrenceRule IRecurringItem.Recurrence
        {
            get
            {
                if (parentItem != null)
                {
                    throw new InvalidOperationException(MailClient.Resources.Storage.Application.Schedule.CannotAccessRecurrence);
                }

                return recurrence;
            }
        }

        /// <summary>
        /// The recurrence id is fixed when the item is created, so every setter throws. A stored
        /// record supplies its own value; a virtual occurrence uses the constructor's value.
        /// </summary>
        public DateTime RecurrenceId
        {
            get
            {
                if (dataObject == null)
                {
                    return recurrenceId;
                }

                return dataObject.RecurrenceId;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public DateTime RecurrenceIdUtc
        {
            get
            {
                if (dataObject == null)
                {
                    return recurrenceIdUtc;
                }

                return dataObject.RecurrenceIdUtc;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public TimeZoneInfo RecurrenceIdTimeZone
        {
            get
            {
                if (dataObject == null)
                {
                    return recurrenceIdTimeZone;
                }

                return dataObject.RecurrenceIdTimeZone;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Created on first access; Add and Remove also force creation before using the field.
        /// </summary>
        public System.Collections.Generic.ICollection<IAttachment> Attachments
        {
            get
            {
                if (attachments == null)
                {
                    attachments = new ScheduleAttachmentItemCollection<TItem>(this as TItem);
                }

                return attachments;
            }
        }

        /// <summary>
        /// Created on first access; HasCategory reads its count, which creates it.
        /// </summary>
        public ItemCategoryCollection Categories
        {
            get
            {
                if (categories == null)
                {
                    categories = new ItemCategoryCollection(this);
                }

                return categories;
            }
        }

        /// <summary>
        /// Created on first access; SetupRepository creates it too before preparing its records.
        /// </summary>
        public System.Collections.Generic.ICollection<MailClient.Categories.ICategoryRelation> CategoryRelations
        {
            get
            {
                if (categoryRelations == null)
                {
                    categoryRelations = new ScheduleCategoryRelationCollection<TItem>(this as TItem);
                }

                return categoryRelations;
            }
        }

        public abstract CategoryParentTypes CategoryParentType
        {
            get;
        }

        public abstract AttachmentsItemType AttachmentsItemType
        {
            get;
        }

        /// <summary>
        /// Orders occurrences and overrides ahead of plain items. Occurrences of the same series
        /// are ordered by recurrence id, others by parent Oid. The Oid differences are cast to int,
        /// so large Oid gaps can wrap around and flip the sign.
        /// </summary>
        public override int CompareTo(TItem other)
        {
            // Occurrences of the same series are ordered by descending UTC recurrence id: with
            // this at 09:00 and other at 10:00 the result is positive, so this comes after other.
            // The Oid differences likewise order larger Oids first.
            if (parentItem != null && other.parentItem != null)
            {
                if (other.parentItem.dataObject.Oid == parentItem.dataObject.Oid)
                {
                    return other.RecurrenceIdUtc.CompareTo(RecurrenceIdUtc);
                }

                return (int)(other.parentItem.dataObject.Oid - parentItem.dataObject.Oid);
            }

            if (parentItem != null)
            {
                return -1;
            }

            if (other.parentItem != null)
            {
                return 1;
            }

            return (int)(other.dataObject.Oid - dataObject.Oid);
        }

        /// <summary>
        /// Equality follows CompareTo: items with the same Oid are equal, and so are two
        /// occurrences of one series with the same UTC recurrence id.
        /// </summary>
        public override bool Equals(object obj)
        {
            var item = obj as TItem;

            if (item != null)
            {
                return CompareTo(item) == 0;
            }

            return base.Equals(obj);
        }

        /// <summary>
        /// Occurrences and overrides hash by the parent's Oid. That keeps them consistent with
        /// Equals across one series.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)(parentItem != null ? parentItem.dataObject : dataObject).Oid;
        }

        /// <summary>
        /// An occurrence is identified by its parent Oid and UTC recurrence ticks; for example
        /// parent 42 with ticks 1000 gives "42-1000". GetKeyFromObject uses this text when no sort
        /// field is given.
        /// </summary>
        public override string ToString()
        {
            if (parentItem != null)
            {
                return parentItem.dataObject.Oid + "-" + RecurrenceIdUtc.Ticks.ToString(CultureInfo.InvariantCulture);
            }

            return base.ToString();
        }

        /// <summary>
        /// Adding a dependent object to a virtual occurrence first gives it a record of its own.
        /// </summary>
        internal override void UpdateAdd(object addedObject)
        {
            SetupRepository();

            base.UpdateAdd(addedObject);
        }

        /// <summary>
        /// Removing works the same way, making sure a record exists first.
        /// </summary>
        internal override void UpdateRemove(object removedObject)
        {
            SetupRepository();

            base.UpdateRemove(removedObject);
        }

        /// <summary>
        /// Every update starts here, so any edit of a virtual occurrence, including reminder calls,
        /// first turns it into a stored override.
        /// </summary>
        public override void BeginUpdate()
        {
            SetupRepository();

            base.BeginUpdate();
        }

        /// <summary>
        /// Scheduling runs only when the base reports true for this EndUpdate, so nested update
        /// pairs don't send actions part-way through.
        /// </summary>
        public override bool EndUpdate()
        {
            if (base.EndUpdate())
            {
                PerformScheduling();

                return true;
            }

            return false;
        }

        /// <summary>
        /// For items that aren't series, an end not after the start is moved to 30 minutes after
        /// the start: Start 10:00 and End 09:00 give End 10:30. A series with a negative duration
        /// has its start moved back and its duration negated: start 10:00 with -1h becomes 09:00
        /// with 1h, covering the same span.
        /// </summary>
        public override void Validate()
        {
            if (Type != RecurringItemType.Recurring)
            {
                if (StartUtc != DateTime.MinValue && EndUtc != DateTime.MinValue && StartUtc >= EndUtc)
                {
                    EndUtc = dataObject.StartUtc.AddMinutes(30);
                }
            }
            else
            {
                var recurrenceDuration = Recurrence.RecurrenceDuration;

                if (recurrenceDuration.Ticks < 0)
                {
                    Recurrence.RecurrenceStart = Recurrence.RecurrenceStart + Recurrence.RecurrenceDuration;
                    Recurrence.RecurrenceDuration = Recurrence.RecurrenceDuration.Negate();
                }
            }

            base.Validate();
        }

        /// <summary>
        /// Handles each recorded change by its object type: the item itself, an attendee, an
        /// attachment or a category relation. For a saved item (Oid not 0) each branch also derives
        /// scheduling actions. Any other object type throws.
        /// </summary>
        protected override void Modify(ItemUpdateAction action)
        {
            if (action.UpdatedObject is TItem)
            {
                // When the change already sets nextReminder, as snoozing does, none of the
                // branches below recompute it.
                bool remindedGiven = action.Fields.Contains("nextReminder");

                // A top-level item whose rule or zones changed loses its stored overrides and its
                // exception list. Its overridden ids are cleared unless this same change sets
                // them. Rule boundaries are recomputed for series, and the reminder is recomputed
                // from now.
                if (parentItem == null && IsRecurrenceInvalidatingChange(action.Fields))
                {
                    if (Recurrence.OverriddenRecurrenceIds.Length > 0)
                    {
                        ResetOverriden();
                    }

                    Recurrence.ExceptionRecurrenceIds = new System.DateTime[0];

                    if (!action.Fields.Contains("overriddenRecurrenceIds"))
                    {
                        Recurrence.OverriddenRecurrenceIds = new System.DateTime[0];
                    }

                    if (Type == RecurringItemType.Recurring)
                    {
                        recurrence.CalculateRuleBoundaries();
                    }

                    if (!remindedGiven)
                    {
                        // false writes the reminder fields without opening another
                        // BeginUpdate/EndUpdate pair.
                        UpdateNextReminder(DateTime.Now, false);
                    }
                }
                else if (Type == RecurringItemType.Recurring)
                {
                    bool reminded = false;

                    // A new advance on a series recomputes the reminder of each stored override.
                    // Each search starts from the series' reminded occurrence in local time if
                    // that is still ahead, otherwise from now.
                    if (action.Fields.Contains("reminderAdvance"))
                    {

                        if (dataObject.Oid != 0)
                        {
                            using (var exceptions = items.GetEnumerator(new QueryDefinition(new BooleanQuery(true,
                            new FieldQuery("parent", Convert.ToString(dataObject.Oid, CultureInfo.InvariantCulture), FieldQuery.QueryMatchType.Equal),
                            new NotQuery(new FieldQuery("flags", ((long)ScheduleObjectFlags.IsException).ToString(CultureInfo.InvariantCulture), FieldQuery.QueryMatchType.BitAnd))
                            ))))
                            {
                                while (exceptions.MoveNext())
                                {
                                    var recurrenceIdLocal = StartTimeZone.ConvertTimeToLocalTimeZone(Recurrence.NextRemindedOccurrence);

                                    exceptions.Current.UpdateNextReminder(recurrenceIdLocal > DateTime.Now ? recurrenceIdLocal : DateTime.Now);
                                }
                            }
                        }

                        reminded = true;
                    }

                    // Changed override or exception lists change which occurrences exist, so the
                    // rule boundaries and the reminder are recomputed.
                    if (action.Fields.Contains("overriddenRecurrenceIds") || action.Fields.Contains("exceptionRecurrenceIds"))
                    {
                        recurrence.CalculateRuleBoundaries();

                        reminded = true;
                    }

                    if (!remindedGiven && reminded)
                    {
                        var recurrenceIdLocal = StartTimeZone.ConvertTimeToLocalTimeZone(Recurrence.NextRemindedOccurrence);

                        UpdateNextReminder(recurrenceIdLocal > DateTime.Now ? recurrenceIdLocal : DateTime.Now, false);
                    }
                }
                else
                {
                    // Single items and overrides only need a new reminder when the start or the
                    // advance changed.
                    if (!remindedGiven && (action.Fields.Contains("start") || action.Fields.Contains("reminderAdvance")))
                    {
                        UpdateNextReminder(DateTime.Now, false);
                    }
                }

                // Only saved items produce scheduling actions; a new item is announced through
                // PerformInitialScheduling instead.
                if (dataObject.Oid != 0)
                {
                    SchedulingUpdateOnModify(action);
                }

                base.Modify(action);
            }
            else if (action.UpdatedObject is Attendee<TItem>)
            {
                if (dataObject.Oid != 0)
                {
                    SchedulingUpdateOnModify(action);
                }

                // When the repository isn't an IScheduleRepository, the null-conditional call
                // skips storing the attendee change.
                ScheduleRepository?.ModifyAttendee(dataObject, new MailClient.Storage.Data.Attendee[] { (action.UpdatedObject as Attendee<TItem>).dataObject }, action.Fields);
            }
            else if (action.UpdatedObject is AttachmentItem<TItem, IScheduleRepositoryItem>)
            {
                if (dataObject.Oid != 0)
                {
                    SchedulingUpdateOnModify(action);
                }

                (action.UpdatedObject as AttachmentItem<TItem, IScheduleRepositoryItem>).Modify(action);
            }
            else if (action.UpdatedObject is CategoryRelationItem<TItem, IScheduleRepositoryItem>)
            {
                if (dataObject.Oid != 0)
                {
                    SchedulingUpdateOnModify(action);
                }

                (action.UpdatedObject as CategoryRelationItem<TItem, IScheduleRepositoryItem>).Modify(action);
            }
            else
            {
                throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Attaches the new dependent record to this item's record and queues scheduling actions
        /// for saved items. The records returned by the data object replace the wrapper's record,
        /// and the wrapper is pointed at this item.
        /// </summary>
        protected override void Add(ItemUpdateAction action)
        {
            if (action.UpdatedObject is Attendee<TItem>)
            {
                var attendee = action.UpdatedObject as Attendee<TItem>;

                foreach (var item in dataObject.AddAttendee(new MailClient.Storage.Data.Attendee[] { attendee.dataObject }))
                {
                    attendee.dataObject = item;
                    attendee.parentItem = this as TItem;
                }
            }
            else if (action.UpdatedObject is AttachmentItem<TItem, IScheduleRepositoryItem>)
            {
                // Reading Attachments forces the lazy collection to exist, because the field is
                // used directly next.
                var binForceInit = Attachments;

                attachments.AddAttachment(action);

                // SetFlags is used because the Flags setter refuses changes to the HasAttachments
                // bit.
                SetFlags(Flags | ScheduleObjectFlags.HasAttachments);
            }
            else if (action.UpdatedObject is CategoryRelationItem<TItem, IScheduleRepositoryItem>)
            {
                var categoryRelation = action.UpdatedObject as CategoryRelationItem<TItem, IScheduleRepositoryItem>;

                foreach (var item in dataObject.AddCategoryRelation(new MailClient.Storage.Data.CategoryRelation[] { categoryRelation.dataObject }))
                {
                    categoryRelation.dataObject = item;
                    categoryRelation.parentItem = this as TItem;
                }
            }
            else
            {
                throw new System.NotImplementedException();
            }

            if (dataObject.Oid != 0)
            {
                SchedulingUpdateOnDependentItemAdd(action);
            }
        }

        /// <summary>
        /// Removes the dependent record and notifies the matching collection if it has been
        /// created. For attachments, the HasAttachments flag is cleared once none remain.
        /// </summary>
        protected override void Remove(ItemUpdateAction action)
        {
            Attendee<TItem> attendee;

            if ((attendee = action.UpdatedObject as Attendee<TItem>) != null)
            {
                dataObject.RemoveAttendee(new MailClient.Storage.Data.Attendee[] { attendee.dataObject });

                if (attendees != null)
                {
                    attendees.DependentObjectRemoved(attendee.dataObject);
                }
            }
            else if (action.UpdatedObject is AttachmentItem<TItem, IScheduleRepositoryItem>)
            {
                // Forces the attachment collection to exist before it is used, as in Add.
                var binForceInit = Attachments;

                attachments.RemoveAttachment(action);

                if (attachments.Count == 0)
                {
                    SetFlags(Flags & ~ScheduleObjectFlags.HasAttachments);
                }
            }
            else
            {
                CategoryRelationItem<TItem, MailClient.Storage.Data.IScheduleRepositoryItem> ccr;

                if ((ccr = action.UpdatedObject as CategoryRelationItem<TItem, MailClient.Storage.Data.IScheduleRepositoryItem>) != null)
                {
                    dataObject.RemoveCategoryRelation(new MailClient.Storage.Data.CategoryRelation[] { ccr.dataObject });

                    if (categoryRelations != null)
                    {
                        categoryRelations.DependentObjectRemoved(ccr.dataObject);
                    }
                }
                else
                {
                    throw new System.NotImplementedException();
                }
            }

            if (dataObject.Oid != 0)
            {
                SchedulingUpdateOnDependentItemRemove(action);
            }
        }

        /// <summary>
        /// Deletes the series' stored overrides, found by the same parent-and-not-exception query
        /// used elsewhere. A synchronizer, when present, gets them first; local records are removed
        /// unless it reports RemovePending. Without a repository only the overridden id list is
        /// cleared.
        /// </summary>
        private void ResetOverriden()
        {
            if (Repository != null)
            {
                List<IScheduleRepositoryItem> exceptions = new List<IScheduleRepositoryItem>();

                foreach (IScheduleRepositoryItem item in Repository.Find(new QueryDefinition(new BooleanQuery(true,
                    new FieldQuery("parent", Convert.ToString(DataObject.Oid, CultureInfo.InvariantCulture),
                        FieldQuery.QueryMatchType.Equal),
                        new NotQuery(new FieldQuery("flags", ((long)ScheduleObjectFlags.IsException).ToString(CultureInfo.InvariantCulture), FieldQuery.QueryMatchType.BitAnd))))))
                {
                    exceptions.Add(item);
                }

                bool remove = true;

                if (items.ItemSynchronizer != null)
                {
                    remove = items.ItemSynchronizer.Remove(Folder, exceptions) != RemoveResult.RemovePending;
                }

                if (remove)
                {
                    Repository.Remove(exceptions);
                }
            }
            else
            {
                Recurrence.OverriddenRecurrenceIds = new DateTime[0];
            }
        }

        /// <summary>
        /// Does nothing unless a reminder is set (advance not -1 tick); in that case a default
        /// NextReminder is turned into MaxValue. A single item or override reminds only if it
        /// starts at or after the range: StartLocal 15:00, range 14:00, StartUtc 13:00 and a
        /// 15-minute advance give 12:45 UTC. Past items get MaxValue.
        /// </summary>
        internal void UpdateNextReminder(DateTime remindedStartRange, bool invokeUpdate)
        {
            if (ReminderAdvance.Ticks != -1)
            {
                DateTime nextReminder = DateTime.MaxValue;

                if (invokeUpdate)
                {
                    BeginUpdate();
                }

                if (Type == RecurringItemType.Single || Type == RecurringItemType.Overriden)
                {
                    if (StartLocal >= remindedStartRange)
                    {
                        nextReminder = StartUtc - ReminderAdvance;
                    }
                }
                else if (Type == RecurringItemType.Recurring)
                {
                    // Asks the rule for at most one occurrence from the range onward, passing the
                    // overridden ids so those occurrences aren't picked, since their overrides
                    // hold their own reminders.
                    var nextReminderOccurrences = Recurrence.GenerateOccurrences(new TimeInterval[] { new TimeInterval(remindedStartRange, DateTime.MaxValue) }, recurrence.OverriddenRecurrenceIds, 1, false);

                    if (nextReminderOccurrences.Count > 0)
                    {
                        // The occurrence time is in the series start zone; the advance is
                        // subtracted there before converting to UTC. For example 10:00 in UTC+2
                        // with a 30-minute advance gives 07:30 UTC.
                        dataObject.NextReminder = StartTimeZone.ConvertTimeToUtc(nextReminderOccurrences[0] - ReminderAdvance);
                        dataObject.Recurrence.NextRemindedOccurrence = nextReminderOccurrences[0];

                        UpdateField(this, "nextReminder", "nextRemindedOccurrence");

                        if (invokeUpdate)
                        {
                            EndUpdate();
                        }

                        // This path ends its own update and returns early, so the shared write
                        // below is skipped.
                        return;
                    }
                    else
                    {
                        nextReminder = DateTime.MaxValue;
                    }
                }

                // The field is written and reported only when the value changed, so no update is
                // recorded when nothing moved.
                if (nextReminder != dataObject.NextReminder)
                {
                    dataObject.NextReminder = nextReminder;
                    UpdateField(this, "nextReminder");
                }

                if (invokeUpdate)
                {
                    EndUpdate();
                }
            }
            else if (NextReminder == default(DateTime))
            {
                NextReminder = DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Stored account ids are parsed as integers. Occurrences and overrides use the parent's
        /// id, because SetupRepository creates overrides with a null account id.
        /// </summary>
        public IAccount Account
        {
            get
            {
                if (parentItem != null)
                {
                    return AccountManager.Instance.LocalAccounts.GetAccountById(int.Parse(parentItem.dataObject.AccountId));
                }

                return AccountManager.Instance.LocalAccounts.GetAccountById(int.Parse(dataObject.AccountId));
            }
        }

        /// <summary>
        /// A virtual occurrence reads the parent's flags. The setter refuses any change to the
        /// HasAttachments bit, which only Add and Remove maintain through SetFlags.
        /// </summary>
        public ScheduleObjectFlags Flags
        {
            get
            {
                if (dataObject != null)
                {
                    return dataObject.Flags;
                }

                return parentItem.dataObject.Flags;
            }
            set
            {
                if (Flags != value)
                {
                    if ((Flags & ScheduleObjectFlags.HasAttachments) != (value & ScheduleObjectFlags.HasAttachments))
                    {
                        throw new OperationException(MailClient.Resources.Storage.Application.Schedule.InvalidOperation);
                    }

                    SetFlags(value);
                }
            }
        }

        /// <summary>
        /// Sets or clears one bit through the Flags setter, which leaves HasAttachments as it is.
        /// </summary>
        public bool Flagged
        {
            get
            {
                return (Flags & ScheduleObjectFlags.Flagged) != 0;
            }
            set
            {
                if (value)
                {
                    Flags |= ScheduleObjectFlags.Flagged;
                }
                else
                {
                    Flags &= ~ScheduleObjectFlags.Flagged;
                }
            }
        }

        /// <summary>
        /// An override or occurrence counts as having attachments when its own flag or its parent's
        /// flag is set.
        /// </summary>
        public bool HasAttachments
        {
            get
            {
                bool hasAttachments = (Flags & ScheduleObjectFlags.HasAttachments) != 0;

                if (parentItem != null)
                {
                    hasAttachments |= parentItem.HasAttachments;
                }

                return hasAttachments;
            }
        }

        public bool HasCategory
        {
            get
            {
                return Categories.Count > 0;
            }
        }

        /// <summary>
        /// Each local mail account is checked against every attendee address and against the
        /// organizer address, ignoring case. An organizer match returns at once; otherwise the last
        /// account matching an attendee makes the role Attendee, and no match gives Independent. If
        /// account A is an attendee and account B the organizer, the result is Organizer with
        /// account B, while matchedAttendee may still hold A's attendee.
        /// </summary>
        public ScheduleUserRole GetScheduleUserRole(out MailAccount matchedAccount, out IAttendee matchedAttendee)
        {
            matchedAccount = null;
            matchedAttendee = null;

            foreach (var account in AccountManager.Instance.LocalAccounts)
            {
                var mailAccount = account as MailAccount;

                if (mailAccount != null)
                {
                    foreach (var enlistedAttendee in Attendees)
                    {
                        if (mailAccount.MailConfiguration.EmailAddress.Address.Equals(enlistedAttendee.AttendeeAddress, StringComparison.InvariantCultureIgnoreCase))
                        {
                            matchedAccount = mailAccount;
                            matchedAttendee = enlistedAttendee;
                            // This break leaves only the attendee loop; the organizer check below
                            // still runs for this account.
                            break;
                        }
                    }

                    if (mailAccount.MailConfiguration.EmailAddress.Address.Equals(OrganizerAddress, StringComparison.InvariantCultureIgnoreCase))
                    {
                        matchedAccount = mailAccount;

                        return ScheduleUserRole.Organizer;
                    }
                }
            }

            if (matchedAttendee != null)
            {
                return ScheduleUserRole.Attendee;
            }

            return ScheduleUserRole.Independent;
        }

        /// <summary>
        /// Works through the queued actions once the outermost update ends. The role is computed
        /// once for the whole queue. Independent items drop every action without sending anything.
        /// </summary>
        public void PerformScheduling()
        {
            lock (instanceLock)
            {
                if (performingScheduling)
                {
                    return;
                }

                performingScheduling = true;

                if (actions.Count > 0)
                {
                    MailAccount account;
                    IAttendee myAttendee;
                    var role = GetScheduleUserRole(out account, out myAttendee);

                    switch (role)
                    {
                        case ScheduleUserRole.Attendee:
                        case ScheduleUserRole.Organizer:
                            {
                                var imipContext = new ItipContext(items as ItipStore, (MailAddress)account.MailConfiguration.EmailAddress.Address);

                                while (actions.Count > 0)
                                {
                                    var action = actions[0];

                                    // Skips an invitation or cancellation when nobody else is
                                    // invited: if the user is one of the attendees, at least two
                                    // are needed, otherwise one. Per-attendee requests or
                                    // cancellations aimed at the organizer's own address are
                                    // skipped too.
                                    if ((action.Type == ItipActionType.Request || action.Type == ItipActionType.Cancel) && (myAttendee != null ? Attendees.Count < 2 : Attendees.Count < 1) ||
                                        (action.Type == ItipActionType.RequestAttendee || action.Type == ItipActionType.CancelAttendee) && action.CalendarUser.Address.Equals(OrganizerAddress, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        actions.RemoveAt(0);

                                        continue;
                                    }

                                    // The user is asked for each action. A declined or failed
                                    // action is still removed, so the loop always reaches the end
                                    // of the queue.
                                    if (CommonOperations.ShowImipActionChoiceDialog(this, action))
                                    {
                                        try
                                        {
                                            ImipProcessor.PerformAction(this, action, imipContext, account);
                                        }
                                        catch (MailExceptions.Exception ex)
                                        {
                                            // Mail errors are reported to the user as a warning,
                                            // and processing carries on with the next action.
                                            MessageBox.Show(ex.Message, MailClient.Resources.UI.Forms.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                        }
                                    }

                                    actions.RemoveAt(0);
                                }
                            }
                            break;
                        default:
                            actions.Clear();
                            break;
                    }
                }

                performingScheduling = false;
            }
        }

        /// <summary>
        /// For a new item: an organizer queues a full request, then the queue is processed. For
        /// other roles PerformScheduling just clears any queued actions.
        /// </summary>
        public void PerformInitialScheduling()
        {
            MailAccount account;
            IAttendee myAttendee;
            var role = GetScheduleUserRole(out account, out myAttendee);

            if (role == ScheduleUserRole.Organizer)
            {
                AddSchedulingAction(new ItipAction(ItipActionType.Request));
            }

            PerformScheduling();
        }

        /// <summary>
        /// Sets both values inside one update so that scheduling runs once, after both have
        /// changed. An end not after the start throws; for example start 10:00 and end 09:00. Start
        /// is written before End.
        /// </summary>
        public void SetStartAndEnd(DateTime start, DateTime end)
        {
            if (start >= end)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (Type == RecurringItemType.Recurring)
            {
                throw new InvalidOperationException(MailClient.Resources.Storage.Application.Schedule.CannotSetStartAndEndOf);
            }

            if (Start != start || End != end)
            {
                // Creates the override record first if this is a virtual occurrence.
                SetupRepository();

                BeginUpdate();

                Start = start;
                End = end;

                EndUpdate();
            }
        }

        /// <summary>
        /// Same checks as SetStartAndEnd, but with UTC values written through StartUtc and EndUtc.
        /// </summary>
        public void SetStartAndEndUtc(DateTime start, DateTime end)
        {
            if (start >= end)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (Type == RecurringItemType.Recurring)
            {
                throw new InvalidOperationException(MailClient.Resources.Storage.Application.Schedule.CannotSetStartAndEndOf);
            }

            if (StartUtc != start || EndUtc != end)
            {
                BeginUpdate();

                StartUtc = start;
                EndUtc = end;

                EndUpdate();
            }
        }

        /// <summary>
        /// Writes local times through StartLocal and EndLocal; unlike the other two setters there
        /// is no start-before-end check here.
        /// </summary>
        public void SetStartAndEndLocal(DateTime start, DateTime end)
        {
            if (Type == RecurringItemType.Recurring)
            {
                throw new InvalidOperationException(MailClient.Resources.Storage.Application.Schedule.CannotSetStartAndEndOf);
            }

            if (StartLocal != start || EndLocal != end)
            {
                BeginUpdate();

                StartLocal = start;
                EndLocal = end;

                EndUpdate();
            }
        }

        /// <summary>
        /// Gives a single item or series a new uid by creating it in the stored calendar's first
        /// component and copying it into ComponentUid. The record is changed directly, without an
        /// update pair or UpdateField.
        /// </summary>
        public void ResetUid()
        {
            if (Type == RecurringItemType.Recurring || Type == RecurringItemType.Single)
            {
                if (dataObject.Calendar != null)
                {
                    ScheduleComponent eventComponent = dataObject.Calendar.GetFirstScheduleComponent();

                    eventComponent.CreateUid();

                    dataObject.ComponentUid = eventComponent.Uid;
                }
            }
        }

        /// <summary>
        /// Maps a sort field to a comparable key from this item's effective values; a null field
        /// uses ToString and an unknown field throws.
        /// </summary>
        public override IComparable GetKeyFromObject(SortField field)
        {
            if (field == null)
            {
                return ToString();
            }

            if (field.Expression.Equals(ScheduleSort.Start.Expression))
            {
                return Start;
            }

            if (field.Expression.Equals(ScheduleSort.End.Expression))
            {
                return End;
            }

            if (field.Expression.Equals(ScheduleSort.Summary.Expression))
            {
                return Summary;
            }

            if (field.Expression.Equals(ScheduleSort.Created.Expression))
            {
                return Created;
            }

            if (field.Expression.Equals(ScheduleSort.Account.Expression))
            {
                return Account.Configuration.ConfigurationUID;
            }

            if (field.Expression.Equals(ScheduleSort.Description.Expression))
            {
                return Description;
            }

            if (field.Expression.Equals(ScheduleSort.Location.Expression))
            {
                return Location;
            }

            if (field.Expression.Equals(ScheduleSort.Flagged.Expression))
            {
                // The key is 0 for unflagged items and the Flagged bit's value otherwise.
                return (long)(Flags & ScheduleObjectFlags.Flagged);
            }

            if (field.Expression.Equals(ScheduleSort.Type.Expression))
            {
                return (long)Type;
            }

            if (field.Expression.Equals(ScheduleSort.Folder.Expression))
            {
                return FolderSort.GetFolderSortKey(Folder);
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Turns a virtual occurrence into a stored override; for items without a parent it does
        /// nothing. The parent's record lock and the null check inside it make the work happen once
        /// per occurrence object. The parent's update stays open for the whole step, so its changes
        /// are completed by one parent EndUpdate.
        /// </summary>
        internal void SetupRepository()
        {
            if (parentItem == null)
            {
                return;
            }

            lock (parentItem.dataObject.InstanceLock)
            {
                if (dataObject == null)
                {
                    parentItem.BeginUpdate();

                    // The recurrence id is expressed in the parent's start zone, the zone the
                    // parent's rule uses. For example 09:00 in UTC+1 becomes 10:00 for a UTC+2
                    // parent.
                    var overriddenRecurrenceId = recurrenceIdTimeZone.ConvertTimeToTimeZone(RecurrenceId, parentItem.StartTimeZone);

                    // Array.Find returns default(DateTime) when there is no match, so a new id is
                    // added only when it isn't already listed.
                    if (Array.Find(parentItem.Recurrence.OverriddenRecurrenceIds, item => item == overriddenRecurrenceId) == default(System.DateTime))
                    {
                        //Copy old
                        var oldExceptions = parentItem.Recurrence.OverriddenRecurrenceIds;

                        //Add new
                        var newExceptions = new DateTime[oldExceptions.Length + 1];

                        Array.Copy(oldExceptions, newExceptions, oldExceptions.Length);

                        newExceptions[newExceptions.Length - 1] = recurrenceIdTimeZone.ConvertTimeToTimeZone(RecurrenceId, parentItem.StartTimeZone);

                        // The new list is kept sorted after the id is appended.
                        Array.Sort(newExceptions);

                        parentItem.Recurrence.OverriddenRecurrenceIds = newExceptions;

                        // Now that this occurrence is excluded from the rule's occurrences, the
                        // parent's next reminder is recomputed, starting from its reminded
                        // occurrence in local time.
                        parentItem.UpdateNextReminder(parentItem.StartTimeZone.ConvertTimeToLocalTimeZone(parentItem.Recurrence.NextRemindedOccurrence));
                    }

                    // Text fields, class, categories and account are null, transparency is None
                    // and the advance is zero. The getters read each of these as "inherit from the
                    // parent". Start and end come from the recurrence id and the parent's
                    // duration.
                    dataObject = new ScheduleRepositoryItem(parentItem.dataObject.Oid, 0, RecurringItemType.Overriden, null,
                        DateTime.UtcNow, //created
                        recurrenceId, //start
                        recurrenceIdUtc, //startUtc
                        recurrenceIdLocal, //startLocal
                        recurrenceIdTimeZone.TimeZoneId, //startTzId
                        recurrenceIdTimeZone, //startTimeZone
                        recurrenceId + parentItem.dataObject.Recurrence.RecurrenceDuration, //end
                        recurrenceIdUtc + parentItem.dataObject.Recurrence.RecurrenceDuration, //endUtc
                        recurrenceIdLocal + parentItem.dataObject.Recurrence.RecurrenceDuration, //endLocal
                        recurrenceIdTimeZone.TimeZoneId, //endTzId
                        recurrenceIdTimeZone, //endTimeZone
                        new DateTime(), //completed
                        null, //summary
                        null, //description
                        null, //location
                        null, //attendees
                        null, //organizerDisplayName
                        null, //organizerAddress
                        null, //class
                        null, //categories
                        ScheduleTransparency.None, //transparency
                        new TimeSpan(0), //reminderAdvance
                        DateTime.MinValue, //nextReminder
                        0, //percentCompleted - not supported
                        0, //status - not supported
                        parentItem.ComponentUid, //ComponentUid
                        0, //ComponentSequence
                        DateTime.MinValue, //ComponentDtStamp
                        null, //Calendar
                        recurrenceId, //RecurrenceId
                        recurrenceIdUtc, //RecurrenceIdUtc
                        recurrenceIdTimeZone.TimeZoneId, //RecurrenceIdTimeZone.TimeZoneId
                        recurrenceIdTimeZone, //RecurrenceIdTimeZone
                        null, //AccountId
                        0, //TreeId
                        null, //UniqueId
                        null, //VersionId
                        0, //ConversationTreeId
                        0 //TreeLastModified
                        );

                    //recalculate next reminder if neccessary
                    UpdateNextReminder(DateTime.Now);

                    // The item is added to the store only after its record exists.
                    items.Add(this as TItem);

                    if (attendees == null)
                    {
                        attendees = new AttendeeCollection<TItem>(this as TItem);
                    }

                    // The dependent collections are created if needed and their records are
                    // prepared for the new record.
                    attendees.SetupRepository();

                    if (categoryRelations == null)
                    {
                        categoryRelations = new ScheduleCategoryRelationCollection<TItem>(this as TItem);
                    }

                    categoryRelations.SetupRepository();

                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Copies the rule's start and end boundaries into the series' Start and End. Only fields
        /// whose values changed are reported; the local copies are refreshed every time but aren't
        /// reported.
        /// </summary>
        protected void recurrence_BoundariesChanged(object sender, ItemBoundaryArgs e)
        {
            BeginUpdate();

            var fields = new System.Collections.Generic.List<string>();

            if (dataObject.Start != e.StartBoundary)
            {
                dataObject.Start = e.StartBoundary;

                fields.Add("start");
            }

            var utc = StartTimeZone.ConvertTimeToUtc(dataObject.Start);

            if (dataObject.StartUtc != utc)
            {
                dataObject.StartUtc = utc;

                fields.Add("startUtc");
            }

            dataObject.StartLocal = StartTimeZone.ConvertTimeToLocalTimeZone(dataObject.Start);

            // At this step the variable named utc holds the end boundary converted into
            // EndTimeZone, not a UTC value.
            utc = StartTimeZone.ConvertTimeToTimeZone(e.EndBoundary, EndTimeZone);

            if (dataObject.End != utc)
            {
                dataObject.End = utc;

                fields.Add("end");
            }

            utc = EndTimeZone.ConvertTimeToUtc(dataObject.End);

            if (dataObject.EndUtc != utc)
            {
                dataObject.EndUtc = utc;

                fields.Add("endUtc");
            }

            dataObject.EndLocal = EndTimeZone.ConvertTimeToLocalTimeZone(dataObject.End);

            if (fields.Count > 0)
            {
                // Nothing is reported when neither boundary moved, but the update pair still runs.
                UpdateField(this, fields.ToArray());
            }

            EndUpdate();
        }

        /// <summary>
        /// Writes the flags without the HasAttachments check the Flags setter applies, which is
        /// what lets Add and Remove change that bit.
        /// </summary>
        protected void SetFlags(ScheduleObjectFlags flags)
        {
            SetupRepository();

            BeginUpdate();

            dataObject.Flags = flags;
            UpdateField(this, "flags");

            EndUpdate();
        }

        /// <summary>
        /// Calls nest: each SuspendScheduling needs its own ResumeScheduling before actions are
        /// queued again.
        /// </summary>
        internal void SuspendScheduling()
        {
            lock (instanceLock)
            {
                suspendSchedulingCount++;
            }
        }

        internal void ResumeScheduling()
        {
            lock (instanceLock)
            {
                // The counter never goes below zero, so an extra resume has no effect.
                if (suspendSchedulingCount > 0)
                {
                    suspendSchedulingCount--;
                }
            }
        }

        /// <summary>
        /// Merges a new action into the queue so that the queue holds no redundant or conflicting
        /// entries; while scheduling is suspended the action is dropped. Action types not handled
        /// below are ignored.
        /// </summary>
        protected void AddSchedulingAction(ItipAction action)
        {
            if (suspendSchedulingCount == 0)
            {
                if (action.Type == ItipActionType.Request)
                {
                    // A full request asks every attendee except the organizer to respond again.
                    // This reset happens even when a request is already queued.
                    foreach (IAttendee enlisted in Attendees)
                    {
                        if (!enlisted.AttendeeAddress.Equals(OrganizerAddress, StringComparison.InvariantCultureIgnoreCase))
                        {
                            enlisted.Rsvp = true;
                            enlisted.PartStatus = new AttendeePartStatus(StandardAttendeePartStatus.NeedsAction);
                        }
                    }

                    // One full request or cancellation covers everything, so a second request
                    // isn't queued. Queued per-attendee requests are dropped, and the calendar is
                    // rebuilt (raising its sequence if values changed) before the request is
                    // queued.
                    if (actions.Find((enlistedAction) => enlistedAction.Type == ItipActionType.Request || enlistedAction.Type == ItipActionType.Cancel) == null)
                    {
                        actions.RemoveAll(enlistedAction => enlistedAction.Type == ItipActionType.RequestAttendee);

                        UpdateCalendar();

                        actions.Add(action);

                    }
                }
                else if (action.Type == ItipActionType.RequestAttendee)
                {
                    // A per-attendee request is skipped when a full request or a cancellation is
                    // queued, or one is already queued for the same user; a pending cancellation
                    // for that user is withdrawn.
                    if (actions.Find(
                        (enlistedAction) => enlistedAction.Type == ItipActionType.Request ||
                            enlistedAction.Type == ItipActionType.RequestAttendee && enlistedAction.CalendarUser == action.CalendarUser ||
                            enlistedAction.Type == ItipActionType.Cancel
                        ) == null)
                    {
                        actions.RemoveAll(
                        (enlistedAction) => enlistedAction.Type == ItipActionType.CancelAttendee && enlistedAction.CalendarUser == action.CalendarUser
                        );

                        actions.Add(action);
                    }
                }
                else if (action.Type == ItipActionType.Counter)
                {
                    // At most one counter proposal is queued, and it replaces any pending reply.
                    if (actions.Find(
                        (enlistedAction) => enlistedAction.Type == ItipActionType.Counter
                        ) == null)
                    {
                        actions.RemoveAll(
                            (enlistedAction) => enlistedAction.Type == ItipActionType.ReplyAccept || enlistedAction.Type == ItipActionType.ReplyDecline || enlistedAction.Type == ItipActionType.ReplyTentative
                            );

                        actions.Add(action);
                    }
                }
                else if (action.Type == ItipActionType.ReplyAccept || action.Type == ItipActionType.ReplyDecline ||
                         action.Type == ItipActionType.ReplyTentative)
                {
                    // A reply is ignored while a counter is queued. Otherwise it replaces earlier
                    // replies, so accepting and then declining queues only the decline.
                    if (actions.Find(
                        (enlistedAction) => enlistedAction.Type == ItipActionType.Counter
                        ) == null)
                    {
                        actions.RemoveAll(
                            (enlistedAction) => enlistedAction.Type == ItipActionType.ReplyAccept || enlistedAction.Type == ItipActionType.ReplyDecline || enlistedAction.Type == ItipActionType.ReplyTentative
                            );

                        actions.Add(action);
                    }
                }
                else if (action.Type == ItipActionType.Cancel)
                {
                    // Cancelling the whole item makes every other pending action pointless, so the
                    // queue is emptied first.
                    actions.Clear();

                    actions.Add(action);
                }
                else if (action.Type == ItipActionType.CancelAttendee)
                {
                    // A per-attendee cancellation is skipped under a full cancellation or a
                    // duplicate for the same user, and it withdraws a pending request for that
                    // user.
                    if (actions.Find(
                        (enlistedAction) => enlistedAction.Type == ItipActionType.Cancel ||
                            enlistedAction.Type == ItipActionType.CancelAttendee && enlistedAction.CalendarUser == action.CalendarUser
                        ) == null)
                    {
                        actions.RemoveAll(
                            (enlistedAction) => enlistedAction.Type == ItipActionType.RequestAttendee && enlistedAction.CalendarUser == action.CalendarUser
                            );

                        actions.Add(action);
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the action for a modified item or dependent object from the user's role. An
        /// attendee proposes a counter, or replies when only their own partStatus changed. An
        /// organizer, or a user with no role, sends a new request when a relevant field changed.
        /// </summary>
        protected void SchedulingUpdateOnModify(ItemUpdateAction action)
        {
            MailAccount account;
            IAttendee myAttendee;
            var role = GetScheduleUserRole(out account, out myAttendee);

            Attendee<TItem> matchingAttendee = null;

            if (role == ScheduleUserRole.Attendee)
            {
                if (action.UpdatedObject is ScheduleItem<TItem>)
                {
                    if (IsSchedulingChange(action.Fields))
                    {
                        AddSchedulingAction(new ItipAction(ItipActionType.Counter));
                    }
                }
                else if ((matchingAttendee = action.UpdatedObject as Attendee<TItem>) != null)
                {
                    if (IsAttendeeSchedulingChange(action.Fields))
                    {
                        AddSchedulingAction(new ItipAction(ItipActionType.Counter));
                    }
                    else if (matchingAttendee == myAttendee && action.Fields.Count == 1 && action.Fields[0] == "partStatus" && matchingAttendee.AttendeeAddress.Equals(account.MailConfiguration.EmailAddress.Address))
                    {
                        ItipActionType type;

                        if (matchingAttendee.PartStatus.PartStatus == StandardAttendeePartStatus.Accepted)
                        {
                            type = ItipActionType.ReplyAccept;
                        }
                        else if (matchingAttendee.PartStatus.PartStatus == StandardAttendeePartStatus.Declined)
                        {
                            type = ItipActionType.ReplyDecline;
                        }
                        else if (matchingAttendee.PartStatus.PartStatus == StandardAttendeePartStatus.Tentative)
                        {
                            type = ItipActionType.ReplyTentative;
                        }
                        else
                        {
                            // Any other status, such as NeedsAction, throws here.
                            throw new NotImplementedException();
                        }

                        AddSchedulingAction(new ItipAction(type));
                    }
                }
                else
                {
                    // For an attendee, changes to attachments or category relations propose a
                    // counter.
                    AddSchedulingAction(new ItipAction(ItipActionType.Counter));
                }
            }
            else if (role == ScheduleUserRole.Organizer || role == ScheduleUserRole.Independent)
            {
                if (action.UpdatedObject is ScheduleItem<TItem>)
                {
                    if (IsSchedulingChange(action.Fields))
                    {
                        AddSchedulingAction(new ItipAction(ItipActionType.Request));
                    }
                }
                else if ((matchingAttendee = action.UpdatedObject as Attendee<TItem>) != null)
                {
                    if (IsAttendeeSchedulingChange(action.Fields))
                    {
                        AddSchedulingAction(new ItipAction(ItipActionType.Request));
                    }
                }
                else
                {
                    AddSchedulingAction(new ItipAction(ItipActionType.Request));
                }
            }
        }

        /// <summary>
        /// An attendee's additions propose a counter. Organizers and users with no role invite a
        /// newly added attendee individually, and send a full request for other additions.
        /// </summary>
        protected void SchedulingUpdateOnDependentItemAdd(ItemUpdateAction action)
        {
            MailAccount account;
            IAttendee myAttendee;
            var role = GetScheduleUserRole(out account, out myAttendee);

            if (role == ScheduleUserRole.Attendee)
            {
                AddSchedulingAction(new ItipAction(ItipActionType.Counter));
            }
            else if (role == ScheduleUserRole.Organizer || role == ScheduleUserRole.Independent)
            {
                Attendee<TItem> matchingAttendee;

                if ((matchingAttendee = action.UpdatedObject as Attendee<TItem>) != null)
                {
                    AddSchedulingAction(new ItipAction(ItipActionType.RequestAttendee, new MailAddress(matchingAttendee.DisplayName, matchingAttendee.AttendeeAddress)));
                }
                else
                {
                    AddSchedulingAction(new ItipAction(ItipActionType.Request));
                }
            }
        }

        /// <summary>
        /// Mirrors the add case: a removed attendee gets an individual cancellation, and other
        /// removals send a full request.
        /// </summary>
        protected void SchedulingUpdateOnDependentItemRemove(ItemUpdateAction action)
        {
            MailAccount account;
            IAttendee myAttendee;
            var role = GetScheduleUserRole(out account, out myAttendee);

            if (role == ScheduleUserRole.Attendee)
            {
                AddSchedulingAction(new ItipAction(ItipActionType.Counter));
            }
            else if (role == ScheduleUserRole.Organizer || role == ScheduleUserRole.Independent)
            {
                Attendee<TItem> matchingAttendee;

                if ((matchingAttendee = action.UpdatedObject as Attendee<TItem>) != null)
                {
                    AddSchedulingAction(new ItipAction(ItipActionType.CancelAttendee, new MailAddress(matchingAttendee.DisplayName, matchingAttendee.AttendeeAddress)));
                }
                else
                {
                    AddSchedulingAction(new ItipAction(ItipActionType.Request));
                }
            }
        }

        /// <summary>
        /// Deleting the item declines it for an attendee and cancels it for an organizer or a user
        /// with no role.
        /// </summary>
        internal void SchedulingUpdateOnRemove()
        {
            MailAccount account;
            IAttendee myAttendee;
            var role = GetScheduleUserRole(out account, out myAttendee);

            if (role == ScheduleUserRole.Attendee)
            {
                AddSchedulingAction(new ItipAction(ItipActionType.ReplyDecline));
            }
            else if (role == ScheduleUserRole.Organizer || role == ScheduleUserRole.Independent)
            {
                AddSchedulingAction(new ItipAction(ItipActionType.Cancel));
            }
        }

        /// <summary>
        /// True when any field name belongs to the meeting's content, its timing, its rule or its
        /// organizer. Reminder, transparency, flags and category fields aren't listed, so those
        /// edits send nothing. For example, a Summary change reports "summary", which gives a
        /// request for an organizer.
        /// </summary>
        private bool IsSchedulingChange(System.Collections.Generic.IEnumerable<string> properties)
        {
            foreach (var fieldName in properties)
            {
                switch (fieldName)
                {
                    case "start":
                    case "startUtc":
                    case "startTzId":
                    case "end":
                    case "endUtc":
                    case "endTzId":
                    case "completed":
                    case "type":
                    case "summary":
                    case "description":
                    case "location":
                    case "scheduleClass":
                    case "percentComplete":
                    case "status":
                    case "recurrenceStart":
                    case "recurrenceDuration":
                    case "frequency":
                    case "until":
                    case "count":
                    case "interval":
                    case "bySecond":
                    case "byMinute":
                    case "byHour":
                    case "byDay":
                    case "byMonthDay":
                    case "byYearDay":
                    case "byWeekNo":
                    case "byMonth":
                    case "bySetPos":
                    case "weekStart":
                    case "organizerDisplayName":
                    case "organizerAddress":
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only changes to an attendee's type or role count; partStatus is handled separately as a
        /// reply.
        /// </summary>
        private bool IsAttendeeSchedulingChange(System.Collections.Generic.IEnumerable<string> properties)
        {
            foreach (var fieldName in properties)
            {
                switch (fieldName)
                {
                    case "type":
                    case "role":
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True for fields that change which occurrences exist or where they fall, which makes
        /// Modify discard the stored exceptions and overrides. recurrenceDuration and end aren't
        /// listed, so changing how long occurrences last keeps them.
        /// </summary>
        internal static bool IsRecurrenceInvalidatingChange(System.Collections.Generic.IEnumerable<string> properties)
        {
            foreach (var fieldName in properties)
            {
                switch (fieldName)
                {
                    case "startTzId":
                    case "endTzId":
                    case "type":
                    case "recurrenceStart":
                    case "frequency":
                    case "until":
                    case "count":
                    case "interval":
                    case "bySecond":
                    case "byMinute":
                    case "byHour":
                    case "byDay":
                    case "byMonthDay":
                    case "byYearDay":
                    case "byWeekNo":
                    case "byMonth":
                    case "bySetPos":
                    case "weekStart":
                        return true;
                }
            }

            return false;
        }
    }
}
