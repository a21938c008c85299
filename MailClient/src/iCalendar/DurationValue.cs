/*
 * Converts between TimeSpan and duration text. Format writes an optional "-", "P", whole days, and
 * then a "T" part with hours, minutes and seconds, leaving out zero fields. Parse adds up each
 * number and designator pair into one TimeSpan. The DurationData setter uses Format, CacheValue
 * uses Parse, and PeriodValue calls Parse for a "start/duration" period.
 */
using System;
using System.Text;
using MailClient.Resources.iCalendar;

namespace MailClient.iCalendar
{
	/// <summary>
	/// A duration (RFC 5545, 3.3.6) such as "PT1H30M", "P1D", "P2W" or "-PT15M".
	/// </summary>
	public class DurationValue : Value
	{
		protected TimeSpan cachedValue;

		public DurationValue(TimeSpan data)
		{
			DurationData = data;
		}

		public DurationValue(string data) : base(data)
		{
		}

		/// <summary>
		/// Written as days and a time part: 1 day 2 hours gives "P1DT2H"; zero gives "PT0S".
		/// </summary>
		public TimeSpan DurationData
		{
			get { return cachedValue; }
			set
			{
				cachedValue = value;
				data = Format(value);
			}
		}

		internal static string Format(TimeSpan value)
		{
			StringBuilder sb = new StringBuilder();
			TimeSpan span = value;

			// The sign is written once, in front, and the rest works on the absolute value, so
			// minus 90 minutes gives "-PT1H30M".
			if (span.Ticks < 0)
			{
				sb.Append('-');
				span = span.Negate();
			}

			sb.Append('P');
			// Weeks are never written, so 14 days gives "P14D".
			if (span.Days > 0)
				sb.Append(span.Days).Append('D');

			// The "T" part is left out only for whole days: 2 days gives "P2D", and zero gives
			// "PT0S".
			if (span.Hours > 0 || span.Minutes > 0 || span.Seconds > 0 || span.Days == 0)
			{
				sb.Append('T');
				if (span.Hours > 0)
					sb.Append(span.Hours).Append('H');
				if (span.Minutes > 0)
					sb.Append(span.Minutes).Append('M');
				// Seconds are written when they are nonzero or when hours and minutes are both
				// zero, so 5 minutes gives "PT5M". Fractions of a second are dropped.
				if (span.Seconds > 0 || (span.Hours == 0 && span.Minutes == 0))
					sb.Append(span.Seconds).Append('S');
			}

			return sb.ToString();
		}

		/// <summary>
		/// Reads an optional sign, "P", then numbers each followed by W, D, H, M or S; M before "T"
		/// is not allowed, so it always means minutes.
		/// </summary>
		internal static TimeSpan Parse(string text)
		{
			string s = text.Trim();
			int pos = 0;
			bool negative = false;
			bool inTime = false;
			bool any = false;
			TimeSpan result = TimeSpan.Zero;

			if (pos < s.Length && (s[pos] == '+' || s[pos] == '-'))
				negative = s[pos++] == '-';

			if (pos >= s.Length || char.ToUpperInvariant(s[pos]) != 'P')
				throw new FormatException(ValueTypes.InvalidDurationValue + " (" + text + ")");
			pos++;

			while (pos < s.Length)
			{
				if (char.ToUpperInvariant(s[pos]) == 'T')
				{
					inTime = true;
					pos++;
					continue;
				}

				int start = pos;
				while (pos < s.Length && char.IsDigit(s[pos]))
					pos++;

				// Each number must have at least one digit and a designator after it, so "PH" and
				// "P1" throw. A bare "PT" adds nothing and is rejected below.
				if (pos == start || pos >= s.Length)
					throw new FormatException(ValueTypes.InvalidDurationValue + " (" + text + ")");

				int number = int.Parse(s.Substring(start, pos - start));

				switch (char.ToUpperInvariant(s[pos]))
				{
					case 'W':
						result += TimeSpan.FromDays(7 * number);
						break;
					case 'D':
						result += TimeSpan.FromDays(number);
						break;
					case 'H':
						result += TimeSpan.FromHours(number);
						break;
					case 'M':
						result += TimeSpan.FromMinutes(number);
						break;
					case 'S':
						result += TimeSpan.FromSeconds(number);
						break;
					default:
						throw new FormatException(ValueTypes.InvalidDurationValue + " (" + text + ")");
				}

				// Before "T", only W and D are accepted, so "P1H" throws.
				if (!inTime && char.ToUpperInvariant(s[pos]) != 'W' && char.ToUpperInvariant(s[pos]) != 'D')
					throw new FormatException(ValueTypes.InvalidDurationValue + " (" + text + ")");

				any = true;
				pos++;
			}

			if (!any)
				throw new FormatException(ValueTypes.InvalidDurationValue + " (" + text + ")");

			// The sign applies to the total, so "-P1DT2H" gives minus 26 hours.
			return negative ? result.Negate() : result;
		}

		protected override void CacheValue()
		{
			cachedValue = Parse(data);
		}

		public override bool Equals(object obj)
		{
			DurationValue value = obj as DurationValue;

			if (value != null)
				return value.DurationData == DurationData;
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return DurationData.GetHashCode();
		}

		public override object Clone()
		{
			return new DurationValue(data);
		}
	}
}
