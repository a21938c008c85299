/*
 * Shared folder logic for schedule items. It blocks renaming, moving and deleting of special
 * folders and maps sort fields to item values. It also turns raw repository change events into
 * item-level events. When the item collection is in expanding mode, recurring items appear as
 * generated occurrences, so each handler sorts items by recurrence type and raises events for
 * occurrences as well as masters. Removing and removed events are paired through
 * removedItemsStack, and modifications are reconciled against an entry popped from
 * modifiedItemsStack; static handlers clear finished items out of the collection's static
 * recurring-item lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MailClient.Storage.Data;
using MailClient.Storage.Query;
using MailClient.Storage.Collections;
using MailClient.Storage.Threading;
using MailClient.Schedule.Recurrence;
using MailClient.Storage.Model;

namespace MailClient.Storage.Application.Schedule
{
	public abstract class ScheduleItemFolder<TItem, TFolder, TItemCollection> : ItemFolder<TItem, TFolder, TItemCollection, IScheduleRepositoryItem>
		where TItem : ScheduleItem<TItem, TFolder, TItemCollection>, new()
		where TFolder : ScheduleItemFolder<TItem, TFolder, TItemCollection>
		where TItemCollection : ScheduleItemCollection<TItem, TFolder, TItemCollection>
	{
		public abstract ScheduleFolderType Type
		{ get; }

		protected internal abstract TItem CreateVirtualObject(TItem parentEvent, DateTime recurrenceId);

		internal ScheduleItemFolder(IFolder folder)
			: base(folder)
		{
			// Only this constructor attaches the static completion handlers; the two-argument
			// constructor below does not.
			ItemRepository.RemoveComplete += new EventHandler<ItemEventArgs<IScheduleRepositoryItem>>(repository_RemoveComplete);
			ItemRepository.ModifyComplete += new EventHandler<ItemPropertyChangedEventArgs<IScheduleRepositoryItem>>(repository_ModifyComplete);
		}

		internal ScheduleItemFolder(IFolder folder, IFolder creatingFolder)
			: base(folder, creatingFolder)
		{
		}

		public override string Name
		{
			get
			{
				return base.Name;
			}
			set
			{
				// Any folder whose Type is not Undefined, such as the account calendar, keeps its
				// name.
				if (Type != ScheduleFolderType.Undefined)
					throw new MailExceptions.OperationException(MailClient.Resources.Storage.Application.Schedule.CannotRenameSpecialFolders);
				base.Name = value;
			}
		}

		#region ItemFolder

		protected internal override object GetKeyFromObject(TItem item, SortField field)
		{
			// Without a sort field the key is the item's text form, which is its Oid as an
			// invariant-culture string.
			if (field == null)
				return item.ToString();

			switch (field.Field)
			{
				case "start": return item.Start;
				case "end": return item.End;
				case "summary": return item.Summary;
				case "created": return item.Created;
				case "account": return item.Account.Configuration.ConfigurationUID;
				case "description": return item.Description;
				// Flag fields are masked and widened to long, so the key is 0 or the flag's bit
				// value and sorts numerically.
				case "(flags & 131072)": return (long)(item.Flags & EventFlags.IsPrivate); // EventFlags.IsPrivate
				case "(flags & 4)": return (long)(item.Flags & EventFlags.Completed); // EventFlags.Completed
				case "type": return (long)item.Type;
				// Any other field name throws NotSupportedException.
				default: throw new NotSupportedException(field.Field);
			}
		}
		#endregion ItemFolder

		public override void Move(Folder destinationFolder)
		{
			if (Type != ScheduleFolderType.Undefined)
				throw new MailExceptions.OperationException(MailClient.Resources.Storage.Application.Schedule.CannotMoveSpecialFolder);
			// A folder with an item synchronizer is refused as well as a special folder.
			if (itemSynchronizer != null)
				throw new MailExceptions.OperationException(MailClient.Resources.Storage.Application.Schedule.CannotMoveRemoteFolder);

			base.Move(destinationFolder);
		}

		public override void Delete()
		{
			if (Type != ScheduleFolderType.Undefined)
				throw new MailExceptions.OperationException(MailClient.Resources.Storage.Application.Schedule.CannotDeleteSpecialFolders);
			base.Delete();
		}

		#region Handlers

		#region ItemFolder

		protected override void repository_AddedItems(object sender, ItemEventArgs<IScheduleRepositoryItem> e)
		{
			if (Items.ExpandingMode)
			{
				// filter all items
				var FilteredItems = FilterMembers(e.Items);
				if (FilteredItems != null)
				{
					// Single items are raised as new and recurring items as their generated
					// occurrences. Overridden items are split by whether their parent already
					// tracks that occurrence.
					var regularItems = new List<TItem>();
					var overriddenItems = new List<TItem>();
					foreach (var item in FilteredItems)
						if (item.Type == RecurringItemType.Single)
							regularItems.Add(item);
						else if (item.Type == RecurringItemType.Recurring)
							regularItems.AddRange(Items.GenerateOccurrences(item));
						else if (item.Type == RecurringItemType.Overriden)
						{
							// The lock guards the static list shared by every folder of this type.
							lock (ScheduleItemCollection<TItem, TFolder, TItemCollection>.recurringItemsList)
							{
								// The recurrence id is converted from the override's own zone into
								// the parent's start zone, so it can be compared with the parent's
								// occurrence keys.
								DateTime parentStartDate = item.RecurrenceIdTimeZone.ConvertTimeToTimeZone(item.RecurrenceId, item.ParentItem.StartTimeZone);
								Dictionary<DateTime, WeakReference> recurrenceIds;
								// If the parent already has an occurrence at that time, the
								// override replaces it and is raised as a refresh with property
								// "type"; otherwise it is raised as a new item.
								if (ScheduleItemCollection<TItem, TFolder, TItemCollection>.recurringItemsList.TryGetValue(item.ParentItem as TItem, out recurrenceIds) && recurrenceIds.ContainsKey(parentStartDate))
									overriddenItems.Add(item);
								else
									regularItems.Add(item);
							}
						}

					OnNewItems(new ItemEventArgs<TItem>(regularItems));
					// Both events are raised even when their lists are empty.
					OnRefreshItems(new ItemPropertyChangedEventArgs<TItem>(overriddenItems, new string[] { "type" }));
				}
			}
			else
				base.repository_AddedItems(sender, e);
		}

		protected override void repository_ModifiedItems(object sender, ItemPropertyChangedEventArgs<IScheduleRepositoryItem> e)
		{
			if (Items.ExpandingMode)
			{
				// filter all items
				var FilteredItems = FilterMembers(e.Items);
				if (FilteredItems != null)
				{
					var removedItems = new List<TItem>();
					var addedItems = new List<TItem>();
					// A type change to Recurring removes the item as it was shown, and a change to
					// Single adds it; other types are left alone here.
					if (e.PropertyNames.Contains("type"))
					{
						// these items are raised for wathever happens but we need to solve only special cases
						foreach (var item in FilteredItems)
							switch (item.Type)
							{
								case RecurringItemType.Recurring: removedItems.Add(item); break;
								case RecurringItemType.Single: addedItems.Add(item); break;
							}
					}

					if (e.PropertyNames.Contains("exceptionRecurrenceIds"))
					{
						// Each exception id that still has a generated occurrence drops that
						// occurrence.
						foreach (var item in FilteredItems)
							foreach (DateTime recurrenceId in item.Recurrence.ExceptionRecurrenceIds)
							{
								TItem occurrence = Items.GetExistingOccurrence(item, recurrenceId);
								if (occurrence != null)
									removedItems.Add(occurrence);
							}
					}

					// Removing and removed are raised back to back with the same list. The
					// collection is then told about changed exceptions or overrides before the new
					// and refresh events.
					OnRemovingItems(new ItemEventArgs<TItem>(removedItems));
					OnRemoveItems(new ItemEventArgs<TItem>(removedItems));

					if (e.PropertyNames.Contains("exceptionRecurrenceIds") || e.PropertyNames.Contains("overriddenRecurrenceIds"))
						foreach (var item in FilteredItems)
							Items.RecurringItemOccurrenceRemoved(item);

					OnNewItems(new ItemEventArgs<TItem>(addedItems));
					OnRefreshItems(new ItemPropertyChangedEventArgs<TItem>(FilteredItems, e.PropertyNames));
				}

				// Runs whether or not the filter kept any items, so modifiedItemsStack is popped
				// once for every modification handled in expanding mode.
				var includesInvalidatedProperty = ScheduleItem<TItem, TFolder, TItemCollection>.PropertyInvalidatesRecurrence(e.PropertyNames);
				RepositoryItemsMoved(FilteredItems, includesInvalidatedProperty);
			}
			else
				base.repository_ModifiedItems(sender, e);
		}

		protected override void repository_RemovingItems(object sender, ItemEventArgs<IScheduleRepositoryItem> e)
		{
			if (Items.ExpandingMode)
			{
				// filter all items
				var FilteredItems = FilterMembers(e.Items);
				if (FilteredItems != null)
				{
					ItemEventArgs<TItem> eventArgs = new ItemEventArgs<TItem>(FilteredItems);
					// The same args are kept for repository_RemovedItems, so both events carry the
					// list filtered before removal; a null is pushed when nothing matched, keeping
					// pushes and pops paired.
					removedItemsStack.Push(eventArgs);
					foreach (var item in eventArgs.Items)
						if (item.Type == RecurringItemType.Recurring)
							Items.RecurringItemRemoving(item);

					OnRemovingItems(eventArgs);
				}
				else
					removedItemsStack.Push(null);
			}
			else
				base.repository_RemovingItems(sender, e);
		}

		protected override void repository_RemovedItems(object sender, ItemEventArgs<IScheduleRepositoryItem> e)
		{
			if (Items.ExpandingMode)
			{
				// Pops the entry pushed by the matching removing call; null means nothing in this
				// folder matched.
				var eventArgs = removedItemsStack.Pop();
				if (eventArgs != null)
				{
					foreach (var item in eventArgs.Items)
						if (item.Type == RecurringItemType.Recurring)
							Items.RecurringItemRemove(item);
					// items has been allready removed from internal list

					OnRemoveItems(eventArgs);
				}
			}
			else
				base.repository_RemovedItems(sender, e);
		}

		protected static void repository_RemoveComplete(object sender, ItemEventArgs<IScheduleRepositoryItem> e)
		{
			// Each record is rewrapped through its own folder. Because items compare by Oid, the
			// new wrapper removes the matching entry from recurringItemsList and
			// deletedRecurringItemsList.
			lock (ScheduleItemCollection<TItem, TFolder, TItemCollection>.recurringItemsList)
				foreach (var storageTask in e.Items)
				{
					TItem task = ((Folder.GetFolderObjectByOid(storageTask.FolderId) as ScheduleItemFolder<TItem, TFolder, TItemCollection>).CreateItemObject(storageTask));
					ScheduleItemCollection<TItem, TFolder, TItemCollection>.recurringItemsList.Remove(task);
					ScheduleItemCollection<TItem, TFolder, TItemCollection>.deletedRecurringItemsList.Remove(task);
				}
		}

		protected static void repository_ModifyComplete(object sender, ItemPropertyChangedEventArgs<IScheduleRepositoryItem> e)
		{
			lock (ScheduleItemCollection<TItem, TFolder, TItemCollection>.recurringItemsList)
				foreach (var storageTask in e.Items)
				{
					// The rewrapped item matches by Oid and is dropped from
					// modifiedRecurringItemsList.
					TItem task = ((Folder.GetFolderObjectByOid(storageTask.FolderId) as ScheduleItemFolder<TItem, TFolder, TItemCollection>).CreateItemObject(storageTask));
					ScheduleItemCollection<TItem, TFolder, TItemCollection>.modifiedRecurringItemsList.Remove(task);
				}
		}
		
		#endregion ItemFolder

		#region 

		/// <summary>
		/// Reconciles the items now passing the filter with the earlier set popped from
		/// modifiedItemsStack. Items only in the new set are added, items only in the earlier set
		/// are removed, and items in both are regenerated only when a changed property invalidates
		/// recurrence.
		/// </summary>
		protected void RepositoryItemsMoved(List<TItem> filteredItems, bool invalidatedRecurrence)
		{
			// needed to update recurring events and removed from modify list
			var eventArg = modifiedItemsStack.Pop();

			if (filteredItems != null && eventArg != null)
			{ // filter all items
				// add new items
				var addedItems = new List<TItem>();
				// For example, earlier {A} and now {A, B}, with B recurring and nothing
				// invalidated, raises B's occurrences as new and removes nothing.
				foreach (var item in filteredItems)
					if (!eventArg.Items.Contains(item))
					{ // added
						if (item.Type == RecurringItemType.Recurring)
						{
							if (invalidatedRecurrence)
								Items.ResetOccurrences(item);
							addedItems.AddRange(Items.GenerateOccurrences(item));
						}
						// adding single item does not affects in view
						// adding override items has already been processed
					}
					else if (invalidatedRecurrence)
					{ // this recurring event and also occurrences should be regenerated
						Items.ResetOccurrences(item);
						addedItems.AddRange(Items.GenerateOccurrences(item));
					}

				if (addedItems.Count > 0)
					OnNewItems(new ItemEventArgs<TItem>(addedItems));

				// remove unmodified items
				var removedItems = new List<TItem>();
				foreach (var item in eventArg.Items)
					if (!filteredItems.Contains(item))
					{
						removedItems.Add(item);	// removed
						if (item.Type == RecurringItemType.Recurring)
						{
							// When recurrence is invalidated the occurrences are reset rather than
							// generated again to be listed for removal.
							if (invalidatedRecurrence)
								Items.ResetOccurrences(item);
							else
								removedItems.AddRange(Items.GenerateOccurrences(item));
						}
						// removing override items removes occurrences in recurring items insert method
					}

				if (removedItems.Count > 0)
					OnRemoveItems(new ItemEventArgs<TItem>(removedItems));
			}
			else
			{
				// With only one side present, every current item plus recurring occurrences is
				// added, or every earlier item is removed along with its occurrences unless
				// recurrence was invalidated.
				if (filteredItems != null)
				{
					// add new items
					var addedItems = new List<TItem>(filteredItems);
					foreach (var item in filteredItems)
						if (item.Type == RecurringItemType.Recurring)
						{
							if (invalidatedRecurrence)
								Items.ResetOccurrences(item);
							addedItems.AddRange(Items.GenerateOccurrences(item));
						}

					OnNewItems(new ItemEventArgs<TItem>(addedItems));
				}
				else
					if (eventArg != null)
					{	// remove unmodified items
						var removedItems = new List<TItem>(eventArg.Items);
						foreach (var item in eventArg.Items)
							if (item.Type == RecurringItemType.Recurring)
							{
								if (invalidatedRecurrence)
									Items.ResetOccurrences(item);
								else
									removedItems.AddRange(Items.GenerateOccurrences(item));
							}

						OnRemoveItems(new ItemEventArgs<TItem>(removedItems));
					}
			}
		}
		#endregion
		#endregion Handlers

		#region Binding (IDataFilter)

		public override TItemCollection GetFilteredItems(QueryDefinition query)
		{
			TItemCollection collection = base.GetFilteredItems(query);
			// The filtered collection reuses this collection's boundaries and occurrence count, so
			// recurring items expand over the same range.
			collection.Boundaries = Items.Boundaries;
			collection.OccurrenceCount = Items.OccurrenceCount;
			return collection;
		}

		public override IItemCollectionView<TItem> CreateView(IUIDispatcher dispatcher, SortField sortOrder)
		{
			// The view is created before Synchronize is called; the overload below differs only in
			// taking a comparer instead of a sort field.
			IItemCollectionView<TItem> view = new ScheduleItemCollectionView<TItem, TFolder, TItemCollection>(this, dispatcher, sortOrder);
			Synchronize();
			return view;
		}

		public IItemCollectionView<TItem> CreateView(IUIDispatcher dispatcher, IComparer<TItem> comparer)
		{
			IItemCollectionView<TItem> view = new ScheduleItemCollectionView<TItem, TFolder, TItemCollection>(this, dispatcher, comparer);
			Synchronize();
			return view;
		}
		#endregion Binding (IDataFilter)
	}
}
