using System;
using MailClient.Recurrence;
using MailClient.Schedule;

namespace MailClient.Task
{
	/// <summary>
	/// Editable composer item.
	/// </summary>
	public class TaskComposer : ITask, IScheduleObject, IRecurringItem
	{
		/// <summary>
		/// Creates a new task composer.
		/// </summary>
		/// <param name="parentTask">This is the image or instance that this image
		/// event recurrs from. May be null.</param>
		/// <param name="recurrence">Recurrence rule for this image.</param>
		public TaskComposer(
			ITask			parentTask,
			IRecurrenceRule	recurrence,
			DateTime		created,
			DateTime		start,
			DateTime		end,
			DateTime		completed,
			int				percent,
			TaskStatus		status,
			string			summary,
			string			description,
			string			location,
			MailClient.iCalendar.Calendar	calendar,
			ScheduleCategory category,
			TimeSpan		reminderAdvance,
			DateTime		nextReminder
			)
		{
			this.parentTask	= parentTask;
			this.recurrence	= recurrence;
			if (recurrence == null)
			{
				// With no rule given, an empty composer is still created, so Recurrence is never
				// null after this constructor and Type falls to its Frequency check.
				this.recurrence	= new RecurrenceRuleComposer(this);
			}
			else
			{
				// The given rule is wrapped in a composer rather than stored, so edits go to the
				// composer and the caller's rule is left as passed.
				this.recurrence	= new RecurrenceRuleComposer(this, recurrence);
			}
			// Edits to the rule that move the item's boundaries are pushed back into start and end
			// through this handler.
			this.recurrence.BoundariesChanged	+=
				recurrence_BoundariesChanged;

			this.created			= created;
			this.start				= start;
			this.end				= end;
			this.completed			= completed;
			this.percent			= percent;
			this.status				= status;
			this.summary			= summary;
			this.description		= description;
			this.calendar			= calendar;
			this.location			= location;
			this.category			= category;
			this.reminderAdvance	= reminderAdvance;
			this.nextReminder		= nextReminder;
		}


		/// <summary>
		/// Copy consructor.
		/// </summary>
		public TaskComposer(
			ITask ev
			)
		{
			this.parentTask	= (ev is IRecurringItem) ? ((IRecurringItem)ev).ParentItem as ITask : null;
			if (ev.Recurrence == null)
			{
				this.recurrence	= new RecurrenceRuleComposer(this);
			}
			else
			{
				this.recurrence	= new RecurrenceRuleComposer(this, ev.Recurrence);
			}
			this.recurrence.BoundariesChanged	+=
				recurrence_BoundariesChanged;
			this.created		= ev.Created;
			this.start			= ev.Start;
			this.end			= ev.End;
			this.completed		= ev.Completed;
			this.percent		= ev.PercentComplete;
			this.status			= ev.Status;
			this.summary		= ev.Summary;
			this.description	= ev.Description;
			// The calendar is cloned so that the two items do not share one iCalendar object.
			// The recurrence rule is wrapped in a new composer; text and the other fields are taken
			// as the source returns them.
			this.calendar		= ev.Calendar == null ? null : ev.Calendar.Clone() as MailClient.iCalendar.Calendar;
			this.location		= ev.Location;
			this.category		= ev.Category;
			this.reminderAdvance = ev.ReminderAdvance;
			this.nextReminder	= ev.NextReminder;
		}


		/// <summary>
		/// <see cref="MailClient.Recurrence.IRecurringItem.Type"/>
		/// </summary>
		public virtual RecurringItemType	Type
		{
			get
			{
				if (recurrence == null)
				{
					return RecurringItemType.Single;
				}
				// Any frequency other than None counts as recurring, including values added later.
				switch(recurrence.Frequency)
				{
					case FrequencyType.None:
						return RecurringItemType.Single;

					default:
						return RecurringItemType.Recurring;
				}
			}
		}


		/// <summary>
		/// <see cref="IRecurringItem.ParentItem"/>
		/// </summary>
		public IRecurringItem	ParentItem
		{
			get
			{
				return parentTask;
			}
		}

