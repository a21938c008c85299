using System.Collections.Generic;
using MailClient.Categories;
using MailClient.Storage.Data;
using CategoryRelation = MailClient.Storage.Data.CategoryRelation;

namespace MailClient.Storage.Application.Categories
{
	/// <summary>
	/// Wraps the category relations of an item as application items, caching one wrapper per
	/// relation so repeated enumeration returns the same objects.
	/// </summary>
	public class ItemCategoryRelationsCollection<TItem, TStorageItem> : DependentItemCollection<ICategoryRelation, TItem, TStorageItem>
		where TItem : Item<TItem, TStorageItem>, ICategoriesItem, new()
		where TStorageItem : IRepositoryItemWithFolder, IRepositoryItemWithAccount, ISynchronizableRepositoryItem, ICategorizableRepositoryItem
	{
		public ItemCategoryRelationsCollection(TItem parentItem)
			: base(parentItem)
		{
		}

		/// <summary>
		/// The relations of the item's data object, which the collection wraps.
		/// </summary>
		protected virtual ICollection<CategoryRelation> DataRelations
		{
			get { return parentItem.DataObject.CategoryRelations; }
		}

		public override int Count
		{
			get { return DataRelations.Count; }
		}

		public override IEnumerator<ICategoryRelation> GetEnumerator()
		{
			// The list is copied so the data collection can change while the loop runs.
			foreach (CategoryRelation relation in new List<CategoryRelation>(DataRelations))
			{
				ICategoryRelation relationItem;

				if (!items.TryGetValue(relation, out relationItem))
				{
					relationItem = new CategoryRelationItem<TItem, TStorageItem>(relation, parentItem);

					items[relation] = relationItem;
				}

				yield return relationItem;
			}
		}

		protected override ICategoryRelation CreateApplicationItem(ICategoryRelation item)
		{
			return new CategoryRelationItem<TItem, TStorageItem>(item, parentItem);
		}
	}
}
