using System;
using System.Collections.Generic;

namespace MailClient.Schedule.Freebusy
{
	/// <summary>
	/// Free/busy blocks over one UTC range, taken from a VFREEBUSY component or built from local
	/// events.
	/// </summary>
	public class Freebusy : IFreebusy
	{
		private DateTime startUtc;
		private DateTime endUtc;
		private List<IFreebusyPeriod> periods;

		public Freebusy(DateTime startUtc, DateTime endUtc, IEnumerable<IFreebusyPeriod> periods)
		{
			this.startUtc = startUtc;
			this.endUtc = endUtc;
			this.periods = new List<IFreebusyPeriod>(periods);
		}

		/// <summary>
		/// Takes the range from DTSTART and DTEND and the blocks from the FREEBUSY properties.
		/// </summary>
		public Freebusy(MailClient.iCalendar.Freebusy component)
			: this(component.Start, component.End, component.Periods)
		{
		}

		public DateTime StartUtc
		{
			get { return startUtc; }
		}

		public DateTime EndUtc
		{
			get { return endUtc; }
		}

		public IEnumerable<IFreebusyPeriod> Periods
		{
			get { return periods; }
		}
	}
}
