/*
 * Settings page that edits an ImapAccount's configuration. The constructor copies the
 * configuration into the controls and listens for Username and Password changes, and Close applies
 * the controls back. On OK the special folder paths are always applied. Host, port, security,
 * credentials and the enabled state are written only when one of them differs, followed by an
 * unload, a reload and, when online, a reconnect. ValidateInput must pass before Close with OK,
 * because Close converts the port text without checking it.
 */
#region Using statements

using System;
using System.ComponentModel;
using System.Windows.Forms;

using MailClient.Accounts;
using MailClient.Storage.Application;
#endregion

namespace MailClient.Imap
{
	/// <summary>
	/// The settings page of an IMAP account: server, security, the server folders used as
	/// special folders, and the credentials.
	/// </summary>
	public class ImapOptionsControl : OptionsControl
	{
		/// <summary>
		/// Stays null unless designer components are added, hence the null check in Dispose.
		/// </summary>
		private IContainer components;
		private GroupBox group_Server;
		private Label label_Host;
		private TextBox text_Host;
		private Label label_Port;
		private TextBox text_Port;
		private Label label_Security;
		private ComboBox combo_Security;
		private GroupBox group_SpecialFolders;
		private Label label_SentPath;
		private TextBox text_SentPath;
		private Label label_DraftsPath;
		private TextBox text_DraftsPath;
		private Label label_TrashPath;
		private TextBox text_TrashPath;
		private Label label_SpamPath;
		private TextBox text_SpamPath;
		private GroupBox group_Server_Authentication;
		private RadioButton radio_UseIdentityCredentials;
		private RadioButton radio_UseAccountCredentials;
		private Label label_LoginName;
		private TextBox text_LoginName;
		private Label label_Password;
		private TextBox text_Password;
		private CheckBox check_EnableService;

