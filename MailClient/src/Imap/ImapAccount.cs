/*
 * Ties one IMAP account's configuration to local folder storage, synchronization and server
 * connections. Load builds the root folder, resolves credentials and activates the inbox. GoOnline
 * and GoOffline create and tear down the connection pool and switch the synchronizer, under one
 * lock shared with ReceiveAsync. Special folder types are mapped to paths under the root folder,
 * using configured names or fixed defaults. Unload of an account marked deleted purges its folders
 * and the events, tasks, contacts and mail stored in them.
 */
using System;
using System.Collections.Generic;
using MailClient.Helpers;
using MailClient.Accounts;
using MailClient.Options;
using MailClient.Storage.Data;
using MailClient.Storage.Synchronization;
using MailClient.Imap.Sync;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Mail;
using MailClient.Utils;
using MailClient.Storage;
using Folder = MailClient.Storage.Application.Folder;

namespace MailClient.Imap
{
	/// <summary>
	/// Represents a single IMAP account.<br/>
	/// The account consists of special folders used for mail handling and is able to receive mail from the IMAP server specified in the settings.
	/// </summary>
	public class ImapAccount : ISynchronizableAccount, IAccountWithFolder, IReceiveAccount<MailItem>, IBindableAccount, IAccount
	{
		protected IImapAccountConfiguration config;
		/// <summary>
		/// True between a completed GoOnline and the next GoOffline; it is changed under onlineLock
		/// everywhere except the reset in Load.
		/// </summary>
		private bool online;
		private object onlineLock = new object();
		/// <summary>
		/// Makes Load and Unload run their bodies once per load cycle.
		/// </summary>
		private bool loaded;
		protected IBindingAccount bindingAccount;
		internal Synchronizer synchronizer;
		/// <summary>
		/// Null whenever the account is offline.
		/// </summary>
		private ConnectionPool connectionPool;
		private Folder rootFolder;
		private Credentials credentials;
		internal MailClient.Imap.Base.NamespaceNotification.Namespace personalNamespace;

		#region Interals
		internal ImapAccount(IImapAccountConfiguration config)
		{
			this.config = config;
			this.synchronizer = new Synchronizer(this);
		}
        #endregion

        #region IAccount

        public IAccountConfiguration Configuration
        {
            get { return config; }
        }

		public void Load()
		{
			// The flag is set before the work, so a repeat call returns at once; if a later step
			// throws, the flag stays set and the steps are not retried.
			if (!loaded)
			{
				loaded = true;
				// The root folder must exist first, because GetSpecialFolder returns null while
				// rootFolder is null.
				rootFolder = Folder.TopFolder.CreateFolder(new Folder((IAccount)this));
				Folder inboxFolder = GetSpecialFolder(SpecialFolderType.Inbox);

				online = false;
                MailAccount binding = Utils.Accounts.GetBindingMailAccount(this);
                // With UseAccountDefaults the credentials come from this account's configuration;
                // any other model takes them from the binding mail account, which must then be
                // non-null. The binding is looked up in both cases.
                this.credentials = (this.IMAPConfiguration.AccountCredentialsModel == CredentialsModelTypes.UseAccountDefaults) ? new Credentials(this.Configuration) : new Credentials(binding.Configuration);
				inboxFolder.MailItems.Activate();
			}
		}

