using System.Windows.Forms;

namespace MailClient.UI.TaskDialog
{
    /// <summary>
    /// The results that TaskDialog.Show returns for its common buttons (the DialogResult values
    /// it closes with, as an int).
    /// </summary>
    public static class TaskDialogResult
    {
        public const int Yes = (int)DialogResult.Yes;
    }
}
