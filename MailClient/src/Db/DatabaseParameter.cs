using System;

namespace MailClient.Db
{
	/// <summary>
	/// A column name and the value to write to it or to match it with, for the helpers of
	/// <see cref="Database"/>.
	/// </summary>
	public class DatabaseParameter
	{
		private string name;
		private object value;

		public DatabaseParameter(string name, object value)
		{
			this.name = name;
			this.value = value;
		}

		/// <summary>
		/// Gets the column name.
		/// </summary>
		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// Gets the value.
		/// </summary>
		public object Value
		{
			get { return value; }
		}
	}
}
