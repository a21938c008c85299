using System;
using System.Collections.Generic;
using MailClient.Accounts;
using MailClient.Storage.Application;
using MailClient.Contact;
using MailClient.Storage.Data;
using MailClient.Resources.Protocols;
using MailClient.IM;
using MailClient.Storage.Query;
using MailClient.UI;

namespace MailClient.Jabber
{
	using Folder = MailClient.Storage.Application.Folder;
	using PrivacyList = MailClient.Storage.Application.PrivacyList;

	/// <summary>
	/// Implementace jabber uctu
	/// </summary>
	public class JabberAccount : IStandaloneAccount, IBindableAccount, IIMAccount
	{
		/// <summary>
		/// Konfigurace uctu
		/// </summary>
		protected IJabberAccountConfiguration config;

		/// <summary>
		/// Je ucet online?
		/// </summary>
		private bool online;

		/// <summary>
		/// Jsou nastaveni nactena?
		/// </summary>
		private bool loaded;

		/// <summary>
		/// Binding ucet
		/// </summary>
		protected IBindingAccount bindingAccount;

		/// <summary>
		/// Primary privacy list, if set into the account
		/// </summary>
		private PrivacyList.PrivacyList primaryPrivacyList;

		/// <summary>
		/// Invisibilitiy privacy list, if set into the account
		/// </summary>
		private PrivacyList.PrivacyList invisibilityPrivacyList;

		/// <summary>
		/// Root folder
		/// </summary>
		private Folder rootFolder;

		/// <summary>
		/// Jabber manager
		/// </summary>
		private JabberManager jabberManager;

		/// <summary>
		/// jabber manager
		/// </summary>
		public JabberManager JabberManager
		{
			get
			{
				return this.jabberManager;
			}
		}

		/// <summary>
		/// Credentials
		/// </summary>
		private Credentials credentials;

		public Credentials Credentials
		{
			get { return credentials; }
		}

		/// <summary>
		/// Every public method has to be synchronized with this
		/// since there is no check in jabber library whether it
		/// will fuck up. We have to acquire this lock before using
		/// jabberManager.
		/// </summary>
		private object onlineLock = new object();

		/// <summary>
		/// GoOnline came before the main window; the account goes online when it opens.
		/// </summary>
		private bool waitingForMainForm;

		/// <summary>
		/// Vytvori novou instanci tridy <see cref="JabberAccount"/>
		/// </summary>
		internal JabberAccount(IJabberAccountConfiguration config)
		{
			this.config = config;
		}

		/// <summary>
		/// Konfigurace uctu
		/// </summary>
		public IAccountConfiguration Configuration
		{
			get
			{
				return this.config;
			}
		}

		/// <summary>
		/// Nacte nastaveni channelu
		/// </summary>
		public void Load()
		{
			if (!this.loaded)
			{
				this.loaded = true;
				this.online = false;
				// The contact root folder is created on every first load. Unload with Deleted set
				// is what removes it and its subfolders.
				this.rootFolder = Folder.TopFolder.CreateFolder(new Folder(this,
					FolderType.Contact,
					Storage.FolderFlags.Internal));

				// the jabber manager is instantiated only when the account goes OnLine

				if (this.JabberConfiguration.AccountCredentialsModel == CredentialsModelTypes.UseBindingAccount)
					this.credentials = new Credentials(this.BindingAccount.Configuration);
				else
					this.credentials = new Credentials(this.Configuration);
			}
		}

		/// <summary>
		/// Odpoji se ze serveru
		/// </summary>
		public void Unload()
		{
			if (this.loaded)
			{
				if ((this.JabberConfiguration as AccountConfiguration).Deleted)
				{
					// smazat vsechny zalozky patrici k tomuto uctu a vsechny kontakty v tech zalozkach

					IEnumerable<IFolder> folders = RepositoryFactory.FolderRepository.Find(new QueryDefinition(
						new BooleanQuery(false,
							new FieldQuery("path", "/ACCOUNT:" + this.JabberConfiguration.ConfigurationUID),
							new FieldQuery("path", "/ACCOUNT:" + this.JabberConfiguration.ConfigurationUID + this.rootFolder.Delimiter, FieldQuery.QueryMatchType.StartsWith))));

					List<ulong> oidList = new List<ulong>();

					foreach (IFolder f in folders)
						oidList.Add(f.Oid);

					// Contacts are removed before their folders so the folder oids in oidList
					// still refer to existing folders when the contact query runs. If the query
					// matched no folders, oidList is empty and the contact query gets an empty
					// list.
					RepositoryFactory.ContactRepository.Remove(new List<IContactRepositoryItem>(
						RepositoryFactory.ContactRepository.Find(new QueryDefinition(new IntegerListQuery("folder", oidList)))));

					RepositoryFactory.FolderRepository.Remove(folders);
				}

				this.loaded = false;

				// The manager is null if the account never went online. Unload does not clear the
				// online flag or the manager reference.
				if (this.jabberManager != null)
					this.jabberManager.Unload();
			}
		}

