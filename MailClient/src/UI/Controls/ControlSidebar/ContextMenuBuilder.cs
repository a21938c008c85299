/*
 * Inserts instant-messaging and e-mail entries into an existing WinForms context menu for one
 * sidebar contact, and handles clicks on those entries. Each entry stores its IM or e-mail record
 * in Tag, and each click handler reads that Tag back to act through IMManager, the Skype listener,
 * the account's privacy list or a new form. The builders take a ref position: they insert at that
 * index and advance it by the number of top-level entries they add, so several builders can be
 * called in sequence. FocusedContact must be set before CreateIMContextMenu runs, because it reads
 * the contact's folder, and the Skype call handler reads it again at click time.
 */
using System;
using System.Collections.Generic;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Contact;
using System.Windows.Forms;
using MailClient.Contact;

using MailClient.IO;

using MailClient.UI.Forms;
using MailClient.IM;
using MailClient.SkypeInterop;

using System.Runtime.InteropServices;
using MailClient.UI.IM;
using MailClient.Accounts;
using MailClient.Jabber;

namespace MailClient.UI.Controls.ControlSidebar
{
    public class ContextMenuBuilder
    {
        /// <summary>
        /// This is the contact the menu belongs to. It is read when the IM menu is built and again
        /// when a Skype call entry is clicked, so changing it between those two moments changes
        /// which contact is called.
        /// </summary>
        private ContactItem focusedContact;

        public ContactItem FocusedContact
        {
            get { return focusedContact; }
            set { focusedContact = value; }
        }


