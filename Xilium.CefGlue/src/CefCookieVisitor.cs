/*
 * Subclasses receive each cookie with its count and total, and set delete to request its removal.
 */
namespace Xilium.CefGlue
{
    public abstract unsafe class CefCookieVisitor
    {
        protected abstract bool Visit(CefCookie cookie, int count, int total, out bool delete);

        /// <summary>
        /// The bool from Visit is dropped here; only deleteCookie reaches the caller.
        /// </summary>
        internal void HandleVisit(CefCookie cookie, int count, int total, out bool deleteCookie)
        {
            Visit(cookie, count, total, out deleteCookie);
        }
    }
}
