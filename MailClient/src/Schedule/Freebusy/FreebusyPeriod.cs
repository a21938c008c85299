/*
 * Holds one free/busy block: its start and end in both UTC and local time, plus its FBTYPE, all
 * fixed at construction and only read afterwards.
 */
using System;

namespace MailClient.Schedule.Freebusy
{
	/// <summary>
	/// One free/busy block. Built from UTC times alone, its local times are worked out with the
	/// machine's time zone.
	/// </summary>
	public class FreebusyPeriod : IFreebusyPeriod
	{
		private DateTime startUtc;
		private DateTime endUtc;
		private DateTime startLocal;
		private DateTime endLocal;
		private FreebusyType type;

		/// <summary>
		/// Converts start and end separately, each from its own UTC time, then hands both pairs to
		/// the full constructor.
		/// </summary>
		public FreebusyPeriod(DateTime startUtc, DateTime endUtc, FreebusyType type)
			: this(startUtc, MailClient.TimeZone.TimeZoneInfo.Utc.ConvertTimeToLocalTimeZone(startUtc),
				endUtc, MailClient.TimeZone.TimeZoneInfo.Utc.ConvertTimeToLocalTimeZone(endUtc), type)
		{
		}

		/// <summary>
		/// Stores the values as given, with no check that each local time matches its UTC time or
		/// that start comes before end.
		/// </summary>
		public FreebusyPeriod(DateTime startUtc, DateTime startLocal, DateTime endUtc, DateTime endLocal, FreebusyType type)
		{
			this.startUtc = startUtc;
			this.startLocal = startLocal;
			this.endUtc = endUtc;
			this.endLocal = endLocal;
			this.type = type;
		}

		public DateTime StartUtc
		{
			get { return startUtc; }
		}

		public DateTime EndUtc
		{
			get { return endUtc; }
		}

		public DateTime StartLocal
		{
			get { return startLocal; }
		}

		public DateTime EndLocal
		{
			get { return endLocal; }
		}

		public FreebusyType Type
		{
			get { return type; }
		}
	}
}
