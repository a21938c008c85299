using System;
using System.Collections.Generic;
using MailClient.Schedule.Recurrence;
using MailClient.Schedule.Attendee;
using MailClient.TimeZone;
using TimeZoneInfo = MailClient.TimeZone.TimeZoneInfo;
using MailClient.iCalendar;
using MailClient.Categories;
using MailClient.Attachments;

namespace MailClient.Schedule.Task
{
	/// <summary>
	/// Represents single task.
	/// </summary>
	[Serializable]
	public class TaskComposer : ITask, IScheduleObject, IRecurringItem, IAttachmentsItem, ICategoriesItem
	{
		/// <summary>
		/// Set only for an instance belonging to a recurring parent; ReminderAdvance and
		/// NextReminder read through to it.
		/// </summary>
		private ITask parentTask;
		private RecurrenceRuleComposer recurrence;
		
		private DateTime created;
		private DateTime start;
		private DateTime startUtc;
		private TimeZoneInfo startTimeZone;
		private DateTime end;
		private DateTime endUtc;
		private TimeZoneInfo endTimeZone;
		private DateTime completed;
		private int percent;
		private TaskStatus status;
		private string summary;
		private string description;
		private string location;
		private List<IAttendee> attendees;
		private string organizerDisplayName;
		private string organizerAddress;
		private ScheduleClass scheduleClass;
		private ScheduleTransparency transparency;
		private TimeSpan reminderAdvance;
		private DateTime nextReminder;
		private DateTime recurrenceId;
		private DateTime recurrenceIdUtc;
		private TimeZoneInfo recurrenceIdTimeZone;

		private string componentUid;
		private int componentSequence;
		private DateTime componentDtStamp;
		private Calendar calendar;

