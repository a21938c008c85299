/*
 * Holds an attendee role as either a StandardAttendeeRole value or a free-form custom string.
 * FromString maps "0" to "4" onto standard roles and keeps anything else as custom text. ToString
 * writes the enum's integer value, or the custom text when that integer is zero.
 */
using System;

namespace MailClient.Schedule.Attendee
{
	public class AttendeeRole
	{
		private StandardAttendeeRole role;
		private string customRole;

		public AttendeeRole(StandardAttendeeRole role)
		{
			this.role = role;
		}

		public AttendeeRole(string customRole)
		{
			this.role = StandardAttendeeRole.None;
			this.customRole = customRole;
		}

		/// <summary>
		/// Only exact digit strings hit a case; any other input, including "5", becomes a custom
		/// role.
		/// </summary>
		public static AttendeeRole FromString(string roleString)
		{
			switch (roleString)
			{
				case "0":
					return new AttendeeRole(StandardAttendeeRole.None);
				case "1":
					return new AttendeeRole(StandardAttendeeRole.Chair);
				case "2":
					return new AttendeeRole(StandardAttendeeRole.RequiredParticipant);
				case "3":
					return new AttendeeRole(StandardAttendeeRole.OptionalParticipant);
				case "4":
					return new AttendeeRole(StandardAttendeeRole.NonParticipant);
				default:
					return new AttendeeRole(roleString);
			}
		}

		public override string ToString()
		{
			// When the integer value is zero, custom text is preferred and otherwise the zero
			// itself is written.
			if ((int)role == 0)
			{
				return customRole ?? ((int)role).ToString();
			}
			else
			{
				return ((int)role).ToString();
			}
		}

		public StandardAttendeeRole Role
		{
			get { return role; }
		}

		public string CustomRole
		{
			get { return customRole; }
		}

		public override bool Equals(object obj)
		{
			AttendeeRole role2 = obj as AttendeeRole;
			if (role2 != null)
			{
				return Role == role2.Role && CustomRole == role2.CustomRole;
			}
			else
				return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			// Combines both parts that Equals compares, so equal roles always produce equal
			// hashes.
			return Role.GetHashCode() | (CustomRole != null ? CustomRole.GetHashCode() : 0);
		}
	}
}
