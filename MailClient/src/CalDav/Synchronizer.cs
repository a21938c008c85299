using System;
using System.Collections.Generic;
using System.Xml;

using MailClient.CalDav.ProtocolCommands;
using MailClient.Commands;
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Data;
using MailClient.Storage.Query;
using MailClient.Storage.Synchronization;
using MailClient.Utils;
using Folder = MailClient.Storage.Application.Folder;

namespace MailClient.CalDav
{
	/// <summary>
	/// Keeps the calendars of one CalDAV account in step with the server.
	/// </summary>
	/// <remarks>
	/// Going online reads the calendar home (the configuration's Host, PROPFIND depth 1): each
	/// calendar collection becomes a folder of the account, an event folder for a calendar that
	/// takes events, a task folder for one that takes tasks only; a folder whose calendar is gone
	/// is dropped locally. A folder keeps its server path, relative to Host, in UniqueId.
	/// A stored item keeps its address in UniqueId and its ETag in VersionId. A local change marks
	/// the item Modified (a new item has no address yet) and the folder UploadItems, a local delete
	/// marks the item Deleted; the marks are carried out on the account's synchronization queue
	/// while the account is online (UploadCommand, SynchronizeItemsCommand), so changes made
	/// offline reach the server when the account goes online. A folder made locally is made on
	/// the server (MKCALENDAR), a renamed one gets the new display name, a deleted one is deleted
	/// there too.
	/// </remarks>
	internal class Synchronizer : IFolderSynchronizer, IItemSynchronizer<IScheduleRepositoryItem>
	{
		private const string CalDavNamespace = "urn:ietf:params:xml:ns:caldav";

		/// <summary>
		/// Synchronizer work that the protocol commands do not cover, run on the queue.
		/// </summary>
		private sealed class SynchronizerCommand : Command
		{
			private readonly Action<WorkerStatus> action;

			public SynchronizerCommand(Action<WorkerStatus> action)
			{
				this.action = action;
			}

			public override void Execute(WorkerStatus status)
			{
				this.action(status);
			}
		}

		private readonly CalDavAccount account;
		private readonly object instanceLock = new object();
		private SynchronizationQueue queue;
		private bool folderListSynchronized;
		private readonly List<Folder> activeFolders = new List<Folder>();

		public Synchronizer(CalDavAccount account)
		{
			this.account = account;
		}

		public CalDavAccount Account
		{
			get { return this.account; }
		}

		#region Online state

		internal bool Online
		{
			get
			{
				lock (this.instanceLock)
				{
					return this.queue != null;
				}
			}
		}

		/// <summary>
		/// Starts the synchronization queue: the calendars are read, the changes made offline are
		/// carried out and the active folders are synchronized.
		/// </summary>
		internal void GoOnline()
		{
			lock (this.instanceLock)
			{
				if (this.queue != null) return;
				this.queue = new SynchronizationQueue(this.account, "CalDAV");
				this.folderListSynchronized = false;
			}

			this.SynchronizeSubfolders(this.account.AccountFolder);

			List<Folder> folders;
			lock (this.instanceLock)
			{
				folders = new List<Folder>(this.activeFolders);
			}
			foreach (Folder folder in this.account.AccountFolder.Subfolders)
			{
				SynchronizeActions actions = this.GetFolderInfo(folder).Actions;
				if ((actions & SynchronizeActions.CreateFolder) != 0)
					this.Create(folder);
				if ((actions & SynchronizeActions.UploadItems) != 0 && !folders.Contains(folder))
					folders.Add(folder);
			}
			foreach (Folder folder in folders)
			{
				this.Synchronize(folder, null);
			}
		}

		/// <summary>
		/// Stops the synchronization queue; what is still queued ends as aborted.
		/// </summary>
		internal void GoOffline()
		{
			SynchronizationQueue oldQueue;
			lock (this.instanceLock)
			{
				oldQueue = this.queue;
				this.queue = null;
				this.folderListSynchronized = false;
			}
			if (oldQueue != null)
				oldQueue.Dispose();
		}

