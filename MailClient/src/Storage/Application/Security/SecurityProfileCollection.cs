/*
 * Presents the stored security profiles as a mutable collection backed by the repository from
 * RepositoryFactory. Each read wraps the raw repository item in a new SecurityProfileItem.
 * Enumeration runs an unfiltered Find, and default-profile lookups match bit 1 of the "flags"
 * field. Add stores the item's data object and hands flagged items to SetDefaultProfile, which
 * itself calls Add for profiles not yet present. SetDefaultProfile and Remove take one static
 * lock, so default changes and removals from any instance never interleave.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using MailClient.Storage.Data;
using MailClient.Storage.Query;
using MailClient.Resources;
using MailClient.Resources.Storage;
using MailClient.Security;
using MailExceptions;
using MailClient.Storage.Data.BackwardCompatibility;
using System.Globalization;


namespace MailClient.Storage.Application.Security
{
    public class SecurityProfileCollection : ICollection<ISecurityProfile>
    {
        internal ISecurityProfileRepository dataObject;
        public SecurityProfileCollection()
        {
            dataObject = RepositoryFactory.SecurityProfileRepository;
        }
        /// <summary>
        /// Static, so the lock is shared by every instance, not just this one.
        /// </summary>
        private static readonly object staticLock = new object();
        /// <summary>
        /// Returns an existing default profile or <see langword="null" /> if there is no default profile.
        /// </summary>
        /// <returns>The default profile if any.</returns>
        public ISecurityProfile GetDefaultProfile()
        {
            // queryDefaultProfile is limited to one row, so the loop returns the first match or
            // falls through to null when no profile has the flag.
            foreach (ISecurityProfileRepositoryItem dataObj in dataObject.Find(queryDefaultProfile))
            {
                return new SecurityProfileItem(dataObj);
            }
            return null;
        }

        /// <summary>
        /// Sets the default profile item.
        /// </summary>
        /// <param name="newDefault">The new default profile item.</param>
        /// <returns>True if the operation succeeded and some other profile was set as a default previously, false otherwise.</returns>
        public bool SetDefaultProfile(ISecurityProfile newDefault)
        {
            if (!Contains(newDefault))
                Add(newDefault);
            // Wraps newDefault.DataObject after any Add above, which has replaced it with the
            // stored repository item.
            SecurityProfileItem newDefaultProfile = new SecurityProfileItem(newDefault.DataObject);
            bool itemChanged = false;
            lock (staticLock)
            {
                // The return value only reports whether this profile was not already the default;
                // clearing other profiles does not affect it.
                if (!newDefaultProfile.DefaultProfile)
                {
                    newDefaultProfile.DefaultProfile = true;
                    itemChanged = true;
                }
                // Clears the default flag on every other flagged profile, so after the loop only
                // newDefault keeps it among the matches.
                foreach (ISecurityProfileRepositoryItem oldDefaultDataObj in dataObject.Find((queryDefaultProfiles)))
                {
                    SecurityProfileItem oldDefaultProfile = new SecurityProfileItem(oldDefaultDataObj);
                    if (!oldDefaultProfile.Equals(newDefaultProfile))
                        oldDefaultProfile.DefaultProfile = false;
                }
            }
            return itemChanged;
        }

        /// <summary>
        /// Returns the ISecurityProfile corresponding to the specified FlagItem.OID. 
        /// </summary>
        /// <param name="oid">The OID of the FlagItem object to retrieve.</param>
        /// <returns>The ISecurityProfile or null if there is no matching FlagItem.OID.</returns>
        public ISecurityProfile FindSecurityProfileByOid(UInt64 oid)
        {
            ISecurityProfileRepositoryItem dataObj = dataObject.FindByOid(oid);
            if (dataObj == null)
                return null;
            return new SecurityProfileItem(dataObj);
        }
        #region ICollection<ISecurityProfile> Members

        public void Add(ISecurityProfile item)
        {
            // The repository returns the stored items; only the first is used, and its data object
            // replaces the item's own before the default flag is handled.
            IEnumerable<ISecurityProfileRepositoryItem> dataAdded = dataObject.Add(new ISecurityProfileRepositoryItem[] { item.DataObject });
            foreach (var added in dataAdded)
            {
                item.DataObject = added;
                if (item.DefaultProfile)
                    SetDefaultProfile(item);
                break;
            }
        }

        /// <summary>
        /// BitAnd match of "flags" against 1, used by both default-profile queries below.
        /// </summary>
        protected static FieldQuery fieldQueryDefaultProfile = new FieldQuery("flags", 1.ToString(CultureInfo.InvariantCulture), FieldQuery.QueryMatchType.BitAnd);
        protected static QueryDefinition queryDefaultProfiles = new QueryDefinition(fieldQueryDefaultProfile);
        /// <summary>
        /// LimitModifier(1) caps the result at one row, which GetDefaultProfile relies on.
        /// </summary>
        protected static QueryDefinition queryDefaultProfile = new QueryDefinition(fieldQueryDefaultProfile, new LimitModifier(1), null);

        public void Clear()
        {
            throw new OperationException(Resources.Storage.Application_base.InvalidOperation);
        }

        public bool Contains(ISecurityProfile item)
        {
            // Linear scan that issues a fresh repository query and relies on SecurityProfileItem
            // equality.
            foreach (ISecurityProfile childItem in this)
            {
                if (childItem.Equals(item))
                    return true;
            }
            return false;
        }

        public void CopyTo(ISecurityProfile[] array, int arrayIndex)
        {
            foreach (ISecurityProfile childItem in this)
            {
                // No bounds check: an array too short from arrayIndex throws
                // IndexOutOfRangeException part way through.
                array[arrayIndex++] = childItem;
            }
        }

        public int Count
        {
            get 
            {
                // A null query counts every profile; the repository count is narrowed to int.
                return (int)dataObject.GetCount(null);
            }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(ISecurityProfile item)
        {
            lock (staticLock)
            {
                // The default profile cannot be removed; any other item returns true after the
                // repository call, whether or not it was stored.
                if (item.DefaultProfile)
                    return false;
                dataObject.Remove(new ISecurityProfileRepositoryItem[] { item.DataObject });
            }
            return true;
        }

        #endregion

        #region IEnumerable<ISecurityProfile> Members

        public IEnumerator<ISecurityProfile> GetEnumerator()
        {
            // Each enumeration runs a new Find and yields new wrappers, so results reflect the
            // current store.
            foreach (var item in dataObject.Find(null))
            {
                yield return new SecurityProfileItem(item);
            }
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
