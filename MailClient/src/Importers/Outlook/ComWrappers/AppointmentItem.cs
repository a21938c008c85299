/*
 * Wraps an Outlook interop appointment so that its COM reference can be released at a known point
 * through IDisposable. AutoReleaseComObject<T> holds the runtime-callable wrapper, hands it out
 * through ComObject, and releases it with Marshal.ReleaseComObject on Dispose or finalization. It
 * then clears the field, so any later disposal does nothing. AppointmentItem derives from it and
 * forwards each property and method straight to the wrapped Outlook object. After disposal
 * ComObject is null, so every forwarded member throws NullReferenceException.
 */
using System;
using OutlookInterop = Microsoft.Office.Interop.Outlook;

namespace MailClient.Importers.Outlook.ComWrappers {
	/// <summary>
	/// Owns one COM reference and gives it up exactly once; the type constraint only requires a
	/// reference type, so plain managed objects are accepted too.
	/// </summary>
	public class AutoReleaseComObject<T> : IDisposable where T: class {
		#region fields
		private T comObject;
		private string stackTrace;
		#endregion

		#region constructors
		public AutoReleaseComObject(T comObject) {
			this.comObject = comObject;
			this.stackTrace = Environment.StackTrace;
		}
		#endregion

		#region destructors
		/// <summary>
		/// Covers callers that never call Dispose, so the reference is still released when the
		/// wrapper is collected.
		/// </summary>
		~AutoReleaseComObject() {
			Dispose();
		}
		#endregion

		#region properties
		public T ComObject {
			get { return comObject; }
		}
		#endregion

		#region IDisposable Members

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The disposing flag is not consulted, so the explicit and finalizer paths release the
		/// same way.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if (comObject != null) {
				// ReleaseComObject throws ArgumentException for an object that is not a COM
				// object, so this check lets T be an ordinary managed instance.
				if (System.Runtime.InteropServices.Marshal.IsComObject(comObject))
					System.Runtime.InteropServices.Marshal.ReleaseComObject(comObject);
				// Clearing the field makes a second Dispose, or a finalizer run after Dispose, a
				// no-op.
				comObject = null;
			}
		}
		#endregion
	}

	/// <summary>
	/// Thin typed facade over the interop appointment; it adds no logic of its own, only
	/// forwarding, and inherits the release behaviour.
	/// </summary>
	internal class AppointmentItem : AutoReleaseComObject<OutlookInterop.AppointmentItem> {
		#region constructors
		public AppointmentItem(OutlookInterop.AppointmentItem appointmentItem)
			: base(appointmentItem) {
		}
		#endregion

		#region properties
		public bool AllDayEvent {
			get { return ComObject.AllDayEvent; }
			set { ComObject.AllDayEvent = value; }
		}

		public bool AutoResolvedWinner {
			get { return ComObject.AutoResolvedWinner; }
		}

		public string BillingInformation {
			get { return ComObject.BillingInformation; }
			set { ComObject.BillingInformation = value; }
		}

		public string Body {
			get { return ComObject.Body; }
			set { ComObject.Body = value; }
		}

		public OutlookInterop.OlBusyStatus BusyStatus {
			get { return ComObject.BusyStatus; }
			set { ComObject.BusyStatus = value; }
		}

		public string Categories {
			get { return ComObject.Categories; }
			set { ComObject.Categories = value; }
		}

		public OutlookInterop.OlObjectClass Class {
			get { return ComObject.Class; }
		}

		public string Companies {
			get { return ComObject.Companies; }
			set { ComObject.Companies = value; }
		}

		public bool ConferenceServerAllowExternal {
			get { return ComObject.ConferenceServerAllowExternal; }
			set { ComObject.ConferenceServerAllowExternal = value; }
		}

		public string ConferenceServerPassword {
			get { return ComObject.ConferenceServerPassword; }
			set { ComObject.ConferenceServerPassword = value; }
		}

		public string ConversationIndex {
			get { return ComObject.ConversationIndex; }
		}

		public string ConversationTopic {
			get { return ComObject.ConversationTopic; }
		}

		public DateTime CreationTime {
			get { return ComObject.CreationTime; }
		}

		public DateTime End {
			get { return ComObject.End; }
			set { ComObject.End = value; }
		}

		public string Location {
			get { return ComObject.Location; }
			set { ComObject.Location = value; }
		}

		public OutlookInterop.OlRecurrenceState RecurrenceState {
			get { return ComObject.RecurrenceState; }
		}

		public int ReminderMinutesBeforeStart {
			get { return ComObject.ReminderMinutesBeforeStart; }
			set { ComObject.ReminderMinutesBeforeStart = value; }
		}

		public DateTime Start {
			get { return ComObject.Start; }
			set { ComObject.Start = value; }
		}

		public string Subject {
			get { return ComObject.Subject; }
			set { ComObject.Subject = value; }
		}
		#endregion

		#region methods
		public void ClearRecurrencePattern() {
			ComObject.ClearRecurrencePattern();
		}

		public void Delete() {
			ComObject.Delete();
		}

		/// <summary>
		/// The object-typed modal value is passed unchanged to the interop call.
		/// </summary>
		public void Display(object modal) {
			ComObject.Display(modal);
		}

		/// <summary>
		/// The returned RecurrencePattern wraps a separate object from the interop call; disposing
		/// this appointment releases only the appointment, not that pattern.
		/// </summary>
		public RecurrencePattern GetRecurrencePattern() {
			return new RecurrencePattern(ComObject.GetRecurrencePattern());
		}

		public void PrintOut() {
			ComObject.PrintOut();
		}

		public void Save() {
			ComObject.Save();
		}

		/// <summary>
		/// The object-typed type argument is passed unchanged to the interop SaveAs.
		/// </summary>
		public void SaveAs(string path, object type) {
			ComObject.SaveAs(path, type);
		}

		public void ShowCategoriesDialog() {
			ComObject.ShowCategoriesDialog();
		}
		#endregion
	}
}
