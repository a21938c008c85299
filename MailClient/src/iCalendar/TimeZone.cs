/*
 * Represents an iCalendar VTIMEZONE component whose TZID text property is exposed as TimeZoneId.
 * It can be created empty or read from a calendar stream.
 */
using System;

namespace MailClient.iCalendar
{
	public class TimeZone : Component
	{
		#region Constructors
		public TimeZone() : base("VTIMEZONE")
		{
		}

		public TimeZone(CalendarStreamReader reader) : this(reader, false)
		{
		}

		public TimeZone(CalendarStreamReader reader, bool skipFirstLine) : base("VTIMEZONE", reader, skipFirstLine)
		{
		}
		#endregion

		#region Properties
		public string TimeZoneId
		{
			get
			{
				return this.Properties.GetTextValueProperty("TZID");
			}
			set
			{
				this.Properties.SetTextValueProperty("TZID", value);
			}
		}
		#endregion

		#region Override Methods
		/// <summary>
		/// Builds a fresh, empty VTIMEZONE and adds clones of every property and subcomponent. Each
		/// subcomponent's Clone must return a Component, or the cast throws.
		/// </summary>
		public override object Clone()
		{
			TimeZone newTimezone = new TimeZone();

		  	foreach(IProperty property in this.Properties)
		  	{
		  		newTimezone.Properties.Add((IProperty)property.Clone());
		  	}

		  	foreach(Component component in this.Components)
		  	{
		  		newTimezone.Components.Add((Component)component.Clone());
		  	}
			
		  	return newTimezone;
		}
		#endregion
	}
}
