using System;

namespace MailClient.iCalendar
{
	/// <summary>
	/// A property parameter such as TZID or CN: a name and its values.
	/// </summary>
	public interface IParameter : ICloneable
	{
		string Name { get; }

		string CapitalizedName { get; }

		ValueCollection Values { get; }

		string Compose();
	}
}