		/// <summary>
		/// <see cref="IRecurringItem.Recurrence"/>
		/// </summary>
		public IRecurrenceRule	Recurrence
		{
			get
			{
				return recurrence;
			}
		}

		/// <summary>
		/// <see cref="IRecurringItem.Recurrences"/>
		/// </summary>
		public System.Collections.Generic.IEnumerable<ITask>	Recurrences
		{
			get
			{
				return null;
			}
		}


		/// <summary>
		/// Get/sets the date that this calendar was created.  Generally this is
		/// a UTC value.
		/// </summary>
		public DateTime Created
		{
			get
			{
				return created;
			}

			set{
				created	= value;
				OnRefresh();
			}
		}

		/// <summary>
		/// <see cref="ITask.Start"/>
		/// </summary>
		public DateTime Start
		{
			get
			{
				return start;
			}

			set
			{
				start	= value;
				OnRefresh();
			}
		}

		/// <summary>
		/// <see cref="ITask.End"/>
		/// </summary>
		public DateTime End
		{
			get
			{
				return end;
			}

			set
			{
				end	= value;
				OnRefresh();
			}
		}

		/// <summary>
		/// <see cref="ITask.RecurrenceId"/>
		/// </summary>
		public virtual DateTime RecurrenceId
		{
			get
			{
				// An instance is identified by its own start, so setting Start also changes this
				// id.
				return this.start;
			}
		}

		/// <summary>
		/// Get/sets the date that this task was completed.
		/// </summary>
		public DateTime Completed
		{
			get
			{
				return completed;
			}

			set
			{
				completed	= value;
				OnRefresh();
			}
		}

		/// <summary>
		/// <see cref="ITask.PercentComplete"/>
		/// </summary>
		public int PercentComplete
		{
			get
			{
				return percent;
			}
			set
			{
				percent	= value;
				OnRefresh();
			}
		}

		/// <summary>
		/// <see cref="ITask.Status"/>
		/// </summary>
		public TaskStatus	Status
		{
			get
			{
				return status;
			}

			set
			{
				status	= value;
				OnRefresh();
			}
		}

		/// <summary>
		/// <see cref="ITask.Description"/>
		/// </summary>
		public string Description
		{
			get
			{
				return description;
			}

			set
			{
				description	= value;
				OnRefresh();
			}
		}

		/// <summary>
		/// <see cref="ITask.Summary"/>
		/// </summary>
		public string Summary
		{
			get
			{
				return summary;
			}

			set
			{
				summary	= value;
				OnRefresh();
			}
		}

		/// <summary>
		/// <see cref="ITask.Location"/>
		/// </summary>
		public string Location
		{
			get
			{
				return location;
			}

			set
			{
				location	= value;
				OnRefresh();
			}
		}


		/// <summary>
		/// <see cref="IScheduleObject.Category"/>
		/// </summary>
		public ScheduleCategory Category
		{
			get
			{
				return category;
			}

			set
			{
				category	= value;
				OnRefresh();
			}
		}


		/// <summary>
		/// <see cref="IScheduleObject.ReminderAdvance"/>
		/// </summary>
		public TimeSpan ReminderAdvance
		{
			get
			{
				return reminderAdvance;
			}

			set
			{
				reminderAdvance	= value;
				OnRefresh();
			}
		}

		/// <summary>
		/// <see cref="IScheduleObject.NextReminder"/>
		/// </summary>
		public DateTime NextReminder
		{
			get
			{
				return nextReminder;
			}

			set
			{
				nextReminder	= value;
				OnRefresh();
			}
		}

		/// <summary>
		/// <see cref="IScheduleObject.RemindedStart"/>
		/// </summary>
		public DateTime	RemindedStart
		{
			get
			{
				return Start;
			}
		}


