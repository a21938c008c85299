/*
 * Lets the grid treat a typed list as a non-generic IList. It casts values on the way in and
 * passes every call through to the wrapped list, which it holds by reference.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace MailClient.UI.Controls.ControlDataGrid
{
    /// <summary>
    /// The grid's view of a typed list: a non-generic IList over it. Reads and writes go to the
    /// list itself.
    /// </summary>
    public class NonGenericList<TItem> : IList
    {
        private readonly IList<TItem> list;

        public NonGenericList(IList<TItem> list)
        {
            this.list = list;
        }

        public object this[int index]
        {
            get { return list[index]; }
            // Setting a value that is not a TItem throws InvalidCastException, and so do Add and
            // Insert.
            set { list[index] = (TItem)value; }
        }

        public int Count
        {
            get { return list.Count; }
        }

        public bool IsReadOnly
        {
            get { return list.IsReadOnly; }
        }

        public bool IsFixedSize
        {
            get { return false; }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public object SyncRoot
        {
            get { return list; }
        }

        public int Add(object value)
        {
            list.Add((TItem)value);
            // Returns the last position, which is the new item's index only when the list appends
            // at its end.
            return list.Count - 1;
        }

        public void Clear()
        {
            list.Clear();
        }

        public bool Contains(object value)
        {
            // A value of another type, or null, is never found, because the "is" test fails for
            // null. So Contains(null) is false even when the list holds a null, IndexOf gives -1
            // in those cases, and Remove does nothing.
            return value is TItem && list.Contains((TItem)value);
        }

        public int IndexOf(object value)
        {
            return value is TItem ? list.IndexOf((TItem)value) : -1;
        }

        public void Insert(int index, object value)
        {
            list.Insert(index, (TItem)value);
        }

        public void Remove(object value)
        {
            if (value is TItem)
            {
                list.Remove((TItem)value);
            }
        }

        public void RemoveAt(int index)
        {
            list.RemoveAt(index);
        }

        public void CopyTo(Array array, int index)
        {
            // Items are written one after another from index. An array that is too short, or of an
            // unfitting type, makes SetValue throw partway.
            foreach (TItem item in list)
            {
                array.SetValue(item, index++);
            }
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }
}
