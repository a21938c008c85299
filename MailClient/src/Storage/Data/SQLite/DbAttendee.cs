using System;
using MailClient;
using MailClient.Schedule;

namespace MailClient.Storage.Data.SQLite
{
	/// <summary>
	/// Repository implementation of the Attendee storage item.
	/// </summary>
	class DbAttendee : Attendee
	{
		/// <summary>
		/// This is the schedule record the attendee belongs to; Copy and the base constructors do
		/// not set it.
		/// </summary>
		internal DbScheduleRepositoryItem parentItem;

		/// <summary>
		/// Creates new instance
		/// </summary>
		/// <param name="oid">The unique oid of the item (behind contact item)</param>
		/// <param name="parentItem">The parent iCal item</param>
		/// <param name="item">The schedule attendee item</param>
		public DbAttendee(ulong oid, DbScheduleRepositoryItem parentItem, MailClient.Schedule.Attendee.IAttendee item)
			: base(oid, item)
		{
			// The parent link is kept only here, because the base Attendee has no field for it.
			this.parentItem = parentItem;
		}

		/// <summary>
		/// Creates new instance
		/// </summary>
		/// <param name="oid">The unique oid of the item (behind contact item)</param>
		/// <param name="parentItem">The parent iCal item</param>
		/// <param name="item">An attendee item (the schedule attendee it's based upon)</param>
		public DbAttendee(ulong oid, DbScheduleRepositoryItem parentItem, Attendee item)
			: base(oid, item)
		{
			this.parentItem = parentItem;
		}

		/// <summary>
		/// Creates new instance
		/// </summary>
		/// <param name="oid">The unique oid of the item (behind contact item)</param>
		/// <param name="parentItem">The parent iCal item</param>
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
		public DbAttendee(ulong oid, DbScheduleRepositoryItem parentItem, AttendeeObjectFlags flags, ulong contactId, string displayName, string attendeeAddress, MailClient.Schedule.Attendee.AttendeeType type, MailClient.Schedule.Attendee.AttendeeRole role, MailClient.Schedule.Attendee.AttendeePartStatus partStatus, string[] delegatedTo, string[] delegatedFrom, string sentBy, int lastSequence, DateTime lastDtStamp)
			: base(oid, flags, contactId, displayName, attendeeAddress, type, role, partStatus, delegatedTo, delegatedFrom, sentBy, lastSequence, lastDtStamp)
		{
			this.parentItem = parentItem;
		}
	}
}
