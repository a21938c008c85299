using System;
using System.Globalization;

namespace MailClient.AccessControl {
	/// <summary>
	/// Represents passport privilege.
	/// </summary>
	public sealed class Privilege {
		private readonly string namespaceUri;
		private readonly string name;
		private readonly PrivilegeDescription description;
		private readonly PrivilegeSet privileges;
		private readonly bool isAbstract;

		/// <summary>
		/// Initializes Privilege object.
		/// </summary>
		/// <param name="namespaceUri">Namespace URI.</param>
		/// <param name="name">Name.</param>
		/// <param name="description">Description.</param>
		/// <param name="isAbstract">True if abstract.</param>
		public Privilege (string namespaceUri, string name, PrivilegeDescription description, bool isAbstract) {
			// namespaceUri may be null; Equals and GetHashCode treat a null namespace as a valid
			// value.
			if (name == null) {
				throw new ArgumentNullException("name");
			}

			if (description == null) {
				throw new ArgumentNullException("description");
			}

			this.namespaceUri = namespaceUri;
			this.name = name;
			this.description = description;
			this.isAbstract = isAbstract;
		}

		/// <summary>
		/// Initializes Privilege object aggregating other privileges.
		/// </summary>
		/// <param name="namespaceUri">Namespace URI.</param>
		/// <param name="name">Name.</param>
		/// <param name="description">Description.</param>
		/// <param name="isAbstract">True if abstract.</param>
		/// <param name="privileges">Set of aggregated privileges.</param>
		public Privilege (string namespaceUri, string name, PrivilegeDescription description, bool isAbstract, System.Collections.Generic.IEnumerable<Privilege> privileges)
			: this (namespaceUri, name, description, isAbstract) {
			//aggregated privileges
			this.privileges = new PrivilegeSet(privileges);
		}

		/// <summary>
		/// Namespace URI.
		/// </summary>
		public string NamespaceUri {
			get {
				return namespaceUri;
			}
		}

		/// <summary>
		/// Name.
		/// </summary>
		public string Name {
			get {
				return name;
			}
		}

		/// <summary>
		/// Returns description culture specific.
		/// </summary>
		/// <param name="culture">Culture</param>
		/// <returns>Description.</returns>
		public string GetDescription (CultureInfo culture) {
			// The culture argument is ignored; the same description is returned for every culture.
			return description.Description;
		}

		/// <summary>
		/// Identifies whether privilege is virtual or not.
		/// </summary>
		public bool IsAbstract {
			get {
				return isAbstract;
			}
		}

		/// <summary>
		/// True if privilege is aggregating other privileges.
		/// </summary>
		public bool IsAggregated {
			get {
				return privileges != null;
			}
		}

		/// <summary>
		/// Returns privileges defined by this privilege.
		/// </summary>
		public PrivilegeSet AggregatedPrivileges {
			get {
				// Throws NullReferenceException when the privilege does not aggregate others;
				// check IsAggregated first.
				return privileges.AsReadOnly();
			}
		}

		/// <summary>
		/// Returns all privileges defined by this privilege.
		/// Includes alsoIsAggregated aggregated privileges.
		/// </summary>
		public PrivilegeSet AllAggregatedPrivileges {
			// Recurses through nested aggregates and merges them into one set. Also throws when
			// privileges is null, and a cycle of aggregates never ends.
			get {
				PrivilegeSet result = new PrivilegeSet(privileges);
				foreach (Privilege privilege in privileges) {
					if (privilege.IsAggregated) {
						result.UnionWith(privilege.AllAggregatedPrivileges);
					}
				}

				return result.AsReadOnly();
			}
		}

		/// <summary>
		/// Returns string representation of privilege.
		/// </summary>
		/// <returns>String representation of privilege.</returns>
		public override string ToString () {
			return string.Format("({0}, {1})", NamespaceUri, Name);
		}

		/// <summary>
		/// Compares this privilege to a specified object and returns a value that indicates whether this instance is equal to the specified object.
		/// </summary>
		/// <param name="obj">An object to compare to this instance.</param>
		/// <returns>True if obj is equal to this privilege.</returns>
		public override bool Equals (object obj) {
			Privilege privilege = obj as Privilege;
			if (privilege == null) {
				return false;
			}

			//compare namespace uri
			if (!string.Equals(NamespaceUri, privilege.NamespaceUri)) {
				return false;
			}

			//compare privilege name
			if (!Name.Equals(privilege.Name)) {
				return false;
			}

			//success
			return true;
		}

		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		/// <returns>A 32-bit signed integer hash code.</returns>
		public override int GetHashCode () {
			// Must agree with Equals: it hashes only namespace and name, with a null namespace
			// contributing 0.
			return ((NamespaceUri == null ? 0 : NamespaceUri.GetHashCode()) ^ Name.GetHashCode());
		}
	}
}
