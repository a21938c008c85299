/*
 * Repository record pairing an email address with an update time and a
 * CertificateEmailPairPriorities priority. All constructors chain to the four-argument one,
 * passing an oid of 0 when none is given, and Copy does the same so the copy has no stored
 * identity.
 */
using System;
using MailClient.Security;

namespace MailClient.Storage.Data {
    public class CertificateEmailPair : RepositoryItem, ICertificateEmailPair {
        private string email;
        private DateTime updated;
        private CertificateEmailPairPriorities priority;

		#region constructors
        /// <summary>
        /// Copies Email, Updated and Priority from another pair with oid 0.
        /// </summary>
        public CertificateEmailPair(ICertificateEmailPair item)
            : this(0, item) { }

        public CertificateEmailPair(ulong oid, ICertificateEmailPair item)
            : this(oid, item.Email, item.Updated, item.Priority) { }

        public CertificateEmailPair(string email, DateTime updated,
            CertificateEmailPairPriorities priority)
            : this(0, email, updated, priority) { }

        public CertificateEmailPair(ulong oid, string email, DateTime updated,
            CertificateEmailPairPriorities priority)
            : base(oid) {
            this.email = email;
            this.updated = updated;
            this.priority = priority;
        }
		#endregion

		#region properties
        public virtual string Email {
            get { return email; }
            set { email = value; }
        }

        public virtual DateTime Updated {
            get { return updated; }
            set { updated = value; }
        }

        public virtual CertificateEmailPairPriorities Priority {
            get { return priority; }
            set { priority = value; }
        }
		#endregion

		#region methods
        /// <summary>
        /// The copy takes the values but not the oid.
        /// </summary>
        public override IRepositoryItem Copy() {
            return new CertificateEmailPair(0, Email, Updated, Priority);
        }

        public bool DiffersOnlyByUpdate(ICertificateEmailPair pair) {
            return Priority == pair.Priority && Email.Equals(pair.Email, StringComparison.InvariantCultureIgnoreCase);
        }
		#endregion
    }
}
