/*
 * Turns WebKit frame load notifications into the load-state, start, end and error hooks. Each
 * internal Handle method first recomputes the loading state across the frame tree through
 * HandleLoadingStateChange. It then logs the frame handle, name and URL, wraps the WebFrame with
 * CefFrame.FromNative and calls the matching hook.
 */
using System;
using WebKit;

namespace Xilium.CefGlue
{
    public abstract unsafe class CefLoadHandler
    {
        protected virtual void OnLoadingStateChange(CefBrowser browser, bool isLoading, bool canGoBack, bool canGoForward)
        {
        }

        protected virtual void OnLoadStart(CefBrowser browser, CefFrame frame, CefTransitionType transitionType)
        {
        }

        protected virtual void OnLoadEnd(CefBrowser browser, CefFrame frame, Int32 httpStatusCode)
        {
        }

        protected virtual void OnLoadError(CefBrowser browser, CefFrame frame, CefErrorCode errorCode, string errorText, string failedUrl)
        {
        }
        /// <summary>
        /// isLoading starts as the loading argument and is ORed with each frame that
        /// browser.Iterate visits from the main frame; a frame with no DataSource counts as
        /// loading. Example: loading false, main frame finished, child frame DataSource null gives
        /// true.
        /// </summary>
        private void HandleLoadingStateChange(CefBrowser browser, bool loading = false)
        {
            bool isLoading = loading;
            browser.Iterate(browser.webView.MainFrame, (frame) => { isLoading |= frame.DataSource?.IsLoading ?? true;});

            CefUtility.WriteLine("CefLoadHandler.OnLoadingStateChange(" + browser.Identifier + "," + isLoading + ")");
            OnLoadingStateChange(browser, isLoading, browser.CanGoBack, browser.CanGoForward);
        }

        internal void HandleLoadStart(CefBrowser browser, WebView sender, WebFrame frame, CefTransitionType transitionType)
        {
            // Passing true makes the reported state loading whatever the frames say.
            HandleLoadingStateChange(browser, true);
            CefUtility.WriteLine("CefLoadHandler.OnLoadStart("+ frame.Handle.ToInt64() +":"+ frame.Name +"," + frame.DataSource?.Request?.Url?.AbsoluteString + ")");
            OnLoadStart(browser, CefFrame.FromNative(frame, browser), transitionType);
        }

        internal void HandleLoadEnd(CefBrowser browser, WebView sender, WebFrame frame)
        {
            // Only the OnLoadEnd part is guarded. Exceptions from the log line, FromNative or the
            // override are logged instead of propagating, while the state-change call above sits
            // outside the try.
            HandleLoadingStateChange(browser, false);
            try
            {
                CefUtility.WriteLine("CefLoadHandler.OnLoadEnd(" + frame.Handle.ToInt64() + ":" + frame.Name + "," + frame.DataSource?.Request?.Url?.AbsoluteString + ")");
                var cefFrame = CefFrame.FromNative(frame, browser);
                // A fixed status of 200 is passed, whatever the server returned.
                OnLoadEnd(browser, cefFrame, 200);
            }
            catch (Exception e)
            {
                CefUtility.WriteLine("Exception caught in CefLoadHandler.OnLoadEnd():"+ e.ToString());
            }
        }

        internal void HandleLoadError(CefBrowser browser, WebView sender, WebFrame frame, Int32 code)
        {
            HandleLoadingStateChange(browser, false);

            CefUtility.WriteLine("CefLoadHandler.OnLoadError(" + frame.Handle.ToInt64() + ":" + frame.Name + "," + frame.DataSource?.Request?.Url?.AbsoluteString + ")");
            var cefFrame = CefFrame.FromNative(frame, browser);
            // The WebKit code is placed in the error text, for example code 404 gives "HTTP code:
            // 404". errorCode is always Failed, and failedUrl is empty.
            OnLoadError(browser, cefFrame, CefErrorCode.Failed, "HTTP code: " + code, "");
        }
    }
}
