/*
 * Wraps the certificate repository taken from RepositoryFactory when the store is built, and hands
 * each repository record back as a new CertificateItem wrapper. Lookups build QueryDefinition
 * trees over stored fields such as serialNumber, issuer, thumbprint and subject, or call the
 * repository's own email search. StoreCertificate removes duplicates by thumbprint and merges
 * flags and email pairs before writing, and the writing paths share one static lock across all
 * instances. When the repository is null, lookups yield nothing, counts are zero and Add throws.
 */
using System.Collections.Generic;
using System.Security.Cryptography.Xml;
using MailClient.Common;
using MailClient.Security;
using MailClient.Storage.Application.MimeEntity;
using MailClient.Storage.Core;
using MailClient.Storage.Data;
using MailClient.Storage.Query;

namespace MailClient.Storage.Application.Certificate
{
    /// <summary>
    /// Store for all certificates that we know about, along with all the private ones
    /// </summary>
    public class CertificateItemStore : IEnumerable<ICertificate>
    {
        internal ICertificateRepository repositoryObject;
        /// <summary>
        /// Static, so every CertificateItemStore instance serializes its store, clear and remove
        /// work on the same monitor; nested locking from StoreCertificate into Remove works because
        /// C# locks are reentrant.
        /// </summary>
        private static object staticLock = new object();
        /// <summary>
        /// Exportable lets the private key be exported later, and PersistKeySet keeps the key in
        /// the key store after the certificate object is released.
        /// </summary>
        public static System.Security.Cryptography.X509Certificates.X509KeyStorageFlags CERTIFICATE_FLAGS =
            System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.Exportable | System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.PersistKeySet;

        /// <summary>
        /// Matches records whose "flags" field has the bits of 4 set, with the value written in
        /// invariant culture so the query text never depends on the current locale.
        /// </summary>
        protected static FieldQuery fieldQueryPersonalCertificates = new FieldQuery("flags", 4L.ToString(System.Globalization.CultureInfo.InvariantCulture), FieldQuery.QueryMatchType.BitAnd);
        /// <summary>
        /// Negates the query above, so the two public definitions split the store into two sets
        /// with no overlap.
        /// </summary>
        protected static NotQuery fieldQueryOtherCertificates = new NotQuery(fieldQueryPersonalCertificates);
        public static QueryDefinition QueryPersonalCertificates = new QueryDefinition(fieldQueryPersonalCertificates);
        public static QueryDefinition QueryOtherCertificates = new QueryDefinition(fieldQueryOtherCertificates);

        public CertificateItemStore()
        {
            this.repositoryObject = RepositoryFactory.CertificateRepository;
        }

        public ICertificate FindCertificateById(ulong id)
        {
            // Returns null instead of throwing when no repository is available.
            if (this.repositoryObject == null)
            {
                return null;
            }
            var certItem = this.repositoryObject.FindByOid(id);
            if (certItem != null)
            {
                return new CertificateItem(certItem);
            }
            return null;
        }

        public ICertificate FindCertificatesByIssuerSerial(X509IssuerSerial issuerSerial)
        {
            // Issuer and serial number together must match; only the first hit is wrapped and
            // returned, and null means no match.
            if (this.repositoryObject != null)
            {
                foreach (ICertificateRepositoryItem certItem in this.repositoryObject.Find(
                    new QueryDefinition(new BooleanQuery(true,
                        new FieldQuery("serialNumber", issuerSerial.SerialNumber),
                        new FieldQuery("issuer", issuerSerial.IssuerName)))))
                {
                    return new CertificateItem(certItem);
                }
            }
            return null;
        }

        public IEnumerable<ICertificate> FindCertificatesBySerialNumber(string serialNumber)
        {
            // Being an iterator, this null check and the query run only once the caller starts
            // enumerating, and a null repository gives an empty sequence.
            if (this.repositoryObject != null)
            {
                foreach (ICertificateRepositoryItem certItem in this.repositoryObject.Find(
                    new QueryDefinition(new FieldQuery("serialNumber", serialNumber))))
                {
                    yield return new CertificateItem(certItem);
                }
            }
        }
        public IEnumerable<ICertificate> FindCertificatesByThumbprint(string thumbprint)
        {
            if (this.repositoryObject != null)
            {
                foreach (ICertificateRepositoryItem certItem in this.repositoryObject.Find(
                    new QueryDefinition(new FieldQuery("thumbprint", thumbprint))))
                {
                    yield return new CertificateItem(certItem);
                }
            }
        }
        public IEnumerable<ICertificate> FindCertificatesByEmail(string email)
        {
            if (this.repositoryObject != null)
            {
                foreach (ICertificateRepositoryItem certItem in this.repositoryObject.FindCertificatesByEmail(
                    email))
                {
                    yield return new CertificateItem(certItem);
                }
            }
        }
        public IEnumerable<ICertificate> FindCertificatesBySubject(string subject)
        {
            if (this.repositoryObject != null)
            {
                foreach (ICertificateRepositoryItem certItem in this.repositoryObject.Find(
                    new QueryDefinition(new FieldQuery("subject", subject))))
                {
                    yield return new CertificateItem(certItem);
                }
            }
        }

