/*
 * Keeps mail messages in a SQLite store spread over attached databases: each message row and its
 * addresses go to the index, each MIME part's header and body to the data store, and searchable
 * text to two full-text tables, one for part text and one for subjects. Store inserts the message
 * row first, because the new row id keys every other row, and then walks the MIME tree
 * recursively, giving each part a dotted name. LoadMimePart rebuilds the tree from those names,
 * and LoadMimePartContent fetches one part's bytes when asked. Prepared commands are created once
 * in the constructor and reused, with their parameters cleared before each use. FindCallback turns
 * body, subject, folder-flag and address conditions into SQL subqueries, and category relation
 * events from the category repository are raised again as modifications of mail items.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using MailClient.Collections;
using MailClient.Mail;
using MailClient.Storage.Query;
using MailClient.Utils;
using MailClient.Categories;
using System.Data;
using MailClient.Db;

namespace MailClient.Storage.Data.SQLite
{
    /// <summary>
    /// Mail repository on top of DbRepository: the base constructor gets the main table and the
    /// attached database lists, and the overrides here supply row-to-item reading (Load),
    /// item-to-row writing (Store, Update), extra cleanup on removal and invalidation, and custom
    /// query translation.
    /// </summary>
    class DbMailRepository : DbRepository<IMailRepositoryItem>, IMailRepository
    {
        #region Private variables

        /// <summary>
        /// Taken from RepositoryFactory in the constructor; used to hook relation events, to store
        /// and remove relations, and handed to every item this repository creates.
        /// </summary>
        private ICategoryRepository categoryRepository;

        /// <summary>
        /// The insert and update commands run on the write connection. Every use starts with
        /// Parameters.Clear so values from the previous call are not left behind on the shared
        /// command.
        /// </summary>
        private readonly IDbCommand addCommand;
        private readonly IDbCommand addSubjectCommand;
        private readonly IDbCommand addAddressCommand;
        private readonly IDbCommand addPartCommand;
        private readonly IDbCommand addFtiCommand;
        /// <summary>
        /// Ordered by type and then position, so Load rebuilds the To, Cc and Bcc lists in the
        /// order Store wrote them.
        /// </summary>
        private readonly IDbCommand loadAddressesCommand;
        private readonly IDbCommand findAddressesCommand;
        /// <summary>
        /// Reads the metadata of every part of one message, but not the header or body blobs;
        /// LoadMimePart turns these rows into a part tree.
        /// </summary>
        private readonly IDbCommand loadPartCommand;
        private readonly IDbCommand loadPartFtiCommand;
        private readonly IDbCommand loadPartContentCommand;
        private readonly IDbCommand modifyCommand;
        private readonly IDbCommand modifySyncFlagsCommand;
        private readonly IDbCommand modifyUniqueIdCommand;
        private readonly IDbCommand modifyVersionIdCommand;
        private readonly IDbCommand modifyOldFolderIdCommand;
        private readonly IDbCommand modifyFolderCommand;
        private readonly IDbCommand modifyAccountCommand;

        /// <summary>
        /// Column indexes into mail_index.LocalMails rows. They are filled once in the constructor
        /// and used by Load.
        /// </summary>
        private readonly int ordinalId;
        private readonly int ordinalDate;
        private readonly int ordinalSubject;
        private readonly int ordinalInReplyTo;
        private readonly int ordinalMessageId;
        private readonly int ordinalImportance;
        private readonly int ordinalAccount;
        private readonly int ordinalFlags;
        private readonly int ordinalType;
        private readonly int ordinalSize;
        private readonly int ordinalOperationsPerformed;
        private readonly int ordinalEditTime;
        private readonly int ordinalFolder;
        private readonly int ordinalUniqueId;
        private readonly int ordinalVersionId;
        private readonly int ordinalSynchronizationFlags;
        private readonly int ordinalOldFolderId;
        private readonly int ordinalReceivedDate;

        /// <summary>
        /// Column indexes into mail_index.MailAddresses. Both the load and the find address queries
        /// select every column, so the same ordinals fit the readers of both.
        /// </summary>
        private readonly int ordinalAddressesType;
        private readonly int ordinalAddressesDisplayName;
        private readonly int ordinalAddressesAddress;

        /// <summary>
        /// Guards addFtiCommand and the full-text writes shared by StoreMimePart, SetPartHeader and
        /// SetPartContent.
        /// </summary>
        private readonly object setLock;
        #endregion Private variables

        /// <summary>
        /// Opens the mail store: the index (messages and their addresses), the MIME parts and the
        /// full-text indexes of bodies and subjects. Folders and categories are attached for
        /// reading, for queries and sorts on them.
        /// </summary>
        /// <param name="compactor">Compactor passed to the base repository</param>
        public DbMailRepository(Compactor compactor)
            : base(compactor, "mail_index.LocalMails", new string[] { "mail_index", "mail_data", "mail_fti" }, new string[] { "folders", "category_index" })
        {
            setLock = new object();

            addCommand = databaseConnection.CreateCommand();
            // The syncFolder column holds OldFolderId. The trailing SELECT last_insert_rowid()
            // returns the new row id from the same command, and Store reads it with ExecuteScalar
            // as the message id.
            addCommand.CommandText = @"INSERT INTO mail_index.LocalMails (""folder"", ""subject"", ""importance"", ""date"", ""type"", ""account"", ""inReplyTo"", ""messageId"", ""flags"", ""size"", ""editTime"", ""operationsPerformed"", ""uniqueId"", ""versionId"", ""syncFlags"", ""syncFolder"", ""receivedDate"")
    VALUES (@folder, @subject, @importance, @date, @type, @account, @inReplyTo, @messageId, @flags, @size, @editTime, @operationsPerformed, @uniqueId, @versionId, @syncFlags, @syncFolder, @receivedDate);SELECT last_insert_rowid()";
            addCommand.Prepare();

            // The subject index row takes the message id as its docid.
            addSubjectCommand = databaseConnection.CreateCommand();
            addSubjectCommand.CommandText = @"INSERT INTO mail_fti.SubjectIndex (""docid"", ""subject"") VALUES (@id, @subject)";
            addSubjectCommand.Prepare();

            addAddressCommand = databaseConnection.CreateCommand();
            // Position is the index of the address within its To, Cc or Bcc list; the single From,
            // Sender and ReplyTo addresses are stored with position 0.
            addAddressCommand.CommandText = @"INSERT INTO mail_index.MailAddresses (""parentId"", ""type"", ""position"", ""displayName"", ""address"") VALUES (@parentId, @type, @position, @displayName, @address)";
            addAddressCommand.Prepare();

            addPartCommand = databaseConnection.CreateCommand();
            // One row per MIME part, keyed by message id and dotted part name. For undecoded
            // text/plain parts partBody is written as null, because their text lives in the
            // full-text table.
            addPartCommand.CommandText = @"INSERT INTO mail_data.LocalMailContents (""id"", ""partName"", ""contentType"", ""contentId"", ""contentDescription"", ""contentTransferEncoding"", ""contentMD5"", ""contentDisposition"", ""contentLanguage"", ""contentLocation"", ""partHeader"", ""partBody"", ""synchronizationKey"", ""contentLength"")
    VALUES (@id, @partName, @contentType, @contentId, @contentDescription, @contentTransferEncoding, @contentMD5, @contentDisposition, @contentLanguage, @contentLocation, @partHeader, @partBody, @synchronizationKey, @contentLength)";
            addPartCommand.Prepare();

            addFtiCommand = databaseConnection.CreateCommand();
            // Message id and part name are stored as columns of the full-text table, so
            // loadPartFtiCommand and RemoveOids can find rows through its content table columns
            // c0id and c1partName.
            addFtiCommand.CommandText = @"INSERT INTO mail_fti.LocalMailsIndex3 (""id"", ""partName"", ""content"") VALUES (@id, @partName, @content)";
            addFtiCommand.Prepare();

            // Load runs inside the read of a message row, on the read connection.
            loadAddressesCommand = databaseReadConnection.CreateCommand();
            loadAddressesCommand.CommandText = @"SELECT * FROM mail_index.MailAddresses WHERE ""parentId""=@parentId ORDER BY ""type"", ""position""";
            loadAddressesCommand.Prepare();

            // Each address is returned once, however many messages carry it.
            findAddressesCommand = databaseConnection.CreateCommand();
            findAddressesCommand.CommandText = @"SELECT * FROM mail_index.MailAddresses WHERE ""displayName""=@displayName GROUP BY ""address""";
            findAddressesCommand.Prepare();

            // The part bodies and headers are not read here, only whether they are present.
            loadPartCommand = databaseConnection.CreateCommand();
            loadPartCommand.CommandText = @"SELECT ""partName"", ""contentType"", ""contentId"", ""contentDescription"", ""contentTransferEncoding"", ""contentMD5"", ""contentDisposition"", ""contentLanguage"", ""contentLocation"", ""synchronizationKey"", ""contentLength"",
    ""partHeader"" IS NULL AS ""partHeaderIsNull"", ""partBody"" IS NULL AS ""partBodyIsNull"" FROM mail_data.LocalMailContents WHERE ""id""=@id";
            loadPartCommand.Prepare();

            loadPartContentCommand = databaseConnection.CreateCommand();
            // Fetches the raw header and body blobs of a single part, for LoadMimePartContent.
            loadPartContentCommand.CommandText = @"SELECT ""partHeader"", ""partBody"" FROM mail_data.LocalMailContents WHERE ""id""=@id AND ""partName""=@partName";
            loadPartContentCommand.Prepare();

            // Decoded text parts are kept only in the full-text index; its content table is read
            // by message id and part name.
            loadPartFtiCommand = databaseConnection.CreateCommand();
            loadPartFtiCommand.CommandText = @"SELECT ""c2content"" FROM mail_fti.LocalMailsIndex3_content WHERE ""c0id""=@id AND ""c1partName""=@partName";
            loadPartFtiCommand.Prepare();

            modifyCommand = databaseConnection.CreateCommand();
            // Updates only the flags column; Update uses it for the "flags" property.
            modifyCommand.CommandText = @"UPDATE mail_index.LocalMails SET ""flags""=@flags WHERE ""id""=@id";
            modifyCommand.Prepare();

            modifySyncFlagsCommand = databaseConnection.CreateCommand();
            modifySyncFlagsCommand.CommandText = @"UPDATE mail_index.LocalMails SET ""syncFlags""=@syncFlags WHERE ""id""=@id";
            modifySyncFlagsCommand.Prepare();

            modifyUniqueIdCommand = databaseConnection.CreateCommand();
            modifyUniqueIdCommand.CommandText = @"UPDATE mail_index.LocalMails SET ""uniqueId""=@uniqueId WHERE ""id""=@id";
            modifyUniqueIdCommand.Prepare();

            modifyVersionIdCommand = databaseConnection.CreateCommand();
            modifyVersionIdCommand.CommandText = @"UPDATE mail_index.LocalMails SET ""versionId""=@versionId WHERE ""id""=@id";
            modifyVersionIdCommand.Prepare();

            modifyOldFolderIdCommand = databaseConnection.CreateCommand();
            // Writes OldFolderId into the syncFolder column, matching the column used by the
            // insert.
            modifyOldFolderIdCommand.CommandText = @"UPDATE mail_index.LocalMails SET ""syncFolder""=@syncFolder WHERE ""id""=@id";
            modifyOldFolderIdCommand.Prepare();

            modifyFolderCommand = databaseConnection.CreateCommand();
            modifyFolderCommand.CommandText = @"UPDATE mail_index.LocalMails SET ""folder""=@folderId WHERE ""id""=@id";
            modifyFolderCommand.Prepare();

            modifyAccountCommand = databaseConnection.CreateCommand();
            modifyAccountCommand.CommandText = @"UPDATE mail_index.LocalMails SET ""account""=@account WHERE ""id""=@id";
            modifyAccountCommand.Prepare();

            // Column ordinals are read once from the tables, so Load does not depend on the
            // column order.
            using (IDbCommand command = databaseConnection.CreateCommand())
            {
                // The reader only supplies column names; no row is read. GetOrdinal throws if a
                // named column is missing, so a table without an expected column makes
                // construction fail here.
                command.CommandText = "SELECT * FROM mail_index.LocalMails";
                using (IDataReader reader = command.ExecuteReader())
                {
                    ordinalId = reader.GetOrdinal("id");
                    ordinalDate = reader.GetOrdinal("date");
                    ordinalSubject = reader.GetOrdinal("subject");
                    ordinalInReplyTo = reader.GetOrdinal("inReplyTo");
                    ordinalMessageId = reader.GetOrdinal("messageId");
                    ordinalImportance = reader.GetOrdinal("importance");
                    ordinalAccount = reader.GetOrdinal("account");
                    ordinalFlags = reader.GetOrdinal("flags");
                    ordinalType = reader.GetOrdinal("type");
                    ordinalSize = reader.GetOrdinal("size");
                    ordinalOperationsPerformed = reader.GetOrdinal("operationsPerformed");
                    ordinalEditTime = reader.GetOrdinal("editTime");
                    ordinalFolder = reader.GetOrdinal("folder");
                    ordinalUniqueId = reader.GetOrdinal("uniqueId");
                    ordinalVersionId = reader.GetOrdinal("versionId");
                    ordinalSynchronizationFlags = reader.GetOrdinal("syncFlags");
                    ordinalOldFolderId = reader.GetOrdinal("syncFolder");
                    ordinalReceivedDate = reader.GetOrdinal("receivedDate");
                }
            }

            // Same ordinal lookup for the address table, whose columns the two address queries
            // read by these indexes.
            using (IDbCommand command = databaseConnection.CreateCommand())
            {
                command.CommandText = "SELECT * FROM mail_index.MailAddresses";
                using (IDataReader reader = command.ExecuteReader())
                {
                    ordinalAddressesType = reader.GetOrdinal("type");
                    ordinalAddressesDisplayName = reader.GetOrdinal("displayName");
                    ordinalAddressesAddress = reader.GetOrdinal("address");
                }
            }

            // Category changes of messages are passed on as changes of the messages; Dispose
            // detaches these handlers.
            categoryRepository = RepositoryFactory.CategoryRepository;
            // Each category event has a handler below that filters or looks up the mail items
            // involved and raises this repository's modifying or modified events for them.
            categoryRepository.AddingRelations += new EventHandler<ItemEventArgs<ICategorizableRepositoryItem>>(categoryRepository_AddingRelations);
            categoryRepository.AddedRelations += new EventHandler<ItemEventArgs<ICategorizableRepositoryItem>>(categoryRepository_AddedRelations);
            categoryRepository.ModifyingRelations += new EventHandler<ItemPropertyChangedEventArgs<CategoryRelation>>(categoryRepository_ModifyingRelations);
            categoryRepository.ModifiedRelations += new EventHandler<ItemPropertyChangedEventArgs<CategoryRelation>>(categoryRepository_ModifiedRelations);
            categoryRepository.RemovingRelations += new EventHandler<ItemEventArgs<CategoryRelation>>(categoryRepository_RemovingRelations);
            categoryRepository.RemovedRelations += new EventHandler<ItemEventArgs<CategoryRelation>>(categoryRepository_RemovedRelations);
        }

        #region DbRepository Members

        protected override void Dispose(bool disposing)
        {
            // A new delegate on the same instance and method compares equal to the one added, so
            // -= removes the handler attached in the constructor.
            categoryRepository.AddingRelations -= new EventHandler<ItemEventArgs<ICategorizableRepositoryItem>>(categoryRepository_AddingRelations);
            categoryRepository.AddedRelations -= new EventHandler<ItemEventArgs<ICategorizableRepositoryItem>>(categoryRepository_AddedRelations);
            categoryRepository.ModifyingRelations -= new EventHandler<ItemPropertyChangedEventArgs<CategoryRelation>>(categoryRepository_ModifyingRelations);
            categoryRepository.ModifiedRelations -= new EventHandler<ItemPropertyChangedEventArgs<CategoryRelation>>(categoryRepository_ModifiedRelations);
            categoryRepository.RemovingRelations -= new EventHandler<ItemEventArgs<CategoryRelation>>(categoryRepository_RemovingRelations);
            categoryRepository.RemovedRelations -= new EventHandler<ItemEventArgs<CategoryRelation>>(categoryRepository_RemovedRelations);

            // The prepared commands are disposed before base.Dispose, while the connections they
            // were created on are still in place.
            addCommand.Dispose();
            addSubjectCommand.Dispose();
            addAddressCommand.Dispose();
            addPartCommand.Dispose();
            addFtiCommand.Dispose();
            loadAddressesCommand.Dispose();
            loadPartCommand.Dispose();
            loadPartFtiCommand.Dispose();
            loadPartContentCommand.Dispose();
            modifyCommand.Dispose();
            modifySyncFlagsCommand.Dispose();
            modifyUniqueIdCommand.Dispose();
            modifyVersionIdCommand.Dispose();
            modifyOldFolderIdCommand.Dispose();
            modifyFolderCommand.Dispose();
            modifyAccountCommand.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Writes one address row. messageId is the row id returned by the message insert, so this
        /// must run after that insert.
        /// </summary>
        private void StoreAddress(long messageId, MailAddressType type, uint position, MailAddress mail)
        {
            addAddressCommand.Parameters.Clear();
            Database.AddParameter(addAddressCommand, "@parentId", messageId);
            Database.AddParameter(addAddressCommand, "@type", (int)type);
            Database.AddParameter(addAddressCommand, "@position", position);
            Database.AddParameter(addAddressCommand, "@displayName", mail.Name);
            Database.AddParameter(addAddressCommand, "@address", mail.Address);

            addAddressCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Writes the part's row, its search text and then its subparts recursively. A null name
        /// marks the root and is stored as "TEXT"; its children become "1", "2" and so on, and
        /// their children "2.1", "2.2". For example, a root with two subparts, the second having
        /// one child, gives TEXT, 1, 2 and 2.1. LoadMimePart rebuilds the tree from exactly these
        /// names.
        /// </summary>
        private void StoreMimePart(ulong messageId, string partName, DbMimePart mimePart)
        {
            // Undecoded text/plain parts are treated differently: their body goes only to the
            // full-text table and partBody stays null.
            bool isText = string.Equals(
                    mimePart.ContentType.MediaType,
                    "text/plain",
                    StringComparison.OrdinalIgnoreCase
                );

            addPartCommand.Parameters.Clear();
            Database.AddParameter(addPartCommand, "@id", messageId);
            // The same null-to-"TEXT" mapping is used for the full-text row below, so both rows of
            // a part carry the same name.
            Database.AddParameter(addPartCommand, "@partName", partName ?? "TEXT");
            Database.AddParameter(addPartCommand, "@contentType", mimePart.ContentType.ToString());
            Database.AddParameter(addPartCommand, "@contentId", mimePart.ContentId);
            Database.AddParameter(addPartCommand, "@contentDescription", mimePart.ContentDescription);
            // Packs two values: the low 16 bits hold the transfer-encoding enum value and bit 16
            // (65536) is set when the content is still encoded. For example, enum value 3 with
            // encoded content is stored as 65539; LoadMimePart splits it with & 0xffff and &
            // 0x10000.
            Database.AddParameter(addPartCommand, "@contentTransferEncoding", (long)(int)mimePart.ContentTransferEncoding | (mimePart.contentIsEncoded ? 65536L : 0L));
            Database.AddParameter(addPartCommand, "@contentMD5", mimePart.ContentMD5);
            Database.AddParameter(addPartCommand, "@contentDisposition", mimePart.ContentDisposition == null ? null : mimePart.ContentDisposition.ToString());
            // Languages are joined with commas and split on commas when loaded. An empty list is
            // stored as "", which splits back into a single empty string.
            Database.AddParameter(addPartCommand, "@contentLanguage", string.Join(",", new List<string>(mimePart.ContentLanguage).ToArray()));
            Database.AddParameter(addPartCommand, "@contentLocation", mimePart.ContentLocation);
            Database.AddParameter(addPartCommand, "@partHeader", mimePart.header);
            // Null for undecoded text/plain, whose text LoadMimePartContent reads back from the
            // full-text content table. Every other part keeps its raw bytes here.
            Database.AddParameter(addPartCommand, "@partBody", isText && !mimePart.contentIsEncoded ? null : mimePart.content);
            Database.AddParameter(addPartCommand, "@synchronizationKey", mimePart.SynchronizationKey);
            Database.AddParameter(addPartCommand, "@contentLength", mimePart.ContentLength);

            addPartCommand.ExecuteNonQuery();

            // Full-text writes share addFtiCommand with SetPartHeader and SetPartContent, which
            // take the same lock.
            lock (this.setLock)
            {
                // The bytes are decoded with the encoding CharsetEncoding picks for the part's
                // charset and content, and the resulting string is what gets indexed and later
                // loaded back. Parts with null content write no full-text row.
                if (isText && !mimePart.contentIsEncoded && mimePart.content != null)
                {
                    string text = CharsetEncoding.GetEncoding(
                        mimePart.ContentType.CharSet,
                        mimePart.content
                    ).GetString(mimePart.content);

                    addFtiCommand.Parameters.Clear();
                    Database.AddParameter(addFtiCommand, "@id", messageId);
                    Database.AddParameter(addFtiCommand, "@partName", partName ?? "TEXT");
                    Database.AddParameter(addFtiCommand, "@content", text);

                    addFtiCommand.ExecuteNonQuery();
                }
                else
                {
                    // HTML parts keep their body in partBody. A plain-text rendering is added to
                    // the full-text table only for searching.
                    if (mimePart.content != null && !mimePart.contentIsEncoded && mimePart.ContentType.MediaType.Equals("text/html", StringComparison.OrdinalIgnoreCase))
                    {
                        // Any exception from decoding, conversion or the insert is swallowed, so
                        // the part stays stored without search text and the remaining parts are
                        // still written.
                        try
                        {
                            string text = Text.MakePlainText(
                                MailClient.Mail.CharsetEncoding.GetEncoding(mimePart.ContentType.CharSet, mimePart.content).GetString(mimePart.content)
                            );

                            addFtiCommand.Parameters.Clear();
                            Database.AddParameter(addFtiCommand, "@id", messageId);
                            Database.AddParameter(addFtiCommand, "@partName", partName ?? "TEXT");
                            Database.AddParameter(addFtiCommand, "@content", text);

                            addFtiCommand.ExecuteNonQuery();
                        }
                        catch { }
                    }
                }
            }

            // Subpart numbers start at 1 and follow the order of Subparts; PartNameComparer later
            // sorts them back numerically.
            int i = 1;
            foreach (IMimePart mime in mimePart.Subparts)
            {
                // Subparts are taken as DbMimePart; the tree passed in comes from the DbMimePart
                // wrapper built in Store.
                StoreMimePart(
                    messageId,
                    (string.IsNullOrEmpty(partName) ? "" : partName + ".") + i.ToString(CultureInfo.InvariantCulture),
                    mime as DbMimePart
                );
                i++;
            }
        }

        /// <summary>
        /// Fills header and content of a part whose metadata came from LoadMimePart. It uses the
        /// part's messageId and partName, which must name an existing row.
        /// </summary>
        public void LoadMimePartContent(DbMimePart mimePart)
        {
            // The content commands run on the write connection, so the connection lock keeps other
            // users of it out while they execute.
            lock (this.databaseConnection)
            {
                loadPartContentCommand.Parameters.Clear();
                Database.AddParameter(loadPartContentCommand, "@id", mimePart.messageId);
                Database.AddParameter(loadPartContentCommand, "@partName", mimePart.partName);

                using (IDataReader reader2 = loadPartContentCommand.ExecuteReader())
                {
                    reader2.Read();

                    // A null header column gives a null header, because as byte[] yields null for
                    // DBNull.
                    mimePart.header = reader2["partHeader"] as byte[];

                    // This must match the rule in StoreMimePart: undecoded text/plain text lives
                    // only in the full-text content table, so partBody would be null here.
                    if (mimePart.ContentType.MediaType.Equals("text/plain", StringComparison.OrdinalIgnoreCase) && !mimePart.contentIsEncoded)
                    {
                        loadPartFtiCommand.Parameters.Clear();
                        Database.AddParameter(loadPartFtiCommand, "@id", mimePart.messageId);
                        Database.AddParameter(loadPartFtiCommand, "@partName", mimePart.partName);

                        // The content column may come back as a string or as a blob, so both forms
                        // are handled below.
                        object value = loadPartFtiCommand.ExecuteScalar();
                        // A missing or null value leaves content null. This is the case, for
                        // example, for a text part that had no content when stored, since no
                        // full-text row was written for it.
                        if (value is DBNull || value == null)
                            mimePart.content = null;
                        else
                        {
                            // Strings are turned back into bytes with the part's charset, so
                            // callers get bytes as with any other part.
                            byte[] result = value as byte[];
                            if (result == null)
                                mimePart.content = CharsetEncoding.GetEncoding(mimePart.ContentType.CharSet).GetBytes((string)value);
                            else
                                mimePart.content = result;
                        }
                    }
                    else
                        mimePart.content = reader2["partBody"] as byte[];
                }
            }
        }

        /// <summary>
        /// Rebuilds the part tree of one message from its rows. Names are sorted with
        /// PartNameComparer, so the root "TEXT" comes first and every parent precedes its children,
        /// for example TEXT, 1, 1.1, 2. The first entry becomes the root, and each later part is
        /// attached to the part named by its prefix.
        /// </summary>
        public DbMimePart LoadMimePart(ulong messageId)
        {
            lock (this.databaseConnection)
            {
                DbMimePart rootPart = null;
                // A SortedDictionary both orders parents before children and lets the parent be
                // found by name; a duplicate part name would make Add throw.
                var parts = new SortedDictionary<string, DbMimePart>(new PartNameComparer());

                loadPartCommand.Parameters.Clear();
                Database.AddParameter(loadPartCommand, "@id", messageId);

                using (IDataReader reader = loadPartCommand.ExecuteReader())
                    while (reader.Read())
                    {
                        // Split into the enum value (low 16 bits) and the still-encoded flag (bit
                        // 16), reversing the packing in StoreMimePart.
                        long encoding = (long)reader["contentTransferEncoding"];

                        // rootPart is only a temporary here; it is set to the first sorted entry
                        // after the loop. The last two arguments come from the IS NULL columns,
                        // which SQLite returns as 0 or 1, so 0 means the blob is present.
                        rootPart = new DbMimePart(
                            reader["partName"] as string,
                            new ContentType((string)reader["contentType"]),
                            reader["contentId"] as string,
                            reader["contentDescription"] as string,
                            (ContentTransferEncoding)(int)(encoding & 0xffff),
                            reader["contentMD5"] as string,
                            reader["contentDisposition"] is DBNull ? null : new ContentDisposition((string)reader["contentDisposition"]),
                            ((string)reader["contentLanguage"]).Split(','),
                            reader["contentLocation"] as string,
                            reader["synchronizationKey"] as string,
                            messageId,
                            (encoding & 0x10000) != 0,
                            Convert.ToInt64(reader["contentLength"]),
                            (long)reader["partHeaderIsNull"] == 0,
                            (long)reader["partBodyIsNull"] == 0
                        );

                        parts.Add((string)reader["partName"], rootPart);
                    }

                // The first entry after sorting is the root, since "TEXT" sorts before every
                // numbered name.
                using (IEnumerator<KeyValuePair<string, DbMimePart>> enumerator = parts.GetEnumerator())
                {
                    enumerator.MoveNext();
                    rootPart = enumerator.Current.Value;

                    while (enumerator.MoveNext())
                    {
                        // The parent name is everything before the last dot, or "TEXT" for a
                        // top-level number. For example, "2.1" gives "2" and "3" gives "TEXT".
                        string pname = enumerator.Current.Key;

                        int dotpos = pname.LastIndexOf('.');
                        if (dotpos != -1)
                            pname = pname.Substring(0, dotpos);
                        else
                            pname = "TEXT";

                        // If a parent row is missing, the stored tree is inconsistent and an empty
                        // part is returned in place of a partial tree.
                        DbMimePart partparent;
                        if (!parts.TryGetValue(pname, out partparent))
                            return new DbMimePart(MimePart.Empty);

                        // Both links are set, so the tree can be walked down through subParts and
                        // up through parent.
                        partparent.subParts.Add(enumerator.Current.Value);
                        enumerator.Current.Value.parent = partparent;
                    }
                }

                return rootPart;
            }
        }

        /// <summary>
        /// Builds an item from the current message row. It runs a separate address query for each
        /// row, on the read connection. The MIME tree is not read here: the item gets a
        /// DbRootMimePart that holds only the repository and the message id.
        /// </summary>
        protected override IMailRepositoryItem Load(IDataReader reader)
        {
            MailAddress from = null;
            MailAddress sender = null;
            MailAddress replyTo = null;
            MailAddressCollection to = new MailAddressCollection();
            MailAddressCollection cc = new MailAddressCollection();
            MailAddressCollection bcc = new MailAddressCollection();

            // Row ids are stored as signed 64-bit values and exposed as ulong oids.
            ulong oid = (ulong)reader.GetInt64(this.ordinalId);

            loadAddressesCommand.Parameters.Clear();
            Database.AddParameter(loadAddressesCommand, "@parentId", oid);

            // Addresses are sorted into single slots and ordered lists by type. Types not listed
            // in the switch are skipped, and if one type had several single-address rows the last
            // one would win.
            using (IDataReader readerAddress = loadAddressesCommand.ExecuteReader())
                while (readerAddress.Read())
                {
                    MailAddressType type = (MailAddressType)readerAddress.GetInt32(this.ordinalAddressesType);
                    MailAddress address = new MailAddress(
                            readerAddress.GetString(this.ordinalAddressesDisplayName),
                            readerAddress.GetString(this.ordinalAddressesAddress)
                        );

                    switch (type)
                    {
                        case MailAddressType.From:
                            from = address;
                            break;
                        case MailAddressType.Sender:
                            sender = address;
                            break;
                        case MailAddressType.ReplyTo:
                            replyTo = address;
                            break;
                        case MailAddressType.To:
                            to.Add(address);
                            break;
                        case MailAddressType.Cc:
                            cc.Add(address);
                            break;
                        case MailAddressType.Bcc:
                            bcc.Add(address);
                            break;
                    }
                }

            // Store refuses messages without From, Sender or ReplyTo, so a row lacking any of them
            // is treated as corrupt data.
            if (from == null || sender == null || replyTo == null)
                throw new InvalidDataException();

            // Both dates are stored without a kind, and SpecifyKind marks them as UTC without
            // shifting the value. Edit time is stored as ticks, and the enum columns are read as
            // Int64 and narrowed to int before the cast.
            return new DbMailRepositoryItem(
                oid,
                this,
                this.categoryRepository,
                new MailEnvelope(
                    DateTime.SpecifyKind(reader.GetDateTime(this.ordinalDate), DateTimeKind.Utc),
                    reader.GetString(this.ordinalSubject),
                    from,
                    sender,
                    replyTo,
                    to,
                    cc,
                    bcc,
                    reader.IsDBNull(this.ordinalInReplyTo) ? null : reader.GetString(this.ordinalInReplyTo),
                    reader.IsDBNull(this.ordinalMessageId) ? null : reader.GetString(this.ordinalMessageId),
                    (MailImportance)(int)reader.GetInt64(this.ordinalImportance)
                ),
                new DbRootMimePart(this, oid),
                (MailFlags)(int)reader.GetInt64(this.ordinalFlags),
                (MailType)(int)reader.GetInt64(this.ordinalType),
                reader.GetInt64(this.ordinalSize),
                reader.GetInt64(this.ordinalOperationsPerformed),
                new TimeSpan(reader.GetInt64(this.ordinalEditTime)),
                reader.GetString(this.ordinalAccount),
                (ulong)reader.GetInt64(this.ordinalFolder),
                reader.IsDBNull(this.ordinalUniqueId) ? null : reader.GetValue(this.ordinalUniqueId),
                reader.IsDBNull(this.ordinalVersionId) ? null : reader.GetValue(this.ordinalVersionId),
                (ulong)reader.GetInt64(this.ordinalSynchronizationFlags),
                (ulong)reader.GetInt64(this.ordinalOldFolderId),
                DateTime.SpecifyKind(reader.GetDateTime(this.ordinalReceivedDate), DateTimeKind.Utc)
            );
        }

        /// <summary>
        /// Exact display-name match. Results are copied into a list inside the lock, so the caller
        /// enumerates them after the connection is released.
        /// </summary>
        public IEnumerable<MailAddress> FindAddressesByDisplayName(string displayName)
        {
            List<MailAddress> result = new List<MailAddress>();

            lock (this.databaseConnection)
            {
                findAddressesCommand.Parameters.Clear();
                Database.AddParameter(findAddressesCommand, "@displayName", displayName);

                // GROUP BY on address returns one row per distinct address, even when many
                // messages carry it.
                using (IDataReader readerAddress = findAddressesCommand.ExecuteReader())
                    while (readerAddress.Read())
                        result.Add(new MailAddress(
                                readerAddress.GetString(this.ordinalAddressesDisplayName),
                                readerAddress.GetString(this.ordinalAddressesAddress)
                            ));
            }

            return result;
        }

        /// <summary>
        /// Writes a new message: the checks, the message row, the subject index row, the addresses,
        /// the MIME parts and then the category relations. Everything after the first insert needs
        /// the row id it returns, so this order cannot change.
        /// </summary>
        protected override IMailRepositoryItem Store(
            IMailRepositoryItem mail)
        {
            // From, Sender and ReplyTo are required because Load throws InvalidDataException for
            // rows without them.
            if (mail.Structure == null)
                throw new ArgumentNullException("mail.Structure");
            if (mail.Envelope.From == null)
                throw new ArgumentNullException("mail.Envelope.From");
            if (mail.Envelope.ReplyTo == null)
                throw new ArgumentNullException("mail.Envelope.ReplyTo");
            if (mail.Envelope.Sender == null)
                throw new ArgumentNullException("mail.Envelope.Sender");

            addCommand.Parameters.Clear();
            Database.AddParameter(addCommand, "@folder", mail.FolderId);
            Database.AddParameter(addCommand, "@subject", mail.Envelope.Subject);
            Database.AddParameter(addCommand, "@importance", (long)mail.Envelope.Importance);
            // Dates are written as given; Load reads them back marked as UTC, so callers are
            // expected to pass UTC values.
            Database.AddParameter(addCommand, "@date", mail.Envelope.OriginationDate);
            Database.AddParameter(addCommand, "@type", (long)mail.Type);
            Database.AddParameter(addCommand, "@account", mail.AccountId);
            Database.AddParameter(addCommand, "@inReplyTo", mail.Envelope.InReplyTo);
            Database.AddParameter(addCommand, "@messageId", mail.Envelope.MessageId);
            Database.AddParameter(addCommand, "@flags", (long)mail.Flags);
            Database.AddParameter(addCommand, "@size", mail.Size);
            // Edit time is stored as ticks and rebuilt in Load with new TimeSpan(ticks).
            Database.AddParameter(addCommand, "@editTime", mail.EditTime.Ticks);
            Database.AddParameter(addCommand, "@operationsPerformed", mail.OperationsPerformed);
            Database.AddParameter(addCommand, "@uniqueId", mail.UniqueId);
            Database.AddParameter(addCommand, "@versionId", mail.VersionId);
            Database.AddParameter(addCommand, "@syncFlags", mail.SynchronizationFlags);
            Database.AddParameter(addCommand, "@syncFolder", mail.OldFolderId);
            Database.AddParameter(addCommand, "@receivedDate", mail.ReceivedDate);

            // The insert command ends with SELECT last_insert_rowid(), so the scalar result is the
            // new row id as an Int64.
            long messageId = (long)addCommand.ExecuteScalar();

            addSubjectCommand.Parameters.Clear();
            Database.AddParameter(addSubjectCommand, "@id", messageId);
            Database.AddParameter(addSubjectCommand, "@subject", mail.Envelope.Subject);

            addSubjectCommand.ExecuteScalar();

            // Single addresses use position 0; the list loops below restart at 0 for each type, so
            // positions count within To, within Cc and within Bcc.
            this.StoreAddress(messageId, MailAddressType.From, 0, mail.Envelope.From);
            this.StoreAddress(messageId, MailAddressType.Sender, 0, mail.Envelope.Sender);
            this.StoreAddress(messageId, MailAddressType.ReplyTo, 0, mail.Envelope.ReplyTo);

            uint index = 0;
            foreach (MailAddress to in mail.Envelope.To)
                this.StoreAddress(messageId, MailAddressType.To, index++, to);

            index = 0;
            foreach (MailAddress cc in mail.Envelope.CC)
                this.StoreAddress(messageId, MailAddressType.Cc, index++, cc);

            index = 0;
            foreach (MailAddress bcc in mail.Envelope.Bcc)
                this.StoreAddress(messageId, MailAddressType.Bcc, index++, bcc);

            // The structure is wrapped in a DbMimePart and stored under a null name, which
            // StoreMimePart saves as "TEXT".
            DbMimePart rootPart = new DbMimePart(mail.Structure);
            this.StoreMimePart((ulong)messageId, null, rootPart);

            // The item is built from the values just written instead of being read back. Its root
            // part keeps the stored tree, so no LoadMimePart query is needed for it.
            var item = new DbMailRepositoryItem((ulong)messageId, this, categoryRepository, mail.Envelope, new DbRootMimePart(this, (ulong)messageId, rootPart), mail.Flags, mail.Type, mail.Size, mail.OperationsPerformed, mail.EditTime,
                mail.AccountId, mail.FolderId, mail.UniqueId, mail.VersionId, mail.SynchronizationFlags, mail.OldFolderId, mail.ReceivedDate);
            // Category relations are stored against the new item, so they can only be saved once
            // its id exists.
            categoryRepository.StoreRelations(item, mail.CategoryRelations);

            return item;
        }

        /// <summary>
        /// Writes the named properties of each item with one UPDATE per item and property. A name
        /// of the form "synchronizationKey:&lt;part&gt;" updates one part's key with the value from
        /// the item's in-memory part; any other unknown name throws NotImplementedException.
        /// </summary>
        protected override void Update(IEnumerable<IMailRepositoryItem> mailItems, IEnumerable<string> propertyNames)
        {
            // The foreach casts each item to MailRepositoryItem, so items of any other type throw
            // InvalidCastException.
            foreach (MailRepositoryItem mail in mailItems)
                foreach (string propertyName in propertyNames)
                    if (propertyName == "folder")
                    {
                        modifyFolderCommand.Parameters.Clear();
                        Database.AddParameter(modifyFolderCommand, "@id", mail.Oid);
                        Database.AddParameter(modifyFolderCommand, "@folderId", mail.FolderId);

                        modifyFolderCommand.ExecuteNonQuery();
                    }
                    else if (propertyName == "flags")
                    {
                        modifyCommand.Parameters.Clear();
                        Database.AddParameter(modifyCommand, "@id", mail.Oid);
                        Database.AddParameter(modifyCommand, "@flags", mail.Flags);

                        modifyCommand.ExecuteNonQuery();
                    }
                    else if (propertyName == "syncFlags")
                    {
                        modifySyncFlagsCommand.Parameters.Clear();
                        Database.AddParameter(modifySyncFlagsCommand, "@id", mail.Oid);
                        Database.AddParameter(modifySyncFlagsCommand, "@syncFlags", mail.SynchronizationFlags);

                        modifySyncFlagsCommand.ExecuteNonQuery();
                    }
                    else if (propertyName == "uniqueId")
                    {
                        modifyUniqueIdCommand.Parameters.Clear();
                        Database.AddParameter(modifyUniqueIdCommand, "@id", mail.Oid);
                        Database.AddParameter(modifyUniqueIdCommand, "@uniqueId", mail.UniqueId);

                        modifyUniqueIdCommand.ExecuteNonQuery();
                    }
                    else if (propertyName == "versionId")
                    {
                        modifyVersionIdCommand.Parameters.Clear();
                        Database.AddParameter(modifyVersionIdCommand, "@id", mail.Oid);
                        Database.AddParameter(modifyVersionIdCommand, "@versionId", mail.VersionId);

                        modifyVersionIdCommand.ExecuteNonQuery();
                    }
                    else if (propertyName == "syncFolder")
                    {
                        modifyOldFolderIdCommand.Parameters.Clear();
                        Database.AddParameter(modifyOldFolderIdCommand, "@id", mail.Oid);
                        Database.AddParameter(modifyOldFolderIdCommand, "@syncFolder", mail.OldFolderId);

                        modifyOldFolderIdCommand.ExecuteNonQuery();
                    }
                    else if (propertyName == "account")
                    {
                        modifyAccountCommand.Parameters.Clear();
                        Database.AddParameter(modifyAccountCommand, "@id", mail.Oid);
                        Database.AddParameter(modifyAccountCommand, "@account", mail.AccountId);

                        modifyAccountCommand.ExecuteNonQuery();
                    }
                    else if (propertyName.StartsWith("synchronizationKey:"))
                    {
                        // Substring(19) removes the 19-character prefix "synchronizationKey:". For
                        // example, "synchronizationKey:1.2" updates part "1.2" of that message.
                        using (IDbCommand modifySynchronizationKeyCommand = this.databaseConnection.CreateCommand())
                        {
                            modifySynchronizationKeyCommand.CommandText = "UPDATE mail_data.LocalMailContents SET synchronizationKey=@synchronizationKey " +
                                "WHERE id=@id AND partName=@partName";

                            Database.AddParameter(modifySynchronizationKeyCommand, "@id", mail.Oid);
                            Database.AddParameter(modifySynchronizationKeyCommand, "@partName", propertyName.Substring(19));
                            Database.AddParameter(modifySynchronizationKeyCommand, "@synchronizationKey", FindPart(mail, propertyName.Substring(19)).SynchronizationKey);

                            modifySynchronizationKeyCommand.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        // Unknown property names stop the update at this point; writes done
                        // earlier in the loop are not undone here.
                        throw new NotImplementedException("TODO_STORAGE");
                    }
        }

        /// <summary>
        /// Looks up a part by its dotted name in the item's structure, which may be the root
        /// wrapper or a plain DbMimePart. Any other structure type gives null.
        /// </summary>
        private DbMimePart FindPart(IMailRepositoryItem item, string name)
        {
            var part = item.Structure;

            DbRootMimePart root = part as DbRootMimePart;
            if (root != null)
                return root.FindPart(name);

            DbMimePart sub = part as DbMimePart;
            if (sub != null)
                return sub.FindPart(name);

            return null;
        }

        /// <summary>
        /// Replaces one part's header, in memory and in the data table.
        /// </summary>
        public void SetPartHeader(IMailRepositoryItem item, string name, Stream header)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            if (name == null)
                throw new ArgumentNullException("name");
            if (header == null || header == Stream.Null)
                throw new ArgumentNullException("content");

            // Both Set methods take the connection lock before setLock; keeping this order means
            // two threads can't each hold one lock while waiting for the other.
            lock (this.databaseConnection)
            {
                lock (this.setLock)
                {
                    DbMimePart mime = FindPart(item, name);
                    if (mime == null)
                    {
                        // A root whose store was cleared by Invalidate belongs to an item that is
                        // no longer valid, so the call silently does nothing. A missing part in a
                        // live item is an error.
                        if (((DbRootMimePart)item.Structure).store == null)
                            return;
                        throw new ArgumentOutOfRangeException("name");
                    }

                    // The stored value is read from mime.header after SetHeader, so it is whatever
                    // form that method keeps.
                    mime.SetHeader(header);

                    using (IDbCommand command = this.databaseConnection.CreateCommand())
                    {
                        command.CommandText = "UPDATE mail_data.LocalMailContents SET partHeader=@partHeader " +
                          "WHERE id=@id AND partName=@partName";
                        Database.AddParameter(command, "@id", item.Oid);
                        Database.AddParameter(command, "@partName", name);
                        Database.AddParameter(command, "@partHeader", mime.header);

                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Replaces one part's content, following the storage rule of StoreMimePart. Undecoded
        /// text/plain goes only to the full-text table. Everything else updates partBody, and
        /// undecoded HTML also gets a plain-text full-text row.
        /// </summary>
        public void SetPartContent(IMailRepositoryItem item, string name, Stream content, bool encoded)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            if (name == null)
                throw new ArgumentNullException("name");
            if (content == null || content == Stream.Null)
                throw new ArgumentNullException("content");

            lock (this.databaseConnection)
            {
                lock (this.setLock)
                {
                    DbMimePart mime = FindPart(item, name);
                    if (mime == null)
                    {
                        if (((DbRootMimePart)item.Structure).store == null)
                            return;
                        throw new ArgumentOutOfRangeException("name");
                    }

                    // contentIsEncoded is tested after SetContent, so the encoded argument passed
                    // here decides which branch the part takes.
                    mime.SetContent(content, encoded);

                    // The text is decoded with the part's charset, as in StoreMimePart, so
                    // LoadMimePartContent can read it back from the full-text content table.
                    if (mime.ContentType.MediaType.Equals("text/plain", StringComparison.OrdinalIgnoreCase) && !mime.contentIsEncoded)
                    {
                        string text = CharsetEncoding.GetEncoding(
                            mime.ContentType.CharSet,
                            mime.content
                        ).GetString(mime.content);

                        addFtiCommand.Parameters.Clear();
                        Database.AddParameter(addFtiCommand, "@id", item.Oid);
                        Database.AddParameter(addFtiCommand, "@partName", name);
                        Database.AddParameter(addFtiCommand, "@content", text);

                        addFtiCommand.ExecuteNonQuery();
                    }
                    else
                    {
                        using (IDbCommand command = this.databaseConnection.CreateCommand())
                        {
                            command.CommandText = "UPDATE mail_data.LocalMailContents SET partBody=@partContent " +
                                "WHERE id=@id AND partName=@partName";
                            Database.AddParameter(command, "@id", item.Oid);
                            Database.AddParameter(command, "@partName", name);
                            Database.AddParameter(command, "@partContent", mime.content);

                            command.ExecuteNonQuery();
                        }

                        // The HTML conversion is only for search. A failure is swallowed because
                        // the body has already been saved above.
                        if (mime.ContentType.MediaType.Equals("text/html", StringComparison.OrdinalIgnoreCase) && !mime.contentIsEncoded)
                        {
                            try
                            {
                                string text = Text.MakePlainText(
                                   CharsetEncoding.GetEncoding(mime.ContentType.CharSet, mime.content).GetString(mime.content)
                                );

                                addFtiCommand.Parameters.Clear();
                                Database.AddParameter(addFtiCommand, "@id", item.Oid);
                                Database.AddParameter(addFtiCommand, "@partName", name);
                                Database.AddParameter(addFtiCommand, "@content", text);

                                addFtiCommand.ExecuteNonQuery();
                            }
                            catch { }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// oidList is the comma-separated id list supplied by the base, placed directly into IN
        /// (...). After the base removes the message rows, the address, content, subject and
        /// full-text rows of those messages are deleted, and then their category relations.
        /// </summary>
        protected override void RemoveOids<ST>(string oidList, IEnumerable<ST> items)
        {
            base.RemoveOids(oidList, items);

            // Address rows point at their message through parentId, so they are matched by the
            // same id list.
            using (IDbCommand queryRemoveAddresses = this.databaseConnection.CreateCommand())
            {
                queryRemoveAddresses.CommandText = "DELETE FROM mail_index.MailAddresses WHERE parentId IN (" + oidList + ");";

                queryRemoveAddresses.ExecuteScalar();
            }

            using (IDbCommand queryRemoveMailContents = this.databaseConnection.CreateCommand())
            {
                queryRemoveMailContents.CommandText = "DELETE FROM mail_data.LocalMailContents WHERE id IN (" + oidList + ");";

                queryRemoveMailContents.ExecuteScalar();
            }

            using (IDbCommand queryRemoveSubject = this.databaseConnection.CreateCommand())
            {
                queryRemoveSubject.CommandText = "DELETE FROM mail_fti.SubjectIndex WHERE docid IN (" + oidList + ");";
                queryRemoveSubject.ExecuteScalar();
            }

            // Full-text rows are keyed by their own docid, not by message id. The docids are first
            // read through the content column c0id, then each row is deleted through the full-text
            // table, so its index entries go with it.
            List<long> docIds = new List<long>();
            using (IDbCommand queryGetDocIds = this.databaseConnection.CreateCommand())
            {
                queryGetDocIds.CommandText = "SELECT docid FROM mail_fti.LocalMailsIndex3_content WHERE c0id IN (" + oidList + ")";

                using (IDataReader reader = queryGetDocIds.ExecuteReader())
                    while (reader.Read())
                        docIds.Add(reader.GetInt64(0));
            }

            using (IDbCommand queryRemoveFTIData = this.databaseConnection.CreateCommand())
            {
                queryRemoveFTIData.CommandText = "DELETE FROM mail_fti.LocalMailsIndex3 WHERE docid=@docid";
                IDbDataParameter paramRemoveFTIData = queryRemoveFTIData.CreateParameter();
                paramRemoveFTIData.ParameterName = "@docid";
                queryRemoveFTIData.Parameters.Add(paramRemoveFTIData);

                foreach (long docId in docIds)
                {
                    paramRemoveFTIData.Value = docId;
                    queryRemoveFTIData.ExecuteNonQuery();
                }
            }

            // Relations go last, after the data rows of the messages are gone.
            this.categoryRepository.RemoveItemRelations(items);
        }

        /// <summary>
        /// After the base work, the store references of each item and its root part are cleared,
        /// which makes SetPartHeader and SetPartContent return without writing for these items.
        /// </summary>
        protected override void Invalidate<ST>(IEnumerable<ST> items)
        {
            base.Invalidate(items);

            foreach (ST item in items)
            {
                IMailRepositoryItem mail = (IMailRepositoryItem)item;
                DbRootMimePart root = mail.Structure as DbRootMimePart;

                // Only DbRootMimePart has a store to clear; other structure types are left as they
                // are.
                if (root != null)
                    root.store = null;

                ((DbMailRepositoryItem)mail).store = null;
            }
        }

        /// <summary>
        /// Translates query conditions this repository knows into SQL fragments on the id column
        /// and returns true; anything else goes to the base. The body, subject and folderFlags
        /// fields and MailAddressQuery conditions are handled here.
        /// </summary>
        protected override bool FindCallback(QueryCondition query, object context, out string processedQuery)
        {
            FieldQuery field = query as FieldQuery;
            if (field != null)
            {
                if (string.Compare(field.Name, "body", StringComparison.InvariantCulture) == 0)
                {
                    // Double quotes are removed so the whole value fits into one quoted FTS
                    // phrase, and EscapeString makes it safe inside the single-quoted SQL literal.
                    // For example, say "hi" becomes MATCH '"say hi"'.
                    string s = ((string)field.Value).Replace("\"", "");

                    // A body match on any part's text selects that part's message id.
                    processedQuery = string.Format("\"id\" IN (SELECT \"id\" FROM mail_fti.LocalMailsIndex3 WHERE content MATCH '\"{0}\"')", Database.Instance.EscapeString(s));
                    return true;
                }
                else if (string.Compare(field.Name, "subject", StringComparison.InvariantCulture) == 0 && field.Match == FieldQuery.QueryMatchType.Contains)
                {
                    // Only Contains matches on the subject use the subject index; other subject
                    // matches fall through to the base translation.
                    string s = ((string)field.Value).Replace("\"", "");

                    processedQuery = string.Format("\"id\" IN (SELECT \"docid\" FROM mail_fti.SubjectIndex WHERE subject MATCH '\"{0}\"')", Database.Instance.EscapeString(s));
                    return true;
                }
                else if (string.Compare(field.Name, "folderFlags", StringComparison.InvariantCulture) == 0)
                {
                    // The flags condition is built for the folders table attached in the
                    // constructor, and mails match when their folder satisfies it.
                    string folderQuery = MailClient.Storage.Query.Db.QueryProcessor.ConvertQuery(new FieldQuery("flags", field.Value as string, field.Match), null, null);
                    processedQuery = string.Format("\"folder\" IN (SELECT \"id\" FROM folders.Folders WHERE {0})", folderQuery);
                    return true;
                }
            }

            // Address conditions select the messages that have an address row of the given type
            // whose display name and/or address match.
            MailAddressQuery address = query as MailAddressQuery;
            if (address != null)
            {
                StringBuilder queryBuilder = new StringBuilder();

                queryBuilder.Append("\"id\" IN (SELECT \"parentId\" FROM mail_index.MailAddresses WHERE ");

                queryBuilder.AppendFormat("\"type\"={0} AND ", (int)address.Type);

                // A prefix search uses LIKE 'value%'. For example, Address "ann" matches "ann@x"
                // and "anna@y"; an exact search uses = instead.
                if (address.IsPrefixSearch)
                {
                    if (address.DisplayName != null)
                        queryBuilder.AppendFormat("\"displayName\" LIKE '{0}%'", Database.Instance.EscapeString(address.DisplayName));

                    if (address.DisplayName != null && address.Address != null)
                        queryBuilder.AppendFormat(" AND ");

                    if (address.Address != null)
                        queryBuilder.AppendFormat("\"address\" LIKE '{0}%'", Database.Instance.EscapeString(address.Address));
                }
                else
                {
                    if (address.DisplayName != null)
                        queryBuilder.AppendFormat("\"displayName\"='{0}'", Database.Instance.EscapeString(address.DisplayName));

                    if (address.DisplayName != null && address.Address != null)
                        queryBuilder.AppendFormat(" AND ");

                    if (address.Address != null)
                        queryBuilder.AppendFormat("\"address\"='{0}'", Database.Instance.EscapeString(address.Address));
                }

                // Closes the IN subquery opened above.
                queryBuilder.Append(')');

                processedQuery = queryBuilder.ToString();
                return true;
            }

            return base.FindCallback(query, context, out processedQuery);
        }

        #endregion DbRepository Members

        #region Categories

        /// <summary>
        /// Mail items are kept out of relation changes of other categorizable types, and a
        /// before-change event is raised for them with the property names "category" and
        /// "CategoryRelation.Add".
        /// </summary>
        private void categoryRepository_AddingRelations(object sender, ItemEventArgs<ICategorizableRepositoryItem> e)
        {
            List<IMailRepositoryItem> items = FilterItems(e.Items);
            OnModifyingItems(this, new ItemPropertyChangedEventArgs<IMailRepositoryItem>(items, new string[] { "category", "CategoryRelation.Add" }));
        }
        
        /// <summary>
        /// After-change counterpart of the handler above, with the same property names.
        /// </summary>
        private void categoryRepository_AddedRelations(object sender, ItemEventArgs<ICategorizableRepositoryItem> e)
        {
            List<IMailRepositoryItem> items = FilterItems(e.Items);
            OnModifiedItems(this, new ItemPropertyChangedEventArgs<IMailRepositoryItem>(items, new string[] { "category", "CategoryRelation.Add" }));
        }

        /// <summary>
        /// Relations carry only parent oids, so the mail items are found by id. The relation's
        /// property names are prefixed with "CategoryRelation", and "category" is added.
        /// </summary>
        private void categoryRepository_ModifyingRelations(object sender, ItemPropertyChangedEventArgs<CategoryRelation> e)
        {
            IList<IMailRepositoryItem> items = GetItemsFromRelations(e.Items);
            ICollection<string> propertyNames = ItemPropertyChangedEventArgs<CategoryRelation>.PrependClassName("CategoryRelation", e.PropertyNames);
            propertyNames.Add("category");
            OnModifyingItems(this, new ItemPropertyChangedEventArgs<IMailRepositoryItem>(items, propertyNames));
        }

        /// <summary>
        /// Same mapping as the modifying handler, raised after the change.
        /// </summary>
        private void categoryRepository_ModifiedRelations(object sender, ItemPropertyChangedEventArgs<CategoryRelation> e)
        {
            IList<IMailRepositoryItem> items = GetItemsFromRelations(e.Items);

            // When a category priority changes, each item re-sorts its categories before listeners
            // are told about the change.
            if (e.PropertyNames.Contains("Category.priority"))
                foreach (ICategorizableRepositoryItem mitem in items)
                    mitem.SortCategories();

            ICollection<string> propertyNames = ItemPropertyChangedEventArgs<CategoryRelation>.PrependClassName("CategoryRelation", e.PropertyNames);
            propertyNames.Add("category");
            OnModifiedItems(this, new ItemPropertyChangedEventArgs<IMailRepositoryItem>(items, propertyNames));
        }

        /// <summary>
        /// Before-change event for removed relations, using the names "category" and
        /// "CategoryRelation.Remove".
        /// </summary>
        private void categoryRepository_RemovingRelations(object sender, ItemEventArgs<CategoryRelation> e)
        {
            IList<IMailRepositoryItem> items = GetItemsFromRelations(e.Items);
            OnModifyingItems(this, new ItemPropertyChangedEventArgs<IMailRepositoryItem>(items, new string[] { "category", "CategoryRelation.Remove" }));
        }

        /// <summary>
        /// After-change counterpart of the removing handler.
        /// </summary>
        private void categoryRepository_RemovedRelations(object sender, ItemEventArgs<CategoryRelation> e)
        {
            IList<IMailRepositoryItem> items = GetItemsFromRelations(e.Items);
            OnModifiedItems(this, new ItemPropertyChangedEventArgs<IMailRepositoryItem>(items, new string[] { "category", "CategoryRelation.Remove" }));
        }

        /// <summary>
        /// Finds all mails that are related with the specified category
        /// </summary>
        /// <param name="category">Category item to find</param>
        /// <returns>Related mails</returns>
        public IEnumerable<IMailRepositoryItem> FindMailsByCategories(ICategoryRepositoryItem category)
        {
            // Asks the category repository for the parent oids of email relations to this
            // category, then loads those mails with one id-list query.
            IList<ulong> oids = this.categoryRepository.GetParentOidsForCategories(new ICategoryRepositoryItem[] { category }, this.CategoryParentType);
            return Find(new QueryDefinition(new IntegerListQuery("id", oids)));
        }

        /// <summary>
        /// Keeps only relations whose parent is an email and collects their oids without
        /// duplicates, in sorted order. For example, parents 7, 3, 7 give [3, 7]. All items are
        /// then loaded with a single Find.
        /// </summary>
        protected IList<IMailRepositoryItem> GetItemsFromRelations(IList<CategoryRelation> relations)
        {
            List<ulong> oids = new List<ulong>();
            foreach (DbCategoryRelation item in relations)
                if (item.ParentType == this.CategoryParentType)
                {
                    // A negative BinarySearch result is the complement of the insertion point, so
                    // ~index keeps the list sorted and a repeated oid is skipped.
                    int index = oids.BinarySearch(item.ParentOid);
                    if (index < 0)
                        oids.Insert(~index, item.ParentOid);
                }
            List<IMailRepositoryItem> items = new List<IMailRepositoryItem>(oids.Count);
            items.AddRange(this.Find(new QueryDefinition(new IntegerListQuery("id", oids))));
            return items;
        }

        /// <summary>
        /// Keeps the items whose CategoryParentType matches this repository and casts them to mail
        /// items.
        /// </summary>
        protected List<IMailRepositoryItem> FilterItems(IList<ICategorizableRepositoryItem> items)
        {
            List<IMailRepositoryItem> result = new List<IMailRepositoryItem>();
            foreach (ICategorizableRepositoryItem item in items)
                if (item.CategoryParentType == this.CategoryParentType)
                    result.Add((IMailRepositoryItem)item);
            return result;
        }

        /// <summary>
        /// Gets the type of categorizable item.
        /// </summary>
        /// <value>The type of categorizable item.</value>
        public CategoryParentTypes CategoryParentType
        {
            // Relations of this repository's items are stored and looked up under the Email parent
            // type.
            get { return CategoryParentTypes.Email; }
        }

        #endregion Categories

        #region IMailRepository Members
        /// <summary>
        /// Each override below only passes its arguments to the base method of the same name.
        /// </summary>
        public override IEnumerable<IMailRepositoryItem> Add<ST>
            (object senderContext
            , IEnumerable<ST> items)
        {
            return base.Add<ST>(senderContext, items);
        }

        public override void Remove<ST>
            (object senderContext
            , IEnumerable<ST> items)
        {
            base.Remove<ST>(senderContext, items);
        }

        public override void Modify<ST>
            (object senderContext
            , IEnumerable<ST> items
            , IEnumerable<string> propertyNames)
        {
            base.Modify<ST>(senderContext, items, propertyNames);
        }

        public override void ModifyItem<ST>
            (object senderContext
            , ST item
            , string propertyName)
        {
            base.ModifyItem<ST>(senderContext, item, propertyName);
        }

        public override void ModifyItem<ST>
            (object senderContext
            , ST item
            , IEnumerable<string> propertyNames)
        {
            base.ModifyItem<ST>(senderContext, item, propertyNames);
        }

        public override void Modify<ST>
            (object senderContext
            , IEnumerable<ST> items
            , string propertyName)
        {
            base.Modify<ST>(senderContext, items, propertyName);
        }

        public override IEnumerable<IMailRepositoryItem> Add<ST>
            (IEnumerable<ST> items)
        {
            return base.Add<ST>(items);
        }

        public override void Remove<ST>
            (IEnumerable<ST> items)
        {
            base.Remove<ST>(items);
        }

        public override void Modify<ST>
            (IEnumerable<ST> items
            , IEnumerable<string> propertyNames)
        {
            base.Modify<ST>(items, propertyNames);
        }

        public override void ModifyItem<ST>
            (ST item
            , string propertyName)
        {
            base.ModifyItem<ST>(item, propertyName);
        }

        public override void ModifyItem<ST>
            (ST item
            , IEnumerable<string> propertyNames)
        {
            base.ModifyItem<ST>(item, propertyNames);
        }

        public override void Modify<ST>
            (IEnumerable<ST> items
            , string propertyName)
        {
            base.Modify<ST>(items, propertyName);
        }
        #endregion IMailRepository Members

        #region Nested type: PartNameComparer

        /// <summary>
        /// Orders dotted MIME part names so that parents come before their children and siblings
        /// sort numerically. LoadMimePart depends on this order to attach every part to its parent.
        /// </summary>
        private class PartNameComparer : IComparer<string>
        {
            #region IComparer<string> Members

            /// <summary>
            /// Segments are compared from the left. At the first difference "TEXT" sorts first;
            /// otherwise the segments are compared as integers, so "2" comes before "10", which an
            /// ordinal string comparison would reverse.
            /// </summary>
            public int Compare(string x, string y)
            {
                string[] xsp = x.Split('.');
                string[] ysp = y.Split('.');

                int i;
                // A segment that is neither "TEXT" nor a number makes int.Parse throw.
                for (i = 0; i < Math.Min(xsp.Length, ysp.Length); i++)
                {
                    if (xsp[i] != ysp[i])
                    {
                        if (xsp[i] == "TEXT")
                            return -1;
                        if (ysp[i] == "TEXT")
                            return 1;
                        return int.Parse(xsp[i]) - int.Parse(ysp[i]);
                    }
                }

                // If one name is a prefix of the other, the shorter sorts first. For example, "1"
                // comes before "1.1", so a parent precedes its children.
                if (i < xsp.Length)
                    return 1;
                if (i < ysp.Length)
                    return -1;
                return 0;
            }

            #endregion IComparer<string> Members
        }

        #endregion Nested type: PartNameComparer
    }
}
