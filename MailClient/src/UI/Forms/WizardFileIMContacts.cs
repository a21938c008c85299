/*
 * Shows a two-page wizard that lists Jabber roster entries not yet stored as an IM entry in any
 * contact folder other than their own account's folder. For each entry the user chooses to create
 * a new contact, ignore it, or pair it with an existing contact. loadContacts takes a snapshot of
 * the fallback mail account's contacts and fills the profile combo and the grid.
 * comboProfiles_SelectedIndexChanged rebuilds only the grid, for one account or for all of them,
 * filtered by the show-ignored checkbox. Each grid row has a WizardGUIContact at the same index in
 * guiContacts, and dgvContact_CellValueChanged copies the chosen action into its flags and
 * revalidates the page. Next on the first page is refused while a pair choice is missing, and Next
 * on the finish page writes the new contacts, the added IM entries and each account's ignore list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using MailClient.Contact;
using MailClient.IM;
using MailClient.Resources;
using MailClient.Resources.UI;
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Contact;
using MailClient.UI.Wizard;
using MailClient.Accounts;
using MailClient.UI.Controls;
using MailClient.Jabber;
using jabber.protocol.iq;
using jabber.client;
using jabber.connection;
using Jid = jabber.JID;
using ContactIM = MailClient.Storage.Application.Contact.ContactIM;
using System.Data;

namespace MailClient.UI.Forms {
    public class WizardFileIMContacts : System.Windows.Forms.Form {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// A snapshot of the fallback account's contacts, taken by loadContacts. It fills every
        /// pairing combo and is searched by FindContact.
        /// </summary>
        private List<ContactItem> cachedcontactitems = new List<ContactItem>();
        private List<WizardFileIMContactsMessanger> contactList = new List<WizardFileIMContactsMessanger>();
        private Wizard.Wizard wizard;
        private Wizard.WizardPage wizardFirstPage;
        private Label label_FirstPage_Title;
        private Label label_FirstPage_Description;
        private Wizard.WizardPage wizardFinishPage;
        private Label label_FinishPage_Title;
        private Label label_FinishPage_Description;
        /// <summary>
        /// Starts true, so a page with no rows can advance. DataGridViewValidation recomputes it
        /// after each grid cell change, and wizardFirstPage_CloseFromNext reads it.
        /// </summary>
        private bool isValid = true;
        private ComboBox comboCheckAllAction;
        private Button buttonSelectAll;
        private Button buttonRefresh;
        private ControlWaiting controlWaiting;
        private Label labelValidator;
        private ErrorProvider errorProvider;
        private ComboBox comboProfiles;
        private Label labelProfile;
        private DataGridView dgvContact;
        private DataGridViewButtonColumn cmbShowProfile;
        private DataGridViewTextBoxColumn txtNickName;
        private DataGridViewComboBoxColumn cmbAction;
        private DataGridViewComboBoxColumn cmbPairedList;
        private CheckBox checkedShowIgnoredContact;
        /// <summary>
        /// Parallel to dgvContact.Rows: entry n belongs to row n. Every rebuild path clears both
        /// together before adding rows again.
        /// </summary>
        private List<WizardGUIContact> guiContacts;
        private Dictionary<int, ContactItem> comboIDsToJabberContacts;
        private ToolTip toolTip;
        /// <summary>
        /// Guards comboProfiles_SelectedIndexChanged against running before the first load
        /// finishes.
        /// </summary>
        private bool dgvInitialized;

        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Builds the two wizard pages. The grid's columns are, in order, the profile button, the
        /// nickname, the action and the paired contact, which are the cell indexes 0 to 3 used by
        /// every handler below. Next on the first page goes through wizardFirstPage_CloseFromNext,
        /// and Next on the finish page goes through wizardFinishPage_CloseFromNext, which writes
        /// the changes.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardFileIMContacts));
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.wizard = new MailClient.UI.Wizard.Wizard();
            this.wizardFirstPage = new MailClient.UI.Wizard.WizardPage();
            this.checkedShowIgnoredContact = new System.Windows.Forms.CheckBox();
            this.dgvContact = new System.Windows.Forms.DataGridView();
            this.cmbShowProfile = new System.Windows.Forms.DataGridViewButtonColumn();
            this.txtNickName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cmbAction = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.cmbPairedList = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.labelProfile = new System.Windows.Forms.Label();
            this.comboProfiles = new System.Windows.Forms.ComboBox();
            this.labelValidator = new System.Windows.Forms.Label();
            this.buttonRefresh = new System.Windows.Forms.Button();
            this.comboCheckAllAction = new System.Windows.Forms.ComboBox();
            this.buttonSelectAll = new System.Windows.Forms.Button();
            this.label_FirstPage_Description = new System.Windows.Forms.Label();
            this.label_FirstPage_Title = new System.Windows.Forms.Label();
            this.wizardFinishPage = new MailClient.UI.Wizard.WizardPage();
            this.label_FinishPage_Description = new System.Windows.Forms.Label();
            this.label_FinishPage_Title = new System.Windows.Forms.Label();
            this.controlWaiting = new MailClient.UI.Controls.ControlWaiting();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.wizard.SuspendLayout();
            this.wizardFirstPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvContact)).BeginInit();
            this.wizardFinishPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            resources.ApplyResources(this.errorProvider, "errorProvider");
            // 
            // wizard
            // 
            this.wizard.Controls.Add(this.wizardFirstPage);
            this.wizard.Controls.Add(this.wizardFinishPage);
            this.wizard.Controls.Add(this.controlWaiting);
            resources.ApplyResources(this.wizard, "wizard");
            this.wizard.Name = "wizard";
            this.wizard.Pages.AddRange(new MailClient.UI.Wizard.WizardPage[] {
            this.wizardFirstPage,
            this.wizardFinishPage});
            // 
            // wizardFirstPage
            // 
            this.wizardFirstPage.Controls.Add(this.checkedShowIgnoredContact);
            this.wizardFirstPage.Controls.Add(this.dgvContact);
            this.wizardFirstPage.Controls.Add(this.labelProfile);
            this.wizardFirstPage.Controls.Add(this.comboProfiles);
            this.wizardFirstPage.Controls.Add(this.labelValidator);
            this.wizardFirstPage.Controls.Add(this.buttonRefresh);
            this.wizardFirstPage.Controls.Add(this.comboCheckAllAction);
            this.wizardFirstPage.Controls.Add(this.buttonSelectAll);
            this.wizardFirstPage.Controls.Add(this.label_FirstPage_Description);
            this.wizardFirstPage.Controls.Add(this.label_FirstPage_Title);
            resources.ApplyResources(this.wizardFirstPage, "wizardFirstPage");
            this.wizardFirstPage.IsFinishPage = false;
            this.wizardFirstPage.Name = "wizardFirstPage";
            this.wizardFirstPage.ShowFinish = false;
            this.wizardFirstPage.Paint += new System.Windows.Forms.PaintEventHandler(this.wizardFirstPage_Paint);
            this.wizardFirstPage.CloseFromNext += new MailClient.UI.Wizard.PageEventHandler(this.wizardFirstPage_CloseFromNext);
            // 
            // checkedShowIgnoredContact
            // 
            resources.ApplyResources(this.checkedShowIgnoredContact, "checkedShowIgnoredContact");
            this.checkedShowIgnoredContact.Name = "checkedShowIgnoredContact";
            this.checkedShowIgnoredContact.UseVisualStyleBackColor = true;
            this.checkedShowIgnoredContact.CheckedChanged += new System.EventHandler(this.checkedShowIgnoredContact_CheckedChanged);
            // 
            // dgvContact
            // 
            this.dgvContact.AllowUserToAddRows = false;
            this.dgvContact.AllowUserToDeleteRows = false;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            this.dgvContact.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            resources.ApplyResources(this.dgvContact, "dgvContact");
            this.dgvContact.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvContact.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.dgvContact.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dgvContact.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.dgvContact.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvContact.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.cmbShowProfile,
            this.txtNickName,
            this.cmbAction,
            this.cmbPairedList});
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Tahoma", 8.25F);
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.Padding = new System.Windows.Forms.Padding(1);
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dgvContact.DefaultCellStyle = dataGridViewCellStyle2;
            this.dgvContact.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.dgvContact.Name = "dgvContact";
            this.dgvContact.RowHeadersVisible = false;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            this.dgvContact.RowsDefaultCellStyle = dataGridViewCellStyle3;
            this.dgvContact.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvContact_CellValueChanged);
            this.dgvContact.CellValidated += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvContact_CellValueChanged);
            this.dgvContact.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.dgvContact_CellPainting);
            this.dgvContact.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvContact_CellClick);
            // 
            // cmbShowProfile
            // 
            this.cmbShowProfile.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            resources.ApplyResources(this.cmbShowProfile, "cmbShowProfile");
            this.cmbShowProfile.Name = "cmbShowProfile";
            this.cmbShowProfile.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.cmbShowProfile.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // txtNickName
            // 
            this.txtNickName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.txtNickName.FillWeight = 37.03703F;
            resources.ApplyResources(this.txtNickName, "txtNickName");
            this.txtNickName.Name = "txtNickName";
            this.txtNickName.ReadOnly = true;
            this.txtNickName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // cmbAction
            // 
            this.cmbAction.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            resources.ApplyResources(this.cmbAction, "cmbAction");
            this.cmbAction.Name = "cmbAction";
            this.cmbAction.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.cmbAction.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // cmbPairedList
            // 
            this.cmbPairedList.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.cmbPairedList.FillWeight = 162.963F;
            resources.ApplyResources(this.cmbPairedList, "cmbPairedList");
            this.cmbPairedList.Name = "cmbPairedList";
            this.cmbPairedList.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.cmbPairedList.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // labelProfile
            // 
            resources.ApplyResources(this.labelProfile, "labelProfile");
            this.labelProfile.Name = "labelProfile";
            // 
            // comboProfiles
            // 
            this.comboProfiles.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboProfiles.FormattingEnabled = true;
            resources.ApplyResources(this.comboProfiles, "comboProfiles");
            this.comboProfiles.Name = "comboProfiles";
            this.comboProfiles.SelectedIndexChanged += new System.EventHandler(this.comboProfiles_SelectedIndexChanged);
            // 
            // labelValidator
            // 
            resources.ApplyResources(this.labelValidator, "labelValidator");
            this.labelValidator.Name = "labelValidator";
            // 
            // buttonRefresh
            // 
            resources.ApplyResources(this.buttonRefresh, "buttonRefresh");
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.UseVisualStyleBackColor = true;
            this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
            // 
            // comboCheckAllAction
            // 
            resources.ApplyResources(this.comboCheckAllAction, "comboCheckAllAction");
            this.comboCheckAllAction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboCheckAllAction.FormattingEnabled = true;
            this.comboCheckAllAction.Items.AddRange(new object[] {
            resources.GetString("comboCheckAllAction.Items"),
            resources.GetString("comboCheckAllAction.Items1")});
            this.comboCheckAllAction.Name = "comboCheckAllAction";
            // 
            // buttonSelectAll
            // 
            resources.ApplyResources(this.buttonSelectAll, "buttonSelectAll");
            this.buttonSelectAll.Name = "buttonSelectAll";
            this.buttonSelectAll.UseVisualStyleBackColor = true;
            this.buttonSelectAll.Click += new System.EventHandler(this.buttonSelectAll_Click);
            // 
            // label_FirstPage_Description
            // 
            resources.ApplyResources(this.label_FirstPage_Description, "label_FirstPage_Description");
            this.label_FirstPage_Description.Name = "label_FirstPage_Description";
            // 
            // label_FirstPage_Title
            // 
            resources.ApplyResources(this.label_FirstPage_Title, "label_FirstPage_Title");
            this.label_FirstPage_Title.Name = "label_FirstPage_Title";
            // 
            // wizardFinishPage
            // 
            this.wizardFinishPage.Controls.Add(this.label_FinishPage_Description);
            this.wizardFinishPage.Controls.Add(this.label_FinishPage_Title);
            resources.ApplyResources(this.wizardFinishPage, "wizardFinishPage");
            this.wizardFinishPage.IsFinishPage = false;
            this.wizardFinishPage.Name = "wizardFinishPage";
            this.wizardFinishPage.ShowFinish = false;
            this.wizardFinishPage.CloseFromNext += new MailClient.UI.Wizard.PageEventHandler(this.wizardFinishPage_CloseFromNext);
            // 
            // label_FinishPage_Description
            // 
            resources.ApplyResources(this.label_FinishPage_Description, "label_FinishPage_Description");
            this.label_FinishPage_Description.Name = "label_FinishPage_Description";
            // 
            // label_FinishPage_Title
            // 
            resources.ApplyResources(this.label_FinishPage_Title, "label_FinishPage_Title");
            this.label_FinishPage_Title.Name = "label_FinishPage_Title";
            // 
            // controlWaiting
            // 
            resources.ApplyResources(this.controlWaiting, "controlWaiting");
            this.controlWaiting.BackColor = System.Drawing.Color.Transparent;
            this.controlWaiting.ImageAlignment = MailClient.UI.Controls.ControlWaiting.ImageAlignmentType.Left;
            this.controlWaiting.Name = "controlWaiting";
            this.controlWaiting.Resize += new System.EventHandler(this.controlWaiting_Resize);
            // 
            // WizardFileIMContacts
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.wizard);
            this.Name = "WizardFileIMContacts";
            this.ShowIcon = false;
            this.Shown += new System.EventHandler(this.WizardFileIMContacts_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.wizard.ResumeLayout(false);
            this.wizardFirstPage.ResumeLayout(false);
            this.wizardFirstPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvContact)).EndInit();
            this.wizardFinishPage.ResumeLayout(false);
            this.wizardFinishPage.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
        #region init
        public WizardFileIMContacts() {
            InitializeComponent();
            // Delays are in milliseconds: a tip appears after half a second and stays for five
            // seconds.
            this.toolTip = new System.Windows.Forms.ToolTip();
            this.toolTip.AutoPopDelay = 5000;
            this.toolTip.InitialDelay = 500;
            this.toolTip.ReshowDelay = 500;
            guiContacts = new List<WizardGUIContact>();
            // Defaults the bulk action to index 0, which creates all contacts.
            comboCheckAllAction.SelectedIndex = 0;
        }

        private void FillActionDataSource() {
            List<WizardFileIMContactAction> actions = new List<WizardFileIMContactAction>();
            actions.Add(new WizardFileIMContactAction(WizardContactAction.CreateAsNew, Resources.UI.Forms.CreateAsNew));
            actions.Add(new WizardFileIMContactAction(WizardContactAction.Ignore, Resources.UI.Forms.Ignore));
            actions.Add(new WizardFileIMContactAction(WizardContactAction.PairWith, Resources.UI.Forms.PairWith));
        }

        /// <summary>
        /// Rebuilds the contact cache, the profile combo and the grid in one pass. It uses the same
        /// roster filter as comboProfiles_SelectedIndexChanged, and it shows the waiting control
        /// and disables Next until the pass ends. The profile combo is not cleared here, so a
        /// caller that reloads must clear it first, as buttonRefresh_Click does.
        /// </summary>
        private void loadContacts(bool all) {
            dgvContact.Rows.Clear();
            // Next stays disabled while the grid is rebuilt.
            wizard.NextEnabled = false;
            controlWaiting.BringToFront();
            controlWaiting.Visible = true;

            // Both collections are rebuilt from scratch so that contacts added or removed since
            // the last load are reflected in every pair combo created afterwards.
            comboIDsToJabberContacts = new Dictionary<int, ContactItem>();
            cachedcontactitems.Clear();
            int count = 0;
            // Every contact in the folder is cached without filtering, so any of them can be
            // offered as a pairing target.
            foreach(ContactItem contactitem in MailClient.Accounts.AccountManager.Instance.FallbackMailAccount.AccountFolder.ContactFolder.ContactItems) {
                cachedcontactitems.Add( contactitem );
                // The key is the contact's position in cachedcontactitems.
                comboIDsToJabberContacts.Add( count, contactitem );
                count++;
            }

            guiContacts.Clear();
            // Index 0 is "Show all". Account names follow in LocalIMAccounts order, which
            // FindIIMAccountByAccountName relies on through Items[1].
            comboProfiles.Items.Add(Resources.UI.Forms.ShowAll);
            int order = 0;
            // A non-Jabber account still gets a profile entry but contributes no rows, so choosing
            // it later shows an empty grid.
            foreach(MailClient.Accounts.IIMAccount imaccount in MailClient.Accounts.AccountManager.Instance.LocalIMAccounts) {
                comboProfiles.Items.Add(imaccount.IMConfiguration.AccountName);
                // The index changes from -1 to 0 only on the first account, so
                // SelectedIndexChanged fires just then. At that moment dgvInitialized is still
                // false, so the handler returns without clearing the rows this loop is building.
                comboProfiles.SelectedIndex = 0;
                if (imaccount is MailClient.Jabber.JabberAccount) {
                    MailClient.Jabber.JabberAccount jabberAccount = imaccount as MailClient.Jabber.JabberAccount;
                    // Sorts the account's own roster list in place. A contact with no nickname
                    // compares equal to all others, so its position is not fixed.
                    jabberAccount.JabberManager.ContactList.Sort(delegate(jabber.protocol.iq.Item i1, jabber.protocol.iq.Item i2) { return (i1.Nickname != null && i2.Nickname != null) ? i1.Nickname.CompareTo(i2.Nickname) : 0; });
                    foreach(Item i in jabberAccount.JabberManager.ContactList) {
                        // A roster item is listed only when no address-book IM entry already has
                        // its bare JID.
                        List<ContactIM> results = new List<ContactIM>(ContactItem.FindContactIMBySpecificUin(i.JID.Bare));
                        // The account's own folder mirrors its roster; only the other folders count.
                        results.RemoveAll(im => im.parentItem.Folder == jabberAccount.AccountFolder);
                        if(results.Count == 0) {
                            // The checkbox switches the grid between showing only ignored contacts
                            // and showing only non-ignored ones. The two sets never appear
                            // together.
                            if( (checkedShowIgnoredContact.Checked) && IsIgnoredContact( jabberAccount, i ) ) {
                                createVisualContact( jabberAccount, i, order, cachedcontactitems );
                            }
                            else if( (!checkedShowIgnoredContact.Checked) && !IsIgnoredContact( jabberAccount, i ) ) {
                                createVisualContact( jabberAccount, i, order, cachedcontactitems );
                            }
                            order++;
                        }
                    }
                    // Set only once a Jabber account has been loaded. Until then, profile and
                    // checkbox changes do nothing.
                    dgvInitialized = true;
                }
            }
            
            // Buttons are only enabled here, never disabled. comboProfiles_SelectedIndexChanged
            // disables them for an empty grid.
            if(guiContacts.Count > 0) {
                comboCheckAllAction.Enabled = true;
                buttonSelectAll.Enabled = true;
            }
            // Next is re-enabled whether or not any rows were added.
            wizard.NextEnabled = true;
            controlWaiting.Visible = false;
        }

        /// <summary>
        /// Adds one grid row of four cells and, right after it, the matching WizardGUIContact. This
        /// keeps the row index and the guiContacts index equal. The pair combo's items are added
        /// from cachedcontacts, so they follow the snapshot taken by the most recent loadContacts.
        /// </summary>
        private void createVisualContact(MailClient.Jabber.JabberAccount jabberaccount, Item jabbercontact, int order, List<ContactItem> cachedcontacts) {
            WizardGUIContact wizardguicontact = new WizardGUIContact(jabberaccount, jabbercontact);
			// Matches the action cell's default of Items[1] (Ignore) below. A row left untouched
			// is ignored at finish.
			wizardguicontact.IsIgnore = true;
            DataGridViewRow row = new DataGridViewRow();

            DataGridViewButtonCell cbcell = new DataGridViewButtonCell();
            cbcell.Tag = wizardguicontact;
            cbcell.ToolTipText = Resources.UI.Forms.ShowProfile;
            row.Cells.Add(cbcell);

            DataGridViewTextBoxCell tbcell = new DataGridViewTextBoxCell();
            // The row text is the roster nickname, or the JID user part when there is none. The
            // finish page uses the same text for new contacts.
            tbcell.Value = jabbercontact.Nickname != null ? jabbercontact.Nickname : jabbercontact.JID.User;
            tbcell.Tag = wizardguicontact;
            row.Cells.Add(tbcell);

            DataGridViewComboBoxCell actionscbcell = new DataGridViewComboBoxCell();
            actionscbcell.DisplayStyle = DataGridViewComboBoxDisplayStyle.ComboBox;
            actionscbcell.FlatStyle = FlatStyle.Standard;
            actionscbcell.Items.Add(Resources.UI.Forms.CreateAsNew);
            actionscbcell.Items.Add(Resources.UI.Forms.Ignore);
            actionscbcell.Items.Add(Resources.UI.Forms.PairWith);
            row.Cells.Add(actionscbcell);
            // The value is the Ignore resource string itself, so the Equals comparisons in
            // dgvContact_CellValueChanged and DataGridViewValidation match it.
            row.Cells[2].Value = actionscbcell.Items[1];

            DataGridViewComboBoxCell pairedcbcell = new DataGridViewComboBoxCell();
            pairedcbcell.DisplayStyle = DataGridViewComboBoxDisplayStyle.ComboBox;
            pairedcbcell.FlatStyle = FlatStyle.Standard;
            pairedcbcell.Tag = wizardguicontact;
            // Contact items are shown by their Caption, the same text FindContact matches a typed
            // or string value against.
            pairedcbcell.DisplayMember = "Caption";
            // Index 0 is the placeholder that DataGridViewValidation treats as invalid. The cached
            // contacts follow in cachedcontactitems order.
            pairedcbcell.Items.Add(Resources.UI.Forms.ContactNotSelected);
            foreach(ContactItem contactitem in cachedcontacts) {
                pairedcbcell.Items.Add(contactitem);
            }
            row.Cells.Add(pairedcbcell);
            // Unlocked only when PairWith is chosen in dgvContact_CellValueChanged.
            row.Cells[3].ReadOnly = true;

            // The row is added before its WizardGUIContact, and both are appended, so their
            // indexes stay equal.
            dgvContact.Rows.Add(row);
            guiContacts.Add(wizardguicontact);
        }


        /// <summary>
        /// Holds the state of one grid row. The flags can be true together. At finish, IsIgnore is
        /// checked first, then IsPairWith. Any other row becomes a new contact.
        /// </summary>
        public class WizardGUIContact {
            public WizardGUIContact(MailClient.Jabber.JabberAccount jabberaccount, Item JabberContact, RadioButton RBCreate, RadioButton RBIgnore, RadioButton RBPair, ComboBox CBContactToPairWith) {
                this.JabberAccount = jabberaccount;
                this.JabberContact = JabberContact;
            }

            /// <summary>
            /// Used by createVisualContact. All flags start false, and the caller sets IsIgnore.
            /// </summary>
            public WizardGUIContact(MailClient.Jabber.JabberAccount jabberaccount, Item JabberContact) {
                this.JabberAccount = jabberaccount;
                this.JabberContact = JabberContact;
            }


            public MailClient.Jabber.JabberAccount JabberAccount;
            public Item JabberContact;
            /// <summary>
            /// The contact chosen in the pair cell. It stays null while the placeholder is selected
            /// or when a string value matches no cached caption.
            /// </summary>
            public ContactItem CBPairWith;
            public DataGridViewComboBoxCell DGVContactPairWith;
            /// <summary>
            /// Recomputed from the action cell's text on each change to column 2, and set again
            /// when a pair contact is picked.
            /// </summary>
            public bool IsPairWith;
            public bool IsCreateNew;
			public bool IsIgnore;
        }


        private void buttonProfile_Click(object sender, EventArgs e) {
            MailClient.Jabber.JabberAccount jabberaccount = ((WizardGUIContact)((Button)sender).Tag).JabberAccount;
            MailClient.IM.IMManager.Instance.ShowProfile(jabberaccount, ((WizardGUIContact)((Button)sender).Tag).JabberContact.JID.ToString());
        }

        /// <summary>
        /// Returns the first account whose name equals the selected profile item. If that account
        /// is not Jabber, the as-cast gives null and the search does not continue to later accounts
        /// with the same name.
        /// </summary>
        private MailClient.Accounts.IIMAccount FindIIMAccount() {
            foreach(MailClient.Accounts.IIMAccount iim in MailClient.Accounts.AccountManager.Instance.LocalIMAccounts) {
                // Compares against the selected item object. "Show all" or a non-Jabber account
                // gives null.
                if(iim.IMConfiguration.AccountName.Equals(comboProfiles.SelectedItem)) {
                    return iim as MailClient.Jabber.JabberAccount;
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup as FindIIMAccount, but by a given name. The first match in LocalIMAccounts
        /// wins.
        /// </summary>
        private MailClient.Accounts.IIMAccount FindIIMAccountByAccountName(string AccountName) {
            foreach (MailClient.Accounts.IIMAccount iim in MailClient.Accounts.AccountManager.Instance.LocalIMAccounts) {
                if (iim.IMConfiguration.AccountName.Equals(AccountName)) {
                    return iim as MailClient.Jabber.JabberAccount;
                }
            }
            return null;
        }

        /// <summary>
        /// If "Show all" is selected, FindIIMAccount matches no name, so this falls back to
        /// Items[1], the first account added by loadContacts. Each row's ignore entry is written
        /// to the row's own account.
        /// </summary>
        private void wizardFinishPage_CloseFromNext(object sender, Wizard.PageEventArgs e) {
            MailClient.Jabber.JabberAccount jabberaccount = null;
            jabberaccount = FindIIMAccount() as MailClient.Jabber.JabberAccount;
            if (jabberaccount == null && comboProfiles.Items.Count > 1) {
                jabberaccount = FindIIMAccountByAccountName(comboProfiles.Items[1].ToString()) as MailClient.Jabber.JabberAccount;
            }
            // Each account's existing ignore list is loaded first, so that rows marked ignored add
            // to it and other rows remove their entries from it.
            Dictionary<MailClient.Jabber.JabberAccount, List<Jid>> ignoringlists = new Dictionary<MailClient.Jabber.JabberAccount, List<Jid>>();
            // Seeding the selected account's list means its stored ignore list is rewritten even
            // when no grid row belongs to it.
            if(jabberaccount != null)
                GetIgnoringContacts( ignoringlists, jabberaccount );
            foreach(WizardGUIContact wizardguicontact in this.guiContacts) {
                // The list comes from the shared dictionary, so adding or removing an entry here
                // changes the list that is written back below.
                List<Jid> accountignoring = GetIgnoringContacts( ignoringlists, wizardguicontact.JabberAccount );
                if(wizardguicontact.IsIgnore) {
                    if(!accountignoring.Contains( wizardguicontact.JabberContact.JID ))
                        accountignoring.Add( wizardguicontact.JabberContact.JID );
                }
                else {
                    // Every equal Jid is removed, so an address listed twice is no longer ignored.
                    while(accountignoring.Remove( wizardguicontact.JabberContact.JID )) { } // just in case
                    // При создании Icq контакта убираем из JID @
                    string imid;
                    // For a bare JID whose guessed type is neither Jabber nor Unknown, only the
                    // part before "@" is stored. For example, "12345@host" becomes "12345". The
                    // full bare JID is still passed alongside.
                    if (wizardguicontact.JabberContact.JID.Bare.Contains("@"))
                    {
                        // The same guess is passed as the IM type of the entry created in either
                        // branch below.
                        IMType si = MailClient.IM.Common.GuessIMType(wizardguicontact.JabberContact.JID.Bare);
                        if (si == IMType.Unknown || si == IMType.Jabber)
                        {
                            imid = wizardguicontact.JabberContact.JID.Bare;
                        }
                        else
                        {
                            imid = wizardguicontact.JabberContact.JID.Bare.Substring(0, wizardguicontact.JabberContact.JID.Bare.IndexOf("@"));
                        }
                    }
                    else
                    {
                        imid = wizardguicontact.JabberContact.JID.Bare;
                    }
					// A pair row with no contact chosen (CBPairWith null) falls through both
					// branches. It is neither created nor paired, and it is not added to the
					// ignore list.
					if (!wizardguicontact.IsPairWith) {
						// Example: a roster item with no nickname whose JID user part is "u1"
						// becomes a contact whose name fields and caption are all "u1".
						string caption = wizardguicontact.JabberContact.Nickname != null ? wizardguicontact.JabberContact.Nickname : wizardguicontact.JabberContact.JID.User;
						// The display names fall back to the JID user part when the roster item
						// has no nickname, the same as the grid text.
						IContact contact = new ContactComposer(ContactType.Contact, Gender.Unknown, DateTime.MinValue, new MailClient.Contact.ContactName("", "", "", "", "", caption, caption, "", ""), caption, "", "", "", null, null, null, null, null, "", "", "", "", null, null, null, "", "", "", "", "", "", "", DateTime.MinValue, "", "", DateTime.UtcNow, DateTime.UtcNow, "", "", "", MailClient.Schedule.ScheduleClass.None, null);
						// The new IM entry links back to the roster item's own account and starts
						// with an Unknown status. It stores imid alongside the full bare JID.
						contact.InstantMessengers.Add(new MailClient.Contact.ContactIM("", MailClient.IM.Common.GuessIMType(wizardguicontact.JabberContact.JID.Bare), imid, "", wizardguicontact.JabberContact.JID.Bare, wizardguicontact.JabberAccount, MailClient.IM.OnlineStatus.Unknown, "", "", null));
						ContactItem citem = new ContactItem(contact);
						// The contact goes into the same folder that was cached for pairing. The
						// cache is not refreshed, so it is not offered in any pair combo until the
						// next load.
						AccountManager.Instance.FallbackMailAccount.AccountFolder.ContactFolder.ContactItems.Add(citem);
					}
					else if (wizardguicontact.IsPairWith && wizardguicontact.CBPairWith != null) {
						ContactItem pairedcontact = wizardguicontact.CBPairWith;
						// Pairing adds an IM entry with exactly the same fields as the new-contact
						// path, but to the chosen existing contact, whose other data stays as it
						// was.
						pairedcontact.InstantMessengers.Add(new MailClient.Contact.ContactIM("", MailClient.IM.Common.GuessIMType(wizardguicontact.JabberContact.JID.Bare), imid, "", wizardguicontact.JabberContact.JID.Bare, wizardguicontact.JabberAccount, MailClient.IM.OnlineStatus.Unknown, "", "", null));
					}
                }
            }
            // Each stored ignore list is replaced entirely with bare JID strings. An entry marked
            // ignored again is kept once.
            foreach(KeyValuePair<MailClient.Jabber.JabberAccount, List<Jid>> pair in ignoringlists) {
                // Sized to the JID count, since one string is added for each JID.
                List<string> ignoringcontactsstring = new List<string>(pair.Value.Count);
                foreach(Jid remjid in pair.Value) {
                    ignoringcontactsstring.Add( remjid.Bare );
                }
                // Assigning replaces the account's whole ignore list. Because each entry is
                // written back through Bare, any resource part an entry had is dropped.
                pair.Key.IMConfiguration.IgnoredContacts = ignoringcontactsstring;
            }
        }

        /// <summary>
        /// Returns the account's working ignore list, creating it on first request from the stored
        /// strings and caching it in lists. Later calls for the same account return that same list
        /// object, so edits made through it accumulate. A null stored list gives an empty working
        /// list.
        /// </summary>
        private List<Jid> GetIgnoringContacts(Dictionary<MailClient.Jabber.JabberAccount, List<Jid>> lists, MailClient.Jabber.JabberAccount account) {
            List<Jid> list;
            if(!lists.TryGetValue( account, out list )) {
                list = new List<Jid>();
                if(account.IMConfiguration.IgnoredContacts != null)
                    foreach(string contact in account.IMConfiguration.IgnoredContacts) {
                        // Each stored string is converted to a JID through the library's explicit
                        // conversion.
                        list.Add( (Jid) contact );
                    }
                lists.Add( account, list );
            }
            return list;
        }

        /// <summary>
        /// Applies one action to every row. The choice is only between create and ignore, and
        /// pairing has no bulk form.
        /// </summary>
        private void buttonSelectAll_Click(object sender, EventArgs e) {
            // Index 0 creates all contacts; any other index ignores all of them. Setting each cell
            // raises CellValueChanged for that row. The flag loop then sets every contact's flags
            // directly.
            if(comboCheckAllAction.SelectedIndex == 0) {
                foreach(DataGridViewRow row in dgvContact.Rows) {
                    DataGridViewComboBoxCell comboboxcell = row.Cells[2] as DataGridViewComboBoxCell;
                    // Items[0] is CreateAsNew in the order createVisualContact adds them. The cell
                    // handler therefore also clears and locks the pair cell and sets IsPairWith to
                    // false.
                    comboboxcell.Value = comboboxcell.Items[0];
                }
                foreach(WizardGUIContact wizardguicontact in guiContacts) {
                    wizardguicontact.IsCreateNew = true;
					wizardguicontact.IsIgnore = false;
                }
            }
            else {
                // Flags are set before the cells, but the cell handler sets IsIgnore true and
                // IsPairWith false again, so the result does not depend on this order. A pair cell
                // that already holds a contact keeps its value and stays editable.
                foreach(WizardGUIContact wizardguicontact in guiContacts) {
                    wizardguicontact.IsIgnore = true;
                    wizardguicontact.IsCreateNew = false;
                }
                foreach(DataGridViewRow row in dgvContact.Rows) {
                    DataGridViewComboBoxCell comboboxcell = row.Cells[2] as DataGridViewComboBoxCell;
                    comboboxcell.Value = comboboxcell.Items[1];
                }
            }
        }

        /// <summary>
        /// Reloads everything, including the contact cache. Any actions already chosen in the grid
        /// are discarded, and rows come back set to Ignore.
        /// </summary>
        private void buttonRefresh_Click(object sender, EventArgs e) {
            // Cleared so that SelectedIndexChanged events raised while loadContacts refills the
            // profile combo return early.
            this.dgvInitialized = false;
            guiContacts.Clear();
            // Cleared before reloading, because loadContacts adds "Show all" and the account names
            // again.
            comboProfiles.Items.Clear();
            loadContacts(true);
            // Re-applies the profile filter that loadContacts left at "Show all".
            comboProfiles_SelectedIndexChanged(this, e);
        }

        /// <summary>
        /// Runs the first load once the form is displayed. dgvInitialized is still false then, so
        /// the profile event raised during the load is ignored.
        /// </summary>
        private void WizardFileIMContacts_Shown(object sender, EventArgs e) {
            loadContacts(true);
        }

        private void wizardFirstPage_Paint(object sender, PaintEventArgs e) {

        }

        /// <summary>
        /// Brings the waiting control back in front whenever it resizes, so it stays above the
        /// wizard pages.
        /// </summary>
        private void controlWaiting_Resize(object sender, EventArgs e) {
            controlWaiting.BringToFront();
        }

        /// <summary>
        /// Only data cells in column 0 are custom-painted. The header cell, with RowIndex -1, is
        /// left to the grid.
        /// </summary>
        private void dgvContact_CellPainting(object sender, DataGridViewCellPaintingEventArgs e) {
            // Paints the default cell and draws the icon over it. Setting Handled stops the grid
            // from painting the cell again.
            if(e.ColumnIndex == 0 && e.RowIndex >= 0) {                
                e.Paint(e.CellBounds, DataGridViewPaintParts.All);
                
                using (Bitmap bmap = MailClient.Properties.Resources.createcontact) {
                    // The icon is drawn at its own size, offset 4 pixels right and down from the
                    // cell's top-left corner, and the bitmap is disposed after each draw.
                    e.Graphics.DrawImage(bmap, e.CellBounds.Left + 4, e.CellBounds.Top + 4, bmap.Width, bmap.Height);
                }
                e.Handled = true;                
            }
            
        }

        /// <summary>
        /// Uses the result of the last DataGridViewValidation run, not a fresh check.
        /// </summary>
        private void wizardFirstPage_CloseFromNext(object sender, Wizard.PageEventArgs e) {
            // Redirecting to the same page keeps the wizard from advancing while a pair choice is
            // missing.
            if(!isValid) {
                e.Page = wizardFirstPage;
            }
        }

        /// <summary>
        /// Wired to CellContentClick, so it fires when the button in column 0 is clicked rather
        /// than on any click in the cell.
        /// </summary>
        private void dgvContact_CellClick(object sender, DataGridViewCellEventArgs e) {
            if(e.ColumnIndex == 0 && e.RowIndex >= 0) {
                // The button cell's Tag is the row's WizardGUIContact, set in createVisualContact.
                MailClient.Jabber.JabberAccount jabberaccount = ((WizardGUIContact)((DataGridViewButtonCell)dgvContact[e.ColumnIndex, e.RowIndex]).Tag).JabberAccount;
                // Passes the full JID text, which includes any resource part, unlike the bare JID
                // used for lookups elsewhere.
                MailClient.IM.IMManager.Instance.ShowProfile(jabberaccount, ((WizardGUIContact)((DataGridViewButtonCell)dgvContact[e.ColumnIndex, e.RowIndex]).Tag).JabberContact.JID.ToString());
            }
        }

        /// <summary>
        /// Wired to both CellValueChanged and CellValidated. guiContacts[e.RowIndex] works only
        /// because createVisualContact adds a grid row and a WizardGUIContact together, so row
        /// index equals list index. Any code that adds, removes or sorts one of them must do the
        /// same to the other.
        /// </summary>
        private void dgvContact_CellValueChanged(object sender, DataGridViewCellEventArgs e) {
			if (e != null) {
				if (e.ColumnIndex == 2 && e.RowIndex >= 0) {
					// Example: changing the action from Ignore to PairWith makes this true.
					// Changing it to CreateAsNew or Ignore makes it false.
					guiContacts[e.RowIndex].IsPairWith = dgvContact[2, e.RowIndex].Value.Equals(Resources.UI.Forms.PairWith);
					// Newly picking PairWith resets the contact cell to the placeholder. The page
					// stays invalid until a real contact is chosen.
					if (dgvContact[2, e.RowIndex].Value.Equals(Resources.UI.Forms.PairWith)) {
						DataGridViewComboBoxCell comboboxcell = dgvContact[3, e.RowIndex] as DataGridViewComboBoxCell;
						// The reset happens only while the cell is still read-only. Since choosing
						// Ignore does not lock the cell, going PairWith, then Ignore, then
						// PairWith keeps the contact chosen before.
						if (comboboxcell.ReadOnly) {
							comboboxcell.ReadOnly = false;
							// Setting this value raises CellValueChanged again for column 3. That
							// nested call runs the pair block below with the placeholder text.
							dgvContact[3, e.RowIndex].Value = comboboxcell.Items[0];
						}
					}
					else if (dgvContact[2, e.RowIndex].Value.Equals(Resources.UI.Forms.Ignore)) {
						// Choosing Ignore leaves the pair cell's value and editability as they
						// were, and IsCreateNew keeps whatever it was.
						guiContacts[e.RowIndex].IsIgnore = true;
					}
					else {
						DataGridViewComboBoxCell comboboxcell = dgvContact[3, e.RowIndex] as DataGridViewComboBoxCell;
						// Setting null raises CellValueChanged for column 3, but IsPairWith is
						// already false, so the pair block is skipped. A null value also lets
						// DataGridViewValidation count the row as valid.
						comboboxcell.Value = null;
						comboboxcell.ReadOnly = true;
						guiContacts[e.RowIndex].IsCreateNew = true;
						guiContacts[e.RowIndex].IsIgnore = false;
					}
				}
				// The paired cell's value is used directly when it is a contact; otherwise its text
				// is matched by caption suffix. If nothing matches, CBPairWith is null and finish
				// skips this row.
				if ((e.RowIndex >= 0) && (guiContacts.Count > e.RowIndex) && guiContacts[e.RowIndex].IsPairWith && dgvContact[3, e.RowIndex].Value != null) {
					// A value picked from the list is the ContactItem itself. Any other value,
					// such as the placeholder string, is resolved through FindContact.
					ContactItem citem = dgvContact[3, e.RowIndex].Value as ContactItem;
					if (citem == null)
						citem = FindContact(dgvContact[3, e.RowIndex].Value.ToString());
					guiContacts[e.RowIndex].CBPairWith = citem;
					// IsIgnore is cleared even when no contact was resolved, so such a row is
					// neither ignored nor created at finish.
					guiContacts[e.RowIndex].IsIgnore = false;
					guiContacts[e.RowIndex].IsPairWith = true;
				}


				// Validation runs on every call, whichever column changed.
				DataGridViewValidation();
			}
        }

        /// <summary>
        /// Example: if cached captions "AB" and "B" appear in that order, FindContact("B") returns
        /// "AB", because it is the first caption ending with "B". Returns null when no caption
        /// matches.
        /// </summary>
        private ContactItem FindContact(String id) {
            foreach(ContactItem contactitem in cachedcontactitems) {
                // The first cached contact whose caption ends with the text wins. Captions sharing
                // a suffix resolve to the earlier contact.
                if(contactitem.Caption.EndsWith(id))
                    return contactitem;
            }
            return null;
        }

        /// <summary>
        /// The page is invalid if any row has PairWith with the placeholder still selected. A grid
        /// with no rows counts as valid.
        /// </summary>
        private void DataGridViewValidation() {
            // Example: with three rows, one of them PairWith with the placeholder, validrows ends
            // at 2. That differs from 3, so isValid stays false. Once a contact is picked, all 3
            // rows count and isValid becomes true.
            int validrows = 0;
            foreach(DataGridViewRow row in dgvContact.Rows) {
                if(row.Cells[2].Value != null && row.Cells[3].Value != null && row.Cells[2].Value.Equals(Resources.UI.Forms.PairWith) && row.Cells[3].Value.Equals(Resources.UI.Forms.ContactNotSelected)) {
                    isValid = false;
                }
                else {
                    validrows++;
                }
            }
            if(validrows == dgvContact.Rows.Count) {
                isValid = true;
            }
            if(!isValid) {
                // The error icon is attached to labelValidator. Setting an empty message in the
                // other branch removes the icon.
                errorProvider.SetError(labelValidator, Resources.UI.Forms.PairWithChoiceIsNotValid);
            }
            else {
                errorProvider.SetError(labelValidator, String.Empty);
            }

        }
        #endregion

        /// <summary>
        /// Rebuilds only the grid from the current rosters. cachedcontactitems and the profile list
        /// are kept as they are, and every rebuilt row starts again at Ignore.
        /// </summary>
        private void comboProfiles_SelectedIndexChanged(object sender, EventArgs e) {            
            // Calls made while loadContacts is filling the profile combo are ignored. Refresh
            // clears this flag first for the same reason.
            if(!dgvInitialized)
                return;

            // Rows and guiContacts are cleared together so the row and list indexes stay aligned
            // for dgvContact_CellValueChanged.
            dgvContact.Rows.Clear();
            guiContacts.Clear();

            foreach(MailClient.Accounts.IIMAccount iimaccount in MailClient.Accounts.AccountManager.Instance.LocalIMAccounts) {
                // Index 0 is "Show all". Any other index is matched to an account by name.
                if(comboProfiles.SelectedIndex != 0) {
                    // Account names are compared with the string == operator, which is exact and
                    // case-sensitive.
                    if(iimaccount.IMConfiguration.AccountName == comboProfiles.SelectedItem.ToString()) {
                        if(iimaccount is MailClient.Jabber.JabberAccount) {
                            MailClient.Jabber.JabberAccount jabberAccount = iimaccount as MailClient.Jabber.JabberAccount;
                            jabberAccount.JabberManager.ContactList.Sort(delegate(jabber.protocol.iq.Item i1, jabber.protocol.iq.Item i2) { return (i1.Nickname != null && i2.Nickname != null) ? i1.Nickname.CompareTo(i2.Nickname) : 0; });
                            foreach(Item i in jabberAccount.JabberManager.ContactList) {
                                List<ContactIM> results = new List<ContactIM>(ContactItem.FindContactIMBySpecificUin(i.JID.Bare));
                                results.RemoveAll(im => im.parentItem.Folder == jabberAccount.AccountFolder);
                                if(results.Count == 0) {
                                    if( (checkedShowIgnoredContact.Checked) && IsIgnoredContact( jabberAccount, i ) ) {
                                        createVisualContact( jabberAccount, i, 0, cachedcontactitems );
                                    }
                                    else if( (!checkedShowIgnoredContact.Checked) && !IsIgnoredContact( jabberAccount, i ) ) {
                                        createVisualContact( jabberAccount, i, 0, cachedcontactitems );
                                    }
                                }
                                
                            }
                        }
                    }
                }
                else {
                    // Cleared once before listing every account, so "Show all" shows each Jabber
                    // account's rows once.
                    dgvContact.Rows.Clear();
                    guiContacts.Clear();
                    foreach (MailClient.Accounts.IIMAccount account in MailClient.Accounts.AccountManager.Instance.LocalIMAccounts)
                    {
                        if (account is MailClient.Jabber.JabberAccount)
                        {
                            MailClient.Jabber.JabberAccount jabberAccount = account as MailClient.Jabber.JabberAccount;
                            jabberAccount.JabberManager.ContactList.Sort(delegate(jabber.protocol.iq.Item i1, jabber.protocol.iq.Item i2) { return (i1.Nickname != null && i2.Nickname != null) ? i1.Nickname.CompareTo(i2.Nickname) : 0; });
                            foreach(Item i in jabberAccount.JabberManager.ContactList) {
                                List<ContactIM> results = new List<ContactIM>(ContactItem.FindContactIMBySpecificUin(i.JID.Bare));
                                results.RemoveAll(im => im.parentItem.Folder == jabberAccount.AccountFolder);
                                if(results.Count == 0) {
                                    if( (checkedShowIgnoredContact.Checked) && IsIgnoredContact( jabberAccount, i ) ) {
                                        createVisualContact( jabberAccount, i, 0, cachedcontactitems );
                                    }
                                    else if( (!checkedShowIgnoredContact.Checked) && !IsIgnoredContact( jabberAccount, i ) ) {
                                        createVisualContact( jabberAccount, i, 0, cachedcontactitems );
                                    }
                                }
                            }
                            dgvInitialized = true;
                        }
                    }
                    
                }
            }
            // Unlike loadContacts, this also disables the bulk controls when the grid ends up
            // empty.
            if(guiContacts.Count > 0) {
                comboCheckAllAction.Enabled = true;
                buttonSelectAll.Enabled = true;
            }
            else {
                comboCheckAllAction.Enabled = false;
                buttonSelectAll.Enabled = false;
            }
        }

        /// <summary>
        /// Uses an exact, case-sensitive match on the bare JID. A null ignore list means nothing is
        /// ignored.
        /// </summary>
        private bool IsIgnoredContact( MailClient.Jabber.JabberAccount jabberaccount, Item jabbercontact ) {
            if( jabberaccount.IMConfiguration.IgnoredContacts != null ) {
                foreach( string ignorecontact in jabberaccount.IMConfiguration.IgnoredContacts ) {
                    if( jabbercontact.JID.Bare == ignorecontact ) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Changing the checkbox switches the grid between ignored and non-ignored entries. Actions
        /// already chosen in the grid are lost because the rows are rebuilt.
        /// </summary>
        private void checkedShowIgnoredContact_CheckedChanged(object sender, EventArgs e) {
            // Rebuilds the grid with the current profile selection.
            comboProfiles_SelectedIndexChanged( this, e );
        }
    }
}
