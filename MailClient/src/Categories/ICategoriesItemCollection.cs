/*
 * Lets a collection return the items that carry a given category.
 */
using System.Collections.Generic;
using MailClient.Storage.Application.Categories;

namespace MailClient.Categories
{
    public interface ICategoriesItemCollection
    {
        IEnumerable<ICategoriesItem> FindItemsByCategory(CategoryItem category);
    }
}
