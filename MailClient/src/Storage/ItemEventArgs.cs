using System;
using System.Collections.Generic;

namespace MailClient.Storage
{
	/// <summary>
	/// Provides storage item information
	/// </summary>
	/// <typeparam name="T">Storage item type</typeparam>
	public class ItemEventArgs<T> : EventArgs
	{
		/// <summary>
		/// Creates ItemEventArgs
		/// </summary>
		protected ItemEventArgs()
		{
			// Used by FromList, which fills the list after construction.
			this.items = new List<T>();
		}

		/// <summary>
		/// Creates ItemEventArgs
		/// </summary>
		/// <param name="item"></param>
		public ItemEventArgs(T item)
		{
			// Capacity of one, since exactly one item is held.
			this.items = new List<T>(1);
			this.items.Add(item);
		}

		/// <summary>
		/// Creates ItemEventArgs
		/// </summary>
		/// <param name="enumerator">Item enumerator</param>
		public ItemEventArgs(IEnumerator<T> enumerator)
		{
			this.items = new List<T>();
			// Drains the enumerator from its current position; it is not reset or disposed here.
			while (enumerator.MoveNext())
			{
				this.items.Add(enumerator.Current);
			}
		}

		/// <summary>
		/// Creates ItemEventArgs
		/// </summary>
		/// <param name="items">Item collection.</param>
		public ItemEventArgs(IEnumerable<T> items)
		{
			this.items = new List<T>(items);
		}

		/// <summary>
		/// Creates ItemEventArgs.
		/// </summary>
		/// <typeparam name="S">Items type.</typeparam>
		/// <param name="items">List of items.</param>
		/// <returns>Item event args.</returns>
		public static ItemEventArgs<T> FromList<S>(IEnumerable<S> items) where S : T
		{
			// Each S is upcast to T, so a list of a derived type can be raised as an event for the
			// base type.
			ItemEventArgs<T> itemArgs = new ItemEventArgs<T>();
			foreach(S item in items)
			{
				itemArgs.items.Add((T)item);
			}
			return itemArgs;
		}

		/// <summary>
		/// Storage item collection.
		/// </summary>
		protected List<T> items;

		/// <summary>
		/// Gets collection of items.
		/// </summary>
		public IList<T> Items
		{
			// Returns a read-only wrapper; handlers see later changes to the list but cannot
			// modify it.
			get { return this.items.AsReadOnly(); }
		}
	}
}
