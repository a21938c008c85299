using System.Windows.Forms;

namespace MailClient.UI.TaskDialog
{
    /// <summary>
    /// The values TaskDialog.Show returns for the standard buttons.
    /// </summary>
    public static class TaskDialogResult
    {
        public const int Yes = (int)DialogResult.Yes;
    }
}
