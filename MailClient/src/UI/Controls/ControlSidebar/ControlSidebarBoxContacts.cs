/*
 * Shows a contact roster in a sidebar box, with a folder selector, a toolbar, a type-to-filter box
 * and a details popup. The chosen folder is kept in activeFolder, and createFolder wraps it in a
 * filtered folder whenever filter text is present before handing it to the roster. Both the folder
 * and the folder-change and filter-change handlers feed the roster through that one path. The sort
 * and online-only toolbar buttons and the roster's matching events keep each other in step, and
 * the sort style, online-only flag and folder path are saved in settings and restored in the
 * constructor. Focus changes in the roster are forwarded as SelectedContactChanged and copied to
 * Sidebar.Contact.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MailClient.Accounts;
using MailClient.Contact;
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Contact;
using MailClient.Storage.Query;
using MailClient.UI;
using MailClient.UI.Controls.ControlSidebar;
using MailClient.UI.Forms.SidebarForms;
using MailClient.Properties;

namespace MailClient.UI.Controls.ControlSidebar {
    public partial class ControlSidebarBoxContacts : ControlSidebarBox {
        /// <summary>
        /// Hooks owner-drawing of the combo button, builds the two header icons, restores saved
        /// state only outside design mode, then attaches the details popup manager to the roster's
        /// grid.
        /// </summary>
        public ControlSidebarBoxContacts() {
            InitializeComponent();
            comboSelectFolder.DrawCustomDropDownButton +=
                new EventHandler<ComboBoxControl.ComboBoxOwnerDrawEventArgs>(comboSelectFolder_DrawCustomDropDownButton);


            // The same zoom image is passed for both icon states; clicking goes to
            // filterIconClick.
            filterIcon = new SidebarBoxHeaderIconInfo(Resources.UI.Controls.ControlSidebar_base.Filter,
                Properties.Resources.zoom_icon, Properties.Resources.zoom_icon, filterIconClick);

            detachIcon = new SidebarBoxHeaderIconInfo(Resources.UI.Controls.ControlSidebar_base.Detach,
                Properties.Resources.sidebarBox_detach, Properties.Resources.sidebarBox_detach, detachIconClick);

            // IsDetached inserts the fixed-height icon at index 1, so its position relative to
            // these two depends on this order.
            icons.Add(filterIcon);
            icons.Add(detachIcon);

			if (!UIUtils.DesignMode) {
				// The button is checked only when the stored value is exactly "ByOnlineStatus";
				// the default "Alphabetically" or any other string leaves it unchecked.
				toolStripLookButtonSorting.IsChecked = Settings.Settings.Instance.GetValue("ContactListSortStyle", "Alphabetically") == "ByOnlineStatus";
				toolStripLookButtonShowOffline.IsChecked = Settings.Settings.Instance.GetBoolValue("ContactListShowOnlyOnline", false);

				string folder = Settings.Settings.Instance.GetValue("ContactRosterFolder", string.Empty);

				// An empty stored path means All Items; any other path is looked up and yields
				// null if it no longer resolves.
				Folder f = (folder == string.Empty) ? Folder.AllItems : Folder.GetFolder(folder);
				if (f != null) {
					activeFolder = f;
					comboSelectFolder.SelectedFolder = f;
					controlContactRoster.ActiveFolder = f;
				}
				else {
					// In this fallback only activeFolder is set; the combo and the roster are not
					// updated here.
					activeFolder = AccountManager.Instance.DefaultLocalAccount.GetSpecialFolder(SpecialFolderType.DefaultContacts);
				}
			}

            contactDetailsManager = new SidebarDetailsFormManager<FormSidebarContactDetails, ContactItem>(controlContactRoster.DataGrid, this);
            contactDetailsManager.DetailsVisibleChanging += new EventHandler<SidebarDetailsVisibleChangeEventArgs>(contactDetailsManager_ContactDetailsVisibleChanging);
            // Scrolling with the wheel moves rows under the pointer, so the details manager is
            // told to update.
            controlContactRoster.MouseWheel += new MouseEventHandler(controlContactRoster_MouseWheel);


		}

        protected override void Dispose(bool disposing) {
            contactDetailsManager.Dispose();
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The setter updates the combo but not the roster directly; the roster changes only
        /// through comboSelectFolder_SelectedFolderChanged.
        /// </summary>
        public Folder ActiveFolder {
            get { return activeFolder; }
            set {
                activeFolder = value;
                comboSelectFolder.SelectedFolder = value;
            }
        }

        /// <summary>
        /// Always the unfiltered base folder, so the filter can be reapplied to it whenever the
        /// text changes.
        /// </summary>
        private Folder activeFolder;

        /// <summary>
        /// The allowed maximum is ignored; the answer comes from the grid alone.
        /// </summary>
        public override ResizeInfo GetResizeInfo(ResizeInfo maxPixelsToResize) {
            return ResizeInfo.FromDatagrid(controlContactRoster.DataGrid);
        }

        /// <summary>
        /// Scrolls by the negated top resize, e.g. TopPixelsResized 20 becomes ScrollContent(-20).
        /// </summary>
        public override void PerformResize(ResizeInfo info) {
            controlContactRoster.DataGrid.ScrollContent(-info.TopPixelsResized);
        }

        protected override void OnCultureChanged(EventArgs e) {
            base.OnCultureChanged(e);

            // Tooltips are set once in the constructor, so they are reloaded here for the new
            // culture.
            filterIcon.ToolTipText = Resources.UI.Controls.ControlSidebar_base.Filter;
            detachIcon.ToolTipText = Resources.UI.Controls.ControlSidebar_base.Detach;
        }

        private void comboSelectFolder_DrawCustomDropDownButton(object sender, ComboBoxControl.ComboBoxOwnerDrawEventArgs e) {
            // The gradient's two colours swap when pushed, reversing the shading.
            Color c1 = e.Pushed ? SystemColors.ControlLight : SystemColors.ControlLightLight;
            Color c2 = e.Pushed ? SystemColors.ControlLightLight : SystemColors.ControlLight;

            using (System.Drawing.Drawing2D.LinearGradientBrush brush =
                new System.Drawing.Drawing2D.LinearGradientBrush(e.Bounds, c1, c2,
                System.Drawing.Drawing2D.LinearGradientMode.Vertical)) {
                e.Graphics.FillRectangle(brush, e.Bounds);
            }

            using (SolidBrush sBrush = new SolidBrush(Enabled ? ForeColor : SystemColors.GrayText)) {
                // The triangle is centred on the button; for a combo 150 wide and 20 high with a
                // 16-wide button it spans x 140 to 145 at y 9 with its tip at (142, 12).
                e.Graphics.FillPolygon(sBrush,
                        new Point[] { new Point(comboSelectFolder.Width-e.Bounds.Width/2-2, comboSelectFolder.Height / 2 - 1),
									   new Point(comboSelectFolder.Width-e.Bounds.Width/2+3, comboSelectFolder.Height / 2 - 1),
									   new Point(comboSelectFolder.Width-e.Bounds.Width/2, comboSelectFolder.Height / 2 + 2)});
            }

            // A vertical line at the button's left edge separates it from the text area.
            e.Graphics.DrawLine(SystemPens.ControlDark,
                e.Bounds.Location, new Point(e.Bounds.Left, e.Bounds.Bottom));
        }

        /// <summary>
        /// Returns the base folder unchanged when the filter is empty; otherwise a folder
        /// restricted by a prefix match of the filter text on six contact fields.
        /// </summary>
        private Folder createFolder(Folder baseFolder) {
            // Every call resets activeFolder to the unfiltered base, so later filter edits rebuild
            // from it.
            activeFolder = baseFolder;
            if (string.IsNullOrEmpty(controlFilter.FilterText)) return baseFolder;

            List<QueryCondition> conditions = new List<QueryCondition>();
            conditions.Add(new FieldQuery("firstName", controlFilter.FilterText,
                FieldQuery.QueryMatchType.StartsWith));
            conditions.Add(new FieldQuery("lastName", controlFilter.FilterText,
                FieldQuery.QueryMatchType.StartsWith));
            conditions.Add(new FieldQuery("displayName", controlFilter.FilterText,
                FieldQuery.QueryMatchType.StartsWith));
            conditions.Add(new FieldQuery("fileAs", controlFilter.FilterText,
                FieldQuery.QueryMatchType.StartsWith));
            conditions.Add(new FieldQuery("address", controlFilter.FilterText,
                FieldQuery.QueryMatchType.StartsWith));
            conditions.Add(new FieldQuery("addressDisplayName", controlFilter.FilterText,
                FieldQuery.QueryMatchType.StartsWith));

            BooleanQuery query = new BooleanQuery(false, conditions.ToArray());
            QueryDefinition queryDef = new QueryDefinition(query);

            return baseFolder.CreateFilteredFolder(queryDef);
        }

        protected SidebarBoxHeaderIconInfo filterIcon;
        protected SidebarBoxHeaderIconInfo detachIcon;

        private void comboSelectFolder_SelectedFolderChanged(object sender, EventArgs e) {
            // Folders without the Contact type flag are ignored: the roster, activeFolder and the
            // saved setting all stay as they were.
            if ((comboSelectFolder.SelectedFolder.Type & FolderType.Contact) != 0) {
				activeFolder = comboSelectFolder.SelectedFolder;
				controlContactRoster.ActiveFolder = createFolder(comboSelectFolder.SelectedFolder);

				// The saved path is what the constructor reads back next time.
				Settings.Settings.Instance.SetValue("ContactRosterFolder", activeFolder.Path);
                Invalidate();
            }
        }
        
        public override bool IsDetached {
            get { return base.IsDetached; }
            set {
                base.IsDetached = value;

                // The Contains checks keep the fixed-height icon from being removed twice or
                // inserted twice.
                if (IsDetached) {
                    if (icons.Contains(fixedHeightIcon))
                        icons.Remove(fixedHeightIcon);
                } else if (!icons.Contains(fixedHeightIcon))
                    icons.Insert(1, fixedHeightIcon);

                this.PerformLayout();
                detachIcon.IsSelected = value;
            }
        }

        /// <summary>
        /// IsSelected here is the icon's state after the click, so selected means detach is
        /// requested.
        /// </summary>
        private void detachIconClick(SidebarBoxHeaderIconInfo info) {
            if (info.IsSelected) OnDetachNeeded(EventArgs.Empty);
            else OnAttachNeeded(EventArgs.Empty);
        }

        private void filterIconClick(SidebarBoxHeaderIconInfo info) {
            controlFilter.Visible = info.IsSelected;
            if (controlFilter.Visible) controlFilter.Focus();
        }

        /// <summary>
        /// Deselecting the icon keeps it in step, so the next click shows the filter again.
        /// </summary>
        private void controlFilter_CloseNeeded(object sender, EventArgs e) {
            controlFilter.Visible = false;
            filterIcon.IsSelected = false;
            this.Invalidate();
        }

        /// <summary>
        /// A letter or digit typed in the roster opens the filter with that one character,
        /// replacing any earlier text.
        /// </summary>
        private void controlContactRoster_KeyPress(object sender, KeyPressEventArgs e) {
            if (char.IsLetterOrDigit(e.KeyChar)) {
                controlFilter.FilterText = e.KeyChar.ToString();
                filterIcon.IsSelected = true;
                filterIconClick(filterIcon);
                this.Invalidate();
            }
        }

        private void controlFilter_FilterTextChanged(object sender, EventArgs e) {
            this.SuspendLayout();
            // Rebuilds from activeFolder, the unfiltered base, so each new text replaces the
            // previous filter instead of narrowing it.
            controlContactRoster.ActiveFolder = createFolder(activeFolder);
            this.ResumeLayout();
        }

		private void toolStripLookButtonShowOffline_ButtonClicked(object sender, EventArgs e) {
			controlContactRoster.ShowOnlyOnline = toolStripLookButtonShowOffline.IsChecked;
		}

		private void toolStripLookButtonSorting_ButtonClicked(object sender, EventArgs e) {
			controlContactRoster.SortByOnlineStatus = toolStripLookButtonSorting.IsChecked;
		}

		private void toolStripLookButtonAddContact_ButtonClicked(object sender, EventArgs e) {
			controlContactRoster.AddNewContact();
		}

		public ContactItem SelectedContact {
			get { return controlContactRoster.FocusedContact; }
		}
	
		/// <summary>
		/// Only the roster area counts for resizing, not the toolbar, combo or filter.
		/// </summary>
		public override Rectangle ResizeRectangle {
			get { return new Rectangle(controlContactRoster.Location, controlContactRoster.Size); }
		}

        #region SelectedContactChanged event

        public event EventHandler SelectedContactChanged;

        protected virtual void OnSelectedContactChanged(EventArgs e) {
            if (SelectedContactChanged != null)
                SelectedContactChanged(this, e);

        }
        #endregion

		private void controlContactRoster_FocusedContactChanged(object sender, EventArgs e) {
            OnSelectedContactChanged(e);
            // Sidebar may be null when the box is not hosted in one.
            if (Sidebar != null) Sidebar.Contact = controlContactRoster.FocusedContact;
        }

        private SidebarDetailsFormManager<FormSidebarContactDetails, ContactItem> contactDetailsManager;
        private void contactDetailsManager_ContactDetailsVisibleChanging(object sender, SidebarDetailsVisibleChangeEventArgs e) {
            // When the popup hides while the pointer is outside this box, the box raises its own
            // mouse-leave.
            if (e.Change == SidebarDetailsVisibleChangeEventArgs.DetailsVisibleChange.DetailsHide) {
                if (!this.ClientRectangle.Contains(PointToClient(MousePosition)))
                    OnMouseLeave(EventArgs.Empty);
            }
        }

        private void controlContactRoster_MouseWheel(object sender, MouseEventArgs e) {
            contactDetailsManager.Update();
        }

		/// <summary>
		/// The roster's own changes are copied back onto the buttons, the reverse of the button
		/// handlers above.
		/// </summary>
		private void controlContactRoster_SortingChanged(object sender, EventArgs e) {
			toolStripLookButtonSorting.IsChecked = controlContactRoster.SortByOnlineStatus;
		}

		private void controlContactRoster_ShowOnlineChanged(object sender, EventArgs e) {
			toolStripLookButtonShowOffline.IsChecked = controlContactRoster.ShowOnlyOnline;
		}
    }
}
