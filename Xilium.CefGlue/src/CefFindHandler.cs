/*
 * Subclasses implement OnFindResult to receive the match count, active match ordinal, selection
 * rectangle and whether the update is final.
 */
namespace Xilium.CefGlue
{
    public abstract unsafe class CefFindHandler
    {
        protected abstract void OnFindResult(CefBrowser browser, int identifier, int count, CefRectangle selectionRect,
                                       int activeMatchOrdinal, bool finalUpdate);
    }
}
