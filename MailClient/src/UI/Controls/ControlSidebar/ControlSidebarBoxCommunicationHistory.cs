using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using MailClient.UI.Forms;
using MailClient.UI;
using MailClient.UI.Forms.SidebarForms;
using MailClient.UI.MessageListControlItems;
using MailClient.UI.Controls.ControlDataGrid;
using MailClient.Storage;
using MailClient.Storage.Application;
using static MailClient.Storage.Application.Folder;
using FolderItem = MailClient.Storage.Application.Folder;
using MailClient.Storage.Application.Mail;
using MailClient.Storage.Application.Contact;
using MailClient.UI.History;
using MailClient.Mail;
using MailClient.UI.Mail;
using MailClient.Collections;
using MailClient.UI.DragDropData;
using System.Threading;

namespace MailClient.UI.Controls.ControlSidebar
{
    /// <summary>
    /// Sidebar box with list of items in communication history for currently selected item in sidebar
    /// </summary>
    public partial class ControlSidebarBoxCommunicationHistory : ControlSidebarBox
    {
        /// <summary>
        /// Width in pixels at or below which the grid shows each row on two lines. The Resize
        /// handler and RefreshMultilineContentPosition both compare against it, so the line count
        /// and the column layout switch together.
        /// </summary>
        private const int MULTILINEWIDTH = 230;
             
        /// <summary>
        /// Lock object for synchronizing the refreshing and filterring
        /// </summary>
        private Object listLocker;
       

        /// <summary>
        /// Header icon which shows the filter textbox
        /// </summary>
        protected SidebarBoxHeaderIconInfo filterIcon;


        /// <summary>
        /// List of items in communication history (for item selected in sidebar)
        /// </summary>
        private BindableList<CommunicationHistoryItem> listItems;


        /// <summary>
        /// Rectangle for resizing control
        /// </summary>
        public override Rectangle ResizeRectangle
        {
            // Only the grid area counts as resizable, not the toolbar or filter above it.
            get { return new Rectangle(controlDataGrid.Location, controlDataGrid.Size); }
        }


        /// <summary>
        /// Details form manager for this sidebar (communication details form)
        /// </summary>
        private SidebarDetailsFormManager<FormSidebarCommunicationHistoryDetails, CommunicationHistoryItem> communicationDetailsManager;
       
        /// <summary>
        /// Creates communication history sidebar
        /// </summary>
        public ControlSidebarBoxCommunicationHistory()
        {
            InitializeComponent();

            // loads buttons states from settings
            toolStripLookButtonShowIncoming.IsChecked = Settings.Settings.Instance.GetBoolValue("SidebarCommunicationHistoryShowIncoming", true);
            toolStripLookButtonShowOutgoing.IsChecked = Settings.Settings.Instance.GetBoolValue("SidebarCommunicationHistoryShowOutgoing", true);
            toolStripLookButtonShowIM.IsChecked = Settings.Settings.Instance.GetBoolValue("SidebarCommunicationHistoryShowIM", true);
            toolStripLookButtonShowSkype.IsChecked = Settings.Settings.Instance.GetBoolValue("SidebarCommunicationHistoryShowSkype", true);
            toolStripLookButtonShowMails.IsChecked = Settings.Settings.Instance.GetBoolValue("SidebarCommunicationHistoryShowMails", true);

            listLocker = new Object();

            // filter icon
            filterIcon = new SidebarBoxHeaderIconInfo(MailClient.Resources.UI.Controls.ControlSidebar_base.Filter,
                        Properties.Resources.zoom_icon, Properties.Resources.zoom_icon,
                        new HeaderIconClickAction(filterIconClick));
            // Registers the filter icon in the box header. Its click toggles the filter box.
            icons.Add(filterIcon);

            // define grid columns
            defineGridViewColumns();

            // details form manager
            communicationDetailsManager = new SidebarDetailsFormManager<FormSidebarCommunicationHistoryDetails, CommunicationHistoryItem>(controlDataGrid, this);
            // Listens for the details form hiding so MouseLeave can be raised on this box as well.
            communicationDetailsManager.DetailsVisibleChanging += communicationDetailsManager_ContactDetailsVisibleChanging;
            communicationDetailsManager.SettingValue += communicationDetailsManager_SettingValue;

            // odd item backcolor
            controlDataGrid.OddItemBackColor = ColorMixer.Mix(SystemColors.Window, SystemColors.ControlLight, 0.75f);

            // Applies the button states loaded above, so the first history shown already respects
            // the saved filters.
            filter();
        }
        
        /// <summary>
        /// Gets resize information for control (if allowed, for delta)
        /// </summary>
        /// <param name="maxPixelsToResize">Maximum Pixels to resize</param>
        /// <returns>Resize information</returns>
        public override ResizeInfo GetResizeInfo(ResizeInfo maxPixelsToResize)
        {
            return ResizeInfo.FromDatagrid(controlDataGrid);
        }