		private List<IAttachment> attachments;
		private ItemCategoryCollection categories;
		private List<ICategoryRelation> categoryRelations;

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskComposer"/> class.
        /// </summary>
		/// <param name="parentTask">Parent task of recurring task or <c>null</c>.</param>
		/// <param name="recurrence">Recurrence rule of this task.</param>
		/// <param name="created">Date and time of creation of the task.</param>
        /// <param name="start">Date and time of start of the task.</param>
        /// <param name="startUtc">Date and time of start of the task in UTC.</param>
        /// <param name="startTimeZone">Time zone of the task start.</param>
        /// <param name="end">Date and time of end of the task.</param>
		/// <param name="endUtc">Date and time of end of the task in UTC.</param>
		/// <param name="endTimeZone">Time zone of the task end.</param>
		/// <param name="completed">The completed.</param>
		/// <param name="percent">The percent.</param>
		/// <param name="status">The status.</param>
		/// <param name="summary">Summary of the task.</param>
		/// <param name="description">Description of the task.</param>
		/// <param name="location">Location of the task.</param>
		/// <param name="calendar">Original calendar object representation or <c>null</c>.</param>
		/// <param name="categories">Collection of categories of this task.</param>
		/// <param name="attendees">Collection of attendees of the task.</param>
		/// <param name="organizerDisplayName">Display name of organizer of the task.</param>
		/// <param name="organizerAdddress">Address identifier of organizer of the task.</param>
		/// <param name="scheduleClass">Class of the task.</param>
		/// <param name="transparency">Transparency of the task.</param>
		/// <param name="reminderAdvance">If set to <c>TimeSpan(-1L)</c> there is no reminder,
		/// otherwise specifies time when the <see cref="Start"/> should be reminded.</param>
		/// <param name="nextReminder">Next time when reminder should be triggered.</param>
		/// <param name="recurrenceId">Date and time of recurrence of the task which has been overriden by this
		/// task or <see cref="DateTime.MinValue"/> if this task does not override some
		/// recurring task. Also if the <paramref name="parentTask"/> is not <c>null</c>, this
		/// should be set to specify to which recurrence this task belongs/overrides.</param>
		/// <param name="recurrenceIdUtc">Date and time of recurrence in UTC.</param>
		/// <param name="recurrenceIdTimeZone">Time zone of recurrence ID.</param>
		/// <param name="attachments">Collection of attachments of the calendar item.</param>
		public TaskComposer(ITask parentTask, IRecurrenceRule recurrence,
            DateTime created, DateTime start, DateTime startUtc, TimeZoneInfo startTimeZone, 
            DateTime end, DateTime endUtc, TimeZoneInfo endTimeZone,
			DateTime completed, int percent, TaskStatus status, string summary, string description,
			string location, Calendar calendar, ICollection<ICategory> categories,
			ICollection<IAttendee> attendees, string organizerDisplayName, string organizerAdddress,
			ScheduleClass scheduleClass, ScheduleTransparency transparency, TimeSpan reminderAdvance,
			DateTime nextReminder, DateTime recurrenceId, DateTime recurrenceIdUtc, 
			TimeZoneInfo recurrenceIdTimeZone, ICollection<IAttachment> attachments)
		{
			this.parentTask = parentTask;
			// A null rule gives an empty composer, so Recurrence is never null and Type falls
			// through to the RecurrenceId check.
			if (recurrence == null)
			{
				this.recurrence = new RecurrenceRuleComposer(this);
			}
			else
			{
				this.recurrence = new RecurrenceRuleComposer(this, recurrence);
			}
            // Subscribed here and in the cloning constructor so that boundary changes from the
            // rule rewrite start and end in both zones.
            this.recurrence.BoundariesChanged += recurrence_BoundariesChanged;
            this.created = created;
			this.start = start;
			this.startUtc = startUtc;
			this.startTimeZone = startTimeZone;
			this.end = end;
			this.endUtc = endUtc;
			this.endTimeZone = endTimeZone;
			this.completed = completed;
			this.percent = percent;
			this.status = status;
			this.summary = summary;
			this.description = description;
			this.location = location;
			if (attendees != null)
			{
				// Each attendee is wrapped in a new AttendeeComposer; null input gives an empty
				// list, so Attendees is never null.
				this.attendees = new List<IAttendee>(attendees.Count);
				foreach (IAttendee attendee in attendees)
				{
					this.attendees.Add(new AttendeeComposer(attendee));
				}
			}
			else
			{
				this.attendees = new List<IAttendee>();
			}
			this.organizerDisplayName = organizerDisplayName;
			this.organizerAddress = organizerAdddress;
			this.scheduleClass = scheduleClass;
			this.transparency = transparency;
			// Only the cloning constructor assigns a UID; UpdateCalendar and UpdateObject refresh
			// only the sequence and stamp.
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
				{
					this.attachments.Add(new AttachmentComposer(attachment));
				}
			}
			else
			{
				this.attachments = new List<IAttachment>();
			}

			if (categories != null)
			{
				// Categories are kept as relations; the Categories collection itself is built
				// lazily on first access.
				categoryRelations = new List<ICategoryRelation>(categories.Count);
				foreach (ICategory category in categories)
				{
					categoryRelations.Add(new CategoryRelation(category));
				}
			}
			else
			{
				categoryRelations = new List<ICategoryRelation>();
			}
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskComposer"/> class cloning given <see cref="iCalendar.Task"/> component.
        /// </summary>
		/// <param name="calendarObject">Calendar object containing the <paramref name="clonedComponent"/>.</param>
		/// <param name="clonedComponent">Task component to clone.</param>
		/// <param name="parentItem">Parent of this object or <c>null</c>.</param>
		public TaskComposer(Calendar calendarObject, iCalendar.Task clonedComponent, ITask parentItem)
		{
			// The rule composer and all collections are created before this object is handed to
			// ScheduleConvert, so none of them is null while it runs.
			this.parentTask = parentItem;
			this.recurrence = new RecurrenceRuleComposer(this);
            this.recurrence.BoundariesChanged += recurrence_BoundariesChanged;
			this.attendees = new List<IAttendee>();
			this.attachments = new List<IAttachment>();
			this.categoryRelations = new List<ICategoryRelation>();

			ScheduleConvert.UpdateScheduleObjectFromComponent(this, calendarObject, clonedComponent, true);
			this.calendar = ScheduleConvert.CreateScheduleObjectCalendar(calendarObject, clonedComponent);
			// The identity fields come from the first schedule component of the stored calendar
			// copy, not from the component passed in.
			ScheduleComponent firstScheduleComponent = calendar.GetFirstScheduleComponent();
			this.componentUid = firstScheduleComponent.Uid;
			this.componentSequence = firstScheduleComponent.Sequence;
			this.componentDtStamp = firstScheduleComponent.Stamp;
		}

