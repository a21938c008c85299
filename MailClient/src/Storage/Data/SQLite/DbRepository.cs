using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using MailClient.Db;
using MailClient.Collections;
using MailClient.Storage.Query;
using System.Diagnostics;
using MailClient.Storage.Query.Db;
using System.Text;


namespace MailClient.Storage.Data.SQLite
{ 
    /// <summary>
    /// Base for IDataSet implementations
    /// </summary>
    /// <typeparam name="T">the type of objects in the repository</typeparam>
    internal abstract class DbRepository<T> :
         IRepository<T>, IRepositoryBase, IDisposable
      where T : class, IRepositoryItem
    {

        /// <summary>
        /// Trace switch for the Db subsystem
        /// </summary>
        protected static TraceSwitch traceSwitch = new TraceSwitch("dbtrace", "Trace db actions");

        /// <summary>
        /// Database connection 
        /// </summary>
        protected IDbConnection databaseConnection;
 
		/// <summary>
        /// Read-only database connection
        /// </summary>
        protected IDbConnection databaseReadConnection;		
        /// <summary>
        /// Database connection table name for indexes
        /// </summary>
        protected string indexTable;

        /// <summary>
        /// Every event accessor takes the databaseConnection lock, the same lock Add, Remove and
        /// Modify hold while raising events. Subscribing therefore waits until a running change has
        /// finished.
        /// </summary>
        private event EventHandler<ItemEventArgs<T>> addingItems;
        /// <summary> 
        /// Occurs before and item is added 
        /// </summary> 
        public event EventHandler<ItemEventArgs<T>> AddingItems
        {
            add
            {
                lock (databaseConnection)
                {
                    this.addingItems += value;
                }
            }
            remove
            {
                lock (databaseConnection)
                {
                    this.addingItems -= value;
                }
            }
        }

        private event EventHandler<ItemEventArgs<T>> addedItems;
        /// <summary>
        /// Occurs after a item as been added
        /// </summary>
        public event EventHandler<ItemEventArgs<T>> AddedItems
        {
            add
            {
                lock (databaseConnection)
                {
                    this.addedItems += value;
                }
            }
            remove
            {
                lock (databaseConnection)
                {
                    this.addedItems -= value;
                }
            }
        }

        private event EventHandler<ItemEventArgs<T>> removingItems;
        /// <summary>
        /// Occurs before and item is removed
        /// </summary>
        public event EventHandler<ItemEventArgs<T>> RemovingItems
        {
            add
            {
                lock (databaseConnection)
                {
                    this.removingItems += value;
                }
            }
            remove
            {
                lock (databaseConnection)
                {
                    this.removingItems -= value;
                }
            }

        }


        private event EventHandler<ItemEventArgs<T>> removedItems;
        /// <summary>
        /// Occurs after a item as been removed
        /// </summary>
        public event EventHandler<ItemEventArgs<T>> RemovedItems
        {
            add
            {
                lock (databaseConnection)
                {
                    this.removedItems += value;
                }
            }
            remove
            {
                lock (databaseConnection)
                {
                    this.removedItems -= value;
                }
            }

        }

        private event EventHandler<ItemPropertyChangedEventArgs<T>> modifyingItems;
        /// <summary>
        /// Occurs before items are modified
        /// </summary>
        public event EventHandler<ItemPropertyChangedEventArgs<T>> ModifyingItems
        {
            add
            {
                lock (databaseConnection)
                {
                    this.modifyingItems += value;
                }
            }
            remove
            {
                lock (databaseConnection)
                {
                    this.modifyingItems -= value;
                }
            }

        }


        private event EventHandler<ItemPropertyChangedEventArgs<T>> modifiedItems;
        /// <summary>
        /// Occurs after items have been modified
        /// </summary>
        public event EventHandler<ItemPropertyChangedEventArgs<T>> ModifiedItems
        {
            add
            {
                lock (databaseConnection)
                {
                    this.modifiedItems += value;
                }
            }
            remove
            {
                lock (databaseConnection)
                {
                    this.modifiedItems -= value;
                }
            }

        }

        private event EventHandler<ItemEventArgs<T>> removeComplete;

        /// <summary>
        /// Occurs after sending removed event, however other list are notified first
        /// </summary>
        public event EventHandler<ItemEventArgs<T>> RemoveComplete
        {
            add
            {
                lock (databaseConnection)
                {
                    this.removeComplete += value;
                }
            }
            remove
            {
                lock (databaseConnection)
                {
                    this.removeComplete -= value;
                }
            }

        }

        private event EventHandler<ItemPropertyChangedEventArgs<T>> modifyComplete;

        /// <summary>
        /// Occurs after sending modified event, however other list are notified first
        /// </summary>
        public event EventHandler<ItemPropertyChangedEventArgs<T>> ModifyComplete
        {
            add
            {
                lock (databaseConnection)
                {
                    this.modifyComplete += value;
                }
            }
            remove
            {
                lock (databaseConnection)
                {
                    this.modifyComplete -= value;
                }
            }

        }

        /// <summary>
        /// The object cache belonging to this repository
        /// </summary>
        public WeakDictionary<UInt64, T> objectCache;
   
        private readonly IDbCommand loadOidCommand;
        private readonly IDbCommand loadOidTransactCommand;

        /// <summary>
        /// Creates a new Db repository
        /// </summary>
        /// <param name="compactor">the object to register for db compaction</param>
        /// <param name="indexTable">the name of the index table in main db</param>
        /// <param name="readWriteDatabaseNames">attached databases name for read/write (without extension)</param>
        public DbRepository(Compactor compactor, string indexTable, params string[] readWriteDatabaseNames)
            : this(compactor, indexTable, readWriteDatabaseNames, new string[0])
        {
        }

        /// <summary>
        /// Creates a new Db repository
        /// </summary>
        /// <param name="compactor">the object to register for db compaction</param>
		/// <param name="indexTable">the name of the index table in main db</param>
        /// <param name="readWriteDatabaseNames">attached databases name for read/write (without extension)</param>
        /// <param name="readOnlyDatabaseNames">attached databases name read only (without extension)</param>
        public DbRepository(Compactor compactor, string indexTable, string[] readWriteDatabaseNames, string[] readOnlyDatabaseNames)
        {
            // The location is joined straight to each database name and ".dat", so it must end
            // with a path separator: "data/" and "mail" give "data/mail.dat". It is escaped
            // because it goes inside a quoted SQL literal.
            string dbFilename = Database.Instance.EscapeString(Settings.Settings.Instance.GetValue("DBLocation", null));
			
            this.compactor = compactor;
            this.readWriteDatabaseNames = readWriteDatabaseNames;
            this.readOnlyDatabaseNames = readOnlyDatabaseNames;
			
			// Writes and in-transaction reads use databaseConnection under its lock. Other reads
			// use databaseReadConnection so they need not wait for that lock, but they see only
			// committed data.
			databaseConnection = Database.Instance.OpenConnection(null);
            databaseReadConnection = Database.Instance.OpenConnection(null);

			foreach (string readWriteDatabaseName in readWriteDatabaseNames)
			{
				string attachMainDbCommand = string.Format("ATTACH DATABASE '{0}{2}.dat' AS '{1}';PRAGMA {1}.Synchronous=off;PRAGMA {1}.auto_vacuum=incremental;PRAGMA {1}.journal_mode=truncate;", dbFilename, (readWriteDatabaseName.Equals("main") ? "mainmain" : readWriteDatabaseName), readWriteDatabaseName);
				
				using (IDbCommand createIndexCommand = databaseConnection.CreateCommand())
				{
					createIndexCommand.CommandText = attachMainDbCommand;
					createIndexCommand.ExecuteNonQuery();
				}
				
				// The same files are attached to the read connection, so both connections see the
				// same tables.
				using (IDbCommand attachReadIndexCommand = databaseReadConnection.CreateCommand())
				{
					attachReadIndexCommand.CommandText = attachMainDbCommand;
					attachReadIndexCommand.ExecuteNonQuery();
				}
			}
			
			foreach (string readOnlyDatabaseName in readOnlyDatabaseNames)
			{
				string attachMainDbCommand = string.Format("ATTACH DATABASE '{0}{1}.dat' AS {1};", dbFilename, readOnlyDatabaseName);
				
				IDbCommand attachReadOnlyIndexCommand = databaseReadConnection.CreateCommand();
				
                try
                {
                    attachReadOnlyIndexCommand.CommandText = attachMainDbCommand;
                    attachReadOnlyIndexCommand.ExecuteNonQuery();
                }
                finally
                {
                    if (attachReadOnlyIndexCommand != null) attachReadOnlyIndexCommand.Dispose();
                }
			}
			
            objectCache = new WeakDictionary<UInt64, T>(1000);

            this.indexTable = indexTable;

            // One prepared load command per connection. The id parameter starts at 0 and is
            // overwritten before each execution.
            loadOidCommand = databaseReadConnection.CreateCommand();
            loadOidCommand.CommandText = String.Format("SELECT * FROM {0} WHERE id=@id", indexTable);

            loadOidTransactCommand = databaseConnection.CreateCommand();
            loadOidTransactCommand.CommandText = String.Format("SELECT * FROM {0} WHERE id=@id", indexTable);


            Database.AddParameter(loadOidCommand, "@id", 0);
            Database.AddParameter(loadOidTransactCommand, "@id", 0);

            // Paired with Unregister in Dispose.
            this.compactor.Register(this);
        }

        ~DbRepository()
        {
            Dispose(false);
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes database connection
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            // Dispose(true) has already closed the connections, so the finalizer must not run it
            // again.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            compactor.Unregister(this);

            loadOidCommand.Dispose();
            loadOidTransactCommand.Dispose();

            databaseReadConnection.Close();
            databaseConnection.Close();
        }
        #endregion IDisposable Members

        /// <summary>
        /// Adds items to the dataset
        /// </summary>
        /// <param name="context">context of the action</param>
        /// <param name="items">items to add</param>
        /// <returns>all added items</returns>
        public virtual IEnumerable<T> Add<ST>(object senderContext, IEnumerable<ST> items) where ST : T
        {
			lock (databaseConnection)
			{
                // raise event that items are added
                if (addingItems != null) addingItems(senderContext, ItemEventArgs<T>.FromList(items));

                using (IDbTransaction transaction = databaseConnection.BeginTransaction())
                {
                    Trace.WriteLineIf(traceSwitch.TraceVerbose, string.Format("Entered {0}.Add transaction", GetType().Name));

                    List<T> addedItems = new List<T>();

                    try
                    {
                        // The cache and the returned list hold what Store returns, not the input
                        // objects.
                        foreach (ST item in items) addedItems.Add(Store(item));
                    }
                    catch (Exception ex)
                    {
                        // If the rollback fails, its text is attached to the original exception
                        // under "failedRollback", and the original is rethrown with its stack
                        // intact.
                        try { transaction.Rollback(); }
                        catch (Exception rollbackException) { ex.Data.Add("failedRollback", rollbackException.ToString()); }
                        throw;
                    }

                    transaction.Commit();

                    Trace.WriteLineIf(traceSwitch.TraceVerbose, string.Format("Commited {0}.Add transaction, added {1} items", GetType().Name, addedItems.Count));

                    // Items are cached only after commit, so a rolled-back add leaves no entries
                    // behind.
                    lock (objectCache)
                        foreach (T item in addedItems) objectCache.Add(item.Oid, item);

                    if (this.addedItems != null) this.addedItems(senderContext, new ItemEventArgs<T>(addedItems));

                    return addedItems;
                }
			}
        }
 
        /// <summary>
        /// Removes items from the dataset
        /// </summary>
        /// <param name="context">context of the action</param>
        /// <param name="items">items to remove</param>
        public virtual void Remove<ST>(object senderContext, IEnumerable<ST> items) where ST : T
        {
            lock (databaseConnection)
            {
                if (items is ICollection<ST>)
                {
                    // An empty collection returns before any event or transaction. An empty
                    // sequence that is not a collection still raises every event and commits an
                    // empty transaction, since the check below then finds '(' rather than ','.
                    if (((ICollection<ST>)items).Count == 0) return;
                }

                // fire event before removing
                if (removingItems != null) removingItems(senderContext, ItemEventArgs<T>.FromList(items));

                // cache args here as we are clearing the Items enumarable below
                ItemEventArgs<T> removingArgs = ItemEventArgs<T>.FromList(items);

                using (IDbTransaction transaction = databaseConnection.BeginTransaction())
                {
                    Trace.WriteLineIf(traceSwitch.TraceVerbose, string.Format("Entered {0}.Remove transaction", GetType().Name));

                    try
                    {
                        // build the delete sql statement
                        StringBuilder deleteSql = new StringBuilder();
                        deleteSql.AppendFormat("DELETE FROM {0} WHERE oid IN (", indexTable);

                        int substringPos = deleteSql.Length;

                        // Oids 5 and 9 give "DELETE FROM t WHERE oid IN (5,9,". The items are
                        // enumerated again for Invalidate, RemoveOids and the cache, so the
                        // sequence must yield the same items each time.
                        foreach (ST item in items)
                            deleteSql.Append(((T)item).Oid.ToString()).Append(',');

                        // replace last ',' with a ')'
                        if (deleteSql[deleteSql.Length - 1] == ',')
                        {
                            deleteSql[deleteSql.Length - 1] = ')';

                            // Runs inside the transaction before the delete. An exception here
                            // rolls back the whole removal.
                            Invalidate<ST>(items);

                            using (IDbCommand command = databaseConnection.CreateCommand())
                            {
                                command.CommandText = deleteSql.ToString();
                                command.ExecuteNonQuery();
                            }

                            // substringPos points just after "(" and the length leaves out the
                            // closing ")", so for "(5,9)" the hook receives "5,9". It runs inside
                            // the transaction, after the delete.
                            RemoveOids<ST>(deleteSql.ToString(substringPos, deleteSql.Length - substringPos - 1), items);
                        }
                    }
                    catch
                    {
                        // Unlike Add, a failing rollback is discarded here, and only the original
                        // exception is rethrown.
                        try { transaction.Rollback(); }
                        catch { }
                        throw;
                    }

                    transaction.Commit();

                    Trace.WriteLineIf(traceSwitch.TraceVerbose, string.Format("Commited {0}.Remove transaction, removed {1} items", GetType().Name, (items as ICollection<ST> != null ? ((ICollection<ST>)items).Count : -1)));

                    // Cache entries are dropped only after commit, so a rolled-back delete keeps
                    // them.
                    lock (objectCache)
                        foreach (ST item1 in items)
                        {
                            T item = (T)item1;
                            objectCache.Remove(item.Oid);
                        }

                    if (removedItems != null) removedItems(senderContext, removingArgs);
                }

                // Raised after the transaction is disposed, with this repository as sender rather
                // than senderContext.
                if (removeComplete != null)
                    removeComplete(this, removingArgs);

                compactor.Wake();
            }
        }

        /// <summary>
        /// Modifies one item
        /// </summary>
        /// <param name="context">context of the action</param>
        /// <param name="item">the new value of the item</param>
        public virtual void ModifyItem<ST>(object senderContext, ST item, string propertyName) where ST : T
        {
            this.Modify(senderContext, new ST[] { item }, new string[] { propertyName });
        }

        /// <summary>
        /// Modifies one item with multiple properties
        /// </summary>
        /// <param name="context">context of the action</param>
        /// <param name="item">the new value of the item</param>
        public virtual void ModifyItem<ST>(object senderContext, ST item, IEnumerable<string> propertyNames) where ST : T
        {
            this.Modify(senderContext, new ST[] { item }, propertyNames);
        }

        /// <summary>
        /// Modifies one or more items
        /// </summary>
        /// <param name="context">context of the action</param>
        /// <param name="items">the new values of the items</param>
        /// <param name="propertyName">name of modified property (all others assumed unmodified)</param>
        public virtual void Modify<ST>(object senderContext, IEnumerable<ST> items, string propertyName) 
            where ST : T
        {
            this.Modify(senderContext, items, new string[] { propertyName });
        }

        /// <summary>
        /// Modifies one or more items
        /// </summary>
        /// <param name="context">context of the action</param>
        /// <param name="items">the new values of the items</param>
        /// <param name="propertyNames">names of modified properties (all others assumed unmodified)</param>
        public virtual void Modify<ST>(object senderContext, IEnumerable<ST> items, IEnumerable<string> propertyNames) where ST : T
        {
            lock (databaseConnection)
            {
                // Update and all three modify events receive this same args, and Update works on
                // args.Items rather than on items.
                ItemPropertyChangedEventArgs<T> args = ItemPropertyChangedEventArgs<T>.FromList(items, propertyNames);

                OnModifyingItems(senderContext, args);

                using (IDbTransaction transaction = databaseConnection.BeginTransaction())
                {
                    Trace.WriteLineIf(traceSwitch.TraceVerbose, string.Format("Entered {0}.Modify transaction", GetType().Name));

                    try { Update(args.Items, propertyNames); }
                    catch
                    {
                        transaction.Rollback();
                        throw;
                    }

                    transaction.Commit();

                    Trace.WriteLineIf(traceSwitch.TraceVerbose, string.Format("Commited {0}.Modify transaction, modified {1} items", GetType().Name, args.Items.Count));
					
                    OnModifiedItems(senderContext, args);
                }

                // Raised after the transaction is disposed, still inside the lock.
                OnModifyComplete(this, args);               
            }
        }

        /// <summary>
        /// These overloads use the repository itself as senderContext.
        /// </summary>
        public virtual IEnumerable<T> Add<ST>(IEnumerable<ST> items) where ST : T
        {
            return Add(this, items);
        }

        public virtual void Remove<ST>(IEnumerable<ST> items) where ST : T
        {
            Remove(this, items);
        }

        public virtual void ModifyItem<ST>(ST item, string propertyName) where ST : T
        {
            ModifyItem(this, item, propertyName);
        }

        public virtual void ModifyItem<ST>(ST item, IEnumerable<string> propertyNames) where ST : T
        {
            ModifyItem(this, item, propertyNames);
        }

        public virtual void Modify<ST>(IEnumerable<ST> items, string propertyName) where ST : T
        {
            Modify(this, items, propertyName);
        }

        public virtual void Modify<ST>(IEnumerable<ST> items, IEnumerable<string> propertyNames) where ST : T
        {
            Modify(this, items, propertyNames);
        }

        /// <summary>
        /// Load an item from the database
        /// </summary>
        protected abstract T Load(IDataReader reader);

        /// <summary>
        /// Store an item to the database
        /// </summary>
        protected abstract T Store(T item);

        /// <summary>
        /// Update an item 
        /// </summary>
        protected abstract void Update(IEnumerable<T> items, IEnumerable<string> propertyNames);

        /// <summary>
        /// Invoke event for modifying items
        /// </summary>
        protected virtual void OnModifyingItems(object sender, ItemPropertyChangedEventArgs<T> args)
        {
            // Handlers always receive this repository as sender, whatever sender is passed in.
            if (modifyingItems != null)
                modifyingItems(this, args);
        }

        /// <summary>
        /// Invoke event for modified items
        /// </summary>
        protected virtual void OnModifiedItems(object sender, ItemPropertyChangedEventArgs<T> args)
        {
            if (modifiedItems != null)
                modifiedItems(this, args);
        }

        protected void OnModifyComplete(object sender, ItemPropertyChangedEventArgs<T> args)
        {
            if (modifyComplete != null)
                modifyComplete(this, args);
        }

        /// <summary>
        /// Use this as a hook to remove oids from child tables after invocation of main table indixes
        /// </summary>
        /// <param name="oidList">a comma separated list of oids</param>
        protected virtual void RemoveOids<ST>(string oidList, IEnumerable<ST> items) where ST : T
        {

        }

        /// <summary>
        /// Use this to invalidate cached values before a delete or update
        /// </summary>
        protected virtual void Invalidate<ST>(IEnumerable<ST> items) where ST : T
        {
        }

        /// <summary>
        /// A the callback method to convert queries into SQL compatible format
        /// </summary>
        protected virtual bool FindCallback(QueryCondition query, object context, out string processedQuery)
        {
            processedQuery = null;
            return false;
        }
        
        /// <summary>
        /// Generates a comma separated list of oids 
        /// </summary>
        /// <param name="items">Items containing the oids</param>
        /// <returns>comma separated list of oids</returns>
        protected static string buildOidList(IEnumerable<T> items)
        {
            StringBuilder list = new StringBuilder();

            int i = 0;
            foreach (T item in items)
            {
                 // Every item must implement ICategoryRepositoryItem, or this cast throws. Oids 3,
                 // 7 and 12 give "3,7,12"; no items give an empty string.
                 ICategoryRepositoryItem categoryItem = (ICategoryRepositoryItem)item;

                 if (i++ > 0) list.Append(',');

                 list.Append(categoryItem.Oid.ToString());
            }
			
			return list.ToString();
        
        }

        /// <summary>
        /// Searches the dataset for db, oids and commits it to the dataset
        /// </summary>
        protected IEnumerable<T> Find(QueryDefinition query, bool inTransaction)
        {
            String whereCondition = QueryProcessor.ConvertQuery(query, new QueryProcessor.ProcessFieldCallback(FindCallback), this);

            List<UInt64> oids = new List<ulong>();

            // Between reading the id list and loading each row, a Remove can delete rows. This
            // handler zeroes their oids so the loop below skips them. Zero therefore acts as a
            // removed mark, and a row whose id is 0 is never loaded.
            EventHandler<ItemEventArgs<T>> removingItemHandler = delegate(object sender, ItemEventArgs<T> e)
            {
                lock (oids)
                    foreach (T item in e.Items)
                    {
                        UInt64 removedOid = item.Oid;
                        int index = oids.FindIndex(delegate(ulong oid) { return removedOid == oid; });
                        if (index != -1)
                            oids[index] = 0;
                    }
            };

            // Because Find is an iterator, this subscription and everything below run on the first
            // MoveNext, not when Find is called. It attaches to the backing field, so it does not
            // take the databaseConnection lock that the public accessor takes.
            removingItems += removingItemHandler;

            try
            {
                using (IDbCommand command = (inTransaction ? databaseConnection : databaseReadConnection).CreateCommand())
                {

                    // Without a where condition, "1=1" matches every row.
                    command.CommandText = String.Format("SELECT id FROM {0} WHERE {1}", indexTable, whereCondition ?? "1=1");

                    lock (oids)
                        using (IDataReader reader = command.ExecuteReader())
                            while (reader.Read())
                                oids.Add((UInt64)(long)reader[0]);
                }

                // we now have all oids in the condition released 

                for (int i = 0; i < oids.Count; i++)
                {
                    UInt64 oidToLoad;
                    T item;
                    lock (oids) // may change when we issue command sql commands below in case we're multi threaded
                    {
                        oidToLoad = oids[i];

                        lock (objectCache)
                            objectCache.TryGetValue(oidToLoad, out item);

                        if (item == null && oidToLoad != 0)
                        {
                            lock (loadOidCommand)
                            {
                                // Checked again under loadOidCommand because another thread may
                                // have loaded and cached this oid since the first look. This
                                // avoids a second Load and a second cache entry for the same oid.
                                lock (objectCache)
                                    objectCache.TryGetValue(oidToLoad, out item);

                                if (item == null)
                                {
                                    // Inside a write transaction the read connection cannot see
                                    // uncommitted rows, so the load goes through the write
                                    // connection. Both commands are serialized by the
                                    // loadOidCommand lock.
                                    IDbCommand loadCommand = inTransaction ? loadOidTransactCommand : loadOidCommand;
                                    ((IDataParameter)loadCommand.Parameters[0]).Value = oidToLoad;
                                    using (IDataReader reader = loadCommand.ExecuteReader())
                                        if (reader.Read())
                                        {
                                            item = Load(reader);

                                            lock (objectCache)
                                                objectCache.Add(oidToLoad, item);
                                        }
                                }
                            }
                        }
                    }

                    // The yield happens outside every lock, so the caller's loop body never holds
                    // oids, objectCache or loadOidCommand. A null item means the oid was zeroed or
                    // the row is gone, and it is skipped.
                    if (item != null)
                        yield return item;
                }
            }
            finally
            {
                // Runs when enumeration ends or the enumerator is disposed. An enumerator dropped
                // without disposal leaves the handler attached.
                lock (oids)
                    removingItems -= removingItemHandler;
            }
        }

        public List<SortKey> FindOids(QueryCondition condition, params SortField[] sortKeys)
        {
            QueryDefinition query = new QueryDefinition(condition);

            List<SortKey> keys = new List<SortKey>();

            String whereCondition = QueryProcessor.ConvertQuery(query, new QueryProcessor.ProcessFieldCallback(FindCallback), this);

            // Runs on the read connection without a lock, so it sees only committed rows.
            using (IDbCommand command = databaseReadConnection.CreateCommand())
            {
                StringBuilder sql = new StringBuilder();

                // Column 0 is id and the sort fields follow in order: fields "date" and "size"
                // give "SELECT id, date, size FROM ...", and value j is read from column j + 1.
                // Sort expressions are inserted as raw SQL.
                sql.Append("SELECT id, ");

                int i = 0;
                foreach (SortField sortKey in sortKeys)
                {
                    if (i++ != 0) sql.Append(", ");
                    sql.Append(sortKey.Expression);
                }

                sql.AppendFormat(" FROM {0} WHERE {1}", indexTable, whereCondition ?? "1=1");

                command.CommandText = sql.ToString();

                using (IDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        IComparable[] values = new IComparable[sortKeys.Length];
                        for (int j = 0; j < sortKeys.Length; j++)
                            values[j] = (IComparable)reader[j + 1];

                        keys.Add(new SortKey((UInt64)(long)reader[0], values));
                    }
            }

            return keys;
        }

        /// <summary>
        /// Will get an object from database and discard any changes to the database
        /// </summary>
        /// <param name="oid">object id to revert</param>
        public T Revert(ulong oid)
        {
            T item;

            // Holding loadOidCommand across the removal and the reload stops another load from
            // putting the old instance back in between. FindByOid re-enters this lock. The result
            // is null if the row no longer exists, and existing references to the old instance are
            // left as they are.
            lock (loadOidCommand)
            {
                lock (objectCache)
                    objectCache.Remove(oid);

                item = FindByOid(oid);
            }

            return item;
        }

        /// <summary>
        /// Searches for a sequence of items matching the query
        /// </summary>
        /// <param name="query">query defining the filter</param>
        /// <returns>list of all mathced records</returns>
        public IEnumerable<T> Find(QueryDefinition query)
        {
            return Find(query, false);
        }

        public T FindByOid(UInt64 oid)
        {
            T item;

            lock (objectCache)
                objectCache.TryGetValue(oid, out item);

            if (item == null)
            {
                // Double-checked: the first look avoids the load lock on a hit, and the second,
                // under the lock, catches an item another thread loaded meanwhile. Loads always
                // use the read connection, so rows from an uncommitted transaction are not found.
                lock (loadOidCommand)
                {
                    lock (objectCache)
                        objectCache.TryGetValue(oid, out item);

                    if (item == null)
                    {
                        ((IDataParameter)loadOidCommand.Parameters[0]).Value = oid;
                        using (IDataReader reader = loadOidCommand.ExecuteReader())
                            if (reader.Read())
                            {
                                item = Load(reader);
                                lock (objectCache)
                                    objectCache.Add(oid, item);
                            }
                    }
                }
            }

            return item;
        }

        public UInt64 GetCount(QueryDefinition query)
        {
            string whereCondition = QueryProcessor.ConvertQuery(query, new QueryProcessor.ProcessFieldCallback(FindCallback), this);

            using (IDbCommand command = databaseReadConnection.CreateCommand())
            {
                command.CommandText = String.Format("SELECT COUNT(*) FROM {0} WHERE {1}", indexTable, whereCondition ?? "1=1");

                return (UInt64)(long)command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Returns a number representing the MAX value of a column
        /// </summary>
        /// <param name="column">Column name</param>
        /// <param name="query">Query definition</param>
        /// <returns>numeric of MAX value</returns>
        public UInt64 GetMax(string column, QueryDefinition query)
        {
            string whereCondition = QueryProcessor.ConvertQuery(query, new QueryProcessor.ProcessFieldCallback(FindCallback), this);

            using (IDbCommand command = databaseReadConnection.CreateCommand())
            {
                // COALESCE turns an empty match into 0 instead of NULL, which the cast would
                // reject. The column must hold integer values, and its name is inserted as raw
                // SQL.
                command.CommandText = String.Format("SELECT COALESCE(MAX({2}),0) FROM {0} WHERE {1}", indexTable, whereCondition ?? "1=1", column);

                return (UInt64)(long)command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Gets the number of free pages acrosds all db
        /// </summary>
        /// <returns>free pages</returns>
        public Int64 GetFreePageCount()
        {
            lock (databaseConnection)
            {
                Int64 freePages = 0;

                // Sums freelist_count over the read-write databases; for example, 10 and 4 free
                // pages give 14. The lock is held because the write connection is used.
                foreach (string name in readWriteDatabaseNames)
                {
                    using (IDbCommand command = databaseConnection.CreateCommand())
                    {
                        command.CommandText = string.Format("pragma {0}.freelist_count;", name);

                        freePages += (Int64)command.ExecuteScalar();
                    }
                }

                return freePages;
            }
        }

        /// <summary>
        /// Incremental compacting of database
        /// </summary>
        /// <param name="pages">pages to incrementally remove from db and all attached db</param>
        public void Compact(long pages)
        {
            lock (databaseConnection)
            {
                // Each database is compacted on its own: a DbException on one skips it, and the
                // rest still run.
                foreach (string name in readWriteDatabaseNames)
                    try
                    {
                        using (IDbCommand command = databaseConnection.CreateCommand())
                        {
                            // SQLite treats a page count below 1 as a request to free the whole
                            // freelist.
                            command.CommandText = string.Format("pragma {0}.incremental_vacuum({1});", name, pages);

                            using (IDataReader reader = command.ExecuteReader(CommandBehavior.SingleResult))
                                while (reader.Read()) ;
                        }
                    }
                    catch (DbException) { } // it is tolerable
            }
        }

        // readonly or write depending on transaction we are in
        private string[] readWriteDatabaseNames;
        private string[] readOnlyDatabaseNames;                                        

        private Compactor compactor;


    }
}
