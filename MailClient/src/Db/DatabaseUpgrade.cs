/*
 * One-off migration steps, each a static method that takes an open connection and rewrites or
 * moves rows. Every step prepares its commands up front, streams source rows through a reader, and
 * for each row refills the parameters of a reused command before running it, disposing the
 * commands at the end. The steps regenerate rule code from rule XML, copy contacts and their child
 * rows into the contact_index schema, split encoded mail address fields into per-address rows, and
 * rewrite Jabber account settings. The methods share no state, so the caller decides which run and
 * in what order.
 */
using System;
using System.Text;
using System.IO;
using System.Globalization;
using System.Data;
using System.Data.Common;


using System.Runtime.Serialization.Formatters.Binary;

using MailClient;
using MailClient.Mail;
using MailClient.Accounts;
using MailClient.Filters;
using MailClient.Jabber;
using MailClient.Settings;
using MailClient.Sync;
using MailClient.Utils;
using MailClient.Windows.Main;
using MailClient.Storage;

namespace MailClient.Db
{
	/// <summary>
	/// The class has no fields, so each method depends only on the connection passed in and the
	/// tables it reaches under the main, folders, contact_index and mail_index names and the
	/// accounts table.
	/// </summary>
	public class DatabaseUpgrade
	{
		/// <summary>
		/// Recomputes the stored code of every rule with composedRule=1: its composeRuleXml is
		/// deserialized into a UIRule, turned into Sieve text by ToSieve, and written back under
		/// the same id. Rules whose conversion or update throws keep their previous code.
		/// </summary>
		public static void RebuildRules(IDbConnection connection)
		{
			IDbCommand updateCommand = connection.CreateCommand();
			updateCommand.CommandText = "UPDATE main.Rules SET code=@code WHERE id=@id";
			updateCommand.Prepare();

			IDbCommand selectRules = connection.CreateCommand();
			selectRules.CommandText = "SELECT id, composeRuleXml FROM main.Rules WHERE composedRule=1";
			selectRules.Prepare();
			using (IDataReader reader = selectRules.ExecuteReader())
			{
				while (reader.Read())
				{
					try
					{
						// The one update command serves every rule row, so the previous rule's @id
						// and @code are dropped before the new values are added.
						updateCommand.Parameters.Clear();
						// Conversion runs before any parameter is bound, so a rule whose XML fails
						// to deserialize or convert reaches the catch with no update issued.
						string code = MailClient.Filters.UserRules.UIRule.Deserialize(reader.GetString(1)).ToSieve();
						Database.AddParameter(updateCommand, "@id", reader[0]);
						Database.AddParameter(updateCommand, "@code", code);
						updateCommand.ExecuteScalar();
					}
					catch
					{
						; // ignore all bad rules
					}
				}
			}
			updateCommand.Dispose();
			selectRules.Dispose();

		}

