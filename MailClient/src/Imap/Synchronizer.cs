using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

using MailClient.Commands;
using MailClient.Imap.Base;
using MailClient.Imap.Sync;
using MailClient.Mail;
using MailClient.Resources.Protocols;
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Data;
using MailClient.Storage.Query;
using MailClient.Storage.Synchronization;
using Command = MailClient.Imap.Base.Command;
using Folder = MailClient.Storage.Application.Folder;
using SynchronizerResources = MailClient.Resources.Protocols.Imap.Synchronizer;

namespace MailClient.Imap
{
	/// <summary>
	/// Keeps the folders and messages of one IMAP account in step with the server.
	/// </summary>
	/// <remarks>
	/// The folder and item collections hand every local change to this class. A change is first
	/// written to the local store and marked in the item's synchronization flags
	/// (<see cref="SynchronizeActions"/>): UploadItems for a message to append, CopyItems for a
	/// message the server must copy from the folder in its OldFolderId, SynchronizeFlags for flags
	/// to store (a removed message is flagged Deleted and expunged). NewItems marks a message the
	/// server holds under a UID not known yet (no UIDPLUS); the next folder synchronization finds it
	/// by its Message-ID. A folder without a UniqueId (its server name) is created on the server, a
	/// folder flagged Deleted that has one is deleted there. The marks are carried out on the
	/// account's synchronization queue while the account is online, before each folder
	/// synchronization, so a change made offline reaches the server when the account goes online.
	/// A stored message keeps its UID in UniqueId and the folder's UIDVALIDITY in VersionId; the
	/// folder keeps its UIDVALIDITY in VersionId too. Message parts are downloaded when they are
	/// first read.
	/// </remarks>
	internal class Synchronizer : IFolderSynchronizer, IMailItemSynchronizer
	{
		/// <summary>
		/// What the server said about a folder while it was selected.
		/// </summary>
		private sealed class SelectState
		{
			public bool Selecting;
			public uint UidValidity;
			public long Exists = -1;
		}

		/// <summary>
		/// A message as the server describes it, or as it is stored, for the mail classes that take
		/// an <see cref="IMail"/>.
		/// </summary>
		private sealed class StoredMail : IMail
		{
			private readonly IMailEnvelope envelope;
			private readonly IMimePart structure;
			private readonly long size;

			public StoredMail(IMailEnvelope envelope, IMimePart structure, long size)
			{
				this.envelope = envelope;
				this.structure = structure;
				this.size = size;
			}

			public IMailEnvelope Envelope { get { return this.envelope; } }
			public IMimePart MimeStructure { get { return this.structure; } }
			public MailHeaderDictionary Headers { get { return this.structure.Headers; } }
			public long Size { get { return this.size; } }
		}

		/// <summary>
		/// The flags the server keeps for a message; the other bits are the client's own.
		/// </summary>
		private const MailFlags ServerFlags = MailFlags.HasBeenRead | MailFlags.Flagged | MailFlags.RepliedTo |
			MailFlags.Forwarded | MailFlags.DispositionNotified | MailFlags.Deleted;

		private const ulong UploadItems = (ulong)SynchronizeActions.UploadItems;
		private const ulong SynchronizeFlags = (ulong)SynchronizeActions.SynchronizeFlags;
		private const ulong CopyItems = (ulong)SynchronizeActions.CopyItems;
		private const ulong NewItems = (ulong)SynchronizeActions.NewItems;

		/// <summary>
		/// New messages are described this many at a time.
		/// </summary>
		private const int FetchBatchSize = 100;

		private readonly ImapAccount account;
		private readonly object instanceLock = new object();
		private readonly object folderLock = new object();
		private SynchronizationQueue queue;
		private readonly List<Folder> activeFolders = new List<Folder>();
		private readonly List<Folder> idleFolders = new List<Folder>();
		private readonly Dictionary<Folder, SynchronizerCommand> queuedSynchronizations = new Dictionary<Folder, SynchronizerCommand>();
		private SynchronizerCommand queuedFolderList;
		private bool folderListSynchronized;
		private readonly Dictionary<Base.Connection, List<Notification>> collectors = new Dictionary<Base.Connection, List<Notification>>();
		private readonly Dictionary<Folder, SelectState> selectStates = new Dictionary<Folder, SelectState>();
		private readonly HashSet<string> noSelectMailboxes = new HashSet<string>();
		/// <summary>
		/// The flags the server had for each message ("folder oid/UID") at the last look.
		/// </summary>
		private readonly Dictionary<string, MailFlags> lastServerFlags = new Dictionary<string, MailFlags>();
		private char serverDelimiter;

		public Synchronizer(ImapAccount account)
		{
			this.account = account;
		}

		#region Online state

		/// <summary>
		/// Starts the synchronization queue: the folder list is read, the changes made offline are
		/// carried out and the active folders are synchronized and watched (IDLE).
		/// </summary>
		internal void GoOnline()
		{
			lock (this.instanceLock)
			{
				if (this.queue != null) return;
				this.queue = new SynchronizationQueue(this.account, "IMAP");
				this.folderListSynchronized = false;
			}

			this.SynchronizeSubfolders(this.account.AccountFolder);

			foreach (Folder folder in this.GetActiveFolders())
			{
				this.WatchFolder(folder);
				this.ScheduleSynchronize(folder, null);
			}
		}

		/// <summary>
		/// Stops the synchronization queue; what is still queued ends as aborted. The account
		/// closes the connections itself.
		/// </summary>
		internal void GoOffline()
		{
			SynchronizationQueue oldQueue;
			lock (this.instanceLock)
			{
				oldQueue = this.queue;
				this.queue = null;
				this.queuedSynchronizations.Clear();
				this.queuedFolderList = null;
				this.folderListSynchronized = false;
				this.idleFolders.Clear();
			}
			lock (this.selectStates)
			{
				this.selectStates.Clear();
			}

			if (oldQueue != null)
			{
				oldQueue.Dispose();
			}
		}

		/// <summary>
		/// Reads the server's folder list again the next time it is needed, and now when online.
		/// </summary>
		internal void ResynchronizeFolderLists()
		{
			lock (this.instanceLock)
			{
				this.folderListSynchronized = false;
			}
			this.SynchronizeSubfolders(this.account.AccountFolder);
		}

		private bool IsOnline
		{
			get
			{
				lock (this.instanceLock)
				{
					return this.queue != null && this.account.ConnectionPool != null;
				}
			}
		}

		/// <summary>
		/// Queues a command; false when the account is offline.
		/// </summary>
		private bool Enqueue(SynchronizerCommand command)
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

		private List<Folder> GetActiveFolders()
		{
			lock (this.instanceLock)
			{
				return new List<Folder>(this.activeFolders);
			}
		}

		#endregion

		#region Connection callbacks

		/// <summary>
		/// Receives every untagged response of the account's connections, on their receive
		/// threads. A response to a command this class runs goes to that command; a change the
		/// server reports on its own (IDLE, NOOP) has the folder synchronized.
		/// </summary>
		internal void ImapNotification(Folder folder, object sender, NotificationEventArgs e)
		{
			Notification notification = e.Notification;

			List<Notification> collector = null;
			Base.Connection connection = sender as Base.Connection;
			if (connection != null)
			{
				lock (this.collectors)
				{
					this.collectors.TryGetValue(connection, out collector);
				}
			}
			if (collector != null)
			{
				lock (collector)
				{
					collector.Add(notification);
				}
			}

			if (folder == null) return;

			SelectState state = this.GetSelectState(folder);
			bool changed = false;
			switch (notification.Keyword)
			{
				case "OK":
					string code = ((OkNotification)notification).ResponseText;
					uint uidValidity;
					if (code.StartsWith("UIDVALIDITY ", StringComparison.OrdinalIgnoreCase) &&
						UInt32.TryParse(code.Substring(12).Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out uidValidity))
					{
						state.UidValidity = uidValidity;
					}
					break;
				case "EXISTS":
					state.Exists = ((MessageNumberNotification)notification).MessageNumber;
					changed = true;
					break;
				case "EXPUNGE":
					if (state.Exists > 0) state.Exists--;
					changed = true;
					break;
				case "FETCH":
					changed = true;
					break;
			}

			if (changed && collector == null && !state.Selecting)
			{
				this.ScheduleSynchronize(folder, null);
			}
		}

		internal void BeforeSelect(Folder folder)
		{
			lock (this.selectStates)
			{
				this.selectStates[folder] = new SelectState() { Selecting = true };
			}
		}