        /// <summary>
        /// Chooses one of three layouts from ims: Skype-only entries, a flat list for a single
        /// non-Skype IM, or one submenu per IM. Nothing is added when ims is empty, or when it
        /// holds only Skype IMs while Skype interop is off or Skype isn't installed, because
        /// neither flag below gets set.
        /// </summary>
        public void CreateIMContextMenu(ICollection<IContactIM> ims, ToolStripItemCollection items, ref int position)
        {
            // The pair-with-contact entry is offered only when the contact's folder passes the
            // type check and belongs to a JabberAccount.
            bool pairItemVisible = ((focusedContact.Folder.Type | FolderType.Root) != 0) &&
                                   (focusedContact.Folder.Account is JabberAccount);

            // Existing items tagged "contact" are hidden when the pair entry will be offered and
            // shown otherwise. Every Tag must be null or a string, because the cast throws for any
            // other object.
            foreach (ToolStripItem si in items)
            {
                string tag = (string)si.Tag;

                if (tag == "contact")
                {
                    si.Visible = !pairItemVisible;
                }
            }

            // itemsIsNotSkype marks any non-Skype IM. itemsAreSkype marks a Skype IM only when the
            // UseSkypeInterop setting (default true) is on and Skype is installed.
            bool itemsIsNotSkype = false;
            bool itemsAreSkype = false;

            foreach (IContactIM im in ims)
            {
                if (im.IMType == IMType.Skype)
                {
                    if (Settings.Settings.Instance.GetBoolValue("UseSkypeInterop", true) &&
                        SkypeListener.Instance.SkypeInstalled)
                    {
                        itemsAreSkype = true;
                    }
                }
                else
                {
                    itemsIsNotSkype = true;
                }
            }

            // When only usable Skype IMs are present, only the first Skype IM gets chat and call
            // entries, placed at the top level.
            if (itemsAreSkype && !itemsIsNotSkype)
            {
                foreach (IContactIM im in ims)
                {
                    if (im.IMType == IMType.Skype)
                    {
                        addSkypeMenuItems(im, items, ref position);
                        break;
                    }
                }
            }
            else if (!itemsAreSkype && itemsIsNotSkype && ims.Count == 1)
            {
                
                // When there is exactly one IM and it isn't Skype, its entries go straight into
                // the menu. The loop body runs once and the break ends it.
                foreach (IContactIM im in ims)
                {
                    #region Send IM chat message
                    // In this flat layout, the chat entry shows the IM's online-status bitmap and
                    // the send-file entry shows the save icon; the remaining entries have no
                    // image.
                    ToolStripMenuItem menuItem = new ToolStripMenuItem(string.Format(MailClient.Resources.UI.Controls_base.SendChatMessage, MailClient.IM.Common.IMTypeToString(im.IMType)));
                    menuItem.Tag = im;
                    menuItem.Image = OnlineStatusManager.GetOnlineStatusBitmap(im);
                    menuItem.Click += new EventHandler(menuItem_SendIMChatMessage_Click);
                    items.Insert(position, menuItem);
                    position++;
                    #endregion

                    #region Send file message
                    menuItem = new ToolStripMenuItem(MailClient.Resources.UI.Controls_base.SendFile);
                    menuItem.Tag = im;
                    menuItem.Image = Properties.Resources.save;
                    menuItem.Click += new EventHandler(menuItem_SendFileMessage_Click);
                    items.Insert(position, menuItem);
                    position++;
                    #endregion

                    #region Show status message
                    menuItem = new ToolStripMenuItem(MailClient.Resources.UI.Controls_base.ShowOnlineStatusMessage);
                    menuItem.Tag = im;
                    menuItem.Click += new EventHandler(menuItem_ShowOnlineStatusMessage_Click);
                    items.Insert(position, menuItem);
                    position++;
                    #endregion

                    #region Show profile
                    menuItem = new ToolStripMenuItem(MailClient.Resources.UI.Controls_base.ShowUserProfile);
                    menuItem.Tag = im;
                    menuItem.Click += new EventHandler(menuItem_ShowProfile_Click);
                    items.Insert(position, menuItem);
                    position++;
                    #endregion

                    #region Rename
                    menuItem = new ToolStripMenuItem(MailClient.Resources.UI.Controls_base.Rename);
                    menuItem.Tag = im;
                    menuItem.Click += new EventHandler(menuItem_Rename_Click);
                    items.Insert(position, menuItem);
                    position++;
                    #endregion

                    #region Pair with Contact
                    if (pairItemVisible)
                    {
                        menuItem = new ToolStripMenuItem(MailClient.Resources.UI.Controls_base.PairWithContact);
                        menuItem.Tag = im;
                        menuItem.Click += new EventHandler(menuItem_PairWithContact_Click);
                        items.Insert(position, menuItem);
                        position++;
                    }
                    #endregion

                    // The Authorization entry and then the optional Privacy entry follow the flat
                    // entries, continuing from the advanced position.
                    addIMAuthorizationContextMenu(im, items, ref position);
                    addIMPrivacyContextMenu(im, items, ref position);
                    break;
                }
            }
            else if (itemsIsNotSkype)
            {
                // This branch runs when a non-Skype IM is present alongside usable Skype IMs, or
                // when there are two or more IMs. Each IM gets a parent entry labelled with its
                // type and display name at the top level, and its actions go into that parent's
                // dropdown.
                foreach (IContactIM im in ims)
                {
                    ToolStripMenuItem parentMenuItem = new ToolStripMenuItem(string.Format("{0} ({1})", MailClient.IM.Common.IMTypeToString(im.IMType), im.DisplayName));
                    int parentPosition = 0;
                    parentMenuItem.Tag = im;
                    parentMenuItem.Image = OnlineStatusManager.GetOnlineStatusBitmap(im);
                    items.Insert(position, parentMenuItem);
                    position++;

                    // In this layout, Skype IMs get chat and call entries inside their submenu
                    // even when interop is off, because addSkypeMenuItems doesn't check the
                    // setting.
                    if (im.IMType == IMType.Skype)
                    {
                        // parentPosition starts at 0, so by the image rule in addSkypeMenuItems
                        // neither Skype entry in the submenu gets an image.
                        addSkypeMenuItems(im, parentMenuItem.DropDownItems, ref parentPosition);
                    }
                    else
                    {
                        #region Send IM chat message
                        // These submenu entries carry no status image, and this layout has no
                        // rename or pair entry.
                        ToolStripMenuItem menuItem = new ToolStripMenuItem(string.Format(MailClient.Resources.UI.Controls_base.SendChatMessage, MailClient.IM.Common.IMTypeToString(im.IMType)));
                        menuItem.Tag = im;
                        menuItem.Click += new EventHandler(menuItem_SendIMChatMessage_Click);
                        parentMenuItem.DropDownItems.Add(menuItem);
                        #endregion

                        #region Send file message
                        menuItem = new ToolStripMenuItem(MailClient.Resources.UI.Controls_base.SendFile);
                        menuItem.Tag = im;
                        menuItem.Click += new EventHandler(menuItem_SendFileMessage_Click);
                        parentMenuItem.DropDownItems.Add(menuItem);
                        #endregion

                        #region Show status message
                        menuItem = new ToolStripMenuItem(MailClient.Resources.UI.Controls_base.ShowOnlineStatusMessage);
                        menuItem.Tag = im;
                        menuItem.Click += new EventHandler(menuItem_ShowOnlineStatusMessage_Click);
                        parentMenuItem.DropDownItems.Add(menuItem);
                        #endregion

                        #region Show profile
                        menuItem = new ToolStripMenuItem(MailClient.Resources.UI.Controls_base.ShowUserProfile);
                        menuItem.Tag = im;
                        menuItem.Click += new EventHandler(menuItem_ShowProfile_Click);
                        parentMenuItem.DropDownItems.Add(menuItem);
                        #endregion

                        // The four entries above were appended with Add, so parentPosition is
                        // moved to the end. Left at 0, the authorization and privacy entries would
                        // be inserted before them.
                        parentPosition = parentMenuItem.DropDownItems.Count;


                        addIMAuthorizationContextMenu(im, parentMenuItem.DropDownItems, ref parentPosition);
                        addIMPrivacyContextMenu(im, parentMenuItem.DropDownItems, ref parentPosition);
                    }
                }
            }
        }

