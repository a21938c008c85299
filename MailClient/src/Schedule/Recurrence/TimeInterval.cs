/*
 * Holds a start and an end DateTime that are set once by the constructor and are read-only
 * afterwards; the constructor does not check their order.
 */
using System;

namespace MailClient.Schedule.Recurrence
{
    public class TimeInterval
    {
        private DateTime start;
        private DateTime end;

        public DateTime Start
        {
            get { return this.start; }
        }

        public DateTime End
        {
            get { return this.end; }
        }

        public TimeInterval(DateTime start, DateTime end)
        {
            this.start = start;
            this.end = end;
        }
    }
}
