/*
 * Edits the POP3 settings of one Pop3Account on a WinForms options page. The constructor copies
 * host, port, TLS choice, retention options, credentials and the enabled flag from the account
 * into the controls, and subscribes to Configuration.PropertyChanged so the login boxes follow
 * outside edits. ValidateInput and Close with OK must run in that order, because Close parses the
 * port text without checking it. Close always unsubscribes; on OK it compares every control with
 * the stored values and, only when something differs, writes them back and reloads the account.
 * Checkbox and radio handlers enable or disable dependent controls while the page is open.
 */
#region Using statements

using System;
using System.ComponentModel;
using System.Windows.Forms;

using MailClient.Accounts;
using MailClient.Resources;
#endregion

namespace MailClient.Pop3
{
	public class Pop3OptionsControl : OptionsControl
	{
		private IContainer components;
		private GroupBox group_Servers_OutgoingServer;
		private TableLayoutPanel tableLayoutPanel1;
		private TextBox text_Port;
		private ComboBox combo_Security;
		private Label label_Security;
		private Label label_Port;
		private Label label_Host;
		private TextBox text_Host;
		private GroupBox group_Advanced_POP3;
		private FlowLayoutPanel flowLayoutPanel_Advanced_RemoveFromServer;
		private CheckBox check_RemoveFromServer;
		private NumericUpDown numeric_RemoveFromServer;
		private Label label_Advanced_Days;
		private CheckBox check_RemoveWhenDeleted;
		private CheckBox check_LeaveACopy;
		private GroupBox group_Server_Authentication;
		private TableLayoutPanel tableLayoutPanel2;
		private Label label_LoginName;
		private Label label_Password;
		private TextBox text_Password;
		private TextBox text_LoginName;
		private FlowLayoutPanel flowLayoutPanel1;
		private RadioButton radio_UseIdentityCredentials;
		private RadioButton radio_UseAccountCredentials;
		private CheckBox check_EnableService;
		private TableLayoutPanel table_Top;

		/// <summary>
		/// The account whose POP3Configuration is read in the constructor and written in Close; its
		/// Configuration also raises the PropertyChanged events handled here.
		/// </summary>
		private Pop3Account account;

