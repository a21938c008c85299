/*
 * Wraps one Outlook recurrence exception, an occurrence of a series that was changed or deleted,
 * reading each property straight from the underlying COM object.
 */
using System;

namespace MailClient.Importers.Outlook.ComWrappers
{
	#region Exception

	internal class Exception : AutoReleaseComObject<Microsoft.Office.Interop.Outlook.Exception>
	{
		public Exception(Microsoft.Office.Interop.Outlook.Exception exception)
			: base(exception) {
		}

		public AppointmentItem AppointmentItem {
			// Each read builds a new AppointmentItem wrapper around the COM item.
			get { return new AppointmentItem(this.ComObject.AppointmentItem); }
		}

		public Microsoft.Office.Interop.Outlook.OlObjectClass Class {
			get { return this.ComObject.Class; }
		}

		public bool Deleted {
			get { return this.ComObject.Deleted; }
		}

		public DateTime OriginalDate {
			get { return this.ComObject.OriginalDate; }
		}
	}
	#endregion
}
