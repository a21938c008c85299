/*
 * Presents a virtual folder whose event, contact and task collections show items drawn from a set
 * of monitored folders and narrowed by a search query. Whenever the folder set or the base query
 * changes, the stored "query" property is rebuilt from the monitored folders' own conditions
 * merged with baseQuery. Adding, removing or re-querying raises new, removing and remove item
 * notifications inside one EventScope, so listeners receive only the change. CreateFilteredFolder
 * makes a child that copies the parent's folders, active folder and query, then follows the parent
 * through weak handlers on its add, remove and active-folder events. The nested collections pass
 * synchronization and item creation to the active folder, and activate or deactivate the monitored
 * folders' collections together with their own.
 */
using System;
using System.Collections.Generic;
using MailClient.Storage.Query;
using MailClient.Storage.Data;
using MailClient.Storage.Application.Contact;
using MailClient.Storage.Application.Event;
using MailClient.Storage.Application.Task;
using System.ComponentModel;
using MailClient.Utils;

namespace MailClient.Storage.Application
{
	public class SearchFolder : Folder
	{

		/// <summary>
		/// Raised by the ActiveFolder setter on a real change, and passed on by filtered children
		/// when their base folder raises it.
		/// </summary>
		public event EventHandler<FolderEventArgs> ChangedActiveFolder;

		/// <summary>
		/// Raised last in AddMonitoredFolder; filtered children and the nested collections
		/// subscribe to it so they can follow the change.
		/// </summary>
		protected event EventHandler<FolderEventArgs> AddedMonitoredFolder;
		protected event EventHandler<FolderEventArgs> RemovedMonitoredFolder;


		/// <summary>
		/// Target for synchronization, account, column config and newly created items; may be null,
		/// in which case AccountFolder and ItemSynchronizer return null.
		/// </summary>
		protected Folder activeFolder;
		private SearchEventItemCollection eventItems;
		private SearchContactItemCollection contactItems;
		private SearchTaskItemCollection taskItems;

		/// <summary>
		/// Monitored folders in insertion order; GetFolderOrder reports positions in this list, and
		/// Contains checks on it keep out duplicates.
		/// </summary>
		protected List<Folder> filteredFolders;
		/// <summary>
		/// Mirrors filteredFolders keyed by the data object's Oid, so Folder_RemoveFolder can test
		/// membership by id.
		/// </summary>
		protected Dictionary<UInt64, Folder> folderIdToFolder;

		/// <summary>
		/// Search query applied on top of the monitored folders' conditions; RebuildBaseQuery
		/// merges it into the stored "query" property.
		/// </summary>
		protected QueryDefinition baseQuery;

		public SearchFolder(FolderType type)
			: base(new Data.Folder(0, "SearchFolder", '/', null, FolderFlags.NoInferiors, null, null))
		{
			dataObject.Properties.Add("type", (long)type);

			this.filteredFolders = new List<Folder>();
			this.folderIdToFolder = new Dictionary<UInt64, Folder>();

			// Starts from an empty definition so RebuildBaseQuery has something to merge with.
			this.baseQuery = new QueryDefinition(null, null, null);
			this.RebuildBaseQuery();

			// The detach lambda given to MakeWeak removes the wrapper from the static RemoveFolder
			// event.
			Folder.RemoveFolder += EventHandlerUtils.MakeWeak<FolderEventArgs>(
				  Folder_RemoveFolder,
				  eh => Folder.RemoveFolder -= eh);
		}

