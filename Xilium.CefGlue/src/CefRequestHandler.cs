namespace Xilium.CefGlue
{
    /// <summary>
    /// Navigation and resource hooks. Resource-level events go through GetResourceRequestHandler,
    /// which returns null by default, so those events do nothing until it is overridden.
    /// </summary>
    public abstract unsafe class CefRequestHandler
    {
        protected virtual bool OnBeforeBrowse(CefBrowser browser, CefFrame frame, CefRequest request, bool userGesture, bool isRedirect)
        {
            return false;
        }

        protected virtual bool OnOpenUrlFromTab(CefBrowser browser, CefFrame frame, string targetUrl, CefWindowOpenDisposition targetDisposition, bool userGesture)
        {
            return false;
        }

        /// <summary>
        /// The forwarders below always pass isNavigation and isDownload as false and
        /// requestInitiator as null. They ignore disableDefaultHandling after the call.
        /// </summary>
        protected virtual CefResourceRequestHandler GetResourceRequestHandler(CefBrowser browser, CefFrame frame, CefRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
        {
            return null;
        }

        protected virtual bool GetAuthCredentials(CefBrowser browser, string originUrl, bool isProxy, string host, int port, string realm, string scheme, CefAuthCallback callback)
        {
            return false;
        }

        protected virtual bool OnCertificateError(CefBrowser browser, CefErrorCode certError, string requestUrl, CefSslInfo sslInfo, CefRequestCallback callback)
        {
            return false;
        }

        protected virtual void OnRenderViewReady(CefBrowser browser)
        {
        }

        protected virtual void OnRenderProcessTerminated(CefBrowser browser, CefTerminationStatus status, int errorCode, string errorString)
        {
        }

        /// <summary>
        /// Logs, then returns the override's decision. The default is false.
        /// </summary>
        internal bool HandleBeforeBrowse(CefBrowser browser, CefFrame frame, CefRequest request, bool userGesture, bool isRedirect)
        {
            CefUtility.WriteLine($"CefRequestHandler.OnBeforeBrowse({browser.Identifier},{frame.Identifier},{request.Url})");
            return OnBeforeBrowse(browser, frame, request, userGesture, isRedirect);
        }
        internal bool HandleOpenUrlFromTab(CefBrowser browser, CefFrame frame, string targetUrl, CefWindowOpenDisposition targetDisposition, bool userGesture)
        {
            CefUtility.WriteLine($"CefRequestHandler.OnOpenUrlFromTab({browser.Identifier},{frame.Identifier},{targetUrl})");
            return OnOpenUrlFromTab(browser, frame, targetUrl, targetDisposition, userGesture);
        }
        /// <summary>
        /// GetResourceRequestHandler is called afresh for each resource event, so nothing is kept
        /// between events. With no handler, or a handler that does not override
        /// OnBeforeResourceLoad, the load continues.
        /// </summary>
        internal CefReturnValue HandleBeforeResourceLoad(CefBrowser browser, CefFrame frame, CefRequest request, CefCallback callback)
        {
            CefUtility.WriteLine($"CefRequestHandler.OnBeforeResourceLoad({frame?.Identifier},{request.Url})");
            bool disable = false;
            return GetResourceRequestHandler(browser, frame, request, false,false,null,ref disable)?.OnBeforeResourceLoad(browser,frame,request,callback) ?? CefReturnValue.Continue;
        }

        /// <summary>
        /// Like the other resource forwarders, this log line tolerates a null frame.
        /// </summary>
        internal virtual void HandleResourceLoadComplete(CefBrowser browser, CefFrame frame, CefRequest request, CefResponse response, CefUrlRequestStatus status, long receivedContentLength)
        {
            CefUtility.WriteLine($"CefRequestHandler.OnResourceLoadComplete({frame?.Identifier},{request.Url}, {response})");
            bool disable = false;
            GetResourceRequestHandler(browser,frame,request,false,false,null,ref disable)?.OnResourceLoadComplete(browser,frame,request,response,status, receivedContentLength);
        }

        /// <summary>
        /// Returns null when either the resource request handler or its resource handler is absent.
        /// </summary>
        internal CefResourceHandler HandleGetResourceHandler(CefBrowser browser,CefFrame frame,CefRequest request)
        {
            bool disable = false;
            return GetResourceRequestHandler(browser,frame,request,false,false,null, ref disable)?.GetResourceHandler(browser,frame,request);
        }
        /// <summary>
        /// newUrl is passed by ref so a handler can change the redirect target. Without a handler
        /// it stays as given.
        /// </summary>
        internal void HandleResourceRedirect(CefBrowser browser, CefFrame frame, CefRequest request, CefResponse response, ref string newUrl)
        {
            CefUtility.WriteLine($"CefRequestHandler.OnResourceRedirect({browser.Identifier},{frame?.Identifier},{request.Url},{newUrl})");

            bool disable = false;
            GetResourceRequestHandler(browser,frame,request,false,false,null, ref disable)?.OnResourceRedirect(browser,frame,request,response,ref newUrl);
        }

        /// <summary>
        /// Without a handler the result is false, so the response is used as received.
        /// </summary>
        internal bool HandleResourceResponse(CefBrowser browser, CefFrame frame, CefRequest request, CefResponse response)
        {
            CefUtility.WriteLine($"CefRequestHandler.OnResourceResponse({browser.Identifier},{frame?.Identifier},{request.Url})");
            bool disable = false;
            return GetResourceRequestHandler(browser, frame, request, false, false, null, ref disable)?.OnResourceResponse(browser, frame, request, response) ?? false;
        }

        // Called on the IO thread when the browser needs credentials from the user.
        // |isProxy| indicates whether the host is a proxy server. |host| and |port|
        // contain the hostname and port of the proxy server. |realm| is the realm of
        // the challenge and may be empty. |scheme| is the authentication scheme used,
        // such as "basic" or "digest", and will be empty if the initiating client was
        // not using HTTP (e.g. FTP). Return true (1) to handle the request and
        // supply credentials using the |callback| object. Return false (0) to
        // cancel the request.
        internal bool HandleGetAuthCredentials(CefBrowser browser, string originUri, bool isProxy, string host, int port, string realm, string scheme, CefAuthCallback callback)
        {
            return GetAuthCredentials(browser, originUri, isProxy, host, port, realm, scheme, callback);
        }

        /// <summary>
        /// OS execution is denied unless a handler sets allowOsExecution to true. If no handler is
        /// returned, the result is false.
        /// </summary>
        internal bool HandleProtocolExecution(CefBrowser browser, CefFrame frame, CefRequest request)
        {
            bool allowOsExecution = false;
            bool disable = false;
            GetResourceRequestHandler(browser, frame, request, false, false, null, ref disable)?.OnProtocolExecution(browser, frame, request, ref allowOsExecution);
            return allowOsExecution;
        }

        /// <summary>
        /// The certificate decision is left entirely to the override. The default returns false.
        /// </summary>
        internal bool HandleCertificateError(CefBrowser browser, CefErrorCode certError, string requestUrl, CefSslInfo sslInfo, CefRequestCallback callback)
        {
            return OnCertificateError(browser, certError, requestUrl, sslInfo, callback);
        }

        internal void HandleRenderViewReady(CefBrowser browser)
        {
            OnRenderViewReady(browser);
        }

        internal void HandleRenderProcessTerminated(CefBrowser browser, CefTerminationStatus status, int errorCode, string errorString)
        {
            OnRenderProcessTerminated(browser, status, errorCode, errorString);
        }
    }
}
