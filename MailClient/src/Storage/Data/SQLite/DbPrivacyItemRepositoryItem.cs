/*
 * A privacy item for the SQLite storage layer that also keeps a reference to the
 * DbPrivacyListRepositoryItem containing it; otherwise it behaves like PrivacyItemRepositoryItem.
 */
using MailClient.IM;

namespace MailClient.Storage.Data.SQLite
{
	class DbPrivacyItemRepositoryItem : PrivacyItemRepositoryItem
	{
		internal DbPrivacyListRepositoryItem parentItem;

		#region Constructors
		public DbPrivacyItemRepositoryItem(ulong oid, DbPrivacyListRepositoryItem parentItem, IPrivacyItem item) : base(oid, item)
		{
			this.parentItem = parentItem;
		}

		public DbPrivacyItemRepositoryItem(ulong oid, DbPrivacyListRepositoryItem parentItem, PrivacyItemType type, string resourceIdentifier, PrivacyItemFlags flags)
			: base(oid, type, resourceIdentifier, flags)
		{
			this.parentItem = parentItem;
		}
		#endregion


	}
}
