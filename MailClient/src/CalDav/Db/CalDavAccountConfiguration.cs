/*
 * Holds the stored settings of a CalDAV account: the calendar home address, the credentials model,
 * notification settings and the default calendar, task and contact folders, each with the priority
 * that chose it. Each setter raises OnPropertyChanged with its own property name only when the
 * value actually changes. Changes inside the notification settings are passed on through the same
 * event. CreateAccount turns the configuration into a CalDavAccount.
 */
using System;
using System.ComponentModel;

namespace MailClient.CalDav.Db
{
	#region CalDavAccountConfiguration

	/// <summary>
	/// Stored settings of a CalDAV account: the server address of the calendar home (Host), the
	/// credentials model and the default calendar, task and contact folders with the priority
	/// that picked each.
	/// </summary>
	[Serializable]
	internal class CalDavAccountConfiguration : MailClient.Accounts.AccountConfiguration, ICalDavAccountConfiguration
	{
		protected string host;
		protected MailClient.Accounts.CredentialsModelTypes accountCredentialsModel;
		protected MailClient.Accounts.NotificationSettingCollection notificationSettings;

		/// <summary>
		/// The constructor does not set these. The paths start as null and the priorities as the
		/// enum's zero value until they are assigned.
		/// </summary>
		protected string defaultCalendarPath;
		protected DefaultFolderPriority defaultCalendarPriority;
		protected string defaultTasksPath;
		protected DefaultFolderPriority defaultTasksPriority;
		protected string defaultContactsPath;
		protected DefaultFolderPriority defaultContactsPriority;

		public CalDavAccountConfiguration(string accountName, string username, string password, bool passwordIsSet, bool enabled, string host, MailClient.Accounts.CredentialsModelTypes accountCredentialsModel, MailClient.Accounts.NotificationSettingCollection notificationSettings)
			: base(accountName, username, password, passwordIsSet, enabled) {
			this.host = host;
			this.accountCredentialsModel = accountCredentialsModel;
			this.notificationSettings = notificationSettings;
			// The constructor subscribes at once, so the notificationSettings it is given must not
			// be null.
			notificationSettings.PropertyChanged += new PropertyChangedEventHandler(notificationSettings_PropertyChanged);
		}

		public string Host {
			get { return this.host; }
			set {
				// Strings compare by value here, so assigning an equal string raises no "Host"
				// event and listeners are not woken for a no-op.
				if (host != value) {
					host = value;
					OnPropertyChanged("Host");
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

		public string DefaultCalendarPath {
			get { return defaultCalendarPath; }
			set {
				if (defaultCalendarPath != value) {
					defaultCalendarPath = value;
					OnPropertyChanged("DefaultCalendarPath");
				}
			}
		}

		public DefaultFolderPriority DefaultCalendarPriority {
			get { return defaultCalendarPriority; }
			set {
				if (defaultCalendarPriority != value) {
					defaultCalendarPriority = value;
					OnPropertyChanged("DefaultCalendarPriority");
				}
			}
		}

		public string DefaultTasksPath {
			get { return defaultTasksPath; }
			set {
				if (defaultTasksPath != value) {
					defaultTasksPath = value;
					OnPropertyChanged("DefaultTasksPath");
				}
			}
		}

		public DefaultFolderPriority DefaultTasksPriority {
			get { return defaultTasksPriority; }
			set {
				if (defaultTasksPriority != value) {
					defaultTasksPriority = value;
					OnPropertyChanged("DefaultTasksPriority");
				}
			}
		}

		public string DefaultContactsPath {
			get { return defaultContactsPath; }
			set {
				if (defaultContactsPath != value) {
					defaultContactsPath = value;
					OnPropertyChanged("DefaultContactsPath");
				}
			}
		}

		public DefaultFolderPriority DefaultContactsPriority {
			get { return defaultContactsPriority; }
			set {
				if (defaultContactsPriority != value) {
					defaultContactsPriority = value;
					OnPropertyChanged("DefaultContactsPriority");
				}
			}
		}

		/// <summary>
		/// Returns a collection of settings describing how the account should signal new items
		/// </summary>
		public MailClient.Accounts.NotificationSettingCollection NotificationSettings {
			get {
				// The field can still be null here, so a new collection is made on first access.
				// It is wired to the same handler as in the constructor so its changes are also
				// forwarded.
				if (notificationSettings == null) {
					notificationSettings = new MailClient.Accounts.NotificationSettingCollection();
					notificationSettings.PropertyChanged += new PropertyChangedEventHandler(notificationSettings_PropertyChanged);
				}
				return notificationSettings;
			}
		}

		private void notificationSettings_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			// The inner property name is passed on unchanged rather than "NotificationSettings",
			// so listeners see which notification setting changed.
			OnPropertyChanged(e.PropertyName);
		}

		#region Abstract methods

		/// <summary>
		/// Each call builds a new CalDavAccount over this same configuration object.
		/// </summary>
		internal override MailClient.Accounts.IAccount CreateAccount() {
			return new CalDavAccount(this);
		}
		#endregion
	}
	#endregion
}
