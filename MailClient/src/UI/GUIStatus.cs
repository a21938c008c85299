using System;
using System.Threading;

namespace MailClient.UI
{
    /// <summary>
    /// What background work reports to the user besides a command's own progress: an action (a
    /// caption and its text, such as a server alert) and an exception. The main window's status
    /// bar shows both.
    /// </summary>
    public class GUIStatus
    {
        private static readonly GUIStatus instance = new GUIStatus();

        public static GUIStatus Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Raised on the reporting thread with the caption and the text.
        /// </summary>
        public event Action<string, string> ActionAdded;

        /// <summary>
        /// Raised on the reporting thread.
        /// </summary>
        public event ThreadExceptionEventHandler ExceptionReported;

        private GUIStatus()
        {
        }

        public void AddAction(string caption, string text)
        {
            Action<string, string> handler = ActionAdded;
            if (handler != null)
                handler(caption, text);
        }

        public void ReportException(Exception exception)
        {
            ThreadExceptionEventHandler handler = ExceptionReported;
            if (handler != null)
                handler(this, new ThreadExceptionEventArgs(exception));
        }
    }
}
