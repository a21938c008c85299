using System;
using System.Collections;
using System.Collections.Generic;

namespace MailClient.AccessControl
{
	/// <summary>
	/// A set of privileges (each at most once, compared by namespace and name). AsReadOnly gives a
	/// view that refuses changes.
	/// </summary>
	public sealed class PrivilegeSet : ICollection<Privilege>
	{
		private readonly HashSet<Privilege> privileges;
		private readonly bool isReadOnly;

		/// <summary>
		/// Creates an empty set.
		/// </summary>
		public PrivilegeSet()
		{
			privileges = new HashSet<Privilege>();
		}

		/// <summary>
		/// Creates a set holding the given privileges.
		/// </summary>
		public PrivilegeSet(IEnumerable<Privilege> privileges)
		{
			this.privileges = new HashSet<Privilege>(privileges);
		}

		private PrivilegeSet(HashSet<Privilege> privileges, bool isReadOnly)
		{
			this.privileges = privileges;
			this.isReadOnly = isReadOnly;
		}

		/// <summary>
		/// Returns a read-only view of this set; later changes to this set show through it.
		/// </summary>
		public PrivilegeSet AsReadOnly()
		{
			return isReadOnly ? this : new PrivilegeSet(privileges, true);
		}

		/// <summary>
		/// Adds every privilege of the other set.
		/// </summary>
		public void UnionWith(IEnumerable<Privilege> other)
		{
			CheckWritable();
			privileges.UnionWith(other);
		}

		public void Add(Privilege item)
		{
			CheckWritable();
			privileges.Add(item);
		}

		public void Clear()
		{
			CheckWritable();
			privileges.Clear();
		}

		public bool Contains(Privilege item)
		{
			return privileges.Contains(item);
		}

		public void CopyTo(Privilege[] array, int arrayIndex)
		{
			privileges.CopyTo(array, arrayIndex);
		}

		public bool Remove(Privilege item)
		{
			CheckWritable();
			return privileges.Remove(item);
		}

		public int Count
		{
			get { return privileges.Count; }
		}

		public bool IsReadOnly
		{
			get { return isReadOnly; }
		}

		public IEnumerator<Privilege> GetEnumerator()
		{
			return privileges.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private void CheckWritable()
		{
			if (isReadOnly)
				throw new NotSupportedException();
		}
	}
}
