using System;
using System.Collections;
using System.Collections.Generic;

namespace MailClient.Collections
{
	/// <summary>
	/// A list kept in the order of its comparer: Add puts each item at its sorted place (after
	/// equal ones). Sort orders it again after items have changed. The copy constructor makes a
	/// read-only snapshot.
	/// </summary>
	[Serializable]
	public class SortedList<T> : ICollection<T>
	{
		private readonly List<T> items;
		private readonly IComparer<T> comparer;
		private readonly bool isReadOnly;

		public SortedList(IComparer<T> comparer)
		{
			this.comparer = comparer;
			this.items = new List<T>();
		}

		public SortedList(IComparer<T> comparer, int capacity)
		{
			this.comparer = comparer;
			this.items = new List<T>(capacity);
		}

		public SortedList(IComparer<T> comparer, ICollection<T> source)
			: this(comparer, source.Count)
		{
			AddRange(source);
		}

		/// <summary>
		/// Copies the items and the comparer of <paramref name="source"/>; the copy cannot be
		/// changed.
		/// </summary>
		protected SortedList(SortedList<T> source)
		{
			this.comparer = source.comparer;
			this.items = new List<T>(source.items);
			this.isReadOnly = true;
		}

		public int Count
		{
			get { return items.Count; }
		}

		public bool IsReadOnly
		{
			get { return isReadOnly; }
		}

		public T this[int index]
		{
			get { return items[index]; }
		}

		public void Add(T item)
		{
			checkWritable();
			int index = items.BinarySearch(item, comparer);
			if (index < 0)
			{
				index = ~index;
			}
			// Equal items keep the order they were added in.
			while (index < items.Count && comparer.Compare(items[index], item) == 0)
			{
				index++;
			}
			items.Insert(index, item);
		}

		public void AddRange(IEnumerable<T> collection)
		{
			foreach (T item in collection)
			{
				Add(item);
			}
		}

		public bool Remove(T item)
		{
			checkWritable();
			return items.Remove(item);
		}

		public void Clear()
		{
			checkWritable();
			items.Clear();
		}

		public bool Contains(T item)
		{
			return items.Contains(item);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			items.CopyTo(array, arrayIndex);
		}

		public void Sort()
		{
			checkWritable();
			// List.Sort is not stable; sorting the positions keeps equal items in their order.
			T[] sorted = items.ToArray();
			int[] order = new int[sorted.Length];
			for (int i = 0; i < order.Length; i++)
			{
				order[i] = i;
			}
			Array.Sort(order, delegate(int a, int b)
			{
				int result = comparer.Compare(sorted[a], sorted[b]);
				return result != 0 ? result : a.CompareTo(b);
			});
			for (int i = 0; i < order.Length; i++)
			{
				items[i] = sorted[order[i]];
			}
		}

		public IEnumerator<T> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return items.GetEnumerator();
		}

		private void checkWritable()
		{
			if (isReadOnly)
			{
				throw new NotSupportedException("The list is read-only.");
			}
		}
	}
}
