/*
 * Specializes the item folder for schedule items that carry recurrence data, and forbids renaming,
 * moving or deleting any folder whose Type is not Undefined. When the collection's ExpandingMode
 * is on, the repository handlers are replaced so that recurring master items drive the
 * collection's occurrence maintenance instead of being listed directly. Single items and
 * overridden occurrences pass through as ordinary additions and refreshes. In every other mode the
 * base handlers run unchanged. Removing and removed notifications still share removedItemsStack
 * with the same push-then-pop pairing as the base folder.
 */
using System;
using System.Collections.Generic;
using MailClient.Storage.Application.Schedule;
using MailClient.Storage.Data;
using MailClient.Recurrence;
using MailClient.Data.QueryObjects;


namespace MailClient.Storage.Application.Recurrence
{
  public abstract partial class ScheduleItemFolder<TItem, TFolder, TItemCollection> :
    ItemFolder<TItem, TFolder, TItemCollection, ScheduleFolderType, IScheduleRepositoryItem>
    where TItem : ScheduleItem<TItem, TFolder, TItemCollection>
    where TFolder : ScheduleItemFolder<TItem, TFolder, TItemCollection>
    where TItemCollection : ScheduleItemCollection<TItem, TFolder, TItemCollection>
  {
    internal ScheduleItemFolder(IFolder folder)
      : base(folder)
    {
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
        // A special folder keeps its name; renaming it throws an OperationException.
        if (Type != ScheduleFolderType.Undefined)
        {
          throw new MailExceptions.OperationException(MailClient.Resources.Storage.Application.Schedule.CannotRenameSpecialFolders);
        }

        else
          base.Name = value;
      }
    }

    /// <summary>
    /// Moves schedule folder to another place. Throws an exception if a folder is special.
    /// </summary>
    /// <param name="destinationFolder">The folder to move to</param>
    public override void Move(Folder destinationFolder)
    {
      if (Type != ScheduleFolderType.Undefined)
      {
        throw new MailExceptions.OperationException(MailClient.Resources.Storage.Application.Schedule.CannotMoveSpecialFolder);
      }
      base.Move(destinationFolder);
    }
    /// <summary>
    /// Delete a schedule folder. Throws an exception if a folder is special.
    /// </summary>
    public override void Delete()
    {
      if (Type != ScheduleFolderType.Undefined)
      {
        throw new MailExceptions.OperationException(MailClient.Resources.Storage.Application.Schedule.CannotDeleteSpecialFolders);
      }
      base.Delete();
    }

    /// <summary>
    /// Add virtual occurences 
    /// </summary>
    protected override void repository_AddedItems(object sender, ItemEventArgs<IScheduleRepositoryItem> e)
    {
      // Single items are reported as new items. Recurring items update the collection's
      // occurrences instead. Overridden occurrences are refreshed with the property "type". Empty
      // lists raise nothing, because the On* methods skip them.
      if (Items.ExpandingMode == true)
      {
        List<TItem> filteredItems = FilterMembers(e.Items);
        if (filteredItems != null)
        {
          List<TItem> newItems = new List<TItem>();
          List<TItem> overriddenItems = new List<TItem>();
          foreach (TItem item in filteredItems)
          {
            switch (item.Type)
            {
              // origin event
              case RecurringItemType.Single:
                newItems.Add(item);
                break;
              case RecurringItemType.Recurring:
                Items.UpdateOccurrences(item, true);
                break;
              // virtual occurrence            
              case RecurringItemType.Overriden:
                overriddenItems.Add(item);
                break;
            }
          }
          OnNewItems(new ItemEventArgs<TItem>(newItems));
          OnRefreshItems(new ItemPropertyChangedEventArgs<TItem>(overriddenItems, new string[] { "type" }));
        }
      }
      else
      {
        base.repository_AddedItems(sender, e);
      }

    }