		/// <summary>
		/// Spusti jabber manager
		/// </summary>
		public void GoOnline()
		{
			// The online check is taken under the lock, but the lock is released before the
			// manager is created. Two concurrent calls can both get past this check.
			lock (this.onlineLock)
			{
				if (this.online)
					return;
			}

			// The manager and its event handlers are created once per account instance and reused
			// across later GoOnline calls. Because of this, handlers are not attached a second
			// time when the account reconnects.
			if (this.jabberManager == null)
			{
				this.jabberManager = new JabberManager(this);
				this.jabberManager.InvokeControl = UIUtils.FindMainForm();

				// Without a main form to marshal calls onto (the start takes the accounts online
				// before it opens the main window), the manager is dropped and the account goes
				// online once the main window is there.
				if (this.jabberManager.InvokeControl == null)
				{
					this.jabberManager = null;
					this.goOnlineWithMainForm();
					return;
				}

				this.jabberManager.ContactPropertiesChanged += (sender, e) =>
				{
					this.OnIMContactPropertiesChanged(e);
					IMManager.Instance.OnIMContactPropertiesChanged(sender, e);
				};

				this.jabberManager.PresenceChanged += (sender, e) => { this.OnPresenceChanged(e); };
			}

			lock (this.onlineLock)
			{
				// Both lists are fetched and subscribed together, the first time the account goes
				// online. Testing only the primary list keeps the modification handlers from being
				// attached twice on reconnect.
				if (this.primaryPrivacyList == null)
				{
					this.primaryPrivacyList = IMManager.Instance.PrivacyListManager.GetPrivacyList(this, IMConfiguration.PrimaryPrivacyListName);
					this.primaryPrivacyList.PrivacyListModified += new EventHandler<EventArgs>(primaryPrivacyList_PrivacyListModified);
					this.invisibilityPrivacyList = IMManager.Instance.PrivacyListManager.GetPrivacyList(this, IMConfiguration.InvisibilityPrivacyListName);
					this.invisibilityPrivacyList.PrivacyListModified += new EventHandler<EventArgs>(invisibilityPrivacyList_PrivacyListModified);
				}

				// A stored Offline status would make going online pointless, so it is replaced by
				// Online. Any other saved status, such as Invisible, is restored as it is.
				OnlineStatus stat = ((this.config.UserStatus == OnlineStatus.Offline) ? OnlineStatus.Online : this.config.UserStatus);

				this.jabberManager.ChangeIMOnlineStatus(new ExtendedOnlineStatus(stat, MailClient.IM.Common.GetDefaultOnlineStatusText(stat)));
				// online is set only after the status change call returns. If ChangeIMOnlineStatus
				// throws, the account stays offline.
				this.online = true;
			}
		}

		/// <summary>
		/// Goes online when the interface thread is idle with a main form open, unless the account
		/// was taken offline before.
		/// </summary>
		private void goOnlineWithMainForm()
		{
			if (this.waitingForMainForm)
				return;
			this.waitingForMainForm = true;

			EventHandler idle = null;
			idle = delegate
			{
				if (UIUtils.FindMainForm() == null)
					return;
				System.Windows.Forms.Application.Idle -= idle;
				if (this.waitingForMainForm)
				{
					this.waitingForMainForm = false;
					this.GoOnline();
				}
			};
			System.Windows.Forms.Application.Idle += idle;
		}

		void invisibilityPrivacyList_PrivacyListModified(object sender, EventArgs e)
		{
			// Only the list matching the current mode is pushed to the server. An edit to the
			// invisibility list while visible waits until the user switches to Invisible.
			if (this.IsConnected() && this.Status.Status == OnlineStatus.Invisible)
				this.jabberManager.ApplyPrivacyList(this.invisibilityPrivacyList);
		}