		private bool Enqueue(Command command)
		{
			SynchronizationQueue current;
			lock (this.instanceLock)
			{
				current = this.queue;
			}
			if (current == null) return false;

			try
			{
				current.AddCommand(command);
				return true;
			}
			catch (ObjectDisposedException)
			{
				return false;
			}
		}

		#endregion

		#region Paths

		/// <summary>
		/// Gets the server path of a folder relative to the account's Host, ending with "/": the
		/// one the server listed, or for a folder not on the server yet one made of its name.
		/// </summary>
		internal static string GetSelectPath(CalDavAccount account, Folder folder)
		{
			string path = folder.dataObject.UniqueId as string;
			if (path != null) return path;
			return Uri.EscapeDataString(folder.Name) + "/";
		}

		/// <summary>
		/// Gets the address of a folder's calendar collection.
		/// </summary>
		internal static Uri GetFullPath(CalDavAccount account, Folder folder)
		{
			return new Uri(new Uri(account.CalDavConfiguration.Host), GetSelectPath(account, folder));
		}

		internal FolderInfo GetFolderInfo(Folder folder)
		{
			lock (folder.instanceLock)
			{
				FolderInfo info = folder.FolderSynchronizerContext as FolderInfo;
				if (info == null)
				{
					info = new FolderInfo(folder);
					folder.FolderSynchronizerContext = info;
				}
				return info;
			}
		}

		/// <summary>
		/// A calendar of this account: a folder right below the account folder.
		/// </summary>
		private bool IsServerFolder(Folder folder)
		{
			Folder root = this.account.AccountFolder;
			return folder != null && root != null && root.Equals(folder.ParentFolder) &&
				(folder.Type & (FolderType.Event | FolderType.Task)) != 0;
		}

		#endregion

		#region Folder list

		public void SynchronizeSubfolders(Folder folder)
		{
			lock (this.instanceLock)
			{
				if (this.queue == null || this.folderListSynchronized || !folder.Equals(this.account.AccountFolder)) return;
				this.folderListSynchronized = true;
			}

			if (!this.Enqueue(new SynchronizerCommand(this.SynchronizeFolderList)))
			{
				lock (this.instanceLock)
				{
					this.folderListSynchronized = false;
				}
			}
		}

		/// <summary>
		/// Reads the calendars of the calendar home: a calendar new on the server gets a local
		/// folder, one gone from it is dropped locally with its items. The first calendar for
		/// events (tasks) becomes the default calendar (task folder) unless one is set.
		/// </summary>
		private void SynchronizeFolderList(WorkerStatus status)
		{
			Folder root = this.account.AccountFolder;
			Uri host = new Uri(this.account.CalDavConfiguration.Host);

			status.Caption = Globalization.Localize("Reading the calendars of {0}...", this.account.Configuration.AccountName);

			PropfindCommand command = new PropfindCommand(host, 1, new KeyValuePair<string, string>[]
			{
				new KeyValuePair<string, string>("DAV:", "resourcetype"),
				new KeyValuePair<string, string>("DAV:", "displayname"),
				new KeyValuePair<string, string>(CalDavNamespace, "supported-calendar-component-set"),
			});
			MultiStatusResponse response = this.account.Connector.RunCommand(this, command) as MultiStatusResponse;
			if (!response.Success)
			{
				lock (this.instanceLock)
				{
					this.folderListSynchronized = false;
				}
				throw new CalDavException(Globalization.Localize("Reading the calendars of {0} failed", this.account.Configuration.AccountName),
					response.StatusCode, response.StatusMessage);
			}

			Dictionary<string, Folder> localFolders = new Dictionary<string, Folder>();
			foreach (Folder local in root.Subfolders)
			{
				string path = local.dataObject.UniqueId as string;
				if (path != null) localFolders[path] = local;
			}

			HashSet<string> serverPaths = new HashSet<string>();
			foreach (ResponseItem item in response.ResponseItems)
			{
				Property resourceType;
				if (item.Status != System.Net.HttpStatusCode.OK ||
					!item.Properties.TryGetValue("resourcetype", out resourceType) ||
					!ContainsElement(resourceType.Xml, CalDavNamespace, "calendar"))
					continue;

				FolderType type = GetFolderType(item);
				if (type == FolderType.Undefined) continue;

				Uri relative = host.MakeRelativeUri(item.Uri);
				string path = relative.IsAbsoluteUri || relative.OriginalString.StartsWith("..", StringComparison.Ordinal) ?
					item.Uri.AbsoluteUri : relative.OriginalString;
				serverPaths.Add(path);

				Folder folder;
				if (!localFolders.TryGetValue(path, out folder))
				{
					Property displayName;
					string name = item.Properties.TryGetValue("displayname", out displayName) && displayName.Value.Length > 0 ?
						displayName.Value : Uri.UnescapeDataString(item.Uri.AbsolutePath.TrimEnd('/').Substring(item.Uri.AbsolutePath.TrimEnd('/').LastIndexOf('/') + 1));
					// The server path is set first, so Create knows the server has the calendar.
					Folder newFolder = new Folder(type, name.Replace(root.Delimiter, '_'), root.Delimiter, FolderFlags.None);
					newFolder.dataObject.UniqueId = path;
					folder = root.CreateFolder(newFolder);
				}

				if ((type & FolderType.Event) != 0)
					this.account.UpdateDefaultPath(SpecialFolderType.DefaultCalendar, DefaultFolderPriority.MatchByType, folder.Path);
				else
					this.account.UpdateDefaultPath(SpecialFolderType.DefaultTasks, DefaultFolderPriority.MatchByType, folder.Path);
			}

			// A calendar the server listed before and lists no more was deleted there.
			foreach (KeyValuePair<string, Folder> local in localFolders)
			{
				if (!serverPaths.Contains(local.Key))
					RemoveLocalFolder(local.Value);
			}
		}

