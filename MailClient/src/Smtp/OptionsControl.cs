/*
 * Shows an SMTP account's configuration in form controls and writes it back to the same object.
 * The constructor copies each setting from account.SMTPConfiguration into the controls, then runs
 * refreshEnable to set which controls are enabled. The enable checkbox and the account-credentials
 * radio re-run those refreshes when toggled. When the window closes with OK, Close writes every
 * control back to the configuration, with two static helpers mapping TlsType to and from the
 * security list's index.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using MailClient.Accounts;

namespace MailClient.Smtp
{
	/// <summary>
	/// Options panel of an SMTP account: server, security, credentials and whether the account is
	/// enabled. The changes are written back when the options window closes with OK.
	/// </summary>
	public class OptionsControl : MailClient.Accounts.OptionsControl
	{
		private GroupBox group_Server;
		private Label label_Host;
		private TextBox text_Host;
		private Label label_Port;
		private TextBox text_Port;
		private Label label_Security;
		private ComboBox combo_Security;
		private GroupBox group_Authentication;
		private RadioButton radio_UseIdentityCredentials;
		private RadioButton radio_UseAccountCredentials;
		private RadioButton radio_Anonymous;
		private Label label_LoginName;
		private TextBox text_LoginName;
		private Label label_Password;
		private TextBox text_Password;
		private CheckBox check_EnableService;

		private SmtpAccount account;

		public OptionsControl(SmtpAccount account)
		{
			InitializeComponent();

			this.account = account;
			ISmtpAccountConfiguration config = account.SMTPConfiguration;

			text_Host.Text = config.Host;
			text_Port.Text = config.Port.ToString();
			// UseTlsOnSpecialPort and UseTlsLegacy both show as "SSL/TLS", and that choice saves
			// as UseTlsOnSpecialPort.
			combo_Security.SelectedIndex = TlsTypeToIndex(config.SSL);
			// Any model other than UseBindingAccount or Anonymous shows as account credentials,
			// which Close saves as UseAccountDefaults.
			switch (config.AccountCredentialsModel)
			{
				case CredentialsModelTypes.UseBindingAccount:
					radio_UseIdentityCredentials.Checked = true;
					break;
				case CredentialsModelTypes.Anonymous:
					radio_Anonymous.Checked = true;
					break;
				default:
					radio_UseAccountCredentials.Checked = true;
					break;
			}
			text_LoginName.Text = config.Username;
			text_Password.Text = config.Password;
			check_EnableService.Checked = config.Enabled;
			// CheckedChanged fires only when a value changes, so this call is needed when nothing
			// changed, for example Enabled false on a checkbox that starts unchecked.
			refreshEnable();
		}

		private void InitializeComponent()
		{
			this.group_Server = new GroupBox();
			this.label_Host = new Label();
			this.text_Host = new TextBox();
			this.label_Port = new Label();
			this.text_Port = new TextBox();
			this.label_Security = new Label();
			this.combo_Security = new ComboBox();
			this.group_Authentication = new GroupBox();
			this.radio_UseIdentityCredentials = new RadioButton();
			this.radio_UseAccountCredentials = new RadioButton();
			this.radio_Anonymous = new RadioButton();
			this.label_LoginName = new Label();
			this.text_LoginName = new TextBox();
			this.label_Password = new Label();
			this.text_Password = new TextBox();
			this.check_EnableService = new CheckBox();
			this.SuspendLayout();

			this.check_EnableService.Location = new Point(6, 6);
			this.check_EnableService.Size = new Size(300, 20);
			this.check_EnableService.Text = "Enable service";
			this.check_EnableService.CheckedChanged += (sender, e) => refreshEnable();

			this.group_Server.Text = "Outgoing server";
			this.group_Server.Location = new Point(6, 32);
			this.group_Server.Size = new Size(360, 104);
			this.label_Host.Text = "Host:";
			this.label_Host.Location = new Point(10, 22);
			this.label_Host.Size = new Size(90, 18);
			this.text_Host.Location = new Point(106, 19);
			this.text_Host.Size = new Size(240, 20);
			this.label_Port.Text = "Port:";
			this.label_Port.Location = new Point(10, 48);
			this.label_Port.Size = new Size(90, 18);
			this.text_Port.Location = new Point(106, 45);
			this.text_Port.Size = new Size(60, 20);
			this.text_Port.KeyPress += text_Port_KeyPress;
			this.label_Security.Text = "Security:";
			this.label_Security.Location = new Point(10, 74);
			this.label_Security.Size = new Size(90, 18);
			this.combo_Security.DropDownStyle = ComboBoxStyle.DropDownList;
			this.combo_Security.Location = new Point(106, 71);
			this.combo_Security.Size = new Size(160, 21);
			this.combo_Security.Items.AddRange(new object[] { "None", "STARTTLS if available", "STARTTLS", "SSL/TLS" });
			this.group_Server.Controls.AddRange(new Control[] { this.label_Host, this.text_Host, this.label_Port, this.text_Port, this.label_Security, this.combo_Security });

			this.group_Authentication.Text = "Authentication";
			this.group_Authentication.Location = new Point(6, 142);
			this.group_Authentication.Size = new Size(360, 148);
			this.radio_UseIdentityCredentials.Text = "Use identity credentials";
			this.radio_UseIdentityCredentials.Location = new Point(10, 18);
			this.radio_UseIdentityCredentials.Size = new Size(330, 20);
			this.radio_UseAccountCredentials.Text = "Use account credentials";
			this.radio_UseAccountCredentials.Location = new Point(10, 40);
			this.radio_UseAccountCredentials.Size = new Size(330, 20);
			this.radio_UseAccountCredentials.CheckedChanged += (sender, e) => refreshCredentials();
			this.radio_Anonymous.Text = "No authentication";
			this.radio_Anonymous.Location = new Point(10, 62);
			this.radio_Anonymous.Size = new Size(330, 20);
			this.label_LoginName.Text = "Login name:";
			this.label_LoginName.Location = new Point(10, 92);
			this.label_LoginName.Size = new Size(90, 18);
			this.text_LoginName.Location = new Point(106, 89);
			this.text_LoginName.Size = new Size(240, 20);
			this.label_Password.Text = "Password:";
			this.label_Password.Location = new Point(10, 118);
			this.label_Password.Size = new Size(90, 18);
			this.text_Password.Location = new Point(106, 115);
			this.text_Password.Size = new Size(240, 20);
			this.text_Password.UseSystemPasswordChar = true;
			this.group_Authentication.Controls.AddRange(new Control[] { this.radio_UseIdentityCredentials, this.radio_UseAccountCredentials, this.radio_Anonymous, this.label_LoginName, this.text_LoginName, this.label_Password, this.text_Password });

			this.Controls.AddRange(new Control[] { this.check_EnableService, this.group_Server, this.group_Authentication });
			this.Size = new Size(372, 296);
			this.ResumeLayout(false);
		}

		public override void Close(DialogResult result)
		{
			if (result != DialogResult.OK)
				return;

			ISmtpAccountConfiguration config = account.SMTPConfiguration;
			config.Host = text_Host.Text;
			// There is no fallback here; ValidateInput's TryParse rejects empty text, and text
			// beyond Int32 range, before this would throw.
			config.Port = Convert.ToInt32(text_Port.Text);
			config.SSL = IndexToTlsType(combo_Security.SelectedIndex);
			config.AccountCredentialsModel = radio_UseIdentityCredentials.Checked ? CredentialsModelTypes.UseBindingAccount :
				radio_Anonymous.Checked ? CredentialsModelTypes.Anonymous : CredentialsModelTypes.UseAccountDefaults;
			config.Username = text_LoginName.Text;
			config.Password = text_Password.Text;
			// An empty box records that no password is stored.
			config.PasswordIsSet = !string.IsNullOrEmpty(text_Password.Text);
			config.Enabled = check_EnableService.Checked;
		}

		public override bool ValidateInput()
		{
			int port;
			if (!Int32.TryParse(text_Port.Text, out port))
			{
				MessageBox.Show(
					MailClient.Resources.UI.Forms.OutgoingPortMustBeNumerical,
					MailClient.Resources.UI.Forms.ErrorTitle,
					MessageBoxButtons.OK,
					MessageBoxIcon.Error
				);
				text_Port.Focus();
				return false;
			}
			return true;
		}

		public override bool IsEnabled()
		{
			return check_EnableService.Checked;
		}

		private void text_Port_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Keys.Back is the backspace character, so only digits and backspace are typed; pasted
			// text still gets through, which ValidateInput catches.
			if ((e.KeyChar < '0' || e.KeyChar > '9') && e.KeyChar != (char)Keys.Back)
			{
				e.Handled = true;
			}
		}

		private void refreshEnable()
		{
			group_Server.Enabled = check_EnableService.Checked;
			group_Authentication.Enabled = check_EnableService.Checked;
			refreshCredentials();
		}

		private void refreshCredentials()
		{
			// The handler sits on this radio only, which suffices because checking either other
			// radio unchecks this one and fires its event.
			text_LoginName.Enabled = radio_UseAccountCredentials.Checked;
			text_Password.Enabled = radio_UseAccountCredentials.Checked;
		}

		private static int TlsTypeToIndex(TlsType type)
		{
			switch (type)
			{
				case TlsType.UseTlsIfAvailable: return 1;
				case TlsType.UseTlsAlways: return 2;
				case TlsType.UseTlsOnSpecialPort:
				case TlsType.UseTlsLegacy: return 3;
			}
			return 0;
		}

		private static TlsType IndexToTlsType(int index)
		{
			switch (index)
			{
				case 1: return TlsType.UseTlsIfAvailable;
				case 2: return TlsType.UseTlsAlways;
				case 3: return TlsType.UseTlsOnSpecialPort;
			}
			// Any index other than 1 to 3, including -1 for no selection, saves as NoTls.
			return TlsType.NoTls;
		}
	}
}
