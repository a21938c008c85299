/*
 * Property accessor for V8 objects. Subclasses implement Get and Set and report failure text
 * through exception. InvokeGet and InvokeSet forward the library's calls unchanged and return the
 * same bool.
 */
namespace Xilium.CefGlue
{
    public abstract unsafe class CefV8Accessor
    {
        protected abstract bool Get(string name, CefV8Value obj, out CefV8Value returnValue, out string exception);

        protected abstract bool Set(string name, CefV8Value obj, CefV8Value value, out string exception);

        /// <summary>
        /// Both out values come straight from Get, so an override must assign them on every path,
        /// including failures.
        /// </summary>
        internal bool InvokeGet(string name, CefV8Value obj, out CefV8Value returnValue, out string exception)
        {
            return Get(name, obj, out returnValue, out exception);
        }

        internal bool InvokeSet(string name, CefV8Value obj, CefV8Value value, out string exception)
        {
            return Set(name, obj, value, out exception);
        }
    }
}
