/*
 * Holds the privileges a resource supports as a top-level list, plus a flattened lookup of every
 * privilege reachable through aggregation, keyed by namespace URI and name joined with a colon.
 * The constructor copies the input and walks it recursively to fill that lookup.
 * TryGetPrivilegeByName, the indexer and AllPrivileges read the lookup. GetAggregatingPrivileges
 * walks the same trees lazily to find which privileges directly contain a given one.
 */
using System;
using System.Collections.Generic;

namespace MailClient.AccessControl
{
    /// <summary>
    /// Repräsentiert eine Liste von Privilegien, die ein Resource unterstützt.
    /// </summary>
    public sealed class PrivilegeMap
    {
        private readonly List<Privilege> privileges;
        /// <summary>
        /// Keyed "namespaceUri:name"; when two privileges share a key, the one visited later
        /// replaces the earlier one.
        /// </summary>
        private readonly Dictionary<string, Privilege> allPrivileges;

        public PrivilegeMap(IEnumerable<Privilege> privileges)
        {
            this.privileges = new List<Privilege>(privileges);
            this.allPrivileges = new Dictionary<string,Privilege>();

            AddToAllPrivileges(this.privileges);
        }

        /// <summary>
        /// Depth-first: each privilege is stored before its aggregated children, so nested
        /// privileges can be found by name too.
        /// </summary>
        private void AddToAllPrivileges(IEnumerable<Privilege> privileges)
        {
            foreach (Privilege privilege in privileges)
            {
                allPrivileges[privilege.NamespaceUri + ':' + privilege.Name] = privilege;

                if (privilege.IsAggregated)
                    AddToAllPrivileges(privilege.AggregatedPrivileges);
            }
        }

        /// <summary>
        /// Yields rootPrivilege if one of its direct children equals searchedPrivilege, and then
        /// stops scanning that node's children; recursion into earlier aggregated children may
        /// already have yielded their own matching parents.
        /// </summary>
        private IEnumerable<Privilege> GetAggregatingPrivileges(Privilege rootPrivilege, Privilege searchedPrivilege)
        {
            foreach (Privilege aggregatedPrivilege in rootPrivilege.AggregatedPrivileges)
            {
                if (aggregatedPrivilege.Equals(searchedPrivilege))
                {
                    yield return rootPrivilege;
                    break;
                }
                if (aggregatedPrivilege.IsAggregated)
                {
                    foreach (Privilege privilege in GetAggregatingPrivileges(aggregatedPrivilege, searchedPrivilege))
                        yield return privilege;
                }
            }
        }
        /// <summary>
        /// Example: top-level A aggregates B and C, and B aggregates C. Searching C visits B first
        /// and yields B, then meets C directly under A and yields A. Non-aggregated top-level
        /// privileges are skipped, and a parent reached by several paths can appear more than once.
        /// </summary>
        public IEnumerable<Privilege> GetAggregatingPrivileges(Privilege searchedPrivilege)
        {
            foreach (Privilege rootPrivilege in this.privileges)
            {
                if (!rootPrivilege.IsAggregated)
                    continue;
                foreach (Privilege aggregatedPrivilege in rootPrivilege.AggregatedPrivileges)
                {
                    if (aggregatedPrivilege.Equals(searchedPrivilege))
                    {
                        yield return rootPrivilege;
                        break;
                    }
                    if (aggregatedPrivilege.IsAggregated)
                    {
                        foreach (Privilege privilege in GetAggregatingPrivileges(aggregatedPrivilege, searchedPrivilege))
                            yield return privilege;
                    }
                }
            }
        }
        public bool TryGetPrivilegeByName(string namespaceUri, string name, out Privilege privilege)
        {
            //Get the specified privilege from all privileges.
            return this.allPrivileges.TryGetValue(namespaceUri + ':' + name, out privilege);
        }
        public IEnumerable<Privilege> Privileges
        {
            get
            {
                return privileges.AsReadOnly();
            }
        }

        public IEnumerable<Privilege> AllPrivileges
        {
            get
            {
                return this.allPrivileges.Values;
            }
        }

        /// <summary>
        /// The key must be the combined "namespaceUri:name" form, not a bare name; a missing key
        /// throws KeyNotFoundException.
        /// </summary>
        public Privilege this[string name]
        {
            get
            {
                return this.allPrivileges[name];
            }
        }

    }
}
