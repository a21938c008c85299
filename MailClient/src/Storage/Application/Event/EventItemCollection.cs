/*
 * Binds event items to the event repository and the Event folder type for the
 * ScheduleItemCollection base. It supplies factories for stored events and recurrence instances, a
 * free/busy view, and add and remove entry points that take IScheduleObject.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using MailClient.Storage.Data;
using MailClient.Schedule.Freebusy;
using MailClient.Schedule.Event;
using MailClient.Storage.Application.Schedule;
using MailClient.Schedule;

namespace MailClient.Storage.Application.Event
{
    /// <summary>
    /// Collection of events in a folder
    /// </summary>
    public class EventItemCollection : ScheduleItemCollection<EventItem>
    {
        internal EventItemCollection(Folder folder)
            : base(folder, FolderType.Event, RepositoryFactory.EventRepository)
        {
        }

        protected internal override EventItem CreateItemObject(IScheduleRepositoryItem storageItem)
        {
            // The owning folder is looked up from the stored FolderId rather than taken from this
            // collection's folder.
            return new EventItem(Folder.GetFolderObjectByOid(storageItem.FolderId), storageItem);
        }
		
        protected internal override EventItem CreateVirtualObject(EventItem parentItem, DateTime recurrenceId)
        {
            // A recurrence instance comes from its parent, keyed by recurrenceId and taking the
            // parent's StartTimeZone.
            return new EventItem(parentItem, recurrenceId, parentItem.StartTimeZone);
        }

        public IFreebusyInfo FreebusyInformation
        {
            // Builds a new FreebusyInfo over this collection on every read.
            get	{ return new FreebusyInfo( this ); }
        }

        #region IEventItemCollection Members

        public override void AddScheduleObject(IScheduleObject item)
        {
            // The as-cast passes null to the EventItem constructor when the object isn't an
            // IEvent.
            Add(new EventItem(item as IEvent));
        }

        public override void RemoveScheduleObject(IEnumerable<IScheduleObject> items)
        {
            List<EventItem> itemsToRemove = new List<EventItem>();
            foreach (var item in items)
            {
                // Entries that aren't EventItem become null in the list.
                itemsToRemove.Add(item as EventItem);
            }

            RemoveRange(itemsToRemove, false);
        }

        public override void RemoveScheduleObject(IScheduleObject item)
        {
            // Routes the single item through the batch overload as a one-element array.
            RemoveScheduleObject(new IScheduleObject[]{item});
        }
        #endregion
    }
}
