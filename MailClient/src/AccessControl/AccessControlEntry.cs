using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Linq;

namespace MailClient.AccessControl
{
	/// <summary>
	/// Represents entry in access control list.
	/// </summary>
	public sealed class AccessControlEntry
	{
		private readonly PrincipalReference principal;
		private readonly AccessControlType type;
		private readonly PrivilegeSet privileges;
		private readonly bool isProtected;
		private readonly string inheritedFrom;


		/// <summary>
		/// principal and privileges are required, while inheritedFrom may be null.
		/// </summary>
		public AccessControlEntry(PrincipalReference principal, AccessControlType type, IEnumerable<Privilege> privileges, bool isProtected, string inheritedFrom)
		{
			if (principal == null)
				throw new ArgumentNullException("principal");
			if (privileges == null)
				throw new ArgumentNullException("privileges");

			this.principal = principal;
			this.type = type;
			this.privileges = new PrivilegeSet(privileges);
			this.isProtected = isProtected;
			this.inheritedFrom = inheritedFrom;
		}


		/// <summary>
		/// Gets principal associated with this entry.
		/// </summary>
		public PrincipalReference Principal
		{
			get
			{
				return principal;
			}
		}


		/// <summary>
		/// Gets type of this entry, which identifies whether the access is allowed or denied.
		/// </summary>
		public AccessControlType Type
		{
			get
			{
				return type;
			}
		}


		/// <summary>
		/// Gets directly granted privileges.
		/// </summary>
		public PrivilegeSet Privileges
		{
			get
			{
				// Each call returns a read-only view, so callers cannot change the entry's
				// privileges.
				return privileges.AsReadOnly();
			}
		}


		/// <summary>
		/// Gets set of all granted privileges, including aggregated.
		/// </summary>
		public PrivilegeSet AllPrivileges
		{
			get
			{
				// Aggregated privileges are expanded into their members on every call. For
				// example, an aggregate A containing B and C yields {A, B, C}.
				PrivilegeSet actual = new PrivilegeSet(this.privileges);
				foreach (Privilege currentPrivilege in this.privileges)
					if (currentPrivilege.IsAggregated)
						actual.UnionWith(currentPrivilege.AllAggregatedPrivileges);

				return actual.AsReadOnly();
			}
		}


		/// <summary>
		/// Gets value indicating whether the entry is protected.
		/// </summary>
		public bool IsProtected
		{
			get
			{
				return isProtected;
			}
		}


		/// <summary>
		/// Gets path to folder where this ACL is inherited from (relative to the associated folder). If empty, it's inherited from the folder itself.
		/// </summary>
		public string InheritedFrom
		{
			get
			{
				return inheritedFrom;
			}
		}
	}
}
