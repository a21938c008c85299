/*
 * Edits one mail account's general, server and advanced settings in a tabbed dialog. The
 * constructor picks out the account's primary POP3, IMAP and SMTP sub-accounts by type. The Load
 * handler copies their settings into the controls. The OK handler checks the account name and both
 * port boxes before saveData writes the controls back to the account and to whichever sub-accounts
 * exist. Outgoing logon details are held in fields between these steps. When the e-mail box loses
 * focus after an edit, the address is matched against a fixed provider list or AutoDiscover, and
 * the user is offered that provider's server settings.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;

using MailClient.Accounts;
using MailClient.Resources.UI;

#endregion
namespace MailClient.UI.Forms
{
	/// <summary>
	/// Modal dialog over one MailAccount. Nothing is written to the account until OK passes its
	/// checks; Cancel leaves the account as it was.
	/// </summary>
	public class formMailAccountDetail : Form
	{
       #region Fields
        /// <summary>
        /// The account being edited. Its Configuration and MailConfiguration are read on load and
        /// overwritten by saveData.
        /// </summary>
        private MailAccount account;
        /// <summary>
        /// Null unless the account's primary receive account is a Pop3Account. Every POP3-specific
        /// load and save step is guarded by this null check.
        /// </summary>
        private MailClient.Pop3.Pop3Account receivePOP3Account;
        /// <summary>
        /// Null unless the primary synchronizable account is an ImapAccount. A non-null value also
        /// makes provider matching look for IMAP presets instead of POP3 ones.
        /// </summary>
        private MailClient.Imap.ImapAccount receiveIMAPAccount;
        /// <summary>
        /// Null unless the primary send account is an SmtpAccount. When it is null, the outgoing
        /// fields are neither loaded nor saved.
        /// </summary>
        private MailClient.Smtp.SmtpAccount sendSMTPAccount;     
        /// <summary>
        /// Logon model the SMTP account gets when the authentication box is checked. It never holds
        /// Anonymous after load, because the unchecked box stands for Anonymous instead.
        /// </summary>
        private CredentialsModelTypes credentialsModel;

        /// <summary>
        /// Buffered SMTP logon settings. They are filled on load, replaced only when the
        /// authentication sub-dialog ends with OK, and written back by saveData only in the case it
        /// checks for.
        /// </summary>
        private bool outgoingSavePassword;
        private string outgoingUserName;
        private string outgoingPassword;
        /// <summary>
        /// Set by every TextChanged of the e-mail box and cleared once the provider lookup has run
        /// on Leave. Lookups therefore happen only after a real edit, not on every focus change.
        /// </summary>
        private bool emailChanged = false;
        /// <summary>
        /// Fixed provider presets. SetupProviderByEmailField works on a copy, so discovered entries
        /// never stay in this list.
        /// </summary>
        private System.Collections.Generic.List<ProviderInfo> providersList;

        private System.ComponentModel.IContainer components;
        #endregion

        #region Controls
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonOk;
        private System.Windows.Forms.TabPage tabAdvanced;
        private System.Windows.Forms.GroupBox group_Advanced_POP3;
        private System.Windows.Forms.NumericUpDown numeric_Advanced_RemoveFromServer;
        private System.Windows.Forms.CheckBox check_Advanced_RemoveWhenDeleted;
        private System.Windows.Forms.CheckBox check_Advanced_RemoveFromServer;
        private System.Windows.Forms.CheckBox check_Advanced_LeaveACopy;
        private System.Windows.Forms.GroupBox group_Advanced_PortsSSL;
        private System.Windows.Forms.TextBox text_Advanced_IncomingPort;
        private System.Windows.Forms.Label label_Advanced_IncomingMail;
        private System.Windows.Forms.TextBox text_Advanced_OutgoingPort;
        private System.Windows.Forms.Label label_Advanced_OutgoingMail;
        private System.Windows.Forms.TabPage tabServers;
        private System.Windows.Forms.GroupBox group_Servers_OutgoingServer;
        private System.Windows.Forms.Button button_Servers_OutgoingAuthentication;
        private System.Windows.Forms.CheckBox check_Servers_ServerAuthentication;
        private System.Windows.Forms.TextBox text_Servers_OutgoingServer;
        private System.Windows.Forms.Label label_Servers_OutgoingServer;
        private System.Windows.Forms.GroupBox group_Servers_IncomingServer;
        private System.Windows.Forms.CheckBox check_Servers_ReceivePasswordIsSet;
        private System.Windows.Forms.TextBox text_Servers_Password;
        private System.Windows.Forms.Label label_Servers_IncomingPassword;
        private System.Windows.Forms.TextBox text_Servers_Login;
        private System.Windows.Forms.Label label_Servers_LoginName;
        private System.Windows.Forms.TextBox text_Servers_IncomingServer;
        private System.Windows.Forms.Label label_Servers_IncomingServer;
        private System.Windows.Forms.TabPage tabGeneral;
        private System.Windows.Forms.CheckBox check_General_IncludeWhenReceiving;
        private System.Windows.Forms.GroupBox group_General_UserInfo;
        private System.Windows.Forms.TextBox text_General_Email;
        private System.Windows.Forms.Label label_General_Email;
        private System.Windows.Forms.TextBox text_General_Organization;
        private System.Windows.Forms.Label label_General_Organization;
        private System.Windows.Forms.TextBox text_General_UserName;
        private System.Windows.Forms.Label label_General_Name;
        private System.Windows.Forms.TextBox text_General_AccountName;
        private System.Windows.Forms.Label label_General_AccountName;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.ComboBox combo_Advanced_IncomingSecurity;
        private System.Windows.Forms.Label label_Advanced_IncomingSecurity;
        private System.Windows.Forms.ComboBox combo_Advanced_OutgoingSecurity;
        private System.Windows.Forms.Label label_Advanced_OutgoingSecurity;
        private System.Windows.Forms.Label label_Advanced_Days;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel_Advanced_RemoveFromServer;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel_Servers_TypeOfIncoming;
        private System.Windows.Forms.Label label_Servers_TypeOfServer;
        private System.Windows.Forms.TextBox text_Servers_Type;
        #endregion

        /// <summary>
        /// Splits the account into its typed sub-accounts with "as" casts, so a sub-account of
        /// another type just leaves its field null. The controls are not filled here; that waits
        /// for the Load event.
        /// </summary>
        public formMailAccountDetail(MailClient.Accounts.MailAccount acc)
        {
            //
            // Required for Windows Form Designer support
            //
            this.InitializeComponent();

            account = acc;
            receivePOP3Account = account.MailConfiguration.PrimaryReceiveAccount as MailClient.Pop3.Pop3Account;
            receiveIMAPAccount = account.MailConfiguration.PrimarySynchronizableAccount as MailClient.Imap.ImapAccount;

            sendSMTPAccount = account.MailConfiguration.PrimarySendAccount as MailClient.Smtp.SmtpAccount;

            InitializeProviderList();
        }

        private void InitializeProviderList()
        {
            providersList = new List<ProviderInfo>();

            providersList.Add(new ProviderInfo("Google", "@gmail.com", AccountType.Imap, "imap.gmail.com", 993, TlsType.UseTlsOnSpecialPort, true, "smtp.gmail.com", 465, TlsType.UseTlsOnSpecialPort, true, true));
            providersList.Add(new ProviderInfo("Google", "@gmail.com", AccountType.POP3, "pop.gmail.com", 995, TlsType.UseTlsOnSpecialPort, true, "smtp.gmail.com", 465, TlsType.UseTlsOnSpecialPort, true, true));
        }

        /// <summary>
        /// Fills the controls once the form loads. refreshVisualComponents adds a combo item each
        /// time it runs, so it is meant to run once per dialog.
        /// </summary>
        private void formAccountDetail_Load(object sender, System.EventArgs e)
        {
            refreshVisualComponents();
        }

        /// <summary>
        /// Maps a TlsType to a security combo index. Example: UseTlsLegacy gives 1 for IMAP and 3
        /// otherwise. Index 1 reads back as UseTlsIfAvailable and index 3 as UseTlsOnSpecialPort,
        /// so a legacy setting does not survive a load and save. Any value not listed gives 0.
        /// </summary>
        int TlsTypeToIndex(TlsType type, bool imap)
        {
            switch (type)
            {
                case TlsType.NoTls:
                    return 0;
                case TlsType.UseTlsAlways:
                    return 2;
                case TlsType.UseTlsIfAvailable:
                    return 1;

                case TlsType.UseTlsLegacy:
                    if (imap)
                        return 1;
                    else
                        return 3;
                case TlsType.UseTlsOnSpecialPort:
                    return 3;
            }
            return 0;
        }

        /// <summary>
        /// Inverse of TlsTypeToIndex over indexes 0 to 3. Any other index, including -1 for no
        /// selection, gives NoTls.
        /// </summary>
        TlsType IndexToTlsType(int index)
        {
            switch (index)
            {
                case 0:
                    return TlsType.NoTls;
                case 1:
                    return TlsType.UseTlsIfAvailable;
                case 2:
                    return TlsType.UseTlsAlways;
                case 3:
                    return TlsType.UseTlsOnSpecialPort;
            }
            return TlsType.NoTls;
        }

        /// <summary>
        /// Copies the account and its typed sub-accounts into the controls. Incoming fields are
        /// shared by POP3 and IMAP; if both sub-accounts exist, the IMAP block runs second and its
        /// values win.
        /// </summary>
        void refreshVisualComponents()
		{
			this.text_General_AccountName.Text = account.Configuration.AccountName;
			this.text_General_UserName.Text = account.MailConfiguration.PersonName;
            this.text_General_Organization.Text = account.MailConfiguration.Organization;
            this.text_General_Email.Text = account.MailConfiguration.EmailAddress.Address;
            // Setting the e-mail text above raises TextChanged. The flag is cleared here so that
            // merely leaving the box does not start a provider lookup for the stored address.
            emailChanged = false;
			
			this.text_Servers_Type.Text = account.ReadableAccountType;
			this.text_Servers_Login.Text = account.Configuration.Username;
            this.text_Servers_Password.Text = account.Configuration.Password;
            
			this.check_General_IncludeWhenReceiving.Checked = account.MailConfiguration.IncludeInGlobalOperations;

            // The designer gives the incoming combo three items. This fourth item makes index 3,
            // the one TlsTypeToIndex returns for special-port TLS, selectable. It must come before
            // any SelectedIndex assignment below, or index 3 would be out of range.
            this.combo_Advanced_IncomingSecurity.Items.Add(Resources.UI.Forms.UseSSLTLSOnSpecialPort);

            if (receivePOP3Account != null)
            {
                this.text_Servers_IncomingServer.Text = receivePOP3Account.POP3Configuration.Host;
                this.combo_Advanced_IncomingSecurity.SelectedIndex = TlsTypeToIndex(receivePOP3Account.POP3Configuration.SSL, false);
                this.text_Advanced_IncomingPort.Text = receivePOP3Account.POP3Configuration.Port.ToString();
                this.check_Servers_ReceivePasswordIsSet.Checked = receivePOP3Account.POP3Configuration.PasswordIsSet;

                this.group_Advanced_POP3.Visible = true;
                // The numeric box has a Minimum of 1, so it cannot take zero or a negative day
                // count. For example, a stored -1 shows as 1 day with the remove box unchecked,
                // and saveData turns the unchecked box back into -1.
                if (receivePOP3Account.POP3Configuration.DeleteMessageInDays <= 0)
                {
                    this.numeric_Advanced_RemoveFromServer.Value = 1;
                    this.check_Advanced_RemoveFromServer.Checked = false;
                }
                else
                {
                    this.numeric_Advanced_RemoveFromServer.Value = receivePOP3Account.POP3Configuration.DeleteMessageInDays;
                    this.check_Advanced_RemoveFromServer.Checked = true;
                }
                this.check_Advanced_RemoveWhenDeleted.Checked = receivePOP3Account.POP3Configuration.RemoveWhenDeleted;
                this.check_Advanced_LeaveACopy.Checked = receivePOP3Account.POP3Configuration.LeaveMessagesOnServer;
            }
            // Only host, security, port and the password flag apply to IMAP; the POP3 group's
            // visibility and its options are left alone.
            if (receiveIMAPAccount != null)
            {
                this.text_Servers_IncomingServer.Text = receiveIMAPAccount.IMAPConfiguration.Host;
                this.combo_Advanced_IncomingSecurity.SelectedIndex = TlsTypeToIndex(receiveIMAPAccount.IMAPConfiguration.SSL, true);
                this.text_Advanced_IncomingPort.Text = receiveIMAPAccount.IMAPConfiguration.Port.ToString();
                this.check_Servers_ReceivePasswordIsSet.Checked = receiveIMAPAccount.IMAPConfiguration.PasswordIsSet;
                
            }
            // The SMTP username, password and save flag go into fields rather than controls. Only
            // the authentication sub-dialog shows and changes them.
            if (sendSMTPAccount != null)
            {
                this.text_Servers_OutgoingServer.Text = sendSMTPAccount.SMTPConfiguration.Host;
                this.combo_Advanced_OutgoingSecurity.SelectedIndex = TlsTypeToIndex(sendSMTPAccount.SMTPConfiguration.SSL, false);
                this.text_Advanced_OutgoingPort.Text = sendSMTPAccount.SMTPConfiguration.Port.ToString();
                this.check_Servers_ServerAuthentication.Checked = sendSMTPAccount.SMTPConfiguration.AccountCredentialsModel != CredentialsModelTypes.Anonymous;
                this.outgoingSavePassword = sendSMTPAccount.SMTPConfiguration.PasswordIsSet;
                this.outgoingUserName = sendSMTPAccount.SMTPConfiguration.Username;
                this.outgoingPassword = sendSMTPAccount.SMTPConfiguration.Password;
            }
            // The SMTP account says how it logs on; no logon (Anonymous) shows as unchecked.
            this.credentialsModel = sendSMTPAccount == null || sendSMTPAccount.SMTPConfiguration.AccountCredentialsModel == CredentialsModelTypes.Anonymous ? CredentialsModelTypes.UseBindingAccount : sendSMTPAccount.SMTPConfiguration.AccountCredentialsModel;
        }

		/// <summary>
		/// Writes controls back to the account, then copies the shared name and credentials into
		/// each existing sub-account. Ports are read with Convert.ToInt32, so this must only run
		/// after button3_Click's TryParse checks.
		/// </summary>
		void saveData()
		{
			account.Configuration.AccountName = this.text_General_AccountName.Text;
            account.MailConfiguration.Organization = this.text_General_Organization.Text;
			// Uses MailAddress's explicit conversion from string, defined on that type.
			account.MailConfiguration.EmailAddress = (MailClient.Mail.MailAddress)this.text_General_Email.Text;
			account.MailConfiguration.PersonName = this.text_General_UserName.Text;
	    	account.Configuration.Username = this.text_Servers_Login.Text;
            account.Configuration.Password = this.text_Servers_Password.Text;			
			account.Configuration.PasswordIsSet = this.check_Servers_ReceivePasswordIsSet.Checked;
			account.MailConfiguration.IncludeInGlobalOperations = this.check_General_IncludeWhenReceiving.Checked;

            // POP3 gets its name, login and password copied from the account-level values set just
            // above, so the order of these two blocks matters.
            if (receivePOP3Account != null)
            {
                receivePOP3Account.POP3Configuration.SSL = IndexToTlsType(this.combo_Advanced_IncomingSecurity.SelectedIndex);
                receivePOP3Account.Configuration.AccountName = account.Configuration.AccountName;
                receivePOP3Account.Configuration.Username = account.Configuration.Username;
                receivePOP3Account.Configuration.Password = account.Configuration.Password;
                receivePOP3Account.POP3Configuration.PasswordIsSet = this.check_Servers_ReceivePasswordIsSet.Checked;
                receivePOP3Account.POP3Configuration.Host = this.text_Servers_IncomingServer.Text;
                receivePOP3Account.POP3Configuration.Port = Convert.ToInt32(this.text_Advanced_IncomingPort.Text);
                receivePOP3Account.POP3Configuration.LeaveMessagesOnServer = this.check_Advanced_LeaveACopy.Checked;
                // An unchecked box is stored as -1, which refreshVisualComponents reads as "keep
                // no day limit" because any value of 0 or less maps to unchecked.
                if (this.check_Advanced_RemoveFromServer.Checked)
                    receivePOP3Account.POP3Configuration.DeleteMessageInDays = Convert.ToInt32(this.numeric_Advanced_RemoveFromServer.Value);
                else
                    receivePOP3Account.POP3Configuration.DeleteMessageInDays = -1;
                receivePOP3Account.POP3Configuration.RemoveWhenDeleted = this.check_Advanced_RemoveWhenDeleted.Checked;

            }
            // The IMAP settings receive the same account name, login, password and incoming host
            // as POP3, since both read the same controls.
            if (receiveIMAPAccount != null)
            {
                receiveIMAPAccount.IMAPConfiguration.SSL = IndexToTlsType(this.combo_Advanced_IncomingSecurity.SelectedIndex); ;
                receiveIMAPAccount.IMAPConfiguration.Port = Convert.ToInt32(this.text_Advanced_IncomingPort.Text);
                receiveIMAPAccount.IMAPConfiguration.AccountName = account.Configuration.AccountName;
                receiveIMAPAccount.IMAPConfiguration.Username = account.Configuration.Username;
                receiveIMAPAccount.IMAPConfiguration.Password = account.Configuration.Password;
                receiveIMAPAccount.IMAPConfiguration.PasswordIsSet = this.check_Servers_ReceivePasswordIsSet.Checked;
                receiveIMAPAccount.IMAPConfiguration.Host = this.text_Servers_IncomingServer.Text;
            }

            if (sendSMTPAccount != null)
            {
                sendSMTPAccount.SMTPConfiguration.SSL = IndexToTlsType(this.combo_Advanced_OutgoingSecurity.SelectedIndex); ;
                sendSMTPAccount.SMTPConfiguration.Port = Convert.ToInt32(this.text_Advanced_OutgoingPort.Text);
                sendSMTPAccount.SMTPConfiguration.AccountName = account.Configuration.AccountName;
                sendSMTPAccount.SMTPConfiguration.Host = this.text_Servers_OutgoingServer.Text;
                // An unchecked authentication box stores Anonymous. A checked box stores the model
                // picked on load or in the sub-dialog.
                sendSMTPAccount.SMTPConfiguration.AccountCredentialsModel = this.check_Servers_ServerAuthentication.Checked ? this.credentialsModel : CredentialsModelTypes.Anonymous;
                // The buffered username, password and save flag are copied only when the box is
                // checked and the model equals the enum's default value. In every other case the
                // SMTP credentials already stored are left unchanged.
                if (this.check_Servers_ServerAuthentication.Checked && this.credentialsModel == default(CredentialsModelTypes))
                {
                    sendSMTPAccount.SMTPConfiguration.Username = this.outgoingUserName;
                    sendSMTPAccount.SMTPConfiguration.Password = this.outgoingPassword;
                    sendSMTPAccount.SMTPConfiguration.PasswordIsSet = this.outgoingSavePassword;
                }
            }

		}

        /// <summary>
        /// OK handler. The dialog closes with OK only once every check has passed; a failed check
        /// keeps it open.
        /// </summary>
        private void button3_Click(object sender, System.EventArgs e)
        {
            // Trim makes an all-whitespace name count as empty.
            if (this.text_General_AccountName.Text.Trim() == String.Empty)
            {
                MessageBox.Show(Resources.UI.Forms.PleaseFillInAccountName, Resources.UI.Forms.AccountNameMustBeFilled, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                // Because buttonOk has no DialogResult of its own, setting None and returning
                // keeps the dialog open. Only the final OK assignment closes it.
                this.DialogResult = DialogResult.None;
                return;
            }
            int port;
            // The parsed value is thrown away; the check only makes sure saveData's
            // Convert.ToInt32 calls get parseable text. An empty box fails here.
            if (!int.TryParse(this.text_Advanced_IncomingPort.Text, out port))
            {
                MessageBox.Show(Resources.UI.Forms.IncomingPortMustBeNumerical, Resources.UI.Forms.Error, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                this.DialogResult = DialogResult.None;
                return;
            }
            if (!int.TryParse(this.text_Advanced_OutgoingPort.Text, out port))
            {
                MessageBox.Show(Resources.UI.Forms.OutgoingPortMustBeNumerical, Resources.UI.Forms.Error, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                this.DialogResult = DialogResult.None;
                return;
            }

            saveData();
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Options for removing server copies can be used only while leaving a copy is checked.
        /// This runs only when the check changes, so at load it fires just if the stored value
        /// differs from the designer's checked default.
        /// </summary>
        private void checkBox2_CheckedChanged(object sender, System.EventArgs e)
        {
            this.check_Advanced_RemoveFromServer.Enabled = this.check_Advanced_LeaveACopy.Checked;
            this.check_Advanced_RemoveWhenDeleted.Enabled = this.check_Advanced_LeaveACopy.Checked;
        }

        /// <summary>
        /// Enables the day count only while removal after N days is checked. Like the handler
        /// above, it runs only when the check state changes.
        /// </summary>
        private void cbRemoveFromServer_CheckedChanged(object sender, System.EventArgs e)
        {
            this.numeric_Advanced_RemoveFromServer.Enabled = this.check_Advanced_RemoveFromServer.Checked;
        }

        /// <summary>
        /// Shared KeyPress filter for both port boxes. It swallows every key except character codes
        /// 48 to 57, the digits '0' to '9', and 8, backspace.
        /// </summary>
        private void textOutgoingPort_KeyPress(object sender, KeyPressEventArgs e)
        {
            if ((e.KeyChar < Convert.ToChar(48) || e.KeyChar > Convert.ToChar(57)) && e.KeyChar != Convert.ToChar(8))
                e.Handled = true;
        }

        /// <summary>
        /// Opens the outgoing authentication dialog preset with the buffered values. Results
        /// replace the fields only on OK; the account itself changes later, in saveData.
        /// </summary>
        private void button1_Click(object sender, System.EventArgs e)
        {
            formOutgoingAuthentication form = new formOutgoingAuthentication(this.outgoingUserName, this.outgoingPassword, this.outgoingSavePassword, this.credentialsModel);
            if (form.ShowDialog(this) == DialogResult.OK)
            {
                this.credentialsModel = form.CredentialsModel;
                this.outgoingUserName = form.UserName;
                this.outgoingPassword = form.Password;
                this.outgoingSavePassword = form.SavePassword;
            }
            form.Dispose();
        }

        /// <summary>
        /// Enables the authentication button only while authentication is checked.
        /// </summary>
        private void cbOutgoingAuthentication_CheckedChanged(object sender, System.EventArgs e)
        {
            this.button_Servers_OutgoingAuthentication.Enabled = this.check_Servers_ServerAuthentication.Checked;
        }

        /// <summary>
        /// Offers provider presets for the typed address. A preset applies only if its type matches
        /// the account's incoming type and the address contains its keyword. Incoming and outgoing
        /// settings are each offered in their own Yes/No prompt, and only when they differ from
        /// what the controls show.
        /// </summary>
        private void SetupProviderByEmailField()
        {
            // An account without an IMAP sub-account is treated as POP3 for matching, even if it
            // has no POP3 sub-account either.
            AccountType accType = receiveIMAPAccount==null ? AccountType.POP3 : AccountType.Imap;
            // A domain the fixed list does not hold is looked up with AutoDiscover.
            List<ProviderInfo> providers = new List<ProviderInfo>(this.providersList);
            // A keyword hit of any type skips discovery. For example, a Gmail address on a POP3
            // account matches the fixed list and never reaches AutoDiscover.
            if (!providers.Exists(p => this.text_General_Email.Text.Contains(p.EmailKeyword)))
                providers.AddRange(DiscoverProviders());
            foreach(ProviderInfo pInfo in providers)
            {
                if (accType == pInfo.ProviderType && this.text_General_Email.Text.Contains(pInfo.EmailKeyword))
                {
                    // Compares host, port and the security type read back through IndexToTlsType.
                    // If all three already match the preset, no prompt appears.
                    if (this.text_Servers_IncomingServer.Text != pInfo.IncomingServer || Convert.ToInt32(this.text_Advanced_IncomingPort.Text) != pInfo.IncomingPort || 
                        IndexToTlsType(this.combo_Advanced_IncomingSecurity.SelectedIndex) != pInfo.IncomingSecurity)
                    {
                        if (MessageBox.Show(String.Format(Resources.UI.Forms.ProviderRecognizedLabel, pInfo.ProviderName, this.account.ReadableAccountType, Resources.UI.Forms.ProviderIncomingSettings), 
                            String.Format(Resources.UI.Forms.ProviderRecognized, pInfo.ProviderName, this.account.ReadableAccountType), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            this.text_Servers_IncomingServer.Text = pInfo.IncomingServer;
                            this.text_Advanced_IncomingPort.Text = Convert.ToString(pInfo.IncomingPort);
                            // Example: the Gmail IMAP preset's UseTlsOnSpecialPort becomes index
                            // 3, the combo item added in refreshVisualComponents.
                            this.combo_Advanced_IncomingSecurity.SelectedIndex = TlsTypeToIndex(pInfo.IncomingSecurity, pInfo.ProviderType == AccountType.Imap);
                            if (pInfo.SetEmailAsLogin)
                                this.text_Servers_Login.Text = this.text_General_Email.Text;
                        }
                    }
                    // Outgoing settings are offered only when the preset carries them. Discovered
                    // presets set this flag only when an SMTP account was found.
                    if (pInfo.SetupOutgoingSettings)
                    {
                        if (this.text_Servers_OutgoingServer.Text != pInfo.OutgoingServer || Convert.ToInt32(this.text_Advanced_OutgoingPort.Text) != pInfo.OutgoingPort ||
                            IndexToTlsType(this.combo_Advanced_OutgoingSecurity.SelectedIndex) != pInfo.OutgoingSecurity)
                        {
                            if (MessageBox.Show(String.Format(Resources.UI.Forms.ProviderRecognizedLabel, pInfo.ProviderName, this.account.ReadableAccountType, Resources.UI.Forms.ProviderOutgoingSettings),
                                String.Format(Resources.UI.Forms.ProviderRecognized, pInfo.ProviderName, this.account.ReadableAccountType), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                            {
                                this.text_Servers_OutgoingServer.Text = pInfo.OutgoingServer;
                                this.text_Advanced_OutgoingPort.Text = Convert.ToString(pInfo.OutgoingPort);
                                this.combo_Advanced_OutgoingSecurity.SelectedIndex = TlsTypeToIndex(pInfo.OutgoingSecurity, pInfo.ProviderType == AccountType.Imap);

                                // Accepting outgoing settings can turn authentication on and
                                // switch the model to UseBindingAccount. The buffered username and
                                // password are left as they were.
                                if (pInfo.SetOutgoingAuthentication)
                                {
                                    this.check_Servers_ServerAuthentication.Checked = true;
                                    this.credentialsModel = CredentialsModelTypes.UseBindingAccount;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The preset that AutoDiscover (providers.xml by domain or mail exchanger, then the
        /// domain's autodiscover service) finds for the address in the e-mail box, if any.
        /// </summary>
        private IEnumerable<ProviderInfo> DiscoverProviders()
        {
            // An iterator: nothing below runs until the caller enumerates, which happens in
            // AddRange.
            MailClient.Mail.MailAddress email = (MailClient.Mail.MailAddress)this.text_General_Email.Text;
            // An address with no host part yields nothing, so no AutoDiscover provider is tried.
            if (email.Host.Length == 0)
                yield break;
            foreach (MailClient.Accounts.AutoDiscover.Provider provider in MailClient.Accounts.AutoDiscover.AutoDiscover.Providers)
            {
                IBindingAccount identity;
                string note;
                // Providers are tried in the order AutoDiscover.Providers gives them; any status
                // other than OK moves on to the next provider.
                if (provider.TryCreateAccount(email, null, out identity, out note) != MailClient.Accounts.AutoDiscover.AutoDiscoverStatus.OK)
                    continue;
                // The created identity is cast to MailAccount to reach its mail configuration.
                MailAccountConfiguration found = ((MailAccount)identity).MailConfiguration;
                MailClient.Imap.ImapAccount imap = found.PrimarySynchronizableAccount as MailClient.Imap.ImapAccount;
                MailClient.Pop3.Pop3Account pop3 = found.PrimaryReceiveAccount as MailClient.Pop3.Pop3Account;
                MailClient.Smtp.SmtpAccount smtp = found.PrimarySendAccount as MailClient.Smtp.SmtpAccount;
                // Builds a preset keyed by "@" plus the host, so SetupProviderByEmailField's
                // Contains check matches the typed address. IMAP is preferred over POP3. Missing
                // SMTP gives a null server, port 0 and NoTls. The login is taken from the address
                // when the discovered username equals it.
                yield return new ProviderInfo(email.Host, "@" + email.Host, imap != null ? AccountType.Imap : AccountType.POP3,
                    imap != null ? imap.IMAPConfiguration.Host : pop3.POP3Configuration.Host,
                    imap != null ? imap.IMAPConfiguration.Port : pop3.POP3Configuration.Port,
                    imap != null ? imap.IMAPConfiguration.SSL : pop3.POP3Configuration.SSL,
                    smtp != null, smtp == null ? null : smtp.SMTPConfiguration.Host, smtp == null ? 0 : smtp.SMTPConfiguration.Port,
                    smtp == null ? TlsType.NoTls : smtp.SMTPConfiguration.SSL,
                    smtp != null && smtp.SMTPConfiguration.AccountCredentialsModel != CredentialsModelTypes.Anonymous, found.Username == email.Address);
                // Stops after the first successful provider, so at most one preset is produced.
                yield break;
            }
        }

        private void text_General_Email_TextChanged(object sender, System.EventArgs e)
        {
            this.emailChanged = true;
        }

        /// <summary>
        /// Runs the provider lookup only after an edit since the last lookup or load, then clears
        /// the flag.
        /// </summary>
        private void text_General_Email_Leave(object sender, System.EventArgs e)
        {
            if (this.emailChanged)
            {
                SetupProviderByEmailField();
                this.emailChanged = false;
            }
        }



		/// <summary>
		/// Disposes designer components when called with disposing true, then lets Form release the
		/// rest.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(formMailAccountDetail));
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOk = new System.Windows.Forms.Button();
            this.tabAdvanced = new System.Windows.Forms.TabPage();
            this.group_Advanced_POP3 = new System.Windows.Forms.GroupBox();
            this.flowLayoutPanel_Advanced_RemoveFromServer = new System.Windows.Forms.FlowLayoutPanel();
            this.check_Advanced_RemoveFromServer = new System.Windows.Forms.CheckBox();
            this.numeric_Advanced_RemoveFromServer = new System.Windows.Forms.NumericUpDown();
            this.label_Advanced_Days = new System.Windows.Forms.Label();
            this.check_Advanced_RemoveWhenDeleted = new System.Windows.Forms.CheckBox();
            this.check_Advanced_LeaveACopy = new System.Windows.Forms.CheckBox();
            this.group_Advanced_PortsSSL = new System.Windows.Forms.GroupBox();
            this.combo_Advanced_IncomingSecurity = new System.Windows.Forms.ComboBox();
            this.label_Advanced_IncomingSecurity = new System.Windows.Forms.Label();
            this.combo_Advanced_OutgoingSecurity = new System.Windows.Forms.ComboBox();
            this.label_Advanced_OutgoingSecurity = new System.Windows.Forms.Label();
            this.text_Advanced_IncomingPort = new System.Windows.Forms.TextBox();
            this.label_Advanced_IncomingMail = new System.Windows.Forms.Label();
            this.text_Advanced_OutgoingPort = new System.Windows.Forms.TextBox();
            this.label_Advanced_OutgoingMail = new System.Windows.Forms.Label();
            this.tabServers = new System.Windows.Forms.TabPage();
            this.group_Servers_OutgoingServer = new System.Windows.Forms.GroupBox();
            this.button_Servers_OutgoingAuthentication = new System.Windows.Forms.Button();
            this.check_Servers_ServerAuthentication = new System.Windows.Forms.CheckBox();
            this.text_Servers_OutgoingServer = new System.Windows.Forms.TextBox();
            this.label_Servers_OutgoingServer = new System.Windows.Forms.Label();
            this.group_Servers_IncomingServer = new System.Windows.Forms.GroupBox();
            this.flowLayoutPanel_Servers_TypeOfIncoming = new System.Windows.Forms.FlowLayoutPanel();
            this.label_Servers_TypeOfServer = new System.Windows.Forms.Label();
            this.text_Servers_Type = new System.Windows.Forms.TextBox();
            this.check_Servers_ReceivePasswordIsSet = new System.Windows.Forms.CheckBox();
            this.text_Servers_Password = new System.Windows.Forms.TextBox();
            this.label_Servers_IncomingPassword = new System.Windows.Forms.Label();
            this.text_Servers_Login = new System.Windows.Forms.TextBox();
            this.label_Servers_LoginName = new System.Windows.Forms.Label();
            this.text_Servers_IncomingServer = new System.Windows.Forms.TextBox();
            this.label_Servers_IncomingServer = new System.Windows.Forms.Label();
            this.tabGeneral = new System.Windows.Forms.TabPage();
            this.check_General_IncludeWhenReceiving = new System.Windows.Forms.CheckBox();
            this.group_General_UserInfo = new System.Windows.Forms.GroupBox();
            this.text_General_Email = new System.Windows.Forms.TextBox();
            this.label_General_Email = new System.Windows.Forms.Label();
            this.text_General_Organization = new System.Windows.Forms.TextBox();
            this.label_General_Organization = new System.Windows.Forms.Label();
            this.text_General_UserName = new System.Windows.Forms.TextBox();
            this.label_General_Name = new System.Windows.Forms.Label();
            this.text_General_AccountName = new System.Windows.Forms.TextBox();
            this.label_General_AccountName = new System.Windows.Forms.Label();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabAdvanced.SuspendLayout();
            this.group_Advanced_POP3.SuspendLayout();
            this.flowLayoutPanel_Advanced_RemoveFromServer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numeric_Advanced_RemoveFromServer)).BeginInit();
            this.group_Advanced_PortsSSL.SuspendLayout();
            this.tabServers.SuspendLayout();
            this.group_Servers_OutgoingServer.SuspendLayout();
            this.group_Servers_IncomingServer.SuspendLayout();
            this.flowLayoutPanel_Servers_TypeOfIncoming.SuspendLayout();
            this.tabGeneral.SuspendLayout();
            this.group_General_UserInfo.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseCompatibleTextRendering = true;
            // 
            // buttonOk
            // 
            resources.ApplyResources(this.buttonOk, "buttonOk");
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.UseCompatibleTextRendering = true;
            this.buttonOk.Click += new System.EventHandler(this.button3_Click);
            // 
            // tabAdvanced
            // 
            this.tabAdvanced.Controls.Add(this.group_Advanced_POP3);
            this.tabAdvanced.Controls.Add(this.group_Advanced_PortsSSL);
            resources.ApplyResources(this.tabAdvanced, "tabAdvanced");
            this.tabAdvanced.Name = "tabAdvanced";
            this.tabAdvanced.UseVisualStyleBackColor = true;
            // 
            // group_Advanced_POP3
            // 
            this.group_Advanced_POP3.Controls.Add(this.flowLayoutPanel_Advanced_RemoveFromServer);
            this.group_Advanced_POP3.Controls.Add(this.label_Advanced_Days);
            this.group_Advanced_POP3.Controls.Add(this.check_Advanced_RemoveWhenDeleted);
            this.group_Advanced_POP3.Controls.Add(this.check_Advanced_LeaveACopy);
            resources.ApplyResources(this.group_Advanced_POP3, "group_Advanced_POP3");
            this.group_Advanced_POP3.Name = "group_Advanced_POP3";
            this.group_Advanced_POP3.TabStop = false;
            this.group_Advanced_POP3.UseCompatibleTextRendering = true;
            // 
            // flowLayoutPanel_Advanced_RemoveFromServer
            // 
            this.flowLayoutPanel_Advanced_RemoveFromServer.Controls.Add(this.check_Advanced_RemoveFromServer);
            this.flowLayoutPanel_Advanced_RemoveFromServer.Controls.Add(this.numeric_Advanced_RemoveFromServer);
            resources.ApplyResources(this.flowLayoutPanel_Advanced_RemoveFromServer, "flowLayoutPanel_Advanced_RemoveFromServer");
            this.flowLayoutPanel_Advanced_RemoveFromServer.Name = "flowLayoutPanel_Advanced_RemoveFromServer";
            // 
            // check_Advanced_RemoveFromServer
            // 
            resources.ApplyResources(this.check_Advanced_RemoveFromServer, "check_Advanced_RemoveFromServer");
            this.check_Advanced_RemoveFromServer.Name = "check_Advanced_RemoveFromServer";
            this.check_Advanced_RemoveFromServer.UseCompatibleTextRendering = true;
            this.check_Advanced_RemoveFromServer.CheckedChanged += new System.EventHandler(this.cbRemoveFromServer_CheckedChanged);
            // 
            // numeric_Advanced_RemoveFromServer
            // 
            resources.ApplyResources(this.numeric_Advanced_RemoveFromServer, "numeric_Advanced_RemoveFromServer");
            this.numeric_Advanced_RemoveFromServer.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numeric_Advanced_RemoveFromServer.Name = "numeric_Advanced_RemoveFromServer";
            this.numeric_Advanced_RemoveFromServer.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label_Advanced_Days
            // 
            resources.ApplyResources(this.label_Advanced_Days, "label_Advanced_Days");
            this.label_Advanced_Days.Name = "label_Advanced_Days";
            this.label_Advanced_Days.UseCompatibleTextRendering = true;
            // 
            // check_Advanced_RemoveWhenDeleted
            // 
            resources.ApplyResources(this.check_Advanced_RemoveWhenDeleted, "check_Advanced_RemoveWhenDeleted");
            this.check_Advanced_RemoveWhenDeleted.Checked = true;
            this.check_Advanced_RemoveWhenDeleted.CheckState = System.Windows.Forms.CheckState.Checked;
            this.check_Advanced_RemoveWhenDeleted.Name = "check_Advanced_RemoveWhenDeleted";
            this.check_Advanced_RemoveWhenDeleted.UseCompatibleTextRendering = true;
            // 
            // check_Advanced_LeaveACopy
            // 
            resources.ApplyResources(this.check_Advanced_LeaveACopy, "check_Advanced_LeaveACopy");
            this.check_Advanced_LeaveACopy.Checked = true;
            this.check_Advanced_LeaveACopy.CheckState = System.Windows.Forms.CheckState.Checked;
            this.check_Advanced_LeaveACopy.Name = "check_Advanced_LeaveACopy";
            this.check_Advanced_LeaveACopy.UseCompatibleTextRendering = true;
            this.check_Advanced_LeaveACopy.CheckedChanged += new System.EventHandler(this.checkBox2_CheckedChanged);
            // 
            // group_Advanced_PortsSSL
            // 
            this.group_Advanced_PortsSSL.Controls.Add(this.combo_Advanced_IncomingSecurity);
            this.group_Advanced_PortsSSL.Controls.Add(this.label_Advanced_IncomingSecurity);
            this.group_Advanced_PortsSSL.Controls.Add(this.combo_Advanced_OutgoingSecurity);
            this.group_Advanced_PortsSSL.Controls.Add(this.label_Advanced_OutgoingSecurity);
            this.group_Advanced_PortsSSL.Controls.Add(this.text_Advanced_IncomingPort);
            this.group_Advanced_PortsSSL.Controls.Add(this.label_Advanced_IncomingMail);
            this.group_Advanced_PortsSSL.Controls.Add(this.text_Advanced_OutgoingPort);
            this.group_Advanced_PortsSSL.Controls.Add(this.label_Advanced_OutgoingMail);
            resources.ApplyResources(this.group_Advanced_PortsSSL, "group_Advanced_PortsSSL");
            this.group_Advanced_PortsSSL.Name = "group_Advanced_PortsSSL";
            this.group_Advanced_PortsSSL.TabStop = false;
            this.group_Advanced_PortsSSL.UseCompatibleTextRendering = true;
            // 
            // combo_Advanced_IncomingSecurity
            // 
            this.combo_Advanced_IncomingSecurity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.combo_Advanced_IncomingSecurity.FormattingEnabled = true;
            this.combo_Advanced_IncomingSecurity.Items.AddRange(new object[] {
            resources.GetString("combo_Advanced_IncomingSecurity.Items"),
            resources.GetString("combo_Advanced_IncomingSecurity.Items1"),
            resources.GetString("combo_Advanced_IncomingSecurity.Items2")});
            resources.ApplyResources(this.combo_Advanced_IncomingSecurity, "combo_Advanced_IncomingSecurity");
            this.combo_Advanced_IncomingSecurity.Name = "combo_Advanced_IncomingSecurity";
            // 
            // label_Advanced_IncomingSecurity
            // 
            resources.ApplyResources(this.label_Advanced_IncomingSecurity, "label_Advanced_IncomingSecurity");
            this.label_Advanced_IncomingSecurity.Name = "label_Advanced_IncomingSecurity";
            // 
            // combo_Advanced_OutgoingSecurity
            // 
            this.combo_Advanced_OutgoingSecurity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.combo_Advanced_OutgoingSecurity.FormattingEnabled = true;
            this.combo_Advanced_OutgoingSecurity.Items.AddRange(new object[] {
            resources.GetString("combo_Advanced_OutgoingSecurity.Items"),
            resources.GetString("combo_Advanced_OutgoingSecurity.Items1"),
            resources.GetString("combo_Advanced_OutgoingSecurity.Items2"),
            resources.GetString("combo_Advanced_OutgoingSecurity.Items3")});
            resources.ApplyResources(this.combo_Advanced_OutgoingSecurity, "combo_Advanced_OutgoingSecurity");
            this.combo_Advanced_OutgoingSecurity.Name = "combo_Advanced_OutgoingSecurity";
            // 
            // label_Advanced_OutgoingSecurity
            // 
            resources.ApplyResources(this.label_Advanced_OutgoingSecurity, "label_Advanced_OutgoingSecurity");
            this.label_Advanced_OutgoingSecurity.Name = "label_Advanced_OutgoingSecurity";
            // 
            // text_Advanced_IncomingPort
            // 
            resources.ApplyResources(this.text_Advanced_IncomingPort, "text_Advanced_IncomingPort");
            this.text_Advanced_IncomingPort.Name = "text_Advanced_IncomingPort";
            this.text_Advanced_IncomingPort.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textOutgoingPort_KeyPress);
            // 
            // label_Advanced_IncomingMail
            // 
            resources.ApplyResources(this.label_Advanced_IncomingMail, "label_Advanced_IncomingMail");
            this.label_Advanced_IncomingMail.Name = "label_Advanced_IncomingMail";
            this.label_Advanced_IncomingMail.UseCompatibleTextRendering = true;
            // 
            // text_Advanced_OutgoingPort
            // 
            resources.ApplyResources(this.text_Advanced_OutgoingPort, "text_Advanced_OutgoingPort");
            this.text_Advanced_OutgoingPort.Name = "text_Advanced_OutgoingPort";
            this.text_Advanced_OutgoingPort.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textOutgoingPort_KeyPress);
            // 
            // label_Advanced_OutgoingMail
            // 
            resources.ApplyResources(this.label_Advanced_OutgoingMail, "label_Advanced_OutgoingMail");
            this.label_Advanced_OutgoingMail.Name = "label_Advanced_OutgoingMail";
            this.label_Advanced_OutgoingMail.UseCompatibleTextRendering = true;
            // 
            // tabServers
            // 
            this.tabServers.Controls.Add(this.group_Servers_OutgoingServer);
            this.tabServers.Controls.Add(this.group_Servers_IncomingServer);
            resources.ApplyResources(this.tabServers, "tabServers");
            this.tabServers.Name = "tabServers";
            this.tabServers.UseVisualStyleBackColor = true;
            // 
            // group_Servers_OutgoingServer
            // 
            this.group_Servers_OutgoingServer.Controls.Add(this.button_Servers_OutgoingAuthentication);
            this.group_Servers_OutgoingServer.Controls.Add(this.check_Servers_ServerAuthentication);
            this.group_Servers_OutgoingServer.Controls.Add(this.text_Servers_OutgoingServer);
            this.group_Servers_OutgoingServer.Controls.Add(this.label_Servers_OutgoingServer);
            resources.ApplyResources(this.group_Servers_OutgoingServer, "group_Servers_OutgoingServer");
            this.group_Servers_OutgoingServer.Name = "group_Servers_OutgoingServer";
            this.group_Servers_OutgoingServer.TabStop = false;
            this.group_Servers_OutgoingServer.UseCompatibleTextRendering = true;
            // 
            // button_Servers_OutgoingAuthentication
            // 
            resources.ApplyResources(this.button_Servers_OutgoingAuthentication, "button_Servers_OutgoingAuthentication");
            this.button_Servers_OutgoingAuthentication.Name = "button_Servers_OutgoingAuthentication";
            this.button_Servers_OutgoingAuthentication.UseCompatibleTextRendering = true;
            this.button_Servers_OutgoingAuthentication.Click += new System.EventHandler(this.button1_Click);
            // 
            // check_Servers_ServerAuthentication
            // 
            resources.ApplyResources(this.check_Servers_ServerAuthentication, "check_Servers_ServerAuthentication");
            this.check_Servers_ServerAuthentication.Name = "check_Servers_ServerAuthentication";
            this.check_Servers_ServerAuthentication.UseCompatibleTextRendering = true;
            this.check_Servers_ServerAuthentication.CheckedChanged += new System.EventHandler(this.cbOutgoingAuthentication_CheckedChanged);
            // 
            // text_Servers_OutgoingServer
            // 
            resources.ApplyResources(this.text_Servers_OutgoingServer, "text_Servers_OutgoingServer");
            this.text_Servers_OutgoingServer.Name = "text_Servers_OutgoingServer";
            // 
            // label_Servers_OutgoingServer
            // 
            resources.ApplyResources(this.label_Servers_OutgoingServer, "label_Servers_OutgoingServer");
            this.label_Servers_OutgoingServer.Name = "label_Servers_OutgoingServer";
            this.label_Servers_OutgoingServer.UseCompatibleTextRendering = true;
            // 
            // group_Servers_IncomingServer
            // 
            this.group_Servers_IncomingServer.Controls.Add(this.flowLayoutPanel_Servers_TypeOfIncoming);
            this.group_Servers_IncomingServer.Controls.Add(this.check_Servers_ReceivePasswordIsSet);
            this.group_Servers_IncomingServer.Controls.Add(this.text_Servers_Password);
            this.group_Servers_IncomingServer.Controls.Add(this.label_Servers_IncomingPassword);
            this.group_Servers_IncomingServer.Controls.Add(this.text_Servers_Login);
            this.group_Servers_IncomingServer.Controls.Add(this.label_Servers_LoginName);
            this.group_Servers_IncomingServer.Controls.Add(this.text_Servers_IncomingServer);
            this.group_Servers_IncomingServer.Controls.Add(this.label_Servers_IncomingServer);
            resources.ApplyResources(this.group_Servers_IncomingServer, "group_Servers_IncomingServer");
            this.group_Servers_IncomingServer.Name = "group_Servers_IncomingServer";
            this.group_Servers_IncomingServer.TabStop = false;
            this.group_Servers_IncomingServer.UseCompatibleTextRendering = true;
            // 
            // flowLayoutPanel_Servers_TypeOfIncoming
            // 
            this.flowLayoutPanel_Servers_TypeOfIncoming.Controls.Add(this.label_Servers_TypeOfServer);
            this.flowLayoutPanel_Servers_TypeOfIncoming.Controls.Add(this.text_Servers_Type);
            resources.ApplyResources(this.flowLayoutPanel_Servers_TypeOfIncoming, "flowLayoutPanel_Servers_TypeOfIncoming");
            this.flowLayoutPanel_Servers_TypeOfIncoming.Name = "flowLayoutPanel_Servers_TypeOfIncoming";
            // 
            // label_Servers_TypeOfServer
            // 
            resources.ApplyResources(this.label_Servers_TypeOfServer, "label_Servers_TypeOfServer");
            this.label_Servers_TypeOfServer.Name = "label_Servers_TypeOfServer";
            this.label_Servers_TypeOfServer.UseCompatibleTextRendering = true;
            // 
            // text_Servers_Type
            // 
            resources.ApplyResources(this.text_Servers_Type, "text_Servers_Type");
            this.text_Servers_Type.Name = "text_Servers_Type";
            this.text_Servers_Type.ReadOnly = true;
            // 
            // check_Servers_ReceivePasswordIsSet
            // 
            resources.ApplyResources(this.check_Servers_ReceivePasswordIsSet, "check_Servers_ReceivePasswordIsSet");
            this.check_Servers_ReceivePasswordIsSet.Name = "check_Servers_ReceivePasswordIsSet";
            this.check_Servers_ReceivePasswordIsSet.UseCompatibleTextRendering = true;
            // 
            // text_Servers_Password
            // 
            resources.ApplyResources(this.text_Servers_Password, "text_Servers_Password");
            this.text_Servers_Password.Name = "text_Servers_Password";
            // 
            // label_Servers_IncomingPassword
            // 
            resources.ApplyResources(this.label_Servers_IncomingPassword, "label_Servers_IncomingPassword");
            this.label_Servers_IncomingPassword.Name = "label_Servers_IncomingPassword";
            this.label_Servers_IncomingPassword.UseCompatibleTextRendering = true;
            // 
            // text_Servers_Login
            // 
            resources.ApplyResources(this.text_Servers_Login, "text_Servers_Login");
            this.text_Servers_Login.Name = "text_Servers_Login";
            // 
            // label_Servers_LoginName
            // 
            resources.ApplyResources(this.label_Servers_LoginName, "label_Servers_LoginName");
            this.label_Servers_LoginName.Name = "label_Servers_LoginName";
            this.label_Servers_LoginName.UseCompatibleTextRendering = true;
            // 
            // text_Servers_IncomingServer
            // 
            resources.ApplyResources(this.text_Servers_IncomingServer, "text_Servers_IncomingServer");
            this.text_Servers_IncomingServer.Name = "text_Servers_IncomingServer";
            // 
            // label_Servers_IncomingServer
            // 
            resources.ApplyResources(this.label_Servers_IncomingServer, "label_Servers_IncomingServer");
            this.label_Servers_IncomingServer.Name = "label_Servers_IncomingServer";
            this.label_Servers_IncomingServer.UseCompatibleTextRendering = true;
            // 
            // tabGeneral
            // 
            this.tabGeneral.Controls.Add(this.check_General_IncludeWhenReceiving);
            this.tabGeneral.Controls.Add(this.group_General_UserInfo);
            this.tabGeneral.Controls.Add(this.text_General_AccountName);
            this.tabGeneral.Controls.Add(this.label_General_AccountName);
            resources.ApplyResources(this.tabGeneral, "tabGeneral");
            this.tabGeneral.Name = "tabGeneral";
            this.tabGeneral.UseVisualStyleBackColor = true;
            // 
            // check_General_IncludeWhenReceiving
            // 
            resources.ApplyResources(this.check_General_IncludeWhenReceiving, "check_General_IncludeWhenReceiving");
            this.check_General_IncludeWhenReceiving.Name = "check_General_IncludeWhenReceiving";
            this.check_General_IncludeWhenReceiving.UseCompatibleTextRendering = true;
            // 
            // group_General_UserInfo
            // 
            this.group_General_UserInfo.Controls.Add(this.text_General_Email);
            this.group_General_UserInfo.Controls.Add(this.label_General_Email);
            this.group_General_UserInfo.Controls.Add(this.text_General_Organization);
            this.group_General_UserInfo.Controls.Add(this.label_General_Organization);
            this.group_General_UserInfo.Controls.Add(this.text_General_UserName);
            this.group_General_UserInfo.Controls.Add(this.label_General_Name);
            resources.ApplyResources(this.group_General_UserInfo, "group_General_UserInfo");
            this.group_General_UserInfo.Name = "group_General_UserInfo";
            this.group_General_UserInfo.TabStop = false;
            this.group_General_UserInfo.UseCompatibleTextRendering = true;
            // 
            // text_General_Email
            // 
            resources.ApplyResources(this.text_General_Email, "text_General_Email");
            this.text_General_Email.Name = "text_General_Email";
            this.text_General_Email.TextChanged += new System.EventHandler(this.text_General_Email_TextChanged);
            this.text_General_Email.Leave += new System.EventHandler(this.text_General_Email_Leave);
            // 
            // label_General_Email
            // 
            resources.ApplyResources(this.label_General_Email, "label_General_Email");
            this.label_General_Email.Name = "label_General_Email";
            this.label_General_Email.UseCompatibleTextRendering = true;
            // 
            // text_General_Organization
            // 
            resources.ApplyResources(this.text_General_Organization, "text_General_Organization");
            this.text_General_Organization.Name = "text_General_Organization";
            // 
            // label_General_Organization
            // 
            resources.ApplyResources(this.label_General_Organization, "label_General_Organization");
            this.label_General_Organization.Name = "label_General_Organization";
            this.label_General_Organization.UseCompatibleTextRendering = true;
            // 
            // text_General_UserName
            // 
            resources.ApplyResources(this.text_General_UserName, "text_General_UserName");
            this.text_General_UserName.Name = "text_General_UserName";
            // 
            // label_General_Name
            // 
            resources.ApplyResources(this.label_General_Name, "label_General_Name");
            this.label_General_Name.Name = "label_General_Name";
            this.label_General_Name.UseCompatibleTextRendering = true;
            // 
            // text_General_AccountName
            // 
            resources.ApplyResources(this.text_General_AccountName, "text_General_AccountName");
            this.text_General_AccountName.Name = "text_General_AccountName";
            // 
            // label_General_AccountName
            // 
            resources.ApplyResources(this.label_General_AccountName, "label_General_AccountName");
            this.label_General_AccountName.Name = "label_General_AccountName";
            this.label_General_AccountName.UseCompatibleTextRendering = true;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabGeneral);
            this.tabControl1.Controls.Add(this.tabServers);
            this.tabControl1.Controls.Add(this.tabAdvanced);
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // formMailAccountDetail
            // 
            this.AcceptButton = this.buttonOk;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.tabControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "formMailAccountDetail";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.formAccountDetail_Load);
            this.tabAdvanced.ResumeLayout(false);
            this.group_Advanced_POP3.ResumeLayout(false);
            this.group_Advanced_POP3.PerformLayout();
            this.flowLayoutPanel_Advanced_RemoveFromServer.ResumeLayout(false);
            this.flowLayoutPanel_Advanced_RemoveFromServer.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numeric_Advanced_RemoveFromServer)).EndInit();
            this.group_Advanced_PortsSSL.ResumeLayout(false);
            this.group_Advanced_PortsSSL.PerformLayout();
            this.tabServers.ResumeLayout(false);
            this.group_Servers_OutgoingServer.ResumeLayout(false);
            this.group_Servers_OutgoingServer.PerformLayout();
            this.group_Servers_IncomingServer.ResumeLayout(false);
            this.group_Servers_IncomingServer.PerformLayout();
            this.flowLayoutPanel_Servers_TypeOfIncoming.ResumeLayout(false);
            this.flowLayoutPanel_Servers_TypeOfIncoming.PerformLayout();
            this.tabGeneral.ResumeLayout(false);
            this.tabGeneral.PerformLayout();
            this.group_General_UserInfo.ResumeLayout(false);
            this.group_General_UserInfo.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

        /// <summary>
        /// Plain field holder for one provider preset, built either from the fixed list or from an
        /// AutoDiscover result.
        /// </summary>
        private class ProviderInfo
        {
            public string ProviderName;
            public string EmailKeyword;
            public AccountType ProviderType;
            public string IncomingServer;
            public int IncomingPort;
            public TlsType IncomingSecurity;
            public bool SetupOutgoingSettings;
            public string OutgoingServer;
            public int OutgoingPort;
            public TlsType OutgoingSecurity;
            public bool SetOutgoingAuthentication;
            public bool SetEmailAsLogin;

            /// <summary>
            /// The parameter order differs from the field order at the end:
            /// setOutgoingAuthentication comes before setEmailAsLogin.
            /// </summary>
            public ProviderInfo(string providerName, string emailKeyword, AccountType providerType, string incomingServer, int incomingPort, TlsType incomingSecurity, bool setupOutgoingSettings, string outgoingServer, int outgoingPort, TlsType outgoingSecurity, bool setOutgoingAuthentication, bool setEmailAsLogin)
            {
                ProviderName = providerName;
                EmailKeyword = emailKeyword;
                ProviderType = providerType;
                IncomingServer = incomingServer;
                IncomingPort = incomingPort;
                IncomingSecurity = incomingSecurity;
                SetupOutgoingSettings = setupOutgoingSettings;
                OutgoingServer = outgoingServer;
                OutgoingPort = outgoingPort;
                OutgoingSecurity = outgoingSecurity;
                SetEmailAsLogin = setEmailAsLogin;
                SetOutgoingAuthentication = setOutgoingAuthentication;
            }
        }

        /// <summary>
        /// Incoming server kind used only to pair presets with the edited account.
        /// </summary>
        public enum AccountType : int
        {
            POP3 = 0,
            Imap = 1,
        }
    }
}
