/*
 * Holds one recurrence rule for a recurring item: the first occurrence's start and duration, the
 * frequency and interval, the end given by Until or Count, the by-lists that narrow the
 * occurrences, the week start, and the exception and overridden occurrence ids. Each property
 * overrides a member of AbstractRecurrenceRule and reads or writes one field, and the base class
 * reaches the owning item through recurringItem. Only the Frequency setter does more: when a
 * frequency change moves the rule between no recurrence and recurrence, it also updates the item.
 * A rule is built empty for an item, copied from another rule, or filled field by field.
 */
using System;

namespace MailClient.Schedule.Recurrence
{
    /// <summary>
    /// Marked serializable, so every field, the item reference included, takes part in binary
    /// serialization.
    /// </summary>
    [Serializable()]
    public class RecurrenceRuleComposer : AbstractRecurrenceRule
    {
        /// <summary>
        /// Only the item-only constructor keeps this default of 1. The field constructors overwrite
        /// it with whatever interval they are given, zero included.
        /// </summary>
        protected int interval = 1;
        protected DateTime recurrenceStart;
        protected TimeSpan recurrenceDuration;

        protected RecurrenceFrequency frequency;
        
        /// <summary>
        /// until and count are stored as given, and nothing here decides which of them limits the
        /// rule. Both keep their defaults (DateTime.MinValue and 0) unless they are set.
        /// </summary>
        protected DateTime until;
        protected int count;
        
        /// <summary>
        /// A null by-list means that part is not set. The getters below turn null into an empty
        /// array.
        /// </summary>
        protected int[] bySecond;		
        protected int[] byMinute;
        protected int[] byHour;
        protected WeekDayNum[] byDay;
        protected int[] byMonthDay;
        protected int[] byYearDay;
        protected int[] byWeekNo;
        protected int[] byMonth;
        protected int[] bySetpos;

        /// <summary>
        /// Stays Monday unless a constructor or the setter supplies another day.
        /// </summary>
        protected DayOfWeek weekStart = DayOfWeek.Monday;

        protected DateTime[] exceptionRecurrenceIds;
        protected DateTime[] overriddenRecurrenceIds;

        /// <summary>
        /// The item this rule belongs to. The Frequency setter reads its Type and writes its Start
        /// and End.
        /// </summary>
        protected IRecurringItem item;

        /// <summary>
        /// The occurrence whose reminder is due next; kept by the item's reminder logic.
        /// </summary>
        protected DateTime nextRemindedOccurrence;

        /* overridden IRecurrenceRule Methods */

