/*
 * Records what was found for one scheduling component taken from an iTIP message. It holds the
 * component itself and the schedule object passed as its match. It also holds the item type, the
 * user's role, the matched attendee, a set of flags and a list of calendar component differences.
 * Every value is fixed by the constructor except Flags, whose internal setter lets code in the
 * same assembly replace the flags after creation. Nothing is validated, so nulls are stored and
 * returned exactly as given.
 */
using System;
using System.Collections.Generic;

using MailClient.iCalendar;
using MailClient.Schedule.Attendee;

namespace MailClient.Schedule.Itip
{
    public class ItipMessageItem
    {
        private ScheduleComponent component;
        private IScheduleObject matchingObject;
        private ItipMessageItemType type;
        private ScheduleUserRole role;
        private IAttendee matchedAttendee;
        private ItipMessageItemFlags flags;
        /// <summary>
        /// The list is kept by reference, so adding to the caller's list after construction changes
        /// what Differences returns.
        /// </summary>
        private List<IcalendarComponentDifference> differences;

        public ScheduleComponent Component
        {
            get
            {
                return component;
            }
        }
     
        public IScheduleObject MatchingObject
        {
            get
            {
                return matchingObject;
            }
        }
     
        public ItipMessageItemType Type
        {
            get
            {
                return type;
            }
        }
     
        public ScheduleUserRole Role
        {
            get
            {
                return role;
            }
        }
     
        public IAttendee MatchedAttendee
        {
            get
            {
                return matchedAttendee;
            }
        }
     
        public ItipMessageItemFlags Flags
        {
            get
            {
                return flags;
            }

            // The setter is internal, so Flags is read-only outside the assembly; inside it, a set
            // replaces the whole flag value rather than single bits.
            internal set
            {
                flags = value;
            }
        }

        public List<IcalendarComponentDifference> Differences
        {
            get
            {
                return differences;
            }
        }

        public ItipMessageItem(ScheduleComponent component, IScheduleObject matchingObject, ItipMessageItemType type, ScheduleUserRole role, IAttendee matchedAttendee, ItipMessageItemFlags flags, List<IcalendarComponentDifference> differences)
        {
            this.component = component;
            this.matchingObject = matchingObject;
            this.type = type;
            this.role = role;
            this.matchedAttendee = matchedAttendee;
            this.flags = flags;
            this.differences = differences;
        }
    }
}
