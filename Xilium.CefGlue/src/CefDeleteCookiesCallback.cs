/*
 * Subclasses implement OnComplete to receive the number of cookies deleted.
 */
namespace Xilium.CefGlue
{
    public abstract unsafe class CefDeleteCookiesCallback
    {
        protected abstract void OnComplete(int numDeleted);
    }
}
