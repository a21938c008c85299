/*
 * Persists mail folders in an SQLite table, with each folder's name/value properties kept as rows
 * in a separate attribute table keyed by the folder id. Store inserts a folder, derives its path
 * in SQL from the parent's path and delimiter, rewrites the property rows, and returns a new
 * folder built from the generated id and path. Load rebuilds a folder from a row and then queries
 * its properties on the read connection. Update writes the changed properties one by one; a change
 * of name, parent or delimiter also rewrites the stored paths of the folder's descendants and
 * patches the paths of the matching in-memory folders returned by Find.
 */
using System;
using System.Data;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using System.IO;

using MailClient.Db;
using MailClient.Storage.Query;


namespace MailClient.Storage.Data.SQLite
{
    /// <summary>
    /// SQLite <see cref="IFolder"/> repository implementation
    /// </summary>
    internal class DbFolderRepository : DbRepository<IFolder>, IFolderRepository
    {

        /// <summary>
        /// Prepared insert whose second statement returns the new row id and its computed path;
        /// Store reads both from one reader.
        /// </summary>
        private readonly IDbCommand addCommand;
        /// <summary>
        /// Prepared insert of one property row; callers clear its parameters before each use
        /// because the command is shared.
        /// </summary>
        private readonly IDbCommand addPropertyCommand;

        /// <summary>
        /// Prepared delete of every property row of one folder id, run before properties are
        /// written again so the table ends up holding exactly the item's current set.
        /// </summary>
        private readonly IDbCommand clearPropertiesCommand;


        /// <summary>
        /// Initializes new instance of <see cref="DbFolderRepository"/> class
        /// </summary>
        /// <param name="compactor">Compactor passed to the base repository</param>
        public DbFolderRepository(Compactor compactor)
            :
            base(compactor, "folders.Folders", new string[] {"folders"})
        {
            // The serializer is static, so each constructor call sets this same shared instance;
            // Simple mode writes assembly names without full version details.
            serializer.AssemblyFormat = FormatterAssemblyStyle.Simple;

            addCommand = databaseConnection.CreateCommand();
            // The path is built in SQL as parent path, parent delimiter, then name, so "INBOX"
            // with delimiter '/' plus name "Work" gives "INBOX/Work"; when no parent row matches,
            // the concatenation is NULL and COALESCE stores ''.
            addCommand.CommandText = @"INSERT INTO folders.Folders (	""name"", ""parentFolderId"",	""delimiter"",""flags"",""uniqueId"",""versionId"",""path"")
	SELECT 	@name, @parentFolderId,	@delimiter, @flags, @uniqueId, @versionId,
	COALESCE((SELECT ""path"" || ""delimiter"" FROM folders.Folders WHERE ""id""=@parentFolderId) || @name, '');SELECT last_insert_rowid() AS ""oid"", ""path"" FROM folders.Folders WHERE ""id""=(SELECT last_insert_rowid())";
            // Prepared once here; Store and Update reuse these commands and only swap their
            // parameters.
            addCommand.Prepare();

            addPropertyCommand = databaseConnection.CreateCommand();
            addPropertyCommand.CommandText = @"INSERT INTO folders.FolderAttributes (""parentId"", ""name"", ""value"") VALUES (@parentId, @name, @value)";
            addPropertyCommand.Prepare();

            clearPropertiesCommand = databaseConnection.CreateCommand();
            clearPropertiesCommand.CommandText = @"DELETE FROM folders.FolderAttributes WHERE ""parentId""=@parentId";
            clearPropertiesCommand.Prepare();
        }


        /// <seealso cref="Repository{TItem}.Dispose"/>
        protected override void Dispose(bool disposing)
        {
            addCommand.Dispose();
            addPropertyCommand.Dispose();
            clearPropertiesCommand.Dispose();

            base.Dispose(disposing);
        }