        /// <summary>
        /// Performs resize (scrolls content by pixels)
        /// </summary>
        /// <param name="info">Resize information</param>
        public override void PerformResize(ResizeInfo info)
        {
            // A resize is done by scrolling the grid content the opposite way by the pixels taken
            // from the top.
            controlDataGrid.ScrollContent(-info.TopPixelsResized);
        }

        /// <summary>
        /// Called when culture changed, updates texts
        /// </summary>
        /// <param name="e">Event args</param>
        protected override void OnCultureChanged(EventArgs e)
        {
            base.OnCultureChanged(e);

            // The tooltip is set again here because it was read from resources in the constructor
            // and does not follow culture changes on its own.
            filterIcon.ToolTipText = MailClient.Resources.UI.Controls.ControlSidebar_base.Filter;
        }

        /// <summary>
        /// Define data grid columns
        /// </summary>
        private void defineGridViewColumns()
        {
            DataGridColumn col;

            // Message direction column
            col = new DataGridColumn("Direction", 20);
            col.UseFixedWidth = true;
            col.FixedWidth = 25;

            // Maps each direction value to its arrow image. A direction with no entry here has no
            // image.
            Dictionary<object, Bitmap> dir = new Dictionary<object, Bitmap>();
            dir.Add(HistoryItemDirection.Incoming, Properties.Resources.arrow_incoming);
            dir.Add(HistoryItemDirection.Outgoing, Properties.Resources.arrow_outgoing);

            col.SetBindingImage("Direction", dir);

            controlDataGrid.Columns.Add(col);
            
            // Account icon column
            col = new DataGridColumn("Icon", 20);
            col.SetBindingImage("Icon");
            col.UseFixedWidth = true;
            col.FixedWidth = 25;
            controlDataGrid.Columns.Add(col);

            // message
            col = new DataGridColumn("Message", 150);
            col.Binding = "Message";
            controlDataGrid.Columns.Add(col);

            // date
            col = new DataGridColumn("date", 70);
            col.Binding = "Date";
            controlDataGrid.Columns.Add(col);

            // These start in two-line mode. The Resize handler later switches to single-line mode
            // when the width is above MULTILINEWIDTH.
            controlDataGrid.MultilineMaxNumberOfLines = 2;
            controlDataGrid.MultilineVerticalMargin = 0;
        }

        /// <summary>
        /// Filter icon click -> show/hide filter textbox
        /// </summary>
        /// <param name="info"></param>
        private void filterIconClick(SidebarBoxHeaderIconInfo info)
        {
            // The filter box is shown or hidden to match the icon's selected state.
            controlFilter.Visible = info.IsSelected;
            if (controlFilter.Visible)
            {
                controlFilter.Focus();
            }
        }

        /// <summary>
        /// Close needed from  filter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void controlFilter_CloseNeeded(object sender, EventArgs e)
        {
            // Closing from the filter box also clears the icon's selected state, so the two stay
            // in step.
            controlFilter.Visible = false;
            filterIcon.IsSelected = false;
            Invalidate();
        }

        /// <summary>
        /// Datagrid key press -> open filter and put letters there
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void controlDataGrid_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Typing a letter or digit opens the filter box seeded with that character, so
            // searching starts straight from the grid.
            if (char.IsLetterOrDigit(e.KeyChar))
            {
                controlFilter.FilterText = e.KeyChar.ToString();
                filterIcon.IsSelected = true;
                // The icon is marked selected before filterIconClick is called, because that
                // method shows the box according to info.IsSelected.
                filterIconClick(filterIcon);
                Invalidate();
            }
        }

        /// <summary>
        /// Shows communication history for given contact
        /// </summary>
        /// <param name="contact">Contact</param>
        public void ShowCommunicationHistory(ContactItem contact)
        {
            communicationHistory.GetHistoryFor(contact);
        }

        /// <summary>
        /// Shows communication history for given mail address
        /// </summary>
        /// <param name="mailaddress">Mail address</param>
        public void ShowCommunicationHistory(MailAddress mailaddress)
        {
            communicationHistory.GetHistoryFor(mailaddress);
        }

        /// <summary>
        /// Refreshes communication history list
        /// </summary>
        public void RefreshCommunicationHistory()
        {
            communicationHistory.Refresh();
        }

        /// <summary>
        /// Communication history is empty, so do the waiting and clean up the list
        /// </summary>
        /// <param name="sender">Object sending the event</param>
        /// <param name="e">Event args</param>
        private void communicationHistory_ListEmpty(object sender, EventArgs e)
        {
            // The history raises its events off the UI thread, so all grid and visibility changes
            // are marshalled onto this control's thread.
            Marshaling.SafeBeginInvoke(this, 
            new MethodInvoker(() =>
                {
                   
                    // An empty history shows the waiting control in place of the grid until
                    // ListUpdated or ListComplete brings the grid back.
                    controlDataGrid.Visible = false;
                    controlWaiting.Visible = true;
                    controlDataGrid.BeginUpdate();
                    // The grid gets a new empty list only when it has rows, so an already empty
                    // grid is not rebound.
                    if (controlDataGrid.DataSource != null && controlDataGrid.DataSource.Count > 0)
                    {
                        controlDataGrid.SetDataSource<CommunicationHistoryItem>(new BindableList<CommunicationHistoryItem>());
                    }
                    controlDataGrid.EndUpdate();
            }));
        }

