using System;
using System.Globalization;

namespace MailClient.Utils
{
	/// <summary>
	/// A span of days for display, such as the days a calendar view shows.
	/// </summary>
	public class DateTimeRange
	{
		private readonly DateTime start;
		private readonly DateTime end;

		public DateTimeRange(DateTime start, DateTime end)
		{
			this.start = start;
			this.end = end;
		}

		/// <summary>
		/// One day gives its long date; several days give the first and the last day, the first
		/// without its year when both fall in the same year.
		/// </summary>
		public override string ToString()
		{
			DateTimeFormatInfo format = CultureInfo.CurrentCulture.DateTimeFormat;
			if (start.Date == end.Date)
			{
				return start.ToString("D", format);
			}
			string first = start.Year == end.Year ? start.ToString(format.MonthDayPattern, format) : start.ToString("D", format);
			return first + " - " + end.ToString("D", format);
		}
	}
}
