using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using MailClient.Contact;
using MailClient.Storage.Application.Contact;

namespace MailClient.UI.Controls.ControlSidebar
{
    /// <summary>
    /// The sidebar box with the shown contact's details: picture, name, organization, e-mail
    /// addresses and telephone numbers, and the buttons to write, chat or add the sender to the
    /// contacts. For a mail address without a contact only the address is shown; with neither, the
    /// box is empty.
    /// </summary>
    public class ControlSidebarBoxContactDetails : ControlSidebarBox
    {
        private readonly ContactDetailsButtons contactDetailsButtons;
        private readonly PictureBox pictureAvatar;
        private readonly Label labelDetails;

        public ControlSidebarBoxContactDetails()
        {
            this.SuspendLayout();

            contactDetailsButtons = new ContactDetailsButtons();
            contactDetailsButtons.Dock = DockStyle.Bottom;
            contactDetailsButtons.Visible = false;

            pictureAvatar = new PictureBox();
            pictureAvatar.Dock = DockStyle.Left;
            pictureAvatar.Width = 52;
            pictureAvatar.SizeMode = PictureBoxSizeMode.Zoom;
            pictureAvatar.Padding = new Padding(4);

            labelDetails = new Label();
            labelDetails.Dock = DockStyle.Fill;
            labelDetails.Padding = new Padding(4);
            labelDetails.UseMnemonic = false;

            this.Controls.Add(labelDetails);
            this.Controls.Add(pictureAvatar);
            this.Controls.Add(contactDetailsButtons);
            this.MinimumHeight = 85;
            this.PreferredHeight = 120;
            this.FixedHeight = true;
            this.ResumeLayout(false);
        }

        protected override void SidebarContactChanged(ContactChangedEventArgs e)
        {
            ContactItem contact = e.Contact;
            // The buttons act on the contact or the address; with neither there are none.
            contactDetailsButtons.Visible = contact != null || e.MailAddress != null;
            if (contact != null)
            {
                contactDetailsButtons.Contact = contact;
                pictureAvatar.Image = contact.Avatar;

                StringBuilder text = new StringBuilder();
                appendLine(text, contact.Name.DisplayName);
                appendLine(text, contact.Organization);
                foreach (IContactEmail email in contact.Emails)
                {
                    appendLine(text, email.Email == null ? null : email.Email.ToString());
                }
                foreach (IContactTelephone telephone in contact.Telephones)
                {
                    appendLine(text, telephone.Telephone);
                }
                labelDetails.Text = text.ToString();
            }
            else
            {
                contactDetailsButtons.MailAddress = e.MailAddress;
                pictureAvatar.Image = null;
                labelDetails.Text = e.MailAddress == null ? String.Empty : e.MailAddress.ToString();
            }
        }

        private static void appendLine(StringBuilder text, string line)
        {
            if (!String.IsNullOrEmpty(line))
            {
                text.AppendLine(line);
            }
        }
    }
}
