/*
 * Orders category relations by their category's priority, highest first, then by category Oid
 * ascending. For example, priority 5 sorts before priority 2, and equal priorities fall back to
 * the smaller Oid.
 */
namespace MailClient.Storage.Data
{
    using System.Collections.Generic;
 
    public class CategoryRelationComparer : IComparer<CategoryRelation>
    {
        public CategoryRelationComparer()
        {
        }

        public int Compare(CategoryRelation x, CategoryRelation y)
        {
			if (x.Category.Priority < y.Category.Priority)
				return 1;
			if (x.Category.Priority > y.Category.Priority)
				return -1;
			if (x.Category.Oid > y.Category.Oid)
				return 1;
			if (x.Category.Oid < y.Category.Oid)
				return -1;

			return 0;
		}
	}
}
