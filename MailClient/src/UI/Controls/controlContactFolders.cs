/*
 * Folder tree limited to contact folders, with checkboxes on contact folders and two optional
 * extras: an all-contacts node and a section of Jabber IM account root folders. The IM section's
 * root node is created the first time an account folder is added. Later Jabber root folders reach
 * it through folder_NewFolder, which runs on the tree's thread. Each added node is also stored in
 * folderToNode so later lookups by folder find it.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

using MailClient.UI;
using MailClient.Accounts;
using MailClient.Storage.Application;
using MailClient.Storage.Query;
using MailClient.Tools;
using MailClient.Jabber;

namespace MailClient.UI.Controls
{
    /// <summary>
    /// Common folders.
    /// </summary>
    public class controlContactFolders : controlFolders
    {
        /// <summary>
        /// Show the folder that contains all items.
        /// </summary>
        protected bool showAllItemFolders;
        [Category("Custom")]
        public bool ShowAllItemFolders
        {
            // Read by LoadSpecialNodes, so a change only shows on the next load of the special
            // nodes.
            get { return showAllItemFolders; }
            set { showAllItemFolders = value; }
        }

        /// <summary>
        /// Show the folders with IM contacts.
        /// </summary>
        protected bool showIMFolders;
        [Category("Custom")]
        public bool ShowIMFolders
        {
            get { return showIMFolders; }
            set { showIMFolders = value; }
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ToolStripMenuItem menuItem_Context_NewDistributionList;

        public controlContactFolders()
            : base()
        {
            InitializeComponent();
            
            // Set after InitializeComponent, so both optional sections start hidden until their
            // properties are turned on.
            showAllItemFolders = false;
            showIMFolders = false;
            menuItem_Context_NewFolder.Text = MailClient.Resources.UI.Controls_base.NewContactFolder;
            menuItem_Context_NewItem.Text = MailClient.Resources.UI.Controls_base.NewContact;

            // The base prefix calls the base class setters directly, bypassing the overrides below
            // that ignore assignments.
            base.FilterFolderType = true;
            base.DefaultFolderType = FolderType.Contact;
        }

        // almost every other control determines the folder type
        // dynamically. But we need the contact folder even when
        // the contact list is empty.
        public override FolderType DefaultFolderType
        {
            get
            {
                return FolderType.Contact;
            }
            set
            {
                // Ignore changes
            }
        }

        public override bool FilterFolderType
        {
            get
            {
                return true;
            }
            set
            {
                // ignore changes
            }
        }

        /// <summary>
        /// The test is bitwise, so a folder whose type combines Contact with other flags also gets
        /// a checkbox.
        /// </summary>
        protected override void SpecializeFolderNode(FolderTreeNode folderNode)
        {
            // Show the check box only for contact folders.
            folderNode.ShowCheckBox = (folderNode.Folder.Type & FolderType.Contact) != 0;
            base.SpecializeFolderNode(folderNode);
        }

        /// <summary>
        /// Populates the special nodes.
        /// </summary>
        protected override void LoadSpecialNodes()
        {
            if (showAllItemFolders)
            {
                FolderTreeNode allNode = new FolderTreeNode(this, Folder.AllItems);
                allNode.Text = MailClient.Resources.UI.Controls_base.AllContacts;
                // Stored under Folder.AllItems so lookups by that folder find this node.
                folderToNode[Folder.AllItems] = allNode;
                treeView.Nodes.Add(allNode);
            }

            // Create the IM accounts section
            if (showIMFolders)
            {
                foreach (IAccount account in AccountManager.Instance.LocalIMAccounts)
                {
                    // Only Jabber accounts add a folder; other IM account types are skipped.
                    JabberAccount jabberAccount = account as JabberAccount;
                    if (jabberAccount != null)
                        AddAccountFolder(jabberAccount.AccountFolder);
                }
            }
        }

        System.Windows.Forms.TreeNode iMAccountRoot = null;

        private void AddAccountFolder(Folder accountFolder)
        {
            // The section root is created once, after any nodes already in the tree, and every
            // later account folder goes under it.
            if (iMAccountRoot == null)
            {
                this.iMAccountRoot = new System.Windows.Forms.TreeNode(MailClient.Resources.UI.Controls_base.IMAccounts);
                this.iMAccountRoot.Tag = "dummy";
                treeView.Nodes.Add(iMAccountRoot);
            }
            FolderTreeNode folderNode = new FolderTreeNode(this, accountFolder);
            folderToNode[accountFolder] = folderNode;
            iMAccountRoot.Nodes.Add(folderNode);
        }

        protected override void folder_NewFolder(object sender, FolderEventArgs e)
        {
            // The tree change is handed to treeView's thread, and the base handler is called right
            // after without waiting for the delegate.
            Marshaling.SafeBeginInvoke(treeView, new MethodInvoker(delegate()
            {
                // Acts only on Jabber root folders while the IM section is shown; every other new
                // folder is left to the base handler.
                if (showIMFolders &&
                    (e.Folder.Type & FolderType.Root) != 0 &&
                    e.Folder.Account is JabberAccount)
                {
                    AddAccountFolder(e.Folder);
                }
            }), new object[0]);
            base.folder_NewFolder(sender, e);
        }

        private void treeView_KeyDown(object sender, KeyEventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(controlContactFolders));
            this.menuItem_Context_NewDistributionList = new System.Windows.Forms.ToolStripMenuItem();
            this.SuspendLayout();
            // 
            // treeView
            // 
            this.treeView.CheckBoxes = true;
            resources.ApplyResources(this.treeView, "treeView");
            this.treeView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.treeView_KeyDown);
            // 
            // menuItem_Context_NewDistributionList
            // 
            this.menuItem_Context_NewDistributionList.Name = "menuItem_Context_NewDistributionList";
            resources.ApplyResources(this.menuItem_Context_NewDistributionList, "menuItem_Context_NewDistributionList");
            // 
            // controlContactFolders
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Name = "controlContactFolders";
            this.ShowCheckboxes = true;
            this.Controls.SetChildIndex(this.treeView, 0);
            this.ResumeLayout(false);
        }
    }
}
