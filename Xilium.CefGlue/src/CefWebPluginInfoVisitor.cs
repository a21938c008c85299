/*
 * Subclasses override Visit, which takes plugin info and two integers and returns a bool.
 */
namespace Xilium.CefGlue;

using Xilium.CefGlue.Interop;

public abstract class CefWebPluginInfoVisitor
{
    protected abstract bool Visit(CefWebPluginInfo info, int count, int total);
}