		/// <summary>
		/// Builds a child for CreateFilteredFolder: the base's folders and active folder are
		/// copied, and its query is the base query merged with the extra one.
		/// </summary>
		private SearchFolder(FolderType type, SearchFolder baseFolder, QueryDefinition query)
			: base(new Data.Folder(0, "FilteredSearchFolder", '/', null, FolderFlags.NoInferiors, null, null))
		{
			dataObject.Properties.Add("type", (long)type);

			this.filteredFolders = new List<Folder>(
				  baseFolder.filteredFolders);
			//no lazy initialization, because of the order of the events
			foreach (Folder filteredFolder in baseFolder.filteredFolders)
			{
				// Property changes of the inherited folders are re-raised by this child from the
				// start, just as AddMonitoredFolder would do for them.
				RegisterPropertyChangedWeakHandler(filteredFolder);
			}

			// The list and map are copies, so each folder keeps its own; the child learns of later
			// base changes only through the handlers below.
			this.folderIdToFolder = new Dictionary<UInt64, Folder>(
				 baseFolder.folderIdToFolder);
			this.activeFolder = baseFolder.activeFolder;
			this.baseQuery = QueryDefinition.Merge(baseFolder.baseQuery, query);
			this.RebuildBaseQuery();

			// A forwarded add of a folder already present ends at the Contains check in
			// AddMonitoredFolder, so repeats are harmless.
			baseFolder.AddedMonitoredFolder += EventHandlerUtils.MakeWeak<FolderEventArgs>(
				  baseFolder_AddedMonitoredFolder,
				  eh => baseFolder.AddedMonitoredFolder -= eh);
			baseFolder.RemovedMonitoredFolder += EventHandlerUtils.MakeWeak<FolderEventArgs>(
				  baseFolder_RemovedMonitoredFolder,
				  eh => baseFolder.RemovedMonitoredFolder -= eh);
			baseFolder.ChangedActiveFolder += EventHandlerUtils.MakeWeak<FolderEventArgs>(
				  baseFolder_ChangedActiveFolder,
				  eh => baseFolder.ChangedActiveFolder -= eh);

			Folder.RemoveFolder += EventHandlerUtils.MakeWeak<FolderEventArgs>(
				  Folder_RemoveFolder,
				  eh => Folder.RemoveFolder -= eh);
		}

		private void RegisterPropertyChangedWeakHandler(Folder folder)
		{
			// The one-element array lets the detach lambda reach the delegate that is only created
			// afterwards, at the next assignment.
			PropertyChangedEventHandler[] propertyChangedEventHandlerHolder = new PropertyChangedEventHandler[1];
			var weakHandler = EventHandlerUtils.MakeWeak<PropertyChangedEventArgs>(
				folder_PropertyChanged, eh => folder.PropertyChanged -= propertyChangedEventHandlerHolder[0]
			);

			// The subscribed delegate passes a null sender and the original args on to the weak
			// handler, which lands in folder_PropertyChanged.
			propertyChangedEventHandlerHolder[0] = (sender, e) => weakHandler(null, e);
			folder.PropertyChanged += propertyChangedEventHandlerHolder[0];
		}

		public override Folder CreateFilteredFolder(QueryDefinition query)
		{
			// The child keeps this folder's type flags, so the same item collections are
			// supported.
			return new SearchFolder(this.Type, this, query);
		}

		private void RebuildBaseQuery()
		{
			// Folders whose Query is null add no condition. Example: monitored queries A and B
			// with baseQuery S give Merge(BooleanQuery(false, [A, B]), S); with no folders the
			// BooleanQuery has an empty list.
			List<QueryCondition> baseConditions = new List<QueryCondition>(this.filteredFolders.Count);
			foreach (Folder filteredFolder in this.filteredFolders)
			{
				if (filteredFolder.Query != null)
				{
					baseConditions.Add(filteredFolder.Query.Condition);
				}
			}

			// The indexer overwrites any earlier value, so every rebuild replaces the stored
			// query.
			this.dataObject.Properties["query"] =
				 QueryDefinition.Merge(
					 new QueryDefinition(
						 new BooleanQuery(false, baseConditions), null, null
					 ),
					 this.baseQuery
				 );
		}

