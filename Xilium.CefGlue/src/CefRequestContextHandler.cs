/*
 * Abstract base with a public Dispose and an overridable Dispose(bool), both with empty bodies.
 */
namespace Xilium.CefGlue
{
    public abstract unsafe class CefRequestContextHandler
    {
        public void Dispose()
        {
        }

        protected virtual void Dispose(bool disposing)
        {

        }
    }
}