		/// <summary>
		/// Moves contacts from the main schema into contact_index under a freshly inserted Contacts
		/// folder. Each main.Contacts row becomes one ContactItems row, and its emails, homepages,
		/// addresses and telephones are copied with parentId set to the new contact id rather than
		/// the old one.
		/// </summary>
		public static void UpdateContacts(IDbConnection connection)
		{
			#region sql commands
			IDbCommand updateRootName = connection.CreateCommand();
			// Matches only the folder whose path is exactly '/Local Folders/Contacts'; if none
			// exists this changes no rows and the new root is still inserted.
			updateRootName.CommandText =
				"UPDATE folders.Folders SET Name = 'Contacts1', Path = '/Local Folders/Contacts1' " +
				"WHERE Path = '/Local Folders/Contacts'";
			updateRootName.Prepare();

			IDbCommand insertContactRoot = connection.CreateCommand();
			// The batch ends with SELECT last_insert_rowid(), so ExecuteScalar returns the id of
			// the folder row just inserted rather than a row count.
			insertContactRoot.CommandText =
				"INSERT INTO folders.Folders VALUES" +
				"(NULL,0,'Contacts','/','/Local Folders/Contacts',2," +
				"'MailClient.Storage.Data.SQLite.DbContactRepository, zaltaVik, Version=1.1.3002.14, Culture=neutral, PublicKeyToken=null',NULL,NULL);" +
				"SELECT last_insert_rowid()";
			insertContactRoot.Prepare();

			IDbCommand selectFolders = connection.CreateCommand();
			// Reads every old contact; its id column is bound as @contactId to each of the four
			// child-row queries below.
			selectFolders.CommandText =
				"SELECT * FROM main.Contacts";
			selectFolders.Prepare();

			IDbCommand selectEmails = connection.CreateCommand();
			selectEmails.CommandText =
				"SELECT * from main.ContactEmails WHERE \"contactId\" = @contactId";
			selectEmails.Prepare();

			IDbCommand selectHomepages = connection.CreateCommand();
			selectHomepages.CommandText =
				"SELECT * from main.ContactHomepages WHERE \"contactId\" = @contactId";
			selectHomepages.Prepare();

			IDbCommand selectTels = connection.CreateCommand();
			selectTels.CommandText =
				"SELECT * from main.ContactTelephones WHERE \"contactId\" = @contactId";
			selectTels.Prepare();

			IDbCommand selectAdrs = connection.CreateCommand();
			selectAdrs.CommandText =
				"SELECT * from main.ContactAddresses WHERE \"contactId\" = @contactId";
			selectAdrs.Prepare();

			IDbCommand insertCommand = connection.CreateCommand();
			// Same last_insert_rowid pattern: the returned id becomes the parentId of all child
			// rows copied for this contact.
			insertCommand.CommandText =
				"INSERT INTO contact_index.ContactItems (" +
				"\t\"syncUid\",\"syncVid\",\"syncFlags\",\"folder\",\"syncFolder\"," +
				"\t\"type\",\"account\",\"flags\",\"gender\",\"birthday\",\"salutation\"," +
				"\t\"firstName\",\"middleName\",\"lastName\",\"suffix\",\"displayName\"," +
				"\t\"nickName\",\"initials\",\"fileAs\",\"listSubscribe\",\"listUnsubscribe\"," +
				"\t\"listHelp\",\"comment\",\"description\",\"organization\"," +
				"\t\"title\",\"languageList\")" +
				"\tVALUES " +
				"\t(@syncUid,@syncVid,@syncFlags,@folder,@syncFolder," +
				"\t@type,@account,@flags,@gender,@birthday,@salutation," +
				"\t@firstName,@middleName,@lastName,@suffix,@displayName," +
				"\t@nickName,@initials,@fileAs,@listSubscribe,@listUnsubscribe," +
				"\t@listHelp,@comment,@description,@organization," +
				"\t@title,@languageList);SELECT last_insert_rowid()";
			insertCommand.Prepare();


			IDbCommand insertEmails = connection.CreateCommand();
			insertEmails.CommandText =
				"INSERT INTO contact_index.ContactEmails (" +
				"\t\"parentId\", \"email\", \"displayName\", \"purpose\", \"description\")" +
				"\tVALUES " +
				"\t(@parentId, @email, @displayName, @purpose, @description);SELECT last_insert_rowid()";
			insertEmails.Prepare();

			IDbCommand insertHomepages = connection.CreateCommand();
			insertHomepages.CommandText =
				"INSERT INTO contact_index.ContactHomepages (" +
				"\t\"parentId\", \"url\", \"purpose\", \"description\")" +
				"\tVALUES " +
				"\t(@parentId, @url, @purpose, @description);SELECT last_insert_rowid()";
			insertHomepages.Prepare();

			IDbCommand insertTels = connection.CreateCommand();
			insertTels.CommandText =
				"INSERT INTO contact_index.ContactTelephones (" +
				"\t\"parentId\", \"prefix\", \"telephone\", \"suffix\", \"purpose\", \"description\")" +
				"\tVALUES " +
				"\t(@parentId, @prefix, @telephone, @suffix, @purpose, @description);SELECT last_insert_rowid()";
			insertTels.Prepare();

			IDbCommand insertAdrs = connection.CreateCommand();
			insertAdrs.CommandText =
				"INSERT INTO contact_index.ContactAddresses (" +
				"\t\"parentId\", \"mailingName\", \"street\", \"streetNumber\", \"city\"," +
				"\t\"county\", \"country\", \"zip\", \"purpose\", \"description\")" +
				"\tVALUES " +
				"\t(@parentId, @mailingName, @street, @streetNumber, @city, " +
				"\t@county, @country, @zip, @purpose, @description);SELECT last_insert_rowid()";
			insertAdrs.Prepare();

			// No old table feeds this directly; it is filled from old homepage rows whose purpose
			// marks them as IM or Skype.
			IDbCommand insertIMs = connection.CreateCommand();
			insertIMs.CommandText =
				"INSERT INTO contact_index.ContactIM (" +
				"\t\"parentId\", \"displayName\", \"imType\", \"uin\", \"uri\", \"purpose\", \"description\")" +
				"\tVALUES " +
				"\t(@parentId, @displayName, @imType, @uin, @uri, @purpose, @description);SELECT last_insert_rowid()";
			insertIMs.Prepare();
			#endregion

			// The rename must run before the insert, otherwise the old folder and the new root
			// would both carry the Contacts path after this step.
			updateRootName.ExecuteNonQuery();

			// The cast to long matches SQLite's last_insert_rowid, which yields a 64-bit integer.
			long newContactFolderId = (long)insertContactRoot.ExecuteScalar();

			// This reader stays open while the child queries and inserts below run on the same
			// connection, one contact at a time.
			using (IDataReader folderReader = selectFolders.ExecuteReader())
			{
				while (folderReader.Read())
				{
					#region create contact item

					insertCommand.Parameters.Clear();
					// Copied contacts start unsynced: no sync uid or version, zero sync flags,
					// sync folder, flags and type, and account 1.
					Database.AddParameter(insertCommand, "@syncUid", null);
					Database.AddParameter(insertCommand, "@syncVid", null);
					Database.AddParameter(insertCommand, "@syncFlags", 0);
					Database.AddParameter(insertCommand, "@folder", newContactFolderId);
					Database.AddParameter(insertCommand, "@syncFolder", 0);
					Database.AddParameter(insertCommand, "@flags", 0L);

					Database.AddParameter(insertCommand, "@type", 0L);

					Database.AddParameter(insertCommand, "@account", 1L);

					// Fields the old table does not supply get fixed defaults: unknown gender,
					// DateTime.MinValue as birthday, and empty nickname and initials.
					Database.AddParameter(insertCommand, "@gender", MailClient.Contact.Gender.Unknown);
					Database.AddParameter(insertCommand, "@birthday", DateTime.MinValue);

					// Old columns map onto new ones: prefix to salutation, givenName to firstName,
					// surname to lastName, commonName to displayName and alias to fileAs; the
					// remaining columns keep their names.
					Database.AddParameter(insertCommand, "@salutation", folderReader["prefix"]);
					Database.AddParameter(insertCommand, "@firstName", folderReader["givenName"]);
					Database.AddParameter(insertCommand, "@middleName", folderReader["middleName"]);
					Database.AddParameter(insertCommand, "@lastName", folderReader["surname"]);
					Database.AddParameter(insertCommand, "@suffix", folderReader["suffix"]);
					Database.AddParameter(insertCommand, "@displayName", folderReader["commonName"]);
					Database.AddParameter(insertCommand, "@nickName", "");
					Database.AddParameter(insertCommand, "@initials", "");
					Database.AddParameter(insertCommand, "@fileAs", folderReader["alias"]);

					Database.AddParameter(insertCommand, "@listSubscribe", folderReader["listSubscribe"]);
					Database.AddParameter(insertCommand, "@listUnsubscribe", folderReader["listUnsubscribe"]);
					Database.AddParameter(insertCommand, "@listHelp", folderReader["listHelp"]);

					Database.AddParameter(insertCommand, "@comment", folderReader["comment"]);
					Database.AddParameter(insertCommand, "@description", folderReader["description"]);
					Database.AddParameter(insertCommand, "@organization", folderReader["organization"]);
					Database.AddParameter(insertCommand, "@title", folderReader["title"]);
					Database.AddParameter(insertCommand, "@languageList", folderReader["languageList"]);

					// This new id, not the old contact id, links every copied child row to the new
					// contact.
					long newContactId = (long)insertCommand.ExecuteScalar();
					#endregion

					#region emails
					// Child rows are read by the old id and written under the new one: old contact
					// 7 copied as new contact 42 has its emails read with contactId 7 and inserted
					// with parentId 42.
					selectEmails.Parameters.Clear();
					Database.AddParameter(selectEmails, "@contactId", folderReader["id"]);
					using (IDataReader emailReader = selectEmails.ExecuteReader())
					{
						while (emailReader.Read())
						{
							insertEmails.Parameters.Clear();
							Database.AddParameter(insertEmails, "@parentId", newContactId);
							Database.AddParameter(insertEmails, "@email", emailReader["email"]);
							// No display name is read from the old email rows, so each copy stores
							// an empty one.
							Database.AddParameter(insertEmails, "@displayName", "");
							Database.AddParameter(insertEmails, "@purpose", emailReader["purpose"]);
							Database.AddParameter(insertEmails, "@description", emailReader["description"]);
							insertEmails.ExecuteNonQuery();
						}
					}
					#endregion

					#region homepages
					selectHomepages.Parameters.Clear();
					Database.AddParameter(selectHomepages, "@contactId", folderReader["id"]);
					using (IDataReader homepageReader = selectHomepages.ExecuteReader())
					{
						while (homepageReader.Read())
						{
							string purpose = (string)homepageReader["purpose"];
							// Homepage rows tagged IM or SKYPE go to ContactIM instead of
							// ContactHomepages: IM maps to the AIM type and SKYPE to Skype, the
							// old url becomes the uin, and the original purpose string is kept.
							if (purpose == "IM" || purpose == "SKYPE")
							{
								insertIMs.Parameters.Clear();
								Database.AddParameter(insertIMs, "@parentId", newContactId);
								Database.AddParameter(insertIMs, "@displayName", "");
								Database.AddParameter(insertIMs, "@imType", (long)((purpose == "IM") ? Contact.IMType.AIM : Contact.IMType.Skype));
								Database.AddParameter(insertIMs, "@uin", homepageReader["url"]);
								Database.AddParameter(insertIMs, "@uri", "");
								Database.AddParameter(insertIMs, "@purpose", homepageReader["purpose"]);
								Database.AddParameter(insertIMs, "@description", homepageReader["description"]);
								insertIMs.ExecuteNonQuery();
							}
							else
							{
								insertHomepages.Parameters.Clear();
                                
								Database.AddParameter(insertHomepages, "@parentId", newContactId);
								Database.AddParameter(insertHomepages, "@url", homepageReader["url"]);
								Database.AddParameter(insertHomepages, "@purpose", homepageReader["purpose"]);
								Database.AddParameter(insertHomepages, "@description", homepageReader["description"]);
								insertHomepages.ExecuteNonQuery();
							}
						}
					}
					#endregion

					#region address
					selectAdrs.Parameters.Clear();
					Database.AddParameter(selectAdrs, "@contactId", folderReader["id"]);
					using (IDataReader adrReader = selectAdrs.ExecuteReader())
					{
						while (adrReader.Read())
						{
							insertAdrs.Parameters.Clear();
							Database.AddParameter(insertAdrs, "@parentId", newContactId);
							Database.AddParameter(insertAdrs, "@mailingName", adrReader["mailingName"]);
							Database.AddParameter(insertAdrs, "@street", adrReader["street"]);
							Database.AddParameter(insertAdrs, "@streetNumber", adrReader["streetNumber"]);
							Database.AddParameter(insertAdrs, "@city", adrReader["city"]);
							Database.AddParameter(insertAdrs, "@county", adrReader["county"]);
							Database.AddParameter(insertAdrs, "@country", adrReader["country"]);
							Database.AddParameter(insertAdrs, "@zip", adrReader["zip"]);
							Database.AddParameter(insertAdrs, "@purpose", adrReader["purpose"]);
							Database.AddParameter(insertAdrs, "@description", adrReader["description"]);
							insertAdrs.ExecuteNonQuery();
						}
					}
					#endregion
					#region telephone numbers
					// Prefix, number and suffix stay separate columns and are copied unchanged.
					selectTels.Parameters.Clear();
					Database.AddParameter(selectTels, "@contactId", folderReader["id"]);
					using (IDataReader telReader = selectTels.ExecuteReader())
					{
						while (telReader.Read())
						{
							insertTels.Parameters.Clear();
							Database.AddParameter(insertTels, "@parentId", newContactId);
							Database.AddParameter(insertTels, "@prefix", telReader["prefix"]);
							Database.AddParameter(insertTels, "@telephone", telReader["telephone"]);
							Database.AddParameter(insertTels, "@suffix", telReader["suffix"]);
							Database.AddParameter(insertTels, "@purpose", telReader["purpose"]);
							Database.AddParameter(insertTels, "@description", telReader["description"]);
							insertTels.ExecuteNonQuery();
						}
					}
					#endregion
				}
			}

			// Disposal waits until the folder reader is closed, since most of these commands ran
			// inside its loop.
			updateRootName.Dispose();
			insertContactRoot.Dispose();
			selectFolders.Dispose();
			selectEmails.Dispose();
			selectHomepages.Dispose();
			selectTels.Dispose();
			selectAdrs.Dispose();
			insertCommand.Dispose();
			insertEmails.Dispose();
			insertHomepages.Dispose();
			insertTels.Dispose();
			insertAdrs.Dispose();
			insertIMs.Dispose();
		}

