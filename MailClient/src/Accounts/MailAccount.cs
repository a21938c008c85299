using System;
using System.Collections.Generic;
using MailClient.Filters;
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Mail;
using MailClient.UI.Notifications;

namespace MailClient.Accounts
{
	/// <summary>
	/// A mail identity. It binds a receive account (POP3 or IMAP) and a send account (SMTP)
	/// together, and keeps the local folders of the identity under its account folder: received
	/// POP3 mail goes to its Inbox, mail to send waits in its Outbox and is moved to Sent.
	/// </summary>
	public partial class MailAccount : IBindingAccount, IAccountWithFolder, IStandaloneAccount, IAccount
	{
		private readonly MailAccountConfiguration config;
		private readonly object folderLock = new object();
		private Folder rootFolder;

		/// <summary>
		/// Local names of the special folders, below the account folder.
		/// </summary>
		private static readonly Dictionary<SpecialFolderType, KeyValuePair<string, FolderType>> specialFolders = new Dictionary<SpecialFolderType, KeyValuePair<string, FolderType>>
		{
			{ SpecialFolderType.Inbox, new KeyValuePair<string, FolderType>("Inbox", FolderType.Mail) },
			{ SpecialFolderType.Outbox, new KeyValuePair<string, FolderType>("Outbox", FolderType.Mail) },
			{ SpecialFolderType.Sent, new KeyValuePair<string, FolderType>("Sent", FolderType.Mail) },
			{ SpecialFolderType.Trash, new KeyValuePair<string, FolderType>("Trash", FolderType.Mail) },
			{ SpecialFolderType.Draft, new KeyValuePair<string, FolderType>("Drafts", FolderType.Mail) },
			{ SpecialFolderType.Spam, new KeyValuePair<string, FolderType>("Spam", FolderType.Mail) },
			{ SpecialFolderType.DefaultCalendar, new KeyValuePair<string, FolderType>("Calendar", FolderType.Event) },
			{ SpecialFolderType.DefaultTasks, new KeyValuePair<string, FolderType>("Tasks", FolderType.Task) },
			{ SpecialFolderType.DefaultContacts, new KeyValuePair<string, FolderType>("Contacts", FolderType.Contact) }
		};

		internal MailAccount(MailAccountConfiguration config)
		{
			this.config = config;
		}

		#region IAccount

		public IAccountConfiguration Configuration
		{
			get { return config; }
		}

		public MailAccountConfiguration MailConfiguration
		{
			get { return config; }
		}

		public void Load()
		{
			GC.KeepAlive(AccountFolder);
		}

		public void Unload()
		{
			lock (folderLock)
				rootFolder = null;
		}

		/// <summary>
		/// The bound accounts connect themselves; the identity has no connection of its own.
		/// </summary>
		public void GoOnline()
		{
		}

		public void GoOffline()
		{
		}

		public string ReadableAccountType
		{
			get { return "Mail"; }
		}

		/// <summary>
		/// A mail identity is edited in its own dialog, not in an options panel.
		/// </summary>
		public OptionsControl CreateOptionsControl()
		{
			return null;
		}

		public bool Enabled
		{
			get { return config.Enabled; }
		}

		#endregion

		#region IBindingAccount

		public IEnumerable<IBindableAccount> Accounts
		{
			get { return config.Accounts; }
		}

		#endregion

		#region IAccountWithFolder

#pragma warning disable 67 // the local folder names are fixed
		public event SpecialFolderPathChanged SpecialFolderPathChanged;
#pragma warning restore 67

		/// <summary>
		/// The account's folder below the top folder, created on first use.
		/// </summary>
		public Folder AccountFolder
		{
			get
			{
				lock (folderLock)
				{
					if (rootFolder == null)
						rootFolder = Folder.TopFolder.CreateFolder(new Folder((IAccount)this));
					return rootFolder;
				}
			}
		}

		public FolderType AllowedFolderTypes
		{
			get { return FolderType.Mail | FolderType.Contact | FolderType.Event | FolderType.Task; }
		}

		public string GetSpecialFolderPath(SpecialFolderType type)
		{
			KeyValuePair<string, FolderType> folder;
			if (!specialFolders.TryGetValue(type, out folder))
				return null;
			Folder root = AccountFolder;
			return root.Path + root.Delimiter + folder.Key;
		}

		public Folder GetSpecialFolder(SpecialFolderType type)
		{
			string path = GetSpecialFolderPath(type);
			if (path == null)
				return null;
			return Utils.Accounts.CreateSpecialFolder(path, AccountFolder.Delimiter, specialFolders[type].Value);
		}

		public SpecialFolderType GetSpecialFolderType(Folder folder)
		{
			foreach (SpecialFolderType type in specialFolders.Keys)
			{
				if (string.Equals(folder.Path, GetSpecialFolderPath(type), StringComparison.OrdinalIgnoreCase))
					return type;
			}
			return SpecialFolderType.Undefined;
		}

