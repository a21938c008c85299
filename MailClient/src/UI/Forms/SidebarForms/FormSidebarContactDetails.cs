/*
 * Draws a contact's details in a sidebar popup: an avatar on the right, a bold caption and further
 * text lines on the left, and a phone line that starts a Skype call when clicked. Setting Value
 * builds the text list, OnLayout derives the image, text and phone rectangles from the avatar and
 * font, and OnPaint and the mouse handlers read them. Global contact refreshes reapply Value when
 * they include the shown contact; the contact list is activated in the constructor and deactivated
 * in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MailClient.Storage.Application.Contact;
using MailClient.UI;
using MailClient.Storage;
using MailClient.UI.Themes;
using MailClient.Storage.Application;
using MailClient.Contact;
using MailClient.UI.Controls.ControlSidebar;
using MailClient.SkypeInterop;

namespace MailClient.UI.Forms.SidebarForms
{
    public partial class FormSidebarContactDetails : FormSidebarDetails
    {
        private Rectangle imageRect;
        private Rectangle textRect;

        /// <summary>
        /// Activate here is paired with Deactivate in Dispose; both are skipped in design mode.
        /// </summary>
        public FormSidebarContactDetails()
        {
            InitializeComponent();
            if (!UIUtils.DesignMode)
            {
                Folder.AllItems.ContactItems.Activate();
                Folder.AllItems.ContactItems.RefreshItems +=
                    new EventHandler<ItemPropertyChangedEventArgs<ContactItem>>(ContactItems_RefreshItems);
            }
        }

        protected override void setTheme()
        {
            base.setTheme();
            contactDetailsButtons.ButtonBorderColor = ThemeManager.Instance.ActiveTheme.SidebarPopupFormBorder;
            // The mouse-over colour is the popup background end colour shifted by an offset of 30.
            contactDetailsButtons.ButtonMouseOverColor = PaintUtils.ChangeColorByOffset(ThemeManager.Instance.ActiveTheme.SidebarPopupFormBackgroundEnd, 30);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                Folder.AllItems.ContactItems.Deactivate();
                Folder.AllItems.ContactItems.RefreshItems -=
                    new EventHandler<ItemPropertyChangedEventArgs<ContactItem>>(ContactItems_RefreshItems);
            }
            base.Dispose(disposing);
        }

        private void ContactItems_RefreshItems(object sender, ItemPropertyChangedEventArgs<ContactItem> e)
        {
            // Runs through Marshaling.SafeInvoke on this form; reassigning the same contact
            // rebuilds text and layout from its fresh data, stopping at the first match.
            Marshaling.SafeInvoke(this, new MethodInvoker(delegate()
            {
                if (contact == null) return;

                foreach (ContactItem item in e.Items)
                    if (item.Equals(contact))
                    {
                        this.Value = contact;
                        break;
                    }
            }));
        }

        private ContactItem contact;
        /// <summary>
        /// Gets or sets a value indicating the contact item.
        /// </summary>
        /// <value>The value.</value>
        public override object Value
        {
            get
            {
                return this.contact;
            }
            set
            {
                // Anything not a ContactItem, or null, clears the contact and leaves the text list
                // empty, so nothing is drawn.
                contact = value as ContactItem;
                contactDetailsButtons.Contact = contact;

                textToDraw.Clear();
                if (contact != null) {
                    // The first line is drawn bold by OnPaint.
                    textToDraw.Add(contact.Caption);

                    // A distribution list shows only its caption and a group label.
                    if (contact.Type == ContactType.DistributionList)
                        textToDraw.Add(MailClient.Resources.UI.Controls_base.Group);
                    else {
                        // A profile refresh is requested for the first IM entry when the contact's
                        // account is a Jabber account.
                        if ((contact.InstantMessengers.Count > 0) &&
                            ((contact.Folder.Type | FolderType.Root) != 0) &&
                            (contact.Folder.Account is MailClient.Jabber.JabberAccount))
                            MailClient.IM.IMManager.Instance.RefreshProfileData(
                                new List<IContactIM>(contact.InstantMessengers)[0]
                                );

                        

                        // Order matters: caption 0, display name 1, email 2 if present, then the
                        // phone, which OnLayout expects at index 3, or 2 without email.
                        textToDraw.Add(contact.Name.DisplayName);
                        if (contact.PrimaryEmail != null) textToDraw.Add(contact.PrimaryEmail.Email.Address);

                        if (contact.Telephones.Count > 0) {
                            // Only the first phone number is shown.
                            foreach (IContactTelephone tel in contact.Telephones) {
                                textToDraw.Add(tel.Telephone);
                                break;
                            }
                        }

                        if (!string.IsNullOrEmpty(contact.Organization)) textToDraw.Add(contact.Organization);
                        if (!string.IsNullOrEmpty(contact.Title)) textToDraw.Add(contact.Title);
                    }
                }

                // Layout first because the rectangles depend on the new contact and avatar.
                PerformLayout();
                Invalidate();
            }
        }

        private Size maxAvatarSize = new Size(100, 120);
        private Rectangle phoneRect = new Rectangle();
        private List<string> textToDraw = new List<string>();
        /// <summary>
        /// Prefers the contact's own avatar, then the first IM avatar found, else null.
        /// </summary>
        private Image getAvatar()
        {
            if (contact != null)
            {
                if (contact.Avatar != null) return contact.Avatar;
                else
                {
                    foreach (IContactIM chat in contact.InstantMessengers)
                    {
                        if (chat.Avatar != null) return chat.Avatar;
                    }
                }
            }
            return null;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (contact != null) {
                Image avatar = getAvatar();

                if (avatar != null) {
                    e.Graphics.DrawImage(avatar, imageRect);

                    // The border sits one pixel outside the image on every side.
                    e.Graphics.DrawRectangle(SystemPens.ControlDark,
                        new Rectangle(imageRect.X - 1, imageRect.Y - 1, imageRect.Width + 1, imageRect.Height + 1));
                }

                TextFormatFlags flags = TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter;
                Rectangle rc = textRect;

                bool bold = true;
                // Each line takes one textRect height; with a bold font 13 high that is
                // (int)(13*1.4) = 18, so lines start at Top, Top+18, Top+36 and so on.
                foreach (string str in textToDraw) {
                    Font f = bold ? boldFont : this.Font;
                    bold = false;

                    TextRenderer.DrawText(e.Graphics, str, f, rc, this.ForeColor, flags);
                    rc.Y += rc.Height;
                }

				// The Skype icon is right-aligned in the phone rectangle, 2 pixels below its top.
				if (contact.Telephones.Count > 0 && SkypeListener.Instance.SkypeInstalled) {
					e.Graphics.DrawImage(Properties.Resources.skype_icon,
						phoneRect.Right - Properties.Resources.skype_icon.Width, phoneRect.Top + 2);
				}
            }
        }
        
        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);

            // Without an avatar a 1-pixel rectangle at the right padding edge still gives the text
            // width a right bound.
            imageRect = new Rectangle(Width - Padding.Right, Padding.Top, 1, 1);

            Image img = getAvatar();
            if (img != null) {
                Size avatarSize = PaintUtils.GetScaledImageSize(img.Size, maxAvatarSize);

                imageRect = new Rectangle(Width - Padding.Right - avatarSize.Width,
                    Padding.Top, avatarSize.Width, avatarSize.Height);
            }

            textRect = new Rectangle(new Point(Padding.Left, Padding.Top),
                new Size((imageRect.Left - ClientPadding.Right*2), (int) (boldFont.Height*1.4)));

            if (contact != null && contact.Telephones.Count > 0) {
                // yTel is the phone line's index in textToDraw, so its top is textRect.Top plus
                // that many line heights.
                int yTel = contact.PrimaryEmail != null ? 3 : 2;

                foreach (IContactTelephone tel in contact.Telephones) {
                    int w = TextRenderer.MeasureText(tel.Telephone, this.Font).Width;
					// With Skype present the clickable width also covers the icon.
					int width = SkypeListener.Instance.SkypeInstalled ?
						Properties.Resources.skype_icon.Width + w : w;

                    phoneRect = new Rectangle(
                        textRect.Left, textRect.Top + textRect.Height * yTel, width, textRect.Height);
                    break;
                }
            } else phoneRect = new Rectangle();
        }
        
        /// <summary>
        /// Cursor and repaint change only when the pointer crosses the phone rectangle's edge.
        /// </summary>
        private bool mouseOverSkypeCall = false;
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            
            bool over = phoneRect.Contains(e.Location);
            if (mouseOverSkypeCall != over) {
                mouseOverSkypeCall = over;
                this.Cursor = mouseOverSkypeCall ? Cursors.Hand : Cursors.Default;
                this.Invalidate();
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Calls the first phone number, matching the one displayed.
            if (phoneRect.Contains(e.Location) && SkypeListener.Instance.SkypeInstalled) {
                foreach (IContactTelephone tel in contact.Telephones) {
                    SkypeListener.Instance.StartCall(tel.Telephone, SkypeListener.CallType.Number);
                    break;
                }
            }
        }

    }
}
