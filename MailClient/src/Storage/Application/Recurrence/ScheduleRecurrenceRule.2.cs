/*
 * Exposes a schedule item's recurrence settings as a recurrence rule, reading and writing straight
 * through to the item's data object instead of keeping copies. Every setter follows one pattern:
 * when the new value differs, it opens an update on the parent item, stores the value, names the
 * changed field through UpdateField and closes the update. An equal value does nothing. The
 * Frequency setter also keeps the item's recurring type in step and, when recurrence is switched
 * off, rebuilds the item's own start and end times from the rule.
 */
using System;
using MailClient.Schedule.Recurrence;
using MailClient.Storage.Application.Schedule;

namespace MailClient.Storage.Application.Recurrence {
  public class ScheduleRecurrenceRule<TItem, TFolder, TItemCollection> : AbstractRecurrenceRule 
    where TItem : ScheduleItem<TItem, TFolder, TItemCollection>, new()
    where TFolder: ScheduleItemFolder<TItem, TFolder, TItemCollection>
    where TItemCollection: ScheduleItemCollection<TItem, TFolder, TItemCollection> {
    
    /// <summary>
    /// The schedule item whose data object holds every value this rule reads and writes; the
    /// constructor sets it once.
    /// </summary>
    private ScheduleItem<TItem, TFolder, TItemCollection> parentItem;

    /// <summary>
    /// Hands the parent item to the base rule as the item that recurs.
    /// </summary>
    protected override IRecurringItem recurringItem {
      get { return parentItem; }
    }

    /// <summary>
    /// Internal, so rules are created only within this assembly, each bound to one parent item.
    /// </summary>
    internal ScheduleRecurrenceRule(ScheduleItem<TItem, TFolder, TItemCollection> parentItem) {
      this.parentItem = parentItem;
    }
   
    public override DateTime RecurrenceStart {
      get {
        return parentItem.dataObject.Recurrence.RecurrenceStart;      
      }
      set {
        // Skipping an equal value avoids an update cycle and a field notification when nothing
        // changes.
        if (parentItem.dataObject.Recurrence.RecurrenceStart != value) {
          parentItem.BeginUpdate();
          parentItem.dataObject.Recurrence.RecurrenceStart = value;
          // The field name passed here is reported between BeginUpdate and EndUpdate; every setter
          // below passes its own name.
          parentItem.UpdateField("recurrenceStart");
          parentItem.EndUpdate();
        }
      }
    }
    
    public override TimeSpan RecurrenceDuration {
      get {
        return parentItem.dataObject.Recurrence.RecurrenceDuration; 
      }
      set {
        if (parentItem.dataObject.Recurrence.RecurrenceDuration != value) {
          parentItem.BeginUpdate();
          parentItem.dataObject.Recurrence.RecurrenceDuration = value;
          parentItem.UpdateField("recurrenceDuration");
          parentItem.EndUpdate();
        }
      }
    }

    public override RecurrenceFrequency Frequency {
      get {
        return parentItem.dataObject.Recurrence.Frequency;
      }
      set {
        if (parentItem.dataObject.Recurrence.Frequency != value) {
          parentItem.BeginUpdate();
          
          parentItem.dataObject.Recurrence.Frequency = value;
          // Any frequency other than None marks the item as recurring, so the type is derived from
          // the frequency.
          RecurringItemType newType = (value == RecurrenceFrequency.None) ? RecurringItemType.None : RecurringItemType.Recurrence;
          if (parentItem.dataObject.Type != newType) {
            parentItem.dataObject.Type = newType;
            // Dropping recurrence turns the item back into a single occurrence placed at the
            // rule's first occurrence.
            if (newType == RecurringItemType.None) {
              // Updates Start, End and StartUtc, EndUtc accordingly
              parentItem.dataObject.Start = RecurrenceStart;            
              // Start must be assigned first because the UTC and local values are derived from it,
              // both through the start time zone.
              parentItem.dataObject.StartUtc = parentItem.StartTimeZone.ConvertTimeToUtc(parentItem.dataObject.Start);
              parentItem.dataObject.StartLocal = parentItem.StartTimeZone.ConvertTimeToLocalTimeZone(parentItem.dataObject.Start);              
              
              // End is the rule's start plus its duration, e.g. a start of 09:00 with a 1:30
              // duration gives 10:30. It is converted through the end time zone, which is held
              // apart from the start one.
              parentItem.dataObject.End = RecurrenceStart + RecurrenceDuration;
              parentItem.dataObject.EndUtc = parentItem.EndTimeZone.ConvertTimeToUtc(parentItem.dataObject.End);
              parentItem.dataObject.EndLocal = parentItem.EndTimeZone.ConvertTimeToLocalTimeZone(parentItem.dataObject.End);
              
              // Reports the frequency, the type and the recomputed start and end fields within the
              // one update.
              parentItem.UpdateField("frequency", "type", "start", "end", "startUtc", "endUtc");
            } else {
              // Switching into recurrence leaves Start and End as they are; only frequency and
              // type are reported.
              parentItem.UpdateField("frequency", "type");
            }
          } else {
            // Moving between two recurring frequencies keeps the type, so only the frequency is
            // reported.
            parentItem.UpdateField("frequency");
          }
          
          parentItem.EndUpdate();
        }
      }
    }
    
    public override DateTime Until {
      get {
        return parentItem.dataObject.Recurrence.Until;
      }
      set {
        if (parentItem.dataObject.Recurrence.Until != value) {
          parentItem.BeginUpdate();
          parentItem.dataObject.Recurrence.Until = value;
          parentItem.UpdateField("until");
          parentItem.EndUpdate();
        }
      }
    }
    
    public override int Count {
      get { 
        return parentItem.dataObject.Recurrence.Count; 
      }
      set {
        if (parentItem.dataObject.Recurrence.Count != value) {
          parentItem.BeginUpdate();
          parentItem.dataObject.Recurrence.Count = value;
          parentItem.UpdateField("count");
          parentItem.EndUpdate();
        }
      }
    }
    
    public override int Interval {
      get {
        return parentItem.dataObject.Recurrence.Interval; 
      }
      set {
        if (parentItem.dataObject.Recurrence.Interval != value) {
          parentItem.BeginUpdate();
          parentItem.dataObject.Recurrence.Interval = value;
          parentItem.UpdateField("interval");
          parentItem.EndUpdate();
        }
      }
    }
    
    public override int[] BySecond {
      get {
        // A null list reads as a fresh empty array, so callers never see null. Every By* getter
        // below and both recurrence id getters do the same.
        return parentItem.dataObject.Recurrence.BySecond ?? (new int[0]);
      }
      set {
        // Arrays compare by reference. A new array with equal contents still counts as a change,
        // and writing back the empty array read from a null list stores it and reports the field.
        // Editing a returned array in place changes the stored values without any UpdateField
        // call.
        if (parentItem.dataObject.Recurrence.BySecond != value) {
          parentItem.BeginUpdate();
          parentItem.dataObject.Recurrence.BySecond = value;
          parentItem.UpdateField("bySecond");
          parentItem.EndUpdate();
        }
      }
    }
    
    public override int[] ByMinute {
      get {
        return parentItem.dataObject.Recurrence.ByMinute ?? (new int[0]);
      }
      set {
        if (parentItem.dataObject.Recurrence.ByMinute != value) {
          parentItem.BeginUpdate();
          parentItem.dataObject.Recurrence.ByMinute = value;
          parentItem.UpdateField("byMinute");
          parentItem.EndUpdate();
        }
      }
    }
    
    public override int[] ByHour {
      get {
        return parentItem.dataObject.Recurrence.ByHour ?? (new int[0]);
      }
      set {
        if (parentItem.dataObject.Recurrence.ByHour != value) {
          parentItem.BeginUpdate();
          parentItem.dataObject.Recurrence.ByHour = value;
          parentItem.UpdateField("byHour");
          parentItem.EndUpdate();
        }
      }
    }
    
    /// <summary>
    /// ByDay holds WeekDayNum entries and follows the same null-to-empty and reference-compare
    /// rules as the integer lists.
    /// </summary>
    public override WeekDayNum[] ByDay {
      get {
        return parentItem.dataObject.Recurrence.ByDay ?? (new WeekDayNum[0]);
      }
      set {
        if (parentItem.dataObject.Recurrence.ByDay != value) {
          parentItem.BeginUpdate();
          parentItem.dataObject.Recurrence.ByDay = value;
          parentItem.UpdateField("byDay");
          parentItem.EndUpdate();
        }
      }
    }
    
    public override int[] ByMonthDay {
      get {
        return parentItem.dataObject.Recurrence.ByMonthDay ?? (new int[0]);
      }
      set {
        if (parentItem.dataObject.Recurrence.ByMonthDay != value) {
          parentItem.BeginUpdate();
          parentItem.dataObject.Recurrence.ByMonthDay = value;
          parentItem.UpdateField("byMonthDay");
          parentItem.EndUpdate();
        }
      }
    }
    
    public override int[] ByYearDay {
      get {
        return parentItem.dataObject.Recurrence.ByYearDay ?? (new int[0]);
      }
      set {
        if (parentItem.dataObject.Recurrence.ByYearDay != value) {
          parentItem.BeginUpdate();
          parentItem.dataObject.Recurrence.ByYearDay = value;
          parentItem.UpdateField("byYearDay");
          parentItem.EndUpdate();
        }
      }
    }
    
    public override int[] ByWeekNo {
      get {
        return parentItem.dataObject.Recurrence.ByWeekNo ?? (new int[0]);
      }
      set {
        if (parentItem.dataObject.Recurrence.ByWeekNo != value) {
          parentItem.BeginUpdate();
          parentItem.dataObject.Recurrence.ByWeekNo = value;
          parentItem.UpdateField("byWeekNo");
          parentItem.EndUpdate();
        }
      }
    }

    public override int[] ByMonth {
      get {
        return parentItem.dataObject.Recurrence.ByMonth ?? (new int[0]);
      }
      set {
        if (parentItem.dataObject.Recurrence.ByMonth != value) {
          parentItem.BeginUpdate();
          parentItem.dataObject.Recurrence.ByMonth = value;
          parentItem.UpdateField("byMonth");
          parentItem.EndUpdate();
        }
      }
    }
    
    public override int[] BySetpos {
      get {
        return parentItem.dataObject.Recurrence.BySetpos ?? (new int[0]);
      }
      set {
        if (parentItem.dataObject.Recurrence.BySetpos != value) {
          parentItem.BeginUpdate();
          parentItem.dataObject.Recurrence.BySetpos = value;
          parentItem.UpdateField("bySetpos");
          parentItem.EndUpdate();
        }
      }
    }
    
    /// <summary>
    /// WeekStart is an enum, so unlike the list setters this check compares values.
    /// </summary>
    public override DayOfWeek WeekStart {
      get {
        return parentItem.dataObject.Recurrence.WeekStart;
      }
      set {
        if (parentItem.dataObject.Recurrence.WeekStart != value) {
          parentItem.BeginUpdate();
          parentItem.dataObject.Recurrence.WeekStart = value;
          parentItem.UpdateField("weekStart");
          parentItem.EndUpdate();
        }
      }
    }
    
    /// <summary>
    /// Same pattern as the By* lists: null reads as empty and a new array reference is reported as
    /// exceptionRecurrenceIds.
    /// </summary>
    public override DateTime[] ExceptionRecurrenceIds {
      get {
        return parentItem.dataObject.Recurrence.ExceptionRecurrenceIds ?? (new DateTime[0]);
      }
      set {
        if (parentItem.dataObject.Recurrence.ExceptionRecurrenceIds != value) {
          parentItem.BeginUpdate();
          parentItem.dataObject.Recurrence.ExceptionRecurrenceIds = value;
          parentItem.UpdateField("exceptionRecurrenceIds");
          parentItem.EndUpdate();
        }
      }
    }


    /// <summary>
    /// Declared here rather than overriding the base rule, but it follows the same read-through,
    /// null-to-empty and reference-compare pattern.
    /// </summary>
    public DateTime[] OverriddenRecurrenceIds {
      get {
        return parentItem.dataObject.Recurrence.OverriddenRecurrenceIds ?? (new DateTime[0]);
      }
      set {
        if (parentItem.dataObject.Recurrence.OverriddenRecurrenceIds != value) {
          parentItem.BeginUpdate();
          parentItem.dataObject.Recurrence.OverriddenRecurrenceIds = value;
          parentItem.UpdateField("overriddenRecurrenceIds");
          parentItem.EndUpdate();
        }
      }
    }
    
    /// <summary>
    /// Also specific to this class: a single DateTime on the recurrence data, reported as
    /// nextRemindedOccurrence whenever it changes.
    /// </summary>
    public DateTime NextRemindedOccurrence {
      get {
        return parentItem.dataObject.Recurrence.NextRemindedOccurrence;
      }
      set {
        if (parentItem.dataObject.Recurrence.NextRemindedOccurrence != value) {
          parentItem.BeginUpdate();
          parentItem.dataObject.Recurrence.NextRemindedOccurrence = value;
          parentItem.UpdateField("nextRemindedOccurrence");
          parentItem.EndUpdate();
        }
      }
    }
  }
}
