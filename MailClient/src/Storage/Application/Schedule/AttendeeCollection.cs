/*
 * Exposes the attendees of a schedule item as IAttendee wrappers, cached in items and keyed by the
 * underlying Attendee. While the item has a parent but no data object yet, Count and enumeration
 * read the parent's attendees instead. SetupRepository later copies the parent's attendees into
 * the item's own data object and moves the cached wrappers onto the new copies.
 */
using System.Collections.Generic;
using MailClient.Schedule.Attendee;
using MailClient.Storage.Data;

namespace MailClient.Storage.Application.Schedule
{
	public class AttendeeCollection<TItem> : DependentItemCollection<IAttendee, TItem, IScheduleRepositoryItem> where TItem : ScheduleItem<TItem>, new()
	{
		public AttendeeCollection(TItem parentItem) : base(parentItem) {}

		public override int Count
		{
			get
			{
				if (this.parentItem.parentItem != null && this.parentItem.DataObject == null) // Elements of an newly added but not yet saved object have a parent.
				{
					return parentItem.parentItem.Attendees.Count;
				}
				else
				{
					return parentItem.DataObject.Attendees.Count;
				}
			}
		}

		public override IEnumerator<IAttendee> GetEnumerator() 
		{
			ICollection<Attendee> attendees;
			if (this.parentItem.parentItem != null && this.parentItem.DataObject == null) // Elements of an newly added but not yet saved object have a parent.
			{
				// Snapshots the source list, so later changes to it do not disturb this
				// enumeration.
				attendees = new List<Attendee>(parentItem.parentItem.DataObject.Attendees);
			}
			else
			{
				attendees = new List<Attendee>(parentItem.DataObject.Attendees);
			}
			
			foreach(Attendee item in attendees) {
				IAttendee wrappedItem;
				// Locks the same data object whose attendee list was read, so wrapper creation
				// never races with other users of that object.
				lock(this.parentItem.parentItem == null ? this.parentItem.DataObject.InstanceLock : this.parentItem.parentItem.DataObject.InstanceLock) {
					if(!this.items.TryGetValue(item, out wrappedItem)) {
						wrappedItem = new Attendee<TItem>(item, this.parentItem);
						this.items[item] = wrappedItem;
					}
				}
			}

			// Yields in a second pass, outside the lock, so the lock is never held while the
			// caller runs between items.
			foreach(Attendee item in attendees) {
				yield return this.items[item];				
			}
		}

		protected override IAttendee CreateApplicationItem(IAttendee item)
		{
			return new Attendee<TItem>(item, this.parentItem);
		}

		internal void SetupRepository() 
		{
			lock(this.parentItem.parentItem.DataObject.InstanceLock) {
				using(IEnumerator<Attendee> pie = this.parentItem.parentItem.DataObject.Attendees.GetEnumerator()) {
					// pie advances once for each attendee returned, which pairs each new copy with
					// the parent attendee at the same position. A cached wrapper for that parent
					// attendee then points at the copy.
					foreach(Attendee newAttendee in this.parentItem.DataObject.AddAttendee(this.parentItem.parentItem.DataObject.Attendees)) {
						pie.MoveNext();
						IAttendee wrappedItem;
						if(this.items.TryGetValue(pie.Current, out wrappedItem)) {
							(wrappedItem as Attendee<TItem>).dataObject = newAttendee;
						}
					}
				}
			}
		}
	}
}
