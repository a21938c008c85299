/*
 * Tracks one instant-messaging file transfer whose work runs on a BackgroundWorker. The work
 * handler is given either to the constructor or to Start. It reports progress with a
 * FileTransferProgressInfo as user state, whose byte counts are copied here and passed on through
 * ProgressChanged. When the worker finishes, a manual-reset event is signalled and the state
 * becomes Completed or Canceled, raising Completed, Canceled or ErrorOccured. Stop requests
 * cancellation and waits for that event.
 */
using System;
using System.Threading;
using System.ComponentModel;

namespace MailClient.IM
{
	public class IMFileTransfer
	{
		BackgroundWorker worker;

		ManualResetEvent doneEvent;
		bool cancelled = false;

		string name;
		string fileName;
		int size;
		long bytesReceived;
		long totalBytesToReceive;
		FileTransferState state;

		string id;
		FileTransferDirection direction; // Outgoing, Incoming

		public event EventHandler<FileTransferProgressEventArgs> ProgressChanged;

		public event EventHandler<EventArgs> Completed;
		public event EventHandler<EventArgs> Canceled;
		public event EventHandler<EventArgs> ErrorOccured;

		public string Name { get { return name; } }
		public string FileName { get { return fileName; } }
		public int Size { get { return size; } }
		public long BytesReceived { get { return bytesReceived; } }
		public long TotalBytesToReceive { get { return totalBytesToReceive; } }
		public FileTransferState State { get { return state; } }
		public string ID { get { return id; } }
		public FileTransferDirection Direction { get { return direction; } }

		public enum FileTransferState { Starting, Active, Canceled, Completed }

		public IMFileTransfer(string name, string fileName, int size, FileTransferDirection direction)
		{
			this.name = name;
			this.fileName = fileName;
			this.size = size;
			// Each instance gets its own GUID string as its ID.
			this.id = Guid.NewGuid().ToString();
			this.direction = direction;
			this.state = FileTransferState.Starting;
			doneEvent = new ManualResetEvent(false);
		}

		public IMFileTransfer(string name, string fileName, int size, FileTransferDirection direction, DoWorkEventHandler workHandler) : this(name, fileName, size, direction)
		{
			worker = new BackgroundWorker();
			worker.DoWork += workHandler;
			worker.WorkerReportsProgress = true;
			worker.WorkerSupportsCancellation = true;
			worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
			worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
		}

		/// <summary>
		/// Needs the worker built by the constructor that takes a work handler; with the shorter
		/// constructor, worker is still null here.
		/// </summary>
		public void Start()
		{
			worker.RunWorkerAsync();
		}

		/// <summary>
		/// Replaces any earlier worker with a new one wired to this handler and the same progress
		/// and completion handlers, then starts it.
		/// </summary>
		public void Start(DoWorkEventHandler workHandler)
		{
			worker = new BackgroundWorker();
			worker.DoWork += workHandler;
			worker.WorkerReportsProgress = true;
			worker.WorkerSupportsCancellation = true;
			worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
			worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
			worker.RunWorkerAsync();
		}

		public void Stop()
		{
			// Acts only while a worker is running and the done event is not yet set. WaitOne(0)
			// tests the event without blocking.
			if (worker != null && worker.IsBusy && !doneEvent.WaitOne(0, false))
			{
				// The flag is set before CancelAsync so that the completion handler reports
				// Canceled rather than Completed.
				cancelled = true;
				worker.CancelAsync();
				// Waits in 100 ms slices and pumps Windows Forms messages between them. When the
				// worker was started on a UI thread, its completion handler, which sets the event,
				// is delivered through that thread's message loop.
				while (!doneEvent.WaitOne(100, false))
				{
					System.Windows.Forms.Application.DoEvents();
				}
			}
		}

		void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			state = FileTransferState.Active;
			// Following receives the userState object sent with the ProgressChanged.
			FileTransferProgressInfo fileTransferProgressInfo = e.UserState as FileTransferProgressInfo;
			if (fileTransferProgressInfo == null)
			{
				// A progress report whose user state is not a FileTransferProgressInfo throws
				// here.
				throw new ArgumentNullException("e.UserState");
			}
			bytesReceived = fileTransferProgressInfo.BytesReceived;
			totalBytesToReceive = fileTransferProgressInfo.TotalBytesToReceive;
			if (ProgressChanged != null)
			{
				ProgressChanged(this, new FileTransferProgressEventArgs(fileTransferProgressInfo.BytesReceived, fileTransferProgressInfo.TotalBytesToReceive, e.ProgressPercentage, fileTransferProgressInfo.Text, this));
			}
		}

		void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// The event is set before any notification is raised, so a waiting Stop ends whatever
			// the subscribers do.
			doneEvent.Set();
			// An error takes precedence over cancellation. It also leaves the state as Canceled,
			// but raises ErrorOccured instead of Canceled.
			if (e.Error != null)
			{
				state = FileTransferState.Canceled;
				if (ErrorOccured != null)
				{
					ErrorOccured(this, EventArgs.Empty);
				}
			}
			else if (cancelled)
			{
				state = FileTransferState.Canceled;
				if (Canceled != null)
				{
					Canceled(this, EventArgs.Empty);
				}
			}
			else
			{
				state = FileTransferState.Completed;
				// For example, if the last report was 900 of 1000 bytes, BytesReceived becomes
				// 1000.
				bytesReceived = totalBytesToReceive; // Just to ensure we see it as completed if the last event is not triggered by the message.
				if (Completed != null)
				{
					Completed(this, EventArgs.Empty);
				}
			}
		}

		public bool Cancelled
		{
			get
			{
				return cancelled;
			}
		}
	}

	/// <summary>
	/// Event data that carries a reference to the IMFileTransfer concerned.
	/// </summary>
	public class FileTransferEventArgs : EventArgs
	{
		public readonly IMFileTransfer FileTransfer;

		public FileTransferEventArgs(IMFileTransfer fileTransfer)
		{
			this.FileTransfer = fileTransfer;
		}
	}
}