        /// <summary>
        /// Communication history is updated, show and refresh the items
        /// </summary>
        /// <param name="sender">Object sending the event</param>
        /// <param name="e">Event args</param>
        private void communicationHistory_ListUpdated(object sender, EventArgs e)
        {
            Marshaling.SafeBeginInvoke(this, 
                new MethodInvoker(() =>
                    {
                      
                        BindableList<CommunicationHistoryItem> newList;

                        // Locks on the grid so the swap of listItems and the data source happens
                        // as one step for other code locking on controlDataGrid.
                        lock (controlDataGrid)
                        {
                            newList = communicationHistory.Items;

                            // The grid is rebound only when the history hands back a different
                            // list instance. Rebinding with the same instance would reset the data
                            // source for nothing on every update.
                            if (!object.ReferenceEquals(listItems, newList))
                            {                        
                                controlDataGrid.BeginUpdate();
                                // The focused item is kept across SetDataSource so the user's
                                // place in the list survives the rebind.
                                object focusedItem = controlDataGrid.FocusedItem;
                                controlDataGrid.SetDataSource<CommunicationHistoryItem>(newList);
                                listItems = newList;
                                controlDataGrid.FocusedItem = focusedItem;
                                controlDataGrid.EndUpdate();

                                // Scrolls to the last row so the newest entries show. The Count
                                // check keeps EnsureVisible from getting index -1 on an empty
                                // list.
                                if (newList.Count > 0)
                                    controlDataGrid.EnsureVisible(newList.Count - 1);
                            }
                        }

                        controlDataGrid.Visible = true;
                        controlWaiting.Visible = false;
            }));
        }

        /// <summary>
        /// Communication history is complete
        /// </summary>
        /// <param name="sender">Object sending the event</param>
        /// <param name="e">Event args</param>
        private void communicationHistory_ListComplete(object sender, EventArgs e)
        {
            Marshaling.SafeBeginInvoke(this, 
            new MethodInvoker(() =>
                {
                    controlDataGrid.Visible = true;
                    controlWaiting.Visible = false;
            }));
        }

        /// <summary>
        /// Filter the history items
        /// </summary>
        protected void filter()
        {
            // Each unchecked toolbar button adds its kind or direction to the set of things
            // filtered out. With every button checked the filter stays Nothing and all items show.
            // For example, unchecking Outgoing and IM gives Outgoing | IM.
            CommunicationHistoryFilterOut filter = CommunicationHistoryFilterOut.Nothing;
            if (!toolStripLookButtonShowIncoming.IsChecked)
                filter |= CommunicationHistoryFilterOut.Incoming;
            if (!toolStripLookButtonShowOutgoing.IsChecked)
                filter |= CommunicationHistoryFilterOut.Outgoing;
            if (!toolStripLookButtonShowMails.IsChecked)
                filter |= CommunicationHistoryFilterOut.Email;
            if (!toolStripLookButtonShowSkype.IsChecked)
                filter |= CommunicationHistoryFilterOut.Call;
            if (!toolStripLookButtonShowIM.IsChecked)
                filter |= CommunicationHistoryFilterOut.IM;

            // Both filters are pushed to the history object, which does the filtering. The text
            // filter comes from the filter box, which may be empty.
            communicationHistory.TypeFilter = filter;
            communicationHistory.TextFilter = controlFilter.FilterText;
        }

        /// <summary>
        /// Sidebar contact changed
        /// </summary>
        /// <param name="e">Event args</param>
        protected override void SidebarContactChanged(ContactChangedEventArgs e)
        {
            // set new communication history
            if (e.Contact != null)
                ShowCommunicationHistory(e.Contact);
            else
                ShowCommunicationHistory(e.MailAddress);
        }

        /// <summary>
        /// Cell double clicked -> open the mail
        /// </summary>
        /// <param name="sender">Object sending</param>
        /// <param name="e">Event args</param>
        private void controlDataGrid_CellDoubleClicked(object sender, DataGridCellClickedEventArgs e)
        {
            // is mail f any sort
            object obj = ((CommunicationHistoryItem)e.BoundObject).Object;
            // Double-click opens mail of any kind. Chat and call rows do nothing.
            if (obj is IMail)
            {
                formMail.ShowMailForm((IMail)obj);
                return;
            }
        }

