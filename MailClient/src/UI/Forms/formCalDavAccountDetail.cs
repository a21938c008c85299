/*
 * Shows one CalDAV account's settings in a dialog and writes edits back to the account. On load,
 * refreshVisualComponents copies the general and CalDAV configuration values into the controls.
 * The OK button runs saveData, which writes the same controls back to the same properties, so the
 * two methods must stay matched field for field. Cancel closes the dialog without saving.
 */
using System;
using System.Windows.Forms;
using MailClient;
using MailClient.CalDav;

namespace MailClient.UI.Forms
{
	public partial class formCalDavAccountDetail : Form
	{
		private CalDavAccount account;

		/// <summary>
		/// The account is stored before InitializeComponent, and nothing reads it until the Load
		/// handler runs.
		/// </summary>
		public formCalDavAccountDetail(CalDavAccount account)
		{
			this.account = account;
			InitializeComponent();
		}

		private void formAccountDetail_Load(object sender, EventArgs e)
		{
			refreshVisualComponents();
		}

		private void refreshVisualComponents()
		{
			// General data
			text_General_AccountName.Text = account.Configuration.AccountName;
			text_General_UserName.Text = account.Configuration.PersonName;
			text_General_Organization.Text = account.Configuration.Organization;
			text_General_Email.Text = account.Configuration.Address;
			
			// Server data
			text_Server_LoginName.Text = account.Configuration.Username;
			text_Server_Password.Text = account.Configuration.Password;
			// Setting Checked raises CheckedChanged only if the value differs, and that handler
			// enables or disables the login and password fields.
			check_Server_Authenticate.Checked = account.CalDavConfiguration.Authenticate;
			text_General_Location.Text = account.CalDavConfiguration.Host;

			check_Server_RememberPassword.Checked = account.CalDavConfiguration.PasswordIsSet;
		}

		private void saveData()
		{			
			// General data
			account.Configuration.AccountName		= text_General_AccountName.Text;
			account.Configuration.PersonName		= text_General_UserName.Text;
			account.Configuration.Organization		= text_General_Organization.Text;
			account.Configuration.Address			= text_General_Email.Text;			
			
			// Server data
			account.Configuration.Username          = text_Server_LoginName.Text;
			account.Configuration.Password			= text_Server_Password.Text;
			account.CalDavConfiguration.Authenticate= check_Server_Authenticate.Checked;
			account.CalDavConfiguration.Host        = text_General_Location.Text;

			account.CalDavConfiguration.PasswordIsSet = check_Server_RememberPassword.Checked;
		}

		private void button3_Click(object sender, EventArgs e)
		{
			saveData();
		}

		private void textOutgoingPort_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Only the digits 0–9 (codes 48–57) and backspace (8) pass. For 'a' (97) the condition
			// is true, so setting Handled drops the key.
			if ( !( ((e.KeyChar>=(char)48) && (e.KeyChar<=(char)57)) || (e.KeyChar==(char)8)))
				e.Handled = true;
		}

		/// <summary>
		/// The login name, password and remember-password controls are editable only while
		/// authentication is checked.
		/// </summary>
		private void cbAuthenticate_CheckedChanged(object sender, EventArgs e)
		{
			text_Server_LoginName.Enabled = check_Server_Authenticate.Checked;
			text_Server_Password.Enabled = check_Server_Authenticate.Checked;

			check_Server_RememberPassword.Enabled = check_Server_Authenticate.Checked;
		}
	}
}
