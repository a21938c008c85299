/*
 * Focus hooks; OnSetFocus returns true by default. HandleGotFocus takes a frame and passes that
 * frame's Browser to OnGotFocus, so the frame must not be null.
 */
namespace Xilium.CefGlue
{
    public unsafe class CefFocusHandler
    {
        protected virtual void OnGotFocus(CefBrowser browser)
        {
        }

        protected virtual bool OnSetFocus(CefBrowser browser, CefFocusSource source) { return true; }

        protected virtual void OnTakeFocus(CefBrowser browser, bool next) { }

        internal virtual void HandleGotFocus(CefFrame frame)
        {
            OnGotFocus(frame.Browser);
        }
    }
}
