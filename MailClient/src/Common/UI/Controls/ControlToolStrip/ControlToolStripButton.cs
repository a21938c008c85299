using System.Windows.Forms;

namespace MailClient.Common.UI.Controls.ControlToolStrip
{
    /// <summary>
    /// A button of the program's tool strips; the application menu mirrors its text, state and
    /// click.
    /// </summary>
    public class ControlToolStripButton : ToolStripButton
    {
    }
}
