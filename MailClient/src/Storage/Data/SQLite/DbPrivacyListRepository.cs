/*
 * Stores privacy lists and their privacy items in two SQLite tables, privacyLists and
 * privacyItems, in the "privacylists" database. The constructor prepares commands once, and each
 * use clears their Parameters before adding fresh values. List rows reach the shared DbRepository
 * base through the Load, Store and Update overrides. Privacy items skip the base: LoadPrivacyItems
 * and AddPrivacyItem run their own SQL while holding a lock on databaseConnection. The many public
 * Add, Remove, Modify and ModifyItem overrides only forward to the base class.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MailClient.Db;
using MailClient.IM;
using MailClient.Storage.Application;
using PrivacyList = MailClient.Storage.Application.PrivacyList;

namespace MailClient.Storage.Data.SQLite
{
    class DbPrivacyListRepository : DbRepository<IPrivacyListRepositoryItem>, IPrivacyListRepository
    {
        #region commands
        /// <summary>
        /// Inserts a list and, in the same command text, selects last_insert_rowid(), so
        /// ExecuteScalar returns the new row id.
        /// </summary>
        private readonly IDbCommand addCommand;
        private readonly IDbCommand modifyCommand;
        private readonly IDbCommand addPrivacyItemCommand;
        private readonly IDbCommand modifyPrivacyItemCommand;
        private readonly IDbCommand removePrivacyItemCommand;
        private readonly IDbCommand loadPrivacyItemsCommand;
        #endregion commands

        /// <summary>
        /// Constructor.
        /// </summary>
        public DbPrivacyListRepository(Compactor compactor)
            : base(compactor, "privacylists.privacyLists", new string[] { "privacylists" })
        {
            addCommand = databaseConnection.CreateCommand();
            addCommand.CommandText =
                "INSERT INTO privacylists.privacyLists (\t"
                + "\"account\", \"name\",  \"flags\")"
                + "\tVALUES \t"
                + "(@account, @name, @flags);"
                + "SELECT last_insert_rowid()";
            addCommand.Prepare();

            modifyCommand = databaseConnection.CreateCommand();
            modifyCommand.CommandText = "UPDATE privacylists.privacyLists SET name=@name WHERE id=@id";
            modifyCommand.Prepare();

            addPrivacyItemCommand = databaseConnection.CreateCommand();
            addPrivacyItemCommand.CommandText =
                "INSERT INTO privacylists.privacyItems (\t"
                + "\"privacyListId\", \"type\",  \"resourceIdentifier\",  \"flags\")"
                + "\tVALUES \t"
                + "(@privacyListId, @type,@resourceIdentifier, @flags);"
                + "SELECT last_insert_rowid()";
            addCommand.Prepare();

            modifyPrivacyItemCommand = databaseConnection.CreateCommand();
            modifyPrivacyItemCommand.CommandText = "UPDATE privacylists.privacyItems SET flags=@flags WHERE id=@id";
            modifyPrivacyItemCommand.Prepare();

            removePrivacyItemCommand = databaseConnection.CreateCommand();
            removePrivacyItemCommand.CommandText = "DELETE FROM privacylists.privacyItems WHERE id=@id";
            removePrivacyItemCommand.Prepare();

            loadPrivacyItemsCommand = databaseConnection.CreateCommand();
            loadPrivacyItemsCommand.CommandText = "SELECT \"id\", \"type\", \"resourceIdentifier\", \"flags\" from privacylists.privacyItems where \"privacyListId\"=@privacyListId";
            loadPrivacyItemsCommand.Prepare();
        }

        #region DbRepository<IPrivacyListRepository> Members

        /// <summary>
        /// Manually disposes the object.
        /// </summary>
        /// <param name="disposing">
        /// True if called from Dispose() or False if called from finalizer.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // Commands are disposed before the base class's own cleanup runs.
            addCommand.Dispose();
            modifyCommand.Dispose();
            addPrivacyItemCommand.Dispose();
            modifyPrivacyItemCommand.Dispose();
            removePrivacyItemCommand.Dispose();
            loadPrivacyItemsCommand.Dispose();
            
            base.Dispose(disposing);
        }

        protected override IPrivacyListRepositoryItem Load(IDataReader reader)
        {
            // SQLite returns integer columns boxed as Int64; unboxing straight to UInt64 or int
            // would throw InvalidCastException, so each value is unboxed as Int64 first and then
            // converted.
            return new DbPrivacyListRepositoryItem((UInt64)(Int64)reader["id"],
                    this,
                    (string)reader["account"],
                    (string)reader["name"],
                    (PrivacyListFlags)(int)(Int64)reader["flags"]);
        }

        protected override IPrivacyListRepositoryItem Store(IPrivacyListRepositoryItem privacyList)
        {
            addCommand.Parameters.Clear();
            // A null account id is stored as an empty string.
            Database.AddParameter(addCommand, "@account", privacyList.AccountId ?? "");
            Database.AddParameter(addCommand, "@name", privacyList.Name);
            // Flags go through int to long, the integer width the reader hands back in Load.
            Database.AddParameter(addCommand, "@flags", (long)(int)privacyList.Flags);
            // The trailing SELECT makes the scalar the new row id, which becomes the Oid of the
            // returned item.
            long privacyListId = (long)addCommand.ExecuteScalar();
            return new DbPrivacyListRepositoryItem((UInt64)privacyListId,
                this,
                privacyList);
        }

        protected override void Update(IEnumerable<IPrivacyListRepositoryItem> privacyLists, IEnumerable<string> propertyNames)
        {
            // Each list must be a DbPrivacyListRepositoryItem or the cast throws. Every property
            // name triggers its own UPDATE: for names {"name","flags"}, each list gets two
            // statements. Only "flags" and "name" are handled, and any other name throws
            // NotImplementedException.
            foreach (DbPrivacyListRepositoryItem privacyList in privacyLists)
            {
                foreach (string propertyName in propertyNames)
                {
                    if (propertyName == "flags")
                    {
                        // A throwaway command is created and disposed per call instead of a
                        // prepared one.
                        using (IDbCommand modifyFlagsCommand = databaseConnection.CreateCommand())
                        {
                            modifyFlagsCommand.CommandText = "UPDATE privacylists.privacyLists SET flags=@flags WHERE id=@id";
                            Database.AddParameter(modifyFlagsCommand, "@id", privacyList.Oid);
                            Database.AddParameter(modifyFlagsCommand, "@flags", (long)(int)privacyList.Flags);
                            modifyFlagsCommand.ExecuteNonQuery();
                        }
                    }
                    else if (propertyName == "name")
                    {
                        modifyCommand.Parameters.Clear();
                        Database.AddParameter(modifyCommand, "@id", privacyList.Oid);
                        Database.AddParameter(modifyCommand, "@name", privacyList.Name);
                        modifyCommand.ExecuteNonQuery();
                    }
                    else
                        throw new NotImplementedException("TODO_STORAGE");
                }
            }
        }

        /// <summary>
        /// Only the "flags" property of a PrivacyList.PrivacyItem is written; any other object or
        /// property returns without touching the database.
        /// </summary>
        public void UpdateField(object obj, string property)
        {
            lock (databaseConnection)
            {
                if (obj is PrivacyList.PrivacyItem)
                {
                    if (property == "flags")
                    {
                        modifyPrivacyItemCommand.Parameters.Clear();
                        Database.AddParameter(modifyPrivacyItemCommand, "@id", ((PrivacyList.PrivacyItem)obj).dataObject.Oid);
                        // The flags value is passed as is, without the long conversion used for
                        // list flags.
                        Database.AddParameter(modifyPrivacyItemCommand, "@flags", ((PrivacyList.PrivacyItem)obj).Flags);
                        modifyPrivacyItemCommand.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Takes no lock itself; AddPrivacyItem calls it while holding the connection lock and
        /// inside its transaction. The item type is stored as the string from
        /// PrivacyItemTypeToString and read back by ParsePrivacyItemType.
        /// </summary>
        protected PrivacyItemRepositoryItem StorePrivacyItem(DbPrivacyListRepositoryItem parentItem,IPrivacyItem privacyItem)
        {
            addPrivacyItemCommand.Parameters.Clear();
            Database.AddParameter(addPrivacyItemCommand, "@privacyListId", parentItem.Oid);
            Database.AddParameter(addPrivacyItemCommand, "@resourceIdentifier", privacyItem.ResourceIdentifier);
            Database.AddParameter(addPrivacyItemCommand, "@type", MailClient.Storage.Application.PrivacyList.PrivacyItem.PrivacyItemTypeToString(privacyItem.Type));
            Database.AddParameter(addPrivacyItemCommand, "@flags", privacyItem.Flags);
            long privacyItemId = (long)addPrivacyItemCommand.ExecuteScalar();
            return new DbPrivacyItemRepositoryItem((UInt64)privacyItemId,
                parentItem,
                privacyItem.Type,
                privacyItem.ResourceIdentifier,
                privacyItem.Flags);
        }

        protected override void RemoveOids<ST>(string oidList, IEnumerable<ST> items)
        {
            base.RemoveOids<ST>(oidList, items);
        }
        /// <summary>
        /// After the base invalidation, each item's store reference is cleared; every item must be
        /// a DbPrivacyListRepositoryItem or the member access throws.
        /// </summary>
        protected override void Invalidate<ST>(IEnumerable<ST> items)
        {
            base.Invalidate<ST>(items);

            foreach(ST item in items)
            {
                IPrivacyListRepositoryItem pItem = (IPrivacyListRepositoryItem)item;
                ((pItem as DbPrivacyListRepositoryItem)).store = null;
            }
        }

        #region IPrivacyListRepository

        /// <summary>
        /// Reads all items of one list in the order SQLite returns them, as the query has no ORDER
        /// BY. A NULL resourceIdentifier becomes null through the as cast.
        /// </summary>
        public List<PrivacyItemRepositoryItem> LoadPrivacyItems(IPrivacyListRepositoryItem parentItem)
        {
            List<PrivacyItemRepositoryItem> items = new List<PrivacyItemRepositoryItem>();

            lock (databaseConnection)
            {
                loadPrivacyItemsCommand.Parameters.Clear();
                Database.AddParameter(loadPrivacyItemsCommand, "@privacyListId", parentItem.Oid);
                using (IDataReader reader = loadPrivacyItemsCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        items.Add(new DbPrivacyItemRepositoryItem((UInt64)(Int64)reader["id"],
                            parentItem as DbPrivacyListRepositoryItem,
                            PrivacyList.PrivacyItem.ParsePrivacyItemType(reader["type"] as string),
                            reader["resourceIdentifier"] as string,
                            (PrivacyItemFlags)(int)(Int64)reader["flags"]));
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// All inserts share one transaction. targetList is extended only after Commit, so on
        /// failure the transaction is rolled back, targetList stays unchanged and the exception is
        /// rethrown. An empty input commits nothing and returns an empty list.
        /// </summary>
        public IEnumerable<PrivacyItemRepositoryItem> AddPrivacyItem(IPrivacyListRepositoryItem parentItem, IEnumerable<IPrivacyItem> items, List<PrivacyItemRepositoryItem> targetList)
        {
            lock (databaseConnection)
            {
                using (IDbTransaction transaction = databaseConnection.BeginTransaction())
                {
                    try
                    {
                        List<PrivacyItemRepositoryItem> ariList = new List<PrivacyItemRepositoryItem>();
                        foreach (IPrivacyItem privacyItem in items)
                        {
                            PrivacyItemRepositoryItem newItem =  StorePrivacyItem(parentItem as DbPrivacyListRepositoryItem, privacyItem);
                            ariList.Add(newItem);
                        }
                        transaction.Commit();
                        if (targetList != null)
                            targetList.AddRange(ariList);
                        return ariList;
                    }
                    catch (Exception)
                    {
                        transaction.Rollback();
                        throw;
                    }
                }
            }
        }

        public void RemovePrivacyItem(PrivacyItemRepositoryItem privacyItem)
        {
            throw new NotImplementedException();
        }

        #endregion IPrivacyListRepository

        /// <summary>
        /// This and every override below only call the matching DbRepository member.
        /// </summary>
        public override IEnumerable<IPrivacyListRepositoryItem> Add<ST>(object senderContext, IEnumerable<ST> items)
        {
            return base.Add<ST>(senderContext, items);
        }

        public override void Remove<ST>(object senderContext, IEnumerable<ST> items)
        {
            base.Remove<ST>(senderContext, items);
        }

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

        public override IEnumerable<IPrivacyListRepositoryItem> Add<ST>(IEnumerable<ST> items)
        {
            return base.Add<ST>(items);
        }

        public override void Remove<ST>(IEnumerable<ST> items)
        {
            base.Remove<ST>(items);
        }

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
    }
}
