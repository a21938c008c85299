/*
 * Subclasses override IsUnstable, which receives a path and an unstable flag.
 */
namespace Xilium.CefGlue;

using Xilium.CefGlue.Interop;

public abstract class CefWebPluginUnstableCallback
{
    protected abstract void IsUnstable(string path, bool unstable);
}