		void primaryPrivacyList_PrivacyListModified(object sender, EventArgs e)
		{
			// This mirrors the invisibility handler: the primary list applies to every status
			// except Invisible.
			if (this.IsConnected() && this.Status.Status != OnlineStatus.Invisible)
				this.jabberManager.ApplyPrivacyList(this.primaryPrivacyList);
		}

		/// <summary>
		/// Odpoji jabber manager od serveru
		/// </summary>
		public void GoOffline()
		{
			this.waitingForMainForm = false;
			lock (this.onlineLock)
			{
				if (!this.online)
					return;

				this.online = false;
				// online is cleared before Disconnect. If Disconnect throws, the account is still
				// reported offline, and GoOnline can be called again.
				this.jabberManager.Disconnect();
			}
		}

		/// <summary>
		/// Readable type of the account
		/// </summary>
		public string ReadableAccountType
		{
			get
			{
				return "Jabber";
			}
		}

		/// <summary>
		/// Vraci ovladaci prvek pro spravu nastaveni uctu
		/// </summary>
		/// <returns>The <see cref="OptionsControl"/>.</returns>
		public MailClient.Accounts.OptionsControl CreateOptionsControl()
		{
			return new OptionsControl(this);
		}

		/// <summary>
		/// Je ucet povolen
		/// </summary>
		public bool Enabled
		{
			get
			{
				if (!this.Configuration.Enabled)
					return false;

				// A standalone account depends only on its own setting. A bound account is also
				// disabled when its binding account is.
				if (bindingAccount == null)
					return true;

				return bindingAccount.Enabled;
			}
		}

		/// <summary>
		/// Called when special folder is changed
		/// </summary>
		public event SpecialFolderPathChanged SpecialFolderPathChanged;

		/// <summary>
		/// Root account folder where all the other folders are hierarchically placed
		/// </summary>
		public Folder AccountFolder
		{
			get
			{
				return this.rootFolder;
			}
		}

		/// <summary>
		/// Set of allowed folder types in folder tree wher must be defined
		/// </summary>
		public FolderType AllowedFolderTypes
		{
			get
			{
				return FolderType.Contact;
			}
		}

		/// <summary>
		/// Gets special folder path
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public string GetSpecialFolderPath(SpecialFolderType type)
		{
			return null;
		}

		/// <summary>
		/// Gets special folder
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public Folder GetSpecialFolder(SpecialFolderType type)
		{
			return null;
		}

		/// <summary>
		/// Gets special folder type for the folder
		/// </summary>
		/// <param name="folder"></param>
		/// <returns></returns>
		public SpecialFolderType GetSpecialFolderType(Folder folder)
		{
			return SpecialFolderType.Undefined;
		}

		/// <summary>
		/// Je ucet online?
		/// </summary>
		public bool Online
		{
			get
			{
				return online;
			}
		}

		/// <summary>
		/// Nastaveni tohoto Jabber protokolu
		/// </summary>
		public IJabberAccountConfiguration JabberConfiguration
		{
			get { return this.config; }
		}

		/// <summary>
		/// Returns account name as string representation
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return this.Configuration.AccountName;
		}

		#region IStandaloneAccount Members

		/// <summary>
		/// Indicates whether account is capable of receiving messages
		/// </summary>
		public bool CanReceive
		{
			get { return false; }
		}

		/// <summary>
		/// Indicates whether account is capable of sending messages
		/// </summary>
		public bool CanSend
		{
			get { return false; }
		}

		/// <summary>
		/// Indicates whether account is capable of synchronizing
		/// </summary>
		public bool CanSynchronize
		{
			get { return false; }
		}

		/// <summary>
		/// Synchronously sends and receives the messages
		/// </summary>
		void IStandaloneAccount.Receive()
		{			
		}

		/// <summary>
		/// Asynchronously sends and receives the messages
		/// </summary>
		void IStandaloneAccount.ReceiveAsync()
		{			
		}

		/// <summary>
		/// Synchronously sends messages
		/// </summary>
		void IStandaloneAccount.Send()
		{			
		}

		/// <summary>
		/// Asynchronously sends the messages
		/// </summary>
		void IStandaloneAccount.SendAsync()
		{			
		}

		#endregion

		#region IBindableAccount Members

