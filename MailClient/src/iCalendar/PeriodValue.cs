using System;
using MailClient.Resources.iCalendar;

namespace MailClient.iCalendar
{
	/// <summary>
	/// A period of time (RFC 5545, 3.3.9): a start and either an end ("start/end") or a duration
	/// ("start/duration").
	/// </summary>
	public class PeriodValue : Value
	{
		private DateTime startDate;
		private DateTime endDate;
		private TimeSpan duration;
		private bool hasDuration;

		public PeriodValue(string data) : base(data)
		{
		}

		public DateTime StartDateData
		{
			get { return startDate; }
		}

		/// <summary>
		/// DateTime.MinValue when the period is given by a duration.
		/// </summary>
		public DateTime EndDateData
		{
			get { return endDate; }
		}

		/// <summary>
		/// TimeSpan.Zero when the period is given by an end.
		/// </summary>
		public TimeSpan DurationData
		{
			get { return duration; }
		}

		public bool HasDuration
		{
			get { return hasDuration; }
		}

		protected override void CacheValue()
		{
			int slash = data.IndexOf('/');

			if (slash <= 0 || slash == data.Length - 1)
				throw new FormatException(ValueTypes.InvalidPeriodValue + " (" + data + ")");

			startDate = new DateTimeValue(data.Substring(0, slash)).DateTimeData;

			string second = data.Substring(slash + 1);
			hasDuration = second[0] == 'P' || second[0] == 'p' || second[0] == '+' || second[0] == '-';

			if (hasDuration)
			{
				duration = DurationValue.Parse(second);
				endDate = DateTime.MinValue;
			}
			else
			{
				endDate = new DateTimeValue(second).DateTimeData;
				duration = TimeSpan.Zero;
			}
		}

		public override object Clone()
		{
			return new PeriodValue(data);
		}
	}
}
