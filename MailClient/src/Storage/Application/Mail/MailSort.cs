using MailClient.Storage.Query;
using MailClient.Storage.Application.Categories;

namespace MailClient.Storage.Application.Mail
{
	/// <summary>
	/// Sort definitions for message lists; each names the column it sorts by and, where needed,
	/// the SQL expression over mail_index.LocalMails that gives the same key as
	/// <see cref="MailItem.GetKeyFromObject"/>.
	/// </summary>
	public static class MailSort
	{
		/// <summary>
		/// The sender as "Name &lt;address&gt;", or the bare address when it has no name.
		/// </summary>
		public static readonly SortField From = new SortField("from",
			@"(SELECT CASE WHEN ""displayName""='' THEN ""address"" ELSE ""displayName"" || ' <' || ""address"" || '>' END FROM mail_index.MailAddresses WHERE ""parentId""=LocalMails.""id"" AND ""type""=1)",
			SortField.SortOrder.Ascending);

		/// <summary>
		/// The first recipient, written as for <see cref="From"/>; an empty key without recipients.
		/// </summary>
		public static readonly SortField To = new SortField("to",
			@"(COALESCE((SELECT CASE WHEN ""displayName""='' THEN ""address"" ELSE ""displayName"" || ' <' || ""address"" || '>' END FROM mail_index.MailAddresses WHERE ""parentId""=LocalMails.""id"" AND ""type""=4 AND ""position""=0),''))",
			SortField.SortOrder.Ascending);

		public static readonly SortField Subject = new SortField("subject", "(lower(\"subject\"))", SortField.SortOrder.Ascending);
		public static readonly SortField Account = new SortField("account", SortField.SortOrder.Ascending);
		public static readonly SortField Importance = new SortField("importance", SortField.SortOrder.Ascending);
		public static readonly SortField HasAttachments = new SortField("flags", "(\"flags\" & 131072)", SortField.SortOrder.Ascending);
		public static readonly SortField Flagged = new SortField("flags", "(\"flags\" & 4)", SortField.SortOrder.Ascending);
		public static readonly SortField Size = new SortField("size", SortField.SortOrder.Ascending);
		public static readonly SortField OriginationDate = new SortField("date", SortField.SortOrder.Ascending);
		public static readonly SortField ReceivedDate = new SortField("receivedDate", SortField.SortOrder.Ascending);

		/// <summary>
		/// The read, replied and forwarded bits, all hidden while the message is unread.
		/// </summary>
		public static readonly SortField Icon = new SortField("flags", "(CASE WHEN \"flags\" & 2 THEN \"flags\" & 26 ELSE 0 END)", SortField.SortOrder.Ascending);

		public static readonly SortField Folder = new SortField("folder", "(select id from folders.Folders where id=folder)",
			SortField.SortOrder.Ascending, new SortFieldCallback(FolderSort.LocalizeFolder));

		/// <summary>
		/// The message's category ids joined by priority then id; messages without categories
		/// sort on an empty string.
		/// </summary>
		public static readonly SortField Category = new SortField("category",
			@"(COALESCE((SELECT group_concat(categoryId, "","") FROM (SELECT category_index.CategoryRelations.categoryId AS categoryId FROM category_index.CategoryRelations JOIN category_index.Categories ON category_index.CategoryRelations.categoryId = category_index.Categories.id WHERE category_index.CategoryRelations.parentId = mail_index.LocalMails.id AND category_index.CategoryRelations.parentType = 4096 ORDER BY category_index.Categories.priority DESC, category_index.Categories.id ASC)),''))",
			SortField.SortOrder.Ascending, CategorySort.LocalizeCategories);
	}
}
