/*
 * Exposes a CategoryItem's Flags as a boolean indexer keyed by CategoryParentTypes. Each parent
 * type is cast straight to a CategoryObjectFlags mask; reading tests those bits, writing sets or
 * clears them.
 */
using System;
using MailClient.Categories;

namespace MailClient.Storage.Application.Categories
{
  public class CategoryParentTypeCollection : ICategoriesParentTypeCollection
  {
    private CategoryItem category;

    public CategoryParentTypeCollection(CategoryItem category)
    {
      this.category = category;
    }

    public bool this[CategoryParentTypes parentType]
    {
      get
      {
        return (category.Flags & (CategoryObjectFlags)parentType) > 0;
      }
      set
      {
        // Writes only when the state changes, so assigning the current value leaves Flags
        // untouched.
        if (value != this[parentType])
        {
          if (value)
          {
            category.Flags |= (CategoryObjectFlags)parentType;
          }
          else
          {
            category.Flags &= ~(CategoryObjectFlags)parentType;
          }
        }
      }
    }
  }
}
