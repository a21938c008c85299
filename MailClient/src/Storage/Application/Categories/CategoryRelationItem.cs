/*
 * Wraps a stored category relation for one categorizable item and exposes its category and its
 * Category and Label flags. A relation is either loaded from storage or built new with Oid 0 from
 * a category or from another relation. The flag setters change the data object between the
 * parent's BeginUpdate and EndUpdate and report the field name through UpdateField. Modify writes
 * the relation to the category repository only when it has a nonzero Oid.
 */
using System;
using System.Net.Mail;

using MailClient.Accounts;
using MailClient.Storage;
using MailClient.Storage.Query;
using MailClient.Utils;
using MailClient.Structures;
using MailClient.Storage.Data;
using CategoryRelation = MailClient.Storage.Data.CategoryRelation;
using MailClient.Storage.Data.Collections;
using MailClient.Storage.Application.MailMessage;
using MailClient.Categories;

namespace MailClient.Storage.Application.Categories
{
    public class CategoryRelationItem<TItem, TStorageItem> : ICategoryRelation
        where TItem : Item<TItem, TStorageItem>, ICategoriesItem, new()
        where TStorageItem : IRepositoryItemWithFolder, IRepositoryItemWithAccount, ISynchronizableRepositoryItem, ICategorizableRepositoryItem
    {
        internal TItem parentItem;
        internal CategoryRelation dataObject;
        /// <summary>
        /// Filled on the first read of Category; while it is non-null, the lookup is skipped.
        /// </summary>
        internal ICategory categoryCache;

        public CategoryRelationItem(CategoryRelation storageItem, TItem parentItem)
        {
            dataObject = storageItem;
            this.parentItem = parentItem;
        }

        public CategoryRelationItem(ICategory category, TItem parentItem)
        {
            this.parentItem = parentItem;
            // Oid 0 marks a relation that Modify will skip; through the CategoryRelation
            // constructor chain its flags default to Category.
            dataObject = new CategoryRelation(0, category);
        }

        public CategoryRelationItem(ICategoryRelation relation, TItem parentItem)
        {
            this.parentItem = parentItem;
            // Copies the source's IsCategory and IsLabel values into a new data object with Oid 0.
            dataObject = new CategoryRelation(0, relation);
        }

        /// <summary>
        /// The cast throws InvalidCastException if the category is not a CategoryItem.
        /// </summary>
        private ICategoryRepositoryItem getRepositoryItem(ICategory category)
        {
            return ((CategoryItem)category).DataObject;
        }

        public ICategory Category
        {
            get
            {
                if (categoryCache == null)
                {
                    // Looked up through CategoriesManager by the Oid of the stored category item.
                    categoryCache = CategoriesManager.Instance.GetCategory(dataObject.Category.Oid);
                }
                return categoryCache;
            }
        }

        /// <summary>
        /// Gets or sets whether the relationship applies to the category
        /// </summary>
        public bool IsCategory
        {
            get { return (dataObject.Flags & CategoryRelationshipFlags.Category) > 0; }
            set
            {
                // Setting the current value does nothing, so no update cycle runs and no field
                // change is reported.
                if (value != IsCategory)
                {
                    // BeginUpdate and EndUpdate bracket both the flag change and the UpdateField
                    // call, so the parent sees them as one update.
                    parentItem.BeginUpdate();
                    if (value)
                    {
                        dataObject.Flags |= CategoryRelationshipFlags.Category;
                    }
                    else
                    {
                        dataObject.Flags &= ~CategoryRelationshipFlags.Category;
                    }

                    // "isCategory" is the field name handed to the parent's update; Modify later
                    // passes the action's Fields to the repository.
                    parentItem.UpdateField(this, "isCategory");

                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the relationship applies to the label
        /// </summary>
        public bool IsLabel
        {
            get { return (dataObject.Flags & CategoryRelationshipFlags.Label) > 0; }
            set
            {
                if (value != IsLabel)
                {
                    parentItem.BeginUpdate();

                    if (value)
                    {
                        dataObject.Flags |= CategoryRelationshipFlags.Label;
                    }
                    else
                    {
                        dataObject.Flags &= ~CategoryRelationshipFlags.Label;
                    }

                    // Same pattern as IsCategory, with the field name "isLabel".
                    parentItem.UpdateField(this, "isLabel");

                    parentItem.EndUpdate();
                }
            }
        }

        internal void Modify(ItemUpdateAction action)
        {
            // A relation still at Oid 0 has no stored row to modify, so the call is skipped.
            if (dataObject.Oid != 0)
            {
                // Sends only this relation, against the parent's data object, with the fields
                // collected in the update action.
                RepositoryFactory.CategoryRepository.ModifyRelation(parentItem.DataObject, new CategoryRelation[] { dataObject }, action.Fields);
            }
        }
    }
}