        public void Unload()
        {
            if (loaded)
            {
                // The configuration must be an AccountConfiguration here. When Deleted is set, all
                // local data of the account is purged; otherwise only the loaded flag is cleared.
                if ((this.IMAPConfiguration as AccountConfiguration).Deleted) // It is forever deleted
                {
                    // Selects the root folder's own path and every path that begins with it plus
                    // the delimiter. With id 1 and delimiter "/", "/ACCOUNT:12" passes neither
                    // test. Descending order puts "/ACCOUNT:1/Inbox/Sub" before
                    // "/ACCOUNT:1/Inbox", so children come before their parents.
                    var folders = new List<IFolder>(RepositoryFactory.FolderRepository.Find(new MailClient.Storage.Query.QueryDefinition(
                        new MailClient.Storage.Query.BooleanQuery(false,
                        new MailClient.Storage.Query.FieldQuery("path", "/ACCOUNT:" + this.IMAPConfiguration.ConfigurationUID),
                        new MailClient.Storage.Query.FieldQuery("path", "/ACCOUNT:" + this.IMAPConfiguration.ConfigurationUID + this.rootFolder.Delimiter, MailClient.Storage.Query.FieldQuery.QueryMatchType.StartsWith)),
                        null, new MailClient.Storage.Query.OrderModifier(new MailClient.Storage.Query.SortField("path", MailClient.Storage.Query.SortField.SortOrder.Descending)))));
                    var values = new List<ulong>();
                    foreach (IFolder f in folders)
                    {
                        values.Add(f.Oid);
                    }

                    // Events, tasks, contacts and mail are removed by folder id first, and the
                    // folders themselves only at the end.
                    RepositoryFactory.EventRepository.Remove(new List<IScheduleRepositoryItem>(RepositoryFactory.EventRepository.Find(new MailClient.Storage.Query.QueryDefinition(
                        new MailClient.Storage.Query.IntegerListQuery("folder", values)))));
		            RepositoryFactory.TaskRepository.Remove(new List<IScheduleRepositoryItem>(RepositoryFactory.TaskRepository.Find(new MailClient.Storage.Query.QueryDefinition(
                        new MailClient.Storage.Query.IntegerListQuery("folder", values)))));
                    RepositoryFactory.ContactRepository.Remove(new List<IContactRepositoryItem>(RepositoryFactory.ContactRepository.Find(new MailClient.Storage.Query.QueryDefinition(
                        new MailClient.Storage.Query.IntegerListQuery("folder", values)))));
                    RepositoryFactory.MailRepository.Remove(new List<IMailRepositoryItem>(RepositoryFactory.MailRepository.Find(new MailClient.Storage.Query.QueryDefinition(
                        new MailClient.Storage.Query.IntegerListQuery("folder", values)))));
                    RepositoryFactory.FolderRepository.Remove(folders);
                }

                loaded = false;				
            }
        }
        #endregion

        #region IOnlineAccount

		/// <summary>
		/// A repeat call while online returns at once, and the lock keeps GoOnline, GoOffline and
		/// ReceiveAsync from interleaving.
		/// </summary>
		public void GoOnline()
		{
			lock (onlineLock)
			{
				if (online)
					return;

				// A fresh pool is built on every switch to online, because GoOffline disposes the
				// previous one and drops it.
				this.connectionPool = new ConnectionPool(this);
				this.synchronizer.GoOnline();

				// Set last, so if creating the pool or switching the synchronizer throws, the
				// account stays offline and a later call tries again.
				online = true;
			}
		}

		public void GoOffline()
		{
			lock (onlineLock)
			{
				if (!online)
					return;

				online = false;

				// Connections close before the synchronizer goes offline. The pool is disposed
				// only after both steps, then the field is nulled so that ConnectionPool returns
				// null while offline.
				this.connectionPool.CloseConnections();
				this.synchronizer.GoOffline();
				this.connectionPool.Dispose();
				this.connectionPool = null;
			}
		}
        #endregion

        #region IHasOptionsControl members

        public string ReadableAccountType
        {
            get { return "IMAP"; }
        }

        public OptionsControl CreateOptionsControl()
		{
			return new ImapOptionsControl(this);
        }
		#endregion

        public bool Enabled
        {
            get
            {
                // Enabled only when this configuration is enabled and, if a binding account
                // exists, that account is enabled too; having no binding counts as enabled.
                if (!this.Configuration.Enabled) return false;
                return ((this.BindingAccount != null) ? this.BindingAccount.Enabled : true);
            }
        }

