/*
 * Keeps contacts in an SQLite store. Each contact has one row in contact_index.ContactItems. Its
 * e-mails, web pages, phones, addresses and messenger ids are child rows in their own
 * contact_index tables, keyed by parentId. Blobs such as the card and avatars sit in
 * contact_data.ContactItemContents, keyed by id, property name and property id. The DbRepository
 * base drives whole-contact work through the Load, Store, Update, RemoveOids and Invalidate
 * overrides, while the public Add*, Load*, Modify* and Remove* methods handle the child
 * collections of a contact and announce each change as a change of the parent contact through
 * OnModifyingItems and OnModifiedItems. Fixed statements are prepared once in the constructor and
 * reused by clearing their parameters on each call, and category relation events are turned into
 * contact change events until Dispose unhooks them.
 */
using System;
using System.Collections.Generic;
using System.Data;

using MailClient.Contact;
using MailClient.Storage.ObjectModel;
using MailClient.Containers;
using MailClient.Accounts;
using MailClient.IM;
using MailClient.Framework;
using MailClient.Framework.Serialization;
using MailClient.Framework.Serialization.Plain;
using MailClient.Storage.Data.SQLite;
using MailClient.Storage.Query;

using System.Drawing.Imaging;

using System.IO;
using MailClient.iCalendar;
using MailClient.Mail;
using MailClient.Schedule;
using MailClient.Db;
using System.Text;
using MailClient.Resources;

namespace MailClient.Storage.Data.SQLite
{
	/// <summary>
	/// Storage for contacts
	/// </summary>
	class DbContactRepository : DbRepository<IContactRepositoryItem>, IContactRepository
	{
		/// <summary>
		/// Insert for the main contact row; its trailing SELECT last_insert_rowid() makes
		/// ExecuteScalar return the new row id, which Store turns into the contact's Oid.
		/// </summary>
		private readonly IDbCommand addCommand;
		/// <summary>
		/// These four commands address one blob in contact_data.ContactItemContents by the triple
		/// (id, propertyName, propertyId); StoreProperty combines the update and add commands into
		/// an upsert, and LoadProperty and RemoveProperty use the same key.
		/// </summary>
		private readonly IDbCommand addDataCommand;
		private readonly IDbCommand loadDataCommand;
		private readonly IDbCommand updateDataCommand;
		private readonly IDbCommand removeDataCommand;
		/// <summary>
		/// Used only by RemoveOids, to drop the attachments of removed contacts.
		/// </summary>
		private IAttachmentRepository attachmentRepository;

		/// <summary>
		/// Shared category repository: its relation events are subscribed in the constructor and
		/// unsubscribed in Dispose, and it is handed to each DbContactRepositoryItem this class
		/// creates.
		/// </summary>
		private ICategoryRepository categoryRepository;

		#region Sub-collections

		#region Emails

		/// <summary>
		/// Each child table has an add command that returns the new row id and a load command that
		/// returns all rows of one parent ordered by id, so children come back in the order they
		/// were inserted.
		/// </summary>
		private readonly IDbCommand addEmailCommand;
		private readonly IDbCommand loadEmailCommand;
		#endregion

		#region Homepages
		private readonly IDbCommand addHomepageCommand;
		private readonly IDbCommand loadHomepageCommand;
		#endregion

		#region Telephones
		private readonly IDbCommand addTelephoneCommand;
		private readonly IDbCommand loadTelephoneCommand;
		#endregion

		#region Addresses
		private readonly IDbCommand addAddressCommand;
		private readonly IDbCommand loadAddressCommand;
		#endregion

		#region ContactIM
		private readonly IDbCommand addIMCommand;
		private readonly IDbCommand loadIMCommand;
		/// <summary>
		/// Unlike every other command here, these two are created on databaseReadConnection, and
		/// their callers lock on the command object itself rather than on databaseConnection.
		/// </summary>
		private readonly IDbCommand findContactBySpecificUinCommand;
		private readonly IDbCommand findContactByIMIdCommand;
		#endregion

		#endregion

		/// <summary>
		/// Reader column ordinals
		/// </summary>
		readonly int ordinalId, ordinalUniqueId, ordinalVersionId, ordinalSyncFlags, ordinalFolder, ordinalSyncFolder, ordinalType, ordinalAccount, ordinalFlags, ordinalGender,
			ordinalBirthday, ordinalSalutation, ordinalFirstName, ordinalMiddleName, ordinalLastName, ordinalSuffix, ordinalDisplayName, ordinalNickName, ordinalInitials,
			ordinalFileAs, ordinalListSubscribe, ordinalListUnsubscribe, ordinalListHelp, ordinalComment, ordinalDescription, ordinalOrganization,
			ordinalTitle, ordinalLanguageList, ordinalPrefix, ordinalAssistantsName, ordinalAssistantsPhone, ordinalManagersName, ordinalManagersPhone,
			ordinalReferredBy, ordinalSpouse, ordinalChildren, ordinalAnniversary, ordinalHobbies, ordinalDepartment, ordinalCreated, ordinalUpdated,
			ordinalProfession, ordinalOffice, ordinalBankAccount, ordinalClass;

		/// <summary>
		/// Ordinals for the child tables; each group is filled from its own table in the
		/// constructor and is used only by the matching Load* method.
		/// </summary>
		readonly int ordinalEmailId, ordinalEmailEmail, ordinalEmailDisplayName, ordinalEmailPurpose, ordinalEmailDescription, ordinalEmailIsPrimary;
		readonly int ordinalHomepageId, ordinalHomepageUrl, ordinalHomepagePurpose, ordinalHomepageDescription;
		readonly int ordinalTelephoneId, ordinalTelephonePrefix, ordinalTelephoneTelephone, ordinalTelephoneSuffix, ordinalTelephonePurpose, ordinalTelephoneDescription, ordinalTelephoneIsPrimary;
		readonly int ordinalAddressId, ordinalAddressMailingName, ordinalAddressStreet, ordinalAddressCity, ordinalAddressCounty, ordinalAddressCountry,
			ordinalAddressZip, ordinalAddressPurpose, ordinalAddressDescription, ordinalAddressGeo, ordinalAddressIsPrimary;
		readonly int ordinalIMId, ordinalIMDisplayName, ordinalIMImType, ordinalIMUin, ordinalIMUri, ordinalIMSpecificUin, ordinalIMBoundAccount, ordinalIMPurpose, ordinalIMDescription, ordinalIMAvatarHash;