		internal void AfterSelect(Folder folder)
		{
			this.GetSelectState(folder).Selecting = false;
		}

		internal void AfterClose(Folder folder, bool expunged)
		{
			lock (this.selectStates)
			{
				this.selectStates.Remove(folder);
			}
		}

		private SelectState GetSelectState(Folder folder)
		{
			lock (this.selectStates)
			{
				SelectState state;
				if (!this.selectStates.TryGetValue(folder, out state))
				{
					state = new SelectState();
					this.selectStates[folder] = state;
				}
				return state;
			}
		}

		/// <summary>
		/// Runs a command on a pooled connection and returns the untagged responses it brought.
		/// </summary>
		private List<Notification> RunCommand(ConnectionContext context, Command command, out BasicResponse response)
		{
			Base.Connection connection = context.Connection;
			List<Notification> notifications = new List<Notification>();

			// One command at a time per connection, so the responses reach the right command.
			lock (connection)
			{
				lock (this.collectors)
				{
					this.collectors[connection] = notifications;
				}
				try
				{
					response = connection.RunCommand(command);
				}
				finally
				{
					lock (this.collectors)
					{
						this.collectors.Remove(connection);
					}
					command.Dispose();
				}
			}

			lock (notifications)
			{
				return new List<Notification>(notifications);
			}
		}

		/// <summary>
		/// Runs a command that must succeed.
		/// </summary>
		private List<Notification> Run(ConnectionContext context, Command command)
		{
			BasicResponse response;
			List<Notification> notifications = this.RunCommand(context, command, out response);
			if (response.Status != "OK")
			{
				throw new ImapException(this.account, Imap_base.FailedWhenRunningCommand, response.Message);
			}
			return notifications;
		}

		#endregion

		#region Server names

		/// <summary>
		/// Gets the hierarchy delimiter of the server's folder names.
		/// </summary>
		internal char ServerDelimiter
		{
			get
			{
				if (this.serverDelimiter != '\0') return this.serverDelimiter;
				NamespaceNotification.Namespace personal = this.account.personalNamespace;
				if (personal != null && personal.Delimiter != '\0') return personal.Delimiter;
				return '/';
			}
		}

		private string NamespacePrefix
		{
			get
			{
				NamespaceNotification.Namespace personal = this.account.personalNamespace;
				return personal == null ? String.Empty : (personal.Prefix ?? String.Empty);
			}
		}

		/// <summary>
		/// Gets the server name of a folder of the account: the name the server listed it under,
		/// or for a folder not on the server yet, its parent's name and its own.
		/// </summary>
		internal static string GetSelectPath(ImapAccount account, Folder folder)
		{
			string name = folder.dataObject.UniqueId as string;
			if (name != null) return name;

			Folder parent = folder.ParentFolder;
			Folder root = account.AccountFolder;
			if (parent == null || root == null || parent.Equals(root))
			{
				if (folder.Name.Equals("INBOX", StringComparison.OrdinalIgnoreCase)) return "INBOX";
				return account.synchronizer.NamespacePrefix + folder.Name;
			}

			return GetSelectPath(account, parent) + account.synchronizer.ServerDelimiter + folder.Name;
		}

		/// <summary>
		/// Gets the server name a folder gets under a new parent and name.
		/// </summary>
		private string GetServerName(Folder parent, string name)
		{
			if (parent.Equals(this.account.AccountFolder)) return this.NamespacePrefix + name;
			return GetSelectPath(this.account, parent) + this.ServerDelimiter + name;
		}

		/// <summary>
		/// Gets the local names, from the account folder down, of a server folder; null for a
		/// folder outside the personal namespace or one whose name cannot be kept locally.
		/// </summary>
		private string[] GetLocalNames(string serverName, char delimiter)
		{
			if (serverName.Equals("INBOX", StringComparison.OrdinalIgnoreCase)) return new string[] { "Inbox" };

			string prefix = this.NamespacePrefix;
			string name = serverName;
			if (prefix.Length > 0)
			{
				if (name.StartsWith(prefix, StringComparison.Ordinal)) name = name.Substring(prefix.Length);
				else if (!name.StartsWith("INBOX" + delimiter, StringComparison.OrdinalIgnoreCase)) return null;
			}
			if (name.Length == 0) return null;

			string[] names = delimiter == '\0' ? new string[] { name } : name.Split(delimiter);
			if (names[0].Equals("INBOX", StringComparison.OrdinalIgnoreCase)) names[0] = "Inbox";

			char localDelimiter = this.account.AccountFolder.Delimiter;
			foreach (string part in names)
			{
				if (part.Length == 0 || part.IndexOf(localDelimiter) != -1) return null;
			}
			return names;
		}

		private bool IsServerFolder(Folder folder)
		{
			Folder root = this.account.AccountFolder;
			return folder != null && root != null && !folder.Equals(root) && root.Equals(folder.AccountFolder) && folder.IsPhysical;
		}

		private bool IsAccountFolderOrBelow(Folder folder)
		{
			Folder root = this.account.AccountFolder;
			return folder != null && root != null && root.Equals(folder.AccountFolder);
		}

		/// <summary>
		/// Gets the folders below a folder, parents before their children.
		/// </summary>
		private static List<Folder> GetFolderTree(Folder folder)
		{
			List<Folder> result = new List<Folder>();
			QueryDefinition query = new QueryDefinition(
				new FieldQuery("path", folder.Path + folder.Delimiter, FieldQuery.QueryMatchType.StartsWith));
			foreach (IFolder data in RepositoryFactory.FolderRepository.Find(query))
			{
				Folder found = Folder.GetFolderObjectByOid(data.Oid);
				if (found != null) result.Add(found);
			}
			result.Sort((a, b) => String.CompareOrdinal(a.Path, b.Path));
			return result;
		}

		#endregion

		#region Folder list

		public void SynchronizeSubfolders(Folder folder)
		{
			SynchronizerCommand command;
			lock (this.instanceLock)
			{
				if (this.queue == null || this.folderListSynchronized || this.queuedFolderList != null) return;

				command = null;
				command = new SynchronizerCommand(status =>
				{
					this.SynchronizeFolderList(status);
					this.PushChanges(status);
				});
				command.Completed += delegate
				{
					lock (this.instanceLock)
					{
						if (this.queuedFolderList == command) this.queuedFolderList = null;
					}
				};
				this.queuedFolderList = command;
			}

			if (!this.Enqueue(command))
			{
				lock (this.instanceLock)
				{
					if (this.queuedFolderList == command) this.queuedFolderList = null;
				}
			}
		}

		/// <summary>
		/// Reads the server's folders: a folder new on the server is made locally, one gone from
		/// it is dropped locally with its messages, and the special folders the server marks
		/// become the account's special folders.
		/// </summary>
		private void SynchronizeFolderList(WorkerStatus status)
		{
			Folder root = this.account.AccountFolder;
			if (root == null) return;

			status.UpdateStatus(SynchronizerResources.SynchronizingSubfolderCaption,
				String.Format(SynchronizerResources.SynchronizingSubfolderDetail, root.DisplayName));

			List<Notification> notifications;
			using (ConnectionContext context = new ConnectionContext(this.account))
			{
				string keyword = context.ServerType == ImapServerType.Gimap ? "XLIST" : "LIST";
				notifications = this.Run(context, new Command(keyword, "\"\"", "\"*\""));
			}

			List<ListNotification> mailboxes = new List<ListNotification>();
			foreach (Notification notification in notifications)
			{
				ListNotification mailbox = notification as ListNotification;
				if (mailbox == null) continue;
				if (mailbox.Delimiter != '\0') this.serverDelimiter = mailbox.Delimiter;
				mailboxes.Add(mailbox);
			}
			mailboxes.Sort((a, b) => String.CompareOrdinal(a.Name, b.Name));

			// Local folders are made outside folderLock: CreateFolder locks its parent, and a folder
			// created by the user holds its parent's lock while it asks for folderLock.
			HashSet<string> serverNames = new HashSet<string>();
			lock (this.noSelectMailboxes)
			{
				this.noSelectMailboxes.Clear();
			}

			foreach (ListNotification mailbox in mailboxes)
			{
				if ((mailbox.Flags & ListResponseFlags.NonExistant) != 0) continue;

				string[] names = this.GetLocalNames(mailbox.Name, mailbox.Delimiter);
				if (names == null) continue;

				serverNames.Add(mailbox.Name);
				if ((mailbox.Flags & ListResponseFlags.NoSelect) != 0)
				{
					lock (this.noSelectMailboxes)
					{
						this.noSelectMailboxes.Add(mailbox.Name);
					}
				}

				this.GetLocalFolder(root, names, mailbox.Name, mailbox.Delimiter);

				string relativePath = String.Join(root.Delimiter.ToString(), names);
				if ((mailbox.Flags & ListResponseFlags.Sent) != 0) this.account.ChangeSpecialFolder(SpecialFolderType.Sent, relativePath);
				if ((mailbox.Flags & ListResponseFlags.Drafts) != 0) this.account.ChangeSpecialFolder(SpecialFolderType.Draft, relativePath);
				if ((mailbox.Flags & ListResponseFlags.Trash) != 0) this.account.ChangeSpecialFolder(SpecialFolderType.Trash, relativePath);
				if ((mailbox.Flags & ListResponseFlags.Spam) != 0) this.account.ChangeSpecialFolder(SpecialFolderType.Spam, relativePath);
			}

			lock (this.folderLock)
			{
				// A folder the server listed before and lists no more was deleted there.
				HashSet<ulong> removed = new HashSet<ulong>();
				foreach (Folder local in GetFolderTree(root))
				{
					string name = local.dataObject.UniqueId as string;
					if (name == null || serverNames.Contains(name) || removed.Contains(local.dataObject.Oid)) continue;
					this.RemoveLocalFolder(local, removed);
				}
			}

			lock (this.instanceLock)
			{
				this.folderListSynchronized = true;
			}
		}

