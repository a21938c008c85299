/*
 * Lets the user view and edit instant-messaging privacy lists, one account at a time. Choosing an
 * account in comboAccounts fills the left grid with that account's lists. Focusing a list builds
 * one rule row per contact that has an IM identity, plus one row for each list entry that matches
 * none of them. Each row holds presence-in, presence-out and message permissions. Edits mark rows
 * through their property setters, and typed JIDs go into a separate list. Both are written to
 * lastPrivacyList only when the user answers Yes to the save prompt, which appears when switching
 * lists or closing.
 */
namespace MailClient.UI.Forms
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Windows.Forms;
	using MailClient.UI.Controls;
	using MailClient.UI.Controls.ControlDataGrid;
	using MailClient.IM;
	using MailClient.Collections;
	using MailClient.Storage.Application.Contact;
	using MailClient.Storage.Application.PrivacyList;
	using MailClient.Accounts;
	using MailClient.Jabber;
	
	public class FormIMPrivacyLists : ThemeForm
	{
		/// <summary>
		/// Single shared instance handed out by ShowIMPrivacyListsForm; it is replaced with a new
		/// form once the old one has been disposed.
		/// </summary>
		private static FormIMPrivacyLists form;
		
		#region UI classes

		/// <summary>
		/// Row object for the privacy-list grid, whose column binds to DisplayAs; IsDefault and
		/// IsActive are fixed at construction, and comboAccounts_SelectedIndexChanged passes false
		/// for both.
		/// </summary>
		public class UIPrivacyList
		{
			private IPrivacyList list;
			private bool isDefault;
			private bool isActive;
		
	   		public string DisplayAs
			{
				get { return this.list.Name; }
			}
			
			public IPrivacyList List
			{
				get { return this.list; }
			}
	   
	   		public bool IsDefault
			{
				get { return this.isDefault; }
			}
	   
	   		public bool IsActive
			{
				get { return this.isActive; }
			}
			
			public UIPrivacyList(IPrivacyList list, bool isDefault, bool isActive)
			{
	    		this.list = list;
	    		this.isDefault = isDefault;
	    		this.isActive = isActive;
	    	}
		}
			
		/// <summary>
		/// Row object for the rules grid; the three permission setters mark the row as edited,
		/// which saveItems and isAnythingChanged rely on.
		/// </summary>
		public class UIPrivacyItem
		{
			private string displayAs;
			private string uin;
			
			private bool allowPresenceIn;
			private bool allowPresenceOut;
			private bool allowMessages;

			private bool wasChanged;
			
	   		public string DisplayAs
			{
				get { return this.displayAs; }
			}
			
			public string UIN
			{
				get { return this.uin; }
			}
			
			public bool AllowPresenceIn
			{
				get { return this.allowPresenceIn; }
				// Setting any permission marks the row changed even when the value is unchanged,
				// so a preset that writes false over false still makes saveItems write the row.
				set
				{
					this.allowPresenceIn = value;
					this.wasChanged = true;
				}
			}
	   
	   		public bool AllowPresenceOut
			{
				get { return this.allowPresenceOut; }
				set
				{
					this.allowPresenceOut = value;
					this.wasChanged = true;
				}
			}
			
			public bool AllowMessages
			{
				get { return this.allowMessages; }
				set
				{
					this.allowMessages = value;
					this.wasChanged = true;
				}
			}
			
			public bool WasChanged
			{
				get { return this.wasChanged; }
			}
			
			/// <summary>
			/// wasChanged starts false so rows built while loading a list do not count as unsaved
			/// edits.
			/// </summary>
			public UIPrivacyItem(string uin, string displayAs, bool allowPresenceIn, bool allowPresenceOut, bool allowMessages)
			{
	    		this.uin = uin;
	    		this.displayAs = displayAs;
	    		this.allowPresenceIn = allowPresenceIn;
	    		this.allowPresenceOut = allowPresenceOut;
	    		this.allowMessages = allowMessages;
	    		
	    		this.wasChanged = false;
	    	}
		}
		
		/// <summary>
		/// Orders rows by DisplayAs using culture-sensitive string.Compare, so rules appear
		/// alphabetically by contact caption or JID.
		/// </summary>
		public class PrivacyItemComparer : IComparer<UIPrivacyItem>
   		{
   			public PrivacyItemComparer() {}
	
    		public int Compare(UIPrivacyItem x, UIPrivacyItem y)
    		{
				return string.Compare(x.DisplayAs, y.DisplayAs);
			}
   		}
		
		#endregion
		
		#region data
		
		private BindableList<UIPrivacyList> listPrivacyLists;
		private List<UIPrivacyItem> listPrivacyItems;
		/// <summary>
		/// Rows typed in through addJID; cleared on every load, and any entry here alone makes
		/// isAnythingChanged return true.
		/// </summary>
		private List<UIPrivacyItem> listManuallyAddedItems;
		/// <summary>
		/// The list whose rows are currently shown; saveItems and addJID read its flags, and the
		/// Cancel branch of the focus handler looks it up to refocus it.
		/// </summary>
		private IPrivacyList lastPrivacyList;
		/// <summary>
		/// Set while the focus handler moves focus back itself, so the FocusedIndexChanged this
		/// raises does not prompt or reload again.
		/// </summary>
		private bool restoringFocus;
		
		#endregion
		
		#region controls
		
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label labelPrivacyLists;
		private System.Windows.Forms.ComboBox comboAccounts;
		private System.Windows.Forms.Label labelAccount;
		private System.Windows.Forms.StatusStrip statusStrip;
		private System.Windows.Forms.Label labelRules;
		private MailClient.UI.Controls.ControlDataGrid.ControlDataGrid controlDataGridRules;
		private System.Windows.Forms.PictureBox pictureMessage;
		private System.Windows.Forms.Label labelMessage;
		private System.Windows.Forms.PictureBox picturePresenceIn;
		private System.Windows.Forms.Label labelPresenceIn;
		private System.Windows.Forms.PictureBox picturePresenceOut;
		private System.Windows.Forms.Label labelPresenceOut;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox textAddJID;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel3;
		private System.Windows.Forms.Button buttonClose;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private MailClient.UI.Controls.ControlDataGrid.ControlDataGrid controlDataGridPrivacyLists;
		private MailClient.UI.Controls.ToolStripLookButton toolStripLookButtonAddJID;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
		private System.Windows.Forms.Button buttonSetPreset;
		private System.Windows.Forms.ComboBox comboPreset;
		
		#endregion
	
		#region Constructors

		/// <summary>
		/// Columns are defined before any data source is bound, and accounts are loaded before one
		/// is selected, because selecting one immediately fills the list grid.
		/// </summary>
		public FormIMPrivacyLists()
		{
			InitializeComponent();
			
			this.listPrivacyLists = new BindableList<UIPrivacyList>();
			this.listPrivacyItems = new List<UIPrivacyItem>();
			this.listManuallyAddedItems = new List<UIPrivacyItem>();

			this.definePrivacyListsListColumns();
			this.defineItemsListColumns();
			
			this.loadAccounts();

			this.controlDataGridPrivacyLists.SetDataSource<UIPrivacyList>(this.listPrivacyLists);
			// Selecting index 0 fires comboAccounts_SelectedIndexChanged, which fills the lists;
			// it is skipped if no IM accounts were loaded.
			if (this.comboAccounts.Items.Count > 0)
				this.comboAccounts.SelectedIndex = 0;
			// Index 0 relies on the four preset strings added in InitializeComponent, whose order
			// matches the switch cases in buttonSetPreset_Click.
			this.comboPreset.SelectedIndex = 0;
		}

		#endregion
		
		#region ShowIMPrivacyListsForm
		
		/// <summary>
		/// Opens the shared form, creating it if none exists or the last one was disposed;
		/// otherwise shows the existing window and brings it to the front.
		/// </summary>
		public static void ShowIMPrivacyListsForm()
		{
			if (form == null || form.IsDisposed)
			{
				form = new FormIMPrivacyLists();
				form.Show();
			}
			else
			{
				form.Show();
				form.Activate();
			}
		}
		
		#endregion
		
		#region definePrivacyListsListColumns
		
		/// <summary>
		/// The privacy-list grid has one headerless column bound to UIPrivacyList.DisplayAs, which
		/// is the list's name.
		/// </summary>
		private void definePrivacyListsListColumns()
     	{
     		DataGridColumn dataGridColumn;

     		dataGridColumn = new DataGridColumn("DisplayAs", string.Empty, 200);
     		dataGridColumn.Binding = "DisplayAs";
     		this.controlDataGridPrivacyLists.Columns.Add(dataGridColumn);
      	}
      	
      	#endregion
     	
		#region defineItemsListColumns
		
		/// <summary>
		/// Binding names here must match UIPrivacyItem property names. The first three columns are
		/// read-only, and the last three are editable image toggles bound to AllowPresenceIn,
		/// AllowPresenceOut and AllowMessages.
		/// </summary>
		private void defineItemsListColumns()
     	{
     		DataGridColumn dataGridColumn;

     		dataGridColumn = new DataGridColumn(Resources.UI.Forms.Icon, string.Empty, 20);
     		dataGridColumn.UseFixedWidth = true;
     		dataGridColumn.FixedWidth = 24;
     		dataGridColumn.DisplayMode = DataGridColumn.DisplayModeType.ImageOnly;
			dataGridColumn.Image = Properties.Resources.contact.ToBitmap();
			dataGridColumn.SetBindingImage(Properties.Resources.contact.ToBitmap());
			dataGridColumn.EditMode = EditModeType.ReadOnly;
     		this.controlDataGridRules.Columns.Add(dataGridColumn);
     		
     		dataGridColumn = new DataGridColumn("Name", Resources.UI.Forms.Name, 150);
     		dataGridColumn.Binding = "DisplayAs";
    		dataGridColumn.EditMode = EditModeType.ReadOnly;
     		this.controlDataGridRules.Columns.Add(dataGridColumn);
     		
     		dataGridColumn = new DataGridColumn("UIN", Resources.UI.Forms.JID, 150);
     		dataGridColumn.Binding = "UIN";
    		dataGridColumn.EditMode = EditModeType.ReadOnly;
     		this.controlDataGridRules.Columns.Add(dataGridColumn);
     		
     		dataGridColumn = new DataGridColumn("PresenceIn", string.Empty, 20);
     		dataGridColumn.UseFixedWidth = true;
     		dataGridColumn.FixedWidth = 24;
    		dataGridColumn.DisplayMode = DataGridColumn.DisplayModeType.ImageOnly;
     		dataGridColumn.SetBindingImage("AllowPresenceIn", Properties.Resources.presence_in);
			dataGridColumn.Image = Properties.Resources.presence_in;
    		dataGridColumn.EditMode = EditModeType.Editable;
    		dataGridColumn.EditStyle = EditStyleType.Immediately;
     		this.controlDataGridRules.Columns.Add(dataGridColumn);
     		
     		dataGridColumn = new DataGridColumn("PresenceOut", string.Empty, 20);
     		dataGridColumn.UseFixedWidth = true;
     		dataGridColumn.FixedWidth = 24;
    		dataGridColumn.DisplayMode = DataGridColumn.DisplayModeType.ImageOnly;
     		dataGridColumn.SetBindingImage("AllowPresenceOut", Properties.Resources.presence_out);
			dataGridColumn.Image = Properties.Resources.presence_out;
    		dataGridColumn.EditMode = EditModeType.Editable;
    		dataGridColumn.EditStyle = EditStyleType.Immediately;
     		this.controlDataGridRules.Columns.Add(dataGridColumn);
     		
     		dataGridColumn = new DataGridColumn("Messages", string.Empty, 20);
     		dataGridColumn.UseFixedWidth = true;
     		dataGridColumn.FixedWidth = 24;
    		dataGridColumn.DisplayMode = DataGridColumn.DisplayModeType.ImageOnly;
     		dataGridColumn.SetBindingImage("AllowMessages", Properties.Resources.email);
			dataGridColumn.Image = Properties.Resources.email;
    		dataGridColumn.EditMode = EditModeType.Editable;
    		dataGridColumn.EditStyle = EditStyleType.Immediately;
     		this.controlDataGridRules.Columns.Add(dataGridColumn);
      	}
      	
      	#endregion
      	
     	#region loadAccounts
     	
		/// <summary>
		/// Adds each local IM account object directly to the combo; loadPrivacyItems later casts
		/// the selected item to JabberAccount.
		/// </summary>
		private void loadAccounts()
		{
			foreach (IIMAccount account in AccountManager.Instance.LocalIMAccounts)
			{
				this.comboAccounts.Items.Add(account);
			}
			return;
		}
		
		#endregion
		
     	#region FormIMPrivacyLists_Load
     	
		/// <summary>
		/// No setup happens here; the constructor does all initialisation.
		/// </summary>
		private void FormIMPrivacyLists_Load(object sender, EventArgs e)
		{
		}

		#endregion
		
     	#region comboAccounts_SelectedIndexChanged
     	
		/// <summary>
		/// Rebuilds the privacy-list rows for the chosen account inside BeginUpdate/EndUpdate, then
		/// focuses and selects the first list if one exists.
		/// </summary>
		private void comboAccounts_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.controlDataGridPrivacyLists.BeginUpdate();

			this.listPrivacyLists.Clear();

			foreach (IPrivacyList list in IMManager.Instance.PrivacyListManager.GetPrivacyLists((IIMAccount)this.comboAccounts.SelectedItem))
			{
				UIPrivacyList uiList = new UIPrivacyList(list, false, false);
				this.listPrivacyLists.Add(uiList);
			}

			if (this.listPrivacyLists.Count > 0)
			{
				this.controlDataGridPrivacyLists.FocusedIndex = 0;
				this.controlDataGridPrivacyLists.SelectedIndices.Add(0);
			}

			this.controlDataGridPrivacyLists.EndUpdate();
			return;
		}
		
		#endregion

     	#region loadPrivacyItems
     	
		/// <summary>
		/// Builds the rule rows in two passes. The first pass takes each contact's IM identity and
		/// reads the matching list entry's flags; if there is no entry, it falls back to the list's
		/// default-action flags. Example: defaults allow only presence-in, so a contact absent from
		/// the list gets (true, false, false), while a contact whose entry carries AllowMessages
		/// gets (false, false, true). The second pass adds list entries that matched no contact,
		/// using the raw identifier as both name and JID.
		/// </summary>
		private void loadPrivacyItems(IPrivacyList list)
		{
			Cursor.Current = Cursors.WaitCursor;
			
			this.listPrivacyItems = new List<UIPrivacyItem>();
			// Rows typed in for the previously shown list are dropped, so reloading discards
			// unsaved additions.
			this.listManuallyAddedItems.Clear();

			this.controlDataGridRules.BeginUpdate();
			
			bool defaultAllowPresenceIn = (list.Flags & PrivacyListFlags.AllowPresenceInAsDefaultAction) != 0 ? (true) : (false);
			bool defaultAllowPresenceOut = (list.Flags & PrivacyListFlags.AllowPresenceOutAsDefaultAction) != 0 ? (true) : (false);
			bool defaultAllowMessages = (list.Flags & PrivacyListFlags.AllowMessagesAsDefaultAction) != 0 ? (true) : (false);
			
			// Only the first IM identity of each contact is used, and contacts with none get no
			// row.
			foreach (ContactItem item in ((JabberAccount)this.comboAccounts.SelectedItem).AccountFolder.ContactItems)
			{
				ContactIM im = null;
				
				foreach (ContactIM i in item.InstantMessengers)
				{
					im = i;
					break;
				}
				
				if (im != null)
				{
					IPrivacyItem privacyItem = list.FindPrivacyItem(im.SpecificUin);

					UIPrivacyItem uiItem = new UIPrivacyItem(im.SpecificUin, item.Caption,
						privacyItem != null ? ((privacyItem.Flags & PrivacyItemFlags.AllowPresenceIn) != 0 ? (true) : (false)) : (defaultAllowPresenceIn),
						privacyItem != null ? ((privacyItem.Flags & PrivacyItemFlags.AllowPresenceOut) != 0 ? (true) : (false)) : (defaultAllowPresenceOut),
						privacyItem != null ? ((privacyItem.Flags & PrivacyItemFlags.AllowMessages) != 0 ? (true) : (false)) : (defaultAllowMessages));
		
					this.listPrivacyItems.Add(uiItem);
				}
			}
			
			foreach (PrivacyItem item in list.Items)
			{
				// isInList scans all rows built so far, so an entry already shown for a contact is
				// not added twice.
				if (!this.isInList(item.ResourceIdentifier))
				{
					UIPrivacyItem uiItem = new UIPrivacyItem(item.ResourceIdentifier, item.ResourceIdentifier,
						((item.Flags & PrivacyItemFlags.AllowPresenceIn) != 0 ? (true) : (false)),
						((item.Flags & PrivacyItemFlags.AllowPresenceOut) != 0 ? (true) : (false)),
						((item.Flags & PrivacyItemFlags.AllowMessages) != 0 ? (true) : (false)));
		
					this.listPrivacyItems.Add(uiItem);
				}
			}
			
			this.controlDataGridRules.EndUpdate();
			
			// Rows are sorted by display name, then bound as a new bindable list so the grid shows
			// the rebuilt set.
			this.listPrivacyItems.Sort(new PrivacyItemComparer());
			
			BindableList<FormIMPrivacyLists.UIPrivacyItem> bindableList = new BindableList<UIPrivacyItem>(this.listPrivacyItems);

			this.controlDataGridRules.SetDataSource<UIPrivacyItem>(bindableList);

			Cursor.Current = Cursors.Default;
			return;
		}

		#endregion

     	#region isInList
     	
		/// <summary>
		/// Linear, exact, case-sensitive comparison of the JID against every loaded row.
		/// </summary>
		private bool isInList(string uin)
		{
			foreach (UIPrivacyItem item in this.listPrivacyItems)
			{
				if (item.UIN == uin)
				{
					return true;
				}
			}
			return false;
		}

		#endregion
		
     	#region controlDataGridPrivacyLists_FocusedIndexChanged
     	
		/// <summary>
		/// Runs when the user focuses another list. With unsaved edits, Yes saves them to the
		/// previous list and then loads the new one. No loads the new one, and the reload drops the
		/// edits. Cancel moves focus back and returns without reloading.
		/// </summary>
		private void controlDataGridPrivacyLists_FocusedIndexChanged(object sender, System.EventArgs e)
		{
			if (this.restoringFocus)
				return;

			if (this.isAnythingChanged())
			{
				DialogResult choice = this.askForSaving();

				// Choosing No discards the edits; Cancel refocuses the previous list and keeps them.
				if (choice == DialogResult.Yes)
				{
					this.saveItems();
				}
				else if (choice == DialogResult.Cancel)
				{
					// Finds the position of lastPrivacyList among the current rows; if it is not
					// there, focus is left where it is but the edits are kept.
					int index = 0;
					foreach (UIPrivacyList uiList in this.listPrivacyLists)
					{
						if (uiList.List == this.lastPrivacyList)
						{
							this.restoringFocus = true;
							try { this.controlDataGridPrivacyLists.FocusedIndex = index; }
							finally { this.restoringFocus = false; }
							break;
						}
						index++;
					}
					return;
				}
			}

			// Loading first and then recording the list keeps lastPrivacyList pointing at the list
			// whose rows are on screen.
			this.loadPrivacyItems(((UIPrivacyList)this.controlDataGridPrivacyLists.FocusedItem).List);
			
			lastPrivacyList = ((UIPrivacyList)this.controlDataGridPrivacyLists.FocusedItem).List;
		}

		#endregion
		
     	#region toolStripLookButtonAddJID_ButtonClicked
     	
		private void toolStripLookButtonAddJID_ButtonClicked(object sender, EventArgs e)
		{
			this.addJID(this.textAddJID.Text);
		}
		
		#endregion
		
     	#region addJID
     	
		/// <summary>
		/// Adds a typed JID as a new row when a list is focused and the text is not blank. Trim is
		/// used only for the blank test, so the stored JID keeps any surrounding spaces. A
		/// duplicate is detected by exact match against existing rows and is silently ignored. The
		/// new row takes the list's default-action flags and is also kept in
		/// listManuallyAddedItems, since its WasChanged is false.
		/// </summary>
		private void addJID(string jid)
		{
			if (this.controlDataGridPrivacyLists.FocusedItem != null && jid.Trim() != string.Empty)
			{
				bool found = false;
				
				foreach (UIPrivacyItem item in this.listPrivacyItems)
				{
					if (item.UIN == jid)
					{
						found = true;
						break;
					}
				}
				
				if (found == false)
				{
					Cursor.Current = Cursors.WaitCursor;
					
					PrivacyList list = (PrivacyList)this.lastPrivacyList;
					bool allowPresenceIn = (list.Flags & PrivacyListFlags.AllowPresenceInAsDefaultAction) != 0 ? (true) : (false);
					bool allowPresenceOut = (list.Flags & PrivacyListFlags.AllowPresenceOutAsDefaultAction) != 0 ? (true) : (false);
					bool allowMessages = (list.Flags & PrivacyListFlags.AllowMessagesAsDefaultAction) != 0 ? (true) : (false);
					
					UIPrivacyItem item = new UIPrivacyItem(jid, jid, allowPresenceIn, allowPresenceOut, allowMessages);
					this.listPrivacyItems.Add(item);
					this.listManuallyAddedItems.Add(item);
					
					this.listPrivacyItems.Sort(new PrivacyItemComparer());
					
					// Rebinding after the sort makes the grid show the new row in its sorted
					// position.
					BindableList<FormIMPrivacyLists.UIPrivacyItem> bindableList = new BindableList<UIPrivacyItem>(this.listPrivacyItems);

					this.controlDataGridRules.SetDataSource<UIPrivacyItem>(bindableList);

					Cursor.Current = Cursors.Default;
					
					// Clearing the box and refocusing it lets several JIDs be entered one after
					// another.
					this.textAddJID.Text = "";
					this.ActiveControl = this.textAddJID;
				}
			}
			return;
		}

		#endregion
		
     	#region textAddJID_KeyDown
     	
		/// <summary>
		/// Enter in the JID box behaves the same as the add button.
		/// </summary>
		private void textAddJID_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				this.addJID(this.textAddJID.Text);
			}
		}
		
		#endregion
		
     	#region isAnythingChanged
     	
		/// <summary>
		/// Edits count only while a list is focused: any manually added row, or any row whose
		/// permissions were set.
		/// </summary>
		private bool isAnythingChanged()
		{
			if (this.controlDataGridPrivacyLists.FocusedItem != null)
			{
				if (this.listManuallyAddedItems.Count > 0)
					return true;
					
				foreach (UIPrivacyItem item in this.listPrivacyItems)
				{
					if (item.WasChanged)
						return true;
				}
			}
			return false;
		}

		#endregion
		
     	#region askForSaving
     	
		/// <summary>
		/// Returns Yes, No or Cancel; callers save on Yes, discard on No and abort on Cancel.
		/// </summary>
		private DialogResult askForSaving()
		{
			return MessageBox.Show(Resources.UI.Forms.SomeItemsHasBeenChanged,
				Resources.UI.Forms.SaveChanges, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
		}

		#endregion
		
     	#region buttonClose_Click
     	
		/// <summary>
		/// Close raises FormClosing, where unsaved edits are offered for saving.
		/// </summary>
		private void buttonClose_Click(object sender, System.EventArgs e)
		{
			this.Close();
			return;
		}
		
		#endregion

		#region saveItems
		
		/// <summary>
		/// Writes edited and manually added rows into lastPrivacyList between BeginUpdate and
		/// EndUpdate. Flags are built from the three booleans; for example, presence-in allowed
		/// with the other two denied yields only AllowPresenceIn. An existing entry for the JID has
		/// its flags overwritten; otherwise a new UIN entry is added.
		/// </summary>
		private void saveItems()
		{
			if (this.controlDataGridPrivacyLists.FocusedItem != null)
			{
				PrivacyList list = (PrivacyList)this.lastPrivacyList;
				bool presenceIn = (list.Flags & PrivacyListFlags.AllowPresenceInAsDefaultAction) != 0 ? (true) : (false);
				bool presenceOut = (list.Flags & PrivacyListFlags.AllowPresenceOutAsDefaultAction) != 0 ? (true) : (false);
				bool messages = (list.Flags & PrivacyListFlags.AllowMessagesAsDefaultAction) != 0 ? (true) : (false);
				
				list.BeginUpdate();
				
				foreach (UIPrivacyItem item in this.listPrivacyItems)
				{
					if (item.WasChanged)
					{
						IPrivacyItem privacyItem = list.FindPrivacyItem(item.UIN);
						PrivacyItemFlags flags = (PrivacyItemFlags)((item.AllowPresenceIn ? (int)PrivacyItemFlags.AllowPresenceIn : 0)
							| (item.AllowPresenceOut ? (int)PrivacyItemFlags.AllowPresenceOut : 0)
							| (item.AllowMessages ? (int)PrivacyItemFlags.AllowMessages : 0));
												
						if (privacyItem == null)
						{
							privacyItem = list.AddPrivacyItem(new PrivacyItemComposer(PrivacyItemType.UIN, item.UIN, flags));
						}
						else
						{
							privacyItem.Flags = flags;
						}
					}
				}
				
				// Added rows are written here whether or not they were edited, because their
				// WasChanged is false unless they were toggled afterwards.
				foreach (UIPrivacyItem item in this.listManuallyAddedItems)
				{
					IPrivacyItem privacyItem = list.FindPrivacyItem(item.UIN);
					PrivacyItemFlags flags = (PrivacyItemFlags)((item.AllowPresenceIn ? (int)PrivacyItemFlags.AllowPresenceIn : 0)
						| (item.AllowPresenceOut ? (int)PrivacyItemFlags.AllowPresenceOut : 0)
						| (item.AllowMessages ? (int)PrivacyItemFlags.AllowMessages : 0));
						
					if (privacyItem == null)
					{
						privacyItem = list.AddPrivacyItem(new PrivacyItemComposer(PrivacyItemType.UIN, item.UIN, flags));
					}
					else
					{
						privacyItem.Flags = flags;
					}
				}

				list.EndUpdate();
			}
			return;
		}
		
		#endregion

		#region buttonSetPreset_Click
		
		/// <summary>
		/// Applies the chosen preset to every loaded row. Index 0 denies presence-in and messages,
		/// 1 allows both, 2 denies presence-out and 3 allows it. Each setter marks the row changed,
		/// and rebinding refreshes the grid.
		/// </summary>
		private void buttonSetPreset_Click(object sender, EventArgs e)
		{
			foreach (UIPrivacyItem item in this.listPrivacyItems)
			{
				switch (comboPreset.SelectedIndex)
				{
					case 0:
						item.AllowPresenceIn = false;
						item.AllowMessages = false;
						break;
						
					case 1:
						item.AllowPresenceIn = true;
						item.AllowMessages = true;
						break;
						
					case 2:
						item.AllowPresenceOut = false;
						break;
					
					case 3:
						item.AllowPresenceOut = true;
						break;
				}
			}
			
			BindableList<FormIMPrivacyLists.UIPrivacyItem> bindableList = new BindableList<UIPrivacyItem>(this.listPrivacyItems);

			this.controlDataGridRules.SetDataSource<UIPrivacyItem>(bindableList);
		}
		
		#endregion
		
     	#region FormIMPrivacyLists_FormClosing
     	
		/// <summary>
		/// Closing because Windows is shutting down skips the prompt. Otherwise, with unsaved
		/// edits, Yes saves and closes, No closes without saving, and Cancel keeps the form open.
		/// </summary>
		private void FormIMPrivacyLists_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (e.CloseReason == CloseReason.WindowsShutDown)
			{
				return;
			}

			if (this.isAnythingChanged())
			{
				DialogResult choice = this.askForSaving();

				if (choice == DialogResult.Yes)
				{
					this.saveItems();
				}
				else if (choice == DialogResult.No)
				{
					e.Cancel = false;
				}
				else
				{
					e.Cancel = true;
				}
			}
		}		
		#endregion
		
		#region Dispose
		
		/// <summary>
		/// Disposes designer-held components only when called from Dispose, then lets the base form
		/// release its own resources.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		#endregion
		
		#region InitializeComponent
		
		/// <summary>
		/// Designer setup. Layout and text come from the form's resources, and this method wires
		/// the account combo, JID box, add, preset and close buttons, list-grid focus change, Load
		/// and FormClosing handlers.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormIMPrivacyLists));
			this.labelPrivacyLists = new System.Windows.Forms.Label();
			this.comboAccounts = new System.Windows.Forms.ComboBox();
			this.labelAccount = new System.Windows.Forms.Label();
			this.statusStrip = new System.Windows.Forms.StatusStrip();
			this.labelRules = new System.Windows.Forms.Label();
			this.picturePresenceIn = new System.Windows.Forms.PictureBox();
			this.labelPresenceIn = new System.Windows.Forms.Label();
			this.picturePresenceOut = new System.Windows.Forms.PictureBox();
			this.labelPresenceOut = new System.Windows.Forms.Label();
			this.pictureMessage = new System.Windows.Forms.PictureBox();
			this.labelMessage = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.textAddJID = new System.Windows.Forms.TextBox();
			this.flowLayoutPanel3 = new System.Windows.Forms.FlowLayoutPanel();
			this.buttonClose = new System.Windows.Forms.Button();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.buttonSetPreset = new System.Windows.Forms.Button();
			this.comboPreset = new System.Windows.Forms.ComboBox();
			this.toolStripLookButtonAddJID = new MailClient.UI.Controls.ToolStripLookButton();
			this.controlDataGridPrivacyLists = new MailClient.UI.Controls.ControlDataGrid.ControlDataGrid();
			this.controlDataGridRules = new MailClient.UI.Controls.ControlDataGrid.ControlDataGrid();
			((System.ComponentModel.ISupportInitialize)(this.picturePresenceIn)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.picturePresenceOut)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureMessage)).BeginInit();
			this.flowLayoutPanel3.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.flowLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// labelPrivacyLists
			// 
			resources.ApplyResources(this.labelPrivacyLists, "labelPrivacyLists");
			this.labelPrivacyLists.Name = "labelPrivacyLists";
			// 
			// comboAccounts
			// 
			this.comboAccounts.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboAccounts.FormattingEnabled = true;
			resources.ApplyResources(this.comboAccounts, "comboAccounts");
			this.comboAccounts.Name = "comboAccounts";
			this.comboAccounts.SelectedIndexChanged += new System.EventHandler(this.comboAccounts_SelectedIndexChanged);
			// 
			// labelAccount
			// 
			resources.ApplyResources(this.labelAccount, "labelAccount");
			this.labelAccount.Name = "labelAccount";
			// 
			// statusStrip
			// 
			resources.ApplyResources(this.statusStrip, "statusStrip");
			this.statusStrip.Name = "statusStrip";
			// 
			// labelRules
			// 
			resources.ApplyResources(this.labelRules, "labelRules");
			this.labelRules.Name = "labelRules";
			// 
			// picturePresenceIn
			// 
			resources.ApplyResources(this.picturePresenceIn, "picturePresenceIn");
			this.picturePresenceIn.Image = Properties.Resources.presence_in;
			this.picturePresenceIn.Name = "picturePresenceIn";
			this.picturePresenceIn.TabStop = false;
			// 
			// labelPresenceIn
			// 
			resources.ApplyResources(this.labelPresenceIn, "labelPresenceIn");
			this.labelPresenceIn.AutoEllipsis = true;
			this.labelPresenceIn.Name = "labelPresenceIn";
			// 
			// picturePresenceOut
			// 
			resources.ApplyResources(this.picturePresenceOut, "picturePresenceOut");
			this.picturePresenceOut.Image = Properties.Resources.presence_out;
			this.picturePresenceOut.Name = "picturePresenceOut";
			this.picturePresenceOut.TabStop = false;
			// 
			// labelPresenceOut
			// 
			resources.ApplyResources(this.labelPresenceOut, "labelPresenceOut");
			this.labelPresenceOut.AutoEllipsis = true;
			this.labelPresenceOut.Name = "labelPresenceOut";
			// 
			// pictureMessage
			// 
			resources.ApplyResources(this.pictureMessage, "pictureMessage");
			this.pictureMessage.Image = Properties.Resources.email;
			this.pictureMessage.Name = "pictureMessage";
			this.pictureMessage.TabStop = false;
			// 
			// labelMessage
			// 
			resources.ApplyResources(this.labelMessage, "labelMessage");
			this.labelMessage.AutoEllipsis = true;
			this.labelMessage.Name = "labelMessage";
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// textAddJID
			// 
			resources.ApplyResources(this.textAddJID, "textAddJID");
			this.textAddJID.Name = "textAddJID";
			this.textAddJID.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textAddJID_KeyDown);
			// 
			// flowLayoutPanel3
			// 
			resources.ApplyResources(this.flowLayoutPanel3, "flowLayoutPanel3");
			this.flowLayoutPanel3.Controls.Add(this.buttonClose);
			this.flowLayoutPanel3.Name = "flowLayoutPanel3";
			// 
			// buttonClose
			// 
			resources.ApplyResources(this.buttonClose, "buttonClose");
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.UseVisualStyleBackColor = true;
			this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.toolStripLookButtonAddJID, 2, 0);
			this.tableLayoutPanel1.Controls.Add(this.textAddJID, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.label5, 0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// flowLayoutPanel1
			// 
			resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
			this.flowLayoutPanel1.Controls.Add(this.buttonSetPreset);
			this.flowLayoutPanel1.Controls.Add(this.comboPreset);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			// 
			// buttonSetPreset
			// 
			resources.ApplyResources(this.buttonSetPreset, "buttonSetPreset");
			this.buttonSetPreset.Name = "buttonSetPreset";
			this.buttonSetPreset.UseVisualStyleBackColor = true;
			this.buttonSetPreset.Click += new System.EventHandler(this.buttonSetPreset_Click);
			// 
			// comboPreset
			// 
			this.comboPreset.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboPreset.FormattingEnabled = true;
			this.comboPreset.Items.AddRange(new object[] {
				resources.GetString("comboPreset.Items"),
				resources.GetString("comboPreset.Items1"),
				resources.GetString("comboPreset.Items2"),
				resources.GetString("comboPreset.Items3")});
			resources.ApplyResources(this.comboPreset, "comboPreset");
			this.comboPreset.Name = "comboPreset";
			// 
			// toolStripLookButtonAddJID
			// 
			this.toolStripLookButtonAddJID.AutoSizing = true;
			this.toolStripLookButtonAddJID.BackColor = System.Drawing.Color.Transparent;
			this.toolStripLookButtonAddJID.BorderColor = System.Drawing.SystemColors.Highlight;
			this.toolStripLookButtonAddJID.CheckedBackColor = System.Drawing.Color.Empty;
			this.toolStripLookButtonAddJID.DropDownContextMenu = null;
			this.toolStripLookButtonAddJID.Image = Properties.Resources.add;
			this.toolStripLookButtonAddJID.ImageAlignment = MailClient.UI.Controls.ToolStripLookButton.Alignment.ImageBeforeText;
			this.toolStripLookButtonAddJID.ImageSize = new System.Drawing.Size(16, 16);
			resources.ApplyResources(this.toolStripLookButtonAddJID, "toolStripLookButtonAddJID");
			this.toolStripLookButtonAddJID.Name = "toolStripLookButtonAddJID";
			this.toolStripLookButtonAddJID.PressedBackColor = System.Drawing.Color.FromArgb(153, 204, 255);
			this.toolStripLookButtonAddJID.SelectedBackColor = System.Drawing.Color.FromArgb(194, 224, 255);
			this.toolStripLookButtonAddJID.Style = MailClient.UI.Controls.ToolStripLookButton.DisplayStyle.Image;
			this.toolStripLookButtonAddJID.ToolTipText = null;
			this.toolStripLookButtonAddJID.UseSystemColors = true;
			this.toolStripLookButtonAddJID.ButtonClicked += new System.EventHandler(this.toolStripLookButtonAddJID_ButtonClicked);
			// 
			// controlDataGridPrivacyLists
			// 
			resources.ApplyResources(this.controlDataGridPrivacyLists, "controlDataGridPrivacyLists");
			this.controlDataGridPrivacyLists.AutoHeight = false;
			this.controlDataGridPrivacyLists.AutomaticallyResizeColumnsToFit = true;
			this.controlDataGridPrivacyLists.BackColor = System.Drawing.SystemColors.Window;
			this.controlDataGridPrivacyLists.BindingFontSelectionProperty = null;
			this.controlDataGridPrivacyLists.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.controlDataGridPrivacyLists.CacheVisibleItems = false;
			this.controlDataGridPrivacyLists.CellSpacing = new System.Windows.Forms.Padding(4, 1, 4, 1);
			this.controlDataGridPrivacyLists.ColumnHeaderContextMenuStrip = null;
			this.controlDataGridPrivacyLists.ColumnHeaderHeight = 20;
			this.controlDataGridPrivacyLists.ColumnHeaderSpacing = new System.Windows.Forms.Padding(4, 1, 4, 1);
			this.controlDataGridPrivacyLists.Editable = false;
			this.controlDataGridPrivacyLists.FocusedIndex = -1;
			this.controlDataGridPrivacyLists.FocusedItem = null;
			this.controlDataGridPrivacyLists.FullRowSelect = false;
			this.controlDataGridPrivacyLists.HideSelection = false;
			this.controlDataGridPrivacyLists.HighlightedFontStyle = System.Drawing.FontStyle.Bold;
			this.controlDataGridPrivacyLists.HoveredIndex = -1;
			this.controlDataGridPrivacyLists.HoveredItem = null;
			this.controlDataGridPrivacyLists.HoverSelection = false;
			this.controlDataGridPrivacyLists.MaxAutoHeightRows = 5;
			this.controlDataGridPrivacyLists.MultiLine = false;
			this.controlDataGridPrivacyLists.MultilineHorizontalMargin = 2;
			this.controlDataGridPrivacyLists.MultilineLineHeight = 17;
			this.controlDataGridPrivacyLists.MultilineMaxNumberOfLines = 2;
			this.controlDataGridPrivacyLists.MultilineVerticalMargin = 2;
			this.controlDataGridPrivacyLists.MultiSelect = false;
			this.controlDataGridPrivacyLists.Name = "controlDataGridPrivacyLists";
			this.controlDataGridPrivacyLists.NoDataContextMenuStrip = null;
			this.controlDataGridPrivacyLists.OwnerDraw = false;
			this.controlDataGridPrivacyLists.RowCount = 0;
			this.controlDataGridPrivacyLists.RowHeight = 17;
			this.controlDataGridPrivacyLists.ScrollDownWithNewItems = false;
			this.controlDataGridPrivacyLists.ShowColumnHeader = false;
			this.controlDataGridPrivacyLists.ShowFocusRectangle = true;
			this.controlDataGridPrivacyLists.ShowGrid = false;
			this.controlDataGridPrivacyLists.ShowGridInMultilineMode = true;
			this.controlDataGridPrivacyLists.SortColumn = null;
			this.controlDataGridPrivacyLists.SortOrder = System.Windows.Forms.SortOrder.None;
			this.controlDataGridPrivacyLists.UseBindingFontSelection = false;
			this.controlDataGridPrivacyLists.UseDoubleBuffering = true;
			this.controlDataGridPrivacyLists.UseLetterLookup = false;
			this.controlDataGridPrivacyLists.UseSorting = true;
			this.controlDataGridPrivacyLists.FocusedIndexChanged += new System.EventHandler<System.EventArgs>(this.controlDataGridPrivacyLists_FocusedIndexChanged);
			// 
			// controlDataGridRules
			// 
			resources.ApplyResources(this.controlDataGridRules, "controlDataGridRules");
			this.controlDataGridRules.AutoHeight = false;
			this.controlDataGridRules.AutomaticallyResizeColumnsToFit = true;
			this.controlDataGridRules.BackColor = System.Drawing.SystemColors.Window;
			this.controlDataGridRules.BindingFontSelectionProperty = null;
			this.controlDataGridRules.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.controlDataGridRules.CacheVisibleItems = false;
			this.controlDataGridRules.CellSpacing = new System.Windows.Forms.Padding(4, 1, 4, 1);
			this.controlDataGridRules.ColumnHeaderContextMenuStrip = null;
			this.controlDataGridRules.ColumnHeaderHeight = 20;
			this.controlDataGridRules.ColumnHeaderSpacing = new System.Windows.Forms.Padding(4, 1, 4, 1);
			this.controlDataGridRules.Editable = true;
			this.controlDataGridRules.FocusedIndex = -1;
			this.controlDataGridRules.FocusedItem = null;
			this.controlDataGridRules.FullRowSelect = true;
			this.controlDataGridRules.HideSelection = false;
			this.controlDataGridRules.HighlightedFontStyle = System.Drawing.FontStyle.Bold;
			this.controlDataGridRules.HoveredIndex = -1;
			this.controlDataGridRules.HoveredItem = null;
			this.controlDataGridRules.HoverSelection = false;
			this.controlDataGridRules.MaxAutoHeightRows = 5;
			this.controlDataGridRules.MultiLine = false;
			this.controlDataGridRules.MultilineHorizontalMargin = 2;
			this.controlDataGridRules.MultilineLineHeight = 17;
			this.controlDataGridRules.MultilineMaxNumberOfLines = 2;
			this.controlDataGridRules.MultilineVerticalMargin = 2;
			this.controlDataGridRules.MultiSelect = false;
			this.controlDataGridRules.Name = "controlDataGridRules";
			this.controlDataGridRules.NoDataContextMenuStrip = null;
			this.controlDataGridRules.OwnerDraw = false;
			this.controlDataGridRules.RowCount = 0;
			this.controlDataGridRules.RowHeight = 17;
			this.controlDataGridRules.ScrollDownWithNewItems = false;
			this.controlDataGridRules.ShowColumnHeader = true;
			this.controlDataGridRules.ShowFocusRectangle = true;
			this.controlDataGridRules.ShowGrid = true;
			this.controlDataGridRules.ShowGridInMultilineMode = true;
			this.controlDataGridRules.SortColumn = null;
			this.controlDataGridRules.SortOrder = System.Windows.Forms.SortOrder.None;
			this.controlDataGridRules.UseBindingFontSelection = false;
			this.controlDataGridRules.UseDoubleBuffering = true;
			this.controlDataGridRules.UseLetterLookup = false;
			this.controlDataGridRules.UseSorting = false;
			// 
			// FormIMPrivacyLists
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.flowLayoutPanel1);
			this.Controls.Add(this.labelMessage);
			this.Controls.Add(this.pictureMessage);
			this.Controls.Add(this.labelPresenceOut);
			this.Controls.Add(this.picturePresenceOut);
			this.Controls.Add(this.picturePresenceIn);
			this.Controls.Add(this.controlDataGridPrivacyLists);
			this.Controls.Add(this.labelPresenceIn);
			this.Controls.Add(this.tableLayoutPanel1);
			this.Controls.Add(this.flowLayoutPanel3);
			this.Controls.Add(this.controlDataGridRules);
			this.Controls.Add(this.labelRules);
			this.Controls.Add(this.statusStrip);
			this.Controls.Add(this.labelAccount);
			this.Controls.Add(this.comboAccounts);
			this.Controls.Add(this.labelPrivacyLists);
			this.Name = "FormIMPrivacyLists";
			this.ShowIcon = false;
			this.Load += new System.EventHandler(this.FormIMPrivacyLists_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormIMPrivacyLists_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.picturePresenceIn)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.picturePresenceOut)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureMessage)).EndInit();
			this.flowLayoutPanel3.ResumeLayout(false);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		
		#endregion
	}
}
