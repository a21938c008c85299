/*
 * Exposes a WebKit WebView through a CEF-style browser API: navigation, frame lookup, and client
 * callbacks for requests, loads, policy decisions, titles and context menus. WebKit resource
 * callbacks fill two maps keyed by the identifier issued for each request, and the completion
 * callbacks read and then drop those entries. Navigation and new-window decisions go through a
 * nested policy delegate back into the browser, which consults the render-process and client
 * handlers before answering the decision token. Each committed frame's document view is retained
 * and later released after its observer is removed from the default notification center. Dispose
 * first unhooks every handler, then releases the retained views, the web view and the frame
 * wrappers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using AppKit;
using Foundation;
using ObjCRuntime;
using System.Windows.Forms;
using System.Windows.Forms.Mac;
using WebKit;

namespace Xilium.CefGlue
{
    public sealed class CefBrowser : IDisposable
    {
        /// <summary>
        /// Native web view that all browser operations delegate to; set to null on dispose, so
        /// members that touch it must not run afterwards.
        /// </summary>
        internal CefWebView webView;
        internal CefBrowserHost host;
        internal CefClient client;
        internal CefWindowInfo windowInfo;
        internal CefBrowserSettings settings;
        internal CefRequestContext requestContext;

        /// <summary>
        /// Frame wrappers keyed by the native WebFrame handle converted to long; WebKit frame
        /// events look up the wrapper here, and a closing frame's entry is removed and disposed.
        /// </summary>
        internal Dictionary<long, CefFrame> frames;
        /// <summary>
        /// Created lazily by GetRenderProcessHandler and owned by this browser, which disposes it.
        /// </summary>
        private CefRenderProcessHandler renderProcessHandler;

        private PolicyDelegate policyDelegate;
        private CefWebViewUIDelegate uiDelegate;
        private CefWebViewEditingDelegate editingDelegate;

        private bool disposedValue;

        private const string ObjCLibrary = "/usr/lib/libobjc.dylib";
        private const string AntialiasObserverIvarName = "_antialiasThresholdChangedNotificationObserver";

        private static readonly IntPtr frameViewSelector = Selector.GetHandle("frameView");
        private static readonly IntPtr documentViewSelector = Selector.GetHandle("documentView");
        private static readonly IntPtr removeObserverSelector = Selector.GetHandle("removeObserver:");
        /// <summary>
        /// Static readonly initializers run before the static constructor body. Zero when NSView
        /// has no object-typed ivar of this name, and TrackDocumentView then tracks nothing.
        /// </summary>
        private static readonly IntPtr antialiasObserverIvar = GetObjectIvar(Class.GetHandle("NSView"), AntialiasObserverIvarName);

        [DllImport(ObjCLibrary, EntryPoint = "class_getInstanceVariable")]
        private static extern IntPtr class_getInstanceVariable(IntPtr cls, string name);

        [DllImport(ObjCLibrary, EntryPoint = "ivar_getTypeEncoding")]
        private static extern IntPtr ivar_getTypeEncoding(IntPtr ivar);

        [DllImport(ObjCLibrary, EntryPoint = "object_getIvar")]
        private static extern IntPtr object_getIvar(IntPtr obj, IntPtr ivar);

        [DllImport(ObjCLibrary, EntryPoint = "objc_retain")]
        private static extern IntPtr objc_retain(IntPtr obj);

        [DllImport(ObjCLibrary, EntryPoint = "objc_release")]
        private static extern void objc_release(IntPtr obj);

        /// <summary>
        /// The same objc_msgSend entry point is bound twice with different signatures: one for a
        /// message with no argument returning a pointer, one for a message with one pointer
        /// argument and no result.
        /// </summary>
        [DllImport(ObjCLibrary, EntryPoint = "objc_msgSend")]
        private static extern IntPtr IntPtr_objc_msgSend(IntPtr receiver, IntPtr selector);

        [DllImport(ObjCLibrary, EntryPoint = "objc_msgSend")]
        private static extern void void_objc_msgSend_IntPtr(IntPtr receiver, IntPtr selector, IntPtr arg);

        /// <summary>
        /// Runs once per process, before the first browser is created, so the WebKit defaults below
        /// are in place when the first web view is built.
        /// </summary>
        static CefBrowser()
        {
            // Enable Web Inspector via context menu "Inspect Element"
            NSUserDefaults.StandardUserDefaults.SetBool(WebKitDeveloperExtrasOption, "WebKitDeveloperExtras");

            // Keep the same-origin checks on, as CefBrowserSettings.WebSecurity reports
            NSUserDefaults.StandardUserDefaults.SetBool(true, "WebKitWebSecurityEnabled");

            // Writes the defaults to storage straight away.
            NSUserDefaults.StandardUserDefaults.Synchronize();
        }

        /// <summary>
        /// Read on every access, so the check sees the process's current command-line arguments; it
        /// gates developer extras here and the Option-key default context menu.
        /// </summary>
        private static bool WebKitDeveloperExtrasOption => Environment.GetCommandLineArgs().Contains("--web-kit-developer-extras");

        /// <summary>
        /// Requests keyed by the identifier WebKit passes to every later resource callback; each
        /// entry is replaced when the request is rewritten and removed when loading finishes or
        /// fails.
        /// </summary>
        private Dictionary<NSObject, NSUrlRequest> requestsByIdentifier = new Dictionary<NSObject, NSUrlRequest>();
        /// <summary>
        /// Responses keyed the same way, so completion callbacks can report the response and its
        /// expected length.
        /// </summary>
        private Dictionary<NSObject, NSUrlResponse> responsesByIdentifier = new Dictionary<NSObject, NSUrlResponse>();
        /// <summary>
        /// Native frame handle mapped to the document view retained for it; each value holds
        /// exactly one retain taken in TrackDocumentView.
        /// </summary>
        private readonly Dictionary<IntPtr, IntPtr> documentViews = new Dictionary<IntPtr, IntPtr>();

        internal CefBrowser(CefBrowserHost host, CefClient client, CefWindowInfo windowInfo, CefBrowserSettings settings, CefRequestContext requestContext)
        {
            this.host = host;
            this.client = client;
            this.windowInfo = windowInfo;
            this.settings = settings;
            this.requestContext = requestContext;
            this.frames = new Dictionary<long, CefFrame>();

            // Create webview
            webView = new CefWebView();
            // Makes the web view layer-backed.
            webView.WantsLayer = true;

            // Setup web preferences
            webView.Preferences.TabsToLinks = true;
            // Turns off WebKit's page cache.
            webView.Preferences.UsesPageCache = false;

            // Handlers are hooked before settings are applied; ApplySettings only touches
            // preferences, so the order is not load-bearing.
            RegisterWebViewEventHandlers();

            // Apply browser settings
            ApplySettings(webView, settings);
        }

        /// <summary>
        /// Every subscription made here is undone in UnregisterWebViewEventHandlers; adding a
        /// handler here without removing it there keeps the web view calling into a disposed
        /// browser.
        /// </summary>
        internal void RegisterWebViewEventHandlers()
        {
            // Install delegates
            webView.OnIdentifierForInitialRequest += OnIdentifierForInitialRequest;
            // Assigned rather than added, so this browser is the only send-request callback, and
            // clearing it sets it to null.
            webView.OnSendRequest = OnSendRequest;
            webView.OnReceivedResponse += OnReceivedResponse;
            webView.OnFailedLoading += OnFailedLoading;
            webView.OnFinishedLoading += OnFinishedLoading;

            // The delegate objects are stored in fields so that Unregister can detach and dispose
            // them.
            policyDelegate = new PolicyDelegate(this);
            webView.PolicyDelegate = policyDelegate;
            webView.StartedProvisionalLoad += WebViewStartedProvisionalLoad;
            webView.CommitedLoad += WebViewCommitedLoad;
            webView.FinishedLoad += WebViewFinishedLoad;
            webView.FailedLoadWithError += WebViewFailedLoadWithError;
            webView.WillCloseFrame += WebViewWillCloseFrame;
            webView.DidCreateJavaScriptContext += WebViewDidCreateJavaScriptContext;
            webView.ReceivedTitle += WebViewReceivedTitle;

            uiDelegate = new CefWebViewUIDelegate(this);
            webView.UIDelegate = uiDelegate;
            editingDelegate = new CefWebViewEditingDelegate(this);
            webView.EditingDelegate = editingDelegate;
        }

        internal void UnregisterWebViewEventHandlers()
        {
            webView.OnIdentifierForInitialRequest -= OnIdentifierForInitialRequest;
            webView.OnSendRequest = null;
            webView.OnReceivedResponse -= OnReceivedResponse;
            webView.OnFailedLoading -= OnFailedLoading;
            webView.OnFinishedLoading -= OnFinishedLoading;

            webView.PolicyDelegate = null;
            webView.StartedProvisionalLoad -= WebViewStartedProvisionalLoad;
            webView.CommitedLoad -= WebViewCommitedLoad;
            webView.FinishedLoad -= WebViewFinishedLoad;
            webView.FailedLoadWithError -= WebViewFailedLoadWithError;
            webView.WillCloseFrame -= WebViewWillCloseFrame;
            webView.DidCreateJavaScriptContext -= WebViewDidCreateJavaScriptContext;
            webView.ReceivedTitle -= WebViewReceivedTitle;

            webView.UIDelegate = null;
            // Clears the editing delegate, and the download and resource-load delegates are
            // cleared too, so no delegate keeps calling back after teardown.
            webView.SetEditingDelegate(null);
            webView.DownloadDelegate = null;
            webView.ResourceLoadDelegate = null;

            uiDelegate?.Dispose();
            uiDelegate = null;
            editingDelegate?.Dispose();
            editingDelegate = null;
            policyDelegate?.Dispose();
            policyDelegate = null;

            // Each frame's Cleanup runs in its own try block, so one failing frame is only logged
            // and the remaining frames are still cleaned up.
            foreach (var frame in frames.Values)
            {
                try
                {
                    frame.Cleanup();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }
        }

        /// <summary>
        /// A zero size or an empty string leaves WebKit's own default in place. For example,
        /// DefaultFontSize 0 with StandardFontFamily "Helvetica" changes only the family.
        /// </summary>
        private void ApplySettings(CefWebView webView, CefBrowserSettings settings)
        {
            var webViewPreferences = webView.Preferences;

            if (settings.DefaultFontSize != 0)
            {
                webViewPreferences.DefaultFontSize = settings.DefaultFontSize;
            }

            if (settings.DefaultFixedFontSize != 0)
            {
                webViewPreferences.DefaultFixedFontSize = settings.DefaultFixedFontSize;
            }

            if (!string.IsNullOrEmpty(settings.StandardFontFamily))
            {
                webViewPreferences.StandardFontFamily = settings.StandardFontFamily;
            }

            if (!string.IsNullOrEmpty(settings.FixedFontFamily))
            {
                webViewPreferences.FixedFontFamily = settings.FixedFontFamily;
            }

            if (!string.IsNullOrEmpty(settings.DefaultEncoding))
            {
                webViewPreferences.DefaultTextEncodingName = settings.DefaultEncoding;
            }
        }

        /// <summary>
        /// Builds a new host wrapper on every call instead of returning the host field, so two
        /// calls give two distinct objects.
        /// </summary>
        public CefBrowserHost GetHost()
        {
            return new CefBrowserHost(this);
        }

        public bool CanGoBack => webView.CanGoBack();

        public void GoBack()
        {
            webView.GoBack();
        }

        public bool CanGoForward => webView.CanGoForward();

        public void GoForward()
        {
            webView.GoForward();
        }

        public bool IsLoading => webView.IsLoading;

        public void Reload()
        {
            webView.Reload(null);
        }

        public void ReloadIgnoreCache()
        {
            webView.ReloadFromOrigin(null);
        }

        public void StopLoad()
        {
            // The web view itself is passed as the sender argument.
            webView.StopLoading(webView);
        }

        /// <summary>
        /// The native web view pointer widened to Int64, so it stays stable for the life of the
        /// view and two live browsers never share it.
        /// </summary>
        public long Identifier => ((IntPtr)webView.Handle).ToInt64();

        public bool IsSame(CefBrowser that)
        {
            if (that == null) return false;
            // Reference comparison of the underlying views; two wrappers around the same view
            // count as the same browser.
            return that.webView == webView;
        }

        public bool IsPopup => false;

        public bool HasDocument => (webView.MainFrame?.DomDocument != null);

        public CefFrame GetMainFrame()
        {
            return CefFrame.FromNative(webView.MainFrame, this);
        }

        public CefFrame GetFocusedFrame()
        {
            // Falls back to the main frame when no subframe is selected.
            return CefFrame.FromNative(webView.SelectedFrame ?? webView.MainFrame, this);
        }

        /// <summary>
        /// The identifier must be in the format produced by GetFrameIdentifiers: the frame handle
        /// as a decimal string, such as "4412345600". Every frame is visited, so if several match,
        /// the last one in traversal order wins. If none matches, the OrNull variant is given null.
        /// </summary>
        public CefFrame GetFrameByIdentifier(string identifier)
        {
            WebFrame result = null;

            Iterate(webView.MainFrame, child =>
            {
                if (identifier == ((IntPtr)child.Handle).ToString())
                {
                    result = child;
                }
            });

            return CefFrame.FromNativeOrNull(result, this);
        }

        /// <summary>
        /// Frame names need not be unique. The whole tree is walked, so the last matching frame in
        /// depth-first order is returned.
        /// </summary>
        public CefFrame GetFrameByName(string name)
        {
            WebFrame result = null;

            Iterate(webView.MainFrame, child =>
            {
                if (name == child.Name)
                {
                    result = child;
                }
            });

            return CefFrame.FromNativeOrNull(result, this);
        }

        /// <summary>
        /// Counts the main frame plus every descendant. For example, a page with two iframes, one
        /// of which holds another, gives 4.
        /// </summary>
        public int FrameCount
        {
            get
            {
                var count = 0;

                Iterate(webView.MainFrame, child =>
                {
                    count++;
                });

                return count;
            }
        }

        public string[] GetFrameIdentifiers()
        {
            var result = new List<string>();

            Iterate(webView.MainFrame, child =>
            {
                result.Add(((IntPtr)child.Handle).ToString());
            });

            return result.ToArray();
        }

        /// <summary>
        /// Pre-order, depth-first walk: the callback sees a frame before any of its children, and
        /// the children in ChildFrames order. Recursion depth equals the frame nesting depth.
        /// </summary>
        internal void Iterate(WebFrame frame, Action<WebFrame> dlg)
        {
            dlg(frame);

            foreach (var child in frame.ChildFrames)
            {
                Iterate(child, dlg);
            }
        }

        public string[] GetFrameNames()
        {
            var result = new List<string>();

            Iterate(webView.MainFrame, child =>
            {
                result.Add(child.Name);
            });

            return result.ToArray();
        }


        /// <summary>
        /// The returned identifier is the key WebKit hands to the later send, response and
        /// completion callbacks, so the request is recorded under it first.
        /// </summary>
        private NSObject OnIdentifierForInitialRequest(NSObject sender, NSUrlRequest request, WebDataSource dataSource)
        {
            var identifier = request.ToIdentifier();
            requestsByIdentifier[identifier] = request;
            return identifier;
        }

        /// <summary>
        /// Returns the request WebKit should actually send, or null to cancel it. The redirect
        /// handler may change the URL through its ref argument, and HandleBeforeResourceLoad (given
        /// no callback) may cancel. Whatever survives is stored under the identifier.
        /// </summary>
        private NSUrlRequest OnSendRequest(WebView sender, NSObject identifier, NSUrlRequest request, NSUrlResponse redirectResponse, WebDataSource dataSource)
        {
            CefUtility.WriteLine($"CefBrowser.OnSendRequest({FrameIdent(dataSource.WebFrame)}, {request.Url})");

            if (client.RequestHandler != null)
            {
                var frame = CefFrame.FromNativeOrNull(dataSource.WebFrame, this);

                using (var cefRequest = CefRequest.FromNative(request, frame))
                {
                    var cefCallback = (CefCallback)null;

                    // A redirect response means WebKit is about to follow a redirect; the handler
                    // sees the redirect response together with the new request and may rewrite the
                    // target.
                    if (redirectResponse != null)
                    {
                        var oldUrl = request.Url?.AbsoluteString?.ToString();
                        var newUrl = (string)oldUrl.Clone();

                        using (var cefResponse = CefResponse.FromNative((NSHttpUrlResponse)redirectResponse))
                        {
                            client.RequestHandler.HandleResourceRedirect(this, frame, cefRequest, cefResponse, ref newUrl);

                            // If the handler set a different non-null URL, a mutable copy is sent
                            // to that URL. If it set the URL to null, the redirect is cancelled.
                            // An unchanged URL keeps the request as it is.
                            if (newUrl != oldUrl)
                            {
                                var newNsUrl = newUrl != null ? new NSUrl(newUrl) : null;

                                if (newNsUrl != null)
                                {
                                    // Replace URL with new one
                                    var newRequest = (NSMutableUrlRequest)request.MutableCopy();
                                    newRequest.Url = newNsUrl;

                                    request = newRequest;
                                }
                                else
                                {
                                    // Cancel redirect request
                                    request = null;
                                }
                            }
                        }
                    }

                    // Runs on both redirected and fresh requests, even when the redirect step
                    // already cancelled; a Cancel result forces null.
                    if (client.RequestHandler.HandleBeforeResourceLoad(this, frame, cefRequest, cefCallback) == CefReturnValue.Cancel)
                    {
                        // Cancel request
                        request = null;
                    }
                }
            }

            // Replaces the stored entry with the request that is really sent, so response and
            // completion handlers see the rewritten URL, not the initial one.
            if (request != null)
            {
                // A mutable copy is stored when WebKit handed over an immutable request.
                if (!(request is NSMutableUrlRequest))
                {
                    request = (NSMutableUrlRequest)request.MutableCopy();
                }

                requestsByIdentifier[identifier] = request;
            }

            return request;
        }

        /// <summary>
        /// Records the response whether or not a handler exists, so the completion callbacks can
        /// still report it. With no recorded request, the handler is skipped but the response stays
        /// stored.
        /// </summary>
        private void OnReceivedResponse(object sender, WebResourceReceivedResponseEventArgs e)
        {
            CefUtility.WriteLine($"OnReceivedResponse({e.Identifier}, {Url(e.DataSource.WebFrame)})");

            responsesByIdentifier[e.Identifier] = e.ResponseReceived;

            if (client.RequestHandler != null)
            {
                var frame = CefFrame.FromNativeOrNull(e.DataSource.WebFrame, this);

                if (!requestsByIdentifier.TryGetValue(e.Identifier, out var request))
                {
                    return;
                }

                using (var cefRequest = CefRequest.FromNative(request, frame))
                using (var cefResponse = CefResponse.FromNative(e.ResponseReceived as NSHttpUrlResponse))
                {
                    client.RequestHandler.HandleResourceResponse(this, frame, cefRequest, cefResponse);
                }
            }
        }

        /// <summary>
        /// Reports a failed resource load. The request or response may be missing from the maps, in
        /// which case null is passed to the wrappers and the length is reported as -1.
        /// </summary>
        private void OnFailedLoading(object sender, WebResourceErrorEventArgs e)
        {
            CefUtility.WriteLine($"OnFailedLoading({e.Identifier})");

            if (client.RequestHandler != null)
            {
                requestsByIdentifier.TryGetValue(e.Identifier, out var request);
                responsesByIdentifier.TryGetValue(e.Identifier, out var response);

                var frame = CefFrame.FromNativeOrNull(e.DataSource.WebFrame, this);

                using (var cefRequest = CefRequest.FromNative(request, frame))
                using (var cefResponse = CefResponse.FromNative(response as NSHttpUrlResponse))
                {
                    client.RequestHandler.HandleResourceLoadComplete(this, frame, cefRequest, cefResponse, CefUrlRequestStatus.Failed, response != null ? response.ExpectedContentLength : -1);
                }
            }

            // The map entries are removed after the handler has read them, and whether or not a
            // handler exists, so each finished identifier leaves the maps.
            responsesByIdentifier.Remove(e.Identifier);
            requestsByIdentifier.Remove(e.Identifier);
        }

        /// <summary>
        /// Mirrors OnFailedLoading with a Success status; the web view's internal hook runs first,
        /// before any handler sees the completion.
        /// </summary>
        private void OnFinishedLoading(object sender, WebResourceCompletedEventArgs e)
        {
            CefUtility.WriteLine($"OnFinishedLoading({e.Identifier})");

            webView.OnFinishedLoadingInternal(e);

            if (client.RequestHandler != null)
            {
                requestsByIdentifier.TryGetValue(e.Identifier, out var request);
                responsesByIdentifier.TryGetValue(e.Identifier, out var response);

                var frame = CefFrame.FromNativeOrNull(e.DataSource.WebFrame, this);

                using (var cefRequest = CefRequest.FromNative(request, frame))
                using (var cefResponse = CefResponse.FromNative(response as NSHttpUrlResponse))
                {
                    client.RequestHandler.HandleResourceLoadComplete(this, frame, cefRequest, cefResponse, CefUrlRequestStatus.Success, response != null ? response.ExpectedContentLength : -1);
                }
            }

            responsesByIdentifier.Remove(e.Identifier);
            requestsByIdentifier.Remove(e.Identifier);
        }

        /// <summary>
        /// Every path answers the decision token exactly once, with either Ignore or Use. Checks
        /// run in a fixed order, and each later check is consulted only if nothing earlier already
        /// ignored the navigation.
        /// </summary>
        private void DecidePolicyForNavigation(object sender, WebNavigationPolicyEventArgs e)
        {
            var frame = CefFrame.FromNative(e.Frame, this);

            using (var cefRequest = new CefRequest(e.Request))
            {
                var navigationType = e.GetNavigationType();
                cefRequest.TransitionType = navigationType.ToCefTransitionType();

                // Counts as a redirect when the URL that started the action differs from the URL
                // now being requested. The static Equals call also handles either side being null.
                var isRedirect = !Equals(((NSObject)e.ActionInformation["WebActionOriginalURLKey"]) as NSUrl, e.Request?.Url);

                var eventFlags = NSEventModifierMask.DeviceIndependentModifierFlagsMask;

                // Only device-independent modifier bits are kept, and a missing flags entry counts
                // as no modifiers.
                var activeFlags =
                    ((((NSObject)e.ActionInformation["WebActionModifierFlagsKey"]) as NSNumber)?.UInt64Value ?? 0) &
                    (ulong)eventFlags;

                var ignoreNavigation = false;
                // In an editable view, link clicks are ignored unless the modifiers are exactly
                // Shift. For example, a click with no modifiers gives 0, which is not Shift, so it
                // is ignored and neither handler is asked. Shift plus Command also differs from
                // Shift alone and is ignored as well.
                ignoreNavigation |= webView.Editable &&
                                    navigationType == WebNavigationType.LinkClicked &&
                                    activeFlags != (ulong)NSEventModifierMask.ShiftKeyMask;

                var renderProcessHandler = GetRenderProcessHandler();
                if (!ignoreNavigation && renderProcessHandler != null)
                {
                    ignoreNavigation |= renderProcessHandler.onBeforeNavigation(
                        this, frame, cefRequest, e.GetCefNavigationType(), isRedirect);
                }

                if (!ignoreNavigation && client.RequestHandler != null)
                {
                    ignoreNavigation |= client.RequestHandler.HandleBeforeBrowse(this, frame, cefRequest,
                        navigationType == WebNavigationType.LinkClicked, isRedirect);
                }

                if (ignoreNavigation)
                {
                    WebPolicyDelegate.DecideIgnore(e.DecisionToken);
                }
                else
                {
                    WebPolicyDelegate.DecideUse(e.DecisionToken);
                }
            }
        }

        /// <summary>
        /// Allows the new window unless the life-span handler returns true from HandleBeforePopup;
        /// with no handler, it is always allowed.
        /// </summary>
        private void DecidePolicyForNewWindow(WebView webView, WebNewWindowPolicyEventArgs e)
        {
            var ignoreWindow = false;

            if (!ignoreWindow && client.LifeSpanHandler != null)
            {
                ignoreWindow |= client.LifeSpanHandler.HandleBeforePopup(this, e);
            }

            if (ignoreWindow)
            {
                WebPolicyDelegate.DecideIgnore(e.DecisionToken);
            }
            else
            {
                WebPolicyDelegate.DecideUse(e.DecisionToken);
            }
        }

        class PolicyDelegate : WebPolicyDelegate, IDisposable
        {
            private CefBrowser browser;

            public PolicyDelegate(CefBrowser browser)
            {
                this.browser = browser;
            }

            /// <summary>
            /// Reports both policy selectors as implemented, so WebKit routes those decisions to
            /// the overrides below; every other selector falls through to the base answer.
            /// </summary>
            public override bool RespondsToSelector(Selector sel)
            {
                var selectorName = sel.Name;
                if (
                    selectorName == "webView:decidePolicyForNewWindowAction:request:newFrameName:decisionListener:" ||
                    selectorName == "webView:decidePolicyForNavigationAction:request:frame:decisionListener:"
                )
                {
                    return true;
                }

                return base.RespondsToSelector(sel);
            }

            public override void DecidePolicyForNavigation(WebView webView, NSDictionary actionInformation, NSUrlRequest request, WebFrame frame, NSObject decisionToken)
            {
                browser.DecidePolicyForNavigation(webView, new WebNavigationPolicyEventArgs(actionInformation, request, (WebFrame)frame, decisionToken));
            }

            public override void DecidePolicyForNewWindow(WebView webView, NSDictionary actionInformation, NSUrlRequest request, string newFrameName, NSObject decisionToken)
            {
                browser.DecidePolicyForNewWindow(webView, new WebNewWindowPolicyEventArgs(actionInformation, request, newFrameName, decisionToken));
            }

            /// <summary>
            /// Clears the back-reference so a disposed delegate no longer keeps the browser
            /// reachable.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    browser = null;
                }
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Turns WebKit's new-JavaScript-context event into the cleared-window-object form the
        /// frame wrapper expects, using the frame's window object.
        /// </summary>
        internal void WebViewDidCreateJavaScriptContext(object sender, WebFrameJavaScriptContextEventArgs e)
        {
            WebViewClearedWindowObject(sender, new WebFrameScriptFrameEventArgs(e.Frame.WindowObject, e.Frame));
        }

        private void WebViewClearedWindowObject(object sender, WebFrameScriptFrameEventArgs e)
        {
            CefUtility.WriteLine("CefBrowser.WebViewClearedWindowObject(" + Url(e.ForFrame) + ")");

            long frameId = ((IntPtr)e.ForFrame.Handle).ToInt64();

            // Frames with no wrapper in the map are skipped silently.
            if (frames.TryGetValue(frameId, out var frame))
            {
                frame.WebViewClearedWindowObject(sender, e);
            }
        }

        private void WebViewStartedProvisionalLoad(object sender, WebFrameEventArgs e)
        {
            CefUtility.WriteLine("CefBrowser.WebViewStartedProvisionalLoad(" + Url(e.ForFrame) + ")");

            long frameId = ((IntPtr)e.ForFrame.Handle).ToInt64();

            if (frames.TryGetValue(frameId, out var frame))
            {
                frame.WebViewStartedProvisionalLoad(sender, e);
            }
        }

        private void WebViewCommitedLoad(object sender, WebFrameEventArgs e)
        {
            CefUtility.WriteLine("CefBrowser.WebViewCommitedLoad(" + Url(e.ForFrame) + ")");

            // The web view's internal commit hook runs first. Tracking follows because each commit
            // can give the frame a new document view, which must replace the one retained earlier.
            webView.OnCommittedLoadInternal(e);
            TrackDocumentView(e.ForFrame);

            if (client.LoadHandler != null)
            {
                // The transition type passed is always Explicit; the real navigation type is not
                // forwarded here.
                client.LoadHandler.HandleLoadStart(this, webView, e.ForFrame, CefTransitionType.Explicit);
            }
        }

        internal void WebViewFinishedLoad(object sender, WebFrameEventArgs e)
        {
            CefUtility.WriteLine($"# CefBrowser.WebViewFinishedLoad({FrameIdent(e.ForFrame)},{Url(e.ForFrame)})");

            webView.OnFinishedLoadInternal(e);
            // Visited-link setup runs for each finished frame before the load handler is told the
            // load ended.
            CefVisitedLinks.Instance.Setup(this, CefFrame.FromNative(e.ForFrame, this), 1, true);

            if (client.LoadHandler != null)
            {
                client.LoadHandler.HandleLoadEnd(this, webView, e.ForFrame);
            }
        }

        /// <summary>
        /// A failed load reports the error and then a load end, so handlers see an end for failed
        /// loads just as for finished ones.
        /// </summary>
        private void WebViewFailedLoadWithError(object sender, WebFrameErrorEventArgs e)
        {
            CefUtility.WriteLine($"# CefBrowser.WebViewFailedLoadWithError({FrameIdent(e.ForFrame)}, {Url(e.ForFrame)})");

            if (client.LoadHandler != null)
            {
                client.LoadHandler.HandleLoadError(this, webView, e.ForFrame, (int)e.Error.Code);
            }

            if (client.LoadHandler != null)
            {
                client.LoadHandler.HandleLoadEnd(this, webView, e.ForFrame);
            }
        }

        private void WebViewWillCloseFrame(object sender, WebFrameEventArgs e)
        {
            CefUtility.WriteLine($"# CefBrowser.WebViewWillCloseFrame({FrameIdent(e.ForFrame)}, Url({Url(e.ForFrame)})");
            // The frame's retained document view is released before its wrapper is disposed.
            this.ReleaseDocumentView(e.ForFrame);

            long frameId = ((IntPtr)e.ForFrame.Handle).ToInt64();

            if (frames.TryGetValue(frameId, out var frame))
            {
                // The entry is removed before Dispose, so the map never holds a disposed wrapper.
                frames.Remove(frameId);
                frame.Dispose();
            }
        }

        private void WebViewReceivedTitle(object sender, WebFrameTitleEventArgs e)
        {
            if (client.DisplayHandler != null)
            {
                client.DisplayHandler.onTitleChange(this, e.Title);
            }
        }

        internal NSMenuItem[] WebViewUIGetContextMenuItems(WebView sender, NSDictionary forElement, NSMenuItem[] defaultMenuItems)
        {
            // Option pressed only counts when developer extras are enabled; in that case the
            // default WebKit menu is returned without asking the handler.
            var optionKeyDown = NSEvent.CurrentModifierFlags.HasFlag(NSEventModifierMask.AlternateKeyMask);
            optionKeyDown &= WebKitDeveloperExtrasOption;

            var contextMenuHandler = client.ContextMenuHandler;
            if (contextMenuHandler == null || optionKeyDown)
            {
                return defaultMenuItems;
            }

            var menuModel = new CefMenuModel();
            // Builds an empty menu model that the handler fills; the result is converted back into
            // AppKit menu items.
            var frame = CefFrame.FromNative((WebFrame)forElement["WebElementFrame"], this);

            var contextMenuParams = new CefContextMenuParams(sender, frame, forElement);
            contextMenuHandler.OnBeforeContextMenuInternal(this, frame, contextMenuParams, menuModel);

            return menuModel.ToNSMenuItems();
        }

        /// <summary>
        /// Creates one handler per browser, of the same runtime type as the application's
        /// render-process handler, via its parameterless constructor. Later calls return the same
        /// instance until Dispose clears it.
        /// </summary>
        internal CefRenderProcessHandler GetRenderProcessHandler()
        {
            if (renderProcessHandler == null)
            {
                var renderProcessHandlerType = CefApp.Instance.RenderProcessHandler.GetType();
                renderProcessHandler = (CefRenderProcessHandler)Activator.CreateInstance(renderProcessHandlerType);
            }

            return renderProcessHandler;
        }

        /// <summary>
        /// Decimal form of the handle, the same format GetFrameIdentifiers returns.
        /// </summary>
        private static string FrameIdent(WebFrame f) => ((IntPtr)f.Handle).ToString();
        /// <summary>
        /// Returns an empty string when the frame, data source, request or URL is null, so log
        /// lines never throw on a missing URL.
        /// </summary>
        private static string Url(WebFrame f) => f?.DataSource?.Request?.Url?.AbsoluteString ?? "";

        /// <summary>
        /// Guarded by disposedValue, so repeat calls do nothing. Loading is stopped and handlers
        /// are unhooked before anything is released, so WebKit cannot call back into half-torn-down
        /// state. Document views are released while the web view still exists, and frame wrappers
        /// are disposed last.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    StopLoad();
                    UnregisterWebViewEventHandlers();
                    ReleaseAllDocumentViews();
                    DisposeWebViewIfNotInSWFHierarchy();

                    webView = null;

                    renderProcessHandler?.Dispose();
                    renderProcessHandler = null;
                    client = null;
                    host = null;
                    windowInfo = null;
                    settings = null;
                    requestContext = null;

                    // Dispose frames
                    foreach (var frame in frames)
                    {
                        frame.Value.Dispose();
                    }

                    frames.Clear();
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Only disposes the web view when no Windows Forms control contains it; otherwise the
        /// control's own disposal owns it. Any exception is logged instead of stopping the rest of
        /// Dispose.
        /// </summary>
        private void DisposeWebViewIfNotInSWFHierarchy()
        {
            try
            {
                // Dispose WebView if it's no longer in SWF hierarchy
                // Else this will be disposed in Control.Dispose()
                if (
                    webView != null &&
                    !webView.IsContainedBySwfControl()
                )
                {
                    webView.Dispose();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Keeps one retained document view per frame handle. Nothing is tracked when the observer
        /// ivar was not found. If the view for a frame is unchanged since the last commit, nothing
        /// happens. A changed view releases the old one and retains the new one. A frame with no
        /// frame view or document view only loses its old entry.
        /// </summary>
        private void TrackDocumentView(WebFrame frame)
        {
            if (antialiasObserverIvar == IntPtr.Zero) return;

            IntPtr frameHandle = frame.Handle;
            var frameView = IntPtr_objc_msgSend(frameHandle, frameViewSelector);
            var documentView = frameView != IntPtr.Zero ? IntPtr_objc_msgSend(frameView, documentViewSelector) : IntPtr.Zero;

            if (documentViews.TryGetValue(frameHandle, out var previousDocumentView))
            {
                if (previousDocumentView == documentView) return;

                documentViews.Remove(frameHandle);
                ReleaseDocumentView(previousDocumentView);
            }

            if (documentView == IntPtr.Zero) return;

            // This retain is balanced by the objc_release in ReleaseDocumentView, which runs when
            // the frame closes, the view changes or the browser is disposed.
            objc_retain(documentView);
            documentViews.Add(frameHandle, documentView);
        }

        /// <summary>
        /// Frames never tracked are ignored.
        /// </summary>
        private void ReleaseDocumentView(WebFrame frame)
        {
            if (documentViews.Remove(frame.Handle, out var documentView))
            {
                ReleaseDocumentView(documentView);
            }
        }

        private void ReleaseAllDocumentViews()
        {
            // Releases every tracked view and then clears the map, so each retain is released
            // once.
            foreach (var documentView in documentViews.Values)
            {
                ReleaseDocumentView(documentView);
            }
            documentViews.Clear();
        }

        /// <summary>
        /// Reads the view's observer from the NSView ivar and removes it from the default
        /// notification center before dropping the retain taken in TrackDocumentView. Only called
        /// for views that were tracked, which requires the ivar to be non-zero.
        /// </summary>
        private static void ReleaseDocumentView(IntPtr documentView)
        {
            var observer = object_getIvar(documentView, antialiasObserverIvar);
            if (observer != IntPtr.Zero)
            {
                void_objc_msgSend_IntPtr(NSNotificationCenter.DefaultCenter.Handle, removeObserverSelector, observer);
            }
            objc_release(documentView);
        }

        /// <summary>
        /// Returns the ivar only if the class has it and its Objective-C type encoding starts with
        /// '@', meaning an object pointer; otherwise zero. This keeps object_getIvar from being
        /// used on a non-object field.
        /// </summary>
        private static IntPtr GetObjectIvar(IntPtr cls, string name)
        {
            var ivar = class_getInstanceVariable(cls, name);
            if (ivar == IntPtr.Zero) return IntPtr.Zero;

            var typeEncoding = ivar_getTypeEncoding(ivar);
            if (typeEncoding == IntPtr.Zero || Marshal.ReadByte(typeEncoding) != (byte)'@') return IntPtr.Zero;

            return ivar;
        }
    }

    /// <summary>
    /// Forwards WebKit's context-menu request to the owning browser; once disposed, the browser
    /// reference is null and null is returned.
    /// </summary>
    internal class CefWebViewUIDelegate : WebUIDelegate, IDisposable
    {
        private CefBrowser browser;

        public CefWebViewUIDelegate(CefBrowser browser)
        {
            this.browser = browser;
        }

        public override NSMenuItem[] UIGetContextMenuItems(WebView sender, NSDictionary forElement, NSMenuItem[] defaultMenuItems)
        {
            return browser?.WebViewUIGetContextMenuItems(sender, forElement, defaultMenuItems);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                browser = null;
            }
            base.Dispose(disposing);
        }
    }
}
