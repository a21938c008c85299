using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using Mono.Data.Sqlite;

namespace MailClient.Db
{
	/// <summary>
	/// The local database of the profile: one SQLite file "&lt;name&gt;.dat" per database in the
	/// folder named by the DBLocation setting (which ends with a path separator). The helpers of
	/// this class work on "main.dat"; each repository opens connections of its own and attaches the
	/// files it uses, so that its transactions lock only those files. The first access creates the
	/// schema of a new profile and upgrades that of a profile written by an older version. Dates
	/// are stored as ticks, so queries compare them as numbers.
	/// </summary>
	public class Database
	{
		private static Database instance;
		private static readonly object instanceLock = new object();

		private readonly string location;

		/// <summary>
		/// The connection that the helper methods share; each use takes its lock.
		/// </summary>
		private readonly IDbConnection connection;

		/// <summary>
		/// Gets the database of the profile, opening it (and creating its schema) on first use.
		/// </summary>
		public static Database Instance
		{
			get
			{
				lock (instanceLock)
				{
					if (instance == null)
						instance = new Database(MailClient.Settings.Settings.Instance.GetValue("DBLocation", null));
					return instance;
				}
			}
		}

		private Database(string location)
		{
			if (string.IsNullOrEmpty(location))
				throw new InvalidOperationException("The DBLocation setting is empty.");

			Directory.CreateDirectory(location);
			this.location = location;
			this.connection = OpenConnection("main");

			CreateSchema();
		}

		/// <summary>
		/// Creates the schema of a new profile, upgrades a profile written by an older version (its
		/// database has tables but an older version), and refuses one written by a newer version.
		/// </summary>
		private void CreateSchema()
		{
			long version = (long)CommandScalar("PRAGMA main.user_version");
			if (version > DatabaseSchema.Version)
				throw new DatabaseNewerVersionException(string.Format("The profile in {0} has database version {1}; this version reads up to {2}.", location, version, DatabaseSchema.Version));
			if (version == DatabaseSchema.Version)
				return;
			bool older = (long)CommandScalar("SELECT count(*) FROM main.sqlite_master") > 0;

			lock (connection)
			{
				foreach (KeyValuePair<string, string[]> database in DatabaseSchema.Databases)
				{
					if (database.Key != "main")
					{
						using (IDbCommand command = connection.CreateCommand())
						{
							command.CommandText = "ATTACH DATABASE @file AS " + database.Key;
							AddParameter(command, "@file", location + database.Key + ".dat");
							command.ExecuteNonQuery();
						}
					}

					// Free pages are given back by the Compactor; this must be set before the first
					// table of the file is created.
					CommandNonQuery(connection, "PRAGMA " + database.Key + ".auto_vacuum=incremental");
					foreach (string statement in database.Value)
						CommandNonQuery(connection, statement);

					if (database.Key != "main")
						CommandNonQuery(connection, "DETACH DATABASE " + database.Key);
				}

				if (older)
					Upgrade();
				CommandNonQuery(connection, "PRAGMA main.user_version=" + DatabaseSchema.Version);
			}
		}

		/// <summary>
		/// Brings the data of a profile written by an older version to this schema through the
		/// steps of DatabaseUpgrade, in one transaction, each where the older schema holds what it
		/// reads: the composed rules are compiled again, the contacts of main.Contacts move to the
		/// contact store, the address index is built from the address columns of the messages, and
		/// the chat accounts get their SSL setting.
		/// </summary>
		private void Upgrade()
		{
			string[] attached = { "folders", "contact_index", "mail_index" };
			foreach (string name in attached)
			{
				using (IDbCommand command = connection.CreateCommand())
				{
					command.CommandText = "ATTACH DATABASE @file AS " + name;
					AddParameter(command, "@file", location + name + ".dat");
					command.ExecuteNonQuery();
				}
			}
			using (IDbTransaction transaction = connection.BeginTransaction())
			{
				DatabaseUpgrade.RebuildRules(connection);
				if ((long)CommandScalar("SELECT count(*) FROM main.sqlite_master WHERE name='Contacts'") > 0)
					DatabaseUpgrade.UpdateContacts(connection);
				if ((long)CommandScalar("SELECT count(*) FROM mail_index.sqlite_master WHERE name='LocalMails' AND sql LIKE '%\"from\"%'") > 0)
					DatabaseUpgrade.UpdateMailAddresses(connection);
				DatabaseUpgrade.DisableUseSSLIMSetting(connection);
				transaction.Commit();
			}
			foreach (string name in attached)
				CommandNonQuery(connection, "DETACH DATABASE " + name);
		}

		/// <summary>
		/// Adds a parameter to a command. Null is written as NULL, unsigned numbers, enums and
		/// booleans as integers, characters as text; other values are passed as they are.
		/// </summary>
		public static void AddParameter(IDbCommand command, string name, object value)
		{
			IDbDataParameter parameter = command.CreateParameter();
			parameter.ParameterName = name;

			if (value == null)
				value = DBNull.Value;
			else if (value is Enum)
				value = Convert.ToInt64(value);
			else if (value is ulong)
				value = unchecked((long)(ulong)value);
			else if (value is uint || value is ushort)
				value = Convert.ToInt64(value);
			else if (value is bool)
				value = (bool)value ? 1L : 0L;
			else if (value is char)
				value = value.ToString();

			parameter.Value = value;
			command.Parameters.Add(parameter);
		}