		#region ITask Members

		/// <summary>
		/// A rule with any frequency outranks RecurrenceId, and DateTime.MinValue there means
		/// "overrides nothing". This implementation never yields Occurrence; only an override of
		/// this virtual property can.
		/// </summary>
		public virtual RecurringItemType Type
		{
			get
			{
				if (this.recurrence.Frequency != RecurrenceFrequency.NoRecurrence)
				{
					return RecurringItemType.Recurring;
				}
				else if (RecurrenceId != DateTime.MinValue)
				{
					return RecurringItemType.Overriden;
				}
				else
				{
					return RecurringItemType.Single;
				}
			}
		}

        public virtual IRecurringItem ParentItem
        {
            get { return parentTask; }
        }

        public virtual IRecurrenceRule Recurrence
        {
            get { return this.recurrence; }
        }

        /// <summary>
        /// Gets or sets the creation date nad time (in GMT) of the task.
        /// </summary>
        public virtual DateTime Created
        {
            get { return created; }
            set
            {
                created = value;
                OnRefresh();
            }
        }

        /// <summary>
        /// Gets or sets the start date and time of the task.
        /// </summary>
        public DateTime Start
        {
            get { return start; }
            set
            {
                // Start and StartUtc are always written together; StartTimeZone must be non-null
                // before any of these setters runs.
                start = value;
                startUtc = startTimeZone.ConvertTimeToUtc(value);
                OnRefresh();
            }
        }

        /// <summary>
        /// Gets or sets the start date and time in UTC.
        /// </summary>
        public DateTime StartUtc
        {
            get { return startUtc; }
            set
            {
                startUtc = value;
                start = startTimeZone.ConvertTimeFromUtc(value);
                OnRefresh();
            }
        }

        /// <summary>
        /// Gets or sets start time in local time zone.
        /// </summary>
        public DateTime StartLocal
        {
            get { return StartTimeZone.ConvertTimeToLocalTimeZone(Start); }
            set { Start = TimeZoneInfo.Local.ConvertTimeToTimeZone(value, StartTimeZone); }
        }

        /// <summary>
        /// Gets or sets the start time zone of event.
        /// </summary>
        public TimeZoneInfo StartTimeZone
        {
            get { return startTimeZone; }
            set
            {
                // The wall-clock start is kept and the UTC instant moves. For example, 09:00 stays
                // 09:00 while StartUtc shifts by the offset difference between the old and new
                // zones.
                startTimeZone = value;
                startUtc = startTimeZone.ConvertTimeToUtc(start);
                OnRefresh();
            }
        }

        /// <summary>
        /// Gets or sets the end date and time of the task.
        /// </summary>
        public DateTime End
        {
            get { return end; }
            set
            {
                end = value;
                endUtc = endTimeZone.ConvertTimeToUtc(value);
                OnRefresh();
            }
        }

        /// <summary>
        /// Gets or sets the end date and time in UTC.
        /// </summary>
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

        /// <summary>
        /// Gets or sets end time in local time zone.
        /// </summary>
        public DateTime EndLocal
        {
            get { return EndTimeZone.ConvertTimeToLocalTimeZone(End); }
            set { End = TimeZoneInfo.Local.ConvertTimeToTimeZone(value, EndTimeZone); }
        }

