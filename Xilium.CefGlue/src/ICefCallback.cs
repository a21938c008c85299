namespace Xilium.CefGlue
{
    /// <summary>
    /// Generic callback structure used for asynchronous continuation.
    /// </summary>
    internal partial interface ICefCallback
    {
        /// <summary>
        /// Continue processing.
        /// </summary>
        void Continue();

        /// <summary>
        /// Cancel processing.
        /// </summary>
        void Cancel();
    }
}