        public override DateTime RecurrenceStart
        {
            get 
            {
                return recurrenceStart;
            }
            set 
            {
                recurrenceStart = value;
            }
        }
        public override TimeSpan RecurrenceDuration
        {
            get 
            {
                return recurrenceDuration;
            }
            set 
            {
                recurrenceDuration = value;
            }
        }
        public override RecurrenceFrequency Frequency
        {
            get 
            { 
                return frequency;
            }
            set
            {
                // do calculation
                RecurringItemType oldRecurrenceType = (value == RecurrenceFrequency.NoRecurrence? RecurringItemType.Single : RecurringItemType.Recurring);
                // Single for NoRecurrence, Recurring for any other frequency.
                RecurringItemType newRecurrenceType = oldRecurrenceType;
                // frequency is stored before the item is compared and updated.
                // CalculateRuleBoundaries, and anything else called from the branch below,
                // therefore already sees the new value.
                frequency = value;

                // The item is changed only when its type differs from the one the new frequency
                // implies, so setting Daily on an item that is already Recurring just stores the
                // frequency. This line reads item, so the rule must have one attached.
                if (item.Type != newRecurrenceType)
                {
                    if (newRecurrenceType == RecurringItemType.Single)
                    {
                        // Turning recurrence off collapses the item to the rule's first
                        // occurrence. With RecurrenceStart 09:00 and RecurrenceDuration of one
                        // hour, the item gets Start 09:00 and End 10:00.
                        item.Start = RecurrenceStart;
                        item.End = RecurrenceStart + RecurrenceDuration;
                    }
                    else
                    {
                        // Turning recurrence on, for example Weekly on a Single item, leaves
                        // setting the item's times to CalculateRuleBoundaries in the base class.
                        CalculateRuleBoundaries();
                    }
                }
            }
        }
        public override DateTime Until
        {
            get 
            {
                return until;
            }
            set 
            {
                until = value;
            }
        }
        public override int Count
        {
            get 
            {
                return count;
            }
            set 
            {
                count = value;
            }
        }
        public override int Interval
        {
            get 
            {
                return interval;
            }
            set 
            {
                interval = value;
            }
        }
        public override int[] BySecond
        {
            get
            {
                // A null list comes back as a fresh empty array, so callers never see null.
                // Writing into that empty array leaves the rule unchanged, but a stored array is
                // returned as is, so edits to its elements change the rule.
                return bySecond != null? bySecond : new int[0];
            }
            set
            {
                 // Null is accepted and stored, which clears this part; the same holds for the
                 // other list setters.
                 bySecond = value;
            }
        }
        public override int[] ByMinute
        {
            get
            {
                return byMinute != null? byMinute : new int[0];
            }
            set
            {
                byMinute = value;
            }           
        }
        public override int[] ByHour
        {
            get
            {
                return byHour != null? byHour : new int[0];
            }
            set
            {
                byHour = value;
            }           
        }
        public override WeekDayNum[] ByDay
        {
            get
            {
                return byDay != null? byDay : new WeekDayNum[0];
            }
            set
            {
                byDay = value;
            }           
        }
        public override int[] ByMonthDay
        {
            get
            {
                return byMonthDay != null? byMonthDay : new int[0];
            }
            set
            {
                byMonthDay = value;
            }           
        }
        public override int[] ByYearDay
        {
            get
            {
                return byYearDay != null? byYearDay : new int[0];
            }
            set
            {
                byYearDay = value;
            }           
        }
        public override int[] ByWeekNo
        {
            get
            {
                return byWeekNo != null? byWeekNo : new int[0];
            }
            set
            {
                byWeekNo = value;
            }           
        }
        public override int[] ByMonth
        {
            get
            {
                return byMonth != null? byMonth : new int[0];
            }
            set
            {
                byMonth = value;
            }           
        }
        public override int[] BySetpos
        {
            get
            {
                return bySetpos != null? bySetpos : new int[0];
            }
            set
            {
                bySetpos = value;
            }           
        }
        public override DateTime[] ExceptionRecurrenceIds
        {
            get
            {
                return exceptionRecurrenceIds != null ? exceptionRecurrenceIds : new DateTime[0];
            }
            set
            {
                exceptionRecurrenceIds = value;
            }
        }
        /// <summary>
        /// The copy constructor always starts it empty.
        /// </summary>
        public override DateTime[] OverriddenRecurrenceIds
        {
            get
            {
                return overriddenRecurrenceIds != null ? overriddenRecurrenceIds : new DateTime[0];
            }
            set
            {
                overriddenRecurrenceIds = value;
            }
        }

        public override DayOfWeek WeekStart
        {
            get 
            {
                return weekStart;
            }
            set
            {
                weekStart = value;
            }
        }

        public DateTime NextRemindedOccurrence
        {
            get
            {
                return nextRemindedOccurrence;
            }
            set
            {
                nextRemindedOccurrence = value;
            }
        }

        /// <summary>
        /// Hands the owning item to the base class. It is null when the rule was built without an
        /// item.
        /// </summary>
        protected override IRecurringItem recurringItem
        {
            get
            {
                return item;
            }
        }