        /// <summary>
        /// Multiline mode changed -> organize columns so they suitable for multiline and wide range
        /// </summary>
        /// <param name="sender">Object sending</param>
        /// <param name="e">Event args</param>
        private void controlDataGrid_RefreshMultilineContentPosition(object sender, DataGridRefreshMultilineContentPositionsEventArgs e)
        {
            // Layout is set only while exactly the four columns from defineGridViewColumns exist.
            // Columns are read by position: direction, icon, message, date.
            if (controlDataGrid.Columns.Count == 4)
            {
                // 0 - direction, 1 - icon, 2 - message, 3 - date

                DataGridColumn dir = controlDataGrid.Columns[0];
                DataGridColumn icon = controlDataGrid.Columns[1];
                DataGridColumn message = controlDataGrid.Columns[2];
                DataGridColumn date = controlDataGrid.Columns[3];

                // At or below this width each row uses two lines: direction, icon and message on
                // the first, the date on the second indented by 23 pixels to line up under the
                // message. Above it everything sits on one line with the date before the message.
                if (Width <= MULTILINEWIDTH)
                {
                    dir.MultiLineContentPosition = new DataGridMultiLineContentPosition(0, 0, 20, new Padding(6, 1, 5, 0), true, SystemColors.ControlText, TextFormatFlags.Right);
                    icon.MultiLineContentPosition = new DataGridMultiLineContentPosition(0, 1, 20, new Padding(3, 1, 3, 0), false, SystemColors.ControlText, TextFormatFlags.Default);
                    message.MultiLineContentPosition = new DataGridMultiLineContentPosition(0, 2, 0, new Padding(0, 3, 0, 0), false, SystemColors.ControlText, TextFormatFlags.Default);
                    date.MultiLineContentPosition = new DataGridMultiLineContentPosition(1, 0, 0, new Padding(23, 0, 0, 0), true, SystemColors.ControlDark, TextFormatFlags.Default);
                }
                else
                {
                    dir.MultiLineContentPosition = new DataGridMultiLineContentPosition(0, 0, 20, new Padding(6, 3, 5, 0), true, SystemColors.ControlText, TextFormatFlags.Right);
                    icon.MultiLineContentPosition = new DataGridMultiLineContentPosition(0, 1, 20, new Padding(3, 3, 3, 0), false, SystemColors.ControlText, TextFormatFlags.Default);
                    date.MultiLineContentPosition = new DataGridMultiLineContentPosition(0, 2, 0, new Padding(3, 5, 0, 0), true, SystemColors.ControlDark, TextFormatFlags.Right);
                    message.MultiLineContentPosition = new DataGridMultiLineContentPosition(0, 3, 0, new Padding(0, 5, 0, 0), false, SystemColors.ControlText, TextFormatFlags.Default);
                }
            }
        }

        /// <summary>
        /// Filter test changed
        /// </summary>
        /// <param name="sender">Object sending</param>
        /// <param name="e">Event args</param>
        private void controlFilter_FilterTextChanged(object sender, EventArgs e)
        {
            // Guards against two filter text changes updating the history filters at the same
            // time.
            lock (listLocker)
            {
                filter();
            }
        }

        /// <summary>
        /// Grid view item opened from context menu
        /// </summary>
        /// <param name="sender">Object sending</param>
        /// <param name="e">Event args</param>
        private void menuItem_Context_Open_Click(object sender, EventArgs e)
        {
            if (controlDataGrid.FocusedItem == null)
                return;

            // When the focused row is selected, every selected row is opened. showMailForm ignores
            // anything that is not mail.
            if (controlDataGrid.IsFocusedItemSelected)
            {
                foreach (CommunicationHistoryItem item in controlDataGrid.SelectedItems)
                    showMailForm(item);
            }
            else
            {
                CommunicationHistoryItem selectedItem = ((CommunicationHistoryItem)controlDataGrid.FocusedItem);
                showMailForm((CommunicationHistoryItem)selectedItem);
            }
        }

        /// <summary>
        /// Shows mail form for a communication history item (if valid item)
        /// </summary>
        /// <param name="item">Communication history item</param>
        private void showMailForm(CommunicationHistoryItem item)
        {
            if (item.Type != CommunicationHistoryItemType.Email)
                return;

            MailItem m = (MailItem)item.Object;
            // Drafts open in the compose form so they can be edited. Other mails open in the
            // read-only mail form.
            if (m.Type == MailType.Draft)
            {
                formSendMail frm = formSendMail.CreateDraft((MailItem)m);
                frm.Show();
            }
            else
                formMail.ShowMailForm(m);
        }

        /// <summary>
        /// Context Save As - save selected items as mail files (.EML)
        /// </summary>
        /// <param name="sender">Object sending</param>
        /// <param name="e">Event args</param>
        private void menuItem_Context_SaveAs_Click(object sender, EventArgs e)
        {
            if (controlDataGrid.FocusedItem == null) return;

            // One selected row, or a focused row outside the selection, saves just the focused
            // item. With several rows selected, their mails are saved together, and only when at
            // least one of them is mail.
            if ((controlDataGrid.SelectedItemsCount == 1) || (!controlDataGrid.IsFocusedItemSelected))
            {
                IMail mail = ((CommunicationHistoryItem)controlDataGrid.FocusedItem).Object as IMail;
                if (mail != null)
                    Mail.CommonOperations.SaveAs(mail);
            }
            else if (controlDataGrid.SelectedItemsCount > 1)
            {
                List<IMail> mails = new List<IMail>();
                foreach (CommunicationHistoryItem item in controlDataGrid.SelectedItems)
                {
                    if (item.Type == CommunicationHistoryItemType.Email)
                        mails.Add((IMail)item.Object);
                }
                if (mails.Count > 0)
                    Mail.CommonOperations.SaveAs<IMail>(mails);
            }
        }

