/*
 * Defines shared ascending SortField instances for ordering task items; some name only a column,
 * others also give an SQL expression that computes the sort key.
 */
using System.Linq;
using MailClient.Storage.Query;
using MailClient.Storage.Application.Categories;

namespace MailClient.Storage.Application.Task
{
	public static class TaskSort
	{

		public static readonly SortField Completed = new SortField(
			"completed",
			SortField.SortOrder.Ascending);

		public static readonly SortField PercentComplete = new SortField(
			"percentComplete",
			SortField.SortOrder.Ascending);

		/// <summary>
		/// True when the item's own flags or its parent's flags have bit 131072 set; coalesce turns
		/// a missing parent or null into 0.
		/// </summary>
		public static readonly SortField HasAttachments = new SortField(
			"flags",
			"(coalesce(TaskItems.flags & 131072, 0) OR " +
			"coalesce((select flags from TaskItems as ParentItems where ParentItems.id = TaskItems.parent) & 131072, 0))",
			SortField.SortOrder.Ascending);

		/// <summary>
		/// A reminderAdvance of -1 counts as no reminder; the parent's value is used as a fallback
		/// in the same way.
		/// </summary>
		public static readonly SortField HasReminder = new SortField(
			"flags",
			"(coalesce(TaskItems.reminderAdvance != -1, 0) OR " +
			"coalesce((select ParentItems.reminderAdvance != -1 from TaskItems as ParentItems where ParentItems.id = TaskItems.parent), 0))",
			SortField.SortOrder.Ascending);

		/// <summary>
		/// Sorts by the item's category ids, joined with commas in category priority order then id,
		/// or an empty string when there are none; the callback localizes them.
		/// </summary>
		public static readonly SortField Category = new SortField(
			"category",
			"(COALESCE((SELECT group_concat(categoryId, \",\") FROM (SELECT category_index.CategoryRelations.categoryId AS categoryId FROM category_index.CategoryRelations JOIN category_index.Categories ON category_index.CategoryRelations.categoryId = category_index.Categories.id WHERE category_index.CategoryRelations.parentId = task_index.TaskItems.id AND category_index.CategoryRelations.parentType = 8192 ORDER BY category_index.Categories.priority DESC, category_index.Categories.id ASC)),''))",
			SortField.SortOrder.Ascending,
			new SortFieldCallback(CategorySort.LocalizeCategories)
			);

	}
}
