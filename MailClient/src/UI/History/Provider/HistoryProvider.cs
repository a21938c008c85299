/*
 * Loads communication or attachment history for one owner on a pool of four BackgroundWorkers that
 * share one queue of providers. SetWork cancels earlier work, queues the providers for the chosen
 * type and starts every idle worker. Each worker run takes one provider and loads it. On
 * completion, the run counts toward progress only if its owner is the current one, and the worker
 * restarts itself while the queue is non-empty. Provider updates are passed on only for the
 * current owner, so late results for an earlier owner are dropped. thisLock guards the owner and
 * event raising, and workProgressLock guards the counters.
 */
using MailClient.Storage.Application;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using MailClient.Collections.Concurrent;
using System.Timers;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Text;
using MailClient.UI.History.Provider.Modules;

namespace MailClient.UI.History.Provider
{
	public class HistoryProvider : IDisposable
	{
		public event EventHandler<CommunicationHistoryUpdatedEventArgs> CommunicationHistoryUpdated;
		public event EventHandler<AttachmentHistoryUpdatedEventArgs> AttachmentHistoryUpdated;
		public event EventHandler<HistoryCompletedEventArgs> WorkCompleted;

		/// <summary>
		/// Each worker is paired with an event that its DoWork run sets when it ends, so a
		/// canceller can wait for it.
		/// </summary>
		private List<KeyValuePair<BackgroundWorker, ManualResetEvent>> workers = null;
		private ConcurrentQueue<BaseHistoryProvider> workQueue = null;

		/// <summary>
		/// Counters are read and written only under workProgressLock, and SetWork resets them for
		/// each owner.
		/// </summary>
		private int workTotal = 0;
		private int workDone = 0;

		/// <summary>
		/// Set once all work is done, so WorkCompleted is raised only once even if more completions
		/// arrive.
		/// </summary>
		private bool workCompleted = false;
		private object workProgressLock = new Object();

		private object thisLock = new Object();

		/// <summary>
		/// The current owner, compared by reference against result owners to drop stale output.
		/// </summary>
		private HistoryOwner owner = null; 
		private IconListManager iconListManager = null;
		private ImageList imageListSmallIcons = null;
		private ImageList imageListLargeIcons = null;

		private bool disposing;

		public HistoryProvider()
		{
			disposing = false;
			this.owner = null;
			this.workTotal = 0;
			this.workDone = 0;
			this.workCompleted = false;
			this.workProgressLock = new object();
			this.thisLock = new object();
			
			this.workQueue = new ConcurrentQueue<BaseHistoryProvider>();
			// Capacity 4 sets the pool size, because the loop fills the list up to its capacity.
			this.workers = new List<KeyValuePair<BackgroundWorker, ManualResetEvent>>(4);
			for (int i = 0; i < this.workers.Capacity; i++)
			{
				BackgroundWorker work = new BackgroundWorker();

				work.WorkerSupportsCancellation = true;

				work.DoWork += new DoWorkEventHandler(worker_getWork);
				work.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_workDone);

				this.workers.Add(new KeyValuePair<BackgroundWorker, ManualResetEvent>(work, new ManualResetEvent(false)));
			}
		}

