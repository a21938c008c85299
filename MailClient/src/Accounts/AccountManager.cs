using System;
using System.Collections.Generic;
using System.Linq;
using MailClient.Accounts.Db;

namespace MailClient.Accounts
{
	/// <summary>
	/// Owns the accounts of the profile. On first use it reads the stored accounts, creates the
	/// "Local" mail account (id 1, which keeps the local folders) in a new profile and loads the
	/// accounts; it takes them on- and offline together.
	/// </summary>
	public sealed class AccountManager : IDisposable
	{
		/// <summary>
		/// Id of the "Local" mail account.
		/// </summary>
		private const int LocalAccountId = 1;

		private static AccountManager instance;
		private static readonly object instanceLock = new object();

		private readonly AccountCollection localAccounts;
		private bool online;
		private bool userOnline = true;

		public event EventHandler<OnlineStatusEventArgs> OnlineChanged;

		private AccountManager()
		{
			localAccounts = new AccountCollection();
			if (localAccounts.GetAccountById(LocalAccountId) == null)
				localAccounts.Add(new MailAccountConfiguration("Local", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, true).Account);
		}

		/// <summary>
		/// The account manager of the profile, created and loaded on first use.
		/// </summary>
		public static AccountManager Instance
		{
			get
			{
				AccountManager manager;
				bool created = false;
				lock (instanceLock)
				{
					if (instance == null)
					{
						instance = new AccountManager();
						created = true;
					}
					manager = instance;
				}
				// Loading accounts creates folders and starts their work, which look their account
				// up here (also from other threads), so the accounts are loaded once the instance
				// is published and outside the lock.
				if (created)
					manager.LoadAccounts();
				return manager;
			}
		}

		private void LoadAccounts()
		{
			foreach (IAccount account in localAccounts)
			{
				if (((AccountConfiguration)account.Configuration).Id != LocalAccountId)
					account.Load();
			}
		}

		/// <summary>
		/// All accounts of the profile.
		/// </summary>
		public IAccountCollection LocalAccounts
		{
			get { return localAccounts; }
		}

		/// <summary>
		/// The "Local" mail account, which keeps the local folders.
		/// </summary>
		public MailAccount DefaultLocalAccount
		{
			get { return (MailAccount)localAccounts.GetAccountById(LocalAccountId); }
		}

		/// <summary>
		/// The mail account for items and folders that belong to no account.
		/// </summary>
		public MailAccount FallbackMailAccount
		{
			get { return DefaultLocalAccount; }
		}

		/// <summary>
		/// The instant-messaging accounts (those with an IM configuration).
		/// </summary>
		public IEnumerable<IAccount> LocalIMAccounts
		{
			get { return localAccounts.Where(account => account.Configuration is IIMAccountConfiguration); }
		}

		public IEnumerable<IStandaloneAccount> StandaloneAccounts
		{
			get { return localAccounts.OfType<IStandaloneAccount>(); }
		}

		/// <summary>
		/// Whether the accounts are online.
		/// </summary>
		public bool Online
		{
			get { return online; }
		}

		/// <summary>
		/// Whether the user wants to work online; accounts that come online on their own (IMAP on
		/// receive) check it.
		/// </summary>
		public bool UserOnline
		{
			get { return userOnline; }
		}

		/// <summary>
		/// Adds an account to the profile and stores it. The accounts bound to a binding account
		/// are added first, so that the binding account is stored with their ids.
		/// </summary>
		public void Add(IAccount account)
		{
			List<IAccount> added = new List<IAccount>();
			IBindingAccount binding = account as IBindingAccount;
			if (binding != null)
			{
				foreach (IBindableAccount bound in binding.Accounts)
				{
					if (((AccountConfiguration)bound.Configuration).Id == 0)
						added.Add(bound);
				}
			}
			added.Add(account);

			foreach (IAccount item in added)
				localAccounts.Add(item);
			if (online)
			{
				foreach (IAccount item in added)
				{
					if (item.Enabled && TryAllowAccount(Utils.Accounts.GetBindingMailAccount(item)))
						item.GoOnline();
				}
			}
		}

		/// <summary>
		/// Whether the accounts of the mail account may connect: a disabled mail account keeps
		/// its accounts offline.
		/// </summary>
		public bool TryAllowAccount(MailAccount account)
		{
			return account == null || account.Enabled;
		}

		/// <summary>
		/// Takes every enabled account online.
		/// </summary>
		public void GoOnline()
		{
			userOnline = true;
			online = true;
			foreach (IAccount account in localAccounts)
			{
				if (account.Enabled && TryAllowAccount(Utils.Accounts.GetBindingMailAccount(account)))
					account.GoOnline();
			}
			OnlineChanged?.Invoke(this, new OnlineStatusEventArgs(true));
		}

		/// <summary>
		/// Takes every account offline.
		/// </summary>
		public void GoOffline()
		{
			userOnline = false;
			online = false;
			foreach (IAccount account in localAccounts)
				account.GoOffline();
			OnlineChanged?.Invoke(this, new OnlineStatusEventArgs(false));
		}

		/// <summary>
		/// Takes the accounts offline and unloads them when the profile is closed; the next use of
		/// Instance reads the profile again.
		/// </summary>
		public void Dispose()
		{
			lock (instanceLock)
			{
				online = false;
				foreach (IAccount account in localAccounts)
				{
					account.GoOffline();
					account.Unload();
				}
				if (instance == this)
					instance = null;
			}
		}
	}
}
