/*
 * Certificate repository item backed by DbCertificateRepository, loading its e-mail pairs on
 * demand and building its certificate from stored raw bytes. Reads and changes of the e-mail pairs
 * are serialized by instanceLock; they go through the store when one is set and otherwise work on
 * the in-memory list. Raw data given to the constructor is kept and returned by StoredData, and
 * the X509Certificate2 is created from it only on first access.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Security.Cryptography.X509Certificates;

using MailClient.Utils;
using MailClient.Storage;
using MailClient.Storage.Application.Certificate;

namespace MailClient.Storage.Data.SQLite
{
    internal class DbCertificateRepositoryItem : CertificateRepositoryItem
    {
        /// <summary>
        /// When null, the item works only on its in-memory e-mail list.
        /// </summary>
        internal DbCertificateRepository store;

        private object instanceLock = new object();
        /// <summary>
        /// Raw bytes from storage; while set, StoredData returns them instead of serializing the
        /// certificate.
        /// </summary>
        protected byte[] certificateRawDataCache;

        ////////////////////////////////////////////////////////////////////////////////////////////////

        public DbCertificateRepositoryItem(ulong oid, DbCertificateRepository store, CertificateObjectFlags flags,
                X509Certificate2 certificate, List<CertificateEmailPair> emails, string serialNumber,
                string subject, string issuer, string thumbprint, string friendlyName, DateTime notBefore, DateTime notAfter)
            : base(oid, flags, certificate, emails, serialNumber, subject, issuer, thumbprint, friendlyName, notBefore, notAfter)
        {
            this.store = store;
        }

        /// <summary>
        /// The base gets a null certificate; Certificate builds it later from the raw data.
        /// </summary>
        public DbCertificateRepositoryItem(ulong oid, DbCertificateRepository store, CertificateObjectFlags flags,
                byte[] certificateRawData, List<CertificateEmailPair> emails, string serialNumber,
                string subject, string issuer, string thumbprint, string friendlyName, DateTime notBefore, DateTime notAfter)
            : base(oid, flags, null, emails, serialNumber, subject, issuer, thumbprint, friendlyName, notBefore, notAfter)
        {
            this.certificateRawDataCache = certificateRawData;
            this.store = store;
        }

        /// <summary>
        /// Passes null e-mails, so with a store the pairs are loaded on the first EmailPairs read;
        /// the source item's pairs are not copied.
        /// </summary>
        public DbCertificateRepositoryItem(ulong oid, DbCertificateRepository store, ICertificateRepositoryItem item)
            : this(oid, store, item.Flags, item.Certificate, null, item.SerialNumber,
                item.Subject, item.Issuer, item.Thumbprint, item.FriendlyName, item.NotBefore, item.NotAfter)
        {
            
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////

        public override System.Collections.Generic.ICollection<CertificateEmailPair> EmailPairs
        {
            get
            {
                // Without a store there is nothing to load from, so the held pairs are returned as
                // a read-only list.
                if (store == null)
                {
                    lock (instanceLock)
                    {
                        return (new List<CertificateEmailPair>(emails ?? new List<CertificateEmailPair>())).AsReadOnly();
                    }
                }

                ICollection<CertificateEmailPair> ret;

                lock (instanceLock)
                {
                    // Loaded once from the store under the lock; later reads reuse the loaded
                    // list.
                    if (emails == null)
                    {
                        emails = store.LoadEmailPairs(this);
                    }

                    // Returns a read-only snapshot, so callers cannot change emails, and later
                    // changes do not show up in the returned collection.
                    ret = (new List<CertificateEmailPair>(emails)).AsReadOnly();
                }
                return ret;
            }
        }

        public override IEnumerable<CertificateEmailPair> AddEmailPairs(IEnumerable<CertificateEmailPair> items)
        {
            lock (instanceLock)
            {
                if (store != null)
                {
                    // The store also receives the current list, and whatever it returns is passed
                    // back to the caller.
                    var ret = store.AddEmailPairs(this, items, emails);
                    return ret;
                }
                else
                {
                    emails.AddRange(items);
                    return items;
                }
            }
        }

        /// <summary>
        /// Removes each pair from the loaded list, then from the store if there is one, all under
        /// the lock.
        /// </summary>
        public override bool RemoveEmailPairs(IEnumerable<CertificateEmailPair> items)
        {
            bool ret;

            lock (instanceLock)
            {
                ret = false;

                foreach (CertificateEmailPair toRemove in items)
                {
                    // ret becomes true when any pair was missing from the loaded list or no list
                    // had been loaded.
                    if (emails == null || !emails.Remove(toRemove))
                    {
                        ret = true;
                    }
                }
            
                if (store != null)
                {
                    store.RemoveEmailPairs(items);
                }
            }
            return ret;
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Fetches the certificate of this item, creating it from the raw data when needed
        /// </summary>
        public override X509Certificate2 Certificate
        {
            get
            {
                // Built once from the raw data with Xorography.Key and the store's certificate
                // flags; the raw bytes stay cached, so StoredData keeps returning them.
                if (certificate == null && certificateRawDataCache != null)
                {
                    certificate = new X509Certificate2(certificateRawDataCache, Xorography.Key, CertificateItemStore.CERTIFICATE_FLAGS);
                }
                return certificate;
            }
        }

        /// <summary>
        /// Gets the raw data that should be stored in the repository for this instance
        /// </summary>
        public override byte[] StoredData
        {
            get
            {
                // Falls back to SerializedCertificate when the item holds no raw data.
                return certificateRawDataCache ?? SerializedCertificate;
            }
        }

        public override IRepositoryItem Copy()
        {
            // Reading EmailPairs may first load the pairs from the store; each pair is copied with
            // Oid 0.
            List<CertificateEmailPair> emailsCopy = new List<CertificateEmailPair>(EmailPairs.Count);
            foreach (var emailPair in EmailPairs)
            {
                emailsCopy.Add(new CertificateEmailPair(0, emailPair));
            }
            // Returns a plain CertificateRepositoryItem with Oid 0 and no store; reading
            // Certificate here may build it from the raw data.
            return new CertificateRepositoryItem(0, this.Flags, this.Certificate, emailsCopy, this.SerialNumber,
                this.Subject, this.Issuer, this.Thumbprint, this.FriendlyName, this.NotBefore, this.NotAfter);
        }
    }
}
