using System;

namespace MailClient.AccessControl
{
    /// <summary>
    /// Represents network security principal for who we can make lookup.
    /// </summary>
    public sealed class Principal
    {
        /// <summary>
        /// Identity rests on uniqueId alone. displayName is only for showing.
        /// </summary>
        private readonly string uniqueId;
        private readonly string displayName;

        /// <summary>
        /// Creates new principal
        /// </summary>
        /// <param name="uniqueId">Unique ID/SID of the principal. If the principal is organization
        /// user, use user login here without domain name</param>
        /// <param name="displayName">Display name of the principal. If the principal
        /// is user, use user friendly name.</param>
        public Principal(string uniqueId, string displayName)
        {
            // Rejecting nulls lets Equals and GetHashCode use uniqueId without checks.
            if (uniqueId == null) throw new ArgumentNullException("uniqueId");
            if (displayName == null) throw new ArgumentNullException("displayName");

            this.uniqueId = uniqueId;
            this.displayName = displayName;
        }

        /// <summary>
        /// Gets unique security ID or login name of the principal
        /// </summary>
        public string UniqueId
        {
            get { return this.uniqueId; }
        }

        /// <summary>
        /// Gets display name of the principal
        /// </summary>
        public string DisplayName
        {
            get { return this.displayName; }
        }

        /// <summary>
        /// Determines whether the specified <see cref="MailClient.AccessControl.Principal"/> is equal to the current <see cref="MailClient.AccessControl.Principal"/>.
        /// </summary>
        /// <param name="obj">The <see cref="MailClient.AccessControl.Principal"/> to compare with the current <see cref="MailClient.AccessControl.Principal"/>.</param>
        /// <returns>
        /// <value>true</value> if the specified <see cref="T:System.Object"/> is equal to the current
        /// <see cref="MailClient.AccessControl.Principal"/>; otherwise, <value>false</value>.
        /// </returns>
        public override bool Equals(object obj)
        {
            Principal p = obj as Principal;
            if (p == null) return false;
            // The comparison is ordinal and case-sensitive on UniqueId. Principals with the same
            // ID but different display names are equal.
            return this.UniqueId.Equals(p.UniqueId);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // The hash comes from the same field Equals compares, so Principal works as a
            // dictionary or set key.
            return uniqueId.GetHashCode();
        }
    }
}