		/// <summary>
		/// <see cref="IScheduleObject.HasReminder"/>
		/// </summary>
		public bool	HasReminder
		{
			get
			{
				// A ReminderAdvance of exactly -1 tick means "no reminder". Any other value,
				// including zero or a negative span, counts as having one.
				return ReminderAdvance.Ticks != -1L;
			}
			set
			{
				// Setting the same value again returns without touching ReminderAdvance, so an
				// advance the user chose is kept when true is set again.
				if (value != HasReminder)
				{
					if (value)
					{
						// Turning the reminder on uses a default advance of five minutes.
						ReminderAdvance	= new TimeSpan(0, 5, 0);
					}
					else
					{
						ReminderAdvance = new TimeSpan(-1L);
					}
				}
			}
		}


		/// <summary>
		/// <see cref="IScheduleObject.DismissReminder"/>
		/// </summary>
		public void DismissReminder()
		{
			// DateTime.MaxValue marks a reminder that is never due.
			nextReminder = DateTime.MaxValue;
		}

		/// <summary>
		/// <see cref="IScheduleObject.SnoozeReminder"/>
		/// </summary>
		public void SnoozeReminder(TimeSpan snoozeTime)
		{
			// The snooze is measured from the local clock at the time of the call, not from Start
			// or the previous reminder time. For example, a 10 minute snooze called at 09:00 gives
			// 09:10.
			nextReminder	= DateTime.Now + snoozeTime;
		}

		/// <summary>
		/// An iCalendar object that contains this task.
		/// </summary>
		public MailClient.iCalendar.Calendar	Calendar
		{
			get
			{
				// The calendar and its task are built lazily on first read. A calendar passed in
				// or cloned leaves calendarTask null, so the field sync below is skipped for it.
				if (calendar == null)
				{
					calendar		= new MailClient.iCalendar.Calendar();
					calendarTask	= new MailClient.iCalendar.Task();
					calendar.Components.Add(calendarTask);
				}

				if (calendarTask != null)
				{
					// Only these fields are copied on each read. End, status, location and
					// category are not written into the task here.
					calendarTask.Created		= created;
					calendarTask.Start			= start;
					calendarTask.Completed		= completed;
					calendarTask.Percent		= percent;
					calendarTask.Description	= description;
					calendarTask.Summary		= summary;
				}

				return calendar;
			}
		}


		/// <summary>
		/// The duration of this event.
		/// </summary>
		public System.TimeSpan Duration
		{
			get
			{
				// For example, a start of 09:00 and an end of 10:30 give a duration of 1:30.
				return End-Start;
			}
			set
			{
				// Setting a duration keeps Start and moves End to Start plus the value.
				end	= this.start + value;
				OnRefresh();
			}
		}

		/// <summary>
		/// Copies the new boundaries from the recurrence rule into this item.
		/// </summary>
		private void recurrence_BoundariesChanged(
			object					sender,
			ItemBoundaryArgs	e
			)
		{
			// Start and End are assigned to the fields directly, so OnRefresh is not raised for
			// boundary changes that come from the rule.
			this.start	= e.StartBoundary;
			this.end	= e.EndBoundary;
		}

		#region Private Instance Members

		/// <summary>
		/// Every property setter calls this after storing its value. Derived classes override it to
		/// react to edits, and it does nothing here.
		/// </summary>
		protected virtual void OnRefresh()
		{
		}

		/// <summary>
		/// Parent of the item.
		/// </summary>
		private ITask				parentTask;

		/// <summary>
		/// This contains recurrence information for the event.
		/// </summary>
		private IRecurrenceRule		recurrence;

		// Image vars.
		private DateTime			created;
		private DateTime			start;
		private DateTime			end;
		private DateTime			completed;
		private int					percent;
		private TaskStatus			status;
		private string				description;
		private string				summary;
		private string				location;

		// Schedule vars
		private ScheduleCategory	category;
		private TimeSpan			reminderAdvance;
		private DateTime			nextReminder;

		// Legacy iCalendar.
		private MailClient.iCalendar.Calendar	calendar;
		private MailClient.iCalendar.Task		calendarTask;

		#endregion
	}
}
