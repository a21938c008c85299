using System;
using MailClient.Schedule.Recurrence;

namespace MailClient.Schedule.Event
{
	/// <summary>
	/// Uchovava informace o udalosti pro pozdejsi vyhodnoceni.
	/// </summary>
	[Serializable]
	public class EventComposerSerializable
	{
		private DateTime created;
		private DateTime start;
		private DateTime startUtc;
		private long startTzId;
		private DateTime end;
		private DateTime endUtc;
		private long endTzId;
		
		private string summary;
		private string description;
		private string location;

		private int categoryNr;

		private RecurrenceRuleComposerSerializable recurrenceRuleComposer;

		private TimeSpan reminderAdvance;
		private DateTime nextReminder;

		private DateTime recurrenceId;
		private DateTime recurrenceIdUtc;
		private long recurrenceIdTzId;

		/// <summary>
		/// Copies the event's values so it can be evaluated later without the live object. The time
		/// zone getters are read without a check, so they must be non-null.
		/// </summary>
		public EventComposerSerializable(IEvent ev)
		{
			this.created = ev.Created;
			this.start = ev.Start;
			this.startUtc = ev.StartUtc;
			this.startTzId = ev.StartTimeZone.TimeZoneId;
			this.end = ev.End;
			this.endUtc = ev.EndUtc;
			this.endTzId = ev.EndTimeZone.TimeZoneId;

			this.summary = ev.Summary;
			this.description = ev.Description;
			this.location = ev.Location;
			
			this.reminderAdvance = ev.ReminderAdvance;
			this.nextReminder = ev.NextReminder;

			// A non-recurring event uses its start as its recurrence id, so every snapshot has a
			// recurrence id. The recurrence rule is null exactly when the event does not recur.
			if (ev.Type == RecurringItemType.Recurring)
			{
				this.recurrenceRuleComposer = new RecurrenceRuleComposerSerializable(ev.Recurrence);

				this.recurrenceId = ev.RecurrenceId;
				this.recurrenceIdUtc = ev.RecurrenceIdUtc;
				this.recurrenceIdTzId = ev.RecurrenceIdTimeZone.TimeZoneId;
			}
			else
			{
				this.recurrenceRuleComposer = null;
				this.recurrenceId = ev.Start;
				this.recurrenceIdUtc = ev.StartUtc;
				this.recurrenceIdTzId = ev.StartTimeZone.TimeZoneId;
			}

			// Category 0 means no category; only the first of the event's categories is kept.
			MailClient.Categories.ICategory category = System.Linq.Enumerable.FirstOrDefault(ev.Categories);
			if (category == null)
			{
				categoryNr = 0;
			}
			else
			{
				categoryNr = category.ID;
			}
		}

		public virtual DateTime Created
		{
			get { return created; }
			set { created = value; }
		}

		public virtual DateTime Start
		{
			get { return start; }
			set { start = value; }
		}

		public virtual DateTime StartUtc
		{
			get { return startUtc; }
			set { startUtc = value; }
		}

		public virtual long StartTzId
		{
			get { return startTzId; }
			set { startTzId = value; }
		}

		public virtual DateTime End
		{
			get { return end; }
			set { end = value; }
		}

		public virtual DateTime EndUtc
		{
			get { return endUtc; }
			set { endUtc = value; }
		}

		public virtual long EndTzId
		{
			get { return endTzId; }
			set { endTzId = value; }
		}

		/// <summary>
		/// Read-only, whereas the UTC and zone parts have setters.
		/// </summary>
		public virtual DateTime RecurrenceId
		{
			get { return recurrenceId; }
		}

		public virtual DateTime RecurrenceIdUtc
		{
			get { return recurrenceIdUtc; }
			set { recurrenceIdUtc = value; }
		}

		public virtual long RecurrenceIdTzId
		{
			get { return recurrenceIdTzId; }
			set { recurrenceIdTzId = value; }
		}

		/// <summary>
		/// Derived from the UTC times. Setting it moves only the end and keeps the start; for
		/// example, a start of 09:00 with a value of 1:30 gives an end of 10:30, in both local and
		/// UTC.
		/// </summary>
		public TimeSpan Duration
		{
			get { return EndUtc - StartUtc; }
			set
			{
				this.end = this.start + value;
				this.endUtc = this.startUtc + value;
			}
		}

		/// <summary>
		/// Gets or sets the subject and descriptive information summarizing the activity (e.g., appointment, task), which is also displayed in the list and calendar views.
		/// </summary>
		/// <value>The summary of this event.</value>
		public string Summary
		{
			get { return summary; }
			set { summary = value; }
		}

		/// <summary>
		/// Gets or sets text describing the event.
		/// </summary>
		/// <value>The description of this event.</value>
		public string Description
		{
			get { return description; }
			set { description = value; }
		}

		/// <summary>
		/// Gets or sets a value that indicates the location at which the meeting/event takes place.
		/// </summary>
		/// <value>The location of this event.</value>
		public string Location
		{
			get { return location; }
			set { location = value; }
		}

		public int Category
		{
			get { return categoryNr; }
			set { categoryNr = value; }
		}

		public RecurrenceRuleComposerSerializable RecurrenceRuleComposer
		{
			get { return recurrenceRuleComposer; }
		}
	}
}