        /// <summary>
        /// Gets or sets the end time zone of event.
        /// </summary>
        public TimeZoneInfo EndTimeZone
        {
            get { return endTimeZone; }
            set
            {
                endTimeZone = value;
                endUtc = endTimeZone.ConvertTimeToUtc(end);
                OnRefresh();
            }
        }

		/// <summary>
		/// Gets or sets the date and time on which was this task recurrence created or 
		/// <see cref="DateTime.MinValue"/> if it is not an overriding task.
		/// </summary>
		/// <remarks>
		/// This property is set even for the recurring task so it is possible to 
		/// tell which instances were overriden.
		/// </remarks>
		public virtual DateTime RecurrenceId
		{
			get { return recurrenceId; }
			set
			{
				recurrenceId = value;
				recurrenceIdUtc = recurrenceIdTimeZone.ConvertTimeToUtc(value);
				OnRefresh();
			}
		}

        /// <summary>
        /// Gets or sets the date and time of recurrence ID in UTC.
        /// </summary>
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

        /// <summary>
        /// Gets or sets the recurrence ID time zone.
        /// </summary>
        public TimeZoneInfo RecurrenceIdTimeZone
        {
            get { return recurrenceIdTimeZone; }
            set
            {
                recurrenceIdTimeZone = value;
                recurrenceIdUtc = recurrenceIdTimeZone.ConvertTimeToUtc(recurrenceId);
                OnRefresh();
            }
        }
		
		/// <summary>
		/// Gets a value indicating if this <see cref="Task"/> is not assigned to specific hour of day.
		/// </summary>
		public bool IsAllDay
		{
			get { return ScheduleUtils.IsAllDay(this); }
		}

        /// <summary>
        /// Gets or sets the completed (in GMT).
        /// </summary>
        public DateTime Completed
		{
			get { return completed; } 
			set 
			{
                completed = value;
                OnRefresh();
			}
		}

		/// <summary>
		/// Gets or sets the percent.
		/// </summary>
		public int PercentComplete
		{
			get { return percent; } 
			set
			{
				percent = value;
				OnRefresh();
			}
		}

		/// <summary>
		/// Gets or sets the status.
		/// </summary>
		public TaskStatus Status
		{
			get { return status;}  
			set 
			{
				status = value;
				OnRefresh();
			}
		}

		/// <summary>
		/// Gets or sets duration of this calendar item.
		/// </summary>
		public TimeSpan Duration
		{
			get { return End - Start; }
			set
			{
				// The new end is the start's wall time plus the span, e.g. 09:00 + 1:30 gives
				// 10:30, then converted to UTC through the end zone.
				this.end = start + value;
				this.endUtc = endTimeZone.ConvertTimeToUtc(this.end);
				OnRefresh();
			}
		}

		/// <summary>
		/// Gets or sets the summary of this event.
		/// </summary>
		public string Summary
		{
			get { return summary; } 
			set 
			{
				summary = value;
				OnRefresh();
			}
		}

		/// <summary>
		/// Gets or sets the description of this event.
		/// </summary>
		public string Description
		{
			get { return description; } 
			set
			{
				description = value;
				OnRefresh();
			}
		}

		/// <summary>
		/// Gets or sets the location of this event.
		/// </summary>
		public string Location
		{
			get { return location; } 
			set
			{
				location = value;
				OnRefresh();
			}
		}

		/// <summary>
		/// Gets or sets the collection of attendees ordered by priority (highest to lowest).
		/// </summary>
		public ICollection<IAttendee> Attendees
		{
			get { return attendees; } 
		}

		/// <summary>
		/// Gets or sets the display name of the organizer.
		/// </summary>
		public string OrganizerDisplayName
		{
			get { return organizerDisplayName; }
			set { organizerDisplayName = value; }
		}

		/// <summary>
		/// Gets or sets the address of the organizer (mailto: address).
		/// </summary>
		public string OrganizerAddress
		{
			get { return organizerAddress; }
			set { organizerAddress = value; }
		}

