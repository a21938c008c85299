using System;

namespace Xilium.CefGlue
{
    /// <summary> Provides specific information about exception during CEF interop. </summary>
    public class CefRuntimeException : Exception
    {
        public CefRuntimeException(string message) : base(message) { }
    }

    /// <summary> Provides specific information about version mismatch. </summary>
    public sealed class CefVersionMismatchException : CefRuntimeException
    {
        /// <summary>
        /// Derives from CefRuntimeException, so handlers for that type also catch version
        /// mismatches.
        /// </summary>
        public CefVersionMismatchException(string message) : base(message) { }
    }
}