		/// <summary>
		/// Finds or makes the local folder of a server folder, with the folders above it.
		/// </summary>
		private Folder GetLocalFolder(Folder root, string[] names, string serverName, char delimiter)
		{
			Folder parent = root;
			Folder folder = null;
			for (int i = 0; i < names.Length; i++)
			{
				folder = Folder.GetFolder(parent.Path + parent.Delimiter + names[i]);
				string partServerName = (i == names.Length - 1) ? serverName : this.GetServerNamePart(serverName, delimiter, i, names.Length);
				if (folder == null)
				{
					// The server name is set first, so Create knows the server has the folder.
					Folder newFolder = new Folder(FolderType.Mail, names[i]);
					newFolder.dataObject.UniqueId = partServerName;
					folder = parent.CreateFolder(newFolder);
				}
				else if (i == names.Length - 1 && !serverName.Equals(folder.dataObject.UniqueId as string))
				{
					folder.dataObject.UniqueId = serverName;
					RepositoryFactory.FolderRepository.ModifyItem(folder.dataObject, "uniqueId");
				}
				parent = folder;
			}
			return folder;
		}

		/// <summary>
		/// Gets the server name of the folder at a level above a server folder, e.g. "A.B" for
		/// level 1 of "A.B.C".
		/// </summary>
		private string GetServerNamePart(string serverName, char delimiter, int level, int levels)
		{
			string name = serverName;
			for (int i = levels - 1; i > level; i--)
			{
				name = name.Substring(0, name.LastIndexOf(delimiter));
			}
			return name;
		}

		/// <summary>
		/// Drops a folder, the folders below it and their messages from the local store only.
		/// </summary>
		private void RemoveLocalFolder(Folder folder, HashSet<ulong> removed)
		{
			List<IFolder> rows = new List<IFolder>();
			List<ulong> oids = new List<ulong>();
			List<Folder> tree = GetFolderTree(folder);
			tree.Insert(0, folder);
			// Children go before their parents.
			tree.Reverse();
			foreach (Folder f in tree)
			{
				rows.Add(f.dataObject);
				oids.Add(f.dataObject.Oid);
				removed.Add(f.dataObject.Oid);
			}

			List<IMailRepositoryItem> items = FindItems(new IntegerListQuery("folder", oids));
			if (items.Count > 0) RepositoryFactory.MailRepository.Remove(items);
			RepositoryFactory.FolderRepository.Remove(rows);
		}

		public void Create(Folder folder)
		{
			lock (this.folderLock)
			{
				// A folder that came from the server's list has its server name already. Offline,
				// the folder is created on the server when the account goes online.
				if (folder.dataObject.UniqueId != null || !this.IsOnline) return;

				string name = GetSelectPath(this.account, folder);
				using (ConnectionContext context = new ConnectionContext(this.account))
				{
					BasicResponse response;
					this.RunCommand(context, new Command("CREATE", new FolderNameParameter(name)), out response);
					if (response.Status != "OK")
					{
						// A folder the server has already (a special folder asked for before the
						// folder list came) is taken as it is.
						BasicResponse listResponse;
						bool exists = false;
						foreach (Notification notification in this.RunCommand(context, new Command("LIST", "\"\"", new FolderNameParameter(name)), out listResponse))
						{
							ListNotification mailbox = notification as ListNotification;
							if (mailbox != null && mailbox.Name == name) exists = true;
						}
						if (!exists)
						{
							throw new ImapException(this.account, SynchronizerResources.CreateFolder, response.Message);
						}
					}
				}

				folder.dataObject.UniqueId = name;
				RepositoryFactory.FolderRepository.ModifyItem(folder.dataObject, "uniqueId");
			}
		}

		public void Remove(Folder folder)
		{
			lock (this.folderLock)
			{
				string name = folder.dataObject.UniqueId as string;
				if (name == null) return;
				if (name.Equals("INBOX", StringComparison.OrdinalIgnoreCase))
				{
					throw new ImapException(this.account, SynchronizerResources.CannotDeleteINBOXFolder);
				}

				if (this.IsOnline)
				{
					using (ConnectionContext context = new ConnectionContext(this.account))
					{
						this.Run(context, new DeleteCommand(name));
					}
					return;
				}

				// Offline the row stays, flagged deleted, until the server folder is deleted.
				folder.dataObject.Flags |= FolderFlags.Deleted;
				RepositoryFactory.FolderRepository.ModifyItem(folder.dataObject, "flags");
			}
		}

		public void Copy(Folder folder, Folder targetFolder)
		{
			// The folder copy is created through Create and its messages are copied one by one,
			// so the server needs nothing more here.
		}

		public MoveResult Move(Folder folder, Folder targetFolder)
		{
			if (!this.IsAccountFolderOrBelow(targetFolder)) return MoveResult.DeleteAndCopy;

			lock (this.folderLock)
			{
				string oldName = folder.dataObject.UniqueId as string;
				if (oldName == null) return MoveResult.Local;
				if (!this.IsOnline) return MoveResult.DeleteAndCopy;

				string newName = this.GetServerName(targetFolder, folder.Name);
				this.RenameOnServer(folder, oldName, newName);
				return MoveResult.Local;
			}
		}

		public bool Rename(Folder folder, string newName)
		{
			lock (this.folderLock)
			{
				string oldName = folder.dataObject.UniqueId as string;
				if (GetSelectPath(this.account, folder).Equals("INBOX", StringComparison.OrdinalIgnoreCase))
				{
					throw new ImapException(this.account, SynchronizerResources.CannotRenameINBOXFolder);
				}
				// A folder not on the server yet is created there under its new name.
				if (oldName == null) return true;
				if (!this.IsOnline) return false;

				this.RenameOnServer(folder, oldName, this.GetServerName(folder.ParentFolder, newName));
				return true;
			}
		}

		/// <summary>
		/// Renames a server folder and gives the folder and those below it their new server names.
		/// </summary>
		private void RenameOnServer(Folder folder, string oldName, string newName)
		{
			using (ConnectionContext context = new ConnectionContext(this.account))
			{
				this.Run(context, new Command("RENAME", new FolderNameParameter(oldName), new FolderNameParameter(newName)));
			}

			foreach (Folder child in GetFolderTree(folder))
			{
				string childName = child.dataObject.UniqueId as string;
				if (childName != null && childName.StartsWith(oldName, StringComparison.Ordinal))
				{
					child.dataObject.UniqueId = newName + childName.Substring(oldName.Length);
					RepositoryFactory.FolderRepository.ModifyItem(child.dataObject, "uniqueId");
				}
			}
			folder.dataObject.UniqueId = newName;
			RepositoryFactory.FolderRepository.ModifyItem(folder.dataObject, "uniqueId");
		}

		#endregion

		#region Pending changes

