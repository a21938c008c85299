using System;

namespace MailClient.iCalendar
{
	/// <summary>
	/// A parameter value. Data holds the text as written, quotes included; ParameterData holds it
	/// without them.
	/// </summary>
	public class ParameterValue : Value
	{
		private string cachedValue;

		/// <summary>
		/// With isEscaped the text is taken as written (as the parser reads it); otherwise it is
		/// put in quotes for writing.
		/// </summary>
		public ParameterValue(string data, bool isEscaped)
		{
			SetParameterData(data, isEscaped);
		}

		public string ParameterData
		{
			get { return cachedValue; }
		}

		public void SetParameterData(string value, bool isEscaped)
		{
			if (isEscaped)
			{
				Data = value;
			}
			else
			{
				data = "\"" + value + "\"";
				cachedValue = value;
			}
		}

		/// <summary>
		/// Drops one pair of surrounding quotes: "\"Jane Doe\"" gives "Jane Doe".
		/// </summary>
		protected override void CacheValue()
		{
			if (data != null && data.Length >= 2 && data[0] == '"' && data[data.Length - 1] == '"')
				cachedValue = data.Substring(1, data.Length - 2);
			else
				cachedValue = data;
		}

		/// <summary>
		/// Values are equal when their unquoted text matches, however they are written.
		/// </summary>
		public override bool Equals(object obj)
		{
			ParameterValue value = obj as ParameterValue;

			if (value != null)
				return value.ParameterData == ParameterData;
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return ParameterData == null ? 0 : ParameterData.GetHashCode();
		}

		public override object Clone()
		{
			return new ParameterValue(data, true);
		}
	}
}