		/// <summary>
		/// Opens the contact store: the contacts with their e-mails, web pages, phones, addresses
		/// and messenger ids, and their other properties (card, pictures). Folders and categories
		/// are attached for reading, for queries and sorts on them.
		/// </summary>
		/// <param name="compactor">Compactor passed to the base repository</param>
		public DbContactRepository(Compactor compactor)
			: base(compactor, "contact_index.ContactItems", new string[] { "contact_index", "contact_data" }, new string[] { "folders", "category_index" })
		{
			// The base constructor is given the index table name, the two attached databases this
			// class writes (contact_index, contact_data) and two more (folders, category_index)
			// whose tables are read by queries such as the folders.Folders subquery in
			// FindCallback.
			addCommand = databaseConnection.CreateCommand();
			addCommand.CommandText = @"INSERT INTO contact_index.ContactItems (""uniqueId"", ""versionId"", ""syncFlags"", ""folder"", ""syncFolder"", ""type"", ""account"", ""flags"", ""gender"", ""birthday"", ""salutation"", ""firstName"", ""middleName"", ""lastName"", ""suffix"", ""displayName"", ""nickName"", ""initials"", ""fileAs"", ""listSubscribe"", ""listUnsubscribe"", ""listHelp"", ""comment"", ""description"", ""organization"", ""title"", ""languageList"", ""prefix"", ""assistantsName"", ""assistantsPhone"", ""managersName"", ""managersPhone"", ""referredBy"", ""spouse"", ""children"", ""anniversary"", ""hobbies"", ""department"", ""created"", ""updated"", ""profession"", ""office"", ""bankAccount"", ""class"") VALUES (@uniqueId, @versionId, @syncFlags, @folder, @syncFolder, @type, @account, @flags, @gender, @birthday, @salutation, @firstName, @middleName, @lastName, @suffix, @displayName, @nickName, @initials, @fileAs, @listSubscribe, @listUnsubscribe, @listHelp, @comment, @description, @organization, @title, @languageList, @prefix, @assistantsName, @assistantsPhone, @managersName, @managersPhone, @referredBy, @spouse, @children, @anniversary, @hobbies, @department, @created, @updated, @profession, @office, @bankAccount, @class);SELECT last_insert_rowid()";
			// Prepare runs once; every later use clears Parameters first and binds them again,
			// because the same command object is shared by all calls.
			addCommand.Prepare();

			addDataCommand = databaseConnection.CreateCommand();
			addDataCommand.CommandText = @"INSERT INTO contact_data.ContactItemContents (""id"", ""propertyName"", ""propertyId"", ""properties"") VALUES (@id, @propertyName, @propertyId, @properties)";
			addDataCommand.Prepare();

			loadDataCommand = databaseConnection.CreateCommand();
			loadDataCommand.CommandText = @"SELECT ""properties"" FROM contact_data.ContactItemContents WHERE ""id""=@id AND ""propertyName""=@propertyName AND ""propertyId""=@propertyId";
			loadDataCommand.Prepare();

			updateDataCommand = databaseConnection.CreateCommand();
			updateDataCommand.CommandText = @"UPDATE contact_data.ContactItemContents SET ""properties""=@properties WHERE ""id""=@id AND ""propertyName""=@propertyName AND ""propertyId""=@propertyId";
			updateDataCommand.Prepare();

			removeDataCommand = databaseConnection.CreateCommand();
			removeDataCommand.CommandText = @"DELETE FROM contact_data.ContactItemContents WHERE ""id""=@id AND ""propertyName""=@propertyName AND ""propertyId""=@propertyId";
			removeDataCommand.Prepare();

			addEmailCommand = databaseConnection.CreateCommand();
			addEmailCommand.CommandText = @"INSERT INTO contact_index.ContactEmails (""parentId"", ""email"", ""displayName"", ""purpose"", ""description"", ""isPrimary"") VALUES (@parentId, @email, @displayName, @purpose, @description, @isPrimary);SELECT last_insert_rowid()";
			addEmailCommand.Prepare();

			loadEmailCommand = databaseConnection.CreateCommand();
			loadEmailCommand.CommandText = @"SELECT * FROM contact_index.ContactEmails WHERE ""parentId""=@parentId ORDER BY ""id""";
			loadEmailCommand.Prepare();

			addHomepageCommand = databaseConnection.CreateCommand();
			addHomepageCommand.CommandText = @"INSERT INTO contact_index.ContactHomepages (""parentId"", ""url"", ""purpose"", ""description"") VALUES (@parentId, @url, @purpose, @description);SELECT last_insert_rowid()";
			addHomepageCommand.Prepare();

			loadHomepageCommand = databaseConnection.CreateCommand();
			loadHomepageCommand.CommandText = @"SELECT * FROM contact_index.ContactHomepages WHERE ""parentId""=@parentId ORDER BY ""id""";
			loadHomepageCommand.Prepare();

			addTelephoneCommand = databaseConnection.CreateCommand();
			addTelephoneCommand.CommandText = @"INSERT INTO contact_index.ContactTelephones (""parentId"", ""prefix"", ""telephone"", ""suffix"", ""purpose"", ""description"", ""isPrimary"") VALUES (@parentId, @prefix, @telephone, @suffix, @purpose, @description, @isPrimary);SELECT last_insert_rowid()";
			addTelephoneCommand.Prepare();

			loadTelephoneCommand = databaseConnection.CreateCommand();
			loadTelephoneCommand.CommandText = @"SELECT * FROM contact_index.ContactTelephones WHERE ""parentId""=@parentId ORDER BY ""id""";
			loadTelephoneCommand.Prepare();

			addAddressCommand = databaseConnection.CreateCommand();
			addAddressCommand.CommandText = @"INSERT INTO contact_index.ContactAddresses (""parentId"", ""mailingName"", ""street"", ""city"", ""county"", ""country"", ""zip"", ""purpose"", ""description"", ""geo"", ""isPrimary"") VALUES (@parentId, @mailingName, @street, @city, @county, @country, @zip, @purpose, @description, @geo, @isPrimary);SELECT last_insert_rowid()";
			addAddressCommand.Prepare();

			loadAddressCommand = databaseConnection.CreateCommand();
			loadAddressCommand.CommandText = @"SELECT * FROM contact_index.ContactAddresses WHERE ""parentId""=@parentId ORDER BY ""id""";
			loadAddressCommand.Prepare();

			addIMCommand = databaseConnection.CreateCommand();
			addIMCommand.CommandText = @"INSERT INTO contact_index.ContactIM (""parentId"", ""displayName"", ""imType"", ""uin"", ""uri"", ""specificUin"", ""boundAccount"", ""purpose"", ""description"", ""avatarHash"") VALUES (@parentId, @displayName, @imType, @uin, @uri, @specificUin, @boundAccount, @purpose, @description, @avatarHash);SELECT last_insert_rowid()";
			addIMCommand.Prepare();

			loadIMCommand = databaseConnection.CreateCommand();
			loadIMCommand.CommandText = @"SELECT * FROM contact_index.ContactIM WHERE ""parentId""=@parentId ORDER BY ""id""";
			loadIMCommand.Prepare();

			// The messenger lookups run on the read connection under their own locks.
			findContactBySpecificUinCommand = databaseReadConnection.CreateCommand();
			// Returns the id of every contact that owns a messenger entry with this specific uin;
			// a contact appears once per matching entry.
			findContactBySpecificUinCommand.CommandText = @"SELECT ""parentId"" FROM contact_index.ContactIM WHERE ""specificUin""=@specificUin";
			findContactBySpecificUinCommand.Prepare();

			findContactByIMIdCommand = databaseReadConnection.CreateCommand();
			findContactByIMIdCommand.CommandText = @"SELECT ""parentId"" FROM contact_index.ContactIM WHERE ""id""=@id";
			findContactByIMIdCommand.Prepare();

			// Column ordinals are read once from the tables, so Load does not depend on the
			// column order.
			using (IDbCommand command = databaseConnection.CreateCommand())
			{
				command.CommandText = "SELECT * FROM contact_index.ContactItems";
				// The reader is opened only to ask the schema for ordinals; no row is read, so an
				// empty table works too. A missing column makes GetOrdinal throw here, so a table
				// that lacks one of these names fails when the repository is built rather than
				// later in Load.
				using (IDataReader reader = command.ExecuteReader())
				{
					ordinalId = reader.GetOrdinal("id");
					ordinalUniqueId = reader.GetOrdinal("uniqueId");
					ordinalVersionId = reader.GetOrdinal("versionId");
					ordinalSyncFlags = reader.GetOrdinal("syncFlags");
					ordinalFolder = reader.GetOrdinal("folder");
					ordinalSyncFolder = reader.GetOrdinal("syncFolder");
					ordinalType = reader.GetOrdinal("type");
					ordinalAccount = reader.GetOrdinal("account");
					ordinalFlags = reader.GetOrdinal("flags");
					ordinalGender = reader.GetOrdinal("gender");
					ordinalBirthday = reader.GetOrdinal("birthday");
					ordinalSalutation = reader.GetOrdinal("salutation");
					ordinalFirstName = reader.GetOrdinal("firstName");
					ordinalMiddleName = reader.GetOrdinal("middleName");
					ordinalLastName = reader.GetOrdinal("lastName");
					ordinalSuffix = reader.GetOrdinal("suffix");
					ordinalDisplayName = reader.GetOrdinal("displayName");
					ordinalNickName = reader.GetOrdinal("nickName");
					ordinalInitials = reader.GetOrdinal("initials");
					ordinalFileAs = reader.GetOrdinal("fileAs");
					ordinalListSubscribe = reader.GetOrdinal("listSubscribe");
					ordinalListUnsubscribe = reader.GetOrdinal("listUnsubscribe");
					ordinalListHelp = reader.GetOrdinal("listHelp");
					ordinalComment = reader.GetOrdinal("comment");
					ordinalDescription = reader.GetOrdinal("description");
					ordinalOrganization = reader.GetOrdinal("organization");
					ordinalTitle = reader.GetOrdinal("title");
					ordinalLanguageList = reader.GetOrdinal("languageList");
					ordinalPrefix = reader.GetOrdinal("prefix");
					ordinalAssistantsName = reader.GetOrdinal("assistantsName");
					ordinalAssistantsPhone = reader.GetOrdinal("assistantsPhone");
					ordinalManagersName = reader.GetOrdinal("managersName");
					ordinalManagersPhone = reader.GetOrdinal("managersPhone");
					ordinalReferredBy = reader.GetOrdinal("referredBy");
					ordinalSpouse = reader.GetOrdinal("spouse");
					ordinalChildren = reader.GetOrdinal("children");
					ordinalAnniversary = reader.GetOrdinal("anniversary");
					ordinalHobbies = reader.GetOrdinal("hobbies");
					ordinalDepartment = reader.GetOrdinal("department");
					ordinalCreated = reader.GetOrdinal("created");
					ordinalUpdated = reader.GetOrdinal("updated");
					ordinalProfession = reader.GetOrdinal("profession");
					ordinalOffice = reader.GetOrdinal("office");
					ordinalBankAccount = reader.GetOrdinal("bankAccount");
					ordinalClass = reader.GetOrdinal("class");
				}
			}

			using (IDbCommand command = databaseConnection.CreateCommand())
			{
				command.CommandText = "SELECT * FROM contact_index.ContactEmails";
				using (IDataReader reader = command.ExecuteReader())
				{
					ordinalEmailId = reader.GetOrdinal("id");
					ordinalEmailEmail = reader.GetOrdinal("email");
					ordinalEmailDisplayName = reader.GetOrdinal("displayName");
					ordinalEmailPurpose = reader.GetOrdinal("purpose");
					ordinalEmailDescription = reader.GetOrdinal("description");
					ordinalEmailIsPrimary = reader.GetOrdinal("isPrimary");
				}
			}

			using (IDbCommand command = databaseConnection.CreateCommand())
			{
				command.CommandText = "SELECT * FROM contact_index.ContactHomepages";
				using (IDataReader reader = command.ExecuteReader())
				{
					ordinalHomepageId = reader.GetOrdinal("id");
					ordinalHomepageUrl = reader.GetOrdinal("url");
					ordinalHomepagePurpose = reader.GetOrdinal("purpose");
					ordinalHomepageDescription = reader.GetOrdinal("description");
				}
			}

			using (IDbCommand command = databaseConnection.CreateCommand())
			{
				command.CommandText = "SELECT * FROM contact_index.ContactTelephones";
				using (IDataReader reader = command.ExecuteReader())
				{
					ordinalTelephoneId = reader.GetOrdinal("id");
					ordinalTelephonePrefix = reader.GetOrdinal("prefix");
					ordinalTelephoneTelephone = reader.GetOrdinal("telephone");
					ordinalTelephoneSuffix = reader.GetOrdinal("suffix");
					ordinalTelephonePurpose = reader.GetOrdinal("purpose");
					ordinalTelephoneDescription = reader.GetOrdinal("description");
					ordinalTelephoneIsPrimary = reader.GetOrdinal("isPrimary");
				}
			}

			using (IDbCommand command = databaseConnection.CreateCommand())
			{
				command.CommandText = "SELECT * FROM contact_index.ContactAddresses";
				using (IDataReader reader = command.ExecuteReader())
				{
					ordinalAddressId = reader.GetOrdinal("id");
					ordinalAddressMailingName = reader.GetOrdinal("mailingName");
					ordinalAddressStreet = reader.GetOrdinal("street");
					ordinalAddressCity = reader.GetOrdinal("city");
					ordinalAddressCounty = reader.GetOrdinal("county");
					ordinalAddressCountry = reader.GetOrdinal("country");
					ordinalAddressZip = reader.GetOrdinal("zip");
					ordinalAddressPurpose = reader.GetOrdinal("purpose");
					ordinalAddressDescription = reader.GetOrdinal("description");
					ordinalAddressGeo = reader.GetOrdinal("geo");
					ordinalAddressIsPrimary = reader.GetOrdinal("isPrimary");
				}
			}

			using (IDbCommand command = databaseConnection.CreateCommand())
			{
				command.CommandText = "SELECT * FROM contact_index.ContactIM";
				using (IDataReader reader = command.ExecuteReader())
				{
					ordinalIMId = reader.GetOrdinal("id");
					ordinalIMDisplayName = reader.GetOrdinal("displayName");
					ordinalIMImType = reader.GetOrdinal("imType");
					ordinalIMUin = reader.GetOrdinal("uin");
					ordinalIMUri = reader.GetOrdinal("uri");
					ordinalIMSpecificUin = reader.GetOrdinal("specificUin");
					ordinalIMBoundAccount = reader.GetOrdinal("boundAccount");
					ordinalIMPurpose = reader.GetOrdinal("purpose");
					ordinalIMDescription = reader.GetOrdinal("description");
					ordinalIMAvatarHash = reader.GetOrdinal("avatarHash");
				}
			}

			// Attachments and category relations of contacts live in their own repositories;
			// category changes of contacts are passed on as changes of the contacts, and Dispose
			// detaches these handlers.
			attachmentRepository = RepositoryFactory.AttachmentRepository;
			categoryRepository = RepositoryFactory.CategoryRepository;
			categoryRepository.AddingRelations += new EventHandler<ItemEventArgs<ICategorizableRepositoryItem>>(categoryRepository_AddingRelations);
			categoryRepository.AddedRelations += new EventHandler<ItemEventArgs<ICategorizableRepositoryItem>>(categoryRepository_AddedRelations);
			categoryRepository.ModifyingRelations += new EventHandler<ItemPropertyChangedEventArgs<CategoryRelation>>(categoryRepository_ModifyingRelations);
			categoryRepository.ModifiedRelations += new EventHandler<ItemPropertyChangedEventArgs<CategoryRelation>>(categoryRepository_ModifiedRelations);
			categoryRepository.RemovingRelations += new EventHandler<ItemEventArgs<CategoryRelation>>(categoryRepository_RemovingRelations);
			categoryRepository.RemovedRelations += new EventHandler<ItemEventArgs<CategoryRelation>>(categoryRepository_RemovedRelations);
		}

		/// <summary>
		/// Removes object and frees any resources bound to it
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			// Removing works with fresh delegate instances because delegates compare equal when
			// they have the same target and method; unhooking first stops the category repository
			// from calling into this repository after it is disposed.
			categoryRepository.AddingRelations -= new EventHandler<ItemEventArgs<ICategorizableRepositoryItem>>(categoryRepository_AddingRelations);
			categoryRepository.AddedRelations -= new EventHandler<ItemEventArgs<ICategorizableRepositoryItem>>(categoryRepository_AddedRelations);
			categoryRepository.ModifyingRelations -= new EventHandler<ItemPropertyChangedEventArgs<CategoryRelation>>(categoryRepository_ModifyingRelations);
			categoryRepository.ModifiedRelations -= new EventHandler<ItemPropertyChangedEventArgs<CategoryRelation>>(categoryRepository_ModifiedRelations);
			categoryRepository.RemovingRelations -= new EventHandler<ItemEventArgs<CategoryRelation>>(categoryRepository_RemovingRelations);
			categoryRepository.RemovedRelations -= new EventHandler<ItemEventArgs<CategoryRelation>>(categoryRepository_RemovedRelations);

			// The prepared commands are released before base.Dispose(disposing) is called, which
			// is the last step.
			addCommand.Dispose();
			addDataCommand.Dispose();
			loadDataCommand.Dispose();
			updateDataCommand.Dispose();
			removeDataCommand.Dispose();

			addEmailCommand.Dispose();
			loadEmailCommand.Dispose();

			addHomepageCommand.Dispose();
			loadHomepageCommand.Dispose();

			addTelephoneCommand.Dispose();
			loadTelephoneCommand.Dispose();

			addAddressCommand.Dispose();
			loadAddressCommand.Dispose();

			addIMCommand.Dispose();
			loadIMCommand.Dispose();
			findContactBySpecificUinCommand.Dispose();
			findContactByIMIdCommand.Dispose();

			base.Dispose(disposing);
		}



		#region Sub-collections

		#region Email
		/// <summary>
		/// Stores each e-mail as a new child row of parentItem inside one transaction. The returned
		/// items are new DbContactEmail wrappers that carry the row ids SQLite assigned.
		/// targetList, if not null, receives them only after the commit succeeds. On any failure
		/// the transaction is rolled back and the exception rethrown, so OnModifiedItems is not
		/// raised, although OnModifyingItems already was. parentItem must be a
		/// DbContactRepositoryItem, because StoreEmail reads its Oid through that cast.
		/// </summary>
		public IEnumerable<ContactEmail> AddEmail(IContactRepositoryItem parentItem, IEnumerable<ContactEmail> items, List<ContactEmail> targetList)
		{
			// We need to lock in order to avoid beginning transaction while another one is being executed, because the transaction object is versioned with database connection object.
			lock (databaseConnection)
			{
				// Suspend the repository for stand-alone operation
				OnModifyingItems(this, new ItemPropertyChangedEventArgs<IContactRepositoryItem>(parentItem));
				// Start new transaction
				using (IDbTransaction dbTransaction = databaseConnection.BeginTransaction())
				{
					List<ContactEmail> addedList = new List<ContactEmail>();
					try
					{
						// items is enumerated exactly once, inside the transaction, so a lazy
						// sequence is evaluated while the connection lock is held.
						foreach (ContactEmail item in items)
						{
							DbContactRepositoryItem dbMessage = parentItem as DbContactRepositoryItem;
							addedList.Add(StoreEmail(dbMessage, item));
						}

						dbTransaction.Commit();

						if (targetList != null) targetList.AddRange(addedList);
					}
					catch (Exception)
					{
						dbTransaction.Rollback();
						throw;
					}
					OnModifiedItems(this, new ItemPropertyChangedEventArgs<IContactRepositoryItem>(parentItem));
					return addedList;
				}
			}
		}

		/// <summary>
		/// Reads all e-mail rows of one contact, in id order, into new DbContactEmail objects bound
		/// to parentItem. The lock stops another thread from replacing the shared command's
		/// parameters between Clear and ExecuteReader. A contact with no e-mails yields an empty
		/// list, never null.
		/// </summary>
		public List<ContactEmail> LoadEmails(IContactRepositoryItem parentItem)
		{
			List<ContactEmail> resultItems = new List<ContactEmail>();
			lock (databaseConnection)
			{
				loadEmailCommand.Parameters.Clear();

				// OID of target item
				Database.AddParameter(loadEmailCommand, "@parentId", parentItem.Oid);

				// Do the query
				using (IDataReader reader = loadEmailCommand.ExecuteReader())
				{
					// Load items from storage
					while (reader.Read())
					{
						// isPrimary is written from a bool and read back as an integer, where any
						// non-zero value means primary; the display name and address columns are
						// rebuilt into one MailAddress.
						resultItems.Add(new DbContactEmail((ulong)reader.GetInt64(ordinalEmailId), parentItem as DbContactRepositoryItem,
														   new MailClient.Mail.MailAddress(reader.GetString(ordinalEmailDisplayName), reader.GetString(ordinalEmailEmail)),
														   reader.GetString(ordinalEmailPurpose),
														   reader.GetString(ordinalEmailDescription),
														   reader.GetInt64(ordinalEmailIsPrimary) != 0));
					}
				}
			}
			return resultItems;
		}
		#endregion


