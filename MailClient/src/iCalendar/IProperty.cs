using System;

namespace MailClient.iCalendar
{
	/// <summary>
	/// One content line of a component: a name, its parameters and its values.
	/// </summary>
	public interface IProperty : ICloneable
	{
		string Name { get; }

		string CapitalizedName { get; }

		ParameterCollection Parameters { get; }

		ValueCollection Values { get; }

		string Compose();
	}
}
