/*
 * Maps security profiles to rows of the securityprofiles.SecurityProfiles table. Load turns a
 * reader row into a profile. Store inserts a profile through one insert command prepared in the
 * constructor and returns a new item carrying the row id. Update writes only the named columns of
 * each profile. SQLite hands integers back as long, so every numeric column is cast through long
 * on the way in.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using MailClient.Db;

namespace MailClient.Storage.Data.SQLite
{
    /// <summary>
    /// Stores the security profiles in the securityprofiles.SecurityProfiles table.
    /// </summary>
    class DbSecurityProfileRepository : DbRepository<ISecurityProfileRepositoryItem>, ISecurityProfileRepository
    {
        /// <summary>
        /// Prepared once and reused by every Store call; its parameters are cleared and set again
        /// on each call.
        /// </summary>
        private readonly IDbCommand addCommand;

        public DbSecurityProfileRepository(Compactor compactor) : base(compactor, "securityprofiles.SecurityProfiles", "securityprofiles")
        {
            this.addCommand = databaseConnection.CreateCommand();
            // The trailing SELECT last_insert_rowid() makes ExecuteScalar return the id of the row
            // just inserted by the same command.
            this.addCommand.CommandText =
                @"INSERT INTO securityprofiles.SecurityProfiles (""flags"", ""name"", ""encryptionAlgorithm"", ""encryptionAlgorithmKeyLength"", ""encryptionCertificate"", ""signatureAlgorithm"", ""signatureCertificate"")
    VALUES (@flags, @name, @encryptionAlgorithm, @encryptionAlgorithmKeyLength, @encryptionCertificate, @signatureAlgorithm, @signatureCertificate);SELECT last_insert_rowid()";
            this.addCommand.Prepare();
        }

        protected override void Dispose(bool disposing)
        {
            // This repository creates the command, so it disposes it before base disposal runs.
            this.addCommand.Dispose();
            base.Dispose(disposing);
        }

        protected override ISecurityProfileRepositoryItem Load(IDataReader reader)
        {
            // Each integer column comes back boxed as long, so the double casts unbox it first and
            // then narrow it. For example, flags stored as 5 become the long 5, then the int 5,
            // then the enum value 5. The certificate columns hold oids, with 0 for none.
            return new SecurityProfileRepositoryItem(
                (ulong)(long)reader["id"],
                (SecurityProfileObjectFlags)(int)(long)reader["flags"],
                (string)reader["name"],
                (string)reader["encryptionAlgorithm"],
                (int)(long)reader["encryptionAlgorithmKeyLength"],
                (ulong)(long)reader["encryptionCertificate"],
                (string)reader["signatureAlgorithm"],
                (ulong)(long)reader["signatureCertificate"]);
        }

        protected override ISecurityProfileRepositoryItem Store(ISecurityProfileRepositoryItem item)
        {
            // The command is shared, so the parameters from the previous call must go before
            // parameters with the same names are added again.
            addCommand.Parameters.Clear();
            Database.AddParameter(addCommand, "@flags", item.Flags);
            Database.AddParameter(addCommand, "@name", item.Name);
            Database.AddParameter(addCommand, "@encryptionAlgorithm", item.EncryptionAlgorithm);
            Database.AddParameter(addCommand, "@encryptionAlgorithmKeyLength", item.EncryptionAlgorithmKeyLength);
            Database.AddParameter(addCommand, "@encryptionCertificate", item.EncryptionCertificate);
            Database.AddParameter(addCommand, "@signatureAlgorithm", item.SignatureAlgorithm);
            Database.AddParameter(addCommand, "@signatureCertificate", item.SignatureCertificate);

            // The returned item is a new object holding the row id; the argument keeps its old
            // oid, so callers must use the return value.
            ulong oid = (ulong)(long)addCommand.ExecuteScalar();

            return new SecurityProfileRepositoryItem(oid, item.Flags, item.Name, item.EncryptionAlgorithm, item.EncryptionAlgorithmKeyLength,
                item.EncryptionCertificate, item.SignatureAlgorithm, item.SignatureCertificate);
        }

        protected override void Update(IEnumerable<ISecurityProfileRepositoryItem> items, IEnumerable<string> propertyNames)
        {
            foreach (ISecurityProfileRepositoryItem item in items)
            {
                // Each item gets its own command because the SET list and its parameters are
                // rebuilt from the names. Each property name serves as both column name and
                // parameter name.
                using (IDbCommand updateCommand = this.databaseConnection.CreateCommand())
                {
                    // Each name adds "name=@name,"; only the columns below may be updated.
                    StringBuilder fields = new StringBuilder();
                    foreach (string propertyName in propertyNames)
                    {
                        string parameterName = "@" + propertyName;
                        // For the names name and flags, this builds "name=@name,flags=@flags,". A
                        // name outside the cases below throws before any SQL runs.
                        fields.AppendFormat("{0}={1},", propertyName, parameterName);
                        switch (propertyName)
                        {
                            case "flags":
                                Database.AddParameter(updateCommand, parameterName, item.Flags);
                                break;
                            case "name":
                                Database.AddParameter(updateCommand, parameterName, item.Name);
                                break;
                            case "encryptionAlgorithm":
                                Database.AddParameter(updateCommand, parameterName, item.EncryptionAlgorithm);
                                break;
                            case "encryptionAlgorithmKeyLength":
                                Database.AddParameter(updateCommand, parameterName, item.EncryptionAlgorithmKeyLength);
                                break;
                            case "encryptionCertificate":
                                Database.AddParameter(updateCommand, parameterName, item.EncryptionCertificate);
                                break;
                            case "signatureAlgorithm":
                                Database.AddParameter(updateCommand, parameterName, item.SignatureAlgorithm);
                                break;
                            case "signatureCertificate":
                                Database.AddParameter(updateCommand, parameterName, item.SignatureCertificate);
                                break;
                            default:
                                throw new NotImplementedException("TODO_STORAGE");
                        }
                    }
                    // Drops the trailing comma. With no names the builder is empty, and Remove
                    // then throws ArgumentOutOfRangeException.
                    fields.Remove(fields.Length - 1, 1);

                    updateCommand.CommandText = string.Format("UPDATE " + indexTable + " SET {0} WHERE id=@id", fields.ToString());
                    // Oid selects the row; the WHERE clause uses only this parameter, added after
                    // the field parameters.
                    Database.AddParameter(updateCommand, "@id", item.Oid);
                    updateCommand.ExecuteNonQuery();
                }
            }
        }
    }
}