        /// <summary>
        /// Inserts a single Authorization parent at position with request, grant and remove
        /// children, and advances position by one.
        /// </summary>
        private void addIMAuthorizationContextMenu(IContactIM im, ToolStripItemCollection items, ref int position)
        {
            ToolStripMenuItem menuItem = new ToolStripMenuItem(MailClient.Resources.UI.Controls_base.Authorization);
            menuItem.Tag = im;
            items.Insert(position, menuItem);

            ToolStripMenuItem childMenuItem = new ToolStripMenuItem(MailClient.Resources.UI.Controls_base.RequestAuthorization);
            childMenuItem.Tag = im;
            childMenuItem.Click += new EventHandler(menuItem_RequestAuthorization_Click);
            menuItem.DropDownItems.Add(childMenuItem);

            childMenuItem = new ToolStripMenuItem(MailClient.Resources.UI.Controls_base.GrantAuthorization);
            childMenuItem.Tag = im;
            childMenuItem.Click += new EventHandler(menuItem_GrantAuthorization_Click);
            menuItem.DropDownItems.Add(childMenuItem);

            childMenuItem = new ToolStripMenuItem(MailClient.Resources.UI.Controls_base.RemoveAuthorization);
            childMenuItem.Tag = im;
            childMenuItem.Click += new EventHandler(menuItem_RemoveAuthorization_Click);
            menuItem.DropDownItems.Add(childMenuItem);

            position++;
        }



