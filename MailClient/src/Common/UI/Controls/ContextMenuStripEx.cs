using System.Windows.Forms;

namespace MailClient.Common.UI.Controls
{
    /// <summary>
    /// A context menu of the program's controls.
    /// </summary>
    public class ContextMenuStripEx : ContextMenuStrip
    {
    }
}