		#region Homepages
		/// <summary>
		/// Same pattern as AddEmail, for web pages: one transaction, StoreHomepage for each item,
		/// targetList extended only after the commit, and modification events around the whole
		/// batch.
		/// </summary>
		public IEnumerable<ContactHomepage> AddHomepage(IContactRepositoryItem parentItem, IEnumerable<ContactHomepage> items, List<ContactHomepage> targetList)
		{
			// We need to lock in order to avoid beginning transaction while another one is being executed, because the transaction object is versioned with database connection object.
			lock (databaseConnection)
			{
				// Suspend the repository for stand-alone operation
				OnModifyingItems(this, new ItemPropertyChangedEventArgs<IContactRepositoryItem>(parentItem));
				// Start new transaction
				using (IDbTransaction dbTransaction = databaseConnection.BeginTransaction())
				{
					List<ContactHomepage> addedList = new List<ContactHomepage>();
					try
					{
						foreach (ContactHomepage item in items)
						{
							DbContactRepositoryItem dbMessage = parentItem as DbContactRepositoryItem;
							addedList.Add(StoreHomepage(dbMessage, item));
						}

						dbTransaction.Commit();

						if (targetList != null) targetList.AddRange(addedList);
					}
					catch (Exception)
					{
						dbTransaction.Rollback();
						throw;
					}
					OnModifiedItems(this, new ItemPropertyChangedEventArgs<IContactRepositoryItem>(parentItem));
					return addedList;
				}
			}
		}

		/// <summary>
		/// Returns the contact's web pages in insertion order; each DbContactHomepage keeps the row
		/// id that UpdateHomepage and RemoveHomepages later use to find its row.
		/// </summary>
		public List<ContactHomepage> LoadHomePages(IContactRepositoryItem parentItem)
		{
			List<ContactHomepage> resultItems = new List<ContactHomepage>();
			lock (databaseConnection)
			{
				loadHomepageCommand.Parameters.Clear();

				// OID of target item
				Database.AddParameter(loadHomepageCommand, "@parentId", parentItem.Oid);

				// Do the query
				using (IDataReader reader = loadHomepageCommand.ExecuteReader())
				{
					// Load items from storage
					while (reader.Read())
					{
						resultItems.Add(new DbContactHomepage((ulong)reader.GetInt64(ordinalHomepageId), parentItem as DbContactRepositoryItem,												   
														   reader.GetString(ordinalHomepageUrl),
														   reader.GetString(ordinalHomepagePurpose),
														   reader.GetString(ordinalHomepageDescription)));
					}
				}
			}
			return resultItems;
		}
		#endregion


		#region Telephones
		/// <summary>
		/// Same pattern as AddEmail, for phone numbers: all rows commit or roll back together, and
		/// the returned wrappers carry their new row ids.
		/// </summary>
		public IEnumerable<ContactTelephone> AddTelephone(IContactRepositoryItem parentItem, IEnumerable<ContactTelephone> items, List<ContactTelephone> targetList)
		{
			// We need to lock in order to avoid beginning transaction while another one is being executed, because the transaction object is versioned with database connection object.
			lock (databaseConnection)
			{
				// Suspend the repository for stand-alone operation
				OnModifyingItems(this, new ItemPropertyChangedEventArgs<IContactRepositoryItem>(parentItem));
				// Start new transaction
				using (IDbTransaction dbTransaction = databaseConnection.BeginTransaction())
				{
					List<ContactTelephone> addedList = new List<ContactTelephone>();
					try
					{
						foreach (ContactTelephone item in items)
						{
							DbContactRepositoryItem dbMessage = parentItem as DbContactRepositoryItem;
							addedList.Add(StoreTelephone(dbMessage, item));
						}

						dbTransaction.Commit();

						if (targetList != null) targetList.AddRange(addedList);
					}
					catch (Exception)
					{
						dbTransaction.Rollback();
						throw;
					}
					OnModifiedItems(this, new ItemPropertyChangedEventArgs<IContactRepositoryItem>(parentItem));
					return addedList;
				}
			}
		}

		/// <summary>
		/// Prefix, number and suffix are stored in separate columns and handed back separately;
		/// isPrimary is decoded as a non-zero integer.
		/// </summary>
		public List<ContactTelephone> LoadTelephones(IContactRepositoryItem parentItem)
		{
			List<ContactTelephone> resultItems = new List<ContactTelephone>();
			lock (databaseConnection)
			{
				loadTelephoneCommand.Parameters.Clear();

				// OID of target item
				Database.AddParameter(loadTelephoneCommand, "@parentId", parentItem.Oid);

				// Do the query
				using (IDataReader reader = loadTelephoneCommand.ExecuteReader())
				{
					// Load items from storage
					while (reader.Read())
					{
						resultItems.Add(new DbContactTelephone((ulong)reader.GetInt64(ordinalTelephoneId), parentItem as DbContactRepositoryItem,
														   reader.GetString(ordinalTelephonePrefix),
														   reader.GetString(ordinalTelephoneTelephone),
														   reader.GetString(ordinalTelephoneSuffix),
														   reader.GetString(ordinalTelephonePurpose),
														   reader.GetString(ordinalTelephoneDescription),
														   reader.GetInt64(ordinalTelephoneIsPrimary) != 0));
					}
				}
			}
			return resultItems;
		}
		#endregion
		
		#region Addresses
		/// <summary>
		/// Same pattern as AddEmail, for postal addresses; StoreAddress writes each row and returns
		/// its wrapper with the new id.
		/// </summary>
		public IEnumerable<ContactAddress> AddAddress(IContactRepositoryItem parentItem, IEnumerable<ContactAddress> items, List<ContactAddress> targetList)
		{
			// We need to lock in order to avoid beginning transaction while another one is being executed, because the transaction object is versioned with database connection object.
			lock (databaseConnection)
			{
				// Suspend the repository for stand-alone operation
				OnModifyingItems(this, new ItemPropertyChangedEventArgs<IContactRepositoryItem>(parentItem));
				// Start new transaction
				using (IDbTransaction dbTransaction = databaseConnection.BeginTransaction())
				{
					List<ContactAddress> addedList = new List<ContactAddress>();
					try
					{
						foreach (ContactAddress item in items)
						{
							DbContactRepositoryItem dbMessage = parentItem as DbContactRepositoryItem;
							addedList.Add(StoreAddress(dbMessage, item));
						}

						dbTransaction.Commit();

						if (targetList != null) targetList.AddRange(addedList);
					}
					catch (Exception)
					{
						dbTransaction.Rollback();
						throw;
					}
					OnModifiedItems(this, new ItemPropertyChangedEventArgs<IContactRepositoryItem>(parentItem));
					return addedList;
				}
			}
		}

		/// <summary>
		/// Every address column, geo included, is read with GetString, so each row's text columns
		/// are expected to hold text rather than NULL.
		/// </summary>
		public List<ContactAddress> LoadAddresses(IContactRepositoryItem parentItem)
		{
			List<ContactAddress> resultItems = new List<ContactAddress>();
			lock (databaseConnection)
			{
				loadAddressCommand.Parameters.Clear();

				// OID of target item
				Database.AddParameter(loadAddressCommand, "@parentId", parentItem.Oid);

				// Do the query
				using (IDataReader reader = loadAddressCommand.ExecuteReader())
				{
					// Load items from storage
					while (reader.Read())
					{
						resultItems.Add(new DbContactAddress((ulong)reader.GetInt64(ordinalAddressId), parentItem as DbContactRepositoryItem,
														   reader.GetString(ordinalAddressMailingName),
														   reader.GetString(ordinalAddressStreet),
														   reader.GetString(ordinalAddressCity),
														   reader.GetString(ordinalAddressCounty),
														   reader.GetString(ordinalAddressCountry),
														   reader.GetString(ordinalAddressZip),
														   reader.GetString(ordinalAddressPurpose),
														   reader.GetString(ordinalAddressDescription),
														   reader.GetString(ordinalAddressGeo),
														   reader.GetInt64(ordinalAddressIsPrimary) != 0));
					
					}
				}
			}
			return resultItems;
		}
		#endregion
		#region ContactIM
		/// <summary>
		/// Like the other Add methods, but StoreIM may also write an avatar blob through
		/// StoreProperty. StoreProperty takes the same lock again, which Monitor allows on the same
		/// thread, so the blob becomes part of the same commit or rollback.
		/// </summary>
		public IEnumerable<ContactIM> AddIM(IContactRepositoryItem parentItem, IEnumerable<ContactIM> items, List<ContactIM> targetList)
		{
			// We need to lock in order to avoid beginning transaction while another one is being executed, because the transaction object is versioned with database connection object.
			lock (databaseConnection)
			{
				// Suspend the repository for stand-alone operation
				OnModifyingItems(this, new ItemPropertyChangedEventArgs<IContactRepositoryItem>(parentItem));
				// Start new transaction
				using (IDbTransaction dbTransaction = databaseConnection.BeginTransaction())
				{
					List<ContactIM> addedList = new List<ContactIM>();
					try
					{
						foreach (ContactIM item in items)
						{
							DbContactRepositoryItem dbMessage = parentItem as DbContactRepositoryItem;
							addedList.Add(StoreIM(dbMessage, item));
						}

						dbTransaction.Commit();

						if (targetList != null) targetList.AddRange(addedList);
					}
					catch (Exception)
					{
						dbTransaction.Rollback();
						throw;
					}
					OnModifiedItems(this, new ItemPropertyChangedEventArgs<IContactRepositoryItem>(parentItem));
					return addedList;
				}
			}
		}

		/// <summary>
		/// Online status is not stored, so every loaded entry starts as OnlineStatus.Unknown. The
		/// avatar image is passed as null and only its hash comes from the row, where a NULL column
		/// becomes null. imType is the integer that StoreIM wrote from the IMType enum.
		/// </summary>
		public List<ContactIM> LoadIM(IContactRepositoryItem parentItem)
		{
			List<ContactIM> resultItems = new List<ContactIM>();
			lock (databaseConnection)
			{
				loadIMCommand.Parameters.Clear();

				// OID of target item
				Database.AddParameter(loadIMCommand, "@parentId", parentItem.Oid);

				// Do the query
				using (IDataReader reader = loadIMCommand.ExecuteReader())
				{
					// Load items from storage
					while (reader.Read())
					{
						resultItems.Add(new DbContactIM((ulong)reader.GetInt64(ordinalIMId), parentItem as DbContactRepositoryItem,
														   reader.GetString(ordinalIMDisplayName),
														   (IMType)reader.GetInt64(ordinalIMImType),
														   reader.GetString(ordinalIMUin),
														   reader.GetString(ordinalIMUri),
														   reader.GetString(ordinalIMSpecificUin),
														   reader.GetString(ordinalIMBoundAccount),
														   OnlineStatus.Unknown,
														   reader.GetString(ordinalIMPurpose),
														   reader.GetString(ordinalIMDescription),
														   null,
														   reader.IsDBNull(ordinalIMAvatarHash) ? null : reader.GetString(ordinalIMAvatarHash)
														   ));
					}
				}
			}
			return resultItems;
		}
		#endregion
		#endregion

