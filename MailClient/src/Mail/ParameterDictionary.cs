using System;
using System.Collections.Generic;

namespace MailClient.Mail
{
	/// <summary>
	/// Parameters of a Content-Type or Content-Disposition value, by case-insensitive name. The
	/// indexer gives null for a parameter that is absent.
	/// </summary>
	[Serializable]
	public class ParameterDictionary : Dictionary<string, string>
	{
		public ParameterDictionary() : base(StringComparer.OrdinalIgnoreCase)
		{
		}

		protected ParameterDictionary(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
		}

		public new string this[string name]
		{
			get
			{
				string value;
				return this.TryGetValue(name, out value) ? value : null;
			}
			set { base[name] = value; }
		}
	}
}