    /// <summary>
    /// Remove parent event and virtual occurrences
    /// Add a virtual occurrence (for an overridden occurrence) and a new event if it has moved from another collection.
    /// </summary>
    protected override void repository_ModifiedItems(object sender, ItemPropertyChangedEventArgs<IScheduleRepositoryItem> e)
    {
      // A "type" change removes items that are now recurring and adds items that are now single.
      // An "exceptionRecurrenceIds" change removes any existing occurrence for each exception
      // date. RemovingItems and RemoveItems are then raised back to back, with no stack involved.
      if (Items.ExpandingMode == true)
      {
        List<TItem> filteredItems = FilterMembers(e.Items);
        if (filteredItems != null)
        {

          List<TItem> removedItems = new List<TItem>();
          List<TItem> newItems = new List<TItem>();
          if (e.PropertyNames.Contains("type"))
          {
            // remove recurring event
            foreach (TItem item in filteredItems)
            {
              switch (item.Type)
              {
                case RecurringItemType.Recurring:
                  removedItems.Add(item);
                  break;
                case RecurringItemType.Single:
                  newItems.Add(item);
                  break;
              }
            }
          }
          if (e.PropertyNames.Contains("exceptionRecurrenceIds"))
          {
            // remove virtual occurances of a recurring event
            foreach (TItem item in filteredItems)
            {
              foreach (DateTime recurrenceId in item.Recurrence.ExceptionRecurrenceIds)
              {
                TItem virtualTask = Items.GetExistingOccurrence(item, recurrenceId);
                if (virtualTask != null)
                {
                  removedItems.Add(virtualTask);
                }
              }
            }
          }

          OnRemovingItems(new ItemEventArgs<TItem>(removedItems));
          // remove items in current collection
          OnRemoveItems(new ItemEventArgs<TItem>(removedItems));         

          // refresh exeptional occ. on current collection
          if (e.PropertyNames.Contains("exceptionRecurrenceIds") || e.PropertyNames.Contains("overriddenRecurrenceIds"))
          {
            // When exception or overridden recurrence ids change, the collection is told to rework
            // that master's occurrences.
            foreach (TItem item in filteredItems)
            {
              Items.RecurringItemOccurrenceRemoved(item);
            }
          }

          // add  to the collection
          OnNewItems(new ItemEventArgs<TItem>(newItems));
          OnRefreshItems(new ItemPropertyChangedEventArgs<TItem>(filteredItems, e.PropertyNames));
          
        }

        // Decides from the changed property names whether occurrences must be recalculated. The
        // result is passed on together with filteredItems, which may be null at this point.
        bool recalculateOccurrences = ScheduleItem<TItem, TFolder, TItemCollection>.PropertyInvalidatesRecurrence(e.PropertyNames);
        RepositoryItemsMoved(filteredItems, recalculateOccurrences);
      }
      else
      {
        base.repository_ModifiedItems(sender, e);
      }
    }

    protected override void repository_RemovingItems(object sender, ItemEventArgs<IScheduleRepositoryItem> e)
    {
      if (Items.ExpandingMode == true)
      {
        List<TItem> filteredItems = FilterMembers(e.Items);
        if (filteredItems != null)
        {
          ItemEventArgs<TItem> removingItemsEventArgs = new ItemEventArgs<TItem>(filteredItems);
          // Pushed before RecurringItemRemoving runs, and null is pushed when nothing matches, so
          // the pop in repository_RemovedItems always finds its entry.
          removedItemsStack.Push(removingItemsEventArgs);
          // remove parent event
          foreach (TItem item in removingItemsEventArgs.Items)
          {
            if (item.Type == RecurringItemType.Recurring)
            {
              Items.RecurringItemRemoving(item);
            }
          }
          OnRemovingItems(removingItemsEventArgs);
        }
        else
        {
          // push to stack in any case
          removedItemsStack.Push(null);
        }
      }
      else
      {
        base.repository_RemovingItems(sender, e);
      }
    }

    protected override void repository_RemovedItems(object sender, ItemEventArgs<IScheduleRepositoryItem> e)
    {
      if (Items.ExpandingMode == true)
      {
        // Pops the entry pushed by repository_RemovingItems. Recurring masters are removed from
        // the collection's occurrence handling before RemoveItems is raised.
        ItemEventArgs<TItem> removedItemsEventArgs = removedItemsStack.Pop();
        if (removedItemsEventArgs != null)
        {
          foreach (TItem item in removedItemsEventArgs.Items)
          {
            if (item.Type == RecurringItemType.Recurring)
            {
              Items.RecurringItemRemove(item);
            }
          }
          OnRemoveItems(removedItemsEventArgs);
        }
      }
      else
      {
        base.repository_RemovedItems(sender, e);
      }

    }
    public override TItemCollection GetFilteredItems(Query query)
    {
      TItemCollection items = base.GetFilteredItems(query);
      // The filtered collection takes over this collection's boundaries and occurrence count, so
      // its occurrences are expanded the same way.
      items.Boundaries = Items.Boundaries;
      items.OccurrenceCount = Items.OccurrenceCount;
      return items;
    }
    /// <summary>
    /// Derived folders build the item that stands for the occurrence of parentEvent at
    /// recurrenceId.
    /// </summary>
    protected internal abstract TItem CreateVirtualObject(TItem parentEvent, DateTime recurrenceId); 
  }
}
