/*
 * Subclasses implement Visit to receive a DOM document object.
 */
namespace Xilium.CefGlue
{
    public abstract unsafe class CefDomVisitor
    {
        protected abstract void Visit(CefDomDocument document);
    }
}