		/// <summary>
		/// Cancel runs outside thisLock and blocks until busy workers finish their DoWork, so no
		/// old run takes a provider from the new queue.
		/// </summary>
		public void SetWork(HistoryOwner owner, HistoryType type)
		{
			// Vypnu predeslou praci
			this.Cancel();
			
			lock (this.thisLock)
			{
				// Fresh image lists are made for every call: 8-bit small icons and 32x32 32-bit
				// large icons, shared by the attachment providers.
				this.imageListSmallIcons = new ImageList();
				this.imageListSmallIcons.ColorDepth = ColorDepth.Depth8Bit;
				this.imageListSmallIcons.TransparentColor = Color.Transparent;

				this.imageListLargeIcons = new ImageList();
				this.imageListLargeIcons.ColorDepth = ColorDepth.Depth32Bit;
				this.imageListLargeIcons.TransparentColor = Color.Transparent;
				this.imageListLargeIcons.ImageSize = new Size(32, 32);

				this.iconListManager = new IconListManager(imageListSmallIcons, imageListLargeIcons);

				this.owner = owner;

				// With no owner there is nothing to load: Progress reports 1 and WorkCompleted is
				// raised at once with a null owner.
				if (owner == null)
				{
					lock (this.workProgressLock)
					{
						this.workTotal = 0;
						this.workDone = 0;
						this.workCompleted = true;
					}

					this.OnWorkCompleted(new HistoryCompletedEventArgs(owner));
				}
				else
				{
					List<BaseHistoryProvider> providers = new List<BaseHistoryProvider>();

					switch (type)
					{
						case HistoryType.Communication:
							foreach (BaseHistoryProvider p in EmailHistoryProvider.GetProviders(owner))
							{
								providers.Add(p);
							}

							foreach (BaseHistoryProvider p in IMHistoryProvider.GetProviders(owner))
							{
								providers.Add(p);
							}

							foreach (BaseHistoryProvider p in SkypeCallsProvider.GetProviders(owner))
							{
								providers.Add(p);
							}

							foreach (BaseHistoryProvider p in SkypeChatProvider.GetProviders(owner))
							{
								providers.Add(p);
							}

							break;

						case HistoryType.Attachment:
							foreach (BaseHistoryProvider p in EmailWithAttachmentHistoryProvider.GetProviders(owner, iconListManager, imageListSmallIcons, imageListLargeIcons))
							{
								providers.Add(p);
							}
							break;
					}

					// Totals are set before any provider is queued, so an early completion is
					// counted against the new total.
					lock (this.workProgressLock)
					{
						this.workTotal = providers.Count;
						this.workDone = 0;
						this.workCompleted = false;
					}

					// Handlers are attached before enqueueing so that updates raised during Load
					// reach this class.
					foreach (BaseHistoryProvider provider in providers)
					{
						provider.AttachmentHistoryUpdated += new EventHandler<AttachmentHistoryUpdatedEventArgs>(provider_AttachmentHistoryUpdated);
						provider.CommunicationHistoryUpdated += new EventHandler<CommunicationHistoryUpdatedEventArgs>(provider_CommunicationHistoryUpdated);
						this.workQueue.Enqueue(provider);
					}

					foreach (var item in this.workers)
					{
						this.tryRunWorker(item);
					}
				}
			}
		}

		/// <summary>
		/// Clears the queue first so no worker takes another provider, then cancels each busy
		/// worker and waits for it; the counters are left as they are.
		/// </summary>
		public void Cancel()
		{
			this.workQueue.Clear();

			foreach (var item in this.workers)
			{
				this.tryCancelWorker(item);
			}
		}

		#region Work
		/// <summary>
		/// Loads one provider per run; an empty queue ends the run with a null result.
		/// </summary>
		private void worker_getWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				BackgroundWorker work = (BackgroundWorker)sender;
				BaseHistoryProvider provider = null;

				// Vraci prazdny vysledek
				if (work.CancellationPending)
				{
					e.Cancel = true;
					return;
				}

				if (!this.workQueue.TryDequeue(out provider))
					return;

