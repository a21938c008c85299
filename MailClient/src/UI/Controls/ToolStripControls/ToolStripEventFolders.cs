using System.Windows.Forms.Design;
using System.ComponentModel;

namespace MailClient.UI.Controls.ToolStripControls
{
    [ToolStripItemDesignerAvailability(ToolStripItemDesignerAvailability.ToolStrip | ToolStripItemDesignerAvailability.StatusStrip)]
    [DesignerCategory("code")]
    public class ToolStripEventFolders : ToolStripExpandableButton
    {
        /// <summary>
        /// The calendar section keeps its own saved state and its own checked calendars, separate
        /// from other folder controls.
        /// </summary>
        public ToolStripEventFolders() : base(new CalendarCompositePanel())
        {
            controlEventFolders folders = (Control as CalendarCompositePanel).EventFolders;
            folders.ShowCheckboxes = true;
            folders.ShowContextMenu = true;
            folders.SettingsKey = "LeftSpineEventFolders";
            folders.SettingsKeyChecked = "LeftSpineEventFoldersChecked";
        }
    }
}
