using System;

namespace MailClient.iCalendar
{
	/// <summary>
	/// Parameter in vCalendar.
	/// </summary>
	public sealed class Parameter : IParameter, ICloneable
	{
		private string name;
		private ValueCollection values;

		/// <summary>
		/// Creates new parameter without any value
		/// </summary>
		/// <param name="name">Parameter name</param>
		public Parameter(string name)
		{
			this.name = name;
			// create empty collection
			values = values = new ValueCollection();
		}

		/// <summary>
		/// Creates new parameter with single value
		/// </summary>
		/// <param name="name">Parameter name</param>
		/// <param name="value">Parameter value</param>
		public Parameter(string name, Value value)
		{
			this.name = name;
			values = new ValueCollection() as ValueCollection;
			values.Add(value);
		}

		/// <summary>
		/// Creates new parameter with multiple values
		/// </summary>
		/// <param name="name">Parameter name</param>
		/// <param name="values">Parameter values</param>
		public Parameter(string name, ValueCollection values)
		{
			this.name = name;
			this.values = values;
		}

		/// <summary>
		/// Gets parameter name
		/// </summary>
		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// Gets parameter values
		/// </summary>
		public ValueCollection Values
		{
			get { return values; }
		}

		/// <summary>
		/// Gets parameter name as upper case
		/// </summary>
		public string CapitalizedName
		{
			// Upper-cased with the current culture, so the result can depend on the user's locale.
			get { return Name.ToUpper(); }
		}

		/// <summary>
		/// Produces string that respresent this parameter object
		/// </summary>
		public string Compose()
		{
			// A parameter with no values is written as its bare name, with no "=".
			if (values == null || values.Count == 0)
				return name;
			else
				return name + "=" + values.Compose();
		}

		/// <summary>
		/// Clones this object.
		/// </summary>
		/// <returns>New cloned object</returns>
		public object Clone()
		{
			// Each value is cloned, so editing the copy's values leaves this parameter's values
			// untouched.
			ValueCollection newValues = new ValueCollection();
			foreach (IValue value in values)
				newValues.Add((IValue)value.Clone());

			Parameter param = new Parameter(Name, newValues);
			
			return param;
		}
	}
}
