using System;

namespace MailClient.iCalendar
{
	/// <summary>
	/// One value of a property or parameter: its raw text and the text it is written as.
	/// </summary>
	public interface IValue : ICloneable
	{
		string Data { get; set; }

		string Compose();
	}
}
