/*
 * Serves URL requests whose scheme has a registered CEF scheme handler factory, connecting
 * Foundation's NSUrlProtocol loading to a CefResourceHandler. StartLoading creates and opens the
 * handler. Once the handler continues through its callback, ProcessRequest_Continue sends the
 * response headers to the client and queues ReadResponse on the thread pool. ReadResponse reads
 * one chunk per work item into a shared memory stream and passes each chunk to the client as
 * NSData, blocking on dataReady while a read is asynchronous. Completion goes to the client once,
 * through ReportCompletion. cleanupLock and an active-reader count hold back disposal until no
 * ReadResponse call is running.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Specialized;
using Foundation;
using ObjCRuntime;
using MailClient.Streams;

namespace Xilium.CefGlue
{
    /// <summary>
    /// Exposes the class to the Objective-C runtime under this name, so Foundation can call the
    /// exported canInitWithRequest, canonicalRequestForRequest and initializer members.
    /// </summary>
    [Register("CefUrlProtocol")]
    public class CefUrlProtocol : NSUrlProtocol
    {
        /// <summary>
        /// The selector handle is resolved once per type and used by the constructor to call the
        /// native initializer directly.
        /// </summary>
        static readonly IntPtr initWithRequestSelectorHandle = Selector.GetHandle(InitWithRequestSignature);
        private const string InitWithRequestSignature = "initWithRequest:cachedResponse:client:";

        /// <summary>
        /// Upper limit in bytes passed to both handler read methods for each chunk.
        /// </summary>
        const int BufferSize = 65536;

        const string HTTP_1_1 = "HTTP/1.1";
        const string ContentTypeHeader = "Content-Type";
        const string CacheControlHeader = "Cache-Control";
        const string NoCache = "no-cache";

        /// <summary>
        /// Set by Stop under cleanupLock but read without the lock by ReadResponse, which checks it
        /// after each wait and before queuing the next chunk.
        /// </summary>
        bool stopped = false;

        CefCallback callback;
        CefCallback readCallback;
        CefResourceReadCallback resourceReadCallback;
        CefResourceHandler handler;
        CefResponse response;
        NSHttpUrlResponse resp;
        Stream internalStream;
        UndisposableStream stream;
        /// <summary>
        /// Wakes a ReadResponse that is waiting for an asynchronous read. It is disposed in
        /// CleanupResources, so every Set is guarded by cleanupDone under the lock.
        /// </summary>
        AutoResetEvent dataReady;
        /// <summary>
        /// Chunk size handed over by ReadResponse_Continue(int); the waiting reader picks it up
        /// after the event fires.
        /// </summary>
        int lastBytesRead;
        readonly object cleanupLock;
        /// <summary>
        /// Number of ReadResponse calls currently running. Cleanup is deferred while it is above
        /// zero.
        /// </summary>
        int activeReadResponses;
        bool cleanupRequested;
        bool cleanupDone;
        /// <summary>
        /// 0 until the client has been told the load ended, then 1. It is swapped atomically so
        /// only the first report reaches the client.
        /// </summary>
        int completionReported;

        [Export("canInitWithRequest:")]
        public static new bool canInitWithRequest(NSUrlRequest request)
        {
            // The scheme is lowercased so the lookup in the factory table ignores case; a request
            // without a URL or scheme is refused.
            var scheme = request.Url?.Scheme?.ToLowerInvariant();
            return scheme is not null && CefRuntime.factories.ContainsKey(scheme);
        }

        [Export("canonicalRequestForRequest:")]
        public static new NSUrlRequest GetCanonicalRequest(NSUrlRequest request)
        {
            // A request that is already mutable is returned as is; any other request is replaced
            // by a mutable copy.
            return request as NSMutableUrlRequest ?? (NSUrlRequest)request.MutableCopy();
        }

        [Export("initWithRequest:cachedResponse:client:")]
        public CefUrlProtocol(NSUrlRequest request, NSCachedUrlResponse cachedResponse, NSObject client)
            : base(NSObjectFlag.Empty)
        {
            // The event and lock are created before the native initializer runs, so they exist for
            // any later callback.
            dataReady = new AutoResetEvent(false);
            cleanupLock = new object();

            // When the managed type maps directly to the native class, the initializer is sent to
            // the object itself; for a managed subclass it is sent to the superclass
            // implementation. Either way the returned pointer becomes Handle.
            if (IsDirectBinding)
            {
                Handle = Messaging.IntPtr_objc_msgSend_IntPtr_IntPtr_IntPtr(Handle, initWithRequestSelectorHandle, request.Handle, cachedResponse?.Handle ?? IntPtr.Zero, client.Handle);
            }
            else
            {
                Handle = Messaging.IntPtr_objc_msgSendSuper_IntPtr_IntPtr_IntPtr(SuperHandle, initWithRequestSelectorHandle, request.Handle, cachedResponse?.Handle ?? IntPtr.Zero, client.Handle);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Only explicit disposal stops the load and asks for cleanup; a running reader still
            // delays the actual release.
            if (disposing)
            {
                Stop();
                RequestCleanup();
            }

            base.Dispose(disposing);
        }

        public override void StartLoading()
        {
            CefUtility.WriteLine("CefUrlProtocol.StartLoading(" + Request.Url.AbsoluteString + ")");

            var url = Request.Url;
            var scheme = Request.Url?.Scheme;
            // A request without a URL finishes at once, and no response is sent.
            if (url == null)
            {
                Client.FinishedLoading(this);
                return;
            }

            CefSchemeHandlerFactory factory;
            if (scheme != null && CefRuntime.factories.TryGetValue(scheme, out factory))
            {
                using (var request = CefRequest.FromNative(Request, null))
                {
                    handler = factory.create(null, null, scheme, request);
                    if (handler != null)
                    {
                        callback = new CefCallback(this.ProcessRequest_Continue, this.ProcessRequest_Cancel);
                        var handled = false;
                        // Open reports two flags. Neither set falls back to the older
                        // ProcessRequest path. Both set means the headers are ready now. Only open
                        // set means the handler will continue or cancel later through the
                        // callback.
                        var open = handler.Open(request, ref handled, callback);
                        if (!open && !handled)
                        {
                            CefUtility.WriteLine("ProcessRequest");
                            if (handler.ProcessRequest(request, callback))
                                return;
                        }
                        else if (handled && open)
                        {
                            // Continue runs ProcessRequest_Continue on this thread, which sends
                            // the headers and starts reading.
                            callback.Continue();
                            return;
                        }
                        else if (open)
                        {
                            // The handler decides later through the callback.
                            return;
                        }

                        // Marking completion as reported first makes the cancel callback's error
                        // report do nothing, so the client receives the empty 204 response below
                        // instead of a failure.
                        Interlocked.Exchange(ref completionReported, 1);
                        callback.Cancel();
                    }
                }
            }

            // Reached when there is no factory or handler, or when the handler declined. Without
            // headers the client gets an empty 204 response before the load finishes.
            if (response == null)
            {
                // Return empty response
                using (var emptyResponse = new NSHttpUrlResponse(url, 204, HTTP_1_1, new NSDictionary()))
                {
                    Client.ReceivedResponse(this, emptyResponse, NSUrlCacheStoragePolicy.NotAllowed);
                }
            }

            Client.FinishedLoading(this);
        }

        protected virtual void Stop()
        {
            // Runs only on the first call. It wakes any reader blocked on dataReady, so that
            // reader sees stopped and ends the load.
            lock (cleanupLock)
            {
                if (!stopped)
                {
                    stopped = true;
                    if (!cleanupDone)
                        dataReady?.Set();
                }
            }
        }



        public override void StopLoading()
        {
            CefUtility.WriteLine("CefUrlProtocol.StopLoading(" + Request?.Url?.AbsoluteString + ")");

            // Stop must come first so a blocked reader is released. Otherwise its active count
            // would keep RequestCleanup from ever releasing resources.
            Stop();
            RequestCleanup();
        }

        internal void ProcessRequest_Continue()
        {
            CefUtility.WriteLine("CefUrlProtocol.ProcessRequest_Continue");

            // A non-null response means headers were already sent, so repeated continuations are
            // ignored.
            if (response != null) return;

            response = CefResponse.Create();
            long responseLength = -1;
            string redirectUrl = null;
            if (handler == null) return;
            handler.GetResponseHeaders(response, ref responseLength, ref redirectUrl);

            var headers = new NSMutableDictionary();

            NameValueCollection xheaders = response.GetHeaderMap();
            if (xheaders != null)
            {
                // NameValueCollection.Get joins repeated values of a key with commas, so each
                // header becomes one dictionary entry. Null keys and values are skipped.
                foreach (string key in xheaders.AllKeys)
                {
                    if (key == null) continue;
                    string value = xheaders.Get(key);
                    if (value == null) continue;
                    headers[key] = (NSString)value;
                }
            }

            // The MIME type overrides any Content-Type header from the map, and Cache-Control is
            // always forced to no-cache.
            if (response.MimeType != null)
                headers[ContentTypeHeader] = (NSString)response.MimeType;

            headers[CacheControlHeader] = (NSString)NoCache;

            resp = new NSHttpUrlResponse(Request.Url, (nint)response.Status, HTTP_1_1, headers);
            Client.ReceivedResponse(this, resp, NSUrlCacheStoragePolicy.NotAllowed);

            // Every chunk is written into this one memory stream and read back from its end. The
            // stream and both read callbacks must exist before the first ReadResponse is queued.
            stream = new UndisposableStream(internalStream = new MemoryStream());
            readCallback = new CefCallback(this.ReadResponse_Continue, this.ReadResponse_Cancel);
            resourceReadCallback = new CefResourceReadCallback(this.ReadResponse_Continue);

            ThreadPool.QueueUserWorkItem(ReadResponse);
        }

        internal void ProcessRequest_Cancel()
        {
            CefUtility.WriteLine("CefUrlProtocol.ProcessRequest_Cancel");
            CefUtility.WriteLine(Environment.StackTrace);

            if (handler != null)
                handler.Cancel();

            // Sent as an error with code 0, unless completion was already reported.
            ReportCompletion(ToError(0, "Request cancelled by the handler"));
            Stop();
        }

        internal void ReadResponse(object o)
        {
            NSError completionError = null;

            lock (cleanupLock)
            {
                // Once cleanup has been requested no new read starts, because the handler and
                // stream may already be gone.
                if (cleanupRequested || cleanupDone)
                    return;

                activeReadResponses++;
            }

            try
            {
                if (!stopped)
                {
                    // Local copies keep this pass working even if CleanupResources clears the
                    // fields meanwhile.
                    var currentHandler = handler;
                    var currentStream = stream;
                    if (currentHandler == null || currentStream == null)
                        return;

                    CefUtility.WriteLine("CefUrlProtocol.ReadResponse");
                    int bytesRead = 0;
                    bool handled = false;

                    try
                    {
                        handled = currentHandler.Read(currentStream, BufferSize, out bytesRead, resourceReadCallback);
                    }
                    catch (Exception ex)
                    {
                        completionError = ToError(-1, $"Failed to read resource: {ex}");
                    }

                    // When a handled read returns 0 bytes, the data comes later: the thread waits
                    // until ReadResponse_Continue(int) stores a count or Stop fires. A count of 0
                    // from the callback ends the response successfully.
                    if (handled)
                    {
                        CefUtility.WriteLine($"bytesRead: {bytesRead}");
                        if (bytesRead == 0)
                        {
                            dataReady?.WaitOne();
                            bytesRead = stopped ? 0 : lastBytesRead;
                        }
                        if (bytesRead > 0)
                        {
                            // The handler has appended the chunk and left the position at its end,
                            // so stepping back by bytesRead lets FromStream read exactly that
                            // chunk. Example: after a 100-byte chunk and then a 50-byte one, the
                            // position goes from 150 back to 100 and 50 bytes are sent.
                            currentStream.Seek(-bytesRead, SeekOrigin.Current);
                            using (var buffer = NSData.FromStream(currentStream))
                            {
                                if (buffer != null)
                                {
                                    Client.DataLoaded(this, buffer);
                                }
                                if (!stopped)
                                {
                                    // Each chunk uses a new work item; this call returns, and its
                                    // finally lowers the active count.
                                    ThreadPool.QueueUserWorkItem(ReadResponse);
                                    return;
                                }
                            }
                        }
                    }
                    // Не е работило много леко Read... докато не работи ReadResponse
                    // http://www.magpcss.net/ceforum/viewtopic.php?f=6&t=6405
                    else if (bytesRead == -1 && completionError == null)
                    {
                        try
                        {
                            handled = currentHandler.ReadResponse(currentStream, BufferSize, out bytesRead, readCallback);
                        }
                        catch (Exception ex)
                        {
                            completionError = ToError(-1, $"Failed to read response: {ex}");
                        }

                        if (handled)
                        {
                            if (bytesRead > 0)
                            {
                                currentStream.Seek(-bytesRead, SeekOrigin.Current);
                                using (var buffer = NSData.FromStream(currentStream))
                                {
                                    if (buffer != null)
                                    {
                                        Client.DataLoaded(this, buffer);
                                    }
                                }
                            }
                            // When no bytes were delivered, this waits for readCallback to continue,
                            // or for Stop, before reading the next chunk.
                            if (bytesRead == 0)
                                dataReady?.WaitOne();
                            if (!stopped)
                            {
                                ThreadPool.QueueUserWorkItem(ReadResponse);
                                return;
                            }
                        }
                    }
                    else if (bytesRead < 0 && completionError == null)
                    {
                        // Any negative count other than -1 becomes an error carrying that count as
                        // its code.
                        completionError = ToError(bytesRead, "Failed to read resource");
                    }
                }

                // Stopping wins over any other result, and the load is reported as cancelled with
                // code 0.
                if (stopped)
                {
                    completionError = ToError(0, "Request cancelled by the user");
                }

                ReportCompletion(completionError);

                internalStream?.Close();
                stopped = true;
                // This reader is still counted as active, so cleanup happens in the finally below,
                // not here.
                RequestCleanup();
            }
            finally
            {
                lock (cleanupLock)
                {
                    activeReadResponses--;
                    // The last reader to leave performs any cleanup requested while it was
                    // running.
                    if (activeReadResponses == 0 && cleanupRequested)
                    {
                        CleanupResources();
                    }
                }
            }
        }

        private void RequestCleanup()
        {
            // Only the first request counts. If readers are active, the last one performs the
            // release in its finally block.
            lock (cleanupLock)
            {
                if (cleanupRequested)
                    return;

                cleanupRequested = true;
                if (activeReadResponses == 0)
                {
                    CleanupResources();
                }
            }
        }

        private void CleanupResources()
        {
            // Also entered while already holding cleanupLock, which is allowed because C# locks
            // are reentrant. cleanupDone makes the release run once.
            lock (cleanupLock)
            {
                if (cleanupDone)
                    return;

                cleanupDone = true;

                callback?.Dispose();
                readCallback?.Dispose();
                resourceReadCallback?.Dispose();
                handler?.Dispose();
                resp?.Dispose();
                internalStream?.Dispose();
                dataReady?.Dispose();

                callback = null;
                readCallback = null;
                resourceReadCallback = null;
                handler = null;
                response = null;
                resp = null;
                internalStream = null;
                stream = null;
                dataReady = null;
            }
        }

        private static NSError ToError(int code, string text)
        {
            var descr = new NSDictionary(NSError.LocalizedDescriptionKey, new NSString(text));
            return NSError.FromDomain(new NSString("CefUrlProtocol"), code, descr);
        }

        private void ReportCompletion(NSError error)
        {
            // Whichever path reports first decides whether the client sees success or failure;
            // later calls return without effect.
            if (Interlocked.Exchange(ref completionReported, 1) != 0)
                return;

            if (error != null)
            {
                Client.FailedWithError(this, error);
                return;
            }

            Client.FinishedLoading(this);
        }

        internal void ReadResponse_Continue()
        {
            lock (cleanupLock)
            {
                if (!cleanupDone)
                    dataReady?.Set();
            }
        }

        /// <summary>
        /// A negative count fails the load with code -2 and then stops, so a waiting reader wakes
        /// and its own report is ignored.
        /// </summary>
        internal void ReadResponse_Continue(int bytesRead)
        {
            if (bytesRead < 0)
            {
                ReportCompletion(ToError(-2, "ReadResponse failed"));
                Stop();
                return;
            }

            // The count is stored before the event is set, so the woken reader sees it.
            lastBytesRead = bytesRead;
            lock (cleanupLock)
            {
                if (!cleanupDone)
                    dataReady?.Set();
            }
        }

        internal void ReadResponse_Cancel()
        {
            Stop();
        }

        /// <summary>
        /// Both arguments are ignored; the call only stops the load.
        /// </summary>
        internal void Cancel(CefRequest request, CefResourceHandler handler)
        {
            Stop();
        }
    }
}
