using System;

using MailClient.Recurrence;
using MailClient.iCalendar;
using MailClient.Schedule;

namespace MailClient.Event {
	/// <summary>
	/// Contains information about a calendar event.
	/// </summary>
	[Serializable]
	public class EventComposer : IEvent {

		IEvent parentEvent;
		IRecurrenceRule recurrence;
		DateTime created;
		DateTime start;
		DateTime end;
		string summary;
		string description;
		string location;
		ScheduleCategory category;
		TimeSpan reminderAdvance;
		DateTime nextReminder;
		DateTime recurrenceId;
		Calendar calendar;

		/// <summary>
		/// Constructs a new Event hierarchy element.
		/// </summary>
		public EventComposer(IEvent parentEvent, IRecurrenceRule recurrence, DateTime created,
			DateTime start, DateTime end, string summary, string description, string location,
			Calendar calendar, ScheduleCategory category, TimeSpan reminderAdvance, DateTime nextReminder,
			DateTime recurrenceId) {
			this.parentEvent = parentEvent;

			// A null rule still gets a composer bound to this event, so Recurrence is never null
			// after this constructor.
			if (recurrence == null)
				this.recurrence = new RecurrenceRuleComposer(this);
			else
				this.recurrence = new RecurrenceRuleComposer(this, recurrence);
			// Subscribing lets boundary moves made by the rule rewrite the start and end of this
			// event.
			this.recurrence.BoundariesChanged +=
				new EventHandler<ItemBoundaryArgs>(recurrence_BoundariesChanged);

			this.created = created;
			this.start = start;
			this.end = end;
			this.summary = summary;
			this.description = description;
			this.location = location;
			this.category = category;
			this.calendar = calendar;
			this.reminderAdvance = reminderAdvance;
			this.nextReminder = nextReminder;
			this.recurrenceId = recurrenceId;
		}

		/// <summary>
		/// Constructs a clone of a scheduled event.
		/// </summary>
		public EventComposer(IEvent ev) {
			parentEvent = ev.ParentItem as IEvent;
			recurrence = ev.Recurrence;
			created = ev.Created;
			start = ev.Start;
			end = ev.End;
			summary = ev.Summary;
			description = ev.Description;
			location = ev.Location;
			category = ev.Category;
			calendar = (ev.Calendar == null) ? null : ev.Calendar.Clone() as Calendar;
			reminderAdvance = ev.ReminderAdvance;
			nextReminder = ev.NextReminder;
			recurrenceId = ev.RecurrenceId;
		}

		/// <summary>
		/// Gets the item's type.
		/// </summary>
		public virtual RecurringItemType Type {
			get {
				// The parent check comes first, so an overridden occurrence stays Overriden
				// whatever its own rule says. Frequency Once counts as Single.
				if (parentEvent != null) {
					return RecurringItemType.Overriden;
				} else if (recurrence == null) {
					return RecurringItemType.Single;
				} else if (recurrence.Frequency == FrequencyType.Once) {
					return RecurringItemType.Single;
				} else {
					return RecurringItemType.Recurring;
				}
			}
		}

		/// <summary>
		/// Gets the managing event of an overriden event.
		/// </summary>
		public virtual IRecurringItem ParentItem {
			get { return parentEvent; }
		}

		/// <summary>
		/// Gets the recurrence rule.
		/// </summary>
		public virtual IRecurrenceRule Recurrence {
			get { return recurrence; }
		}

		/// <summary>
		/// Gets or sets the created timestamp.
		/// </summary>
		public virtual DateTime Created {
			get { return created; }
			set { created = value; OnRefresh(); }
		}

		/// <summary>
		/// Gets or sets the start.
		/// </summary>
		public virtual DateTime Start {
			get { return start; }
			set { start = value; OnRefresh(); }
		}

		/// <summary>
		/// Gets the recurrence ID.
		/// </summary>
		public virtual DateTime RecurrenceId {
			get { return recurrenceId; }
		}

		/// <summary>
		/// Gets or sets the end.
		/// </summary>
		public virtual DateTime End {
			get { return end; }
			set { end = value; OnRefresh(); }
		}

		/// <summary>
		/// Gets or sets the duration of the event.
		/// </summary>
		public TimeSpan Duration {
			get { return End - Start; }
			// Start is kept and end moves: start 9:00 with a duration of 1:30 gives end 10:30.
			set { end = start + value; OnRefresh(); }
		}

