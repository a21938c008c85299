/*
 * Flattens an IEvent into a serializable snapshot: the constructor copies its times, texts and
 * reminder values, wraps its recurrence in a RecurrenceRuleComposerSerializable, and keeps only
 * the category's ID.
 */
using System;
using MailClient.Recurrence;

namespace MailClient.Event
{
	#region EventComposerSerializable
	[Serializable]
	public class EventComposerSerializable
	{
		private DateTime created;
		private DateTime start;
		private DateTime end;
		private string summary;
		private string description;
		private string location;		
		private int categoryNr;
		private TimeSpan reminderAdvance;
		private DateTime nextReminder;
		private RecurrenceRuleComposerSerializable recurrenceRuleComposer;
		
		public EventComposerSerializable(IEvent ev)
		{
			created = ev.Created;
			start = ev.Start;
			end = ev.End;
			summary = ev.Summary;
			description = ev.Description;
			location = ev.Location;
			reminderAdvance = ev.ReminderAdvance;
			nextReminder= ev.NextReminder;

			recurrenceRuleComposer = new RecurrenceRuleComposerSerializable(ev.Recurrence);
			
			// With no category, 0 is stored, so it reads the same as a category whose ID is 0.
			if(ev.Category == null)
				categoryNr = 0;
			else
				categoryNr = ev.Category.ID;
		}
		
		public virtual DateTime Created
		{
			get
			{
				return created;
			}
			set
			{
				created = value;
			}
		}
		
		public virtual DateTime Start
		{
			get
			{
				return start;
			}
			
			set
			{
				start = value;
			}
		}
		
		/// <summary>
		/// Returns the start time, so setting Start also changes this value.
		/// </summary>
		public virtual DateTime RecurrenceId
		{
			get{ return start; }
		}
		
		public virtual DateTime End
		{
			get
			{
				return end;
			}
			set
			{
				end = value;
			}
		}
		 
		/// <summary>
		/// The getter goes through the virtual End and Start, but the setter uses the fields; for
		/// example, a start of 10:00 with 90 minutes gives an end of 11:30.
		/// </summary>
		public TimeSpan Duration
		{
			get{ return End-Start; }
			set{ end = start+value; }
		}
		
		public string Summary
		{
			get
			{
				return summary;
			}
			set
			{
				summary = value;
			}
		}
		
		public string Description
		{
			get
			{
				return description;
			}
			set
			{
				description = value;
			}
		}
		
		public string Location
		{
			get
			{
				return location;
			}
			set
			{
				location = value;
			}
		}
		
		/// <summary>
		/// Holds only the category's integer ID, not the category object.
		/// </summary>
		public int Category
		{
			get
			{
				return categoryNr;
			}
			set
			{
				categoryNr = value;
			}
		}
		public RecurrenceRuleComposerSerializable RecurrenceRuleComposer
		{
			get{ return recurrenceRuleComposer; }		
		}
	}
	#endregion
}
