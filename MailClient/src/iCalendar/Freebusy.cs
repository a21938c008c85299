/*
 * Models an iCalendar VFREEBUSY component on top of the Component base, exposing DTSTART, DTEND
 * and the periods listed in its FREEBUSY properties. FBTYPE text is mapped to the standard
 * free/busy types, any other value is kept as a custom type, and FreebusyTypeToString maps them
 * back. Clone copies each property and child component into a new instance.
 */
using System;
using System.Collections.Generic;

using MailClient.Schedule.Freebusy;
namespace MailClient.iCalendar
{
    public class Freebusy : Component
    {
        public Freebusy() : base("VFREEBUSY")
        {
        }
        public Freebusy(CalendarStreamReader reader) : base("VFREEBUSY", reader)
        {
        }
        public IEnumerable<IFreebusyPeriod> Periods
        {
            get
            {
                // Lazily yields one period per value of each FREEBUSY property; a property without
                // FBTYPE counts as BUSY, and only the first FBTYPE value is read.
                foreach (IProperty freebusyProperty in Properties.FindAll("FREEBUSY"))
                {
                    IParameter fbTypeParameter = freebusyProperty.Parameters.Find("FBTYPE");
                    FreebusyType fbType;
                    if (fbTypeParameter != null)
                    {
                        fbType = FreebusyTypeFromString(fbTypeParameter.Values[0].Data);
                    }
                    else
                    {
                        fbType = new FreebusyType(StandardFreebusyType.Busy);
                    }
                    foreach (PeriodValue value in freebusyProperty.Values)
                    {
                        // A value with a duration ends at start plus duration, e.g. start 09:00
                        // with duration PT1H ends at 10:00; otherwise its explicit end is used.
                        yield return new FreebusyPeriod(value.StartDateData, value.HasDuration ? value.StartDateData + value.DurationData : value.EndDateData, fbType);
                    }
                }
            }
        }
        public DateTime Start
        {
            get { return Properties.GetDateTimeValueProperty("DTSTART"); }
        }
        public DateTime End
        {
            get { return Properties.GetDateTimeValueProperty("DTEND"); }
        }
        protected FreebusyType FreebusyTypeFromString(string freebusyTypeString)
        {
            switch (freebusyTypeString)
            {
                case "FREE":
                    return new FreebusyType(StandardFreebusyType.Free);
                case "BUSY":
                    return new FreebusyType(StandardFreebusyType.Busy);
                case "BUSY-UNAVAILABLE":
                    return new FreebusyType(StandardFreebusyType.BusyUnavailable);
                case "BUSY-TENTATIVE":
                    return new FreebusyType(StandardFreebusyType.BusyTentative);
                // Any other text, such as an X- extension name, becomes a custom type holding the
                // raw string.
                default:
                    return new FreebusyType(freebusyTypeString);
            }
        }

        protected string FreebusyTypeToString(FreebusyType freebusyType)
        {
            switch (freebusyType.Type)
            {
                // None marks a custom type; a null custom name gives an empty string.
                case StandardFreebusyType.None:
                    return freebusyType.CustomType == null?"":freebusyType.CustomType;

                case StandardFreebusyType.Free:
                    return "FREE";

                case StandardFreebusyType.Busy:
                    return "BUSY";

                case StandardFreebusyType.BusyUnavailable:
                    return "BUSY-UNAVAILABLE";

                case StandardFreebusyType.BusyTentative:
                    return "BUSY-TENTATIVE";
                default:
                    return "";
            }
        }

        public override object Clone()
        {
            Freebusy c = new Freebusy();

            foreach (Property p in Properties)
            {
                c.Properties.Add(p.Clone() as IProperty);
            }

            foreach (Component component in Components)
            {
                c.Components.Add(component.Clone() as Component);
            }
 
            return c;
        }
    }
}
