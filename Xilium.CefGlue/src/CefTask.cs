/*
 * Subclasses put their work in Execute; the library runs it by calling ExecuteInternal.
 */
namespace Xilium.CefGlue
{
    public unsafe abstract class CefTask
    {
        protected abstract void Execute();


        internal void ExecuteInternal()
        {
            Execute();
        }
    }
}
