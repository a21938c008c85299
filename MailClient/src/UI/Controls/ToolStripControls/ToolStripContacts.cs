/*
 * A button for tool strips and status strips that expands a ContactsCompositePanel; the
 * constructor turns on checkboxes and the context menu for the panel's contact folder list and
 * names that list's two settings keys.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using MailClient.UI.Mail;
using MailClient.UI.Contacts;
using MailClient.UI.Controls;
using MailClient.UI.Forms;


namespace MailClient.UI.Controls.ToolStripControls
{
    [DesignerCategory("code")]
    [ToolStripItemDesignerAvailability(ToolStripItemDesignerAvailability.ToolStrip | ToolStripItemDesignerAvailability.StatusStrip)]
    public class ToolStripContacts : ToolStripExpandableButton
    {
        public ToolStripContacts() : base(new ContactsCompositePanel())
        {
            // Control is the panel passed to the base constructor, so every cast below reaches
            // that same panel.
            ContainedContacts.ControlContactFolders.ShowCheckboxes = true;
            (Control as ContactsCompositePanel).ControlContactFolders.ShowContextMenu = true;
            (Control as ContactsCompositePanel).ControlContactFolders.SettingsKey = "LeftSpineContactFolders";
            (Control as ContactsCompositePanel).ControlContactFolders.SettingsKeyChecked = "LeftSpineContactFoldersChecked";
        }

        public ContactsCompositePanel ContainedContacts
        {
            // Yields null if Control is not a ContactsCompositePanel.
            get { return Control as ContactsCompositePanel; }
        }

    }
}
