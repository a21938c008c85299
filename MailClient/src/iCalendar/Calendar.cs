using System;
using System.Collections.Generic;
using System.IO;

namespace MailClient.iCalendar
{
	/// <summary>
	/// VCALENDAR object: events, tasks, time zones and free/busy blocks, with the METHOD that
	/// tells what a scheduling message asks for.
	/// </summary>
	public class Calendar : Component
	{
		#region Constructors
		/// <summary>
		/// Creates an empty iCalendar 2.0 object.
		/// </summary>
		public Calendar() : base("VCALENDAR")
		{
			Properties.Add(new Property("PRODID", new TextValue("-//MailClient//iCalendar//EN", false)));
			Properties.Add(new Property("VERSION", new TextValue("2.0", false)));
		}

		/// <summary>
		/// Loads the first VCALENDAR of the stream. The stream is not closed.
		/// </summary>
		public Calendar(Stream stream) : base("VCALENDAR")
		{
			CalendarStreamReader reader = new CalendarStreamReader(stream);
			string line = reader.ReadLine();

			if (line == null || !line.Trim().Equals("BEGIN:VCALENDAR", StringComparison.InvariantCultureIgnoreCase))
				throw new FormatException(string.Format(MailClient.Resources.iCalendar_base.ICalendarPropertyNotValid, line));

			LoadComponent(reader);
		}
		#endregion

		#region Properties
		/// <summary>
		/// The iTIP method (REQUEST, REPLY, CANCEL...); null when the calendar has none.
		/// </summary>
		public string Method
		{
			get { return Properties.GetTextValueProperty("METHOD"); }
			set { Properties.SetTextValueProperty("METHOD", value); }
		}

		/// <summary>
		/// The events and tasks, in order. The list is a copy, so components may be added or removed
		/// while it is walked.
		/// </summary>
		public List<ScheduleComponent> ScheduleComponents
		{
			get
			{
				List<ScheduleComponent> list = new List<ScheduleComponent>();

				foreach (Component component in Components)
				{
					ScheduleComponent scheduleComponent = component as ScheduleComponent;
					if (scheduleComponent != null)
						list.Add(scheduleComponent);
				}

				return list;
			}
		}
		#endregion

		#region Methods
		public Event GetFirstEvent()
		{
			return (Event)Components.Find(component => component is Event);
		}

		public ScheduleComponent GetFirstScheduleComponent()
		{
			return (ScheduleComponent)Components.Find(component => component is ScheduleComponent);
		}

		/// <summary>
		/// Finds the VTIMEZONE with the TZID; null when there is none.
		/// </summary>
		public TimeZone GetTimeZone(string tzid)
		{
			foreach (Component component in Components)
			{
				TimeZone timeZone = component as TimeZone;
				if (timeZone != null && timeZone.TimeZoneId == tzid)
					return timeZone;
			}

			return null;
		}

		/// <summary>
		/// Adds a copy of the zone after the zones already present, unless a zone with its TZID is
		/// there. A null zone (UTC or floating) adds nothing.
		/// </summary>
		public void AddTimeZone(TimeZone timeZone)
		{
			if (timeZone == null || GetTimeZone(timeZone.TimeZoneId) != null)
				return;

			int index = 0;
			while (index < Components.Count && Components[index] is TimeZone)
				index++;

			Components.Insert(index, (TimeZone)timeZone.Clone());
		}

		/// <summary>
		/// VEVENT, VTODO, VTIMEZONE and VFREEBUSY get their own classes; any other block is kept
		/// as a plain component.
		/// </summary>
		protected override Component CreateNestedComponent(string name, CalendarStreamReader reader)
		{
			switch (name)
			{
				case "VEVENT":
					return new Event(reader);
				case "VTODO":
					return new Task(reader);
				case "VTIMEZONE":
					return new TimeZone(reader);
				case "VFREEBUSY":
					return new Freebusy(reader);
			}

			return base.CreateNestedComponent(name, reader);
		}

		/// <summary>
		/// Deep copy: every property and component is cloned.
		/// </summary>
		public override object Clone()
		{
			Calendar calendar = new Calendar();

			calendar.Properties.Clear();
			foreach (IProperty property in Properties)
				calendar.Properties.Add((IProperty)property.Clone());

			foreach (Component component in Components)
				calendar.Components.Add((Component)component.Clone());

			return calendar;
		}
		#endregion
	}
}
