using System.Collections.Generic;

namespace MailClient.iCalendar
{
	/// <summary>
	/// The values of one property or parameter, kept in order and written comma separated.
	/// </summary>
	public interface IValueCollection : IList<IValue>
	{
		string Compose();
	}
}
