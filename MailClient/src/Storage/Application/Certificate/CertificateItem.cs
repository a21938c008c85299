/*
 * Wraps a stored certificate record so it can be used as an ICertificate. Identity fields,
 * validity dates and the X509Certificate2 are read from the storage item, and flag changes are
 * written back through the certificate repository. An item built from a raw X509Certificate2 first
 * works out its flags from the certificate's extensions, key and subject, and its email pairs from
 * the subject's E attributes, and then wraps a new storage item. The nested EntityValues parses
 * subject and issuer names into lists of values per key, which feed the display text, the email
 * list and the default flags. Every flag property goes through the single Flags property, so each
 * change passes through its setter.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using MailClient.Storage.Data;
using System.Collections;
using MailClient.Security;
using System.Security.Cryptography;

namespace MailClient.Storage.Application.Certificate
{
	public class CertificateItem : ICertificate
	{
        /// <summary>
        /// Backing record for every read-only property here. Equals and GetHashCode also compare by
        /// this object.
        /// </summary>
        protected ICertificateRepositoryItem dataObject;

        /// <summary>
        /// Repository that receives flag changes. It is set from RepositoryFactory whenever an item
        /// is built.
        /// </summary>
        protected ICertificateRepository repository;
        protected ICertificateRepository Repository
        {
            get { return repository; }
        }

        /// <summary>
        /// Every other constructor ends up here, so every item gets a repository reference.
        /// </summary>
        internal CertificateItem(ICertificateRepositoryItem storageItem)
        {
            this.dataObject = storageItem;
            this.repository = RepositoryFactory.CertificateRepository;
        }

        /// <summary>
        /// Chain for a new certificate: default email pairs from the subject, then default flags,
        /// then a new CertificateRepositoryItem wrapped by the storage-item constructor.
        /// </summary>
        internal CertificateItem(X509Certificate2 certificate) : this(certificate, defaultMailList(certificate))
        {
        }

        internal CertificateItem(X509Certificate2 certificate, List<ICertificateEmailPair> emails) :
            this(getDefaultFlags(certificate), certificate, emails)
        {
        }

        /// <summary>
        /// Email pairs that are neither the application wrapper nor a storage pair are left out of
        /// the new record by convertMailList.
        /// </summary>
        internal CertificateItem(CertificateObjectFlags flags, X509Certificate2 certificate, List<ICertificateEmailPair> emails) :
            this(new CertificateRepositoryItem(flags, certificate, convertMailList(emails)))
        {
        }

        public string SerialNumber
        {
            get
            {
                return dataObject.SerialNumber;
            }
        }
        public string Subject
        {
            get
            {
                return dataObject.Subject;
            }
        }

        /// <summary>
        /// Parsed once on first use. Later reads reuse this instance even if DataObject is
        /// replaced.
        /// </summary>
        private EntityValues subjectCache = null;
        public EntityValues SubjectValues
        {
            get
            {
                if (subjectCache == null)
                {
                    subjectCache = new EntityValues(this.Subject);
                }
                return subjectCache;
            }
        }

        public string Issuer
        {
            get
            {
                return dataObject.Issuer;
            }
        }

        private EntityValues issuerCache = null;
        public EntityValues IssuerValues
        {
            get
            {
                if (issuerCache == null)
                {
                    issuerCache = new EntityValues(this.Issuer);
                }
                return issuerCache;
            }
        }

        public string Thumbprint
        {
            get
            {
                return dataObject.Thumbprint;
            }
        }

        public CertificateObjectFlags Flags
        {
            get
            {
                return dataObject.Flags;
            }
            set
            {
                // Only a real change calls ModifyItem, naming the "flags" field. Assigning the
                // same value costs no repository write.
                if (dataObject.Flags != value)
                {
                    dataObject.Flags = value;
                    Repository.ModifyItem(dataObject, "flags");
                }
            }
        }

        public string FriendlyName
        {
            get
            {
                return dataObject.FriendlyName;
            }
        }

        /// <summary>
        /// An empty string means "not yet built". The getter formats the text on first read and
        /// keeps it.
        /// </summary>
        private string friendlySerialIssuerCache = String.Empty;
        public string FriendlyIdentification
        {
            get
            {
                if (String.IsNullOrEmpty(this.friendlySerialIssuerCache))
                {
                    string subject;
                    string issuer;

                    IList<string> list;
                    // Subject part is the first value of the first key present, in the order E,
                    // CN, OU, O. For example, a subject with no E but with CN=Test and O=Org gives
                    // "Test".
                    if ((list = this.SubjectValues["E"]).Count > 0 ||
                        (list = this.SubjectValues["CN"]).Count > 0 ||
                        (list = this.SubjectValues["OU"]).Count > 0 ||
                        (list = this.SubjectValues["O"]).Count > 0)
                    {
                        subject = list[0];
                    }
                    else
                    {
                        subject = String.Empty;
                    }

                    // The issuer part uses the same search without E. If none of CN, OU or O is
                    // present, an empty string goes into the format.
                    if ((list = this.IssuerValues["CN"]).Count > 0 ||
                        (list = this.IssuerValues["OU"]).Count > 0 ||
                        (list = this.IssuerValues["O"]).Count > 0)
                    {
                        issuer = list[0];
                    }
                    else
                    {
                        issuer = String.Empty;
                    }

                    // The localized resource format receives the subject part, the issuer part and
                    // the serial number as arguments 0, 1 and 2.
                    this.friendlySerialIssuerCache = String.Format(
                        MailClient.Resources.Security_base.CertificateItemFriendlyIdentification,
                        subject,
                        issuer,
                        this.SerialNumber);
                }
                return this.friendlySerialIssuerCache;
            }
        }

        public DateTime NotBefore
        {
            get
            {
                return dataObject.NotBefore;
            }
        }

        public DateTime NotAfter
        {
            get
            {
                return dataObject.NotAfter;
            }
        }

        public X509Certificate2 Certificate
        {
            get
            {
                return dataObject.Certificate;
            }
        }

        public byte[] RawData
        {
            get
            {
                return this.Certificate.RawData;
            }
        }

        public CertificateEmailPairCollection EmailPairs
        {
            get
            {
                return new CertificateEmailPairCollection(this);
            }
        }

		public ICollection<string> SubjectEmails
		{
			get
			{
				return this.SubjectValues["E"];
			}
		}

        public MailClient.Storage.Data.ICertificateRepositoryItem DataObject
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
        /// The chain is created once per item. Each call asks it to revalidate, passing silent
        /// through, and then returns the chain's error.
        /// </summary>
        public ValidationError Validate(bool silent)
        {
            Chain.Revalidate(silent);
            return Chain.Error;
        }
        /// <summary>
        /// Parses both certificates from their raw bytes with Mono.Security and checks cert's
        /// signature against the parent's public key.
        /// </summary>
        public static bool ValidateSignature(X509Certificate2 cert, X509Certificate2 parent)
        {
            Mono.Security.X509.X509Certificate mCert = new Mono.Security.X509.X509Certificate(cert.RawData);
            Mono.Security.X509.X509Certificate mParent = new Mono.Security.X509.X509Certificate(parent.RawData);

            // If the parent exposes no RSA key, the method returns false without trying to verify.
            return mParent.RSA != null && mCert.VerifySignature(mParent.RSA);
        }

        public bool ValidateSignature(ICertificate parentCertificate)
        {
            return ValidateSignature(this.Certificate, parentCertificate.Certificate);
        }

        /// <summary>
        /// Compares local time with the stored dates. Both bounds count as valid, so a time exactly
        /// equal to NotAfter still passes.
        /// </summary>
        public bool ValidateExpiration()
        {
            DateTime now = DateTime.Now;
            if (now > NotAfter)
                return false;
            if (now < NotBefore)
                return false;
            return true;
        }

        /// <summary>
        /// Issuer name plus serial number identify one certificate. Thumbprints and stored flags
        /// are not compared.
        /// </summary>
        public bool IsSameCertificate(ICertificate cert)
        {
            return Issuer == cert.Issuer && SerialNumber == cert.SerialNumber;
        }

        /// <summary>
        /// This and the flag properties below read the stored Flags. They do not look at the
        /// certificate again.
        /// </summary>
        public bool IsSelfSigned
        {
            get
            {
                return (this.Flags & CertificateObjectFlags.SelfSigned) > 0;
            }
        }

        public bool IsCertificationAuthority
        {
            get
            {
                return (this.Flags & CertificateObjectFlags.IsCA) > 0;
            }
        }

        public bool UseSignCertificates()
        {
            return (this.Flags & CertificateObjectFlags.UseSignCertificates) > 0;
        }

        public bool HasPrivateKey
        {
            get
            {
                return (this.Flags & CertificateObjectFlags.HasPrivateKey) > 0;
            }
        }

        public bool HasSubjectEmail
        {
            get
            {
                return (this.Flags & CertificateObjectFlags.HasEmail) > 0;
            }
        }

        /// <summary>
        /// Setting this turns on or clears the single Revocated bit through Flags, so the change is
        /// saved and the other bits keep their values.
        /// </summary>
        public bool IsRevocated
        {
            get
            {
                return (this.Flags & CertificateObjectFlags.Revocated) > 0;
            }
            set
            {
                if (value)
                {
                    this.Flags |= CertificateObjectFlags.Revocated;
                }
                else
                {
                    this.Flags &= ~CertificateObjectFlags.Revocated;
                }
            }
        }

        public bool IsTrusted
        {
            get
            {
                return (this.Flags & CertificateObjectFlags.Trusted) > 0;
            }
            set
            {
                if (value)
                {
                    this.Flags |= CertificateObjectFlags.Trusted;
                }
                else
                {
                    this.Flags &= ~CertificateObjectFlags.Trusted;
                }
            }
        }

        public void MergeEmailPairs(System.Collections.Generic.ICollection<MailClient.Security.ICertificateEmailPair> collection)
        {
            EmailPairs.MergeEmailPairs(collection);
        }

        public void MergeEmailPairs(ICertificate certificate)
        {
            MergeEmailPairs(certificate.EmailPairs);
        }

        /// <summary>
        /// Bitwise OR, so merging can only add flags and never clears one already set here.
        /// </summary>
        public void MergeFlags(ICertificate certificate)
        {
            this.Flags |= certificate.Flags;
        }

        /// <summary>
        /// Built on first use and kept, so validation state lasts across Validate calls on the same
        /// item.
        /// </summary>
        protected ValidationChain Chain
        {
            get
            {
                if (this.chainCache == null)
                {
                    this.chainCache = new ValidationChain(this);
                }
                return this.chainCache;
            }
        }
        private ValidationChain chainCache = null;

        /// <summary>
        /// Each item must be the application-level CertificateEmailPair, because foreach casts to
        /// it. A copy in the storage form is made for each item before handing them to the storage
        /// layer.
        /// </summary>
        public IEnumerable<ICertificateEmailPair> AddEmailPairs(IEnumerable<ICertificateEmailPair> items)
        {
            List<MailClient.Storage.Data.CertificateEmailPair> converted = new List<MailClient.Storage.Data.CertificateEmailPair>();
            foreach (CertificateEmailPair item in items)
            {
                converted.Add(new MailClient.Storage.Data.CertificateEmailPair(item));
            }
            List<ICertificateEmailPair> result = new List<ICertificateEmailPair>(converted.Count);
            // Whatever pairs the storage record reports back are wrapped again and tied to this
            // item, and those are what the caller receives.
            foreach (MailClient.Storage.Data.CertificateEmailPair dataPair in this.DataObject.AddEmailPairs(converted))
            {
                result.Add(new CertificateEmailPair(dataPair, this));
            }
            return result;
        }

        /// <summary>
        /// Unlike AddEmailPairs, this passes the wrapped storage objects themselves rather than
        /// copies, so the storage layer gets the exact instances it holds.
        /// </summary>
        public bool RemoveEmailPairs(IEnumerable<ICertificateEmailPair> items)
        {
            List<MailClient.Storage.Data.CertificateEmailPair> converted = new List<MailClient.Storage.Data.CertificateEmailPair>();
            foreach (CertificateEmailPair item in items)
            {
                converted.Add(item.DataObject);
            }
            return this.DataObject.RemoveEmailPairs(converted);
        }

        public override string ToString()
        {
            return this.FriendlyIdentification;
        }

        /// <summary>
        /// Hash and equality both defer to the storage record, so two wrappers around the same
        /// record are equal and hash the same.
        /// </summary>
        public override int GetHashCode()
        {
            return this.DataObject.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            ICertificate o = obj as ICertificate;
            if (o == null) return false;
            return this.DataObject.Equals(o.DataObject);
        }

        #region static helpers

        /// <summary>
        /// Makes one storage pair per E value in the subject, each stamped with the current time
        /// and the Minimal priority. A subject with no E gives an empty list.
        /// </summary>
        protected static List<ICertificateEmailPair> defaultMailList(X509Certificate2 certificate)
        {
            List<ICertificateEmailPair> result = new List<ICertificateEmailPair>();
            EntityValues values = new EntityValues(certificate.Subject);
            foreach (string mail in values["E"])
            {
                result.Add(new MailClient.Storage.Data.CertificateEmailPair(mail, DateTime.Now, CertificateEmailPairPriorities.Minimal));
            }
            return result;
        }

        /// <summary>
        /// Accepts either the application wrapper, whose storage object is unwrapped, or a storage
        /// pair directly. Any other implementation is dropped.
        /// </summary>
        protected static List<MailClient.Storage.Data.CertificateEmailPair> convertMailList(IList<ICertificateEmailPair> list)
        {
            List<MailClient.Storage.Data.CertificateEmailPair> result = new List<MailClient.Storage.Data.CertificateEmailPair>(list.Count);
            CertificateEmailPair dataPair;
            foreach (ICertificateEmailPair emailPair in list)
            {
                dataPair = emailPair as CertificateEmailPair;
                if (dataPair != null)
                {
                    result.Add(dataPair.DataObject);
                }
                else if (emailPair is MailClient.Storage.Data.CertificateEmailPair)
                {
                    result.Add((MailClient.Storage.Data.CertificateEmailPair)emailPair);
                }
            }
            return result;
        }

        /// <summary>
        /// Default flags come only from the certificate itself. No repository state is read.
        /// </summary>
        protected static CertificateObjectFlags getDefaultFlags(X509Certificate2 certificate)
        {
            CertificateItem.EntityValues values = new EntityValues(certificate.Subject);
            bool useSignCertificates = false, isCA = false;
            foreach (X509Extension extension in certificate.Extensions)
            {
                X509KeyUsageExtension keyUsageExtension = extension as X509KeyUsageExtension;
                if (keyUsageExtension != null)
                {
                    // The KeyCertSign bit of key usage becomes UseSignCertificates. The CA field
                    // of basic constraints becomes IsCA.
                    useSignCertificates = (keyUsageExtension.KeyUsages & X509KeyUsageFlags.KeyCertSign) > 0;
                }
                X509BasicConstraintsExtension cAX509Extension = extension as X509BasicConstraintsExtension;
                if (cAX509Extension != null)
                {
                    isCA = cAX509Extension.CertificateAuthority;
                }
            }
            // SelfSigned needs both equal subject and issuer text and a signature that verifies
            // with the certificate's own key. For example, a root with a private key, KeyCertSign,
            // CA=true and no E gives HasPrivateKey|SelfSigned|UseSignCertificates|IsCA.
            return (CertificateObjectFlags)(
                (certificate.HasPrivateKey ? (int)CertificateObjectFlags.HasPrivateKey : 0) |
                ((certificate.Subject == certificate.Issuer && ValidateSignature(certificate, certificate)) ? (int)CertificateObjectFlags.SelfSigned : 0) |
                (useSignCertificates ? (int)CertificateObjectFlags.UseSignCertificates : 0) |
                (isCA ? (int)CertificateObjectFlags.IsCA : 0) |
                (values["E"].Count > 0 ? (int)CertificateObjectFlags.HasEmail : 0));
        }
        #endregion

        #region Extra
        /// <summary>
        /// Splits a distinguished-name string into keys, each with its values in the order they
        /// appear. A repeated key such as two E entries keeps both values.
        /// </summary>
        public class EntityValues
        {
            protected Dictionary<string, List<string>> values;

            public EntityValues(string entity)
            {
                this.values = parseEntity(entity);
            }

            /// <summary>
            /// Always returns a read-only list. A key that is absent yields an empty list rather
            /// than null, so callers can test Count directly.
            /// </summary>
            public IList<string> this[string key]
            {
                get
                {
                    List<string> values;
                    if (this.values.TryGetValue(key, out values))
                    {
                        return values.AsReadOnly();
                    }
                    else
                    {
                        return new List<string>().AsReadOnly();
                    }
                }
            }

            /// <summary>
            /// Single pass that switches between reading a key up to '=' and reading a value up to
            /// a comma, a closing quote or the end of the string. An empty entity gives an empty
            /// dictionary.
            /// </summary>
            protected static Dictionary<string, List<string>> parseEntity(string entity)
            {
                Dictionary<string, List<string>> values = new Dictionary<string, List<string>>();
                bool parsingKey = true;
                int cursorStart = -1;
                int cursorEnd = -1;
                string key = String.Empty;
                string value = String.Empty;

                bool hasDoubleQuotes = false;

                for (int i = 0; i < entity.Length; i++)
                {
                    if (parsingKey)
                    {
                        // A key starts at its first letter, so spaces and the comma left over from
                        // the previous pair are skipped.
                        if (cursorStart < 0 && Char.IsLetter(entity[i]))
                        {
                            cursorStart = i;
                        }
                        else if (entity[i] == '=')
                        {
                            cursorEnd = i;
                            if (cursorEnd > cursorStart)
                            {
                                key = entity.Substring(cursorStart, cursorEnd - cursorStart).Trim();
                            }
                            else
                            {
                                key = String.Empty;
                            }
                            parsingKey = false;
                            cursorStart = -1;
                            cursorEnd = -1;
                        }
                    }
                    else if (cursorStart < 0)
                    {
                        // A leading quote moves the start past the quote and switches the value to
                        // quoted mode. In quoted mode a comma no longer ends the value.
                        if (entity[i] == '"')
                        {
                            cursorStart = i + 1;
                            hasDoubleQuotes = true;
                        }
                        else if (!Char.IsWhiteSpace(entity[i]))
                        {
                            cursorStart = i;
                            hasDoubleQuotes = false;
                        }
                    }
                    else
                    {
                        // cursorEnd marks the last character that belongs to the value. That is
                        // the one before the closing quote or before the comma.
                        switch (entity[i])
                        {
                            case '"':
                                if (hasDoubleQuotes)
                                {
                                    cursorEnd = i - 1;
                                }
                                break;
                            case ',':
                                if (!hasDoubleQuotes)
                                {
                                    cursorEnd = i - 1;
                                }
                                break;
                        }
                        // At the last character the value ends there even without a comma, so the
                        // final pair is not lost.
                        if (i == entity.Length - 1)
                        {
                            cursorEnd = i;
                        }
                        if (cursorEnd > 0)
                        {
                            if (cursorEnd > cursorStart)
                            {
                                value = entity.Substring(cursorStart, cursorEnd - cursorStart + 1).Trim();
                            }
                            else
                            {
                                value = String.Empty;
                            }

                            List<string> valueList;
                            // Values for a key that is already present are appended, which keeps
                            // multiple E addresses in subject order.
                            if (values.TryGetValue(key, out valueList))
                            {
                                valueList.Add(value);
                            }
                            else
                            {
                                values.Add(key, new List<string>(new string[] { value }));
                            }

                            // Resetting to key mode makes the next letter start a new key. Any
                            // text left after a closing quote, up to that letter, is skipped.
                            parsingKey = true;
                            cursorStart = -1;
                            cursorEnd = -1;
                        }
                    }
                }

                return values;
            }
        }
        #endregion
    }
}
