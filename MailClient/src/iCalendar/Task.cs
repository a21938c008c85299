using System;

namespace MailClient.iCalendar
{
    /// <summary>
    /// Represents a component that has scheduling information. Eg. Events and To-Dos. 
    /// </summary>
    public class Task : ScheduleComponent
    {			
        /// <summary>
        /// A to-do is a "VTODO" component.
        /// </summary>
        public Task() : base("VTODO")
        {
        }
        
        public Task(CalendarStreamReader reader) : base("VTODO", reader)
        {
        }
        
        /// <summary>
        /// Only "VALARM" is a recognised nested component; any other name yields null.
        /// </summary>
        protected override Component CreateNestedComponent(string name, CalendarStreamReader reader)
        {
        	switch(name)
        	{
        		case "VALARM":
        			return new Alarm(reader);
        	}
        	
        	return null;
        }
        
        /// <summary>
        /// Get or set date/time value of "DUE" property. 
        /// </summary>
        public DateTime Due
        {
          get { return Properties.GetDateTimeValueProperty("DUE"); }
          set { Properties.SetDateTimeValueProperty("DUE", value); }
        }
        
        /// <summary>
        /// Set date value of "DUE" property.
        /// </summary>
        public DateTime DueAsDate
        {
          // Writes a date-only value, with no time part.
          set { Properties.SetDateValueProperty("DUE", value); }
        }
        
        /// <summary>
        /// Get or set value of "TZID" parameter of "DUE" property that
        /// specifies a TimeZone ID.
        /// </summary>
        public string DueTzId
        {
          get
          {
          	// Without a "DUE" property there is nowhere for TZID to live, so null is returned.
          	IProperty prop = Properties.Find("DUE");
          	if (prop == null)
          		return null;
          		
            return prop.Parameters.GetParameterValueParameter("TZID");
          }
          set
          {
          	// With no "DUE" yet, one is created with the current UTC time so that TZID has a
          	// property to attach to; the due time then becomes the moment of this call.
          	IProperty prop = Properties.Find("DUE");
          	if (prop == null)
          	{
          		prop = new Property("DUE",
          		                    new DateTimeValue(DateTime.UtcNow));
          		Properties.Add(prop);
          	}
          	
            prop.Parameters.SetParameterValueParameter("TZID", value, true);
          }
        }
        
        /// <summary>
        /// Gets or sets the value of "DURATION" property. 
        /// </summary>
        public TimeSpan Duration
        {
          get { return Properties.GetDurationValueProperty("DURATION"); }
          set { Properties.SetDurationValueProperty("DURATION", value); }
        }
        
        /// <summary>
        /// Gets or sets the Date/Time value of "COMPLETED" property.
        /// </summary>
        public DateTime Completed
        {
          get { return Properties.GetDateTimeValueProperty("COMPLETED"); }
          set { Properties.SetDateTimeValueProperty("COMPLETED", value); }
        }
        
        /// <summary>
        /// Gets or sets value of "PERCENT-COMPLETE" property. 
        /// </summary>
        public int Percent
        {
          // iCalendar expects a value from 0 to 100; any int is passed through unchecked.
          get { return Properties.GetIntegerValueProperty("PERCENT-COMPLETE"); }
          set { Properties.SetIntegerValueProperty("PERCENT-COMPLETE", value); }
        }
        
        /// <summary>
        /// Gets or sets the Text value of "STATUS" property
        /// </summary>
        public string Status
        {
          get { return Properties.GetTextValueProperty("STATUS"); }
          set { Properties.SetTextValueProperty("STATUS", value); }
        }
        
        /// <summary>
        /// Creates a memberwise "deep" clone of this component.
        /// </summary>
        /// <returns>A memberwise copy of this component.</returns>
        public override object Clone()
        {
        	// Each property and nested component is cloned on its own, so the copy does not hold
        	// the same objects as this task.
        	Task clone = new Task();
        	// Clone properties
        	foreach(IProperty property in Properties)
        	{
        		clone.Properties.Add((IProperty)property.Clone());
        	}

        	// Clone components
        	foreach(Component component in this.Components)
        	{
        		clone.Components.Add((Component)component.Clone());
        	}

        	return clone;
        }
    }
}
