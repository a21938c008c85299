/*
 * Shows a Jabber account's settings for editing and writes them back to the account's
 * configuration. The constructor loads the configuration into the controls. Close stores the
 * control values, but only when the window is confirmed with OK. ValidateInput checks the port
 * text that Close converts with Convert.ToInt32, which throws on text that is not a number. The
 * register button opens a modal dialog in which a JabberRegistrator fills in the login name and
 * password.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using MailClient.Accounts;
using MailClient.UI.Controls;

namespace MailClient.Jabber
{
	/// <summary>
	/// Options panel of a Jabber account: server, SSL, credentials and whether the account is
	/// enabled. The changes are written back when the options window closes with OK.
	/// </summary>
	public class OptionsControl : MailClient.Accounts.OptionsControl
	{
		private GroupBox group_Server;
		private Label label_Host;
		private TextBox text_Host;
		private Label label_Port;
		private TextBox text_Port;
		private CheckBox check_UseSSL;
		private Button button_Register;
		private GroupBox group_Authentication;
		private RadioButton radio_UseIdentityCredentials;
		private RadioButton radio_UseAccountCredentials;
		private Label label_LoginName;
		private TextBox text_LoginName;
		private Label label_Password;
		private TextBox text_Password;
		private CheckBox check_EnableService;

		private JabberAccount account;

		public OptionsControl(JabberAccount account)
		{
			InitializeComponent();

			this.account = account;
			IJabberAccountConfiguration config = account.JabberConfiguration;

			text_Host.Text = config.Host;
			text_Port.Text = config.Port.ToString();
			check_UseSSL.Checked = config.UseSSL;
			// Only a bound account can take the identity's credentials.
			radio_UseIdentityCredentials.Enabled = account.BindingAccount != null;
			if (config.AccountCredentialsModel == CredentialsModelTypes.UseBindingAccount && account.BindingAccount != null)
				radio_UseIdentityCredentials.Checked = true;
			else
				radio_UseAccountCredentials.Checked = true;
			text_LoginName.Text = config.Username;
			text_Password.Text = config.Password;
			check_EnableService.Checked = config.Enabled;
			// Setting Checked raises CheckedChanged only when the value changes, so this call is
			// needed to set the enabled states when the loaded values equal the defaults.
			refreshEnable();
		}

		private void InitializeComponent()
		{
			this.group_Server = new GroupBox();
			this.label_Host = new Label();
			this.text_Host = new TextBox();
			this.label_Port = new Label();
			this.text_Port = new TextBox();
			this.check_UseSSL = new CheckBox();
			this.button_Register = new Button();
			this.group_Authentication = new GroupBox();
			this.radio_UseIdentityCredentials = new RadioButton();
			this.radio_UseAccountCredentials = new RadioButton();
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

			this.group_Server.Text = "Jabber server";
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
			this.check_UseSSL.Text = "Use SSL";
			this.check_UseSSL.Location = new Point(106, 72);
			this.check_UseSSL.Size = new Size(100, 20);
			this.button_Register.Text = "Register new account...";
			this.button_Register.Location = new Point(206, 70);
			this.button_Register.Size = new Size(140, 23);
			this.button_Register.Click += button_Register_Click;
			this.group_Server.Controls.AddRange(new Control[] { this.label_Host, this.text_Host, this.label_Port, this.text_Port, this.check_UseSSL, this.button_Register });

			this.group_Authentication.Text = "Authentication";
			this.group_Authentication.Location = new Point(6, 142);
			this.group_Authentication.Size = new Size(360, 126);
			this.radio_UseIdentityCredentials.Text = "Use identity credentials";
			this.radio_UseIdentityCredentials.Location = new Point(10, 18);
			this.radio_UseIdentityCredentials.Size = new Size(330, 20);
			this.radio_UseAccountCredentials.Text = "Use account credentials";
			this.radio_UseAccountCredentials.Location = new Point(10, 40);
			this.radio_UseAccountCredentials.Size = new Size(330, 20);
			this.radio_UseAccountCredentials.CheckedChanged += (sender, e) => refreshCredentials();
			this.label_LoginName.Text = "Login name:";
			this.label_LoginName.Location = new Point(10, 70);
			this.label_LoginName.Size = new Size(90, 18);
			this.text_LoginName.Location = new Point(106, 67);
			this.text_LoginName.Size = new Size(240, 20);
			this.label_Password.Text = "Password:";
			this.label_Password.Location = new Point(10, 96);
			this.label_Password.Size = new Size(90, 18);
			this.text_Password.Location = new Point(106, 93);
			this.text_Password.Size = new Size(240, 20);
			this.text_Password.UseSystemPasswordChar = true;
			this.group_Authentication.Controls.AddRange(new Control[] { this.radio_UseIdentityCredentials, this.radio_UseAccountCredentials, this.label_LoginName, this.text_LoginName, this.label_Password, this.text_Password });

			this.Controls.AddRange(new Control[] { this.check_EnableService, this.group_Server, this.group_Authentication });
			this.Size = new Size(372, 274);
			this.ResumeLayout(false);
		}

		public override void Close(DialogResult result)
		{
			if (result != DialogResult.OK)
				return;

			IJabberAccountConfiguration config = account.JabberConfiguration;
			config.Host = text_Host.Text;
			config.Port = Convert.ToInt32(text_Port.Text);
			config.UseSSL = check_UseSSL.Checked;
			// The user name and password are stored even when identity credentials are chosen. An
			// empty password sets PasswordIsSet to false.
			config.AccountCredentialsModel = radio_UseIdentityCredentials.Checked ? CredentialsModelTypes.UseBindingAccount : CredentialsModelTypes.UseAccountDefaults;
			config.Username = text_LoginName.Text;
			config.Password = text_Password.Text;
			config.PasswordIsSet = !string.IsNullOrEmpty(text_Password.Text);
			config.Enabled = check_EnableService.Checked;
		}

		public override bool ValidateInput()
		{
			int port;
			// TryParse fails on empty text and on numbers outside the Int32 range, such as
			// "99999999999".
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

		public override bool IsEnabled()
		{
			return check_EnableService.Checked;
		}

		/// <summary>
		/// Registers a new account on the server of the login name (else of the host), in the
		/// fields the server asks for; the account's user name and password are taken over.
		/// </summary>
		private void button_Register_Click(object sender, EventArgs e)
		{
			int at = text_LoginName.Text.IndexOf('@');
			string domain = at < 0 ? text_Host.Text : text_LoginName.Text.Substring(at + 1);
			int port;
			// If the port text cannot be parsed, port stays 0.
			Int32.TryParse(text_Port.Text, out port);

			using (Form form = new Form())
			{
				ControlJabberXForm fields = new ControlJabberXForm();
				Button ok = new Button();
				Button cancel = new Button();
				fields.Location = new Point(8, 8);
				// The dialog is 16 pixels wider and 52 pixels taller than the fields, which leaves
				// a 33-pixel strip at the bottom for the buttons.
				form.ClientSize = new Size(fields.Width + 16, fields.Height + 52);
				ok.Text = "OK";
				// OK stays disabled until the server's registration form has been filled in.
				ok.Enabled = false;
				ok.SetBounds(form.ClientSize.Width - 170, form.ClientSize.Height - 33, 75, 23);
				cancel.Text = "Cancel";
				cancel.DialogResult = DialogResult.Cancel;
				cancel.SetBounds(form.ClientSize.Width - 87, form.ClientSize.Height - 33, 75, 23);
				form.Controls.AddRange(new Control[] { fields, ok, cancel });
				form.CancelButton = cancel;
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.ShowInTaskbar = false;
				form.StartPosition = FormStartPosition.CenterScreen;
				form.Text = "Register new account - " + domain;

				JabberRegistrator registrator = new JabberRegistrator(domain, check_UseSSL.Checked, fields, text_Host.Text, port);
				registrator.TestCompleted += delegate(object s, EventArgs args)
				{
					// A connection given up (Cancel) may still end later.
					if (form.IsDisposed)
						return;
					switch (((JabberRegistrator.TestResultEventArgs)args).Result)
					{
						case JabberRegistrator.TestResult.RegistrationFormCompleted:
							// This case, the username-conflict case and the missing-information
							// case all re-enable OK, so the user can correct the fields and send
							// again.
							ok.Enabled = true;
							break;
						case JabberRegistrator.TestResult.RegistrationSuccesful:
							text_LoginName.Text = registrator.RegisteredUserName + "@" + domain;
							text_Password.Text = registrator.RegisteredPassword;
							// Setting DialogResult closes the modal dialog, and the form is
							// disposed when the using block ends.
							form.DialogResult = DialogResult.OK;
							break;
						case JabberRegistrator.TestResult.RegistrationFailed_UserExists:
							MessageBox.Show(form, Resources.Protocols.Jabber_base.ServiceRegistrationUsernameConflict, form.Text);
							ok.Enabled = true;
							break;
						case JabberRegistrator.TestResult.RegistrationFailed_MissingInformation:
							MessageBox.Show(form, Resources.Protocols.Jabber_base.ServiceRegistrationSomeRequiredInformationNotProvided, form.Text);
							ok.Enabled = true;
							break;
						default:
							MessageBox.Show(form, Resources.Protocols.Jabber_base.ServiceRegistrationUnknownError, form.Text);
							// Any other result closes the dialog with Cancel.
							form.DialogResult = DialogResult.Cancel;
							break;
					}
				};
				ok.Click += delegate
				{
					// OK is disabled while a form is being sent, so it cannot be sent twice;
					// TestCompleted enables it again.
					ok.Enabled = false;
					registrator.SendRegistrationForm();
				};
				// Registration starts before ShowDialog, which blocks until a DialogResult is set
				// or Cancel is pressed.
				registrator.TryToRegister();
				form.ShowDialog(this);
			}
		}

		private void text_Port_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Only the digits and backspace get through; setting Handled drops every other typed
			// character.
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
			// The two radio buttons are in one group, so switching either one changes this
			// button's Checked state; the single handler on it covers both.
			text_LoginName.Enabled = radio_UseAccountCredentials.Checked;
			text_Password.Enabled = radio_UseAccountCredentials.Checked;
		}
	}
}
