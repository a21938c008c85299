/*
 * Keeps a data grid's selected row indices as an ascending list, so membership, lookup and removal
 * can use binary search. Add inserts at the position that keeps the order, and CopyFrom sorts what
 * it is given; Insert puts the value at the caller's position as given. Add, Clear, RemoveAt and a
 * successful Remove repaint the owning grid. Each change goes through changeCollection, which
 * raises CollectionChanged at once unless BeginUpdate calls are still open. In that case the
 * changes are merged into one event, raised when the matching EndUpdate brings the counter back to
 * zero.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using MailClient.Resources.UI;

namespace MailClient.UI.Controls.ControlDataGrid
{
    public class DataGridSelectedIndicesCollection : IList<int>
    {
        /// <summary>
        /// Grid that is invalidated so its selection highlight is redrawn after a change.
        /// </summary>
        ControlDataGrid owner;
        /// <summary>
        /// Kept in ascending order by Add and CopyFrom, since every BinarySearch call below depends
        /// on that order.
        /// </summary>
        List<int> selectedIndices;

        public DataGridSelectedIndicesCollection(ControlDataGrid controlDataGrid)
        {
            owner = controlDataGrid;
            selectedIndices = new List<int>();
        }

        #region IList<int> interface

        public int IndexOf(int item)
        {
            // BinarySearch returns the bitwise complement of the insertion point for a missing
            // value, which can be any negative number; clamping gives the usual -1. For example,
            // searching [2, 5] for 3 yields -2, reported as -1.
            return Math.Max(selectedIndices.BinarySearch(item), -1);
        }

        public void Insert(int index, int item)
        {
            selectedIndices.Insert(index, item);
            changeCollection();
        }

        public void RemoveAt(int index)
        {
            selectedIndices.RemoveAt(index);
            owner.Invalidate();
            changeCollection();
        }

        public int this[int index]
        {
            get
            {
                if ((selectedIndices == null) ||
                    (index < 0) || (index >= selectedIndices.Count))
                {
                    throw new ArgumentOutOfRangeException("index",
                        string.Format(Controls_base.InvalidArgumentIndex0IsNotValid, index));
                }
                return selectedIndices[index];
            }
            set
            {
                // Positions are derived from the sorted order, so writing a value at a chosen slot
                // is refused.
                throw new InvalidOperationException();
            }
        }

        public void Add(int item)
        {
            // With [2, 5] and item 3, the search returns -2, and its complement 1 is the slot that
            // keeps the list sorted, giving [2, 3, 5]. A value already present is not added twice,
            // but the grid is still repainted and a change event still raised.
            int indexOfValue = selectedIndices.BinarySearch(item);
            if (indexOfValue < 0)
            {
                // Bitwise complement the index.
                indexOfValue = ~indexOfValue;
                selectedIndices.Insert(indexOfValue, item);
            }
            owner.Invalidate();
            changeCollection();
        }

        // Remove all selected indices
        public void Clear()
        {
            selectedIndices.Clear();
            owner.Invalidate();
            changeCollection();
        }

        public bool Contains(int searchIndex)
        {
            // use binary search to determine membership
            return (selectedIndices.BinarySearch(searchIndex) >= 0);
        }

        public void CopyTo(int[] array, int arrayIndex)
        {
            selectedIndices.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get
            {
                return selectedIndices.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public bool Remove(int item)
        {
            int indexOfValue = selectedIndices.BinarySearch(item);
            if (indexOfValue >= 0)
            {
                // Uses the found position, so only one matching entry is removed; a missing item
                // changes nothing and raises no event.
                selectedIndices.RemoveAt(indexOfValue);
                owner.Invalidate();
                changeCollection();
                return true;
            }
            return false;
        }


        public void CopyFrom(int[] array)
        {
            // Replaces the whole list with a new copy of the array, then sorts it so later binary
            // searches hold; repeated values in the array are kept.
            selectedIndices = new List<int>(array);
            selectedIndices.Sort();
            changeCollection();
        }

        public IEnumerator<int> GetEnumerator()
        {
            return selectedIndices.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return selectedIndices.GetEnumerator();
        }

        #endregion

        #region Collection change management

        public event EventHandler<EventArgs> CollectionChanged;
        private bool collectionChanged = false;
        /// <summary>
        /// Nesting depth of BeginUpdate calls; events are held back while it is above zero.
        /// </summary>
        private int updating = 0;

        // Record that the collection has changed and that if there is currently
        // no processing going on (not updating), send the change event.
        protected void changeCollection()
        {
            collectionChanged = true;
            processChanges();
        }

        // If the collection has changed and we're not in a mult-step update 
        // (between BeginUpdate and EndUpdate or owner's BeginUpdate and EndUpdate,
        // where the owner is not us)
        // generate a collection change event.
        protected void processChanges()
        {
            if (collectionChanged && (updating == 0))
            {
                collectionChanged = false;
                OnCollectionChange(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Begin a multi-element update of the collection
        /// </summary>
        public void BeginUpdate()
        {
            // Calls may nest; every BeginUpdate needs a matching EndUpdate, or change events stay
            // held back for good.
            updating = updating + 1;
        }
        /// <summary>
        /// End a multi-element update of the collection
        /// </summary>
        public void EndUpdate()
        {
            updating = updating - 1;
            // A change recorded during the update is sent here only once the outermost EndUpdate
            // brings the depth back to zero.
            processChanges();
        }

        public virtual void OnCollectionChange(EventArgs e)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, e);
            }
        }
        #endregion

    }
}
