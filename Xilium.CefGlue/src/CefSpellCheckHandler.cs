/*
 * Subclasses implement OnRequestTextCheck to check the given text and report back through the
 * callback.
 */
namespace Xilium.CefGlue
{
    public abstract unsafe class CefSpellCheckHandler
    {
        protected abstract void OnRequestTextCheck(string text, CefSpellCheckCallback callback);
    }
}