        /// <summary>
        /// Deletes selected item(s) in datagrid -> move to trash?
        /// </summary>
        public void Delete(bool permanently)
        {
            if (controlDataGrid.FocusedItem == null) return;

            // delete - permanently?
            if (controlDataGrid.IsFocusedItemSelected)
            {
                // got selected items? -> operate on all selected accounts
                Cursor.Current = Cursors.WaitCursor;

                // get mail items
                List<MailItem> mails = new List<MailItem>();
                foreach (CommunicationHistoryItem item in controlDataGrid.SelectedItems)
                {
                    if (item.Type == CommunicationHistoryItemType.Email)
                        mails.Add(((MailItem)item.Object));
                }

                // check permissions
                if (!UIUtils.AllowDeleteMails(mails))
                    return;

                // move to trash / permamently delete                
                if (permanently)                
                    AllItems.MailItems.RemoveRange(mails);                
                else
                    AllItems.MailItems.MoveToTrashRange(mails);

                Cursor.Current = Cursors.Arrow;
            }
            else
            {
                Cursor.Current = Cursors.WaitCursor;
                // ..or only for focused item
                if (((CommunicationHistoryItem)controlDataGrid.FocusedItem).Type == CommunicationHistoryItemType.Email)
                {
                    MailItem mail = ((CommunicationHistoryItem)controlDataGrid.FocusedItem).Object as MailItem;

                    // move to trash / permamently delete
                    if (mail != null)
                    {
                        if (permanently)                        
                            AllItems.MailItems.Remove(mail);                        
                        else
                            AllItems.MailItems.MoveToTrash(mail);
                    }
                }

                Cursor.Current = Cursors.Arrow;
            }
            // The history is refreshed after deleting so removed or trashed mails leave the list.
            RefreshCommunicationHistory();
        }

        /// <summary>
        /// Context Delete
        /// </summary>
        /// <param name="sender">Object sending</param>
        /// <param name="e">Event args</param>
        private void menuItem_Context_Delete_Click(object sender, EventArgs e)
        {
            Delete(false);
        }

        /// <summary>
        /// Moves selected mail to some folder (selection form)
        /// </summary>
        public void MoveToFolder()
        {
            MoveOrCopyToFolder(null, true);
        }

        /// <summary>
        /// Copies selected mail to some folder (selection form)
        /// </summary>
        public void CopyToFolder()
        {
            MoveOrCopyToFolder(null, false);
        }

