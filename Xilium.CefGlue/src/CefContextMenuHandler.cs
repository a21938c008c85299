/*
 * Context-menu hooks with no-op defaults; OnContextMenuCommand returns false by default. Only the
 * before-menu hook has an internal forwarder, and it is virtual so that library subclasses can
 * step in before the public hook runs.
 */
namespace Xilium.CefGlue
{
    public abstract unsafe class CefContextMenuHandler
    {
        protected virtual void OnBeforeContextMenu(CefBrowser browser, CefFrame frame, CefContextMenuParams state, CefMenuModel model) { }
        protected virtual bool OnContextMenuCommand(CefBrowser browser, CefFrame frame, CefContextMenuParams state, int commandId, CefEventFlags eventFlags) { return false; }
        protected virtual void OnContextMenuDismissed(CefBrowser browser, CefFrame frame) { }

        internal virtual void OnBeforeContextMenuInternal(CefBrowser browser, CefFrame frame, CefContextMenuParams state, CefMenuModel model)
        {
            OnBeforeContextMenu(browser, frame, state, model);
        }
    }
}
