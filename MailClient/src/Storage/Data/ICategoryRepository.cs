/*
 * Storage contract for categories and for the relations that attach them to categorizable items.
 * Relations can be added, loaded, counted, modified, removed and stored per parent item. Adding,
 * removing and modifying each have a paired pair of events. Two lookups return the oids of the
 * parents linked to given relations or to given categories.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MailClient;
using MailClient.Storage.Application;
using MailClient.Storage.Data.Kernel;

namespace MailClient.Storage.Data
{
	public interface ICategoryRepository : IRepository<ICategoryRepositoryItem>, IRepositoryBase, IDisposable
	{
		IEnumerable<CategoryRelation> AddRelation(ICategorizableRepositoryItem parentItem, IEnumerable<CategoryRelation> items, ICollection<CategoryRelation> targetList);

		CategoryRelationList LoadRelations(ICategorizableRepositoryItem parentItem);

		int GetRelationsCount(ICategorizableRepositoryItem parentItem);

		void ModifyRelation(ICategorizableRepositoryItem parentItem, IEnumerable<CategoryRelation> items, IEnumerable<string> propertyNames);

		void RemoveRelations(IEnumerable<CategoryRelation> relations);

		void RemoveItemRelations<TItem>(IEnumerable<TItem> items) where TItem : ICategorizableRepositoryItem;
		
		void StoreRelations(ICategorizableRepositoryItem storedItem, IEnumerable<CategoryRelation> relations);

		/// <summary>
		/// The adding and added events carry the parent items, while the removing, removed,
		/// modifying and modified events carry the relations themselves.
		/// </summary>
		event EventHandler<ItemEventArgs<ICategorizableRepositoryItem>> AddingRelations;

		event EventHandler<ItemEventArgs<ICategorizableRepositoryItem>> AddedRelations;

		event EventHandler<ItemEventArgs<CategoryRelation>> RemovingRelations;

		event EventHandler<ItemEventArgs<CategoryRelation>> RemovedRelations;

		event EventHandler<ItemPropertyChangedEventArgs<CategoryRelation>> ModifyingRelations;

		event EventHandler<ItemPropertyChangedEventArgs<CategoryRelation>> ModifiedRelations;

		/// <summary>
		/// parentType limits the returned oids to one kind of parent.
		/// </summary>
		IList<ulong> GetParentOidsForRelations(ICollection<CategoryRelation> relations, Categories.CategoryParentTypes parentType);

		IList<ulong> GetParentOidsForCategories(ICollection<ICategoryRepositoryItem> categories, Categories.CategoryParentTypes parentType);
	}
}
