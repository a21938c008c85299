#region References
using System;
using System.Collections.Generic;
#endregion

namespace MailClient.Storage
{
	/// <summary>
	/// EventArgs used by the generic NotifyCollectionChangedEventHandler event.
	/// </summary>
	public class NotifyCollectionChangedEventArgs<TItem> : EventArgs
	{
		/// <summary>
		/// An index that a constructor does not set stays -1 or 0. A list it does not set stays
		/// null.
		/// </summary>
		NotifyCollectionChangedAction action;
		IList<TItem> oldItems;
		int oldStartingIndex;
		IList<TItem> newItems;
		int newStartingIndex;

		/// <summary>
		/// Initialize EventArgs for Reset operation.
		/// </summary>
		/// <param name="action">The action that caused the event (must be Reset).</param>
		public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action)
		{
			// No items are kept. OldItems and NewItems are null and both indices are -1.
			this.action = action;
			oldStartingIndex = -1;
			newStartingIndex = -1;
		}

		/// <summary>
		/// Initialize EventArgs for Add or Remove operation.
		/// </summary>
		/// <param name="action">Can be Add or Remove action.</param>
		/// <param name="changedItems">Items affected by change.</param>
		public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, IList<TItem> changedItems)
		{
			this.action = action;
			oldStartingIndex = -1;
			newStartingIndex = -1;

			// Only Add fills NewItems and only Remove fills OldItems. Any other action leaves both
			// null. The items are copied, so later changes to the caller's list do not alter the
			// event.
			if (action == NotifyCollectionChangedAction.Add)
				this.newItems = new List<TItem>(changedItems);
			else if (action == NotifyCollectionChangedAction.Remove)
				this.oldItems = new List<TItem>(changedItems);
		}

		/// <summary>
		/// Initialize EventArgs for Add or Remove operation for a single item.
		/// </summary>
		/// <param name="action">Can be Add or Remove action.</param>
		/// <param name="changedItem">Item affected by change.</param>
		public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, TItem changedItem)
		{
			this.action = action;
			oldStartingIndex = -1;
			newStartingIndex = -1;

			if (action == NotifyCollectionChangedAction.Add)
			{
				this.newItems = new List<TItem>(1);
				this.newItems.Add(changedItem);
			}
			else if (action == NotifyCollectionChangedAction.Remove)
			{
				this.oldItems = new List<TItem>(1);
				this.oldItems.Add(changedItem);
			}
		}

		/// <summary>
		/// Initialize EventArgs for Replace or Move operation.
		/// </summary>
		/// <param name="action">Can be Replace or Move action.</param>
		/// <param name="newItems">The new items that are replacing the original items.</param>
		/// <param name="oldItems">The original items that are replaced.</param>
		public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action,
			IList<TItem> newItems, IList<TItem> oldItems)
		{
			this.action = action;
			oldStartingIndex = -1;
			newStartingIndex = -1;

			// The action is not checked. Both lists are copied whatever action is given, with both
			// indices -1.
			this.oldItems = new List<TItem>(oldItems);
			this.newItems = new List<TItem>(newItems);
		}



		/// <summary>
		/// Initializes EventArgs for Add or Remove operation.
		/// </summary>
		/// <param name="action">Can be Add or Remove action.</param>
		/// <param name="changedItems">Items affected by change.</param>
		/// <param name="startingIndex">Index where items were added or removed.</param>
		public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action,
			IList<TItem> changedItems, int startingIndex)
		{
			this.action = action;

			// Only the index on the changed side is set and the other is -1. Any action besides
			// Add or Remove leaves both lists null and both indices 0.
			if (action == NotifyCollectionChangedAction.Add)
			{
				this.newItems = new List<TItem>(changedItems);
				this.oldStartingIndex = -1;
				this.newStartingIndex = startingIndex;
			}
			else if (action == NotifyCollectionChangedAction.Remove)
			{
				this.oldItems = new List<TItem>(changedItems);
				this.oldStartingIndex = startingIndex;
				this.newStartingIndex = -1;
			}
		}

		/// <summary>
		/// Initializes EventArgs for Add or Remove operation for a single item.
		/// </summary>
		/// <param name="action">Can be Add or Remove action.</param>
		/// <param name="changedItem">Item affected by change.</param>
		/// <param name="index">Index where item was added or removed.</param>
		public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action,
			TItem changedItem, int index)
		{
			this.action = action;

			// As above for one item. For an action other than Add or Remove, both indices stay 0.
			if (action == NotifyCollectionChangedAction.Add)
			{
				this.newItems = new List<TItem>(1);
				this.newItems.Add(changedItem);
				this.oldStartingIndex = -1;
				this.newStartingIndex = index;
			}
			else if (action == NotifyCollectionChangedAction.Remove)
			{
				this.oldItems = new List<TItem>(1);
				this.oldItems.Add(changedItem);
				this.oldStartingIndex = index;
				this.newStartingIndex = -1;
			}
		}

		/// <summary>
		/// Initializes EventArgs for Replace operation for a single item.
		/// </summary>
		/// <param name="action">May only be Replace.</param>
		/// <param name="newItem">New item replacing the original item.</param>
		/// <param name="oldItem">Original item that is replaced.</param>
		public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action,
			TItem newItem, TItem oldItem)
		{
			this.action = action;
			this.oldStartingIndex = -1;
			this.newStartingIndex = -1;

			this.oldItems = new List<TItem>(1);
			this.oldItems.Add(oldItem);
			this.newItems = new List<TItem>(1);
			this.newItems.Add(newItem);
		}

		/// <summary>
		/// Initializes EventArgs for Replace or Move operation.
		/// </summary>
		/// <param name="action">Can be Replace or Move action.</param>
		/// <param name="newItems">New items replacing the original items.</param>
		/// <param name="oldItems">Original items that are replaced.</param>
		/// <param name="startingIndex">Index of the first item affected by the action.</param>
		public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action,
			IList<TItem> newItems, IList<TItem> oldItems, int startingIndex)
		{
			this.action = action;
			// One index serves both sides. Replacing 2 items at 5 gives OldStartingIndex 5 and
			// NewStartingIndex 5.
			this.oldStartingIndex = startingIndex;
			this.newStartingIndex = startingIndex;

			this.oldItems = new List<TItem>(oldItems);
			this.newItems = new List<TItem>(newItems);
		}

		/// <summary>
		/// Initializes EventArgs for Move operation for a single item.
		/// </summary>
		/// <param name="action">Can only be Move.</param>
		/// <param name="changedItem">item affected by change.</param>
		/// <param name="index">New index for the changed item.</param>
		/// <param name="oldIndex">Old index for the changed item.</param>
		public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action,
			TItem changedItem, int index, int oldIndex)
		{
			this.action = action;
			// The same item is in both lists. Moving it from 3 to 7 gives OldStartingIndex 3 and
			// NewStartingIndex 7.
			this.oldStartingIndex = oldIndex;
			this.newStartingIndex = index;

			this.oldItems = new List<TItem>(1);
			this.oldItems.Add(changedItem);
			this.newItems = new List<TItem>(1);
			this.newItems.Add(changedItem);
		}

		/// <summary>
		/// Initializes EventArgs for Replace operation for a single item.
		/// </summary>
		/// <param name="action">May only be Replace.</param>
		/// <param name="newItem">New item replacing the original item.</param>
		/// <param name="oldItem">Original item that is replaced.</param>
		/// <param name="index">Index of the item being replaced.</param>
		public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action,
			TItem newItem, TItem oldItem, int index)
		{
			this.action = action;
			// Both indices equal the replaced position, for example 4 and 4.
			this.oldStartingIndex = index;
			this.newStartingIndex = index;

			this.oldItems = new List<TItem>(1);
			this.oldItems.Add(oldItem);
			this.newItems = new List<TItem>(1);
			this.newItems.Add(newItem);
		}

		#region Properties

		/// <summary>
		/// Gets the implemented action.
		/// </summary>
		public NotifyCollectionChangedAction Action
		{
			get
			{
				return this.action;
			}
		}

		/// <summary>
		/// Gets items removed from collection.
		/// </summary>
		public IList<TItem> OldItems
		{
			get
			{
				// Null when the action supplied no old items, for example Add or Reset.
				return this.oldItems;
			}
		}

		/// <summary>
		/// Gets index of first item removed from collection.
		/// </summary>
		public int OldStartingIndex
		{
			get
			{
				return this.oldStartingIndex;
			}
		}

		/// <summary>
		/// Gets items added to collection.
		/// </summary>
		public IList<TItem> NewItems
		{
			get
			{
				// Null when the action supplied no new items, for example Remove or Reset.
				return this.newItems;
			}
		}

		/// <summary>
		/// Gets index where items were added to collection.
		/// </summary>
		public int NewStartingIndex
		{
			get
			{
				return this.newStartingIndex;
			}
		}

		#endregion

	}
}
