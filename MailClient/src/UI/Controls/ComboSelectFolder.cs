/*
 * Lets the user pick a contact folder from a tree that opens as the combo box's drop-down. Before
 * each opening the tree is rebuilt from Folder.TopFolder, so it always matches the current
 * folders. The two Show properties decide which folders it holds. A click on a folder node sets
 * SelectedFolder, which raises SelectedFolderChanged and repaints the box, and then closes the
 * drop-down. OnPaint draws the selected folder's name in the box itself.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MailClient.Storage.Application;

namespace MailClient.UI.Controls
{
    /// <summary>
    /// A combo box for choosing a contact folder: its drop-down is the folder tree (with the
    /// "all items" folder when ShowAllItemFolders, and the folders of messenger accounts when
    /// ShowIMFolders); the box shows the chosen folder's name.
    /// </summary>
    public class ComboSelectFolder : ComboBoxControl
    {
        private readonly TreeView tree;
        private Folder selectedFolder;
        private bool showAllItemFolders;
        private bool showIMFolders;

        public event EventHandler<EventArgs> SelectedFolderChanged;

        public ComboSelectFolder()
            : this(new TreeView())
        {
        }

        /// <summary>
        /// The private constructor lets the same TreeView be handed to the base class as its
        /// drop-down content and also kept in the tree field.
        /// </summary>
        private ComboSelectFolder(TreeView tree)
            : base(tree)
        {
            this.tree = tree;
            tree.BorderStyle = BorderStyle.None;
            // HideSelection off keeps the selected folder highlighted even while the tree does not
            // have focus.
            tree.HideSelection = false;
            tree.Size = new Size(200, 200);
            tree.NodeMouseClick += delegate(object sender, TreeNodeMouseClickEventArgs e)
            {
                // Nodes whose Tag is not a Folder do not change the selection or close the
                // drop-down.
                if (e.Node.Tag is Folder)
                {
                    SelectedFolder = (Folder)e.Node.Tag;
                    HideDropDown();
                }
            };
            BeforeDropDown += delegate
            {
                // The tree is made as wide as the box each time it opens, so it follows any
                // resizing of the control.
                tree.Width = Width;
                fillTree();
            };
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Folder SelectedFolder
        {
            get { return selectedFolder; }
            set
            {
                // Setting the same folder again does nothing and raises no event.
                if (selectedFolder == value)
                {
                    return;
                }
                selectedFolder = value;
                // Invalidate makes OnPaint draw the new folder's name.
                Invalidate();
                if (SelectedFolderChanged != null)
                {
                    SelectedFolderChanged(this, EventArgs.Empty);
                }
            }
        }

        [DefaultValue(false)]
        public bool ShowAllItemFolders
        {
            get { return showAllItemFolders; }
            set { showAllItemFolders = value; }
        }

        [DefaultValue(false)]
        public bool ShowIMFolders
        {
            get { return showIMFolders; }
            set { showIMFolders = value; }
        }

        private void fillTree()
        {
            tree.BeginUpdate();
            // Clearing and rebuilding on each opening means folders added or removed since the
            // last opening show up.
            tree.Nodes.Clear();
            if (showAllItemFolders)
            {
                // The "all items" folder, when shown, is always the first root node.
                addNode(tree.Nodes, Folder.AllItems);
            }
            foreach (Folder folder in Folder.TopFolder.Subfolders)
            {
                addFolder(tree.Nodes, folder);
            }
            tree.ExpandAll();
            tree.EndUpdate();
        }

        /// <summary>
        /// Adds the folder when it holds contacts and any of its subfolders that do; folders of
        /// messenger accounts only when ShowIMFolders.
        /// </summary>
        private void addFolder(TreeNodeCollection nodes, Folder folder)
        {
            // Returning here skips the messenger folder and every folder below it.
            if (!showIMFolders && folder.Account is Accounts.IIMAccount)
            {
                return;
            }

            TreeNodeCollection children = nodes;
            // A folder without the Contact flag gets no node of its own, but its contact
            // subfolders are added to the parent's list. For example, a contact folder under a
            // non-contact folder at the top level becomes a root node.
            if ((folder.Type & FolderType.Contact) != 0)
            {
                children = addNode(nodes, folder).Nodes;
            }
            foreach (Folder subfolder in folder.Subfolders)
            {
                addFolder(children, subfolder);
            }
        }

        private TreeNode addNode(TreeNodeCollection nodes, Folder folder)
        {
            TreeNode node = nodes.Add(folderName(folder));
            node.Tag = folder;
            // Selecting the node that holds the current folder highlights it when the drop-down
            // opens.
            if (folder == selectedFolder)
            {
                tree.SelectedNode = node;
            }
            return node;
        }

        /// <summary>
        /// The folder's name; the "all items" folder is named as the contact folders' tree names
        /// it.
        /// </summary>
        private static string folderName(Folder folder)
        {
            return folder == Folder.AllItems ? MailClient.Resources.UI.Controls_base.AllContacts : folder.DisplayName;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (selectedFolder != null)
            {
                // The text starts 3 pixels in and stops 20 pixels short of the right edge.
                // Math.Max keeps the width from going negative when the control is narrower than
                // 20 pixels.
                Rectangle text = new Rectangle(3, 0, Math.Max(0, Width - 20), Height);
                TextRenderer.DrawText(e.Graphics, folderName(selectedFolder), Font, text, ForeColor,
                    TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            }
        }
    }
}
