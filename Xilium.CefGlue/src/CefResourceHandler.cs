using System;
using System.IO;

namespace Xilium.CefGlue
{
    /// <summary>
    /// Declares a finalizer, so every instance is queued for finalization until Dispose()
    /// suppresses it.
    /// </summary>
    public abstract unsafe class CefResourceHandler : IDisposable
    {
        /// <summary>
        /// Both members are abstract. Every handler must fill in headers, length and redirect, and
        /// must support cancellation.
        /// </summary>
        protected internal abstract void GetResponseHeaders(CefResponse response, ref long responseLength, ref string redirectUrl);

        protected internal abstract void Cancel();

        protected virtual void Dispose( bool disposing )
        {
        }

        /// <summary>
        /// The default declines to open the request and leaves handleRequest unchanged.
        /// </summary>
        protected internal virtual bool Open(CefRequest request, ref bool handleRequest, CefCallback callback)
        {
            return false;
        }

        /// <summary>
        /// Begin processing the request.<br />
        /// To handle the request return true and select either
        /// CefResourceHandlerEvent::OnHeadersAvailable or
        /// CefResourceHandlerEvent::OnDataAvailable asynchronusly. CefResourceHandlerEvent::OnHeadersAvailable
        /// should be selected before returning if information about the response
        /// headers (for example, MIME type) is available. The |callback| argument
        /// will be valid until one of the associated
        /// CefResourceHandlerEvents-returning functions has been called.<br />
        /// To handle the request out-of-band return false. In this case the client
        /// should save the |callback| argument and execute the CefCallback::Continue function at a later
        /// to resume the request or CefCallback::Cancel to cancel the request.
        /// </summary>
        protected internal virtual bool ProcessRequest(CefRequest request, CefCallback callback)
        {
            return false;
        }

        /// <summary>
        /// Skip response data when requested by a Range header.<br />
        /// To handle the skip request asynchronously return false and execute the |callback| function at a later time
        /// </summary>
        protected internal virtual bool Skip(long bytesToSkip, ref long bytesSkipped, CefResourceSkipCallback callback)
        {
            return false;
        }

        /// <summary>
        /// Read response data. If data is available immediately return true.
        /// To read the data out-of-band return false. In this case the client
        /// should save the |callback| argument and execute the CefCallback::Continue function at a later
        /// to resume the request or CefCallback::Cancel to cancel the request.<br />
        ///  This
        /// function  will be called at least once for each call to
        /// CefResourceHandlerEvent::OnDataAvailable.This
        /// function may be called multiple times for the same CefResourceHandlerEvent::OnDataAvailable notification.
        /// Return the number of bytes read in the |bytesRead| param.
        /// To indicate response completion return false and set |bytesRead| to false.

        /// </summary>
        protected internal virtual bool Read(Stream response, int bytesToRead, out int bytesRead, CefResourceReadCallback callback)
        {
            // The default sets bytesRead to -1 and returns false.
            bytesRead = -1;
            return false;
        }


        /// <summary>
        /// This method is not virtual, so subclasses cannot override it. It always reports zero
        /// bytes and returns false.
        /// </summary>
        protected internal bool ReadResponse(Stream response, int bytesToRead, out int bytesRead, CefCallback callback)
        {
            bytesRead = 0;
            return false;
        }


        /// <summary>
        /// Runs only if Dispose() was never called. It passes false, so overrides should release
        /// only unmanaged state.
        /// </summary>
        ~CefResourceHandler()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
