/*
 * Presents an item's category relations as a live collection of categories: every read and write
 * goes straight to the parent's CategoryRelations. Adding wraps a category in a new
 * CategoryRelation, and enumerating unwraps each relation.Category. The collection keeps no state
 * beyond the parent reference, so two instances over the same parent see the same data.
 * Non-generic IList and ICollection members forward to the generic ones where a category is
 * enough, and throw NotSupportedException for anything positional or tied to synchronization.
 * Helpers derive a display color and text from the categories and split relations into categories
 * and labels.
 */
using MailClient.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

using MailClient.UI.Themes;

namespace MailClient.Categories
{
    /// <summary>
    /// This is the object returned from the Item.Categories property, and is a collection of Category
    /// </summary>
    public class ItemCategoryCollection : ICollection<ICategory>, System.Collections.IList
    {
        /// <summary>
        /// The only field; a null parent leads to a NullReferenceException on the first member that
        /// touches RelationsCollection.
        /// </summary>
        ICategoriesItem parentItem = null;
        public ItemCategoryCollection(ICategoriesItem parentItem)
        {
            this.parentItem = parentItem;
        }

        /// <summary>
        /// Read on every access rather than cached, so the collection always reflects whatever
        /// relation collection the parent returns at that moment.
        /// </summary>
        private ICollection<ICategoryRelation> RelationsCollection { get { return parentItem.CategoryRelations; } }

        #region ICollection<Category> Members

        public void Add(ICategory item)
        {
            // There is no duplicate check: adding the same category twice stores two relations,
            // and Count then reports 2 for it.
            RelationsCollection.Add(new CategoryRelation(item));
        }

        public void Clear()
        {
            RelationsCollection.Clear();
        }

        public bool Contains(ICategory item)
        {
            // Linear scan over the unwrapped categories, comparing each with Equals.
            foreach (ICategory it in this)
                if (it.Equals(item))
                    return true;
            return false;
        }

        public void CopyTo(ICategory[] array, int arrayIndex)
        {
            // Writes in enumeration order starting at arrayIndex; an array with too few slots
            // throws IndexOutOfRangeException partway through, with the earlier slots already
            // written.
            foreach (ICategory cat in this)
                array[arrayIndex++] = cat;
        }

        public int Count
        {
            // Counts relations, which equals the number of categories enumerated because each
            // relation yields exactly one category.
            get { return RelationsCollection.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(ICategory item)
        {
            bool retVal = false;
            // Matches are gathered first so the relation collection is not changed while it is
            // being enumerated; every relation whose category equals item is removed, not just the
            // first.
            List<ICategoryRelation> toDelete = new List<ICategoryRelation>();
            foreach(var cat in this.RelationsCollection)
            {
                if( cat.Category.Equals(item) )
                {
                    toDelete.Add(cat);
                }
            }
            foreach (ICategoryRelation cat in toDelete)
            {
                // retVal becomes true if at least one removal succeeds, so a category stored twice
                // is fully removed and still reports true.
                if (this.RelationsCollection.Remove(cat))
                    retVal = true;
            }
            return retVal;
        }

        #endregion

        #region IEnumerable<Category> Members

        public System.Collections.Generic.IEnumerator<ICategory> GetEnumerator()
        {
            foreach (ICategoryRelation relation in RelationsCollection)
                yield return relation.Category;
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region IList Members

        /// <summary>
        /// Returns 0 in place of a position because relations have no index; a value that is not an
        /// ICategory throws InvalidCastException from the cast.
        /// </summary>
        int System.Collections.IList.Add(object value)
        {
            Add((ICategory)value);
            return 0;
        }

        void System.Collections.IList.Clear()
        {
            Clear();
        }

        bool System.Collections.IList.Contains(object value)
        {
            return Contains((ICategory)value);
        }

        /// <summary>
        /// This member and the other positional members below throw because the underlying
        /// relations form an ICollection with no index to use.
        /// </summary>
        int System.Collections.IList.IndexOf(object value)
        {
            throw new NotSupportedException();
        }

        void System.Collections.IList.Insert(int index, object value)
        {
            throw new NotSupportedException();
        }

        bool System.Collections.IList.IsFixedSize
        {
            get { return false; }
        }

        bool System.Collections.IList.IsReadOnly
        {
            get { return this.IsReadOnly; }
        }

        void System.Collections.IList.Remove(object value)
        {
            Remove((ICategory)value);
        }

        void System.Collections.IList.RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        object System.Collections.IList.this[int index]
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        #endregion

        #region ICollection Members

        void System.Collections.ICollection.CopyTo(System.Array array, int index)
        {
            throw new NotSupportedException();
        }

        int System.Collections.ICollection.Count
        {
            get { return Count; }
        }

        bool System.Collections.ICollection.IsSynchronized
        {
            get { throw new NotSupportedException(); }
        }

        object System.Collections.ICollection.SyncRoot
        {
            get { throw new NotSupportedException(); }
        }

        #endregion

        /// <summary>
        /// Gets a color preset matching the color of the first attached category
        /// </summary>
        public ColorPreset ColorPreset
        {
            // Returns the preset of the first category in enumeration order, and
            // ColorPreset.Default when there are no relations.
            get
            {
                foreach (ICategory cat in this)
                    return cat.ColorPreset;
                return ColorPreset.Default;
            }
        }

        /// <summary>
        /// Gets the primary color of this item or returns SystemColors.ControlText if there's no category relations
        /// </summary>
        public Color PrimaryCategoryColor
        {
            get
            {
                // The Count check and the trailing return give the same ControlText fallback; when
                // relations exist, the loop returns on its first category.
                if (this.Count == 0)
                    return SystemColors.ControlText;

                foreach (ICategory cat in this)
                    return cat.ColorPreset.BaseColor;

                return SystemColors.ControlText;
            }
        }

        public void AddRange(IEnumerable<ICategory> categories)
        {
            foreach (ICategory cat in categories)
                Add(cat);
        }

        public void SetCategory(ICategory category)
        {
            // Clearing first makes the result exactly one relation for category; without it the
            // old categories would remain alongside.
            Clear();
            Add(category);
        }

        public IEnumerable<ICategory> Categories
        {
            get
            {
                foreach (ICategoryRelation relation in RelationsCollection)
                {
                    // Filters on the IsCategory flag, while Labels filters on IsLabel; the plain
                    // enumeration yields both kinds.
                    if (relation.IsCategory)
                        yield return relation.Category;
                }
            }
        }

        public IEnumerable<ICategory> Labels
        {
            get
            {
                foreach (ICategoryRelation relation in RelationsCollection)
                {
                    if (relation.IsLabel)
                        yield return relation.Category;
                }
            }
        }

        /// <summary>
        /// Adds the category specified if it has not been added, or removes it, if it has been added
        /// </summary>
        /// <param name="category"></param>
        public void Toggle(ICategory category)
        {
            // Relies on Remove returning false only when nothing matched: a collection holding A
            // becomes empty after Toggle(A), and holds A and B after Toggle(B).
            if (!Remove(category))
                Add(category);
        }

        /// <summary>
        /// Returns this as a comma separated string
        /// </summary>
        public override string ToString()
        {
            StringBuilder output = new StringBuilder();
            int cnt = 0;
            foreach (ICategory cat in this)
            {
                // Every name but the first is prefixed with the separator, so categories Work and
                // Home give "Work, Home"; an empty collection gives an empty string.
                output.AppendFormat(cnt++ > 0 ? ", {0}" : "{0}", cat.DisplayName);
            }
            return output.ToString();
        }
    }
}