		/// <remarks>
		/// Cannot aggregate same folder multiple times.
		/// </remarks>
		public void AddMonitoredFolder(Folder folder)
		{
			// A second add of the same folder does nothing: no notification and no second handler.
			if (this.filteredFolders.Contains(folder))
			{
				return;
			}

			using (EventScope scope = new EventScope())
			{
				// The list, map and stored query are updated before any notification, so listeners
				// already see the new folder.
				this.filteredFolders.Add(folder);
				this.folderIdToFolder.Add(folder.dataObject.Oid, folder);

				RebuildBaseQuery();

				// Both this folder's and the added folder's types must carry the Event flag, e.g.
				// Event|Task with Contact gives 0 and skips. The flag test also keeps the
				// EventItems getter from throwing, and HasNewItems skips the enumeration when it
				// is false.
				if (((int)this.Type & (int)folder.Type & (int)FolderType.Event) != 0 &&
					 this.EventItems.HasNewItems)
				{
					// Only the added folder's items matching baseQuery are announced, not the
					// whole collection.
					using (IEnumerator<EventItem> eventNewItems = this.EventItems.GetEnumerator(QueryDefinition.Merge(folder.Query, this.baseQuery)))
					{
						this.EventItems.OnNewItems(
							scope,
							new ItemEventArgs<EventItem>(eventNewItems)
						);
					}
				}
				if (((int)this.Type & (int)folder.Type & (int)FolderType.Contact) != 0 &&
					 this.ContactItems.HasNewItems)
				{
					using (IEnumerator<ContactItem> contactNewItems = this.ContactItems.GetEnumerator(QueryDefinition.Merge(folder.Query, this.baseQuery)))
					{
						this.ContactItems.OnNewItems(
							scope,
							new ItemEventArgs<ContactItem>(contactNewItems)
						);
					}
				}
				if (((int)this.Type & (int)folder.Type & (int)FolderType.Task) != 0 &&
					 this.TaskItems.HasNewItems)
				{
					using (IEnumerator<TaskItem> taskNewItems = this.TaskItems.GetEnumerator(QueryDefinition.Merge(folder.Query, this.baseQuery)))
					{
						this.TaskItems.OnNewItems(
							scope,
							new ItemEventArgs<TaskItem>(taskNewItems)
						);
					}
				}

				// Property forwarding is registered only after the item notifications have been
				// raised.
				this.RegisterPropertyChangedWeakHandler(folder);

				// Raised last, still inside the scope, so collections can activate the new folder
				// and children can add it.
				if (this.AddedMonitoredFolder != null)
				{
					this.AddedMonitoredFolder(this, new FolderEventArgs(folder));
				}
			}
		}

		/// <remarks>
		/// This is called automatically when the monitored folder is removed or moved,
		/// you need not to call it unless the monitored folder is a SearchFolder.
		/// </remarks>
		public void RemoveMonitoredFolder(Folder folder)
		{
			// Folders that are not monitored are ignored.
			if (!this.filteredFolders.Contains(folder))
			{
				return;
			}
			using (EventScope scope = new EventScope())
			{
				// Items to remove are gathered before the folder is dropped, and notifications are
				// raised only after RemoveMonitoredFolderInternal, so listeners already see the
				// reduced folder set.
				ItemEventArgs<EventItem> removingEventArgs = null;
				ItemEventArgs<ContactItem> removingContactArgs = null;
				if (((int)this.Type & (int)folder.Type & (int)FolderType.Event) != 0)
				{
					// Items are gathered only when either removal notification is true, the same
					// flag-and-type guard as in AddMonitoredFolder.
					if (this.EventItems.HasRemovingItems || this.EventItems.HasRemoveItems)
					{
						using (IEnumerator<EventItem> eventRemovingItems = this.EventItems.GetEnumerator(QueryDefinition.Merge(folder.Query, this.baseQuery)))
						{
							removingEventArgs = new ItemEventArgs<EventItem>(eventRemovingItems);
						}
					}
				}
				if (((int)this.Type & (int)folder.Type & (int)FolderType.Contact) != 0)
				{
					if (this.ContactItems.HasRemovingItems || this.ContactItems.HasRemoveItems)
					{
						using (IEnumerator<ContactItem> contactRemovingItems = this.ContactItems.GetEnumerator(QueryDefinition.Merge(folder.Query, this.baseQuery)))
						{
							removingContactArgs = new ItemEventArgs<ContactItem>(contactRemovingItems);
						}
					}
				}
				ItemEventArgs<TaskItem> removingTaskArgs = null;
				if (((int)this.Type & (int)folder.Type & (int)FolderType.Task) != 0)
				{
					if (this.TaskItems.HasRemovingItems || this.TaskItems.HasRemoveItems)
					{
						using (IEnumerator<TaskItem> taskRemovingItems = this.TaskItems.GetEnumerator(QueryDefinition.Merge(folder.Query, this.baseQuery)))
						{
							removingTaskArgs = new ItemEventArgs<TaskItem>(taskRemovingItems);
						}
					}
				}

				this.RemoveMonitoredFolderInternal(folder);

				// An empty result raises neither notification.
				if (removingEventArgs != null && removingEventArgs.Items.Count > 0)
				{
					this.EventItems.OnRemovingItems(scope, removingEventArgs);
					this.EventItems.OnRemoveItems(scope, removingEventArgs);
				}
				if (removingContactArgs != null && removingContactArgs.Items.Count > 0)
				{
					this.ContactItems.OnRemovingItems(scope, removingContactArgs);
					this.ContactItems.OnRemoveItems(scope, removingContactArgs);
				}
				if (removingTaskArgs != null && removingTaskArgs.Items.Count > 0)
				{
					this.TaskItems.OnRemovingItems(scope, removingTaskArgs);
					this.TaskItems.OnRemoveItems(scope, removingTaskArgs);
				}

				// Children and the nested collections react to this, deactivating the folder or
				// removing it in turn.
				if (this.RemovedMonitoredFolder != null)
				{
					this.RemovedMonitoredFolder(this, new FolderEventArgs(folder));
				}
			}
		}

