/*
 * Wraps a stored security profile record behind ISecurityProfile, reading each property from the
 * wrapped data object and writing changes back through the security profile repository. Each
 * setter compares the new value with the stored one and, only when they differ, updates the data
 * object and calls ModifyItem with the name of the changed field. The four boolean options share
 * one flags value, so changing any of them rewrites the whole flags field. Certificates are stored
 * only as Oid numbers and are looked up in the certificate repository on every read, and that
 * lookup also decides whether signing or encryption can happen.
 */
using MailClient.Security;
using MailClient.Storage.Data;
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using MailClient.Storage.Application.Certificate;

namespace MailClient.Storage.Application.Security
{
    public class SecurityProfileItem : ISecurityProfile
    {
        /// <summary>
        /// Backing record for every property; Equals and GetHashCode also defer to it, so two items
        /// are equal exactly when their records are.
        /// </summary>
        private ISecurityProfileRepositoryItem dataObject;

        /// <summary>
        /// Captured once at construction, so all writes from this item go to the repository that
        /// was current then.
        /// </summary>
        private ISecurityProfileRepository repository;

        internal SecurityProfileItem(ISecurityProfileRepositoryItem storageItem)
        {
            dataObject = storageItem;

            repository = RepositoryFactory.SecurityProfileRepository;
        }

        /// <summary>
        /// Builds a new, not yet default record: defaultProfile is passed as false, absent
        /// algorithms are stored as empty strings and absent certificates as Oid 0, the same
        /// encodings the setters use.
        /// </summary>
        internal SecurityProfileItem(string name, Oid encryptionAlgorithm, int encryptionAlgorithmKeyLength, ICertificate encryptionCertificate, Oid signatureAlgorithm, ICertificate signatureCertificate, bool signOutgoingMessage, bool encryptOutgoingMessage, bool sendCertificatesWithSignedMessage)
            :this(new SecurityProfileRepositoryItem(ComposeFlags(false, signOutgoingMessage, encryptOutgoingMessage, sendCertificatesWithSignedMessage), name, encryptionAlgorithm != null ? encryptionAlgorithm.Value : string.Empty, encryptionAlgorithmKeyLength, (encryptionCertificate != null ? (ulong)encryptionCertificate.DataObject.Oid : (ulong)0), signatureAlgorithm != null ? signatureAlgorithm.Value : string.Empty, (signatureCertificate != null ? (ulong)signatureCertificate.DataObject.Oid : (ulong)0)))
        {
        }

        /// <summary>
        /// Each true argument adds one bit to an empty flags value, e.g. sign true, encrypt false,
        /// send true gives SignOutgoingMessage | SendCertificatesWithSignedMessage.
        /// </summary>
        private static SecurityProfileObjectFlags ComposeFlags(bool defaultProfile, bool signOutgoingMessage, bool encryptOutgoingMessage, bool sendCertificatesWithSignedMessage)
        {
            var flags = (SecurityProfileObjectFlags)0;

            if (defaultProfile)
            {
                flags |= SecurityProfileObjectFlags.DefaultProfile;
            }

            if (signOutgoingMessage)
            {
                flags |= SecurityProfileObjectFlags.SignOutgoingMessage;
            }

            if (encryptOutgoingMessage)
            {
                flags |= SecurityProfileObjectFlags.EncryptOutgoingMessage;
            }

            if (sendCertificatesWithSignedMessage)
            {
                flags |= SecurityProfileObjectFlags.SendCertificatesWithSignedMessage;
            }

            return flags;
        }

        #region ISecurityProfile implementation

        public string Name
        {
            get
            {
                return dataObject.Name;
            }

            set
            {
                // Skips the repository write when the name is unchanged, so repeated assignments
                // cost nothing.
                if (value != Name)
                {
                    dataObject.Name = value;
                    Repository.ModifyItem(dataObject, "name");
                }
            }
        }

        public string DisplayName
        {
            get
            {
                // Null or empty names show the resource text for an unnamed profile instead of a
                // blank entry.
                var displayName = string.IsNullOrEmpty(Name) ?
                    Resources.Storage.Application.Security.UnnamedProfile : Name;

                if (DefaultProfile)
                {
                    // The resource string is used as a format pattern with the display name as its
                    // argument.
                    return string.Format(Resources.Storage.Application.Security.DefaultProfile, displayName);
                }
                else
                {
                    return displayName;
                }
            }
        }