        public IEnumerable<ICertificate> Find(QueryDefinition customQuery)
        {
            if (this.repositoryObject != null)
            {
                foreach (var item in this.repositoryObject.Find(customQuery))
                {
                    yield return new CertificateItem(item);
                }
            }
        }

        /// <summary>
        /// Storing certificates is a bit tricky
        /// Case 1 is certificate that we only have as a 'known certificate'
        ///        after storing the 'known cert' we need to merge it with
        ///        the 'known cert' and reuse the item with the flags from the
        ///        'known cert'. Since the application doesn't have the privateKey stored
        ///        anywhere (outside of the regular store that can't be copied)
        ///        we don't want to loose that opportunity
        /// Case 2 the most usual one, certificate being stored doesn't exist
        ///        at all, we just add it
        /// Case 3 we are trying to store a certificate that we already know
        ///        better than what we have. We just merge the entries
        ///        and make the CertificateItem reuse the existing database object
        /// </summary>        
        /// <returns>True if certificate was inserted</returns>
        public bool StoreCertificate(ICertificate item)
        {
            bool found = false;
            lock (staticLock)
            {
                // Thumbprint narrows the candidates, and IsSameCertificate then decides whether a
                // candidate is really the same certificate.
                foreach (var localCert in this.FindCertificatesByThumbprint(item.Thumbprint))
                {
                    if (localCert.IsSameCertificate(item))
                    {
                        // Example: the stored copy has no private key and the incoming one does,
                        // so the incoming item takes the stored flags and email pairs, the old
                        // record is removed, and the incoming item is written as a new record.
                        if (!localCert.HasPrivateKey && item.HasPrivateKey)
                        {
                            item.MergeFlags(localCert);
                            item.MergeEmailPairs(localCert);
                            this.Remove(localCert);
                            this.Add(item);
                        }
                        else
                        {
                            // Otherwise the stored copy is kept; it gains the incoming email
                            // pairs, and the incoming item is pointed at the stored data object so
                            // later changes reach that record.
                            localCert.MergeEmailPairs(item);
                            item.DataObject = localCert.DataObject;
                        }
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    this.Add(item);
                }
            }
            // True only when no matching certificate was found and the item was added as a new
            // record; a merge returns false.
            return !found;
        }

        private void Add(ICertificate item)
        {
            if (this.repositoryObject == null)
            {
                // Unlike the lookups, writing without a repository is an error.
                throw new MailExceptions.OperationException(Resources.Storage.Application_base.FolderHasBeenDeleted);
            }
            // Only the first data object returned by the repository is kept, replacing the item's
            // own, so the item refers to the record as stored.
            foreach (var x in this.repositoryObject.Add(new[] { item.DataObject }))
            {
                item.DataObject = x;
                break;
            }
        }

        public void Clear()
        {
            lock (staticLock)
            {
                // The contents are copied into a list first, so records are not removed while the
                // repository query is still being enumerated.
                var list = new List<ICertificate>(this);
                this.RemoveRange(list);
            }
        }

        public bool Contains(ICertificate item)
        {
            if (this.repositoryObject == null)
            {
                return false;
            }
            // Membership is checked by the item's stored Oid, written in invariant culture, so an
            // item that was never stored has no matching id.
            return this.repositoryObject.GetCount(
                    new QueryDefinition(new FieldQuery("id", item.DataObject.Oid.ToString(System.Globalization.CultureInfo.InvariantCulture)))) != 0;
        }

        public int Count
        {
            // Passes no query, the same as the enumerator does, so Count and enumeration look at
            // the same set of records.
            get { return this.GetCount(null); }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(ICertificate item)
        {
            lock (staticLock)
            {
                // Removes the record behind the item's data object; true is returned whatever the
                // repository does.
                this.repositoryObject.Remove(new[] { item.DataObject });
            }
            return true;
        }

        public bool RemoveRange(IEnumerable<ICertificate> items)
        {
            lock (staticLock)
            {
                // Each item is removed under its own inner lock as well; holding the outer lock
                // keeps the whole batch from mixing with other writes.
                foreach (var item in items)
                {
                    this.Remove(item);
                }
            }
            return true;
        }

        public IEnumerator<ICertificate> GetEnumerator()
        {
            return this.GetEnumerator(null);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        private IEnumerator<ICertificate> GetEnumerator(QueryDefinition customQuery)
        {
            // Every record is wrapped in a fresh CertificateItem, so two enumerations never return
            // the same wrapper objects.
            if (this.repositoryObject != null)
            {
                foreach (var item in this.repositoryObject.Find(customQuery))
                {
                    yield return new CertificateItem(item);
                }
            }
        }

        public int GetCount(QueryDefinition customQuery)
        {
            if (this.repositoryObject == null)
            {
                return 0;
            }
            // The repository's count is cast to int before it is returned.
            return (int)this.repositoryObject.GetCount(customQuery);
        }
    }
}
