/*
 * Subclasses implement OnComplete to learn whether setting the cookie succeeded.
 */
namespace Xilium.CefGlue
{
    public abstract unsafe class CefSetCookieCallback
    {
        protected abstract void OnComplete(bool success);
    }
}
