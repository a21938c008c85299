using System.Collections;
using System.Collections.Generic;
using System;

namespace MailClient.UI.Controls
{
    /// <summary>
    /// This class holds references to links in a <see cref="ControlLinkLabel"/>.
    /// </summary>
    public class LinkCollection : CollectionBase, IList<Link>
    {
        /// <summary>
        /// The label walks links in this order and draws the gap before a link only when that link
        /// starts after the previous one ends. Links are therefore expected in ascending,
        /// non-overlapping order of From. This is null when the parameterless constructor is used,
        /// and then no control is invalidated.
        /// </summary>
        private ControlLinkLabel control;
        /// <summary>
        /// creates a new, empty LinkCollection.
        /// </summary>
        public LinkCollection()
            : base()
        {

        }
        /// <summary>
        /// creates a new, empty LinkCollection of the <paramref name="control"/> you pass.
        /// </summary>
        /// <param name="control">the <see cref="ControlLinkLabel"/> that'll hold this collection.</param>
        public LinkCollection(ControlLinkLabel control)
            : base()
        {
            this.control = control;
        }

        #region iterate methods
        /// <summary>
        /// returns the i'th <see cref="Link"/>.
        /// </summary>
        /// <param name="index">the index of the <see cref="Link"/>.</param>
        public Link this[int index]
        {
            get { return (Link)InnerList[index]; }
            set { }
        }

        #endregion

        #region IList<Link> Members

        /// <summary>
        /// searches the link in this collection.
        /// </summary>
        /// <param name="link">the link you search.</param>
        /// <returns>the index at which the link is, -1 if not contained.</returns>
        public int IndexOf(Link link)
        {
            return InnerList.IndexOf(link);
        }

        /// <summary>
        /// inserts a link into the bunch of links
        /// </summary>
        /// <param name="pos">the position of the new link</param>
        /// <param name="link">the value of the new link</param>
        public void Insert(int pos, Link link)
        {
            InnerList.Insert(pos, link);
            if (control != null && control.UpdatingEnabled)
            {
                control.Invalidate();
            }
        }

        /// <summary>
        /// removes a link from the collection
        /// </summary>
        /// <param name="item">the link you want to remove. Only one link will be removed per call.</param>
        /// <returns>true, iff the link could be removed</returns>
        bool ICollection<Link>.Remove(Link item)
        {
            // Contains is checked first because ArrayList.Remove does not report whether anything
            // was removed. Only the first equal entry is removed.
            if (InnerList.Contains(item))
            {
                InnerList.Remove(item);
                if (control != null && control.UpdatingEnabled)
                {
                    control.Invalidate();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// copies the values of this collection into an array
        /// </summary>
        /// <param name="array">the array you want to copy the values into</param>
        /// <param name="index">the starting index of this collection you want to start copying</param>
        void ICollection<Link>.CopyTo(Link[] array, int index)
        {
            InnerList.CopyTo(array, index);
        }

        /// <summary>
        /// gets the boolean value whether this collection is readonly
        /// (always false for <see cref="LinkCollection"/>).
        /// </summary>
        bool ICollection<Link>.IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// adds a link at the end of this collection.
        /// </summary>
        /// <param name="link">the link you want to add</param>
        /// <returns>the index where the link was added</returns>
        public int Add(Link link)
        {
            // ArrayList.Add returns the index of the new entry, which is passed on to the caller.
            int res = InnerList.Add(link);
            if (control != null && control.UpdatingEnabled)
            {
                control.Invalidate();
            }
            return res;
        }

        /// <summary>
        /// adds a link at the end of this collection. Note: the returned index is not provided.
        /// </summary>
        /// <param name="link">the link you want to add</param>
        void ICollection<Link>.Add(Link link)
        {
            InnerList.Add(link);
            if (control != null && control.UpdatingEnabled)
            {
                control.Invalidate();
            }
        }
        #endregion

        #region ICollection<Link> Members

        /// <summary>
        /// checks if a collection contains a given link.
        /// </summary>
        /// <param name="link">the link you want to check for</param>
        /// <returns>true, iff the link exists in this collection</returns>
        bool ICollection<Link>.Contains(Link link)
        {
            return InnerList.Contains(link);
        }

        #endregion

        #region IEnumerable<Link> Members

        System.Collections.Generic.IEnumerator<Link> System.Collections.Generic.IEnumerable<Link>.GetEnumerator()
        {
            // InnerList is untyped, so every item is cast. A non-Link item added through
            // CollectionBase's IList would throw here.
            foreach (object item in InnerList)
                yield return (Link)item;
        }

        #endregion
    }
}
