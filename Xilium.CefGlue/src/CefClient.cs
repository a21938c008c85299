/*
 * Supplies the handler objects for one browser. Each protected Get method returns null unless a
 * subclass overrides it. An internal property of the matching type calls that getter, so code
 * inside the library reads the handler fresh on every access instead of a cached instance.
 * Incoming process messages pass through HandleProcessMessageReceived, which logs the message and
 * then calls the overridable hook.
 */
namespace Xilium.CefGlue
{
    public abstract unsafe class CefClient
    {
        protected virtual CefContextMenuHandler GetContextMenuHandler() { return null; }
        protected virtual CefDialogHandler GetDialogHandler() { return null; }
        protected virtual CefDisplayHandler GetDisplayHandler() { return null; }
        protected virtual CefDownloadHandler GetDownloadHandler() { return null; }
        protected virtual CefDragHandler GetDragHandler() { return null; }
        protected virtual CefFindHandler GetFindHandler() { return null; }
        protected virtual CefFocusHandler GetFocusHandler() { return null; }
        protected virtual CefJSDialogHandler GetJSDialogHandler() { return null; }
        protected virtual CefKeyboardHandler GetKeyboardHandler() { return null; }
        protected virtual CefLifeSpanHandler GetLifeSpanHandler() { return null; }
        protected virtual CefLoadHandler GetLoadHandler() { return null; }
        protected virtual CefRenderHandler GetRenderHandler() { return null; }
        protected virtual CefRequestHandler GetRequestHandler() { return null; }
        /// <summary>
        /// The spell-check getter has no internal property wrapping it, unlike the getters above.
        /// </summary>
        protected virtual CefSpellCheckHandler GetSpellCheckHandler() { return null; }

        /// <summary>
        /// The default returns false, but HandleProcessMessageReceived discards whatever this
        /// returns.
        /// </summary>
        protected virtual bool OnProcessMessageReceived(CefBrowser browser, CefFrame frame, CefProcessId sourceProcess, CefProcessMessage message)
         {
            return false;
        }
        /// <summary>
        /// Every read calls the getter again, so an override that builds a new object returns a
        /// different instance each time. A null result means no handler exists for this kind of
        /// event.
        /// </summary>
        internal CefContextMenuHandler ContextMenuHandler
        {
            get { return GetContextMenuHandler(); }
        }


        internal CefDialogHandler DialogHandler
        {
            get { return GetDialogHandler(); }
        }

        internal CefDisplayHandler DisplayHandler
        {
            get { return GetDisplayHandler(); }
        }

        internal CefDownloadHandler DownloadHandler
        {
            get { return GetDownloadHandler(); }
        }

        internal CefDragHandler CefDragHandler
        {
            get { return GetDragHandler(); }
        }

        internal CefFindHandler CefFindHandler
        {
            get { return GetFindHandler(); }
        }

        internal CefFocusHandler CefFocusHandler
        {
            get { return GetFocusHandler(); }
        }
        internal CefJSDialogHandler CefJSDialogHandler
        {
            get { return GetJSDialogHandler(); }
        }
        internal CefKeyboardHandler KeyboardHandler
        {
            get { return GetKeyboardHandler(); }
        }

        internal CefLifeSpanHandler LifeSpanHandler
        {
            get { return GetLifeSpanHandler(); }
        }
        internal CefLoadHandler LoadHandler
        {
            get { return GetLoadHandler(); }
        }

        internal CefRenderHandler RenderHandler
        {
            get { return GetRenderHandler(); }
        }
        internal CefRequestHandler RequestHandler
        {
            get { return GetRequestHandler(); }
        }

        /// <summary>
        /// The log line is written before the hook runs, so the message is recorded even if the
        /// override throws. The hook's bool result is dropped, and this method returns nothing.
        /// </summary>
        internal void HandleProcessMessageReceived(CefBrowser browser, CefFrame frame, CefProcessId sourceProcess, CefProcessMessage message)
        {
            CefUtility.WriteLine("CefClient.OnProcessMessageReceived(" + CefUtility.ToString(message) + ")");
            OnProcessMessageReceived(browser, frame, sourceProcess, message);
        }
    }
}
