using System;
using System.ComponentModel;
using System.Globalization;

namespace MailClient.Accounts
{
    /// <summary>
    /// Base of the stored account settings. AccountCollection serialises each configuration with
    /// BinaryFormatter into one row of the table "Accounts" and writes it again on every
    /// PropertyChanged; the row id is the account's id. The account itself is created from the
    /// configuration on first use and is not stored.
    /// </summary>
    [Serializable]
    public abstract class AccountConfiguration : IAccountConfiguration
    {
        /// <summary>
        /// Row id in the table "Accounts"; set by AccountCollection when the row is written or
        /// read.
        /// </summary>
        [NonSerialized]
        internal int id;

        [NonSerialized]
        private IAccount account;

        private string accountName;
        private string username;
        private string password;
        private bool passwordIsSet;
        private bool enabled;
        private bool deleted;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected AccountConfiguration(string accountName, string username, string password, bool passwordIsSet, bool enabled)
        {
            this.accountName = accountName;
            this.username = username;
            this.password = password;
            this.passwordIsSet = passwordIsSet;
            this.enabled = enabled;
        }

        /// <summary>
        /// The account's id in the profile; 0 until the configuration is stored.
        /// </summary>
        public int Id
        {
            get { return id; }
        }

        public string ConfigurationUID
        {
            get { return id.ToString(CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// The account of this configuration, created on first use.
        /// </summary>
        public IAccount Account
        {
            get
            {
                lock (this)
                {
                    if (account == null)
                        account = CreateAccount();
                    return account;
                }
            }
        }

        public virtual string AccountName
        {
            get { return accountName; }
            set
            {
                if (accountName != value)
                {
                    accountName = value;
                    OnPropertyChanged("AccountName");
                }
            }
        }

        public string Username
        {
            get { return username; }
            set
            {
                if (username != value)
                {
                    username = value;
                    OnPropertyChanged("Username");
                }
            }
        }

        public string Password
        {
            get { return password; }
            set
            {
                if (password != value)
                {
                    password = value;
                    OnPropertyChanged("Password");
                }
            }
        }

        public bool PasswordIsSet
        {
            get { return passwordIsSet; }
            set
            {
                if (passwordIsSet != value)
                {
                    passwordIsSet = value;
                    OnPropertyChanged("PasswordIsSet");
                }
            }
        }

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled != value)
                {
                    enabled = value;
                    OnPropertyChanged("Enabled");
                }
            }
        }

        /// <summary>
        /// A deleted account keeps its row but is no longer enumerated.
        /// </summary>
        public virtual bool Deleted
        {
            get { return deleted; }
            set
            {
                if (deleted != value)
                {
                    deleted = value;
                    OnPropertyChanged("Deleted");
                }
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Called once every stored account has been read, so that a configuration can find the
        /// accounts it refers to.
        /// </summary>
        internal virtual void OnFinishedDeserialization(IAccountCollection accounts)
        {
        }

        /// <summary>
        /// Creates the account of this configuration.
        /// </summary>
        internal abstract IAccount CreateAccount();
    }
}