		public Folder ActiveFolder
		{
			get { return activeFolder; }
			set
			{
				// Compares by reference, so assigning the same instance raises nothing;
				// ChangedActiveFolder fires before PropertyChanged.
				if (!Object.ReferenceEquals(this.activeFolder, value))
				{
					this.activeFolder = value;

					if (this.ChangedActiveFolder != null)
					{
						this.ChangedActiveFolder(this, new FolderEventArgs(value));
					}

					this.OnPropertyChanged(new PropertyChangedEventArgs("ActiveFolder"));
				}
			}
		}

		public ICollection<Folder> AggregatedFolders
		{
			// Returns a copy, so callers looping over it are not disturbed by adds or removes
			// during the loop.
			get { return new List<Folder>(this.filteredFolders); }
		}

		public void UpdateSearchQuery(QueryDefinition query, MailClient.Schedule.Recurrence.TimeInterval[] boundaries)
		{
			// Announces every current item as removed, swaps baseQuery, then announces the whole
			// collection again as new items, each step inside one scope.
			using (EventScope scope = new EventScope())
			{
				ItemEventArgs<EventItem> removingEventArgs = null;
				ItemEventArgs<ContactItem> removingContactArgs = null;
				ItemEventArgs<TaskItem> removingTaskArgs = null;

				// Only this folder's flags are tested here; the args are later used as the marker
				// that the type is supported.
				if ((this.Type & FolderType.Event) != 0)
				{
					removingEventArgs =
					  new ItemEventArgs<EventItem>(this.EventItems);

					// Removal notifications are raised only when there are items, but the
					// new-items step below runs for every supported type.
					if (removingEventArgs.Items.Count > 0)
					{
						this.EventItems.OnRemovingItems(scope, removingEventArgs);
						this.EventItems.OnRemoveItems(scope, removingEventArgs);
					}
				}

				if ((this.Type & FolderType.Contact) != 0)
				{
					removingContactArgs =
					  new ItemEventArgs<ContactItem>(this.ContactItems);

					if (removingContactArgs.Items.Count > 0)
					{
						this.ContactItems.OnRemovingItems(scope, removingContactArgs);
						this.ContactItems.OnRemoveItems(scope, removingContactArgs);
					}
				}

				if ((this.Type & FolderType.Task) != 0)
				{
					removingTaskArgs =
					  new ItemEventArgs<TaskItem>(this.TaskItems);

					if (removingTaskArgs.Items.Count > 0)
					{
						this.TaskItems.OnRemovingItems(scope, removingTaskArgs);
						this.TaskItems.OnRemoveItems(scope, removingTaskArgs);
					}
				}

				// The new query replaces baseQuery rather than being merged into it.
				this.baseQuery = query;
				this.RebuildBaseQuery();

				if (removingEventArgs != null)
				{
					// Boundaries are set before the new-items args are built from the collection;
					// contacts take none.
					this.EventItems.Boundaries = boundaries;
					this.EventItems.OnNewItems(
						 scope,
						 new ItemEventArgs<EventItem>(this.EventItems));
				}
				if (removingContactArgs != null)
				{
					this.ContactItems.OnNewItems(
						 scope,
						 new ItemEventArgs<ContactItem>(this.ContactItems));
				}
				if (removingTaskArgs != null)
				{
					this.TaskItems.Boundaries = boundaries;
					this.TaskItems.OnNewItems(
						 scope,
						 new ItemEventArgs<TaskItem>(this.TaskItems));
				}
			}
		}

