namespace Xilium.CefGlue
{
    public abstract unsafe class CefResourceRequestHandler
    {
        /// <summary>
        /// The default continues the load, as CefRequestHandler does when no handler is returned.
        /// </summary>
        internal protected virtual CefReturnValue OnBeforeResourceLoad(CefBrowser browser, CefFrame frame, CefRequest request, CefCallback callback)
        {
            return CefReturnValue.Continue;
        }

        /// <summary>
        /// Null means no custom resource handler for this request.
        /// </summary>
        internal protected virtual CefResourceHandler GetResourceHandler(CefBrowser browser, CefFrame frame, CefRequest request)
        {
            return null;
        }

        // Called on the IO thread when a resource load is redirected. The |request|
        // parameter will contain the old URL and other request-related information.
        // The |response| parameter will contain the response that resulted in the
        // redirect. The |new_url| parameter will contain the new URL and can be
        // changed if desired. The |frame| and |request| objects cannot be modified
        // in this callback
        internal protected virtual void OnResourceRedirect(CefBrowser browser, CefFrame frame, CefRequest request, CefResponse response, ref string newUrl)
        {
        }

        // Called on the IO thread when a resource response is received. To allow the
        // resource to load normally return false. To redirect or retry the resource
        // modify |request| (url, headers or post body) and return true. The
        // |response| object cannot be modified in this callback.
        // There is no guarantee that this callback will be executed if the load is
        // ultimately cancelled by other means. Any modifications to |request| will be
        // ignored if returning false.
        internal protected virtual bool OnResourceResponse(CefBrowser browser, CefFrame frame, CefRequest request, CefResponse response)
        {
            return false;
        }

        // Called on the IO thread when a resource load is complete. |request| and
        // |response| will remain valid until this function returns.
        internal protected virtual void OnResourceLoadComplete(CefBrowser browser, CefFrame frame, CefRequest request,
                                                        CefResponse response, CefUrlRequestStatus status,
                                                        long receivedContentLength)
        {
        }

        /// <summary>
        /// Leaving allowOsExecution untouched keeps the caller's value. CefRequestHandler starts it
        /// at false.
        /// </summary>
        internal protected virtual void OnProtocolExecution(CefBrowser browser, CefFrame frame, CefRequest request, ref bool allowOsExecution)
        {
        }
    }
}