		/// <summary>
		/// Gets or sets the task class.
		/// </summary>
		public ScheduleClass Class
		{
			get { return scheduleClass; }
			set { scheduleClass = value; }
		}

		/// <summary>
		/// Gets or sets the task transparency.
		/// </summary>
		public ScheduleTransparency Transparency
		{
			get { return transparency; }
			set { transparency = value; }
		}

		/// <summary>
        /// Gets or sets <see cref="TimeSpan"/> which represents time when the <see cref="Start"/> occurs.
		/// </summary>
		public TimeSpan ReminderAdvance
		{
			get 
			{ 
				// A zero advance on a child means "inherit", so an occurrence cannot hold its own
				// zero advance while it has a parent.
				if (this.parentTask != null && this.reminderAdvance == default(TimeSpan))
				{
					return parentTask.ReminderAdvance;
				}
				else
				{
					return reminderAdvance;
				}
			}
			set 
			{
				// The comparison is against the effective, possibly inherited, value. OnRefresh is
				// raised even when nothing changed.
				if (this.ReminderAdvance != value)
				{
					if (Type == RecurringItemType.Recurring)
					{
						this.reminderAdvance = value;
						// Changing the advance of a recurring task resets the reminded occurrence
						// to now.
						this.recurrence.NextRemindedOccurrence = DateTime.Now;
					}
					else
					{
						this.reminderAdvance = value;
					}
				}
				OnRefresh();
			}
		}

        /// <summary>
        /// Gets or sets the date and time (in UTC) of the next reminder. It specfies when this item itself
        /// will be reminded (even if the <see cref="ReminderAdvance"/> is
        /// <see cref="DateTime.MaxValue"/> which means that this item does not provide reminder
        /// and it was inherited from the recurring parent item. The property value will always
        /// hold the right value.
        /// </summary>
		public DateTime NextReminder
		{
			get 
			{
				// For a child, the stored nextReminder field is ignored; the value is derived each
				// time.
				if (parentTask != null)
				{
					RecurrenceRuleComposer parentRecurrence = this.parentTask.Recurrence as RecurrenceRuleComposer;
					if (parentRecurrence != null && parentRecurrence.NextRemindedOccurrence == recurrenceId)
					{
						return this.parentTask.NextReminder;
					}
					else
					{
						// For example, StartUtc 14:00 with a 15-minute advance gives 13:45.
						return StartUtc - ReminderAdvance;
					}
				}
				else
				{
					return nextReminder;
				}
			}
			set
			{
				this.nextReminder = value;
				OnRefresh();
			}
		}

        /// <summary>
        /// Gets or sets the date and time (in local time zone) of the next reminder. It specfies when this item itself
        /// will be reminded (even if the <see cref="ReminderAdvance"/> is
        /// <see cref="DateTime.MaxValue"/> which means that this item does not provide reminder
        /// and it was inherited from the recurring parent item. The property value will always
        /// hold the right value.
        /// </summary>
        public DateTime NextReminderLocal
        {
            // The conversion goes through the local time zone, so the value is local wall time.
            get { return TimeZoneInfo.Local.ConvertTimeFromUtc(NextReminder); }
            set { NextReminder = TimeZoneInfo.Local.ConvertTimeToUtc(value); }
        }
		
		/// <summary>
		/// Gets the time of event when the reminder was received or
		/// <see cref="Start"/> property value when the reminder was not set yet.
		/// </summary>
		/// <remarks>
		/// This property provides convenient way when recurring event 
		/// has reminder and it was not shown yet. In such situation returns the value
		/// <see cref="Start"/> property.
		/// </remarks>
		public DateTime RemindedStart
		{
			get
			{
				if (Type == RecurringItemType.Recurring)
				{
					return recurrence.NextRemindedOccurrence;
				}
				else
				{
					return Start;
				}
			}
		}

