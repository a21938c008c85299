using MailClient.Accounts;

namespace MailClient.UI.Notifications
{
	/// <summary>
	/// How a notification of an account is signalled: the account's own choice for the handler
	/// (forced on or never) where it made one, else the general setting.
	/// </summary>
	public class AccountNotificationSetting
	{
		private readonly UINotificationSetting setting;
		private readonly NotificationSettingCollection accountSettings;
		private readonly string keyPrefix;

		public AccountNotificationSetting(UINotificationSetting setting, IAccount account, INotificationHandler handler)
		{
			this.setting = setting;
			keyPrefix = handler.GetType().Name;

			IAccountWithNotificationConfiguration configuration = account == null ? null : account.Configuration as IAccountWithNotificationConfiguration;
			if (configuration != null)
				accountSettings = configuration.NotificationSettings;
		}

		public bool ShowPopup
		{
			get { return resolve("ShowPopup", setting.ShowPopup); }
		}

		public bool PlaySound
		{
			get { return resolve("PlaySound", setting.PlaySound); }
		}

		public bool ShowTrayIcon
		{
			get { return resolve("ShowTrayIcon", setting.ShowTrayIcon); }
		}

		public string SoundPath
		{
			get { return setting.SoundPath; }
		}

		private bool resolve(string name, bool general)
		{
			if (accountSettings == null)
				return general;

			switch (accountSettings[keyPrefix + name])
			{
				case NotificationSettingValue.Force:
					return true;
				case NotificationSettingValue.Never:
					return false;
				default:
					return general;
			}
		}
	}
}
