/*
 * Keeps a CalDAV account's local folder tree, credentials, online state and default-folder
 * choices, and hands server work to the Synchronizer and Connector made in the constructor. Load
 * must run before the folder members and Synchronize are used, since they read the root folder it
 * creates; Unload resets the loaded flag so Load can build it again. GoOnline and GoOffline switch
 * the synchronizer under a lock. The default calendar, tasks and contacts paths live in the
 * configuration with a priority each, which UpdateDefaultPath weighs before raising
 * SpecialFolderPathChanged.
 */
using System;
using System.Collections.Generic;
using MailClient.Accounts;
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Data;
using MailClient.Storage.Query;
using MailClient.Storage.Synchronization;
using Folder = MailClient.Storage.Application.Folder;

namespace MailClient.CalDav
{
	/// <summary>
	/// A calendar account on a CalDAV server. Its folder holds one local folder per calendar of
	/// the calendar home (the configuration's Host); the synchronizer keeps their events in step
	/// with the server while the account is online.
	/// </summary>
	public partial class CalDavAccount : ISynchronizableAccount, IAccountWithFolder, IBindableAccount, IAccount
	{
		protected ICalDavAccountConfiguration config;
		private bool online;
		private object onlineLock = new object();
		private bool loaded;
		protected IBindingAccount bindingAccount;
		internal Synchronizer synchronizer;
		private Connector connector;
		private Folder rootFolder;
		private Credentials credentials;

		#region Internals

		internal CalDavAccount(ICalDavAccountConfiguration config)
		{
			this.config = config;
			// One synchronizer and one connector serve this instance for its whole life, across
			// every online and offline switch.
			this.synchronizer = new Synchronizer(this);
			this.connector = new Connector(this);
		}

		#endregion

		#region IAccount

		public IAccountConfiguration Configuration
		{
			get { return config; }
		}

		public void Load()
		{
			if (!loaded)
			{
				loaded = true;
				// The loaded flag keeps this to one root folder per Load.
				rootFolder = Folder.TopFolder.CreateFolder(new Folder((IAccount)this));
				// Cleared so that the first GoOnline after a load starts the synchronizer instead
				// of returning early.
				online = false;
				// Credentials follow the configuration's model: its own, the bound mail account's,
				// or none for a server that needs no login.
				MailAccount binding = Utils.Accounts.GetBindingMailAccount(this);
				switch (this.config.AccountCredentialsModel)
				{
					case CredentialsModelTypes.Anonymous:
						this.credentials = null;
						break;
					case CredentialsModelTypes.UseBindingAccount:
						// When no mail account binds this one, the account's own configuration
						// supplies the credentials.
						this.credentials = new Credentials(binding != null ? binding.Configuration : this.Configuration);
						break;
					default:
						this.credentials = new Credentials(this.Configuration);
						break;
				}
			}
		}

		public void Unload()
		{
			if (loaded)
			{
				// A deleted account takes its folders and their items with it.
				if ((this.config as AccountConfiguration).Deleted)
				{
					// Matches the root itself or any path under root plus delimiter; the
					// descending path order puts a subfolder such as "A/B/C" ahead of its parent
					// "A/B".
					var folders = new List<IFolder>(RepositoryFactory.FolderRepository.Find(new QueryDefinition(
						new BooleanQuery(false,
						new FieldQuery("path", this.rootFolder.Path),
						new FieldQuery("path", this.rootFolder.Path + this.rootFolder.Delimiter, FieldQuery.QueryMatchType.StartsWith)),
						null, new OrderModifier(new SortField("path", SortField.SortOrder.Descending)))));
					// Events and tasks are found by the Oids of these folders and removed before
					// the folders themselves.
					var values = new List<ulong>();
					foreach (IFolder f in folders)
					{
						values.Add(f.Oid);
					}
					RepositoryFactory.EventRepository.Remove(new List<IScheduleRepositoryItem>(RepositoryFactory.EventRepository.Find(new QueryDefinition(
						new IntegerListQuery("folder", values)))));
					RepositoryFactory.TaskRepository.Remove(new List<IScheduleRepositoryItem>(RepositoryFactory.TaskRepository.Find(new QueryDefinition(
						new IntegerListQuery("folder", values)))));
					RepositoryFactory.FolderRepository.Remove(folders);
				}
				// The online flag is left untouched here; only Load resets it.
				loaded = false;
			}
		}

		public void GoOnline()
		{
			lock (onlineLock)
			{
				// A repeated call returns under the lock, so the synchronizer is started at most
				// once per online period.
				if (online)
					return;
				this.synchronizer.GoOnline();
				online = true;
			}
		}

		public void GoOffline()
		{
			lock (onlineLock)
			{
				if (!online)
					return;
				// The flag is cleared before the synchronizer stops, and both happen inside the
				// same lock as GoOnline.
				online = false;
				this.synchronizer.GoOffline();
			}
		}

		/// <summary>
		/// Uploads the local changes of each calendar and reads it from the server (Send and
		/// receive); nothing happens while the account is offline.
		/// </summary>
		public void Synchronize()
		{
			// Walks only the direct subfolders of the root, one per calendar.
			foreach (Folder folder in this.rootFolder.Subfolders)
				this.synchronizer.Synchronize(folder, null);
		}