		/// <summary>
		/// Gets or sets the summary.
		/// </summary>
		public string Summary {
			get { return summary; }
			set { summary = value; OnRefresh(); }
		}

		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		public string Description {
			get { return description; }
			set { description = value; OnRefresh(); }
		}

		/// <summary>
		/// Gets or sets the location.
		/// </summary>
		public string Location {
			get { return location; }
			set { location = value; OnRefresh(); }
		}

		/// <summary>
		/// Gets or sets the category.
		/// </summary>
		public ScheduleCategory Category {
			get { return category; }
			set { category = value; OnRefresh(); }
		}

		/// <summary>
		/// Gets or sets the advance of the reminder.
		/// </summary>
		/// <remarks>
		/// When the reminder is disabled, it will be of the value -1 ticks.
		/// </remarks>
		public TimeSpan ReminderAdvance {
			get { return reminderAdvance; }
			set { reminderAdvance = value; OnRefresh(); }
		}

		/// <summary>
		/// Gets or sets the next occurrence of the reminder.
		/// </summary>
		public DateTime NextReminder {
			get { return nextReminder; }
			set { nextReminder = value; OnRefresh(); }
		}

		/// <summary>
		/// Gets the beginning of the event that is reminded at the moment.
		/// </summary>
		public DateTime RemindedStart {
			get { return Start; }
		}

		/// <summary>
		/// Gets or sets whether the event fires a reminder.
		/// </summary>
		/// <remarks>
		/// When the reminder is disabled, it will be of the value -1 ticks.
		/// </remarks>
		public bool HasReminder {
			// -1 ticks is the off marker, so a zero advance still means a reminder at start time.
			get { return ReminderAdvance.Ticks != -1L; }
			set {
				// The guard keeps an existing advance: with 15 minutes set, assigning true leaves
				// 15 minutes instead of resetting to 5.
				if (value != HasReminder) {
					if (value) {
						ReminderAdvance = new TimeSpan(0, 5, 0);
					} else {
						ReminderAdvance = new TimeSpan(-1L);
					}
				}
			}
		}

		/// <summary>
		/// Call when the appointment is reminded and the user chooses to dismiss it.
		/// </summary>
		public void DismissReminder() {
			// MaxValue pushes the next reminder beyond any real time.
			nextReminder = DateTime.MaxValue;
		}

		/// <summary>
		/// Call when the appointment is reminded and the user chooses to snooze it.
		/// </summary>
		public void SnoozeReminder(TimeSpan snoozeTime) {
			// Uses local clock time: snoozing 5 minutes at 10:00 sets the next reminder to 10:05.
			nextReminder = DateTime.Now + snoozeTime;
		}

		/// <summary>
		/// Sets start and end date of the event.
		/// </summary>
		public virtual void SetStartAndEnd(DateTime start, DateTime end) {
			// Both fields change before a single OnRefresh, so no refresh sees the new start with
			// the old end.
			this.start = start;
			this.end = end;
			OnRefresh();
		}

		/// <summary>
		/// Retrieves the iCalendar of this event.
		/// </summary>
		public virtual Calendar Calendar {
			get {
				iCalendar.Event cev;
				bool mustCreateUID = false;
				// Built on first access. Later calls reuse the first event and copy the current
				// field values into it.
				if (calendar == null) {
					calendar = new Calendar();
					cev = new iCalendar.Event();
					if (Type == RecurringItemType.Overriden) {
						// An override shares the parent's UID and is told apart by RecurrenceId.
						// This needs the parent's calendar to hold an event.
						cev.Uid = (ParentItem as IEvent).Calendar.GetFirstEvent().Uid;
						cev.RecurrenceId = RecurrenceId;
					} else {
						mustCreateUID = true;
					}
					calendar.Components.Add(cev);
				} else {
					cev = calendar.GetFirstEvent();
				}
				cev.Start = Start;
				cev.End = end;
				cev.Created = created;
				cev.Summary = summary;
				cev.Description = description;
				// UID must be created after the start of the event is specified because
				// the date is important to generate a unique ID.
				if (mustCreateUID) {
					cev.CreateUID(created);
				}
				return calendar;
			}
		}

		void recurrence_BoundariesChanged(object sender, ItemBoundaryArgs e) {
			// Fields are written directly, so this update raises no OnRefresh.
			start = e.StartBoundary;
			end = e.EndBoundary;
		}

		/// <summary>
		/// Called upon any change.
		/// </summary>
		protected virtual void OnRefresh() {
		}
	}
}
