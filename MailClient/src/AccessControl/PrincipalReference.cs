using System;

namespace MailClient.AccessControl
{
	/// <summary>
	/// Represents a reference to a principal in an ACL. Includes both a reference by URI and
	/// references to special principals (owner, all, group and self).
	/// </summary>
	public sealed class PrincipalReference
	{
		private readonly PrincipalReferenceType type;
		private readonly Principal referencedPrincipal;
		private readonly bool isInverted;

		/// <summary>
		/// Creates an instance with a special principal.
		/// </summary>
		/// <param name="type">The special principal to reference.</param>
		/// <param name="isInverted">If true, the inverse of the principal is referenced.</param>
		public PrincipalReference(PrincipalReferenceType type, bool isInverted)
		{
			// A Uri reference must use the Principal constructor, so that referencedPrincipal is
			// set.
			if (type == PrincipalReferenceType.Uri)
			{
				throw new ArgumentOutOfRangeException("type");
			}
			this.type = type;
			this.isInverted = isInverted;
		}

		/// <summary>
		/// Creates an instance that references a principal by URI.
		/// </summary>
		/// <param name="referencedPrincipal">The Principal to reference.</param>
		/// <param name="isInverted">If true, the inverse of the principal is referenced.</param>
		public PrincipalReference(Principal referencedPrincipal, bool isInverted)
		{
			this.type = PrincipalReferenceType.Uri;
			// Must not be null: DisplayName, Equals and GetHashCode dereference it for Uri
			// references.
			this.referencedPrincipal = referencedPrincipal;
			this.isInverted = isInverted;
		}

		/// <summary>
		/// Creates an instance with a special principal, without inverting it.
		/// </summary>
		/// <param name="type">The special principal to reference.</param>
		public PrincipalReference(PrincipalReferenceType type)
			: this(type, false)
		{ }

		/// <summary>
		/// Creates an instance with a principal reference, without inverting it.
		/// </summary>
		/// <param name="referencedPrincipal">The Principal to reference.</param>
		public PrincipalReference(Principal referencedPrincipal)
			: this(referencedPrincipal, false)
		{ }

		public PrincipalReferenceType Type
		{
			get { return this.type; }
		}

		public Principal ReferencedPrincipal
		{
			get { return this.referencedPrincipal; }
		}

		public bool IsInverted
		{
			get { return this.isInverted; }
		}

		public string DisplayName
		{
			get
			{
				switch (this.type)
				{
					case PrincipalReferenceType.Uri:
						return this.referencedPrincipal.DisplayName;
					case PrincipalReferenceType.Authenticated:
						return "Authenticated";
					case PrincipalReferenceType.Unauthenticated:
						return "Unauthenticated";
					case PrincipalReferenceType.All:
						return "All";
					case PrincipalReferenceType.Owner:
						return "Owner";
					case PrincipalReferenceType.Group:
						return "Group";
					case PrincipalReferenceType.Self:
						return "Self";
					default:
						// Any type not listed above gets an empty display name.
						return String.Empty;
				}
			}

		}

		/// <summary>
		/// Equality ignores isInverted, so an inverted reference and a plain one to the same
		/// principal compare equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			PrincipalReference pr = obj as PrincipalReference;
			if (pr == null)
			{
				return false;
			}

			if (this.type != pr.type) { return false; }

			// Special types are equal by type alone. Uri references defer to Principal.Equals.
			return this.type != PrincipalReferenceType.Uri || this.referencedPrincipal.Equals(pr.referencedPrincipal);
		}

		public override int GetHashCode()
		{
			// Follows the same split as Equals, so equal references always hash alike.
			return this.type == PrincipalReferenceType.Uri ? this.referencedPrincipal.GetHashCode() : this.type.GetHashCode();
		}
	}
}
