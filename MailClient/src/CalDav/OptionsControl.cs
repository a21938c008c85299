/*
 * Settings panel for one CalDAV account. The constructor copies the account's CalDAV configuration
 * into the controls. Close writes the controls back only when the result is OK and at least one
 * value differs. While the panel is open it listens to the account configuration's PropertyChanged
 * and refreshes the login and password boxes. Close unsubscribes. When settings are applied, the
 * account is taken offline if the manager is online, then unloaded and reloaded, and brought back
 * online if allowed.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using MailClient.Accounts;
using MailClient.Resources.Protocols;
using MailClient.Resources.Settings.Options;
using MailClient.Storage.Application;
using MailClient.UI.Forms;

namespace MailClient.CalDav
{
	public partial class OptionsControl : MailClient.Accounts.OptionsControl
	{
		private CalDavAccount account;
		private Folder defaultCalendarFolder;

		public OptionsControl(CalDavAccount account)
		{
			InitializeComponent();

			this.account = account;
			account.Configuration.PropertyChanged += new PropertyChangedEventHandler(Configuration_PropertyChanged);
			text_Location.Text = account.CalDavConfiguration.Host;
			// If the stored model matches none of these three cases, no radio button is checked.
			// Close then saves UseAccountDefaults, because that is its fallback.
			switch (account.CalDavConfiguration.AccountCredentialsModel)
			{
				case CredentialsModelTypes.Anonymous:
					radio_Anonymous.Checked = true;
					break;
				case CredentialsModelTypes.UseBindingAccount:
					radio_UseIdentityCredentials.Checked = true;
					break;
				case CredentialsModelTypes.UseAccountDefaults:
					radio_UseAccountCredentials.Checked = true;
					break;
			}
			text_LoginName.Text = account.CalDavConfiguration.Username;
			text_Password.Text = account.CalDavConfiguration.Password;

			// Without a binding account the identity option is hidden, so normally only anonymous
			// or account credentials can be picked.
			if (account.BindingAccount == null)
			{
				radio_UseIdentityCredentials.Visible = false;
			}

			// If the stored path resolves to no folder, the box stays empty and Close treats the
			// default calendar as null.
			defaultCalendarFolder = Folder.GetFolder(account.CalDavConfiguration.DefaultCalendarPath);
			text_DefaultCalendar.Text = defaultCalendarFolder == null ? "" : defaultCalendarFolder.DisplayPath;

			check_EnableService.Checked = account.Configuration.Enabled;

			// Needed because setting Checked raises CheckedChanged only when the value actually
			// changes. A disabled account leaves the box at its initial false, so no event would
			// update the groups.
			refreshEnabled();
		}

		void Configuration_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The event may arrive off the UI thread, so the update is queued onto the control's
			// thread. Property names other than Username and Password are ignored.
			MailClient.UI.Marshaling.SafeBeginInvoke(this, new MethodInvoker(delegate
			{
				if (e.PropertyName.Equals("Username"))
				{
					text_LoginName.Text = account.Configuration.Username;
					return;
				}

				if (e.PropertyName.Equals("Password"))
				{
					text_Password.Text = account.Configuration.Password;
					return;
				}
			}));
		}

		public override void Close(DialogResult result)
		{
			// Unsubscribing first means the configuration writes below do not queue updates back
			// into this closing panel.
			account.Configuration.PropertyChanged -= Configuration_PropertyChanged;

			if (result == DialogResult.OK)
			{
				// The radios are tested in order. With neither Anonymous nor identity checked, the
				// result is UseAccountDefaults.
				var modelType = radio_Anonymous.Checked ? CredentialsModelTypes.Anonymous : (radio_UseIdentityCredentials.Checked ? CredentialsModelTypes.UseBindingAccount : CredentialsModelTypes.UseAccountDefaults);
				var defaultCalendar = defaultCalendarFolder == null ? null : defaultCalendarFolder.Path;

				// PasswordIsSet is compared too. For example, an empty password box gives false,
				// so a stored true counts as a change even when the password strings match.
				bool updated = account.CalDavConfiguration.Host != text_Location.Text ||
					account.CalDavConfiguration.AccountCredentialsModel != modelType ||
					account.CalDavConfiguration.Username != text_LoginName.Text ||
					account.CalDavConfiguration.Password != text_Password.Text ||
					account.CalDavConfiguration.PasswordIsSet != !string.IsNullOrEmpty(text_Password.Text) ||
					account.CalDavConfiguration.DefaultCalendarPath != defaultCalendar ||
					account.Configuration.Enabled != check_EnableService.Checked;

				if (updated)
				{
					account.CalDavConfiguration.Host = text_Location.Text;
					account.CalDavConfiguration.AccountCredentialsModel = modelType;
					account.CalDavConfiguration.Username = text_LoginName.Text;
					account.CalDavConfiguration.Password = text_Password.Text;
					account.CalDavConfiguration.PasswordIsSet = !string.IsNullOrEmpty(text_Password.Text);

					// This is compared before any write, so the default calendar is routed through
					// UpdateDefaultPath with user-set priority only when it really changed.
					if (account.CalDavConfiguration.DefaultCalendarPath != defaultCalendar)
					{
						account.UpdateDefaultPath(SpecialFolderType.DefaultCalendar, DefaultFolderPriority.UserSet, defaultCalendar);
					}

					account.Configuration.Enabled = check_EnableService.Checked;
					// Going offline before Unload and Load means the reload never runs against a
					// live connection.
					if (AccountManager.Instance.Online)
						account.GoOffline();

					account.Unload();
					account.Load();

					if (AccountManager.Instance.Online)
					{
						var binding = MailClient.Utils.Accounts.GetBindingMailAccount(account);
						// With no binding mail account, the account's own Enabled flag decides.
						// Otherwise it goes online only if the manager allows the binding account.
						if (binding == null ? account.Enabled : AccountManager.Instance.TryAllowAccount(binding))
							account.GoOnline();
					}
				}
			}
		}

		/// <summary>
		/// Shared by all three radios. Login and password are editable only when account
		/// credentials are chosen.
		/// </summary>
		private void radio_Authentication_CheckChanged(object sender, EventArgs e)
		{
			text_LoginName.Enabled = radio_UseAccountCredentials.Checked;
			text_Password.Enabled = radio_UseAccountCredentials.Checked;
		}

		private void button_Select_Click(object sender, EventArgs e)
		{
			using (var select = new formSelectFolder(defaultCalendarFolder, FolderType.Event, false, false))
			{
				// The loop reopens the dialog after a rejected choice. Cancel leaves the previous
				// selection untouched, and choosing no folder is accepted and clears it.
				while (true)
				{
					if (select.ShowDialog(TopLevelControl) != DialogResult.OK)
						break;

					// A folder is rejected if it belongs to no account or to another account, or
					// if it lacks the Event type flag.
					if (select.SelectedFolder != null &&
						(select.SelectedFolder.AccountFolder == null || select.SelectedFolder.AccountFolder.Account != account ||
						(select.SelectedFolder.Type & FolderType.Event) == 0))
					{
						MessageBox.Show(CalDav_base.TheFolderYouSelectedDoesnt, CalDav_base.Error, MessageBoxButtons.OK,
										MessageBoxIcon.Exclamation);

						continue;
					}

					defaultCalendarFolder = select.SelectedFolder;
					if (defaultCalendarFolder != null)
						text_DefaultCalendar.Text = defaultCalendarFolder.DisplayPath;
					else
						text_DefaultCalendar.Text = "";

					break;
				}
			}
		}

		private void check_EnabledService_CheckedChanged(object sender, EventArgs e)
		{
			refreshEnabled();
		}

		/// <summary>
		/// All three groups follow the enable checkbox. The checkbox itself stays usable.
		/// </summary>
		private void refreshEnabled()
		{
			group_Folders.Enabled = check_EnableService.Checked;
			group_Server_Authentication.Enabled = check_EnableService.Checked;
			group_Server_CalDAVLocation.Enabled = check_EnableService.Checked;
		}

		public override bool IsEnabled()
		{
			return check_EnableService.Checked;
		}
	}
}
