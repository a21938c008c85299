/*
 * Holds an attendee participation status as either a StandardAttendeePartStatus value or a
 * free-form custom string, and converts it to and from text. FromString maps the digit strings "0"
 * to "7" onto standard values and wraps any other string as a custom status. ToString writes the
 * enum's integer value, or the custom text when that integer is zero. Equals compares both parts.
 */
using System;

namespace MailClient.Schedule.Attendee
{
	public class AttendeePartStatus
	{
		private StandardAttendeePartStatus partStatus;
		private string customPartStatus;

		public AttendeePartStatus(StandardAttendeePartStatus partStatus)
		{
			this.partStatus = partStatus;
		}

		/// <summary>
		/// Forces the standard part to None so that ToString and Equals can tell a custom status
		/// apart by the custom text.
		/// </summary>
		public AttendeePartStatus(string customPartStatus)
		{
			partStatus = StandardAttendeePartStatus.None;
			this.customPartStatus = customPartStatus;
		}

		/// <summary>
		/// The match is exact, so "01", " 1" or "ACCEPTED" all fall to the default branch and
		/// become custom statuses.
		/// </summary>
		public static AttendeePartStatus FromString(string partStatusString) {
			switch (partStatusString)
			{
				case "0":
					return new AttendeePartStatus(StandardAttendeePartStatus.None);
				case "1":
					return new AttendeePartStatus(StandardAttendeePartStatus.NeedsAction);
				case "2":
					return new AttendeePartStatus(StandardAttendeePartStatus.Accepted);
				case "3":
					return new AttendeePartStatus(StandardAttendeePartStatus.Declined);
				case "4":
					return new AttendeePartStatus(StandardAttendeePartStatus.Tentative);
				case "5":
					return new AttendeePartStatus(StandardAttendeePartStatus.Delegated);
				case "6":
					return new AttendeePartStatus(StandardAttendeePartStatus.Completed);
				case "7":
					return new AttendeePartStatus(StandardAttendeePartStatus.InProcess);
				default:
					return new AttendeePartStatus(partStatusString);
			}
		}

		public override string ToString()
		{
			// A zero value covers both a plain standard zero and any custom status, so the custom
			// text wins when it is set.
			if ((int)partStatus == 0)
			{
				return customPartStatus ?? ((int)partStatus).ToString();
			}
			else
			{
				return ((int)partStatus).ToString();
			}
		}

		public StandardAttendeePartStatus PartStatus
		{
			get { return partStatus; }
		}

		public string CustomPartStatus
		{
			get { return customPartStatus; }
		}

		public override bool Equals(object obj)
		{
			AttendeePartStatus stat2 = obj as AttendeePartStatus;
			if (stat2 != null)
			{
				return PartStatus == stat2.PartStatus && CustomPartStatus == stat2.CustomPartStatus;
			}
			else
				return base.Equals(obj);
		}

		/// <summary>
		/// Uses only the standard part, so every custom status hashes alike; this stays consistent
		/// with Equals because equal objects always share PartStatus.
		/// </summary>
		public override int GetHashCode()
		{
			return PartStatus.GetHashCode();
		}
	}
}
