using System.Windows.Forms;

namespace MailClient.Common.UI.Controls
{
    /// <summary>
    /// A menu item of the program's menus.
    /// </summary>
    public class ToolStripMenuItemEx : ToolStripMenuItem
    {
        public ToolStripMenuItemEx()
        {
        }

        public ToolStripMenuItemEx(string text)
            : base(text)
        {
        }
    }
}
