/*
 * Holds an FBTYPE as either a standard enum value or free text, and compares instances by value so
 * they can be matched or written out.
 */
using System;

namespace MailClient.Schedule.Freebusy
{
	/// <summary>
	/// Free/busy type (FBTYPE) kept either as a standard value or as a custom string with None.
	/// </summary>
	public class FreebusyType
	{
		private StandardFreebusyType type;
		private string customType;

		public FreebusyType(StandardFreebusyType type)
		{
			this.type = type;
		}

		public FreebusyType(string customType)
		{
			this.type = StandardFreebusyType.None;
			this.customType = customType;
		}

		public StandardFreebusyType Type
		{
			get { return type; }
		}

		public string CustomType
		{
			get { return customType; }
		}

		/// <summary>
		/// When the standard value is 0, the custom text is returned if there is any; with no text,
		/// this case prints "0".
		/// </summary>
		public override string ToString()
		{
			if ((int)type == 0)
			{
				return customType ?? ((int)type).ToString();
			}
			else
			{
				return ((int)type).ToString();
			}
		}

		/// <summary>
		/// Case-sensitive match on both fields, so new FreebusyType((string)null) equals new
		/// FreebusyType(StandardFreebusyType.None); other objects fall back to reference equality.
		/// </summary>
		public override bool Equals(object obj)
		{
			FreebusyType type2 = obj as FreebusyType;
			if (type2 != null)
			{
				return Type == type2.Type && CustomType == type2.CustomType;
			}
			else
				return base.Equals(obj);
		}

		/// <summary>
		/// Uses the same two fields that Equals compares, so equal instances always get equal
		/// hashes.
		/// </summary>
		public override int GetHashCode()
		{
			return Type.GetHashCode() | (CustomType != null ? CustomType.GetHashCode() : 0);
		}
	}
}
