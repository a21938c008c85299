/*
 * Holds one X.509 certificate as a repository item, with text fields read from it once at
 * construction (serial number, subject, issuer, thumbprint, friendly name and validity dates) and
 * a list of certificate-email pairs. Every constructor ends in the full one. After construction
 * only Flags and the email list change, and AddEmailPairs and RemoveEmailPairs edit that list in
 * place. The export properties turn the held certificate into bytes on each read. Equality follows
 * Oid, falling back to the base comparison while Oid is still zero.
 */
using System;
using System.Collections.Generic;
using Forms = System.Windows.Forms;
using Runtime = System.Runtime;
using IO = System.IO;
using ConstrainedExecution = System.Runtime.ConstrainedExecution;
using Reflection = System.Reflection;
using Diagnostics = System.Diagnostics;
using Collections = System.Collections;
using Text = System.Text;
using Threading = System.Threading;
using Cryptography = System.Security.Cryptography;
using Resources = System.Resources;
using Security = MailClient.Security;
using Utils = MailClient.Utils;
using Data = MailClient.Storage.Data;

namespace MailClient.Storage.Data
{
    public class CertificateRepositoryItem : RepositoryItem, ICertificateRepositoryItem
    {
        #region Protected fields

        protected CertificateObjectFlags flags;
        protected Cryptography.X509Certificates.X509Certificate2 certificate;
        protected string serialNumber;
        protected string subject;
        protected string issuer;
        protected string thumbprint;
        protected string friendlyName;
        protected DateTime notBefore;
        protected DateTime notAfter;
        protected List<CertificateEmailPair> emails = new List<CertificateEmailPair>();

        #endregion

        #region Constructors

        /// <summary>
        /// Stores the emails list as given rather than copying it, so later adds and removals
        /// through this item also show in the caller's list.
        /// </summary>
        public CertificateRepositoryItem(ulong oid, CertificateObjectFlags flags, Cryptography.X509Certificates.X509Certificate2 certificate,
            List<CertificateEmailPair> emails,
        string serialNumber, string subject, string issuer, string thumbprint, string friendlyName,
            DateTime notBefore, DateTime notAfter)
            : base(oid)
        {
            this.flags = flags;
            this.certificate = certificate;
            this.emails = emails;
            this.serialNumber = serialNumber;
            this.subject = subject;
            this.issuer = issuer;
            this.thumbprint = thumbprint;
            this.friendlyName = friendlyName;
            this.notAfter = notAfter;
            this.notBefore = notBefore;
        }

        /// <summary>
        /// Reads the cached fields from the certificate itself; a null certificate throws here when
        /// SerialNumber is read.
        /// </summary>
        public CertificateRepositoryItem(ulong oid, CertificateObjectFlags flags, Cryptography.X509Certificates.X509Certificate2 certificate,
           List<CertificateEmailPair> emails)
            : this(oid, flags, certificate, emails, certificate.SerialNumber, certificate.Subject,
                   certificate.Issuer, certificate.Thumbprint, certificate.FriendlyName, certificate.NotBefore, certificate.NotAfter)
        {

        }

        /// <summary>
        /// An Oid of zero marks an item that Equals compares through the base class instead of by
        /// Oid.
        /// </summary>
        public CertificateRepositoryItem(CertificateObjectFlags flags, Cryptography.X509Certificates.X509Certificate2 certificate, List<CertificateEmailPair> emails)
            : this(0, flags, certificate, emails)
        {

        }

        public CertificateRepositoryItem(Cryptography.X509Certificates.X509Certificate2 certificate)
            : this(0, certificate, new List<CertificateEmailPair>())
        {

        }

        #endregion

        /// <summary>
        /// The copy gets Oid zero and new pair objects built with the CertificateEmailPair copy
        /// constructor. It shares the same certificate instance, and its cached fields are read
        /// again from that certificate.
        /// </summary>
        public override IRepositoryItem Copy()
        {
            var newEmails = new List<CertificateEmailPair>(this.emails.Count);

            foreach (var email in emails)
            {
                newEmails.Add(new CertificateEmailPair(email));
            }

            return new CertificateRepositoryItem(0, this.flags, this.certificate, newEmails);
        }

        /// <summary>
        /// Appends without checking for duplicates and returns the same sequence it was given.
        /// </summary>
        public virtual IEnumerable<CertificateEmailPair> AddEmailPairs(IEnumerable<CertificateEmailPair> items)
        {
            this.emails.AddRange(items);

            return items;
        }

        /// <returns>True if there is at least one email that was not found in the certificate.</returns>
        public virtual bool RemoveEmailPairs(IEnumerable<CertificateEmailPair> items)
        {
            bool notFoundItems = false;

            // List.Remove drops only the first match by Equals, so with emails [a, a] and items
            // [a] one a remains and the result is false.
            foreach (var removedItem in items)
            {
                if (!this.emails.Remove(removedItem))
                {
                    notFoundItems = true;
                }
            }

            return notFoundItems;
        }

        public string SerialNumber
        {
            get { return serialNumber; }
        }

        public string Issuer
        {
            get { return issuer; }
        }

        public string Subject
        {
            get { return subject; }
        }

        public string Thumbprint
        {
            get { return thumbprint; }
        }

        public string FriendlyName
        {
            get { return friendlyName; }
        }

        /// <summary>
        /// Flags is the only cached value with a setter; the others stay as read at construction.
        /// </summary>
        public CertificateObjectFlags Flags
        {
            get { return flags; }
            set { flags = value; }
        }

        public DateTime NotBefore
        {
            get { return notBefore; }
        }

        public DateTime NotAfter
        {
            get { return notAfter; }
        }

        public virtual Cryptography.X509Certificates.X509Certificate2 Certificate
        {
            get 
            {
                return this.certificate;
            }
        }

        /// <summary>
        /// Exports a fresh byte array on each read.
        /// </summary>
        public virtual byte[] SerializedCertificate
        {
            get { return this.Certificate.Export(Cryptography.X509Certificates.X509ContentType.SerializedCert); }
        }

        /// <summary>
        /// PFX export protected with the Utils.Xorography.Key value; like SerializedCertificate it
        /// exports again on every read.
        /// </summary>
        public virtual byte[] StoredData
        {
            get { return this.Certificate.Export(Cryptography.X509Certificates.X509ContentType.Pfx, Utils.Xorography.Key); }
        }

        /// <summary>
        /// The read-only wrapper is a live view of the internal list, so it reflects later
        /// AddEmailPairs and RemoveEmailPairs calls but cannot be changed through.
        /// </summary>
        public virtual ICollection<CertificateEmailPair> EmailPairs 
        { 
            get { return this.emails.AsReadOnly(); }
        }

        public override bool Equals(object obj)
        {
            CertificateRepositoryItem other = obj as CertificateRepositoryItem;

            if (other == null)
            {
                return false;
            }

            // Two saved items with the same nonzero Oid are equal even if they hold different
            // certificate objects.
            if (other.Oid == Oid)
            {
                if (Oid == 0)
                {
                    return base.Equals(obj);
                }
                else
                {
                    return true;
                }
            }

            return false;

        }

        /// <summary>
        /// Only Oid feeds the hash, which keeps it consistent with Equals for nonzero Oids, while
        /// every unsaved item hashes to zero. In an unchecked build the cast keeps the low 32 bits,
        /// so Oids that differ only above bit 31 share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)Oid;
        }
    }

}
