/*
 * Defines sort fields backed by SQL expressions for event queries. The attachment and reminder
 * fields also consult the parent row through EventItems.parent, so a recurrence instance sorts
 * like its parent.
 */
using MailClient.Storage.Query;
using MailClient.Storage.Application.Categories;

namespace MailClient.Storage.Application.Event
{
	public static class EventSort
	{
		/// <summary>
		/// Tests bit 131072 of flags on the row or on its parent row; coalesce turns a missing
		/// parent into 0.
		/// </summary>
		public static readonly SortField HasAttachments = new SortField("flags",
			@"(coalesce(EventItems.flags & 131072, 0) OR coalesce((select flags from EventItems as ParentItems where ParentItems.id = EventItems.parent) & 131072, 0))",
			SortField.SortOrder.Ascending);

		/// <summary>
		/// A reminderAdvance of -1 counts as no reminder; the row sorts as having one when it or
		/// its parent has any other value.
		/// </summary>
		public static readonly SortField HasReminder = new SortField("flags",
			@"(coalesce(EventItems.reminderAdvance != -1, 0) OR coalesce((select ParentItems.reminderAdvance != -1 from EventItems as ParentItems where ParentItems.id = EventItems.parent), 0))",
			SortField.SortOrder.Ascending);

		/// <summary>
		/// Joins the item's category ids into a comma-separated string, ordered by priority
		/// descending and then by id, or '' when there are none.
		/// </summary>
		public static readonly SortField Category = new SortField("category",
			@"(COALESCE((SELECT group_concat(categoryId, "","") FROM (SELECT category_index.CategoryRelations.categoryId AS categoryId FROM category_index.CategoryRelations JOIN category_index.Categories ON category_index.CategoryRelations.categoryId = category_index.Categories.id WHERE category_index.CategoryRelations.parentId = event_index.EventItems.id AND category_index.CategoryRelations.parentType = 16384 ORDER BY category_index.Categories.priority DESC, category_index.Categories.id ASC)),''))",
			SortField.SortOrder.Ascending, CategorySort.LocalizeCategories);
	}
}