		/// <summary>
		/// Carries out what was changed locally: folders created, messages appended, copied,
		/// moved, flagged and removed, folders deleted.
		/// </summary>
		private void PushChanges(WorkerStatus status)
		{
			Folder root = this.account.AccountFolder;
			if (root == null) return;

			lock (this.folderLock)
			{
				foreach (Folder folder in GetFolderTree(root))
				{
					if (folder.dataObject.UniqueId == null && (folder.dataObject.Flags & FolderFlags.Deleted) == 0)
					{
						this.Create(folder);
					}
				}
			}

			this.PushItemChanges(status);

			lock (this.folderLock)
			{
				HashSet<ulong> removed = new HashSet<ulong>();
				List<Folder> tree = GetFolderTree(root);
				tree.Reverse();
				foreach (Folder folder in tree)
				{
					string name = folder.dataObject.UniqueId as string;
					if (name == null || (folder.dataObject.Flags & FolderFlags.Deleted) == 0 || removed.Contains(folder.dataObject.Oid)) continue;

					using (ConnectionContext context = new ConnectionContext(this.account))
					{
						BasicResponse response;
						// A folder the server no longer has needs no deleting.
						this.RunCommand(context, new DeleteCommand(name), out response);
					}
					this.RemoveLocalFolder(folder, removed);
				}
			}
		}

		private void PushItemChanges(WorkerStatus status)
		{
			List<IMailRepositoryItem> pending = FindItems(new BooleanQuery(true,
				new FieldQuery("account", this.account.Configuration.ConfigurationUID),
				new NotQuery(new FieldQuery("syncFlags", "0"))));

			Dictionary<ulong, List<IMailRepositoryItem>> perFolder = new Dictionary<ulong, List<IMailRepositoryItem>>();
			foreach (IMailRepositoryItem item in pending)
			{
				// Nothing to do for a message waiting to be found on the server, nor yet for one
				// whose move is still being stored.
				if ((item.SynchronizationFlags & ~NewItems) == 0) continue;
				if ((item.SynchronizationFlags & CopyItems) != 0 && item.OldFolderId == item.FolderId) continue;

				List<IMailRepositoryItem> list;
				if (!perFolder.TryGetValue(item.FolderId, out list)) perFolder.Add(item.FolderId, list = new List<IMailRepositoryItem>());
				list.Add(item);
			}

			foreach (KeyValuePair<ulong, List<IMailRepositoryItem>> entry in perFolder)
			{
				Folder folder = Folder.GetFolderObjectByOid(entry.Key);
				if (folder == null || !this.IsServerFolder(folder) || (folder.dataObject.Flags & FolderFlags.Deleted) != 0)
				{
					// The folder is gone, or goes with its server folder.
					RepositoryFactory.MailRepository.Remove(entry.Value);
					continue;
				}
				if (folder.dataObject.UniqueId == null) continue;

				this.PushItems(status, folder, entry.Value);
			}
		}

		private void PushItems(WorkerStatus status, Folder folder, List<IMailRepositoryItem> items)
		{
			List<IMailRepositoryItem> dropped = new List<IMailRepositoryItem>();
			Dictionary<ulong, List<IMailRepositoryItem>> copies = new Dictionary<ulong, List<IMailRepositoryItem>>();
			List<IMailRepositoryItem> flagged = new List<IMailRepositoryItem>();
			List<IMailRepositoryItem> settled = new List<IMailRepositoryItem>();
			Dictionary<IMailRepositoryItem, MailFlags> pushed = new Dictionary<IMailRepositoryItem, MailFlags>();

			foreach (IMailRepositoryItem item in items)
			{
				if ((item.SynchronizationFlags & UploadItems) != 0)
				{
					if ((item.Flags & MailFlags.Deleted) != 0) dropped.Add(item);
					else this.Append(status, folder, item);
				}
				else if ((item.SynchronizationFlags & CopyItems) != 0)
				{
					List<IMailRepositoryItem> list;
					if (!copies.TryGetValue(item.OldFolderId, out list)) copies.Add(item.OldFolderId, list = new List<IMailRepositoryItem>());
					list.Add(item);
				}
			}

			foreach (KeyValuePair<ulong, List<IMailRepositoryItem>> entry in copies)
			{
				this.CopyOnServer(status, Folder.GetFolderObjectByOid(entry.Key), folder, entry.Value);
			}

			foreach (IMailRepositoryItem item in items)
			{
				if ((item.SynchronizationFlags & SynchronizeFlags) == 0 || dropped.Contains(item)) continue;
				if ((item.SynchronizationFlags & (UploadItems | CopyItems)) != 0) continue;

				if (ToUid(item.UniqueId) != null) flagged.Add(item);
				else if ((item.SynchronizationFlags & NewItems) == 0)
				{
					// Never reached the server.
					if ((item.Flags & MailFlags.Deleted) != 0) dropped.Add(item);
					else settled.Add(item);
				}
			}

			if (flagged.Count > 0)
			{
				status.UpdateStatus(SynchronizerResources.SynchronizingMessageFlagsCaption,
					String.Format(SynchronizerResources.SynchronizingMessageFlagsDetail, folder.DisplayName));

				Dictionary<string, List<uint>> perFlags = new Dictionary<string, List<uint>>();
				bool expunge = false;
				foreach (IMailRepositoryItem item in flagged)
				{
					pushed[item] = item.Flags & ServerFlags;
					string flags = ImapFlags.FromMailFlags(item.Flags & ServerFlags, item.Type);
					List<uint> uids;
					if (!perFlags.TryGetValue(flags, out uids)) perFlags.Add(flags, uids = new List<uint>());
					uids.Add(ToUid(item.UniqueId).Value);
					lock (this.lastServerFlags)
					{
						this.lastServerFlags[folder.dataObject.Oid.ToString(CultureInfo.InvariantCulture) + "/" +
							ToUid(item.UniqueId).Value.ToString(CultureInfo.InvariantCulture)] = item.Flags & ServerFlags;
					}

					if ((item.Flags & MailFlags.Deleted) != 0)
					{
						expunge = true;
						dropped.Add(item);
					}
					else
					{
						settled.Add(item);
					}
				}

				using (ConnectionContext context = new ConnectionContext(this.account, folder))
				{
					foreach (KeyValuePair<string, List<uint>> entry in perFlags)
					{
						entry.Value.Sort();
						this.Run(context, new Command("UID STORE", new SequenceSet(entry.Value).ImapSequence, "FLAGS.SILENT", "(" + entry.Key + ")"));
					}
					if (expunge)
					{
						this.Run(context, new Command("EXPUNGE"));
					}
				}
			}

			// Flags changed again while they were stored wait for the next push.
			settled.RemoveAll(item => pushed.ContainsKey(item) && pushed[item] != (item.Flags & ServerFlags));
			foreach (IMailRepositoryItem item in settled)
			{
				item.SynchronizationFlags &= ~SynchronizeFlags;
			}
			if (settled.Count > 0) RepositoryFactory.MailRepository.Modify(settled, "syncFlags");
			if (dropped.Count > 0) RepositoryFactory.MailRepository.Remove(dropped);
		}

		/// <summary>
		/// Appends a message stored locally to its server folder.
		/// </summary>
		private void Append(WorkerStatus status, Folder folder, IMailRepositoryItem item)
		{
			status.UpdateStatus(SynchronizerResources.UploadingMessagesCaption,
				String.Format(SynchronizerResources.UploadingMessagesDetail, folder.DisplayName));

			string name = GetSelectPath(this.account, folder);
			Stream message = new MailView(new StoredMail(item.Envelope, item.Structure, item.Size)).Stream;
			BasicResponse response;
			using (ConnectionContext context = new ConnectionContext(this.account))
			{
				this.RunCommand(context, new AppendCommand(name, item.Flags & ServerFlags, item.Type, message), out response);
			}
			if (response.Status != "OK")
			{
				throw new ImapException(this.account,
					String.Format(SynchronizerResources.MessageWasnTUploadedTo3, this.account.Configuration.AccountName, item.Envelope.Subject),
					response.Message);
			}

			// APPENDUID (UIDPLUS) names the new message; without it the next synchronization of the
			// folder finds the message by its Message-ID.
			Match match = Regex.Match(response.Message, @"\[APPENDUID (\d+) (\d+)\]", RegexOptions.IgnoreCase);
			if (match.Success)
			{
				item.VersionId = Int64.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
				item.UniqueId = Int64.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
				item.SynchronizationFlags &= ~(UploadItems | SynchronizeFlags | NewItems);
			}
			else
			{
				item.UniqueId = null;
				item.SynchronizationFlags = (item.SynchronizationFlags & ~(UploadItems | SynchronizeFlags)) | NewItems;
			}
			RepositoryFactory.MailRepository.Modify(new IMailRepositoryItem[] { item }, new string[] { "uniqueId", "versionId", "syncFlags" });
		}

