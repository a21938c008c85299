using System.Collections.Generic;
using MailClient.Categories;
using MailClient.Storage.Application.Categories;
using MailClient.Storage.Data;
using CategoryRelation = MailClient.Storage.Data.CategoryRelation;

namespace MailClient.Storage.Application.Schedule
{
	/// <summary>
	/// The category relations of an event or task. An occurrence that is not stored yet shows
	/// the relations of its series, and takes copies of them when it is stored.
	/// </summary>
	public class ScheduleCategoryRelationCollection<TItem> : ItemCategoryRelationsCollection<TItem, IScheduleRepositoryItem>
		where TItem : ScheduleItem<TItem>, new()
	{
		public ScheduleCategoryRelationCollection(TItem parentItem)
			: base(parentItem)
		{
		}

		protected override ICollection<CategoryRelation> DataRelations
		{
			get
			{
				// An item that has a parent but no DataObject yet is an occurrence not yet stored.
				if (parentItem.parentItem != null && parentItem.DataObject == null)
					return parentItem.parentItem.DataObject.CategoryRelations;
				return parentItem.DataObject.CategoryRelations;
			}
		}

		/// <summary>
		/// Copies the series' relations to the newly stored occurrence and repoints each cached
		/// wrapper to its copy. It relies on AddCategoryRelation returning the new relations in the
		/// order of the series' list.
		/// </summary>
		internal void SetupRepository()
		{
			lock (parentItem.parentItem.DataObject.InstanceLock)
			{
				List<CategoryRelation> seriesRelations = new List<CategoryRelation>(parentItem.parentItem.DataObject.CategoryRelations);

				int i = 0;
				foreach (CategoryRelation newRelation in parentItem.DataObject.AddCategoryRelation(seriesRelations))
				{
					ICategoryRelation wrappedItem;
					if (items.TryGetValue(seriesRelations[i++], out wrappedItem))
						(wrappedItem as CategoryRelationItem<TItem, IScheduleRepositoryItem>).dataObject = newRelation;
				}
			}
		}
	}
}
