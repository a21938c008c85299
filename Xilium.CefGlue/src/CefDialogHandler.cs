/*
 * File-dialog hook; the default returns false, and an override gets the mode, title, default path,
 * accept filters and a callback.
 */
namespace Xilium.CefGlue
{
    public abstract unsafe class CefDialogHandler
    {
        protected virtual bool OnFileDialog(CefBrowser browser, CefFileDialogMode mode, string title, string defaultFilePath, string[] acceptFilters, int selectedAcceptFilter, CefFileDialogCallback callback)
        {
            return false;
        }
    }
}