		/// <summary>
		/// Only the designer container is disposed here, and only when disposing is true; the base
		/// call then releases the control itself.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the control tree: three group boxes stacked in table_Top rows 0 to 2, plus the
		/// enable checkbox, with texts, sizes and the four security entries loaded from resources.
		/// Layout is suspended on every container first and resumed at the end, so positions are
		/// computed once. The order of the security entries must match TlsTypeToIndex and
		/// IndexToTlsType. The days box starts with Minimum and Value both set to 1.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(Pop3OptionsControl));
			this.group_Servers_OutgoingServer = new GroupBox();
			this.tableLayoutPanel1 = new TableLayoutPanel();
			this.text_Port = new TextBox();
			this.combo_Security = new ComboBox();
			this.label_Security = new Label();
			this.label_Port = new Label();
			this.label_Host = new Label();
			this.text_Host = new TextBox();
			this.group_Advanced_POP3 = new GroupBox();
			this.flowLayoutPanel_Advanced_RemoveFromServer = new FlowLayoutPanel();
			this.check_RemoveFromServer = new CheckBox();
			this.numeric_RemoveFromServer = new NumericUpDown();
			this.label_Advanced_Days = new Label();
			this.check_RemoveWhenDeleted = new CheckBox();
			this.check_LeaveACopy = new CheckBox();
			this.group_Server_Authentication = new GroupBox();
			this.tableLayoutPanel2 = new TableLayoutPanel();
			this.label_LoginName = new Label();
			this.label_Password = new Label();
			this.text_Password = new TextBox();
			this.text_LoginName = new TextBox();
			this.flowLayoutPanel1 = new FlowLayoutPanel();
			this.radio_UseIdentityCredentials = new RadioButton();
			this.radio_UseAccountCredentials = new RadioButton();
			this.check_EnableService = new CheckBox();
			this.table_Top = new TableLayoutPanel();
			this.group_Servers_OutgoingServer.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.group_Advanced_POP3.SuspendLayout();
			this.flowLayoutPanel_Advanced_RemoveFromServer.SuspendLayout();
			((ISupportInitialize)this.numeric_RemoveFromServer).BeginInit();
			this.group_Server_Authentication.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			this.flowLayoutPanel1.SuspendLayout();
			this.table_Top.SuspendLayout();
			this.SuspendLayout();
			//
			// group_Servers_OutgoingServer
			//
			this.group_Servers_OutgoingServer.Controls.Add(this.tableLayoutPanel1);
			resources.ApplyResources(this.group_Servers_OutgoingServer, "group_Servers_OutgoingServer");
			this.group_Servers_OutgoingServer.Name = "group_Servers_OutgoingServer";
			this.group_Servers_OutgoingServer.TabStop = false;
			this.group_Servers_OutgoingServer.UseCompatibleTextRendering = true;
			//
			// tableLayoutPanel1
			//
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.text_Port, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.combo_Security, 1, 2);
			this.tableLayoutPanel1.Controls.Add(this.label_Security, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.label_Port, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.label_Host, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.text_Host, 1, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			//
			// text_Port
			//
			resources.ApplyResources(this.text_Port, "text_Port");
			this.text_Port.Name = "text_Port";
			this.text_Port.KeyPress += new KeyPressEventHandler(this.text_Port_KeyPress);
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
			// label_Security
			//
			resources.ApplyResources(this.label_Security, "label_Security");
			this.label_Security.Name = "label_Security";
			//
			// label_Port
			//
			resources.ApplyResources(this.label_Port, "label_Port");
			this.label_Port.Name = "label_Port";
			this.label_Port.UseCompatibleTextRendering = true;
			//
			// label_Host
			//
			resources.ApplyResources(this.label_Host, "label_Host");
			this.label_Host.Name = "label_Host";
			this.label_Host.UseCompatibleTextRendering = true;
			//
			// text_Host
			//
			resources.ApplyResources(this.text_Host, "text_Host");
			this.text_Host.Name = "text_Host";
			//
			// group_Advanced_POP3
			//
			resources.ApplyResources(this.group_Advanced_POP3, "group_Advanced_POP3");
			this.group_Advanced_POP3.Controls.Add(this.flowLayoutPanel_Advanced_RemoveFromServer);
			this.group_Advanced_POP3.Controls.Add(this.check_LeaveACopy);
			this.group_Advanced_POP3.Name = "group_Advanced_POP3";
			this.group_Advanced_POP3.TabStop = false;
			this.group_Advanced_POP3.UseCompatibleTextRendering = true;
			//
			// flowLayoutPanel_Advanced_RemoveFromServer
			//
			resources.ApplyResources(this.flowLayoutPanel_Advanced_RemoveFromServer, "flowLayoutPanel_Advanced_RemoveFromServer");
			this.flowLayoutPanel_Advanced_RemoveFromServer.Controls.Add(this.check_RemoveFromServer);
			this.flowLayoutPanel_Advanced_RemoveFromServer.Controls.Add(this.numeric_RemoveFromServer);
			this.flowLayoutPanel_Advanced_RemoveFromServer.Controls.Add(this.label_Advanced_Days);
			this.flowLayoutPanel_Advanced_RemoveFromServer.Controls.Add(this.check_RemoveWhenDeleted);
			this.flowLayoutPanel_Advanced_RemoveFromServer.Name = "flowLayoutPanel_Advanced_RemoveFromServer";
			//
			// check_RemoveFromServer
			//
			resources.ApplyResources(this.check_RemoveFromServer, "check_RemoveFromServer");
			this.check_RemoveFromServer.Name = "check_RemoveFromServer";
			this.check_RemoveFromServer.UseCompatibleTextRendering = true;
			this.check_RemoveFromServer.CheckedChanged += new EventHandler(this.check_RemoveFromServer_CheckedChanged);
			//
			// numeric_RemoveFromServer
			//
			resources.ApplyResources(this.numeric_RemoveFromServer, "numeric_RemoveFromServer");
			this.numeric_RemoveFromServer.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.numeric_RemoveFromServer.Name = "numeric_RemoveFromServer";
			this.numeric_RemoveFromServer.Value = new decimal(new int[] { 1, 0, 0, 0 });
			//
			// label_Advanced_Days
			//
			resources.ApplyResources(this.label_Advanced_Days, "label_Advanced_Days");
			this.flowLayoutPanel_Advanced_RemoveFromServer.SetFlowBreak(this.label_Advanced_Days, true);
			this.label_Advanced_Days.Name = "label_Advanced_Days";
			this.label_Advanced_Days.UseCompatibleTextRendering = true;
			//
			// check_RemoveWhenDeleted
			//
			resources.ApplyResources(this.check_RemoveWhenDeleted, "check_RemoveWhenDeleted");
			this.check_RemoveWhenDeleted.Checked = true;
			this.check_RemoveWhenDeleted.CheckState = CheckState.Checked;
			this.check_RemoveWhenDeleted.Name = "check_RemoveWhenDeleted";
			this.check_RemoveWhenDeleted.UseCompatibleTextRendering = true;
			//
			// check_LeaveACopy
			//
			resources.ApplyResources(this.check_LeaveACopy, "check_LeaveACopy");
			this.check_LeaveACopy.Name = "check_LeaveACopy";
			this.check_LeaveACopy.UseCompatibleTextRendering = true;
			this.check_LeaveACopy.CheckedChanged += new EventHandler(this.check_LeaveACopy_CheckedChanged);
			//
			// group_Server_Authentication
			//
			resources.ApplyResources(this.group_Server_Authentication, "group_Server_Authentication");
			this.group_Server_Authentication.Controls.Add(this.tableLayoutPanel2);
			this.group_Server_Authentication.Controls.Add(this.flowLayoutPanel1);
			this.group_Server_Authentication.Name = "group_Server_Authentication";
			this.group_Server_Authentication.TabStop = false;
			//
			// tableLayoutPanel2
			//
			resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
			this.tableLayoutPanel2.Controls.Add(this.label_LoginName, 0, 0);
			this.tableLayoutPanel2.Controls.Add(this.label_Password, 0, 1);
			this.tableLayoutPanel2.Controls.Add(this.text_Password, 1, 1);
			this.tableLayoutPanel2.Controls.Add(this.text_LoginName, 1, 0);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			//
			// label_LoginName
			//
			resources.ApplyResources(this.label_LoginName, "label_LoginName");
			this.label_LoginName.Name = "label_LoginName";
			this.label_LoginName.UseCompatibleTextRendering = true;
			//
			// label_Password
			//
			resources.ApplyResources(this.label_Password, "label_Password");
			this.label_Password.Name = "label_Password";
			this.label_Password.UseCompatibleTextRendering = true;
			//
			// text_Password
			//
			resources.ApplyResources(this.text_Password, "text_Password");
			this.text_Password.Name = "text_Password";
			//
			// text_LoginName
			//
			resources.ApplyResources(this.text_LoginName, "text_LoginName");
			this.text_LoginName.Name = "text_LoginName";
			//
			// flowLayoutPanel1
			//
			resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
			this.flowLayoutPanel1.Controls.Add(this.radio_UseIdentityCredentials);
			this.flowLayoutPanel1.Controls.Add(this.radio_UseAccountCredentials);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			//
			// radio_UseIdentityCredentials
			//
			resources.ApplyResources(this.radio_UseIdentityCredentials, "radio_UseIdentityCredentials");
			this.flowLayoutPanel1.SetFlowBreak(this.radio_UseIdentityCredentials, true);
			this.radio_UseIdentityCredentials.Name = "radio_UseIdentityCredentials";
			this.radio_UseIdentityCredentials.TabStop = true;
			this.radio_UseIdentityCredentials.UseVisualStyleBackColor = true;
			this.radio_UseIdentityCredentials.CheckedChanged += new EventHandler(this.radio_Authentication_CheckChanged);
			//
			// radio_UseAccountCredentials
			//
			resources.ApplyResources(this.radio_UseAccountCredentials, "radio_UseAccountCredentials");
			this.flowLayoutPanel1.SetFlowBreak(this.radio_UseAccountCredentials, true);
			this.radio_UseAccountCredentials.Name = "radio_UseAccountCredentials";
			this.radio_UseAccountCredentials.TabStop = true;
			this.radio_UseAccountCredentials.UseVisualStyleBackColor = true;
			this.radio_UseAccountCredentials.CheckedChanged += new EventHandler(this.radio_Authentication_CheckChanged);
			//
			// check_EnableService
			//
			resources.ApplyResources(this.check_EnableService, "check_EnableService");
			this.check_EnableService.Name = "check_EnableService";
			this.check_EnableService.UseVisualStyleBackColor = true;
			this.check_EnableService.CheckedChanged += new EventHandler(this.check_EnableService_CheckedChanged);
			//
			// table_Top
			//
			resources.ApplyResources(this.table_Top, "table_Top");
			this.table_Top.Controls.Add(this.group_Servers_OutgoingServer, 0, 0);
			this.table_Top.Controls.Add(this.group_Advanced_POP3, 0, 1);
			this.table_Top.Controls.Add(this.group_Server_Authentication, 0, 2);
			this.table_Top.Name = "table_Top";
			//
			// Pop3OptionsControl
			//
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.table_Top);
			this.Controls.Add(this.check_EnableService);
			this.Name = "Pop3OptionsControl";
			this.group_Servers_OutgoingServer.ResumeLayout(false);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.group_Advanced_POP3.ResumeLayout(false);
			this.group_Advanced_POP3.PerformLayout();
			this.flowLayoutPanel_Advanced_RemoveFromServer.ResumeLayout(false);
			this.flowLayoutPanel_Advanced_RemoveFromServer.PerformLayout();
			((ISupportInitialize)this.numeric_RemoveFromServer).EndInit();
			this.group_Server_Authentication.ResumeLayout(false);
			this.group_Server_Authentication.PerformLayout();
			this.tableLayoutPanel2.ResumeLayout(false);
			this.tableLayoutPanel2.PerformLayout();
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.PerformLayout();
			this.table_Top.ResumeLayout(false);
			this.table_Top.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		public Pop3OptionsControl(Pop3Account account)
		{
			// InitializeComponent must run first because every following line writes to the
			// controls it creates; a null account throws at the subscription below.
			InitializeComponent();
			
		    this.account = account;
		    account.Configuration.PropertyChanged += Configuration_PropertyChanged;

			text_Host.Text = account.POP3Configuration.Host;
			text_Port.Text = account.POP3Configuration.Port.ToString();
			// The stored TLS value goes through TlsTypeToIndex so the drop-down shows the matching
			// entry; for example, UseTlsAlways selects entry 2.
			combo_Security.SelectedIndex = TlsTypeToIndex(account.POP3Configuration.SSL);

			// Setting this to true raises check_LeaveACopy_CheckedChanged, which enables both
			// removal checkboxes.
			check_LeaveACopy.Checked = account.POP3Configuration.LeaveMessagesOnServer;
			check_RemoveWhenDeleted.Checked = account.POP3Configuration.RemoveWhenDeleted;

			// Zero or less means no timed removal. The box's Minimum is 1, and a lower Value would
			// throw, so it is reset to 1 and the checkbox cleared.
			if (account.POP3Configuration.DeleteMessageInDays <= 0)
			{
				numeric_RemoveFromServer.Value = 1;
				check_RemoveFromServer.Checked = false;
			}
			else
			{
				numeric_RemoveFromServer.Value = account.POP3Configuration.DeleteMessageInDays;
				// Checking the box raises check_RemoveFromServer_CheckedChanged, which enables the
				// day count.
				check_RemoveFromServer.Checked = true;
			}

			// A value outside these two checks neither radio, and Close then saves
			// UseAccountDefaults.
			switch (account.POP3Configuration.AccountCredentialsModel)
			{
				case CredentialsModelTypes.UseBindingAccount:
					// Checking a radio raises radio_Authentication_CheckChanged, so the login
					// boxes are enabled only for account credentials.
					radio_UseIdentityCredentials.Checked = true;
					break;

				case CredentialsModelTypes.UseAccountDefaults:
					radio_UseAccountCredentials.Checked = true;
					break;
			}

			text_LoginName.Text = account.POP3Configuration.Username;
			text_Password.Text = account.POP3Configuration.Password;
			
			check_EnableService.Checked = account.Configuration.Enabled;
			
			// Setting Checked raises CheckedChanged only on a real change, so the groups are set
			// here for the unchecked case too.
			refreshEnable();
		}

