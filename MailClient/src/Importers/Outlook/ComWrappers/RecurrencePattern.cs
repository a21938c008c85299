using System.Collections.Generic;
using MO = Microsoft.Office.Interop.Outlook;

namespace MailClient.Importers.Outlook.ComWrappers
{
	/// <summary>
	/// The recurrence of an appointment or task series, with the occurrences changed or deleted.
	/// </summary>
	internal class RecurrencePattern : AutoReleaseComObject<MO.RecurrencePattern>
	{
		public RecurrencePattern(MO.RecurrencePattern recurrencePattern) : base(recurrencePattern)
		{
		}

		public MO.OlRecurrenceType RecurrenceType
		{
			get { return ComObject.RecurrenceType; }
		}

		public int Interval
		{
			get { return ComObject.Interval; }
		}

		public MO.OlDaysOfWeek DayOfWeekMask
		{
			get { return ComObject.DayOfWeekMask; }
		}

		public int DayOfMonth
		{
			get { return ComObject.DayOfMonth; }
		}

		public int Instance
		{
			get { return ComObject.Instance; }
		}

		public int MonthOfYear
		{
			get { return ComObject.MonthOfYear; }
		}

		public bool NoEndDate
		{
			get { return ComObject.NoEndDate; }
		}

		public int Occurrences
		{
			get { return ComObject.Occurrences; }
		}

		/// <summary>
		/// The Exceptions COM collection is released when enumeration ends; each yielded Exception
		/// is owned by the caller.
		/// </summary>
		public IEnumerable<Exception> Exceptions
		{
			get
			{
				using (var exceptions = new AutoReleaseComObject<MO.Exceptions>(ComObject.Exceptions))
				{
					foreach (MO.Exception exception in exceptions.ComObject)
						yield return new Exception(exception);
				}
			}
		}
	}
}
