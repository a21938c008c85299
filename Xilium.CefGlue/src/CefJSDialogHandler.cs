namespace Xilium.CefGlue
{
    /// <summary>
    /// Every hook here is abstract, so a subclass must implement all four, even to keep default
    /// behaviour. Because suppress_message is an out parameter, OnJSDialog must assign it on every
    /// path. An implementation that returns true from either dialog hook must make sure its
    /// callback eventually runs.
    /// </summary>
    public abstract unsafe class CefJSDialogHandler
    {
        // Called to run a JavaScript dialog. If |origin_url| is non-NULL it can be
        // passed to the CefFormatUrlForSecurityDisplay function to retrieve a secure
        // and user-friendly display string. The |default_prompt_text| value will be
        // specified for prompt dialogs only. Return true (1) if the dialog will be
        // displayed and false (0) to use the default dialog implementation. Return
        // false (0) for alert dialogs if |callback| has not been executed in order to
        // suppress the JavaScript alert message. Execute |callback| either inline or
        // in the future to continue JavaScript execution. If this function returns
        // true (1) then OnDialogClosed will be called after |callback| is eventually
        // executed.
        protected abstract bool OnJSDialog(CefBrowser browser, string originUrl, string acceptLang,
                                     CefJSDialogType dialogType, string message_text,
                                     string default_prompt_text, CefJSDialogCallback callback,
                                     out bool suppress_message);

        // Called to run a dialog asking the user if they want to leave a page.
        // Return false (0) to use the default dialog implementation. Return true (1)
        // and execute |callback| either inline or in the future to continue
        // JavaScript execution. If this function returns true (1) then
        // OnDialogClosed will be called after |callback| is eventually executed.
        // Alternatively, if the client has an alternative mechanism for confirming
        // popup navigation (e.g. an automated process or use of a cached user
        // decision) the client can execute |callback| inline and return true (1) to
        // proceed with popup navigation without displaying a popup window.
        protected abstract bool OnBeforeUnloadDialog(CefBrowser browser, string messageText, bool isReload,
                                              CefJSDialogCallback callback);

        // Called to cancel any pending dialogs and reset any saved dialog state.
        protected abstract void OnResetDialogState(CefBrowser browser);

        // Called when the dialog has been closed.
        protected abstract void OnDialogClosed(CefBrowser browser);
    }
}
