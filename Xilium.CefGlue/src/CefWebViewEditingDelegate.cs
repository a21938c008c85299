/*
 * Routes the editing commands that a WebKit WebView asks its editing delegate to perform into
 * Windows-style key and clipboard messages. These are sent through Win32.SendMessage to the handle
 * of the web view's superview. When the caret is not in an editable node, arrow commands become
 * scrolling instead. DoCommandBySelector picks the path by selector name. Horizontal scrolling
 * builds a ScrollWheelEvent, an NSEvent subclass whose exported getters answer native event
 * queries, and hands it to the window's first responder. Every path reads the CefBrowser in the
 * browser field.
 */
using System;
using System.Runtime.InteropServices;

using AppKit;
using WebKit;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

using WinApi;

namespace Xilium.CefGlue
{
    class CefWebViewEditingDelegate : NSObject
    {
        /// <summary>
        /// Supplies the webView used for the editable-node check, script evaluation, scrolling and
        /// the host handle, so it must be set while any method runs.
        /// </summary>
        private CefBrowser browser;

        public CefWebViewEditingDelegate(CefBrowser browser)
        {
            this.browser = browser;
        }

        // https://github.com/WebKit/WebKit/blob/e683ec33e47039f08a3eb06e3af10e1e0ea967c2/Source/WebKit/mac/WebCoreSupport/WebEditorClient.mm
        [Export("webView:doCommandBySelector:")]
        public virtual bool DoCommandBySelector(WebKit.WebView webView, Selector selector)
        {
            // Any exception is logged and the method falls through to return false, so WebKit
            // performs its own handling of the command.
            try
            {
                // Returning true tells WebKit the command was handled; selectors without a case
                // reach the final return false and keep WebKit's default behavior.
                switch (selector.Name)
                {
                    case "insertTab:":
                        return InsertIndent();

                    // Backtab goes out as a plain TAB key, with no modifier information since
                    // lParam stays zero.
                    case "insertBacktab:":
                        return SendKey(VirtualKeyShort.TAB);

                    case "cancelOperation:":
                        return SendKey(VirtualKeyShort.ESCAPE);

                    case "delete:":
                        return SendKey(VirtualKeyShort.DELETE);

                    // Short-circuit: when the key message returns 0, SendKey is true and no
                    // scrolling happens. Otherwise MoveDown scrolls outside editable nodes, and
                    // returns false inside them so WebKit moves the caret.
                    case "moveDown:":
                        return SendKey(VirtualKeyShort.DOWN) || MoveDown();

                    case "moveUp:":
                        return SendKey(VirtualKeyShort.UP) || MoveUp();

                    case "moveLeft:":
                        return SendKey(VirtualKeyShort.LEFT) || MoveLeft();

                    case "moveRight:":
                        return SendKey(VirtualKeyShort.RIGHT) || MoveRight();

                    case "cut:":
                        // Clipboard commands count as handled only when SendMessage returns 0; any
                        // other result leaves the command to WebKit.
                        return Win32.SendMessage(GetHostHandle(), (uint)WindowsMessage.WM_CUT, IntPtr.Zero, IntPtr.Zero) == 0;

                    case "copy:":
                        return Win32.SendMessage(GetHostHandle(), (uint)WindowsMessage.WM_COPY, IntPtr.Zero, IntPtr.Zero) == 0;

                    case "paste:":
                        return Win32.SendMessage(GetHostHandle(), (uint)WindowsMessage.WM_PASTE, IntPtr.Zero, IntPtr.Zero) == 0;

                    case "selectAll:":
                        // Select-all is sent as message number WM_USER + 4 rather than a standard
                        // message, with the same zero-means-handled check.
                        return Win32.SendMessage(GetHostHandle(), (uint)WindowsMessage.WM_USER + 4, IntPtr.Zero, IntPtr.Zero) == 0;
                }
            }
            catch(Exception ex)
            {
                // The log line includes the selector name, so the failing command can be told
                // apart.
                CefUtility.WriteLine($"Exception in {nameof(CefWebViewEditingDelegate)}.{nameof(DoCommandBySelector)}({selector.Name}): {ex}");
            }

            return false;
        }

