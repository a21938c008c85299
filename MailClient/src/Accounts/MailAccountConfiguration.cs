using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MailClient.Mail;
using MailClient.Storage.Application;
using MailClient.UI.Mail;

namespace MailClient.Accounts
{
	/// <summary>
	/// The settings of a mail identity: who the user is (name, address, organization), the
	/// credentials its bound accounts may use, and which receive and send accounts belong to it.
	/// The bound accounts are stored in rows of their own; this configuration keeps their ids and
	/// finds them again once all accounts are read. The signatures put under its new messages,
	/// replies and forwards are kept by their ids.
	/// </summary>
	[Serializable]
	public class MailAccountConfiguration : AccountConfiguration, IBindingAccountConfiguration, IMailAccountConfiguration
	{
		private string personName;
		private string address;
		private string organization;
		private bool includeInGlobalOperations = true;
		private string defaultSchedulingFolderPath;

		[OptionalField]
		private int signatureForNewId;
		[OptionalField]
		private int signatureForRepliesId;
		[OptionalField]
		private int signatureForForwardsId;

		/// <summary>
		/// Ids of the bound accounts, filled when the configuration is written.
		/// </summary>
		private List<int> accountIds = new List<int>();

		[NonSerialized]
		private List<IBindableAccount> accounts = new List<IBindableAccount>();

		[field: NonSerialized]
		public event EventHandler<EventArgs> AccountsChanged;

		public MailAccountConfiguration(string accountName, string personName, string address, string organization,
			string username, string password, bool passwordIsSet, bool enabled)
			: base(accountName, username, password, passwordIsSet, enabled)
		{
			this.personName = personName;
			this.address = address;
			this.organization = organization;
		}

		public string PersonName
		{
			get { return personName; }
			set
			{
				if (personName != value)
				{
					personName = value;
					OnPropertyChanged("PersonName");
				}
			}
		}

		/// <summary>
		/// The address alone, e.g. "user@example.org".
		/// </summary>
		public string Address
		{
			get { return address; }
		}

		public string Organization
		{
			get { return organization; }
			set
			{
				if (organization != value)
				{
					organization = value;
					OnPropertyChanged("Organization");
				}
			}
		}

		/// <summary>
		/// The address with the person's name, as it is sent in From.
		/// </summary>
		public MailAddress EmailAddress
		{
			get { return new MailAddress(personName, address ?? string.Empty); }
			set
			{
				PersonName = value.Name;
				if (address != value.Address)
				{
					address = value.Address;
					OnPropertyChanged("EmailAddress");
				}
			}
		}

		/// <summary>
		/// Whether "send and receive all" includes this account.
		/// </summary>
		public bool IncludeInGlobalOperations
		{
			get { return includeInGlobalOperations; }
			set
			{
				if (includeInGlobalOperations != value)
				{
					includeInGlobalOperations = value;
					OnPropertyChanged("IncludeInGlobalOperations");
				}
			}
		}

		/// <summary>
		/// The folder that received invitations are filed in; stored by its path.
		/// </summary>
		public Folder DefaultSchedulingFolder
		{
			get { return defaultSchedulingFolderPath == null ? null : Folder.GetFolder(defaultSchedulingFolderPath); }
			set
			{
				string path = value == null ? null : value.Path;
				if (defaultSchedulingFolderPath != path)
				{
					defaultSchedulingFolderPath = path;
					OnPropertyChanged("DefaultSchedulingFolder");
				}
			}
		}

		public Signature SignatureForNew
		{
			get { return findSignature(signatureForNewId); }
			set { setSignature(ref signatureForNewId, value, "SignatureForNew"); }
		}

		public Signature SignatureForReplies
		{
			get { return findSignature(signatureForRepliesId); }
			set { setSignature(ref signatureForRepliesId, value, "SignatureForReplies"); }
		}

		public Signature SignatureForForwards
		{
			get { return findSignature(signatureForForwardsId); }
			set { setSignature(ref signatureForForwardsId, value, "SignatureForForwards"); }
		}

		/// <summary>
		/// The stored signature with the id, or null (0 is no signature).
		/// </summary>
		private static Signature findSignature(int id)
		{
			foreach (Signature signature in new SignatureList())
			{
				if (signature.ID == id)
					return signature;
			}
			return null;
		}

		private void setSignature(ref int signatureId, Signature value, string propertyName)
		{
			int id = value == null ? 0 : value.ID;
			if (signatureId != id)
			{
				signatureId = id;
				OnPropertyChanged(propertyName);
			}
		}

		public IEnumerable<IBindableAccount> Accounts
		{
			get
			{
				lock (accounts)
					return accounts.ToArray();
			}
		}

		/// <summary>
		/// The first bound account that receives mail.
		/// </summary>
		public IReceiveAccount<MailClient.Storage.Application.Mail.MailItem> PrimaryReceiveAccount
		{
			get { return FindAccount<IReceiveAccount<MailClient.Storage.Application.Mail.MailItem>>(); }
		}

		/// <summary>
		/// The first bound account that sends mail.
		/// </summary>
		public ISendAccount<MailClient.Storage.Application.Mail.MailItem> PrimarySendAccount
		{
			get { return FindAccount<ISendAccount<MailClient.Storage.Application.Mail.MailItem>>(); }
		}

		/// <summary>
		/// The first bound account that keeps a synchronised folder tree (IMAP).
		/// </summary>
		public ISynchronizableAccount PrimarySynchronizableAccount
		{
			get { return FindAccount<ISynchronizableAccount>(); }
		}

		/// <summary>
		/// Binds the account to this mail account.
		/// </summary>
		public void AddAccount(IBindableAccount account)
		{
			Bind(account);
			OnPropertyChanged("Accounts");
			AccountsChanged?.Invoke(this, EventArgs.Empty);
		}

		public bool RemoveAccount(IBindableAccount account)
		{
			bool removed;
			lock (accounts)
				removed = accounts.Remove(account);
			if (removed)
			{
				if (account.BindingAccount == this.Account)
					account.BindingAccount = null;
				OnPropertyChanged("Accounts");
				AccountsChanged?.Invoke(this, EventArgs.Empty);
			}
			return removed;
		}

		private void Bind(IBindableAccount account)
		{
			lock (accounts)
			{
				if (!accounts.Contains(account))
					accounts.Add(account);
			}
			account.BindingAccount = (IBindingAccount)this.Account;
		}

		private T FindAccount<T>() where T : class
		{
			foreach (IBindableAccount account in Accounts)
			{
				T found = account as T;
				if (found != null && !((AccountConfiguration)account.Configuration).Deleted)
					return found;
			}
			return null;
		}

		[OnSerializing]
		private void OnSerializing(StreamingContext context)
		{
			List<int> ids = new List<int>();
			foreach (IBindableAccount account in Accounts)
				ids.Add(((AccountConfiguration)account.Configuration).Id);
			accountIds = ids;
		}

		[OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			accounts = new List<IBindableAccount>();
		}

		/// <summary>
		/// Binds the stored accounts again once every account has been read.
		/// </summary>
		internal override void OnFinishedDeserialization(IAccountCollection collection)
		{
			foreach (int accountId in accountIds)
			{
				IBindableAccount account = collection.GetAccountById(accountId) as IBindableAccount;
				if (account != null)
					Bind(account);
			}
		}

		internal override IAccount CreateAccount()
		{
			return new MailAccount(this);
		}
	}
}
