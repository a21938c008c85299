using System;

namespace MailClient.UI
{
    /// <summary>
    /// Where the parts of the program that work without a window of their own (the accounts'
    /// connections, the sounds) report what the user should see: an action with its detail (a
    /// server's alert, a sound that cannot be played) or an exception. The main window's status
    /// bar listens; the events may be raised on any thread.
    /// </summary>
    public sealed class GUIStatus
    {
        private static readonly GUIStatus instance = new GUIStatus();

        private GUIStatus()
        {
        }

        public static GUIStatus Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// An action was reported: its name and its detail.
        /// </summary>
        public event Action<string, string> ActionAdded;

        /// <summary>
        /// An exception was reported.
        /// </summary>
        public event Action<Exception> ExceptionReported;

        public void AddAction(string name, string detail)
        {
            Action<string, string> handler = ActionAdded;
            if (handler != null)
                handler(name, detail);
        }

        public void ReportException(Exception exception)
        {
            Action<Exception> handler = ExceptionReported;
            if (handler != null)
                handler(exception);
        }
    }
}
