/*
 * Provides a WebKit view subclass that can be disabled as a whole, keeps a scroller size across
 * page loads, and routes drag-and-drop callbacks through a replaceable delegate whose default
 * calls the superclass. WebViewExtensions sends native messages for optional WebView features,
 * pushes scroller sizes down a view tree, and replays a timed sequence of scroll-wheel events. It
 * also runs select-all, cut, copy and paste while EditingDelegateChanger swaps the editing
 * delegate and restores it on Dispose.
 */
using System;
using System.Runtime.InteropServices;
using Foundation;
using AppKit;
using CoreGraphics;
using ObjCRuntime;
using WebKit;
using MacApi;

namespace Xilium.CefGlue
{
    /// <summary>
    /// Each callback forwards to the matching Base method on the view, which runs the superclass
    /// implementation, so WebKit's own drag handling is left unchanged.
    /// </summary>
    internal class DefaultDragDropDelegate : IDragDropDelegate
    {
        public bool PrepareForDragOperation(CefWebView view, INSDraggingInfo sender)
        {
            return view.BasePrepareForDragOperation(sender);
        }

        public bool PerformDragOperation(CefWebView view, INSDraggingInfo sender)
        {
            return view.BasePerformDragOperation(sender);
        }

        public NSDragOperation DraggingEntered(CefWebView view, INSDraggingInfo sender)
        {
            return view.BaseDraggingEntered(sender);
        }

        public NSDragOperation DraggingUpdated(CefWebView view, INSDraggingInfo sender)
        {
            return view.BaseDraggingUpdated(sender);
        }

        public void DraggingExited(CefWebView view, INSDraggingInfo sender)
        {
            view.BaseDraggingExited(sender);
        }

        public void DraggingEnded(CefWebView view, INSDraggingInfo sender)
        {
            view.BaseDraggingEnded(sender);
        }
    }

    public class CefWebView : WebView, INSDraggingDestination
    {
        /// <summary>
        /// Copied from DefaultScrollerSize when an instance is created, so changing the static
        /// later only affects views created afterwards.
        /// </summary>
        private NSControlSize scrollerSize = DefaultScrollerSize;
        public static NSControlSize DefaultScrollerSize = NSControlSize.Small;
        /// <summary>
        /// Stored inverted so that the default false means enabled.
        /// </summary>
        private bool disabled = false;
        /// <summary>
        /// Consulted on every drag callback; a null delegate makes them throw, except
        /// PerformDragOperation, which then returns false.
        /// </summary>
        public IDragDropDelegate DragDropDelegate { get; set; } = new DefaultDragDropDelegate();

        /// <summary>
        /// Exported so the Objective-C runtime calls this override, which then defers to
        /// DragDropDelegate.
        /// </summary>
        [Export("prepareForDragOperation:")]
        public bool PrepareForDragOperation(INSDraggingInfo sender)
        {
            return DragDropDelegate.PrepareForDragOperation(this, sender);
        }

        public bool BasePrepareForDragOperation(INSDraggingInfo sender)
        {
            // Sent to SuperHandle so the superclass implementation runs; sending it to Handle
            // would re-enter the exported override and loop back through the delegate.
            return LibObjc.bool_objc_msgSend_IntPtr(SuperHandle, Selector.GetHandle("prepareForDragOperation:"), ((INativeObject)sender).Handle);
        }

