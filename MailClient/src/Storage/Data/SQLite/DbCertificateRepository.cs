/*
 * Keeps certificates and the e-mail addresses paired with them in two tables, using commands that
 * are prepared once in the constructor and reused on each call. Store inserts a certificate row,
 * reads back its row id, and then inserts each of the item's pairs under that id. The pair methods
 * do their work while holding a lock on the write connection. AddEmailPairs and ModifyEmailPairs
 * run inside a transaction and raise the base's modifying and modified events around it. Address
 * lookups run on the read connection and lock on their own command instead of the connection. When
 * certificates are removed, the base's RemoveOids is extended so their pairs are deleted with
 * them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using MailClient.Db;
using MailClient.Security;

namespace MailClient.Storage.Data.SQLite
{
    /// <summary>
    /// Stores certificates in certificates.Certificates (the certificate itself as the item's
    /// stored data) and the e-mail addresses paired with them in certificates.CertificateEmails.
    /// The pairs are loaded on demand, not with the certificate.
    /// </summary>
    class DbCertificateRepository : DbRepository<ICertificateRepositoryItem>, ICertificateRepository
    {
        /// <summary>
        /// Each prepared command ends in SELECT last_insert_rowid(), so ExecuteScalar returns the
        /// id of the row it just inserted. Because one command object is reused and its parameters
        /// are cleared on each call, two calls must never run it at the same time.
        /// </summary>
        private readonly IDbCommand addCommand;
        private readonly IDbCommand addEmailPairCommand;
        private readonly IDbCommand loadEmailPairsCommand;
        private readonly IDbCommand findByEmailCommand;

        public DbCertificateRepository(Compactor compactor) : base(compactor, "certificates.Certificates", "certificates")
        {
            addCommand = databaseConnection.CreateCommand();
            addCommand.CommandText =
                @"INSERT INTO certificates.Certificates (""flags"", ""serialNumber"", ""subject"", ""issuer"", ""thumbprint"", ""friendlyName"", ""notBefore"", ""notAfter"", ""certificate"")
    VALUES (@flags, @serialNumber, @subject, @issuer, @thumbprint, @friendlyName, @notBefore, @notAfter, @certificate);SELECT last_insert_rowid()";
            addCommand.Prepare();

            addEmailPairCommand = databaseConnection.CreateCommand();
            addEmailPairCommand.CommandText =
                @"INSERT INTO certificates.CertificateEmails (""parentId"", ""email"", ""updated"", ""priority"") VALUES (@parentId, @email, @updated, @priority);SELECT last_insert_rowid()";
            addEmailPairCommand.Prepare();

            loadEmailPairsCommand = databaseConnection.CreateCommand();
            loadEmailPairsCommand.CommandText = @"SELECT * FROM certificates.CertificateEmails WHERE ""parentId""=@parentId ORDER BY ""id""";
            loadEmailPairsCommand.Prepare();

            // Addresses are compared without regard to case.
            findByEmailCommand = databaseReadConnection.CreateCommand();
            findByEmailCommand.CommandText = @"SELECT DISTINCT ""parentId"" FROM certificates.CertificateEmails WHERE lower(""email"")=lower(@email)";
            findByEmailCommand.Prepare();
        }

        protected override void Dispose(bool disposing)
        {
            addCommand.Dispose();
            addEmailPairCommand.Dispose();
            loadEmailPairsCommand.Dispose();
            findByEmailCommand.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// SQLite integer columns come back as boxed long values. Unboxing one straight to ulong or
        /// int would throw InvalidCastException, which is why the casts go through long first. A
        /// NULL text column gives null through "as string", but a NULL notBefore or notAfter would
        /// make the DateTime cast throw.
        /// </summary>
        protected override ICertificateRepositoryItem Load(IDataReader reader)
        {
            // The certificate is opened from its stored data on first use.
            return new DbCertificateRepositoryItem(
                (ulong)(long)reader["id"],
                this,
                (CertificateObjectFlags)(long)reader["flags"],
                reader["certificate"] as byte[],
                null,
                reader["serialNumber"] as string,
                reader["subject"] as string,
                reader["issuer"] as string,
                reader["thumbprint"] as string,
                reader["friendlyName"] as string,
                (DateTime)reader["notBefore"],
                (DateTime)reader["notAfter"]);
        }

        /// <summary>
        /// Inserts the certificate and takes its new row id from ExecuteScalar. It then builds the
        /// stored item and inserts every pair with that id as parentId; for example, if the new row
        /// id is 7, each pair row gets parentId 7. The pair objects returned by StoreEmailPair are
        /// not kept here.
        /// </summary>
        protected override ICertificateRepositoryItem Store(ICertificateRepositoryItem item)
        {
            addCommand.Parameters.Clear();
            Database.AddParameter(addCommand, "@flags", item.Flags);
            Database.AddParameter(addCommand, "@serialNumber", item.SerialNumber);
            Database.AddParameter(addCommand, "@subject", item.Subject);
            Database.AddParameter(addCommand, "@issuer", item.Issuer);
            Database.AddParameter(addCommand, "@thumbprint", item.Thumbprint);
            Database.AddParameter(addCommand, "@friendlyName", item.FriendlyName);
            Database.AddParameter(addCommand, "@notBefore", item.NotBefore);
            Database.AddParameter(addCommand, "@notAfter", item.NotAfter);
            Database.AddParameter(addCommand, "@certificate", item.StoredData);

            ulong oid = (ulong)(long)addCommand.ExecuteScalar();

            // The pairs are stored against the new item, which loads them back on first access.
            DbCertificateRepositoryItem result = new DbCertificateRepositoryItem(oid, this, item);
            foreach (CertificateEmailPair pair in item.EmailPairs)
                StoreEmailPair(result, pair);

            return result;
        }

        protected override void Update(IEnumerable<ICertificateRepositoryItem> items, IEnumerable<string> propertyNames)
        {
            foreach (ICertificateRepositoryItem item in items)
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
                            case "flags":
                                Database.AddParameter(updateCommand, parameterName, item.Flags);
                                break;
                            default:
                                throw new NotImplementedException("TODO_STORAGE");
                        }
                    }
                    fields.Remove(fields.Length - 1, 1);

                    updateCommand.CommandText = string.Format("UPDATE " + indexTable + " SET {0} WHERE id=@id", fields.ToString());
                    Database.AddParameter(updateCommand, "@id", item.Oid);
                    updateCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The caller holds the connection lock and the transaction.
        /// </summary>
        private CertificateEmailPair StoreEmailPair(DbCertificateRepositoryItem parentItem, CertificateEmailPair pair)
        {
            // The command is reused, so the parameters left over from the previous pair must be
            // cleared before the new ones are added.
            addEmailPairCommand.Parameters.Clear();
            Database.AddParameter(addEmailPairCommand, "@parentId", parentItem.Oid);
            Database.AddParameter(addEmailPairCommand, "@email", pair.Email);
            Database.AddParameter(addEmailPairCommand, "@updated", pair.Updated);
            Database.AddParameter(addEmailPairCommand, "@priority", pair.Priority);

            ulong oid = (ulong)(long)addEmailPairCommand.ExecuteScalar();
            // Returns a new pair that carries the row id just read. The pair passed in is left
            // unchanged.
            return new CertificateEmailPair(oid, pair);
        }

        /// <summary>
        /// Returns the stored pairs with their new ids. If parentItem is not a
        /// DbCertificateRepositoryItem, the "as" cast gives null, the first StoreEmailPair throws
        /// when it reads Oid, and the transaction is rolled back.
        /// </summary>
        public IEnumerable<CertificateEmailPair> AddEmailPairs(ICertificateRepositoryItem parentItem, IEnumerable<CertificateEmailPair> items, List<CertificateEmailPair> targetList)
        {
            // Listeners get Modifying before the transaction and Modified after the commit; the
            // stored pairs are appended to targetList only after the commit.
            lock (databaseConnection)
            {
                OnModifyingItems(this, new ItemPropertyChangedEventArgs<ICertificateRepositoryItem>(parentItem));
                using (IDbTransaction transaction = databaseConnection.BeginTransaction())
                {
                    List<CertificateEmailPair> added = new List<CertificateEmailPair>();
                    try
                    {
                        foreach (CertificateEmailPair pair in items)
                            added.Add(StoreEmailPair(parentItem as DbCertificateRepositoryItem, pair));
                        transaction.Commit();
                    }
                    catch
                    {
                        // After a rollback, none of the batch stays stored, targetList is not
                        // touched and ModifiedItems is not raised, even though ModifyingItems has
                        // already gone out.
                        transaction.Rollback();
                        throw;
                    }
                    if (targetList != null)
                        targetList.AddRange(added);
                    OnModifiedItems(this, new ItemPropertyChangedEventArgs<ICertificateRepositoryItem>(parentItem));
                    return added;
                }
            }
        }

        /// <summary>
        /// Pairs come back in the order of their ids. priority is stored as an integer and read as
        /// a long, so it is narrowed to int before it becomes the enum.
        /// </summary>
        public List<CertificateEmailPair> LoadEmailPairs(ICertificateRepositoryItem parentItem)
        {
            List<CertificateEmailPair> result = new List<CertificateEmailPair>();
            lock (databaseConnection)
            {
                loadEmailPairsCommand.Parameters.Clear();
                Database.AddParameter(loadEmailPairsCommand, "@parentId", parentItem.Oid);
                using (IDataReader reader = loadEmailPairsCommand.ExecuteReader())
                    while (reader.Read())
                        result.Add(new CertificateEmailPair(
                            (ulong)(long)reader["id"],
                            (string)reader["email"],
                            (DateTime)reader["updated"],
                            (CertificateEmailPairPriorities)(int)(long)reader["priority"]));
            }
            return result;
        }

        public void ModifyEmailPairs(ICertificateRepositoryItem parentItem, IEnumerable<CertificateEmailPair> items, IEnumerable<string> propertyNames)
        {
            lock (databaseConnection)
            {
                ItemPropertyChangedEventArgs<ICertificateRepositoryItem> args = new ItemPropertyChangedEventArgs<ICertificateRepositoryItem>(parentItem, propertyNames);
                OnModifyingItems(this, args);
                using (IDbTransaction transaction = databaseConnection.BeginTransaction())
                {
                    try
                    {
                        foreach (CertificateEmailPair pair in items)
                        {
                            using (IDbCommand command = databaseConnection.CreateCommand())
                            {
                                StringBuilder fields = new StringBuilder();
                                foreach (string propertyName in propertyNames)
                                {
                                    string parameterName = "@" + propertyName;
                                    fields.AppendFormat("{0}={1},", propertyName, parameterName);
                                    switch (propertyName)
                                    {
                                        case "updated":
                                            Database.AddParameter(command, parameterName, pair.Updated);
                                            break;
                                        case "priority":
                                            Database.AddParameter(command, parameterName, pair.Priority);
                                            break;
                                        default:
                                            throw new NotImplementedException("TODO_STORAGE");
                                    }
                                }
                                fields.Remove(fields.Length - 1, 1);

                                command.CommandText = string.Format("UPDATE certificates.CertificateEmails SET {0} WHERE id=@id", fields.ToString());
                                Database.AddParameter(command, "@id", pair.Oid);
                                command.ExecuteNonQuery();
                            }
                        }
                        transaction.Commit();
                    }
                    catch
                    {
                        transaction.Rollback();
                        throw;
                    }
                    OnModifiedItems(this, args);
                }
            }
        }

        /// <summary>
        /// Deletes the stored pairs by their oids.
        /// </summary>
        public void RemoveEmailPairs(IEnumerable<CertificateEmailPair> items)
        {
            // Builds a list of ids such as "3,5,9". The ids are ulong numbers, so the text can
            // hold only digits and commas. If there are no items, the method returns before taking
            // the lock and runs no statement.
            StringBuilder oids = new StringBuilder();
            foreach (CertificateEmailPair pair in items)
                oids.Append(oids.Length == 0 ? "" : ",").Append(pair.Oid.ToString());
            if (oids.Length == 0)
                return;

            lock (databaseConnection)
            {
                using (IDbCommand command = databaseConnection.CreateCommand())
                {
                    command.CommandText = "DELETE FROM certificates.CertificateEmails WHERE id IN (" + oids + ")";
                    command.ExecuteNonQuery();
                }
            }
        }

        public IEnumerable<ICertificateRepositoryItem> FindCertificatesByEmail(string email)
        {
            List<ulong> oids = new List<ulong>();
            // The prepared command on the read connection is shared, so the lock keeps two
            // searches from setting its parameter at the same time. The ids are gathered first and
            // the lock is released before FindByOid is called.
            lock (findByEmailCommand)
            {
                findByEmailCommand.Parameters.Clear();
                Database.AddParameter(findByEmailCommand, "@email", email);
                using (IDataReader reader = findByEmailCommand.ExecuteReader())
                    while (reader.Read())
                        oids.Add((ulong)reader.GetInt64(0));
            }

            List<ICertificateRepositoryItem> result = new List<ICertificateRepositoryItem>();
            foreach (ulong oid in oids)
            {
                // An id whose certificate FindByOid does not return is skipped, so the result can
                // be shorter than the list of ids found.
                ICertificateRepositoryItem item = FindByOid(oid);
                if (item != null)
                    result.Add(item);
            }
            return result;
        }

        /// <summary>
        /// The pairs of removed certificates are removed with them.
        /// </summary>
        protected override void RemoveOids<ST>(string oidList, IEnumerable<ST> items)
        {
            // The base handles the certificate rows first. The same comma-separated oidList then
            // picks out the pairs by parentId, so no pair is left pointing at a removed
            // certificate.
            base.RemoveOids(oidList, items);

            using (IDbCommand command = databaseConnection.CreateCommand())
            {
                command.CommandText = "DELETE FROM certificates.CertificateEmails WHERE parentId IN (" + oidList + ")";
                command.ExecuteNonQuery();
            }
        }

        protected override void Invalidate<ST>(IEnumerable<ST> items)
        {
            // Items that are not a DbCertificateRepositoryItem are handled only by the base. For
            // the rest, the store field is also set back to null.
            base.Invalidate(items);

            foreach (ST item in items)
            {
                DbCertificateRepositoryItem dbItem = item as DbCertificateRepositoryItem;
                if (dbItem != null)
                    dbItem.store = null;
            }
        }
    }
}
