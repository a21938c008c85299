using System;

namespace MailClient.AccessControl
{
    /// <summary>
    /// Defines restrictions an access control list can be checked against.
    /// </summary>
    public sealed class Restrictions
    {
        /// <summary>
        /// Restriction whether only granting entries are allowed.
        /// </summary>
        private readonly bool grantOnly;

        /// <summary>
        /// Restriction whether no entry may have an inverted principal.
        /// </summary>
        private readonly bool noInvert;

        /// <summary>
        /// Restriction whether denying entries must not follow
        /// a granting entry.
        /// </summary>
        private readonly bool denyBeforeGrant;

        /// <summary>
        /// Establishes the set of restrictions to be applied when
        /// checking access control lists.
        /// </summary>
        /// <param name="grantOnly">If <code>true</code>, only
        /// acceptances can be used.</param>
        /// <param name="noInvert">If <code>true</code>, no
        /// entry may have an inverted principal.</param>
        /// <param name="denyBeforeGrant">If <code>true</code>, denying
        /// entries must not follow after a granting entry.</param>
        public Restrictions(bool grantOnly, bool noInvert,
            bool denyBeforeGrant)
        {
            // Each flag is checked on its own in Check; none of them implies another.
            this.grantOnly = grantOnly;
            this.noInvert = noInvert;
            this.denyBeforeGrant = denyBeforeGrant;
        }
        
        /// <summary>
        /// Gets whether conditions require only grants.
        /// </summary>
        public bool GrantOnly
        {
            get { return grantOnly; }
        }

        /// <summary>
        /// Gets whether entries may not have inverted principals.
        /// </summary>
        public bool NoInvert
        {
            get { return noInvert; }
        }

        /// <summary>
        /// Gets whether entries following a granting entry
        /// must not be denials.
        /// </summary>
        public bool DenyBeforeGrant
        {
            get { return denyBeforeGrant; }
        }

        /// <summary>
        /// Determines whether or not the access control list (ACL)
        /// entries follow these restrictions.
        /// </summary>
        /// <param name="acl">Access control list to be checked.</param>
        /// <returns><code>True</code> if the entries of the list
        /// meet all of these restrictions.</returns>
        public bool Check(AccessControlList acl)
        {
            // An empty list meets every restriction and returns true. With grantOnly set, any Deny
            // fails, so the order check below would add nothing and is skipped.
            if (grantOnly)
            {
                foreach (AccessControlEntry ace in
                    acl)
                {
                    if (ace.Type ==
                            AccessControlType.Deny)
                        return false;
                }
            }
            else if (denyBeforeGrant)
            {
                // Only order matters here. Deny then Grant passes, but Grant then Deny fails.
                // Entries of other types neither set this flag nor fail.
                bool permitFollowed = false;
                foreach (AccessControlEntry ace in
                            acl)
                {
                    if (ace.Type == AccessControlType.Deny)
                    {
                        if (permitFollowed)
                            return false;
                    }
                    else if (ace.Type == AccessControlType.Grant)
                        permitFollowed = true;
                }
            }
            // This check runs whatever the result of the checks above, so an inverted principal
            // fails even a list of grants only.
            if (noInvert)
            {
                foreach (AccessControlEntry ace in
                    acl)
                {
                    if (ace.Principal.IsInverted)
                        return false;
                }
            }
            return true;
        }
    }
}
