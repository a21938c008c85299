/*
 * Subclasses implement Visit. The internal SetValue passes the string to it and is virtual, so
 * library subclasses may override it.
 */
namespace Xilium.CefGlue
{
    public abstract unsafe class CefStringVisitor
    {
        protected abstract void Visit(string value);

        internal virtual void SetValue(string value)
        {
            Visit(value);
        }
    }

}
