using System;
using System.Threading;
using System.Windows.Forms;
using MailClient.UI;

namespace MailClient.UI
{
    /// <summary>
    /// Provides easier marshaling of calls to methods of UI objects.
    /// </summary>
    public static class Marshaling
    {
        /// <summary>
        /// Return type for the wrapper lambdas, so a skipped call can hand back null as a normal
        /// result.
        /// </summary>
        public delegate object InvokeMethod();

        ///> <summary>
        ///> Holds marshaler control instance.
        ///> </summary>
        private static MarshalingControl marshalingControl;

        ///> <summary>
        ///> Initializes marshaler control instance.
        ///> </summary>
        public static void Initialize()
        {
            // Must run on the interface thread before any Safe call, because the handle created
            // here ties every later marshaled call to the creating thread; calling a Safe method
            // before this throws a null reference.
            marshalingControl = new MarshalingControl();
       }

        ///> <summary>
        ///> Provides asynchronous marshaling of method calls on controls.
        ///> </summary>
        ///> <param name="control">Control to which method call is marshaled.</param>
        ///> <param name="method">Method to call.</param>
        ///> <param name="parameters">Method parameters.</param>
        ///> <returns>Invoke asynchronous result.</returns>
        ///> <exception cref="ArgumentNullException">If control is null.</exception>
        public static IAsyncResult SafeBeginInvoke(this Control control,
            Delegate method, params object[] parameters)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            // if invoke is required we just need to marshal the method to correct UI thread
            if (marshalingControl.InvokeRequired)
            {
                // The wrapper rechecks the control and shutdown state when it runs on the
                // interface thread, since the control may be disposed between queuing and
                // execution; a skipped call yields null.
                return marshalingControl.BeginInvoke(
                    new InvokeMethod(() => !control.IsDisposed && !Program.ShuttingDown ?
                        method.DynamicInvoke(parameters) : null));
            }

            // otherwise just call method directly
            return new CompletedAsyncResult(method.DynamicInvoke(parameters));
        }

        ///> <summary>
        ///> Provides synchronous marshaling of method calls on controls.
        ///> </summary>
        ///> <param name="control">Control to which method call is marshaled.</param>
        ///> <param name="method">Method to call.</param>
        ///> <param name="parameters">Method parameters.</param>
        ///> <returns>Return value from invoked method.</returns>
        ///> <exception cref="ArgumentNullException">If control is null.</exception>
        public static object SafeInvoke(this Control control, Delegate method,
            params object[] parameters)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            // if invoke is required we just need to marshal the method to correct UI thread
            if (marshalingControl.InvokeRequired)
            {
                // Blocks the calling thread until the interface thread runs the wrapper; a
                // disposed control or shutdown gives null rather than an exception.
                return marshalingControl.Invoke(
                    new InvokeMethod(() => !control.IsDisposed && !Program.ShuttingDown ?
                        method.DynamicInvoke(parameters) : null));
            }

            // otherwise just call method directly
            return method.DynamicInvoke(parameters);
        }

        ///> <summary>
        ///> Ends asynchronous marshaling of method calls on controls.
        ///> </summary>
        ///> <param name="control">Control to which method call is marshaled.</param>
        ///> <param name="asyncResult">Asynchronous result.</param>
        ///> <returns>Return value from invoked method.</returns>
        ///> <exception cref="ArgumentNullException">If asyncResult is null.</exception>
        public static object EndSafeInvoke(this Control control, IAsyncResult asyncResult)
        {
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }

            // if async result is synchronous result just return it
            if (asyncResult is CompletedAsyncResult)
            {
                // Calls that already ran directly never reached the marshaling control, so their
                // result must come from the wrapper and not from EndInvoke.
                return ((CompletedAsyncResult)asyncResult).Result;
            }

            // Only results returned by marshalingControl.BeginInvoke may reach here; other async
            // results are not accepted by EndInvoke.
            return marshalingControl.EndInvoke(asyncResult);
        }

        ///> <summary>
        ///> Represents control which serves as a marshaling agent on UI thread.
        ///> </summary>
        ///> <notes>
        ///> We need a control that allows TopLevel support. To avoid the creation
        ///> of another form, we use a hidden control which has a specific parent.
        ///>
        ///> If you create a form explicitly on Windows, you need to set its parent correctly.
        ///> If you dont do so then the form will have its owner parameter set to Null. This
        ///> requires that you set TopLevel to true to create the underlying window.
        ///> As a result you may end up with a window in the taskbar.
        ///>
        ///> Here is a workaround, so that you can create the window explicitly.
        ///> You need to set it as visible with TopLevel true and Visible false. This causes
        ///> the form to be correctly parented and so it won't appear in the taskbar.
        ///> </notes>
        internal sealed class MarshalingControl : Control
        {
            /// <summary>
            /// Initializes a new instance of the MarshalingControl class.
            /// </summary>
            internal MarshalingControl()
            {
                // Hidden and top level before the handle exists, so the window is created without
                // showing and without a taskbar entry.
                Visible = false;
                SetTopLevel(true);
                CreateControl();
                // The handle must exist now so InvokeRequired and BeginInvoke work on other
                // threads before anything else touches the control.
                CreateHandle();
            }

            /// <summary>
            /// Sets up creation parameters.
            /// </summary>
            protected override CreateParams CreateParams
            {
                get
                {
                    var createParams = base.CreateParams;

                    if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    {
                        // On NT platforms, a parent of -3 makes this a message-only window, which
                        // never shows and only receives posted messages.
                        createParams.Parent = new IntPtr(-3);
                    }

                    return createParams;
                }
            }

            /// <summary>
            /// Performs control layout.
            /// </summary>
            /// <param name="levent">Event args.</param>
            protected override void OnLayout(LayoutEventArgs levent)
            {
                // no-op is the best
            }
            
            /// <summary>
            /// Ignored for the same reason as layout: the control is never shown, so size changes
            /// need no work.
            /// </summary>
            protected override void OnSizeChanged(EventArgs e)
            {
                // no-op
            }
        }

        /// <summary>
        /// Result for calls that ran inline on the interface thread, so callers can treat both
        /// paths through EndSafeInvoke the same way.
        /// </summary>
        internal class CompletedAsyncResult : IAsyncResult
        {
            private static WaitHandle asyncWaitHandle;
            private object result;

            public CompletedAsyncResult(object result)
            {
                this.result = result;
            }

            public object Result
            {
                get
                {
                    return this.result;
                }
            }

            public object AsyncState
            {
                get
                {
                    return null;
                }
            }

            public WaitHandle AsyncWaitHandle
            {
                get
                {
                    if (asyncWaitHandle == null)
                    {
                        // One signaled event shared by every instance, because a completed result
                        // never needs to wait; two threads racing here may each create one.
                        asyncWaitHandle = new ManualResetEvent(true);
                    }

                    return asyncWaitHandle;
                }
            }

            public bool CompletedSynchronously
            {
                get
                {
                    return true;
                }
            }

            public bool IsCompleted
            {
                get
                {
                    return true;
                }
            }
        }
    }
}