	    /// <summary>
	    /// This keeps the login boxes in step with Username and Password changed elsewhere while
	    /// the page is open.
	    /// </summary>
	    void Configuration_PropertyChanged(object sender, PropertyChangedEventArgs e)
	    {
	        // Other property names are ignored. The boxes are refilled from account.Configuration,
	        // while the constructor read POP3Configuration.
	        if (e.PropertyName.Equals("Username"))
	        {
	            text_LoginName.Text = account.Configuration.Username;
	        }
	        else if (e.PropertyName.Equals("Password"))
	        {
	            text_Password.Text = account.Configuration.Password;
	        }
	    }

	    /// <summary>
	    /// Runs for every dialog result, and only OK saves anything.
	    /// </summary>
	    public override void Close(DialogResult result)
		{
			// unsubscribe configuration change
			account.Configuration.PropertyChanged -= Configuration_PropertyChanged;

            if (result == DialogResult.OK)
            {
                // Convert.ToInt32 throws on empty text or a number above Int32.MaxValue, so the
                // port text must already have passed ValidateInput.
                var port = Convert.ToInt32(text_Port.Text);
                var security = IndexToTlsType(combo_Security.SelectedIndex);
                var credentialsMode = radio_UseIdentityCredentials.Checked ? CredentialsModelTypes.UseBindingAccount : CredentialsModelTypes.UseAccountDefaults;

                // Nothing is written and the account is not reconnected unless some field,
                // including the enabled flag, differs from the stored values.
                var changed = (account.POP3Configuration.Host != text_Host.Text) ||
                              (account.POP3Configuration.Port != port) ||
                              (account.POP3Configuration.SSL != security) ||
                              (account.POP3Configuration.LeaveMessagesOnServer != check_LeaveACopy.Checked) ||
                              (account.POP3Configuration.RemoveWhenDeleted != check_RemoveWhenDeleted.Checked) ||
                              (account.POP3Configuration.DeleteMessageInDays == 0 && check_RemoveFromServer.Checked) ||
                              (account.POP3Configuration.DeleteMessageInDays > 0 && !check_RemoveFromServer.Checked) ||
                              (check_RemoveFromServer.Checked && account.POP3Configuration.DeleteMessageInDays != (int)numeric_RemoveFromServer.Value) ||
                              (account.POP3Configuration.AccountCredentialsModel != credentialsMode) ||
                              (account.POP3Configuration.Username != text_LoginName.Text) ||
                              (account.POP3Configuration.Password != text_Password.Text) ||
                              (account.POP3Configuration.PasswordIsSet != !string.IsNullOrEmpty(text_Password.Text)) ||
                              !(account.Configuration.Enabled == check_EnableService.Checked);

                // Worked cases for the removal days: stored 7 with the box checked at 7 adds no
                // change; checked at 10, or unchecked, counts as a change; stored -1 with the box
                // unchecked adds none, but checked at any value counts.
                if (changed)
                {
                    account.POP3Configuration.Host = text_Host.Text;
                    account.POP3Configuration.Port = Convert.ToInt32(text_Port.Text);
                    account.POP3Configuration.SSL = IndexToTlsType(combo_Security.SelectedIndex);
                    account.POP3Configuration.AccountCredentialsModel = credentialsMode;

                    account.POP3Configuration.LeaveMessagesOnServer = check_LeaveACopy.Checked;
                    account.POP3Configuration.RemoveWhenDeleted = check_RemoveWhenDeleted.Checked;

                    // -1 is stored when timed removal is off.
                    account.POP3Configuration.DeleteMessageInDays = check_RemoveFromServer.Checked ? (int)numeric_RemoveFromServer.Value : -1;

                    account.POP3Configuration.Username = text_LoginName.Text;
                    account.POP3Configuration.Password = text_Password.Text;
                    // PasswordIsSet follows the password box: an empty box clears it.
                    account.POP3Configuration.PasswordIsSet = !string.IsNullOrEmpty(text_Password.Text);

                    // The enabled flag is written like the other fields, so turning the service
                    // off also saves whatever the disabled groups hold.
                    account.Configuration.Enabled = check_EnableService.Checked;
                    

                    // The account is taken offline before Unload and brought online after Load
                    // only if the manager is online and its binding account is allowed. Otherwise
                    // it stays offline until something else connects it.
                    if (AccountManager.Instance.Online)
                    {
                        account.GoOffline();
                    }
                    // Unload and Load run in this order whatever the online state; only the
                    // offline and online steps depend on it.
                    account.Unload();
                    account.Load();
                    if (AccountManager.Instance.Online)
                    {
                        // Permission to log in is checked on the account that
                        // GetBindingMailAccount returns for this account, not on the account
                        // itself.
                        var accountToLogin = MailClient.Utils.Accounts.GetBindingMailAccount(account);
                        if (AccountManager.Instance.TryAllowAccount(accountToLogin))
                        {
                            account.GoOnline();
                        }
                    }
                }
            }
		}
		