        /// <summary>
        /// Gets or sets a value indicating whether there is reminder set.
        /// </summary>
		public bool HasReminder
		{
			get 
			{ 
				// A TimeSpan of -1 tick marks "no reminder". A reminder still counts while
				// NextReminder is pending, even with that mark.
				return (ReminderAdvance.Ticks != -1) || NextReminder != DateTime.MaxValue;
			}
			set
			{
				if (value != this.HasReminder)
				{
					if (value)
					{
						// Turning a reminder on always sets a 5-minute advance.
						this.ReminderAdvance = new TimeSpan(0, 5, 0);
					}
					else
					{
						this.ReminderAdvance = new TimeSpan(-1L);
						this.NextReminder = DateTime.MaxValue;
					}
				}
			}
		}

		/// <summary>
		/// Dismisses the reminder if it exists for this item.
		/// </summary>
		/// <exception cref="InvalidOperationException">Thrown if <see cref="HasReminder"/> is <c>false</c>.</exception>
		public void DismissReminder()
		{
			if (!HasReminder)
			{
				throw new InvalidOperationException(Resources.Storage.Application.Schedule.ThisItemDoesnTHaveReminder);
			}
			// The search start moves one tick past the occurrence just reminded, or to now if that
			// occurrence has passed, so the same occurrence is not picked again.
			if (Type == RecurringItemType.Recurring)
			{
				DateTime nextRemindedOccurrenceLocalized = StartTimeZone.ConvertTimeToLocalTimeZone(recurrence.NextRemindedOccurrence);
				this.UpdateNextReminder(nextRemindedOccurrenceLocalized > DateTime.Now ?
                    nextRemindedOccurrenceLocalized.AddTicks(1) : DateTime.Now);
			}
			else if (Type == RecurringItemType.Occurrence)
			{
				parentTask.DismissReminder();
			}
			else
			{
				// DateTime.MaxValue here means no further reminder. Single and overridden tasks
				// are not rescheduled.
				this.nextReminder = DateTime.MaxValue;
			}
		}

        /// <summary>
        /// Snoozes the reminder if it exists for this item.
        /// </summary>
		/// <param name="snoozeTime">Time how much ahead from the current local time
		/// should be next reminder scheduled.</param>
		public void SnoozeReminder(TimeSpan snoozeTime)
		{
			// Unlike DismissReminder, this does not check HasReminder. DateTime.Now plus the
			// snooze is read as local wall time before conversion to UTC.
			if (Type == RecurringItemType.Recurring)
			{
                this.nextReminder = TimeZoneInfo.Local.ConvertTimeToUtc(DateTime.Now + snoozeTime);
			}
			else if (Type == RecurringItemType.Occurrence)
			{
				parentTask.SnoozeReminder(snoozeTime);
			}
			else
			{
                this.nextReminder = TimeZoneInfo.Local.ConvertTimeToUtc(DateTime.Now + snoozeTime);
			}
		}

