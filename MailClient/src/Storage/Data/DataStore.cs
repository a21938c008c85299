using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Mono.Data.Sqlite;

namespace MailClient.Storage.Data
{
    /// <summary>
    /// The profile's settings file (settings.dat): an SQLite database with one table of named
    /// string values. Each write goes to the file at once.
    /// </summary>
    public class DataStore : IDisposable
    {
        private readonly string fileName;
        private readonly object sync = new object();
        private SqliteConnection connection;

        /// <summary>
        /// Opens the file, creating it and its table when they do not exist yet.
        /// </summary>
        public DataStore(string fileName)
        {
            this.fileName = Path.GetFullPath(fileName);
            connection = new SqliteConnection("Data Source=" + this.fileName + ";DateTimeFormat=Ticks");
            connection.Open();
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = "CREATE TABLE IF NOT EXISTS Settings (name TEXT PRIMARY KEY, value TEXT)";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The full path of the file.
        /// </summary>
        public string FileName
        {
            get { return fileName; }
        }

        /// <summary>
        /// Reads every stored value.
        /// </summary>
        public Dictionary<string, string> GetValues()
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            lock (sync)
            {
                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT name, value FROM Settings";
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            values[reader.GetString(0)] = reader.IsDBNull(1) ? null : reader.GetString(1);
                        }
                    }
                }
            }
            return values;
        }

        /// <summary>
        /// Stores the value under the name, replacing the value stored before.
        /// </summary>
        public void SetValue(string name, string value)
        {
            lock (sync)
            {
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = "INSERT OR REPLACE INTO Settings (name, value) VALUES (@name, @value)";
                    command.Parameters.AddWithValue("@name", name);
                    command.Parameters.AddWithValue("@value", (object)value ?? DBNull.Value);
                    command.ExecuteNonQuery();
                }
            }
        }

        public void Dispose()
        {
            lock (sync)
            {
                if (connection != null)
                {
                    connection.Dispose();
                    connection = null;
                }
            }
        }
    }
}
