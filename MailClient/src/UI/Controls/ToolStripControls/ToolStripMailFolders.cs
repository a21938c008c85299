/*
 * Wraps a controlMailFolders control in an expandable button that the designer can place on a
 * ToolStrip or a StatusStrip. The constructor turns on the control's context menu and gives it a
 * fixed SettingsKey.
 */
using System.Windows.Forms.Design;
using System.ComponentModel;

namespace MailClient.UI.Controls.ToolStripControls
{
    [ToolStripItemDesignerAvailability(ToolStripItemDesignerAvailability.ToolStrip | ToolStripItemDesignerAvailability.StatusStrip)]
    [DesignerCategory("code")]
    public class ToolStripMailFolders : ToolStripExpandableButton
    {
        public ToolStripMailFolders() : base(new controlMailFolders())
        {
            (Control as controlMailFolders).ShowContextMenu = true;
            (Control as controlMailFolders).SettingsKey = "LeftSpineFolders";
        }
    }
}
