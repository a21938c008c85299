/*
 * Holds the stored fields of a scheduled item, with properties that simply read and write those
 * fields, plus the folder, account and synchronization data the repository needs. The long
 * constructor takes every field, and the short one chains to it with 0 as the oid. The attendee
 * and category-relation lists are exposed only as read-only views and are changed through the Add
 * and Remove methods. Copy builds a new item with oid 0, new attendee, relation and recurrence
 * objects and a cloned calendar, while the remaining reference values are shared with the source.
 */
using System;
using System.Collections.Generic;
using MailClient.Categories;
using MailClient.Schedule;
using MailClient.Schedule.Recurrence;
using MailClient.Security;
using MailClient.TimeZone;
using MailClient.iCalendar;
using MailClient.Tapi;
using System.Diagnostics.CodeAnalysis;
using TimeZoneInfo = MailClient.TimeZone.TimeZoneInfo;

namespace MailClient.Storage.Data
{
	/// <summary>
	/// Class that describes an appointment item.
	/// </summary>
	public class ScheduleRepositoryItem : RepositoryItem, IScheduleRepositoryItem, IRepositoryItemWithFolder, IRepositoryItemWithAccount, ISynchronizableRepositoryItem, ICategorizableRepositoryItem, IRepositoryItem
    {
		/// <summary>
		/// Id of the parent item, exposed through ParentItem and carried unchanged into copies.
		/// </summary>
		protected ulong parentItem;
		protected ScheduleObjectFlags flags;
		protected RecurringItemType type;
		protected IRepositoryRecurrenceRule recurrence;
		protected DateTime created;

		/// <summary>
		/// Start is kept in several forms (plain, UTC, local, time zone id and time zone object);
		/// the setters write only their own field, so callers must keep the forms consistent
		/// themselves.
		/// </summary>
		protected DateTime start;
		protected DateTime startUtc;
		protected DateTime startLocal;
		protected long startTzId;
        protected TimeZoneInfo startTimeZone;

        /// <summary>
        /// End uses the same set of forms as start and has the same rule: each setter changes only
        /// its own field.
        /// </summary>
        protected DateTime end;
        protected DateTime endUtc;
        protected DateTime endLocal;
        protected long endTzId;
		protected TimeZoneInfo endTimeZone;
			
		protected DateTime completed;
		protected string summary;
		protected string description;
        protected string location;
		/// <summary>
		/// May be null when the constructor is given null; Attendees then returns an empty view.
		/// </summary>
		protected List<Attendee> attendees;

        protected string organizerDisplayName;
        protected string organizerAddress;

        private ScheduleClass scheduleClass;
        private ScheduleTransparency transparency;
        protected TimeSpan reminderAdvance;
        protected DateTime nextReminder;
		protected byte percentComplete;
		protected int status;

		protected string componentUid;
		protected int componentSequence;
		protected DateTime componentDtStamp;

		protected Calendar calendar;

        /// <summary>
        /// Recurrence id fields, stored and copied as given with no conversion between the forms.
        /// </summary>
        protected DateTime recurrenceId;
        protected DateTime recurrenceIdUtc;
        protected long recurrenceIdTzId;
		protected TimeZoneInfo recurrenceIdTimeZone;

		protected string accountId;
		protected ulong folderId;
		protected object uniqueId;
		protected object versionId;
		protected ulong synchronizationFlags;
		protected ulong oldFolderId;

		/// <summary>
		/// May be null; AddCategoryRelation creates the list on first use and CategoryRelations
		/// returns an empty view meanwhile.
		/// </summary>
		protected CategoryRelationList categoryRelations;

		/// <summary>
		/// Not taken by either constructor and not passed on by Copy, so a new item or a copy
		/// starts with 0 here until MoveFolderId is set.
		/// </summary>
		private ulong moveFolderId;

		/// <summary>
		/// One lock object per instance; the class itself never locks on it, and callers reach it
		/// through InstanceLock.
		/// </summary>
		protected object instanceLock = new object();

