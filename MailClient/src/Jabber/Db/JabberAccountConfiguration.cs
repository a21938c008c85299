/*
 * Holds the settings of one Jabber account: host, port, SSL flag, online status, credentials
 * model, import-wizard flag, ignored contacts and notification settings. Most setters raise the
 * inherited property-changed notification only when the value really changes. Changes inside the
 * notification settings collection are re-raised as changes of this object, so listeners subscribe
 * in one place. CreateAccount turns the configuration into a live JabberAccount.
 */
using System;
using System.Collections.Generic;
using MailClient.Accounts;
using MailClient.IM;
using MailClient.Security;

namespace MailClient.Jabber.Db
{
    [Serializable]
    class JabberAccountConfiguration : AccountConfiguration, IJabberAccountConfiguration, IAccountWithNotificationConfiguration
    {
        public JabberAccountConfiguration(string accountName, string username, string password, bool passwordIsSet, bool enabled, string host, int port, bool useSSL, bool showImportWizardWhenConnected, OnlineStatus userStatus, CredentialsModelTypes accountCredentialsModel, NotificationSettingCollection notificationSettings)
            : base(accountName, username, password, passwordIsSet, enabled)
        {
            this.host = host;
            this.accountCredentialsModel = accountCredentialsModel;
            this.port = port;
            this.useSSL = useSSL;
            this.userStatus = userStatus;
            // Assigned through the property rather than the field, so a true value already raises
            // a ShowImportWizardWhenConnected notification during construction.
            this.ShowImportWizardWhenConnected = showImportWizardWhenConnected;
            this.notificationSettings = notificationSettings;
            // The handler is attached directly, so notificationSettings must not be null here;
            // null input fails at this line.
            notificationSettings.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(notificationSettings_PropertyChanged);
        }

        public override string AccountName
        {
            get
            {
                // Falls back to the host when no name is stored. For example, with an empty name
                // and Host "chat", the account shows as "chat".
                string ret = base.AccountName;
                if (!string.IsNullOrEmpty(ret))
                    return ret;
                return this.Host;
            }

            set
            {
                // Only the stored name changes; the Host fallback in the getter still applies
                // whenever this value is null or empty.
                base.AccountName = value;
            }
        }

        protected string host;
        public string Host
        {
            get { return host; }
            set
            {
                // Comparing first keeps repeated assignments of the same host from raising
                // notifications.
                if (host != value)
                {
                    host = value;
                    OnPropertyChanged("Host");
                }
            }
        }

        protected CredentialsModelTypes accountCredentialsModel;

        private int port;
        public int Port
        {
            get { return port; }
            set
            {
                if (port != value)
                {
                    port = value;
                    OnPropertyChanged("Port");
                }
            }
        }

        private bool useSSL;
        public bool UseSSL
        {
            get { return useSSL; }
            set
            {
                if (useSSL != value)
                {
                    useSSL = value;
                    OnPropertyChanged("UseSSL");
                }
            }
        }
        
        private OnlineStatus userStatus;
        public OnlineStatus UserStatus
        {
            get
            {
                return userStatus;
            }
            set
            {
                if (userStatus != value)
                {
                    userStatus = value;
                    OnPropertyChanged("UserStatus");
                }
            }
        }

        public CredentialsModelTypes AccountCredentialsModel
        {
            get { return accountCredentialsModel; }
            set
            {
                if (accountCredentialsModel != value)
                {
                    accountCredentialsModel = value;

                    OnPropertyChanged("AccountCredentialsModel");
                }
            }
        }

        private bool showImportWizardWhenConnected;
        public bool ShowImportWizardWhenConnected
        {
            get
            {
                return showImportWizardWhenConnected;
            }

            set
            {
                if (showImportWizardWhenConnected != value)
                {
                    showImportWizardWhenConnected = value;
                    OnPropertyChanged("ShowImportWizardWhenConnected");
                }
            }
        }

        private IEnumerable<string> ignoredContacts;
        public IEnumerable<string> IgnoredContacts
        {
            get
            {
                return ignoredContacts;
            }
            set
            {
                // Unlike the other setters there is no equality check, so assigning the same
                // sequence again still raises a notification.
                ignoredContacts = value;
                OnPropertyChanged("IgnoredContacts");
            }
        }

        protected NotificationSettingCollection notificationSettings;
        public NotificationSettingCollection NotificationSettings
        {
            get
            {
                // Creates an empty collection when none is held and subscribes to it. This keeps
                // the forwarding of its changes that the constructor sets up for a supplied
                // collection.
                if (notificationSettings == null)
                {
                    notificationSettings = new NotificationSettingCollection();
                    notificationSettings.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(notificationSettings_PropertyChanged);
                }
                return notificationSettings;
            }
        }

        private void notificationSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Passes the inner property name through unchanged, so listeners cannot tell a
            // collection change from a change to a property of this class with the same name.
            OnPropertyChanged(e.PropertyName);
        }

        internal override IAccount CreateAccount()
        {
            // Each call builds a new account object bound to this configuration instance.
            return new JabberAccount(this);
        }

        /// <summary>
        /// The privacy list names are fixed, and assigning either one throws NotSupportedException.
        /// </summary>
        public string PrimaryPrivacyListName
        {
            get { return "primary"; }
            set { throw new NotSupportedException(); }
        }

        public string InvisibilityPrivacyListName
        {
            get { return "invisibility"; }
            set { throw new NotSupportedException(); }
        }
    }
}
