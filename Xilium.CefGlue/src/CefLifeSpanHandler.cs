/*
 * Browser lifetime hooks whose defaults do nothing and return false. The internal Handle methods
 * are what the library calls. HandleBeforePopup turns a WebKit new-window policy event into
 * OnBeforePopup arguments. HandleAfterCreated and HandleBeforeClose log the browser identifier
 * before forwarding. HandleRunModal and HandleDoClose forward the call but drop the override's
 * result.
 */
namespace Xilium.CefGlue
{
    public abstract unsafe class CefLifeSpanHandler
    {
        protected virtual bool OnBeforePopup(CefBrowser browser, CefFrame frame, int popupId, string targetUrl, string targetFrameName, CefWindowOpenDisposition targetDisposition, bool userGesture, CefPopupFeatures popupFeatures, CefWindowInfo windowInfo, ref CefClient client, CefBrowserSettings settings, ref CefDictionaryValue extraInfo, ref bool noJavascriptAccess)
        {
            return false;
        }

        protected virtual void OnAfterCreated(CefBrowser browser) { }

        protected virtual bool RunModal(CefBrowser browser) { return false; }

        protected virtual bool DoClose(CefBrowser browser) { return false; }

        protected virtual void OnBeforeClose(CefBrowser browser) { }

        /// <summary>
        /// Fills in the values that the WebKit event does not carry: popupId is -1, the disposition
        /// is NewPopup, userGesture and noJavascriptAccess are false, and popupFeatures and
        /// extraInfo are fresh objects. The client, settings, window info and main frame come from
        /// the browser that is opening the popup.
        /// </summary>
        internal bool HandleBeforePopup(CefBrowser browser, WebKit.WebNewWindowPolicyEventArgs e)
        {
            // the targetUrl is what sender is from
            string targetUrl = e.Request.Url.AbsoluteString;
            CefClient client = browser.client;
            CefBrowserSettings settings = browser.settings;
            CefWindowInfo windowInfo = browser.windowInfo;
            CefFrame frame = browser.GetMainFrame();

            CefWindowOpenDisposition targetDisposition = CefWindowOpenDisposition.NewPopup;
            CefPopupFeatures popupFeatures = new CefPopupFeatures();
            bool userGesture = false;
            bool noJavascriptAccess = false;
            CefDictionaryValue extraInfo = new CefDictionaryValue();
            // client, extraInfo and noJavascriptAccess are passed by ref, but their changed values
            // are not read after the call; only the bool result goes back to the caller.
            return OnBeforePopup(browser, frame, -1, targetUrl, e.NewFrameName, targetDisposition, userGesture,
                            popupFeatures, windowInfo, ref client,
                            settings, ref extraInfo, ref noJavascriptAccess);
        }

        internal void HandleRunModal(CefBrowser browser)
        {
            RunModal(browser);
        }

        internal void HandleAfterCreated(CefBrowser browser)
        {
            CefUtility.WriteLine("CefLifeSpanHandler.OnAfterCreated(" + browser.Identifier + ")");
            OnAfterCreated(browser);
        }

        internal void HandleBeforeClose(CefBrowser browser)
        {
            CefUtility.WriteLine("CefLifeSpanHandler.OnBeforeClose(" + browser.Identifier + ")");
            OnBeforeClose(browser);
        }

        internal void HandleDoClose(CefBrowser browser)
        {
            DoClose(browser);
        }
    }
}