        #region IAccountWithFolder Members

        public event SpecialFolderPathChanged SpecialFolderPathChanged;

        public Folder AccountFolder
        {
            get { return rootFolder; }
        }

        public FolderType AllowedFolderTypes
        {
            get { return FolderType.Mail; }
        }

        /// <summary>
        /// Gives the folder name relative to the root. Inbox is fixed, while Sent, Drafts, Trash
        /// and Spam use the configured path when it is non-null and a default otherwise. Outbox and
        /// any other type give null.
        /// </summary>
        private string GetSpecialFolderImapPath(SpecialFolderType type)
        {
            switch (type)
            {
                case SpecialFolderType.Inbox:
                    return "Inbox";
                case SpecialFolderType.Sent:
                    return this.IMAPConfiguration.SentPath ?? "Sent";
                case SpecialFolderType.Draft:
                    return this.IMAPConfiguration.DraftsPath ?? "Drafts";
                case SpecialFolderType.Trash:
                    return this.IMAPConfiguration.TrashPath ?? "Trash";
                case SpecialFolderType.Spam:
                    return this.IMAPConfiguration.SpamPath ?? "Junk E-mail";
            }
            return null;
        }

        public string GetSpecialFolderPath(SpecialFolderType type)
        {
            if (this.rootFolder == null) return null;
            // With root path "R", delimiter "/" and no configured Trash path, Trash gives
            // "R/Trash". For a type with a null relative name, the null concatenates as empty, so
            // the bare "R/" is returned rather than null.
            string prefix = this.rootFolder.Path + this.rootFolder.Delimiter;
            return prefix + this.GetSpecialFolderImapPath(type);
        }

        public Folder GetSpecialFolder(SpecialFolderType type)
        {
            string path = this.GetSpecialFolderPath(type);
            if (path == null) return null;

            // Outbox is rejected here, even though GetSpecialFolderPath returned the bare prefix
            // for it.
            switch (type)
            {
                case SpecialFolderType.Inbox:
                case SpecialFolderType.Sent:
                case SpecialFolderType.Trash:
                case SpecialFolderType.Draft:
                case SpecialFolderType.Spam:
                    return Utils.Accounts.CreateSpecialFolder(path, this.rootFolder.Delimiter, FolderType.Mail);
                case SpecialFolderType.Outbox:
                default:
                    return null;
            }
        }

        public SpecialFolderType GetSpecialFolderType(Folder folder)
        {
            string path = folder.Path;
            // Needs the root folder, so Load must have run first.
            string prefix = this.AccountFolder.Path + this.AccountFolder.Delimiter;
            // Only folders directly named under the root can match, and the comparison ignores
            // case. So "R/INBOX" is Inbox, while "R/Inbox/Sub" is Undefined. The checks run in
            // order, so the earlier type wins when two names coincide.
            if (!path.StartsWith(prefix)) return SpecialFolderType.Undefined;
            path = path.Substring(prefix.Length);

            if (path.Equals("Inbox", StringComparison.OrdinalIgnoreCase)) return SpecialFolderType.Inbox;
            if (path.Equals(this.IMAPConfiguration.SentPath ?? "Sent", StringComparison.OrdinalIgnoreCase)) return SpecialFolderType.Sent;
            if (path.Equals(this.IMAPConfiguration.DraftsPath ?? "Drafts", StringComparison.OrdinalIgnoreCase)) return SpecialFolderType.Draft;
            if (path.Equals(this.IMAPConfiguration.TrashPath ?? "Trash", StringComparison.OrdinalIgnoreCase)) return SpecialFolderType.Trash;
            if (path.Equals(this.IMAPConfiguration.SpamPath ?? "Junk E-mail", StringComparison.OrdinalIgnoreCase)) return SpecialFolderType.Spam;
            return SpecialFolderType.Undefined;
        }

