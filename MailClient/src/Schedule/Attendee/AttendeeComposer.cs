/*
 * Holds every attendee attribute of a scheduling item in mutable fields. An attendee can be built
 * from scratch or copied from another IAttendee, then edited through its setters. Both
 * constructors only assign values: nothing is validated, nulls are accepted, and the two
 * delegation arrays are kept as given rather than copied here.
 */
using System;
using MailClient.Contact;

namespace MailClient.Schedule.Attendee
{
	public class AttendeeComposer : IAttendee
	{
		private IContact contact;
		private string displayName;
		private string attendeeAddress;
		private AttendeeType type;
		private AttendeeRole role;
		private AttendeePartStatus partStatus;
		private bool rsvp;
		
		/// <summary>
		/// These arrays are stored as passed in, so the caller still shares them and any element
		/// change shows through this object.
		/// </summary>
		private string[] delegatedTo;
		private string[] delegatedFrom;
		private string sentBy;
		
		private int lastSequence;
		private DateTime lastDtStamp;

		public AttendeeComposer(IContact contact, string displayName, string attendeeAddress, AttendeeType type, AttendeeRole role,
			AttendeePartStatus partStatus, bool rsvp, 
			string[] delegatedTo, string[] delegatedFrom, string sentBy, int lastSequence, DateTime lastDtStamp)
		{
			this.contact = contact;
			this.displayName = displayName;
			this.attendeeAddress = attendeeAddress;
			this.type = type;
			this.role = role;
			this.partStatus = partStatus;
			this.rsvp = rsvp;
			this.delegatedTo = delegatedTo;
			this.delegatedFrom = delegatedFrom;
			this.sentBy = sentBy;
			this.lastSequence = lastSequence;
			this.lastDtStamp = lastDtStamp;
		}

		/// <summary>
		/// Reads each property of the source attendee once and passes it to the full constructor. A
		/// null attendee fails with a NullReferenceException before anything is assigned.
		/// </summary>
		public AttendeeComposer(IAttendee attendee) : this(attendee.Contact, attendee.DisplayName, attendee.AttendeeAddress, attendee.Type, attendee.Role, 
			attendee.PartStatus, attendee.Rsvp,  attendee.DelegatedTo, attendee.DelegatedFrom, attendee.SentBy, 
			attendee.LastSequence, attendee.LastDtStamp)
		{
		}

		#region IAttendee Members

		public IContact Contact
		{
			get
			{
				return contact;
			}
			set
			{
				contact = value;
			}
		}

		public string DisplayName
		{
			get
			{
				return displayName;
			}
			set
			{
				displayName = value;
			}
		}

		public string AttendeeAddress
		{
			get
			{
				return attendeeAddress;
			}
			set
			{
				attendeeAddress = value;
			}
		}

		public AttendeeType Type
		{
			get
			{
				return type;
			}
			set
			{
				type = value;
			}
		}

		public AttendeeRole Role
		{
			get
			{
				return role;
			}
			set
			{
				role = value;
			}
		}

		public AttendeePartStatus PartStatus
		{
			get
			{
				return partStatus;
			}
			set
			{
				partStatus = value;
			}
		}

		public bool Rsvp
		{
			get
			{
				return rsvp;
			}
			set
			{
				rsvp = value;
			}
		}

		public string[] DelegatedTo
		{
			get
			{
				return delegatedTo;
			}
			// Assigns the reference directly, so later edits to the passed array show through this
			// property.
			set
			{
				delegatedTo = value;
			}
		}

		public string[] DelegatedFrom
		{
			get
			{
				return delegatedFrom;
			}
			set
			{
				delegatedFrom = value;
			}
		}

		public string SentBy
		{
			get
			{
				return sentBy;
			}
			set
			{
				sentBy = value;
			}
		}

		public int LastSequence
		{
			get
			{
				return lastSequence;
			}
			// Any value is accepted, including negative ones, and nothing compares it with the
			// stored sequence or with LastDtStamp.
			set
			{
				lastSequence = value;
			}
		}

		public DateTime LastDtStamp
		{
			get
			{
				return lastDtStamp;
			}
			set
			{
				lastDtStamp = value;
			}
		}

		#endregion
	}
}