		/// <summary>
		/// Inserts one MailAddresses row for a single address of a message: type records which
		/// header it came from and position its index within that header's list. The uint position
		/// is cast to int, and the address's Name and Address fill displayName and address.
		/// </summary>
		private static void StoreAddress(IDbCommand addAddressCommand, long messageId, MailAddressType type, uint position, MailClient.Mail.MailAddress mail)
		{
			addAddressCommand.Parameters.Clear();
			Database.AddParameter(addAddressCommand, "@parentId", messageId);
			Database.AddParameter(addAddressCommand, "@type", (int)type);
			Database.AddParameter(addAddressCommand, "@position", (int)position);
			Database.AddParameter(addAddressCommand, "@displayName", mail.Name);
			Database.AddParameter(addAddressCommand, "@address", mail.Address);
			addAddressCommand.ExecuteNonQuery();
		}

		/// <summary>
		/// Splits the encoded address fields of every LocalMails row into separate MailAddresses
		/// rows. from, sender and replyTo decode as single addresses stored at position 0; to, cc
		/// and bcc decode as collections with one row per entry.
		/// </summary>
		public static void UpdateMailAddresses(IDbConnection connection)
		{
			#region sql commands
			IDbCommand addAddressCommand = connection.CreateCommand();
			addAddressCommand.CommandText =
				"INSERT INTO mail_index.MailAddresses " +
				"(   \"parentId\", \"type\", \"position\", " +
				"\"displayName\",   " +
				"\"address\")   " +
				"VALUES    " +
				"(@parentId, @type, @position, @displayName, @address)";
			addAddressCommand.Prepare();

			IDbCommand selectMessagesCommand = connection.CreateCommand();
			selectMessagesCommand.CommandText =
				"SELECT \"id\", \"from\", \"sender\", \"replyTo\", \"to\", \"cc\", \"bcc\" FROM mail_index.LocalMails";

			selectMessagesCommand.Prepare();
			#endregion

			using (IDataReader reader = selectMessagesCommand.ExecuteReader())
			{
				while (reader.Read())
				{
					// Column indexes follow the SELECT list: 0 id, 1 from, 2 sender, 3 replyTo, 4
					// to, 5 cc, 6 bcc.
					long messageId = reader.GetInt64(0);
					MailClient.Mail.MailAddress from = MailClient.Mail.MailAddress.FromEncoded(reader.GetString(1));
					MailClient.Mail.MailAddress sender = MailClient.Mail.MailAddress.FromEncoded(reader.GetString(2));
					MailClient.Mail.MailAddress replyTo = MailClient.Mail.MailAddress.FromEncoded(reader.GetString(3));
					MailClient.Mail.MailAddressCollection to = MailClient.Mail.MailAddressCollection.FromEncodedString(reader.GetString(4));
					MailClient.Mail.MailAddressCollection cc = MailClient.Mail.MailAddressCollection.FromEncodedString(reader.GetString(5));
					MailClient.Mail.MailAddressCollection bcc = MailClient.Mail.MailAddressCollection.FromEncodedString(reader.GetString(6));

					StoreAddress(addAddressCommand, messageId, MailAddressType.From, 0, from);
					StoreAddress(addAddressCommand, messageId, MailAddressType.Sender, 0, sender);
					StoreAddress(addAddressCommand, messageId, MailAddressType.ReplyTo, 0, replyTo);

					// Positions restart at 0 for each list and count up through the
					// post-increment: three To addresses and two Cc addresses get To positions 0,
					// 1, 2 and Cc positions 0, 1.
					uint pos = 0;
					foreach (MailClient.Mail.MailAddress mail in to)
						StoreAddress(addAddressCommand, messageId, MailAddressType.To, pos++, mail);

					pos = 0;
					foreach (MailClient.Mail.MailAddress mail in cc)
						StoreAddress(addAddressCommand, messageId, MailAddressType.Cc, pos++, mail);

					pos = 0;
					foreach (MailClient.Mail.MailAddress mail in bcc)
						StoreAddress(addAddressCommand, messageId, MailAddressType.Bcc, pos++, mail);
				}
			}
			addAddressCommand.Dispose();
			selectMessagesCommand.Dispose();

		}