		public int GetFolderOrder(Folder folder)
		{
			// Gives -1 for a folder that is not monitored.
			return this.filteredFolders.IndexOf(folder);
		}

		public override EventItemCollection EventItems
		{
			get
			{
				// Throws NotSupportedException when the type lacks the Event flag; otherwise the
				// collection is created on first use and then reused, and creating it subscribes
				// it to the add and remove events.
				if ((this.Type & FolderType.Event) == 0)
				{
					throw new NotSupportedException();
				}
				return this.eventItems ??
					  (this.eventItems = new SearchEventItemCollection(this));
			}
		}

		public override ContactItemCollection ContactItems
		{
			get
			{
				if ((this.Type & FolderType.Contact) == 0)
				{
					throw new NotSupportedException();
				}
				return this.contactItems ??
					  (this.contactItems = new SearchContactItemCollection(this));
			}
		}

		public override TaskItemCollection TaskItems
		{
			get
			{
				if ((this.Type & FolderType.Task) == 0)
				{
					throw new NotSupportedException();
				}
				return this.taskItems ??
					  (this.taskItems = new SearchTaskItemCollection(this));
			}
		}


		public override Folder AccountFolder
		{
			get
			{
				// Without an active folder there is no account folder.
				if (this.activeFolder == null)
				{
					return null;
				}
				else
				{
					return this.activeFolder.AccountFolder;
				}
			}
		}

		/// <summary>
		/// Shared by RemoveMonitoredFolder and Folder_RemoveFolder; on its own it raises no item
		/// notifications and no RemovedMonitoredFolder event.
		/// </summary>
		private void RemoveMonitoredFolderInternal(Folder folder)
		{
			this.filteredFolders.Remove(folder);
			this.folderIdToFolder.Remove(folder.dataObject.Oid);
			this.RebuildBaseQuery();
			folder.PropertyChanged -= folder_PropertyChanged;
		}

		#region Event Handling
		private void folder_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Re-raises a monitored folder's property change as a change of this search folder.
			this.OnPropertyChanged(e);
		}

		private void baseFolder_RemovedMonitoredFolder(object sender, FolderEventArgs e)
		{
			this.RemoveMonitoredFolder(e.Folder);
		}

		private void baseFolder_AddedMonitoredFolder(object sender, FolderEventArgs e)
		{
			this.AddMonitoredFolder(e.Folder);
		}

		private void baseFolder_ChangedActiveFolder(object sender, FolderEventArgs e)
		{
			// Sets the field directly rather than through ActiveFolder, so no PropertyChanged is
			// raised and the event is passed on even for the same instance.
			this.activeFolder = e.Folder;
			if (this.ChangedActiveFolder != null)
			{
				ChangedActiveFolder(this, e);
			}
		}


		private void Folder_RemoveFolder(object sender, FolderEventArgs e)
		{
			// Reacts only to folders this search folder monitors, found by Oid.
			if (folderIdToFolder.ContainsKey(e.Folder.dataObject.Oid))
			{
				RemoveMonitoredFolderInternal(e.Folder);
			}
		}
		#endregion

		#region Debug
		public override string ToString()
		{
			if (this.activeFolder != null)
			{
				// Shows the active folder's text, or an empty string when none is set.
				return this.activeFolder.ToString();
			}
			else
			{
				return String.Empty;
			}

		}
		#endregion

