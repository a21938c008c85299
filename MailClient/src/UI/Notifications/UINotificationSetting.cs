using System;
using System.IO;

namespace MailClient.UI.Notifications
{
	/// <summary>
	/// How a kind of notification is signalled unless an account says otherwise: popup, sound,
	/// tray entry and sound file, kept in the settings under the handler's name.
	/// </summary>
	public class UINotificationSetting
	{
		private readonly INotificationHandler handler;
		private readonly string keyPrefix;

		public UINotificationSetting(INotificationHandler handler)
		{
			this.handler = handler;
			keyPrefix = "Notification" + handler.GetType().Name;
		}

		public bool ShowPopup
		{
			get { return Settings.Settings.Instance.GetBoolValue(keyPrefix + "ShowPopup", handler.DefaultShowPopup); }
			set { Settings.Settings.Instance.SetBoolValue(keyPrefix + "ShowPopup", value); }
		}

		public bool PlaySound
		{
			get { return Settings.Settings.Instance.GetBoolValue(keyPrefix + "PlaySound", handler.DefaultPlaySound); }
			set { Settings.Settings.Instance.SetBoolValue(keyPrefix + "PlaySound", value); }
		}

		public bool ShowTrayIcon
		{
			get { return Settings.Settings.Instance.GetBoolValue(keyPrefix + "ShowTrayIcon", handler.DefaultShowNotifyIcon); }
			set { Settings.Settings.Instance.SetBoolValue(keyPrefix + "ShowTrayIcon", value); }
		}

		/// <summary>
		/// The sound file as set: a full path, or a name in the program's Sounds folder. Empty
		/// when none is set.
		/// </summary>
		public string SoundPath
		{
			get { return Settings.Settings.Instance.GetValue(keyPrefix + "SoundPath", String.Empty); }
			set { Settings.Settings.Instance.SetValue(keyPrefix + "SoundPath", value); }
		}

		/// <summary>
		/// The full path of a sound file as set: environment variables expanded, and a bare name
		/// looked up in the program's Sounds folder.
		/// </summary>
		public static string ExpandSoundPath(string soundPath)
		{
			if (String.IsNullOrEmpty(soundPath))
				return String.Empty;

			string path = Environment.ExpandEnvironmentVariables(soundPath);
			if (Path.IsPathRooted(path))
				return path;

			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sounds", path);
		}
	}
}
