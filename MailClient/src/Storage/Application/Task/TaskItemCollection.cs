/*
 * Adapts the schedule item collection to tasks. A recurring task is shown as one occurrence at a
 * time: the occurrence count is fixed at 1 in the constructor, its setter throws, and when an
 * occurrence is removed the first newly generated one is raised through a remove-then-add event
 * pair. Generic schedule objects are wrapped in TaskItem when added and cast back to TaskItem when
 * removed.
 */
using System;
using System.Collections.Generic;
using MailClient.Storage.Application.Schedule;
using MailClient.Storage.Data;
using MailClient.Tasks;
using MailClient.Schedule.Task;
using MailClient.Schedule;
using MailClient.Resources.Storage.Application;

namespace MailClient.Storage.Application.Task
{
	public class TaskItemCollection : ScheduleItemCollection<TaskItem>
	{
		internal TaskItemCollection(Folder folder) :
			base(folder, FolderType.Task, RepositoryFactory.TaskRepository)
        {
            //this property does not apply to tasks
            occurrenceCount = 1;
        }

		protected internal override TaskItem CreateItemObject(IScheduleRepositoryItem storageItem)
        {
            return new TaskItem(Folder.GetFolderObjectByOid(storageItem.FolderId), storageItem);
        }

        protected internal override TaskItem CreateVirtualObject(TaskItem parentItem, DateTime recurrenceId)
        {
            // A virtual occurrence takes its parent's start time zone and is identified by its
            // recurrence ID.
            return new TaskItem(parentItem, recurrenceId, parentItem.StartTimeZone);
        }

        public override int OccurrenceCount
        {
            get
            {
                return base.OccurrenceCount;
            }
            set
            {
                throw new InvalidOperationException(MailClient.Resources.Storage.Application.Task.CannotChangeOccurence);
            }
        }

        internal override void RecurringItemOccurrenceRemoved(object sender, TaskItem item)
        {
            // Only items tracked as recurring are handled; any other item is ignored.
            if (recurringItemsList.ContainsKey(item))
            {
                List<TaskItem> itemsList = GenerateOccurrences(item);
                if (itemsList.Count > 0)
                {
                    // Only the first generated occurrence is raised, as removed and then as new;
                    // if GenerateOccurrences returns an empty list, no event is raised.
                    TaskItem[] firstOccurrence = new TaskItem[] { itemsList[0] };
                    OnRemoveItems(sender, new ItemEventArgs<TaskItem>(firstOccurrence));
                    OnNewItems(sender, new ItemEventArgs<TaskItem>(firstOccurrence));
                }
            }
        }

        public override void AddScheduleObject(IScheduleObject item)
        {
            Add(new TaskItem(item as ITask));
        }

        public override void RemoveScheduleObject(IEnumerable<IScheduleObject> items)
        {
            List<TaskItem> itemsList = new List<TaskItem>();
            foreach (IScheduleObject item in items)
            {
                // Any item that is not a TaskItem becomes a null entry in the list.
                itemsList.Add(item as TaskItem);
            }

            RemoveRange(itemsList, false);
        }

        public override void RemoveScheduleObject(IScheduleObject item)
        {
            // The single-item overload wraps the item in a one-element array and delegates to the
            // batch overload.
            RemoveScheduleObject(new IScheduleObject[] { item });
        }
	}
}
