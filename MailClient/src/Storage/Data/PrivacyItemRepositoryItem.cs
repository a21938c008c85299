/*
 * Stores one privacy list item: its type, resource identifier and flags, on top of the object id a
 * RepositoryItem carries. It can be built from an IPrivacyItem or from the three values directly.
 */
using System;
using MailClient.IM;

namespace MailClient.Storage.Data
{
	public class PrivacyItemRepositoryItem : RepositoryItem
	{
		#region Data members
		protected PrivacyItemType type;
		protected string resourceIdentifier;
		protected PrivacyItemFlags flags;
		#endregion

		#region Constructor(s)
		public PrivacyItemRepositoryItem(ulong oid, IPrivacyItem item)
			: this(oid, item.Type, item.ResourceIdentifier, item.Flags)
		{
		}

		public PrivacyItemRepositoryItem(ulong oid, PrivacyItemType type, string resourceIdentifier, PrivacyItemFlags flags)
			: base(oid)
		{
			this.type = type;
			this.resourceIdentifier = resourceIdentifier;
			this.flags = flags;
		}
		#endregion

		#region Properties
		public virtual PrivacyItemType Type
		{
			get
			{
				return type;
			}
			set
			{
				type = value;
			}
		}

		public virtual string ResourceIdentifier
		{
			get
			{
				return resourceIdentifier;
			}
			set
			{
				resourceIdentifier = value;
			}
		}

		public virtual PrivacyItemFlags Flags
		{
			get
			{
				return flags;
			}
			set
			{
				flags = value;
			}
		}
		#endregion

		#region General
		public override IRepositoryItem Copy()
		{
			// The copy gets oid 0, so it is not tied to the stored item's id.
			return new PrivacyItemRepositoryItem(0ul, Type, ResourceIdentifier, Flags);
		}

		public virtual bool IsEmpty()
		{
			// Only ResourceIdentifier is checked: a null or empty identifier counts as empty
			// whatever the type and flags.
			return string.IsNullOrEmpty(ResourceIdentifier);
		}
		#endregion
	}
}
