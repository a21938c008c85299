using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MailClient.Categories;
using MailClient.Schedule;
using MailClient.Schedule.Recurrence;
using MailClient.iCalendar;
using MailClient.Storage.Application.TimeZone;
using TimeZoneInfo = MailClient.TimeZone.TimeZoneInfo;

namespace MailClient.Storage.Data.SQLite
{
	/// <summary>
	/// An event or task record backed by the local database; its attendees, category relations,
	/// calendar text and time zones are read from the store on first access and cached in the base
	/// fields. Changes of the calendar and the time zones go to the store at once.
	/// </summary>
	class DbScheduleRepositoryItem : ScheduleRepositoryItem
	{
		internal DbScheduleRepository store;
		internal ICategoryRepository categoryStore;
		private CategoryParentTypes categoryParentType;

		public DbScheduleRepositoryItem(ulong oid, ulong parentItem, DbScheduleRepository store, ICategoryRepository categoryStore, CategoryParentTypes categoryParentType, ScheduleObjectFlags flags, RecurringItemType type, IRepositoryRecurrenceRule recurrence, DateTime created, DateTime start, DateTime startUtc, DateTime startLocal, long startTzId, TimeZoneInfo startTimeZone, DateTime end, DateTime endUtc, DateTime endLocal, long endTzId, TimeZoneInfo endTimeZone, DateTime completed, string summary, string description, string location, List<Attendee> attendees, string organizerDisplayName, string organizerAddress, ScheduleClass scheduleClass, CategoryRelationList categoryRelations, ScheduleTransparency transparency, TimeSpan reminderAdvance, DateTime nextReminder, byte percentComplete, int status, string componentUid, int componentSequence, DateTime componentDtStamp, Calendar calendar, DateTime recurrenceId, DateTime recurrenceIdUtc, long recurrenceIdTzId, TimeZoneInfo recurrenceIdTimeZone, string accountId, ulong folderId, object uniqueId, object versionId, ulong synchronizationFlags, ulong oldFolderId)
			: base(oid, parentItem, flags, type, recurrence, created, start, startUtc, startLocal, startTzId, startTimeZone, end, endUtc, endLocal, endTzId, endTimeZone, completed, summary, description, location, attendees, organizerDisplayName, organizerAddress, scheduleClass, categoryRelations, transparency, reminderAdvance, nextReminder, percentComplete, status, componentUid, componentSequence, componentDtStamp, calendar, recurrenceId, recurrenceIdUtc, recurrenceIdTzId, recurrenceIdTimeZone, accountId, folderId, uniqueId, versionId, synchronizationFlags, oldFolderId)
		{
			this.store = store;
			this.categoryStore = categoryStore;
			this.categoryParentType = categoryParentType;
		}

		/// <summary>
		/// Copies the fields of another item but passes null for the attendees and the category
		/// relations, so those are loaded from the store under the given oid on first access.
		/// </summary>
		public DbScheduleRepositoryItem(ulong oid, DbScheduleRepository store, ICategoryRepository categoryStore, CategoryParentTypes categoryParentType, IScheduleRepositoryItem item)
			: this(oid, item.ParentItem, store, categoryStore, categoryParentType, item.Flags, item.Type, item.Recurrence == null ? null : new RepositoryRecurrenceRule(item.Recurrence), item.Created, item.Start, item.StartUtc, item.StartLocal, item.StartTzId, item.StartTimeZone, item.End, item.EndUtc, item.EndLocal, item.EndTzId, item.EndTimeZone, item.Completed, item.Summary, item.Description, item.Location, null, item.OrganizerDisplayName, item.OrganizerAddress, item.Class, null, item.Transparency, item.ReminderAdvance, item.NextReminder, item.PercentComplete, item.Status, item.ComponentUid, item.ComponentSequence, item.ComponentDtStamp, item.Calendar, item.RecurrenceId, item.RecurrenceIdUtc, item.RecurrenceIdTzId, item.RecurrenceIdTimeZone, item.AccountId, item.FolderId, item.UniqueId, item.VersionId, item.SynchronizationFlags, item.OldFolderId)
		{
		}

		/// <summary>
		/// The base copies the fields, so the parts read on first access are read first.
		/// </summary>
		public override IRepositoryItem Copy()
		{
			object loaded = Calendar;
			loaded = StartTimeZone;
			loaded = EndTimeZone;
			loaded = RecurrenceIdTimeZone;
			return base.Copy();
		}

