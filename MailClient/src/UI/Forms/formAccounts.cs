using System;
using System.Drawing;
using System.Windows.Forms;
using MailClient.Accounts;
using MailClient.CalDav;
using MailClient.CalDav.Db;
using MailClient.IM;
using MailClient.Imap.Db;
using MailClient.Jabber.Db;
using MailClient.Pop3.Db;
using MailClient.Smtp.Db;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// The accounts of the profile (but the "Local" one, which keeps the local folders): a mail
	/// identity with the POP3 or IMAP account it receives with and the SMTP account it sends
	/// with, and the accounts bound to an identity (CalDAV, ...). Add asks for the kind
	/// (formNewAccount) and opens the settings of the new account; Properties opens the settings
	/// of the selected one (formMailAccountDetail for a mail identity, the account's own options
	/// panel otherwise); Remove takes an account out of the profile.
	/// </summary>
	public class formAccounts : Form
	{
		private ListView listAccounts;
		private Button buttonAdd;
		private Button buttonProperties;
		private Button buttonRemove;
		private Button buttonClose;

		public formAccounts()
		{
			InitializeComponent();
			fillList();
		}

		/// <summary>
		/// Opens the accounts window; with an account, its settings open over it.
		/// </summary>
		public static void ShowAccountProperties(IAccount account)
		{
			using (formAccounts form = new formAccounts())
			{
				if (account != null)
				{
					form.select(account);
					form.Shown += delegate { form.showProperties(account); };
				}
				form.ShowDialog(Form.ActiveForm);
			}
		}

		private IAccount selectedAccount
		{
			get { return listAccounts.SelectedItems.Count == 0 ? null : (IAccount)listAccounts.SelectedItems[0].Tag; }
		}

		private void fillList()
		{
			IAccount selected = selectedAccount;
			MailAccount local = AccountManager.Instance.DefaultLocalAccount;

			listAccounts.BeginUpdate();
			listAccounts.Items.Clear();
			foreach (IAccount account in AccountManager.Instance.LocalAccounts)
			{
				if (account == local)
					continue;
				IBindableAccount bindable = account as IBindableAccount;
				string identity = bindable != null && bindable.BindingAccount != null ? bindable.BindingAccount.Configuration.AccountName : String.Empty;
				ListViewItem row = new ListViewItem(new string[] { account.Configuration.AccountName, account.ReadableAccountType, identity, account.Enabled ? "Yes" : "No" });
				row.Tag = account;
				listAccounts.Items.Add(row);
			}
			listAccounts.EndUpdate();

			if (selected != null)
				select(selected);
			refreshEnabled();
		}

		private void select(IAccount account)
		{
			foreach (ListViewItem row in listAccounts.Items)
				row.Selected = row.Tag == account;
		}

		private void refreshEnabled()
		{
			buttonProperties.Enabled = buttonRemove.Enabled = selectedAccount != null;
		}

		#region Add

		private void buttonAdd_Click(object sender, EventArgs e)
		{
			formNewAccount.AccountType type;
			using (formNewAccount form = new formNewAccount())
			{
				if (form.ShowDialog(this) != DialogResult.OK)
					return;
				type = form.SelectedAccountType;
			}

			IAccount added = type == formNewAccount.AccountType.CalDav ? addCalDavAccount() :
				type == formNewAccount.AccountType.Jabber ? addJabberAccount() : addMailAccount(type);
			fillList();
			if (added != null)
				select(added);
		}

		/// <summary>
		/// A new mail identity with a POP3 or IMAP account to receive and an SMTP account to send,
		/// set up in formMailAccountDetail; it is stored when that closes with OK.
		/// </summary>
		private IAccount addMailAccount(formNewAccount.AccountType type)
		{
			string name = "New account";
			MailAccountConfiguration mailConfiguration = new MailAccountConfiguration(name, String.Empty, String.Empty, String.Empty,
				String.Empty, String.Empty, false, true);
			MailAccount mailAccount = (MailAccount)mailConfiguration.Account;

			AccountConfiguration receive;
			if (type == formNewAccount.AccountType.Imap)
				receive = new ImapAccountConfiguration(name, String.Empty, String.Empty, false, true, String.Empty, 143,
					TlsType.UseTlsIfAvailable, CredentialsModelTypes.UseBindingAccount, new NotificationSettingCollection());
			else
				receive = new Pop3AccountConfiguration(name, String.Empty, String.Empty, false, true, String.Empty, 110,
					TlsType.UseTlsIfAvailable, CredentialsModelTypes.UseBindingAccount, true, -1, false, new NotificationSettingCollection());
			mailConfiguration.AddAccount((IBindableAccount)receive.Account);

			SmtpAccountConfiguration send = new SmtpAccountConfiguration(name, String.Empty, String.Empty, false, true, String.Empty, 25,
				TlsType.UseTlsIfAvailable, CredentialsModelTypes.UseBindingAccount);
			mailConfiguration.AddAccount((IBindableAccount)send.Account);

			using (formMailAccountDetail form = new formMailAccountDetail(mailAccount))
			{
				if (form.ShowDialog(this) != DialogResult.OK)
					return null;
			}

			AccountManager.Instance.Add(mailAccount);
			return mailAccount;
		}

		/// <summary>
		/// A new CalDAV account, bound to the mail identity selected in the list (else to the
		/// "Local" one) for its logon; it is stored first, since its options panel reloads it, and
		/// taken out again when the panel is cancelled.
		/// </summary>
		private IAccount addCalDavAccount()
		{
			MailAccount identity = selectedAccount as MailAccount ?? AccountManager.Instance.DefaultLocalAccount;
			CalDavAccountConfiguration configuration = new CalDavAccountConfiguration("CalDAV", String.Empty, String.Empty, false, true,
				String.Empty, CredentialsModelTypes.UseAccountDefaults, new NotificationSettingCollection());
			CalDavAccount account = (CalDavAccount)configuration.Account;

			AccountManager.Instance.Add(account);
			identity.MailConfiguration.AddAccount(account);

			if (showOptions(account) != DialogResult.OK)
			{
				remove(account);
				return null;
			}
			return account;
		}

		/// <summary>
		/// A new Jabber account (JID, password, server and port) set up in its options panel; it
		/// is stored, and goes online, when the panel closes with OK.
		/// </summary>
		private IAccount addJabberAccount()
		{
			JabberAccountConfiguration configuration = new JabberAccountConfiguration(String.Empty, String.Empty, String.Empty, false, true,
				String.Empty, 5222, false, true, OnlineStatus.Online, CredentialsModelTypes.UseAccountDefaults, new NotificationSettingCollection());
			IAccount account = configuration.Account;
			if (showOptions(account) != DialogResult.OK)
				return null;

			// Named by its address, as the providers name the accounts they make.
			configuration.AccountName = configuration.Username;
			AccountManager.Instance.Add(account);
			return account;
		}

		#endregion

		#region Properties

		private void showProperties(IAccount account)
		{
			MailAccount mailAccount = account as MailAccount;
			if (mailAccount != null)
			{
				using (formMailAccountDetail form = new formMailAccountDetail(mailAccount))
					form.ShowDialog(this);
			}
			else
			{
				showOptions(account);
			}
			fillList();
		}

		/// <summary>
		/// The account's own options panel in a dialog: OK is taken when the panel accepts its
		/// input, and the panel is told how the dialog closed (it writes the settings on OK).
		/// </summary>
		private DialogResult showOptions(IAccount account)
		{
			Accounts.OptionsControl options = account.CreateOptionsControl();
			if (options == null)
				return DialogResult.Cancel;

			using (Form form = new Form())
			{
				Button ok = new Button();
				Button cancel = new Button();
				ok.Text = "OK";
				ok.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
				cancel.Text = "Cancel";
				cancel.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
				cancel.DialogResult = DialogResult.Cancel;
				ok.Click += delegate
				{
					if (options.ValidateInput())
						form.DialogResult = DialogResult.OK;
				};

				options.Location = new Point(8, 8);
				form.ClientSize = new Size(Math.Max(options.Width + 16, 300), options.Height + 52);
				ok.SetBounds(form.ClientSize.Width - 170, form.ClientSize.Height - 33, 75, 23);
				cancel.SetBounds(form.ClientSize.Width - 87, form.ClientSize.Height - 33, 75, 23);
				form.Controls.Add(options);
				form.Controls.Add(ok);
				form.Controls.Add(cancel);
				form.AcceptButton = ok;
				form.CancelButton = cancel;
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.MaximizeBox = false;
				form.MinimizeBox = false;
				form.ShowInTaskbar = false;
				form.StartPosition = FormStartPosition.CenterScreen;
				form.Text = account.Configuration.AccountName + " - " + account.ReadableAccountType;

				DialogResult result = form.ShowDialog(this);
				options.Close(result);
				return result;
			}
		}

		#endregion

		#region Remove

		private void buttonRemove_Click(object sender, EventArgs e)
		{
			IAccount account = selectedAccount;
			if (account == null)
				return;
			if (MessageBox.Show(this, String.Format("Remove the account \"{0}\" from this profile?", account.Configuration.AccountName),
				this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
				return;
			remove(account);
			fillList();
		}

		/// <summary>
		/// Takes the account offline and out of the profile (its row stays, marked deleted); a
		/// mail identity takes the accounts bound to it along, and a bound account leaves its
		/// identity.
		/// </summary>
		private static void remove(IAccount account)
		{
			IBindingAccount binding = account as IBindingAccount;
			if (binding != null)
			{
				foreach (IBindableAccount bound in new System.Collections.Generic.List<IBindableAccount>(binding.Accounts))
					remove(bound);
			}

			IBindableAccount bindable = account as IBindableAccount;
			if (bindable != null && bindable.BindingAccount != null)
				((IBindingAccountConfiguration)bindable.BindingAccount.Configuration).RemoveAccount(bindable);

			account.GoOffline();
			account.Unload();
			((AccountConfiguration)account.Configuration).Deleted = true;
		}

		#endregion

		private void InitializeComponent()
		{
			this.listAccounts = new ListView();
			this.buttonAdd = new Button();
			this.buttonProperties = new Button();
			this.buttonRemove = new Button();
			this.buttonClose = new Button();
			this.SuspendLayout();

			this.listAccounts.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
			this.listAccounts.FullRowSelect = true;
			this.listAccounts.HideSelection = false;
			this.listAccounts.MultiSelect = false;
			this.listAccounts.View = View.Details;
			this.listAccounts.Columns.Add("Account", 160);
			this.listAccounts.Columns.Add("Type", 80);
			this.listAccounts.Columns.Add("Identity", 120);
			this.listAccounts.Columns.Add("Enabled", 60);
			this.listAccounts.Location = new Point(12, 12);
			this.listAccounts.Size = new Size(440, 260);
			this.listAccounts.Name = "listAccounts";
			this.listAccounts.SelectedIndexChanged += delegate { refreshEnabled(); };
			this.listAccounts.DoubleClick += delegate { if (selectedAccount != null) showProperties(selectedAccount); };

			this.buttonAdd.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.buttonAdd.Location = new Point(462, 12);
			this.buttonAdd.Size = new Size(90, 23);
			this.buttonAdd.Name = "buttonAdd";
			this.buttonAdd.Text = "&Add...";
			this.buttonAdd.Click += buttonAdd_Click;

			this.buttonProperties.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.buttonProperties.Location = new Point(462, 41);
			this.buttonProperties.Size = new Size(90, 23);
			this.buttonProperties.Name = "buttonProperties";
			this.buttonProperties.Text = "&Properties...";
			this.buttonProperties.Click += delegate { showProperties(selectedAccount); };

			this.buttonRemove.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.buttonRemove.Location = new Point(462, 70);
			this.buttonRemove.Size = new Size(90, 23);
			this.buttonRemove.Name = "buttonRemove";
			this.buttonRemove.Text = "&Remove";
			this.buttonRemove.Click += buttonRemove_Click;

			this.buttonClose.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
			this.buttonClose.DialogResult = DialogResult.Cancel;
			this.buttonClose.Location = new Point(462, 249);
			this.buttonClose.Size = new Size(90, 23);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Text = "Close";

			this.CancelButton = this.buttonClose;
			this.ClientSize = new Size(564, 284);
			this.Controls.Add(this.listAccounts);
			this.Controls.Add(this.buttonAdd);
			this.Controls.Add(this.buttonProperties);
			this.Controls.Add(this.buttonRemove);
			this.Controls.Add(this.buttonClose);
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Name = "formAccounts";
			this.Text = "Accounts";
			this.ResumeLayout(false);
		}
	}
}
