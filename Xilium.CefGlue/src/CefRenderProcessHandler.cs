/*
 * Render-process hooks whose defaults are empty or return false. Process messages, navigation, and
 * V8 context creation and release come in through the lowercase internal methods. Each writes a
 * log line with browser and frame details, then calls its hook and returns the hook's result where
 * there is one. Dispose follows the IDisposable pattern with an empty Dispose(bool) for subclasses
 * to override; the class has no finalizer of its own.
 */
using System;

namespace Xilium.CefGlue
{
    public abstract unsafe class CefRenderProcessHandler : IDisposable
    {
        protected virtual void OnRenderThreadCreated(CefListValue extraInfo) { }

        protected virtual void OnWebKitInitialized() { }

        protected virtual void OnBrowserCreated(CefBrowser browser) { }

        protected virtual void OnBrowserDestroyed(CefBrowser browser) { }

        protected virtual CefLoadHandler GetLoadHandler() { return null; }

        /// <summary>
        /// Default false; onBeforeNavigation passes this result straight back to its caller.
        /// </summary>
        protected virtual bool OnBeforeNavigation(CefBrowser browser, CefFrame frame, CefRequest request, CefNavigationType navigation_type, bool isRedirect) { return false; }

        protected virtual void OnContextCreated(CefBrowser browser, CefFrame frame, CefV8Context context)
        {

        }

        protected virtual void OnContextReleased(CefBrowser browser, CefFrame frame, CefV8Context context)
        {

        }

        protected virtual void OnUncaughtException(CefBrowser browser, CefFrame frame, CefV8Context context, CefV8Exception exception, CefV8StackTrace stackTrace)
        { }

        protected virtual void OnFocusedNodeChanged(CefBrowser browser, CefFrame frame, CefDomNode node) { }

        protected virtual bool OnProcessMessageReceived(CefBrowser browser, CefFrame frame, CefProcessId sourceProcess, CefProcessMessage message)
        {
            return false;
        }

        /// <summary>
        /// The message is formatted with CefUtility.ToString for the log before the hook runs, and
        /// the hook's bool is returned unchanged.
        /// </summary>
        internal bool onProcessMessageReceived(CefBrowser browser, CefFrame frame, CefProcessId sourceProcess, CefProcessMessage message)
        {
            CefUtility.WriteLine("CefRenderProcessHandler.OnProcessMessageReceived(" + CefUtility.ToString(message) + ")");
            return OnProcessMessageReceived(browser, frame, sourceProcess, message);
        }

        internal bool onBeforeNavigation(CefBrowser browser, CefFrame frame, CefRequest request, CefNavigationType navigation_type, bool isRedirect)
        {
            // browser, frame and request are all dereferenced to build the log line, so none of
            // them may be null here.
            CefUtility.WriteLine($"CefRenderProcessHandler.OnBeforeNavigation(Browser:{browser.Identifier},Frame:{frame.Identifier},{request.Url})");
            return OnBeforeNavigation(browser, frame, request, navigation_type, isRedirect);
        }

        internal void onContextCreated(CefBrowser browser, CefFrame frame, CefV8Context context)
        {
            // The log line reads the browser and frame identifiers, so neither argument may be
            // null.
            CefUtility.WriteLine($"CefRenderProcessHandler.OnContextCreated(Browser:{browser.Identifier},Frame:,{frame.Identifier}");
            OnContextCreated(browser, frame, context);
        }

        internal void onContextReleased(CefBrowser browser, CefFrame frame, CefV8Context context)
        {
            CefUtility.WriteLine($"CefRenderProcessHandler.onContextReleased(Browser:{browser.Identifier},Frame:{frame.Identifier})");
            OnContextReleased(browser, frame, context);
        }

        /// <summary>
        /// Calls Dispose(true) so that subclasses release their resources, then SuppressFinalize so
        /// that a finalizer declared by a subclass is skipped.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