		/// <summary>
		/// Initializes a new repository item.
		/// </summary>
		public ScheduleRepositoryItem(ulong oid, ulong parentItem, ScheduleObjectFlags flags, RecurringItemType type, IRepositoryRecurrenceRule recurrence, DateTime created, DateTime start, DateTime startUtc, DateTime startLocal, long startTzId, TimeZoneInfo startTimeZone, DateTime end, DateTime endUtc, DateTime endLocal, long endTzId, TimeZoneInfo endTimeZone, DateTime completed, string summary, string description, string location, List<Attendee> attendees, string organizerDisplayName, string organizerAddress, ScheduleClass scheduleClass, CategoryRelationList categoryRelations, ScheduleTransparency transparency, TimeSpan reminderAdvance, DateTime nextReminder, byte percentComplete, int status, string componentUid, int componentSequence, DateTime componentDtStamp, Calendar calendar, DateTime recurrenceId, DateTime recurrenceIdUtc, long recurrenceIdTzId, TimeZoneInfo recurrenceIdTimeZone, string accountId, ulong folderId, object uniqueId, object versionId, ulong synchronizationFlags, ulong oldFolderId) : base(oid)
		{
			// Stores every argument as given, without checks; lists and other reference arguments
			// are kept by reference, not copied.
			this.parentItem = parentItem;
			this.flags = flags;
			this.type = type;
			this.recurrence = recurrence;
			this.created = created;
			this.start = start;
			this.startUtc = startUtc;
			this.startLocal = startLocal;
			this.startTzId = startTzId;
			this.startTimeZone = startTimeZone;
			this.end = end;
			this.endUtc = endUtc;
			this.endLocal = endLocal;
			this.endTzId = endTzId;
			this.endTimeZone = endTimeZone;
			this.completed = completed;
			this.summary = summary;
			this.description = description;
			this.location = location;
			this.reminderAdvance = reminderAdvance;
			this.nextReminder = nextReminder;
			this.attendees = attendees;
            this.organizerDisplayName = organizerDisplayName;
            this.organizerAddress = organizerAddress;
            this.scheduleClass = scheduleClass;
			this.categoryRelations = categoryRelations;
            this.transparency = transparency;
            this.percentComplete = percentComplete;
            this.status = status;
            this.componentUid = componentUid;
            this.componentSequence = componentSequence;
            this.componentDtStamp = componentDtStamp;
            this.calendar = calendar;
            this.recurrenceId = recurrenceId;
            this.recurrenceIdUtc = recurrenceIdUtc;
            this.recurrenceIdTzId = recurrenceIdTzId;
            this.recurrenceIdTimeZone = recurrenceIdTimeZone;
            this.accountId = accountId;
            this.folderId = folderId;
            this.versionId = versionId;
            this.uniqueId = uniqueId;
            this.synchronizationFlags = synchronizationFlags;
            this.oldFolderId = oldFolderId;
		}

		/// <summary>
		/// Initializes a new repository item.
		/// </summary>
		public ScheduleRepositoryItem(ulong parentItem, ScheduleObjectFlags flags, RecurringItemType type, IRepositoryRecurrenceRule recurrence, DateTime created, DateTime start, DateTime startUtc, DateTime startLocal, long startTzId, TimeZoneInfo startTimeZone, DateTime end, DateTime endUtc, DateTime endLocal, long endTzId, TimeZoneInfo endTimeZone, DateTime completed, string summary, string description, string location, List<Attendee> attendees, string organizerDisplayName, string organizerAddress, ScheduleClass scheduleClass, CategoryRelationList categoryRelations, ScheduleTransparency transparency, TimeSpan reminderAdvance, DateTime nextReminder, byte percentComplete, int status, string componentUid, int componentSequence, DateTime componentDtStamp, Calendar calendar, DateTime recurrenceId, DateTime recurrenceIdUtc, long recurrenceIdTzId, TimeZoneInfo recurrenceIdTimeZone, string accountId, ulong folderId, object uniqueId, object versionId, ulong synchronizationFlags, ulong oldFolderId) : this(0, parentItem, flags, type, recurrence, created, start, startUtc, startLocal, startTzId, startTimeZone, end, endUtc, endLocal, endTzId, endTimeZone, completed, summary, description, location, attendees, organizerDisplayName, organizerAddress, scheduleClass, categoryRelations, transparency, reminderAdvance, nextReminder, percentComplete, status, componentUid, componentSequence, componentDtStamp, calendar, recurrenceId, recurrenceIdUtc, recurrenceIdTzId, recurrenceIdTimeZone, accountId, folderId, uniqueId, versionId, synchronizationFlags, oldFolderId)
        {
        }

		/// <summary>
		/// Allows to do a lock.
		/// </summary>
		public object InstanceLock
		{
			// Callers that lock on this object share one lock per item, across all threads that
			// use the same instance.
			get { return instanceLock; }
		}

		public ScheduleObjectFlags Flags
		{
			get { return flags; }
			set { flags = value; }
		}

        /// <summary>
        /// The interface view casts the stored flags numerically in both directions, so bits keep
        /// their values and any value passes through unchecked.
        /// </summary>
        ItemFlags ISynchronizableRepositoryItem.Flags
        {
            get { return (ItemFlags)flags; }
            set { flags = (ScheduleObjectFlags)value; }
        }