		/// <summary>
		/// Builds one contact from the current row of a reader over contact_index.ContactItems,
		/// using the ordinals fixed in the constructor. Child collections, image, card and
		/// categories are passed as null here; the Load* methods and LoadProperty read those
		/// separately by the contact's id. Integer columns are read as Int64 and cast to the enum
		/// and ulong types that Store wrote.
		/// </summary>
		protected override IContactRepositoryItem Load(IDataReader reader)
		{
			try
			{
			#region Load main item
			DbContactRepositoryItem result = new DbContactRepositoryItem((ulong)reader.GetInt64(ordinalId), this, categoryRepository,
															// object flags
															(ContactObjectFlags)reader.GetInt64(ordinalFlags),
															// type
															(ContactType)reader.GetInt64(ordinalType),
															// gender
															(Gender)reader.GetInt64(ordinalGender),
															// birthday
															reader.GetDateTime(ordinalBirthday),
															// name
															new ContactName(reader.GetString(ordinalPrefix), reader.GetString(ordinalFirstName), reader.GetString(ordinalMiddleName), reader.GetString(ordinalLastName), reader.GetString(ordinalSuffix), reader.GetString(ordinalDisplayName), reader.GetString(ordinalNickName), reader.GetString(ordinalInitials), reader.GetString(ordinalSalutation)),
															// file as
															reader.GetString(ordinalFileAs),
															// listLabel
															reader.GetString(ordinalListSubscribe), reader.GetString(ordinalListUnsubscribe), reader.GetString(ordinalListHelp),
															// Email
															null,
															// homepages
															null,
															// telephones
															null,
															// Physical addresses
															null,
															// instantMessengers
															null,
															// comment, description
															reader.GetString(ordinalComment), reader.GetString(ordinalDescription),
															// organization
															reader.GetString(ordinalOrganization),
															// title
															reader.GetString(ordinalTitle),
															// languageList
															new List<string>(LoadStringArray(reader.GetString(ordinalLanguageList))),
															// image
															null,
															// card
															null,
															// assistant's name and phone
															reader.GetString(ordinalAssistantsName), reader.GetString(ordinalAssistantsPhone),
															// manager name and phone
															reader.GetString(ordinalManagersName), reader.GetString(ordinalManagersPhone),
															// referred by, spouse 
															reader.GetString(ordinalReferredBy), reader.GetString(ordinalSpouse),
															// children, anniversary
															reader.GetString(ordinalChildren), reader.GetDateTime(ordinalAnniversary),
															// hobbies
															reader.GetString(ordinalHobbies),
															// department
															reader.GetString(ordinalDepartment),
															// created
															reader.GetDateTime(ordinalCreated),
															// updated
															reader.GetDateTime(ordinalUpdated),
															// profession
															reader.GetString(ordinalProfession),
															// office
															reader.GetString(ordinalOffice),
															// bankAccount
															reader.GetString(ordinalBankAccount),
															// account
															reader.GetString(ordinalAccount),
															// folder
															(ulong)reader.GetInt64(ordinalFolder),
															// Unique id
															(((reader["UniqueId"] is DBNull) ? null : reader["UniqueId"])),
															// Version id
															(((reader["VersionId"] is DBNull) ? null : reader["VersionId"])),
															// sync flags
															(ulong)reader.GetInt64(ordinalSyncFlags),
															// old folder
															(ulong)reader.GetInt64(ordinalSyncFolder),
															// class
															ScheduleClass.FromString(reader.GetString(ordinalClass)),
															// categories
															null);
			
			#endregion

			return result;
			}
			catch (InvalidCastException invalidCast)
			{
				// When a column holds a value of another type, each column is read again one by
				// one to find which read fails. The failing ordinal's name is added to the
				// exception's Data under the key "ordinal", and the original exception is rethrown
				// with its stack trace intact.
				try { reader.GetInt64(ordinalFlags); }
				catch { invalidCast.Data.Add("ordinal", "ordinalFlags"); }
				try { reader.GetInt64(ordinalType); }
				catch { invalidCast.Data.Add("ordinal", "ordinalType"); }
				try { reader.GetInt64(ordinalGender); }
				catch { invalidCast.Data.Add("ordinal", "ordinalGender"); }
				try { reader.GetDateTime(ordinalBirthday); }
				catch { invalidCast.Data.Add("ordinal", "ordinalBirthday"); }
				try { reader.GetString(ordinalPrefix); }
				catch { invalidCast.Data.Add("ordinal", "ordinalPrefix"); }
				try { reader.GetString(ordinalFirstName); }
				catch { invalidCast.Data.Add("ordinal", "ordinalFirstName"); }
				try { reader.GetString(ordinalMiddleName); }
				catch { invalidCast.Data.Add("ordinal", "ordinalMiddleName"); }
				try { reader.GetString(ordinalLastName); }
				catch { invalidCast.Data.Add("ordinal", "ordinalLastName"); }
				try { reader.GetString(ordinalSuffix); }
				catch { invalidCast.Data.Add("ordinal", "ordinalSuffix"); }
				try { reader.GetString(ordinalDisplayName); }
				catch { invalidCast.Data.Add("ordinal", "ordinalDisplayName"); }
				try { reader.GetString(ordinalNickName); }
				catch { invalidCast.Data.Add("ordinal", "ordinalNickName"); }
				try { reader.GetString(ordinalInitials); }
				catch { invalidCast.Data.Add("ordinal", "ordinalInitials"); }
				try { reader.GetString(ordinalSalutation); }
				catch { invalidCast.Data.Add("ordinal", "ordinalSalutation"); }
				try { reader.GetString(ordinalFileAs); }
				catch { invalidCast.Data.Add("ordinal", "ordinalFileAs"); }
				try { reader.GetString(ordinalListSubscribe); }
				catch { invalidCast.Data.Add("ordinal", "ordinalListSubscribe"); }
				try { reader.GetString(ordinalListUnsubscribe); }
				catch { invalidCast.Data.Add("ordinal", "ordinalListUnsubscribe"); }
				try { reader.GetString(ordinalListHelp); }
				catch { invalidCast.Data.Add("ordinal", "ordinalListHelp"); }
				try { reader.GetString(ordinalComment); }
				catch { invalidCast.Data.Add("ordinal", "ordinalComment"); }
				try { reader.GetString(ordinalDescription); }
				catch { invalidCast.Data.Add("ordinal", "ordinalDescription"); }
				try { reader.GetString(ordinalOrganization); }
				catch { invalidCast.Data.Add("ordinal", "ordinalOrganization"); }
				try { reader.GetString(ordinalTitle); }
				catch { invalidCast.Data.Add("ordinal", "ordinalTitle"); }
				try { reader.GetString(ordinalLanguageList); }
				catch { invalidCast.Data.Add("ordinal", "ordinalLanguageList"); }
				try { reader.GetString(ordinalAssistantsName); }
				catch { invalidCast.Data.Add("ordinal", "ordinalAssistantsName"); }
				try { reader.GetString(ordinalAssistantsPhone); }
				catch { invalidCast.Data.Add("ordinal", "ordinalAssistantsPhone"); }
				try { reader.GetString(ordinalManagersName); }
				catch { invalidCast.Data.Add("ordinal", "ordinalManagersName"); }
				try { reader.GetString(ordinalManagersPhone); }
				catch { invalidCast.Data.Add("ordinal", "ordinalManagersPhone"); }
				try { reader.GetString(ordinalReferredBy); }
				catch { invalidCast.Data.Add("ordinal", "ordinalReferredBy"); }
				try { reader.GetString(ordinalSpouse); }
				catch { invalidCast.Data.Add("ordinal", "ordinalSpouse"); }
				try { reader.GetString(ordinalChildren); }
				catch { invalidCast.Data.Add("ordinal", "ordinalChildren"); }
				try { reader.GetDateTime(ordinalAnniversary); }
				catch { invalidCast.Data.Add("ordinal", "ordinalAnniversary"); }
				try { reader.GetString(ordinalHobbies); }
				catch { invalidCast.Data.Add("ordinal", "ordinalHobbies"); }
				try { reader.GetString(ordinalDepartment); }
				catch { invalidCast.Data.Add("ordinal", "ordinalDepartment"); }
				try { reader.GetDateTime(ordinalCreated); }
				catch { invalidCast.Data.Add("ordinal", "ordinalCreated"); }
				try { reader.GetDateTime(ordinalUpdated); }
				catch { invalidCast.Data.Add("ordinal", "ordinalUpdated"); }
				try { reader.GetString(ordinalProfession); }
				catch { invalidCast.Data.Add("ordinal", "ordinalProfession"); }
				try { reader.GetString(ordinalOffice); }
				catch { invalidCast.Data.Add("ordinal", "ordinalOffice"); }
				try { reader.GetString(ordinalBankAccount); }
				catch { invalidCast.Data.Add("ordinal", "ordinalBankAccount"); }
				try { reader.GetString(ordinalAccount); }
				catch { invalidCast.Data.Add("ordinal", "ordinalAccount"); }
				try { reader.GetInt64(ordinalFolder); }
				catch { invalidCast.Data.Add("ordinal", "ordinalFolder"); }
				try { reader.GetInt64(ordinalSyncFlags); }
				catch { invalidCast.Data.Add("ordinal", "ordinalSyncFlags"); }
				try { reader.GetInt64(ordinalSyncFolder); }
				catch { invalidCast.Data.Add("ordinal", "ordinalSyncFolder"); }
				try { reader.GetString(ordinalClass); }
				catch { invalidCast.Data.Add("ordinal", "ordinalClass"); }

				throw;
			}
		}

		#region Sub-items

		#region Data
		/// <summary>
		/// Returns the blob stored for (itemId, propertyName, propertyId), or null when no row
		/// matches, because ExecuteScalar yields null and the as-cast passes it through; a value
		/// that is not a byte array also comes back as null. Store uses the names "card" and
		/// "avatar" with an empty propertyId, and StoreIM uses "avatarIM" with the messenger row id
		/// as text.
		/// </summary>
		public byte[] LoadProperty(ulong itemId, string propertyName, string propertyId)
		{
			lock (databaseConnection)
			{
				loadDataCommand.Parameters.Clear();
				Database.AddParameter(loadDataCommand, "@id", itemId);
				Database.AddParameter(loadDataCommand, "@propertyName", propertyName);
				Database.AddParameter(loadDataCommand, "@propertyId", propertyId);

				return loadDataCommand.ExecuteScalar() as byte[];
			}
		}