        /// <summary>
        /// A Privacy parent is inserted only when the IM has a bound account with a current privacy
        /// list. Otherwise nothing is inserted and position stays the same.
        /// </summary>
        private void addIMPrivacyContextMenu(IContactIM im, ToolStripItemCollection items, ref int position)
        {
            if (im.BoundAccount != null && im.BoundAccount.CurrentPrivacyList != null)
            {
                ToolStripMenuItem childMenuItem;

                ToolStripMenuItem menuItem = new ToolStripMenuItem(MailClient.Resources.UI.Controls_base.Privacy);
                menuItem.Tag = im;
                items.Insert(position, menuItem);

                IPrivacyItem privacyItem = im.BoundAccount.CurrentPrivacyList.FindPrivacyItem(im.SpecificUin, true);

                // Each flag decides which toggle is offered: a set flag offers the action that
                // clears it, and a cleared flag offers the action that sets it again.
                if ((privacyItem.Flags & PrivacyItemFlags.AllowPresenceIn) != 0)
                {
                    childMenuItem = new ToolStripMenuItem(MailClient.Resources.UI.Controls_base.IgnoreUsersStatusChanges);
                    childMenuItem.Tag = im;
                    childMenuItem.Click += new EventHandler(menuItem_IgnoreUserStatusChanges_Click);
                    menuItem.DropDownItems.Add(childMenuItem);
                }
                else
                {
                    childMenuItem = new ToolStripMenuItem(MailClient.Resources.UI.Controls_base.StopIgnoringUsersStatusChanges);
                    childMenuItem.Tag = im;
                    childMenuItem.Click += new EventHandler(menuItem_StopIgnoringUserStatusChanges_Click);
                    menuItem.DropDownItems.Add(childMenuItem);
                }

                if ((privacyItem.Flags & PrivacyItemFlags.AllowMessages) != 0)
                {
                    childMenuItem = new ToolStripMenuItem(MailClient.Resources.UI.Controls_base.IgnoreMessages);
                    childMenuItem.Tag = im;
                    childMenuItem.Click += new EventHandler(menuItem_IgnoreMessages_Click);
                    menuItem.DropDownItems.Add(childMenuItem);
                }
                else
                {
                    childMenuItem = new ToolStripMenuItem(MailClient.Resources.UI.Controls_base.StopIgnoringMessages);
                    childMenuItem.Tag = im;
                    childMenuItem.Click += new EventHandler(menuItem_StopIgnoringMessages_Click);
                    menuItem.DropDownItems.Add(childMenuItem);
                }

                // When AllowPresenceOut is set, the menu offers to become invisible to the user;
                // when it is cleared, it offers to become visible again.
                if ((privacyItem.Flags & PrivacyItemFlags.AllowPresenceOut) != 0)
                {
                    childMenuItem = new ToolStripMenuItem(MailClient.Resources.UI.Controls_base.BecomeInvisibleForTheUser);
                    childMenuItem.Tag = im;
                    childMenuItem.Click += new EventHandler(menuItem_BecomeInvisible_Click);
                    menuItem.DropDownItems.Add(childMenuItem);
                }
                else
                {
                    childMenuItem = new ToolStripMenuItem(MailClient.Resources.UI.Controls_base.BecomeVisibleForTheUser);
                    childMenuItem.Tag = im;
                    childMenuItem.Click += new EventHandler(menuItem_BecomeVisible_Click);
                    menuItem.DropDownItems.Add(childMenuItem);
                }

                // A separator divides the per-flag toggles from the two entries that change all
                // three flags at once. Position advances once, for the single Privacy parent.
                menuItem.DropDownItems.Add(new ToolStripSeparator());
                position++;

                childMenuItem = new ToolStripMenuItem(MailClient.Resources.UI.Controls_base.IgnoreEverything);
                childMenuItem.Tag = im;
                childMenuItem.Click += new EventHandler(menuItem_IgnoreEverything_Click);
                menuItem.DropDownItems.Add(childMenuItem);

                childMenuItem = new ToolStripMenuItem(MailClient.Resources.UI.Controls_base.IgnoreNothing);
                childMenuItem.Tag = im;
                childMenuItem.Click += new EventHandler(menuItem_IgnoreNothing_Click);
                menuItem.DropDownItems.Add(childMenuItem);
            }
        }

        /// <summary>
        /// Adds one "send mail to" entry per e-mail address, in collection order, each at the
        /// advancing position. An empty collection adds nothing.
        /// </summary>
        public void CreateMailContextMenu(ICollection<IContactEmail> emails, ToolStripItemCollection items, ref int position)
        {
            foreach (IContactEmail email in emails)
            {
                ToolStripMenuItem menuItem = new ToolStripMenuItem(string.Format(MailClient.Resources.UI.Controls_base.SendMailTo, email.Email.Address));
                menuItem.Tag = email;
                menuItem.Click += new EventHandler(menuItem_SendMail_Click);
                items.Insert(position, menuItem);
                position++;
            }
        }

