/*
 * Categorized item with its categories, its category relations and its CategoryParentTypes kind.
 */
using System.Collections.Generic;

namespace MailClient.Categories
{
    public interface ICategoriesItem
    {
        ItemCategoryCollection Categories { get; }
        ICollection<ICategoryRelation> CategoryRelations { get; }
        CategoryParentTypes CategoryParentType { get; }
    }
}
