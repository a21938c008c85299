/*
 * VEVENT calendar component exposing the end time, its TZID, the duration and the transparency as
 * typed views over named properties. The reader constructor parses an existing event, and only
 * VALARM is recognized as a nested component. Clone builds a new event from copies of each
 * property and nested component.
 */
using System;

namespace MailClient.iCalendar
{
    public class Event : ScheduleComponent
    {
        public Event()
            : base( "VEVENT" )
        {
        }

        public Event( CalendarStreamReader reader )
            : base( "VEVENT", reader )
        {
        }

        /// <summary>
        /// Returns an Alarm for VALARM and null for any other nested component name.
        /// </summary>
        protected override Component CreateNestedComponent( string name, CalendarStreamReader reader )
        {
            switch ( name )
            {
                case "VALARM":
                    return new Alarm( reader );
            }

            return null;
        }

        public DateTime End
        {
            get
            {
                return Properties.GetDateTimeValueProperty( "DTEND" );
            }
            set
            {
                Properties.SetDateTimeValueProperty( "DTEND", value );
            }
        }

        /// <summary>
        /// Setter only; it writes DTEND as a date value, whereas End writes a date-time value.
        /// </summary>
        public DateTime EndAsDate
        {
            set
            {
                Properties.SetDateValueProperty( "DTEND", value );
            }
        }

        public string EndTzId
        {
            get
            {
                // No DTEND property means no TZID, so the getter returns null.
                IProperty end = Properties.Find( "DTEND" );
                if ( end == null )
                    return null;

                return end.Parameters.GetParameterValueParameter( "TZID" );
            }
            set
            {
                IProperty start = Properties.Find( "DTEND" );
                if ( start == null )
                {
                    // Setting a TZID needs a DTEND to attach to, so a missing one is created with
                    // the current UTC time before the parameter is set.
                    start = new Property( "DTEND", new DateTimeValue( DateTime.UtcNow ) );
                    Properties.Add( start );
                }

                start.Parameters.SetParameterValueParameter( "TZID", value, true );
            }
        }

        /// <summary>
        /// Gets or sets the duration.
        /// </summary>
        /// <value>The duration.</value>
        public TimeSpan Duration
        {
            get
            {
                return Properties.GetDurationValueProperty( "DURATION" );
            }
            set
            {
                Properties.SetDurationValueProperty( "DURATION", value );
            }
        }

        /// <summary>
        /// Gets or sets the transparency.
        /// </summary>
        /// <value>The transparency.</value>
        public string Transparency
        {
            get
            {
                return Properties.GetTextValueProperty( "TRANSP" );
            }
            set
            {
                Properties.SetTextValueProperty( "TRANSP", value );
            }
        }

        /// <summary>
        /// Starts from an empty VEVENT and adds clones of each property and component, so changes
        /// to the copy do not reach this event's property or component objects.
        /// </summary>
        public override object Clone()
        {
            Event clonedEvent = new Event();
            foreach ( IProperty prop in Properties )
                clonedEvent.Properties.Add( (IProperty)prop.Clone() );
            foreach ( Component comp in Components )
                clonedEvent.Components.Add( (Component)comp.Clone() );
            return clonedEvent;
        }
    }
}