        public ulong Oid
        {
            get
            {
                return dataObject.Oid;
            }
        }

        public Oid EncryptionAlgorithm
        {
            get
            {
                // Only three stored identifiers are returned as they are; anything else, including
                // the empty string stored when null was assigned, reads back as the fixed default,
                // so the getter never returns null.
                switch (dataObject.EncryptionAlgorithm)
                {
                    case "1.3.14.3.2.7":
                    case "1.2.840.113549.3.7":
                    case "1.2.840.113549.3.2":
                        return new Oid(dataObject.EncryptionAlgorithm);
                    default:
                        return new Oid("1.2.840.113549.3.7");
                }

            }

            set
            {
                // A null Oid becomes an empty string, and the comparison below is on that string,
                // so assigning an Oid with the same Value causes no write.
                var newValue = oidToString(value);

                if (dataObject.EncryptionAlgorithm != newValue)
                {
                    dataObject.EncryptionAlgorithm = newValue;
                    Repository.ModifyItem(dataObject, "encryptionAlgorithm");
                }
            }
        }

        public int EncryptionAlgorithmKeyLength
        {
            get
            {
                return dataObject.EncryptionAlgorithmKeyLength;
            }

            set
            {
                if (dataObject.EncryptionAlgorithmKeyLength != value)
                {
                    dataObject.EncryptionAlgorithmKeyLength = value;
                    Repository.ModifyItem(dataObject, "encryptionAlgorithmKeyLength");
                }
            }
        }

        public ICertificate EncryptionCertificate
        {
            get
            {
                // A fresh lookup on each read; a stored 0 or an Oid that no longer resolves yields
                // null.
                var certificateItemDataObject = RepositoryFactory.CertificateRepository.FindByOid(dataObject.EncryptionCertificate);
                if (certificateItemDataObject == null)
                {
                    return null;
                }
                else
                {
                    return new CertificateItem(certificateItemDataObject);
                }

            }

            set
            {
                ulong certificateOid;

                // Null clears the link by storing 0, the same value the constructor uses when no
                // certificate is given.
                if (value == null)
                {
                    certificateOid = 0;
                }
                else
                {
                    certificateOid = value.DataObject.Oid;
                }

                if (dataObject.EncryptionCertificate != certificateOid)
                {

                    dataObject.EncryptionCertificate = certificateOid;
                    Repository.ModifyItem(dataObject, "encryptionCertificate");
                }

            }
        }

        public Oid SignatureAlgorithm
        {
            get
            {
                // Two stored identifiers pass through; any other value, including empty, falls
                // back to the fixed default identifier.
                switch (dataObject.SignatureAlgorithm)
                {
                    case "1.3.14.3.2.26":
                    case "1.2.840.113549.2.5":
                        return new Oid(dataObject.SignatureAlgorithm);
                    default:
                        return new Oid("1.3.14.3.2.26");
                }
            }

            set
            {
                var newValue = oidToString(value);

                if (dataObject.SignatureAlgorithm != newValue)
                {
                    dataObject.SignatureAlgorithm = newValue;
                    Repository.ModifyItem(dataObject, "signatureAlgorithm");
                }
            }
        }

        public ICertificate SignatureCertificate
        {
            get
            {
                var certificateItemDataObject = RepositoryFactory.CertificateRepository.FindByOid(dataObject.SignatureCertificate);
                if (certificateItemDataObject == null)
                {
                    return null;
                }
                else
                {
                    return new CertificateItem(certificateItemDataObject);
                }

            }

            set
            {
                ulong certificateOid;

                if (value == null)
                {
                    certificateOid = 0;
                }
                else
                {
                    certificateOid = value.DataObject.Oid;
                }

                if (dataObject.SignatureCertificate != certificateOid)
                {

                    dataObject.SignatureCertificate = certificateOid;
                    Repository.ModifyItem(dataObject, "signatureCertificate");
                }
            }
        }

