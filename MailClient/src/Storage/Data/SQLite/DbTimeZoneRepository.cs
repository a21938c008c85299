/*
 * Stores time zone records in the timezones.TimeZones table, each a hash blob plus a time zone
 * data blob. New rows are inserted through a prepared command that returns the new row id, and
 * lookups go from a hash to a row id and then through FindByOid to a loaded item. Both commands
 * are prepared once in the constructor and reused, so their parameters are cleared before each
 * use. The generic Add, Remove, Modify and ModifyItem overrides all forward unchanged to
 * DbRepository.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using MailClient.Db;
using MailClient.Schedule;

namespace MailClient.Storage.Data.SQLite
{
  class DbTimeZoneRepository : DbRepository<ITimeZoneRepositoryItem>, ITimeZoneRepository
  {
    /// <summary>
    /// Built on the write connection; findTimeZoneByHashCommand is built on the separate read
    /// connection.
    /// </summary>
    private readonly IDbCommand addCommand;
    private readonly IDbCommand findTimeZoneByHashCommand;

    #region Construction
    public DbTimeZoneRepository(Compactor compactor) : base(compactor, "timezones.TimeZones", new string[] { "timezones" }) 
    {
      addCommand = databaseConnection.CreateCommand();
      // The trailing SELECT last_insert_rowid() makes ExecuteScalar return the id SQLite assigned
      // to the inserted row, which becomes the new item's oid.
      addCommand.CommandText =
"INSERT INTO timezones.TimeZones (\t\"timeZoneHash\", \"timeZone\")\tVALUES \t(@timeZoneHash, @timeZone);" +
        "SELECT last_insert_rowid()";
      addCommand.Prepare();

      findTimeZoneByHashCommand = databaseReadConnection.CreateCommand();
      findTimeZoneByHashCommand.CommandText = @"SELECT ""id"" FROM timezones.TimeZones WHERE timeZoneHash= @timeZoneHash";
      findTimeZoneByHashCommand.Prepare();
    }
    #endregion

    #region DbRepository<ITimeZoneRepositoryItem> Members
    override protected void Dispose(bool disposing)
    {
      addCommand.Dispose();
      findTimeZoneByHashCommand.Dispose();
      base.Dispose(disposing);
    }

    #endregion

    #region DbRepository Member
    override protected ITimeZoneRepositoryItem Load(IDataReader reader)
    {
      // Calling GetBytes with a null buffer returns the blob's length, so each array is sized
      // exactly before the second call copies the data; column 1 is the hash and column 2 the time
      // zone data.
      int bytesToRead = (int)reader.GetBytes(1, 0, null, 0, 0);
      byte[] hash = new byte[bytesToRead];
      reader.GetBytes(1, 0, hash, 0, bytesToRead);

      bytesToRead = (int)reader.GetBytes(2, 0, null, 0, 0);
      byte[] timeZone = new byte[bytesToRead];
      reader.GetBytes(2, 0, timeZone, 0, bytesToRead);

      // SQLite hands back integer ids as boxed Int64, so the value is unboxed to long before being
      // converted to ulong.
      return new DbTimeZoneRepositoryItem((ulong)(long)reader["id"],
        hash, timeZone);
    }
    #endregion

    #region IRepository<ITimeZoneRepositoryItem> Member
    override protected ITimeZoneRepositoryItem Store(ITimeZoneRepositoryItem timeZone)
    {
      // Parameters are cleared because the same prepared command is reused for every insert.
      addCommand.Parameters.Clear();
      Database.AddParameter(addCommand, "@timeZoneHash", timeZone.TimeZoneHash);
      Database.AddParameter(addCommand, "@timeZone", timeZone.TimeZone);
      ulong oid = (ulong)(long)addCommand.ExecuteScalar();

      return new DbTimeZoneRepositoryItem(oid, timeZone);
    }

    override protected void Update(IEnumerable<ITimeZoneRepositoryItem> messages, IEnumerable<string> propertyNames)
    {
      throw new NotImplementedException("TODO_STORAGE");
    }
    #endregion

    #region ITimeZoneRepository Members

    /// <summary>
    /// Finds a time zone by its hash.
    /// </summary>
    /// <param name="hash">Hash to find.</param>
    /// <param name="timeZone">If true found item</param>
    /// <returns>True if found. Throws exception if found multiple items. False if not found.</returns>
    public bool TryFindTimeZoneByHash(byte[] hash, out ITimeZoneRepositoryItem timeZone)
    {
      // Locking the shared command keeps concurrent callers from overwriting each other's
      // parameter before the reader runs.
      lock (findTimeZoneByHashCommand)
      {
        findTimeZoneByHashCommand.Parameters.Clear();
        Database.AddParameter(findTimeZoneByHashCommand, "@timeZoneHash", hash);

        using (IDataReader reader = findTimeZoneByHashCommand.ExecuteReader())
        {
          // Returns on the first row, so only the first matching id is used and any later rows are
          // ignored.
          while (reader.Read())
          {
            timeZone = FindByOid((ulong)(long)reader["id"]);
            return true;                
          }
        }
      }

      // Reached only when the query returned no rows.
      timeZone = null;
      return false;
    }

    #endregion

    public override IEnumerable<ITimeZoneRepositoryItem> Add<ST>(object senderContext, IEnumerable<ST> items)
    {
      return base.Add(senderContext, items);
    }

    public override void Remove<ST>(object senderContext, IEnumerable<ST> items)
    {
      base.Remove(senderContext, items);
    }

    public override void Modify<ST>(object senderContext, IEnumerable<ST> items, IEnumerable<string> propertyNames)
    {
      base.Modify(senderContext, items, propertyNames);
    }

    public override void ModifyItem<ST>(object senderContext, ST item, string propertyName)
    {
      base.ModifyItem(senderContext, item, propertyName);
    }

    public override void ModifyItem<ST>(object senderContext, ST item, IEnumerable<string> propertyNames)
    {
      base.ModifyItem(senderContext, item, propertyNames);
    }

    public override void Modify<ST>(object senderContext, IEnumerable<ST> items, string propertyName)
    {
      base.Modify(senderContext, items, propertyName);
    }

    public override IEnumerable<ITimeZoneRepositoryItem> Add<ST>(IEnumerable<ST> items)
    {
      return base.Add(items);
    }

    public override void Remove<ST>(IEnumerable<ST> items)
    {
      base.Remove(items);
    }

    public override void Modify<ST>(IEnumerable<ST> items, IEnumerable<string> propertyNames)
    {
      base.Modify(items, propertyNames);
    }

    public override void ModifyItem<ST>(ST item, string propertyName)
    {
      base.ModifyItem(item, propertyName);
    }

    public override void ModifyItem<ST>(ST item, IEnumerable<string> propertyNames)
    {
      base.ModifyItem(item, propertyNames);
    }

    public override void Modify<ST>(IEnumerable<ST> items, string propertyName)
    {
      base.Modify(items, propertyName);
    }
  }
}
