/*
 * Abstract type with no members; CefBrowserProcessHandler.GetPrintHandler returns one, or null by
 * default.
 */
namespace Xilium.CefGlue
{
    public abstract unsafe class CefPrintHandler
    {
    }
}
