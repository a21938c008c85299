/*
 * Calendar event item built on the shared schedule item base. It tags itself for the attachment
 * and category subsystems and adds event-specific sort keys. The constructors only forward to the
 * base: for occurrences of a recurring parent, stored repository items, fresh items and copies of
 * another event.
 */
using System;
using MailClient.Attachments;
using MailClient.Categories;
using MailClient.Entity;
using MailClient.ObjectModel;
using MailClient.Schedule;
using MailClient.Schedule.Event;
using MailClient.Storage.Application.Categories;
using MailClient.Storage.Application.Schedule;
using MailClient.Storage.Data;
using MailClient.Storage.Query;

namespace MailClient.Storage.Application.Event
{
	public class EventItem : ScheduleItem<EventItem>, IEvent, ICategoriesItem
	{
		internal EventItem(EventItem parentItem, DateTime recurrenceId, MailClient.TimeZone.TimeZoneInfo recurrenceIdTimeZone)
			: base(parentItem, recurrenceId, recurrenceIdTimeZone)
		{ }

		internal EventItem(Folder folder, IScheduleRepositoryItem storageItem)
			: base(folder, storageItem)
		{ }

		public EventItem()
		{ }

		public EventItem(IEvent item, string uniqueId, string versionId)
			: base(item, uniqueId, versionId)
		{ }

		/// <summary>
		/// Passes null for both identifiers, unlike the three-argument copy constructor.
		/// </summary>
		public EventItem(IEvent task)
			: base(task, null, null)
		{ }

		public override AttachmentsItemType AttachmentsItemType
		{
			get { return AttachmentsItemType.Event; }
		}

		public override CategoryParentTypes CategoryParentType
		{
			get { return CategoryParentTypes.Calendar; }
		}

		public override IComparable GetKeyFromObject(SortField field)
		{
			// With no sort field, the item's string form serves as the key; fields not matched
			// below go to the base class.
			if (field == null)
				return ToString();

			if (field.Expression.Equals(EventSort.HasAttachments.Expression))
				return HasAttachments;

			if (field.Expression.Equals(EventSort.HasReminder.Expression))
				return HasReminder;

			if (field.Expression.Equals(EventSort.Category.Expression))
				return CategorySort.GetCategorySortKey(Categories);

			return base.GetKeyFromObject(field);
		}
	}
}
