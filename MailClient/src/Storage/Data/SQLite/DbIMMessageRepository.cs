/*
 * Stores instant messages in SQLite. Rows go to im_data.IMMessages and subject and message text go
 * to the full-text table IMMessagesIndex3; reads come back through IMMessagesView. The constructor
 * prepares four reusable commands. Store inserts the row and then the full-text row under the new
 * id. Update handles only the flags and account properties, and RemoveOids also deletes the
 * full-text rows. FindCallback turns subject and message field queries into MATCH subqueries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using MailClient.Db;
using MailClient.Storage.Protocols;
using MailClient.Storage.Query;

namespace MailClient.Storage.Data.SQLite
{
	internal class DbIMMessageRepository : DbRepository<IIMMessageRepositoryItem>, IIMMessageRepository
	{
		#region Data
		
		/// <summary>
		/// Each command is prepared once and shared by every call, so its parameters are cleared
		/// before each use.
		/// </summary>
		private readonly IDbCommand addCommand;
		private readonly IDbCommand addFtiCommand;
		private readonly IDbCommand modifyCommand;
		private readonly IDbCommand modifyAccountCommand;
		#endregion

		#region Constructors
		/// <summary>
		/// Reads go through the view named here; the schema list names the attached database the
		/// base class works with.
		/// </summary>
		public DbIMMessageRepository(Compactor compactor) : 
			base(compactor, "im_data.IMMessagesView", new string[] {"im_data"}) {
			
			addCommand = databaseConnection.CreateCommand();
			// The trailing SELECT last_insert_rowid() makes ExecuteScalar in Store return the id
			// SQLite assigned to the new row.
			addCommand.CommandText = 
			  "INSERT INTO im_data.IMMessages (" +
			  "	\"account\", " +
			  "	\"userIMId\", " +
			  "	\"iMType\", " +
			  "	\"userUin\", " +
			  "	\"flags\", " +
			  "	\"type\", " +
			  "	\"time\", " +
			  "	\"thread\"" +
			  ") " +
				"VALUES " +
			  "	(@account, @userIMId, @iMType, @userUin, @flags, @type, @time, " +
			  "	@thread);SELECT last_insert_rowid()";
			addCommand.Prepare();
			
			addFtiCommand = databaseConnection.CreateCommand();
			// Full-text rows are keyed by the message id, which lets searches and removal join
			// back to IMMessages.
			addFtiCommand.CommandText = 
			  "INSERT INTO im_data.IMMessagesIndex3 (" +
			  "	\"id\", " +
			  "	\"subject\", " +
			  "	\"message\"" +
			  ") " +
				"VALUES " +
			  "	(@id, @subject, @message)";
			addFtiCommand.Prepare();
			
			modifyCommand = databaseConnection.CreateCommand();
			modifyCommand.CommandText = "UPDATE im_data.IMMessages SET flags=@flags WHERE id=@id";
			modifyCommand.Prepare();

			modifyAccountCommand = databaseConnection.CreateCommand();
			modifyAccountCommand.CommandText = "UPDATE im_data.IMMessages SET account=@account WHERE id=@id";
			modifyAccountCommand.Prepare();
		}
		#endregion

		#region Overrides
		/// <summary>
		/// Releases the four prepared commands before the base class handles the rest of the
		/// disposal.
		/// </summary>
		protected override void Dispose(bool disposing) {

			addCommand.Dispose();
			
			addFtiCommand.Dispose();
			
			modifyCommand.Dispose();
			
			modifyAccountCommand.Dispose();

			base.Dispose(disposing);
		}

		protected override IIMMessageRepositoryItem Load(IDataReader reader) {
			// SQLite integers arrive as long and are narrowed to the enum and ulong types. A null
			// iMType loads as Unknown and a null subject loads as an empty string.
			return new DbIMMessageRepositoryItem((ulong)((long)reader["id"]), this, 
														   (string)reader["account"],
														   (ulong)((long)reader["userIMId"]),
														   reader["iMType"] is DBNull ? MailClient.Contact.IMType.Unknown : (MailClient.Contact.IMType)((int)((long)reader["iMType"])),
														   (string)reader["userUin"],
														   (MailClient.IM.IMFlags)((int)((long)reader["flags"])),
														   (MailClient.IM.MessageType)((int)((long)reader["type"])),
														   (DateTime)reader["time"],
														   (string)reader["thread"], 
														   reader["subject"] is DBNull ? "" : (string)reader["subject"], 
														   (string)reader["message"]);
		}
		
		protected override IIMMessageRepositoryItem Store(IIMMessageRepositoryItem message) {
			#region Data access
			addCommand.Parameters.Clear();
			
			// Null account and thread values are stored as empty strings.
			Database.AddParameter(addCommand, "@account", message.AccountId ?? "");
			Database.AddParameter(addCommand, "@userIMId", message.UserIMId);
			Database.AddParameter(addCommand, "@iMType", (long)message.IMType);
			Database.AddParameter(addCommand, "@userUin", message.UserUIN);
			Database.AddParameter(addCommand, "@flags", (long)message.Flags);
			Database.AddParameter(addCommand, "@type", (long)message.Type);
			Database.AddParameter(addCommand, "@time", message.Time);
			Database.AddParameter(addCommand, "@thread", message.Thread ?? "");			

			// The scalar is the last_insert_rowid value, which is a long. It is converted to ulong
			// so the same id can be used for the full-text row and the returned item.
			ulong messageID = (ulong)(long)addCommand.ExecuteScalar();
			#endregion
			#region Insert FTI
			addFtiCommand.Parameters.Clear();
			Database.AddParameter(addFtiCommand, "@id", (long)messageID);
			Database.AddParameter(addFtiCommand, "@subject", message.Subject ?? "");
			Database.AddParameter(addFtiCommand, "@message", message.Message ?? "");
			addFtiCommand.ExecuteNonQuery();
			#endregion

			// The returned item carries the generated id and wraps the data of the message that
			// was passed in.
			return new DbIMMessageRepositoryItem((ulong)messageID, this, message);
		}

		/// <summary>
		/// Runs one UPDATE for each pair of message and property name, in order. For example,
		/// ["flags", "account"] runs two updates per message. Any other name throws
		/// NotImplementedException, and updates already run for earlier names stay applied.
		/// </summary>
		protected override void Update(IEnumerable<IIMMessageRepositoryItem> messages, IEnumerable<string> propertyNames) {
			// The foreach casts each item to DbIMMessageRepositoryItem, so any other
			// implementation throws InvalidCastException.
			foreach(DbIMMessageRepositoryItem mes in messages) {
				foreach(string name in propertyNames) {
					if(name == "flags") {
						modifyCommand.Parameters.Clear();
						Database.AddParameter(modifyCommand, "@id", mes.Oid);
						Database.AddParameter(modifyCommand, "@flags", mes.Flags);
						modifyCommand.ExecuteNonQuery();
					}
					else if(name == "account") {
						modifyAccountCommand.Parameters.Clear();
						Database.AddParameter(modifyAccountCommand, "@id", mes.Oid);
						Database.AddParameter(modifyAccountCommand, "@account", mes.AccountId ?? "");
						modifyAccountCommand.ExecuteNonQuery();
					}
					else {
						throw new NotImplementedException("TODO_STORAGE");
					}
				}
			}
		}

		/// <summary>
		/// oidList is a comma-separated list of ids placed inside IN (...). The base class removes
		/// the message rows first, and then the matching full-text rows are deleted.
		/// </summary>
		protected override void RemoveOids<ST>(string oidList, IEnumerable<ST> items) {
			base.RemoveOids<ST>(oidList, items);
			
			// Remove FTI index.
			using(IDbCommand removeFtiIndexCommand = databaseConnection.CreateCommand()) {
				// Finds the full-text docids through the index's _content table, whose c0id column
				// holds the message id.
				removeFtiIndexCommand.CommandText = 
					"DELETE FROM im_data.IMMessagesIndex3 WHERE docid IN " +
					" (SELECT docid FROM im_data.IMMessagesIndex3_content WHERE c0id IN (" + oidList + "));";
				// The statement is a DELETE, so the scalar result is ignored.
				removeFtiIndexCommand.ExecuteScalar();
			}
		}

		#endregion

		/// <summary>
		/// After the base class invalidates the items, each item's store reference is cleared so it
		/// no longer points back at this repository.
		/// </summary>
		protected override void Invalidate<ST>(IEnumerable<ST> items) {
			base.Invalidate(items);

			foreach(ST item in items) {
				IIMMessageRepositoryItem m = (IIMMessageRepositoryItem)item;
				(m as DbIMMessageRepositoryItem).store = null;
			}
		}

		/// <summary>
		/// Handles only FieldQuery conditions whose Name is exactly "subject" or "message". The
		/// invariant-culture comparison is case-sensitive, so "Subject" is passed to the base
		/// class. For example, Name "subject" with Value "hello" becomes "id" IN (SELECT "id" FROM
		/// im_data.IMMessagesIndex3 WHERE subject MATCH 'hello'), with the value escaped and placed
		/// inside single quotes.
		/// </summary>
		protected override bool FindCallback(QueryCondition query, object context, out string processedQuery) {
			if(query is FieldQuery) {
				FieldQuery fq = query as FieldQuery;
				
				switch(string.Compare(fq.Name, "subject", StringComparison.InvariantCulture)) {
					case 0:
						processedQuery = string.Format("\"id\" IN (SELECT \"id\" FROM im_data.IMMessagesIndex3 WHERE subject MATCH '{0}')",
													Database.Instance.EscapeString(fq.Value as string));
						return true;
					default:
						break;
				}
				
				switch(string.Compare(fq.Name, "message", StringComparison.InvariantCulture)) {
					case 0:
						processedQuery = string.Format("\"id\" IN (SELECT \"id\" FROM im_data.IMMessagesIndex3 WHERE message MATCH '{0}')",
													Database.Instance.EscapeString(fq.Value as string));
						return true;
					default:
						break;
				}
			}
			return base.FindCallback(query, context, out processedQuery);
		}


		/// <summary>
		/// These public Add, Remove and Modify overloads only forward to the base class.
		/// </summary>
		public override IEnumerable<IIMMessageRepositoryItem> Add<ST>(object senderContext, IEnumerable<ST> items) {
			return base.Add(senderContext, items);
		}

		public override void Remove<ST>(object senderContext, IEnumerable<ST> items) {
			base.Remove (senderContext, items);
		}

		public override void Modify<ST>(object senderContext, IEnumerable<ST> items, IEnumerable<string> propertyNames) {
			base.Modify (senderContext, items, propertyNames);
		}

		public override void ModifyItem<ST>(object senderContext, ST item, string propertyName) {
			base.ModifyItem (senderContext, item, propertyName);
		}

		public override void ModifyItem<ST>(object senderContext, ST item, IEnumerable<string> propertyNames) {
			base.ModifyItem (senderContext, item, propertyNames);
		}

		public override void Modify<ST>(object senderContext, IEnumerable<ST> items, string propertyName) {
			base.Modify (senderContext, items, propertyName);
		}

		public override IEnumerable<IIMMessageRepositoryItem> Add<ST>(IEnumerable<ST> items) {
			return base.Add(items);
		}

		public override void Remove<ST>(IEnumerable<ST> items) {
			base.Remove (items);
		}

		public override void Modify<ST>(IEnumerable<ST> items, IEnumerable<string> propertyNames) {
			base.Modify (items, propertyNames);
		}

		public override void ModifyItem<ST>(ST item, string propertyName) {
			base.ModifyItem (item, propertyName);
		}

		public override void ModifyItem<ST>(ST item, IEnumerable<string> propertyNames) {
			base.ModifyItem (item, propertyNames);
		}

		public override void Modify<ST>(IEnumerable<ST> items, string propertyName) {
			base.Modify (items, propertyName);
		}
	}
}
