/*
 * Subclasses implement OnPdfPrintFinished. HandlePdfPrintFinished calls it and catches any
 * exception, writing a fixed console line instead of rethrowing, so the exception details are not
 * kept.
 */
using System;

namespace Xilium.CefGlue
{
    public abstract unsafe class CefPdfPrintCallback
    {
        protected abstract void OnPdfPrintFinished(string path, bool ok);

        internal void HandlePdfPrintFinished(string path, bool ok)
        {
            try
            {
                OnPdfPrintFinished(path, ok);
            }
            catch
            {
                Console.WriteLine("Failed HandlePdfPrintFinished()");
            }

        }
    }
}