		/// <summary>
		/// Doubles the single quotes of a string that goes inside an SQL literal.
		/// </summary>
		public string EscapeString(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// Opens a new connection to a database of the profile. With null the connection opens an
		/// empty database in memory, to which the caller attaches the files it works on (a
		/// transaction then locks only those). The caller closes it.
		/// </summary>
		public IDbConnection OpenConnection(string name)
		{
			SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
			builder.DataSource = name == null ? ":memory:" : location + name + ".dat";
			builder.DateTimeFormat = SQLiteDateFormats.Ticks;

			IDbConnection result = new SqliteConnection(builder.ConnectionString);
			result.Open();
			return result;
		}

		/// <summary>
		/// Returns an open connection to the main database: a new one that the caller disposes,
		/// or, with newConnection false, the shared one.
		/// </summary>
		public IDbConnection GetOpenedConnection(bool newConnection)
		{
			return newConnection ? OpenConnection("main") : connection;
		}

		/// <summary>
		/// Runs a query on the main database. Values given as parameters bind to the "?" marks of
		/// the statement in their order.
		/// </summary>
		public IDataReader CommandQuery(string sql, params DatabaseParameter[] parameters)
		{
			lock (connection)
			{
				using (IDbCommand command = connection.CreateCommand())
				{
					command.CommandText = sql;
					foreach (DatabaseParameter parameter in parameters)
						AddParameter(command, null, parameter.Value);
					return command.ExecuteReader();
				}
			}
		}

		/// <summary>
		/// Runs a statement on the main database and returns the number of rows changed.
		/// </summary>
		public int CommandNonQuery(string sql)
		{
			lock (connection)
				return CommandNonQuery(connection, sql);
		}

		/// <summary>
		/// Runs a statement on the given connection and returns the number of rows changed.
		/// </summary>
		public int CommandNonQuery(IDbConnection connection, string sql)
		{
			using (IDbCommand command = connection.CreateCommand())
			{
				command.CommandText = sql;
				return command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Runs a query on the main database and returns the first column of its first row.
		/// </summary>
		public object CommandScalar(string sql)
		{
			lock (connection)
			{
				using (IDbCommand command = connection.CreateCommand())
				{
					command.CommandText = sql;
					return command.ExecuteScalar();
				}
			}
		}

		/// <summary>
		/// Inserts a row into a table of the main database and returns its id.
		/// </summary>
		public long InsertWithId(string table, params DatabaseParameter[] values)
		{
			lock (connection)
				return InsertWithId(connection, table, values);
		}

		/// <summary>
		/// Inserts a row through the given connection and returns its id.
		/// </summary>
		public long InsertWithId(IDbConnection connection, string table, DatabaseParameter[] values)
		{
			using (IDbCommand command = CreateInsertCommand(connection, table, values))
			{
				command.CommandText += ";SELECT last_insert_rowid()";
				return (long)command.ExecuteScalar();
			}
		}

		/// <summary>
		/// Inserts a row into a table of the main database.
		/// </summary>
		public void Insert(string table, params DatabaseParameter[] values)
		{
			lock (connection)
				using (IDbCommand command = CreateInsertCommand(connection, table, values))
					command.ExecuteNonQuery();
		}

		/// <summary>
		/// Sets columns of the rows of a table of the main database whose key column has the key's
		/// value.
		/// </summary>
		public void Update(string table, DatabaseParameter key, params DatabaseParameter[] values)
		{
			lock (connection)
			{
				using (IDbCommand command = connection.CreateCommand())
				{
					StringBuilder sql = new StringBuilder();
					sql.AppendFormat("UPDATE \"{0}\" SET ", table);
					for (int i = 0; i < values.Length; i++)
					{
						sql.AppendFormat("{0}\"{1}\"=@p{2}", i == 0 ? "" : ",", values[i].Name, i);
						AddParameter(command, "@p" + i, values[i].Value);
					}
					sql.AppendFormat(" WHERE \"{0}\"=@key", key.Name);
					AddParameter(command, "@key", key.Value);

					command.CommandText = sql.ToString();
					command.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Deletes the rows of a table of the main database whose key column has the key's value.
		/// </summary>
		public void Delete(string table, DatabaseParameter key)
		{
			lock (connection)
			{
				using (IDbCommand command = connection.CreateCommand())
				{
					command.CommandText = string.Format("DELETE FROM \"{0}\" WHERE \"{1}\"=@key", table, key.Name);
					AddParameter(command, "@key", key.Value);
					command.ExecuteNonQuery();
				}
			}
		}

		private static IDbCommand CreateInsertCommand(IDbConnection connection, string table, DatabaseParameter[] values)
		{
			IDbCommand command = connection.CreateCommand();
			StringBuilder columns = new StringBuilder();
			StringBuilder parameters = new StringBuilder();
			for (int i = 0; i < values.Length; i++)
			{
				columns.AppendFormat("{0}\"{1}\"", i == 0 ? "" : ",", values[i].Name);
				parameters.AppendFormat("{0}@p{1}", i == 0 ? "" : ",", i);
				AddParameter(command, "@p" + i, values[i].Value);
			}
			command.CommandText = string.Format("INSERT INTO \"{0}\" ({1}) VALUES ({2})", table, columns, parameters);
			return command;
		}
	}
}