		public RecurringItemType Type
		{
			get { return type; }
			set { type = value; }
		}

		public IRepositoryRecurrenceRule Recurrence
		{
			get { return recurrence; }
			set { recurrence = value; }
		}

		public DateTime Created
		{
			get { return created; }
			set { created = value; }
		}

		public DateTime Start
		{
			get { return start; }
			set { start = value; }
		}

		public DateTime StartUtc
		{
			get { return startUtc; }
			set { startUtc = value; }
		}

		public DateTime StartLocal
		{
			get { return startLocal; }
			set { startLocal = value; }
		}

		public long StartTzId
		{
			get { return startTzId; }
			set { startTzId = value; }
		}

        public virtual TimeZoneInfo StartTimeZone
        {
			get { return startTimeZone; }
			set { startTimeZone = value; }
        }

        public DateTime End
        {
            get { return end; }
            set { end = value; }
        }

		public virtual TimeZoneInfo EndTimeZone
		{
			get { return endTimeZone; }
			set { endTimeZone = value; }
		}

        public DateTime EndUtc
        {
            get { return endUtc; }
            set { endUtc = value; }
        }

        public DateTime EndLocal
        {
            get { return endLocal; }
            set { endLocal = value; }
        }

        public long EndTzId
        {
            get { return endTzId; }
            set { endTzId = value; }
        }

        public DateTime Completed
		{
			get { return completed; }
			set { completed = value; }
		}

		public string Summary
		{
			get { return summary; }
			set { summary = value; }
		}

		public string Description
		{
			get { return description; }
			set { description = value; }
		}

		public string Location
		{
			get { return location; }
			set { location = value; }
		}

		/// <summary>
		/// Returns a read-only wrapper over the live list, so later adds and removes show through
		/// it; when the list is null a new empty list is wrapped and Count is 0.
		/// </summary>
		public virtual ICollection<Attendee> Attendees
		{
			get { return (attendees ?? new List<Attendee>()).AsReadOnly(); }
		}

		public string OrganizerDisplayName
		{
			get { return organizerDisplayName; }
			set { organizerDisplayName = value; }
		}

		public string OrganizerAddress
		{
			get { return organizerAddress; }
			set { organizerAddress = value; }
		}

		public ScheduleClass Class
		{
			get { return scheduleClass; }
			set { scheduleClass = value; }
		}

		public ScheduleTransparency Transparency
		{
			get { return transparency; }
			set { transparency = value; }
		}

		public TimeSpan ReminderAdvance
		{
			get { return reminderAdvance; }
			set { reminderAdvance = value; }
		}

		public DateTime NextReminder
		{
			get { return nextReminder; }
			set { nextReminder = value; }
		}

	    public byte PercentComplete
		{
			get { return percentComplete; }
			set { percentComplete = value; }
		}

		public int Status
		{
			get { return status; }
			set { status = value; }
		}

		public string ComponentUid
		{
			get { return componentUid; }
			set { componentUid = value; }
		}

		public int ComponentSequence
		{
			get { return componentSequence; }
			set { componentSequence = value; }
		}

		public DateTime ComponentDtStamp
		{
			get { return componentDtStamp; }
			set { componentDtStamp = value; }
		}

		public virtual Calendar Calendar
		{
			get { return calendar; }
			set { calendar = value; }
		}

		public string AccountId
		{
			get { return accountId; }
			set { accountId = value; }
		}

		public ulong FolderId
		{
			get { return folderId; }
			set { folderId = value; }
		}

        public object UniqueId
        {
            get { return uniqueId; }
            set { uniqueId = value; }
        }

        public object VersionId
        {
            get { return versionId; }
            set { versionId = value; }
        }

		public ulong SynchronizationFlags
		{
			get { return synchronizationFlags; }
			set { synchronizationFlags = value; }
		}

		public ulong OldFolderId
		{
			get { return oldFolderId; }
			set { oldFolderId = value; }
		}

		/// <summary>
		/// Appends the items to the list in order, keeping duplicates, and returns the same
		/// sequence the caller passed in.
		/// </summary>
		public virtual IEnumerable<Attendee> AddAttendee(IEnumerable<Attendee> items)
		{
			attendees.AddRange(items);
			return items;
		}

		/// <summary>
		/// Returns true when at least one item could not be removed: for items [a, b] with only a
		/// present, a is removed and the result is true. Each item removes at most one matching
		/// entry.
		/// </summary>
		public virtual bool RemoveAttendee(IEnumerable<Attendee> items)
		{
			bool failed = false;

			foreach (Attendee item in items)
				if (!attendees.Remove(item))
					failed = true;

			return failed;
		}

