/*
 * Represents a named IMAP command with its parameters, a tag and a completion signal. The command
 * is later completed through Finish, which stores the response, runs the optional callback and
 * sets the ManualResetEvent. Threads blocked on CompletionEvent can then continue and read
 * Response.
 */
using System;
using System.Threading;
using System.Runtime.CompilerServices;

namespace MailClient.Imap.Base
{
    public class Command : IDisposable
    {
        public delegate void CallbackProc(Command command);

        private string name;
        private object[] parameters;
        private ManualResetEvent completionEvent;
        private CallbackProc callback;

        private string tag;
        private BasicResponse response;

        public string Name
        {
            get { return name; }
        }
        public object[] Parameters
        {
            get { return parameters; }
        }
        public ManualResetEvent CompletionEvent
        {
            get { return completionEvent; }
        }
        public CallbackProc Callback
        {
            get { return callback; }
        }
        public string Tag
        {
            get { return tag; }
            set { tag = value; }
        }
        public BasicResponse Response
        {
            get { return response; }
        }

        /// <summary>
        /// The completion event starts unsignalled; only Finish sets it.
        /// </summary>
        public Command(string name, params object[] parameters)
        {
            this.name = name;
            this.parameters = parameters;
            this.completionEvent = new ManualResetEvent(false);
        }

        public Command(string name, CallbackProc callback, params object[] parameters)
            : this(name, parameters)
        {
            this.callback = callback;

            // This overload disposes every disposable parameter once the command finishes and
            // suppresses finalization.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only instances built without a callback reach this finalizer, because the callback
        /// constructor suppresses finalization.
        /// </summary>
        ~Command()
        {
            Dispose();
        }

        public void Dispose()
        {
            completionEvent.Close();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The event is set in the finally block, so waiters are released even when the callback
        /// throws. Parameter disposal comes only after the event has been set.
        /// </summary>
        public void Finish(BasicResponse response)
        {
            try
            {
                this.response = response;

                if (callback != null)
                    callback(this);

            }
            finally
            {
                completionEvent.Set();

                if (callback != null)
                {
                    foreach (object parameter in this.parameters)
                    {
                        IDisposable disposable = parameter as IDisposable;
                        if (disposable != null)
                            disposable.Dispose();
                    }
                }
            }
        }
    }
}