		/// <summary>
		/// Copies messages from the server folder they came from into their folder now. A message
		/// that has no local copy left in the old folder was moved, so it is deleted there.
		/// </summary>
		private void CopyOnServer(WorkerStatus status, Folder source, Folder target, List<IMailRepositoryItem> items)
		{
			if (source == null || !this.IsServerFolder(source) || source.dataObject.UniqueId == null)
			{
				// The old server folder is gone: the messages are appended instead, if their
				// bodies are here.
				foreach (IMailRepositoryItem item in items)
				{
					item.UniqueId = null;
					item.OldFolderId = 0;
					item.SynchronizationFlags = (item.SynchronizationFlags & ~CopyItems) | UploadItems;
				}
				RepositoryFactory.MailRepository.Modify(items, new string[] { "uniqueId", "syncFlags", "syncFolder" });
				return;
			}

			status.UpdateStatus(SynchronizerResources.CopyingMessagesCaption,
				String.Format(SynchronizerResources.CopyingMessagesDetail, source.DisplayName));

			List<uint> uids = new List<uint>();
			foreach (IMailRepositoryItem item in items)
			{
				uint? uid = ToUid(item.UniqueId);
				if (uid != null) uids.Add(uid.Value);
			}
			uids.Sort();

			HashSet<uint> kept = new HashSet<uint>();
			foreach (IMailRepositoryItem item in FindItems(new FieldQuery("folder", source.dataObject.Oid.ToString(CultureInfo.InvariantCulture))))
			{
				// A message whose move is still being stored has its new folder here before the
				// store has it: it is leaving.
				uint? uid = ToUid(item.UniqueId);
				if (uid != null && item.FolderId == source.dataObject.Oid) kept.Add(uid.Value);
			}
			List<uint> moved = uids.FindAll(uid => !kept.Contains(uid));

			Dictionary<uint, uint> copied = new Dictionary<uint, uint>();
			long copiedValidity = 0;
			if (uids.Count > 0)
			{
				using (ConnectionContext context = new ConnectionContext(this.account, source))
				{
					BasicResponse response;
					this.RunCommand(context, new Command("UID COPY", new SequenceSet(uids).ImapSequence, new FolderNameParameter(GetSelectPath(this.account, target))), out response);
					if (response.Status != "OK")
					{
						throw new ImapException(this.account, Imap_base.FailedWhenRunningCommand, response.Message);
					}

					// COPYUID (UIDPLUS) pairs the old UIDs with the new ones.
					Match match = Regex.Match(response.Message, @"\[COPYUID (\d+) ([0-9:,]+) ([0-9:,]+)\]", RegexOptions.IgnoreCase);
					if (match.Success)
					{
						copiedValidity = Int64.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
						IEnumerator<uint> newUids = new SequenceSet(match.Groups[3].Value).GetEnumerator();
						foreach (uint oldUid in new SequenceSet(match.Groups[2].Value))
						{
							if (!newUids.MoveNext()) break;
							copied[oldUid] = newUids.Current;
						}
					}

					if (moved.Count > 0)
					{
						this.Run(context, new Command("UID STORE", new SequenceSet(moved).ImapSequence, "+FLAGS.SILENT", "(\\Deleted)"));
						this.Run(context, new Command("EXPUNGE"));
					}
				}
			}

			foreach (IMailRepositoryItem item in items)
			{
				uint? uid = ToUid(item.UniqueId);
				uint newUid;
				if (uid != null && copied.TryGetValue(uid.Value, out newUid))
				{
					item.UniqueId = (long)newUid;
					item.VersionId = copiedValidity;
					item.SynchronizationFlags &= ~CopyItems;
				}
				else
				{
					item.UniqueId = null;
					item.SynchronizationFlags = (item.SynchronizationFlags & ~CopyItems) | NewItems;
				}
				item.OldFolderId = 0;
			}
			RepositoryFactory.MailRepository.Modify(items, new string[] { "uniqueId", "versionId", "syncFlags", "syncFolder" });
		}

		#endregion

		#region Messages

		public void Activate(Folder folder)
		{
			lock (this.instanceLock)
			{
				if (this.activeFolders.Contains(folder)) return;
				this.activeFolders.Add(folder);
			}
			this.WatchFolder(folder);
		}

		public void Deactivate(Folder folder)
		{
			bool watched;
			lock (this.instanceLock)
			{
				this.activeFolders.Remove(folder);
				watched = this.idleFolders.Remove(folder);
			}

			ConnectionPool pool = this.account.ConnectionPool;
			if (watched && pool != null)
			{
				pool.ReleaseIdleConnection(folder);
			}
		}

		/// <summary>
		/// Keeps a connection with the folder selected, which waits in IDLE for the server to
		/// report changes (or sends NOOP now and then to a server without IDLE).
		/// </summary>
		private void WatchFolder(Folder folder)
		{
			if (!this.IsServerFolder(folder)) return;

			this.Enqueue(new SynchronizerCommand(status =>
			{
				if (folder.dataObject.UniqueId == null || this.IsNoSelect(folder)) return;
				lock (this.instanceLock)
				{
					if (!this.activeFolders.Contains(folder) || this.idleFolders.Contains(folder)) return;
					this.idleFolders.Add(folder);
				}
				ConnectionPool pool = this.account.ConnectionPool;
				if (pool != null) pool.AcquireIdleConnection(folder);
			}));
		}

		private bool IsNoSelect(Folder folder)
		{
			lock (this.noSelectMailboxes)
			{
				return this.noSelectMailboxes.Contains(GetSelectPath(this.account, folder));
			}
		}

		public void Synchronize(Folder folder, Action<CompletionEventArgs> completed)
		{
			if (!this.IsServerFolder(folder))
			{
				completed(new CompletionEventArgs(CompletionStatus.RanToCompletion));
				return;
			}
			this.ScheduleSynchronize(folder, completed);
		}

		/// <summary>
		/// Queues a synchronization of the folder, or joins one that waits in the queue.
		/// </summary>
		private void ScheduleSynchronize(Folder folder, Action<CompletionEventArgs> completed)
		{
			SynchronizerCommand command = null;
			lock (this.instanceLock)
			{
				if (this.queue != null)
				{
					SynchronizerCommand queued;
					if (this.queuedSynchronizations.TryGetValue(folder, out queued) && queued.AddCompletion(completed)) return;

					command = new SynchronizerCommand(status =>
					{
						lock (this.instanceLock)
						{
							SynchronizerCommand current;
							if (this.queuedSynchronizations.TryGetValue(folder, out current) && current == command)
							{
								this.queuedSynchronizations.Remove(folder);
							}
						}
						this.SynchronizeFolder(status, folder);
					});
					command.AddCompletion(completed);
					this.queuedSynchronizations[folder] = command;
				}
			}

			if (command == null)
			{
				if (completed != null) completed(new CompletionEventArgs(CompletionStatus.RanToCompletion));
			}
			else if (!this.Enqueue(command))
			{
				lock (this.instanceLock)
				{
					SynchronizerCommand current;
					if (this.queuedSynchronizations.TryGetValue(folder, out current) && current == command)
					{
						this.queuedSynchronizations.Remove(folder);
					}
				}
				command.CompleteUnrun();
			}
		}

		private void SynchronizeFolder(WorkerStatus status, Folder folder)
		{
			if (!this.IsServerFolder(folder) || (folder.dataObject.Flags & FolderFlags.Deleted) != 0) return;

			bool listed;
			lock (this.instanceLock)
			{
				listed = this.folderListSynchronized;
			}
			if (!listed) this.SynchronizeFolderList(status);

			this.PushChanges(status);

			if (folder.dataObject.UniqueId == null || (folder.dataObject.Flags & FolderFlags.Deleted) != 0 || this.IsNoSelect(folder)) return;

			status.UpdateStatus(SynchronizerResources.SynchronizingMessageListCaption,
				String.Format(SynchronizerResources.SynchronizingMessageListDetail, folder.DisplayName));

			using (ConnectionContext context = new ConnectionContext(this.account, folder))
			{
				this.SynchronizeMessages(status, context, folder);
			}
		}

