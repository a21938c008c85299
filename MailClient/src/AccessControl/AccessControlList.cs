using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MailClient.AccessControl
{
	/// <summary>
	/// The entries of a folder's access control list in the order the server evaluates them. The
	/// list does not change once built.
	/// </summary>
	public sealed class AccessControlList : ReadOnlyCollection<AccessControlEntry>
	{
		public AccessControlList(IEnumerable<AccessControlEntry> entries)
			: base(new List<AccessControlEntry>(entries))
		{
		}
	}
}