		/// <summary>
		/// Only the port is checked. It must parse as Int32, so empty text or a value above
		/// 2147483647 fails, while 0 or any digit string in range passes. On failure an error box
		/// is shown and focus moves to the port box.
		/// </summary>
		public override bool ValidateInput()
		{
			int port;
			if (!Int32.TryParse(text_Port.Text, out port))
			{
				MessageBox.Show(
					Resources.UI.Forms.IncomingPortMustBeNumerical,
					Resources.UI.Forms.ErrorTitle,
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
			// Only digits and Backspace are accepted as typed characters. The text can still be
			// empty or too long for Int32, which ValidateInput reports.
			if  ((e.KeyChar < '0' || e.KeyChar > '9') && e.KeyChar != (char)Keys.Back)
			{
				e.Handled = true;
			}
		}
		
		/// <summary>
		/// Keeping no copy disables both removal options, but their checked state is kept and Close
		/// still saves it.
		/// </summary>
		private void check_LeaveACopy_CheckedChanged(object sender, EventArgs e)
		{
			check_RemoveFromServer.Enabled = check_LeaveACopy.Checked;
			check_RemoveWhenDeleted.Enabled = check_LeaveACopy.Checked;
		}
		
		/// <summary>
		/// Both radios share this handler, so it runs for the one turning off and for the one
		/// turning on. It reads radio_UseAccountCredentials directly, so both calls give the same
		/// result.
		/// </summary>
		private void radio_Authentication_CheckChanged(object sender, EventArgs e)
		{
			text_LoginName.Enabled = radio_UseAccountCredentials.Checked;
			text_Password.Enabled = radio_UseAccountCredentials.Checked;
		}
		
		/// <summary>
		/// Maps a stored TlsType to a combo index that follows the order of the resource items.
		/// </summary>
		private int TlsTypeToIndex(TlsType type)
		{
			switch (type)
			{
				case TlsType.NoTls: return 0;
				case TlsType.UseTlsIfAvailable: return 1;
				case TlsType.UseTlsAlways: return 2;
				case TlsType.UseTlsOnSpecialPort: return 3;
				// Both TLS-on-port values map to entry 3, but IndexToTlsType turns 3 back into
				// UseTlsOnSpecialPort only, so saving an account set to UseTlsLegacy stores
				// UseTlsOnSpecialPort.
				case TlsType.UseTlsLegacy: return 3;
			}
			// Unknown TLS values show as the first entry.
			return 0;
		}
		
		/// <summary>
		/// The inverse of TlsTypeToIndex for indices 0 to 3; it is used when comparing and when
		/// saving in Close.
		/// </summary>
		private TlsType IndexToTlsType(int index)
		{
			switch (index)
			{
				case 0: return TlsType.NoTls;
				case 1: return TlsType.UseTlsIfAvailable;
				case 2: return TlsType.UseTlsAlways;
				case 3: return TlsType.UseTlsOnSpecialPort;
			}
			// Any index other than 0 to 3, including -1 with no selection, becomes NoTls.
			return TlsType.NoTls;
		}
		
		/// <summary>
		/// The day count can be edited only while timed removal is checked. Otherwise Close ignores
		/// its value and stores -1.
		/// </summary>
		void check_RemoveFromServer_CheckedChanged(object sender, EventArgs e)
		{
			numeric_RemoveFromServer.Enabled = check_RemoveFromServer.Checked;
		}
		
		private void check_EnableService_CheckedChanged(object sender, EventArgs e)
		{
			refreshEnable();
		}
		
		/// <summary>
		/// Enables or disables all three groups together, and with them their child controls.
		/// check_EnableService sits outside the groups, so it stays usable and the service can be
		/// switched back on.
		/// </summary>
		private void refreshEnable() 
		{
			group_Advanced_POP3.Enabled = this.check_EnableService.Checked;
			group_Server_Authentication.Enabled = this.check_EnableService.Checked;
			group_Servers_OutgoingServer.Enabled = this.check_EnableService.Checked;
		}
		
		/// <summary>
		/// Reports the checkbox on screen, not the saved Configuration.Enabled, so it reflects
		/// unsaved edits.
		/// </summary>
		public override bool IsEnabled() {
			return check_EnableService.Checked;
		}
	}
}