		public override long ColumnConfigId
		{
			get
			{
				if (activeFolder != null)
				{
					return activeFolder.ColumnConfigId;
				}
				// -1 when no active folder is set.
				return -1;
			}
		}
		#region SearchEventItemCollection

		/// <summary>
		/// Tracks in activated whether it has been activated, so folders added or removed later get
		/// their event collections activated or deactivated to match.
		/// </summary>
		private class SearchEventItemCollection : EventItemCollection
		{
			private bool activated;
			internal SearchEventItemCollection(SearchFolder folder)
				: base(folder)
			{
				folder.AddedMonitoredFolder += folder_AddedMonitoredFolder;
				folder.RemovedMonitoredFolder += folder_RemovedMonitoredFolder;
			}

			internal override MailClient.Storage.Synchronization.IItemSynchronizer<IScheduleRepositoryItem> ItemSynchronizer
			{
				get
				{
					SearchFolder folder = ((SearchFolder)this.folder);
					// Synchronization goes through the active folder's event collection; null when
					// there is none.
					if (folder.activeFolder == null)
					{
						return null;
					}
					else
					{
						return folder.activeFolder.EventItems.ItemSynchronizer;
					}
				}
			}

			public override object ItemSynchronizerContext
			{
				get
				{
					SearchFolder folder = ((SearchFolder)this.folder);
					// Reads and writes the active folder's context, so ActiveFolder must be set
					// first.
					return folder.activeFolder.EventItems.ItemSynchronizerContext;
				}
				set
				{
					SearchFolder folder = ((SearchFolder)this.folder);
					folder.activeFolder.EventItems.ItemSynchronizerContext = value;
				}
			}

			protected internal override IScheduleRepositoryItem CreateStorageObject(EventItem item)
			{
				SearchFolder folder = ((SearchFolder)this.folder);
				IScheduleRepositoryItem newItem = base.CreateStorageObject(item);

				// New items are stored in the active folder by giving them its Oid as FolderId.
				newItem.FolderId = folder.activeFolder.dataObject.Oid;

				return newItem;
			}

			protected override void ActivateInternal()
			{
				// The flag is set before the loop so adds raised meanwhile are handled the same
				// way; AggregatedFolders is a copy.
				this.activated = true;
				foreach (Folder folder in ((SearchFolder)this.folder).AggregatedFolders)
				{
					folder.EventItems.Activate();
				}
				base.ActivateInternal();
			}

			protected override void DeactivateInternal()
			{
				this.activated = false;
				foreach (Folder folder in ((SearchFolder)this.folder).AggregatedFolders)
				{
					folder.EventItems.Deactivate();
				}
				base.DeactivateInternal();
			}

			private void folder_AddedMonitoredFolder(object sender, FolderEventArgs e)
			{
				// A new folder is activated only while this collection is active.
				if (activated)
				{
					e.Folder.EventItems.Activate();
				}
			}

			private void folder_RemovedMonitoredFolder(object sender, FolderEventArgs e)
			{
				if (activated)
				{
					e.Folder.EventItems.Deactivate();
				}
			}
		}

		#endregion

		#region SearchContactItemCollection

		/// <summary>
		/// Contact counterpart of SearchEventItemCollection, forwarding to the monitored and active
		/// folders' contact collections.
		/// </summary>
		private class SearchContactItemCollection : ContactItemCollection
		{
			private bool activated;
			internal SearchContactItemCollection(SearchFolder folder)
				: base(folder)
			{
				folder.AddedMonitoredFolder += folder_AddedMonitoredFolder;
				folder.RemovedMonitoredFolder += folder_RemovedMonitoredFolder;
			}

			internal override MailClient.Storage.Synchronization.IItemSynchronizer<IContactRepositoryItem> ItemSynchronizer
			{
				get
				{
					SearchFolder folder = ((SearchFolder)this.folder);
					if (folder.activeFolder == null)
					{
						return null;
					}
					else
					{
						return folder.activeFolder.ContactItems.ItemSynchronizer;
					}
				}
			}

			public override object ItemSynchronizerContext
			{
				get
				{
					SearchFolder folder = ((SearchFolder)this.folder);
					return folder.activeFolder.ContactItems.ItemSynchronizerContext;
				}
				set
				{
					SearchFolder folder = ((SearchFolder)this.folder);
					folder.activeFolder.ContactItems.ItemSynchronizerContext = value;
				}
			}