        /// <summary>
        /// Only Skype IMs get chat and call entries; any other IM type adds nothing and leaves
        /// position unchanged.
        /// </summary>
        private void addSkypeMenuItems(IContactIM im, ToolStripItemCollection items, ref int position)
        {
            if (im.IMType == IMType.Skype)
            {
                #region Send Skype chat message
                ToolStripMenuItem menuItem = new ToolStripMenuItem(MailClient.Resources.UI.Controls_base.SendSkypeChatMessage);
                // Whether an entry gets an image depends on its insertion index. At top level with
                // position 3, both entries (at 3 and 4) get the status bitmap. In a fresh submenu
                // the indices are 0 and then 1, so neither gets one.
                if (position > 0)
                {
                    menuItem.Image = OnlineStatusManager.GetOnlineStatusBitmap(im);
                }
                menuItem.Tag = im;
                menuItem.Click += new EventHandler(menuItem_SendSkypeChatMessage_Click);
                items.Insert(position, menuItem);
                position++;
                #endregion

                #region Make Skype call
                menuItem = new ToolStripMenuItem(MailClient.Resources.UI.Controls_base.MakeASkypeCall);
                if (position > 1)
                {
                    menuItem.Image = OnlineStatusManager.GetOnlineStatusBitmap(im);
                }
                menuItem.Tag = im;
                menuItem.Click += new EventHandler(menuItem_MakeASkypeCall_Click);
                items.Insert(position, menuItem);
                position++;
                #endregion
            }
        }


        void menuItem_ShowProfile_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
            IContactIM im = (IContactIM)menuItem.Tag;
            IMManager.Instance.ShowProfile(im);
        }

        /// <summary>
        /// The rename is applied only when the dialog returns OK and the text isn't blank after
        /// trimming; the untrimmed text is what is passed on.
        /// </summary>
        void menuItem_Rename_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
            IContactIM im = (IContactIM)menuItem.Tag;

