/*
 * Builds the left-spine task folder button around a new controlTaskFolders, turns on its context
 * menu and gives it its own settings key, separate from other folder controls.
 */
using System.Windows.Forms.Design;
using System.ComponentModel;

namespace MailClient.UI.Controls.ToolStripControls
{
    [ToolStripItemDesignerAvailability(ToolStripItemDesignerAvailability.ToolStrip | ToolStripItemDesignerAvailability.StatusStrip)]
    [DesignerCategory("code")]
    public class ToolStripTaskFolders : ToolStripExpandableButton
    {
        public ToolStripTaskFolders() : base(new controlTaskFolders())
        {
            (Control as controlTaskFolders).ShowContextMenu = true;
            (Control as controlTaskFolders).SettingsKey = "LeftSpineTaskFolders";
        }
    }
}