		/// <summary>
		/// Gets or sets binding account
		/// </summary>
		public IBindingAccount BindingAccount
		{
			get
			{
				return this.bindingAccount;
			}
			set
			{
				this.bindingAccount = value;
			}
		}

		#endregion

		#region IIMAccount Members

		/// <summary>
		/// Gets or sets current user's status
		/// </summary>
		public ExtendedOnlineStatus Status
		{
			get
			{
				lock (this.onlineLock)
				{
					if (!this.online)
					{
						return new ExtendedOnlineStatus(OnlineStatus.Offline, String.Empty);
					}

					// This runs under the lock, so it sees the manager state consistently with the
					// online flag. online is true only after a manager has been created.
					return this.jabberManager.Status;
				}                
			}
			set
			{
				lock (this.onlineLock)
				{
					if (!this.online)
					{
						return;
					}


					this.jabberManager.ChangeIMOnlineStatus(value);
				}
			}
		}

		/// <summary>
		/// Gets user's online status
		/// </summary>
		/// <param name="uin"></param>
		/// <returns></returns>
		public ExtendedOnlineStatus GetUinOnlineStatus(string uin)
		{
			// This unlocked read is a fast path for the offline case. The check is repeated under
			// the lock because the state can change in between. A disconnect in that window gives
			// Unknown instead of Offline.
			if (!this.online)
				return new ExtendedOnlineStatus(OnlineStatus.Offline, String.Empty);

			lock (this.onlineLock)
			{
				if (!this.online)
				{
					return new ExtendedOnlineStatus(OnlineStatus.Unknown, String.Empty);
				}

				return this.jabberManager.GetItemOnlineStatus(new jabber.JID(uin));
			}
		}

		/// <summary>
		/// Adds contact
		/// </summary>
		/// <param name="contactim"></param>
		public void AddContact(IContactIM contactim)
		{
			lock (this.onlineLock)
			{
				// These methods require both the account flag and the manager's own Online state.
				// Without both they throw, where the other operations would silently do nothing.
				// RemoveContact and RenameContact use the same error text as AddContact.
				if (!this.online || !this.jabberManager.Online)
				{
					throw new IMContactException(Jabber_base.CannotAddContact);
				}

				this.jabberManager.AddContact(contactim);
			}
		}

		/// <summary>
		/// Deletes contact
		/// </summary>
		/// <param name="contactim"></param>
		public void RemoveContact(IContactIM contactim)
		{
			lock (this.onlineLock)
			{
				if (!this.online || !this.jabberManager.Online)
				{
					throw new IMContactException(Jabber_base.CannotAddContact);
				}

				this.jabberManager.RemoveContact(contactim);
			}
		}

		/// <summary>
		/// Renames contact
		/// </summary>
		/// <param name="contactim"></param>
		/// <param name="newName"></param>
		public void RenameContact(IContactIM contactim, string newName)
		{
			lock (this.onlineLock)
			{
				if (!this.online || !this.jabberManager.Online)
				{
					throw new IMContactException(Jabber_base.CannotAddContact);
				}

				this.jabberManager.RenameContact(contactim, newName);
			}
		}

		/// <summary>
		/// Sends message (async)
		/// </summary>
		/// <param name="msg"></param>
		public void SendMessage(IIMMessage msg)
		{
			lock (this.onlineLock)
			{
				if (!this.online)
					return;

				this.jabberManager.SendMessage(msg);
			}
		}

		/// <summary>
		/// Grant s authorization to the user
		/// </summary>
		/// <param name="user"></param>
		public void GrantAuthorization(IContactIM user)
		{
			lock (this.onlineLock)
			{
				if (!this.online)
					return;

				this.jabberManager.GrantAuthorization(user);
			}
		}

		/// <summary>
		/// Request the authorization from the user
		/// </summary>
		/// <param name="user"></param>
		public void RequestAuthorization(IContactIM user)
		{
			lock (this.onlineLock)
			{
				if (!this.online)
					return;

				this.jabberManager.RequestAuthorization(user);
			}
		}

		/// <summary>
		/// Removes the authorization for the user
		/// </summary>
		/// <param name="user"></param>
		public void RemoveAuthorization(IContactIM user)
		{
			lock (this.onlineLock)
			{
				if (!this.online)
					return;

				this.jabberManager.RemoveAuthorization(user);
			}
		}

