using System;
using MailClient.Schedule;
using MailClient.Storage.Application.Contact;

namespace MailClient.Storage.Data
{
	/// <summary>
	/// Represents a message attendee (sender, recipient or other)  in the storage.
	/// </summary>
	public class Attendee : RepositoryItem
	{
		private ulong contactId;
		private string displayName;
		private string attendeeAddress;
		private MailClient.Schedule.Attendee.AttendeeType type;
		private MailClient.Schedule.Attendee.AttendeeRole role;
		private MailClient.Schedule.Attendee.AttendeePartStatus partStatus;
		private string[] delegatedTo;
		private string[] delegatedFrom;
		private string sentBy;
		private int lastSequence;
		private DateTime lastDtStamp;
		private AttendeeObjectFlags flags;

		/// <summary>
		/// Creates new instance
		/// </summary>
		public Attendee(ulong oid, Attendee item) : this(
			oid, item.Flags,
			item.ContactId,
			item.DisplayName,
			item.AttendeeAddress,
			item.Type,
			item.Role,
			item.PartStatus,
			item.DelegatedTo,
			item.DelegatedFrom,
			item.SentBy,
			item.LastSequence,
			item.LastDtStamp) { }

		/// <summary>
		/// Creates new instance
		/// </summary>
		/// <param name="oid">The unique oid of the item (behind contact item)</param>
		/// <param name="item">The schedule attendee item</param>
		public Attendee(ulong oid, MailClient.Schedule.Attendee.IAttendee item)
			: base(oid)
		{
			// Only the Rsvp flag is set from the schedule attendee; all other flags start cleared.
			flags = item.Rsvp ? AttendeeObjectFlags.Rsvp : AttendeeObjectFlags.None;
			ContactItem contactItem = item.Contact as ContactItem;
			// ContactId stays 0 unless the attendee's contact is a ContactItem.
			if (contactItem != null)
				contactId = contactItem.DataObject.Oid;
			displayName = item.DisplayName;
			attendeeAddress = item.AttendeeAddress;
			type = item.Type;
			role = item.Role;
			partStatus = item.PartStatus;
			// The delegation arrays are shared by reference with the source item, not copied.
			delegatedTo = item.DelegatedTo;
			delegatedFrom = item.DelegatedFrom;
			sentBy = item.SentBy;
			lastSequence = item.LastSequence;
			lastDtStamp = item.LastDtStamp;
		}

		/// <summary>
		/// Creates new instance
		/// </summary>
		/// <param name="oid">The unique oid of the item (behind contact item)</param>
		/// <param name="flags">Flags of type AttendeeObjectFlags</param>
		/// <param name="contactId">Id of the contact</param>
		/// <param name="displayName">Desired display name</param>
		/// <param name="attendeeAddress">Email address of attendee</param>
		/// <param name="type">The AttendeeType</param>
		/// <param name="role">AttendeeRole</param>
		/// <param name="partStatus">Part status of AttendeeParStatus</param>
		/// <param name="delegatedTo">Delegated Address to</param>
		/// <param name="delegatedFrom">Delegated Address from</param>
		/// <param name="sentBy">Sent by</param>
		/// <param name="lastSequence">Last sequence</param>
		/// <param name="lastDtStamp">Time stamp of last sync</param>
		public Attendee(ulong oid, AttendeeObjectFlags flags, ulong contactId, string displayName, string attendeeAddress, MailClient.Schedule.Attendee.AttendeeType type, MailClient.Schedule.Attendee.AttendeeRole role, MailClient.Schedule.Attendee.AttendeePartStatus partStatus, string[] delegatedTo, string[] delegatedFrom, string sentBy, int lastSequence, DateTime lastDtStamp)
			: base(oid)
		{
      this.flags = flags;
      this.contactId = contactId;
      this.displayName = displayName;
      this.attendeeAddress = attendeeAddress;
      this.type = type;
      this.role = role;
      this.partStatus = partStatus;
      this.delegatedTo = delegatedTo;
      this.delegatedFrom = delegatedFrom;
      this.sentBy = sentBy;
      this.lastSequence = lastSequence;
      this.lastDtStamp = lastDtStamp;
		}

		/// <summary>
		/// Gets/sets the attendee's object flags.
		/// </summary>
		public AttendeeObjectFlags Flags
		{
			get { return flags; }
			set { flags = value; }
		}

		/// <summary>
		/// Gets/sets item's contact id.
		/// </summary>
		public ulong ContactId
		{
			get { return contactId; }
			set { contactId = value; }
		}

		/// <summary>
		/// Gets/sets item's display name.
		/// </summary>
		public string DisplayName
		{
			get { return displayName; }
			set { displayName = value; }
		}

		/// <summary>
		/// Gets/sets item's email address.
		/// </summary>
		public string AttendeeAddress
		{
			get { return attendeeAddress; }
			set { attendeeAddress = value; }
		}

		/// <summary>
		/// Gets/sets the attendee's type.
		/// </summary>
		public MailClient.Schedule.Attendee.AttendeeType Type
		{
			get { return type; }
			set { type = value; }
		}

		/// <summary>
		/// Gets/sets the attendee's role.
		/// </summary>
		public MailClient.Schedule.Attendee.AttendeeRole Role
		{
			get { return role; }
			set { role = value; }
		}

		/// <summary>
		/// Gets/sets attendee's part status.
		/// </summary>
		public MailClient.Schedule.Attendee.AttendeePartStatus PartStatus
		{
			get { return partStatus; }
			set { partStatus = value; }
		}

		/// <summary>
		/// Gets/sets attendee's delegated to email address(es).
		/// </summary>
		public string[] DelegatedTo
		{
			get { return delegatedTo; }
			set { delegatedTo = value; }
		}

		/// <summary>
		/// Gets/sets attendee's delegated from email address(es)
		/// </summary>
		public string[] DelegatedFrom
		{
			get { return delegatedFrom; }
			set { delegatedFrom = value; }
		}

		/// <summary>
		/// Gets/sets who sent the attendee item.
		/// </summary>
		public string SentBy
		{
			get { return sentBy; }
			set { sentBy = value; }
		}

		/// <summary>
		/// Gets/sets the attendee's last known sequence value (used to track changes to an item).
		/// </summary>
		public int LastSequence
		{
			get { return lastSequence; }
			set { lastSequence = value; }
		}

		/// <summary>
		/// Gets/sets the attendee's last sync time.
		/// </summary>
		public DateTime LastDtStamp
		{
			get { return lastDtStamp; }
			set { lastDtStamp = value; }
		}

		/// <summary>
		/// Create a copy of this storage item.
		/// </summary>
		/// <returns>Clone of the item.</returns>
		public override IRepositoryItem Copy()
		{
			// The copy gets Oid 0, so it stands for a record that is not yet stored, and it shares
			// the delegation arrays with this item.
			return new Attendee(0, Flags, ContactId, DisplayName, AttendeeAddress, Type, Role, PartStatus, DelegatedTo, DelegatedFrom, SentBy, LastSequence, LastDtStamp);
		}
	}
}