            using (Forms.FormInputBox f = new Forms.FormInputBox(MailClient.Resources.UI.Controls_base.IMContactRename, MailClient.Resources.UI.Controls_base.PleaseEnterNewName, im.DisplayName))
            {
                if (f.ShowDialog(UIUtils.FindMainForm()) == DialogResult.OK && f.Result.Trim() != string.Empty)
                {
                    IMManager.Instance.RenameContact(im, f.Result);
                }
            }
        }

        /// <summary>
        /// The three authorization handlers pass the IM from the entry's Tag to the matching
        /// IMManager call.
        /// </summary>
        void menuItem_RequestAuthorization_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
            IContactIM im = (IContactIM)menuItem.Tag;
            IMManager.Instance.RequestAuthorization(im);
        }

        void menuItem_GrantAuthorization_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
            IContactIM im = (IContactIM)menuItem.Tag;
            IMManager.Instance.GrantAuthorization(im);
        }

        void menuItem_RemoveAuthorization_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
            IContactIM im = (IContactIM)menuItem.Tag;
            IMManager.Instance.RemoveAuthorization(im);
        }


        /// <summary>
        /// Sets or clears one flag on the privacy item for the IM's SpecificUin in the account's
        /// current list. If no item exists, one is first added with the list's default flags.
        /// Without a bound account, nothing happens. For example, clearing AllowMessages on
        /// AllowMessages|AllowPresenceIn leaves AllowPresenceIn.
        /// </summary>
        private void changePrivacyItemFlags(IContactIM im, PrivacyItemFlags flag, bool newValue)
        {
            if (im.BoundAccount != null)
            {
                IPrivacyItem item = im.BoundAccount.CurrentPrivacyList.FindPrivacyItem(im.SpecificUin);

                if (item == null)
                {
                    item = im.BoundAccount.CurrentPrivacyList.AddPrivacyItem(
                        new PrivacyItemComposer(PrivacyItemType.UIN, im.SpecificUin, im.BoundAccount.CurrentPrivacyList.DefaultPrivacyItemFlags));
                }

                if (newValue)
                {
                    item.Flags |= flag;
                }
                else
                {
                    item.Flags &= ~flag;
                }
            }
        }

        /// <summary>
        /// The "ignore" and "become invisible" handlers clear their flag; the "stop ignoring" and
        /// "become visible" handlers set it.
        /// </summary>
        void menuItem_IgnoreUserStatusChanges_Click(object sender, EventArgs e)
        {
            IContactIM im = (IContactIM)((ToolStripMenuItem)sender).Tag;

            changePrivacyItemFlags(im, PrivacyItemFlags.AllowPresenceIn, false);
        }

        void menuItem_StopIgnoringUserStatusChanges_Click(object sender, EventArgs e)
        {
            IContactIM im = (IContactIM)((ToolStripMenuItem)sender).Tag;
            changePrivacyItemFlags(im, PrivacyItemFlags.AllowPresenceIn, true);
        }

        void menuItem_IgnoreMessages_Click(object sender, EventArgs e)
        {
            IContactIM im = (IContactIM)((ToolStripMenuItem)sender).Tag;
            changePrivacyItemFlags(im, PrivacyItemFlags.AllowMessages, false);
        }

        void menuItem_StopIgnoringMessages_Click(object sender, EventArgs e)
        {
            IContactIM im = (IContactIM)((ToolStripMenuItem)sender).Tag;
            changePrivacyItemFlags(im, PrivacyItemFlags.AllowMessages, true);
        }

        void menuItem_BecomeInvisible_Click(object sender, EventArgs e)
        {
            IContactIM im = (IContactIM)((ToolStripMenuItem)sender).Tag;
            changePrivacyItemFlags(im, PrivacyItemFlags.AllowPresenceOut, false);
        }

        void menuItem_BecomeVisible_Click(object sender, EventArgs e)
        {
            IContactIM im = (IContactIM)((ToolStripMenuItem)sender).Tag;
            changePrivacyItemFlags(im, PrivacyItemFlags.AllowPresenceOut, true);
        }

        /// <summary>
        /// All three flags are cleared between BeginUpdate and EndUpdate on the same privacy list.
        /// IgnoreNothing below follows the same pattern but sets the flags.
        /// </summary>
        void menuItem_IgnoreEverything_Click(object sender, EventArgs e)
        {
            IContactIM im = (IContactIM)((ToolStripMenuItem)sender).Tag;

            if (im.BoundAccount != null)
            {
                im.BoundAccount.CurrentPrivacyList.BeginUpdate();

                changePrivacyItemFlags(im, PrivacyItemFlags.AllowPresenceOut, false);
                changePrivacyItemFlags(im, PrivacyItemFlags.AllowPresenceIn, false);
                changePrivacyItemFlags(im, PrivacyItemFlags.AllowMessages, false);

                im.BoundAccount.CurrentPrivacyList.EndUpdate();
            }
        }

        void menuItem_IgnoreNothing_Click(object sender, EventArgs e)
        {
            IContactIM im = (IContactIM)((ToolStripMenuItem)sender).Tag;

            if (im.BoundAccount != null)
            {
                im.BoundAccount.CurrentPrivacyList.BeginUpdate();

                changePrivacyItemFlags(im, PrivacyItemFlags.AllowPresenceOut, true);
                changePrivacyItemFlags(im, PrivacyItemFlags.AllowPresenceIn, true);
                changePrivacyItemFlags(im, PrivacyItemFlags.AllowMessages, true);

                im.BoundAccount.CurrentPrivacyList.EndUpdate();
            }
        }

        /// <summary>
        /// GetSuitableIMAccount chooses the account. The chat starts only when both the IM and that
        /// account are non-null; otherwise the click does nothing.
        /// </summary>
        void menuItem_SendIMChatMessage_Click(object sender, EventArgs e)
        {
            IContactIM im = (IContactIM)((ToolStripMenuItem)sender).Tag;
            IIMAccount imAccount = MailClient.IM.Common.GetSuitableIMAccount(im);

            if (im != null && imAccount != null)
            {
                IMManager.Instance.StartChat(imAccount, im);
            }
        }

        /// <summary>
        /// Only one existing file can be chosen. The transfer form is shown modeless and isn't
        /// disposed here.
        /// </summary>
        void menuItem_SendFileMessage_Click(object sender, EventArgs e)
        {
            IContactIM im = (IContactIM)((ToolStripMenuItem)sender).Tag;

            IIMAccount imAccount = MailClient.IM.Common.GetSuitableIMAccount(im);

            if (im != null && imAccount != null)
            {
                using (OpenFileDialog ofd = new OpenFileDialog())
                {
                    ofd.RestoreDirectory = true;
                    ofd.CheckFileExists = true;
                    ofd.CheckPathExists = true;
                    ofd.Multiselect = false;

                    if (ofd.ShowDialog(UIUtils.FindMainForm()) == DialogResult.OK)
                    {
                        Forms.FormIMOutgoingFileTransfer form = new Forms.FormIMOutgoingFileTransfer(im, ofd.FileName);
                        form.Show();
                    }
                }
            }
        }

        /// <summary>
        /// Opens FormIMChangeStatusMessage for the IM under the same condition as the chat handler:
        /// both the IM and a suitable account must be non-null.
        /// </summary>
        void menuItem_ShowOnlineStatusMessage_Click(object sender, EventArgs e)
        {
            IContactIM im = (IContactIM)((ToolStripMenuItem)sender).Tag;

            IIMAccount imAccount = MailClient.IM.Common.GetSuitableIMAccount(im);

            if (im != null && imAccount != null)
            {

                Forms.FormIMChangeStatusMessage form = new Forms.FormIMChangeStatusMessage(im);
                form.Show();
            }
        }

        /// <summary>
        /// This handler ignores the entry's Tag and calls the first Skype IM of focusedContact.
        /// Nothing happens when focusedContact is null or has no Skype IM.
        /// </summary>
        void menuItem_MakeASkypeCall_Click(object sender, EventArgs e)
        {
            if (focusedContact != null)
            {
                foreach (IContactIM im in focusedContact.InstantMessengers)
                {
                    if (im.IMType == IMType.Skype)
                    {
                        SkypeListener.Instance.StartCall(im.Uin, SkypeListener.CallType.User);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Only a COMException from opening the Skype chat is caught; any other exception
        /// propagates.
        /// </summary>
        void menuItem_SendSkypeChatMessage_Click(object sender, EventArgs e)
        {
            IContactIM im = (IContactIM)((ToolStripMenuItem)sender).Tag;

            try
            {
                SkypeListener.Instance.OpenChatWindow(im.Uin);
            }
            catch (COMException exc)
            {
                string message;
                // ErrorCode is a signed int, so failure codes are negative. The unchecked cast
                // keeps the same bits for comparison with the unsigned literal.
                uint ecode = unchecked ((uint)exc.ErrorCode);

                // This particular COM code is reported as an unknown Skype user, naming the Uin;
                // any other COM error gets the generic message.
                if (ecode == 0x80020009u)
                {
                    message = string.Format(MailClient.Resources.UI.Controls_base.ThereIsNoSkypeUser, ((IContactIM)((ToolStripMenuItem)sender).Tag).Uin);
                }
                else 
                {
                    message = MailClient.Resources.UI.Controls_base.ErrorOccuredWhenTryingToOpenSkypeChat;
                }

                MessageBox.Show(message, MailClient.Resources.UI.Controls_base.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Opens a new mail form addressed to the Tag's e-mail address.
        /// </summary>
        void menuItem_SendMail_Click(object sender, EventArgs e)
        {
            IContactEmail email = (IContactEmail)((ToolStripMenuItem)sender).Tag;
            formSendMail form = formSendMail.CreateNew(email.Email.Address);
            form.Show();
        }

        /// <summary>
        /// Adds the IM to the chosen contact unless that contact already has an IM with the same
        /// SpecificUin, so repeated pairing creates no duplicate. Cancelling or selecting nothing
        /// changes nothing.
        /// </summary>
        void menuItem_PairWithContact_Click(object sender, EventArgs e)
        {
            IContactIM im = (IContactIM)((ToolStripMenuItem)sender).Tag;

            using (formSelectContact f = new formSelectContact(formSelectContact.SelectContactType.ChooseContact, false))
            {
                if (f.ShowDialog(UIUtils.FindMainForm()) == DialogResult.OK && f.SelectedContact != null)
                {
                    ContactItem ci = f.SelectedContact;
                    bool imExists = false;

                    foreach (IContactIM old in ci.InstantMessengers)
                    {
                        if (old.SpecificUin == im.SpecificUin)
                        {
                            imExists = true;
                            break;
                        }
                    }

                    if (!imExists) ci.InstantMessengers.Add(im);
                }
            }
        }
    }
}
