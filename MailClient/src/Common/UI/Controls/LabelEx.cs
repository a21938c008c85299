using System.Windows.Forms;

namespace MailClient.Common.UI.Controls
{
    /// <summary>
    /// The label of the program's dialogs.
    /// </summary>
    public class LabelEx : Label
    {
    }
}
