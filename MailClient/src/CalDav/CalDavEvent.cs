using MailClient.iCalendar;
using MailClient.Schedule.Event;

namespace MailClient.CalDav
{
	/// <summary>
	/// An event read from a calendar resource on the server: one VEVENT of the resource's
	/// calendar, with the recurring master of the resource as its parent when it is an exception.
	/// </summary>
	internal class CalDavEvent : EventComposer
	{
		public CalDavEvent(Calendar calendar, MailClient.iCalendar.Event component, IEvent masterEvent)
			: base(calendar, component, masterEvent)
		{
		}
	}
}