		public override CategoryParentTypes CategoryParentType
		{
			get { return categoryParentType; }
		}

		public override ICollection<Attendee> Attendees
		{
			get
			{
				if (store == null)
					return new List<Attendee>().AsReadOnly();

				lock (instanceLock)
				{
					if (attendees == null)
						attendees = store.LoadAttendees(this);
					return new List<Attendee>(attendees).AsReadOnly();
				}
			}
		}

		public override IEnumerable<Attendee> AddAttendee(IEnumerable<Attendee> items)
		{
			lock (instanceLock)
			{
				// The store appends the stored attendees to the cached list, if it is loaded.
				if (store != null)
					return store.AddAttendee(this, items, attendees);
				return base.AddAttendee(items);
			}
		}

		public override bool RemoveAttendee(IEnumerable<Attendee> items)
		{
			lock (instanceLock)
			{
				bool notRemoved = false;
				if (attendees != null)
					foreach (Attendee item in items)
						if (!attendees.Remove(item))
							notRemoved = true;
				if (store != null)
					store.RemoveAttendees(items);
				return notRemoved;
			}
		}

		public override ICollection<CategoryRelation> CategoryRelations
		{
			get
			{
				if (store == null)
					return new List<CategoryRelation>().AsReadOnly();

				lock (instanceLock)
				{
					if (categoryRelations == null)
						categoryRelations = categoryStore.LoadRelations(this);
					return new List<CategoryRelation>(categoryRelations).AsReadOnly();
				}
			}
		}

		public override IEnumerable<CategoryRelation> AddCategoryRelation(IEnumerable<CategoryRelation> items)
		{
			lock (instanceLock)
			{
				if (store != null)
					return categoryStore.AddRelation(this, items, categoryRelations);
				return base.AddCategoryRelation(items);
			}
		}

		public override bool RemoveCategoryRelation(IEnumerable<CategoryRelation> items)
		{
			lock (instanceLock)
			{
				bool notRemoved = false;
				if (categoryRelations != null)
					foreach (CategoryRelation item in items)
						if (!categoryRelations.Remove(item))
							notRemoved = true;
				if (store != null)
					categoryStore.RemoveRelations(items);
				return notRemoved;
			}
		}

		/// <summary>
		/// The calendar text is kept as the property "calendar" of the item.
		/// </summary>
		public override Calendar Calendar
		{
			get
			{
				if (calendar == null && store != null)
				{
					byte[] data = store.LoadProperty(Oid, "calendar");
					if (data != null)
						calendar = new Calendar(new MemoryStream(data));
				}
				return calendar;
			}
			set
			{
				calendar = value;
				if (store != null && value != null)
					store.StoreProperty(Oid, "calendar", Encoding.UTF8.GetBytes(value.Compose()));
			}
		}

		/// <summary>
		/// The zones are read from the time zone registry by their stored ids; a zone that is set
		/// is registered and its id kept for the next update of the row.
		/// </summary>
		public override TimeZoneInfo StartTimeZone
		{
			get
			{
				if (startTimeZone == null)
					startTimeZone = TimeZoneRegistry.Instance.RetrieveTimeZone(startTzId);
				return startTimeZone;
			}
			set
			{
				startTimeZone = TimeZoneRegistry.Instance.StoreTimeZone(value);
				startTzId = startTimeZone.TimeZoneId;
			}
		}

		public override TimeZoneInfo EndTimeZone
		{
			get
			{
				if (endTimeZone == null)
					endTimeZone = TimeZoneRegistry.Instance.RetrieveTimeZone(endTzId);
				return endTimeZone;
			}
			set
			{
				endTimeZone = TimeZoneRegistry.Instance.StoreTimeZone(value);
				endTzId = endTimeZone.TimeZoneId;
			}
		}

		public override TimeZoneInfo RecurrenceIdTimeZone
		{
			get
			{
				if (recurrenceIdTimeZone == null)
					recurrenceIdTimeZone = TimeZoneRegistry.Instance.RetrieveTimeZone(recurrenceIdTzId);
				return recurrenceIdTimeZone;
			}
			set
			{
				recurrenceIdTimeZone = TimeZoneRegistry.Instance.StoreTimeZone(value);
				recurrenceIdTzId = recurrenceIdTimeZone.TimeZoneId;
			}
		}
	}
}
