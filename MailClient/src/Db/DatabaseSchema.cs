/*
 * Holds, for each profile database file, the statements that build its schema, which
 * Database.CreateSchema runs in array order whenever main.user_version is below Version: it
 * attaches each file other than "main", turns on incremental auto_vacuum, runs the file's
 * statements, then detaches it. Every statement is guarded by IF NOT EXISTS, INSERT OR IGNORE or
 * WHERE NOT EXISTS, so running it again on an older profile adds only the missing tables, indexes
 * and seed rows. An existing table keeps its old columns, because IF NOT EXISTS skips the whole
 * statement. Changes here reach existing profiles only when Version is raised, since CreateSchema
 * returns early at an equal version.
 */
using System;
using System.Collections.Generic;

namespace MailClient.Db
{
	/// <summary>
	/// The tables, indexes, full-text tables and views of each database file, as the repositories
	/// read and write them. Columns that the repositories read without a null check are NOT NULL
	/// with a default that replaces a NULL written to them. Dates are DATETIME (stored as ticks),
	/// flags and ids INTEGER, and identifiers given by servers have no type so they keep theirs.
	/// </summary>
	internal static class DatabaseSchema
	{
		/// <summary>
		/// The version written to PRAGMA user_version of the main database.
		/// </summary>
		public const long Version = 1;