        [Export("performDragOperation:")]
        public bool PerformDragOperation(INSDraggingInfo sender)
        {
            // Any exception from the delegate is swallowed and the drop is reported as refused, so
            // no exception propagates into the native drag machinery.
            try
            {
                return DragDropDelegate.PerformDragOperation(this, sender);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool BasePerformDragOperation(INSDraggingInfo sender)
        {
            return LibObjc.bool_objc_msgSend_IntPtr(SuperHandle, Selector.GetHandle("performDragOperation:"), ((INativeObject)sender).Handle);
        }

        [Export("draggingEntered:")]
        public NSDragOperation DraggingEntered(INSDraggingInfo sender)
        {
            return DragDropDelegate.DraggingEntered(this, sender);
        }

        public NSDragOperation BaseDraggingEntered(INSDraggingInfo sender)
        {
            // The native result comes back pointer-sized and is narrowed to 32 bits before the
            // cast.
            return (NSDragOperation)LibObjc.IntPtr_objc_msgSend_IntPtr(SuperHandle, Selector.GetHandle("draggingEntered:"), ((INativeObject)sender).Handle).ToInt32();
        }

        [Export("draggingUpdated:")]
        public NSDragOperation DraggingUpdated(INSDraggingInfo sender)
        {
            return DragDropDelegate.DraggingUpdated(this, sender);
        }

        public NSDragOperation BaseDraggingUpdated(INSDraggingInfo sender)
        {
            return (NSDragOperation)LibObjc.IntPtr_objc_msgSend_IntPtr(SuperHandle, Selector.GetHandle("draggingUpdated:"), ((INativeObject)sender).Handle).ToInt32();
        }

        [Export("draggingExited:")]
        public void DraggingExited(INSDraggingInfo sender)
        {
            DragDropDelegate.DraggingExited(this, sender);
        }

        public void BaseDraggingExited(INSDraggingInfo sender)
        {
            LibObjc.void_objc_msgSend_IntPtr(SuperHandle, Selector.GetHandle("draggingExited:"), ((INativeObject)sender).Handle);
        }

        [Export("draggingEnded:")]
        public void DraggingEnded(INSDraggingInfo sender)
        {
            DragDropDelegate.DraggingEnded(this, sender);
        }

        public void BaseDraggingEnded(INSDraggingInfo sender)
        {
            LibObjc.void_objc_msgSend_IntPtr(SuperHandle, Selector.GetHandle("draggingEnded:"), ((INativeObject)sender).Handle);
        }

        public override bool Editable
        {
            get { return base.Editable; }
            set
            {
                // The focused element is blurred before leaving edit mode, while the view is still
                // editable.
                if (!value && this.Editable)
                    EndEditing();

                // In an editable view, links only act while Shift is held; this is set before
                // editing is switched on.
                if (value)
                {
                    this.Preferences.SetEditableLinkBehavior(WebKitEditableLinkBehavior.OnlyLiveWithShiftKey);
                }

                base.Editable = value;
            }
        }

        /// <summary>
        /// Always true, so a selection stays visible when the view stops being first responder.
        /// </summary>
        public override bool MaintainsInactiveSelection { get { return true; } }

        /// <summary>
        /// True when the whole view is editable or the focused element is a text input or textarea;
        /// the second check runs script on every read.
        /// </summary>
        public virtual bool IsCurrentNodeEditable
        {
            get
            {
                return this.Editable || this.IsCaretInActiveTextArea;
            }
        }

        public virtual bool Enabled
        {
            get
            {
                return !this.disabled;
            }
            set
            {
                // disabled equals value exactly when Enabled is about to change, so repeated sets
                // are no-ops. Starting enabled (disabled false), setting false matches and stores
                // disabled true; setting false again is ignored.
                if (this.disabled == value)
                {
                    this.disabled = !value;
                }
            }
        }

        public virtual void EndEditing()
        {
            // The try block keeps a script error from surfacing when blurring fails.
            var script = "try { var e = document.activeElement; e && e.blur(); } catch (ex) {}";
            this.StringByEvaluatingJavaScriptFromString(script);
        }

        public override NSView HitTest(CoreGraphics.CGPoint p)
        {
            // Returning the view itself instead of a subview routes every click to it while
            // disabled, where the mouse overrides below drop them.
            if (!this.Enabled) return this;
            return base.HitTest(p);
        }

        /// <summary>
        /// Mouse, other-button and scroll events reach WebKit only while enabled.
        /// </summary>
        public override void MouseMoved(NSEvent theEvent)
        {
            if (this.Enabled) base.MouseMoved(theEvent);
        }

        public override void MouseDragged(NSEvent theEvent)
        {
            if (this.Enabled) base.MouseDragged(theEvent);
        }

        public override void MouseDown(NSEvent theEvent)
        {
            if (this.Enabled) base.MouseDown(theEvent);
        }

        public override void MouseUp(NSEvent theEvent)
        {
            if (this.Enabled) base.MouseUp(theEvent);
        }

        public override void OtherMouseDown(NSEvent theEvent)
        {
            if (this.Enabled) base.OtherMouseDown(theEvent);
        }

        public override void OtherMouseUp(NSEvent theEvent)
        {
            if (this.Enabled) base.OtherMouseUp(theEvent);
        }

        public override void ScrollWheel(NSEvent theEvent)
        {
            if (this.Enabled) base.ScrollWheel(theEvent);
        }

        public virtual bool IsCaretInActiveTextArea
        {
            get
            {
                // The value of the script's last expression comes back as a string, and anything
                // other than "true", compared without regard to case, counts as false.
                var script = @"var e = document.activeElement;e && (e.tagName.toLowerCase() == 'input' && e.type == 'text' || e.tagName.toLowerCase() == 'textarea');";
                var result = this.StringByEvaluatingJavaScriptFromString(script);
                return "true".Equals(result, StringComparison.InvariantCultureIgnoreCase);
            }
        }

        /// <summary>
        /// Sets the size for scroller, e.g. vertical and horizontal scrollbar.
        /// </summary>
        public virtual NSControlSize ScrollerSize
        {
            get
            {
                return this.scrollerSize;
            }
            set
            {
                // The view tree is walked only when the size actually changes.
                if (this.scrollerSize != value)
                {
                    this.scrollerSize = value;
                    this.ApplyScrollerSize(this.scrollerSize);
                }
            }
        }

        internal virtual void OnCommittedLoadInternal(WebFrameEventArgs e)
        {
            // Reapplies the stored size after each committed load, using the frame's view or, when
            // the frame or its view is null, the web view itself.
            var view = e.ForFrame?.FrameView ?? (NSView)this;
            view.ApplyScrollerSize(this.scrollerSize);
        }

        /// <summary>
        /// Empty hook for subclasses to override.
        /// </summary>
        internal virtual void OnFinishedLoadingInternal(WebResourceCompletedEventArgs e)
        {
        }

        internal virtual void OnFinishedLoadInternal(WebFrameEventArgs e)
        {
        }
    }

    /// <summary>
    /// Scoped swap of a WebView's editing delegate: the constructor installs the new one and
    /// remembers the old one, and Dispose puts the old one back.
    /// </summary>
    public class EditingDelegateChanger : IDisposable
    {
        private WebView view;
        private NSObject prev;

        public EditingDelegateChanger(WebView webView, NSObject dlg)
        {
            this.view = webView;
            // With a null webView nothing is changed and Dispose returns at once.
            this.prev = webView?.EditingDelegate;
            view?.SetEditingDelegate(dlg);
        }

        public void Dispose()
        {
            // Clearing both fields makes any later Dispose a no-op.
            if (view == null) return;
            view.SetEditingDelegate(prev);
            prev = null;
            view = null;
        }
    }

    public static class WebViewExtensions
    {
        /// <summary>
        /// Timer of the running scroll replay; while it is non-null, further EmulateSmoothScroll
        /// calls return immediately.
        /// </summary>
        private static NSTimer t;
        private static readonly Selector setEditableLinkBehaviorSel = new Selector("setEditableLinkBehavior:");

        public static void SetEditableLinkBehavior(this WebPreferences preferences, WebKitEditableLinkBehavior behavior)
        {
            // The message is sent only if the preferences object responds to it, otherwise nothing
            // happens.
            if (preferences.RespondsToSelector(setEditableLinkBehaviorSel))
            {
                LibObjc.void_objc_msgSend_Int(preferences.Handle, setEditableLinkBehaviorSel.Handle, (int)behavior);
            }
        }

        private static readonly Selector setEditingDelegateSel = new Selector("setEditingDelegate:");

        public static void SetEditingDelegate(this WebView webView, NSObject value)
        {
            // A null delegate is passed as a zero handle.
            var p = value != null ? value.Handle : NativeHandle.Zero;
            LibObjc.void_objc_msgSend_IntPtr(webView.Handle, setEditingDelegateSel.Handle, p);
        }

        private static readonly Selector stopLoadingSel = new Selector("stopLoading:");

        public static void StopLoading(this WebView webView, NSObject sender)
        {
            if (webView.RespondsToSelector(stopLoadingSel))
            {
                // A null sender is passed as a zero pointer.
                LibObjc.void_objc_msgSend_IntPtr(webView.Handle, stopLoadingSel.Handle, sender?.Handle ?? IntPtr.Zero);
            }
        }

        private static readonly Selector addVisitedLinksSel = new Selector("addVisitedLinks:");

        public static void AddVisitedLinks(this WebView webView, NSArray array)
        {
            // Null or empty arrays are skipped before the view is asked whether it supports the
            // message.
            if ((array != null && array.Count > 0) &&  webView.RespondsToSelector(addVisitedLinksSel))
            {
                LibObjc.void_objc_msgSend_IntPtr(webView.Handle, addVisitedLinksSel.Handle, array.Handle);
            }
        }

        public static void ApplyScrollerSize(this NSView view, NSControlSize value)
        {
            // Null views and views without a native handle are skipped.
            if (view == null || view.Handle == IntPtr.Zero) return;

            // Missing scrollers are created before the size is set, so both directions always end
            // up with the requested size.
            if (view is NSScrollView scrollView)
            {
                (scrollView.VerticalScroller ?? (scrollView.VerticalScroller = new NSScroller())).ControlSize = value;
                (scrollView.HorizontalScroller ?? (scrollView.HorizontalScroller = new NSScroller())).ControlSize = value;
            }

            var subViews = view?.Subviews;
            if (subViews != null)
            {
                // Recurses depth-first into every subview, so scroll views nested anywhere below
                // are reached.
                foreach (var subview in subViews)
                {
                    if (subview == null) continue;
                    ApplyScrollerSize(subview, value);
                }
            }
        }

        public static void EmulateSmoothScroll(this WebView view, bool up, double speed = 1)
        {
            if (t != null) return;

            // The mouse position in window coordinates is converted into the view's coordinates
            // and then into its superview's, the space HitTest expects.
            var p = view.Window.MouseLocationOutsideOfEventStream;
            var f = view.ConvertPointFromView(p, null);
            var q = view.ConvertPointToView(f, view.Superview);
            var target = view.HitTest(q);

            // up selects a negative sign for every replayed delta.
            NFloat sgn = up ? -1 : 1;

            // One entry is replayed per timer tick: six steps through the gesture phases, then one
            // momentum start. Deltas are scaled by sgn and speed, so with up true and speed 2 the
            // third event carries -178.
            System.Collections.Generic.List<(NFloat delta, NSEventPhase phase, NSEventPhase momentumPhase)> events =
                new System.Collections.Generic.List<(NFloat delta, NSEventPhase phase, NSEventPhase momentumPhase)>
                    {
                        (1, NSEventPhase.Began, NSEventPhase.None),
                        (27, NSEventPhase.Changed, NSEventPhase.None),
                        (89, NSEventPhase.Changed, NSEventPhase.None),
                        (109, NSEventPhase.Changed, NSEventPhase.None),
                        (92, NSEventPhase.Changed, NSEventPhase.None),
                        (0, NSEventPhase.Ended, NSEventPhase.None),
                        (146, NSEventPhase.None, NSEventPhase.Began)
                    };

            // Without a hit target no timer starts and t stays null.
            if (target != null)
            {
                int i = 0;
                // Fires every 0.01 s: ticks 1 to 7 send the seven events and tick 8 stops the
                // timer, about 80 ms in all.
                t = NSTimer.CreateRepeatingScheduledTimer(0.01, (timer) =>
                {
                    try
                    {
                        if (i < events.Count)
                        {
                            var current = events[i];
                            target.Send(new ScrollWheelEvent(view, 0, sgn * (NFloat)speed * current.delta)
                            {
                                subtype = 1,
                                phase = current.phase,
                                momentumPhase = current.momentumPhase,
                                locationInWindow = p,
                                hasPreciseScrollingDeltas = true
                            });
                        }
                        else
                        {
                            t.Invalidate();
                            t = null;
                        }
                    }
                    catch
                    {
                        // Any exception stops the replay, so the timer does not keep firing.
                        t.Invalidate();
                        t = null;
                    }
                    // Incremented on every tick, including the tick that stops the timer.
                    i++;
                });
            }
        }

        /// <summary>
        /// Dispatches through the window's SendEvent, so the event follows normal window routing;
        /// the view only supplies its window.
        /// </summary>
        static void Send(this NSView view, ScrollWheelEvent e)
        {
            view.Window.SendEvent(e);
        }

        /// <summary>
        /// Walks up the NextResponder chain; a responder counts as its own sub-responder.
        /// </summary>
        public static bool IsSubResponderOf(this NSResponder responder, NSResponder super)
        {
            while (responder != null)
            {
                if (responder == super) return true;
                responder = responder.NextResponder;
            }

            return false;
        }

        /// <summary>
        /// Acts only when the first responder lies inside the view's responder chain. A bare
        /// placeholder replaces the editing delegate while the command runs, and the nested usings
        /// restore the previous delegate before the placeholder is disposed. The result tells
        /// whether the chain handled the selector.
        /// </summary>
        static bool TryPerformEditCommand(this WebView view, Selector selector, NSObject sender)
        {
            var firstResponder = view.Window?.FirstResponder;
            if (firstResponder != null && firstResponder.IsSubResponderOf(view))
            {
                using (var dlg = new NSObject())
                {
                    using (new EditingDelegateChanger(view, dlg))
                    {
                        if (firstResponder.TryToPerformwith(selector, view))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        private static readonly Selector selectAllSel = new Selector("selectAll:");

        /// <summary>
        /// These four return false without doing anything when focus is outside the view.
        /// </summary>
        public static bool SelectAll(this WebView view)
        {
            return view.TryPerformEditCommand(selectAllSel, view);
        }

        private static readonly Selector cutSel = new Selector("cut:");

        public static bool Cut(this WebView view)
        {
            return view.TryPerformEditCommand(cutSel, view);
        }

        private static readonly Selector copySel = new Selector("copy:");

        public static bool Copy(this WebView view)
        {
            return view.TryPerformEditCommand(copySel, view);
        }

        private static readonly Selector pasteSel = new Selector("paste:");

        public static bool Paste(this WebView view)
        {
            return view.TryPerformEditCommand(pasteSel, view);
        }

        /// <summary>
        /// Unlike the bool overloads, these send the selector to the view itself with the caller's
        /// sender, whatever the first responder is, and report no result.
        /// </summary>
        public static void SelectAll(this WebView view, NSObject sender)
        {
            using (var dlg = new NSObject())
            using (new EditingDelegateChanger(view, dlg))
            {
                view.TryToPerformwith(selectAllSel, sender);
            }
        }

        public static void Cut(this WebView view, NSObject sender)
        {
            using (var dlg = new NSObject())
            using (new EditingDelegateChanger(view, dlg))
            {
                view.TryToPerformwith(cutSel, sender);
            }
        }

        public static void Copy(this WebView view, NSObject sender)
        {
            using (var dlg = new NSObject())
            using (new EditingDelegateChanger(view, dlg))
            {
                view.TryToPerformwith(copySel, sender);
            }
        }

        public static void Paste(this WebView view, NSObject sender)
        {
            using (var dlg = new NSObject())
            using (new EditingDelegateChanger(view, dlg))
            {
                view.TryToPerformwith(pasteSel, sender);
            }
        }
    }
}
