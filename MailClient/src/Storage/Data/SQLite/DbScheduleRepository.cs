/*
 * Stores schedule items in SQLite across three tables: one index-table row per item holds its
 * times, reminder, organizer, sync fields and flattened recurrence rule; attendees are rows of a
 * separate table keyed by parent id; and named blobs such as the composed calendar text sit in a
 * data table keyed by item id and property name. Store writes all three through prepared commands,
 * Load and LoadAttendees rebuild objects from rows, and Update and UpdateAttendee write only the
 * named columns. Recurrence and delegation lists are packed into comma-separated text by the Save
 * and Load array helpers, which must stay in step with each other. Relation events of the category
 * repository become modification events on the affected schedule items, and removals also clear
 * property data, attendees, attachments and category relations. The attendee and property methods
 * lock the shared database connection around their commands.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using MailClient.Collections;
using MailClient.Db;
using MailClient.iCalendar;
using MailClient.Lib;
using MailClient.Schedule;
using MailClient.Schedule.Attendee;
using MailClient.Schedule.Recurrence;
using MailClient.Storage.Application.TimeZone;
using MailClient.Storage.Query;
using MailClient.Storage.Query.Db;
using MailClient.TimeZone;
using MailClient.Categories;
using TimeZoneInfo = MailClient.TimeZone.TimeZoneInfo;

namespace MailClient.Storage.Data.SQLite
{
	abstract class DbScheduleRepository : DbRepository<IScheduleRepositoryItem>, IScheduleRepository
	{

		/// <summary>
		/// Attachment store, used only when items are removed, to delete their attachments under
		/// attachmentItemType.
		/// </summary>
		IAttachmentRepository attachmentRepository;
		/// <summary>
		/// Shared category store; its relation events are subscribed in the constructor and
		/// detached in Dispose, and it also stores and removes the items' category relations.
		/// </summary>
		ICategoryRepository categoryRepository;
		/// <summary>
		/// Copied from categoryRepositoryParentType once in the constructor and returned by
		/// CategoryParentType; it decides which category relations and categorizable items belong
		/// to this repository.
		/// </summary>
		CategoryParentTypes categoryParentType;
		AttachmentsItemType attachmentItemType;

		/// <summary>
		/// Prepared commands reused for every call; each use clears Parameters before adding new
		/// ones, so values from an earlier call are not left on the command.
		/// </summary>
		readonly IDbCommand addCommand;
		readonly IDbCommand addDataCommand;
		readonly IDbCommand loadDataCommand;
		readonly IDbCommand updateDataCommand;
		readonly IDbCommand addAttendeeCommand;
		readonly IDbCommand loadAttendeeCommand;

		/// <summary>
		/// Column positions in the index table, looked up by name once in the constructor and used
		/// by Load for typed reads.
		/// </summary>
		readonly int ordinalId;
		readonly int ordinalFlags;
		readonly int ordinalType;
		readonly int ordinalCreated;
		readonly int ordinalStart;
		readonly int ordinalStartUtc;
		readonly int ordinalStartTzId;
		readonly int ordinalEnd;
		readonly int ordinalEndUtc;
		readonly int ordinalEndTzId;
		readonly int ordinalCompleted;
		readonly int ordinalSummary;
		readonly int ordinalDescription;
		readonly int ordinalLocation;
		readonly int ordinalCategory;
		readonly int ordinalScheduleClass;
		readonly int ordinalTransparency;
		readonly int ordinalReminderAdvance;
		readonly int ordinalNextReminder;
		readonly int ordinalPercentComplete;
		readonly int ordinalStatus;
		readonly int ordinalAccount;
		readonly int ordinalFolder;
		readonly int ordinalParent;
		readonly int ordinalRecurrenceStart;
		readonly int ordinalRecurrenceDuration;
		readonly int ordinalFrequency;
		readonly int ordinalUntil;
		readonly int ordinalCount;
		readonly int ordinalInterval;
		readonly int ordinalBySecond;
		readonly int ordinalByMinute;
		readonly int ordinalByHour;
		readonly int ordinalByDay;
		readonly int ordinalByMonthDay;
		readonly int ordinalByYearDay;
		readonly int ordinalByWeekNo;
		readonly int ordinalByMonth;
		readonly int ordinalBySetPos;
		readonly int ordinalWeekStart;
		readonly int ordinalRecurrenceId;
		readonly int ordinalRecurrenceIdUtc;
		readonly int ordinalRecurrenceIdTzId;
		readonly int ordinalExceptionRecurrenceIds;
		readonly int ordinalOverriddenRecurrenceIds;
		readonly int ordinalUniqueId;
		readonly int ordinalVersionId;
		readonly int ordinalSyncFlags;
		readonly int ordinalSyncFolder;
		readonly int ordinalNextRemindedOccurrence;
		readonly int ordinalComponentUid;
		readonly int ordinalComponentSequence;
		readonly int ordinalComponentDtStamp;
		readonly int ordinalOrganizerDisplayName;
		readonly int ordinalOrganizerAddress;

		/// <summary>
		/// Names qualified as database name, dot, table name; they are spliced straight into SQL
		/// text.
		/// </summary>
		string dataTable;
		string attendeesTable;
		/// <summary>
		/// Registry that Store asks for a stored copy of each time zone; the TimeZoneId of that
		/// copy is written into the startTzId, endTzId and recurrenceIdTzId columns.
		/// </summary>
		TimeZoneRegistry timeZoneRegistry;
		CategoriesManager scheduleCategoriesManager;

		/// <summary>
		/// Supplied by the derived class; it is read from this base constructor before the derived
		/// constructor body has run, so the override must not depend on derived fields.
		/// </summary>
		protected abstract CategoryParentTypes categoryRepositoryParentType { get; }

		/// <summary>
		/// Opens the store of one kind of schedule items (events or tasks): the items with their
		/// recurrence rules in the index database, their attendees beside them, and their other
		/// properties (the calendar text) in the data database. Folders and categories are attached
		/// for reading, for queries and sorts on them.
		/// </summary>
		/// <param name="compactor">Compactor passed to the base repository</param>
		/// <param name="indexDb">name of the index database</param>
		/// <param name="dataDb">name of the data database</param>
		/// <param name="itemsTable">table of the items in the index database</param>
		/// <param name="contentsTable">table of the item properties in the data database</param>
		/// <param name="attendeesTable">table of the attendees in the index database</param>
		/// <param name="attachmentsItemType">the kind under which the attachments of the items are stored</param>
		protected DbScheduleRepository(Compactor compactor, string indexDb, string dataDb, string itemsTable, string contentsTable, string attendeesTable, AttachmentsItemType attachmentsItemType)
			: base(compactor, indexDb + "." + itemsTable, new string[] { indexDb, dataDb }, new string[] { "folders", "category_index" })
		{
			// Qualifying each table with its attached database name lets the single connection
			// reach tables in both the index and the data database.
			this.dataTable = dataDb + "." + contentsTable;
			this.attendeesTable = indexDb + "." + attendeesTable;
			this.attachmentItemType = attachmentsItemType;
			// Read once here and cached, so CategoryParentType does not call the virtual property
			// again.
			this.categoryParentType = categoryRepositoryParentType;

			addCommand = databaseConnection.CreateCommand();
			// The trailing SELECT last_insert_rowid() makes ExecuteScalar in Store return the id
			// SQLite gave the new row. Every parameter named here is given a value by Store in
			// both its recurrence and no-recurrence branches, so the list and Store must change
			// together.
			addCommand.CommandText = @"INSERT INTO " + indexTable + @" (""folder"", ""flags"", ""parent"", ""type"", ""created"", ""start"", ""startUtc"", ""startTzId"", ""end"", ""endUtc"", ""endTzId"", ""completed"", ""summary"", ""description"", ""location"", ""category"", ""scheduleClass"", ""transparency"", ""reminderAdvance"", ""nextReminder"", ""percentComplete"", ""status"", ""componentUid"", ""componentSequence"", ""componentDtStamp"", ""organizerDisplayName"", ""organizerAddress"", ""account"", ""recurrenceStart"", ""recurrenceDuration"", ""frequency"", ""until"", ""count"", ""interval"", ""bySecond"", ""byMinute"", ""byHour"", ""byDay"", ""byMonthDay"", ""byYearDay"", ""byWeekNo"", ""byMonth"", ""bySetpos"", ""weekStart"", ""exceptionRecurrenceIds"", ""overriddenRecurrenceIds"", ""nextRemindedOccurrence"", ""recurrenceId"", ""recurrenceIdUtc"", ""recurrenceIdTzId"", ""uniqueId"", ""versionId"", ""syncFlags"", ""syncFolder"")
	VALUES (@folder, @flags, @parent, @type, @created, @start, @startUtc, @startTzId, @end, @endUtc, @endTzId, @completed, @summary, @description, @location, @category, @scheduleClass, @transparency, @reminderAdvance, @nextReminder, @percentComplete, @status, @componentUid, @componentSequence, @componentDtStamp, @organizerDisplayName, @organizerAddress, @account, @recurrenceStart, @recurrenceDuration, @frequency, @until, @count, @interval, @bySecond, @byMinute, @byHour, @byDay, @byMonthDay, @byYearDay, @byWeekNo, @byMonth, @bySetpos, @weekStart, @exceptionRecurrenceIds, @overriddenRecurrenceIds, @nextRemindedOccurrence, @recurrenceId, @recurrenceIdUtc, @recurrenceIdTzId, @uniqueId, @versionId, @syncFlags, @syncFolder);SELECT last_insert_rowid()";
			addCommand.Prepare();

			addDataCommand = databaseConnection.CreateCommand();
			// Property rows are identified by the pair of item id and property name, so one item
			// can hold several named blobs, such as the calendar text written by Store.
			addDataCommand.CommandText = @"INSERT INTO " + dataTable + @" (""id"", ""propertyName"", ""properties"") VALUES (@id, @propertyName, @properties)";
			addDataCommand.Prepare();

			loadDataCommand = databaseConnection.CreateCommand();
			// LoadProperty runs this with ExecuteScalar, which yields null when no row matches the
			// id and name.
			loadDataCommand.CommandText = @"SELECT ""properties"" FROM " + dataTable + @" WHERE ""id""=@id AND ""propertyName""=@propertyName";
			loadDataCommand.Prepare();

			updateDataCommand = databaseConnection.CreateCommand();
			// StoreProperty tries this update first and falls back to addDataCommand when no row
			// was touched, which gives insert-or-replace per id and name.
			updateDataCommand.CommandText = @"UPDATE " + dataTable + @" SET ""properties""=@properties WHERE ""id""=@id AND ""propertyName""=@propertyName";
			updateDataCommand.Prepare();

			addAttendeeCommand = databaseConnection.CreateCommand();
			// Uses the same last_insert_rowid() pattern as addCommand; StoreAttendee builds the
			// DbAttendee from the returned id.
			addAttendeeCommand.CommandText = @"INSERT INTO " + this.attendeesTable + @" (""parentId"", ""flags"", ""contactId"", ""displayName"", ""attendeeAddress"", ""type"", ""role"", ""partStatus"", ""delegatedTo"", ""delegatedFrom"", ""sentBy"", ""lastSequence"", ""lastDtStamp"")
	VALUES (@parentId, @flags, @contactId, @displayName, @attendeeAddress, @type, @role, @partStatus, @delegatedTo, @delegatedFrom, @sentBy, @lastSequence, @lastDtStamp);SELECT last_insert_rowid()";
			addAttendeeCommand.Prepare();

			loadAttendeeCommand = databaseConnection.CreateCommand();
			// Sorted so LoadAttendees returns a parent's attendees in a stable order, ascending by
			// row id.
			loadAttendeeCommand.CommandText = @"SELECT * FROM " + this.attendeesTable + @" WHERE ""parentId""=@parentId ORDER BY ""id""";
			loadAttendeeCommand.Prepare();

			// Column ordinals are read once from the table, so Load does not depend on the column
			// order.
			using (IDbCommand command = databaseConnection.CreateCommand())
			{
				// The reader is opened only for the result column names and no row is fetched;
				// GetOrdinal throws if the table lacks any listed column.
				command.CommandText = "SELECT * FROM " + indexTable;
				using (IDataReader reader = command.ExecuteReader())
				{
					ordinalId = reader.GetOrdinal("id");
					ordinalFolder = reader.GetOrdinal("folder");
					ordinalFlags = reader.GetOrdinal("flags");
					ordinalParent = reader.GetOrdinal("parent");
					ordinalType = reader.GetOrdinal("type");
					ordinalCreated = reader.GetOrdinal("created");
					ordinalStart = reader.GetOrdinal("start");
					ordinalStartUtc = reader.GetOrdinal("startUtc");
					ordinalStartTzId = reader.GetOrdinal("startTzId");
					ordinalEnd = reader.GetOrdinal("end");
					ordinalEndUtc = reader.GetOrdinal("endUtc");
					ordinalEndTzId = reader.GetOrdinal("endTzId");
					ordinalCompleted = reader.GetOrdinal("completed");
					ordinalSummary = reader.GetOrdinal("summary");
					ordinalDescription = reader.GetOrdinal("description");
					ordinalLocation = reader.GetOrdinal("location");
					ordinalCategory = reader.GetOrdinal("category");
					ordinalScheduleClass = reader.GetOrdinal("scheduleClass");
					ordinalTransparency = reader.GetOrdinal("transparency");
					ordinalReminderAdvance = reader.GetOrdinal("reminderAdvance");
					ordinalNextReminder = reader.GetOrdinal("nextReminder");
					ordinalPercentComplete = reader.GetOrdinal("percentComplete");
					ordinalStatus = reader.GetOrdinal("status");
					ordinalComponentUid = reader.GetOrdinal("componentUid");
					ordinalComponentSequence = reader.GetOrdinal("componentSequence");
					ordinalComponentDtStamp = reader.GetOrdinal("componentDtStamp");
					ordinalOrganizerDisplayName = reader.GetOrdinal("organizerDisplayName");
					ordinalOrganizerAddress = reader.GetOrdinal("organizerAddress");
					ordinalAccount = reader.GetOrdinal("account");
					ordinalRecurrenceStart = reader.GetOrdinal("recurrenceStart");
					ordinalRecurrenceDuration = reader.GetOrdinal("recurrenceDuration");
					ordinalFrequency = reader.GetOrdinal("frequency");
					ordinalUntil = reader.GetOrdinal("until");
					ordinalCount = reader.GetOrdinal("count");
					ordinalInterval = reader.GetOrdinal("interval");
					ordinalBySecond = reader.GetOrdinal("bySecond");
					ordinalByMinute = reader.GetOrdinal("byMinute");
					ordinalByHour = reader.GetOrdinal("byHour");
					ordinalByDay = reader.GetOrdinal("byDay");
					ordinalByMonthDay = reader.GetOrdinal("byMonthDay");
					ordinalByYearDay = reader.GetOrdinal("byYearDay");
					ordinalByWeekNo = reader.GetOrdinal("byWeekNo");
					ordinalByMonth = reader.GetOrdinal("byMonth");
					ordinalBySetPos = reader.GetOrdinal("bySetpos");
					ordinalWeekStart = reader.GetOrdinal("weekStart");
					ordinalExceptionRecurrenceIds = reader.GetOrdinal("exceptionRecurrenceIds");
					ordinalOverriddenRecurrenceIds = reader.GetOrdinal("overriddenRecurrenceIds");
					ordinalNextRemindedOccurrence = reader.GetOrdinal("nextRemindedOccurrence");
					ordinalRecurrenceId = reader.GetOrdinal("recurrenceId");
					ordinalRecurrenceIdUtc = reader.GetOrdinal("recurrenceIdUtc");
					ordinalRecurrenceIdTzId = reader.GetOrdinal("recurrenceIdTzId");
					ordinalUniqueId = reader.GetOrdinal("uniqueId");
					ordinalVersionId = reader.GetOrdinal("versionId");
					ordinalSyncFlags = reader.GetOrdinal("syncFlags");
					ordinalSyncFolder = reader.GetOrdinal("syncFolder");
				}
			}

			// The time zone registry and the attachment repository come from shared instances
			// rather than from constructor arguments.
			timeZoneRegistry = TimeZoneRegistry.Instance;
			attachmentRepository = RepositoryFactory.AttachmentRepository;

			// Category changes of the items are passed on as changes of the items; Dispose
			// detaches these handlers.
			categoryRepository = RepositoryFactory.CategoryRepository;
			categoryRepository.AddingRelations += new EventHandler<ItemEventArgs<ICategorizableRepositoryItem>>(categoryRepository_AddingRelations);
			categoryRepository.AddedRelations += new EventHandler<ItemEventArgs<ICategorizableRepositoryItem>>(categoryRepository_AddedRelations);
			categoryRepository.ModifyingRelations += new EventHandler<ItemPropertyChangedEventArgs<CategoryRelation>>(categoryRepository_ModifyingRelations);
			categoryRepository.ModifiedRelations += new EventHandler<ItemPropertyChangedEventArgs<CategoryRelation>>(categoryRepository_ModifiedRelations);
			categoryRepository.RemovingRelations += new EventHandler<ItemEventArgs<CategoryRelation>>(categoryRepository_RemovingRelations);
			categoryRepository.RemovedRelations += new EventHandler<ItemEventArgs<CategoryRelation>>(categoryRepository_RemovedRelations);
		}

		/// <summary>
		/// The new delegates remove the handlers added in the constructor because delegate equality
		/// compares target and method. Without this the category repository would keep this
		/// repository reachable and keep calling it after disposal. The prepared commands are
		/// disposed before the base class releases the rest.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			categoryRepository.AddingRelations -= new EventHandler<ItemEventArgs<ICategorizableRepositoryItem>>(categoryRepository_AddingRelations);
			categoryRepository.AddedRelations -= new EventHandler<ItemEventArgs<ICategorizableRepositoryItem>>(categoryRepository_AddedRelations);
			categoryRepository.ModifyingRelations -= new EventHandler<ItemPropertyChangedEventArgs<CategoryRelation>>(categoryRepository_ModifyingRelations);
			categoryRepository.ModifiedRelations -= new EventHandler<ItemPropertyChangedEventArgs<CategoryRelation>>(categoryRepository_ModifiedRelations);
			categoryRepository.RemovingRelations -= new EventHandler<ItemEventArgs<CategoryRelation>>(categoryRepository_RemovingRelations);
			categoryRepository.RemovedRelations -= new EventHandler<ItemEventArgs<CategoryRelation>>(categoryRepository_RemovedRelations);

			addCommand.Dispose();
			addDataCommand.Dispose();
			loadDataCommand.Dispose();
			updateDataCommand.Dispose();
			addAttendeeCommand.Dispose();
			loadAttendeeCommand.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Adds attendees to an existing item in one transaction, raising OnModifyingItems before
		/// and OnModifiedItems after, both with no property names. On any exception the rows are
		/// rolled back and the exception is rethrown, so OnModifiedItems is not raised and
		/// targetList is left untouched. parentItem must be a DbScheduleRepositoryItem, because
		/// StoreAttendee reads its Oid.
		/// </summary>
		public IEnumerable<Attendee> AddAttendee(IScheduleRepositoryItem parentItem, IEnumerable<Attendee> items, List<Attendee> targetList)
		{
			lock (databaseConnection)
			{
				// Raised before the transaction starts, so listeners get it even when the insert
				// later fails.
				OnModifyingItems(this, new ItemPropertyChangedEventArgs<IScheduleRepositoryItem>(parentItem, new string[] { }));
				using (IDbTransaction transaction = databaseConnection.BeginTransaction())
				{
					List<Attendee> addedAtendees = new List<Attendee>();
					try
					{
						// StoreAttendee takes the connection lock again; Monitor locks are
						// reentrant, so the nested lock on the same thread does not block.
						foreach (var a in items)
							addedAtendees.Add(StoreAttendee(parentItem as DbScheduleRepositoryItem, a));

						// targetList is filled only after Commit succeeds, so it never holds
						// attendees whose rows were rolled back.
						transaction.Commit();
						if (targetList != null)
							targetList.AddRange(addedAtendees);
					}
					catch (System.Exception)
					{
						transaction.Rollback();
						throw;
					}
					OnModifiedItems(this, new ItemPropertyChangedEventArgs<IScheduleRepositoryItem>(parentItem, new string[] { }));
					return addedAtendees;
				}
			}
		}

		/// <summary>
		/// Rebuilds one item from the current reader row through the cached ordinals. NULL columns
		/// map to defaults: MinValue for dates, MaxValue for until, int.MaxValue for count, 1 for
		/// interval, Monday for weekStart, empty arrays for the lists and 0 for time zone ids.
		/// folder, syncFlags and syncFolder are read without a NULL check and must hold integers.
		/// </summary>
		protected override IScheduleRepositoryItem Load(IDataReader reader)
		{
			MailClient.Schedule.Recurrence.RecurringItemType type = (RecurringItemType)reader.GetInt64(ordinalType);
			ulong oid = (ulong)reader.GetInt64(ordinalId);
			ulong parent = (ulong)reader.GetInt64(ordinalParent);
			var store = this;
			var cstore = categoryRepository;
			var cparentType = categoryRepositoryParentType;
			var flags = (ScheduleObjectFlags)reader.GetInt64(ordinalFlags);
			RecurringItemType itemType = type;

			IScheduleRepositoryItem item;

			RepositoryRecurrenceRule recurrence = null;
			// Rows of type Overriden are built with a null recurrence, and their recurrence
			// columns are not read. Any other type gets a rule even when all its recurrence
			// columns are NULL, and then the frequency is NoRecurrence.
			if (type != RecurringItemType.Overriden)
			{
				DateTime recurrenceStart = reader.IsDBNull(ordinalRecurrenceStart) ? DateTime.MinValue : reader.GetDateTime(ordinalRecurrenceStart);
				// Durations are stored as tick counts; 36000000000 ticks reads back as one hour.
				TimeSpan recurrenceDuration = reader.IsDBNull(ordinalRecurrenceDuration) ? TimeSpan.Zero : new TimeSpan(reader.GetInt64(ordinalRecurrenceDuration));
				RecurrenceFrequency frequency = reader.IsDBNull(ordinalFrequency) ? RecurrenceFrequency.NoRecurrence : (RecurrenceFrequency)reader.GetInt64(ordinalFrequency);
				DateTime until = reader.IsDBNull(ordinalUntil) ? DateTime.MaxValue : reader.GetDateTime(ordinalUntil);
				// A NULL count becomes int.MaxValue and a NULL until becomes DateTime.MaxValue,
				// the largest values of their types.
				int count = reader.IsDBNull(ordinalCount) ? int.MaxValue : (int)reader.GetInt64(ordinalCount);
				int interval = reader.IsDBNull(ordinalInterval) ? 1 : (int)reader.GetInt64(ordinalInterval);
				// The lists are comma-separated text written by SaveIntArray and
				// SaveWeekDayNumArray. Store writes an empty string for an empty list, and that
				// parses back to an empty array just as NULL does.
				int[] bySecond = reader.IsDBNull(ordinalBySecond) ? new int[] { } : LoadIntArray(reader.GetString(ordinalBySecond));
				int[] byMinute = reader.IsDBNull(ordinalByMinute) ? new int[] { } : LoadIntArray(reader.GetString(ordinalByMinute));
				int[] byHour = reader.IsDBNull(ordinalByHour) ? new int[] { } : LoadIntArray(reader.GetString(ordinalByHour));
				WeekDayNum[] byDay = reader.IsDBNull(ordinalByDay) ? new WeekDayNum[] { } : LoadWeekDayNumArray(reader.GetString(ordinalByDay));
				int[] byMonthDay = reader.IsDBNull(ordinalByMonthDay) ? new int[] { } : LoadIntArray(reader.GetString(ordinalByMonthDay));
				int[] byYearDay = reader.IsDBNull(ordinalByYearDay) ? new int[] { } : LoadIntArray(reader.GetString(ordinalByYearDay));
				int[] byWeekNo = reader.IsDBNull(ordinalByWeekNo) ? new int[] { } : LoadIntArray(reader.GetString(ordinalByWeekNo));
				int[] byMonth = reader.IsDBNull(ordinalByMonth) ? new int[] { } : LoadIntArray(reader.GetString(ordinalByMonth));
				int[] bySetpos = reader.IsDBNull(ordinalBySetPos) ? new int[] { } : LoadIntArray(reader.GetString(ordinalBySetPos));
				DayOfWeek weekStart = reader.IsDBNull(ordinalWeekStart) ? DayOfWeek.Monday : (DayOfWeek)reader.GetInt64(ordinalWeekStart);
				// Exception and overridden recurrence ids are stored as DateTime.ToBinary values,
				// so the DateTimeKind of each entry survives the round trip.
				DateTime[] exceptionRecurrenceIds = reader.IsDBNull(ordinalExceptionRecurrenceIds) ? new DateTime[] { } : LoadDateTimeArray(reader.GetString(ordinalExceptionRecurrenceIds));
				DateTime[] overriddenRecurrenceIds = reader.IsDBNull(ordinalOverriddenRecurrenceIds) ? new DateTime[] { } : LoadDateTimeArray(reader.GetString(ordinalOverriddenRecurrenceIds));
				DateTime nextRemindedOccurrence = reader.IsDBNull(ordinalNextRemindedOccurrence) ? DateTime.MinValue : reader.GetDateTime(ordinalNextRemindedOccurrence);

				recurrence = new RepositoryRecurrenceRule(recurrenceStart, recurrenceDuration, frequency, until, count, interval, bySecond, byMinute, byHour, byDay, byMonthDay,
					byYearDay, byWeekNo, byMonth, bySetpos, weekStart, exceptionRecurrenceIds, overriddenRecurrenceIds, nextRemindedOccurrence);
			}

			DateTime created = reader.IsDBNull(ordinalCreated) ? DateTime.MinValue : reader.GetDateTime(ordinalCreated);
			DateTime start = reader.IsDBNull(ordinalStart) ? DateTime.MinValue : reader.GetDateTime(ordinalStart);
			// The UTC columns are marked DateTimeKind.Utc after reading, so later conversions
			// treat them as UTC whatever kind the reader returns; the plain start and end keep the
			// kind they are read with.
			DateTime startUtc = reader.IsDBNull(ordinalStartUtc) ? DateTime.MinValue : DateTime.SpecifyKind(reader.GetDateTime(ordinalStartUtc), DateTimeKind.Utc);
			// Left at MinValue here and computed after the item is constructed, from its time
			// zone.
			DateTime startLocal = DateTime.MinValue;
			long startTzId = reader.IsDBNull(ordinalStartTzId) ? 0 : reader.GetInt64(ordinalStartTzId);
			DateTime end = reader.IsDBNull(ordinalEnd) ? DateTime.MinValue : reader.GetDateTime(ordinalEnd);
			DateTime endUtc = reader.IsDBNull(ordinalEndUtc) ? DateTime.MinValue : DateTime.SpecifyKind(reader.GetDateTime(ordinalEndUtc), DateTimeKind.Utc);
			DateTime endLocal = DateTime.MinValue;
			long endTzId = reader.IsDBNull(ordinalEndTzId) ? 0 : reader.GetInt64(ordinalEndTzId);
			DateTime completed = reader.IsDBNull(ordinalCompleted) ? DateTime.MinValue : reader.GetDateTime(ordinalCompleted);
			string summary = reader.IsDBNull(ordinalSummary) ? null : reader.GetString(ordinalSummary);
			string description = reader.IsDBNull(ordinalDescription) ? null : reader.GetString(ordinalDescription);
			string location = reader.IsDBNull(ordinalLocation) ? null : reader.GetString(ordinalLocation);
            string organizerDisplayName = reader.IsDBNull(ordinalOrganizerDisplayName) ? null : reader.GetString(ordinalOrganizerDisplayName);
            string organizerAddress = reader.IsDBNull(ordinalOrganizerAddress) ? null : reader.GetString(ordinalOrganizerAddress);

			ScheduleClass scheduleClass = reader.IsDBNull(ordinalScheduleClass) ? null : ScheduleClass.FromString(reader.GetString(ordinalScheduleClass));
			// A NULL transparency becomes the enum's zero value.
			ScheduleTransparency transparency = reader.IsDBNull(ordinalTransparency) ? 0 : (ScheduleTransparency)reader.GetInt64(ordinalTransparency);
			TimeSpan reminderAdvance = reader.IsDBNull(ordinalReminderAdvance) ? TimeSpan.Zero : new TimeSpan(reader.GetInt64(ordinalReminderAdvance));
			DateTime nextReminder = reader.IsDBNull(ordinalNextReminder) ? DateTime.MinValue : DateTime.SpecifyKind(reader.GetDateTime(ordinalNextReminder), DateTimeKind.Utc);
			// In the default unchecked context the cast to byte keeps only the low eight bits, so
			// a stored 300 would read as 44.
			byte percentComplete = reader.IsDBNull(ordinalPercentComplete) ? (byte)0 : (byte)reader.GetInt64(ordinalPercentComplete);
			int status = reader.IsDBNull(ordinalStatus) ? 0 : (int)reader.GetInt64(ordinalStatus);

			string componentUid = reader.IsDBNull(ordinalComponentUid) ? null : reader.GetString(ordinalComponentUid);
			int componentSequence = reader.IsDBNull(ordinalComponentSequence) ? 0 : (int)reader.GetInt64(ordinalComponentSequence);
			DateTime componentDtStamp = reader.IsDBNull(ordinalComponentDtStamp) ? DateTime.MinValue : DateTime.SpecifyKind(reader.GetDateTime(ordinalComponentDtStamp), DateTimeKind.Utc);

			DateTime recurrenceId = reader.IsDBNull(ordinalRecurrenceId) ? DateTime.MinValue : reader.GetDateTime(ordinalRecurrenceId);
			DateTime recurrenceIdUtc = reader.IsDBNull(ordinalRecurrenceIdUtc) ? DateTime.MinValue : DateTime.SpecifyKind(reader.GetDateTime(ordinalRecurrenceIdUtc), DateTimeKind.Utc);
			long recurrenceIdTzId = reader.IsDBNull(ordinalRecurrenceIdTzId) ? 0 : reader.GetInt64(ordinalRecurrenceIdTzId);

			// uniqueId and versionId are read with GetValue, so they keep whatever value type the
			// provider returns for the stored column instead of being forced to one type; NULL
			// becomes null.
			item = new DbScheduleRepositoryItem(oid, parent, store, cstore, cparentType, flags, itemType, recurrence, created, start, startUtc, startLocal, startTzId, null,
				end, endUtc, endLocal, endTzId, null, completed, summary, description, location, null, organizerDisplayName, organizerAddress, scheduleClass, null, transparency, reminderAdvance, nextReminder,
				percentComplete, status, componentUid, componentSequence, componentDtStamp, null,
				recurrenceId, recurrenceIdUtc, recurrenceIdTzId, null,
				reader.IsDBNull(ordinalAccount) ? null : reader.GetString(ordinalAccount),
				(ulong)reader.GetInt64(ordinalFolder),
				reader.IsDBNull(ordinalUniqueId) ? null : reader.GetValue(ordinalUniqueId),
				reader.IsDBNull(ordinalVersionId) ? null : reader.GetValue(ordinalVersionId),
				(ulong)reader.GetInt64(ordinalSyncFlags),
				(ulong)reader.GetInt64(ordinalSyncFolder)
			);

			// Done after construction because it needs the item's StartTimeZone and EndTimeZone;
			// each converts the stored start or end into the local time zone.
			item.StartLocal = item.StartTimeZone.ConvertTimeToLocalTimeZone(item.Start);
			item.EndLocal = item.EndTimeZone.ConvertTimeToLocalTimeZone(item.End);

			return item;
		}

		/// <summary>
		/// Returns the named blob of an item, or null when the item has no row for that name or
		/// when the stored value is not a byte array.
		/// </summary>
		public byte[] LoadProperty(ulong itemId, string propertyName)
		{
			lock (databaseConnection)
			{
				loadDataCommand.Parameters.Clear();
				Db.Database.AddParameter(loadDataCommand, "@id", itemId);
				Db.Database.AddParameter(loadDataCommand, "@propertyName", propertyName);

				return loadDataCommand.ExecuteScalar() as byte[];
			}
		}

		/// <summary>
		/// Reads all attendee rows of parentItem into new DbAttendee objects linked to the parent.
		/// id, flags and contactId must be non-NULL integers, and delegatedTo and delegatedFrom
		/// must be non-NULL strings because LoadStringArray reads their length; StoreAttendee
		/// writes an empty string for empty lists. NULL lastSequence and lastDtStamp become 0 and
		/// DateTime.MinValue, and the as casts turn NULL text into null.
		/// </summary>
		public List<Attendee> LoadAttendees(IScheduleRepositoryItem parentItem)
		{
			List<Attendee> result = new List<Attendee>();
			lock (databaseConnection)
			{
				loadAttendeeCommand.Parameters.Clear();
				Db.Database.AddParameter(loadAttendeeCommand, "@parentId", parentItem.Oid);
				using (IDataReader reader = loadAttendeeCommand.ExecuteReader())
					while (reader.Read())
					{
						// The indexer returns object, so integers are unboxed to long first and
						// then converted; casting a boxed long directly to ulong would throw
						// InvalidCastException.
						result.Add(new DbAttendee((ulong)(long)reader["id"],
												  parentItem as DbScheduleRepositoryItem,
												  (AttendeeObjectFlags)(long)reader["flags"],
												  (ulong)(long)reader["contactId"],
												  reader["displayName"] as string,
												  reader["attendeeAddress"] as string,
												  AttendeeType.FromString(reader["type"] as string),
												  AttendeeRole.FromString(reader["role"] as string),
												  AttendeePartStatus.FromString(reader["partStatus"] as string),
												  LoadStringArray(reader["delegatedTo"] as string),
												  LoadStringArray(reader["delegatedFrom"] as string),
												  reader["sentBy"] as string,
												  reader["lastSequence"] is DBNull ? 0 : (int)(long)reader["lastSequence"],
												  reader["lastDtStamp"] is DBNull ? DateTime.MinValue : (DateTime)reader["lastDtStamp"]));
					}
			}
			return result;
		}

		/// <summary>
		/// Inserts one item into the index table and returns a new DbScheduleRepositoryItem that
		/// carries the new id and the registry's stored time zones. The calendar blob, the
		/// attendees and the category relations are written after the insert because each needs the
		/// new id. This method takes no lock or transaction itself.
		/// </summary>
		protected override IScheduleRepositoryItem Store(IScheduleRepositoryItem evnt)
		{
			// Time zones are registered first, so the ids written to startTzId, endTzId and
			// recurrenceIdTzId refer to time zones the registry has stored.
			TimeZoneInfo storedStartTimeZone = timeZoneRegistry.StoreTimeZone(evnt.StartTimeZone);
			TimeZoneInfo storedEndTimeZone = timeZoneRegistry.StoreTimeZone(evnt.EndTimeZone);
			TimeZoneInfo storedRecurrenceIdTimeZone = timeZoneRegistry.StoreTimeZone(evnt.RecurrenceIdTimeZone);

			addCommand.Parameters.Clear();
			Db.Database.AddParameter(addCommand, "@folder", evnt.FolderId);
			Db.Database.AddParameter(addCommand, "@flags", (long)evnt.Flags);
			Db.Database.AddParameter(addCommand, "@parent", evnt.ParentItem);
			Db.Database.AddParameter(addCommand, "@type", (long)evnt.Type);
			Db.Database.AddParameter(addCommand, "@created", evnt.Created);
			Db.Database.AddParameter(addCommand, "@start", evnt.Start);
			Db.Database.AddParameter(addCommand, "@startUtc", evnt.StartUtc);
			Db.Database.AddParameter(addCommand, "@startTzId", storedStartTimeZone.TimeZoneId);
			Db.Database.AddParameter(addCommand, "@end", evnt.End);
			Db.Database.AddParameter(addCommand, "@endUtc", evnt.EndUtc);
			Db.Database.AddParameter(addCommand, "@endTzId", storedEndTimeZone.TimeZoneId);
			Db.Database.AddParameter(addCommand, "@completed", evnt.Completed);
			Db.Database.AddParameter(addCommand, "@summary", evnt.Summary);
			Db.Database.AddParameter(addCommand, "@description", evnt.Description);
			Db.Database.AddParameter(addCommand, "@location", evnt.Location);
			// The category column is always written as NULL; the item's categories are stored as
			// relations in the category repository.
			Db.Database.AddParameter(addCommand, "@category", null);
			Db.Database.AddParameter(addCommand, "@scheduleClass", evnt.Class == null ? null : evnt.Class.ToString());
			Db.Database.AddParameter(addCommand, "@transparency", (long)evnt.Transparency);
			// TimeSpans are stored as ticks, which matches how Load rebuilds them with new
			// TimeSpan(ticks).
			Db.Database.AddParameter(addCommand, "@reminderAdvance", evnt.ReminderAdvance.Ticks);
			Db.Database.AddParameter(addCommand, "@nextReminder", evnt.NextReminder);
			Db.Database.AddParameter(addCommand, "@percentComplete", evnt.PercentComplete);
			Db.Database.AddParameter(addCommand, "@status", (long)evnt.Status);
			Db.Database.AddParameter(addCommand, "@componentUid", evnt.ComponentUid);
			Db.Database.AddParameter(addCommand, "@componentSequence", (long)evnt.ComponentSequence);
			Db.Database.AddParameter(addCommand, "@componentDtStamp", evnt.ComponentDtStamp);
			Db.Database.AddParameter(addCommand, "@organizerDisplayName", evnt.OrganizerDisplayName);
			Db.Database.AddParameter(addCommand, "@organizerAddress", evnt.OrganizerAddress);

			Db.Database.AddParameter(addCommand, "@account", evnt.AccountId);
			// Without a rule, every recurrence column is bound to NULL so the INSERT still gets a
			// value for each parameter; Load then reads the defaults back.
			if (evnt.Recurrence != null)
			{
				Db.Database.AddParameter(addCommand, "@recurrenceStart", evnt.Recurrence.RecurrenceStart);
				Db.Database.AddParameter(addCommand, "@recurrenceDuration", evnt.Recurrence.RecurrenceDuration.Ticks);
				Db.Database.AddParameter(addCommand, "@frequency", (long)evnt.Recurrence.Frequency);
				Db.Database.AddParameter(addCommand, "@until", evnt.Recurrence.Until);
				Db.Database.AddParameter(addCommand, "@count", evnt.Recurrence.Count);
				Db.Database.AddParameter(addCommand, "@interval", evnt.Recurrence.Interval);
				// Lists are flattened to comma-separated text; a ByMonthDay of 1 and 15 becomes
				// 1,15, and the matching Load helpers reverse this.
				Db.Database.AddParameter(addCommand, "@bySecond", SaveIntArray(evnt.Recurrence.BySecond));
				Db.Database.AddParameter(addCommand, "@byMinute", SaveIntArray(evnt.Recurrence.ByMinute));
				Db.Database.AddParameter(addCommand, "@byHour", SaveIntArray(evnt.Recurrence.ByHour));
				Db.Database.AddParameter(addCommand, "@byDay", SaveWeekDayNumArray(evnt.Recurrence.ByDay));
				Db.Database.AddParameter(addCommand, "@byMonthDay", SaveIntArray(evnt.Recurrence.ByMonthDay));
				Db.Database.AddParameter(addCommand, "@byYearDay", SaveIntArray(evnt.Recurrence.ByYearDay));
				Db.Database.AddParameter(addCommand, "@byWeekNo", SaveIntArray(evnt.Recurrence.ByWeekNo));
				Db.Database.AddParameter(addCommand, "@byMonth", SaveIntArray(evnt.Recurrence.ByMonth));
				Db.Database.AddParameter(addCommand, "@bySetpos", SaveIntArray(evnt.Recurrence.BySetpos));
				Db.Database.AddParameter(addCommand, "@weekStart", (long)evnt.Recurrence.WeekStart);
				Db.Database.AddParameter(addCommand, "@exceptionRecurrenceIds", SaveDateTimeArray(evnt.Recurrence.ExceptionRecurrenceIds));
				Db.Database.AddParameter(addCommand, "@overriddenRecurrenceIds", SaveDateTimeArray(evnt.Recurrence.OverriddenRecurrenceIds));
				Db.Database.AddParameter(addCommand, "@nextRemindedOccurrence", evnt.Recurrence.NextRemindedOccurrence);
			}
			else
			{
				Db.Database.AddParameter(addCommand, "@recurrenceStart", null);
				Db.Database.AddParameter(addCommand, "@recurrenceDuration", null);
				Db.Database.AddParameter(addCommand, "@frequency", null);
				Db.Database.AddParameter(addCommand, "@until", null);
				Db.Database.AddParameter(addCommand, "@count", null);
				Db.Database.AddParameter(addCommand, "@interval", null);
				Db.Database.AddParameter(addCommand, "@bySecond", null);
				Db.Database.AddParameter(addCommand, "@byMinute", null);
				Db.Database.AddParameter(addCommand, "@byHour", null);
				Db.Database.AddParameter(addCommand, "@byDay", null);
				Db.Database.AddParameter(addCommand, "@byMonthDay", null);
				Db.Database.AddParameter(addCommand, "@byYearDay", null);
				Db.Database.AddParameter(addCommand, "@byWeekNo", null);
				Db.Database.AddParameter(addCommand, "@byMonth", null);
				Db.Database.AddParameter(addCommand, "@bySetpos", null);
				Db.Database.AddParameter(addCommand, "@weekStart", null);
				Db.Database.AddParameter(addCommand, "@exceptionRecurrenceIds", null);
				Db.Database.AddParameter(addCommand, "@overriddenRecurrenceIds", null);
				Db.Database.AddParameter(addCommand, "@nextRemindedOccurrence", null);
			}

			// The recurrence id columns are written for every item, whatever its type or rule.
			Db.Database.AddParameter(addCommand, "@recurrenceId", evnt.RecurrenceId);
			Db.Database.AddParameter(addCommand, "@recurrenceIdUtc", evnt.RecurrenceIdUtc);
			Db.Database.AddParameter(addCommand, "@recurrenceIdTzId", storedRecurrenceIdTimeZone.TimeZoneId);

			// uniqueId and versionId are passed as objects, and Load reads them back with
			// GetValue.
			Db.Database.AddParameter(addCommand, "@uniqueId", evnt.UniqueId);
			Db.Database.AddParameter(addCommand, "@versionId", evnt.VersionId);
			Db.Database.AddParameter(addCommand, "@syncFlags", evnt.SynchronizationFlags);
			Db.Database.AddParameter(addCommand, "@syncFolder", evnt.OldFolderId);

			// ExecuteScalar returns the row id from last_insert_rowid() as a boxed long, which is
			// unboxed to long before the conversion to ulong.
			ulong oid = (ulong)(long)addCommand.ExecuteScalar();

			// The calendar is composed to text and stored as UTF-8 bytes under the property name
			// calendar; an item without a calendar writes no property row.
			if (evnt.Calendar != null)
				StoreProperty(oid, "calendar", Encoding.UTF8.GetBytes(evnt.Calendar.Compose()));

			DbScheduleRepositoryItem result = new DbScheduleRepositoryItem(oid, this, categoryRepository, categoryRepositoryParentType, evnt);

			// Each attendee row refers to result's new id; the stored attendee objects returned
			// here are not kept.
			foreach (Attendee a in evnt.Attendees)
				StoreAttendee(result, a);

			categoryRepository.StoreRelations(result, evnt.CategoryRelations);

			// The result gets the registry's stored time zone objects in place of the ones that
			// came with evnt.
			result.StartTimeZone = storedStartTimeZone;
			result.EndTimeZone = storedEndTimeZone;
			result.RecurrenceIdTimeZone = storedRecurrenceIdTimeZone;

			return result;
		}

		/// <summary>
		/// Writes or replaces one named blob of an item. The update runs first, and only when it
		/// changed no row is the property inserted, so repeated calls for the same id and name keep
		/// a single row. Storing calendar for item 12 twice updates the row created by the first
		/// call.
		/// </summary>
		public void StoreProperty(ulong itemId, string propertyName, byte[] propertyData)
		{
			lock (databaseConnection)
			{
				updateDataCommand.Parameters.Clear();
				Db.Database.AddParameter(updateDataCommand, "@id", itemId);
				Db.Database.AddParameter(updateDataCommand, "@propertyName", propertyName);
				Db.Database.AddParameter(updateDataCommand, "@properties", propertyData);

				if (updateDataCommand.ExecuteNonQuery() == 0)
				{
					addDataCommand.Parameters.Clear();
					Db.Database.AddParameter(addDataCommand, "@id", itemId);
					Db.Database.AddParameter(addDataCommand, "@propertyName", propertyName);
					Db.Database.AddParameter(addDataCommand, "@properties", propertyData);

					addDataCommand.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Inserts one attendee row for parentItem and returns a DbAttendee copy of attendee that
		/// carries the new row id. Type, role and part status are stored as their ToString text,
		/// which LoadAttendees parses with FromString.
		/// </summary>
		protected Attendee StoreAttendee(DbScheduleRepositoryItem parentItem, Attendee attendee)
		{
			Attendee storedAttendee;

			lock (databaseConnection)
			{
				addAttendeeCommand.Parameters.Clear();
				Db.Database.AddParameter(addAttendeeCommand, "@parentId", parentItem.Oid);
				Db.Database.AddParameter(addAttendeeCommand, "@flags", (long)attendee.Flags);
				Db.Database.AddParameter(addAttendeeCommand, "@contactId", attendee.ContactId);
				Db.Database.AddParameter(addAttendeeCommand, "@displayName", attendee.DisplayName);
				Db.Database.AddParameter(addAttendeeCommand, "@attendeeAddress", attendee.AttendeeAddress);
				Db.Database.AddParameter(addAttendeeCommand, "@type", attendee.Type.ToString());
				Db.Database.AddParameter(addAttendeeCommand, "@role", attendee.Role.ToString());
				Db.Database.AddParameter(addAttendeeCommand, "@partStatus", attendee.PartStatus.ToString());
				Db.Database.AddParameter(addAttendeeCommand, "@delegatedTo", SaveStringArray(attendee.DelegatedTo));
				Db.Database.AddParameter(addAttendeeCommand, "@delegatedFrom", SaveStringArray(attendee.DelegatedFrom));
				Db.Database.AddParameter(addAttendeeCommand, "@sentBy", attendee.SentBy);
				Db.Database.AddParameter(addAttendeeCommand, "@lastSequence", attendee.LastSequence);
				Db.Database.AddParameter(addAttendeeCommand, "@lastDtStamp", attendee.LastDtStamp);

				ulong oid = (ulong)(long)addAttendeeCommand.ExecuteScalar();

				storedAttendee = new DbAttendee(oid, parentItem, attendee);
			}
			return storedAttendee;
		}

		/// <summary>
		/// Writes only the named columns of each item, with one UPDATE per item built fresh because
		/// the set of columns varies. Each property name serves directly as the column and
		/// parameter name, so only names in the switch are accepted; any other, including category,
		/// throws NotImplementedException. Recurrence names read i.Recurrence, so they need an item
		/// with a rule. The foreach casts each item to DbScheduleRepositoryItem. No lock is taken
		/// here.
		/// </summary>
		protected override void Update(IEnumerable<IScheduleRepositoryItem> eventItems, IEnumerable<string> propertyNames)
		{
			foreach (DbScheduleRepositoryItem i in eventItems)
			{
				using (IDbCommand command = databaseConnection.CreateCommand())
				{
					StringBuilder commandText = new StringBuilder();

					foreach (String s in propertyNames)
					{
						string name = "@" + s;
						// The names summary and flags produce SET summary=@summary,flags=@flags
						// once the trailing comma is removed below.
						commandText.AppendFormat("{0}={1},", s, name);

						switch (s)
						{
							case "flags":
								Db.Database.AddParameter(command, name, (long)i.Flags);
								break;

							case "type":
								Db.Database.AddParameter(command, name, (long)i.Type);
								break;

							case "created":
								Db.Database.AddParameter(command, name, i.Created);
								break;

							case "start":
								Db.Database.AddParameter(command, name, i.Start);
								break;

							case "startUtc":
								Db.Database.AddParameter(command, name, i.StartUtc);
								break;

							case "startTzId":
								Db.Database.AddParameter(command, name, i.StartTzId);
								break;

							case "end":
								Db.Database.AddParameter(command, name, i.End);
								break;

							case "endUtc":
								Db.Database.AddParameter(command, name, i.EndUtc);
								break;

							case "endTzId":
								Db.Database.AddParameter(command, name, i.EndTzId);
								break;

							case "completed":
								Db.Database.AddParameter(command, name, i.Completed);
								break;

							case "summary":
								Db.Database.AddParameter(command, name, i.Summary);
								break;

							case "description":
								Db.Database.AddParameter(command, name, i.Description);
								break;

							case "location":
								Db.Database.AddParameter(command, name, i.Location);
								break;

							case "scheduleClass":
								Db.Database.AddParameter(command, name, i.Class == null ? null : i.Class.ToString());
								break;

							case "transparency":
								Db.Database.AddParameter(command, name, (long)i.Transparency);
								break;

							case "reminderAdvance":
								Db.Database.AddParameter(command, name, i.ReminderAdvance.Ticks);
								break;

							case "nextReminder":
								Db.Database.AddParameter(command, name, i.NextReminder);
								break;

							case "percentComplete":
								Db.Database.AddParameter(command, name, i.PercentComplete);
								break;

							case "status":
								Db.Database.AddParameter(command, name, i.Status);
								break;

							case "account":
								Db.Database.AddParameter(command, name, i.AccountId);
								break;

							case "folder":
								Db.Database.AddParameter(command, name, i.FolderId);
								break;

							case "recurrenceStart":
								Db.Database.AddParameter(command, name, i.Recurrence.RecurrenceStart);
								break;

							case "recurrenceDuration":
								Db.Database.AddParameter(command, name, i.Recurrence.RecurrenceDuration.Ticks);
								break;

							case "frequency":
								Db.Database.AddParameter(command, name, (long)i.Recurrence.Frequency);
								break;

							case "until":
								Db.Database.AddParameter(command, name, i.Recurrence.Until);
								break;

							case "count":
								Db.Database.AddParameter(command, name, i.Recurrence.Count);
								break;

							case "interval":
								Db.Database.AddParameter(command, name, i.Recurrence.Interval);
								break;

							case "bySecond":
								Db.Database.AddParameter(command, name, SaveIntArray(i.Recurrence.BySecond));
								break;

							case "byMinute":
								Db.Database.AddParameter(command, name, SaveIntArray(i.Recurrence.ByMinute));
								break;

							case "byHour":
								Db.Database.AddParameter(command, name, SaveIntArray(i.Recurrence.ByHour));
								break;

							case "byDay":
								Db.Database.AddParameter(command, name, SaveWeekDayNumArray(i.Recurrence.ByDay));
								break;

							case "byMonthDay":
								Db.Database.AddParameter(command, name, SaveIntArray(i.Recurrence.ByMonthDay));
								break;

							case "byYearDay":
								Db.Database.AddParameter(command, name, SaveIntArray(i.Recurrence.ByYearDay));
								break;

							case "byWeekNo":
								Db.Database.AddParameter(command, name, SaveIntArray(i.Recurrence.ByWeekNo));
								break;

							case "byMonth":
								Db.Database.AddParameter(command, name, SaveIntArray(i.Recurrence.ByMonth));
								break;

							case "bySetpos":
								Db.Database.AddParameter(command, name, SaveIntArray(i.Recurrence.BySetpos));
								break;

							case "weekStart":
								Db.Database.AddParameter(command, name, (long)i.Recurrence.WeekStart);
								break;

							case "recurrenceId":
								Db.Database.AddParameter(command, name, i.RecurrenceId);
								break;

							case "recurrenceIdUtc":
								Db.Database.AddParameter(command, name, i.RecurrenceIdUtc);
								break;

							case "recurrenceIdTzId":
								Db.Database.AddParameter(command, name, i.RecurrenceIdTzId);
								break;

							case "exceptionRecurrenceIds":
								Db.Database.AddParameter(command, name, SaveDateTimeArray(i.Recurrence.ExceptionRecurrenceIds));
								break;

							case "overriddenRecurrenceIds":
								Db.Database.AddParameter(command, name, SaveDateTimeArray(i.Recurrence.OverriddenRecurrenceIds));
								break;

							case "nextRemindedOccurrence":
								Db.Database.AddParameter(command, name, i.Recurrence.NextRemindedOccurrence);
								break;

							case "uniqueId":
								Db.Database.AddParameter(command, name, i.UniqueId);
								break;

							case "versionId":
								Db.Database.AddParameter(command, name, i.VersionId);
								break;

							case "syncFlags":
								Db.Database.AddParameter(command, name, i.SynchronizationFlags);
								break;

							case "syncFolder":
								Db.Database.AddParameter(command, name, i.OldFolderId);
								break;

							case "componentUid":
								Db.Database.AddParameter(command, name, i.ComponentUid);
								break;

							case "componentSequence":
								Db.Database.AddParameter(command, name, (long)i.ComponentSequence);
								break;

							case "componentDtStamp":
								Db.Database.AddParameter(command, name, i.ComponentDtStamp);
								break;

                            case "organizerDisplayName":
                                Db.Database.AddParameter(command, name, i.OrganizerDisplayName);
                                break;

                            case "organizerAddress":
                                Db.Database.AddParameter(command, name, i.OrganizerAddress);
                                break;

							default:
								throw new System.NotImplementedException("TODO_STORAGE");
						}
					}

					// Drops the last comma; with no property names the builder is empty and Remove
					// throws ArgumentOutOfRangeException.
					commandText.Remove(commandText.Length - 1, 1);

					// Only column and parameter names go into the text through {0}; the values are
					// always bound as parameters.
					command.CommandText = string.Format("UPDATE " + indexTable + " SET {0} WHERE id=@id", commandText.ToString());
					Db.Database.AddParameter(command, "@id", i.Oid);

					command.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Attendee version of Update: one UPDATE per attendee on the attendee table, setting only
		/// the named columns under the same naming and trailing-comma rules and throwing
		/// NotImplementedException for names outside the switch. It runs under the connection lock,
		/// and ModifyAttendee wraps it in a transaction.
		/// </summary>
		protected void UpdateAttendee(IEnumerable<Attendee> attendeeItems, IEnumerable<string> propertyNames)
		{
			lock (databaseConnection)
			{
				foreach (Attendee i in attendeeItems)
				{
					using (IDbCommand command = databaseConnection.CreateCommand())
					{
						StringBuilder commandText = new StringBuilder();

						foreach (String s in propertyNames)
						{
							string name = "@" + s;
							commandText.AppendFormat("{0}={1},", s, name);

							switch (s)
							{
								case "flags":
									Db.Database.AddParameter(command, name, (long)i.Flags);
									break;

								case "contactId":
									Db.Database.AddParameter(command, name, i.ContactId);
									break;

								case "displayName":
									Db.Database.AddParameter(command, name, i.DisplayName);
									break;

								case "attendeeAddress":
									Db.Database.AddParameter(command, name, i.AttendeeAddress);
									break;

								case "type":
									// Stored as text, as in StoreAttendee, so LoadAttendees can
									// parse it with FromString.
									Db.Database.AddParameter(command, name, i.Type.ToString());
									break;

								case "role":
									Db.Database.AddParameter(command, name, i.Role.ToString());
									break;

								case "partStatus":
									Db.Database.AddParameter(command, name, i.PartStatus.ToString());
									break;

								case "delegatedTo":
									Db.Database.AddParameter(command, name, SaveStringArray(i.DelegatedTo));
									break;

								case "delegatedFrom":
									Db.Database.AddParameter(command, name, SaveStringArray(i.DelegatedFrom));
									break;

								case "sentBy":
									Db.Database.AddParameter(command, name, i.SentBy);
									break;

								case "lastSequence":
									Db.Database.AddParameter(command, name, i.LastSequence);
									break;

								case "lastDtStamp":
									Db.Database.AddParameter(command, name, i.LastDtStamp);
									break;

								default:
									throw new System.NotImplementedException("TODO_STORAGE");
							}
						}

						commandText.Remove(commandText.Length - 1, 1);

						command.CommandText = string.Format("UPDATE " + attendeesTable + " SET {0} WHERE id=@id", commandText.ToString());
						Db.Database.AddParameter(command, "@id", i.Oid);

						command.ExecuteNonQuery();
					}
				}
			}
		}

		/// <summary>
		/// After the base removal, deletes the items' property blobs and attendee rows in one
		/// two-statement command, then removes their attachments and category relations. oidList is
		/// spliced into both IN lists as it is, so it must be a comma-separated list of ids.
		/// ExecuteScalar only runs the statements here and its result is ignored.
		/// </summary>
		protected override void RemoveOids<ST>(string oidList, IEnumerable<ST> items)
		{
			base.RemoveOids<ST>(oidList, items);

			using (IDbCommand command = databaseConnection.CreateCommand())
			{
				command.CommandText = "DELETE FROM " + dataTable + " WHERE id IN (" + oidList + ");" +
									  "DELETE FROM " + attendeesTable + " WHERE parentId IN (" + oidList + ");";
				command.ExecuteScalar();
			}
			attachmentRepository.RemoveItemAttachments(items, attachmentItemType);
			categoryRepository.RemoveItemRelations(items);
		}

		/// <summary>
		/// Deletes the rows of tableName whose oid column matches the items' Oids in one statement
		/// inside a transaction, rolling back and rethrowing on failure.
		/// </summary>
		private void RemoveDependentItems<T>(string tableName, IEnumerable<T> items) where T: RepositoryItem
		{
			lock (databaseConnection)
			{
				using (IDbTransaction transaction = databaseConnection.BeginTransaction())
				{
					try
					{
						StringBuilder sb = new StringBuilder();
						// For Oids 5 and 9 the text grows to DELETE FROM t WHERE oid IN (5,9, and
						// the check below turns the last comma into the closing parenthesis.
						sb.AppendFormat("DELETE FROM {0} WHERE oid IN (", tableName);

						foreach (T i in items)
						{
							sb.Append(i.Oid.ToString());
							sb.Append(',');
						}

						// With no items the last character is the opening parenthesis, so no
						// statement runs and the empty transaction is committed.
						if (sb[sb.Length - 1] == ',')
						{
							sb[sb.Length - 1] = ')';

							using (IDbCommand command = databaseConnection.CreateCommand())
							{
								command.CommandText = sb.ToString();
								command.ExecuteNonQuery();
							}
						}

						transaction.Commit();
					}
					catch (System.Exception)
					{
						transaction.Rollback();
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Removes attendees and raises the modification events once for the distinct set of their
		/// parent items. The foreach casts each element to DbAttendee, and Contains makes the check
		/// for duplicate parents linear per attendee. If the delete throws, OnModifiedItems is not
		/// raised.
		/// </summary>
		public void RemoveAttendees(IEnumerable<Attendee> attendees)
		{
			lock (databaseConnection)
			{
				List<IScheduleRepositoryItem> changedParents = new List<IScheduleRepositoryItem>();
				foreach (DbAttendee a in attendees)
					if (!changedParents.Contains(a.parentItem))
						changedParents.Add(a.parentItem);

				OnModifyingItems(this, new ItemPropertyChangedEventArgs<IScheduleRepositoryItem>(changedParents, new string[] { }));

				RemoveDependentItems(attendeesTable, attendees);

				OnModifiedItems(this, new ItemPropertyChangedEventArgs<IScheduleRepositoryItem>(changedParents, new string[] { }));
			}
		}

		/// <summary>
		/// After the base invalidation, each item's store field is cleared, so the item no longer
		/// refers back to this repository. Each item must be a DbScheduleRepositoryItem; for any
		/// other type the cast or the as conversion fails before the assignment.
		/// </summary>
		protected override void Invalidate<ST>(IEnumerable<ST> items)
		{
			base.Invalidate<ST>(items);
			foreach (ST i in items)
			{
				IScheduleRepositoryItem ni = (IScheduleRepositoryItem)i;
				(ni as DbScheduleRepositoryItem).store = null;
			}
		}

		/// <summary>
		/// Writes the named attendee columns under the connection lock inside a transaction. One
		/// event-argument object, holding the parent item and the attendee property names, goes to
		/// OnModifyingItems before and to OnModifiedItems after, and the second is raised only
		/// after Commit.
		/// </summary>
		public virtual void ModifyAttendee(IScheduleRepositoryItem parentItem,
			IEnumerable<Attendee> items, IEnumerable<string> propertyNames)
		{
			lock (databaseConnection)
			{
				ItemPropertyChangedEventArgs<IScheduleRepositoryItem> eventArgs =
					new ItemPropertyChangedEventArgs<IScheduleRepositoryItem>(parentItem, propertyNames);
				OnModifyingItems(this, eventArgs);

				using (IDbTransaction transaction = databaseConnection.BeginTransaction())
				{
					try
					{
						UpdateAttendee(items, propertyNames);
						transaction.Commit();
					}
					catch
					{
						transaction.Rollback();
						throw;
					}
					OnModifiedItems(this, eventArgs);
				}
			}
		}

        #region Methods

		/// <summary>
		/// Parses text written by SaveDateTimeArray, where each comma-separated entry is a long
		/// from DateTime.ToBinary. Empty entries are skipped, so an empty string gives an empty
		/// array; a non-numeric entry makes long.Parse throw.
		/// </summary>
		private DateTime[] LoadDateTimeArray(string data)
		{
			string[] items = data.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			DateTime[] result = new DateTime[items.Length];
			int i = 0;
			foreach (string item in items)
				result[i++] = DateTime.FromBinary(long.Parse(item));

			return result;
		}

		/// <summary>
		/// Parses comma-separated integers, turning 1,15 into 1 and 15; empty text gives an empty
		/// array.
		/// </summary>
		private int[] LoadIntArray(string data)
		{
			string[] items = data.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			int[] result = new int[items.Length];
			int i = 0;
			foreach (string item in items)
				result[i++] = int.Parse(item);

			return result;
		}

		/// <summary>
		/// Each entry holds the order and the day number separated by a semicolon, as written by
		/// SaveWeekDayNumArray; -1;5 gives order -1 and DayOfWeek 5, which is Friday. An entry
		/// without a semicolon makes elements[1] throw.
		/// </summary>
		private WeekDayNum[] LoadWeekDayNumArray(string data)
		{
			string[] items = data.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			WeekDayNum[] result = new WeekDayNum[items.Length];
			int i = 0;
			foreach (string item in items)
			{
				string[] elements = item.Split(new char[] { ';' });
				result[i++] = new WeekDayNum(int.Parse(elements[0]), (DayOfWeek)int.Parse(elements[1]));
			}

			return result;
		}

		/// <summary>
		/// Writes each date as its ToBinary long, joined by commas. Null or empty input gives an
		/// empty string rather than NULL, and LoadDateTimeArray reads that back as an empty array.
		/// </summary>
		private string SaveDateTimeArray(DateTime[] data)
		{
			if (data == null || data.Length == 0)
				return "";

			StringBuilder sb = new StringBuilder();
			foreach (DateTime item in data)
				sb.AppendFormat("{0},", item.ToBinary());

			if (sb.Length > 0)
				sb.Remove(sb.Length - 1, 1);

			return sb.ToString();
		}

		/// <summary>
		/// Joins the elements as integers through Convert.ToInt32, so any element type convertible
		/// to int works; a value outside the int range throws OverflowException. Null or empty
		/// input gives an empty string.
		/// </summary>
		private string SaveIntArray<TInput>(TInput[] data)
		{
			if (data == null || data.Length == 0)
				return "";

			StringBuilder sb = new StringBuilder();
			foreach (TInput item in data)
				sb.AppendFormat("{0},", Convert.ToInt32(item));

			if (sb.Length > 0)
				sb.Remove(sb.Length - 1, 1);

			return sb.ToString();
		}

		/// <summary>
		/// Writes each entry as order;day with the day as its DayOfWeek number, joined by commas;
		/// order 2 on Monday becomes 2;1.
		/// </summary>
		private string SaveWeekDayNumArray(WeekDayNum[] data)
		{
			if (data == null || data.Length == 0)
				return "";

			StringBuilder sb = new StringBuilder();
			foreach (WeekDayNum item in data)
				sb.AppendFormat("{0};{1},", item.OrderWeek, (int)item.Day);

			if (sb.Length > 0)
				sb.Remove(sb.Length - 1, 1);

			return sb.ToString();
		}

		/// <summary>
		/// Splits on commas not preceded by a backslash, and a backslash makes the next character
		/// literal, so a\,b,c gives a,b and c. Empty text gives an empty array, a trailing comma
		/// adds a final empty string, and a lone trailing backslash is dropped.
		/// </summary>
		private string[] LoadStringArray(string data)
		{
			List<string> result = new List<string>();
			StringBuilder current = new StringBuilder(20);
			bool hasEscape = false;
			for (int i = 0; i < data.Length; i++)
			{
				if (data[i] == '\\' && !hasEscape)
					hasEscape = true;
				else if (data[i] == ',' && !hasEscape)
				{
					result.Add(current.ToString());
					current.Length = 0;
				}
				else
				{
					current.Append(data[i]);
					hasEscape = false;
				}
			}
			if (data.Length > 0)
				result.Add(current.ToString());

			return result.ToArray();
		}

		/// <summary>
		/// Joins the items with commas for the delegatedTo and delegatedFrom columns; null or empty
		/// input gives an empty string, which LoadStringArray turns back into an empty array.
		/// </summary>
		private string SaveStringArray(ICollection<string> data)
		{
			if (data == null || data.Count == 0)
				return "";

			StringBuilder sb = new StringBuilder();
			foreach (string item in data)
			{
				item.Replace("\\", "\\\\");
				item.Replace("\"", "\\\"");
				sb.AppendFormat("{0},", item);
			}

			if (sb.Length > 0)
				sb.Remove(sb.Length - 1, 1);

			return sb.ToString();
		}

		/// <summary>
		/// Handles conditions on the field name folderFlags by rewriting them to test the flags of
		/// the item's folder in folders.Folders through a subquery on the folder column. The name
		/// comparison is case-sensitive, and every other condition goes to the base callback.
		/// </summary>
		protected override bool FindCallback(QueryCondition query, object context, out string processedQuery)
		{
			if (query as FieldQuery is FieldQuery fieldQuery && string.Compare(fieldQuery.Name, "folderFlags", StringComparison.InvariantCulture) == 0)
			{
				// The value and match mode are kept and only the field name changes to flags, so
				// QueryProcessor produces a WHERE clause on the folders' flags column.
				FieldQuery folderFlagsQuery = new FieldQuery("flags", fieldQuery.Value as string, fieldQuery.Match);
				string where = QueryProcessor.ConvertQuery(folderFlagsQuery, null, null);

				(fieldQuery.Value as string).Replace("\"", "");
				// The result has the form folder IN (SELECT id FROM folders.Folders WHERE
				// condition on flags), which works because folders is one of the databases
				// attached in the constructor.
				processedQuery = string.Format("\"folder\" IN (SELECT \"id\" FROM folders.Folders WHERE {0})", where);
				return true;
			}

			return base.FindCallback(query, context, out processedQuery);
		}

		/// <summary>
		/// Raised by the category repository before relations are added; only items of this
		/// repository's parent type are passed on, with the property names category and
		/// CategoryRelation.Add.
		/// </summary>
		private void categoryRepository_AddingRelations(object sender, ItemEventArgs<ICategorizableRepositoryItem> e)
		{
			List<IScheduleRepositoryItem> items = FilterItems(e.Items);
			OnModifyingItems(this, new ItemPropertyChangedEventArgs<IScheduleRepositoryItem>(items, new string[] { "category", "CategoryRelation.Add" }));
		}

		/// <summary>
		/// Raised after the relations are added, with the same property names, so listeners see a
		/// matching pair of events.
		/// </summary>
		private void categoryRepository_AddedRelations(object sender, ItemEventArgs<ICategorizableRepositoryItem> e)
		{
			List<IScheduleRepositoryItem> items = FilterItems(e.Items);
			OnModifiedItems(this, new ItemPropertyChangedEventArgs<IScheduleRepositoryItem>(items, new string[] { "category", "CategoryRelation.Add" }));
		}

		/// <summary>
		/// Relation events carry relations rather than items, so the items are loaded through the
		/// relations' parent ids; the relation property names get the CategoryRelation prefix
		/// through PrependClassName, and category is added.
		/// </summary>
		private void categoryRepository_ModifyingRelations(object sender, ItemPropertyChangedEventArgs<CategoryRelation> e)
		{
			IList<IScheduleRepositoryItem> items = GetItemsFromRelations(e.Items);
			ICollection<string> collection = ItemPropertyChangedEventArgs<object>.PrependClassName("CategoryRelation", e.PropertyNames);
			collection.Add("category");
			OnModifyingItems(this, new ItemPropertyChangedEventArgs<IScheduleRepositoryItem>(items, collection));
		}

		private void categoryRepository_ModifiedRelations(object sender, ItemPropertyChangedEventArgs<CategoryRelation> e)
		{
			IList<IScheduleRepositoryItem> items = GetItemsFromRelations(e.Items);

			// When a category's priority changed, each affected item re-sorts its categories
			// before the modified event is raised, so listeners already see the new order.
			if (e.PropertyNames.Contains("Category.priority"))
			{
				foreach (ICategorizableRepositoryItem i in items)
					i.SortCategories();
			}

			ICollection<string> collection = ItemPropertyChangedEventArgs<object>.PrependClassName("CategoryRelation", e.PropertyNames);
			collection.Add("category");
			OnModifiedItems(this, new ItemPropertyChangedEventArgs<IScheduleRepositoryItem>(items, collection));
		}

		private void categoryRepository_RemovingRelations(object sender, ItemEventArgs<CategoryRelation> e)
		{
			// Removal events pass the affected items with the property names category and
			// CategoryRelation.Remove.
			IList<IScheduleRepositoryItem> items = GetItemsFromRelations(e.Items);
			OnModifyingItems(this, new ItemPropertyChangedEventArgs<IScheduleRepositoryItem>(items, new string[] { "category", "CategoryRelation.Remove" }));
		}

		private void categoryRepository_RemovedRelations(object sender, ItemEventArgs<CategoryRelation> e)
		{
			IList<IScheduleRepositoryItem> items = GetItemsFromRelations(e.Items);
			OnModifiedItems(this, new ItemPropertyChangedEventArgs<IScheduleRepositoryItem>(items, new string[] { "category", "CategoryRelation.Remove" }));
		}

		/// <summary>
		/// Asks the category repository for the ids of items of this parent type that carry the
		/// category, then loads them through an id list query.
		/// </summary>
		public IEnumerable<IScheduleRepositoryItem> FindSchedulesByCategories(ICategoryRepositoryItem category)
		{
			IList<ulong> parentOids = categoryRepository.GetParentOidsForCategories(new ICategoryRepositoryItem[] { category }, CategoryParentType);
			return Find(new QueryDefinition(new IntegerListQuery("id", parentOids)));
		}

		/// <summary>
		/// Collects the distinct parent ids of relations of this repository's parent type, kept
		/// sorted by binary-search insertion, and loads those items with one id list query. For
		/// parent ids 7, 3 and 7 the list becomes 3 and 7: 3 goes in at ~insertIndex, the position
		/// BinarySearch reports, and the second 7 is found and skipped. Each relation must be a
		/// DbCategoryRelation.
		/// </summary>
		protected IList<IScheduleRepositoryItem> GetItemsFromRelations(IList<CategoryRelation> relations)
		{
			List<ulong> ids = new List<ulong>();
			foreach (DbCategoryRelation i in relations)
			{
				if (i.ParentType == CategoryParentType)
				{
					int insertIndex = ids.BinarySearch(i.ParentOid);
					if (insertIndex < 0)
						ids.Insert(~insertIndex, i.ParentOid);
				}
			}
			List<IScheduleRepositoryItem> resultItems = new List<IScheduleRepositoryItem>(ids.Count);
			resultItems.AddRange(Find(new QueryDefinition(new IntegerListQuery("id", ids))));
			return resultItems;
		}

		/// <summary>
		/// Keeps only items whose CategoryParentType equals this repository's, so relation events
		/// for other item kinds are ignored; each kept item must implement IScheduleRepositoryItem.
		/// </summary>
		protected List<IScheduleRepositoryItem> FilterItems(IList<ICategorizableRepositoryItem> items)
		{
			List<IScheduleRepositoryItem> result = new List<IScheduleRepositoryItem>();
			foreach (ICategorizableRepositoryItem item in items)
			{
				if (item.CategoryParentType == CategoryParentType)
					result.Add((IScheduleRepositoryItem)item);
			}
			return result;
		}

		public CategoryParentTypes CategoryParentType
		{
			get { return categoryParentType; }
		}

		#endregion

		#region Overrides for compatibility with previous versions


		#region Add compatibility overrides

		/// <summary>
		/// This override and those in the following regions only pass their arguments on to the
		/// base class and add no behaviour.
		/// </summary>
		public override IEnumerable<IScheduleRepositoryItem> Add<ST>(object senderContext, IEnumerable<ST> items)
		{
			return base.Add<ST>(senderContext, items);
		}

		#endregion


		#region Remove compatibility overrides

		public override void Remove<ST>(object senderContext, IEnumerable<ST> items)
		{
			base.Remove<ST>(senderContext, items);
		}

		#endregion


		#region Modify compatibility overrides

		public override void Modify<ST>(object senderContext, IEnumerable<ST> items, IEnumerable<string> propertyNames)
		{
			base.Modify<ST>(senderContext, items, propertyNames);
		}

		public override void ModifyItem<ST>(object senderContext, ST item, string propertyName)
		{
			base.ModifyItem<ST>(senderContext, item, propertyName);
		}

		public override void ModifyItem<ST>(object senderContext, ST item, IEnumerable<string> propertyNames)
		{
			base.ModifyItem<ST>(senderContext, item, propertyNames);
		}
		public override void Modify<ST>(object senderContext, IEnumerable<ST> items, string propertyName)
		{
			base.Modify<ST>(senderContext, items, propertyName);
		}

		#endregion


		#region Add compatibility overrides

		public override IEnumerable<IScheduleRepositoryItem> Add<ST>(IEnumerable<ST> items)
		{
			return base.Add<ST>(items);
		}

		#endregion


		#region Remove compatibility overrides

		public override void Remove<ST>(IEnumerable<ST> items)
		{
			base.Remove<ST>(items);
		}

		#endregion


		#region Modify compatibility overrides

		public override void Modify<ST>(IEnumerable<ST> items, IEnumerable<string> propertyNames)
		{
			base.Modify<ST>(items, propertyNames);
		}

		public override void ModifyItem<ST>(ST item, string propertyName)
		{
			base.ModifyItem<ST>(item, propertyName);
		}

		public override void ModifyItem<ST>(ST item, IEnumerable<string> propertyNames)
		{
			base.ModifyItem<ST>(item, propertyNames);
		}
		public override void Modify<ST>(IEnumerable<ST> items, string propertyName)
		{
			base.Modify<ST>(items, propertyName);
		}

		#endregion


		#endregion

	}
}