				e.Result = provider.Load((BackgroundWorker)sender, e);

			}
			finally
			{
				((ManualResetEvent)e.Argument).Set();
			}
		}

		/// <summary>
		/// For example, with workTotal 3, the third completion whose owner matches makes workDone
		/// 3; workCompleted flips to true and WorkCompleted is raised.
		/// </summary>
		private void worker_workDone(object sender, RunWorkerCompletedEventArgs e)
		{
			BackgroundWorker work = (BackgroundWorker)sender;
			HistoryOwner owner = null;

			// A cancelled or failed run's Result is never read, because reading it then throws. A
			// failed run that was not cancelled was the current owner's, so it still counts.
			if (!work.CancellationPending && !e.Cancelled)
			{
				owner = (e.Error != null) ? this.owner : (e.Result as HistoryOwner);
			}

			lock (thisLock)
			{
				bool completed = false;

				lock (workProgressLock)
				{
					// Vypnu nepotrebne vysledky
					if ((object)owner == this.owner)
						this.workDone++;

					// Protoze RunWorkerCompleted muze probehnout vic jak jednou, zaridim toto:
					// Zjistim jestli jsem prave nastavil workCompleted na true (poprve)
					// Pokud ne, dal uz se nic nezpracovava
					if (!this.workCompleted && (this.workDone == this.workTotal))
					{
						this.workCompleted = true;
						completed = true;
					}

					// WorkCompleted handlers run while both locks are held.
					if (completed)
						this.OnWorkCompleted(new HistoryCompletedEventArgs(owner));
				}
			} // Monitor unlock thisLock

			// Spustim dalsi
			if (this.workQueue.Count > 0)
			{
				// Only the worker that just finished is restarted; the others restart from their
				// own completions.
				foreach (var item in this.workers)
				{
					// Puvodni thread je zase handler
					if (item.Key == work)
					{
						this.tryRunWorker(item);
						break;
					}
				}
			}
		}
		#endregion

		#region Handlers
		/// <summary>
		/// Forwards an update only if its result belongs to the current owner.
		/// </summary>
		private void provider_CommunicationHistoryUpdated(object sender, CommunicationHistoryUpdatedEventArgs e)
		{
			lock (thisLock)
			{
				// Vypnu nepotrebne zpravy
				if ((object)e.Result.Owner == owner)
					this.OnCommunicationHistoryUpdated(e);
			}
		}

		/// <summary>
		/// Same owner filter as for communication updates.
		/// </summary>
		private void provider_AttachmentHistoryUpdated(object sender, AttachmentHistoryUpdatedEventArgs e)
		{
			lock (thisLock)
			{
				// Vypnu nepotrebne zpravy
				if ((object)e.Result.Owner == owner)
					this.OnAttachmentHistoryUpdated(e);
			}
		}

		#endregion

		#region On*
		public void OnCommunicationHistoryUpdated(CommunicationHistoryUpdatedEventArgs e)
		{
			if (this.CommunicationHistoryUpdated != null)
			{
				this.CommunicationHistoryUpdated(this, e);
			}
		}

		public void OnAttachmentHistoryUpdated(AttachmentHistoryUpdatedEventArgs e)
		{
			if (this.AttachmentHistoryUpdated != null)
			{
				this.AttachmentHistoryUpdated(this, e);
			}
		}

		public void OnWorkCompleted(HistoryCompletedEventArgs e)
		{
			if (this.WorkCompleted != null)
			{
				this.WorkCompleted(this, e);
			}
		}

		#endregion

		/// <summary>
		/// The fraction of providers finished, e.g. 3 done of 4 gives 0.75; no work reports 1.
		/// </summary>
		public float Progress
		{
			get
			{
				lock (this.workProgressLock)
				{
					if (this.workTotal == 0)
						return 1;

					return ((float)this.workDone / this.workTotal);
				}
			}
		}

		/// <summary>
		/// The lock on the worker makes the IsBusy check and the start one step, since
		/// RunWorkerAsync throws on a busy worker. The event is reset first so a cancel waits for
		/// this run.
		/// </summary>
		private void tryRunWorker(KeyValuePair<BackgroundWorker, ManualResetEvent> worker)
		{
			lock (worker.Key)
			{
				if (!worker.Key.IsBusy)
				{
					worker.Value.Reset();
					worker.Key.RunWorkerAsync(worker.Value);
				}
			}
		}

		/// <summary>
		/// WaitOne blocks until the worker's DoWork finally block sets the event.
		/// </summary>
		private void tryCancelWorker(KeyValuePair<BackgroundWorker, ManualResetEvent> worker)
		{
			lock (worker.Key)
			{
				if (worker.Key.IsBusy && !worker.Key.CancellationPending)
				{
					worker.Key.CancelAsync();
					worker.Value.WaitOne();
				}
			}
		}

		// Nutno volat synchronne
		public void Dispose()
		{
			// The flag makes repeat calls do nothing after the events are closed.
			if (!disposing)
			{
				disposing = true;

				Cancel();

				foreach (var item in this.workers)
				{
					item.Value.Close();
				}
			}
		}
	}
}
