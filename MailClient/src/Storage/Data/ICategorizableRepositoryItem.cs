/*
 * Item that can carry categories. Its relations are held in CategoryRelations and are changed
 * through the add, remove and sort calls.
 */
using System.Collections.Generic;

namespace MailClient.Storage.Data
{
	public interface ICategorizableRepositoryItem : IRepositoryItem
	{
		Categories.CategoryParentTypes CategoryParentType { get; }

		ICollection<CategoryRelation> CategoryRelations { get; }

		IEnumerable<CategoryRelation> AddCategoryRelation(IEnumerable<CategoryRelation> items);

		bool RemoveCategoryRelation(IEnumerable<CategoryRelation> items);

		void SortCategories();
	}
}
