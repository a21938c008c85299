/*
 * Holds an IMAP account's server, security, credential-model and special-folder settings on top of
 * the shared account configuration. Each setter raises OnPropertyChanged with its own property
 * name, and only when the new value differs. Changes inside the notification settings are passed
 * on under the inner property's name, so one listener on this object sees both kinds of change.
 * CreateAccount turns the configuration into an ImapAccount.
 */
using System;
using System.ComponentModel;

namespace MailClient.Imap.Db
{
	#region ImapAccountConfiguration

	[Serializable]
	internal class ImapAccountConfiguration : MailClient.Accounts.AccountConfiguration, IImapAccountConfiguration
	{
		protected string host;
		protected int port = 0;
		protected MailClient.Accounts.TlsType sSL;
		protected MailClient.Accounts.CredentialsModelTypes accountCredentialsModel;
		protected MailClient.Accounts.NotificationSettingCollection notificationSettings;

		protected string sentPath;
		protected string draftsPath;
		protected string trashPath;
		protected string spamPath;

		public ImapAccountConfiguration(string accountName, string username, string password, bool passwordIsSet, bool enabled, string host, int port, MailClient.Accounts.TlsType sSL, MailClient.Accounts.CredentialsModelTypes accountCredentialsModel, MailClient.Accounts.NotificationSettingCollection notificationSettings)
			: base(accountName, username, password, passwordIsSet, enabled) {
			this.host = host;
			this.port = port;
			this.sSL = sSL;
			this.accountCredentialsModel = accountCredentialsModel;
			this.notificationSettings = notificationSettings;
			// The constructor subscribes to the collection at once, so notificationSettings must
			// not be null when passed in.
			notificationSettings.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(notificationSettings_PropertyChanged);
		}

		public override bool Deleted {
			get { return base.Deleted; }
			set {
				base.Deleted = value;
			}
		}

		public override string AccountName {
			get {
				// The name comes from the binding account's configuration, not from
				// base.AccountName. Account must be an IBindableAccount with a binding account.
				// When that name is null or empty the host is shown instead, e.g. an empty name
				// with Host "mail" gives "mail".
				string configAccountName = (Account as MailClient.Accounts.IBindableAccount).BindingAccount.Configuration.AccountName;
				if (!string.IsNullOrEmpty(configAccountName))
					return configAccountName;
				else return Host;
			}
			set {
				base.AccountName = value;
			}
		}

		public string Host {
			get { return this.host; }
			set {
				// Assigning the current value raises no event, so listeners only hear real
				// changes.
				if (host != value) {
					host = value;
					OnPropertyChanged("Host");
				}
			}
		}

		public int Port {
			get { return this.port; }
			set {
				if (port != value) {
					this.port = value;
					OnPropertyChanged("Port");
				}
			}
		}

		public MailClient.Accounts.TlsType SSL {
			get { return this.sSL; }
			set {
				if (sSL != value) {
					this.sSL = value;
					OnPropertyChanged("SSL");
				}
			}
		}

		public MailClient.Accounts.CredentialsModelTypes AccountCredentialsModel {
			get { return this.accountCredentialsModel; }
			set {
				if (accountCredentialsModel != value) {
					accountCredentialsModel = value;
					OnPropertyChanged("AccountCredentialsModel");
				}
			}
		}

		public string SentPath {
			get { return sentPath; }
			set {
				if (sentPath != value) {
					sentPath = value;
					OnPropertyChanged("SentPath");
				}
			}
		}

		public string DraftsPath {
			get { return draftsPath; }
			set {
				if (draftsPath != value) {
					draftsPath = value;
					OnPropertyChanged("DraftsPath");
				}
			}
		}

		public string TrashPath {
			get { return trashPath; }
			set {
				if (trashPath != value) {
					trashPath = value;
					OnPropertyChanged("TrashPath");
				}
			}
		}

		public string SpamPath {
			get { return spamPath; }
			set {
				if (spamPath != value) {
					spamPath = value;
					OnPropertyChanged("SpamPath");
				}
			}
		}

		/// <summary>
		/// Returns a collection of settings describing how the account should signal new mail
		/// </summary>
		public Accounts.NotificationSettingCollection NotificationSettings {
			get {
				// Created on first read, with the same forwarding handler the constructor
				// attaches.
				if (notificationSettings == null) {
					notificationSettings = new Accounts.NotificationSettingCollection();
					notificationSettings.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(notificationSettings_PropertyChanged);
				}
				return notificationSettings;
			}
		}

		private void notificationSettings_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			// Forwarded unchanged, so a listener on this configuration cannot tell a
			// notification-setting change from a change to one of its own properties with the same
			// name.
			OnPropertyChanged(e.PropertyName);
		}

		#region Abstract methods

		/// <summary>
		/// Each call builds a new ImapAccount over this same configuration object.
		/// </summary>
		internal override MailClient.Accounts.IAccount CreateAccount() {
			return new ImapAccount(this);
		}
		#endregion
	}
	#endregion
}