        /// <summary>
        /// Returns true only when bit value 2 of the pressed-button mask is clear: a mask of 0b01
        /// gives 0 and allows the selection change, while 0b11 gives 2 and refuses it.
        /// </summary>
        [Export("webView:shouldChangeSelectedDOMRange:toDOMRange:affinity:stillSelecting:")]
        public virtual bool WebViewShouldChangeSelectedDOMRange(WebKit.WebView webView, DomRange range, DomRange proposedRange, NSSelectionAffinity affinity, bool stillSelecting)
        {
            // This delegate method gets hit continuously when clicking around an editable area (just one click will hit a lot of times),
            // so we don't want to affect highlighted text when doing so like the default WebKit implementation does.
            return ((int)NSEvent.CurrentPressedMouseButtons & 0b10) == 0;
        }

        public virtual bool MoveUp()
        {
            // Inside an editable node it returns false, so the caller reports the command
            // unhandled and WebKit moves the caret instead of scrolling.
            if (browser.webView.IsCurrentNodeEditable)
                return false;

            // The selector is sent with no argument and its outcome is not checked, so the method
            // reports true either way.
            browser.webView.TryToPerformwith(new Selector("scrollLineUp:"), null);
            return true;
        }

        public virtual bool MoveDown()
        {
            if (browser.webView.IsCurrentNodeEditable)
                return false;

            browser.webView.TryToPerformwith(new Selector("scrollLineDown:"), null);
            return true;
        }

        public virtual bool MoveLeft()
        {
            if (browser.webView.IsCurrentNodeEditable)
                return false;
            
            // A deltaX of +1 with no vertical part; MoveRight uses -1, so the sign alone picks the
            // direction.
            var scrollEvent = new ScrollWheelEvent(browser.webView, 1, 0);
            // With no window or no first responder the call is skipped, yet the method still
            // returns true.
            browser.webView.Window?.FirstResponder?.ScrollWheel(scrollEvent);
            return true;
        }

        public virtual bool MoveRight()
        {
            if (browser.webView.IsCurrentNodeEditable)
                return false;
            
            var scrollEvent = new ScrollWheelEvent(browser.webView, -1, 0);
            browser.webView.Window?.FirstResponder?.ScrollWheel(scrollEvent);
            return true;
        }

        /// <summary>
        /// True means the key-down message returned 0; lParam defaults to zero.
        /// </summary>
        public virtual bool SendKey(VirtualKeyShort key, IntPtr lParam = 0)
        {
            return SendWmKey(GetHostHandle(), key, lParam) == 0;
        }

        /// <summary>
        /// Sends key-down then key-up with the same key and lParam; only the key-down result is
        /// returned, and the key-up result is discarded.
        /// </summary>
        public virtual IntPtr SendWmKey(IntPtr handle, VirtualKeyShort key, IntPtr lParam)
        {
            var result = Win32.SendMessage(handle, (uint)WindowsMessage.WM_KEYDOWN, (IntPtr)key, lParam);
            Win32.SendMessage(handle, (uint)WindowsMessage.WM_KEYUP, (IntPtr)key, lParam);
            return result;
        }

        /// <summary>
        /// The script walks from the selection's anchor node up through its ancestors. At the first
        /// LI it runs execCommand('indent') and returns true; with no LI ancestor it returns
        /// nothing.
        /// </summary>
        public virtual bool InsertIndent()
        {
            // https://developer.mozilla.org/en-US/docs/Web/API/Document/execCommand#Browser_compatibility
            // Indent only within lists, similar to native behavior
            const string script = @"(function() { var node = document.getSelection().anchorNode; while (node) { if (node.nodeName == 'LI') { document.execCommand('indent'); return true; } node = node.parentNode; } })()";
            
            // An undefined script result does not cast to NSNumber, so boolNumber is null and the
            // method returns false, leaving insertTab: to WebKit.
            var boolNumber = browser.webView.WindowScriptObject.EvaluateWebScript(script) as NSNumber;
            return boolNumber != null && boolNumber.BoolValue;
        }