		public string ReadableAccountType
		{
			get { return "CalDAV"; }
		}

		public MailClient.Accounts.OptionsControl CreateOptionsControl()
		{
			return new OptionsControl(this);
		}

		public bool Enabled
		{
			get
			{
				if (!this.Configuration.Enabled) return false;
				// An account bound to a mail account is enabled only while that account is enabled
				// too; an unbound one follows its own flag alone.
				return ((this.BindingAccount != null) ? this.BindingAccount.Enabled : true);
			}
		}

		#endregion

		#region IAccountWithFolder Members

		public event SpecialFolderPathChanged SpecialFolderPathChanged;

		public Folder AccountFolder
		{
			get { return rootFolder; }
		}

		public FolderType AllowedFolderTypes
		{
			get { return FolderType.Event | FolderType.Task; }
		}

		public string GetSpecialFolderPath(SpecialFolderType type)
		{
			switch (type)
			{
				case SpecialFolderType.AccountRoot:
					// Before Load there is no root folder, so the root path reads as null.
					return this.rootFolder == null ? null : this.rootFolder.Path;
				case SpecialFolderType.DefaultCalendar:
					return this.config.DefaultCalendarPath;
				case SpecialFolderType.DefaultTasks:
					return this.config.DefaultTasksPath;
				case SpecialFolderType.DefaultContacts:
					return this.config.DefaultContactsPath;
			}
			return null;
		}

		public Folder GetSpecialFolder(SpecialFolderType type)
		{
			string path = this.GetSpecialFolderPath(type);
			return path == null ? null : Folder.GetFolder(path);
		}

		public SpecialFolderType GetSpecialFolderType(Folder folder)
		{
			string path = folder.Path;
			// Paths are compared with ==, so a difference in letter case gives Undefined.
			if (this.rootFolder != null && path == this.rootFolder.Path) return SpecialFolderType.AccountRoot;
			if (path == this.config.DefaultCalendarPath) return SpecialFolderType.DefaultCalendar;
			if (path == this.config.DefaultTasksPath) return SpecialFolderType.DefaultTasks;
			if (path == this.config.DefaultContactsPath) return SpecialFolderType.DefaultContacts;
			return SpecialFolderType.Undefined;
		}

		/// <summary>
		/// Sets a default folder picked by a rule of the given priority. A path the user set
		/// (UserSet) always applies; a rule never replaces the path of an equal or stronger rule
		/// while that folder still exists.
		/// </summary>
		public void UpdateDefaultPath(SpecialFolderType type, DefaultFolderPriority priority, string path)
		{
			string oldPath = this.GetSpecialFolderPath(type);
			DefaultFolderPriority oldPriority;
			switch (type)
			{
				case SpecialFolderType.DefaultCalendar:
					oldPriority = this.config.DefaultCalendarPriority;
					break;
				case SpecialFolderType.DefaultTasks:
					oldPriority = this.config.DefaultTasksPriority;
					break;
				case SpecialFolderType.DefaultContacts:
					oldPriority = this.config.DefaultContactsPriority;
					break;
				default:
					return;
			}
			// A rule of the same or lower priority keeps the stored path only while that folder
			// can still be found; if the stored path is null or its folder is gone, any priority
			// replaces it.
			if (priority != DefaultFolderPriority.UserSet && priority <= oldPriority && oldPath != null && Folder.GetFolder(oldPath) != null)
				return;

			switch (type)
			{
				case SpecialFolderType.DefaultCalendar:
					this.config.DefaultCalendarPath = path;
					this.config.DefaultCalendarPriority = priority;
					break;
				case SpecialFolderType.DefaultTasks:
					this.config.DefaultTasksPath = path;
					this.config.DefaultTasksPriority = priority;
					break;
				case SpecialFolderType.DefaultContacts:
					this.config.DefaultContactsPath = path;
					this.config.DefaultContactsPriority = priority;
					break;
			}
			// Only a change of path raises the event; a change of priority alone raises nothing.
			if (oldPath != path && SpecialFolderPathChanged != null)
				SpecialFolderPathChanged(this, type, oldPath, path);
		}

		#endregion

		#region IBindableAccount

		public IBindingAccount BindingAccount
		{
			get { return this.bindingAccount; }
			set { this.bindingAccount = value; }
		}

		#endregion

		#region ISynchronizableAccount

		public IFolderSynchronizer GetFolderSynchronizer()
		{
			return this.synchronizer;
		}

		public IItemSynchronizer<T> GetItemSynchronizer<T>(FolderType resourceType)
		{
			// The one synchronizer handles both events and tasks; the cast gives null if it does
			// not implement the asked interface for T.
			if (resourceType == FolderType.Event || resourceType == FolderType.Task)
				return this.synchronizer as IItemSynchronizer<T>;
			return null;
		}

		#endregion

		#region Internals

		internal Connector Connector
		{
			get { return this.connector; }
		}

		internal Credentials Credentials
		{
			get { return this.credentials; }
		}

		public ICalDavAccountConfiguration CalDavConfiguration
		{
			get { return this.config; }
		}

		#endregion

		public override string ToString()
		{
			return Configuration.AccountName;
		}
	}
}