			protected internal override IContactRepositoryItem CreateStorageObject(ContactItem item)
			{
				SearchFolder folder = ((SearchFolder)this.folder);
				IContactRepositoryItem newItem = base.CreateStorageObject(item);

				// Created contacts land in the active folder, which must be set.
				newItem.FolderId = folder.activeFolder.dataObject.Oid;

				return newItem;
			}

			protected override void ActivateInternal()
			{
				// Activates each monitored folder's contact collection before the base activation.
				this.activated = true;
				foreach (Folder folder in ((SearchFolder)this.folder).AggregatedFolders)
				{
					folder.ContactItems.Activate();
				}
				base.ActivateInternal();
			}

			protected override void DeactivateInternal()
			{
				this.activated = false;
				foreach (Folder folder in ((SearchFolder)this.folder).AggregatedFolders)
				{
					folder.ContactItems.Deactivate();
				}
				base.DeactivateInternal();
			}

			private void folder_AddedMonitoredFolder(object sender, FolderEventArgs e)
			{
				if (activated)
				{
					e.Folder.ContactItems.Activate();
				}
			}

			private void folder_RemovedMonitoredFolder(object sender, FolderEventArgs e)
			{
				if (activated)
				{
					e.Folder.ContactItems.Deactivate();
				}
			}
		}

		#endregion

		#region SearchTaskItemCollection

		/// <summary>
		/// Task counterpart of SearchEventItemCollection, forwarding to the monitored and active
		/// folders' task collections.
		/// </summary>
		private class SearchTaskItemCollection : TaskItemCollection
		{
			private bool activated;
			internal SearchTaskItemCollection(SearchFolder folder)
				: base(folder)
			{
				folder.AddedMonitoredFolder += folder_AddedMonitoredFolder;
				folder.RemovedMonitoredFolder += folder_RemovedMonitoredFolder;
			}

			internal override MailClient.Storage.Synchronization.IItemSynchronizer<IScheduleRepositoryItem> ItemSynchronizer
			{
				get
				{
					SearchFolder folder = ((SearchFolder)this.folder);
					if (folder.activeFolder == null)
					{
						return null;
					}
					else
					{
						return folder.activeFolder.TaskItems.ItemSynchronizer;
					}
				}
			}

			public override object ItemSynchronizerContext
			{
				get
				{
					SearchFolder folder = ((SearchFolder)this.folder);
					return folder.activeFolder.TaskItems.ItemSynchronizerContext;
				}
				set
				{
					SearchFolder folder = ((SearchFolder)this.folder);
					folder.activeFolder.TaskItems.ItemSynchronizerContext = value;
				}
			}

			protected internal override IScheduleRepositoryItem CreateStorageObject(TaskItem item)
			{
				SearchFolder folder = ((SearchFolder)this.folder);
				IScheduleRepositoryItem newItem = base.CreateStorageObject(item);

				// Created tasks land in the active folder, which must be set.
				newItem.FolderId = folder.activeFolder.dataObject.Oid;

				return newItem;
			}

			protected override void ActivateInternal()
			{
				this.activated = true;
				foreach (Folder folder in ((SearchFolder)this.folder).AggregatedFolders)
				{
					folder.TaskItems.Activate();
				}
				base.ActivateInternal();
			}

			protected override void DeactivateInternal()
			{
				// Deactivates each monitored folder's task collection before the base
				// deactivation.
				this.activated = false;
				foreach (Folder folder in ((SearchFolder)this.folder).AggregatedFolders)
				{
					folder.TaskItems.Deactivate();
				}
				base.DeactivateInternal();
			}

			private void folder_AddedMonitoredFolder(object sender, FolderEventArgs e)
			{
				if (activated)
				{
					e.Folder.TaskItems.Activate();
				}
			}

			private void folder_RemovedMonitoredFolder(object sender, FolderEventArgs e)
			{
				if (activated)
				{
					e.Folder.TaskItems.Deactivate();
				}
			}
		}

		#endregion
	}
}
