/*
 * Stores attachments in the SQLite table attachments.Attachments on top of DbRepository. The
 * constructor prepares a reusable insert command and a content-load command on the shared
 * connection, and Dispose releases both. Load turns a row into a DbAttachmentRepositoryItem with
 * null content; LoadAttachmentContent fills the content separately from the content column. Store
 * inserts a row and takes the new id from the same command. Update builds one UPDATE per item from
 * the requested property names, and RemoveItemAttachments finds attachments by owner ids and type
 * and then removes them.
 */
using MailClient.Attachments;
using MailClient.Db;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;

using MailClient.Storage.Query;

namespace MailClient.Storage.Data.SQLite
{
    class DbAttachmentRepository : DbRepository<IAttachmentRepositoryItem>, IAttachmentRepository
    {
        /// <summary>
        /// Prepared once and reused by every Store call; its parameters are cleared before each
        /// use.
        /// </summary>
        private readonly IDbCommand addCommand;
        private readonly IDbCommand loadContentCommand;

        public DbAttachmentRepository(Compactor compactor) : base(compactor, "attachments.Attachments", "attachments")
        {
            this.addCommand = databaseConnection.CreateCommand();
            // The batched SELECT last_insert_rowid() returns the rowid of this insert on the same
            // connection, so a single ExecuteScalar both inserts the row and yields its id.
            this.addCommand.CommandText =
                "INSERT INTO attachments.Attachments (\t\"attachmentsItemId\",\"type\", \"attachmentType\", \"filename\",\"size\", \"description\", \"referenceUri\", \"content\")\tVALUES \t(@attachmentsItemId,@type, @attachmentType, @filename,@size, @description, @referenceUri, @content);SELECT last_insert_rowid()";
            this.addCommand.Prepare();

            this.loadContentCommand = databaseConnection.CreateCommand();
            this.loadContentCommand.CommandText = "SELECT content FROM attachments.Attachments WHERE id=@id";
            this.loadContentCommand.Prepare();
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes both prepared commands before handing on to the base, whatever the disposing
        /// flag is.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this.addCommand.Dispose();
            this.loadContentCommand.Dispose();
            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// SQLite returns integers as long, so each id and enum is cast through long first. A NULL
        /// attachmentType falls back to Local, and a NULL referenceUri becomes null through as.
        /// filename and description use direct casts, so those columns must not be NULL. Content is
        /// left null here.
        /// </summary>
        protected override IAttachmentRepositoryItem Load(IDataReader reader)
        {
            return new DbAttachmentRepositoryItem(
                (ulong)(long)reader["id"],
                this,
                (ulong)(long)reader["attachmentsItemId"],
                (AttachmentsItemType)(int)(long)reader["type"],
                (reader["attachmentType"] is DBNull) ? AttachmentType.Local : (AttachmentType)(int)(long)reader["attachmentType"],
                (string)reader["filename"],
                (long)reader["size"],
                (string)reader["description"],
                reader["referenceUri"] as string,
                null);
        }

        internal void LoadAttachmentContent(DbAttachmentRepositoryItem attachment)
        {
            // Locking the connection serializes the shared loadContentCommand and its parameters
            // between threads that call this method.
            lock (databaseConnection)
            {
                this.loadContentCommand.Parameters.Clear();
                Database.AddParameter(this.loadContentCommand, "@id", attachment.Oid);
                using (IDataReader reader = this.loadContentCommand.ExecuteReader())
                {
                    // Expects a row with this id to exist; a NULL content column gives null
                    // content through as.
                    reader.Read();
                    attachment.content = reader["content"] as byte[];
                }
            }
        }

        /// <summary>
        /// Binds every column from the given item, inserts it, and returns a new
        /// DbAttachmentRepositoryItem built from the generated id and the source item.
        /// </summary>
        protected override IAttachmentRepositoryItem Store(IAttachmentRepositoryItem attachment)
        {
            this.addCommand.Parameters.Clear();
            Database.AddParameter(this.addCommand, "@attachmentsItemId", attachment.AttachmentsItemOid);
            // The enums are widened to long, matching how Load casts them back from long.
            Database.AddParameter(this.addCommand, "@type", (long)attachment.Type);
            Database.AddParameter(this.addCommand, "@attachmentType", (long)attachment.AttachmentType);
            Database.AddParameter(this.addCommand, "@filename", attachment.Filename);
            Database.AddParameter(this.addCommand, "@size", attachment.Size);
            Database.AddParameter(this.addCommand, "@description", attachment.Description);
            Database.AddParameter(this.addCommand, "@referenceUri", attachment.ReferenceUri);
            Database.AddParameter(this.addCommand, "@content", attachment.Content);
            ulong oid = (ulong)(long)this.addCommand.ExecuteScalar();
            DbAttachmentRepositoryItem storeItem = new DbAttachmentRepositoryItem(oid, this, attachment);
            return storeItem;
        }

        /// <summary>
        /// Returns null for Stream.Null. A seekable stream is read into an array of its Length: for
        /// example, with a length of 10 and reads of 4 and then 6, the offset goes 0, 4, 10 and the
        /// loop stops. A non-seekable stream is copied through a MemoryStream.
        /// </summary>
        private static byte[] ReadStreamToEnd(Stream stream)
        {
            if (stream == Stream.Null)
                return null;
            else
            {
                if (stream.CanSeek)
                {
                    byte[] array = new byte[stream.Length];
                    for (int offset = 0; offset < array.Length; offset += stream.Read(array, offset, array.Length - offset))
                        ;
                    return array;
                }
                else
                {
                    MemoryStream ms = new MemoryStream();
                    Utils.Utils.CopyStream(stream, ms);
                    return ms.ToArray();
                }
            }
        }

        protected override void Update(IEnumerable<IAttachmentRepositoryItem> attachmentItems, IEnumerable<string> propertyNames)
        {
            foreach (DbAttachmentRepositoryItem attachment in attachmentItems)
            {
                using (IDbCommand updateCommand = this.databaseConnection.CreateCommand())
                {
                    StringBuilder fields = new StringBuilder();
                    foreach (string propertyName in propertyNames)
                    {
                        string parameterName = "@" + propertyName;
                        fields.AppendFormat("{0}={1},", propertyName, parameterName);
                        switch (propertyName)
                        {
                            case "filename":
                                Database.AddParameter(updateCommand, parameterName, attachment.Filename);
                                break;
                            case "size":
                                Database.AddParameter(updateCommand, parameterName, attachment.Size);
                                break;
                            case "description":
                                Database.AddParameter(updateCommand, parameterName, attachment.Description);
                                break;
                            default:
                                throw new NotImplementedException("TODO_STORAGE");
                        }
                    }
                    // Drops the trailing comma. With an empty propertyNames the length is 0, so
                    // this throws ArgumentOutOfRangeException.
                    fields.Remove(fields.Length - 1, 1);

                    // indexTable is the table name that the constructor passed to the base.
                    updateCommand.CommandText = string.Format("UPDATE " + indexTable + " SET {0} WHERE id=@id", fields.ToString());
                    Database.AddParameter(updateCommand, "@id", attachment.Oid);
                    updateCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Collects the owners' ids as strings and queries for attachments whose attachmentsItemId
        /// is in that list, together with a match on the numeric type. The results are copied into
        /// a List before Remove, so the query's enumeration finishes before any deletion begins.
        /// </summary>
        public void RemoveItemAttachments<T>(IEnumerable<T> items, AttachmentsItemType attachmentsItemType) where T : IRepositoryItem
        {
            var stringIds = new List<string>();
            foreach (T item in items)
            {
                stringIds.Add(item.Oid.ToString());
            }

            Remove(new List<IAttachmentRepositoryItem>(Find(new QueryDefinition(
                new BooleanQuery(true,
                    new ListQuery("attachmentsItemId", stringIds),
                    new FieldQuery("type", ((int)attachmentsItemType).ToString())
                    )
                ))));
        }

        #region Overloads

        /// <summary>
        /// Runs the base invalidation first and then sets each item's store field to null. Each
        /// item must be a DbAttachmentRepositoryItem, or the as cast yields null and the assignment
        /// throws.
        /// </summary>
        protected override void Invalidate<ST>(IEnumerable<ST> items)
        {
            base.Invalidate<ST>(items);

            foreach (ST obj in items)
            {
                IAttachmentRepositoryItem item = (IAttachmentRepositoryItem)obj;
                (item as DbAttachmentRepositoryItem).store = null;
            }
        }

        /// <summary>
        /// This override and the ones after it only forward to the base, which makes them the place
        /// for attachment-specific behavior.
        /// </summary>
        public override IEnumerable<IAttachmentRepositoryItem> Add<ST>(object senderContext, IEnumerable<ST> items)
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

        public override IEnumerable<IAttachmentRepositoryItem> Add<ST>(IEnumerable<ST> items)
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
        #endregion
    }
}