		/// <summary>
		/// Database name (the file is "&lt;name&gt;.dat") and the statements that create its
		/// schema, in this order.
		/// </summary>
		public static readonly KeyValuePair<string, string[]>[] Databases = new KeyValuePair<string, string[]>[]
		{
			new KeyValuePair<string, string[]>("main", new string[]
			{
				@"CREATE TABLE IF NOT EXISTS main.Accounts (""id"" INTEGER PRIMARY KEY AUTOINCREMENT, ""data"" BLOB)",
				@"CREATE TABLE IF NOT EXISTS main.AccountUIDs (""account"" INTEGER NOT NULL, ""uid"" TEXT NOT NULL, ""received"" DATETIME NOT NULL ON CONFLICT REPLACE DEFAULT 0)",
				@"CREATE INDEX IF NOT EXISTS main.AccountUIDsUid ON AccountUIDs (""account"", ""uid"")",
				@"CREATE TABLE IF NOT EXISTS main.Rules (""id"" INTEGER PRIMARY KEY AUTOINCREMENT, ""name"" TEXT, ""order"" INTEGER, ""active"" INTEGER, ""invocation"" INTEGER, ""code"" TEXT, ""scope"" INTEGER, ""boundAccount"" INTEGER, ""composedRule"" INTEGER, ""composeRuleXml"" TEXT)",
				@"CREATE TABLE IF NOT EXISTS main.Signatures (""id"" INTEGER PRIMARY KEY AUTOINCREMENT, ""name"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""body"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '')",
				@"CREATE TABLE IF NOT EXISTS main.Templates (""id"" INTEGER PRIMARY KEY AUTOINCREMENT, ""name"" TEXT, ""fontFamily"" TEXT, ""fontSize"" REAL, ""fontIsBold"" INTEGER, ""fontIsItalic"" INTEGER, ""useBackground"" INTEGER, ""useBackgroundPicture"" INTEGER, ""backgroundPictureFilename"" TEXT, ""backgroundColor"" INTEGER, ""body"" TEXT)",
				@"CREATE TABLE IF NOT EXISTS main.ActiveWidgets (""id"" INTEGER PRIMARY KEY AUTOINCREMENT, ""column"" INTEGER NOT NULL DEFAULT 0, ""order"" INTEGER NOT NULL DEFAULT 0, ""height"" INTEGER NOT NULL DEFAULT 0, ""fk_widget"" INTEGER)",
				@"CREATE TABLE IF NOT EXISTS main.ColorPresets (""id"" INTEGER PRIMARY KEY AUTOINCREMENT, ""name"" TEXT, ""BackgroundLeft"" INTEGER, ""BackgroundRight"" INTEGER, ""ActiveBackgroundLeft"" INTEGER, ""ActiveBackgroundRight"" INTEGER, ""Header"" INTEGER, ""Border"" INTEGER, ""ActiveBorder"" INTEGER, ""HeaderText"" INTEGER, ""ContentText"" INTEGER)",
			}),
			new KeyValuePair<string, string[]>("folders", new string[]
			{
				@"CREATE TABLE IF NOT EXISTS folders.Folders (""id"" INTEGER PRIMARY KEY AUTOINCREMENT, ""parentFolderId"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""name"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""delimiter"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '/', ""path"" TEXT, ""flags"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""uniqueId"", ""versionId"")",
				@"CREATE INDEX IF NOT EXISTS folders.FoldersParent ON Folders (""parentFolderId"")",
				@"CREATE INDEX IF NOT EXISTS folders.FoldersPath ON Folders (""path"")",
				@"CREATE TABLE IF NOT EXISTS folders.FolderAttributes (""id"" INTEGER PRIMARY KEY AUTOINCREMENT, ""parentId"" INTEGER NOT NULL, ""name"" TEXT NOT NULL, ""value"")",
				@"CREATE INDEX IF NOT EXISTS folders.FolderAttributesParent ON FolderAttributes (""parentId"")",
				// The top folder, which holds the account folders and the local folders; its path
				// is empty, so a folder "Inbox" below it gets the path "/Inbox".
				@"INSERT OR IGNORE INTO folders.Folders (""id"", ""parentFolderId"", ""name"", ""delimiter"", ""path"", ""flags"") VALUES (1, 0, '', '/', '', 0)",
			}),
			new KeyValuePair<string, string[]>("mail_index", new string[]
			{
				@"CREATE TABLE IF NOT EXISTS mail_index.LocalMails (""id"" INTEGER PRIMARY KEY AUTOINCREMENT, ""folder"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""subject"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""importance"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""date"" DATETIME NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""type"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""account"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""inReplyTo"" TEXT, ""messageId"" TEXT, ""flags"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""size"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""editTime"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""operationsPerformed"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""uniqueId"", ""versionId"", ""syncFlags"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""syncFolder"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""receivedDate"" DATETIME NOT NULL ON CONFLICT REPLACE DEFAULT 0)",
				@"CREATE INDEX IF NOT EXISTS mail_index.LocalMailsFolder ON LocalMails (""folder"")",
				@"CREATE INDEX IF NOT EXISTS mail_index.LocalMailsUniqueId ON LocalMails (""uniqueId"")",
				@"CREATE TABLE IF NOT EXISTS mail_index.MailAddresses (""id"" INTEGER PRIMARY KEY AUTOINCREMENT, ""parentId"" INTEGER NOT NULL, ""type"" INTEGER NOT NULL, ""position"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""displayName"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""address"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '')",
				@"CREATE INDEX IF NOT EXISTS mail_index.MailAddressesParent ON MailAddresses (""parentId"")",
				@"CREATE INDEX IF NOT EXISTS mail_index.MailAddressesDisplayName ON MailAddresses (""displayName"")",
			}),
			new KeyValuePair<string, string[]>("mail_data", new string[]
			{
				@"CREATE TABLE IF NOT EXISTS mail_data.LocalMailContents (""id"" INTEGER NOT NULL, ""partName"" TEXT NOT NULL, ""contentType"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT 'text/plain', ""contentId"" TEXT, ""contentDescription"" TEXT, ""contentTransferEncoding"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""contentMD5"" TEXT, ""contentDisposition"" TEXT, ""contentLanguage"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""contentLocation"" TEXT, ""partHeader"" BLOB, ""partBody"" BLOB, ""synchronizationKey"" TEXT, ""contentLength"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0)",
				@"CREATE INDEX IF NOT EXISTS mail_data.LocalMailContentsPart ON LocalMailContents (""id"", ""partName"")",
			}),
			new KeyValuePair<string, string[]>("mail_fti", new string[]
			{
				// Message bodies by message id and part; the subjects use the message id as docid.
				@"CREATE VIRTUAL TABLE IF NOT EXISTS mail_fti.LocalMailsIndex3 USING fts3(""id"", ""partName"", ""content"")",
				@"CREATE INDEX IF NOT EXISTS mail_fti.LocalMailsIndex3Id ON LocalMailsIndex3_content (""c0id"")",
				@"CREATE VIRTUAL TABLE IF NOT EXISTS mail_fti.SubjectIndex USING fts3(""subject"")",
			}),
			new KeyValuePair<string, string[]>("contact_index", new string[]
			{
				@"CREATE TABLE IF NOT EXISTS contact_index.ContactItems (""id"" INTEGER PRIMARY KEY AUTOINCREMENT, ""uniqueId"", ""versionId"", ""syncFlags"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""folder"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""syncFolder"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""type"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""account"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""flags"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""gender"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""birthday"" DATETIME NOT NULL ON CONFLICT REPLACE DEFAULT 0, " +
					@"""salutation"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""firstName"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""middleName"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""lastName"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""suffix"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""displayName"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""nickName"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""initials"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""fileAs"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', " +
					@"""listSubscribe"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""listUnsubscribe"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""listHelp"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""comment"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""description"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""organization"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""title"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""languageList"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""prefix"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', " +
					@"""assistantsName"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""assistantsPhone"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""managersName"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""managersPhone"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""referredBy"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""spouse"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""children"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""anniversary"" DATETIME NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""hobbies"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""department"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', " +
					@"""created"" DATETIME NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""updated"" DATETIME NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""profession"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""office"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""bankAccount"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""class"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '')",
				@"CREATE INDEX IF NOT EXISTS contact_index.ContactItemsFolder ON ContactItems (""folder"")",
				@"CREATE TABLE IF NOT EXISTS contact_index.ContactEmails (""id"" INTEGER PRIMARY KEY AUTOINCREMENT, ""parentId"" INTEGER NOT NULL, ""email"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""displayName"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""purpose"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""description"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""isPrimary"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0)",
				@"CREATE INDEX IF NOT EXISTS contact_index.ContactEmailsParent ON ContactEmails (""parentId"")",
				@"CREATE INDEX IF NOT EXISTS contact_index.ContactEmailsEmail ON ContactEmails (""email"")",
				@"CREATE TABLE IF NOT EXISTS contact_index.ContactHomepages (""id"" INTEGER PRIMARY KEY AUTOINCREMENT, ""parentId"" INTEGER NOT NULL, ""url"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""purpose"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""description"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '')",
				@"CREATE INDEX IF NOT EXISTS contact_index.ContactHomepagesParent ON ContactHomepages (""parentId"")",
				@"CREATE TABLE IF NOT EXISTS contact_index.ContactTelephones (""id"" INTEGER PRIMARY KEY AUTOINCREMENT, ""parentId"" INTEGER NOT NULL, ""prefix"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""telephone"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""suffix"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""purpose"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""description"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""isPrimary"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0)",
				@"CREATE INDEX IF NOT EXISTS contact_index.ContactTelephonesParent ON ContactTelephones (""parentId"")",
				@"CREATE TABLE IF NOT EXISTS contact_index.ContactAddresses (""id"" INTEGER PRIMARY KEY AUTOINCREMENT, ""parentId"" INTEGER NOT NULL, ""mailingName"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""street"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""city"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""county"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""country"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""zip"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""purpose"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""description"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""geo"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""isPrimary"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0)",
				@"CREATE INDEX IF NOT EXISTS contact_index.ContactAddressesParent ON ContactAddresses (""parentId"")",
				@"CREATE TABLE IF NOT EXISTS contact_index.ContactIM (""id"" INTEGER PRIMARY KEY AUTOINCREMENT, ""parentId"" INTEGER NOT NULL, ""displayName"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""imType"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""uin"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""uri"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""specificUin"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""boundAccount"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""purpose"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""description"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""avatarHash"" TEXT)",
				@"CREATE INDEX IF NOT EXISTS contact_index.ContactIMParent ON ContactIM (""parentId"")",
				@"CREATE INDEX IF NOT EXISTS contact_index.ContactIMSpecificUin ON ContactIM (""specificUin"")",
			}),
			new KeyValuePair<string, string[]>("contact_data", new string[]
			{
				@"CREATE TABLE IF NOT EXISTS contact_data.ContactItemContents (""id"" INTEGER NOT NULL, ""propertyName"" TEXT NOT NULL, ""propertyId"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""properties"" BLOB)",
				@"CREATE INDEX IF NOT EXISTS contact_data.ContactItemContentsId ON ContactItemContents (""id"", ""propertyName"", ""propertyId"")",
			}),
			new KeyValuePair<string, string[]>("event_index", ScheduleIndex("event_index", "EventItems", "EventAttendees")),
			new KeyValuePair<string, string[]>("event_data", ScheduleData("event_data", "EventItemContents")),
			new KeyValuePair<string, string[]>("task_index", ScheduleIndex("task_index", "TaskItems", "TaskAttendees")),
			new KeyValuePair<string, string[]>("task_data", ScheduleData("task_data", "TaskItemContents")),
			new KeyValuePair<string, string[]>("category_index", new string[]
			{
				@"CREATE TABLE IF NOT EXISTS category_index.Categories (""id"" INTEGER PRIMARY KEY AUTOINCREMENT, ""name"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""color"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""flags"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""fixedName"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""priority"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0)",
				@"CREATE TABLE IF NOT EXISTS category_index.CategoryRelations (""id"" INTEGER PRIMARY KEY AUTOINCREMENT, ""parentId"" INTEGER NOT NULL, ""parentType"" INTEGER NOT NULL, ""categoryId"" INTEGER NOT NULL, ""flags"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0)",
				@"CREATE INDEX IF NOT EXISTS category_index.CategoryRelationsParent ON CategoryRelations (""parentId"", ""parentType"")",
				@"CREATE INDEX IF NOT EXISTS category_index.CategoryRelationsCategory ON CategoryRelations (""categoryId"")",
			}),
			new KeyValuePair<string, string[]>("attachments", new string[]
			{
				@"CREATE TABLE IF NOT EXISTS attachments.Attachments (""id"" INTEGER PRIMARY KEY AUTOINCREMENT, ""attachmentsItemId"" INTEGER NOT NULL, ""type"" INTEGER NOT NULL, ""attachmentType"" INTEGER, ""filename"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""size"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""description"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""referenceUri"" TEXT, ""content"" BLOB)",
				@"CREATE INDEX IF NOT EXISTS attachments.AttachmentsItem ON Attachments (""attachmentsItemId"", ""type"")",
			}),
			new KeyValuePair<string, string[]>("im_data", new string[]
			{
				@"CREATE TABLE IF NOT EXISTS im_data.IMMessages (""id"" INTEGER PRIMARY KEY AUTOINCREMENT, ""account"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""userIMId"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""iMType"" INTEGER, ""userUin"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""flags"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""type"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""time"" DATETIME NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""thread"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '')",
				@"CREATE INDEX IF NOT EXISTS im_data.IMMessagesUser ON IMMessages (""userIMId"")",
				@"CREATE VIRTUAL TABLE IF NOT EXISTS im_data.IMMessagesIndex3 USING fts3(""id"", ""subject"", ""message"")",
				@"CREATE INDEX IF NOT EXISTS im_data.IMMessagesIndex3Id ON IMMessagesIndex3_content (""c0id"")",
				// The repository reads the messages with their text through the view and removes
				// them with "DELETE ... WHERE oid IN", which the trigger carries to the table.
				@"CREATE VIEW IF NOT EXISTS im_data.IMMessagesView AS SELECT IMMessages.""id"" AS ""oid"", IMMessages.*, IMMessagesIndex3_content.""c1subject"" AS ""subject"", IMMessagesIndex3_content.""c2message"" AS ""message"" FROM IMMessages LEFT JOIN IMMessagesIndex3_content ON IMMessagesIndex3_content.""c0id"" = IMMessages.""id""",
				@"CREATE TRIGGER IF NOT EXISTS im_data.IMMessagesViewDelete INSTEAD OF DELETE ON IMMessagesView BEGIN DELETE FROM IMMessages WHERE ""id"" = OLD.""id""; END",
			}),
			new KeyValuePair<string, string[]>("timezones", new string[]
			{
				@"CREATE TABLE IF NOT EXISTS timezones.TimeZones (""id"" INTEGER PRIMARY KEY AUTOINCREMENT, ""timeZoneHash"" BLOB NOT NULL, ""timeZone"" BLOB NOT NULL)",
				@"CREATE INDEX IF NOT EXISTS timezones.TimeZonesHash ON TimeZones (""timeZoneHash"")",
			}),
			new KeyValuePair<string, string[]>("privacylists", new string[]
			{
				@"CREATE TABLE IF NOT EXISTS privacylists.privacyLists (""id"" INTEGER PRIMARY KEY AUTOINCREMENT, ""account"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""name"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""flags"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0)",
				@"CREATE TABLE IF NOT EXISTS privacylists.privacyItems (""id"" INTEGER PRIMARY KEY AUTOINCREMENT, ""privacyListId"" INTEGER NOT NULL, ""type"" TEXT, ""resourceIdentifier"" TEXT, ""flags"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0)",
				@"CREATE INDEX IF NOT EXISTS privacylists.privacyItemsList ON privacyItems (""privacyListId"")",
			}),
			new KeyValuePair<string, string[]>("certificates", new string[]
			{
				@"CREATE TABLE IF NOT EXISTS certificates.Certificates (""id"" INTEGER PRIMARY KEY AUTOINCREMENT, ""flags"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""serialNumber"" TEXT, ""subject"" TEXT, ""issuer"" TEXT, ""thumbprint"" TEXT, ""friendlyName"" TEXT, ""notBefore"" DATETIME NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""notAfter"" DATETIME NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""certificate"" BLOB)",
				@"CREATE INDEX IF NOT EXISTS certificates.CertificatesThumbprint ON Certificates (""thumbprint"")",
				@"CREATE TABLE IF NOT EXISTS certificates.CertificateEmails (""id"" INTEGER PRIMARY KEY AUTOINCREMENT, ""parentId"" INTEGER NOT NULL, ""email"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""updated"" DATETIME NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""priority"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0)",
				@"CREATE INDEX IF NOT EXISTS certificates.CertificateEmailsParent ON CertificateEmails (""parentId"")",
				@"CREATE INDEX IF NOT EXISTS certificates.CertificateEmailsEmail ON CertificateEmails (""email"")",
			}),
			new KeyValuePair<string, string[]>("securityprofiles", new string[]
			{
				@"CREATE TABLE IF NOT EXISTS securityprofiles.SecurityProfiles (""id"" INTEGER PRIMARY KEY AUTOINCREMENT, ""flags"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""name"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""encryptionAlgorithm"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""encryptionAlgorithmKeyLength"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""encryptionCertificate"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""signatureAlgorithm"" TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', ""signatureCertificate"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0)",
				// A new profile has its default security profile (which is never removed): Triple DES, SHA-1, certificates sent with signed messages.
				@"INSERT INTO securityprofiles.SecurityProfiles (""flags"", ""encryptionAlgorithm"", ""signatureAlgorithm"") SELECT 9, '1.2.840.113549.3.7', '1.3.14.3.2.26' WHERE NOT EXISTS (SELECT 1 FROM securityprofiles.SecurityProfiles)",
			}),
		};

		/// <summary>
		/// The index database of events or tasks: the items and their attendees.
		/// </summary>
		private static string[] ScheduleIndex(string db, string items, string attendees)
		{
			// The events and tasks share this shape; only the names differ. For ("event_index",
			// "EventItems", "EventAttendees") the first statement creates event_index.EventItems,
			// and the index statements create event_index.EventItemsFolder ON EventItems,
			// EventItemsParent and EventItemsStart on ("startUtc", "endUtc"). The attendees table
			// then becomes event_index.EventAttendees with its index EventAttendeesParent. Each
			// index name is qualified with the database, but the table after ON is not, because
			// SQLite builds an index in the same database as its own name. The adjacent literals
			// are joined before string.Format runs, so any literal brace added to them must be
			// doubled.
			return new string[]
			{
				string.Format(@"CREATE TABLE IF NOT EXISTS {0}.{1} (""id"" INTEGER PRIMARY KEY AUTOINCREMENT, ""folder"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""flags"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""parent"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""type"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, " +
					@"""created"" DATETIME, ""start"" DATETIME, ""startUtc"" DATETIME, ""startTzId"" INTEGER, ""end"" DATETIME, ""endUtc"" DATETIME, ""endTzId"" INTEGER, ""completed"" DATETIME, ""summary"" TEXT, ""description"" TEXT, ""location"" TEXT, ""category"" TEXT, ""scheduleClass"" TEXT, ""transparency"" INTEGER, ""reminderAdvance"" INTEGER, ""nextReminder"" DATETIME, ""percentComplete"" INTEGER, ""status"" INTEGER, " +
					@"""componentUid"" TEXT, ""componentSequence"" INTEGER, ""componentDtStamp"" DATETIME, ""organizerDisplayName"" TEXT, ""organizerAddress"" TEXT, ""account"" TEXT, " +
					@"""recurrenceStart"" DATETIME, ""recurrenceDuration"" INTEGER, ""frequency"" INTEGER, ""until"" DATETIME, ""count"" INTEGER, ""interval"" INTEGER, ""bySecond"" TEXT, ""byMinute"" TEXT, ""byHour"" TEXT, ""byDay"" TEXT, ""byMonthDay"" TEXT, ""byYearDay"" TEXT, ""byWeekNo"" TEXT, ""byMonth"" TEXT, ""bySetpos"" TEXT, ""weekStart"" INTEGER, ""exceptionRecurrenceIds"" TEXT, ""overriddenRecurrenceIds"" TEXT, ""nextRemindedOccurrence"" DATETIME, " +
					@"""recurrenceId"" DATETIME, ""recurrenceIdUtc"" DATETIME, ""recurrenceIdTzId"" INTEGER, ""uniqueId"", ""versionId"", ""syncFlags"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""syncFolder"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0)", db, items),
				string.Format(@"CREATE INDEX IF NOT EXISTS {0}.{1}Folder ON {1} (""folder"")", db, items),
				string.Format(@"CREATE INDEX IF NOT EXISTS {0}.{1}Parent ON {1} (""parent"")", db, items),
				string.Format(@"CREATE INDEX IF NOT EXISTS {0}.{1}Start ON {1} (""startUtc"", ""endUtc"")", db, items),
				string.Format(@"CREATE TABLE IF NOT EXISTS {0}.{1} (""id"" INTEGER PRIMARY KEY AUTOINCREMENT, ""parentId"" INTEGER NOT NULL, ""flags"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""contactId"" INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, ""displayName"" TEXT, ""attendeeAddress"" TEXT, ""type"" TEXT, ""role"" TEXT, ""partStatus"" TEXT, ""delegatedTo"" TEXT, ""delegatedFrom"" TEXT, ""sentBy"" TEXT, ""lastSequence"" INTEGER, ""lastDtStamp"" DATETIME)", db, attendees),
				string.Format(@"CREATE INDEX IF NOT EXISTS {0}.{1}Parent ON {1} (""parentId"")", db, attendees),
			};
		}

		/// <summary>
		/// The data database of events or tasks: named properties (the calendar text) per item.
		/// </summary>
		private static string[] ScheduleData(string db, string contents)
		{
			// Gives one contents table and one index per call. For ("task_data",
			// "TaskItemContents") it creates task_data.TaskItemContents and
			// task_data.TaskItemContentsId on ("id", "propertyName"). The index is not unique and
			// "id" is not a primary key, so several rows may share an item and property name, and
			// nothing in the schema links the rows to the items in the matching index database.
			return new string[]
			{
				string.Format(@"CREATE TABLE IF NOT EXISTS {0}.{1} (""id"" INTEGER NOT NULL, ""propertyName"" TEXT NOT NULL, ""properties"" BLOB)", db, contents),
				string.Format(@"CREATE INDEX IF NOT EXISTS {0}.{1}Id ON {1} (""id"", ""propertyName"")", db, contents),
			};
		}
	}
}
