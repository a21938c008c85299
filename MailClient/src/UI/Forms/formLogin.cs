/*
 * Collects the credentials for one account: the constructor puts the caller's caption in the title
 * bar and the account name in a bold label, the caller may prefill the three properties, and after
 * OK or Cancel, which AcceptButton and CancelButton map to DialogResult, it reads them back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// Asks for the user name and password of an account when none is stored or the server
	/// refused them. Shown modally, also from the worker threads of the protocols.
	/// </summary>
	public class formLogin : Form
	{
		private Label labelAccount;
		private Label labelUserName;
		private TextBox textUserName;
		private Label labelPassword;
		private TextBox textPassword;
		private CheckBox checkSavePassword;
		private Button buttonOk;
		private Button buttonCancel;

		/// <param name="accountName">The account the credentials are for.</param>
		/// <param name="caption">What asks for them, e.g. "POP3 receive".</param>
		public formLogin(string accountName, string caption)
		{
			InitializeComponent();
			this.Text = caption;
			this.labelAccount.Text = accountName;
		}

		public string UserName
		{
			get { return textUserName.Text; }
			// Null becomes an empty string, so the getter gives an empty string rather than null.
			set { textUserName.Text = value ?? string.Empty; }
		}

		public string Password
		{
			get { return textPassword.Text; }
			set { textPassword.Text = value ?? string.Empty; }
		}

		/// <summary>
		/// Whether the password is to be stored with the account.
		/// </summary>
		public bool SavePassword
		{
			get { return checkSavePassword.Checked; }
			set { checkSavePassword.Checked = value; }
		}

		/// <summary>
		/// TopMost keeps the dialog above other windows.
		/// </summary>
		private void InitializeComponent()
		{
			this.labelAccount = new Label();
			this.labelUserName = new Label();
			this.textUserName = new TextBox();
			this.labelPassword = new Label();
			this.textPassword = new TextBox();
			this.checkSavePassword = new CheckBox();
			this.buttonOk = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();
			// 
			// labelAccount
			// 
			this.labelAccount.AutoEllipsis = true;
			this.labelAccount.Font = new Font(this.Font, FontStyle.Bold);
			this.labelAccount.Location = new Point(12, 12);
			this.labelAccount.Size = new Size(296, 18);
			// 
			// labelUserName
			// 
			this.labelUserName.Location = new Point(12, 42);
			this.labelUserName.Size = new Size(90, 18);
			this.labelUserName.Text = "User name:";
			// 
			// textUserName
			// 
			this.textUserName.Location = new Point(108, 39);
			this.textUserName.Size = new Size(200, 20);
			this.textUserName.TabIndex = 0;
			// 
			// labelPassword
			// 
			this.labelPassword.Location = new Point(12, 70);
			this.labelPassword.Size = new Size(90, 18);
			this.labelPassword.Text = "Password:";
			// 
			// textPassword
			// 
			this.textPassword.Location = new Point(108, 67);
			this.textPassword.Size = new Size(200, 20);
			this.textPassword.TabIndex = 1;
			this.textPassword.UseSystemPasswordChar = true;
			// 
			// checkSavePassword
			// 
			this.checkSavePassword.Location = new Point(108, 94);
			this.checkSavePassword.Size = new Size(200, 20);
			this.checkSavePassword.TabIndex = 2;
			this.checkSavePassword.Text = "Save password";
			// 
			// buttonOk
			// 
			this.buttonOk.DialogResult = DialogResult.OK;
			this.buttonOk.Location = new Point(152, 124);
			this.buttonOk.Size = new Size(75, 23);
			this.buttonOk.TabIndex = 3;
			this.buttonOk.Text = "OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(233, 124);
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.TabIndex = 4;
			this.buttonCancel.Text = "Cancel";
			// 
			// formLogin
			// 
			this.AcceptButton = this.buttonOk;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(320, 159);
			this.Controls.AddRange(new Control[] { this.labelAccount, this.labelUserName, this.textUserName, this.labelPassword, this.textPassword, this.checkSavePassword, this.buttonOk, this.buttonCancel });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.TopMost = true;
			this.ResumeLayout(false);
		}
	}
}
