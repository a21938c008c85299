/*
 * Presents the stored categories as an ICollection<CategoryItem> backed by the category
 * repository. Every read runs a fresh repository query and wraps each record in a new
 * CategoryItem, ordered by descending priority and then ascending id. Add persists the item and
 * rebinds it to the stored record. Remove first strips the category from the contacts, mail, tasks
 * and events that carry it, then deletes the record under a lock shared by all instances. Clear is
 * refused with an OperationException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MailClient.Storage.Data;
using MailClient.Storage.Query;
using MailClient.Storage.Application.Account;
using AppMail = MailClient.Storage.Application.Mail;
using AppContact = MailClient.Storage.Application.Contact;
using AppTask = MailClient.Storage.Application.Task;
using AppEvent = MailClient.Storage.Application.Event;
using MailClient.Categories;
using System.Windows.Forms;
using MailClient.UI.Controls;
using MailExceptions;
using MailClient.Resources.Storage;
using MailClient.Resources.Storage.Application;
using MailClient.UI.Themes;

namespace MailClient.Storage.Application.Categories {
    public class CategoryItemCollection : ICollection<CategoryItem> {
        /// <summary>
        /// Static so that removals from separate collection instances are serialized with each
        /// other.
        /// </summary>
        private static object staticLock = new object();
        internal ICategoryRepository dataObject;
        private List<ICategoriesItemCollection> categoriesItemColections;
        /// <summary>
        /// Highest priority first; ties are broken by ascending id so the order is stable between
        /// queries.
        /// </summary>
        protected static OrderModifier orderModifierDefault = new OrderModifier(
            new SortField("priority", SortField.SortOrder.Descending),
            new SortField("id", SortField.SortOrder.Ascending));

        public CategoryItemCollection() {
            dataObject = MailClient.Storage.Data.RepositoryFactory.CategoryRepository;

            // One item collection per item type, each over Folder.AllItems; RemoveDependentItems
            // searches them when a category is removed.
            categoriesItemColections = new List<ICategoriesItemCollection>(4);
            categoriesItemColections.Add(new AppContact.ContactItemCollection(Folder.AllItems));
            categoriesItemColections.Add(new AppMail.MailItemCollection(Folder.AllItems));
            categoriesItemColections.Add(new AppTask.TaskItemCollection(Folder.AllItems));
            categoriesItemColections.Add(new AppEvent.EventItemCollection(Folder.AllItems));
        }

        #region ** searchign

        public CategoryItem FindCategoryItemByOid(ulong oid) {
            ICategoryRepositoryItem item = dataObject.FindByOid(oid);
            if (item == null) {
                return null;
            }
            return new CategoryItem(item);
        }

        /// <summary>
        /// Only the first match in the default order is returned, because the query is limited to
        /// one row; returns null when nothing matches.
        /// </summary>
        public CategoryItem FindCategoryItemByName(string name) {
            foreach (ICategoryRepositoryItem item in
                dataObject.Find(
                    new QueryDefinition(
                        new FieldQuery("name", name, FieldQuery.QueryMatchType.Like),
                        new LimitModifier(1), 
                        orderModifierDefault))) {
                return new CategoryItem(item);
            }
            return null;
        }

        /// <summary>
        /// Same lookup as FindCategoryItemByName, but on the fixedName field.
        /// </summary>
        public CategoryItem FindCategoryItemByFixedName(string fixedName) {
            foreach (ICategoryRepositoryItem item in 
                dataObject.Find(
                    new QueryDefinition(
                    new FieldQuery("fixedName", fixedName, FieldQuery.QueryMatchType.Like),
                    new LimitModifier(1), 
                    orderModifierDefault))) {
                return new CategoryItem(item);
            }
            return null;
        }
        #endregion

        #region ICollection<CategoryItem> Members

        /// <summary>
        /// The repository returns the stored records; the first one replaces the item's record so
        /// its ID now reflects the stored oid, and break stops after it.
        /// </summary>
        public void Add(CategoryItem item) {
            foreach (ICategoryRepositoryItem category in
                dataObject.Add(new ICategoryRepositoryItem[] { item.DataObject })) {
                item.DataObject = category;
                break;
            }
        }

        public void Clear() {
            throw new OperationException(Application_base.InvalidOperation);
        }

        /// <summary>
        /// Enumerates the whole store and compares by ID through CategoryItem.Equals, so the cost
        /// grows with the number of categories.
        /// </summary>
        public bool Contains(CategoryItem item) {
            foreach (CategoryItem accountItem in this) {
                if (accountItem.Equals(item)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes one slot per stored category starting at arrayIndex with no bounds check; a
        /// too-short array throws IndexOutOfRangeException.
        /// </summary>
        public void CopyTo(CategoryItem[] array, int arrayIndex) {
            foreach (CategoryItem accountItem in this) {
                array[arrayIndex++] = accountItem;
            }
        }

        public int Count {
            // A null query counts every stored category; the result is narrowed to int.
            get { return (int)dataObject.GetCount(null); }
        }

        public bool IsReadOnly {
            get { return false; }
        }

        /// <summary>
        /// Returns true whether or not the category existed in the store.
        /// </summary>
        public bool Remove(CategoryItem item) {
            lock (staticLock) {
                // References are removed from the items before the category record itself is
                // deleted.
                RemoveDependentItems(item);
                dataObject.Remove(new ICategoryRepositoryItem[] { item.DataObject });
            }
            return true;
        }

        protected void RemoveDependentItems(CategoryItem category) {
            foreach (ICategoriesItemCollection itemCollection in categoriesItemColections) {
                // Each item found by category has this category taken out of its Categories
                // collection.
                foreach (ICategoriesItem item in itemCollection.FindItemsByCategory(category)) {
                    item.Categories.Remove(category);
                }
            }
        }
        #endregion

        #region ** enumerators

        System.Collections.IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        /// <summary>
        /// A lazy iterator: the query runs when enumeration starts, and each pass yields new
        /// wrappers.
        /// </summary>
        public IEnumerator<CategoryItem> GetEnumerator() {
            foreach (ICategoryRepositoryItem item in
                dataObject.Find(new QueryDefinition(null, null, orderModifierDefault))) {
                yield return new CategoryItem(item);
            }
        }

        public IEnumerable<CategoryItem> this[CategoryParentTypes parentType] {
            get {
                foreach (ICategoryRepositoryItem item in
                dataObject.Find(new QueryDefinition(
                    new FieldQuery("flags", ((long)parentType).ToString(), FieldQuery.QueryMatchType.BitAnd),
                    null,
                    orderModifierDefault))) {
                    yield return new CategoryItem(item);
                }
            }
        }
        #endregion
    }
}
