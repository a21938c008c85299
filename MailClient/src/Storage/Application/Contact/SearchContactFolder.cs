/*
 * Presents the contacts of several monitored folders as one searchable folder. Monitored folders
 * are kept in an ordered list and in a map by Oid. After each change, RebuildBaseQuery combines
 * their query conditions with the search query and stores the result in the folder's "query"
 * property. Item add and remove notifications are raised inside an EventScope. The active folder
 * supplies the account, column setup, synchronizer and folder id for new contacts. Filtered copies
 * from CreateFilteredFolder start with the base's monitored set and follow its later additions,
 * removals and active-folder changes through its events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using MailClient.Storage.Data;
using MailClient.Storage.Collaboration;
using MailClient.Storage.Query;
using MailClient.Storage.Synchronization;

namespace MailClient.Storage.Application.Contact
{
	public class SearchContactFolder : Folder
	{
		/// <summary>
		/// Occurs after the ActiveFolder property changed
		/// </summary>
		public event EventHandler<FolderEventArgs> ChangedActiveFolder;

		/// <summary>
		/// Occurs after additional folder added to AggregatedFolders collection.
		/// </summary>
		protected event EventHandler<FolderEventArgs> AddedMonitoredFolder;

		/// <summary>
		/// Occurs after folder has been removed from AggregatedFolders collection.
		/// </summary>
		protected event EventHandler<FolderEventArgs> RemovedMonitoredFolder;

		/// <summary>
		/// Folder that receives new contacts and supplies account, column config and synchronizer.
		/// It stays null until set, and while null those members return null or -1.
		/// </summary>
		protected Folder activeFolder;

		SearchContactItemCollection items;

		/// <summary>
		/// Monitored folders in the order they were added. An index in this list is what
		/// GetFolderOrder returns.
		/// </summary>
		protected List<Folder> filteredFolders;

		/// <summary>
		/// Holds the same folders keyed by their data object Oid, so Folder_RemoveFolder can test
		/// membership by id.
		/// </summary>
		protected Dictionary<ulong, Folder> folderIdToFolder;

		/// <summary>
		/// Search query. In a filtered copy it already includes the base folder's query merged with
		/// the filter.
		/// </summary>
		protected QueryDefinition baseQuery;

		public SearchContactFolder()
			: base(new Data.Folder(0, "SearchContactFolder", '/', null, FolderFlags.NoInferiors, null, null))
		{
			dataObject.Properties.Add("type", 4L);

			filteredFolders = new List<Folder>();
			folderIdToFolder = new Dictionary<ulong, Folder>();

			baseQuery = new QueryDefinition(null, null, null);
			// Stores the first "query" property. With no monitored folders, the BooleanQuery holds
			// no conditions.
			RebuildBaseQuery();

			// Folder removals signalled through the Folder base class also take the folder out of
			// the monitored set.
			RemoveFolder += Folder_RemoveFolder;
		}

		public SearchContactFolder(SearchContactFolder baseFolder, QueryDefinition query)
			: base(new Data.Folder(0, "FilteredSearchContactFolder", '/', null, FolderFlags.NoInferiors, null, null))
		{
			dataObject.Properties.Add("type", 4L);

			// Copies of the base folder's list and map. Later changes on the base reach this
			// folder only through the events subscribed below.
			filteredFolders = new List<Folder>(baseFolder.filteredFolders);
			foreach (Folder filteredFolder in filteredFolders)
			{
				// Forwards property changes of each copied monitored folder from this folder.
				filteredFolder.PropertyChanged += folder_PropertyChanged;
			}

			folderIdToFolder = new Dictionary<ulong, Folder>(baseFolder.folderIdToFolder);

			activeFolder = baseFolder.activeFolder;

			// The filter is merged into the base folder's search query, and the condition list is
			// then rebuilt for this folder.
			baseQuery = QueryDefinition.Merge(baseFolder.baseQuery, query);
			RebuildBaseQuery();

			baseFolder.AddedMonitoredFolder += baseFolder_AddedMonitoredFolder;
			baseFolder.RemovedMonitoredFolder += baseFolder_RemovedMonitoredFolder;
			// Keeps this copy in step with its base: additions and removals are replayed through
			// AddMonitoredFolder and RemoveMonitoredFolder, and active-folder changes are copied.
			baseFolder.ChangedActiveFolder += baseFolder_ChangedActiveFolder;

			RemoveFolder += Folder_RemoveFolder;
		}

		public override Folder CreateFilteredFolder(QueryDefinition query)
		{
			return new SearchContactFolder(this, query);
		}

		void RebuildBaseQuery()
		{
			// Takes the Query.Condition of each monitored folder, skipping folders whose Query is
			// null, and wraps them in one BooleanQuery. That is merged with baseQuery into the
			// "query" property. It runs after every change to the list or baseQuery. Example: two
			// monitored folders, one without a query, give a BooleanQuery with one condition.
			List<QueryCondition> conditions = new List<QueryCondition>(filteredFolders.Count);
			foreach (Folder folderItem in filteredFolders)
			{
				if (folderItem.Query != null)
				{
					conditions.Add(folderItem.Query.Condition);
				}
			}
			dataObject.Properties["query"] = QueryDefinition.Merge(new QueryDefinition(new BooleanQuery(false, conditions), null, null), baseQuery);
		}

		public void AddMonitoredFolder(Folder folder)
		{
			// Adding a folder already in the list does nothing. A different folder object whose
			// Oid is already mapped makes Dictionary.Add throw.
			if (filteredFolders.Contains(folder))
				return;

			using (EventScope scope = new EventScope())
			{
				filteredFolders.Add(folder);

				folderIdToFolder.Add(folder.dataObject.Oid, folder);

				RebuildBaseQuery();

				// perform new items enquire
				if (this.ContactItems.HasNewItems)
				{
					// Only when new-item listeners exist, the contacts matching the added folder's
					// query under the search query are enumerated and announced as new.
					using (IEnumerator<ContactItem> itemsEnumerator = this.ContactItems.GetEnumerator(QueryDefinition.Merge(folder.Query, this.baseQuery)))
					{
						this.ContactItems.OnNewItems(scope, new ItemEventArgs<ContactItem>(itemsEnumerator));
					}
				}

				// Subscribed after the add, so this folder's property changes are forwarded from
				// now on.
				folder.PropertyChanged += folder_PropertyChanged;

				// Filtered copies and the item collection listen here: copies add the folder
				// themselves, and the collection activates its contacts if activated.
				if (AddedMonitoredFolder != null)
					AddedMonitoredFolder(this, new FolderEventArgs(folder));
			}
		}

		public void RemoveMonitoredFolder(Folder folder)
		{
			if (!filteredFolders.Contains(folder))
				return;

			using (EventScope scope = new EventScope())
			{
				ItemEventArgs<ContactItem> indicesArgs = null;
				// Items leaving the view are gathered first, while the folder is still monitored,
				// and only when removal listeners exist.
				if (this.ContactItems.HasRemovingItems || this.ContactItems.HasRemoveItems)
				{
					using (IEnumerator<ContactItem> itemsEnumerator = this.ContactItems.GetEnumerator(QueryDefinition.Merge(folder.Query, this.baseQuery)))
					{
						indicesArgs = new ItemEventArgs<ContactItem>(itemsEnumerator);
					}
				}

				// Removing and Remove notifications follow the removal, and only when at least one
				// matching item was found.
				RemoveMonitoredFolderInternal(folder);

				if (indicesArgs != null && indicesArgs.Items.Count > 0)
				{
					this.ContactItems.OnRemovingItems(scope, indicesArgs);
					this.ContactItems.OnRemoveItems(scope, indicesArgs);
				}

				if (RemovedMonitoredFolder != null)
					RemovedMonitoredFolder(this, new FolderEventArgs(folder));
			}
		}

		public Folder ActiveFolder
		{
			get
			{
				return activeFolder;
			}

			set
			{
				// Assigning the same object again raises nothing. Listeners get
				// ChangedActiveFolder before PropertyChanged.
				if (!object.ReferenceEquals(activeFolder, value))
				{
					activeFolder = value;

					if (ChangedActiveFolder != null)
						ChangedActiveFolder(this, new FolderEventArgs(value));
					OnPropertyChanged(new PropertyChangedEventArgs("ActiveFolder"));
				}
			}
		}

		public ICollection<Folder> AggregatedFolders
		{
			get
			{
				// Returns a copy, so the activation loops and callers iterate a snapshot.
				return new List<Folder>(filteredFolders);
			}
		}

		public void UpdateSearchQuery(QueryDefinition query)
		{
			using (EventScope scope = new EventScope())
			{
				// Every item now in the view is announced as removed. The search query is then
				// replaced (not merged) and the combined query rebuilt. Finally the whole
				// collection is announced again as new under the new query.
				ItemEventArgs<ContactItem> args = new ItemEventArgs<ContactItem>(this.ContactItems);

				if (args.Items.Count > 0)
				{
					this.ContactItems.OnRemovingItems(scope, args);
					this.ContactItems.OnRemoveItems(scope, args);
				}

				this.baseQuery = query;
				RebuildBaseQuery();

				this.ContactItems.OnNewItems(scope, new ItemEventArgs<ContactItem>(this.ContactItems));
			}
		}

		public int GetFolderOrder(Folder folder)
		{
			// Returns -1 when the folder is not monitored.
			return filteredFolders.IndexOf(folder);
		}

		/// <summary>
		/// Gets the contact items in this folder.
		/// </summary>
		/// <value>The contact items.</value>
		public override ContactItemCollection ContactItems
		{
			get
			{
				// Created on first use. Its constructor subscribes to this folder's add and remove
				// events.
				return items ?? (items = new SearchContactItemCollection(this));
			}
		}

		public override Folder AccountFolder
		{
			get
			{
				if (this.activeFolder != null)
					return this.activeFolder.AccountFolder;

				return null;
			}
		}

		void RemoveMonitoredFolderInternal(Folder folder)
		{
			filteredFolders.Remove(folder);
			// Raises no item notifications. RemoveMonitoredFolder raises them around this call,
			// and Folder_RemoveFolder does not.
			folderIdToFolder.Remove(folder.dataObject.Oid);
			RebuildBaseQuery();

			folder.PropertyChanged -= folder_PropertyChanged;
		}

		void folder_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			OnPropertyChanged(e);
		}

		void baseFolder_RemovedMonitoredFolder(object sender, FolderEventArgs e)
		{
			RemoveMonitoredFolder(e.Folder);
		}

		void baseFolder_AddedMonitoredFolder(object sender, FolderEventArgs e)
		{
			AddMonitoredFolder(e.Folder);
		}

		void baseFolder_ChangedActiveFolder(object sender, FolderEventArgs e)
		{
			// Copies the base's active folder without a reference check and raises no
			// PropertyChanged.
			activeFolder = e.Folder;
			if (ChangedActiveFolder != null)
				ChangedActiveFolder(this, e);
		}

		void Folder_RemoveFolder(object sender, FolderEventArgs e)
		{
			// Membership is tested by Oid, so a removed folder object with a monitored Oid is
			// dropped.
			if (this.folderIdToFolder.ContainsKey(e.Folder.dataObject.Oid))
				RemoveMonitoredFolderInternal(e.Folder);
		}

		public override string ToString()
		{
			if (this.activeFolder != null)
				return this.activeFolder.ToString();

			return base.ToString();
		}

		public override long ColumnConfigId
		{
			get
			{
				if (this.activeFolder != null)
					return this.activeFolder.ColumnConfigId;
				return -1;
			}
		}

		/// <summary>
		/// Contact collection of the search folder: synchronization and storage go through the
		/// active folder, and activation passes on to each monitored folder's contacts.
		/// </summary>
		class SearchContactItemCollection : ContactItemCollection
		{
			internal SearchContactItemCollection(SearchContactFolder folder)
				: base(folder)
			{
				folder.AddedMonitoredFolder += folder_AddedMonitoredFolder;
				folder.RemovedMonitoredFolder += folder_RemovedMonitoredFolder;
			}

			internal override IItemSynchronizer<IContactRepositoryItem> ItemSynchronizer
			{
				get
				{
					// Null when no folder is active.
					Folder activeFolder = ((SearchContactFolder)this.folder).activeFolder;
					if (activeFolder == null)
						return null;

					return activeFolder.ContactItems.ItemSynchronizer;
				}
			}

			public override object ItemSynchronizerContext
			{
				get
				{
					// Both accessors dereference the active folder, so they need one to be set.
					Folder activeFolder = ((SearchContactFolder)this.folder).activeFolder;
					return activeFolder.ContactItems.ItemSynchronizerContext;
				}

				set
				{
					Folder activeFolder = ((SearchContactFolder)this.folder).activeFolder;
					activeFolder.ContactItems.ItemSynchronizerContext = value;
				}
			}

			protected internal override IContactRepositoryItem CreateStorageObject(ContactItem item)
			{
				Folder activeFolder = ((SearchContactFolder)this.folder).activeFolder;

				// New contacts take the active folder's Oid as their folder id.
				IContactRepositoryItem itemData = base.CreateStorageObject(item);
				itemData.FolderId = activeFolder.dataObject.Oid;

				return itemData;
			}

			/// <summary>
			/// Set by ActivateInternal and cleared by DeactivateInternal. It tells the handlers
			/// below whether a folder added or removed later must be activated or deactivated to
			/// match.
			/// </summary>
			bool activated;

			protected override void ActivateInternal()
			{
				this.activated = true;
				// Monitored folders are activated before the base activation runs.
				foreach (Folder folder in ((SearchContactFolder)this.folder).AggregatedFolders)
				{
					folder.ContactItems.Activate();
				}
				base.ActivateInternal();
			}

			protected override void DeactivateInternal()
			{
				this.activated = false;
				foreach (Folder folder in ((SearchContactFolder)this.folder).AggregatedFolders)
				{
					folder.ContactItems.Deactivate();
				}
				base.DeactivateInternal();
			}

			void folder_AddedMonitoredFolder(object sender, FolderEventArgs e)
			{
				if (activated)
					e.Folder.ContactItems.Activate();
			}

			void folder_RemovedMonitoredFolder(object sender, FolderEventArgs e)
			{
				if (activated)
					e.Folder.ContactItems.Deactivate();
			}
		}
	}
}
