/*
 * Subclasses implement Visit for each navigation entry, given whether it is current, its index and
 * the total.
 */
namespace Xilium.CefGlue
{
    public abstract unsafe class CefNavigationEntryVisitor
    {
        protected abstract bool Visit(CefNavigationEntry entry, bool current, int index, int total);
    }
}