        /// <summary>
        /// Moves or copyies selected mail to some folder (if FolderItem = null, folder is selected in selection form)
        /// </summary>
        /// <param name="targetFolder">Target folder</param>
        /// <param name="move">Move = true, copy = false</param>
        private void MoveOrCopyToFolder(FolderItem targetFolder, bool move)
        {
            if (controlDataGrid.FocusedItem == null)
                return;

            // move to folder or copy to folder?
            FolderItem objFolder = FolderItem.AllItems;

            // got selected items? -> operate on all selected accounts
            List<MailItem> mails = new List<MailItem>();
            if (controlDataGrid.IsFocusedItemSelected)
            {
                foreach (CommunicationHistoryItem item in controlDataGrid.SelectedItems)
                {
                    if (item.Type == CommunicationHistoryItemType.Email)
                        mails.Add(((MailItem)item.Object));
                }
            }
            else // ...or only for focused item
            {
                if (((CommunicationHistoryItem)controlDataGrid.FocusedItem).Type == CommunicationHistoryItemType.Email)
                    mails.Add(((MailItem)((CommunicationHistoryItem)controlDataGrid.FocusedItem).Object));
            }

            // With no mail rows among the targets the folder dialog is never shown.
            if (mails.Count == 0)
                return;

            // select target folder
            if (targetFolder == null)
            {
                using (formSelectFolder folderSelection = new formSelectFolder(null,
                                    MailClient.Storage.Application.FolderType.Mail, false, false))
                {

                    // user chose destination and pressed OK
                    if ((folderSelection.ShowDialog(TopLevelControl) == DialogResult.OK)
                        && (folderSelection.SelectedFolder != null))
                        targetFolder = folderSelection.SelectedFolder;
                }
            }

            // move / copy the mails
            if (targetFolder != null)
            {
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    if (move)
                        objFolder.MailItems.MoveRange(mails, targetFolder);
                    else
                        objFolder.MailItems.CopyRange(mails, targetFolder);
                }
                catch (MailExceptions.OperationException exc)
                {
                    MessageBox.Show(exc.Message, System.Windows.Forms.Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                Cursor.Current = Cursors.Arrow;
            }

            RefreshCommunicationHistory();
        }

        /// <summary>
        /// Reply to mail
        /// </summary>
        public void Reply()
        {
            if (controlDataGrid.FocusedItem == null)
                return;

            if (((CommunicationHistoryItem)controlDataGrid.FocusedItem).Type == CommunicationHistoryItemType.Email)
            {
                MailItem m = ((CommunicationHistoryItem)controlDataGrid.FocusedItem).Object as MailItem;

                if (m != null)
                {
                    formSendMail frm = formSendMail.CreateReply(m, false);
                    frm.Show();
                }
            }
        }

        /// <summary>
        /// Reply all to mail
        /// </summary>
        public void ReplyAll()
        {
            if (controlDataGrid.FocusedItem == null)
                return;

            if (((CommunicationHistoryItem)controlDataGrid.FocusedItem).Type == CommunicationHistoryItemType.Email)
            {
                MailItem m = ((CommunicationHistoryItem)controlDataGrid.FocusedItem).Object as MailItem;

                if (m != null)
                {
                    formSendMail frm = formSendMail.CreateReply(m, true);
                    frm.Show();
                }
            }
        }

        /// <summary>
        /// Forward to mail(s)
        /// </summary>
        public void Forward()
        {
            // With more than one row selected, all selected mails go into one forward, and the
            // focused row is ignored. Otherwise only the focused mail is forwarded.
            if (controlDataGrid.SelectedItemsCount > 1) // foward multiple mails
            {
                List<MailItem> mails = new List<MailItem>();
                foreach (CommunicationHistoryItem item in controlDataGrid.SelectedItems)
                {
                    if (item.Type == CommunicationHistoryItemType.Email)
                        mails.Add((MailItem)item.Object);
                }
                if (mails.Count > 0)
                {
                    formSendMail frm = formSendMail.CreateForwardMultiple(mails);
                    frm.Show();
                }
            }
            else if (controlDataGrid.FocusedItem != null && ((CommunicationHistoryItem)controlDataGrid.FocusedItem).Type == CommunicationHistoryItemType.Email)
            {
                MailItem m = ((CommunicationHistoryItem)controlDataGrid.FocusedItem).Object as MailItem;

                if (m != null)
                {
                    formSendMail frm = formSendMail.CreateForward(m);
                    frm.Show();
                }
            }
        }

        /// <summary>
        /// Context print - print mail
        /// </summary>
        /// <param name="sender">Object sending</param>
        /// <param name="e">Event args</param>
        private void menuItem_Context_Print_Click(object sender, EventArgs e)
        {
            if (controlDataGrid.FocusedItem == null)
                return;

            if (((CommunicationHistoryItem)controlDataGrid.FocusedItem).Type == CommunicationHistoryItemType.Email)
            {
                MailItem m = ((CommunicationHistoryItem)controlDataGrid.FocusedItem).Object as MailItem;

                if (m != null)
                {
                    // A fresh HTML editor is created only to supply the ActiveX instance that
                    // MailPrinter needs for printing.
                    Microsoft.ConsultingServices.HtmlEditor.HtmlEditorControl editor = new Microsoft.ConsultingServices.HtmlEditor.HtmlEditorControl();
                    MailPrinter.Print(editor.ActiveXInstance, m.Envelope, true);
                }
            }
        }

        /// <summary>
        /// Context reply -> reply to a selected mail
        /// </summary>
        /// <param name="sender">Object sending</param>
        /// <param name="e">Event args</param>
        private void menuItem_Context_Reply_Click(object sender, EventArgs e)
        {
            Reply();
        }

        /// <summary>
        /// Context forward - forwards selected mail(s)
        /// </summary>
        /// <param name="sender">Object sending</param>
        /// <param name="e">Event args</param>
        private void menuItem_Context_Forward_Click(object sender, EventArgs e)
        {
            Forward();
        }

        /// <summary>
        /// Context move to folder - moves selected mail(s) to another folder
        /// </summary>
        /// <param name="sender">Object sending</param>
        /// <param name="e">Event args</param>
        private void menuItem_Context_MoveToFolder_Click(object sender, EventArgs e)
        {
            MoveToFolder();
        }

        /// <summary>
        /// Context show mail header - shows mail header for selected mail
        /// </summary>
        /// <param name="sender">Object sending</param>
        /// <param name="e">Event args</param>
        private void menuItem_Context_ShowMailHeader_Click(object sender, EventArgs e)
        {
            if (controlDataGrid.FocusedItem == null)
                return;

            if (((CommunicationHistoryItem)controlDataGrid.FocusedItem).Type == CommunicationHistoryItemType.Email)
            {
                MailItem m = ((CommunicationHistoryItem)controlDataGrid.FocusedItem).Object as MailItem;

                if (m != null)
                    formSource.CreateMailHeaderView(m).Show();
            }
        }

        /// <summary>
        /// Context show source - shows mail raw source for selected mail
        /// </summary>
        /// <param name="sender">Object sending</param>
        /// <param name="e">Event args</param>
        private void menuItem_Context_ShowMailSource_Click(object sender, EventArgs e)
        {
            if (controlDataGrid.FocusedItem == null)
                return;

            if (((CommunicationHistoryItem)controlDataGrid.FocusedItem).Type == CommunicationHistoryItemType.Email)
            {
                MailItem m = ((CommunicationHistoryItem)controlDataGrid.FocusedItem).Object as MailItem;

                if (m != null)
                    formSource.CreateMailSourceView(m).Show();
            }
        }

        /// <summary>
        /// Context copy to folder - copyies selected mail to some folder
        /// </summary>
        /// <param name="sender">Object sending</param>
        /// <param name="e">Event args</param>
        private void menuItem_Context_CopyToFolder_Click(object sender, EventArgs e)
        {
            CopyToFolder();
        }

        /// <summary>
        /// Datagrid is being dragged -> datagrid dragged, do drag&drop of selected mails
        /// </summary>
        /// <param name="sender">Object sending</param>
        /// <param name="e">Event args</param>
        private void controlDataGrid_ItemDrag(object sender, DataGridItemDragEventArgs e)
        {
            // get selected items
            List<MailItem> mails = new List<MailItem>();
            foreach (CommunicationHistoryItem item in controlDataGrid.SelectedItems)
            {
                if (item.Type == CommunicationHistoryItemType.Email)
                    mails.Add((MailItem)item.Object);
            }

            if (mails.Count > 0)
            {
                // Drag carries only the mail rows. When none are selected, no drag starts.
                MailDataObject data = new MailDataObject(mails);
                data.SetData(mails.AsReadOnly());
                DoDragDrop(data, DragDropEffects.All);
            }
        }

        /// <summary>
        /// Details form is being set with new value -> allow only E-mail, IM and call
        /// </summary>
        /// <param name="sender">Object sending</param>
        /// <param name="e">Event args</param>
        void communicationDetailsManager_SettingValue(object sender, MailClient.UI.Controls.ControlSidebar.SettingDetailsFormValueEventArgs<MailClient.UI.History.CommunicationHistoryItem> e)
        {                     
            // Only email, IM and call items can fill the details form. A null value or any other
            // kind cancels it.
            if (e.Value == null || (e.Value.Type != CommunicationHistoryItemType.Email && 
                e.Value.Type != CommunicationHistoryItemType.IM &&
                e.Value.Type != CommunicationHistoryItemType.Call))
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// SidebarDetailsFormManager - contact details form visible changig
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">Event args</param>
        private void communicationDetailsManager_ContactDetailsVisibleChanging(object sender, SidebarDetailsVisibleChangeEventArgs e)
        {
            if (e.Change == SidebarDetailsVisibleChangeEventArgs.DetailsVisibleChange.DetailsHide)
            {
                // MouseLeave of value cell is called, but parent MouseLeave not, so raise it here
                if (!ClientRectangle.Contains(PointToClient(Control.MousePosition)))
                    OnMouseLeave(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Mouse wheel -> update contact details mnual
        /// </summary>
        /// <param name="e">Event args</param>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);

            // Scrolling moves the rows under the pointer, so the details form is updated by hand
            // to follow the row now hovered.
            communicationDetailsManager.Update();
        }

        /// <summary>
        /// Context menu opening -> disable menu if we are over "Call - ..." item (so no right click menu shows)
        /// </summary>
        /// <param name="sender">Object sending</param>
        /// <param name="e">Event args</param>
        private void menuStripContext_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // get item under mouse
            Point mousepos = controlDataGrid.PointToClient(Control.MousePosition);
            object data = controlDataGrid.GetItem(mousepos);
            // The context menu offers only mail actions, so it is cancelled over chat and call
            // rows. Over empty space (data is null) the menu still opens.
            if (data != null && ((CommunicationHistoryItem)data).Type != CommunicationHistoryItemType.Email)
                e.Cancel = true;
        }

        private void toolStripLookButtonShowIncoming_ButtonClicked(object sender, EventArgs e)
        {
            // save value to settings
            Settings.Settings.Instance.SetBoolValue("SidebarCommunicationHistoryShowIncoming", toolStripLookButtonShowIncoming.IsChecked);

            filter();
        }

        private void toolStripLookButtonShowOutgoing_ButtonClicked(object sender, EventArgs e)
        {
            // save value to settings
            Settings.Settings.Instance.SetBoolValue("SidebarCommunicationHistoryShowOutgoing", toolStripLookButtonShowOutgoing.IsChecked);

            filter();
        }

        private void toolStripLookButtonShowIM_ButtonClicked(object sender, EventArgs e)
        {
            // save value to settings
            Settings.Settings.Instance.SetBoolValue("SidebarCommunicationHistoryShowIM", toolStripLookButtonShowIM.IsChecked);

            filter();
        }

        private void toolStripLookButtonShowSkype_ButtonClicked(object sender, EventArgs e)
        {
            // save value to settings
            Settings.Settings.Instance.SetBoolValue("SidebarCommunicationHistoryShowSkype", toolStripLookButtonShowSkype.IsChecked);

            filter();
        }

        private void toolStripLookButtonShowMails_ButtonClicked(object sender, EventArgs e)
        {
            // save value to settings
            Settings.Settings.Instance.SetBoolValue("SidebarCommunicationHistoryShowMails", toolStripLookButtonShowMails.IsChecked);

            filter();
        }

        /// <summary>
        /// Key down - mail operations
        /// </summary>
        /// <param name="sender">Object sending</param>
        /// <param name="e">Event args</param>
        private void controlDataGrid_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter) // read mail
            {
                if (controlDataGrid.FocusedItem != null)
                {
                    CommunicationHistoryItem commItem = (CommunicationHistoryItem)controlDataGrid.FocusedItem;
                    if (commItem.Type == CommunicationHistoryItemType.Email)
                    {
                        formMail.ShowMailForm((IMail)commItem.Object);
                        return;
                    }
                }
            }
            else if (e.KeyCode == Keys.Delete) // delete
            {
                // Shift+Delete deletes permanently. A plain Delete moves to trash.
                Delete(e.Shift);
            }
            else if (e.KeyCode == Keys.A && e.Control)
            {
                controlDataGrid.SelectAll();
            }
            else if ((e.KeyCode == Keys.C && e.Control) 
                || (e.KeyCode == Keys.Insert && e.Control)) // copy
            {
                List<MailItem> items = new List<MailItem>();
                foreach (CommunicationHistoryItem item in controlDataGrid.SelectedItems)
                {
                    if (item.Type == CommunicationHistoryItemType.Email)
                        items.Add((MailItem)item.Object);
                }

                // Copy and cut take only the mail rows in the selection. The list handed on may be
                // empty.
                Mail.CommonOperations.CopyToClipboard(items, false);
            }
            else if (e.KeyCode == Keys.X && e.Control) // cut
            {
                List<MailItem> items = new List<MailItem>();
                foreach (CommunicationHistoryItem item in controlDataGrid.SelectedItems)
                {
                    if (item.Type == CommunicationHistoryItemType.Email)
                        items.Add((MailItem)item.Object);
                }

                Mail.CommonOperations.CopyToClipboard(items, true);
            }
        }

        /// <summary>
        /// Preview key down -> do the input keys
        /// </summary>
        /// <param name="sender">Object sending</param>
        /// <param name="e">Event args</param>
        private void controlDataGrid_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // Navigation keys stay non-input keys so the grid's own handling moves the focus and
            // selection.
            if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right ||
                e.KeyCode == Keys.Up || e.KeyCode == Keys.Down ||
                e.KeyCode == Keys.Next || e.KeyCode == Keys.Prior ||
                e.KeyCode == Keys.Home || e.KeyCode == Keys.End)
            {
                e.IsInputKey = false;
                return;
            }

