using System;
using System.Xml.Serialization;

namespace MailClient.iCalendar
{
    /// <summary>
    /// calendar component: represents an alarm that can be triggered
    /// in response to scheduled events or to-dos
    /// </summary>
    public sealed class Alarm : Component
    {
        #region Constructors

        /// <summary>
        /// constructs an default empty Alarm
        /// </summary>
        public Alarm() : base("VALARM") { }

        /// <summary>
        /// constructs and initializes the Alarm from a reader
        /// </summary>
        /// <param name="reader">the reader</param>
        public Alarm(CalendarStreamReader reader) : base("VALARM", reader) { }

        #endregion

        #region Properties

        /// <summary>
        /// An action to be invoked when this alarm is triggered.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Non-Empty, Only One
        /// </para>
        /// </remarks>
        /// <example>
        /// AUDIO<br/>
        /// DISPLAY<br/>
        /// PROCEDURE
        /// </example>
        /// <example>
        /// A icalendar component.<br/>
        /// BEGIN:VALARM<br/>
        /// ACTION:DISPLAY<br/>
        /// TRIGGER;VALUE=DURATION:-P0W0DT0H0M15S<br/>
        /// DESCRIPTION:Conference call<br/>
        /// END:VALARM
        /// </example>
        public string Action
        {
            get { return Properties.GetTextValueProperty("ACTION"); }
            set { Properties.SetTextValueProperty("ACTION", value); }
        }

        /// <summary>
        /// The trigger duration value.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Required
        /// </para>
        /// </remarks>
        public TimeSpan TriggerDuration
        {
            get { return Properties.GetDurationValueProperty("TRIGGER"); }
            set
            {
                Properties.SetDurationValueProperty("TRIGGER", value);
                // Clearing VALUE marks the trigger as the default duration form, so it no longer
                // reads as DATE-TIME.
                Properties.SetParameterValueParameter("TRIGGER", "VALUE", null, false);
            }
        }

        /// <summary>
        /// The trigger date time value.
        /// </summary>
        public System.DateTime TriggerDateTime
        {
            get { return Properties.GetDateTimeValueProperty("TRIGGER"); }
            set
            {
                Properties.SetDateTimeValueProperty("TRIGGER", value);
                // An absolute trigger needs VALUE=DATE-TIME so that readers do not parse it as a
                // duration.
                Properties.SetParameterValueParameter("TRIGGER", "VALUE", "DATE-TIME", false);
            }
        }

        /// <summary>
        /// The duration between each repeat.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Optional&lt;Non-Empty, Only One&gt;
        /// </para>
        /// </remarks>
        public TimeSpan Duration
        {
            get { return Properties.GetDurationValueProperty("DURATION"); }
            set { Properties.SetDurationValueProperty("DURATION", value); }
        }

        /// <summary>
        /// Specifies whether the trigger is related to the start or the end of the calendar event.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Copies Start and End
        /// </para>
        /// </remarks>
        public string Related
        {
            get
            {
                // With no TRIGGER property the getter returns an empty string instead of null.
                IProperty property = Properties.Find("TRIGGER");
                if (property == null) return "";

                return property.Parameters.GetParameterValueParameter("RELATED");
            }
            set
            {
                IProperty property = Properties.Find("TRIGGER");
                // Setting RELATED before any trigger creates a zero-length duration trigger to
                // hold the parameter.
                if (property == null)
                    Properties.Add(property = new Property("TRIGGER", new IValue[] {new DurationValue(TimeSpan.Zero)}));

                property.Parameters.SetParameterValueParameter("RELATED", value, false);
            }
        }

        /// <summary>
        /// The number of time an alarm should repeat
        /// </summary>
        /// <remarks>
        /// <para>
        /// Optional&lt;Non-Empty, Only One&gt;
        /// </para>
        /// </remarks>
        public int Repeat
        {
            get { return Properties.GetIntegerValueProperty("REPEAT"); }
            set { Properties.SetIntegerValueProperty("REPEAT", value); }
        }

        /// <summary>
        /// An uri to an attachment
        /// </summary>
        /// <remarks>
        /// <para>
        /// Optional&lt;Non-Empty, Only One&gt;
        /// </para>
        /// </remarks>
        public string Attach
        {
            get { return Properties.GetUriValueProperty("ATTACH"); }
            set { Properties.SetUriValueProperty("ATTACH", value); }
        }

        /// <summary>
        /// The description
        /// </summary>
        /// <remarks>
        /// <para>
        /// Required
        /// </para>
        /// </remarks>
        public string Description
        {
            get { return Properties.GetTextValueProperty("DESCRIPTION"); }
            set { Properties.SetTextValueProperty("DESCRIPTION", value); }
        }

        /// <summary>
        /// The summary.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Required
        /// </para>
        /// </remarks>
        public string Summary
        {
            get { return Properties.GetTextValueProperty("SUMMARY"); }
            set { Properties.SetTextValueProperty("SUMMARY", value); }
        }

        /// <summary>
        /// The last alarm acknowledgment
        /// </summary>
        [XmlIgnore]
        public DateTime LastAck
        {
            // The acknowledgment time is kept in an X-MOZ property and is left out of XML
            // serialization.
            get { return Properties.GetDateTimeValueProperty("X-MOZ-LASTACK"); }
            set { Properties.SetDateTimeValueProperty("X-MOZ-LASTACK", value); }
        }

        #endregion

        #region Clonable

        /// <summary>
        /// Copies the object
        /// </summary>
        /// <returns>a copy of the object</returns>
        public override object Clone()
        {
            // Properties and subcomponents are cloned one by one so the copy can be edited without
            // touching this alarm.
            Alarm component = new Alarm();
            foreach (Property property in Properties)
            {
                component.Properties.Add(property.Clone() as IProperty);
            }
            foreach (Component subComponent in Components)
            {
                component.Components.Add(subComponent.Clone() as Component);
            }
            return component;
        }

        #endregion
    }
}
