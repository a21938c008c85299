using System;

namespace MailClient.Schedule.Attendee
{
	/// <summary>
	/// Calendar user type (CUTYPE) kept either as a standard value or as a custom string with None.
	/// </summary>
	public class AttendeeType
	{
		private StandardAttendeeType type;
		private string customType;

		public AttendeeType(StandardAttendeeType type)
		{
			this.type = type;
		}

		public AttendeeType(string customType)
		{
			this.type = StandardAttendeeType.None;
			this.customType = customType;
		}

		/// <summary>
		/// Digits "0" to "5" map to standard types; any other text becomes a custom type.
		/// </summary>
		public static AttendeeType FromString(string typeString)
		{
			switch (typeString)
			{
				case "0":
					return new AttendeeType(StandardAttendeeType.None);
				case "1":
					return new AttendeeType(StandardAttendeeType.Individual);
				case "2":
					return new AttendeeType(StandardAttendeeType.Group);
				case "3":
					return new AttendeeType(StandardAttendeeType.Resource);
				case "4":
					return new AttendeeType(StandardAttendeeType.Room);
				case "5":
					return new AttendeeType(StandardAttendeeType.Unknown);
				default:
					return new AttendeeType(typeString);
			}
		}

		/// <summary>
		/// Output is the form FromString reads back: number for standard types, text for custom
		/// ones.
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

		public StandardAttendeeType Type
		{
			get { return type; }
		}

		public string CustomType
		{
			get { return customType; }
		}

		public override bool Equals(object obj)
		{
			AttendeeType type2 = obj as AttendeeType;
			if (type2 != null)
			{
				return Type == type2.Type && CustomType == type2.CustomType;
			}
			else
				return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return Type.GetHashCode() | (CustomType != null ? CustomType.GetHashCode() : 0);
		}
	}
}