		/// <summary>
		/// Upserts a blob: it first tries an UPDATE of the keyed row and inserts a new row only
		/// when that update touched zero rows. For example, the first call for a contact's card
		/// updates nothing and inserts; a later call updates the one existing row and skips the
		/// insert. It takes the connection lock but no transaction, so a caller that needs
		/// atomicity must wrap it in its own.
		/// </summary>
		public void StoreProperty(ulong itemId, string propertyName, string propertyId, byte[] propertyData)
		{
			lock (databaseConnection)
			{
				updateDataCommand.Parameters.Clear();
				Database.AddParameter(updateDataCommand, "@id", itemId);
				Database.AddParameter(updateDataCommand, "@propertyName", propertyName);
				Database.AddParameter(updateDataCommand, "@propertyId", propertyId);
				Database.AddParameter(updateDataCommand, "@properties", propertyData);

				if (updateDataCommand.ExecuteNonQuery() == 0)
				{
					addDataCommand.Parameters.Clear();
					Database.AddParameter(addDataCommand, "@id", itemId);
					Database.AddParameter(addDataCommand, "@propertyName", propertyName);
					Database.AddParameter(addDataCommand, "@propertyId", propertyId);
					Database.AddParameter(addDataCommand, "@properties", propertyData);
					addDataCommand.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Deletes the keyed blob; a missing row is not an error, because ExecuteNonQuery then
		/// simply affects zero rows.
		/// </summary>
		public void RemoveProperty(ulong itemId, string propertyName, string propertyId)
		{
			lock (databaseConnection)
			{
				removeDataCommand.Parameters.Clear();
				Database.AddParameter(removeDataCommand, "@id", itemId);
				Database.AddParameter(removeDataCommand, "@propertyName", propertyName);
				Database.AddParameter(removeDataCommand, "@propertyId", propertyId);
				removeDataCommand.ExecuteNonQuery();
			}
		}

		#endregion


		#region Email
		/// <summary>
		/// Inserts one e-mail row under parentItem.Oid and returns a DbContactEmail wrapping the
		/// given item with the new row id. It takes no lock and starts no transaction itself;
		/// AddEmail calls it under its lock and transaction, and Store calls it for each e-mail of
		/// a new contact.
		/// </summary>
		protected ContactEmail StoreEmail(DbContactRepositoryItem parentItem, ContactEmail email)
		{
			addEmailCommand.Parameters.Clear();

			Database.AddParameter(addEmailCommand, "@parentId", parentItem.Oid);
			Database.AddParameter(addEmailCommand, "@email", email.Email.Address);
			Database.AddParameter(addEmailCommand, "@displayName", email.Email.Name);
			Database.AddParameter(addEmailCommand, "@purpose", email.Purpose);
			Database.AddParameter(addEmailCommand, "@description", email.Description);
			Database.AddParameter(addEmailCommand, "@isPrimary", email.IsPrimary);

			// The insert's trailing SELECT last_insert_rowid() returns a 64-bit integer, which is
			// unboxed as long and then cast to the ulong Oid.
			long id = (long)addEmailCommand.ExecuteScalar();
			return new DbContactEmail((ulong)id, parentItem, email);
		}
		#endregion
		#region Homepages
		/// <summary>
		/// Inserts one web page row for the parent and returns its wrapper with the new row id;
		/// like StoreEmail, it relies on the caller for locking and transactions.
		/// </summary>
		protected ContactHomepage StoreHomepage(DbContactRepositoryItem parentItem, ContactHomepage homePage)
		{
			addHomepageCommand.Parameters.Clear();

			Database.AddParameter(addHomepageCommand, "@parentId", parentItem.Oid);
			Database.AddParameter(addHomepageCommand, "@url", homePage.Url);
			Database.AddParameter(addHomepageCommand, "@purpose", homePage.Purpose);
			Database.AddParameter(addHomepageCommand, "@description", homePage.Description);

			long id = (long)addHomepageCommand.ExecuteScalar();
			return new DbContactHomepage((ulong)id, parentItem, homePage);
		}
		#endregion
		#region Telephones
		/// <summary>
		/// Inserts one phone row, keeping prefix, number and suffix in separate columns, and
		/// returns its wrapper with the new row id.
		/// </summary>
		protected ContactTelephone StoreTelephone(DbContactRepositoryItem parentItem, ContactTelephone telephone)
		{
			addTelephoneCommand.Parameters.Clear();

			Database.AddParameter(addTelephoneCommand, "@parentId", parentItem.Oid);
			Database.AddParameter(addTelephoneCommand, "@prefix", telephone.Prefix);
			Database.AddParameter(addTelephoneCommand, "@telephone", telephone.Telephone);
			Database.AddParameter(addTelephoneCommand, "@suffix", telephone.Suffix);
			Database.AddParameter(addTelephoneCommand, "@purpose", telephone.Purpose);
			Database.AddParameter(addTelephoneCommand, "@description", telephone.Description);
			Database.AddParameter(addTelephoneCommand, "@isPrimary", telephone.IsPrimary);

			long id = (long)addTelephoneCommand.ExecuteScalar();
			return new DbContactTelephone((ulong)id, parentItem, telephone);
		}
		#endregion

		#region Adresses
		/// <summary>
		/// Stores a new contact address to database.
		/// </summary>
		/// <param name="parentItem">Contact the address belongs to.</param>
		/// <param name="address">Address to store.</param>
		/// <returns>The stored address.</returns>
		protected ContactAddress StoreAddress(DbContactRepositoryItem parentItem, ContactAddress address)
		{
			addAddressCommand.Parameters.Clear();

			Database.AddParameter(addAddressCommand, "@parentId", parentItem.Oid);
			Database.AddParameter(addAddressCommand, "@mailingName", address.MailingName);
			Database.AddParameter(addAddressCommand, "@street", address.Street);
			Database.AddParameter(addAddressCommand, "@city", address.City);
			Database.AddParameter(addAddressCommand, "@county", address.County);
			Database.AddParameter(addAddressCommand, "@country", address.Country);
			Database.AddParameter(addAddressCommand, "@zip", address.Zip);
			Database.AddParameter(addAddressCommand, "@purpose", address.Purpose);
			Database.AddParameter(addAddressCommand, "@description", address.Description);
			Database.AddParameter(addAddressCommand, "@geo", address.GEO);
			Database.AddParameter(addAddressCommand, "@isPrimary", address.IsPrimary);

			long id = (long)addAddressCommand.ExecuteScalar();
			return new DbContactAddress((ulong)id, parentItem, address);
		}
		#endregion
		#region IM
		/// <summary>
		/// Inserts one messenger row, storing the IM type as its long value, which LoadIM casts
		/// back to IMType. When the entry carries an avatar image, the image is encoded as PNG and
		/// saved as blob "avatarIM". The blob is keyed by the contact's Oid, with the new messenger
		/// row id in decimal text as propertyId, which is the key RemoveIM deletes later.
		/// </summary>
		protected ContactIM StoreIM(DbContactRepositoryItem parentItem, ContactIM im)
		{
			addIMCommand.Parameters.Clear();

			Database.AddParameter(addIMCommand, "@parentId", parentItem.Oid);
			Database.AddParameter(addIMCommand, "@displayName", im.DisplayName);
			Database.AddParameter(addIMCommand, "@imType", (long)im.IMType);
			Database.AddParameter(addIMCommand, "@uin", im.Uin);
			Database.AddParameter(addIMCommand, "@uri", im.Uri);
			Database.AddParameter(addIMCommand, "@specificUin", im.SpecificUin);
			Database.AddParameter(addIMCommand, "@boundAccount", im.BoundAccountId);
			Database.AddParameter(addIMCommand, "@purpose", im.Purpose);
			Database.AddParameter(addIMCommand, "@description", im.Description);
			Database.AddParameter(addIMCommand, "@avatarHash", im.AvatarHash);


			long id = (long)addIMCommand.ExecuteScalar();

			if (im.Avatar != null)
			{
				MemoryStream stream = new MemoryStream();
				im.Avatar.Save(stream, ImageFormat.Png);
				StoreProperty(parentItem.Oid, "avatarIM", ((ulong)id).ToString(), stream.GetBuffer());
			}
			return new DbContactIM((ulong)id, parentItem, im);
		}
		#endregion

		#endregion

		/// <summary>
		/// Inserts a new contact and all its parts. The main row goes first, because its row id
		/// becomes the Oid that every dependent row and blob refers to. Then come the card and
		/// avatar blobs, the five child collections and finally the category relations. The
		/// returned DbContactRepositoryItem wraps the given contact with the new Oid. The wrappers
		/// returned by the Store* child methods are not kept here.
		/// </summary>
		protected override IContactRepositoryItem Store(IContactRepositoryItem contact)
		{
			addCommand.Parameters.Clear();

			// UniqueId and VersionId may be null; Load turns a NULL column back into null.
			Database.AddParameter(addCommand, "@uniqueId", contact.UniqueId);
			Database.AddParameter(addCommand, "@versionId", contact.VersionId);
			Database.AddParameter(addCommand, "@syncFlags", contact.SynchronizationFlags);
			Database.AddParameter(addCommand, "@folder", contact.FolderId);
			// OldFolderId goes to the syncFolder column, which Load passes back as the old folder.
			Database.AddParameter(addCommand, "@syncFolder", contact.OldFolderId);

			Database.AddParameter(addCommand, "@type", (long)contact.Type);

			Database.AddParameter(addCommand, "@account", contact.AccountId);
			// Enum values such as type and flags are written as long, matching the Int64 reads in
			// Load.
			Database.AddParameter(addCommand, "@flags", (long)contact.Flags);

			Database.AddParameter(addCommand, "@gender", contact.Gender);
			Database.AddParameter(addCommand, "@birthday", contact.Birthday);

			Database.AddParameter(addCommand, "@salutation", contact.Name.Salutation);
			Database.AddParameter(addCommand, "@firstName", contact.Name.FirstName);
			Database.AddParameter(addCommand, "@middleName", contact.Name.MiddleName);
			Database.AddParameter(addCommand, "@lastName", contact.Name.LastName);
			Database.AddParameter(addCommand, "@suffix", contact.Name.Suffix);
			Database.AddParameter(addCommand, "@displayName", contact.Name.DisplayName);
			Database.AddParameter(addCommand, "@nickName", contact.Name.NickName);
			Database.AddParameter(addCommand, "@initials", contact.Name.Initials);

			Database.AddParameter(addCommand, "@fileAs", contact.FileAs);

			Database.AddParameter(addCommand, "@listSubscribe", contact.ListSubscribe);
			Database.AddParameter(addCommand, "@listUnsubscribe", contact.ListUnsubscribe);
			Database.AddParameter(addCommand, "@listHelp", contact.ListHelp);

			Database.AddParameter(addCommand, "@comment", contact.Comment);
			Database.AddParameter(addCommand, "@description", contact.Description);
			Database.AddParameter(addCommand, "@organization", contact.Organization);
			Database.AddParameter(addCommand, "@title", contact.Title);

			// The language list is stored as one comma-joined string; for example, ["en","de"]
			// becomes "en,de", which Load splits again through LoadStringArray.
			Database.AddParameter(addCommand, "@languageList", SaveStringArray(contact.LanguageList));

			Database.AddParameter(addCommand, "@prefix", contact.Name.Prefix);
			Database.AddParameter(addCommand, "assistantsName", contact.AssistantsName);
			Database.AddParameter(addCommand, "assistantsPhone", contact.AssistantsPhone);
			Database.AddParameter(addCommand, "managersName", contact.ManagersName);
			Database.AddParameter(addCommand, "managersPhone", contact.ManagersPhone);
			Database.AddParameter(addCommand, "referredBy", contact.ReferredBy);
			Database.AddParameter(addCommand, "spouse", contact.Spouse);
			Database.AddParameter(addCommand, "children", contact.Children);
			Database.AddParameter(addCommand, "anniversary", contact.Anniversary);
			Database.AddParameter(addCommand, "hobbies", contact.Hobbies);
			Database.AddParameter(addCommand, "department", contact.Department);

			Database.AddParameter(addCommand, "created", contact.Created);
			Database.AddParameter(addCommand, "updated", contact.Updated);

			Database.AddParameter(addCommand, "profession", contact.Profession);
			Database.AddParameter(addCommand, "office", contact.Office);
			Database.AddParameter(addCommand, "bankAccount", contact.BankAccount);

			// A missing class is stored as an empty string; Load passes this column to
			// ScheduleClass.FromString.
			Database.AddParameter(addCommand, "@class", contact.Class == null ? "" : contact.Class.ToString());

			ulong oid = (ulong)(long)addCommand.ExecuteScalar();
			// The card is stored as the UTF-8 bytes of its composed text, under the name "card"
			// with an empty propertyId.
			if (contact.Card != null) StoreProperty(oid, "card", "", System.Text.Encoding.UTF8.GetBytes(contact.Card.Compose()));
			if (contact.Avatar != null)
			{
				MemoryStream stream = new MemoryStream();
				contact.Avatar.Save(stream, ImageFormat.Png);
				StoreProperty(oid, "avatar", "", stream.GetBuffer());
			}

			// Children are stored against the new wrapper, so their parentId is the new Oid.
			DbContactRepositoryItem result = new DbContactRepositoryItem(oid, this, categoryRepository, contact);
			foreach (ContactEmail email in contact.Emails)
				StoreEmail(result, email);

			foreach (ContactHomepage homepage in contact.HomePages)
				StoreHomepage(result, homepage);

			foreach (ContactTelephone telephone in contact.Telephones)
				StoreTelephone(result, telephone);

			foreach (ContactAddress address in contact.Addresses)
				StoreAddress(result, address);

			foreach (ContactIM im in contact.InstantMessengers)
				StoreIM(result, im);

			// Category relations are kept by the category repository, keyed by the new item.
			categoryRepository.StoreRelations(result, contact.CategoryRelations);

			return result;
		}

		protected override void Update(IEnumerable<IContactRepositoryItem> contactItems, IEnumerable<string> propertyNames)
		{
			foreach (DbContactRepositoryItem contact in contactItems)
			{
				// A new command is built for each contact because its text depends on the property
				// list; the finally block disposes it even when a name is rejected.
				IDbCommand command = databaseConnection.CreateCommand();
				try
				{
					StringBuilder sb = new StringBuilder();
					foreach (string propertyName in propertyNames)
					{
						string pn = "@" + propertyName;
						sb.AppendFormat("{0}={1},", propertyName, pn);

						switch (propertyName)
						{
							case "uniqueId": Database.AddParameter(command, pn, contact.UniqueId); break;
							case "versionId": Database.AddParameter(command, pn, contact.VersionId); break;
							case "syncFlags": Database.AddParameter(command, pn, contact.SynchronizationFlags); break;
							case "folder": Database.AddParameter(command, pn, contact.FolderId); break;
							case "syncFolder": Database.AddParameter(command, pn, contact.OldFolderId); break;
							case "type": Database.AddParameter(command, pn, contact.Type); break;
							case "account": Database.AddParameter(command, pn, contact.AccountId); break;
							case "flags": Database.AddParameter(command, pn, (long)contact.Flags); break;

							case "gender": Database.AddParameter(command, pn, (long)contact.Gender); break;
							case "birthday": Database.AddParameter(command, pn, contact.Birthday); break;
							case "salutation": Database.AddParameter(command, pn, contact.Name.Salutation); break;
							case "firstName": Database.AddParameter(command, pn, contact.Name.FirstName); break;
							case "middleName": Database.AddParameter(command, pn, contact.Name.MiddleName); break;
							case "lastName": Database.AddParameter(command, pn, contact.Name.LastName); break;
							case "suffix": Database.AddParameter(command, pn, contact.Name.Suffix); break;
							case "displayName": Database.AddParameter(command, pn, contact.Name.DisplayName); break;
							case "nickName": Database.AddParameter(command, pn, contact.Name.NickName); break;
							case "initials": Database.AddParameter(command, pn, contact.Name.Initials); break;

							case "fileAs": Database.AddParameter(command, pn, contact.FileAs); break;

							case "listSubscribe": Database.AddParameter(command, pn, contact.ListSubscribe); break;
							case "listUnsubscribe": Database.AddParameter(command, pn, contact.ListUnsubscribe); break;
							case "listHelp": Database.AddParameter(command, pn, contact.ListHelp); break;

							case "comment": Database.AddParameter(command, pn, contact.Comment); break;
							case "description": Database.AddParameter(command, pn, contact.Description); break;
							case "organization": Database.AddParameter(command, pn, contact.Organization); break;
							case "title": Database.AddParameter(command, pn, contact.Title); break;

							case "languageList": Database.AddParameter(command, pn, SaveStringArray(contact.LanguageList)); break;

							case "prefix": Database.AddParameter(command, pn, contact.Name.Prefix); break;
							case "assistantsName": Database.AddParameter(command, pn, contact.AssistantsName); break;
							case "assistantsPhone": Database.AddParameter(command, pn, contact.AssistantsPhone); break;
							case "managersName": Database.AddParameter(command, pn, contact.ManagersName); break;
							case "managersPhone": Database.AddParameter(command, pn, contact.ManagersPhone); break;
							case "referredBy": Database.AddParameter(command, pn, contact.ReferredBy); break;
							case "spouse": Database.AddParameter(command, pn, contact.Spouse); break;
							case "children": Database.AddParameter(command, pn, contact.Children); break;
							case "anniversary": Database.AddParameter(command, pn, contact.Anniversary); break;
							case "hobbies": Database.AddParameter(command, pn, contact.Hobbies); break;
							case "department": Database.AddParameter(command, pn, contact.Department); break;

							case "created": Database.AddParameter(command, pn, contact.Created); break;
							case "updated": Database.AddParameter(command, pn, contact.Updated); break;

							case "profession": Database.AddParameter(command, pn, contact.Profession); break;
							case "office": Database.AddParameter(command, pn, contact.Office); break;
							case "bankAccount": Database.AddParameter(command, pn, contact.BankAccount); break;

							case "class": Database.AddParameter(command, pn, contact.Class == null ? "" : contact.Class.ToString()); break;

							default: throw new NotImplementedException("TODO_STORAGE");
						}
					}
					// At least one property name is required: with none the builder is empty, and
					// Remove with start index -1 throws ArgumentOutOfRangeException.
					sb.Remove(sb.Length - 1, 1);
					command.CommandText = string.Format("UPDATE " + indexTable + " SET {0} WHERE id=@id", sb.ToString());
					Database.AddParameter(command, "@id", contact.Oid);

					command.ExecuteNonQuery();
				}
				finally
				{
					if (command != null)
					{
						command.Dispose();
					}
				}
			}
		}


		#region Sub-collections
		/// <summary>
		/// Runs a per-item UPDATE of contact_index.ContactEmails, building the SET clause the same
		/// way as Update; "email" and "displayName" map to the address and the name of the item's
		/// MailAddress. Like Update, it needs at least one property name and rejects unknown ones.
		/// ModifyEmail calls it inside its transaction, and the lock here is simply re-entered by
		/// the same thread.
		/// </summary>
		protected void UpdateEmail(IEnumerable<ContactEmail> emailItems, IEnumerable<string> propertyNames)
		{
			// We need to lock in order to avoid beginning transaction while another one is being executed, because the transaction object is versioned with database connection object.
			lock (databaseConnection)
			{
				foreach (ContactEmail email in emailItems)
				{
					IDbCommand command = databaseConnection.CreateCommand();
					try
					{
						StringBuilder sb = new StringBuilder();
						foreach (string propertyName in propertyNames)
						{
							string pn = "@" + propertyName;
							sb.AppendFormat("{0}={1},", propertyName, pn);
							switch (propertyName)
							{
								case "email": Database.AddParameter(command, pn, email.Email.Address); break;
								case "displayName": Database.AddParameter(command, pn, email.Email.Name); break;
								case "purpose": Database.AddParameter(command, pn, email.Purpose); break;
								case "description": Database.AddParameter(command, pn, email.Description); break;
								case "isPrimary": Database.AddParameter(command, pn, email.IsPrimary); break;
								default: throw new NotImplementedException("TODO_STORAGE");
							}
						}
						sb.Remove(sb.Length - 1, 1);
						command.CommandText = string.Format("UPDATE contact_index.ContactEmails SET {0} WHERE id=@id", sb.ToString());
						Database.AddParameter(command, "@id", email.Oid);

						command.ExecuteNonQuery();
					}
					finally
					{
						if (command != null)
						{
							command.Dispose();
						}
					}
				}
			}
		}

		/// <summary>
		/// Per-item UPDATE of contact_index.ContactHomepages; only url, purpose and description are
		/// accepted, and any other name throws before the statement runs.
		/// </summary>
		protected void UpdateHomepage(IEnumerable<ContactHomepage> homepageItems, IEnumerable<string> propertyNames)
		{
			// We need to lock in order to avoid beginning transaction while another one is being executed, because the transaction object is versioned with database connection object.
			lock (databaseConnection)
			{
				foreach (ContactHomepage homepage in homepageItems)
				{
					IDbCommand command = databaseConnection.CreateCommand();
					try
					{
						StringBuilder sb = new StringBuilder();
						foreach (string propertyName in propertyNames)
						{
							string pn = "@" + propertyName;
							sb.AppendFormat("{0}={1},", propertyName, pn);
							switch (propertyName)
							{
								case "url": Database.AddParameter(command, pn, homepage.Url); break;
								case "purpose": Database.AddParameter(command, pn, homepage.Purpose); break;
								case "description": Database.AddParameter(command, pn, homepage.Description); break;
								default: throw new NotImplementedException("TODO_STORAGE");
							}
							
						}
						sb.Remove(sb.Length - 1, 1);
						command.CommandText = string.Format("UPDATE contact_index.ContactHomepages SET {0} WHERE id=@id", sb.ToString());
						Database.AddParameter(command, "@id", homepage.Oid);

						command.ExecuteNonQuery();
					}
					finally
					{
						if (command != null)
						{
							command.Dispose();
						}
					}
				}
			}
		}

		/// <summary>
		/// Per-item UPDATE of contact_index.ContactTelephones with the same clause building; the
		/// six listed columns are the only accepted names.
		/// </summary>
		protected void UpdateTelephone(IEnumerable<ContactTelephone> telephoneItems, IEnumerable<string> propertyNames)
		{
			// We need to lock in order to avoid beginning transaction while another one is being executed, because the transaction object is versioned with database connection object.
			lock (databaseConnection)
			{
				foreach (ContactTelephone telephone in telephoneItems)
				{
					IDbCommand command = databaseConnection.CreateCommand();
					try
					{
						StringBuilder sb = new StringBuilder();
						foreach (string propertyName in propertyNames)
						{
							string pn = "@" + propertyName;
							sb.AppendFormat("{0}={1},", propertyName, pn);
							switch (propertyName)
							{
								case "prefix": Database.AddParameter(command, pn, telephone.Prefix); break;
								case "telephone": Database.AddParameter(command, pn, telephone.Telephone); break;
								case "suffix": Database.AddParameter(command, pn, telephone.Suffix); break;
								case "purpose": Database.AddParameter(command, pn, telephone.Purpose); break;
								case "description": Database.AddParameter(command, pn, telephone.Description); break;
								case "isPrimary": Database.AddParameter(command, pn, telephone.IsPrimary); break;
								default: throw new NotImplementedException("TODO_STORAGE");
							}
							
						}
						sb.Remove(sb.Length - 1, 1);
						command.CommandText = string.Format("UPDATE contact_index.ContactTelephones SET {0} WHERE id=@id", sb.ToString());
						Database.AddParameter(command, "@id", telephone.Oid);

						command.ExecuteNonQuery();
					}
					finally
					{
						if (command != null)
						{
							command.Dispose();
						}
					}
				}
			}
		}

		/// <summary>
		/// Per-item UPDATE of contact_index.ContactAddresses; "geo" maps to the GEO property, and
		/// any other unlisted name throws NotImplementedException.
		/// </summary>
		protected void UpdateAddress(IEnumerable<ContactAddress> addressItems, IEnumerable<string> propertyNames)
		{
			// We need to lock in order to avoid beginning transaction while another one is being executed, because the transaction object is versioned with database connection object.
			lock (databaseConnection)
			{
				foreach (ContactAddress address in addressItems)
				{
					IDbCommand command = databaseConnection.CreateCommand();
					try
					{
						StringBuilder sb = new StringBuilder();
						foreach (string propertyName in propertyNames)
						{
							string pn = "@" + propertyName;
							sb.AppendFormat("{0}={1},", propertyName, pn);
							switch (propertyName)
							{
								case "mailingName": Database.AddParameter(command, pn, address.MailingName); break;
								case "street": Database.AddParameter(command, pn, address.Street); break;
								case "city": Database.AddParameter(command, pn, address.City); break;
								case "county": Database.AddParameter(command, pn, address.County); break;
								case "country": Database.AddParameter(command, pn, address.Country); break;
								case "zip": Database.AddParameter(command, pn, address.Zip); break;
								case "purpose": Database.AddParameter(command, pn, address.Purpose); break;
								case "description": Database.AddParameter(command, pn, address.Description); break;
								case "geo": Database.AddParameter(command, pn, address.GEO); break;
								case "isPrimary": Database.AddParameter(command, pn, address.IsPrimary); break;
								default: throw new NotImplementedException("TODO_STORAGE");
							}
						}
						sb.Remove(sb.Length - 1, 1);
						command.CommandText = string.Format("UPDATE contact_index.ContactAddresses SET {0} WHERE id=@id", sb.ToString());
						Database.AddParameter(command, "@id", address.Oid);

						command.ExecuteNonQuery();
					}
					finally
					{
						if (command != null)
						{
							command.Dispose();
						}
					}
				}
			}
		}
		#region ContactIM
		protected void UpdateIM(IEnumerable<ContactIM> imItems, IEnumerable<string> propertyNames)
		{
			// We need to lock in order to avoid beginning transaction while another one is being executed, because the transaction object is versioned with database connection object.
			lock (databaseConnection)
			{
				foreach (ContactIM im in imItems)
				{
					IDbCommand command = databaseConnection.CreateCommand();
					try
					{
						StringBuilder sb = new StringBuilder();
						foreach (string propertyName in propertyNames)
						{
							if (propertyName == "status")
							{
								// Status is not stored in database
								continue;
							}
							string pn = "@" + propertyName;
							sb.AppendFormat("{0}={1},", propertyName, pn);
							switch (propertyName)
							{
								case "displayName": Database.AddParameter(command, pn, im.DisplayName); break;
								case "imType": Database.AddParameter(command, pn, (long)im.IMType); break;
								case "uin": Database.AddParameter(command, pn, im.Uin); break;
								case "uri": Database.AddParameter(command, pn, im.Uri); break;
								case "specificUin": Database.AddParameter(command, pn, im.SpecificUin); break;
								case "boundAccount": Database.AddParameter(command, pn, im.BoundAccountId); break;
								case "purpose": Database.AddParameter(command, pn, im.Purpose); break;
								case "description": Database.AddParameter(command, pn, im.Description); break;
								case "avatarHash": Database.AddParameter(command, pn, im.AvatarHash); break;
								default: throw new NotImplementedException("TODO_STORAGE");
							}
						}
						if (sb.Length > 0)
						{
							sb.Remove(sb.Length - 1, 1);
							command.CommandText = string.Format("UPDATE contact_index.ContactIM SET {0} WHERE id=@id", sb.ToString());
							Database.AddParameter(command, "@id", im.Oid);

							command.ExecuteNonQuery();
						}
					}
					finally
					{
						if (command != null)
						{
							command.Dispose();
						}
					}

				}
			}
		}
		#endregion
		#endregion
		/// <summary>
		/// Deletes the dependent data of removed contacts after the base has handled their main
		/// rows: all blobs, then the rows of the five child tables whose parentId is in oidList,
		/// sent as one multi-statement batch. oidList is pasted into each IN (...) clause as text,
		/// so it must be a comma-separated list of numeric ids. Attachments and category relations
		/// are removed last, through their own repositories.
		/// </summary>
		protected override void RemoveOids<ST>(string oidList, IEnumerable<ST> items)
		{
			base.RemoveOids<ST>(oidList, items);
			using (IDbCommand command = databaseConnection.CreateCommand())
			{
				command.CommandText =
					"DELETE FROM contact_data.ContactItemContents WHERE id IN (" + oidList + ");" +
					"DELETE FROM contact_index.ContactEmails WHERE parentId IN (" + oidList + ");" +
					"DELETE FROM contact_index.ContactHomepages WHERE parentId IN (" + oidList + ");" +
					"DELETE FROM contact_index.ContactIM WHERE parentId IN (" + oidList + ");" +
					"DELETE FROM contact_index.ContactTelephones WHERE parentId IN (" + oidList + ");" +
					"DELETE FROM contact_index.ContactAddresses WHERE parentId IN (" + oidList + ");";

				// ExecuteScalar only runs the batch here; its result is not used.
				command.ExecuteScalar();
			}

			attachmentRepository.RemoveItemAttachments<ST>(items, AttachmentsItemType.Contact);
			categoryRepository.RemoveItemRelations<ST>(items);
		}


		#region Sub-collections
		#region Email
		/// <summary>
		/// Deletes child rows by Oid in one statement, inside its own transaction. It matches
		/// SQLite's oid, the rowid alias, which is the value last_insert_rowid() returned when each
		/// row was stored. For Oids 4 and 9 the text becomes "DELETE FROM table WHERE oid IN
		/// (4,9)". With no items the text still ends in "(", so nothing runs and the empty
		/// transaction is committed. The callers hold the connection lock.
		/// </summary>
		private void RemoveDependentItems<T>(string tableName, IEnumerable<T> items) where T : RepositoryItem
		{
			using (IDbTransaction dbTransaction = databaseConnection.BeginTransaction())
			{
				try
				{
					StringBuilder sbOids = new StringBuilder();
					sbOids.AppendFormat("DELETE FROM {0} WHERE oid IN (", tableName);
					foreach (T item in items)
					{
						sbOids.Append(item.Oid.ToString());
						sbOids.Append(',');
					}
					// The last character is ',' only if at least one Oid was appended; replacing
					// it with ')' closes the list.
					if (sbOids[sbOids.Length - 1] == ',')
					{
						sbOids[sbOids.Length - 1] = ')';
						using (IDbCommand command = databaseConnection.CreateCommand())
						{
							command.CommandText = sbOids.ToString();
							command.ExecuteNonQuery();
						}
					}
					dbTransaction.Commit();
				}
				catch (Exception)
				{
					dbTransaction.Rollback();
					throw;
				}
			}
		}

		/// <summary>
		/// Collects the distinct parent contacts of the e-mails, so the modification events name
		/// each affected contact once, then deletes the rows. Each element must be a
		/// DbContactEmail, since its parentItem field is read. Duplicate parents are detected with
		/// List.Contains.
		/// </summary>
		public void RemoveEmails(IEnumerable<ContactEmail> emails)
		{
			// We need to lock in order to avoid beginning transaction while another one is being executed, because the transaction object is versioned with database connection object.
			lock (databaseConnection)
			{
				List<IContactRepositoryItem> relatedContacts = new List<IContactRepositoryItem>();

				// Get the parent items
				foreach (DbContactEmail email in emails)
				{
					if (relatedContacts.Contains(email.parentItem) == false)
					{
						relatedContacts.Add(email.parentItem);
					}
				}

				OnModifyingItems(this, new ItemPropertyChangedEventArgs<IContactRepositoryItem>(relatedContacts));

				RemoveDependentItems<ContactEmail>("contact_index.ContactEmails", emails);

				OnModifiedItems(this, new ItemPropertyChangedEventArgs<IContactRepositoryItem>(relatedContacts));
			}
		}
		#endregion
		#region Homepages
		/// <summary>
		/// Same as RemoveEmails, for web pages: distinct parents are announced before and after the
		/// rows are deleted in one transaction.
		/// </summary>
		public void RemoveHomepages(IEnumerable<ContactHomepage> homepages)
		{
			// We need to lock in order to avoid beginning transaction while another one is being executed, because the transaction object is versioned with database connection object.
			lock (databaseConnection)
			{
				List<IContactRepositoryItem> relatedContacts = new List<IContactRepositoryItem>();

				// Get the parent items
				foreach (DbContactHomepage homepage in homepages)
				{
					if (relatedContacts.Contains(homepage.parentItem) == false)
					{
						relatedContacts.Add(homepage.parentItem);
					}
				}

				OnModifyingItems(this, new ItemPropertyChangedEventArgs<IContactRepositoryItem>(relatedContacts));

				RemoveDependentItems<ContactHomepage>("contact_index.ContactHomepages", homepages);

				OnModifiedItems(this, new ItemPropertyChangedEventArgs<IContactRepositoryItem>(relatedContacts));
			}
		}
		#endregion
		#region Telephones
		/// <summary>
		/// Same as RemoveEmails, for phone numbers; every element must be a DbContactTelephone.
		/// </summary>
		public void RemoveTelephones(IEnumerable<ContactTelephone> telephones)
		{
			// We need to lock in order to avoid beginning transaction while another one is being executed, because the transaction object is versioned with database connection object.
			lock (databaseConnection)
			{
				List<IContactRepositoryItem> relatedContacts = new List<IContactRepositoryItem>();

				// Get the parent items
				foreach (DbContactTelephone telephone in telephones)
				{
					if (relatedContacts.Contains(telephone.parentItem) == false)
					{
						relatedContacts.Add(telephone.parentItem);
					}
				}

				OnModifyingItems(this, new ItemPropertyChangedEventArgs<IContactRepositoryItem>(relatedContacts));

				RemoveDependentItems<ContactTelephone>("contact_index.ContactTelephones", telephones);

				OnModifiedItems(this, new ItemPropertyChangedEventArgs<IContactRepositoryItem>(relatedContacts));
			}
		}
		#endregion

		#region Addresses
		/// <summary>
		/// Same as RemoveEmails, for postal addresses; every element must be a DbContactAddress.
		/// </summary>
		public void RemoveAddresses(IEnumerable<ContactAddress> addresses)
		{
			// We need to lock in order to avoid beginning transaction while another one is being executed, because the transaction object is versioned with database connection object.
			lock (databaseConnection)
			{
				List<IContactRepositoryItem> relatedContacts = new List<IContactRepositoryItem>();

				// Get the parent items
				foreach (DbContactAddress address in addresses)
				{
					if (relatedContacts.Contains(address.parentItem) == false)
					{
						relatedContacts.Add(address.parentItem);
					}
				}

				OnModifyingItems(this, new ItemPropertyChangedEventArgs<IContactRepositoryItem>(relatedContacts));

				RemoveDependentItems<ContactAddress>("contact_index.ContactAddresses", addresses);

				OnModifiedItems(this, new ItemPropertyChangedEventArgs<IContactRepositoryItem>(relatedContacts));
			}
		}
		#endregion

		#region ContactIM
		/// <summary>
		/// Besides the rows, removes each messenger's avatar blob under the key StoreIM used:
		/// contact Oid, name "avatarIM" and the messenger's Oid. instantMessengers is enumerated
		/// twice, once for the parents and once for the avatar statements, so it must yield the
		/// same items both times. The avatar deletes run as one batch after OnModifiedItems,
		/// outside the RemoveDependentItems transaction.
		/// </summary>
		public void RemoveIM(IEnumerable<ContactIM> instantMessengers)
		{
			// We need to lock in order to avoid beginning transaction while another one is being executed, because the transaction object is versioned with database connection object.
			lock (databaseConnection)
			{
				// Get the parent items
				List<IContactRepositoryItem> relatedContacts = new List<IContactRepositoryItem>();
				foreach (DbContactIM im in instantMessengers)
				{
					if (relatedContacts.Contains(im.parentItem) == false)
					{
						relatedContacts.Add(im.parentItem);
					}
				}

				OnModifyingItems(this, new ItemPropertyChangedEventArgs<IContactRepositoryItem>(relatedContacts));

				RemoveDependentItems<ContactIM>("contact_index.ContactIM", instantMessengers);

				OnModifiedItems(this, new ItemPropertyChangedEventArgs<IContactRepositoryItem>(relatedContacts));

				StringBuilder deleteAvatarQuery = new StringBuilder();
				foreach (DbContactIM im in instantMessengers)
				{
					deleteAvatarQuery.AppendFormat("DELETE FROM contact_data.ContactItemContents WHERE id = {0} AND propertyName = \"avatarIM\" AND propertyId = {1};\n", im.parentItem.Oid, im.Oid);
				}

				// An empty sequence leaves the builder empty, so no command is sent.
				if (deleteAvatarQuery.Length > 0)
				{
					using (IDbCommand command = databaseConnection.CreateCommand())
					{
						command.CommandText = deleteAvatarQuery.ToString();
						command.ExecuteNonQuery();
					}
				}
			}
		}
		#endregion

		#endregion
		/// <summary>
		/// After the base invalidation, each item's store field is set to null, which detaches it
		/// from this repository; every item must be a DbContactRepositoryItem.
		/// </summary>
		protected override void Invalidate<ST>(IEnumerable<ST> items)
		{
			base.Invalidate<ST>(items);
			foreach (ST item in items)
			{
				IContactRepositoryItem dbItem = item;
				(dbItem as DbContactRepositoryItem).store = null;
			}
		}

		/// <summary>
		/// Translates query fields that have no column in ContactItems into SQL on related tables
		/// and returns true when it did; any other query goes to the base. "address" and
		/// "emailEmail" both match the email column of ContactEmails, "addressDisplayName" matches
		/// its displayName, and "imUin" matches the uin of ContactIM, each as an id IN (subquery)
		/// test. The operator and operand text come from QueryProcessor.
		/// </summary>
		protected override bool FindCallback(QueryCondition query, object context, out string processedQuery)
		{
			// Handle specific properties
			FieldQuery fieldQuery = query as FieldQuery;

			if (fieldQuery != null)
			{
				// Find in contact email
				if (string.Compare(fieldQuery.Name, "address", StringComparison.InvariantCulture) == 0)
				{
					processedQuery = string.Format("\"id\" IN (SELECT \"parentId\" from contact_index.\"ContactEmails\" WHERE \"email\"{0}{1})",
						MailClient.Storage.Query.Db.QueryProcessor.GetQueryOperator(fieldQuery),
						MailClient.Storage.Query.Db.QueryProcessor.GetQueryOperand(fieldQuery));
					return true;
				}
				// Find in contact email display name
				if (string.Compare(fieldQuery.Name, "addressDisplayName", StringComparison.InvariantCulture) == 0)
				{
					processedQuery = string.Format("\"id\" IN (SELECT \"parentId\" from contact_index.\"ContactEmails\" WHERE \"displayName\"{0}{1})",
						MailClient.Storage.Query.Db.QueryProcessor.GetQueryOperator(fieldQuery),
						MailClient.Storage.Query.Db.QueryProcessor.GetQueryOperand(fieldQuery));
					return true;
				}
				// Find in folder properties
				if (string.Compare(fieldQuery.Name, "folderFlags", StringComparison.InvariantCulture) == 0)
				{
					// For "folderFlags", the value is reused as a "flags" condition on
					// folders.Folders, and contacts match when their folder column is one of the
					// folder ids found there.
					string folderQuery = Query.Db.QueryProcessor.ConvertQuery(new FieldQuery("flags", fieldQuery.Value as string, fieldQuery.Match), null, null);
					string folderFlags = (fieldQuery.Value as string).Replace("\"", "");

					// We are looking for all contacs in folders where flags are set
					processedQuery = string.Format("\"folder\" IN (SELECT \"id\" FROM folders.Folders WHERE {0})", folderQuery);
					return true;
				}
				// Find in contact IM
				if (string.Compare(fieldQuery.Name, "imUin", StringComparison.InvariantCulture) == 0)
				{
					processedQuery = string.Format("\"id\" IN (SELECT \"parentId\" from contact_index.\"ContactIM\" WHERE \"uin\"{0}{1})",
						MailClient.Storage.Query.Db.QueryProcessor.GetQueryOperator(fieldQuery),
						MailClient.Storage.Query.Db.QueryProcessor.GetQueryOperand(fieldQuery));
					return true;
				}
				// Find in contact email
				if (string.Compare(fieldQuery.Name, "emailEmail", StringComparison.InvariantCulture) == 0)
				{
					processedQuery = string.Format("\"id\" IN (SELECT \"parentId\" from contact_index.\"ContactEmails\" WHERE \"email\"{0}{1})",
						MailClient.Storage.Query.Db.QueryProcessor.GetQueryOperator(fieldQuery),
						MailClient.Storage.Query.Db.QueryProcessor.GetQueryOperand(fieldQuery));
					return true;
				}
			}

			return base.FindCallback(query, context, out processedQuery);
		}

		/// <summary>
		/// Wraps UpdateEmail in a transaction under the connection lock. The same event args,
		/// holding parentItem and propertyNames, go to OnModifyingItems before the update and to
		/// OnModifiedItems after a successful commit. On failure the rollback is followed by a
		/// rethrow, and no Modified event is raised.
		/// </summary>
		public virtual void ModifyEmail(IContactRepositoryItem parentItem, IEnumerable<ContactEmail> items, IEnumerable<string> propertyNames)
		{
			// We need to lock in order to avoid beginning transaction while another one is being executed, because the transaction object is versioned with database connection object.
			lock (databaseConnection)
			{
				ItemPropertyChangedEventArgs<IContactRepositoryItem> eventArgs = new ItemPropertyChangedEventArgs<IContactRepositoryItem>(parentItem, propertyNames);
				// Suspend the repository for stand-alone operation
				OnModifyingItems(this, eventArgs);
				// Start new transaction
				using (IDbTransaction dbTransaction = databaseConnection.BeginTransaction())
				{
					try
					{
						UpdateEmail(items, propertyNames);
						dbTransaction.Commit();
					}
					catch
					{
						dbTransaction.Rollback();
						throw;
					}
					OnModifiedItems(this, eventArgs);
				}
			}
		}

		/// <summary>
		/// Same transaction and event pattern as ModifyEmail, with UpdateAddress doing the writes.
		/// </summary>
		public virtual void ModifyAddress(IContactRepositoryItem parentItem, IEnumerable<ContactAddress> items, IEnumerable<string> propertyNames)
		{
			// We need to lock in order to avoid beginning transaction while another one is being executed, because the transaction object is versioned with database connection object.
			lock (databaseConnection)
			{
				ItemPropertyChangedEventArgs<IContactRepositoryItem> eventArgs = new ItemPropertyChangedEventArgs<IContactRepositoryItem>(parentItem, propertyNames);
				// Suspend the repository for stand-alone operation
				OnModifyingItems(this, eventArgs);
				// Start new transaction
				using (IDbTransaction dbTransaction = databaseConnection.BeginTransaction())
				{
					try
					{
						UpdateAddress(items, propertyNames);
						dbTransaction.Commit();
					}
					catch
					{
						dbTransaction.Rollback();
						throw;
					}
					OnModifiedItems(this, eventArgs);
				}
			}
		}

		/// <summary>
		/// Same transaction and event pattern as ModifyEmail, with UpdateTelephone doing the
		/// writes.
		/// </summary>
		public virtual void ModifyTelephone(IContactRepositoryItem parentItem, IEnumerable<ContactTelephone> items, IEnumerable<string> propertyNames)
		{
			// We need to lock in order to avoid beginning transaction while another one is being executed, because the transaction object is versioned with database connection object.
			lock (databaseConnection)
			{
				ItemPropertyChangedEventArgs<IContactRepositoryItem> eventArgs = new ItemPropertyChangedEventArgs<IContactRepositoryItem>(parentItem, propertyNames);
				// Suspend the repository for stand-alone operation
				OnModifyingItems(this, eventArgs);
				// Start new transaction
				using (IDbTransaction dbTransaction = databaseConnection.BeginTransaction())
				{
					try
					{
						UpdateTelephone(items, propertyNames);
						dbTransaction.Commit();
					}
					catch
					{
						dbTransaction.Rollback();
						throw;
					}
					OnModifiedItems(this, eventArgs);
				}
			}
		}

		/// <summary>
		/// Same transaction and event pattern as ModifyEmail, with UpdateHomepage doing the writes.
		/// </summary>
		public virtual void ModifyHomepage(IContactRepositoryItem parentItem, IEnumerable<ContactHomepage> items, IEnumerable<string> propertyNames)
		{
			// We need to lock in order to avoid beginning transaction while another one is being executed, because the transaction object is versioned with database connection object.
			lock (databaseConnection)
			{
				ItemPropertyChangedEventArgs<IContactRepositoryItem> eventArgs = new ItemPropertyChangedEventArgs<IContactRepositoryItem>(parentItem, propertyNames);
				// Suspend the repository for stand-alone operation
				OnModifyingItems(this, eventArgs);
				// Start new transaction
				using (IDbTransaction dbTransaction = databaseConnection.BeginTransaction())
				{
					try
					{
						UpdateHomepage(items, propertyNames);
						dbTransaction.Commit();
					}
					catch
					{
						dbTransaction.Rollback();
						throw;
					}
					OnModifiedItems(this, eventArgs);
				}
			}
		}

		#region ContactIM
		/// <summary>
		/// Like the other Modify methods, except that a change naming only "status" skips the
		/// database, because status is kept only in memory; the events are still raised. For
		/// ["status"] statusModification stays true, while for ["status","uri"] the loop reaches
		/// "uri" and the update runs. An empty propertyNames also counts as status-only, so nothing
		/// is written and only the events fire.
		/// </summary>
		public virtual void ModifyIM(IContactRepositoryItem parentItem, IEnumerable<ContactIM> items, IEnumerable<string> propertyNames)
		{
			// We need to lock in order to avoid beginning transaction while another one is being executed, because the transaction object is versioned with database connection object.
			lock (databaseConnection)
			{
				ItemPropertyChangedEventArgs<IContactRepositoryItem> eventArgs = new ItemPropertyChangedEventArgs<IContactRepositoryItem>(parentItem, propertyNames);
				// Suspend the repository for stand-alone operation
				OnModifyingItems(this, eventArgs);

				// Do not start transaction when there is just status modification
				bool statusModification = true;
				foreach (string propertyName in propertyNames)
				{
					if (propertyName != "status")
					{
						statusModification = false;
						break;
					}
				}
				if (!statusModification)
				{
					// Start new transaction
					using (IDbTransaction dbTransaction = databaseConnection.BeginTransaction())
					{
						try
						{
							UpdateIM(items, propertyNames);
							dbTransaction.Commit();
						}
						catch
						{
							dbTransaction.Rollback();
							throw;
						}
					}
				}
				OnModifiedItems(this, eventArgs);
			}
		}
		#endregion
		#region Serialization
		/// <summary>
		/// Splits the stored comma-joined text and drops empty entries, so "" gives an empty array
		/// and "en,de" gives ["en","de"].
		/// </summary>
		private string[] LoadStringArray(string data)
		{
			string[] stringArray = data.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			return stringArray;
		}

		/// <summary>
		/// Joins the entries with commas; a null or empty collection gives "". For ["en","de"] the
		/// builder holds "en,de," and the trailing comma is then removed.
		/// </summary>
		private string SaveStringArray(ICollection<string> data)
		{
			if (data == null || data.Count == 0) return "";
			StringBuilder sb = new StringBuilder();
			foreach (string str in data)
			{
				sb.AppendFormat("{0},", str);
			}
			if (sb.Length > 0) sb.Remove(sb.Length - 1, 1);
			return sb.ToString();
		}
		#endregion

		#region Search related queries
		/// <summary>
		/// Maps a messenger row id to its contact: the first parentId returned is looked up with
		/// FindByOid and returned at once, which ends the read; no row gives null. It runs on the
		/// read connection and locks only this command, so it does not wait for holders of the
		/// databaseConnection lock.
		/// </summary>
		public IContactRepositoryItem FindContactByIMId(ulong id)
		{
			// We need to lock in order to avoid beginning transaction while another one is being executed, because the transaction object is versioned with database connection object.
			lock (findContactByIMIdCommand)
			{
				findContactByIMIdCommand.Parameters.Clear();
				Database.AddParameter(findContactByIMIdCommand, "@id", id);
				using (IDataReader dataReader = findContactByIMIdCommand.ExecuteReader())
				{
					while (dataReader.Read())
					{
						// parentId comes back boxed as a 64-bit integer and is unboxed to long
						// before the cast to ulong.
						return FindByOid((ulong)((long)dataReader["parentId"]));
					}
				}
				return null;
			}
		}
		/// <summary>
		/// Returns every contact that has a messenger entry whose specificUin equals uin, as a
		/// read-only list; a contact with several matching entries appears once per entry, and no
		/// match gives an empty list.
		/// </summary>
		public IEnumerable<IContactRepositoryItem> FindContactBySpecificUin(string uin)
		{
			List<IContactRepositoryItem> contacts = new List<IContactRepositoryItem>();
			// We need to lock in order to avoid beginning transaction while another one is being executed, because the transaction object is versioned with database connection object.
			lock (findContactBySpecificUinCommand)
			{
				findContactBySpecificUinCommand.Parameters.Clear();
				Database.AddParameter(findContactBySpecificUinCommand, "@specificUin", uin);
				using (IDataReader dataReader = findContactBySpecificUinCommand.ExecuteReader())
				{
					while (dataReader.Read())
					{
						contacts.Add(FindByOid((ulong)((long)dataReader["parentId"])));
					}
				}
				return contacts.AsReadOnly();
			}
		}
		#endregion

		#region Category modifications handling
		/// <summary>
		/// Keeps only the contacts among the categorized items and announces them as about to
		/// change, with the names "category" and "CategoryRelation.Add"; the Added handler below
		/// raises the matching OnModifiedItems.
		/// </summary>
		private void categoryRepository_AddingRelations(object sender, ItemEventArgs<ICategorizableRepositoryItem> e)
		{
			List<IContactRepositoryItem> oids = FilterItems(e.Items);
			OnModifyingItems(this, new ItemPropertyChangedEventArgs<IContactRepositoryItem>(oids, "category", "CategoryRelation.Add"));
		}

		private void categoryRepository_AddedRelations(object sender, ItemEventArgs<ICategorizableRepositoryItem> e)
		{
			List<IContactRepositoryItem> oids = FilterItems(e.Items);
			OnModifiedItems(this, new ItemPropertyChangedEventArgs<IContactRepositoryItem>(oids, "category", "CategoryRelation.Add"));
		}

		/// <summary>
		/// Finds the contacts the relations point to, then forwards the relation's property names,
		/// passed through PrependClassName with "CategoryRelation", plus "category".
		/// </summary>
		private void categoryRepository_ModifyingRelations(object sender, ItemPropertyChangedEventArgs<CategoryRelation> e)
		{
			IList<IContactRepositoryItem> affectedItems = GetItemsFromRelations(e.Items);
			ICollection<string> propertyChanges = ItemPropertyChangedEventArgs<object>.PrependClassName("CategoryRelation", e.PropertyNames);
			propertyChanges.Add("category");
			OnModifyingItems(this, new ItemPropertyChangedEventArgs<IContactRepositoryItem>(affectedItems, propertyChanges));
		}

		/// <summary>
		/// When "Category.priority" is among the changed names, each affected item re-sorts its
		/// categories before OnModifiedItems is raised, so listeners see the new order.
		/// </summary>
		private void categoryRepository_ModifiedRelations(object sender, ItemPropertyChangedEventArgs<CategoryRelation> e)
		{
			IList<IContactRepositoryItem> affectedItems = GetItemsFromRelations(e.Items);
			if (e.PropertyNames.Contains("Category.priority"))
			{
				// If priority was changed, we need to sort categories for all items involved in the change
				foreach (ICategorizableRepositoryItem item in affectedItems)
				{
					item.SortCategories();
				}
			}
			ICollection<string> propertyChanges = ItemPropertyChangedEventArgs<object>.PrependClassName("CategoryRelation", e.PropertyNames);
			propertyChanges.Add("category");
			OnModifiedItems(this, new ItemPropertyChangedEventArgs<IContactRepositoryItem>(affectedItems, propertyChanges));
		}

		/// <summary>
		/// Announces the removal with "category" and "CategoryRelation.Remove" for the contacts the
		/// relations point to; the Removed handler raises the matching after-event.
		/// </summary>
		private void categoryRepository_RemovingRelations(object sender, ItemEventArgs<CategoryRelation> e)
		{
			IList<IContactRepositoryItem> affectedItems = GetItemsFromRelations(e.Items);
			OnModifyingItems(this, new ItemPropertyChangedEventArgs<IContactRepositoryItem>(affectedItems, "category", "CategoryRelation.Remove"));
		}

		private void categoryRepository_RemovedRelations(object sender, ItemEventArgs<CategoryRelation> e)
		{
			IList<IContactRepositoryItem> affectedItems = GetItemsFromRelations(e.Items);
			OnModifiedItems(this, new ItemPropertyChangedEventArgs<IContactRepositoryItem>(affectedItems, "category", "CategoryRelation.Remove"));
		}
		#endregion
		#region Search by category
		/// <summary>
		/// Resolves a category to contacts in two steps: the category repository returns the parent
		/// oids of contact relations, and Find loads the contacts whose id is in that list.
		/// </summary>
		public IEnumerable<IContactRepositoryItem> FindContactsByCategories(ICategoryRepositoryItem category)
		{
			// Get the item oids
			IList<ulong> oids = categoryRepository.GetParentOidsForCategories(new ICategoryRepositoryItem[] { category }, CategoryParentType);
			// Find the items
			return Find(new QueryDefinition(new IntegerListQuery("id", oids)));
		}
		#endregion

		#region Support methods
		/// <summary>
		/// Retrieves parent items given parenttype-oid pairs.
		/// </summary>
		/// <param name="relations">The category relations to process</param>
		/// <returns>A list of unique items found by parent IDs</returns>
		protected IList<IContactRepositoryItem> GetItemsFromRelations(IList<CategoryRelation> relations)
		{
			// Reduce duplicate oids (do not allow duplicates and sort them)
			List<ulong> uniqueOids = new List<ulong>();
			int insertionIndex;
			// Each relation must be a DbCategoryRelation; relations of other parent types are
			// ignored.
			foreach (DbCategoryRelation relation in relations)
			{
				if (relation.ParentType == this.CategoryParentType)
				{
					// uniqueOids stays sorted. BinarySearch returns a non-negative index for an
					// oid already present, which is then skipped, or the bitwise complement of the
					// insertion point. With [3,7] and oid 5 it returns ~1, so 5 is inserted at
					// index 1, giving [3,5,7]; oid 7 returns 2 and is skipped.
					insertionIndex = uniqueOids.BinarySearch(relation.ParentOid);
					if (insertionIndex < 0)
					{
						// There is no such oid in the list yet
						uniqueOids.Insert(~insertionIndex, relation.ParentOid);
					}
				}
			}
			// Find the items
			List<IContactRepositoryItem> result = new List<IContactRepositoryItem>(uniqueOids.Count);
			// A single query fetches all the affected contacts at once.
			result.AddRange(Find(new QueryDefinition(new IntegerListQuery("id", uniqueOids))));
			return result;
		}

		/// <summary>
		/// Filters an enumeration of items to retrieve only the items of types applicable for this repository.
		/// </summary>
		/// <param name="items">Items to filter</param>
		/// <returns>A list of items from a given enumeration which can be assigned categories with this repository</returns>
		protected List<IContactRepositoryItem> FilterItems(IList<ICategorizableRepositoryItem> items)
		{
			List<IContactRepositoryItem> result = new List<IContactRepositoryItem>();
			foreach (ICategorizableRepositoryItem item in items)
			{
				// Items of other parent types are skipped, so the result can be empty even when
				// items is not.
				if (item.CategoryParentType == this.CategoryParentType)
				{
					result.Add(item as IContactRepositoryItem);
				}
			}
			return result;
		}
		#endregion

		#region IIndexedModelRepository Members
		public MailClient.Categories.CategoryParentTypes CategoryParentType
		{
			// Contact is the parent type that FilterItems, GetItemsFromRelations and
			// FindContactsByCategories use to pick out contact relations.
			get { return MailClient.Categories.CategoryParentTypes.Contact; }
		}
		#endregion

		#region IContactRepository Members

		/// <override/>
		public override IEnumerable<IContactRepositoryItem> Add<ST>(object senderContext, IEnumerable<ST> items)
		{
			// Each member in this region forwards its arguments unchanged to the base
			// implementation.
			return base.Add<ST>(senderContext, items);
		}

		/// <override/>
		public override void Remove<ST>(object senderContext, IEnumerable<ST> items)
		{
			base.Remove<ST>(senderContext, items);
		}

		/// <override/>
		public override void Modify<ST>(object senderContext, IEnumerable<ST> items, IEnumerable<string> propertyNames)
		{
			base.Modify<ST>(senderContext, items, propertyNames);
		}

		/// <override/>
		public override void ModifyItem<ST>(object senderContext, ST item, string propertyName)
		{
			base.ModifyItem<ST>(senderContext, item, propertyName);
		}

		/// <override/>
		public override void ModifyItem<ST>(object senderContext, ST item, IEnumerable<string> propertyNames)
		{
			base.ModifyItem<ST>(senderContext, item, propertyNames);
		}

		/// <override/>
		public override void Modify<ST>(object senderContext, IEnumerable<ST> items, string propertyName)
		{
			base.Modify<ST>(senderContext, items, propertyName);
		}

		/// <override/>
		public override IEnumerable<IContactRepositoryItem> Add<ST>(IEnumerable<ST> items)
		{
			return base.Add<ST>(items);
		}

		/// <override/>
		public override void Remove<ST>(IEnumerable<ST> items)
		{
			base.Remove<ST>(items);
		}

		/// <override/>
		public override void Modify<ST>(IEnumerable<ST> items, IEnumerable<string> propertyNames)
		{
			base.Modify<ST>(items, propertyNames);
		}

		/// <override/>
		public override void ModifyItem<ST>(ST item, string propertyName)
		{
			base.ModifyItem<ST>(item, propertyName);
		}

		/// <override/>
		public override void ModifyItem<ST>(ST item, IEnumerable<string> propertyNames)
		{
			base.ModifyItem<ST>(item, propertyNames);
		}

		/// <override/>
		public override void Modify<ST>(IEnumerable<ST> items, string propertyName)
		{
			base.Modify<ST>(items, propertyName);
		}

		#endregion
	}
}
