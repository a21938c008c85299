/*
 * Keeps a collection of stored schedule items and, when Boundaries holds at least one interval,
 * presents a different view of it. In that view each recurring item is replaced by its occurrences
 * inside those intervals, and overridden instances take the place of the matching generated
 * occurrences. The view is built from three static dictionaries that every collection with the
 * same TItem shares. Each dictionary maps a recurring item to its occurrence objects, keyed by
 * recurrence date and held by weak references. GenerateOccurrences fills the dictionaries, and the
 * reset and removal paths move entries into the modified and deleted dictionaries. The static
 * repository completion handlers drop those entries again. Remove, copy and move calls group
 * records by source folder and let each folder's synchronizer act before the repository is
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using nTimeZoneInfo = MailClient.TimeZone.TimeZoneInfo;
using ResTexts = MailClient.Resources.Storage.Application.Schedule;
using MailClient.Storage.Data;
using MailClient.Storage.Data.SQLite;
using MailClient.Storage.Query;
using MailClient.Storage.Synchronization;
using MailClient.Schedule;
using MailClient.Schedule.Recurrence;
using MailClient.Schedule.Itip;
using MailClient.Storage.Application.Categories;
using MailClient.Categories;

namespace MailClient.Storage.Application.Schedule
{
	/// <summary>
	/// TItem must derive from ScheduleItem of itself and have a parameterless constructor. Static
	/// fields here therefore exist once per closed TItem type, not once per folder.
	/// </summary>
	public abstract class ScheduleItemCollection<TItem> : ItemCollection<TItem, IScheduleRepositoryItem>,
														  ItipStore, ICategoriesItemCollection
		where TItem : ScheduleItem<TItem>, new()
	{
		internal static Dictionary<TItem, Dictionary<DateTime, WeakReference>> recurringItemsList =
			new Dictionary<TItem, Dictionary<DateTime, WeakReference>>();

		internal static Dictionary<TItem, Dictionary<DateTime, WeakReference>> modifiedRecurringItemsList =
			new Dictionary<TItem, Dictionary<DateTime, WeakReference>>();

		internal static Dictionary<TItem, Dictionary<DateTime, WeakReference>> deletedRecurringItemsList =
			new Dictionary<TItem, Dictionary<DateTime, WeakReference>>();

		protected TimeInterval[] boundaries = null;

		protected readonly ICategoryRepository categoryRepository;

		protected internal abstract TItem CreateVirtualObject(TItem parentEvent, DateTime recurrenceId);

		public abstract void AddScheduleObject(IScheduleObject item);

		public abstract void RemoveScheduleObject(IEnumerable<IScheduleObject> items);

		public abstract void RemoveScheduleObject(IScheduleObject item);

		protected int occurrenceCount = Int32.MaxValue;

		internal ScheduleItemCollection(Folder folder, FolderType resourceType,
										IRepository<IScheduleRepositoryItem> repository)
			: base(folder, resourceType, repository)
		{
			// The category repository is taken from the factory once, at construction, and is only
			// handed out through CategoryRepository and used nowhere else in this class.
			categoryRepository = RepositoryFactory.CategoryRepository;

			// These handlers are static because they only touch the static occurrence
			// dictionaries. They find the owning folder collection for each record themselves,
			// through the record's FolderId.
			repository.RemoveComplete += repository_RemoveComplete;
			repository.ModifyComplete += repository_ModifyComplete;
		}

		public ICategoryRepository CategoryRepository
		{
			get
			{
				return categoryRepository;
			}
		}

		#region SortedItemCollection<TItem> Members

		public override int Count
		{
			get
			{
				// In expanding mode the count is the length of the fully expanded list. For
				// example, one daily recurring item plus two single items, with boundaries
				// covering seven days and no limit, gives 9. Getting the count therefore costs a
				// full expansion.
				if (ExpandingMode)
				{
					// For virtual recurring item container, only count covered recurrences
					Synchronize();

					return GetItemList().Count;
				}
				else
				{
					return base.Count;
				}
			}
		}

		public override bool Contains(TItem folderItem)
		{
			// Occurrences are generated objects tracked only through weak references and have no
			// stored record of their own, so membership is decided by their parent.
			if (folderItem.Type == RecurringItemType.Occurrence)
			{
				return base.Contains(folderItem.ParentItem as TItem);
			}
			else
			{
				return base.Contains(folderItem);
			}
		}

		public override bool RemoveRange(IEnumerable<TItem> items)
		{
			// The public overload always runs the scheduling step. The protected overload lets a
			// caller skip it.
			return RemoveRange(items, true);
		}

		public override bool Remove(TItem item)
		{
			return RemoveRange(new TItem[] { item });
		}

		protected bool RemoveRange(IEnumerable<TItem> items, bool performScheduling)
		{
			// Scheduling runs for every item before any storage change, so it sees the items as
			// they were before removal.
			if (performScheduling)
			{
				foreach (TItem item in items)
				{
					item.SchedulingUpdateOnRemove();
					item.PerformScheduling();
				}
			}

			// All repository removals for every source folder happen inside this one event scope.
			using (EventScope scope = new EventScope())
			{
				// Items can come from several folders, and each folder's own collection and
				// synchronizer must handle its records, so data objects are grouped per folder.
				Dictionary<Folder, List<IScheduleRepositoryItem>> map =
							new Dictionary<Folder, List<IScheduleRepositoryItem>>();

				List<IScheduleRepositoryItem> itemList;

				lock (recurringItemsList)
				{
					/* Create list of folders and folder items which need
					 * removing */
					foreach (TItem item in items)
					{
						// Occurrences have no stored record. Removing one is expressed further
						// down by adding its date to the parent's exception list instead.
						if (item.Type != RecurringItemType.Occurrence)
						{
							itemList = null;
							if (!map.ContainsKey(item.Folder))
							{
								map[item.Folder] = itemList =
												   new List<IScheduleRepositoryItem>();
							}
							else
							{
								itemList = map[item.Folder];
							}

							itemList.Add(item.DataObject);

							if (item.Type == RecurringItemType.Recurring)
							{
								// Gathers the stored child records of a recurring item so they are
								// removed together with it. Records with the Deleted flag set are
								// left out of this query, as the comment inside it notes.
								foreach (IScheduleRepositoryItem dataItem in
											itemRepository.Find(
												new QueryDefinition(new BooleanQuery(true, new QueryCondition[] {
													new FieldQuery("parent",
														Convert.ToString(item.DataObject.Oid, CultureInfo.InvariantCulture),
														FieldQuery.QueryMatchType.Equal),
													// Divergent exceptions are removed through their recurring object
													new NotQuery(new FieldQuery("flags",
														Convert.ToString((long)ScheduleObjectFlags.Deleted,
														CultureInfo.InvariantCulture),
														FieldQuery.QueryMatchType.BitAnd))
													})))
									   )
								{
									itemList.Add(dataItem);
								}
							}
						}
					}

					/* Search recurring items in item list */
					List<IRecurringItem> recurringItemList = new List<IRecurringItem>();

					// Recurring items in this call are collected so that their occurrences and
					// overridden instances in the same call are not also turned into exceptions,
					// since the whole series is going anyway.
					foreach (TItem item in items)
					{
						if (item.Type == RecurringItemType.Recurring)
						{
							recurringItemList.Add((IRecurringItem) item);
						}
					}

					/* For every item check spool for reccuring parent and exceptions */
					foreach (TItem item in items)
					{
						// Items without a parent, such as single and recurring items, pass this
						// test but are neither occurrence nor overridden, so nothing below changes
						// for them.
						if (item.ParentItem == null || !recurringItemList.Contains(item.ParentItem))
						{
							bool isException = item.Type == RecurringItemType.Occurrence ||
											   item.Type == RecurringItemType.Overriden;

							bool isProxied = item.Type == RecurringItemType.Overriden;

							if (isException)
							{
								// BeginUpdate is paired with the EndUpdate further down, and both
								// happen only for overridden instances. Plain occurrences change
								// the parent's exception list without that bracket.
								if (isProxied)
								{
									((Item<TItem, IScheduleRepositoryItem>) (item.ParentItem as TItem)).BeginUpdate();
								}
							}

							if (isException)
							{
								// The exception list grows by one. The existing IDs are copied and
								// the removed instance's recurrence ID is appended, converted from
								// its own time zone into the parent's start time zone. For
								// example, a parent with 2 exceptions gets a 3-element array whose
								// last slot is this instance.
								DateTime[] exceptionRecurrenceIds = new DateTime[item.ParentItem.Recurrence.ExceptionRecurrenceIds.Length + 1];
								Array.Copy(item.ParentItem.Recurrence.ExceptionRecurrenceIds, exceptionRecurrenceIds,
										   item.ParentItem.Recurrence.ExceptionRecurrenceIds.Length);
								exceptionRecurrenceIds[exceptionRecurrenceIds.Length - 1] =
											item.RecurrenceIdTimeZone.ConvertTimeToTimeZone(item.RecurrenceId,
																			item.ParentItem.StartTimeZone);

								item.ParentItem.Recurrence.ExceptionRecurrenceIds = exceptionRecurrenceIds;
							}

							if (isProxied)
							{
								TItem recurringItem = item.ParentItem as TItem;
								DateTime[] overriddenRecurrenceIds = recurringItem.Recurrence.OverriddenRecurrenceIds;

								// The converted recurrence ID of the removed overridden instance
								// is dropped from the parent's overridden list. The new array is
								// one shorter. For example, removing the middle of three
								// overridden dates leaves the other two.
								if (overriddenRecurrenceIds.Length > 0)
								{
									DateTime[] newOverIds = new DateTime[overriddenRecurrenceIds.Length - 1];
									int i = 0, j = 0;
									for (; i < overriddenRecurrenceIds.Length; i++)
									{
										if (overriddenRecurrenceIds[i] != item.RecurrenceIdTimeZone.ConvertTimeToTimeZone(item.RecurrenceId, item.ParentItem.StartTimeZone))
										{
											newOverIds[j++] = overriddenRecurrenceIds[i];
										}
									}

									// The remaining overridden IDs are re-sorted before being
									// written back to the parent's recurrence.
									Array.Sort(newOverIds);
									(item.ParentItem as TItem).Recurrence.OverriddenRecurrenceIds = newOverIds;
								}
							}

							if (isException)
							{
								if (isProxied)
								{
									((Item<TItem, IScheduleRepositoryItem>) (item.ParentItem as TItem)).EndUpdate();
								}
							}
						}
					}
				}

				/* Remove items which have not been removed manually */
				foreach (KeyValuePair<Folder, List<IScheduleRepositoryItem>> pair in map)
				{
					// Each source folder's own collection is used, so its synchronizer and
					// repository handle that folder's records.
					ScheduleItemCollection<TItem> resource =
							pair.Key.GetItems<TItem>() as ScheduleItemCollection<TItem>;

					// With no synchronizer, or a result other than RemovePending, the records are
					// removed from the repository at once. RemovePending leaves them in the
					// repository here.
					if ((resource.ItemSynchronizer != null &&
						resource.ItemSynchronizer.Remove(pair.Key, pair.Value) != RemoveResult.RemovePending) ||
						resource.ItemSynchronizer == null)
					{
						resource.itemRepository.Remove<IScheduleRepositoryItem>(scope, pair.Value);
					}
				}
			}

			// The result is true whatever the synchronizer or repository did.
			return true;
		}

		public override void CopyRange(IEnumerable<TItem> items, Folder destinationFolder)
		{
			// A null repository means the source folder was deleted, so the copy is refused before
			// anything is read.
			if (ItemRepository == null)
			{
				throw new MailExceptions.OperationException(ResTexts.FolderHasBeenDeleted);
			}

			// A destination whose data object carries the Deleted flag is refused as well.
			if ((destinationFolder.dataObject.Flags & FolderFlags.Deleted) != 0)
			{
				throw new MailExceptions.OperationException(ResTexts.DestinationFolderHasBeen);
			}

			Dictionary<Folder, List<IScheduleRepositoryItem>> map = new Dictionary<Folder, List<IScheduleRepositoryItem>>();

			List<IScheduleRepositoryItem> itemList;

			/* Create list of folders and folder items which need copying */
			foreach (TItem item in items)
			{
				// Occurrences and overridden instances are never copied on their own. A recurring
				// item's stored child records that are not flagged Deleted are copied together
				// with it through the query below.
				if (item.Type != RecurringItemType.Occurrence && item.Type != RecurringItemType.Overriden)
				{
					itemList = null;
					if (!map.ContainsKey(item.Folder))
					{
						map[item.Folder] = itemList = new List<IScheduleRepositoryItem>();
					}
					else
					{
						itemList = map[item.Folder];
					}

					itemList.Add(item.DataObject);

					if (item.Type == RecurringItemType.Recurring)
					{
						foreach (IScheduleRepositoryItem dataItem in
									ItemRepository.Find(
										new QueryDefinition(new BooleanQuery(true, new QueryCondition[] {
											new FieldQuery("parent",
												Convert.ToString(item.DataObject.Oid, CultureInfo.InvariantCulture),
												FieldQuery.QueryMatchType.Equal),
											// Divergent exceptions are removed through their recurring object
											new NotQuery(new FieldQuery("flags",
												Convert.ToString((long)ScheduleObjectFlags.Deleted,
												CultureInfo.InvariantCulture),
												FieldQuery.QueryMatchType.BitAnd))
											})))
							   )
						{
							itemList.Add(dataItem);
						}
					}
				}
			}

			// New items are built and stored by the destination folder's collection, not by this
			// one.
			ItemCollection<TItem, IScheduleRepositoryItem> resource =
										destinationFolder.GetItems<TItem>() as ItemCollection<TItem, IScheduleRepositoryItem>;

			List<TItem> newItems = new List<TItem>();

			/* Generate new uids, ids and reset owner and parent ids */
			foreach (KeyValuePair<Folder, List<IScheduleRepositoryItem>> pair in map)
			{
				// The source folder's collection is used here only for its synchronizer. The
				// synchronizer receives pairs of (copy, original) data objects.
				ScheduleItemCollection<TItem> deleteResource =
						pair.Key.GetItems<TItem>() as ScheduleItemCollection<TItem>;
				List<RepositoryItemPair<IScheduleRepositoryItem>> itemPairList =
						new List<RepositoryItemPair<IScheduleRepositoryItem>>();

				foreach (IScheduleRepositoryItem innerItem in pair.Value)
				{
					// Each record is copied. An item object is then created around the copy by the
					// destination collection and given a fresh UID with ResetUid.
					IScheduleRepositoryItem copiedDataObject = (IScheduleRepositoryItem) innerItem.Copy();
					itemPairList.Add(
						new RepositoryItemPair<IScheduleRepositoryItem>(
							copiedDataObject, innerItem));

					TItem copiedItem = resource.CreateItemObject(copiedDataObject);
					copiedItem.ResetUid();
					newItems.Add(copiedItem);
				}

				// The source synchronizer is told about the copies before they are added to the
				// destination.
				if (deleteResource.ItemSynchronizer != null)
				{
					deleteResource.ItemSynchronizer.Copy(pair.Key, itemPairList, destinationFolder);
				}
			}

			// All copies from all source folders are stored in the destination in one AddRange
			// call.
			resource.AddRange(newItems);
		}

		public override void Move(TItem item, Folder destinationFolder)
		{
			MoveRange(new TItem[] { item }, destinationFolder);
		}

		public override void MoveRange(IEnumerable<TItem> items, Folder destinationFolder)
		{
			// Moving into the same folder does nothing, and no error is raised.
			if (destinationFolder != folder)
			{
				using (EventScope scope = new EventScope())
				{
					// The whole move runs under this folder's instance lock and inside one event
					// scope.
					lock (folder.instanceLock)
					{
						if (ItemRepository == null)
						{
							throw new MailExceptions.OperationException(ResTexts.FolderHasBeenDeleted2);
						}

						if ((destinationFolder.dataObject.Flags & FolderFlags.Deleted) != 0)
						{
							throw new MailExceptions.OperationException(ResTexts.DestinationFolderHasBeen2);
						}

						Dictionary<Folder, KeyValuePair<List<TItem>, List<IScheduleRepositoryItem>>> map =
									new Dictionary<Folder, KeyValuePair<List<TItem>, List<IScheduleRepositoryItem>>>();

						KeyValuePair<List<TItem>, List<IScheduleRepositoryItem>> val;

						/* Create list of folders and folder items which need moving */
						foreach (TItem item in items)
						{
							// Each folder entry keeps the business objects, which are needed to
							// update Folder, alongside the data objects, which are needed for the
							// repository update.
							if (item.Type != RecurringItemType.Occurrence && item.Type != RecurringItemType.Overriden)
							{
								val = new KeyValuePair<List<TItem> , List<IScheduleRepositoryItem>>();
								if (!map.ContainsKey(item.Folder))
								{
									map[item.Folder] = val =
													   new KeyValuePair<List<TItem>,
													   List<IScheduleRepositoryItem>>(
															new List<TItem>(), new
															List<IScheduleRepositoryItem>());
								}
								else
								{
									val = map[item.Folder];
								}

								val.Key.Add(item);
								val.Value.Add(item.DataObject);

								if (item.Type == RecurringItemType.Recurring)
								{
									// The base enumerator is used so the children arrive as stored
									// item objects, unaffected by expanding mode.
									using (IEnumerator<TItem> enumerator =
										base.GetEnumerator(
											new QueryDefinition(new BooleanQuery(true, new QueryCondition[] {
												new FieldQuery("parent",
													Convert.ToString(item.DataObject.Oid,
													CultureInfo.InvariantCulture),
													FieldQuery.QueryMatchType.Equal),
												// Divergent exceptions are removed through their recurring object
												new NotQuery(new FieldQuery("flags",
													Convert.ToString((long)ScheduleObjectFlags.Deleted,
													CultureInfo.InvariantCulture),
													FieldQuery.QueryMatchType.BitAnd))
												}))))
									{
										while (enumerator.MoveNext())
										{
											TItem dataItem = enumerator.Current;
											val.Key.Add(dataItem);
											val.Value.Add(dataItem.DataObject);
										}
									}
								}
							}
						}

						/* Remove items which has been moved manually */
						foreach (KeyValuePair<Folder, KeyValuePair<List<TItem>, List<IScheduleRepositoryItem>>> pair in map)
						{
							ScheduleItemCollection<TItem> resource =
										pair.Key.GetItems<TItem>() as ScheduleItemCollection<TItem>;

							if (resource.ItemSynchronizer != null)
							{
								// When the synchronizer answers DeleteAndCopy, the items are
								// copied and then removed through this collection's own methods,
								// with scheduling. The data object list is then cleared, so the
								// later repository Modify for this folder updates no records. The
								// business objects still have their Folder reassigned.
								MoveResult result = resource.ItemSynchronizer.Move(pair.Key, pair.Value.Value, destinationFolder);

								// Delete and copy items
								if (result == MoveResult.DeleteAndCopy)
								{
									CopyRange(pair.Value.Key, destinationFolder);
									RemoveRange(pair.Value.Key);

									pair.Value.Value.Clear();
								}
							}
						}

						/* Update item business objects to match the changed folder */
						foreach (KeyValuePair<Folder, KeyValuePair<List<TItem>, List<IScheduleRepositoryItem>>> pair in map)
						{
							// Every moved item gets the destination's Oid as FolderId and the
							// destination as Folder. For recurring items, any cached occurrence
							// objects that are still alive are pointed at the destination too.
							if (pair.Value.Key.Count > 0)
							{
								foreach (TItem item in pair.Value.Key)
								{
									item.DataObject.FolderId = destinationFolder.dataObject.Oid;
									item.Folder = destinationFolder;

									if (item.Type == RecurringItemType.Recurring)
									{
										lock (recurringItemsList)
										{
											Dictionary<DateTime, WeakReference> exceptionList = null;

											if (recurringItemsList.TryGetValue(item, out exceptionList))
											{
												foreach (WeakReference exceptionItem in exceptionList.Values)
												{
													if (exceptionItem != null)
													{
														TItem recurrenceItem;

														if ((recurrenceItem = (exceptionItem.Target as TItem)) != null)
														{
															recurrenceItem.Folder = destinationFolder;
														}
													}
												}
											}
										}
									}
								}

								// Only the "folder" field is written. The write goes through this
								// collection's repository for each source folder's list.
								ItemRepository.Modify<IScheduleRepositoryItem>(scope,
											pair.Value.Value, "folder");
							}
						}
					}
				}
			}
		}

		#endregion

		public TimeInterval[] Boundaries
		{
			get
			{
				return boundaries;
			}
			set
			{
				boundaries = value;
			}
		}

		internal bool ExpandingMode
		{
			get
			{
				// Null or empty boundaries turn expansion off. FindScheduleObject relies on this
				// by assigning an empty array for the duration of its lookup.
				return boundaries != null && boundaries.Length > 0;
			}
		}

		public virtual int OccurrenceCount
		{
			get
			{
				// The default is Int32.MaxValue. It is used as the per-item occurrence cap when a
				// query carries no limit.
				return occurrenceCount;
			}
			set
			{
				occurrenceCount = value;
			}
		}

		#region IEnumerable<TItem> Members

		public override IEnumerator<TItem> GetEnumerator()
		{
			// In expanding mode the enumerator walks a list built in advance. Later changes to the
			// collection are not seen by an enumeration already in progress.
			if (ExpandingMode)
			{
				Synchronize();

				return GetItemList().GetEnumerator();
			}
			else
			{
				return base.GetEnumerator();
			}
		}

		internal override IEnumerator<TItem> GetEnumerator(QueryDefinition customQuery)
		{
			if (ExpandingMode)
			{
				Synchronize();

				return GetItemList(customQuery).GetEnumerator();
			}
			else
			{
				return base.GetEnumerator(customQuery);
			}
		}

		internal override IEnumerator<TItem> GetEnumerator(QueryDefinition customQuery, bool invokeSynchronize)
		{
			if (ExpandingMode)
			{
				// Synchronize runs only when the caller asks for it. The expanded list is built
				// either way.
				if (invokeSynchronize)
				{
					Synchronize();
				}

				return GetItemList(customQuery).GetEnumerator();
			}
			else
			{
				return base.GetEnumerator(customQuery, invokeSynchronize);
			}
		}

		#endregion

		protected List<TItem> GetItemList()
		{
			return GetItemList(null);
		}

		protected List<TItem> GetItemList(QueryDefinition customQuery)
		{
			// Monitor locks are re-entrant for the same thread, so the nested lock on the same
			// dictionary below does not block.
			lock (recurringItemsList)
			{
				List<TItem> itemList = new List<TItem>();

				Dictionary<DateTime, WeakReference> recurrences;

				// With a query limit, the list is capped at Limit entries. Without one, only
				// OccurrenceCount caps each recurring item.
				LimitModifier limiter = customQuery == null ? null : customQuery.Limit;

				using (IEnumerator<TItem> enumerator = customQuery == null ? base.GetEnumerator() : base.GetEnumerator(customQuery))
				{
					lock (recurringItemsList)
					{
						while (enumerator.MoveNext())
						{
							if (enumerator.Current.Type == RecurringItemType.Recurring)
							{
								// A recurring item is replaced by its occurrences, and the item
								// itself is not listed. The cap passed is the room left under the
								// limit. For example, a limit of 10 with 4 entries already listed
								// allows at most 6 occurrences.
								itemList.AddRange(GenerateOccurrences(enumerator.Current, boundaries,
													limiter != null ? limiter.Limit - itemList.Count : OccurrenceCount));
							}
							else if (enumerator.Current.Type == RecurringItemType.Overriden)
							{
								TItem parentItem;

								// The overridden instance's recurrence ID, converted to the
								// parent's start zone, keys into the parent's cache. A generated
								// occurrence already in the list at that date is removed. The
								// cache slot then points at the overridden instance, so later
								// generation reuses it.
								if ((parentItem = (enumerator.Current.ParentItem as TItem)) != null)
								{
									recurrences = GetRecurrencesList(parentItem);

									DateTime recurrenceId = enumerator.Current.RecurrenceIdTimeZone.
											ConvertTimeToTimeZone(enumerator.Current.RecurrenceId,
									parentItem.StartTimeZone);
									if ((recurrences.ContainsKey(recurrenceId)))
									{
										// A null slot makes this overridden instance be skipped
										// entirely.
										if (recurrences[recurrenceId] == null)
										{
											continue;
										}

										if (recurrences[recurrenceId].Target as TItem != null)
										{
											itemList.Remove(recurrences[recurrenceId].Target as TItem);
										}
									}

									recurrences[recurrenceId] = new WeakReference(enumerator.Current);

									if (limiter == null || limiter.Limit > itemList.Count)
									{
										itemList.Add(enumerator.Current);
									}
								}
							}
							else if (enumerator.Current.Type != RecurringItemType.Recurring)
							{
								// This branch takes every remaining type, such as single items,
								// each added only while the limit leaves room.
								if (limiter == null || limiter.Limit > itemList.Count)
								{
									itemList.Add(enumerator.Current);
								}
							}
						}
					}
				}

				return itemList;
			}
		}

		internal void ResetOccurrences(object sender, TItem item)
		{
			// Starts over a recurring item's cached occurrences. The old cache is parked in
			// modifiedRecurringItemsList and the item gets a fresh empty one. The old objects that
			// are still alive and still plain occurrences are then reported as removing and
			// removed.
			lock (recurringItemsList)
			{
				Dictionary<DateTime, WeakReference> invalidatedOccurrences = null;

				if (modifiedRecurringItemsList.ContainsKey(item))
				{
					// The item is already parked from an earlier reset that
					// repository_ModifyComplete has not yet cleared. Its parked set is reported
					// again and the current cache is left alone.
					invalidatedOccurrences = modifiedRecurringItemsList[item];
				}
				// Is new item which initializes dates (don't reset it because added event wasn't called yet)
				else if ((item.DataObject as DbScheduleRepositoryItem).store == null)
				{
					return;
				}
				else
				{
					if (recurringItemsList.ContainsKey(item))
					{
						invalidatedOccurrences = recurringItemsList[item];
						recurringItemsList[item] = new Dictionary<DateTime, WeakReference>();

						modifiedRecurringItemsList.Add(item, invalidatedOccurrences);
					}
					else
					{
						// An item with no cache yet simply gets an empty one. No events are
						// raised, because there was nothing to invalidate.
						recurringItemsList[item] = new Dictionary<DateTime, WeakReference>();
					}
				}

				if (invalidatedOccurrences != null)
				{
					List<TItem> itemList = new List<TItem>();

					foreach (WeakReference reference in invalidatedOccurrences.Values)
					{
						if (reference != null)
						{
							TItem innerItem;

							// Overridden instances in the parked cache are left out of the events.
							if ((innerItem = reference.Target as TItem) != null
								&& innerItem.Type == RecurringItemType.Occurrence)
							{
								itemList.Add(innerItem);
							}
						}
					}

					// Removing is raised before Remove, with the same list, matching the order of
					// the repository notifications.
					OnRemovingItems(sender, new ItemEventArgs<TItem>(itemList));
					OnRemoveItems(sender, new ItemEventArgs<TItem>(itemList));
				}
			}
		}

		internal List<TItem> GenerateOccurrences(TItem item)
		{
			// Uses this collection's own Boundaries and OccurrenceCount.
			return GenerateOccurrences(item, Boundaries, OccurrenceCount);
		}

		internal List<TItem> GenerateOccurrences(TItem item, TimeInterval[] boundaries, int maxElements)
		{
			lock (recurringItemsList)
			{
				List<TItem> exceptionList = new List<TItem>();

				TItem innerItem;

				Dictionary<DateTime, WeakReference> recurrences = GetRecurrencesList(item);

				// A null cache means RecurringItemRemoval has nulled this item's entry, so a
				// series being deleted yields no occurrences.
				if (recurrences == null)
				{
					return new List<TItem>();
				}

				List<DateTime> occurrenceList = item.Recurrence.GenerateOccurrences(boundaries,
				item.Recurrence.OverriddenRecurrenceIds, maxElements, true);

				// A cached object that is still alive is reused, so repeated calls with the same
				// boundaries return the same occurrence instances. A missing or collected one is
				// created with CreateVirtualObject and cached weakly.
				foreach (DateTime recurrenceId in occurrenceList)
				{
					if (recurrences.ContainsKey(recurrenceId))
					{
						if (recurrences[recurrenceId] == null)
						{
							continue;
						}

						innerItem = (recurrences[recurrenceId].Target as TItem);
					}
					else innerItem = null;

					if (innerItem == null)
					{
						innerItem = CreateVirtualObject(item, recurrenceId);
						recurrences[recurrenceId] = new WeakReference(innerItem);

						exceptionList.Add(innerItem);
					}
					else if (innerItem.Type != RecurringItemType.Overriden)
					{
						exceptionList.Add(innerItem);
					}
				}

				return exceptionList;
			}
		}

		internal TItem GetExistingOccurrence(TItem parentItem,
											 DateTime recurrenceId)
		{
			lock (recurringItemsList)
			{
				// Returns null when the parent has no cache, its cache was nulled, the date is
				// unknown, the slot is null or the object has been collected. It never creates an
				// occurrence.
				if ((recurringItemsList.ContainsKey(parentItem)) &&
					(recurringItemsList[parentItem] != null) &&
					(recurringItemsList[parentItem].ContainsKey(recurrenceId)) &&
					(recurringItemsList[parentItem][recurrenceId] != null))
				{
					return (recurringItemsList[parentItem][recurrenceId].Target as TItem);
				}
				else
				{
					return null;
				}
			}
		}

		protected Dictionary<DateTime, WeakReference> GetRecurrencesList(TItem item)
		{
			lock (recurringItemsList)
			{
				Dictionary<DateTime, WeakReference> recurrences;

				// A cache is created on first request. An entry nulled by RecurringItemRemoval is
				// returned as null rather than being replaced.
				if (recurringItemsList.ContainsKey(item))
				{
					recurrences = recurringItemsList[item];
				}
				else
				{
					recurrences = new Dictionary<DateTime, WeakReference>();
					recurringItemsList[item] = recurrences;
				}

				return recurrences;
			}
		}

		internal void RecurringItemRemoving(object sender, TItem item)
		{
			RecurringItemRemoval(sender, item, true);
		}

		internal void RecurringItemRemove(object sender, TItem item)
		{
			RecurringItemRemoval(sender, item, false);
		}

		protected void RecurringItemRemoval(object sender, TItem item, bool removingEvent)
		{
			lock (recurringItemsList)
			{
				Dictionary<DateTime, WeakReference> removedOccurrences = null;

				// This works in two steps. At the Removing event, the cache moves into
				// deletedRecurringItemsList and the live entry is set to null. At the Remove
				// event, the same parked set is found again, so both events report the same
				// objects. repository_RemoveComplete later drops both entries.
				if (deletedRecurringItemsList.ContainsKey(item))
				{
					removedOccurrences = deletedRecurringItemsList[item];
				}
				else if (!deletedRecurringItemsList.ContainsKey(item) && recurringItemsList.ContainsKey(item))
				{
					removedOccurrences = recurringItemsList[item];
					deletedRecurringItemsList.Add(item, removedOccurrences);
					recurringItemsList[item] = null;
				}

				if (removedOccurrences != null)
				{
					List<TItem> itemList = new List<TItem>();
					TItem innerItem;

					// Unlike ResetOccurrences, this reports every live cached object, overridden
					// instances included.
					foreach (WeakReference reference in removedOccurrences.Values)
					{
						if (reference != null)
						{
							if ((innerItem = reference.Target as TItem) != null)
							{
								itemList.Add(innerItem);
							}
						}
					}

					if (removingEvent)
					{
						OnRemovingItems(sender, new ItemEventArgs<TItem>(itemList));
					}
					else
					{
						OnRemoveItems(sender, new ItemEventArgs<TItem>(itemList));
					}
				}
			}
		}

		internal virtual void RecurringItemOccurrenceRemoved(object sender, TItem item)
		{
		}

		protected override void repository_AddedItems(object sender, ItemEventArgs<IScheduleRepositoryItem> e)
		{
			// Outside expanding mode the base class handles everything. Inside it, FilterMembers
			// decides which records belong to this view, and null means none do.
			if (ExpandingMode)
			{
				List<TItem> itemList = FilterMembers(e.Items);

				if (itemList != null)
				{
					List<TItem> newItems = new List<TItem>();
					List<TItem> modifiedItems = new List<TItem>();

					foreach (TItem item in itemList)
					{
						// Single items are reported as new. Recurring items are reported through
						// their generated occurrences only. Other types are not reported.
						if (item.Type == RecurringItemType.Single)
						{
							newItems.Add(item);
						}
						else if (item.Type == RecurringItemType.Recurring)
						{
							newItems.AddRange(GenerateOccurrences(item));
						}
						else if (item.Type == RecurringItemType.Overriden)
						{
							lock (recurringItemsList)
							{
								Dictionary<DateTime, WeakReference> recurrences;

								DateTime recurringItemDate = item.RecurrenceIdTimeZone.ConvertTimeToTimeZone(item.RecurrenceId,
																				item.ParentItem.StartTimeZone);

								// When the parent's cache already holds an entry at this date, the
								// shown occurrence is being replaced, so it is raised as a refresh
								// of "type" rather than as a new item.
								if (recurringItemsList.TryGetValue(item.ParentItem as TItem, out recurrences) &&
									recurrences.ContainsKey(recurringItemDate))
								{
									modifiedItems.Add(item);
								}
								else
								{
									newItems.Add(item);
								}
							}
						}
					}

					// Both events are raised even when their lists are empty.
					OnNewItems(sender, new ItemEventArgs<TItem>(newItems));
					OnRefreshItems(sender, new ItemPropertyChangedEventArgs<TItem>(
						modifiedItems, new string[] { "type" }));
				}
			}
			else
			{
				base.repository_AddedItems(sender, e);
			}
		}

		protected override void repository_ModifiedItems(object sender, ItemPropertyChangedEventArgs<IScheduleRepositoryItem> e)
		{
			if (ExpandingMode)
			{
				// Whether the change touches recurrence rules decides below whether caches are
				// reset.
				bool invalidatedRecurrence = ScheduleItem<TItem>.IsRecurrenceInvalidatingChange(e.PropertyNames);

				List<TItem> itemList = FilterMembers(e.Items);

				if (itemList != null)
				{
					List<TItem> newItems = new List<TItem>();
					List<TItem> removedItems = new List<TItem>();

					// Items that became Recurring go into newItems, which is reported as removed
					// because they are now shown through their occurrences. Items that became
					// Single go into removedItems, which is reported as new.
					if (e.PropertyNames.Contains("type"))
					{
						foreach (TItem item in itemList)
						{
							switch (item.Type)
							{
								case RecurringItemType.Recurring:
									newItems.Add(item);
									break;
								case RecurringItemType.Single:
									removedItems.Add(item);
									break;
							}
						}
					}

					if (e.PropertyNames.Contains("exceptionRecurrenceIds"))
					{
						foreach (TItem item in itemList)
						{
							// Live occurrences at dates now listed as exceptions are added to the
							// list reported as removed.
							foreach (DateTime recurrenceId in item.Recurrence.ExceptionRecurrenceIds)
							{
								TItem virtualItem = GetExistingOccurrence(item, recurrenceId);

								if (virtualItem != null)
								{
									newItems.Add(virtualItem);
								}
							}
						}
					}

					OnRemovingItems(sender, new ItemEventArgs<TItem>(newItems));
					OnRemoveItems(sender, new ItemEventArgs<TItem>(newItems));

					// Because && binds tighter than ||, this runs when exception IDs changed
					// without an invalidating change, or whenever overridden IDs changed.
					if (!invalidatedRecurrence &&
						e.PropertyNames.Contains("exceptionRecurrenceIds") ||
						e.PropertyNames.Contains("overriddenRecurrenceIds")
					)
					{
						foreach (TItem item in itemList)
						{
							RecurringItemOccurrenceRemoved(sender, item);
						}
					}

					OnNewItems(sender, new ItemEventArgs<TItem>(removedItems));

					// Recurring items are taken out of the refresh, since they are not listed
					// themselves in the expanded view.
					List<TItem> refreshedList = new List<TItem>(itemList);

					foreach (TItem innerItem in itemList)
					{
						if (innerItem.Type == RecurringItemType.Recurring)
						{
							refreshedList.Remove(innerItem);
						}
					}

					OnRefreshItems(sender, new ItemPropertyChangedEventArgs<TItem>(refreshedList, e.PropertyNames));
				}

				// This pops modifiedItemsStack. It therefore runs on every expanding-mode
				// modification, even when FilterMembers returned null, to keep that stack
				// balanced.
				RepositoryItemsMoved(sender, itemList, invalidatedRecurrence);
			}
			else
			{
				base.repository_ModifiedItems(sender, e);
			}
		}

		protected override void repository_RemovingItems(object sender, ItemEventArgs<IScheduleRepositoryItem> e)
		{
			// An entry, possibly null, is pushed for every notification. repository_RemovedItems
			// pops exactly one, which keeps nested removals paired.
			if (ExpandingMode)
			{
				List<TItem> itemList = FilterMembers(e.Items);

				if (itemList != null)
				{
					ItemEventArgs<TItem> arg = new ItemEventArgs<TItem>(itemList);
					removedItemsStack.Push(arg);

					foreach (TItem item in arg.Items)
					{
						if (item.Type == RecurringItemType.Recurring)
						{
							// The occurrences of a recurring item are announced as removing before
							// the items themselves.
							RecurringItemRemoving(sender, item);
						}
					}

					OnRemovingItems(sender, arg);
				}
				else
				{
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
			if (ExpandingMode)
			{
				// The popped arguments are the ones pushed by the matching Removing notification,
				// so the same item objects are reported.
				ItemEventArgs<TItem> itemEventArgs = removedItemsStack.Pop();

				if (itemEventArgs != null)
				{
					foreach (TItem item in itemEventArgs.Items)
					{
						if (item.Type == RecurringItemType.Recurring)
						{
							RecurringItemRemove(sender, item);
						}
					}

					OnRemoveItems(sender, itemEventArgs);
				}
			}
			else
			{
				base.repository_RemovedItems(sender, e);
			}
		}

		protected static void repository_RemoveComplete(object sender, ItemEventArgs<IScheduleRepositoryItem> e)
		{
			// Item objects are rebuilt from the data objects to use as keys. Dictionary lookup
			// then depends on TItem's Equals and GetHashCode matching the rebuilt object to the
			// cached key.
			lock (recurringItemsList)
			{
				ItemCollection<TItem, IScheduleRepositoryItem> resource;

				foreach (IScheduleRepositoryItem dataObject in e.Items)
				{
					resource = Folder.GetFolderObjectByOid(dataObject.FolderId).GetItems<TItem>() as
													ItemCollection<TItem, IScheduleRepositoryItem>;
					TItem item = resource.CreateItemObject(dataObject);

					// Both the live entry, which was nulled during removal, and the parked deleted
					// set are dropped, ending the two-step removal.
					recurringItemsList.Remove(item);
					deletedRecurringItemsList.Remove(item);
				}
			}
		}

		protected static void repository_ModifyComplete(object sender, ItemPropertyChangedEventArgs<IScheduleRepositoryItem> e)
		{
			lock (recurringItemsList)
			{
				ItemCollection<TItem, IScheduleRepositoryItem> resource;

				foreach (IScheduleRepositoryItem dataObject in e.Items)
				{
					resource = Folder.GetFolderObjectByOid(dataObject.FolderId).GetItems<TItem>() as
													ItemCollection<TItem, IScheduleRepositoryItem>;
					TItem item = resource.CreateItemObject(dataObject);

					// Clears the parked set, so the next ResetOccurrences for this item starts
					// from its current cache.
					modifiedRecurringItemsList.Remove(item);
				}
			}
		}

		protected void RepositoryItemsMoved(object sender, List<TItem> filteredItems, bool invalidatedRecurrence)
		{
			// The popped arguments are compared with filteredItems. Items only in filteredItems
			// have entered this view, items only in the popped set have left it, and items in both
			// stayed.
			ItemEventArgs<TItem> itemEventArgs = modifiedItemsStack.Pop();

			if (filteredItems != null && itemEventArgs != null)
			{
				List<TItem> addedParentItems = new List<TItem>();

				foreach (TItem parentItem in filteredItems)
				{
					if (!itemEventArgs.Items.Contains(parentItem))
					{
						// An entering recurring item is reset first if its rules changed, and its
						// occurrences are then reported as new. Entering items of other types are
						// not reported here.
						if (parentItem.Type == RecurringItemType.Recurring)
						{
							if (invalidatedRecurrence)
							{
								ResetOccurrences(sender, parentItem);
							}

							addedParentItems.AddRange(GenerateOccurrences(parentItem));
						}

						continue;
					}

					// An item that stayed is regenerated only when its recurrence was invalidated.
					if (invalidatedRecurrence)
					{
						ResetOccurrences(sender, parentItem);
						addedParentItems.AddRange(GenerateOccurrences(parentItem));
					}
				}

				if (addedParentItems.Count > 0)
				{
					OnNewItems(sender, new ItemEventArgs<TItem>(addedParentItems));
				}

				List<TItem> removedParentItems = new List<TItem>();

				foreach (TItem oldItem in itemEventArgs.Items)
				{
					if (!filteredItems.Contains(oldItem))
					{
						removedParentItems.Add(oldItem);

						if (oldItem.Type == RecurringItemType.Recurring)
						{
							// For a leaving recurring item, an invalidating change makes
							// ResetOccurrences raise the removals itself. Otherwise its current
							// occurrences are listed. For example, a series with 5 cached
							// occurrences yields 6 entries.
							if (invalidatedRecurrence)
							{
								ResetOccurrences(sender, oldItem);
							}
							else
							{
								removedParentItems.AddRange(GenerateOccurrences(oldItem));
							}
						}
					}
				}

				if (removedParentItems.Count > 0)
				{
					OnRemoveItems(sender, new ItemEventArgs<TItem>(removedParentItems));
				}
			}
			else
			{
				if (filteredItems != null)
				{
					// With nothing popped, every filtered item is treated as new, together with
					// the occurrences of recurring ones.
					List<TItem> newItems = new List<TItem>(filteredItems);

					foreach (TItem parentItem in filteredItems)
					{
						if (parentItem.Type == RecurringItemType.Recurring)
						{
							if (invalidatedRecurrence)
							{
								ResetOccurrences(sender, parentItem);
							}

							newItems.AddRange(GenerateOccurrences(parentItem));
						}
					}

					OnNewItems(sender, new ItemEventArgs<TItem>(newItems));
				}
				else if (itemEventArgs != null)
				{
					// With no filtered items, every popped item is treated as removed, with
					// occurrences listed unless a reset already reported them.
					List<TItem> removedItems = new List<TItem>(itemEventArgs.Items);

					foreach (TItem parentItem in itemEventArgs.Items)
					{
						if (parentItem.Type == RecurringItemType.Recurring)
						{
							if (invalidatedRecurrence)
							{
								ResetOccurrences(sender, parentItem);
							}
							else
							{
								removedItems.AddRange(GenerateOccurrences(parentItem));
							}
						}
					}

					OnRemoveItems(sender, new ItemEventArgs<TItem>(removedItems));
				}
			}
		}

		#region ItipStore Members

		public IScheduleObject FindScheduleObject(string uid)
		{
			// Setting the boundaries to an empty array changes this collection's shared state
			// during the lookup; the previous boundaries are put back afterwards.
			TimeInterval[] savedBoundaries = Boundaries;
			Boundaries = new TimeInterval[] { };

			try
			{
				// The query matches the UID, a nested condition over the Single and Recurring
				// types, and the absence of the Deleted flag. With expansion off, stored records
				// come back as they are.
				using (IEnumerator<TItem> enumerator = GetEnumerator(
														new QueryDefinition(
															new BooleanQuery(true, new QueryCondition[] {
																new FieldQuery("componentUid", uid),
																new BooleanQuery(false, new QueryCondition[] {
																	new FieldQuery("type", (uint) RecurringItemType.Single),
																	new FieldQuery("type", (uint) RecurringItemType.Recurring) }),
																new NotQuery(new FieldQuery("flags", Convert.ToString((long)ScheduleObjectFlags.Deleted, CultureInfo.InvariantCulture),
																	FieldQuery.QueryMatchType.BitAnd))
															}))))
				{
					while (enumerator.MoveNext())
					{
						// Only the first match is returned. The finally block still restores the
						// boundaries.
						return enumerator.Current;
					}
				}
			}
			finally
			{
				Boundaries = savedBoundaries;
			}

			return null;
		}

		public IScheduleObject FindScheduleObject(string uid, DateTime recurrenceIdUtc)
		{
			// First looks for a stored record, such as an overridden instance, with exactly this
			// UTC recurrence ID.
			TimeInterval[] savedBoundaries = Boundaries;
			Boundaries = new TimeInterval[] { };

			try
			{
				using (IEnumerator<TItem> enumerator = GetEnumerator(
														new QueryDefinition(
														new BooleanQuery(true, new QueryCondition[] {
															new FieldQuery("componentUid", uid), new DateQuery("recurrenceIdUtc", recurrenceIdUtc),
															new NotQuery(
																new FieldQuery("flags", Convert.ToString((long)ScheduleObjectFlags.Deleted, CultureInfo.InvariantCulture),
																FieldQuery.QueryMatchType.BitAnd)
																)}))))
				{
					while (enumerator.MoveNext())
					{
						return enumerator.Current;
					}
				}
			}
			finally
			{
				Boundaries = savedBoundaries;
			}

			TItem parentItem;

			// Otherwise the series is found and its occurrences are generated in a window of one
			// day either side of the requested time. The occurrence whose RecurrenceIdUtc equals
			// it exactly is returned. Occurrences generated here are also cached in the shared
			// dictionary.
			if ((parentItem = (FindScheduleObject(uid) as TItem)) != null)
			{
				foreach (TItem item in GenerateOccurrences(parentItem, new TimeInterval[] { new TimeInterval(recurrenceIdUtc.AddDays(-1), recurrenceIdUtc.AddDays(1)) }, int.MaxValue))
				{
					if (item.RecurrenceIdUtc == recurrenceIdUtc)
					{
						return item;
					}
				}
			}

			return null;
		}

		public IEnumerable<IScheduleObject> FindAll(string uid)
		{
			// Being an iterator, this runs the query only when enumerated. It returns every
			// non-deleted record with the UID, including exceptions, without expansion.
			using (IEnumerator<IScheduleRepositoryItem> enumerator = ItemRepository.Find(
					new QueryDefinition(
					new BooleanQuery(true, new QueryCondition[] {
					new FieldQuery("componentUid", uid),
					new NotQuery(
						new FieldQuery("flags", Convert.ToString((long)ScheduleObjectFlags.Deleted, CultureInfo.InvariantCulture), FieldQuery.QueryMatchType.BitAnd)
						)}))).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IScheduleRepositoryItem repositoryItem = enumerator.Current;
					yield return CreateItemObject(repositoryItem);
				}
			}
		}

		#endregion

		#region ICategoriesItemCollection Members

		public IEnumerable<ICategoriesItem> FindItemsByCategory(CategoryItem category)
		{
			// The repository cast and the category query both run lazily, on the first MoveNext of
			// the returned sequence.
			IScheduleRepository repository = (IScheduleRepository) itemRepository;

			foreach (IScheduleRepositoryItem repositoryItem in repository.FindSchedulesByCategories(category.DataObject))
			{
				yield return CreateItemObject(repositoryItem);
			}
		}

		#endregion
	}
}
