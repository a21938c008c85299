/*
 * Modal dialog that chooses how the outgoing server logs on: either by reusing the incoming server
 * settings or with a user name and password typed into the logon group. The constructor fills the
 * controls from the caller's values, the OK handler copies them into private fields, and the
 * read-only properties return those fields, so callers should read them after the dialog closes
 * with OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Timers;
using System.Windows.Forms;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// Dialog that collects the logon settings for the outgoing server.
	/// </summary>
	public class formOutgoingAuthentication : Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private IContainer components;
		private Button buttonOk;
		private Button buttonCancel;
		private GroupBox groupLogon;
		private TextBox textPassword;
		private Label labelPassword;
		private TextBox textUserName;
		private Label labelUserName;
		private CheckBox checkSavePassword;
		private RadioButton radioUseIncomingSettings;
		private RadioButton radioLogOnUsing;
		/// <summary>
		/// Dialog results: they hold the values from the OK click, or the constructor's values if
		/// OK was never clicked.
		/// </summary>
		private string filledUserName;
		private string filledPassword;
		private bool savePassword;
		private MailClient.Accounts.CredentialsModelTypes credentialsModel;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Disposes the designer component container, if there is one, before the base form is
			// disposed.
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(formOutgoingAuthentication));
			this.buttonOk = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.groupLogon = new System.Windows.Forms.GroupBox();
			this.checkSavePassword = new System.Windows.Forms.CheckBox();
			this.textPassword = new System.Windows.Forms.TextBox();
			this.labelPassword = new System.Windows.Forms.Label();
			this.textUserName = new System.Windows.Forms.TextBox();
			this.labelUserName = new System.Windows.Forms.Label();
			this.radioUseIncomingSettings = new System.Windows.Forms.RadioButton();
			this.radioLogOnUsing = new System.Windows.Forms.RadioButton();
			this.groupLogon.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonOk
			// 
			this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			resources.ApplyResources(this.buttonOk, "buttonOk");
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Click += new System.EventHandler(this.button1_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// groupLogon
			// 
			this.groupLogon.Controls.Add(this.checkSavePassword);
			this.groupLogon.Controls.Add(this.textPassword);
			this.groupLogon.Controls.Add(this.labelPassword);
			this.groupLogon.Controls.Add(this.textUserName);
			this.groupLogon.Controls.Add(this.labelUserName);
			resources.ApplyResources(this.groupLogon, "groupLogon");
			this.groupLogon.Name = "groupLogon";
			this.groupLogon.TabStop = false;
			// 
			// checkSavePassword
			// 
			resources.ApplyResources(this.checkSavePassword, "checkSavePassword");
			this.checkSavePassword.Name = "checkSavePassword";
			this.checkSavePassword.UseVisualStyleBackColor = true;
			// 
			// textPassword
			// 
			resources.ApplyResources(this.textPassword, "textPassword");
			this.textPassword.Name = "textPassword";
			// 
			// labelPassword
			// 
			resources.ApplyResources(this.labelPassword, "labelPassword");
			this.labelPassword.Name = "labelPassword";
			// 
			// textUserName
			// 
			resources.ApplyResources(this.textUserName, "textUserName");
			this.textUserName.Name = "textUserName";
			// 
			// labelUserName
			// 
			resources.ApplyResources(this.labelUserName, "labelUserName");
			this.labelUserName.Name = "labelUserName";
			// 
			// radioUseIncomingSettings
			// 
			resources.ApplyResources(this.radioUseIncomingSettings, "radioUseIncomingSettings");
			this.radioUseIncomingSettings.Checked = true;
			this.radioUseIncomingSettings.Name = "radioUseIncomingSettings";
			this.radioUseIncomingSettings.TabStop = true;
			this.radioUseIncomingSettings.UseVisualStyleBackColor = true;
			this.radioUseIncomingSettings.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);
			// 
			// radioLogOnUsing
			// 
			resources.ApplyResources(this.radioLogOnUsing, "radioLogOnUsing");
			this.radioLogOnUsing.Name = "radioLogOnUsing";
			this.radioLogOnUsing.UseVisualStyleBackColor = true;
			this.radioLogOnUsing.CheckedChanged += new System.EventHandler(this.radioButton2_CheckedChanged);
			// 
			// formOutgoingAuthentication
			// 
			this.AcceptButton = this.buttonOk;
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.SystemColors.Control;
			this.CancelButton = this.buttonCancel;
			this.Controls.Add(this.radioLogOnUsing);
			this.Controls.Add(this.radioUseIncomingSettings);
			this.Controls.Add(this.groupLogon);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOk);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "formOutgoingAuthentication";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Load += new System.EventHandler(this.formNewCategory_Load);
			this.groupLogon.ResumeLayout(false);
			this.groupLogon.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		public string UserName
		{
			get { return filledUserName; }
		}

		public string Password
		{
			get { return filledPassword; }
		}

		public bool SavePassword
		{
			get { return savePassword; }
		}

		public MailClient.Accounts.CredentialsModelTypes CredentialsModel
		{
			get { return credentialsModel; }
		}

		public formOutgoingAuthentication( string username, string password, bool savepassword, MailClient.Accounts.CredentialsModelTypes credentialsModel)
		{
			InitializeComponent();

			// Starts empty, so UserName and Password return empty strings unless OK is clicked,
			// even when the text boxes were prefilled.
			filledUserName = "";
			filledPassword = "";
			savePassword = savepassword;
			this.credentialsModel = credentialsModel;

			// UseAccountDefaults maps to the "log on using" radio; every other model selects the
			// incoming-settings radio, and the OK handler applies the reverse mapping.
			if (credentialsModel == MailClient.Accounts.CredentialsModelTypes.UseAccountDefaults)
			{
				radioLogOnUsing.Checked = true;
			}
			else
			{
				radioUseIncomingSettings.Checked = true;
			}
			
			checkSavePassword.Checked = savePassword;

			// The password is filled in only when a user name is supplied.
			if (!String.IsNullOrEmpty(username))
			{
				textUserName.Text = username;
				textPassword.Text = password;
			}
		}

		/// <summary>
		/// OK handler: the button's DialogResult closes the form after this handler runs, so these
		/// values are in place when the caller reads the properties.
		/// </summary>
		private void button1_Click(object sender, EventArgs e)
		{
			filledUserName = textUserName.Text;
			filledPassword = textPassword.Text;
			savePassword = checkSavePassword.Checked;

			if (radioUseIncomingSettings.Checked)
			{
				credentialsModel = MailClient.Accounts.CredentialsModelTypes.UseBindingAccount;
			}
			else
			{
				credentialsModel = MailClient.Accounts.CredentialsModelTypes.UseAccountDefaults;
			}
		}

		private void formNewCategory_Load(object sender, EventArgs e)
		{

		}

		private void label1_Click(object sender, EventArgs e)
		{

		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Runs on every checked change of the "log on using" radio and enables the logon group
		/// each time.
		/// </summary>
		private void radioButton2_CheckedChanged(object sender, EventArgs e)
		{
			groupLogon.Enabled = true;
		}

		/// <summary>
		/// Runs on every checked change of the incoming-settings radio and disables the logon group
		/// each time.
		/// </summary>
		private void radioButton1_CheckedChanged(object sender, EventArgs e)
		{
			groupLogon.Enabled = false;
		}
	}
}