        #region Internal
        /// <summary>
        /// Types without a relative name return at once, and an unchanged path raises nothing. The
        /// comparison is ordinal, so a change of letter case alone counts as a change. Only Sent,
        /// Drafts, Trash and Spam store the new path.
        /// </summary>
        internal void ChangeSpecialFolder(SpecialFolderType type, string newPath)
        {
			string oldPath = GetSpecialFolderImapPath(type);
			if (oldPath == null) return;
			if (oldPath.Equals(newPath)) return;

			switch (type)
			{
				case SpecialFolderType.Sent:
					this.IMAPConfiguration.SentPath = newPath; break;

				case SpecialFolderType.Draft:
					this.IMAPConfiguration.DraftsPath = newPath; break;

				case SpecialFolderType.Trash:
					this.IMAPConfiguration.TrashPath = newPath; break;

				case SpecialFolderType.Spam:
					this.IMAPConfiguration.SpamPath = newPath; break;
			}

            // Listeners get full paths, such as "R/Sent" to "R/Sent Items", with the old one built
            // from the name read before the setting was overwritten.
            if (SpecialFolderPathChanged != null)
            {
                string prefix = this.rootFolder.Path + this.rootFolder.Delimiter;
                SpecialFolderPathChanged(this, type, prefix + oldPath, prefix + newPath);
            }
        }
        #endregion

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

        /// <summary>
        /// Only mail gets an item synchronizer; the cast also yields null when the synchronizer
        /// does not implement the requested interface for T.
        /// </summary>
        public IItemSynchronizer<T> GetItemSynchronizer<T>(FolderType resourceType)
        {
            if (resourceType == FolderType.Mail)
                return this.synchronizer as IItemSynchronizer<T>;

            return null;
        }
        #endregion

        #region Internals
        internal ConnectionPool ConnectionPool
		{
			get { return this.connectionPool; }
		}

		internal Credentials Credentials
		{
			get { return this.credentials; }
		}

        public IImapAccountConfiguration IMAPConfiguration
        {
            get { return this.config; }
        }

        #endregion

        #region Methods

        public override string ToString()
		{
			return Configuration.AccountName;
		}
        #endregion

        #region IReceiveAccount Members

        /// <summary>
        /// Both Receive overloads and the one-argument ReceiveAsync route to the two-argument
        /// ReceiveAsync, passing null when no credentials are given.
        /// </summary>
        public void Receive(EventHandler<ItemEventArgs<MailItem>> receivedItem)
        {
            this.ReceiveAsync(receivedItem, null);
        }

        public void ReceiveAsync(EventHandler<ItemEventArgs<MailItem>> receivedItem)
        {
            this.ReceiveAsync(receivedItem, null);
        }

        public void Receive(EventHandler<ItemEventArgs<MailItem>> receivedItem, Credentials credentials)
        {
            this.ReceiveAsync(receivedItem, credentials);
        }

        public void ReceiveAsync(EventHandler<ItemEventArgs<MailItem>> receivedItem, Credentials credentials)
        {
            // While offline, the account goes online only if the user is marked online, a network
            // is available and the account manager admits the binding mail account; otherwise
            // nothing is received. GoOnline takes the same lock again, which Monitor allows on the
            // owning thread.
            lock (onlineLock)
            {
                if (!online)
                {
                    if (AccountManager.Instance.UserOnline &&
                        System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable() &&
                        AccountManager.Instance.TryAllowAccount(Utils.Accounts.GetBindingMailAccount(this)))
                    {
                        this.GoOnline();
                    }
                    else
                    {
                        return;
                    }
                }
            }

            this.synchronizer.ResynchronizeFolderLists();
            
            Folder inboxFolder = this.GetSpecialFolder(SpecialFolderType.Inbox);
            // The loop breaks before using any item, so its only effect is whatever starting an
            // enumeration of the inbox items does.
            foreach (MailItem item in inboxFolder.MailItems)
            {
                break;
            }
        }
        #endregion
    }
}
