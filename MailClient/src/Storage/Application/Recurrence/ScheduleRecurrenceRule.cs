/*
 * Exposes the recurrence fields of a schedule item as a rule object that reads from and writes to
 * the item's stored data, so the rule holds no copy of its own. Every getter reads straight from
 * parentItem.DataObject.Recurrence, and the array getters turn a stored null into a fresh empty
 * array. Every setter first checks whether the value changed and then wraps the write in
 * parentItem.BeginUpdate() and parentItem.EndUpdate(). Between those calls it passes UpdateField
 * the key names of the fields it touched. Frequency is the one setter that can also change the
 * item's type, start and end.
 */
using System;
using MailClient.Schedule.Recurrence;
using MailClient.Storage.Application.Schedule;

namespace MailClient.Storage.Application.Recurrence
{
    //
    // Summary:
    //     Represents an RFC 2445 recurrence rule for events, todos and journals
    public class ScheduleRecurrenceRule<TItem> : AbstractRecurrenceRule
        where TItem : ScheduleItem<TItem>, new()
    {
        /// <summary>
        /// The item whose data this rule reads and writes; it is readonly, so a rule instance stays
        /// bound to one item for its whole lifetime.
        /// </summary>
        private readonly ScheduleItem<TItem> parentItem;

        /// <summary>
        /// Hands the owning item to the base class through this override, so base logic works on
        /// the same item this class edits.
        /// </summary>
        protected override IRecurringItem recurringItem
        {
            get
            {
                return parentItem;
            }
        }

        /// <summary>
        /// Internal, so only code inside this assembly can create a rule; no null check is made, so
        /// any later property access on a null item would throw.
        /// </summary>
        internal ScheduleRecurrenceRule(
            ScheduleItem<TItem> parentItem)
        {
            this.parentItem = parentItem;
        }

        /// <summary>
        /// Property indicating RecurrenceStart.
        /// The recurrence start is the basis for the first recurrence and calculation.
        /// </summary>
        public override DateTime RecurrenceStart
        {
            get
            {
                return parentItem.DataObject.Recurrence.RecurrenceStart;
            }
            set
            {
                // Equal values skip the whole update block, so assigning the current start
                // produces no BeginUpdate/EndUpdate pair and no UpdateField call.
                if (parentItem.DataObject.Recurrence.RecurrenceStart != value)
                {
                    // Every setter in this class uses the same order: BeginUpdate, then write the
                    // data, then UpdateField with the changed keys, then EndUpdate. Keep that
                    // order when adding a setter.
                    parentItem.BeginUpdate();

                    parentItem.DataObject.Recurrence.RecurrenceStart = value;
                    // The key passed here is a lowercase-initial form of the property name; each
                    // setter passes its own key, and keys must match what UpdateField expects.
                    parentItem.UpdateField(parentItem, new[] { "recurrenceStart" });

                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Property indicating recurrence duration.
        /// </summary>
        public override TimeSpan RecurrenceDuration
        {
            get
            {
                return parentItem.DataObject.Recurrence.RecurrenceDuration;
            }
            set
            {
                if (parentItem.DataObject.Recurrence.RecurrenceDuration != value)
                {
                    parentItem.BeginUpdate();

                    parentItem.DataObject.Recurrence.RecurrenceDuration = value;
                    parentItem.UpdateField(parentItem, new[] { "recurrenceDuration" });

                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Property indicating recurrence frequency.
        /// </summary>
        public override MailClient.Schedule.Recurrence.RecurrenceFrequency Frequency
        {
            get
            {
                return parentItem.DataObject.Recurrence.Frequency;
            }
            set
            {
                // Frequency drives the item's Single or Recurring type, so unlike the other
                // setters it may report up to six field keys in one update.
                if (parentItem.DataObject.Recurrence.Frequency != value)
                {
                    parentItem.BeginUpdate();

                    // The new frequency is stored before anything else, so the rest of this block
                    // sees the item already at its new frequency.
                    parentItem.DataObject.Recurrence.Frequency = value;

                    // NoRecurrence maps to Single and every other frequency maps to Recurring. For
                    // example, switching Daily to Weekly keeps the type Recurring, while Weekly to
                    // NoRecurrence turns it into Single.
                    var newType = (value == RecurrenceFrequency.NoRecurrence ?
                        RecurringItemType.Single : RecurringItemType.Recurring);
                    // If the type does not change, as when moving between two repeating
                    // frequencies, only the frequency key is reported (else branch below).
                    if (parentItem.DataObject.Type != newType)
                    {
                        // Type is changed which is heavy change
                        parentItem.DataObject.Type = newType;

                        // Turning a recurring item into a single one copies the recurrence timing
                        // onto the item's own start and end fields, plus their UTC and local
                        // forms.
                        if (newType == RecurringItemType.Single)
                        {
                            // Make start and end the same as recurrence start and end
                            parentItem.DataObject.Start = RecurrenceStart;
                            // StartUtc and StartLocal are derived from the start just set, using
                            // the item's StartTimeZone. The end below uses EndTimeZone instead, so
                            // the two times can be converted with different zones.
                            parentItem.DataObject.StartUtc = parentItem.StartTimeZone.ConvertTimeToUtc(parentItem.DataObject.Start);
                            parentItem.DataObject.StartLocal = parentItem.StartTimeZone.ConvertTimeToLocalTimeZone(parentItem.DataObject.Start);

                            // End is recurrence start plus duration. For example, a recurrence
                            // starting at 09:00 with a 01:30 duration gives a single item from
                            // 09:00 to 10:30.
                            parentItem.DataObject.End = RecurrenceStart + RecurrenceDuration;
                            parentItem.DataObject.EndUtc = parentItem.EndTimeZone.ConvertTimeToUtc(parentItem.DataObject.End);
                            parentItem.DataObject.EndLocal = parentItem.EndTimeZone.ConvertTimeToLocalTimeZone(parentItem.DataObject.End);

                            // Reports frequency, type and the start and end keys, including the
                            // UTC ones, because all of them were rewritten above.
                            parentItem.UpdateField(parentItem,
                                new[] { "frequency", "type", "start", "end", "startUtc", "endUtc" });
                        }
                        else
                        {
                            // Changing to Recurring leaves the item's start and end untouched, so
                            // only frequency and type are reported.
                            parentItem.UpdateField(parentItem,
                                new[] { "frequency", "type" });
                        }
                    }
                    else
                    {
                        parentItem.UpdateField(parentItem,
                            new[] { "frequency" });
                    }

                    // EndUpdate runs once on every path inside the changed-value branch, closing
                    // the BeginUpdate above whichever branch was taken.
                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Property indicating recurrence limit DateTime
        /// </summary>
        public override DateTime Until
        {
            get
            {
                return parentItem.DataObject.Recurrence.Until;
            }
            set
            {
                if (parentItem.DataObject.Recurrence.Until != value)
                {
                    parentItem.BeginUpdate();

                    parentItem.DataObject.Recurrence.Until = value;
                    parentItem.UpdateField(parentItem, new[] { "until" });

                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Property indicating recurrence count.
        /// </summary>
        public override int Count
        {
            get
            {
                return parentItem.DataObject.Recurrence.Count;
            }
            set
            {
                if (parentItem.DataObject.Recurrence.Count != value)
                {
                    parentItem.BeginUpdate();

                    parentItem.DataObject.Recurrence.Count = value;
                    parentItem.UpdateField(parentItem, new[] { "count" });

                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Property indicating recurrence Interval
        /// </summary>
        public override int Interval
        {
            get
            {
                return parentItem.DataObject.Recurrence.Interval;
            }
            set
            {
                if (parentItem.DataObject.Recurrence.Interval != value)
                {
                    parentItem.BeginUpdate();

                    parentItem.DataObject.Recurrence.Interval = value;
                    parentItem.UpdateField(parentItem, new[] { "interval" });

                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Property indicating * recurrence second
        /// </summary>
        public override int[] BySecond
        {
            get
            {
                // Null storage reads as a new empty array on each call, so callers can use Length
                // and loops without null checks. Writing into the returned empty array does not
                // reach the stored data.
                return parentItem.DataObject.Recurrence.BySecond ?? new int[0];
            }
            set
            {
                // Arrays are compared by reference, not by contents. Assigning a new array with
                // the same numbers still counts as a change, and assigning the stored array object
                // back does not. For example, setting {0, 30} again as a fresh array triggers an
                // update.
                if (parentItem.DataObject.Recurrence.BySecond != value)
                {
                    parentItem.BeginUpdate();

                    parentItem.DataObject.Recurrence.BySecond = value;
                    parentItem.UpdateField(parentItem, new[] { "bySecond" });

                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Property indicating * recurrence ByMinute
        /// </summary>
        public override int[] ByMinute
        {
            get
            {
                return parentItem.DataObject.Recurrence.ByMinute ?? new int[0];
            }
            set
            {
                if (parentItem.DataObject.Recurrence.ByMinute != value)
                {
                    parentItem.BeginUpdate();

                    parentItem.DataObject.Recurrence.ByMinute = value;
                    parentItem.UpdateField(parentItem, new[] { "byMinute" });

                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Property indicating * recurrence ByHour
        /// </summary>
        public override int[] ByHour
        {
            get
            {
                return parentItem.DataObject.Recurrence.ByHour ?? new int[0];
            }
            set
            {
                if (parentItem.DataObject.Recurrence.ByHour != value)
                {
                    parentItem.BeginUpdate();

                    parentItem.DataObject.Recurrence.ByHour = value;
                    parentItem.UpdateField(parentItem, new[] { "byHour" });

                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Property indicating * recurrence ByDay
        /// </summary>
        public override WeekDayNum[] ByDay
        {
            get
            {
                // Same null-to-empty rule as the int arrays, returning an empty WeekDayNum array
                // when no day rule is stored.
                return parentItem.DataObject.Recurrence.ByDay ??
                    new WeekDayNum[0];
            }
            set
            {
                if (parentItem.DataObject.Recurrence.ByDay != value)
                {
                    parentItem.BeginUpdate();

                    parentItem.DataObject.Recurrence.ByDay = value;
                    parentItem.UpdateField(parentItem, new[] { "byDay" });

                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Property indicating * recurrence ByMonthDay
        /// </summary>
        public override int[] ByMonthDay
        {
            get
            {
                return parentItem.DataObject.Recurrence.ByMonthDay ??
                    new int[0];
            }
            set
            {
                // As with the other array setters, a changed reference is enough to update, even
                // if the elements are equal.
                if (parentItem.DataObject.Recurrence.ByMonthDay != value)
                {
                    parentItem.BeginUpdate();

                    parentItem.DataObject.Recurrence.ByMonthDay = value;
                    parentItem.UpdateField(parentItem, new[] { "byMonthDay" });

                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Property indicating * recurrence ByYearDay
        /// </summary>
        public override int[] ByYearDay
        {
            get
            {
                return parentItem.DataObject.Recurrence.ByYearDay ?? new int[0];
            }
            set
            {
                if (parentItem.DataObject.Recurrence.ByYearDay != value)
                {
                    parentItem.BeginUpdate();

                    parentItem.DataObject.Recurrence.ByYearDay = value;
                    parentItem.UpdateField(parentItem, new[] { "byYearDay" });

                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Property indicating * recurrence ByWeekNo
        /// </summary>
        public override int[] ByWeekNo
        {
            get
            {
                return parentItem.DataObject.Recurrence.ByWeekNo ??
                    new int[0];
            }
            set
            {
                if (parentItem.DataObject.Recurrence.ByWeekNo != value)
                {
                    parentItem.BeginUpdate();

                    parentItem.DataObject.Recurrence.ByWeekNo = value;
                    parentItem.UpdateField(parentItem, new[] { "byWeekNo" });

                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Property indicating * recurrence ByMonth
        /// </summary>
        public override int[] ByMonth
        {
            get
            {
                return parentItem.DataObject.Recurrence.ByMonth ?? new int[0];
            }
            set
            {
                if (parentItem.DataObject.Recurrence.ByMonth != value)
                {
                    parentItem.BeginUpdate();

                    parentItem.DataObject.Recurrence.ByMonth = value;
                    parentItem.UpdateField(parentItem, new[] { "byMonth" });

                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Property indicating * recurrence BySetPos
        /// </summary>
        public override int[] BySetpos
        {
            get
            {
                return parentItem.DataObject.Recurrence.BySetpos ?? new int[0];
            }
            set
            {
                if (parentItem.DataObject.Recurrence.BySetpos != value)
                {
                    parentItem.BeginUpdate();

                    parentItem.DataObject.Recurrence.BySetpos = value;
                    parentItem.UpdateField(parentItem, new[] { "bySetpos" });

                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Property indicating week start 
        /// </summary>
        public override DayOfWeek WeekStart
        {
            get
            {
                return parentItem.DataObject.Recurrence.WeekStart;
            }
            set
            {
                // WeekStart is a DayOfWeek value, so the inequality check compares enum values
                // directly.
                if (parentItem.DataObject.Recurrence.WeekStart != value)
                {
                    parentItem.BeginUpdate();

                    parentItem.DataObject.Recurrence.WeekStart = value;
                    parentItem.UpdateField(parentItem, new[] { "weekStart" });

                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the ExceptionRecurrenceId dates.
        /// These specify recurrence dates no longer needed in an existing rule.
        /// They are the unmodified times that would've occurred in the recurrence.
        /// </summary>
        public override DateTime[] ExceptionRecurrenceIds
        {
            // A null stored list reads as an empty array, which the setter below relies on when
            // comparing lengths.
            get
            {
                return parentItem.DataObject.Recurrence.ExceptionRecurrenceIds ?? new DateTime[0];
            }
            set
            {
                // Unlike the rule arrays, the exception dates are compared by contents: lengths
                // first, then each element in order. So {d1, d2} replacing an equal {d1, d2} makes
                // no update, while {d2, d1} does because order matters.
                bool isDifferent = value.Length != ExceptionRecurrenceIds.Length;
                if (!isDifferent)
                {
                    for (int i = 0; i < value.Length; i++)
                    {
                        // This loop only runs when the lengths match and are above zero, so the
                        // stored array is non-null whenever it is indexed here.
                        if (value[i] != parentItem.DataObject.Recurrence.ExceptionRecurrenceIds[i])
                        {
                            isDifferent = true;
                            break;
                        }
                    }
                }

                // Only a real difference in length or element values leads to an update, so
                // repeated assignment of the same dates stays silent.
                if (isDifferent)
                {
                    parentItem.BeginUpdate();

                    parentItem.DataObject.Recurrence.ExceptionRecurrenceIds = value;
                    parentItem.UpdateField(parentItem, new[] { "exceptionRecurrenceIds" });

                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the OverriddenRecurrenceIds dates.
        /// If an occurrence is not within the recurrence but needs to be included (via RDate).
        /// The date of the occurrence is the basis here.
        /// Exceptions also suppress one original occurrence of an override,
        /// so if the overriden occurrence is not present in the recurrences,
        /// the occurrence that it replaces must be added as an ExceptionRecurrenceId.
        /// </summary>
        public override DateTime[] OverriddenRecurrenceIds
        {
            get
            {
                return parentItem.DataObject.Recurrence.OverriddenRecurrenceIds ?? new DateTime[0];
            }
            set
            {
                // Same contents-based comparison as ExceptionRecurrenceIds, and the stored array
                // is read through the null-safe getter only for the length check.
                bool isDifferent = value.Length != OverriddenRecurrenceIds.Length;
                if (!isDifferent)
                {
                    for (int i = 0; i < value.Length; i++)
                    {
                        // Reached only when both arrays have the same non-zero length, so indexing
                        // the stored array cannot run past its end.
                        if (value[i] != parentItem.DataObject.Recurrence.OverriddenRecurrenceIds[i])
                        {
                            isDifferent = true;
                            break;
                        }
                    }
                }

                // Overrides are stored separately from exceptions. Per the summary above, adding
                // an override whose replaced occurrence lies outside the recurrence also needs a
                // matching ExceptionRecurrenceIds entry, set through the other property.
                if (isDifferent)
                {
                    parentItem.BeginUpdate();

                    parentItem.DataObject.Recurrence.OverriddenRecurrenceIds = value;
                    parentItem.UpdateField(parentItem, new[] { "overriddenRecurrenceIds" });

                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Gets or sets next occurrence that should be remined
        /// </summary>
        public DateTime NextRemindedOccurrence
        {
            // This property is not an override, so it is reachable only through this concrete type
            // and not through the base rule type.
            get
            {
                return parentItem.DataObject.Recurrence.NextRemindedOccurrence;
            }
            set
            {
                // Follows the same change check and update bracket as the scalar setters,
                // reporting the nextRemindedOccurrence key.
                if (parentItem.DataObject.Recurrence.NextRemindedOccurrence != value)
                {
                    parentItem.BeginUpdate();

                    parentItem.DataObject.Recurrence.NextRemindedOccurrence = value;
                    parentItem.UpdateField(parentItem, new[] { "nextRemindedOccurrence" });

                    parentItem.EndUpdate();
                }
            }
        }
    }
}
