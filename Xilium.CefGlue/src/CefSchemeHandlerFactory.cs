/*
 * Subclasses implement Create to return a resource handler for a request on a scheme. The internal
 * create forwards its arguments unchanged and returns the result, including null.
 */
namespace Xilium.CefGlue
{
    public abstract unsafe class CefSchemeHandlerFactory
    {
        protected abstract CefResourceHandler Create(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request);

        internal CefResourceHandler create(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request)
        {
            return Create(browser, frame, schemeName, request);
        }
    }
}
