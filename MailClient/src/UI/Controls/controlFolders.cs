/*
 * Shows the application's folder hierarchy in a TreeViewEx. Subtrees load lazily, and the control
 * supports optional check boxes, a context menu that depends on folder type, drag-and-drop of
 * items, folders and files, and clipboard copy and paste of folders. LoadNodes builds the tree
 * from the accounts and the fallback mail account, restoring expanded and checked paths from
 * settings; UnloadNodes detaches every handler and writes those paths back. Nodes are created
 * through AddNodeSubfolder and CreateNodeForFolder, which record each folder in folderToNode and
 * give collapsed folders a dummy child that PopulateNode later replaces with real subfolders.
 * Folder notifications are filtered under notificationLock and treeViewLock, then marshalled to
 * the UI thread, where they add, remove or refresh nodes. Subclasses extend the control through
 * virtual hooks such as AttachCallbacks, LoadSpecialNodes and SpecializeFolderNode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Drawing.Drawing2D;
using MailClient.Storage.Application;
using MailClient.Utils;
using System.Runtime.InteropServices;
using MailClient.Storage.Application.Mail;
using MailClient.Storage.Application.Contact;
using MailClient.Storage.Application.Event;
using MailClient.Storage.Application.Task;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using MailClient.Accounts;
using MailClient.Collections;
using MailClient.UI.Forms;
using MailClient.Mail;
using MailClient.Storage;
using MailClient.UI.TaskDialog;
using MailClient.Storage.Query;
using System.Globalization;

namespace MailClient.UI.Controls
{
	/// <summary>
	/// folders control
	/// </summary>
	public class controlFolders : UserControl
	{
		/// <summary>
		/// UI representation of folders, used mainly in tree view
		/// </summary>
		protected class FolderTreeNode : TreeNode
		{
			/// <summary>
			/// The folder this node shows, fixed at construction; CreateNodeForFolder uses it as
			/// the key when registering the node in folderToNode.
			/// </summary>
			private Folder folder;

			/// <summary>
			/// True while the node's only child is a placeholder TreeNode tagged "dummy", which
			/// exists just to make the expand glyph appear. PopulateNode clears the flag and loads
			/// the real subfolders. RemoveNode does not recurse into children while the flag is
			/// set, because the placeholder is not a FolderTreeNode.
			/// </summary>
			internal bool hasDummyChildren;

			/// <summary>
			/// Starts true. SpecializeFolderNode runs before AddNodeSubfolder inserts the node, so
			/// a subclass can clear this there, and the native box is then hidden on insertion when
			/// the tree shows check boxes.
			/// </summary>
			private bool showCheckBox = true;

			/// <summary>
			/// Creates new tree node from specified folder.
			/// </summary>
			public FolderTreeNode(controlFolders control, Folder folder) : base(folder.DisplayName)
			{
				this.folder = folder;

				// --- font ---

				NodeFont = control.fontRegular;

				// Folders flagged NoSelect get the italic font and grey text. ResetIcon, called
				// next, may still replace the font with the account font for root folders.
				if ((folder.dataObject.Flags & FolderFlags.NoSelect) != 0)
				{
					NodeFont = control.fontNoSelect;
					ForeColor = SystemColors.GrayText;
				}

				// --- icon ---
				ResetIcon(control);
				
				// Remembers the shown name so folder_PropertyChanged can detect a rename by
				// comparing it with the folder's current DisplayName.
				OriginalDisplayName = folder.DisplayName;
			}

			/// <summary>
			/// Gets or sets whether the check box of this node is shown.
			/// </summary>
			public bool ShowCheckBox
			{
				get { return showCheckBox; }
				set
				{
					// Acts only on a real change. While the node is not in a tree, just the flag
					// is stored, and AddNodeSubfolder applies it when the node is inserted.
					if (showCheckBox != value)
					{
						showCheckBox = value;
						if (TreeView != null)
						{
							// The cast assumes the owning tree is a TreeViewEx, which is what the
							// control's InitializeComponent creates.
							if (showCheckBox)
								(TreeView as TreeViewEx).ShowCheckbox(this);
							else
								(TreeView as TreeViewEx).HideCheckbox(this);
						}
					}
				}
			}

			/// <summary>
			/// Gets a reference to the folder.
			/// </summary>
			public Folder Folder
			{
				get { return folder; }
			}

			/// <summary>
			/// Recolors the icon by given color
			/// </summary>
			private Image createIcon(controlFolders control, Color color)
			{
				// Builds a 16x16 icon tinted with a folder color. The Events image (index 8) is
				// drawn as the base, a vertical gradient from the color preset fills a 12x4 band
				// near the top, and a darker outline is drawn around that band.
				Themes.ColorPreset preset = new Themes.ColorPreset(color);
				Image image = new Bitmap(16, 16);

				using (Graphics graphics = Graphics.FromImage(image))
				{
					graphics.DrawImage(control.imageListFolders.Images[8], new Point(0, 0));

					// Two 3x3 areas are clipped out of the fill so the base image shows through
					// there.
					graphics.ExcludeClip(new Rectangle(3, 1, 3, 3));
					graphics.ExcludeClip(new Rectangle(10, 1, 3, 3));

					using (Brush b = new LinearGradientBrush(new Rectangle(2, 2, 12, 4), 
						preset.ActiveBackgroundRight, preset.ActiveBackgroundLeft, 
						LinearGradientMode.Vertical))
						graphics.FillRectangle(b, new Rectangle(2, 2, 12, 4));

					// The outline is the preset's left background color darkened by 20 on each
					// channel and clamped at 0. For example, R=10, G=120, B=200 becomes 0, 100,
					// 180.
					Color c = Color.FromArgb(
						Math.Max((int)preset.ActiveBackgroundLeft.R - 20, 0), 
						Math.Max((int)preset.ActiveBackgroundLeft.G - 20, 0), 
						Math.Max((int)preset.ActiveBackgroundLeft.B - 20, 0));

					using (Pen p = new Pen(c))
					{
						// Draws the left, top and right edges of the band: from (1,5) up to (1,1),
						// across to (14,1), then down to (14,5).
						graphics.DrawLine(p, new Point(1, 5), new Point(1, 1));
						graphics.DrawLine(p, new Point(1, 1), new Point(14, 1));
						graphics.DrawLine(p, new Point(14, 1), new Point(14, 5));
					}
				}

				// The caller receives the new bitmap. ResetIcon stores it in the shared image list
				// under a color-based key, so each color is built only once.
				return image;
			}

			/// <summary>
			/// The name that is shown in tree view.
			/// </summary>
			public string OriginalDisplayName { get; set; }

			/// <summary>
			/// Recalculates folder icon from folder type. 
			/// </summary>
			public void ResetIcon(controlFolders control)
			{
				SpecialFolderType t = folder.SpecialType;
				
				// With type filtering on, the flags are masked to DefaultFolderType plus Root. A
				// folder of several types is then drawn with the icon of the type being shown; for
				// example, a Contact|Event folder in a control filtered to Event gets the colored
				// event icon.
				FolderType flags = folder.Type;
				if (control.FilterFolderType)
					flags &= control.DefaultFolderType | FolderType.Root;
				
				// Special folders map straight to image indexes 1 to 6, matching the Inbox,
				// Outbox, Sent, Trash, Drafts and Spam keys set in InitializeComponent. Every
				// other folder falls through to a choice based on its type flags.
				switch (t)
				{
					case SpecialFolderType.Inbox:
						SelectedImageIndex = ImageIndex = 1;
						break;
					case SpecialFolderType.Outbox:
						SelectedImageIndex = ImageIndex = 2;
						break;
					case SpecialFolderType.Sent:
						SelectedImageIndex = ImageIndex = 3;
						break;
					case SpecialFolderType.Trash:
						SelectedImageIndex = ImageIndex = 4;
						break;
					case SpecialFolderType.Draft:
						SelectedImageIndex = ImageIndex = 5;
						break;
					case SpecialFolderType.Spam:
						SelectedImageIndex = ImageIndex = 6;
						break;
					default:
						// Root folders get the account image and the bold account font. Shared
						// account roots get the account image but keep their current font.
						if ((flags & FolderType.Root) != 0)
						{
							ImageIndex = SelectedImageIndex = 7;
							NodeFont = control.fontAccount;
						}
						else if (t == SpecialFolderType.SharedAccountRoot)
							ImageIndex = SelectedImageIndex = 7;
						else if ((flags & FolderType.Contact) != 0)
							ImageIndex = SelectedImageIndex = 9;
						else if ((flags & FolderType.Task) != 0)
							ImageIndex = SelectedImageIndex = 10;
						else if ((flags & FolderType.Event) != 0)
						{
              // Event folders use a per-color image, generated on first use and cached in
              // imageListFolders under "colorpreset" plus the color's string. The node then refers
              // to it by key instead of by index.
              if (!control.imageListFolders.Images.ContainsKey(@"colorpreset" + folder.Color.ToString()))
                control.imageListFolders.Images.Add(@"colorpreset" + folder.Color.ToString(),
                  createIcon(control, folder.Color));

              ImageKey = SelectedImageKey = @"colorpreset" + folder.Color.ToString();
						}
						else if ((flags & FolderType.Root) != 0)
						{
							ImageIndex = SelectedImageIndex = 7;
							NodeFont = control.fontAccount;
						}
						else if (t == SpecialFolderType.Undefined || t == SpecialFolderType.UserRoot)
							ImageIndex = SelectedImageIndex = 7;
						else
							ImageIndex = SelectedImageIndex = 0;
						
						break;
				}
			}
		}

		/// <summary>
		/// Comparer for folders in tree view.
		/// </summary>
		private class TreeViewItemComparer : IComparer
		{
			/// <summary>
			/// Creates new comparer.
			/// </summary>
			public TreeViewItemComparer()
			{
			}

			/// <summary>
			/// gets folder type (order category)
			/// </summary>
			private int GetType(object folder)
			{
				// Returns the sort category. Root folders rank 0 when bound to the default local
				// account, 1 for other accounts and 2 when they have no account; every other
				// folder uses the numeric value of its SpecialType.
				Folder f = folder as Folder;

				if ((f.Type & FolderType.Root) != 0)
				{
					if (f.Account == null)
					{
						return 2;
					}
					else
					{
						// GetBindingMailAccount resolves the mail account the root belongs to, so
						// the root of the default local account sorts first.
						if (f.Account.GetBindingMailAccount() == AccountManager.Instance.DefaultLocalAccount)
						{
							return 0;
						}
						else
						{
							return 1;
						}
					}
				}
				else
				{
					return (int)f.SpecialType;
				}
			}
		
			/// <summary>
			/// Compares two folders.
			/// </summary>
			public int Compare(object x, object y)
			{
				// Nodes that are not FolderTreeNodes, such as the dummy placeholder, sort after
				// folder nodes. Two such nodes compare equal.
				FolderTreeNode ftx = x as FolderTreeNode;
				FolderTreeNode fty = y as FolderTreeNode;

				if ((ftx == null) && (fty == null))
					return (0);

				if (ftx == null)
					return (1);

				if (fty == null)
					return (-1);

				Folder folderx = ftx.Folder;
				Folder foldery = fty.Folder;

				// Categories are compared only when both folders have the same runtime class.
				// Otherwise, or when the categories tie, the shown text decides using the
				// culture-sensitive string comparison.
				if (folderx.GetType().Equals(foldery.GetType()))
				{
					// Both categories are small numbers, so the subtraction cannot overflow. For
					// example, the default local root (0) against another account root (1) gives
					// -1, which puts the default account first.
					int typeComp = GetType(folderx) - GetType(foldery);

					if (typeComp != 0)
					{
						return (typeComp);
					}
				}

				return (ftx.Text.CompareTo(fty.Text));
			}
		}

		/// <summary>
		/// Default folder type.
		/// </summary>
		protected FolderType defaultFolderType = new FolderType();

		/// <summary>
		/// Indicates that only folders of certain types are shown or can be checked
		/// </summary>
		protected bool filterFolderType;

		/// <summary>
		/// Folders to be preopened.
		/// </summary>
		protected List<string> expandPaths;

		/// <summary>
		/// Checked folders.
		/// </summary>
		protected List<string> checkedPaths;

		/// <summary>
		/// Mapping of folders to UI folders.
		/// </summary>
		protected Dictionary<Folder, FolderTreeNode> folderToNode;

		/// <summary>
		/// Captures the treeView synchronization
		/// </summary>
		protected object treeViewLock = new object();

		/// <summary>
		/// Settings key for folder control.
		/// </summary>
		protected string settingsKey;

		/// <summary>
		/// Settings key for checked folders.
		/// </summary>
		protected string settingsKeyChecked;

		/// <summary>
		/// Regular font for standard folders.
		/// </summary>
		protected Font fontRegular;

		/// <summary>
		/// Bold font for special folders.
		/// </summary>
		protected Font fontBold;

		/// <summary>
		/// Bold font for account folder.
		/// </summary>
		protected Font fontAccount;

		/// <summary>
		/// Italic font for folders that cannot be selected.
		/// </summary>
		protected Font fontNoSelect;

		/// <summary>
		/// Show context menu.
		/// </summary>
		protected bool showContextMenu;

		/// <summary>
		/// Check subfolders.
		/// </summary>
		protected bool checkSubfolders;

		/// <summary>
		/// Used for restoring tree state after drag-and-drop operation.
		/// </summary>
		protected TreeNode oldSelectedNode;

		/// <summary>
		/// Used for restoring tree state after drag-and-drop operation.
		/// </summary>
		protected bool oldHideSelection;

		/// <summary>
		/// Folder for context menu.
		/// </summary>
		protected Folder contextMenuFolder;

		/// <summary>
		/// Folder that is selected when control created.
		/// </summary>
		protected Folder folderToSelect;

		/// <summary>
		/// Folders to check that were requested through CheckedFolders before the tree existed.
		/// LoadNodes applies them in place of the saved checked paths.
		/// </summary>
		protected List<Folder> foldersToCheck;

		/// <summary>
		/// In combo box mode a selection is reported only on a node click or Enter, not on every
		/// AfterSelect, and the delete, menu and clipboard keys are bypassed.
		/// </summary>
		private bool comboBoxMode;

		/// <summary>
		/// Set by BeforeCollapse and cleared on MouseDown, so in combo box mode a click that
		/// collapses a node does not count as choosing it.
		/// </summary>
		protected bool onlyCollapsing;

		/// <summary>
		/// Set by BeforeExpand and cleared on MouseDown, with the same purpose as onlyCollapsing,
		/// for expanding.
		/// </summary>
		protected bool onlyExpanding;


		private object notificationLock = new object();
		/// <summary>
		/// Dispose sets this under notificationLock. The folder event handlers read it under that
		/// lock before queuing UI work, and again inside the queued delegate, so work queued before
		/// disposal is dropped.
		/// </summary>
		private bool notificationsDisable;

		/// <summary>
		/// True while Instance_CultureChanged restores the selection, so treeView_AfterSelect does
		/// not raise FolderSelect for a rebuild the user did not cause.
		/// </summary>
		private bool changingCulture;

		private IContainer components;
		protected TreeViewEx treeView;
		protected ContextMenuStrip menuContext;
		protected ToolStripMenuItem menuItem_Context_NewFolder;
		protected ToolStripMenuItem menuItem_Context_Rename;
		protected ToolStripMenuItem menuItem_Context_Delete;
		protected ToolStripMenuItem menuItem_Context_Mail_EmptyDeleted;
		protected ToolStripMenuItem menuItem_Context_Mail_ApplyRule;
		protected ToolStripMenuItem menuItem_Context_Mail_MarkAllMessagesAsRead;
		protected ToolStripSeparator menuItem_Context_Event_Separator1;
		protected ToolStripMenuItem menuItem_Context_NewItem;
		private ToolStripMenuItem menuItem_Context_Mail_DeleteJunkMessages;
		private ToolStripMenuItem menuItem_Context_Properties;
		private ToolStripMenuItem menuItem_Context_Open;
		private ToolStripMenuItem menuItem_Context_CopyFolder;
		private ToolStripMenuItem menuItem_Context_MoveFolder;
		private ToolStripSeparator menuItem_Context_FolderSelectSeparator;
		private ToolStripMenuItem menuItem_Context_SelectSubfolders;
		private ToolStripMenuItem menuItem_Context_DeselectSubfolders;
		/// <summary>
		/// Images 0 to 10 are named in InitializeComponent, and ResetIcon relies on those
		/// positions. Per-color event images are appended to the list by key.
		/// </summary>
		private ImageList imageListFolders;
		protected ToolStripMenuItem menuItem_Context_NewDistributionList;

		/// <summary>
		/// Creates new folders control.
		/// </summary>
		public controlFolders()
		{
			InitializeComponent();

			// The comparer plus Sorted keeps each level ordered as nodes are added. ResortNode
			// relies on this, removing and re-adding a node to move it to its new position.
			treeView.TreeViewNodeSorter = new TreeViewItemComparer();
			treeView.Sorted = true;
			treeView.Font = fontBold;

			// --- icons ---

			treeView.ImageList = imageListFolders;

			// When the tree is disposed, UnloadNodes runs; it detaches the storage handlers and
			// saves the expanded and checked paths.
			treeView.Disposed += new EventHandler(treeView_Disposed);

			// The culture handler stays subscribed for the control's lifetime and is removed in
			// Dispose.
			CultureChanger.Instance.CultureChanged += new EventHandler(Instance_CultureChanged);
		}

		/// <summary>
		/// Disposes this control.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			// Unsubscribing first and then setting notificationsDisable under the lock makes later
			// folder events return early. Delegates that are already queued check the same flag
			// before touching the tree.
			CultureChanger.Instance.CultureChanged -= Instance_CultureChanged;
			
			lock (notificationLock)
			{
				notificationsDisable = true;
			}
			
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			
			base.Dispose(disposing);
		}

		private void Instance_CultureChanged(object sender, EventArgs e)
		{
			// Rebuilds the tree so node texts follow the new culture. The selection is captured,
			// the nodes are unloaded (which saves expanded and checked paths) and loaded again,
			// and the selection is restored with changingCulture set, so no FolderSelect event is
			// raised.
			Folder selected = SelectedFolder;
			UnloadNodes();
			LoadNodes();
			changingCulture = true;
			SelectedFolder = selected;
			changingCulture = false;
		}

		#region Properties

		/// <summary>
		/// Show check boxes.
		/// </summary>
		[Category("Custom")]
		public bool ShowCheckboxes
		{
			// Turns native check boxes on or off for the whole tree. AddNodeSubfolder reads this
			// to hide the box on nodes whose ShowCheckBox is false.
			get { return treeView.CheckBoxes; }
			set 
			{
				treeView.CheckBoxes = value; 
			}
		}

		/// <summary>
		/// Check subfolders.
		/// </summary>
		[Category("Custom")]
		public bool CheckSubfolders
		{
			// When true, checking or unchecking a node in treeView_AfterCheck also loads and sets
			// all of its descendants.
			get { return (checkSubfolders); }
			set { checkSubfolders = value; }
		}

		/// <summary>
		/// Show context menu.
		/// </summary>
		[Category("Custom")]
		[NotifyParentProperty(true)]
		public bool ShowContextMenu
		{
			// Read by the mouse-up handler and by the Apps and Shift+F10 key handler; when false,
			// neither opens the menu.
			get { return (showContextMenu); }
			set { showContextMenu = value; }
		}

		/// <summary>
		/// Allow drag-and-drop.
		/// </summary>
		[Category("Custom")]
		public bool AllowDragDrop
		{
			get { return treeView.AllowDrop; }
			set { treeView.AllowDrop = value; }
		}

		/// <summary>
		/// Set settings key that is used for auto-preopening folders.
		/// </summary>
		[Category("Custom")]
		public string SettingsKey
		{
			// LoadNodes reads this key and UnloadNodes writes it. The stored value is the expanded
			// folder paths joined by newlines; a null or empty key means the expanded state is not
			// persisted.
			get { return (settingsKey); }
			set { settingsKey = value; }
		}

		/// <summary>
		/// Set settings key that is used for checked folders.
		/// </summary>
		[Category("Custom")]
		public string SettingsKeyChecked
		{
			// Same scheme as SettingsKey, but for the paths of checked folders.
			get { return (settingsKeyChecked); }
			set { settingsKeyChecked = value; }
		}

		/// <summary>
		/// Hide selection.
		/// </summary>
		[Category("Custom")]
		public bool HideSelection
		{
			get { return (treeView.HideSelection); }
			set { treeView.HideSelection = value; }
		}

		/// <summary>
		/// Only folders of certain type are shown and can be selected
		/// </summary>
		[Category("Custom")]
		public virtual FolderType DefaultFolderType
		{
			// Together with FilterFolderType, decides which folders ShouldDisplayFolder and
			// ShouldTraverseSubfolders accept and which icons ResetIcon picks. menuNewFolder_Click
			// also passes it to the new-folder form when it is nonzero.
			get { return (defaultFolderType); }
			set { defaultFolderType = value; }
		}

		/// <summary>
		/// Only folders of certain type are shown and can be selected
		/// </summary>
		[Category("Custom")]
		public virtual bool FilterFolderType
		{
			// Read whenever nodes are added or icons are reset, so changing it affects existing
			// nodes only after a reload.
			get { return (filterFolderType); }
			set { filterFolderType = value; }
		}

		/// <summary>
		/// Is this control a combo box replacement
		/// </summary>
		[Category("Custom")]
		public bool ComboBoxMode
		{
			get { return comboBoxMode; }
			set { comboBoxMode = value; }
		}

		#endregion

    /// <summary>
    /// Ensures that the selected folder is always visible
    /// </summary>
    public void EnsureVisible()
    {
      // TreeNode.EnsureVisible expands the node's parents and scrolls the node into view; nothing
      // happens when no node is selected.
      if (treeView.SelectedNode != null)
        treeView.SelectedNode.EnsureVisible();
    }

		#region Events 

		/// <summary>
		/// Folder is selected.
		/// </summary>
		[Category("Custom")]
		public event EventHandler<FolderChangeEventArgs> FolderSelect;

		/// <summary>
		/// Folder is checked.
		/// </summary>
		[Category("Custom")]
		public event EventHandler<FolderChangeEventArgs> FolderCheck;

		#endregion
      
    #region Nodes

		/// <summary>
		/// Get or set selected folder.
		/// </summary>
		[Browsable(false)]
		public Folder SelectedFolder
		{
			get
			{
				// The selected node is cast to FolderTreeNode; the getter returns null when
				// nothing is selected.
				if (treeView.SelectedNode != null)
					return ((FolderTreeNode)treeView.SelectedNode).Folder;
				else
					return null;
			}
			set
			{
				// Until LoadNodes has built folderToNode, the folder is only remembered in
				// folderToSelect. AddNodeSubfolder selects it once its node exists.
				if (folderToNode == null)
				{
					folderToSelect = value;
					return;
				}

				if (value != null)
				{
					// FindFolderNode also loads the missing levels below the nearest shown
					// ancestor, so a folder inside collapsed branches can still be found.
					FolderTreeNode node = FindFolderNode(value);
					// When no node exists, the folder stays pending in folderToSelect and each
					// ancestor is handled: one that already has a node is expanded now, and one
					// without a node has its path added to expandPaths so it opens when created.
					// The AddNodeSubfolder call for the folder itself then selects it.
					if (node == null)
					{
						folderToSelect = value;
						Folder folder = value;
						do
						{ //expand parents
							// Paths already in expandPaths are skipped, which also keeps the list
							// free of duplicates.
							if (!expandPaths.Contains(folder.Path))
							{   
								FolderTreeNode foldernode;
								if (folderToNode.TryGetValue(folder, out foldernode))
								{ //expand now
									foldernode.Expand();
								}
								else 
								{ //expand on load
									expandPaths.Add(folder.Path);
								}
							}
							folder = folder.ParentFolder;
						} 
						while (folder != null);
					} 
					else 
					{
						// The node was found, so any earlier pending selection is dropped.
						folderToSelect = null;
					}

					// When the node was not found, this clears the visible selection until the
					// pending folder appears.
					treeView.SelectedNode = node;
					if (node != null)
						node.EnsureVisible();
				} else {
					treeView.SelectedNode = null;
				}
			}
		}

		/// <summary>
		/// Gets the folder that by default serves as a store for the selected folder objects.
		/// </summary>
		/// <returns>The folder that serves as a store for the selected folder objects. For example, Inbox serves as a store for Mail Folders.</returns>
		[Browsable(false)]
		public Folder SubstituteSelectedFolder
		{
			get
			{
				// Maps the selection through GetSubstituteFolder. For example, a folder with no
				// special type that has a UserRoot subfolder yields that subfolder.
				if (SelectedFolder != null)
					return GetSubstituteFolder(SelectedFolder);
				else
					return null;
			}
		}

		/// <summary>
		/// Gets or sets the checked folders.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IEnumerable<Folder> CheckedFolders
		{
			get
			{
				// Enumerated lazily from folderToNode, so only folders that currently have nodes
				// are reported. Descendants that were never loaded are not included, even under a
				// checked node.
				foreach (KeyValuePair<Folder, FolderTreeNode> p in folderToNode)
					if (p.Value.Checked)
						yield return p.Key;
			}

			set
			{
				// Before loading, the requested folders are copied into foldersToCheck, and
				// LoadNodes applies them later.
				if (folderToNode == null)
				{
					foldersToCheck = new List<Folder>(value);
					return;
				}

				// The nodes are copied to a list first because each uncheck raises AfterCheck.
				// With CheckSubfolders set, that handler can load new nodes and add to
				// folderToNode while the loop is running.
				List<FolderTreeNode> list = new List<FolderTreeNode>(folderToNode.Values);
				
				foreach (FolderTreeNode node in list)
					node.Checked = false;

				// Each requested folder is found (loading it under its nearest shown ancestor if
				// needed), checked and scrolled into view. Checking raises AfterCheck, which also
				// records the path in checkedPaths. Folders with no reachable node are skipped.
				foreach (Folder folder in value)
				{
					TreeNode n = FindFolderNode(folder);
					if (n != null)
					{
						n.Checked = true;
						n.EnsureVisible();
					}
				}
			}
		}

    /// <summary>
    /// Hook for subclasses. It is called inside LoadNodes under treeViewLock, before any account
    /// node is created; DetachCallbacks is its counterpart and is called from UnloadNodes.
    /// </summary>
    protected virtual void AttachCallbacks()
    {
    }

    protected virtual void DetachCallbacks()
    {
    }

		/// <summary>
		/// Indicates whether the specified folder should be shown as a top-level folder (not as subfolder of other folder).
		/// </summary>
		protected bool ShouldShowAsParent(Folder folder)
		{
			// UserRoot folders never act as node parents. AddNodeSubfolder climbs past them, so
			// their children hang under the next ancestor; for example, a subfolder of an
			// account's UserRoot appears directly under the account node.
			return (folder.SpecialType != SpecialFolderType.UserRoot);
		}

		/// <summary>
		/// Indicates whether the specified folder should be shown.
		/// </summary>
		/// <param name="folder">Folder to check.</param>
		/// <returns>TRue if should be shown, false otherwise.</returns>
		protected bool ShouldDisplayFolder(Folder folder)
		{
			// Internal folders and UserRoot folders never get a node of their own.
			if ((folder.dataObject.Flags & FolderFlags.Internal) != 0)
				return false;

			if (folder.SpecialType == SpecialFolderType.UserRoot)
				return false;

			if (filterFolderType)
			{
				// With filtering on, a folder whose type is exactly Root is shown only when it has
				// no account. Account roots stay hidden, and ShouldTraverseSubfolders decides
				// whether their contents still appear.
				if (folder.Type == FolderType.Root)
				{
					if (folder.Account == null)
						return true;

					return false;
				}

        
				// A folder with any of the requested type bits is shown; for example, a
				// DefaultFolderType of Contact accepts a Contact|Task folder.
				if ((folder.Type & defaultFolderType) != 0)
          return true;
        
				// A shared account root is shown when its account can hold a requested type, even
				// though the root itself has another type.
				if (folder.AccountFolder != null && (GetAccountFolderTypes(folder.AccountFolder.Account) & defaultFolderType) != 0 && folder.SpecialType == SpecialFolderType.SharedAccountRoot)
					return true;

				return false;
			}

			// Without filtering, every folder not excluded above is shown.
			return true; 
		}

		/// <summary>
		/// Indicates whether specified folder may contain subfolders to be shown.
		/// </summary>
		/// <param name="folder">Folder to check.</param>
		/// <returns>TRue if may contain subfolders, false otherwise.</returns>
		protected bool ShouldTraverseSubfolders(Folder folder)
		{
			// For a folder that is not shown itself, decides whether AddNodeSubfolder and
			// NewFolderEvent still look at its children and place them where the folder would have
			// been.
			if ((folder.dataObject.Flags & FolderFlags.Internal) != 0)
				return false;

			if (filterFolderType)
			{
				// A root is traversed when it has no account, or when its account allows a
				// requested type. For example, a mail account, which counts only as Mail, is
				// skipped entirely under a Contact filter.
				if ((folder.Type & FolderType.Root) != 0)
				{
					if (folder.Account == null)
						return true;

					if ((GetAccountFolderTypes(folder.Account) & defaultFolderType) == 0)
						return false;

					return true;
				}

				// Other folders are traversed in three cases: they have a requested type; they
				// belong to an account folder with no account; or their account allows a requested
				// type and they are a shared account root, a UserRoot, or a generic folder with no
				// custom type.
				if (((folder.Type & defaultFolderType) != 0)
					|| (folder.AccountFolder != null && folder.AccountFolder.Account == null)
					|| (folder.AccountFolder != null && (GetAccountFolderTypes(folder.AccountFolder.Account)
					& defaultFolderType) != 0 && 
					(folder.SpecialType == SpecialFolderType.SharedAccountRoot || 
					folder.SpecialType == SpecialFolderType.UserRoot || 
					(folder.Type == FolderType.Generic && folder.CustomType == null))))
					return true;

				return false;
			}

			return true;
		}       

		protected FolderType GetAccountFolderTypes(IAccount account)
		{
      // Mail accounts count as Mail only, and other accounts with folders report their
      // AllowedFolderTypes. Anything else yields 0, which fails every mask test against
      // DefaultFolderType.
      FolderType t = (FolderType)0;
      IAccountWithFolder account2 = account as IAccountWithFolder;
      if (account is MailAccount)
      {
        t = FolderType.Mail;
      }
      else if (account2 != null)
        t = account2.AllowedFolderTypes;
      
      return t;
		}
		      
		/// <summary>
		/// Specialize folder node
		/// </summary>
		/// <param name="folderNode">UI reprsentation of folder to specialize</param>
		protected virtual void SpecializeFolderNode(FolderTreeNode folderNode)
		{
		}
		
		/// <summary>
		/// Used for lazy loading of ancestors (i.e., adding dummy child)
		/// </summary>
		/// <param name="node">Folder node to lazy load subfolders for</param>
    private void PopulateNode(FolderTreeNode node)
		{
		  // Replaces the dummy placeholder with nodes for the real subfolders, once. The flag is
		  // cleared before loading, so calls made again during AddNodeSubfolder do nothing;
		  // holding treeViewLock keeps the folder event handlers from reading the maps halfway
		  // through the rebuild.
		  lock (treeViewLock)
		  {
  			if (node.hasDummyChildren)
  			{
  				node.hasDummyChildren = false;
  				node.Nodes.Clear();
  				foreach (Folder subfolder in node.Folder.Subfolders)
  					AddNodeSubfolder(node, subfolder, false);
  			}
		  }
		}

		/// <summary>
		/// Finds nearest visible parent of specified folder.
		/// </summary>
		/// <param name="folder">Folder to get nearest parent for.</param>
		/// <returns>Nearest visible parent.</returns>
		private Folder FindNearestParent(Folder folder)
		{
			// Climbs the ancestors until one would be shown; returns null when none would be.
			Folder parent = folder.ParentFolder;

			while ((parent != null) && !ShouldDisplayFolder(parent))
				parent = parent.ParentFolder;

			return parent;
		}

		/// <summary>
		/// Finds nearest visible parent node of specified folder.
		/// </summary>
		private FolderTreeNode FindNearestParentNode(Folder folder)
		{
			// Does the same climb as FindNearestParent, then maps that ancestor to its node, which
			// FindFolderNode may have to load first.
			Folder parent = folder.ParentFolder;

			while ((parent != null) && !ShouldDisplayFolder(parent))
				parent = parent.ParentFolder;

			if (parent == null)
				return null;

			return FindFolderNode(parent);
		}

		/// <summary>
		/// Finds a folder node for specified folder. If folder is not visible
		/// returns a folder node of nearest visible parent.
		/// </summary>
		/// <param name="folder">Folder to find folder node for.</param>
		/// <returns>Folder node for folder or nearest parent.</returns>
		protected FolderTreeNode FindFolderNode(Folder folder)
		{
			FolderTreeNode node;

			// Direct hit when the folder already has a node.
			if (folderToNode.TryGetValue(folder, out node))
				return (node);

			// Otherwise the nearest shown ancestor's node is looked up through
			// FindNearestParentNode, which calls back into this method, so missing levels are
			// loaded from the top down. That node's children are then populated and searched by
			// reference. The result is null when no shown ancestor exists or the folder is not
			// among the loaded children.
			node = FindNearestParentNode(folder);

			if (node != null)
			{
				PopulateNode(node);
				foreach (FolderTreeNode nd in node.Nodes)
				{
					if (object.ReferenceEquals(nd.Folder, folder))
						return nd;
				}
			}
			return null;
		}

		/// <summary>
		/// Deletes specified folder.
		/// </summary>
		/// <param name="folder">Folder to delete.</param>
		protected virtual void DeleteFolder(Folder folder)
		{
			TaskDialog.TaskDialog td = new TaskDialog.TaskDialog();
			
			if (folder != null)
			{
				// A folder with a UserRoot subfolder is replaced by that subfolder before anything
				// is deleted.
				folder = GetSubstituteFolder(folder);
				// Shift is read at the moment of deletion; it makes mail folders be deleted
				// outright instead of moved to the trash.
				bool reallyDelete = (Control.ModifierKeys & Keys.Shift) != 0;

				// Collects the folder's own type and the types of all of its descendants,
				// recursively.
				FolderType types = folder.Type | GetAllSubfoldersTypes(folder);
				
				// More than one type bit, not counting Root, means the subtree mixes item kinds,
				// so the warning lists them. For example, Mail|Contact has two bits and takes this
				// branch, while Mail|Root has one and gets the plain question.
				if (Utils.Utils.BitCount((uint)(types & ~FolderType.Root)) > 1)
				{
					System.Text.StringBuilder s = new System.Text.StringBuilder();
					if ((types & FolderType.Contact) != 0) s.Append(Resources.UI.Controls_base.contacts);
					if ((types & FolderType.Event) != 0) s.Append(Resources.UI.Controls_base.events);
					if ((types & FolderType.Task) != 0) s.Append(Resources.UI.Controls_base.tasks);
					if ((types & FolderType.Mail) != 0) s.Append(Resources.UI.Controls_base.emails);					
					s.Remove(s.Length - 2, 2);
					
					td.Content = String.Format(Resources.UI.Controls_base.TheFolderYouAreAboutToDelete, folder.DisplayName, s.ToString());
					td.MainIcon = MessageBoxIcon.Exclamation;
				}
				else
				{
					td.Content = String.Format(Resources.UI.Controls_base.AreYouSureYouWantToDelete, folder.DisplayName);
					td.MainIcon = MessageBoxIcon.Question;
				}
				
				// The confirmation can be turned off with the dialog's check box and is shown by
				// default. Any answer other than Yes returns before the setting is saved, so
				// ticking the box and choosing No keeps the dialog on.
				if (Settings.Settings.Instance.GetBoolValue("AskBeforeDeletingFolder", true))
				{
					td.WindowTitle = Resources.UI.Controls_base.DeleteFolder;
					td.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;
				
					td.VerificationFlagChecked = false;
					td.VerificationText = Resources.UI.Controls_base.DontAskMeAgain;

					if ((DialogResult)td.Show() != DialogResult.Yes)
					{
						return;
					}

					Settings.Settings.Instance.SetBoolValue("AskBeforeDeletingFolder", !td.VerificationFlagChecked);
				}

				try
				{
					// Folders with the Mail bit go to the trash unless Shift was held; every other
					// kind of folder is deleted permanently.
					if ((folder.Type & FolderType.Mail) != 0 && !reallyDelete)
						folder.MoveToTrash();
					else
						folder.Delete();
				}
				catch (MailExceptions.OperationException oe)
				{
					// Only operation failures are reported in a message box; other exceptions
					// propagate to the caller.
					MessageBox.Show(String.Format(Resources.UI.Controls_base.DeletingTheFolderFailed, oe.Message), Resources.UI.Controls_base.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		/// <summary>
		/// Gets all types of all subfolders combined.
		/// </summary>
		/// <param name="folder">Folder to get type of all subfolders.</param>
		/// <returns>Type of all subfolders.</returns>
		protected FolderType GetAllSubfoldersTypes(Folder folder)
		{
		  // Combines, depth first, the Type of every descendant with bitwise OR. A folder with no
		  // subfolders yields 0, and the folder's own type is not included.
		  FolderType type = (FolderType)0;

			foreach (Folder f in folder.Subfolders)
				type |= (f.Type) | GetAllSubfoldersTypes(f);

			return type;
		}

		/// <summary>
		/// Creates a new folder in specified folder.
		/// </summary>
		/// <param name="parentFolder">Parent folder.</param>
		protected virtual void CreateFolder(Folder parentFolder)
		{
			// Null is ignored. Otherwise the new-folder form opens for the substitute, so a folder
			// created on an account goes into its UserRoot.
			if (parentFolder != null)
			{
				parentFolder = GetSubstituteFolder(parentFolder);
				formNewFolder.Show(ParentForm, parentFolder);
			}
		}

		/// <summary>
		/// If folder has user folder subfolder, returns this user folder. Otherwise returns specified folder.
		/// </summary>
		/// <param name="folder">Folder to get substitute for.</param>
		/// <returns>Substitute folder.</returns>
		protected virtual Folder GetSubstituteFolder(Folder folder)
		{
			// Only folders with no special type are substituted, and only by a direct child whose
			// type is UserRoot; the first such child is used. The method is virtual, so subclasses
			// may map folders differently.
			if (folder.SpecialType == SpecialFolderType.Undefined)
			{
				foreach (Folder f in folder.Subfolders)
					if (f.SpecialType == SpecialFolderType.UserRoot)
						return f;
			}

			return folder;
		}

		protected void OnFolderSelect()
		{
			// The event is raised only when something listens. No selection reports a null folder.
			// A ghost folder or a non-folder node is deselected instead of being reported.
			if (FolderSelect != null)
			{
				if (treeView.SelectedNode == null)
				{
					FolderSelect(this, new FolderChangeEventArgs(null, false));
					return;
				}
        else if (treeView.SelectedNode is FolderTreeNode)
        {
          FolderTreeNode node = treeView.SelectedNode as FolderTreeNode;
          if (node.Folder.IsGhost)
          {
            treeView.SelectedNode = null;
            return;
          }

          // The event carries the node's check state along with the folder.
          FolderSelect(this, new FolderChangeEventArgs(node.Folder, treeView.SelectedNode.Checked));
        }
				else
          treeView.SelectedNode = null;
			}
		}

		protected virtual void OnFolderCheck(FolderChangeEventArgs args)
		{
			if (FolderCheck != null)
				FolderCheck(this, args);
		}

		protected virtual void NewFolderEvent(object sender, FolderEventArgs e)
		{
      // Runs on whichever thread raised the notification. Where the node goes is decided under the
      // locks, and the tree itself is changed later on the UI thread.
      lock (notificationLock)
      {
        if (notificationsDisable)
          return;

        Folder parent = null;
        FolderTreeNode parentNode = null;
        lock (treeViewLock)
        {
				// A shown folder needs a parent. If its nearest shown ancestor exists, is not
				// TopFolder and has no node yet, the folder will appear when that ancestor is
				// loaded, so nothing is queued.
				if (ShouldDisplayFolder(e.Folder))
				{
					parent = FindNearestParent(e.Folder);

					if (parent != null && !object.ReferenceEquals(parent, Folder.TopFolder) &&
						!folderToNode.TryGetValue(parent, out parentNode))
						return;

					// Account roots arrive here from AccountFolder_PropertyChanged, because
					// folder_NewFolder filters roots out. They are marked expanded so they open on
					// insertion.
					if ((e.Folder.Type & FolderType.Root) != 0 && e.Folder.Account != null)
						expandPaths.Add(e.Folder.Path);
				}
				else if ((e.Folder.dataObject.Flags & FolderFlags.UniqueInferiorType) == 0 && ShouldTraverseSubfolders(e.Folder))
				{
					// susbstitute folder
					foreach (Folder folder in e.Folder.Subfolders)
						NewFolderEvent(this, new FolderEventArgs(folder));
					// Hidden folders that can be traversed end here: their children were handled
					// as new folders recursively, and nothing is queued for the folder itself.
					return;
				}
        }
        // The captured parent and parentNode are read later, on the UI thread. The delegate checks
        // notificationsDisable again because the control may be disposed between queuing and
        // running.
        MethodInvoker newFolderInvoker = new MethodInvoker(delegate()
          {
            if (notificationsDisable)
              return;

            treeView.BeginUpdate();
            TreeNode itm;
            lock (treeViewLock)
            {
              // A known parent has three cases. If it is empty and collapsed, it gets a
              // placeholder; if it is already loaded, the real node is added; if it still holds a
              // placeholder, the folder is left for PopulateNode to list. With no parent node, the
              // folder goes to the top level.
              if (parentNode != null)
              {
                // The placeholder gives the collapsed parent an expand glyph, and the new folder
                // is then loaded on first expand like any other.
                if (parentNode.Nodes.Count == 0 && !parentNode.IsExpanded)
                {
                  itm = new TreeNode();
                  itm.Tag = "dummy";
                  parentNode.hasDummyChildren = true;
                  parentNode.Nodes.Add(itm);
                }
                else if (!parentNode.hasDummyChildren)
                  AddNodeSubfolder(parentNode, e.Folder, false);
              }
              else
                AddNodeSubfolder(null, e.Folder, false);

              // Reopens the parent when its path is remembered as expanded. A non-null parentNode
              // means parent was found above, so parent is not null here.
              if (parentNode != null && expandPaths.Contains(parent.Path))
                parentNode.Expand();
            }

            treeView.EndUpdate();
          });

        // The work is queued rather than run inline, so the notifying thread never touches the
        // tree. notificationLock is released once the delegate is posted.
        Marshaling.SafeBeginInvoke(this, newFolderInvoker);
      }
		}

		protected virtual void RemoveFolderEvent(object sender, FolderEventArgs e)
		{
      lock (notificationLock)
      {
        if (notificationsDisable)
          return;

        FolderTreeNode node;
        lock (treeViewLock)
        {
          // Folders without a node (never loaded, hidden, or already removed) need no UI work.
          if (!folderToNode.TryGetValue(e.Folder, out node))
            return;
        }

        MethodInvoker removeFolderInvoker = new MethodInvoker(delegate()
          {
            if (notificationsDisable)
              return;
            FolderTreeNode parent;
            lock (treeViewLock)
            {
              // Removes the node, then walks upward removing ancestors that ShouldDisplayFolder
              // rejects and that are now empty. Such ancestors were added only to hold a child.
              // The walk stops at the top level, at a shown folder, or at a parent that still has
              // children.
              for (; ; )
              {
                // The parent is read before RemoveNode detaches the node from the tree.
                parent = node.Parent as FolderTreeNode;

                RemoveNode(node);

                if (parent == null || ShouldDisplayFolder(parent.Folder) || parent.Nodes.Count != 0)
                  break;


                node = parent;
              }
            }
          });
        Marshaling.SafeBeginInvoke(this, removeFolderInvoker);
      }
		}

		protected virtual void folder_NewFolder(object sender, FolderEventArgs e)
		{
			// Root folders are ignored here. Account roots are added through LoadNodes,
			// LocalAccounts_AccountsAdded and AccountFolder_PropertyChanged instead.
			if ((e.Folder.Type & FolderType.Root) == 0)
				NewFolderEvent(sender, e);
		}

		protected void folder_RemoveFolder(object sender, FolderEventArgs e)
		{
			if ((e.Folder.Type & FolderType.Root) == 0)
				RemoveFolderEvent(sender, e);
		}

		private void folder_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
      lock (notificationLock)
      {
        if (notificationsDisable)
          return;

        Folder folder;
        FolderTreeNode node;
        lock (treeViewLock)
        {
          // The sender must be a Folder that has a node; changes on folders that were never loaded
          // are ignored.
          folder = sender as Folder;

          if (!folderToNode.TryGetValue(folder, out node))
            return;
        }

        Marshaling.SafeBeginInvoke(this, new MethodInvoker(delegate()
        {
          if (notificationsDisable)
            return;

          // Any property change refreshes the icon, for example after a color change on an event
          // folder.
          node.ResetIcon(this);

          // Comparing against OriginalDisplayName rather than Text keeps this test correct even if
          // SpecializeFolderNode has changed the node's Text.
          if (node.OriginalDisplayName != node.Folder.DisplayName)
          {
            node.OriginalDisplayName = node.Text = node.Folder.DisplayName;
            SpecializeFolderNode(node);
            // A renamed node is moved to its new sorted position.
            ResortNode(node);
          }
        }
        ));
      }
		}

		#endregion

		#region Event handlers

		/// <summary>
		/// Dispose event handler
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		/// <remarks>don't do this in design mode!</remarks>
		private void treeView_Disposed(object sender, EventArgs e)
		{
			// Skipped in the designer, where OnLoad never called LoadNodes.
			if (!UIUtils.DesignMode)
			{
        UnloadNodes();
			}
		}

		/// <summary>
		/// After select event handler.
		/// </summary>
		private void treeView_AfterSelect(object sender, TreeViewEventArgs e)
		{
			// Selection events are suppressed in three cases: while oldSelectedNode is set (a
			// right-click or a drag has temporarily moved the selection), in combo box mode (where
			// a click or Enter confirms instead), and while the tree is rebuilt for a culture
			// change.
			if ((oldSelectedNode == null) && !comboBoxMode && !changingCulture)
				OnFolderSelect();
		}

		/// <summary>
		/// Key down event handler.
		/// </summary>
		private void treeView_KeyDown(object sender, KeyEventArgs e)
		{
			// In combo box mode only Enter confirms the current node. Other keys are passed on as
			// this control's own KeyDown, so the parent can react to them.
			if (comboBoxMode)
			{
				if (e.KeyCode == Keys.Enter)
				{
					OnFolderSelect();
				}
				else
				{
					OnKeyDown(e);
				}
				return;
			}

			// Delete goes through DeleteFolder, which substitutes, asks for confirmation, and
			// chooses between trash and permanent deletion.
			if (e.KeyCode == Keys.Delete)
			{
				DeleteFolder(SelectedFolder);
				e.Handled = true;
			} 
			else if (e.KeyCode == Keys.Apps || (e.KeyCode == Keys.F10 && e.Shift))
			{
				// The menu opens just below the selected node's bounds.
				if (treeView.SelectedNode != null && showContextMenu)
				{
					Folder selected = ((FolderTreeNode)treeView.SelectedNode).Folder;
					Point p = treeView.SelectedNode.Bounds.Location;
					p.Offset(0, treeView.SelectedNode.Bounds.Height);
					OpenContextMenu(p, selected);
					
					e.Handled = true;
				}
			}
			
			// `copy (`
			if ( (e.KeyCode == Keys.C && e.Control) || (e.KeyCode == Keys.Insert && e.Control) )
			{
				if (SelectedFolder != null)
				{
					// Puts two entries on the clipboard: the folder's display path as Unicode
					// text, for other applications, and its internal path under a custom format
					// that the paste branch and PreviewKeyDown look for. The custom entry is set
					// without automatic conversion.
					IDataObject d = new DataObject();
					d.SetData(DataFormats.UnicodeText, true, SelectedFolder.DisplayPath);
					d.SetData("zaltaVik/Folder", false, SelectedFolder.Path);
					try
					{
						// Clipboard access fails with ExternalException when another process holds
						// the clipboard; the copy is then silently dropped.
						Clipboard.SetDataObject(d);
					}
					catch (ExternalException)
					{ }
				}
			}
			else if ( (e.KeyCode == Keys.V && e.Control)  || (e.KeyCode == Keys.Insert && e.Shift) )
			{
				// Paste copies the folder named by the stored path into the selected folder. A
				// path that no longer resolves, or having no selection, does nothing.
				if (Clipboard.GetDataObject().GetDataPresent("zaltaVik/Folder"))
				{
					string path = (string)Clipboard.GetDataObject().GetData("zaltaVik/Folder", true);
					if (path != null)
					{
						Folder source = Folder.GetFolder(path);
						if (source != null && SelectedFolder != null)
						{
							try
							{
								source.Copy(SelectedFolder);
							}
							catch (MailExceptions.OperationException MOE)
							{
								MessageBox.Show(MOE.Message, Resources.UI.Controls_base.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Mouse up event handler
		/// </summary>
		private void treeView_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right && showContextMenu)
			{
				// A right-click on a node selects it while the menu is open and saves the previous
				// selection in oldSelectedNode; contextMenuStrip_Closing restores it. A
				// right-click on empty space opens the menu with no folder.
				TreeNode node = treeView.GetNodeAt(e.X, e.Y);

				if (node != null)
				{
					Folder folder = ((FolderTreeNode)node).Folder;
					oldSelectedNode = treeView.SelectedNode;
					treeView.SelectedNode = node;

					OpenContextMenu(e.Location, folder);
				}
				else
				{
					OpenContextMenu(e.Location, null);
				}
			}
		}

		/// <summary>
		/// Before label edit event.
		/// </summary>
		protected virtual void treeView_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			// Only ordinary folders, whose SpecialType is Undefined, can be renamed. For special
			// folders and non-folder nodes the edit is cancelled.
			FolderTreeNode node = e.Node as FolderTreeNode;

			Folder folder;
			if ((node == null) || (folder = node.Folder).SpecialType != SpecialFolderType.Undefined)
			{
				e.Node.EndEdit(true);
				e.CancelEdit = true;
			}
			else
			{
				TextBox tb = treeView.EditControl;
				// Mono's TreeView edits in a text box of its own, with no native edit window: it
				// starts from the node text and hands the typed name to AfterLabelEdit.
				if (tb == null)
					return;

				// When the node text differs from the folder's DisplayName, the edit box starts
				// with the DisplayName instead.
				if (e.Node.Text != (folder).DisplayName)
					tb.Text = (folder).DisplayName;

				// Ensure that the text box bounds are updated as the user
				// may have changed the text.
				((NativeWindow)tb.WindowTarget).ReleaseHandle();
			}
		}

		private void treeView_ItemDrag(object sender, ItemDragEventArgs e)
		{
			// The node object itself is the drag payload. DragEnter, DragOver and DragDrop
			// recognise it by the FolderTreeNode data type.
			treeView.DoDragDrop(e.Item as TreeNode, DragDropEffects.Move);
		}

		private void treeView_DragDrop(object sender, DragEventArgs e)
		{
			try
			{
				FolderTreeNode target, node;
				// The drop coordinates are in screen space and are converted to tree coordinates.
				Point pt = treeView.PointToClient(new Point(e.X, e.Y));
				target = treeView.GetNodeAt(pt) as FolderTreeNode;

				// The selection borrowed by DragOver to highlight the target is restored before
				// any work is done. Clearing oldSelectedNode lets AfterSelect report selections
				// again.
				TreeNode oldNode = oldSelectedNode;

				treeView.HideSelection = oldHideSelection;
				treeView.SelectedNode = oldNode;

				oldSelectedNode = null;

				if (target == null)
					return;

				if (e.Data.GetDataPresent(typeof(ReadOnlyCollection<MailItem>)))
				{
					ReadOnlyCollection<MailItem> items = (ReadOnlyCollection<MailItem>)
						e.Data.GetData(typeof(ReadOnlyCollection<MailItem>));

					Folder folder = Folder.AllItems;

					// The items go into the target's substitute, so dropping on an account puts
					// them into its UserRoot.
					Folder substitute = GetSubstituteFolder(target.Folder);

					if (substitute == null)
						return;

          // KeyState bit 8 is the Ctrl key (Mono's drops carry no key state, so the keyboard is
          // asked too). Ctrl copies the items and anything else moves them, going through the
          // AllItems collection into the substitute of the drop target.
          if ((e.KeyState & 8) != 0 || (ModifierKeys & Keys.Control) != 0)
            folder.MailItems.CopyRange(items, substitute);
          else
            folder.MailItems.MoveRange(items, substitute);
				}
				else if (e.Data.GetDataPresent(typeof(ReadOnlyCollection<EventItem>)))
				{
					ReadOnlyCollection<EventItem> items = (ReadOnlyCollection<EventItem>)
						e.Data.GetData(typeof(ReadOnlyCollection<EventItem>));

					Folder folder = Folder.AllItems;

					Folder substitute = GetSubstituteFolder(target.Folder);

					if (substitute == null)
						return;

          // Event, task and contact drops choose a copy only from the Ctrl bit (8) of KeyState.
          if ((e.KeyState & 8) != 0)
            folder.EventItems.CopyRange(items, substitute);
          else
            folder.EventItems.MoveRange(items, substitute);
				}
				else if (e.Data.GetDataPresent(typeof(ReadOnlyCollection<TaskItem>)))
				{
					ReadOnlyCollection<TaskItem> items = (ReadOnlyCollection<TaskItem>)
						e.Data.GetData(typeof(ReadOnlyCollection<TaskItem>));

					Folder folder = Folder.AllItems;

					Folder substitute = GetSubstituteFolder(target.Folder);
					
					if (substitute == null)
						return;

          if ((e.KeyState & 8) != 0)
            folder.TaskItems.CopyRange(items, substitute);
          else
            folder.TaskItems.MoveRange(items, substitute);
				}
				else if (e.Data.GetDataPresent(typeof(ReadOnlyCollection<ContactItem>)))
				{
					ReadOnlyCollection<ContactItem> items = (ReadOnlyCollection<ContactItem>)
						e.Data.GetData(typeof(ReadOnlyCollection<ContactItem>));
					
					// A single contact dragged from a folder of a Jabber account is neither moved
					// nor copied; only a warning is shown.
					if (items.Count == 1 && (items[0].Folder.Type | FolderType.Root) != 0 && items[0].Folder.Account is MailClient.Jabber.JabberAccount)
						MessageBox.Show(Resources.UI.Controls_base.IMContactCantBeMoved, Resources.UI.Controls_base.UnableToMoveIMContact, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					else
					{
						Folder folder = Folder.AllItems;
					
						Folder substitute = GetSubstituteFolder(target.Folder);
					
						if (substitute == null)
							return;
					
						if ((e.KeyState & 8) != 0)
							folder.ContactItems.CopyRange(items, substitute);
						else
							folder.ContactItems.MoveRange(items, substitute);
					}
				}
				else if (e.Data.GetDataPresent(typeof(FolderTreeNode)))
				{
					// For a folder drop, the dragged node's folder is copied or moved into the
					// target's substitute.
					node = (FolderTreeNode)e.Data.GetData(typeof(FolderTreeNode));

					Folder source = node.Folder;
					Folder substitute = GetSubstituteFolder(target.Folder);
					// Appending the delimiter makes the prefix test compare whole path segments.
					// With delimiter '/', dropping A onto A/B gives "A/B/", which starts with
					// "A/", so the drop is refused; dropping A onto AB gives "AB/", which does
					// not, so it is allowed. Dropping a folder onto itself is also refused.
					string s1 = source.Path + source.Delimiter;
					string s2 = substitute.Path + substitute.Delimiter;

					if (!s2.StartsWith(s1))
					{
            if ((e.KeyState & 8) != 0)
							source.Copy(substitute);
						else
							source.Move(substitute);

						// The target is expanded so the moved or copied folder is visible under
						// it.
						target.Expand();
					}
				}
				else if (e.Data.GetDataPresent(DataFormats.FileDrop))
				{
					// Each file is handled by its extension (.eml, .ics or .vcf); any other file
					// is skipped.
					Folder substitute = GetSubstituteFolder(target.Folder);
					string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
					
					foreach (string file in files)
					{
						try
						{
							if (file.EndsWith(".eml"))
							{
								// A non-mail target stops the whole file loop at the first .eml
								// file, not just that one file.
								if ((substitute.Type & FolderType.Mail) == 0)
								{
							  	MessageBox.Show(String.Format(Resources.UI.Controls_base.CannotAddFileBecauseFolderIsntAMailFolder, Path.GetFileName(file), substitute.DisplayName), Resources.UI.Forms.ErrorTitle, MessageBoxButtons.OK);
							  	break;
							  }
							  
							  // The file is opened read-only with shared read access and parsed
							  // into a new message, which is added to the substitute.
							  using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
							  	substitute.MailItems.Add(new MailItem(new MailParser(fs)));
							}
							else if (file.EndsWith(".ics"))
							{
								// Calendar and contact files go through their importers, each
								// running inside a modal progress dialog.
								MailClient.Importers.Ics.IcsImport imp = new MailClient.Importers.Ics.IcsImport(file, substitute);
								using (formProgress fp = new formProgress(imp.Name, imp.ImportDataWorker, true))
									fp.ShowDialog();
							}
							else if (file.EndsWith(".vcf"))
							{
								MailClient.Importers.Vcf.VcfImport imp = new MailClient.Importers.Vcf.VcfImport(new string[]{file}, substitute);
								using (formProgress fp = new formProgress(imp.Name, imp.ImportDataWorker, true))
									fp.ShowDialog();
							}
						}
						catch (Exception ex)
						{
							// An exception from a single file is shown, and the loop continues
							// with the next file.
							MessageBox.Show(String.Format(Resources.UI.Controls_base.CannotImportFiles, ex.Message), Resources.UI.Controls_base.Import, MessageBoxButtons.OK);
						}
					}
				}
			}
			catch (MailExceptions.OperationException MOE)
			{
				// Operation failures from the copies and moves above surface here, after the
				// selection has already been restored.
				MessageBox.Show(MOE.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void treeView_DragEnter(object sender, DragEventArgs e)
		{
			// Sets the first drag effect from the data type alone. Ctrl (KeyState bit 8) turns a
			// move into a copy, and file drops are always copies. DragOver then refines the effect
			// for each target.
			if (e.Data.GetDataPresent(typeof(ReadOnlyCollection<MailItem>)))
			{
				e.Effect = (e.KeyState & 8) != 0 ? DragDropEffects.Copy : DragDropEffects.Move;
			}
			else if (e.Data.GetDataPresent(typeof(ReadOnlyCollection<EventItem>)))
			{
				e.Effect = (e.KeyState & 8) != 0 ? DragDropEffects.Copy : DragDropEffects.Move;
			}
			else if (e.Data.GetDataPresent(typeof(ReadOnlyCollection<TaskItem>)))
			{
				e.Effect = (e.KeyState & 8) != 0 ? DragDropEffects.Copy : DragDropEffects.Move;
			}
			else if (e.Data.GetDataPresent(typeof(ReadOnlyCollection<ContactItem>)))
			{
				e.Effect = (e.KeyState & 8) != 0 ? DragDropEffects.Copy : DragDropEffects.Move;
			}
			else if (e.Data.GetDataPresent(typeof(FolderTreeNode)))
			{
				e.Effect = (e.KeyState & 8) != 0 ? DragDropEffects.Copy : DragDropEffects.Move;
			}
			else if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				e.Effect = DragDropEffects.Copy;
			}
			else
			{
				e.Effect = DragDropEffects.None;
			}
		}

		private void treeView_DragOver(object sender, DragEventArgs e)
		{
			Point pt = new Point(e.X, e.Y);

			// On the first DragOver of a drag, the current selection and HideSelection are saved,
			// and selection is made visible so the node under the cursor can be highlighted by
			// selecting it. DragDrop and DragLeave restore the saved state.
			if (oldSelectedNode == null)
			{
				oldSelectedNode = treeView.SelectedNode;
				oldHideSelection = HideSelection;

				HideSelection = false;
			}

			FolderTreeNode target = treeView.GetNodeAt(treeView.PointToClient(pt)) as FolderTreeNode;
			// Because oldSelectedNode is now set, selecting the node under the cursor raises no
			// FolderSelect.
			treeView.SelectedNode = target;

			if (target != null)
			{
				GetSubstituteFolder(target.Folder);

				if (e.Data.GetDataPresent(typeof(ReadOnlyCollection<MailItem>)))
				{
					// Items are accepted only by folders of their own type. The test uses the
					// target itself, not its substitute.
					e.Effect = (target.Folder.Type & FolderType.Mail) != 0 ? DragDropEffects.Move : DragDropEffects.None;
				}
				else if (e.Data.GetDataPresent(typeof(ReadOnlyCollection<EventItem>)))
				{
					e.Effect = (target.Folder.Type & FolderType.Event) != 0 ? DragDropEffects.Move : DragDropEffects.None;
				}
				else if (e.Data.GetDataPresent(typeof(ReadOnlyCollection<TaskItem>)))
				{
					e.Effect = (target.Folder.Type & FolderType.Task) != 0 ? DragDropEffects.Move : DragDropEffects.None;
				}
				else if (e.Data.GetDataPresent(typeof(ReadOnlyCollection<ContactItem>)))
				{
					e.Effect = (target.Folder.Type & FolderType.Contact) != 0 ? DragDropEffects.Move : DragDropEffects.None;
				}
				else if (e.Data.GetDataPresent(typeof(FolderTreeNode)))
				{
					FolderTreeNode node = (FolderTreeNode)e.Data.GetData(typeof(FolderTreeNode));
					Folder source = node.Folder;
					// Uses the same whole-segment prefix test as DragDrop, against the target
					// itself, so a folder cannot be dropped into its own subtree.
					string s1 = source.Path + source.Delimiter;
					string s2 = target.Folder.Path + target.Folder.Delimiter;
					e.Effect = s2.StartsWith(s1) ? DragDropEffects.None : DragDropEffects.Move;
				}
			}
		}

		private void treeView_AfterCheck(object sender, TreeViewEventArgs e)
		{
			// The node's children are loaded before the cascade so a collapsed subtree is covered
			// too. Each child assignment raises AfterCheck again, which cascades further and fires
			// FolderCheck once per node.
			if (checkSubfolders)
			{
				PopulateNode(e.Node as FolderTreeNode);
				SwitchSubnodes(e.Node, e.Node.Checked);
			}

			OnFolderCheck(new FolderChangeEventArgs(((FolderTreeNode)e.Node).Folder, e.Node.Checked));

			// synchronize checked paths
			if (e.Node is FolderTreeNode)
			{
				Folder f;

        // checkedPaths mirrors the check state by path, without duplicates. UnloadNodes saves it,
        // and LoadCheckedPaths restores it.
        lock (treeViewLock)
        {
					f = (e.Node as FolderTreeNode).Folder;

					if (e.Node.Checked)
					{
						if (!checkedPaths.Contains(f.Path))
							checkedPaths.Add(f.Path);
					}
					else
					{
						checkedPaths.Remove(f.Path);
					}
        }
			}
		}

		/// <summary>
		/// Folder expand event handler.
		/// </summary>
		private void treeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
		{
			// Marks this click as an expand, so NodeMouseClick does not treat it as a choice in
			// combo box mode.
			onlyExpanding = true;

      if (e.Node is FolderTreeNode)
      {
        Folder f = ((FolderTreeNode)e.Node).Folder;

        lock (treeViewLock)
        {
          // The path is remembered so the folder reopens after a reload and new subfolders
          // arriving later expand it.
          if (!expandPaths.Contains(f.Path))
            expandPaths.Add(f.Path);
        }

        // load subfolders
        PopulateNode(e.Node as FolderTreeNode);
      }
		}
		
		private void contextMenuStrip_Closing(object sender, ToolStripDropDownClosingEventArgs e)
		{
			// Puts back the selection that the right-click replaced. oldSelectedNode is cleared
			// first, so AfterSelect treats this restore like any other selection.
			TreeNode oldNode = oldSelectedNode;
			oldSelectedNode = null;
			treeView.SelectedNode = oldNode;
		}
		#endregion

		protected virtual void OpenContextMenu(Point p, Folder folder)
		{
		  // The folder is stored for the menu's click handlers, which act on it rather than on the
		  // current selection.
		  this.contextMenuFolder = folder;
		  
			menuItem_Context_Properties.Visible = (folder != null);
			menuItem_Context_Open.Visible = (folder != null);

			// With no folder, the item-specific entries are disabled or hidden. New Folder keeps
			// its current state, and its handler then falls back to the fallback mail account's
			// folder.
			if (folder == null)
			{
        this.menuItem_Context_NewItem.Enabled = false;
        this.menuItem_Context_NewDistributionList.Enabled = false;
        this.menuItem_Context_Rename.Enabled = false;
        this.menuItem_Context_Delete.Enabled = false;
        this.menuItem_Context_MoveFolder.Enabled = false;
        this.menuItem_Context_CopyFolder.Enabled = false;

        this.menuItem_Context_Event_Separator1.Visible
          = this.menuItem_Context_Mail_ApplyRule.Visible
          = this.menuItem_Context_Mail_EmptyDeleted.Visible
          = this.menuItem_Context_Mail_DeleteJunkMessages.Visible
          = this.menuItem_Context_Mail_MarkAllMessagesAsRead.Visible = false;
        this.menuItem_Context_Rename.Visible = this.menuItem_Context_Delete.Visible = true;

			  menuItem_Context_FolderSelectSeparator.Visible = false;
			  menuItem_Context_SelectSubfolders.Visible = false;
			  menuItem_Context_DeselectSubfolders.Visible = false;
			}
			else
			{
        SpecialFolderType t = folder.SpecialType;

        // The first matching type bit picks the layout, tested in the order Mail, Event, Task,
        // Contact, so a folder with several types gets the menu of the first one.
        if ((folder.Type & FolderType.Mail) != 0)
        {
          menuItem_Context_NewItem.Enabled = true;
          this.menuItem_Context_NewDistributionList.Enabled = false;
          menuItem_Context_NewFolder.Enabled = true;

          // Special folders such as Inbox can be copied but cannot be renamed, moved or deleted.
          this.menuItem_Context_Rename.Enabled = t == SpecialFolderType.Undefined;
          this.menuItem_Context_CopyFolder.Enabled = true;
          this.menuItem_Context_MoveFolder.Enabled = t == SpecialFolderType.Undefined;
          this.menuItem_Context_Delete.Enabled = t == SpecialFolderType.Undefined;

          this.menuItem_Context_Event_Separator1.Visible = true;
          // Empty Deleted appears only on Trash, and Delete Junk Messages only on Spam.
          this.menuItem_Context_Mail_EmptyDeleted.Visible = t == SpecialFolderType.Trash;
          this.menuItem_Context_Mail_DeleteJunkMessages.Visible = t == SpecialFolderType.Spam;
          this.menuItem_Context_Mail_ApplyRule.Visible = this.menuItem_Context_Mail_MarkAllMessagesAsRead.Visible = true;
          this.menuItem_Context_Rename.Visible = this.menuItem_Context_Delete.Visible = true;

          menuItem_Context_FolderSelectSeparator.Visible = false;
          menuItem_Context_DeselectSubfolders.Visible = false;
          menuItem_Context_SelectSubfolders.Visible = false;
        }
        else if ((folder.Type & FolderType.Event) != 0)
        {
          menuItem_Context_NewItem.Enabled = true;
          this.menuItem_Context_Rename.Enabled = t == SpecialFolderType.Undefined;
          this.menuItem_Context_NewDistributionList.Enabled = false;
          this.menuItem_Context_CopyFolder.Enabled = true;
          this.menuItem_Context_MoveFolder.Enabled = t == SpecialFolderType.Undefined;
          this.menuItem_Context_Delete.Enabled = t == SpecialFolderType.Undefined;

          this.menuItem_Context_Event_Separator1.Visible = true;
          this.menuItem_Context_Mail_ApplyRule.Visible
            = this.menuItem_Context_Mail_EmptyDeleted.Visible
            = this.menuItem_Context_Mail_DeleteJunkMessages.Visible
            = this.menuItem_Context_Mail_MarkAllMessagesAsRead.Visible = false;
          this.menuItem_Context_Rename.Visible = this.menuItem_Context_Delete.Visible = true;

          // Event, task and contact folders also offer checking or unchecking a whole subtree.
          menuItem_Context_FolderSelectSeparator.Visible = true;
          menuItem_Context_SelectSubfolders.Visible = true;
          menuItem_Context_DeselectSubfolders.Visible = true;
        }
        else if ((folder.Type & FolderType.Task) != 0)
        {
          menuItem_Context_NewItem.Enabled = true;
          this.menuItem_Context_Rename.Enabled = t == SpecialFolderType.Undefined;
          this.menuItem_Context_NewDistributionList.Enabled = false;
          this.menuItem_Context_CopyFolder.Enabled = true;
          this.menuItem_Context_MoveFolder.Enabled = t == SpecialFolderType.Undefined;
          this.menuItem_Context_Delete.Enabled = t == SpecialFolderType.Undefined;

          this.menuItem_Context_Event_Separator1.Visible = false;
          this.menuItem_Context_Mail_ApplyRule.Visible
            = this.menuItem_Context_Mail_EmptyDeleted.Visible
            = this.menuItem_Context_Mail_DeleteJunkMessages.Visible 
            = this.menuItem_Context_Mail_MarkAllMessagesAsRead.Visible = false;
          this.menuItem_Context_Rename.Visible= this.menuItem_Context_Delete.Visible = true;

          menuItem_Context_FolderSelectSeparator.Visible = true;
          menuItem_Context_SelectSubfolders.Visible = true;
          menuItem_Context_DeselectSubfolders.Visible = true;
        }
        else if ((folder.Type & FolderType.Contact) != 0)
        {
          menuItem_Context_NewItem.Enabled = true;
          this.menuItem_Context_NewDistributionList.Enabled = true;
          this.menuItem_Context_Rename.Enabled = t == SpecialFolderType.Undefined;
          this.menuItem_Context_CopyFolder.Enabled = true;
          this.menuItem_Context_MoveFolder.Enabled = t ==  SpecialFolderType.Undefined;
          this.menuItem_Context_Delete.Enabled = t == SpecialFolderType.Undefined;

          this.menuItem_Context_Event_Separator1.Visible = true;
          this.menuItem_Context_Rename.Visible = this.menuItem_Context_Delete.Visible = true;
          this.menuItem_Context_Mail_ApplyRule.Visible
            = this.menuItem_Context_Mail_EmptyDeleted.Visible 
            = this.menuItem_Context_Mail_DeleteJunkMessages.Visible 
            = this.menuItem_Context_Mail_MarkAllMessagesAsRead.Visible = false;

          menuItem_Context_FolderSelectSeparator.Visible = true;
          menuItem_Context_SelectSubfolders.Visible = true;
          menuItem_Context_DeselectSubfolders.Visible = true;
        }
				else
				{
          // Folders with none of these item types can use only New Folder, Open and Properties;
          // rename and delete are hidden.
          menuItem_Context_NewItem.Enabled = false;
          this.menuItem_Context_NewDistributionList.Enabled = false;
          menuItem_Context_NewFolder.Enabled = true;
          this.menuItem_Context_Rename.Enabled = false;
          this.menuItem_Context_CopyFolder.Enabled = false;
          this.menuItem_Context_MoveFolder.Enabled = false;
          this.menuItem_Context_Delete.Enabled = false;
          
          this.menuItem_Context_Event_Separator1.Visible = true;
          this.menuItem_Context_Mail_ApplyRule.Visible
            = this.menuItem_Context_Mail_EmptyDeleted.Visible 
            = this.menuItem_Context_Mail_DeleteJunkMessages.Visible
            = this.menuItem_Context_Mail_MarkAllMessagesAsRead.Visible = false;
					this.menuItem_Context_Rename.Visible = this.menuItem_Context_Delete.Visible = false;

					menuItem_Context_FolderSelectSeparator.Visible = false;
					menuItem_Context_DeselectSubfolders.Visible = false;
					menuItem_Context_SelectSubfolders.Visible = false;
				}
			}

			menuContext.Show(treeView, p);
		}
		
		/// <summary>
		/// On load event handler
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
      
      // --- fonts ---

			fontRegular = new Font(treeView.Font, FontStyle.Regular);
			fontBold = new Font(treeView.Font, FontStyle.Bold);
      fontAccount = new Font(treeView.Font, FontStyle.Bold);
			fontNoSelect = new Font(treeView.Font, FontStyle.Italic);

      // -- load ---
      
      if (!UIUtils.DesignMode)
        LoadNodes();
		}
    
		/// <summary>
		/// Loads control settings regarding nodes, i.e., paths to expand, 
		/// select folder, and load checked folders.
		/// </summary>
    protected void LoadNodes()
    {
      // Reading Handle creates the window handle if it does not exist yet, before any folder event
      // that marshals work to this control can arrive.
      IntPtr ptr = this.Handle;

			AccountManager am = AccountManager.Instance;
			
			treeView.BeginUpdate();
			// Clearing the tree and starting a new folderToNode map lets LoadNodes also serve for
			// reloads, such as the culture-change rebuild.
			treeView.Nodes.Clear();
			
			// --- mappings ---
			
			folderToNode = new Dictionary<Folder, FolderTreeNode>();
			// These subscriptions are paired with the removals in UnloadNodes, so LoadNodes and
			// UnloadNodes must alternate to avoid handling each event twice.
			Folder.NewFolder += new EventHandler<FolderEventArgs>(folder_NewFolder);
			Folder.RemoveFolder += new EventHandler<FolderEventArgs>(folder_RemoveFolder);
			am.LocalAccounts.AccountsAdded += new EventHandler<MailClient.Storage.ItemEventArgs<MailClient.Accounts.IAccount>>(LocalAccounts_AccountsAdded);
			
      // --- producers ---
			
			lock (treeViewLock)
			{
				// Expanded and checked paths are restored from newline-separated settings. The
				// empty entry produced by the trailing newline that UnloadNodes writes is dropped.
				if (String.IsNullOrEmpty(SettingsKey))
				{
				  expandPaths = new List<string>();
				}
				else
				  expandPaths = new List<string>(
				  Settings.Settings.Instance.GetValue(settingsKey, String.Empty).Split(new char[]{'\n'}, StringSplitOptions.RemoveEmptyEntries));
                
				if (String.IsNullOrEmpty(SettingsKeyChecked))
				{
				  checkedPaths = new List<string>();
				}
				else
				  checkedPaths = new List<string>(
				  Settings.Settings.Instance.GetValue(SettingsKeyChecked, String.Empty).Split(new char[]{'\n'}, StringSplitOptions.RemoveEmptyEntries));

        // Subclass hooks run before any account is loaded, still under treeViewLock.
        AttachCallbacks();
        LoadSpecialNodes();

				// Each standalone account that has a folder is loaded; accounts bound to it are
				// handled inside the per-account overload.
				foreach (IAccount account in am.StandaloneAccounts)
				{
					IAccountWithFolder accountWithFolder = 
						account as IAccountWithFolder;

					if (accountWithFolder != null)
					{
						LoadNodes(accountWithFolder);
					}
				}
				
				// --- add fallback account ---
				AddNodeSubfolder(null, MailClient.Accounts.AccountManager.Instance.FallbackMailAccount.AccountFolder, false);
			}

			// The selection and checks requested before loading are applied now that nodes exist.
			// An explicit CheckedFolders request takes precedence over the saved checked paths.
			if (folderToSelect != null)
				SelectedFolder = folderToSelect;

			if (foldersToCheck != null)
				CheckedFolders = foldersToCheck;
			else if (checkedPaths.Count > 0)
				LoadCheckedPaths();

			treeView.EndUpdate();
		}
		
		/// <summary>
		/// Loads nodes for specific account.
		/// </summary>
		/// <param name="account">Account to load nodes for.</param>
		protected virtual void LoadNodes(IAccountWithFolder account)
		{
			// Bound accounts are loaded before the binding account's own folder, recursively for
			// bindings nested inside bindings.
			if (account is IBindingAccount)
			{
				IBindingAccount ba = (IBindingAccount)account;

				// The folders of each bound account are loaded besides the binding account's own
				// (a mail account keeps the mail its POP3 account receives in its own folder).
				foreach (IAccount a in ((IBindingAccountConfiguration)ba.Configuration).Accounts)
				{
					IAccountWithFolder af = 
						a as IAccountWithFolder;

					if (af != null)
					{
						LoadNodes(af);
					}
				}
			}

			{
				// Each account adds its folder through AddNodeSubfolder and subscribes to
				// special-folder path changes and configuration changes. UnloadNodes removes these
				// subscriptions.
				Folder accountFolder = account.AccountFolder;
				
				treeView.BeginUpdate();
				AddNodeSubfolder(null, accountFolder, false);
				account.SpecialFolderPathChanged += new SpecialFolderPathChanged(accountWithFolder_SpecialFolderPathChanged);
				account.Configuration.PropertyChanged += new PropertyChangedEventHandler(Configuration_PropertyChanged);

				// An account folder that is hidden now is watched, so
				// AccountFolder_PropertyChanged can add it once a property change makes it shown.
				if (!ShouldDisplayFolder(account.AccountFolder))
					account.AccountFolder.PropertyChanged += new PropertyChangedEventHandler(AccountFolder_PropertyChanged);

				treeView.EndUpdate();
			}
		}

		private void Configuration_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// When a configuration raises a change of its Deleted property, the account's folder
			// node is removed through the same path as a folder removal notification.
			if (e.PropertyName == "Deleted")
			{
				RemoveFolderEvent(null, new FolderEventArgs(((IAccountWithFolder)((IAccountConfiguration)sender).Account).AccountFolder));
			}
		}

		private void AccountFolder_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
      // Takes both locks in the order the other handlers use: notificationLock, then treeViewLock.
      // NewFolderEvent takes them again on the same thread, which Monitor allows.
      lock (notificationLock)
      lock (treeViewLock)
      {
        Folder f = sender as Folder;

			  // Only a change to "Properties", compared case-insensitively, that makes the folder
			  // shown adds it. The handler then unsubscribes, so the folder is added only once.
			  if (e.PropertyName.Equals("Properties", StringComparison.OrdinalIgnoreCase) && ShouldDisplayFolder(f))
			  {
				  f.PropertyChanged -= AccountFolder_PropertyChanged;
				  NewFolderEvent(sender, new FolderEventArgs(f));
			  }
      }
		}

		private void LocalAccounts_AccountsAdded(object sender, ItemEventArgs<MailClient.Accounts.IAccount> e)
		{
      IBindableAccount bindableAccount;

			// Newly added accounts are loaded unless they are bound to another account, whose own
			// loading covers them.
			foreach (IAccount account in e.Items)
			{
        bindableAccount = account as IBindableAccount;
        if (bindableAccount == null || bindableAccount.BindingAccount == null)
        {
          IAccountWithFolder accountWithFolder =
            account as IAccountWithFolder;

          if (accountWithFolder != null)
          {
            LoadNodes(accountWithFolder);
          }
        }
			}
		}

		private void ResortNode(FolderTreeNode node)
		{
			// A sorted TreeView places a node only when it is added, so the node is removed and
			// re-added. The selection is cleared first and restored afterwards, so removing the
			// node does not move the selection elsewhere.
			TreeNodeCollection prev = (node.Parent == null) ? treeView.Nodes : node.Parent.Nodes;
			bool isSelected = node.IsSelected;

			// prevent multiple sorts and update
			treeView.BeginUpdate();
			if (isSelected) treeView.SelectedNode = null;

			// remove and add to sort
			prev.Remove(node);
			prev.Add(node);
      
			if (isSelected) treeView.SelectedNode = node;
			treeView.EndUpdate();
		}

		private void accountWithFolder_SpecialFolderPathChanged(IAccount account, SpecialFolderType type, string oldPath, string newPath)
		{
			// When a special folder path changes, the nodes for both the old and the new path are
			// refreshed, since either may have gained or lost its special icon, name and sort
			// position. Paths that no longer resolve, or that have no node, are skipped.
			Marshaling.SafeBeginInvoke(this, new MethodInvoker(delegate()
			{
				FolderTreeNode node;
				Folder folder;
				folder = Folder.GetFolder(oldPath);

				if (folder != null && folderToNode.TryGetValue(folder, out node))
				{
					node.ResetIcon(this);

					node.Text = node.OriginalDisplayName = node.Folder.DisplayName;
					SpecializeFolderNode(node);
					ResortNode(node);
				}

				folder = Folder.GetFolder(newPath);

				if (folder != null && folderToNode.TryGetValue(folder, out node))
				{
					node.ResetIcon(this);

					node.Text = node.OriginalDisplayName = node.Folder.DisplayName;
					SpecializeFolderNode(node);
					ResortNode(node);
				}
			}));
		}

		/// <summary>
		/// Loads special folders - in inherited classes.
		/// </summary>
		protected virtual void LoadSpecialNodes()
		{
		}

		public void LoadCheckedPaths()
		{
			// Resolves the saved paths to folders, dropping any that no longer exist, and applies
			// them through CheckedFolders, which first unchecks every other node.
			List<Folder> folders = new List<Folder>(checkedPaths.Count);

			foreach (string path in checkedPaths)
			{
				Folder folder = Folder.GetFolder(path);
				
				if (folder != null)
				{
					folders.Add(folder);
				}
			}
			          
			CheckedFolders = folders;
		}        
		
		protected void UnloadNodes()
		{
			// Detaches from every local account's events, covering those added by LoadNodes and
			// the account folder watches. Removing a handler that was never added has no effect.
			foreach (IAccount account in MailClient.Accounts.AccountManager.Instance.LocalAccounts)
			{
				IAccountWithFolder accountWithFolder = account as IAccountWithFolder;
                
				if (accountWithFolder != null)
				{
					accountWithFolder.SpecialFolderPathChanged -= accountWithFolder_SpecialFolderPathChanged;
					accountWithFolder.Configuration.PropertyChanged -= this.Configuration_PropertyChanged;
					accountWithFolder.AccountFolder.PropertyChanged -= AccountFolder_PropertyChanged;
				}
			}
        
      DetachCallbacks();
			
			MailClient.Accounts.AccountManager.Instance.LocalAccounts.AccountsAdded -= LocalAccounts_AccountsAdded;
			Folder.NewFolder -= folder_NewFolder;
			Folder.RemoveFolder -= folder_RemoveFolder;

			lock (treeViewLock)
			{
          // Paths are written joined by newlines with a trailing newline; LoadNodes drops the
          // empty entry this produces.
          if (!String.IsNullOrEmpty(settingsKey) && expandPaths != null)
            MailClient.Settings.Settings.Instance.SetValue(settingsKey, String.Join("\n", expandPaths.ToArray()) + "\n");

          if (!String.IsNullOrEmpty(settingsKeyChecked) && checkedPaths != null)
            MailClient.Settings.Settings.Instance.SetValue(settingsKeyChecked, String.Join("\n", checkedPaths.ToArray()) + "\n");
				
          // Removes the per-folder PropertyChanged handlers added in CreateNodeForFolder. A new
          // delegate for the same method and target removes the existing subscription.
          if (folderToNode != null)
					foreach (Folder f in folderToNode.Keys)
						f.PropertyChanged -= new PropertyChangedEventHandler(folder_PropertyChanged);
			}
		}

		/// <summary>
		/// Creates new node for specified folder.
		/// </summary>
		/// <param name="folder">Folder to create node for.</param>
		/// <returns>New folder node</returns>
		private FolderTreeNode CreateNodeForFolder(Folder folder)
		{
			FolderTreeNode node = new FolderTreeNode(this, folder);

			// The node is registered in the map before SpecializeFolderNode runs on it.
			folderToNode[folder] = node;
      
      SpecializeFolderNode(node);

			// A folder that has subfolders and is not remembered as expanded gets a dummy child,
			// so it shows an expand glyph. Folders remembered as expanded are filled by
			// AddNodeSubfolder instead.
			if (!expandPaths.Contains(folder.Path) && folder.HasSubfolders)
			{
				TreeNode dummy = new TreeNode();
				dummy.Tag = "dummy";
				node.hasDummyChildren = true;
				node.Nodes.Add(dummy);
      }
      
			// Each node's folder is watched for property changes until RemoveNode or UnloadNodes
			// detaches the handler.
			folder.PropertyChanged += new PropertyChangedEventHandler(folder_PropertyChanged);

			return (node);
		}
    
		/// <summary>
		/// Adds node to specified node or treeView.Nodes. 
		/// </summary>
		/// <param name="node">Node to add subfolder to.</param>
		/// <param name="subfolder">Subfolder to add.</param>
		/// <param name="missingParentAddition">Indicates that a missing parent is being added.</param>
		protected void AddNodeSubfolder(FolderTreeNode node, Folder subfolder, bool missingParentAddition)
		{
			// Each folder gets at most one node, so repeated adds are ignored.
			if (folderToNode.ContainsKey(subfolder))
				return;

			// A folder is added when it is shown, or when it is forced in as the missing parent of
			// a shown descendant. Otherwise, unless the folder is flagged UniqueInferiorType, a
			// traversable hidden folder has its children added in its place under the same node.
			if (ShouldDisplayFolder(subfolder) || missingParentAddition)
			{
				// Non-root folders must hang under their closest ancestor that may act as a
				// parent, skipping UserRoot. If the given node is not that ancestor's node, the
				// ancestor is added first as a missing parent and marked expanded. For example,
				// for a folder under Account/UserRoot/Projects with no Projects node, Projects is
				// placed under Account first, then the folder beneath it.
				if (((subfolder.Type & FolderType.Root) == 0) && subfolder.ParentFolder != null)
				{
					Folder parent = subfolder.ParentFolder;

					while ((parent != null) && !ShouldShowAsParent(parent))
						parent = parent.ParentFolder;

					if (node == null)
						folderToNode.TryGetValue(parent, out node);

					if ((node == null) || !node.Folder.Equals(parent))
					{
            expandPaths.Add(parent.Path);
					  AddNodeSubfolder(null, parent, true);
						// By now the ancestor has a node, either one that already existed or one
						// made by the recursive call, so this lookup succeeds.
						node = folderToNode[parent];
					}
				}
		
				FolderTreeNode subfolderNode = CreateNodeForFolder(subfolder);

				// With no parent node the folder becomes a top-level entry, as account roots do.
				if (node == null)
					treeView.Nodes.Add(subfolderNode);
				else
				{
					node.Nodes.Add(subfolderNode);
				}

				// The native check box is hidden on nodes whose ShowCheckBox was cleared, for
				// example by SpecializeFolderNode.
				if (ShowCheckboxes && !subfolderNode.ShowCheckBox)
					treeView.HideCheckbox(subfolderNode);

				// A folder remembered as expanded gets its children added at once and is opened. A
				// missing parent is opened too, but only the descendant being added is placed
				// inside it.
				if (expandPaths.Contains(subfolder.Path))
				{
					if (!missingParentAddition)
						foreach (Folder folderSubSubfolder in subfolder.Subfolders)
							AddNodeSubfolder(subfolderNode, folderSubSubfolder, false);

					subfolderNode.Expand();
				}
			}
			else if ((subfolder.dataObject.Flags & FolderFlags.UniqueInferiorType) == 0 && ShouldTraverseSubfolders(subfolder))
			{
				// susbstitute folder
				foreach (Folder folder in subfolder.Subfolders)
					AddNodeSubfolder(node, folder, false);
			}

			// The parent node is expanded when the parent folder's path is remembered as expanded.
			// The call is marshalled to the tree's thread through SafeInvoke.
			if (node != null && expandPaths.Contains(subfolder.ParentFolder.Path))
			{
        Marshaling.SafeInvoke(treeView, new MethodInvoker(delegate()
        {
          node.Expand();
        }));
      }

			// A folder whose selection was deferred by SelectedFolder is selected as soon as its
			// node exists.
			if (object.ReferenceEquals(subfolder, folderToSelect))
			{
				folderToSelect = null;
				SelectedFolder = subfolder;
			}
		}

		/// <summary>
		/// Removes node from a view.
		/// </summary>
		/// <param name="node">Node to remove</param>
		protected void RemoveNode(FolderTreeNode node)
		{
			// Children are removed first, so every descendant also leaves folderToNode,
			// expandPaths and checkedPaths and stops being watched. A node still holding the dummy
			// placeholder has no descendant nodes to clear. The child collection is copied because
			// removal changes it.
			if (!node.hasDummyChildren)
				foreach (FolderTreeNode n in new ArrayList(node.Nodes))
					RemoveNode(n);

			node.Folder.PropertyChanged -= new PropertyChangedEventHandler(folder_PropertyChanged);

			Folder folder = node.Folder;

			folderToNode.Remove(folder);
			// Forgetting the expanded and checked paths means a folder created again later at the
			// same path starts collapsed and unchecked.
			expandPaths.Remove(folder.Path);
			checkedPaths.Remove(folder.Path);

			node.Remove();
		}

		void SwitchSubnodes(TreeNode node, bool check)
		{
			// Each assignment raises AfterCheck, which, with CheckSubfolders set, loads that
			// child's subfolders before this loop descends into them.
			foreach (TreeNode n in node.Nodes)
			{
				n.Checked = check;
				SwitchSubnodes(n, check);
			}
		}

		private void menuOpen_Click(object sender, EventArgs e)
		{
			SelectedFolder = contextMenuFolder;
		}

		private void menuNewFolder_Click(object sender, EventArgs e)
		{
			Folder folder = contextMenuFolder;

			// A right-click on empty space leaves no folder, so the fallback mail account's folder
			// becomes the parent.
			if (folder == null)
			{
				folder = AccountManager.Instance.FallbackMailAccount.AccountFolder;
			}

		  // A DefaultFolderType of zero leaves the folder type to the form; otherwise the
		  // control's type is passed on.
		  if (this.defaultFolderType == (FolderType)0)
		    formNewFolder.Show(ParentForm, folder);
		  else
		    formNewFolder.Show(ParentForm, folder, this.defaultFolderType);
		}

		/// <summary>
		/// Handles event
		/// </summary>
		/// <param name="sender">Sender object.</param>
		/// <param name="e">Event arguments.</param>
		/// <seealso cref="System.EventHandler" />
		private void menuRename_Click(object sender, EventArgs e)
		{
			if (contextMenuFolder != null)
      {
				// Starts in-place editing. BeforeLabelEdit restricts which folders can be renamed,
				// and AfterLabelEdit applies the new name. The folder came from a clicked node, so
				// it has an entry in folderToNode.
				folderToNode[contextMenuFolder].BeginEdit();
      }
		}

		private void menuDelete_Click(object sender, EventArgs e)
		{
			DeleteFolder(contextMenuFolder);
		}

		private void menuMailApplyRule_Click(object sender, EventArgs e)
		{
			if (contextMenuFolder != null)
			{
				// The rule dialog is modal and is given only this one folder.
				formApplyRule f = new formApplyRule(new Folder[] { contextMenuFolder });
				f.ShowDialog();
			}
		}

		private void menuMailMarkAllMessagesAsReadToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (contextMenuFolder != null)
			{
				// The filtered view contains messages whose flags, ANDed with HasBeenRead, match
				// nothing (the query is negated), which means the unread ones. They are marked
				// read through the folder's own collection.
				IEnumerable<MailItem> mailItems = contextMenuFolder.CreateFilteredFolder (
					  new QueryDefinition(
						  new NotQuery(
							new FieldQuery("flags", ((uint)(MailFlags.HasBeenRead)).ToString(CultureInfo.InvariantCulture), FieldQuery.QueryMatchType.BitAnd)
						  )
					  )
				  ).MailItems;
          
				contextMenuFolder.MailItems.MarkAsRead(mailItems);
			}
		}

		private void menuItem_Context_NewItem_Click(object sender, EventArgs e)
		{
			Folder folder = contextMenuFolder;

			// The kind of item created follows the first matching type bit, in the same order as
			// the context menu. For a mail folder, a new message is opened without reference to
			// the folder.
			if ((folder.Type & FolderType.Mail) != 0)
			{
				formSendMail f = formSendMail.CreateNew("");
				f.Show();
				f.Activate();
			}
			else if ((folder.Type & FolderType.Event) != 0)
			{
        // New events start today at the configured work-day start, parsed as H:mm with the
        // invariant culture. The default "8:00" gives today at 08:00.
        DateTime start = DateTime.ParseExact(Settings.Settings.Instance.GetValue("WorkDayStart", "8:00"), "H:mm", CultureInfo.InvariantCulture);
				formEvent.ShowEventForm(folder, new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, start.Hour, start.Minute, 0), false);
			}
			else if ((folder.Type & FolderType.Task) != 0)
			{
				formTask.ShowTaskForm(folder, DateTime.Now);
			}
			else if ((folder.Type & FolderType.Contact) != 0)
			{
				formContact.ShowContactForm(folder);
			}
		}

		private void menuItem_Context_NewDistributionList_Click(object sender, EventArgs e)
		{
			Folder folder = contextMenuFolder;

			if ((folder.Type & FolderType.Contact) != 0)
			{
				FormDistributionList.ShowDistributionListForm(folder);
			}
		}

		/// <summary>
		/// Empties specified folder (deletes all messages and all subfolders)
		/// </summary>
		/// <param name="folder">Folder to be emptied</param>
		/// <param name="title">TaskDialog title</param>
		/// <param name="message">TaskDialog message</param>
		/// <param name="setting">Settings key</param>
		protected static void EmptyFolder(Folder folder, string title, string message, string setting)
		{
			bool subfolders = false;
		
			if (folder == null)
				return;

			// The enumeration stops at the first subfolder; it only needs to know whether any
			// exists.
			foreach (Folder subfolder in folder.Subfolders)
			{
				subfolders = true;
				break;
			}

			// With no messages and no subfolders there is nothing to remove, and no dialog is
			// shown.
			if (folder.MailItems.Count == 0 && !subfolders)
				return;

			TaskDialog.TaskDialog td;

			// The confirmation can be turned off with the dialog's check box. Declining returns
			// before the setting is saved.
			if (Settings.Settings.Instance.GetBoolValue("AskBeforeEmptyingFolder", true))
			{
				td = new TaskDialog.TaskDialog();

				td.WindowTitle = title;
				td.Content = String.Format(message, folder.DisplayName);
				td.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;

				td.VerificationFlagChecked = false;
				td.VerificationText = Resources.UI.Controls_base.DontAskMeAgain;

				td.MainIcon = MessageBoxIcon.Question;

        if ((DialogResult)td.Show() != DialogResult.Yes)
					return;
                
				// save new value

        MailClient.Settings.Settings.Instance.SetBoolValue("AskBeforeEmptyingFolder", !td.VerificationFlagChecked);
			}

			// remove all messages

			List<MailItem> mailItems = new List<MailItem>(folder.MailItems);

      // The messages are copied into a list first, so the collection is not changed while being
      // enumerated; all of them are removed in one call.
      folder.MailItems.RemoveRange(mailItems);

			// remove all subfolders

			foreach (Folder subfolder in new List<Folder>(folder.Subfolders))
			{
				// Subfolders are deleted permanently, iterating over a copy of the list for the
				// same reason.
				subfolder.Delete();
      }
		}
    
		private void menuMailEmptyDeleted_Click(object sender, EventArgs e)
		{
			EmptyFolder(contextMenuFolder, Resources.UI.Controls_base.EmptyFolder, Resources.UI.Controls_base.AreYouSureYouWantToEmpty, null);
		}

		private void menuItem_Context_Mail_DeleteJunkMessages_Click(object sender, EventArgs e)
		{
			EmptyFolder(contextMenuFolder, Resources.UI.Controls_base.DeleteJunkMessages, Resources.UI.Controls_base.AreYouSureYouWantToDeleteJunk, null);
		}

		private void menuItem_Context_Properties_Click(object sender, EventArgs e)
		{
			// The dialog edits the substitute folder. Afterwards the clicked folder's node has its
			// icon recomputed, for example to pick up a new event color.
			FormFolderProperties.ShowDialog(this.ParentForm, GetSubstituteFolder(contextMenuFolder));

			FolderTreeNode node = FindFolderNode(contextMenuFolder);
			if (node != null)
				node.ResetIcon(this);
		}

		private void treeView_DragLeave(object sender, EventArgs e)
		{
			// Restores the selection and HideSelection that DragOver saved, when the drag leaves
			// without dropping.
			if (oldSelectedNode != null)
			{
				TreeNode oldNode = oldSelectedNode;

				treeView.HideSelection = oldHideSelection;
				treeView.SelectedNode = oldNode;

				oldSelectedNode = null;
			}
		}

		private void treeView_Enter(object sender, EventArgs e)
		{
			// temporarily switch off the label edit to prevent label edit mode when switching apps
			treeView.LabelEdit = false;
			// A one-shot timer restores LabelEdit after one double-click interval, and disables
			// itself on its first tick.
			Timer t = new Timer();
			t.Interval = SystemInformation.DoubleClickTime;
			t.Tick += new EventHandler(delegate(object _sender, EventArgs _e) {
				treeView.LabelEdit = true;
				((Timer)_sender).Enabled = false;
			});
			t.Enabled = true;
		}

		private void treeView_BeforeCollapse(object sender, TreeViewCancelEventArgs e)
		{
			// Collapsing forgets the path, so the folder stays closed after a reload; its loaded
			// children stay in the tree.
			onlyCollapsing = true;
      if (e.Node is FolderTreeNode)
      {
        Folder f = ((FolderTreeNode)e.Node).Folder;
        lock (treeViewLock)
        {
          expandPaths.Remove(f.Path);
        }
      }
		}

		private void treeView_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			// An empty or cancelled label changes nothing. A new name is applied to the folder
			// itself, and the edit is then always cancelled, so the node text is not taken from
			// the edit box; folder_PropertyChanged updates it when the folder reports its new
			// display name.
			if (!String.IsNullOrEmpty(e.Label))
			{
				try
				{
					FolderTreeNode ftn = (FolderTreeNode)e.Node;
					ftn.Folder.Name = e.Label;
        }
        catch (MailExceptions.OperationException MOE)
        {
          MessageBox.Show(ParentForm, MOE.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}

			e.CancelEdit = true;
		}

		private void treeView_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			// In combo box mode a click on a node selects and confirms it, unless the same click
			// expanded or collapsed a node. MouseDown clears those flags, and BeforeExpand and
			// BeforeCollapse set them.
			if (comboBoxMode && !onlyExpanding && !onlyCollapsing)
			{
				treeView.SelectedNode = e.Node;
				OnFolderSelect();
			}
		}

		private void treeView_MouseDown(object sender, MouseEventArgs e)
		{
			// Runs before the expand or collapse events of the same click, so the flags describe
			// only the current click.
			onlyCollapsing = false;
			onlyExpanding = false;
		}

		private void treeView_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
      // Outside combo box mode, navigation keys keep their normal dialog handling, and other keys
      // are treated as input keys so that KeyDown sees them. Ctrl+V counts as input only when the
      // clipboard holds a folder path.
      if (ComboBoxMode)
        return;
            
			if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right || e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.PageDown || e.KeyCode == Keys.PageUp || e.KeyCode == Keys.Home || e.KeyCode == Keys.End)
				e.IsInputKey = false;
			else if (e.KeyCode == Keys.V && e.Control && !Clipboard.GetDataObject().GetDataPresent("zaltaVik/Folder"))
				e.IsInputKey = false;
			else
				e.IsInputKey = true;
		}

		private void menuItem_Context_CopyFolder_Click(object sender, EventArgs e)
		{
			Folder target = null;

			// Acts on contextMenuFolder, which OpenContextMenu set to the clicked node's folder.
			// The chosen target is limited to the same folder type.
			using (formSelectFolder f = new formSelectFolder(contextMenuFolder, contextMenuFolder.Type, false, false))
			{
        if (f.ShowDialog(this) == DialogResult.OK)
        {
					target = f.SelectedFolder;
				}
			}
        
			if (target != null)
			{      
				try
				{
					// Operation failures from the copy are shown in a message box; other
					// exceptions propagate.
					contextMenuFolder.Copy(target);
				}
        catch (MailExceptions.OperationException MOE)
        {
          MessageBox.Show(MOE.Message, Resources.UI.Controls_base.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		private void menuItem_Context_MoveFolder_Click(object sender, EventArgs e)
		{
			Folder target = null;

			// The target picker is limited to the same folder type as the folder being moved.
			using (formSelectFolder f = new formSelectFolder(contextMenuFolder, contextMenuFolder.Type, false, false))
			{
        if (f.ShowDialog(this) == DialogResult.OK)
        {
					target = f.SelectedFolder;
				}
			}
			
			if (target != null)
			{
				try
				{
					// Operation failures from the move are shown in a message box; other
					// exceptions propagate.
					contextMenuFolder.Move(target);
				}
				catch (MailExceptions.OperationException MOE)
        {
          MessageBox.Show(MOE.Message, Resources.UI.Controls_base.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		private void menuItem_Context_SelectSubfolders_Click(object sender, EventArgs e)
		{
			// BeginUpdate and EndUpdate batch the repaint while the whole subtree, loaded on
			// demand, is checked.
			treeView.BeginUpdate();
			FolderTreeNode root = FindFolderNode(contextMenuFolder);
			setSubtreeChecked(root, true);
			treeView.EndUpdate();
		}

		private void menuItem_Context_DeselectSubfolders_Click(object sender, EventArgs e)
		{
			treeView.BeginUpdate();
			FolderTreeNode root = FindFolderNode(contextMenuFolder);
			setSubtreeChecked(root, false);
			treeView.EndUpdate();
		}

		private void setSubtreeChecked(FolderTreeNode root, bool state)
		{
			// Setting the root raises AfterCheck, which records the path in checkedPaths and fires
			// FolderCheck.
			root.Checked = state;

			// Loads a collapsed level before its children are visited, so the whole subtree is
			// reached.
			PopulateNode(root);

			// recursively check children
			foreach (FolderTreeNode child in root.Nodes)
				setSubtreeChecked(child, state);
		}

		#region Component Designer generated code

		/// <summary>
		/// Designer-generated setup. It builds the image list whose index order ResetIcon depends
		/// on, creates the context menu items with their click handlers, and wires every tree event
		/// handler used above.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(controlFolders));
			this.imageListFolders = new System.Windows.Forms.ImageList(this.components);
			this.menuContext = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.menuItem_Context_Open = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem_Context_NewItem = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem_Context_NewFolder = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem_Context_Rename = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem_Context_CopyFolder = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem_Context_MoveFolder = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem_Context_Delete = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem_Context_Event_Separator1 = new System.Windows.Forms.ToolStripSeparator();
			this.menuItem_Context_Properties = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem_Context_Mail_EmptyDeleted = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem_Context_Mail_DeleteJunkMessages = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem_Context_Mail_MarkAllMessagesAsRead = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem_Context_Mail_ApplyRule = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem_Context_FolderSelectSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.menuItem_Context_SelectSubfolders = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem_Context_DeselectSubfolders = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem_Context_NewDistributionList = new System.Windows.Forms.ToolStripMenuItem();
			this.treeView = new TreeViewEx();
			this.menuContext.SuspendLayout();
			this.SuspendLayout();
			// 
			// imageListFolders
			// 
			this.imageListFolders.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListFolders.ImageStream")));
			this.imageListFolders.TransparentColor = System.Drawing.Color.Transparent;
			this.imageListFolders.Images.SetKeyName(0, "Folder");
			this.imageListFolders.Images.SetKeyName(1, "Inbox");
			this.imageListFolders.Images.SetKeyName(2, "Outbox");
			this.imageListFolders.Images.SetKeyName(3, "Sent");
			this.imageListFolders.Images.SetKeyName(4, "Trash");
			this.imageListFolders.Images.SetKeyName(5, "Drafts");
			this.imageListFolders.Images.SetKeyName(6, "Spam");
			this.imageListFolders.Images.SetKeyName(7, "Account");
			this.imageListFolders.Images.SetKeyName(8, "Events");
			this.imageListFolders.Images.SetKeyName(9, "Contacts");
			this.imageListFolders.Images.SetKeyName(10, "Tasks");
			// 
			// menuContext
			// 
			this.menuContext.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.menuItem_Context_Open,
				this.menuItem_Context_NewItem,
				this.menuItem_Context_NewDistributionList,
				this.menuItem_Context_NewFolder,
				this.menuItem_Context_Rename,
				this.menuItem_Context_CopyFolder,
				this.menuItem_Context_MoveFolder,
				this.menuItem_Context_Delete,
				this.menuItem_Context_Event_Separator1,
				this.menuItem_Context_Properties,
				this.menuItem_Context_Mail_EmptyDeleted,
				this.menuItem_Context_Mail_DeleteJunkMessages,
				this.menuItem_Context_Mail_MarkAllMessagesAsRead,
				this.menuItem_Context_Mail_ApplyRule,
				this.menuItem_Context_FolderSelectSeparator,
				this.menuItem_Context_SelectSubfolders,
				this.menuItem_Context_DeselectSubfolders});
			this.menuContext.Name = "contextMenuStrip";
			resources.ApplyResources(this.menuContext, "menuContext");
			this.menuContext.Closing += new System.Windows.Forms.ToolStripDropDownClosingEventHandler(this.contextMenuStrip_Closing);
			// 
			// menuItem_Context_Open
			// 
			this.menuItem_Context_Open.Name = "menuItem_Context_Open";
			resources.ApplyResources(this.menuItem_Context_Open, "menuItem_Context_Open");
			this.menuItem_Context_Open.Click += new System.EventHandler(this.menuOpen_Click);
			// 
			// menuItem_Context_NewItem
			// 
			this.menuItem_Context_NewItem.Name = "menuItem_Context_NewItem";
			resources.ApplyResources(this.menuItem_Context_NewItem, "menuItem_Context_NewItem");
			this.menuItem_Context_NewItem.Click += new System.EventHandler(this.menuItem_Context_NewItem_Click);
			// 
			// menuItem_Context_NewFolder
			// 
			this.menuItem_Context_NewFolder.Name = "menuItem_Context_NewFolder";
			resources.ApplyResources(this.menuItem_Context_NewFolder, "menuItem_Context_NewFolder");
			this.menuItem_Context_NewFolder.Click += new System.EventHandler(this.menuNewFolder_Click);
			// 
			// menuItem_Context_Rename
			// 
			this.menuItem_Context_Rename.Name = "menuItem_Context_Rename";
			resources.ApplyResources(this.menuItem_Context_Rename, "menuItem_Context_Rename");
			this.menuItem_Context_Rename.Click += new System.EventHandler(this.menuRename_Click);
			// 
			// menuItem_Context_CopyFolder
			// 
			this.menuItem_Context_CopyFolder.Name = "menuItem_Context_CopyFolder";
			resources.ApplyResources(this.menuItem_Context_CopyFolder, "menuItem_Context_CopyFolder");
			this.menuItem_Context_CopyFolder.Click += new System.EventHandler(this.menuItem_Context_CopyFolder_Click);
			// 
			// menuItem_Context_MoveFolder
			// 
			this.menuItem_Context_MoveFolder.Name = "menuItem_Context_MoveFolder";
			resources.ApplyResources(this.menuItem_Context_MoveFolder, "menuItem_Context_MoveFolder");
			this.menuItem_Context_MoveFolder.Click += new System.EventHandler(this.menuItem_Context_MoveFolder_Click);
			// 
			// menuItem_Context_Delete
			// 
			this.menuItem_Context_Delete.Name = "menuItem_Context_Delete";
			resources.ApplyResources(this.menuItem_Context_Delete, "menuItem_Context_Delete");
			this.menuItem_Context_Delete.Click += new System.EventHandler(this.menuDelete_Click);
			// 
			// menuItem_Context_Event_Separator1
			// 
			this.menuItem_Context_Event_Separator1.Name = "menuItem_Context_Event_Separator1";
			resources.ApplyResources(this.menuItem_Context_Event_Separator1, "menuItem_Context_Event_Separator1");
			// 
			// menuItem_Context_Properties
			// 
			this.menuItem_Context_Properties.Name = "menuItem_Context_Properties";
			resources.ApplyResources(this.menuItem_Context_Properties, "menuItem_Context_Properties");
			this.menuItem_Context_Properties.Click += new System.EventHandler(this.menuItem_Context_Properties_Click);
			// 
			// menuItem_Context_Mail_EmptyDeleted
			// 
			this.menuItem_Context_Mail_EmptyDeleted.Name = "menuItem_Context_Mail_EmptyDeleted";
			resources.ApplyResources(this.menuItem_Context_Mail_EmptyDeleted, "menuItem_Context_Mail_EmptyDeleted");
			this.menuItem_Context_Mail_EmptyDeleted.Click += new System.EventHandler(this.menuMailEmptyDeleted_Click);
			// 
			// menuItem_Context_Mail_DeleteJunkMessages
			// 
			this.menuItem_Context_Mail_DeleteJunkMessages.Name = "menuItem_Context_Mail_DeleteJunkMessages";
			resources.ApplyResources(this.menuItem_Context_Mail_DeleteJunkMessages, "menuItem_Context_Mail_DeleteJunkMessages");
			this.menuItem_Context_Mail_DeleteJunkMessages.Click += new System.EventHandler(this.menuItem_Context_Mail_DeleteJunkMessages_Click);
			// 
			// menuItem_Context_Mail_MarkAllMessagesAsRead
			// 
			this.menuItem_Context_Mail_MarkAllMessagesAsRead.Name = "menuItem_Context_Mail_MarkAllMessagesAsRead";
			resources.ApplyResources(this.menuItem_Context_Mail_MarkAllMessagesAsRead, "menuItem_Context_Mail_MarkAllMessagesAsRead");
			this.menuItem_Context_Mail_MarkAllMessagesAsRead.Click += new System.EventHandler(this.menuMailMarkAllMessagesAsReadToolStripMenuItem_Click);
			// 
			// menuItem_Context_Mail_ApplyRule
			// 
			this.menuItem_Context_Mail_ApplyRule.Name = "menuItem_Context_Mail_ApplyRule";
			resources.ApplyResources(this.menuItem_Context_Mail_ApplyRule, "menuItem_Context_Mail_ApplyRule");
			this.menuItem_Context_Mail_ApplyRule.Click += new System.EventHandler(this.menuMailApplyRule_Click);
			// 
			// menuItem_Context_FolderSelectSeparator
			// 
			this.menuItem_Context_FolderSelectSeparator.Name = "menuItem_Context_FolderSelectSeparator";
			resources.ApplyResources(this.menuItem_Context_FolderSelectSeparator, "menuItem_Context_FolderSelectSeparator");
			// 
			// menuItem_Context_SelectSubfolders
			// 
			this.menuItem_Context_SelectSubfolders.Name = "menuItem_Context_SelectSubfolders";
			resources.ApplyResources(this.menuItem_Context_SelectSubfolders, "menuItem_Context_SelectSubfolders");
			this.menuItem_Context_SelectSubfolders.Click += new System.EventHandler(this.menuItem_Context_SelectSubfolders_Click);
			// 
			// menuItem_Context_DeselectSubfolders
			// 
			this.menuItem_Context_DeselectSubfolders.Name = "menuItem_Context_DeselectSubfolders";
			resources.ApplyResources(this.menuItem_Context_DeselectSubfolders, "menuItem_Context_DeselectSubfolders");
			this.menuItem_Context_DeselectSubfolders.Click += new System.EventHandler(this.menuItem_Context_DeselectSubfolders_Click);
			// 
			// menuItem_Context_NewDistributionList
			// 
			this.menuItem_Context_NewDistributionList.Name = "menuItem_Context_NewDistributionList";
			resources.ApplyResources(this.menuItem_Context_NewDistributionList, "menuItem_Context_NewDistributionList");
			this.menuItem_Context_NewDistributionList.Click += new System.EventHandler(this.menuItem_Context_NewDistributionList_Click);
			// 
			// treeView
			// 
			this.treeView.AllowDrop = true;
			this.treeView.BorderStyle = System.Windows.Forms.BorderStyle.None;
			resources.ApplyResources(this.treeView, "treeView");
			this.treeView.FullRowSelect = true;
			this.treeView.HideSelection = false;
			this.treeView.ItemHeight = 21;
			this.treeView.LabelEdit = true;
			this.treeView.Name = "treeView";
			this.treeView.ShowLines = false;
			this.treeView.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterCheck);
			this.treeView.DragLeave += new System.EventHandler(this.treeView_DragLeave);
			this.treeView.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.treeView_AfterLabelEdit);
			this.treeView.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView_BeforeExpand);
			this.treeView.BeforeCollapse += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView_BeforeCollapse);
			this.treeView.MouseUp += new System.Windows.Forms.MouseEventHandler(this.treeView_MouseUp);
			this.treeView.Enter += new System.EventHandler(this.treeView_Enter);
			this.treeView.DragDrop += new System.Windows.Forms.DragEventHandler(this.treeView_DragDrop);
			this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterSelect);
			this.treeView.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.treeView_PreviewKeyDown);
			this.treeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeView_MouseDown);
			this.treeView.DragEnter += new System.Windows.Forms.DragEventHandler(this.treeView_DragEnter);
			this.treeView.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeView_NodeMouseClick);
			this.treeView.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.treeView_BeforeLabelEdit);
			this.treeView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.treeView_KeyDown);
			this.treeView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.treeView_ItemDrag);
			this.treeView.DragOver += new System.Windows.Forms.DragEventHandler(this.treeView_DragOver);
			// 
			// controlFolders
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.treeView);
			this.Name = "controlFolders";
			this.menuContext.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
