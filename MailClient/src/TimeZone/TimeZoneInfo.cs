/*
 * Converts times between UTC, a floating (unzoned) form, and time zones that are either parsed
 * from iCalendar VTIMEZONE data or read from the machine's local zone. Each zone is a list of
 * observances, and each observance has an onset rule plus the UTC offsets in force before and
 * after each onset. A conversion picks the observance whose latest onset is nearest before the
 * time and applies its offset. A parsed zone keeps its iCalendar object, while the local zone
 * builds one on demand in the TimeZone property. Negative ids mark the built-in UTC and floating
 * zones, which skip the observance search and have no iCalendar form.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using MailClient.iCalendar;
using MailClient.Schedule.Recurrence;

namespace MailClient.TimeZone
{
	using TimeZone = MailClient.iCalendar.TimeZone;

	public class TimeZoneInfo
	{
		private enum ObservanceType
		{
			Standard,
			DaylightSaving
		}

		/// <summary>
		/// One STANDARD or DAYLIGHT block. OffsetFrom is the UTC offset before each onset and
		/// OffsetTo is the offset after it. Start serves as the onset only when there is no
		/// repeating rule, and it is written out as DTSTART.
		/// </summary>
		private class Observance
		{
			public Observance(ObservanceType type, IRecurrenceRule recurrenceRule, DateTime start, TimeSpan offsetFrom, TimeSpan offsetTo, string name)
			{
				this.type = type;
				this.recurrenceRule = recurrenceRule;
				this.start = start;
				this.offsetFrom = offsetFrom;
				this.offsetTo = offsetTo;
				this.name = name;
			}

			/// <summary>
			/// Returns the time elapsed since the latest onset at or before time. It searches the
			/// past year first, then all history. TimeSpan.MaxValue means there is no onset yet (a
			/// rule with no occurrence, or a single onset after time), so that observance never wins.
			/// </summary>
			public TimeSpan GetSpanAfterOnset(DateTime time)
			{
				if (recurrenceRule != null && recurrenceRule.Frequency != RecurrenceFrequency.NoRecurrence)
				{
					// A rule that repeats at least yearly has an onset within the past year, so
					// the whole-history search below runs only for rules with longer gaps or with
					// no onset yet.
					List<DateTime> occurrences = recurrenceRule.GenerateOccurrences(new[] { new TimeInterval(time.AddYears(-1), time) }, int.MaxValue);

					if (occurrences.Count == 0)
						occurrences = recurrenceRule.GenerateOccurrences(new[] { new TimeInterval(DateTime.MinValue, time) }, int.MaxValue);

					if (occurrences.Count > 0)
						return time - occurrences[occurrences.Count - 1];

					return TimeSpan.MaxValue;
				}

				return time >= start ? time - start : TimeSpan.MaxValue;
			}

			private ObservanceType type;

			public ObservanceType Type
			{
				get { return this.type; }
				set { this.type = value; }
			}

			private IRecurrenceRule recurrenceRule;

			public IRecurrenceRule RecurrenceRule
			{
				get { return this.recurrenceRule; }
				set { this.recurrenceRule = value; }
			}

			private DateTime start;

			public DateTime Start
			{
				get { return this.start; }
				set { this.start = value; }
			}

			private TimeSpan offsetFrom;

			public TimeSpan OffsetFrom
			{
				get { return this.offsetFrom; }
				set { this.offsetFrom = value; }
			}

			private TimeSpan offsetTo;

			public TimeSpan OffsetTo
			{
				get { return this.offsetTo; }
				set { this.offsetTo = value; }
			}

			private string name;

			public string Name
			{
				get { return this.name; }
				set { this.name = value; }
			}
		}

		/// <summary>
		/// A minimal recurring item that lets RecurrenceRuleComposer anchor a rule at an observance
		/// start. The start stands for the local, UTC and plain start, and the item is floating and
		/// never ends. Every setter, and every other member except Type, throws
		/// NotSupportedException.
		/// </summary>
		private class ObservanceRecurringItem : IRecurringItem
		{
			public ObservanceRecurringItem(DateTime start)
			{
				this.start = start;
			}

			#region IRecurringItem Members

			private DateTime start;

			public DateTime Start
			{
				get { return this.start; }
				set { throw new NotSupportedException(); }
			}

			public DateTime StartUtc
			{
				get { return this.start; }
				set { throw new NotSupportedException(); }
			}

			public DateTime StartLocal
			{
				get { return this.start; }
				set { throw new NotSupportedException(); }
			}

			public TimeZoneInfo StartTimeZone
			{
				get { return TimeZoneInfo.Floating; }
				set { throw new NotSupportedException(); }
			}
			
			public DateTime End
			{
				get { return DateTime.MaxValue; }
				set { throw new NotSupportedException(); }
			}

			public DateTime EndUtc
			{
				get { return DateTime.MaxValue; }
				set { throw new NotSupportedException(); }
			}

			public DateTime EndLocal
			{
				get { return DateTime.MaxValue; }
				set { throw new NotSupportedException(); }
			}

			public TimeZoneInfo EndTimeZone
			{
				get { return TimeZoneInfo.Floating; }
				set { throw new NotSupportedException(); }
			}

			public IRecurringItem ParentItem
			{
				get { throw new NotSupportedException(); }
			}

			public RecurringItemType Type
			{
				get { return RecurringItemType.Recurring; }
			}

			public IRecurrenceRule Recurrence
			{
				get { throw new NotSupportedException(); }
			}

			public DateTime RecurrenceId
			{
				get { throw new NotSupportedException(); }
				set { throw new NotSupportedException(); }
			}

			public DateTime RecurrenceIdUtc
			{
				get { throw new NotSupportedException(); }
				set { throw new NotSupportedException(); }
			}

			public TimeZoneInfo RecurrenceIdTimeZone
			{
				get { throw new NotSupportedException(); }
				set { throw new NotSupportedException(); }
			}

			public bool IsAllDay
			{
				get { throw new NotSupportedException(); }
			}
			#endregion
		}

		#region Local zone
		/// <summary>
		/// The latest daylight rule of System.TimeZoneInfo.Local, laid out as the constructor reads
		/// it: [1..6] month, weekday, week (5 is the last), hour, minute and second of the change to
		/// daylight time, [9..14] the same for the change back to standard time, [16] the daylight
		/// bias in minutes. Null when the zone has had no daylight time for a year.
		/// </summary>
		internal static short[] nativeGetDaylightChanges()
		{
			DateTime now = DateTime.Now;
			System.TimeZoneInfo.AdjustmentRule latest = null;

			// Mono lists one rule per daylight period and per standard period between them; the
			// standard ones have no delta.
			foreach (System.TimeZoneInfo.AdjustmentRule rule in System.TimeZoneInfo.Local.GetAdjustmentRules())
			{
				// Once a daylight rule has started, it replaces the current pick, so the result is
				// the last started one in the list. If none has started, the first daylight rule
				// is kept.
				if (rule.DaylightDelta != TimeSpan.Zero && (latest == null || rule.DateStart <= now))
					latest = rule;
			}

			if (latest == null || latest.DateEnd < now.AddYears(-1))
				return null;

			short[] changes = new short[17];
			SetTransition(changes, 0, latest.DaylightTransitionStart, latest.DateEnd.Year);
			SetTransition(changes, 8, latest.DaylightTransitionEnd, latest.DateEnd.Year);
			changes[16] = (short)latest.DaylightDelta.TotalMinutes;
			return changes;
		}

		/// <summary>
		/// Mono gives each year's changes as fixed dates; such a date becomes the n-th weekday of
		/// its month, and one in the month's last seven days the last such weekday. Mono also puts
		/// the change back a second before the hour, so times are taken to the nearest minute.
		/// </summary>
		private static void SetTransition(short[] changes, int index, System.TimeZoneInfo.TransitionTime transition, int year)
		{
			int week = transition.Week;
			DayOfWeek day = transition.DayOfWeek;

			if (transition.IsFixedDateRule)
			{
				// The day is clamped to the month's length, so day 31 in a 30-day month becomes
				// 30.
				DateTime date = new DateTime(year, transition.Month, Math.Min(transition.Day, DateTime.DaysInMonth(year, transition.Month)));
				// Worked cases: day 10 of a 31-day month gives (10-1)/7+1 = 2, the second such
				// weekday. Day 25 gives 25+7 = 32 > 31, so week 5, the last one.
				week = date.Day + 7 > DateTime.DaysInMonth(year, date.Month) ? 5 : (date.Day - 1) / 7 + 1;
				day = date.DayOfWeek;
			}

			changes[index + 1] = (short)transition.Month;
			changes[index + 2] = (short)day;
			changes[index + 3] = (short)week;
			// Example: 01:59:59 is 119.98 minutes, which rounds to 120, giving hour 2 and minute
			// 0. Seconds are therefore always 0.
			TimeSpan time = TimeSpan.FromMinutes(Math.Round(transition.TimeOfDay.TimeOfDay.TotalMinutes));
			changes[index + 4] = (short)(time.Hours);
			changes[index + 5] = (short)time.Minutes;
			changes[index + 6] = (short)time.Seconds;
		}

		internal static string nativeGetDaylightName()
		{
			return System.TimeZoneInfo.Local.DaylightName;
		}

		internal static string nativeGetStandardName()
		{
			return System.TimeZoneInfo.Local.StandardName;
		}

		internal static int nativeGetTimeZoneMinuteOffset()
		{
			return (int)System.TimeZoneInfo.Local.BaseUtcOffset.TotalMinutes;
		}
		#endregion

		/// <summary>
		/// The number of ticks in one minute (10,000,000 per second times 60), used to turn the
		/// minute counts from the native helpers into TimeSpans.
		/// </summary>
		private const long tickQuotient = 600000000L;

		private static SHA1 hashClass = new SHA1CryptoServiceProvider();

		/// <summary>
		/// Equals and GetHashCode compare the built-in zones by id alone, and PersistTimeZone is
		/// false for both.
		/// </summary>
		internal const long utcTimeZoneId = -1L;
		private static TimeZoneInfo utcTimeZone = new TimeZoneInfo(utcTimeZoneId, null);
		
		internal const long floatingTimeZoneId = -2L;
		private static TimeZoneInfo floatingTimeZone = new TimeZoneInfo(floatingTimeZoneId, null);

		/// <summary>
		/// Built once from System.TimeZoneInfo.Local when the class is first used, after the UTC
		/// and floating zones, since static initializers run in the order written.
		/// </summary>
		private static TimeZoneInfo localTimeZone = new TimeZoneInfo();

		public TimeZoneInfo(long timeZoneId) : this(timeZoneId, null)
		{
		}

		public TimeZoneInfo(TimeZone timeZone) : this(0, timeZone)
		{
		}

		internal long timeZoneId;
		private string timeZoneName;
		private TimeZone calendarTimeZone;
		private List<Observance> observances = new List<Observance>(2);

		/// <summary>
		/// Parses a VTIMEZONE in which each component becomes one observance, in component order.
		/// DTSTART, TZOFFSETFROM, TZOFFSETTO and TZID are required, and a missing one throws a
		/// FormatException that names it. A missing TZNAME becomes an empty string.
		/// </summary>
		public TimeZoneInfo(long timeZoneId, TimeZone timeZone)
		{
			this.timeZoneId = timeZoneId;
			calendarTimeZone = timeZone;

			if (timeZone != null)
			{
				IProperty property;
				DateTimeValue dateTime;

				foreach (Component comp in timeZone.Components)
				{
					property = comp.Properties.Find("DTSTART");

					// A DTSTART whose first value is not a DateTimeValue is rejected just like a
					// missing one.
					if (property == null || (dateTime = property.Values[0] as DateTimeValue) == null)
						throw new FormatException("DTSTART");

					DateTime start = dateTime.DateTimeData;

					property = comp.Properties.Find("TZOFFSETFROM");
					
					if (property == null)
						throw new FormatException("TZOFFSETFROM");

					TimeSpan offsetFrom = (property.Values[0] as UTCOffsetValue).OffsetData;
					
					property = comp.Properties.Find("TZOFFSETTO");
					
					if (property == null)
						throw new FormatException("TZOFFSETTO");

					TimeSpan offsetTo = (property.Values[0] as UTCOffsetValue).OffsetData;

					IRecurrenceRule rule;
					property = comp.Properties.Find("RRULE");

					// Without RRULE the composer gets only the start. With an RRULE, the
					// recurrence start is also set to DTSTART. In either case, GetSpanAfterOnset
					// falls back to Start whenever the rule reports NoRecurrence.
					if (property == null)
						rule = new RecurrenceRuleComposer(new ObservanceRecurringItem(start));
					else
					{
						rule = new RecurrenceRuleComposer(new ObservanceRecurringItem(start), (property.Values[0] as RecurValue).Rule);
						((RecurrenceRuleComposer)rule).RecurrenceStart = start;
					}

					string name;
					property = comp.Properties.Find("TZNAME");

					if (property == null)
						name = "";
					else
						name = (property.Values[0] as TextValue).TextData;

					// Only a component named STANDARD is standard; any other name is taken as
					// daylight saving.
					observances.Add(new Observance(comp.Name == "STANDARD" ? ObservanceType.Standard : ObservanceType.DaylightSaving, rule, start, offsetFrom, offsetTo, name));
				}

				property = timeZone.Properties.Find("TZID");
				
				if (property == null)
					throw new FormatException("TZID");
					
				// TZID is read after the components, so a bad component throws before a missing
				// TZID can be reported.
				timeZoneName = (property.Values[0] as TextValue).TextData;
			}
		}

		public TimeZoneInfo()
		{
			short[] daylightChanges = nativeGetDaylightChanges();
			TimeSpan timeZoneOffset = new TimeSpan(nativeGetTimeZoneMinuteOffset() * tickQuotient);
			string standardName = nativeGetStandardName();

			if (daylightChanges != null)
			{
				// Week values 1 to 4 pass through unchanged. A value of 5, meaning the last week,
				// becomes -(5-4) = -1, the iCalendar form for the last such weekday of the month.
				int week = daylightChanges[3] < 5 ? daylightChanges[3] : -(daylightChanges[3] - 4);
				// Only the time of day is used from this value; the date part is a fixed base.
				DateTime standardStart = new DateTime(1970, 1, 1, daylightChanges[4], daylightChanges[5], daylightChanges[6]);
				// Repeats yearly, built from the month in [1] and the weekday and week in [2] and
				// [3], which together describe the change to daylight time.
				IRecurrenceRule standardRule = new RecurrenceRuleComposer(new ObservanceRecurringItem(standardStart),
					RecurrenceFrequency.Yearly,
					DateTime.MinValue,
					0,
					1,
					null,
					null,
					null,
					new WeekDayNum[] { new WeekDayNum(week, (DayOfWeek)daylightChanges[2]) },
					null,
					null,
					null,
					new int[] { daylightChanges[1] },
					null,
					null,
					null,
					DateTime.MinValue,
					DayOfWeek.Sunday);

				((RecurrenceRuleComposer)standardRule).RecurrenceStart = standardStart;
				
				string daylightSavingName = nativeGetDaylightName();
				week = daylightChanges[11] < 5 ? daylightChanges[11] : -(daylightChanges[11] - 4);
				DateTime daylightSavingStart = new DateTime(1970, 1, 1, daylightChanges[12], daylightChanges[13], daylightChanges[14]);
				IRecurrenceRule daylightSavingRule = new RecurrenceRuleComposer(new ObservanceRecurringItem(daylightSavingStart),
					RecurrenceFrequency.Yearly,
					DateTime.MinValue,
					0,
					1,
					null,
					null,
					null,
					new WeekDayNum[] { new WeekDayNum(week, (DayOfWeek)daylightChanges[10]) },
					null,
					null,
					null,
					new int[] { daylightChanges[9] },
					null,
					null,
					null,
					DateTime.MinValue,
					DayOfWeek.Sunday);

				// The daylight offset is the base offset plus the bias. For example, a base of +60
				// minutes with a bias of 60 gives +120.
				TimeSpan daylightSavingOffsetFrom = timeZoneOffset + new TimeSpan(daylightChanges[16] * tickQuotient);
				((RecurrenceRuleComposer)daylightSavingRule).RecurrenceStart = daylightSavingStart;
				// The standard observance begins at the change back, so it takes the rule built
				// from [9..14] and runs from the daylight offset to the base offset. The daylight
				// observance takes the rule from [1..6] and runs the other way.
				observances.Add(new Observance(ObservanceType.Standard, daylightSavingRule, standardStart, daylightSavingOffsetFrom, timeZoneOffset, standardName));
				observances.Add(new Observance(ObservanceType.DaylightSaving, standardRule, daylightSavingStart, timeZoneOffset, daylightSavingOffsetFrom, daylightSavingName));
			}
			else
			{
				// Without daylight time there is one observance with no rule and equal offsets.
				// Its only onset is Start, so times before Start convert unchanged.
				observances.Add(new Observance(ObservanceType.Standard, null, new DateTime(1970, 1, 1, 0, 0, 0, 0), timeZoneOffset, timeZoneOffset, standardName));
			}

			// The standard name also becomes the TZID when TimeZone builds the iCalendar form.
			timeZoneName = standardName;
		}

		public DateTime ConvertTimeFromUtc(DateTime time)
		{
			// MinValue and MaxValue pass through untouched, keeping their kind.
			if (time == DateTime.MaxValue || time == DateTime.MinValue)
				return time;

			if (timeZoneId == utcTimeZoneId)
				return DateTime.SpecifyKind(time, DateTimeKind.Utc);
			
			if (timeZoneId == floatingTimeZoneId)
				return DateTime.SpecifyKind(time, DateTimeKind.Unspecified);

			Observance closest = null;
			TimeSpan span = TimeSpan.MaxValue;

			foreach (Observance observance in observances)
			{
				// Onsets are in local wall time, so the UTC time is shifted by the offset in force
				// before each onset. Example with standard +1 h and daylight +2 h, at 10:00 UTC in
				// summer: the daylight onset, tested at 11:00 local, is more recent than last
				// autumn's standard onset tested at 12:00, so the result is 10:00 + 2 h = 12:00.
				TimeSpan tmpSpan = observance.GetSpanAfterOnset(time + observance.OffsetFrom);

				// Strict less-than keeps the earlier observance on a tie. An observance with no
				// onset yet has a span of MaxValue and can never be picked.
				if (tmpSpan < span)
				{
					closest = observance;
					span = tmpSpan;
				}
			}

			if (closest != null)
				return DateTime.SpecifyKind(time + closest.OffsetTo, DateTimeKind.Unspecified);

			// Reached when no observance has an onset at or before the time; only the kind of the
			// time changes.
			return DateTime.SpecifyKind(time, DateTimeKind.Unspecified);
		}

		public DateTime ConvertTimeToUtc(DateTime time)
		{
			if (time == DateTime.MaxValue || time == DateTime.MinValue)
				return time;

			if (timeZoneId == utcTimeZoneId)
				return DateTime.SpecifyKind(time, DateTimeKind.Utc);
			
			// Floating times are taken as already being UTC, so the value is kept and only marked
			// Utc.
			if (timeZoneId == floatingTimeZoneId)
				return DateTime.SpecifyKind(time, DateTimeKind.Utc);

			Observance closest = null;
			TimeSpan span = TimeSpan.MaxValue;

			foreach (Observance observance in observances)
			{
				// Here the time is already local, so onsets are compared directly and the offset
				// after the chosen onset is subtracted. For example, 12:00 local under a +2 h
				// daylight observance gives 10:00 UTC.
				TimeSpan tmpSpan = observance.GetSpanAfterOnset(time);

				if (tmpSpan < span)
				{
					closest = observance;
					span = tmpSpan;
				}
			}

			if (closest != null)
				return DateTime.SpecifyKind(time - closest.OffsetTo, DateTimeKind.Utc);

			return DateTime.SpecifyKind(time, DateTimeKind.Utc);
		}

		public DateTime ConvertTimeToLocalTimeZone(DateTime time)
		{
			// Converts into the zone captured in Local and marks the result Local, so DateTime
			// treats it as machine time.
			return DateTime.SpecifyKind(ConvertTimeToTimeZone(time, Local), DateTimeKind.Local);
		}

		public DateTime ConvertTimeToTimeZone(DateTime time, TimeZoneInfo targetTimeZone)
		{
			if (time == DateTime.MaxValue || time == DateTime.MinValue)
				return time;

			// A UTC target needs only this zone's own conversion, while a floating target keeps
			// the wall-clock value.
			if (targetTimeZone.TimeZoneId == utcTimeZoneId)
				return ConvertTimeToUtc(time);

			if (targetTimeZone.TimeZoneId == floatingTimeZoneId)
				return DateTime.SpecifyKind(time, DateTimeKind.Unspecified);

			// Zones not stored yet share id 0 with the local zone, so only a stored id or the
			// same object tells that no conversion is needed.
			if (targetTimeZone == this || (timeZoneId > 0 && targetTimeZone.TimeZoneId == timeZoneId))
				return time;

			if (timeZoneId == utcTimeZoneId)
				return targetTimeZone.ConvertTimeFromUtc(time);

			if (timeZoneId == floatingTimeZoneId)
				return DateTime.SpecifyKind(time, DateTimeKind.Unspecified);

			// The general case goes through UTC: from this zone to UTC, then from UTC to the
			// target.
			return targetTimeZone.ConvertTimeFromUtc(ConvertTimeToUtc(time));
		}

		public override bool Equals(object obj)
		{
			TimeZoneInfo t = obj as TimeZoneInfo;

			if (t != null)
			{
				// A built-in zone equals only the same built-in zone, by id. Other zones are equal
				// when their composed iCalendar forms are equal, whatever their ids.
				if (timeZoneId < 0 || t.timeZoneId < 0)
					return timeZoneId == t.timeZoneId;
				else
					return t.TimeZone.Compose().Equals(TimeZone.Compose());
			}

			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			// Matches Equals: built-in zones hash by id, and other zones by their composed
			// iCalendar form.
			if (timeZoneId < 0)
				return (int)timeZoneId;
			else
				return TimeZone.Compose().GetHashCode();
		}

		public long TimeZoneId { get { return timeZoneId; } }

		public string TimeZoneName { get { return timeZoneName; } }

		public TimeZone TimeZone
		{
			get
			{
				// Zones built from the local system get their iCalendar form here once and keep
				// it. The UTC and floating zones have none, so they return null.
				if (calendarTimeZone == null && PersistTimeZone)
				{
					calendarTimeZone = new TimeZone();

					foreach (Observance observance in observances)
					{
						Component component = new Component(observance.Type == ObservanceType.Standard ? "STANDARD" : "DAYLIGHT");

						component.Properties.Add(new Property("DTSTART", new DateTimeValue(observance.Start)));
						component.Properties.Add(new Property("TZOFFSETFROM", new UTCOffsetValue(observance.OffsetFrom)));
						component.Properties.Add(new Property("TZOFFSETTO", new UTCOffsetValue(observance.OffsetTo)));

						// A local zone without daylight time has a standard observance with no
						// rule, and it writes no RRULE.
						if (observance.RecurrenceRule != null)
							component.Properties.Add(new Property("RRULE", new RecurValue(observance.RecurrenceRule)));

						component.Properties.Add(new Property("TZNAME", new TextValue(observance.Name, false)));

						calendarTimeZone.Components.Add(component);
					}

					// Without a name, the TZID falls back to the hash code of the zone composed so
					// far, before any TZID is set.
					calendarTimeZone.TimeZoneId = string.IsNullOrEmpty(TimeZoneName) ? calendarTimeZone.Compose().GetHashCode().ToString() : TimeZoneName;
				}

				return calendarTimeZone;
			}
		}

		public bool PersistTimeZone { get { return timeZoneId != utcTimeZoneId && timeZoneId != floatingTimeZoneId; } }

		public static TimeZoneInfo Utc { get { return utcTimeZone; } }

		public static TimeZoneInfo Floating { get { return floatingTimeZone; } }

		public static TimeZoneInfo Local { get { return localTimeZone; } }
	}
}