        /// <seealso cref="DbRepository{TItem}.Load"/>
        protected override IFolder Load(IDataReader reader)
        {
            // SQLite returns integers as long, so ids and flags are cast through long; only the
            // first character of the stored delimiter is kept, so an empty delimiter string would
            // throw here.
            Folder result =
                new Folder(
                    (ulong) (long) reader["id"],
                    (ulong) (long) reader["parentFolderId"],
                    (string) reader["name"],
                    ((string) reader["delimiter"])[0],
                    reader["path"] as string,
                    (FolderFlags) (int) (long) reader["flags"],
                    reader["uniqueId"] is DBNull ? null : reader["uniqueId"],
                    reader["versionId"] is DBNull ? null : reader["versionId"]
                );

            // Properties are fetched with a separate query for each loaded folder, on the read
            // connection, using a command created and disposed within this call.
            using (IDbCommand command = databaseReadConnection.CreateCommand())
            {
                command.CommandText = @"select name, value from FolderAttributes where parentId=@parentId";
                
                Database.AddParameter(command, "@parentId", result.Oid);

                using (IDataReader propertyReader = command.ExecuteReader())
                {
                    while (propertyReader.Read())
                    {
                        result.Properties.Add((string) propertyReader[0], propertyReader[1]);
                    }
                }

            }

            return result;
        }


        /// <seealso cref="DbRepository{TItem}.Store"/>
        protected override IFolder Store(IFolder item)
        {
            // The prepared command keeps parameters from the previous call, so they are cleared
            // before the new ones are added.
            addCommand.Parameters.Clear();

            Database.AddParameter(addCommand, "@name", item.Name);
            Database.AddParameter(addCommand, "@delimiter", item.Delimiter.ToString());
            Database.AddParameter(addCommand, "@parentFolderId", item.ParentFolderId);
            Database.AddParameter(addCommand, "@uniqueId", item.UniqueId);
            Database.AddParameter(addCommand, "@versionId", item.VersionId);
            // Flags are widened through int to ulong for the insert; Load reads them back through
            // long and int.
            Database.AddParameter(addCommand, "@flags", (ulong) (int) item.Flags);

            using (IDataReader reader = addCommand.ExecuteReader())
            {
                // The reader is positioned on the single row of the trailing SELECT, which holds
                // the new id and the path SQLite computed.
                reader.Read();
                
                ulong newOid = (ulong) (long) reader["oid"];

                // Any property rows already stored under the new id are removed first, so only the
                // item's properties remain after the loop.
                clearPropertiesCommand.Parameters.Clear();
              
                Database.AddParameter(clearPropertiesCommand, "@parentId", newOid);
              
                clearPropertiesCommand.ExecuteNonQuery();

                foreach (var kvp in item.Properties)
                {
                    addPropertyCommand.Parameters.Clear();
                
                    Database.AddParameter(addPropertyCommand, "@parentId", newOid);
                    Database.AddParameter(addPropertyCommand, "@name", kvp.Key);
                    Database.AddParameter(addPropertyCommand, "@value", kvp.Value);
                    addPropertyCommand.ExecuteNonQuery();
                }
                // The returned folder takes its id and path from the database and every other
                // field from the input item; the input item itself is not changed.
                var result = new Folder(
                    (ulong) (long) reader["oid"],
                    item.ParentFolderId,
                    item.Name,
                    item.Delimiter,
                    (string) reader["path"],
                    item.Flags,
                    item.UniqueId,
                    item.VersionId
                );
                // Properties are added as key/value pairs through the ICollection interface to
                // copy them into the new folder.
                foreach (var property in item.Properties)
                {
                    ((ICollection<KeyValuePair<string, object>>) result.Properties).Add(property);
                }
                return result;
            }
        }


