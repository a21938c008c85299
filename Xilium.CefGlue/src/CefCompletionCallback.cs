/*
 * Subclasses must implement OnComplete to react when an operation finishes.
 */
namespace Xilium.CefGlue
{
    public abstract unsafe class CefCompletionCallback
    {
        protected abstract void OnComplete();
    }
}