		/// <summary>
		/// Sends file
		/// </summary>
		/// <param name="user"></param>
		/// <param name="fileName"></param>
		/// <param name="description"></param>
		public void SendFile(IContactIM user, string fileName, string description)
		{
			lock (this.onlineLock)
			{
				if (!this.online)
					return;

				this.jabberManager.SendFile(user, fileName, description);
			}
		}

		/// <summary>
		/// Amends UIN just for the kind of the read connection
		/// </summary>
		/// <param name="uin"></param>
		/// <param name="type"></param>
		/// <returns></returns>
		public string GetSpecificUIN(string uin, IMType type)
		{
			string suffix;
			switch (type)
			{
				case IMType.ICQ:
					suffix = "icq";
					break;

				case IMType.MSN:
					suffix = "msn";
					break;

				case IMType.AIM:
					suffix = "aim";
					break;

				case IMType.GaduGadu:
					suffix = "gg";
					break;

				case IMType.IRC:
					suffix = "irc";
					break;

				case IMType.Yahoo:
					suffix = "yahoo";
					break;

				// Skype has no gateway suffix and falls through to the default, so the uin is
				// returned unchanged.
				case IMType.Skype:
				
				default:
					return uin;
			}

			return String.Format("{0}@{1}.{2}", uin, suffix, this.JabberConfiguration.Host);
		}

		/// <summary>
		/// Gets whether the account is connected to the IM server
		/// </summary>
		/// <returns></returns>
		public bool IsConnected()
		{
			lock (this.onlineLock)
			{
				if (!this.online)
				{
					return false;
				}

				if (this.jabberManager.JabberClient == null)
				{
					return false;
				}

				// Being online is not enough to count as connected. The client must exist, have a
				// JID and have finished authentication, so privacy list pushes wait until login
				// completes.
				if (this.jabberManager.JabberClient.JID != null && this.jabberManager.JabberClient.IsAuthenticated)
				{
					return true;
				}

				return false;
			}			
		}

		/// <summary>
		/// Gets configuration for this account
		/// </summary>
		public IIMAccountConfiguration IMConfiguration
		{
			get { return this.config; }
		}

		/// <summary>
		/// Zadany kontakt zmenil data
		/// </summary>
		public event EventHandler<ContactPropertiesChangeEventArgs> IMContactPropertiesChanged;

		/// <summary>
		/// Zadany kontakt se nahlasi
		/// </summary>
		public event EventHandler<PresenceStatusEventArgs> PresenceChanged;

		/// <summary>
		/// Called when IM contact is changed
		/// </summary>
		/// <param name="e"></param>
		private void OnIMContactPropertiesChanged(ContactPropertiesChangeEventArgs e)
		{
			if (IMContactPropertiesChanged != null)
			{
				IMContactPropertiesChanged(this, e);
			}
		}

		/// <summary>
		/// Called when presence changed
		/// </summary>
		private void OnPresenceChanged(PresenceStatusEventArgs e)
		{
			if (this.PresenceChanged != null)
			{
				this.PresenceChanged(this, e);
			}
		}


		/// <summary>
		/// Gets privacy list for the current user status
		/// </summary>
		/// <returns></returns>
		public IPrivacyList CurrentPrivacyList
		{
			get
			{
				// This reads Status, which takes onlineLock. While offline, Status reports
				// Offline, so the primary list is returned. Both lists are null until the first
				// GoOnline.
				if (this.Status.Status == OnlineStatus.Invisible)
					return this.invisibilityPrivacyList;

				return this.primaryPrivacyList;
			}
		}

		/// <summary>
		/// Gets primary privacy list; setting it is not supported
		/// </summary>
		public PrivacyList.PrivacyList PrimaryPrivacyList
		{
			get
			{
				return this.primaryPrivacyList;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Gets invisibility privacy list; setting it is not supported
		/// </summary>
		public PrivacyList.PrivacyList InvisibilityPrivacyList
		{
			get
			{
				return this.invisibilityPrivacyList;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Refreshes cache profile informations
		/// </summary>
		/// <param name="user"></param>
		public void RefreshCachedProfileData(IContactIM user)
		{
			lock (this.onlineLock)
			{
				if (!this.online)
				{
					return;
				}

				this.jabberManager.RefreshCachedProfileData(user);
			}			
		}

		#endregion
	}
}