        /// <seealso cref="DbRepository{TItem}.Update"/>
        protected override void Update(IEnumerable<IFolder> items, IEnumerable<string> propertyNames)
        {
            // Each item gets one statement, or group of statements, per property name, run in the
            // order the names are given.
            foreach (IFolder item in items)
            {
                foreach (string propertyName in propertyNames)
                {
                    // "properties" is not a column; it replaces all property rows of the folder,
                    // in the same delete-then-insert way as Store.
                    if (string.Equals(propertyName, "properties"))
                    {
                        clearPropertiesCommand.Parameters.Clear();
                
                        Database.AddParameter(clearPropertiesCommand, "@parentId", item.Oid);
                
                        clearPropertiesCommand.ExecuteNonQuery();

                        foreach (var kvp in item.Properties)
                        {
                            addPropertyCommand.Parameters.Clear();
                
                            Database.AddParameter(addPropertyCommand, "@parentId", item.Oid);
                            Database.AddParameter(addPropertyCommand, "@name", kvp.Key);
                            Database.AddParameter(addPropertyCommand, "@value", kvp.Value);
                
                            addPropertyCommand.ExecuteNonQuery();
                        }

                        continue;
                    }
                    using (IDbCommand command = databaseConnection.CreateCommand())
                    {
                        // The parameter name matches the column name, because the UPDATE text
                        // below is formatted from the same property name.
                        string parameterName = "@" + propertyName;

                        if (string.Equals(
                            propertyName, 
                            "name"
                        ))
                        {
                            Database.AddParameter(command, parameterName, item.Name);
                        }
                        else
                        if (string.Equals(
                            propertyName, 
                            "parentFolderId"
                        ))
                        {
                            Database.AddParameter(command, parameterName, item.ParentFolderId);
                        }
                        else
                        if (string.Equals(
                            propertyName, 
                            "flags"
                        ))
                        {
                            Database.AddParameter(command, parameterName, item.Flags);
                        }
                        else
                        if (string.Equals(
                            propertyName, 
                            "delimiter"
                        ))
                        {
                            Database.AddParameter(command, parameterName, item.Delimiter.ToString());
                        }
                        else
                        if (string.Equals(
                            propertyName, 
                            "uniqueId"
                        ))
                        {
                            Database.AddParameter(command, parameterName, item.UniqueId);
                        }
                        else
                        if (string.Equals(
                            propertyName, 
                            "versionId"
                        ))
                        {
                            Database.AddParameter(command, parameterName, item.VersionId);
                        }
                        else
                        {
                            // Unknown names throw before the command text is built, so only the
                            // six names listed above are formatted into the SQL.
                            throw new NotImplementedException("TODO_STORAGE");
                        }

                        // For "name" this gives "UPDATE folders.Folders SET name=@name WHERE
                        // id=@id;"; the path statements below are appended to it or, for the
                        // delimiter, placed before it.
                        command.CommandText = string.Format(@"UPDATE folders.Folders SET {0}=@{0} WHERE id=@id;", propertyName);

                        Database.AddParameter(command, "@id", item.Oid);

                        if (propertyName == "parentFolderId")
                        {
                            // The parent column is set first, so the subquery reads the new
                            // parent's path. Every row whose path plus delimiter starts with the
                            // old path plus delimiter (the folder and its descendants) is then
                            // rebuilt, and the final SELECT supplies the folder's new path.
                            command.CommandText +=
    @";UPDATE folders.Folders SET ""path""=(SELECT ""path"" || ""delimiter"" FROM folders.Folders WHERE ""id""=@parentFolderId) || SUBSTR(""path"", @oldPrefixLength + 1, LENGTH(""path"") - @oldPrefixLength) 
    WHERE SUBSTR(""path"" || ""delimiter"", 1, LENGTH(@oldPrefix)) = @oldPrefix;SELECT ""path"" FROM folders.Folders WHERE ""id""=@id";
                            Database.AddParameter(command, "@oldPrefix", item.Path + item.Delimiter);
                            // This is the length of the old parent path plus its delimiter. For
                            // "INBOX/Work" (name "Work") it is 6, so moving the folder under
                            // "Archive" gives "Archive/" + "Work", and its child "INBOX/Work/A"
                            // gives "Archive/Work/A".
                            Database.AddParameter(command, "@oldPrefixLength", item.Path.Length - item.Name.Length);

                            string oldPath = item.Path;

                            // Path is assigned before the Find below, so the children are searched
                            // under the new prefix. oldPath keeps the old path to cut off their paths;
                            // the search ignores case and reads '_' as any character, so a found
                            // folder not under the old path is left as it is.
                            item.Path = (string) command.ExecuteScalar();

                            foreach (IFolder child in Find(new MailClient.Storage.Query.QueryDefinition(new FieldQuery("path", item.Path + item.Delimiter, FieldQuery.QueryMatchType.StartsWith)), true))
                            {
                                // oldPath is "INBOX/Work" in the example above, so "INBOX/Work/A"
                                // becomes "Archive/Work" + "/A".
                                if (child.Path.StartsWith(oldPath + item.Delimiter, StringComparison.Ordinal))
                                {
                                    child.Path = item.Path + child.Path.Substring(oldPath.Length);
                                }
                            }
                        }
                        else
                        if (propertyName == "name")
                        {
                            // For a rename the new name is inserted between the parent prefix and
                            // the rest of each path. Renaming "INBOX/Work" to "Jobs" turns the
                            // folder into "INBOX/Jobs" (nothing follows the old path) and
                            // "INBOX/Work/A" into "INBOX/Jobs/A".
                            command.CommandText +=
    @";UPDATE folders.Folders SET ""path""=(SELECT ""path"" || ""delimiter"" FROM folders.Folders WHERE ""id""=@parentFolderId) || @name || SUBSTR(""path"", @oldPrefixLength + 1, LENGTH(""path"") - @oldPrefixLength) 
    WHERE SUBSTR(""path"" || ""delimiter"", 1, LENGTH(@oldPrefix)) = @oldPrefix;SELECT ""path"" FROM folders.Folders WHERE ""id""=@id";
                            Database.AddParameter(command, "@oldPrefix", item.Path + item.Delimiter);
                            // Here the whole old path is cut off, unlike the parent move, because
                            // the name itself is being replaced.
                            Database.AddParameter(command, "@oldPrefixLength", item.Path.Length);
                            // The SET statement does not bind @parentFolderId, so it is added here
                            // for the path subquery.
                            Database.AddParameter(command, "@parentFolderId", item.ParentFolderId);

                            string oldPath = item.Path;

                            item.Path = (string) command.ExecuteScalar();

                            foreach (IFolder child in Find(new MailClient.Storage.Query.QueryDefinition(new FieldQuery("path", item.Path + item.Delimiter, FieldQuery.QueryMatchType.StartsWith)), true))
                            {
                                // Only folders whose path starts with the old path plus delimiter,
                                // compared ordinally, are rewritten. The path is taken from the
                                // one stored before ExecuteScalar replaced item.Path.
                                if (child.Path.StartsWith(oldPath + item.Delimiter, StringComparison.Ordinal))
                                {
                                    child.Path = item.Path + child.Path.Substring(oldPath.Length);
                                }
                            }
                        }
                        else
                        if (propertyName == "delimiter")
                        {
                            // This statement is placed before the delimiter SET, so its subqueries
                            // still read the old delimiter. Rows whose path starts with the folder
                            // path plus old delimiter get the new delimiter in that position, and
                            // '%' in the path is escaped for LIKE.
                            command.CommandText =
    @"UPDATE folders.Folders SET ""path""=(SELECT ""path"" || @delimiter FROM folders.Folders WHERE ""id""=@id) || SUBSTR(""path"", @oldPrefixLength + 1, LENGTH(""path"") - @oldPrefixLength) 
    WHERE ""path"" LIKE (REPLACE((SELECT ""path"" || ""delimiter"" FROM folders.Folders WHERE ""id""=@id),'%','\%') || '%') ESCAPE '\';" + command.CommandText;
                            // The length includes the old one-character delimiter. For "INBOX" it
                            // is 6, so with '.' as the new delimiter "INBOX/A" becomes "INBOX." +
                            // "A".
                            Database.AddParameter(command, "@oldPrefixLength", item.Path.Length + 1);

                            // The folder's own path does not change, so nothing is read back and
                            // item.Path stays as it is.
                            command.ExecuteNonQuery();

                            foreach (IFolder child in Find(new MailClient.Storage.Query.QueryDefinition(new FieldQuery("path", item.Path + item.Delimiter, FieldQuery.QueryMatchType.StartsWith)), true))
                            {
                                // This repeats the SQL rewrite in memory: the folder path, the new
                                // delimiter, then everything after the old delimiter.
                                child.Path = item.Path + item.Delimiter + child.Path.Substring(item.Path.Length + 1);
                            }
                        }
                        else
                        {
                            // The remaining columns (flags, uniqueId, versionId) do not affect
                            // paths, so the single UPDATE is enough.
                            command.ExecuteNonQuery();
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Returns null for null input; otherwise returns the binary form written by the shared
        /// serializer into a fresh memory buffer.
        /// </summary>
        private byte[] Serialize(object o)
        {
            if (o == null)
            {
                return null;
            }

            MemoryStream buffer = new MemoryStream();

            serializer.Serialize(buffer, o);

            return buffer.ToArray();
        }


        /// <summary>
        /// Shared by every instance; the constructor sets its assembly format.
        /// </summary>
        private static BinaryFormatter serializer = new BinaryFormatter();


        /// <seealso cref="DbRepository{TItem}.RemoveOids"/>
        protected override void RemoveOids<ST>(string oidList, IEnumerable<ST> items)
        {
            // This override and the overrides below only forward to the base repository, which
            // then calls Load, Store and Update above.
            base.RemoveOids(oidList, items);
        }


        /// <seealso cref="DbRepository{TItem}.Add{ST}(Object, IEnumerable{ST})"/>
        public override IEnumerable<IFolder> Add<ST>(object senderContext, IEnumerable<ST> items)
        {
            return base.Add(senderContext, items);
        }


        /// <seealso cref="DbRepository{TItem}.Remove{ST}(Object, IEnumerable{ST})"/>
        public override void Remove<ST>(object senderContext, IEnumerable<ST> items)
        {
            base.Remove(senderContext, items);
        }


        /// <seealso cref="DbRepository{TItem}.Modify{ST}(Object, IEnumerable{ST},IEnumerable{String})"/>
        public override void Modify<ST>(object senderContext, IEnumerable<ST> items, IEnumerable<string> propertyNames)
        {
            base.Modify(senderContext, items, propertyNames);
        }


        /// <seealso cref="DbRepository{TItem}.ModifyItem{ST}(Object, ST, String)"/>
        public override void ModifyItem<ST>(object senderContext, ST item, string propertyName)
        {
            base.ModifyItem(senderContext, item, propertyName);
        }


        /// <seealso cref="DbRepository{TItem}.ModifyItem{ST}(Object, ST, IEnumerable{String})"/>
        public override void ModifyItem<ST>(object senderContext, ST item, IEnumerable<string> propertyNames)
        {
            base.ModifyItem(senderContext, item, propertyNames);
        }

        /// <seealso cref="DbRepository{TItem}.Modify{ST}(Object, IEnumerable{ST},String)"/>
        public override void Modify<ST>(object senderContext, IEnumerable<ST> items, string propertyName)
        {
            base.Modify(senderContext, items, propertyName);
        }


        /// <seealso cref="DbRepository{TItem}.Add{ST}(IEnumerable{ST})"/>
        public override IEnumerable<IFolder> Add<ST>(IEnumerable<ST> items)
        {
            return base.Add(items);
        }


        /// <seealso cref="DbRepository{TItem}.Remove{ST}(IEnumerable{ST})"/>
        public override void Remove<ST>(IEnumerable<ST> items)
        {
            base.Remove(items);
        }


        /// <seealso cref="DbRepository{TItem}.Modify{ST}(IEnumerable{ST},IEnumerable{String})"/>
        public override void Modify<ST>(IEnumerable<ST> items, IEnumerable<string> propertyNames)
        {
            base.Modify(items, propertyNames);
        }


        /// <seealso cref="DbRepository{TItem}.ModifyItem{ST}(ST, String)"/>
        public override void ModifyItem<ST>(ST item, string propertyName)
        {
            base.ModifyItem(item, propertyName);
        }


        /// <seealso cref="DbRepository{TItem}.ModifyItem{ST}(ST, IEnumerable{String})"/>
        public override void ModifyItem<ST>(ST item, IEnumerable<string> propertyNames)
        {
            base.ModifyItem(item, propertyNames);
        }


        /// <seealso cref="DbRepository{TItem}.Modify{ST}(IEnumerable{ST},String)"/>
        public override void Modify<ST>(IEnumerable<ST> items, string propertyName)
        {
            base.Modify(items, propertyName);
        }
    }
}
