/*
 * Data object for one link between a stored item and a category, holding the category's repository
 * item and the relation flags. Every constructor ends in the one taking oid, repository item and
 * flags. Overloads taking an ICategory resolve it through CategoriesManager to its repository
 * item, and overloads with no flags default to Category.
 */
using System;
using System.Net.Mail;

using MailClient.Storage;
using MailClient.Utils;
using MailClient.Storage.Data.Collections;
using MailClient.Storage.Query;
using MailClient.Categories;

namespace MailClient.Storage.Data
{
    public class CategoryRelation : RepositoryItem
    {
        private ICategoryRepositoryItem category;
        private CategoryRelationshipFlags flags;

        public CategoryRelation(ulong oid, ICategory category)
            : this(oid, CategoriesManager.Instance.GetCategoryItem(category).DataObject)
        {
        }

        public CategoryRelation(ulong oid, ICategoryRelation relation)
            : this(oid, relation.Category, BuildFlags(relation.IsCategory, relation.IsLabel))
        {
        }

        public CategoryRelation(ulong oid, ICategory category, CategoryRelationshipFlags flags)
            : this(oid, CategoriesManager.Instance.GetCategoryItem(category).DataObject, flags)
        {
        }

        public CategoryRelation(ulong oid, CategoryRelation relation)
            : this(oid, relation.Category, relation.Flags)
        { }

        public CategoryRelation(ulong oid, ICategoryRepositoryItem category)
            : this(oid, category, CategoryRelationshipFlags.Category)
        { }

        public CategoryRelation(ulong oid, ICategoryRepositoryItem category, CategoryRelationshipFlags flags)
            : base(oid)
        {
            this.category = category;
            this.flags = flags;
        }


        public virtual ICategoryRepositoryItem Category
        {
            get { return category; }
        }

        public virtual CategoryRelationshipFlags Flags
        {
            get { return flags; }
            set { flags = value; }
        }

        /// <summary>
        /// Example: isCategory and isLabel both true give Default | Category | Label; both false
        /// give Default.
        /// </summary>
        public static CategoryRelationshipFlags BuildFlags(bool isCategory, bool isLabel)
        {
            CategoryRelationshipFlags cat = CategoryRelationshipFlags.Default;

            if (isCategory)
            { cat |= CategoryRelationshipFlags.Category; }

            if (isLabel)
            { cat |= CategoryRelationshipFlags.Label; }

            return cat;
        }

        /// <summary>
        /// The copy has Oid 0 and refers to the same category item, with the same flags.
        /// </summary>
        public override IRepositoryItem Copy()
        {
            return new CategoryRelation(0, Category, Flags);
        }
    }
}