		/// <summary>
		/// Brings the folder's messages in step with the server: messages gone from the server are
		/// dropped, flags changed there are taken over, new messages are stored with their
		/// envelope and structure (their parts are downloaded when first read).
		/// </summary>
		private void SynchronizeMessages(WorkerStatus status, ConnectionContext context, Folder folder)
		{
			SelectState state = this.GetSelectState(folder);
			string folderOid = folder.dataObject.Oid.ToString(CultureInfo.InvariantCulture);
			List<IMailRepositoryItem> localItems = FindItems(new FieldQuery("folder", folderOid));

			// A new UIDVALIDITY means the UIDs the local copies carry name other messages now: the
			// copies are dropped and the messages come again.
			uint? storedValidity = ToUid(folder.dataObject.VersionId);
			if (state.UidValidity != 0 && storedValidity != state.UidValidity)
			{
				if (storedValidity != null)
				{
					List<IMailRepositoryItem> stale = localItems.FindAll(item =>
						(item.SynchronizationFlags & (UploadItems | CopyItems)) == 0 &&
						(ToUid(item.UniqueId) != null || (item.SynchronizationFlags & NewItems) != 0));
					if (stale.Count > 0) RepositoryFactory.MailRepository.Remove(stale);
					localItems.RemoveAll(stale.Contains);
				}
				folder.dataObject.VersionId = (long)state.UidValidity;
				RepositoryFactory.FolderRepository.ModifyItem(folder.dataObject, "versionId");
			}

			// The EXISTS count the folder was selected with may be old, so the list is always asked
			// for; a server that refuses "1:*" on an empty folder has said so with EXISTS 0.
			Dictionary<uint, MailFlags> serverFlags = new Dictionary<uint, MailFlags>();
			BasicResponse response;
			List<Notification> flagList = this.RunCommand(context, new Command("UID FETCH", "1:*", "(UID FLAGS)"), out response);
			if (response.Status != "OK" && state.Exists != 0)
			{
				throw new ImapException(this.account, Imap_base.FailedWhenRunningCommand, response.Message);
			}
			if (response.Status == "OK")
			{
				foreach (Notification notification in flagList)
				{
					FetchNotification fetch = notification as FetchNotification;
					uint? uid = fetch == null ? null : GetFetchUid(fetch);
					if (uid == null) continue;
					object flags;
					fetch.Parts.TryGetValue("FLAGS", out flags);
					serverFlags[uid.Value] = ParseFlags(flags);
				}
			}

			Dictionary<uint, IMailRepositoryItem> known = new Dictionary<uint, IMailRepositoryItem>();
			List<IMailRepositoryItem> unmatched = new List<IMailRepositoryItem>();
			List<IMailRepositoryItem> removed = new List<IMailRepositoryItem>();
			List<IMailRepositoryItem> modified = new List<IMailRepositoryItem>();
			List<IMailRepositoryItem> changedHere = new List<IMailRepositoryItem>();
			foreach (IMailRepositoryItem item in localItems)
			{
				// Messages still to be appended or copied here are not on the server yet.
				if ((item.SynchronizationFlags & (UploadItems | CopyItems)) != 0) continue;

				uint? uid = ToUid(item.UniqueId);
				if (uid == null)
				{
					if ((item.SynchronizationFlags & NewItems) != 0) unmatched.Add(item);
					continue;
				}

				MailFlags flags;
				if (!serverFlags.TryGetValue(uid.Value, out flags))
				{
					removed.Add(item);
					continue;
				}
				known[uid.Value] = item;

				// Flags changed here and not stored on the server yet win. A change made here a
				// moment ago may not be marked yet: when the server still has the flags it had last
				// time, the difference is taken as such a change.
				string key = folderOid + "/" + uid.Value.ToString(CultureInfo.InvariantCulture);
				MailFlags lastFlags;
				bool seenBefore;
				lock (this.lastServerFlags)
				{
					seenBefore = this.lastServerFlags.TryGetValue(key, out lastFlags);
					this.lastServerFlags[key] = flags;
				}
				if ((item.SynchronizationFlags & SynchronizeFlags) == 0 && (item.Flags & ServerFlags) != flags)
				{
					if (seenBefore && lastFlags == flags)
					{
						item.SynchronizationFlags |= SynchronizeFlags;
						changedHere.Add(item);
					}
					else
					{
						item.Flags = (item.Flags & ~ServerFlags) | flags;
						modified.Add(item);
					}
				}
			}
			if (removed.Count > 0) RepositoryFactory.MailRepository.Remove(removed);
			if (modified.Count > 0) RepositoryFactory.MailRepository.Modify(modified, "flags");
			if (changedHere.Count > 0)
			{
				RepositoryFactory.MailRepository.Modify(changedHere, "syncFlags");
				this.ScheduleSynchronize(folder, null);
			}

			// A message moved or copied away from here, which the server still has here until the
			// move is carried out, is not new either; nor is one of the stored messages read above
			// whose move began while this ran (it is stored with its new folder only later).
			HashSet<uint> claimed = new HashSet<uint>();
			List<IMailRepositoryItem> leaving = FindItems(new FieldQuery("syncFolder", folderOid));
			leaving.AddRange(localItems);
			foreach (IMailRepositoryItem item in leaving)
			{
				uint? uid = ToUid(item.UniqueId);
				if ((item.SynchronizationFlags & CopyItems) != 0 && item.OldFolderId == folder.dataObject.Oid && uid != null) claimed.Add(uid.Value);
			}

			List<uint> newUids = new List<uint>();
			foreach (uint uid in serverFlags.Keys)
			{
				if (!known.ContainsKey(uid) && !claimed.Contains(uid)) newUids.Add(uid);
			}
			newUids.Sort();
			if (newUids.Count == 0) return;

			status.UpdateStatus(SynchronizerResources.DownloadingMessagesCaption,
				String.Format(SynchronizerResources.DownloadingMessagesDetail, folder.DisplayName));
			status.ProgressMaximum = newUids.Count;
			status.Progress = 0;

			for (int start = 0; start < newUids.Count; start += FetchBatchSize)
			{
				List<uint> batch = newUids.GetRange(start, Math.Min(FetchBatchSize, newUids.Count - start));
				List<IMailRepositoryItem> added = new List<IMailRepositoryItem>();
				List<IMailRepositoryItem> matched = new List<IMailRepositoryItem>();

				foreach (Notification notification in this.Run(context, new Command("UID FETCH", new SequenceSet(batch).ImapSequence,
					"(UID FLAGS INTERNALDATE RFC822.SIZE ENVELOPE BODYSTRUCTURE)")))
				{
					FetchNotification fetch = notification as FetchNotification;
					uint? uid = fetch == null ? null : GetFetchUid(fetch);
					if (uid == null || !batch.Contains(uid.Value) || !fetch.Parts.ContainsKey("ENVELOPE")) continue;

					IMailRepositoryItem item = this.CreateItem(folder, fetch, uid.Value, state.UidValidity);
					lock (this.lastServerFlags)
					{
						this.lastServerFlags[folderOid + "/" + uid.Value.ToString(CultureInfo.InvariantCulture)] = item.Flags & ServerFlags;
					}

					// A message appended or copied here by this client without UIDPLUS is the local
					// one with the same Message-ID.
					IMailRepositoryItem local = item.Envelope.MessageId == null ? null :
						unmatched.Find(candidate => item.Envelope.MessageId.Equals(candidate.Envelope.MessageId));
					if (local != null)
					{
						unmatched.Remove(local);
						local.UniqueId = item.UniqueId;
						local.VersionId = item.VersionId;
						local.SynchronizationFlags &= ~NewItems;
						if ((local.SynchronizationFlags & SynchronizeFlags) == 0)
						{
							local.Flags = (local.Flags & ~ServerFlags) | (item.Flags & ServerFlags);
						}
						matched.Add(local);
					}
					else
					{
						added.Add(item);
					}
				}

				if (matched.Count > 0) RepositoryFactory.MailRepository.Modify(matched, new string[] { "uniqueId", "versionId", "syncFlags", "flags" });
				if (added.Count > 0) RepositoryFactory.MailRepository.Add(added);
				// Unread messages new in the Inbox are announced, as POP3 mail received there is.
				List<IMailRepositoryItem> arrived = added.FindAll(item => (item.Flags & MailFlags.HasBeenRead) == 0);
				if (arrived.Count > 0 && this.account.GetSpecialFolderType(folder) == SpecialFolderType.Inbox) MailClient.UI.Notifications.Notifier.Instance.AddGroupedNotification(arrived.ConvertAll(item => new MailClient.Storage.Application.Mail.MailItem(folder, item)), this.account, null);
				status.Progress = start + batch.Count;
			}
		}