		/// <summary>
		/// Tells you if this item is snoozed or not.
		/// </summary>
		public bool IsSnoozed()
		{
			// Snoozed means the stored reminder differs from the one derived from start and
			// advance.
			if (ReminderAdvance.Ticks != -1 && NextReminder != DateTime.MaxValue)
			{
				if (Type == RecurringItemType.Single || Type == RecurringItemType.Overriden)
				{
					return NextReminder != StartUtc - ReminderAdvance;
				}
				else if (Type == RecurringItemType.Recurring)
				{
					// For example, with a 10:00 occurrence and a 15-minute advance, a reminder at
					// 09:45 gives back 10:00 and is not snoozed. A reminder at 09:55 gives 10:10
					// and is snoozed.
					return StartTimeZone.ConvertTimeFromUtc(NextReminder + ReminderAdvance) != recurrence.NextRemindedOccurrence;
				}
				else
				{
					// A child counts as snoozed only when it is the parent's next reminded
					// occurrence and the parent is snoozed. A parent rule of another type gives
					// false.
					RecurrenceRuleComposer composer = parentTask.Recurrence as RecurrenceRuleComposer;
					if (composer != null)
					{
						return RecurrenceIdTimeZone.ConvertTimeToTimeZone(RecurrenceId, parentTask.StartTimeZone) == composer.NextRemindedOccurrence &&
							parentTask.IsSnoozed();
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Updates the next reminder date and time.
		/// </summary>
		/// <param name="remindedStartRange">Start of the range to search reminded 
		/// start occurrence in recurrence pattern.</param>
		public void UpdateNextReminder(DateTime remindedStartRange)
		{
			// The reminder is cleared first, so it stays at MaxValue unless a qualifying start is
			// found below. Children always stay at MaxValue, which their NextReminder getter does
			// not read.
			this.nextReminder = DateTime.MaxValue;
			if (ReminderAdvance.Ticks != -1)
			{
                if (Type == RecurringItemType.Single || Type == RecurringItemType.Overriden)
				{
                    // The range is compared against StartLocal, so callers pass machine-local
                    // time.
                    if (StartLocal >= remindedStartRange)
					{
						this.nextReminder = StartUtc - ReminderAdvance;
					}
				}
				else if (Type == RecurringItemType.Recurring)
				{
					// Only the first occurrence at or after the range start is asked for, with
					// overridden recurrence IDs excluded.
					List<DateTime> occurrences = Recurrence.GenerateOccurrences(new TimeInterval[] { new TimeInterval(remindedStartRange, DateTime.MaxValue) },
						recurrence.OverriddenRecurrenceIds, 1, false);
					if (occurrences.Count > 0)
					{
                        // The occurrence is in start-zone wall time, so the advance is subtracted
                        // before conversion to UTC.
                        this.nextReminder = StartTimeZone.ConvertTimeToUtc(occurrences[0] - ReminderAdvance);
						this.recurrence.NextRemindedOccurrence = occurrences[0];
					}
					else
					{
						this.nextReminder = DateTime.MaxValue;
					}
				}
			}
		}

		/// <summary>
		/// Gets the unique ID of entity.
		/// </summary>
		public string ComponentUid
		{
			get { return componentUid; }
		}

		/// <summary>
		/// Gets the sequence ID of the calendar entity.
		/// </summary>
		public int ComponentSequence
		{
			get { return componentSequence; }
		}

		/// <summary>
		/// Gets the date-time stamp of the entity.
		/// </summary>
		public DateTime ComponentDtStamp
		{
			get { return componentDtStamp; }
		}

		/// <summary>
		/// Gets original calendar structure.
		/// </summary>
		public Calendar OriginalCalendar
		{
			get { return calendar; }
		}

        /// <summary>
        /// Gets calendar structure generated from current object.
        /// </summary>
		public Calendar Calendar
		{
			get 
			{
				// The converter works on a clone, so OriginalCalendar is untouched. Both arguments
				// go by ref, and the calendar returned is whatever the converter leaves in them,
				// including when no calendar was stored.
				Calendar calendar = this.calendar == null ? null : this.calendar.Clone() as Calendar;
				ScheduleComponent firstScheduleComponent = calendar == null ? null : calendar.GetFirstScheduleComponent();
				ScheduleConvert.UpdateComponentFromScheduleObject(ref firstScheduleComponent, ref calendar, this);
				return calendar;
			}
		}

        public void UpdateCalendar()
        {
            // The generated calendar replaces the stored original, and later reads of Calendar
            // start from it.
            this.calendar = this.Calendar;
            this.componentSequence = this.calendar.GetFirstScheduleComponent().Sequence;
            this.componentDtStamp = this.calendar.GetFirstScheduleComponent().Stamp;
        }

		/// <summary>
		/// Updates this instance from calendar schedule object and schedule component.
		/// </summary>
		/// <param name="calendarObject">Schedule object requiring update. This must 
        /// be value returned by <see cref="ScheduleConvert.CreateScheduleObjectCalendar"/>.</param>
		/// <param name="updatingComponent">Schedule component which has been updated. This must be returned 
		/// by <see cref="MailClient.iCalendar.Calendar.GetFirstScheduleComponent"/> method.</param>
		public void UpdateObject(Calendar calendarObject, ScheduleComponent updatingComponent)
		{
			// This object is updated from the component first; only then is the stored calendar
			// copy replaced and the sequence and stamp taken over.
			ScheduleConvert.UpdateScheduleObjectFromComponent(this, calendarObject, updatingComponent, false);
			this.calendar = ScheduleConvert.CreateScheduleObjectCalendar(calendarObject, updatingComponent);
			this.componentSequence = updatingComponent.Sequence;
			this.componentDtStamp = updatingComponent.Stamp;
		}

		#endregion

		#region IAttachmentsItem Members

		/// <summary>
		/// Gets a value indicating whether the component has associated attachments.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance has attachments; otherwise, <c>false</c>.
		/// </value>
		public bool HasAttachments
		{
			get
			{
				return this.attachments != null && this.attachments.Count > 0;
			}
		} 

		#endregion

        #region Event Handlers

        void recurrence_BoundariesChanged(object sender, ItemBoundaryArgs e)
        {
            // The fields are written directly, so the property setters and OnRefresh are bypassed.
            // The end boundary arrives in start-zone time and is moved into the end zone.
            this.start = e.StartBoundary;
            this.startUtc = this.StartTimeZone.ConvertTimeToUtc(this.start);
            this.end = StartTimeZone.ConvertTimeToTimeZone(e.EndBoundary, this.EndTimeZone);
            this.endUtc = EndTimeZone.ConvertTimeToUtc(this.end);
        }

        /// <summary>
        /// Asks the user if he wants to create unknown category in Calendar does not contain it.
        /// </summary>
        /// <param name="summary">The summary of event which is being edited.</param>
        /// <param name="categoryName">The missing category name.</param>
        /// <returns>Value indicating whether to create a new category.</returns>
        private bool AskUserCreateCategory(string summary, string categoryName)
        {
            UI.TaskDialog.TaskDialog dialog = new UI.TaskDialog.TaskDialog();
            dialog.WindowTitle = Resources.Protocols.CalDav.Synchronizer.NewEventCreation;
            dialog.MainInstruction = string.Format(Resources.Protocols.CalDav.Synchronizer.
                NewCategoryHasBeenFound, this.Summary);
            dialog.Content = string.Format(Resources.Protocols.CalDav.Synchronizer.
                Item0UsesCategoryWhich, summary, categoryName);
            dialog.CommonButtons = UI.TaskDialog.TaskDialogCommonButtons.Yes | UI.TaskDialog.TaskDialogCommonButtons.
                No | UI.TaskDialog.TaskDialogCommonButtons.Cancel;
            // Only Yes returns true; No and Cancel both return false.
            return dialog.Show() == UI.TaskDialog.TaskDialogResult.Yes;
        } 

        #endregion

        #region Event raise methods

        /// <summary>
        /// Hook for derived types, raised by most setters. Organizer, class and transparency
        /// changes, and the reminder methods, do not raise it.
        /// </summary>
        protected virtual void OnRefresh()
        {
        } 

        #endregion

        #region ICategoriesItem Members

        public CategoryParentTypes CategoryParentType
        {
            get { return CategoryParentTypes.Task; }
        }

        public ItemCategoryCollection Categories
        {
            get
            {
                // Created on first access and bound to this item; it is separate from
                // CategoryRelations.
                if (categories == null)
                {
                    categories = new ItemCategoryCollection(this);
                }
                return categories;
            }
        }

        public ICollection<ICategoryRelation> CategoryRelations
        {
            get { return categoryRelations; }
        }

        #endregion

        #region IAttachmentsItem Members

        public ICollection<IAttachment> Attachments
        {
            get { return attachments; }
        }

        #endregion

    }
}
