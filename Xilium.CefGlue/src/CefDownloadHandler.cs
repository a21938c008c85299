/*
 * Download hooks with empty default bodies. OnBeforeDownload gets a suggested file name and a
 * callback, and OnDownloadUpdated gets a CefDownloadItemCallback, the sealed class declared below.
 */
namespace Xilium.CefGlue
{
    public abstract unsafe class CefDownloadHandler
    {
        protected virtual void OnBeforeDownload(CefBrowser browser, CefDownloadItem downloadItem, string suggestedName, CefBeforeDownloadCallback callback) { }

        protected virtual void OnDownloadUpdated(CefBrowser browser, CefDownloadItem downloadItem, CefDownloadItemCallback callback) { }
    }

    public sealed unsafe class CefDownloadItemCallback
    {
        public void Cancel() { }

        public void Pause() { }

        public void Resume() { }
    }
}
