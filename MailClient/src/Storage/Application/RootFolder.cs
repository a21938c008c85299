/*
 * Models the top folder of one account. Every account folder below it is reached through fixed
 * child names joined to its path. It is built either from stored folder data or from a live
 * account, and both paths end in AttachAccount when an account is known. The root refuses move,
 * copy, delete and rename. A change to the account's configured name is passed on as a Name change
 * notification.
 */
using System.ComponentModel;
using MailClient.Accounts;
using MailClient.Storage.Query;
using MailClient.Storage.Application.Mail;
using MailClient.Storage.Application.Event;
using MailClient.Storage.Application.Task;
using MailClient.Storage.Application.Contact;

namespace MailClient.Storage.Application
{
    public class RootFolder : Folder
    {
        /// <summary>
        /// Stays null when the stored data has no "account" property; DisplayName checks for this.
        /// </summary>
        private IAccount account;

        /// <summary>
        /// Load path: the stored "account" value is cast to string and parsed as an int id. If the
        /// property is missing, AttachAccount is skipped, so there is no synchronizer and no rename
        /// notification. A non-numeric value makes int.Parse throw.
        /// </summary>
        internal RootFolder(MailClient.Storage.Data.IFolder folder)
            : base(folder)
        {
            if (dataObject.Properties.ContainsKey("account"))
            {
                account = AccountManager.Instance.LocalAccounts.GetAccountById(int.Parse((string)dataObject.Properties["account"]));
                AttachAccount();
            }
        }

        /// <summary>
        /// Create path: a new data folder with id 0, name "ACCOUNT:" plus the configuration UID,
        /// delimiter '/', and no repository or query. The UID is stored under "account" so the
        /// loading constructor can find the account again; UID 7 gives the name "ACCOUNT:7".
        /// </summary>
        public RootFolder(IAccount account)
            : base(new MailClient.Storage.Data.Folder(0UL, "ACCOUNT:" + account.Configuration.ConfigurationUID.ToString(), '/',
                (string)null, (MailClient.Storage.Data.IRepositoryBase)null, (QueryDefinition)null, FolderFlags.None))
        {
            this.account = account;
            dataObject.Properties.Add("account", account.Configuration.ConfigurationUID);
            AttachAccount();
        }

        /// <summary>
        /// Sets the base folderSynchronizer only for accounts that implement
        /// ISynchronizableAccount, and null otherwise. It listens to the bound mail account's
        /// configuration if there is one, and to the account's own configuration if not.
        /// </summary>
        private void AttachAccount()
        {
            ISynchronizableAccount synchronizable = account as ISynchronizableAccount;
            folderSynchronizer = synchronizable == null ? null : synchronizable.GetFolderSynchronizer();

            IAccount configurationSource = MailClient.Utils.Accounts.GetBindingMailAccount(account);
            if (configurationSource == null)
            {
                configurationSource = account;
            }
            configurationSource.Configuration.PropertyChanged += new PropertyChangedEventHandler(Configuration_PropertyChanged);
        }

        /// <summary>
        /// Move, Copy, Delete and setting Name all throw OperationException on an account root.
        /// </summary>
        public override void Move(Folder destinationFolder)
        {
            throw new MailExceptions.OperationException(MailClient.Resources.Storage.Application_base.CannotMoveSpecialFolder);
        }

        public override Folder Copy(Folder destinationFolder)
        {
            throw new MailExceptions.OperationException(MailClient.Resources.Storage.Application_base.CannotCopySpecialFolder);
        }

        public override void Delete()
        {
            throw new MailExceptions.OperationException(MailClient.Resources.Storage.Application_base.CannotDeleteSpecialFolder);
        }

        /// <summary>
        /// The root is its own account folder, so a lookup that walks up the tree stops here.
        /// </summary>
        public override RootFolder AccountFolder
        {
            get { return this; }
        }

        public override string Name
        {
            get { return base.Name; }
            set { throw new MailExceptions.OperationException("Account roots can't be renamed."); }
        }

        /// <summary>
        /// Shows the configured account name, and falls back to the stored "ACCOUNT:..." name when
        /// no account is attached.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                if (account != null)
                    return account.Configuration.AccountName;
                return base.Name;
            }
        }

        public IAccount Account
        {
            get { return account; }
        }

        /// <summary>
        /// Each path joins Path, the data object's delimiter and a fixed name; for a Path of P and
        /// delimiter '/', this gives "P/Inbox".
        /// </summary>
        public string InboxFolderPath
        {
            get { return Path + dataObject.Delimiter + "Inbox"; }
        }

        public MailFolder InboxFolder
        {
            // Each read passes a freshly built folder of that name to CreateFolder.
            get { return this.CreateFolder<MailFolder>(new MailFolder("Inbox", (QueryDefinition)null)); }
        }

        public string OutboxFolderPath
        {
            get { return Path + dataObject.Delimiter + "Outbox"; }
        }

        public MailFolder OutboxFolder
        {
            get { return this.CreateFolder<MailFolder>(new MailFolder("Outbox", (QueryDefinition)null)); }
        }

        public string SentFolderPath
        {
            get { return Path + dataObject.Delimiter + "Sent"; }
        }

        public MailFolder SentFolder
        {
            get { return this.CreateFolder<MailFolder>(new MailFolder("Sent", (QueryDefinition)null)); }
        }

        public string TrashFolderPath
        {
            get { return Path + dataObject.Delimiter + "Trash"; }
        }

        public MailFolder TrashFolder
        {
            get { return this.CreateFolder<MailFolder>(new MailFolder("Trash", (QueryDefinition)null)); }
        }

        /// <summary>
        /// The spam folder's fixed name is "Junk E-mail".
        /// </summary>
        public string SpamFolderPath
        {
            get { return Path + dataObject.Delimiter + "Junk E-mail"; }
        }

        public MailFolder SpamFolder
        {
            get { return this.CreateFolder<MailFolder>(new MailFolder("Junk E-mail", (QueryDefinition)null)); }
        }

        public string DraftFolderPath
        {
            get { return Path + dataObject.Delimiter + "Drafts"; }
        }

        public MailFolder DraftFolder
        {
            get { return this.CreateFolder<MailFolder>(new MailFolder("Drafts", (QueryDefinition)null)); }
        }

        public string CalendarFolderPath
        {
            get { return Path + dataObject.Delimiter + "Calendar"; }
        }

        public EventFolder CalendarFolder
        {
            get { return this.CreateFolder<EventFolder>(new EventFolder("Calendar", (QueryDefinition)null)); }
        }

        public string TaskFolderPath
        {
            get { return Path + dataObject.Delimiter + "Tasks"; }
        }

        public TaskFolder TaskFolder
        {
            get { return this.CreateFolder<TaskFolder>(new TaskFolder("Tasks", (QueryDefinition)null)); }
        }

        /// <summary>
        /// Joins with a literal '/', not dataObject.Delimiter.
        /// </summary>
        public string ContactFolderPath
        {
            get { return Path + "/Contacts"; }
        }

        public ContactFolder ContactFolder
        {
            get { return this.CreateFolder<ContactFolder>(new ContactFolder("Contacts", (QueryDefinition)null)); }
        }

        /// <summary>
        /// Only an AccountName change is passed on, raised as "Name" because DisplayName is derived
        /// from it.
        /// </summary>
        private void Configuration_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AccountName")
            {
                OnPropertyChanged(new PropertyChangedEventArgs("Name"));
            }
        }
    }
}
