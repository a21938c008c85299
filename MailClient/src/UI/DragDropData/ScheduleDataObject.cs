/*
 * Drag-and-drop payload that exports schedule objects as iCalendar files. Through ShellDataObject,
 * the constructors register one target file per object in its temp directory, named from the
 * object's Summary plus ".ics". DoWork later composes each object's calendar and writes it as
 * UTF-8 to the file at the same index. Files[i] must therefore stay paired with scheduleObjects[i]
 * by position.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MailClient.Schedule;
using System.ComponentModel;
using MailClient.iCalendar;
using System.IO;
using MailClient.Utils;
using System.Windows.Forms;
using MailClient.Resources;
using MailClient.Resources.UI;

namespace MailClient.UI.DragDropData {
    public class ScheduleDataObject : ShellDataObject {
        private IList<IScheduleObject> scheduleObjects;

        /// <summary>
        /// A single file goes through SetFile, which makes invalid characters safe but needs no
        /// duplicate renaming.
        /// </summary>
        public ScheduleDataObject(IScheduleObject scheduleObject) {
            scheduleObjects = new IScheduleObject[] { scheduleObject };

            SetFile(scheduleObject.Summary + ".ics");
        }

        /// <summary>
        /// SetFiles renames clashing summaries, e.g. two "Meeting" items become "Meeting.ics" and
        /// "Meeting_1.ics", keeping input order.
        /// </summary>
        public ScheduleDataObject(IEnumerable<IScheduleObject> scheduleObjects) {
            this.scheduleObjects = new List<IScheduleObject>(scheduleObjects);

            List<string> files = new List<string>();

            foreach (IScheduleObject scheduleObject in scheduleObjects) {
                files.Add(scheduleObject.Summary + ".ics");
            }

            SetFiles(files.ToArray());
        }

        /// <summary>
        /// Lets callers pass a sequence of a concrete schedule type; the items are copied into a
        /// list of the interface type first.
        /// </summary>
        public static ScheduleDataObject Create<TItem>(IEnumerable<TItem> items) where TItem: IScheduleObject {
            List<IScheduleObject> scheduleObjects = new List<IScheduleObject>();

            foreach (TItem scheduleObject in items) {
                scheduleObjects.Add(scheduleObject);
            }

            return new ScheduleDataObject(scheduleObjects);
        }

        protected override void DoWork(object sender, DoWorkEventArgs e) {
            BackgroundWorker worker = sender as BackgroundWorker;

            if (scheduleObjects.Count == 0) { return; }

            for (int i = 0; i < scheduleObjects.Count; i++) {
                // Progress is reported before each file, e.g. 4 objects give 0, 25, 50 and 75,
                // then 100 after the loop.
                worker.ReportProgress(i * 100 / scheduleObjects.Count);
                string filename = Files[i];
                try {
                    using (Stream outputStream = new FileStream(filename, FileMode.Create)) {
                        Calendar calendar = scheduleObjects[i].Calendar;
                        // A uid is created on the first schedule component before Compose, so the
                        // written text includes it.
                        calendar.GetFirstScheduleComponent().CreateUid();
                        using (Stream inputStream = new MemoryStream(Encoding.UTF8.GetBytes(calendar.Compose()))) {
                            // CopyStream's result, given the worker, decides whether the work is
                            // marked cancelled.
                            e.Cancel = !MailClient.Utils.Utils.CopyStream(inputStream, outputStream, worker);
                        }
                    }
                }
                catch (SystemException exception) {
                    MessageBox.Show(string.Format(Schedule_base.ErrorWhenSavingItem, filename, exception.Message), Schedule_base.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            worker.ReportProgress(100);
        }
    }
}