		/// <summary>
		/// Makes the stored form of a message the server described.
		/// </summary>
		private IMailRepositoryItem CreateItem(Folder folder, FetchNotification fetch, uint uid, uint uidValidity)
		{
			IMailEnvelope envelope;
			try
			{
				envelope = new MailEnvelope((ListParameter)fetch.Parts["ENVELOPE"]);
			}
			catch (Exception)
			{
				envelope = new MailEnvelope();
			}

			BodyStructure structure;
			object bodyStructure;
			try
			{
				structure = fetch.Parts.TryGetValue("BODYSTRUCTURE", out bodyStructure) && bodyStructure is ListParameter
					? new BodyStructure((ListParameter)bodyStructure)
					: new BodyStructure();
			}
			catch (Exception)
			{
				structure = new BodyStructure();
			}

			object value;
			long size = 0;
			if (fetch.Parts.TryGetValue("RFC822.SIZE", out value)) Int64.TryParse(value.ToString(), NumberStyles.None, CultureInfo.InvariantCulture, out size);

			fetch.Parts.TryGetValue("FLAGS", out value);
			MailFlags flags = ParseFlags(value);
			if (new MailView(new StoredMail(envelope, structure, size)).Attachments.Count > 0) flags |= MailFlags.HasAttachments;

			fetch.Parts.TryGetValue("INTERNALDATE", out value);
			DateTime receivedDate = ParseInternalDate(value);

			MailType type = MailType.Received;
			switch (this.account.GetSpecialFolderType(folder))
			{
				case SpecialFolderType.Sent: type = MailType.Sent; break;
				case SpecialFolderType.Draft: type = MailType.Draft; break;
			}

			return new MailRepositoryItem(envelope, structure, flags, type, size, 0L, TimeSpan.Zero,
				this.account.Configuration.ConfigurationUID, folder.dataObject.Oid, (long)uid, (long)uidValidity,
				0UL, 0UL, receivedDate, new CategoryRelationList());
		}

		public void Add(Folder folder, IEnumerable<IMailRepositoryItem> items)
		{
			if (!this.IsServerFolder(folder)) return;

			List<IMailRepositoryItem> uploads = new List<IMailRepositoryItem>();
			bool pending = false;
			foreach (IMailRepositoryItem item in items)
			{
				// A copy the server makes itself (CopyItems) or has made needs no upload.
				if (item.UniqueId == null && (item.SynchronizationFlags & (UploadItems | CopyItems | NewItems)) == 0)
				{
					item.SynchronizationFlags |= UploadItems;
					uploads.Add(item);
				}
				if ((item.SynchronizationFlags & (UploadItems | CopyItems)) != 0) pending = true;
			}

			if (uploads.Count > 0) RepositoryFactory.MailRepository.Modify(uploads, "syncFlags");
			if (pending) this.ScheduleSynchronize(folder, null);
		}

		public void Copy(Folder folder, IEnumerable<RepositoryItemPair<IMailRepositoryItem>> items, Folder targetFolder)
		{
			if (!this.IsServerFolder(targetFolder)) return;

			foreach (RepositoryItemPair<IMailRepositoryItem> pair in items)
			{
				IMailRepositoryItem original = pair.OriginalItem;
				if (ToUid(original.UniqueId) != null && (original.SynchronizationFlags & (UploadItems | CopyItems)) == 0)
				{
					// The server copies the message from this folder.
					pair.Item.UniqueId = original.UniqueId;
					pair.Item.OldFolderId = folder.dataObject.Oid;
					pair.Item.SynchronizationFlags = CopyItems;
				}
				else
				{
					// The copy is appended.
					pair.Item.UniqueId = null;
					pair.Item.OldFolderId = 0;
					pair.Item.SynchronizationFlags = 0;
				}
			}
		}

		public MoveResult Move(Folder folder, IEnumerable<IMailRepositoryItem> items, Folder targetFolder)
		{
			// Into another account the message is copied there and removed here.
			if (!this.IsServerFolder(targetFolder)) return MoveResult.DeleteAndCopy;

			List<IMailRepositoryItem> changed = new List<IMailRepositoryItem>();
			foreach (IMailRepositoryItem item in items)
			{
				// A message not on the server is appended to its new folder.
				if ((item.SynchronizationFlags & UploadItems) != 0 || ToUid(item.UniqueId) == null) continue;

				if ((item.SynchronizationFlags & CopyItems) == 0)
				{
					item.OldFolderId = folder.dataObject.Oid;
					item.SynchronizationFlags |= CopyItems;
				}
				else if (item.OldFolderId == targetFolder.dataObject.Oid)
				{
					// Moved back before the server saw the first move.
					item.OldFolderId = 0;
					item.SynchronizationFlags &= ~CopyItems;
				}
				changed.Add(item);
			}

			if (changed.Count > 0)
			{
				RepositoryFactory.MailRepository.Modify(changed, new string[] { "syncFlags", "syncFolder" });
				this.ScheduleSynchronize(targetFolder, null);
			}
			return MoveResult.Local;
		}

		public RemoveResult Remove(Folder folder, IEnumerable<IMailRepositoryItem> items)
		{
			List<IMailRepositoryItem> list = new List<IMailRepositoryItem>(items);
			if (!this.IsServerFolder(folder)) return RemoveResult.Local;

			// Messages the server never had are removed here at once.
			if (list.TrueForAll(item => ToUid(item.UniqueId) == null && (item.SynchronizationFlags & (CopyItems | NewItems)) == 0))
			{
				return RemoveResult.Local;
			}

			// The others are flagged deleted, which hides them, until the server expunged them.
			foreach (IMailRepositoryItem item in list)
			{
				item.Flags |= MailFlags.Deleted;
				item.SynchronizationFlags |= SynchronizeFlags;
			}
			RepositoryFactory.MailRepository.Modify(list, new string[] { "flags", "syncFlags" });
			this.ScheduleSynchronize(folder, null);
			return RemoveResult.RemovePending;
		}

		public void Modify(Folder folder, IEnumerable<RepositoryItemPair<IMailRepositoryItem>> items, IEnumerable<string> fields)
		{
			if (!this.IsServerFolder(folder) || !new List<string>(fields).Contains("flags")) return;

			List<IMailRepositoryItem> changed = new List<IMailRepositoryItem>();
			foreach (RepositoryItemPair<IMailRepositoryItem> pair in items)
			{
				if (pair.OriginalItem != null && (pair.Item.Flags & ServerFlags) == (pair.OriginalItem.Flags & ServerFlags)) continue;
				pair.Item.SynchronizationFlags |= SynchronizeFlags;
				changed.Add(pair.Item);
			}

			if (changed.Count > 0)
			{
				RepositoryFactory.MailRepository.Modify(changed, "syncFlags");
				this.ScheduleSynchronize(folder, null);
			}
		}

		public void PrefetchItems(Folder folder, IEnumerable<IMailRepositoryItem> items, PrefetchType prefetchType, PrefetchPriority priority, Action<CompletionEventArgs> completed)
		{
			List<IMailRepositoryItem> list = new List<IMailRepositoryItem>(items);

			SynchronizerCommand command = new SynchronizerCommand(status =>
			{
				status.UpdateStatus(SynchronizerResources.DownloadingMessagePart, folder.DisplayName);
				foreach (IMailRepositoryItem item in list)
				{
					this.DownloadParts(folder, item, true, true);
				}
			});
			command.AddCompletion(completed);

			if (!this.IsServerFolder(folder) || !this.Enqueue(command))
			{
				// Offline only what is here already counts.
				bool complete = list.TrueForAll(item => GetMissingParts(item.Structure, true, true, new List<IStoredMimePart>()).Count == 0);
				completed(complete
					? new CompletionEventArgs(CompletionStatus.RanToCompletion)
					: new CompletionEventArgs(new ImapException(this.account, SynchronizerResources.UnableToPrefetch)));
			}
		}

		#endregion

		#region Message parts

		public Stream GetItemHeader(Folder folder, IMailRepositoryItem item, IStoredMimePart part, string partName)
		{
			if (!part.IsHeaderDownloaded)
			{
				this.Download(folder, item, new IStoredMimePart[] { part }, new IStoredMimePart[0]);
			}
			return part.HeaderStream;
		}

