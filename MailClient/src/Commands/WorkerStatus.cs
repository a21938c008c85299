using System;
using System.Diagnostics;
using System.Threading;
using MailClient.Accounts;

namespace MailClient.Commands
{
    /// <summary>
    /// The progress of the commands a worker thread runs for an account: a caption, a detail line
    /// and a progress value. Each change raises StatusChanged, each reported error
    /// ExceptionReported, so the status bar can show them.
    /// </summary>
    public class WorkerStatus
    {
        [ThreadStatic]
        private static WorkerStatus threadInstance;

        private readonly IAccount account;
        private string caption;
        private string detail;
        private int progress;
        private int progressMaximum;

        /// <summary>
        /// Raised after any of Caption, Detail, Progress or ProgressMaximum changed; the sender is
        /// the WorkerStatus. It runs on the worker thread.
        /// </summary>
        public static event EventHandler StatusChanged;

        /// <summary>
        /// Raised on the worker thread for each error a command reports; the sender is the
        /// WorkerStatus.
        /// </summary>
        public static event ThreadExceptionEventHandler ExceptionReported;

        public WorkerStatus(IAccount account)
        {
            this.account = account;
        }

        /// <summary>
        /// The status bound to the calling thread by AssociateThread, or null.
        /// </summary>
        public static WorkerStatus ThreadInstance
        {
            get { return threadInstance; }
        }

        public IAccount Account
        {
            get { return account; }
        }

        public string Caption
        {
            get { return caption; }
            set
            {
                caption = value;
                onStatusChanged();
            }
        }

        public string Detail
        {
            get { return detail; }
            set
            {
                detail = value;
                onStatusChanged();
            }
        }

        public int Progress
        {
            get { return progress; }
            set
            {
                progress = value;
                onStatusChanged();
            }
        }

        public int ProgressMaximum
        {
            get { return progressMaximum; }
            set
            {
                progressMaximum = value;
                onStatusChanged();
            }
        }

        /// <summary>
        /// Binds this status to the calling thread, so code deep in a command can find it through
        /// ThreadInstance.
        /// </summary>
        public void AssociateThread()
        {
            threadInstance = this;
        }

        /// <summary>
        /// Sets the caption and the detail with one notification.
        /// </summary>
        public void UpdateStatus(string caption, string detail)
        {
            this.caption = caption;
            this.detail = detail;
            onStatusChanged();
        }

        public void ReportException(Exception exception)
        {
            Trace.WriteLine(exception.ToString(), "WorkerStatus");
            ThreadExceptionEventHandler handler = ExceptionReported;
            if (handler != null)
            {
                handler(this, new ThreadExceptionEventArgs(exception));
            }
        }

        private void onStatusChanged()
        {
            EventHandler handler = StatusChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
