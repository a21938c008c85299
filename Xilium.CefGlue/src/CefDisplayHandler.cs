/*
 * Display events (title, address, status, console and tooltip changes) arrive through the
 * lowercase internal methods. Each one forwards its arguments unchanged to the matching protected
 * virtual hook. The class is not abstract, so it can be used as it is, and then every event is
 * ignored and the bool hooks return false.
 */
namespace Xilium.CefGlue
{
    public unsafe class CefDisplayHandler
    {
        protected virtual void OnTitleChange(CefBrowser browser, string title)
        {
        }

        protected virtual void OnAddressChange(CefBrowser browser, CefFrame frame, string url)
        {
        }

        protected virtual void OnStatusMessage(CefBrowser browser, string value)
        {
        }

        protected virtual bool OnConsoleMessage(CefBrowser browser, CefLogSeverity level, string message, string source, int line)
        {
            return false;
        }

        /// <summary>
        /// text is passed by ref, so an override can replace the tooltip string that the caller of
        /// onTooltip sees afterwards.
        /// </summary>
        protected virtual bool OnTooltip(CefBrowser browser, ref string text)
        {
            return false;
        }
        internal void onTitleChange(CefBrowser browser, string title)
        {
            OnTitleChange(browser, title);
        }

        internal void onAddressChange(CefBrowser browser, CefFrame frame, string url)
        {
            OnAddressChange(browser, frame, url);
        }

        internal void onStatusMessage(CefBrowser browser, string value)
        {
            OnStatusMessage(browser, value);
        }
        /// <summary>
        /// Returns the override's result unchanged, which is false unless OnConsoleMessage is
        /// overridden.
        /// </summary>
        internal bool onConsoleMessage(CefBrowser browser, CefLogSeverity level, string message, string source, int line)
        {
            return OnConsoleMessage(browser, level, message, source, line);
        }

        internal bool onTooltip(CefBrowser browser, ref string text)
        {
            return OnTooltip(browser, ref text);
        }
    }
}