		public ulong ParentItem
		{
			get { return parentItem; }
			set { parentItem = value; }
		}

        public DateTime RecurrenceId
        {
            get { return recurrenceId; }
            set { recurrenceId = value; }
        }

        public DateTime RecurrenceIdUtc
        {
            get { return recurrenceIdUtc; }
            set { recurrenceIdUtc = value; }
        }

        public long RecurrenceIdTzId
        {
            get { return recurrenceIdTzId; }
            set { recurrenceIdTzId = value; }
        }

        public virtual TimeZoneInfo RecurrenceIdTimeZone
        {
			get { return recurrenceIdTimeZone; }
			set { recurrenceIdTimeZone = value; }
        }

		/// <summary>
		/// Always throws, so callers must use a type that overrides it; the attribute silences the
		/// analyzer warning about a property getter that throws.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
		public virtual CategoryParentTypes CategoryParentType
		{
			get { throw new NotImplementedException("ScheduleRepositoryItem has no CategoryParentType"); }
		}

		/// <summary>
		/// Same view rule as Attendees: a live read-only wrapper, or an empty one when no list
		/// exists yet.
		/// </summary>
		public virtual ICollection<CategoryRelation> CategoryRelations
		{
			get { return (categoryRelations ?? new CategoryRelationList()).AsReadOnly(); }
		}

		public virtual IEnumerable<CategoryRelation> AddCategoryRelation(IEnumerable<CategoryRelation> items)
		{
			// An item built with null category relations gets an empty list first.
			if (categoryRelations == null)
				categoryRelations = new CategoryRelationList();
			categoryRelations.AddRange(items);
			return items;
		}

		/// <summary>
		/// Result rule matches RemoveAttendee: true means some item was not found, and false means
		/// every item was removed.
		/// </summary>
		public virtual bool RemoveCategoryRelation(IEnumerable<CategoryRelation> items)
		{
			bool failed = false;
			foreach (CategoryRelation item in items)
				if (!categoryRelations.Remove(item))
					failed = true;
			return failed;
		}

		/// <summary>
		/// The order comes from CategoryRelationList.Sort; nothing happens when no list exists.
		/// </summary>
		public void SortCategories()
		{
			if (categoryRelations != null)
				categoryRelations.Sort();
		}
		
		/// <summary>
		/// Reads through the Attendees and CategoryRelations views, so a null list in the source
		/// becomes an empty list in the copy.
		/// </summary>
		public override IRepositoryItem Copy()
		{
			// Each attendee is rebuilt with 0 as its first argument, so the copy owns new attendee
			// objects instead of sharing the source's.
			List<MailClient.Storage.Data.Attendee> atts = new List<MailClient.Storage.Data.Attendee>(this.Attendees.Count);
			foreach (MailClient.Storage.Data.Attendee att in this.Attendees)
				atts.Add(new MailClient.Storage.Data.Attendee(0, att));

			// Category relations are rebuilt the same way, with 0 as the first argument of each
			// new relation.
			CategoryRelationList categoryRelations = new CategoryRelationList(this.CategoryRelations.Count);
			foreach (MailClient.Storage.Data.CategoryRelation rel in this.CategoryRelations)
				categoryRelations.Add(new CategoryRelation(0,rel));

			// The copy gets oid 0, a new recurrence rule and a cloned calendar; time zones,
			// uniqueId and versionId remain the same object references as in the source.
			return new ScheduleRepositoryItem(0, this.parentItem, this.flags,
				this.type, this.recurrence == null ? null : new RepositoryRecurrenceRule(this.recurrence), this.created, this.start,
				this.startUtc, this.startLocal, this.startTzId,
				this.startTimeZone, this.end, this.endUtc, this.endLocal, this.endTzId,
				this.endTimeZone, this.completed, this.summary, this.description, this.location, atts,
				this.organizerDisplayName, this.organizerAddress, this.scheduleClass, categoryRelations,
				this.transparency, this.reminderAdvance, this.nextReminder, this.percentComplete, this.status, this.componentUid,
				this.componentSequence, this.componentDtStamp, this.calendar == null ? null : (Calendar)this.calendar.Clone(),
				this.recurrenceId, this.recurrenceIdUtc, this.recurrenceIdTzId, this.recurrenceIdTimeZone,
				this.accountId, this.folderId, this.uniqueId, this.versionId,
				this.synchronizationFlags, this.oldFolderId);
		}

		/// <summary>
		/// Only set through this property; Copy does not carry it over.
		/// </summary>
		public ulong MoveFolderId
		{
			get { return moveFolderId; }
			set { moveFolderId = value; }
		}
    }
}