		private ImapAccount account;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ImapOptionsControl));
			this.group_Server = new GroupBox();
			this.label_Host = new Label();
			this.text_Host = new TextBox();
			this.label_Port = new Label();
			this.text_Port = new TextBox();
			this.label_Security = new Label();
			this.combo_Security = new ComboBox();
			this.group_SpecialFolders = new GroupBox();
			this.label_SentPath = new Label();
			this.text_SentPath = new TextBox();
			this.label_DraftsPath = new Label();
			this.text_DraftsPath = new TextBox();
			this.label_TrashPath = new Label();
			this.text_TrashPath = new TextBox();
			this.label_SpamPath = new Label();
			this.text_SpamPath = new TextBox();
			this.group_Server_Authentication = new GroupBox();
			this.radio_UseIdentityCredentials = new RadioButton();
			this.radio_UseAccountCredentials = new RadioButton();
			this.label_LoginName = new Label();
			this.text_LoginName = new TextBox();
			this.label_Password = new Label();
			this.text_Password = new TextBox();
			this.check_EnableService = new CheckBox();
			this.group_Server.SuspendLayout();
			this.group_SpecialFolders.SuspendLayout();
			this.group_Server_Authentication.SuspendLayout();
			this.SuspendLayout();
			//
			// group_Server
			//
			this.group_Server.Controls.Add(this.label_Host);
			this.group_Server.Controls.Add(this.text_Host);
			this.group_Server.Controls.Add(this.label_Port);
			this.group_Server.Controls.Add(this.text_Port);
			this.group_Server.Controls.Add(this.label_Security);
			this.group_Server.Controls.Add(this.combo_Security);
			resources.ApplyResources(this.group_Server, "group_Server");
			this.group_Server.Name = "group_Server";
			this.group_Server.TabStop = false;
			//
			// label_Host
			//
			resources.ApplyResources(this.label_Host, "label_Host");
			this.label_Host.Name = "label_Host";
			//
			// text_Host
			//
			resources.ApplyResources(this.text_Host, "text_Host");
			this.text_Host.Name = "text_Host";
			//
			// label_Port
			//
			resources.ApplyResources(this.label_Port, "label_Port");
			this.label_Port.Name = "label_Port";
			//
			// text_Port
			//
			resources.ApplyResources(this.text_Port, "text_Port");
			this.text_Port.Name = "text_Port";
			this.text_Port.KeyPress += new KeyPressEventHandler(this.text_Port_KeyPress);
			//
			// label_Security
			//
			resources.ApplyResources(this.label_Security, "label_Security");
			this.label_Security.Name = "label_Security";
			//
			// combo_Security
			//
			resources.ApplyResources(this.combo_Security, "combo_Security");
			this.combo_Security.DropDownStyle = ComboBoxStyle.DropDownList;
			this.combo_Security.FormattingEnabled = true;
			this.combo_Security.Items.AddRange(new object[] {
				resources.GetString("combo_Security.Items"),
				resources.GetString("combo_Security.Items1"),
				resources.GetString("combo_Security.Items2"),
				resources.GetString("combo_Security.Items3")});
			this.combo_Security.Name = "combo_Security";
			//
			// group_SpecialFolders
			//
			this.group_SpecialFolders.Controls.Add(this.label_SentPath);
			this.group_SpecialFolders.Controls.Add(this.text_SentPath);
			this.group_SpecialFolders.Controls.Add(this.label_DraftsPath);
			this.group_SpecialFolders.Controls.Add(this.text_DraftsPath);
			this.group_SpecialFolders.Controls.Add(this.label_TrashPath);
			this.group_SpecialFolders.Controls.Add(this.text_TrashPath);
			this.group_SpecialFolders.Controls.Add(this.label_SpamPath);
			this.group_SpecialFolders.Controls.Add(this.text_SpamPath);
			resources.ApplyResources(this.group_SpecialFolders, "group_SpecialFolders");
			this.group_SpecialFolders.Name = "group_SpecialFolders";
			this.group_SpecialFolders.TabStop = false;
			//
			// label_SentPath
			//
			resources.ApplyResources(this.label_SentPath, "label_SentPath");
			this.label_SentPath.Name = "label_SentPath";
			//
			// text_SentPath
			//
			resources.ApplyResources(this.text_SentPath, "text_SentPath");
			this.text_SentPath.Name = "text_SentPath";
			//
			// label_DraftsPath
			//
			resources.ApplyResources(this.label_DraftsPath, "label_DraftsPath");
			this.label_DraftsPath.Name = "label_DraftsPath";
			//
			// text_DraftsPath
			//
			resources.ApplyResources(this.text_DraftsPath, "text_DraftsPath");
			this.text_DraftsPath.Name = "text_DraftsPath";
			//
			// label_TrashPath
			//
			resources.ApplyResources(this.label_TrashPath, "label_TrashPath");
			this.label_TrashPath.Name = "label_TrashPath";
			//
			// text_TrashPath
			//
			resources.ApplyResources(this.text_TrashPath, "text_TrashPath");
			this.text_TrashPath.Name = "text_TrashPath";
			//
			// label_SpamPath
			//
			resources.ApplyResources(this.label_SpamPath, "label_SpamPath");
			this.label_SpamPath.Name = "label_SpamPath";
			//
			// text_SpamPath
			//
			resources.ApplyResources(this.text_SpamPath, "text_SpamPath");
			this.text_SpamPath.Name = "text_SpamPath";
			//
			// group_Server_Authentication
			//
			this.group_Server_Authentication.Controls.Add(this.radio_UseIdentityCredentials);
			this.group_Server_Authentication.Controls.Add(this.radio_UseAccountCredentials);
			this.group_Server_Authentication.Controls.Add(this.label_LoginName);
			this.group_Server_Authentication.Controls.Add(this.text_LoginName);
			this.group_Server_Authentication.Controls.Add(this.label_Password);
			this.group_Server_Authentication.Controls.Add(this.text_Password);
			resources.ApplyResources(this.group_Server_Authentication, "group_Server_Authentication");
			this.group_Server_Authentication.Name = "group_Server_Authentication";
			this.group_Server_Authentication.TabStop = false;
			//
			// radio_UseIdentityCredentials
			//
			resources.ApplyResources(this.radio_UseIdentityCredentials, "radio_UseIdentityCredentials");
			this.radio_UseIdentityCredentials.Name = "radio_UseIdentityCredentials";
			this.radio_UseIdentityCredentials.TabStop = true;
			this.radio_UseIdentityCredentials.UseVisualStyleBackColor = true;
			this.radio_UseIdentityCredentials.CheckedChanged += new EventHandler(this.radio_Authentication_CheckChanged);
			//
			// radio_UseAccountCredentials
			//
			resources.ApplyResources(this.radio_UseAccountCredentials, "radio_UseAccountCredentials");
			this.radio_UseAccountCredentials.Name = "radio_UseAccountCredentials";
			this.radio_UseAccountCredentials.TabStop = true;
			this.radio_UseAccountCredentials.UseVisualStyleBackColor = true;
			this.radio_UseAccountCredentials.CheckedChanged += new EventHandler(this.radio_Authentication_CheckChanged);
			//
			// label_LoginName
			//
			resources.ApplyResources(this.label_LoginName, "label_LoginName");
			this.label_LoginName.Name = "label_LoginName";
			//
			// text_LoginName
			//
			resources.ApplyResources(this.text_LoginName, "text_LoginName");
			this.text_LoginName.Name = "text_LoginName";
			//
			// label_Password
			//
			resources.ApplyResources(this.label_Password, "label_Password");
			this.label_Password.Name = "label_Password";
			//
			// text_Password
			//
			resources.ApplyResources(this.text_Password, "text_Password");
			this.text_Password.Name = "text_Password";
			this.text_Password.UseSystemPasswordChar = true;
			//
			// check_EnableService
			//
			resources.ApplyResources(this.check_EnableService, "check_EnableService");
			this.check_EnableService.Name = "check_EnableService";
			this.check_EnableService.UseVisualStyleBackColor = true;
			this.check_EnableService.CheckedChanged += new EventHandler(this.check_EnableService_CheckedChanged);
			//
			// ImapOptionsControl
			//
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.check_EnableService);
			this.Controls.Add(this.group_Server);
			this.Controls.Add(this.group_SpecialFolders);
			this.Controls.Add(this.group_Server_Authentication);
			this.Name = "ImapOptionsControl";
			this.group_Server.ResumeLayout(false);
			this.group_Server.PerformLayout();
			this.group_SpecialFolders.ResumeLayout(false);
			this.group_SpecialFolders.PerformLayout();
			this.group_Server_Authentication.ResumeLayout(false);
			this.group_Server_Authentication.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		public ImapOptionsControl(ImapAccount account)
		{
			InitializeComponent();

			this.account = account;
			// Removed again first thing in Close, whatever the dialog result.
			account.Configuration.PropertyChanged += Configuration_PropertyChanged;

			text_Host.Text = account.IMAPConfiguration.Host;
			text_Port.Text = account.IMAPConfiguration.Port.ToString();
			combo_Security.SelectedIndex = TlsTypeToIndex(account.IMAPConfiguration.SSL);

			text_SentPath.Text = account.IMAPConfiguration.SentPath;
			text_DraftsPath.Text = account.IMAPConfiguration.DraftsPath;
			text_TrashPath.Text = account.IMAPConfiguration.TrashPath;
			text_SpamPath.Text = account.IMAPConfiguration.SpamPath;

			// A credentials model matching neither case leaves both radios unchecked, which
			// disables the login boxes.
			switch (account.IMAPConfiguration.AccountCredentialsModel)
			{
				case CredentialsModelTypes.UseBindingAccount:
					radio_UseIdentityCredentials.Checked = true;
					break;

				case CredentialsModelTypes.UseAccountDefaults:
					radio_UseAccountCredentials.Checked = true;
					break;
			}

			text_LoginName.Text = account.IMAPConfiguration.Username;
			text_Password.Text = account.IMAPConfiguration.Password;

			check_EnableService.Checked = account.Configuration.Enabled;

			// Called directly because no CheckedChanged fires when neither radio was set above.
			radio_Authentication_CheckChanged(this, EventArgs.Empty);
			// Likewise, Checked staying false raises no event, so without this call the groups
			// would stay enabled.
			refreshEnable();
		}

		/// <summary>
		/// Keeps the login boxes in step with Username and Password changed elsewhere while the
		/// page is open.
		/// </summary>
		void Configuration_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals("Username"))
			{
				text_LoginName.Text = account.Configuration.Username;
			}
			else if (e.PropertyName.Equals("Password"))
			{
				text_Password.Text = account.Configuration.Password;
			}
		}

		public override void Close(DialogResult result)
		{
			// Unsubscribing before the writes below also stops them from echoing Username and
			// Password back into the boxes.
			account.Configuration.PropertyChanged -= Configuration_PropertyChanged;

			if (result == DialogResult.OK)
			{
				// Throws for empty or out-of-range text, e.g. "3000000000", which ValidateInput
				// rejects first.
				var port = Convert.ToInt32(text_Port.Text);
				var security = IndexToTlsType(combo_Security.SelectedIndex);
				var credentialsMode = radio_UseIdentityCredentials.Checked ? CredentialsModelTypes.UseBindingAccount : CredentialsModelTypes.UseAccountDefaults;

				// PasswordIsSet is compared too: a stored flag of true with an empty box counts as
				// a change even if Password already matches.
				var changed = (account.IMAPConfiguration.Host != text_Host.Text) ||
							  (account.IMAPConfiguration.Port != port) ||
							  (account.IMAPConfiguration.SSL != security) ||
							  (account.IMAPConfiguration.AccountCredentialsModel != credentialsMode) ||
							  (account.IMAPConfiguration.Username != text_LoginName.Text) ||
							  (account.IMAPConfiguration.Password != text_Password.Text) ||
							  (account.IMAPConfiguration.PasswordIsSet != !string.IsNullOrEmpty(text_Password.Text)) ||
							  !(account.Configuration.Enabled == check_EnableService.Checked);

				// A special folder path takes effect at once; an empty box means the default name.
				account.ChangeSpecialFolder(SpecialFolderType.Sent, PathOrDefault(text_SentPath.Text));
				account.ChangeSpecialFolder(SpecialFolderType.Draft, PathOrDefault(text_DraftsPath.Text));
				account.ChangeSpecialFolder(SpecialFolderType.Trash, PathOrDefault(text_TrashPath.Text));
				account.ChangeSpecialFolder(SpecialFolderType.Spam, PathOrDefault(text_SpamPath.Text));

				if (changed)
				{
					account.IMAPConfiguration.Host = text_Host.Text;
					account.IMAPConfiguration.Port = port;
					account.IMAPConfiguration.SSL = security;
					account.IMAPConfiguration.AccountCredentialsModel = credentialsMode;

					account.IMAPConfiguration.Username = text_LoginName.Text;
					account.IMAPConfiguration.Password = text_Password.Text;
					account.IMAPConfiguration.PasswordIsSet = !string.IsNullOrEmpty(text_Password.Text);

					account.Configuration.Enabled = check_EnableService.Checked;

					// The account reconnects with the new settings, as the POP3 page does.
					if (AccountManager.Instance.Online)
					{
						// Goes offline before Unload and Load, and back online only if
						// AccountManager allows the binding mail account; an offline manager
						// leaves the account offline.
						account.GoOffline();
					}
					account.Unload();
					account.Load();
					if (AccountManager.Instance.Online)
					{
						var accountToLogin = MailClient.Utils.Accounts.GetBindingMailAccount(account);
						if (AccountManager.Instance.TryAllowAccount(accountToLogin))
						{
							account.GoOnline();
						}
					}
				}
			}
		}

		private static string PathOrDefault(string text)
		{
			return string.IsNullOrEmpty(text) ? null : text;
		}

		public override bool ValidateInput()
		{
			int port;
			// TryParse fails on empty text and on digit strings beyond the Int32 range, which the
			// key filter lets through.
			if (!Int32.TryParse(text_Port.Text, out port))
			{
				MessageBox.Show(
					MailClient.Resources.UI.Forms.IncomingPortMustBeNumerical,
					MailClient.Resources.UI.Forms.ErrorTitle,
					MessageBoxButtons.OK,
					MessageBoxIcon.Error
				);
				text_Port.Focus();
				return false;
			}

			return true;
		}

		void text_Port_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Only digits and Backspace get through typing; any other character is swallowed by
			// setting Handled.
			if ((e.KeyChar < '0' || e.KeyChar > '9') && e.KeyChar != (char)Keys.Back)
			{
				e.Handled = true;
			}
		}

		private void radio_Authentication_CheckChanged(object sender, EventArgs e)
		{
			// Login boxes are editable only for account-specific credentials; with the identity
			// radio they keep their text but are disabled.
			text_LoginName.Enabled = radio_UseAccountCredentials.Checked;
			text_Password.Enabled = radio_UseAccountCredentials.Checked;
		}

		private int TlsTypeToIndex(TlsType type)
		{
			switch (type)
			{
				case TlsType.NoTls: return 0;
				case TlsType.UseTlsIfAvailable: return 1;
				// UseTlsLegacy shares index 1, so saving the page turns it into UseTlsIfAvailable
				// and counts as a change.
				case TlsType.UseTlsLegacy: return 1;
				case TlsType.UseTlsAlways: return 2;
				case TlsType.UseTlsOnSpecialPort: return 3;
			}
			// Any other value shows as the first entry.
			return 0;
		}

		private TlsType IndexToTlsType(int index)
		{
			switch (index)
			{
				case 0: return TlsType.NoTls;
				case 1: return TlsType.UseTlsIfAvailable;
				case 2: return TlsType.UseTlsAlways;
				case 3: return TlsType.UseTlsOnSpecialPort;
			}
			// No selection, index -1, saves as NoTls.
			return TlsType.NoTls;
		}

		private void check_EnableService_CheckedChanged(object sender, EventArgs e)
		{
			refreshEnable();
		}

		private void refreshEnable()
		{
			// Unchecking disables every group but keeps its values, which Close still saves.
			group_Server.Enabled = this.check_EnableService.Checked;
			group_SpecialFolders.Enabled = this.check_EnableService.Checked;
			group_Server_Authentication.Enabled = this.check_EnableService.Checked;
		}

		public override bool IsEnabled()
		{
			// Reports the checkbox, not the saved Enabled value, so the two can differ until Close
			// with OK.
			return check_EnableService.Checked;
		}
	}
}