		/// <summary>
		/// Rewrites stored Jabber account settings: a host of talk.google.com gets port 5223 with
		/// SSL on, and any other Jabber host gets SSL off. Accounts of other types are read but
		/// never written back.
		/// </summary>
		public static void DisableUseSSLIMSetting(IDbConnection connection)
		{
			IDbCommand selectCommand = connection.CreateCommand();
			selectCommand.CommandText = "SELECT \"id\", \"data\" FROM accounts";
			selectCommand.Prepare();

			IDbCommand updateCommand = connection.CreateCommand();
			updateCommand.CommandText = "UPDATE accounts set \"data\"=@data where \"id\"=@id";
			updateCommand.Prepare();

			BinaryFormatter formatter = new BinaryFormatter();
			using (IDataReader reader = selectCommand.ExecuteReader())
			{

				while (reader.Read())
				{
					int id = Convert.ToInt32(reader[0], CultureInfo.InvariantCulture);
					byte[] data = (byte[])reader[1];
					// The data column holds a BinaryFormatter-serialized AccountConfiguration; the
					// cast expects exactly that type.
					AccountConfiguration config = (AccountConfiguration)formatter.Deserialize(new MemoryStream(data));
					// The id is taken from the row and set before CreateAccount builds the
					// account, and this same config.id keys the UPDATE below.
					config.id = id;
					IAccount account = config.CreateAccount();

					// Only Jabber accounts are modified and saved; for any other account the loop
					// moves on without touching its row.
					if (account is JabberAccount)
					{
						if (((JabberAccount)account).JabberConfiguration.Host == "talk.google.com")
						{
							((JabberAccount)account).JabberConfiguration.Port = 5223;
							((JabberAccount)account).JabberConfiguration.UseSSL = true;
						}
						else
							((JabberAccount)account).JabberConfiguration.UseSSL = false;
						// modified accounts, need to save settings
						MemoryStream ms = new MemoryStream();
						// The config object read from the row is what gets serialized, not the
						// account, and its bytes replace the data column under the same id.
						formatter.Serialize(ms, config);
						updateCommand.Parameters.Clear();
						Database.AddParameter(updateCommand, "@id", config.id);
						Database.AddParameter(updateCommand, "@data", ms.ToArray());
						updateCommand.ExecuteNonQuery();
					}
				}
			}

			selectCommand.Dispose();
			updateCommand.Dispose();
		}

	}
}