            // Keys that match a context menu shortcut are not input keys, so the menu shortcut
            // handles them. Every other key counts as an input key and reaches KeyDown and
            // KeyPress.
            foreach (ToolStripItem item in menuStripContext.Items)
            {
                ToolStripMenuItem menuItem = item as ToolStripMenuItem;
                if (menuItem != null && menuItem.ShortcutKeys == e.KeyData)
                {
                    e.IsInputKey = false;
                    return;
                }
            }

            e.IsInputKey = true;
            return;
        }

        /// <summary>
        /// Select all datagrid rows
        /// </summary>
        /// <param name="sender">Object sending</param>
        /// <param name="e">Event args</param>
        private void menuItem_Context_SelectAll_Click(object sender, EventArgs e)
        {
            controlDataGrid.SelectAll();
        }

        /// <summary>
        /// Datagrid was loaded
        /// </summary>
        /// <param name="sender">Object sending</param>
        /// <param name="e">Event args</param>
        private void controlDataGrid_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Control was resized -> change multilinemaxnum when something changed
        /// </summary>
        /// <param name="sender">Object sending</param>
        /// <param name="e">Event args</param>
        private void ControlSidebarBoxCommunicationHistory_Resize(object sender, EventArgs e)
        {
            // messy because of the fact that multilinemaxnumlines has to be set before changing 
            // widths ...
            if (Width <= MULTILINEWIDTH && controlDataGrid.MultilineMaxNumberOfLines == 1)
            {
                // MultilineMaxNumberOfLines has to be set before the column widths change, so this
                // handler switches it only when the width crosses MULTILINEWIDTH, judging the
                // current mode by the current line count (1 or 2). Resizing within one side leaves
                // the grid alone.
                controlDataGrid.MultilineVerticalMargin = 0;
                controlDataGrid.MultilineMaxNumberOfLines = 2;
            }
            else if (Width > MULTILINEWIDTH && controlDataGrid.MultilineMaxNumberOfLines == 2)
            {
                controlDataGrid.MultilineVerticalMargin = 3;
                controlDataGrid.MultilineMaxNumberOfLines = 1;
            }
        }
    }
}
