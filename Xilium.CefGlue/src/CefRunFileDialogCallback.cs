/*
 * Subclasses implement OnFileDialogDismissed to receive the selected filter index and the chosen
 * file paths.
 */
namespace Xilium.CefGlue
{
    public abstract unsafe class CefRunFileDialogCallback
    {
        protected abstract void OnFileDialogDismissed(int selectedAcceptFilter, string[] filePaths);
    }
}
