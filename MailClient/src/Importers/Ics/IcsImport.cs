/*
 * Imports calendar events from one or more local or HTTP(S) iCalendar sources into a folder,
 * running as a BackgroundWorker job. ImportDataWorker walks the semicolon-separated list and calls
 * ImportFile for each source, repeating a source when the user picks Retry and stopping on Abort.
 * ImportFile gets a stream from getStream; for URLs that method starts an async download and
 * blocks on downloadCompleted until the completion handler fills tempString or downloadError. The
 * parsed calendar is added in two passes: recurring masters first, then overridden occurrences
 * linked to them by UID. Progress within a source is a 0..1 fraction mapped to a percent and
 * reported only when it or the message changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using MailClient.iCalendar;
using MailClient.Schedule.Event;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Event;

namespace MailClient.Importers.Ics
{
	internal class IcsImport : IImporterJob
	{
		#region Members

		/// <summary>
		/// Set by ImportDataWorker. Every report call and the download progress handler use it, so
		/// no progress method may run before the worker starts.
		/// </summary>
		private BackgroundWorker worker;

		private int itemsDone = 0;
		private int itemsTodo = 0;
		/// <summary>
		/// Fraction of the current source that is done: roughly 0 to 0.25 for the download, 0.25
		/// for reading, and 0.5 to 1.0 across the two import passes.
		/// </summary>
		private float progressDone = 0;
		private string progressAction;
		private string progressFile;

		/// <summary>
		/// Signalled by the download completion handler so that getStream can block the worker
		/// thread until the async download ends.
		/// </summary>
		private AutoResetEvent downloadCompleted;
		/// <summary>
		/// Downloaded text of the current URL. It is reset to empty on each call, so a cancelled
		/// download leaves an empty stream.
		/// </summary>
		private string tempString;
		/// <summary>
		/// Failure captured by the completion handler. ImportFile turns it into a WebException and
		/// clears it so the next source starts clean.
		/// </summary>
		private System.Exception downloadError;

		private int actualPercent;
		private string actualMessage;
		/// <summary>
		/// These dirty flags let reportProgress skip reports that would repeat the last percent or
		/// message.
		/// </summary>
		private Boolean changedPercent;
		private Boolean changedMessage;

		private Folder destinationFolder;

		private string[] files;

		#endregion

		#region Constructor

		public IcsImport(string path, Folder destinationFolder)
		{
			// Empty entries are dropped, so "a.ics;;b.ics" yields two sources and a trailing
			// semicolon adds none.
			this.files = path.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries);
			this.destinationFolder = destinationFolder;
		}

		#endregion

		#region Progress

		protected void initProgress(int items)
		{
			this.itemsTodo = items;
			this.itemsDone = 0;
		}

		protected void setProgressFile(string file, string action, int itemIndex)
		{
			this.itemsDone = itemIndex;
			this.progressAction = action;
			this.progressFile = file;
			this.progressDone = 0f;
			this.updateProgress();
			this.updateProgressMessage();
			this.reportProgress();
		}

		protected void setProgressAction(string action, float progress)
		{
			this.progressAction = action;
			this.progressDone = progress;
			this.updateProgress();
			this.updateProgressMessage();
			this.reportProgress();
		}

		protected void setProgress(float progress)
		{
			this.progressDone = progress;
			this.updateProgress();
			this.reportProgress();
		}

		protected void updateProgress()
		{
			// Truncates, then clamps to 0..100; for example, 0.5625 gives 56. A value equal to the
			// stored percent leaves changedPercent unset.
			var percent = (int)(this.progressDone * 100);
			if (percent < 0)
				percent = 0;
			else if (percent > 100)
				percent = 100;
			if (percent != this.actualPercent)
			{
				this.actualPercent = percent;
				this.changedPercent = true;
			}
		}

		protected void updateProgressMessage()
		{
			// itemsDone is zero-based, so the first source is shown as 1 of itemsTodo.
			this.actualMessage = String.Format(Resources.Importers.Ics.ActionMessage, this.progressFile,
				this.progressAction, this.itemsDone + 1, this.itemsTodo);
			this.changedMessage = true;
		}

		protected void reportProgress()
		{
			// A message change sends percent and text together, and a percent-only change sends
			// just the number. With neither flag set, nothing is reported.
			if (this.changedMessage)
			{
				this.worker.ReportProgress(this.actualPercent, this.actualMessage);
				this.changedPercent = false;
				this.changedMessage = false;
			}
			else if (this.changedPercent)
			{
				this.worker.ReportProgress(this.actualPercent);
				this.changedPercent = false;
			}
		}

		#endregion

		#region worker

		public void ImportDataWorker(Object sender, DoWorkEventArgs e)
		{
			this.worker = sender as BackgroundWorker;

			Utils.CultureChanger.Instance.AddThread(Thread.CurrentThread);

			this.initProgress(this.files.Length);

			// Created before the first source because getStream waits on it. An AutoResetEvent
			// resets after each wait, so each download needs its own Set.
			this.downloadCompleted = new AutoResetEvent(false);

			var i = 0;
			DialogResult result = DialogResult.None;
			// Retry keeps i on the same source; OK, Ignore and None move on. Abort, which is also
			// returned on cancellation, ends the loop.
			while (i < this.files.Length && result != DialogResult.Abort && result != DialogResult.No)
			{
				var file = this.files[i];
				this.setProgressFile(file, Resources.Importers.Ics.ActionGet, i);
				result = this.ImportFile(this.worker, file, this.destinationFolder, i + 1 < this.files.Length);
				// if user wants to retry we must not increase i
				if (result != DialogResult.Retry)
					i++;
			}
			// Sent even after an abort or cancellation, so the caller always sees a final report.
			this.worker.ReportProgress(100, Resources.UI.Forms.Completed);
		}

		private DialogResult ImportFile(BackgroundWorker worker, string file, Folder folder, Boolean hasNextFile)
		{
			// Recurring master events keyed by UID, filled in the first pass and looked up in the
			// second.
			var eventds = new Dictionary<string, EventItem>();
			Calendar cal;
			var result = DialogResult.None;
			var fileSize = 1L;
			try
			{
				int componentCount;
				using (var stream = this.getStream(file, out fileSize))
				{
					// Checked after getStream because a cancelled download returns an empty stream
					// rather than throwing.
					if (worker.CancellationPending)
					{
						return DialogResult.Abort;
					}

					if (this.downloadError != null)
					{
						// Some WebExceptions store the actual exeption in a inner exception, eg if the inner exception
						// is UnauthorizedAccessException we want to show the user this message and otherwise show him
						// the message from the WebException
						string message;
						if (this.downloadError.InnerException != null)
							message = this.downloadError.InnerException.Message;
						else
							message = this.downloadError.Message;
						// Cleared before throwing so the error does not reappear for the next
						// source or a retry.
						this.downloadError = null;
						throw new WebException(message);
					}

					// Read Ics-File
					this.setProgressAction(Resources.Importers.Ics.ActionRead, 0.25f);
					cal = new Calendar(stream);

					var containsEvent = false;
					var containsTask = false;

					// Scanning stops once both kinds are found, since the folder checks below need
					// only these two flags.
					foreach (var sc in cal.ScheduleComponents)
					{
						if (sc is Event)
							containsEvent = true;
						else if (sc is Task)
							containsTask = true;

						if (containsEvent)
							if (containsTask)
								break;
					}

					if (containsEvent && (folder.Type & FolderType.Event) == 0)
					{
						// User tries to import events to a task-only folder.

						MessageBox.Show(
							String.Format(Resources.Importers.Ics.CannotImportFileEvent, Path.GetFileName(file),
								folder.DisplayName), Resources.UI.Forms.ErrorTitle, MessageBoxButtons.OK);
						// result is still None here, so the worker loop moves on to the next
						// source.
						return result;
					}

					if (containsTask && (folder.Type & FolderType.Task) == 0)
					{
						// User tries to import tasks to a event-only folder

						MessageBox.Show(
							String.Format(Resources.Importers.Ics.CannotImportFileTask, Path.GetFileName(file),
								folder.DisplayName), Resources.UI.Forms.ErrorTitle, MessageBoxButtons.OK);
						return result;
					}

					componentCount = cal.Components.Count;

					// Import Appointments
					// Commit them
					this.setProgressAction(Resources.Importers.Ics.ActionImport, 0.50f);
					var n = 0;
					// Progress runs from 0.5 to 0.75 in this pass and continues with the same n to
					// near 1.0 in the next. With 4 components the steps are 0.5, 0.5625, 0.625,
					// 0.6875, then 0.75 to 0.9375. An empty calendar skips both loops, so a
					// componentCount of 0 is never divided by.
					foreach (iCalendar.Component ev in cal.Components)
					{
						// Events already added stay in the folder when the import is cancelled or
						// fails part way.
						if (worker.CancellationPending)
							return DialogResult.Abort;

						this.setProgress((float)(0.5 + 0.25 * (n++) / componentCount));

						if (ev is Event)
						{
							// Overridden occurrences are deferred to the second pass, since their
							// master may appear later in the file.
							if (ev.Properties.Contains("RECURRENCE-ID"))
								continue;

							var ev2 = ev as Event;

							var evi = new EventItem(new EventComposer(cal, ev2, null), null, null);
							folder.EventItems.Add(evi);

							// remember the events with recurrence for updating
							// occurences of recurrence events
							if (ev.Properties.Contains("RRULE"))
							{
								// Only masters with both RRULE and a UID are kept; a later master
								// with the same UID replaces the earlier entry.
								if (ev2.Uid != null)
									eventds[ev2.Uid] = evi;
							}
						}
					}

					foreach (iCalendar.Component ev in cal.Components)
					{
						if (worker.CancellationPending)
							return DialogResult.Abort;

						this.setProgress((float)(0.5 + 0.25 * (n++) / componentCount));

						if (ev is Event)
						{
							if (!ev.Properties.Contains("RECURRENCE-ID"))
								continue;

							var ev2 = ev as Event;

							EventItem ed = null;

							IEvent newUpdatedEventItem;

							// search for recurrence event for updating the occurence
							// if not found, add as single occurence.
							if (ev2.Uid != null && eventds.TryGetValue(ev2.Uid, out ed))
							{
								newUpdatedEventItem = new EventComposer(cal, ev2, ed);
							}
							else
							{
								ev2.RecurrenceId = DateTime.MinValue;
								newUpdatedEventItem = new EventComposer(cal, ev2, null);
							}

							folder.EventItems.Add(new EventItem(newUpdatedEventItem, null, null));
						}
					}
				}
			}
			catch (NotSupportedException e)
			{
				// Unsupported content and format errors offer only OK, so the worker goes on to
				// the next source.
				result = MessageBox.Show(
					String.Format(Resources.Importers.Ics.ErrorNotSupported, file, e.Message), "",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			catch (WebException e)
			{
				// Network, missing-file and other IO errors offer Abort, Retry or Ignore, and the
				// choice drives the worker loop.
				result = MessageBox.Show(String.Format(Resources.Importers.Ics.ErrorWebFile, file, e.Message), "",
					MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Error);
			}
			catch (FileNotFoundException)
			{
				// FileNotFoundException derives from IOException, so its handler must come before
				// the general IO one.
				result = MessageBox.Show(String.Format(Resources.Importers.Ics.ErrorFileNotFound, file), "",
					MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Error);
			}
			catch (IOException e)
			{
				result = MessageBox.Show(String.Format(Resources.Importers.Ics.ErrorIO, file, e.Message), "",
					MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Error);
			}
			catch (FormatException e)
			{
				result = MessageBox.Show(String.Format(Resources.Importers.Ics.ErrorImportingFile, file, e.Message), "",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			return result;
		}

		public String Name
		{
			get { return Resources.Importers.Ics.Importing; }
		}

		private Stream getStream(string file, out long fileSize)
		{
			this.tempString = "";

			if (Regex.IsMatch(file, @"^http(s)?://"))
			{
				using (var client = new WebClient())
				{ 
					client.DownloadProgressChanged +=
						this.client_DownloadProgressChanged;
					client.DownloadStringCompleted += this.client_DownloadStringCompleted;

					client.DownloadStringAsync(new Uri(file));
					// Blocks the worker thread until the completion handler sets the event,
					// including after a failure or cancellation.
					this.downloadCompleted.WaitOne();
				}

				fileSize = this.tempString.Length;

				// The downloaded string is re-encoded as UTF-8 so the calendar parser reads it
				// from a stream, as it would a local file.
				return new MemoryStream(Encoding.UTF8.GetBytes(this.tempString));
			}
			var fs = System.IO.File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read);
			fileSize = file.Length;
			return fs;
		}

		private void client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			try
			{
				if (e.Cancelled)
					return;
				// Reading Result after a failed download throws a TargetInvocationException that
				// wraps the cause, and it is stored for ImportFile.
				this.tempString = e.Result;
			}
			catch (TargetInvocationException exc)
			{
				this.downloadError = exc;
			}
			finally
			{
				// Set in finally so getStream is released on success, error and cancellation
				// alike.
				this.downloadCompleted.Set();
			}
		}

		private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			// Maps the download percent onto the first quarter of the source's progress; for
			// example, 60 percent downloaded gives 0.15, shown as 15.
			this.setProgress((float)(0.25 * e.ProgressPercentage / 100.0));
			// Cancelling makes the completion handler return without a result, which leaves
			// tempString empty.
			if (this.worker.CancellationPending)
			{
				// Cancel DownloadStringAsync
				(sender as WebClient).CancelAsync();
			}
		}

		#endregion
	}
}