		public Stream GetItemContent(Folder folder, IMailRepositoryItem item, IStoredMimePart part, string partName, bool encoded)
		{
			if (!part.IsContentDownloaded)
			{
				this.Download(folder, item, new IStoredMimePart[0], new IStoredMimePart[] { part });
			}
			return encoded ? part.EncodedStream : part.ContentStream;
		}

		/// <summary>
		/// Downloads the parts of a message not here yet.
		/// </summary>
		private void DownloadParts(Folder folder, IMailRepositoryItem item, bool headers, bool contents)
		{
			List<IStoredMimePart> missingHeaders = GetMissingParts(item.Structure, true, false, new List<IStoredMimePart>());
			List<IStoredMimePart> missingContents = GetMissingParts(item.Structure, false, true, new List<IStoredMimePart>());
			if (missingHeaders.Count > 0 || missingContents.Count > 0)
			{
				this.Download(folder, item, missingHeaders, missingContents);
			}
		}

		private static List<IStoredMimePart> GetMissingParts(IMimePart part, bool headers, bool contents, List<IStoredMimePart> result)
		{
			IStoredMimePart stored = part as IStoredMimePart;
			if (stored != null && ((headers && !stored.IsHeaderDownloaded) || (contents && !stored.IsContentDownloaded)))
			{
				result.Add(stored);
			}
			foreach (IMimePart subpart in part.Subparts)
			{
				GetMissingParts(subpart, headers, contents, result);
			}
			return result;
		}

		/// <summary>
		/// Fetches part headers and bodies with one command and stores them. The message is "TEXT";
		/// its header is the section HEADER and its body TEXT, a subpart "1.2" has the header
		/// 1.2.MIME and the body 1.2. A multipart body is only the space before its first part,
		/// which is kept empty.
		/// </summary>
		private void Download(Folder folder, IMailRepositoryItem item, ICollection<IStoredMimePart> headerParts, ICollection<IStoredMimePart> contentParts)
		{
			IMailRepository repository = RepositoryFactory.MailRepository;
			Dictionary<string, KeyValuePair<string, bool>> sections = new Dictionary<string, KeyValuePair<string, bool>>();

			foreach (IStoredMimePart part in contentParts)
			{
				string name = part.ToString();
				if (part.ContentType.Type.Equals("multipart", StringComparison.OrdinalIgnoreCase))
				{
					repository.SetPartContent(item, name, new MemoryStream(new byte[0]), true);
					continue;
				}
				sections["BODY[" + (name == "TEXT" ? "TEXT" : name) + "]"] = new KeyValuePair<string, bool>(name, false);
			}
			foreach (IStoredMimePart part in headerParts)
			{
				string name = part.ToString();
				sections["BODY[" + (name == "TEXT" ? "HEADER" : name + ".MIME") + "]"] = new KeyValuePair<string, bool>(name, true);
			}

			uint? uid = ToUid(item.UniqueId);
			if (sections.Count == 0 || uid == null || (item.SynchronizationFlags & CopyItems) != 0 || !this.IsOnline) return;

			List<string> fetchItems = new List<string>() { "UID" };
			foreach (string section in sections.Keys)
			{
				fetchItems.Add("BODY.PEEK" + section.Substring(4));
			}

			List<Notification> notifications;
			using (ConnectionContext context = new ConnectionContext(this.account, folder))
			{
				notifications = this.Run(context, new Command("UID FETCH", uid.Value.ToString(CultureInfo.InvariantCulture), "(" + String.Join(" ", fetchItems.ToArray()) + ")"));
			}

			foreach (Notification notification in notifications)
			{
				FetchNotification fetch = notification as FetchNotification;
				if (fetch == null || GetFetchUid(fetch) != uid) continue;

				foreach (KeyValuePair<string, object> entry in fetch.Parts)
				{
					KeyValuePair<string, bool> target;
					if (!sections.TryGetValue(entry.Key, out target)) continue;

					byte[] data = entry.Value as byte[];
					if (data == null)
					{
						data = entry.Value is NilParameter ? new byte[0] : System.Text.Encoding.UTF8.GetBytes(entry.Value.ToString());
					}

					if (target.Value)
					{
						repository.SetPartHeader(item, target.Key, new MemoryStream(data));
					}
					else
					{
						repository.SetPartContent(item, target.Key, new MemoryStream(data), true);
					}
				}
			}
		}

		public Uri GetItemUri(Folder folder, IMailRepositoryItem item)
		{
			return this.GetItemUri(folder, item, null, null);
		}

		/// <summary>
		/// Gets an IMAP URL of the message (or of one part), authorized for submission (URLAUTH),
		/// so a server that takes BURL can fetch it; null when the server has no URLAUTH.
		/// </summary>
		public Uri GetItemUri(Folder folder, IMailRepositoryItem item, IMimePart part, string partName)
		{
			uint? uid = ToUid(item.UniqueId);
			uint? uidValidity = ToUid(item.VersionId);
			if (uid == null || uidValidity == null || (item.SynchronizationFlags & CopyItems) != 0 || !this.IsOnline) return null;

			string user = this.account.Credentials.UserName;
			string url = String.Format(CultureInfo.InvariantCulture, "imap://{0}@{1}:{2}/{3};UIDVALIDITY={4}/;UID={5}",
				Uri.EscapeDataString(user), this.account.IMAPConfiguration.Host, this.account.IMAPConfiguration.Port,
				Uri.EscapeDataString(GetSelectPath(this.account, folder)), uidValidity.Value, uid.Value);
			if (partName != null && partName != "TEXT") url += "/;SECTION=" + partName;

			using (ConnectionContext context = new ConnectionContext(this.account))
			{
				if (!context.Capabilities.HasCapability(ImapCapabilities.BasicCapabilities.UrlAuth)) return null;

				BasicResponse response;
				foreach (Notification notification in this.RunCommand(context,
					new Command("GENURLAUTH", new QuotedParameter(url + ";URLAUTH=submit+" + user), "INTERNAL"), out response))
				{
					UrlAuthNotification authorized = notification as UrlAuthNotification;
					if (authorized != null && response.Status == "OK") return new ImapUrl(authorized.AuthorizedUrl);
				}
			}
			return null;
		}

		#endregion

		#region Helpers

		private static List<IMailRepositoryItem> FindItems(QueryCondition condition)
		{
			return new List<IMailRepositoryItem>(RepositoryFactory.MailRepository.Find(new QueryDefinition(condition)));
		}

		/// <summary>
		/// Reads a UID (or UIDVALIDITY) as stored: a number of any type, or null.
		/// </summary>
		private static uint? ToUid(object value)
		{
			if (value == null || value is DBNull) return null;
			try
			{
				return Convert.ToUInt32(value, CultureInfo.InvariantCulture);
			}
			catch (FormatException)
			{
				return null;
			}
			catch (OverflowException)
			{
				return null;
			}
			catch (InvalidCastException)
			{
				return null;
			}
		}

		private static uint? GetFetchUid(FetchNotification fetch)
		{
			object value;
			if (!fetch.Parts.TryGetValue("UID", out value)) return null;
			return ToUid(value.ToString());
		}

		private static MailFlags ParseFlags(object flagList)
		{
			MailFlags flags = MailFlags.None;
			ListParameter list = flagList as ListParameter;
			if (list == null) return flags;

			foreach (object flag in list)
			{
				switch (flag.ToString().ToLowerInvariant())
				{
					case "\\seen": flags |= MailFlags.HasBeenRead; break;
					case "\\flagged": flags |= MailFlags.Flagged; break;
					case "\\answered": flags |= MailFlags.RepliedTo; break;
					case "\\deleted": flags |= MailFlags.Deleted; break;
					case "$forwarded": flags |= MailFlags.Forwarded; break;
					case "$mdnsent": flags |= MailFlags.DispositionNotified; break;
				}
			}
			return flags;
		}

		/// <summary>
		/// Reads an INTERNALDATE such as "17-Jul-1996 02:44:25 -0700".
		/// </summary>
		private static DateTime ParseInternalDate(object value)
		{
			string text = value == null ? String.Empty : value.ToString().Trim();
			int space = text.IndexOf(' ');
			if (space > 0) text = text.Substring(0, space).Replace('-', ' ') + text.Substring(space);

			DateTime date = (DateTime)new MailDateTime(text);
			return date == DateTime.MinValue ? DateTime.UtcNow : date;
		}

		#endregion
	}
}