		#endregion

		#region IStandaloneAccount

		public bool CanReceive
		{
			get { return config.PrimaryReceiveAccount != null; }
		}

		public bool CanSend
		{
			get { return config.PrimarySendAccount != null; }
		}

		/// <summary>
		/// Receives new mail with every enabled bound receive account and waits for it.
		/// </summary>
		public void Receive()
		{
			foreach (IBindableAccount account in Accounts)
			{
				IReceiveAccount<MailItem> receiveAccount = account as IReceiveAccount<MailItem>;
				if (receiveAccount != null && account.Enabled)
					receiveAccount.Receive(ReceivedItems);
			}
		}

		/// <summary>
		/// Starts receiving new mail with every enabled bound receive account.
		/// </summary>
		public void ReceiveAsync()
		{
			foreach (IBindableAccount account in Accounts)
			{
				IReceiveAccount<MailItem> receiveAccount = account as IReceiveAccount<MailItem>;
				if (receiveAccount != null && account.Enabled)
					receiveAccount.ReceiveAsync(ReceivedItems);
			}
		}

		/// <summary>
		/// Sends the mail waiting in the Outbox and waits for it.
		/// </summary>
		public void Send()
		{
			ISendAccount<MailItem> sendAccount = config.PrimarySendAccount;
			List<MailItem> items = GetOutboxItems(sendAccount);
			if (items != null)
				sendAccount.Send(items, SentItems);
		}

		/// <summary>
		/// Starts sending the mail waiting in the Outbox.
		/// </summary>
		public void SendAsync()
		{
			ISendAccount<MailItem> sendAccount = config.PrimarySendAccount;
			List<MailItem> items = GetOutboxItems(sendAccount);
			if (items != null)
				sendAccount.SendAsync(items, SentItems);
		}

		#endregion

		private List<MailItem> GetOutboxItems(ISendAccount<MailItem> sendAccount)
		{
			if (sendAccount == null || !sendAccount.Enabled)
				return null;
			List<MailItem> items = new List<MailItem>();
			foreach (MailItem item in GetSpecialFolder(SpecialFolderType.Outbox).MailItems)
			{
				if ((item.Flags & MailFlags.DontSend) == 0)
					items.Add(item);
			}
			return items.Count == 0 ? null : items;
		}

		/// <summary>
		/// Mail handed on by a receive account that keeps no folders of its own (POP3) goes
		/// through the receive filters and is stored in the Inbox unless they moved or deleted it;
		/// the mail kept there is announced.
		/// </summary>
		private void ReceivedItems(object sender, ItemEventArgs<MailItem> e)
		{
			List<MailItem> kept = new List<MailItem>();
			foreach (MailItem item in e.Items)
			{
				MailFilterEventArgs filterArgs = new MailFilterEventArgs(item);
				MailFilterManager.Instance.OnReceivedMessage(filterArgs);
				if (filterArgs.Action == MailFilterAction.Keep)
					kept.Add(item);
				else if (filterArgs.Action == MailFilterAction.Delete)
					GetSpecialFolder(SpecialFolderType.Trash).MailItems.Add(item);
			}
			GetSpecialFolder(SpecialFolderType.Inbox).MailItems.AddRange(kept);
			foreach (MailItem item in kept)
				ProcessReplies(item);
			if (kept.Count > 0)
				Notifier.Instance.AddGroupedNotification(kept, kept[0].Account, null);
		}

		/// <summary>
		/// A sent message moves from the Outbox to Sent, unless it is not to be kept there: the
		/// Sent of the identity's IMAP account (its synchronizer appends it to the server), else
		/// the identity's own.
		/// </summary>
		private void SentItems(object sender, ItemEventArgs<MailItem> e)
		{
			MailItemCollection outbox = GetSpecialFolder(SpecialFolderType.Outbox).MailItems;
			IAccountWithFolder server = config.PrimarySynchronizableAccount as IAccountWithFolder;
			Folder sent = (server == null ? null : server.GetSpecialFolder(SpecialFolderType.Sent)) ?? GetSpecialFolder(SpecialFolderType.Sent);
			foreach (MailItem item in e.Items)
			{
				if ((item.Flags & MailFlags.DontMoveToSent) != 0)
				{
					outbox.Remove(item);
					continue;
				}
				outbox.Move(item, sent);

				// The send filters see the message in Sent; they may move it on or delete it.
				MailFilterEventArgs filterArgs = new MailFilterEventArgs(item);
				MailFilterManager.Instance.OnSendMessage(filterArgs);
				if (filterArgs.Action == MailFilterAction.Delete)
					item.Folder.MailItems.MoveToTrash(item);
				else if (filterArgs.Action == MailFilterAction.DeletePermanent)
					item.Folder.MailItems.Remove(item);
			}
		}

		public override string ToString()
		{
			return config.AccountName;
		}
	}
}