		/// <summary>
		/// Event folder for a calendar that takes events (or does not say what it takes), task
		/// folder for one that takes tasks only.
		/// </summary>
		private static FolderType GetFolderType(ResponseItem item)
		{
			Property components;
			if (!item.Properties.TryGetValue("supported-calendar-component-set", out components))
				return FolderType.Event;
			if (ContainsComponent(components.Xml, "VEVENT"))
				return FolderType.Event;
			if (ContainsComponent(components.Xml, "VTODO"))
				return FolderType.Task;
			return FolderType.Undefined;
		}

		private static bool ContainsElement(string xml, string namespaceUri, string localName)
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml(xml);
			return document.GetElementsByTagName(localName, namespaceUri).Count > 0;
		}

		private static bool ContainsComponent(string xml, string name)
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml(xml);
			foreach (XmlElement comp in document.GetElementsByTagName("comp", CalDavNamespace))
			{
				if (string.Equals(comp.GetAttribute("name"), name, StringComparison.OrdinalIgnoreCase))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Drops a folder and its items from the local store only.
		/// </summary>
		private static void RemoveLocalFolder(Folder folder)
		{
			List<ulong> oids = new List<ulong>(new ulong[] { folder.dataObject.Oid });
			foreach (IScheduleRepository repository in new IScheduleRepository[] { RepositoryFactory.EventRepository, RepositoryFactory.TaskRepository })
			{
				List<IScheduleRepositoryItem> items = new List<IScheduleRepositoryItem>(repository.Find(new QueryDefinition(new IntegerListQuery("folder", oids))));
				if (items.Count > 0) repository.Remove(items);
			}
			RepositoryFactory.FolderRepository.Remove(new IFolder[] { folder.dataObject });
		}

		/// <summary>
		/// Makes a folder made locally on the server; offline, or when that fails, the folder
		/// keeps the CreateFolder mark for the next time the account goes online.
		/// </summary>
		public void Create(Folder folder)
		{
			if (folder.dataObject.UniqueId != null || !this.IsServerFolder(folder)) return;

			FolderInfo info = this.GetFolderInfo(folder);
			lock (info.folderLock)
			{
				info.Actions |= SynchronizeActions.CreateFolder;
			}
			this.Enqueue(new SynchronizerCommand(status => this.CreateFolder(folder)));
		}

		/// <summary>
		/// Creates the calendar of a folder on the server (MKCALENDAR) and keeps its path; a
		/// folder the server has a path for is made only when marked CreateFolder (its calendar
		/// is gone there).
		/// </summary>
		internal void CreateFolder(Folder folder)
		{
			FolderInfo info = this.GetFolderInfo(folder);
			lock (info.folderLock)
			{
				if (folder.dataObject.UniqueId != null && (info.Actions & SynchronizeActions.CreateFolder) == 0) return;

				MkCalendarCommand command = new MkCalendarCommand(GetFullPath(this.account, folder), folder.Name,
					new string[] { (folder.Type & FolderType.Event) != 0 ? "VEVENT" : "VTODO" });
				IResponse response = this.account.Connector.RunCommand(this, command);
				if (!response.Success)
					throw new CalDavException(Globalization.Localize("Creating the calendar {0} failed", folder.Name),
						response.StatusCode, response.StatusMessage);

				folder.dataObject.UniqueId = GetSelectPath(this.account, folder);
				RepositoryFactory.FolderRepository.ModifyItem(folder.dataObject, "uniqueId");
				info.Actions &= ~SynchronizeActions.CreateFolder;
			}
		}

		/// <summary>
		/// Deletes a folder's calendar on the server.
		/// </summary>
		public void Remove(Folder folder)
		{
			if (folder.dataObject.UniqueId == null || !this.IsServerFolder(folder)) return;

			DeleteCommand command = new DeleteCommand(GetFullPath(this.account, folder), null);
			this.Enqueue(new SynchronizerCommand(status =>
			{
				IResponse response = this.account.Connector.RunCommand(this, command);
				if (!response.Success)
					throw new CalDavException(Globalization.Localize("Deleting the calendar {0} failed", folder.Name),
						response.StatusCode, response.StatusMessage);
			}));
		}

		public void Copy(Folder folder, Folder targetFolder)
		{
		}

		/// <summary>
		/// Calendars do not nest: a moved folder is copied to its new place and deleted here.
		/// </summary>
		public MoveResult Move(Folder folder, Folder targetFolder)
		{
			return MoveResult.DeleteAndCopy;
		}

		/// <summary>
		/// The server path stays; the calendar's display name follows the folder's name.
		/// </summary>
		public bool Rename(Folder folder, string newName)
		{
			if (folder.dataObject.UniqueId != null && this.IsServerFolder(folder))
			{
				ProppatchCommand command = new ProppatchCommand(GetFullPath(this.account, folder),
					new ProppatchItem[] { new ProppatchItem("displayname", "DAV:", newName) }, null);
				this.Enqueue(new SynchronizerCommand(status =>
				{
					IResponse response = this.account.Connector.RunCommand(this, command);
					if (!response.Success)
						throw new CalDavException(Globalization.Localize("Renaming the calendar {0} failed", newName),
							response.StatusCode, response.StatusMessage);
				}));
			}
			return true;
		}

		#endregion

		#region Items

		public void Activate(Folder folder)
		{
			lock (this.instanceLock)
			{
				if (this.activeFolders.Contains(folder)) return;
				this.activeFolders.Add(folder);
			}
			this.Synchronize(folder, null);
		}

		public void Deactivate(Folder folder)
		{
			lock (this.instanceLock)
			{
				this.activeFolders.Remove(folder);
			}
		}

		/// <summary>
		/// Uploads what changed locally, then reads the folder's calendar; completed is called when
		/// that is done, at once when the account is offline or the folder is not a calendar.
		/// </summary>
		public void Synchronize(Folder folder, Action<CompletionEventArgs> completed)
		{
			if (!this.IsServerFolder(folder) || !this.Online)
			{
				if (completed != null) completed(new CompletionEventArgs(CompletionStatus.RanToCompletion));
				return;
			}

			FolderInfo info = this.GetFolderInfo(folder);
			SynchronizeItemsCommand command;
			bool queued = true;
			lock (info.commandsLock)
			{
				this.Enqueue(new UploadCommand(this, info));
				// A synchronization still waiting in the queue does for this request too.
				command = info.synchronizeItemsCommand;
				if (command == null)
				{
					command = new SynchronizeItemsCommand(this, info);
					info.synchronizeItemsCommand = command;
					queued = false;
				}
				if (completed != null)
					command.Completed += (sender, e) => completed(e);
			}
			if (!queued && !this.Enqueue(command))
			{
				// The account went offline meanwhile: the command never runs.
				lock (info.commandsLock)
				{
					if (info.synchronizeItemsCommand == command) info.synchronizeItemsCommand = null;
				}
				if (completed != null) completed(new CompletionEventArgs(CompletionStatus.Aborted));
			}
		}

		private void ScheduleUpload(Folder folder)
		{
			if (!this.IsServerFolder(folder)) return;
			FolderInfo info = this.GetFolderInfo(folder);
			lock (info.itemsLock)
			{
				info.Actions |= SynchronizeActions.UploadItems;
			}
			// A change made on the queue itself (the upload of a new item stores the UID its
			// calendar got) goes with that upload; run inline, it uploaded the item a second time.
			lock (this.instanceLock)
			{
				if (this.queue != null && SynchronizationQueue.Current == this.queue) return;
			}
			this.Enqueue(new UploadCommand(this, info));
		}

		/// <summary>
		/// A new item has no address yet; the upload finds it by that.
		/// </summary>
		public void Add(Folder folder, IEnumerable<IScheduleRepositoryItem> items)
		{
			this.ScheduleUpload(folder);
		}

		public void Copy(Folder folder, IEnumerable<RepositoryItemPair<IScheduleRepositoryItem>> items, Folder targetFolder)
		{
			if (this.account.AccountFolder.Equals(targetFolder.AccountFolder))
				this.ScheduleUpload(targetFolder);
		}

		/// <summary>
		/// Items move by being copied to the target and deleted here.
		/// </summary>
		public MoveResult Move(Folder folder, IEnumerable<IScheduleRepositoryItem> items, Folder targetFolder)
		{
			return MoveResult.DeleteAndCopy;
		}

		/// <summary>
		/// An item the server has is marked Deleted and kept until the server has deleted it; an
		/// item it never had (or an exception of a recurring item, which lives in its master's
		/// resource) goes at once.
		/// </summary>
		public RemoveResult Remove(Folder folder, IEnumerable<IScheduleRepositoryItem> items)
		{
			if (!this.IsServerFolder(folder)) return RemoveResult.Local;

			FolderInfo info = this.GetFolderInfo(folder);
			IScheduleRepository repository = info.ItemRepository;
			List<IScheduleRepositoryItem> local = new List<IScheduleRepositoryItem>();
			bool pending = false;
			foreach (IScheduleRepositoryItem item in items)
			{
				if (item.ParentItem != 0 || string.IsNullOrEmpty(item.UniqueId as string))
				{
					local.Add(item);
					continue;
				}
				item.SynchronizationFlags |= (ulong)SynchronizeFlags.Deleted;
				repository.ModifyItem(item, "syncFlags");
				pending = true;
			}
			if (!pending) return RemoveResult.Local;

			if (local.Count > 0) repository.Remove(local);
			this.Synchronize(folder, null);
			return RemoveResult.RemovePending;
		}

		public void Modify(Folder folder, IEnumerable<RepositoryItemPair<IScheduleRepositoryItem>> items, IEnumerable<string> fields)
		{
			if (!this.IsServerFolder(folder)) return;

			IScheduleRepository repository = this.GetFolderInfo(folder).ItemRepository;
			foreach (RepositoryItemPair<IScheduleRepositoryItem> pair in items)
			{
				pair.Item.SynchronizationFlags |= (ulong)SynchronizeFlags.Modified;
				repository.ModifyItem(pair.Item, "syncFlags");
			}
			this.ScheduleUpload(folder);
		}

		/// <summary>
		/// Items are read whole when they are synchronized; there is nothing more to fetch.
		/// </summary>
		public void PrefetchItems(Folder folder, IEnumerable<IScheduleRepositoryItem> items, PrefetchType prefetchType, PrefetchPriority priority, Action<CompletionEventArgs> completed)
		{
			if (completed != null) completed(new CompletionEventArgs(CompletionStatus.RanToCompletion));
		}

		#endregion
	}
}