        protected SecurityProfileObjectFlags Flags
        {
            get
            {
                return dataObject.Flags;
            }

            set
            {
                // All flag-based properties write through here, so one toggle produces a single
                // ModifyItem call for the "flags" field.
                if (dataObject.Flags != value)
                {
                    dataObject.Flags = value;
                    Repository.ModifyItem(dataObject, "flags");
                }
            }
        }

        public bool DefaultProfile
        {
            get
            {
                // Masks out one bit; other options in the same flags value do not affect the
                // result.
                return (Flags & SecurityProfileObjectFlags.DefaultProfile) > 0;
            }

            // Internal so that only code in this assembly can mark or unmark a profile as default.
            internal set
            {
                if (value)
                {
                    Flags |= SecurityProfileObjectFlags.DefaultProfile;
                }
                else
                {
                    Flags &= ~SecurityProfileObjectFlags.DefaultProfile;
                }
            }
        }

        public bool SignMessageSettings
        {
            get
            {
                return (Flags & SecurityProfileObjectFlags.SignOutgoingMessage) > 0;
            }

            set
            {
                if (value)
                {
                    Flags |= SecurityProfileObjectFlags.SignOutgoingMessage;
                }
                else
                {
                    Flags &= ~SecurityProfileObjectFlags.SignOutgoingMessage;
                }
            }
        }

        /// <summary>
        /// True only when the option is on and the signature certificate still resolves, so each
        /// call performs a repository lookup.
        /// </summary>
        public bool SignMessage()
        {
            return SignMessageSettings && SignatureCertificate != null;
        }

        public bool EncryptMessageSettings
        {
            get
            {
                return (Flags & SecurityProfileObjectFlags.EncryptOutgoingMessage) > 0;
            }

            set
            {
                if (value)
                {
                    Flags |= SecurityProfileObjectFlags.EncryptOutgoingMessage;
                }
                else
                {
                    Flags &= ~SecurityProfileObjectFlags.EncryptOutgoingMessage;
                }
            }
        }

        /// <summary>
        /// True only when the option is on and the encryption certificate still resolves in the
        /// certificate repository.
        /// </summary>
        public bool EncryptMessage()
        {
            return EncryptMessageSettings && EncryptionCertificate != null;
        }

        public bool SendCertificatesWithSignedMessage
        {
            get
            {
                return (Flags & SecurityProfileObjectFlags.SendCertificatesWithSignedMessage) > 0;
            }

            set
            {
                if (value)
                {
                    Flags |= SecurityProfileObjectFlags.SendCertificatesWithSignedMessage;
                }
                else
                {
                    Flags &= ~SecurityProfileObjectFlags.SendCertificatesWithSignedMessage;
                }
            }
        }

        #endregion

        #region ISecurityProfile support members

        /// <summary>
        /// Replacing the record does not persist anything; later setters write the new record
        /// through the same repository.
        /// </summary>
        public ISecurityProfileRepositoryItem DataObject
        {
            get
            {
                return dataObject;
            }

            set
            {
                dataObject = value;
            }
        }

        /// <summary>
        /// Gives the same result as SignMessage, including its certificate lookup.
        /// </summary>
        public bool SignNewMessage
        {
            get
            {
                return SignMessageSettings && SignatureCertificate != null;
            }
        }

        /// <summary>
        /// Null maps to an empty string, the stored form for "no algorithm".
        /// </summary>
        protected static string oidToString(Oid oid)
        {
            return oid != null ? oid.Value : string.Empty;
        }

        protected static Oid stringToOid(string s)
        {
            return string.IsNullOrEmpty(s) ? new Oid() : new Oid(s);
        }

        #endregion

        #region System.Object support members

        public override string ToString()
        {
            return DisplayName;
        }

        /// <summary>
        /// Hashes the record, matching Equals so items over the same record land in the same
        /// bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return DataObject.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Any object that is not a SecurityProfileItem, including null, is unequal.
            var obj2 = obj as SecurityProfileItem;

            if (obj2 == null)
            {
                return false;
            }

            return DataObject.Equals(obj2.DataObject);
        }

        #endregion

        protected ISecurityProfileRepository Repository
        {
            get
            {
                return repository;
            }
        }
    }
}