        /// <summary>
        /// An item-only rule starts with no recurrence. Start, duration, until and count keep their
        /// defaults, and interval stays 1.
        /// </summary>
        public RecurrenceRuleComposer(IRecurringItem item)
        {
            this.item = item;
            frequency = RecurrenceFrequency.NoRecurrence;
        }

        /// <summary>
        /// Copies each setting of rule through its getters, with two exceptions: the reminder
        /// occurrence keeps its default and the overridden ids start empty. The arrays are assigned
        /// as returned, with no copying here. Because this class's getters turn null into empty
        /// arrays, copying a rule of this type yields no null lists.
        /// </summary>
        public RecurrenceRuleComposer(IRecurringItem item, IRecurrenceRule rule)
        {
            this.item = item;
            this.recurrenceStart = rule.RecurrenceStart;
            this.recurrenceDuration = rule.RecurrenceDuration;

            this.frequency = rule.Frequency;

            this.until = rule.Until;
            this.count = rule.Count;
            
            this.interval = rule.Interval;

            this.bySecond = rule.BySecond;
            this.byMinute = rule.ByMinute;
            this.byHour = rule.ByHour;
            this.byDay = rule.ByDay;
            this.byMonthDay = rule.ByMonthDay;
            this.byYearDay = rule.ByYearDay;
            this.byWeekNo = rule.ByWeekNo;
            this.byMonth = rule.ByMonth;
            this.bySetpos = rule.BySetpos;

            this.weekStart = rule.WeekStart;

            this.exceptionRecurrenceIds = rule.ExceptionRecurrenceIds;
            this.overriddenRecurrenceIds = new DateTime[0];
        }

        /// <summary>
        /// All fields are filled through the constructor below first, and only then is the item
        /// attached.
        /// </summary>
        public RecurrenceRuleComposer(IRecurringItem item, RecurrenceFrequency freq,
            DateTime until, int count, int interval,
            int[] bySecond, int[] byMinute, int[] byHour, WeekDayNum[] byDay, int[] byMonthDay,
            int[] byYearDay, int[] byWeekNo, int[] byMonth, int[] bySetpos,
			DateTime[] exceptionRecurrenceIds, DateTime[] overriddenRecurrenceIds,
			DateTime nextRemindedOccurrence, DayOfWeek weekStart) :
            this(freq, until, count, interval,
                bySecond, byMinute, byHour, byDay, byMonthDay, 
                byYearDay, byWeekNo, byMonth, bySetpos, 
				exceptionRecurrenceIds, overriddenRecurrenceIds, nextRemindedOccurrence, weekStart)
        {
            this.item = item;
        }

        /// <summary>
        /// Stores each argument as given, nulls included. item stays null here, and recurrenceStart
        /// and recurrenceDuration keep their defaults until they are set through their properties.
        /// </summary>
        public RecurrenceRuleComposer(RecurrenceFrequency freq,
            DateTime until, int count, int interval,
            int[] bySecond, int[] byMinute, int[] byHour, WeekDayNum[] byDay, int[] byMonthDay,
            int[] byYearDay, int[] byWeekNo, int[] byMonth, int[] bySetpos,
			DateTime[] exceptionRecurrenceIds, DateTime[] overriddenRecurrenceIds,
			DateTime nextRemindedOccurrence, DayOfWeek weekStart)
        {
            this.frequency = freq;
            this.until = until;
            this.count = count;
            this.interval = interval;
            this.bySecond = bySecond;
            this.byMinute = byMinute;
            this.byHour = byHour;
            this.byDay = byDay;
            this.byMonthDay = byMonthDay;
            this.byYearDay = byYearDay;
            this.byWeekNo = byWeekNo;
            this.byMonth = byMonth;
            this.bySetpos = bySetpos;
            this.weekStart = weekStart;
            this.exceptionRecurrenceIds = exceptionRecurrenceIds;
            this.overriddenRecurrenceIds = overriddenRecurrenceIds;
            this.nextRemindedOccurrence = nextRemindedOccurrence;
        }

    }
}
