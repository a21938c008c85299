/*
 * Print completion callback on AppKit. BeginInvoke queues HandlePrintFinished on the main thread
 * and returns at once, so OnPrintFinished runs later on that thread.
 */
using AppKit;
using Foundation;

namespace Xilium.CefGlue
{
    public abstract unsafe class CefPrintCallback
    {
        protected abstract void OnPrintFinished(bool ok);

        internal void HandlePrintFinished(bool ok)
        {
            OnPrintFinished(ok);
        }

        internal void BeginInvoke(bool ok)
        {
            NSApplication.SharedApplication.BeginInvokeOnMainThread(() => HandlePrintFinished(ok));

        }
    }
}
