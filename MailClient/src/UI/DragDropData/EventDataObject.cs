/*
 * Lets one or more calendar events be dragged out as .ics files. Each constructor keeps the events
 * in order and registers one file name per event, built from its summary, and DoWork later writes
 * each event's calendar to the entry of Files with the same index. Because events[i] pairs with
 * Files[i], the two lists must keep the same order and length.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using MailClient.Storage.Application.Event;
using System.IO;
using MailClient.Resources;
using MailClient.Resources.UI;
using MailClient.Utils;
using System.Windows.Forms;
using MailClient.iCalendar;
using System.Text;

namespace MailClient.UI.DragDropData
{
	/// <summary>
	/// Drag and drop data object for an event.
	/// </summary>
	public class EventDataObject : ShellDataObject
	{
		private IList<EventItem> events;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="evnt">Event to drag.</param>
		public EventDataObject(EventItem evnt)
		{
			var list = new List<EventItem>();
			list.Add(evnt);
			this.events = list;
			SetFile(evnt.Summary + ".ics");
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="events">Events to drag.</param>
		public EventDataObject(IEnumerable<EventItem> events)
		{
			// The copy fixes the order DoWork uses; the source is enumerated again below for
			// names, in the same order.
			this.events = new List<EventItem>(events);

			var names = new List<string>();
			foreach (var evnt in events)
			{
				names.Add(evnt.Summary + ".ics");
			}

			SetFiles(names.ToArray());
		}

		/// <summary>
		/// Asynchronous event retriever and saver.
		/// </summary>
		/// <param name="sender">Ignored object.</param>
		/// <param name="e">Event arguments.</param>
		protected override void DoWork(object sender, DoWorkEventArgs e)
		{
			// A failure on one event shows an error naming its path, then the loop moves on.
			for (int i = 0; i < events.Count; ++i)
			{
				string path = Files[i];
				try
				{
					var worker = sender as BackgroundWorker;
					// Progress goes from 0 to 100 for each file, so it restarts per event.
					worker.ReportProgress(00);

					using (Stream output = new FileStream(path, FileMode.Create))
					{
						Calendar calendar = events[i].Calendar;
						// The UID is created on the stored calendar before composing, so the
						// written text includes it.
						calendar.GetFirstScheduleComponent().CreateUid();
						using (Stream input = new MemoryStream(Encoding.UTF8.GetBytes(calendar.Compose())))
						{
							// A false result from CopyStream sets Cancel, but later events still
							// run, and a later successful copy resets Cancel to false.
							e.Cancel = !MailClient.Utils.Utils.CopyStream(input, output, worker);
						}
					}

					worker.ReportProgress(100);
				}
				catch (SystemException ex)
				{
					MessageBox.Show(
						String.Format(Schedule_base.ErrorWhenSavingItem, path, ex.Message),
						Schedule_base.Error,
						MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}
	}
}