        public virtual IntPtr GetHostHandle()
        {
            // Every message in this class goes to this handle, which is IntPtr.Zero when the web
            // view has no superview.
            return browser.webView.Superview?.Handle ?? IntPtr.Zero;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Methods that read browser.webView must run before this point, since the
                // reference is gone afterwards.
                browser = null;
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Registers a native class so the exported getters below answer the native event queries with
    /// the values stored in these fields.
    /// </summary>
    [Register(IsWrapper = false, Name = "ScrollWheelEvent")]
    class ScrollWheelEvent : NSEvent
    {
        /// <summary>
        /// Only w, the four deltas and locationInWindow are assigned, by the constructor.
        /// Timestamp, subtype, scrollCount, modifier flags, both phases and both booleans keep
        /// their default values.
        /// </summary>
        internal double timestamp;
        internal NSWindow w;
        internal short subtype;
        internal NFloat scrollCount;
        internal NFloat deltaX;
        internal NFloat deltaY;
        internal NFloat scrollingDeltaX;
        internal NFloat scrollingDeltaY;
        internal CGPoint locationInWindow;
        internal NSEventModifierMask modifierFlags;
        internal bool hasPreciseScrollingDeltas;
        internal bool isDirectionInvertedFromDevice;
        internal NSEventPhase phase;
        internal NSEventPhase momentumPhase;

        public ScrollWheelEvent(NSView v, NFloat dx, NFloat dy)
        {
            w = v.Window;
            deltaX = dx;
            deltaY = dy;
            scrollingDeltaX = dx;
            scrollingDeltaY = dy;
            // The point is the middle of the view's frame rectangle, converted to window
            // coordinates by passing null as the target view.
            locationInWindow = v.ConvertPointToView(new CGPoint(v.Frame.GetMidX(), v.Frame.GetMidY()), null);
        }

        [Export("timestamp")]
        public override double Timestamp
        {
            get { return timestamp; }
        }

        [Export("window")]
        public override NSWindow Window
        {
            get { return w; }
        }

        /// <summary>
        /// Read from the window captured at construction, not from the view's current window.
        /// </summary>
        [Export("windowNumber")]
        public override nint WindowNumber
        {
            get { return (nint)w.WindowNumber; }
        }

        /// <summary>
        /// Fixed at ScrollWheel whatever the deltas are.
        /// </summary>
        [Export("type")]
        public override NSEventType Type
        {
            get { return NSEventType.ScrollWheel; }
        }

        [Export("subtype")]
        public override short Subtype
        {
            get { return subtype; }
        }

        [Export("locationInWindow")]
        public override CGPoint LocationInWindow
        {
            get { return locationInWindow; }
        }

        [Export("deltaX")]
        public override NFloat DeltaX
        {
            get { return deltaX; }
        }

        [Export("deltaY")]
        public override NFloat DeltaY
        {
            get { return deltaY; }
        }

        [Export("scrollingDeltaX")]
        public override NFloat ScrollingDeltaX
        {
            get { return scrollingDeltaX; }
        }

        [Export("scrollingDeltaY")]
        public override NFloat ScrollingDeltaY
        {
            get { return scrollingDeltaY; }
        }

        [Export("modifierFlags")]
        public override NSEventModifierMask ModifierFlags
        {
            get { return modifierFlags; }
        }

        [Export("phase")]
        public override NSEventPhase Phase
        {
            get { return phase; }
        }

        [Export("momentumPhase")]
        public override NSEventPhase MomentumPhase
        {
            get { return momentumPhase; }
        }

        [Export("isDirectionInvertedFromDevice")]
        public override bool IsDirectionInvertedFromDevice
        {
            get { return isDirectionInvertedFromDevice; }
        }

        [Export("hasPreciseScrollingDeltas")]
        public override bool HasPreciseScrollingDeltas
        {
            get { return hasPreciseScrollingDeltas; }
        }

        [Export("_scrollCount")]
        public virtual NFloat ScrollCount()
        {
            // Apple doesn't provide an API to read this.
            return scrollCount;
        }

        /// <summary>
        /// The unaccelerated deltas reuse the scrolling deltas, so a horizontal move reports 1 or
        /// -1 on X and 0 on Y through both.
        /// </summary>
        [Export("_unacceleratedScrollingDeltaX")]
        public virtual NFloat UnacceleratedScrollingDeltaX()
        {
            // Apple doesn't provide an API to read this.
            return scrollingDeltaX;
        }

        [Export("_unacceleratedScrollingDeltaY")]
        public virtual NFloat UnacceleratedScrollingDeltaY()
        {
            // Apple doesn't provide an API to read this.
            return scrollingDeltaY;
        }

        /// <summary>
        /// Empty body, because this event keeps no acceleration state to reset.
        /// </summary>
        [Export("_resetScrollAcceleration")]
        public virtual void ResetScrollWheelAcceleration()
        {
        }
    }
}
