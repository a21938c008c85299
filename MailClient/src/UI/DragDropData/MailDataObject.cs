/*
 * Exposes one or more mail messages as drag-and-drop file data. Each constructor keeps the
 * messages and registers a subject-based ".eml" name for each one. DoWork later writes each
 * message's stream to the matching entry of Files and reports progress through the
 * BackgroundWorker that raises it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using MailClient.Mail;
using MailClient.Resources.UI;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Mail;
using MailClient.Utils;

namespace MailClient.UI.DragDropData
{
	/// <summary>
	/// Represents an <see cref="System.Runtime.InteropServices.ComTypes.IDataObject"/>
	/// which contains mail messages.
	/// </summary>
	public class MailDataObject : ShellDataObject
	{
		private IList<MailItem> mails;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="MailDataObject"/> class.
		/// </summary>
		public MailDataObject(MailItem mail)
		{
			mails = new MailItem[] {mail};
			SetFile(mail.Envelope.Subject + ".eml");
		}

		public MailDataObject(IEnumerable<MailItem> mails)
		{
			// The messages are copied into a list so DoWork can index them. The label loop below
			// walks the same sequence, so label i belongs to mail i.
			this.mails = new List<MailItem>(mails);
			List<string> labels = new List<string>();

			foreach (MailItem mail in mails) {
				labels.Add(mail.Envelope.Subject + ".eml");
			}
			
			SetFiles(labels.ToArray());
		}

		protected override void DoWork(object sender, DoWorkEventArgs e)
		{
			for (int i = 0; i < mails.Count; i++) {
				// Files is read by the same index as mails, so its names must stay in the order
				// they were registered in the constructor.
				string file = Files[i];

				try {
					BackgroundWorker worker = sender as BackgroundWorker;
					worker.ReportProgress(0);
					using (Stream output = new FileStream(file, FileMode.Create))
					using (Stream input = new MailView(mails[i]).Stream) {
						// A false result from CopyStream is stored as a cancellation, but the loop
						// still goes on to the next message.
						e.Cancel = !Utils.Utils.CopyStream(input, output, worker);
					}
					worker.ReportProgress(100);
				} catch (SystemException ex) {
					// A failure on one message is reported in a box naming the file, and the loop
					// then continues with the next message.
					MessageBox.Show(
						string.Format(MailClient.Resources.UI.Mail.ErrorWhenSavingMessage, file, ex.Message),
						MailClient.Resources.Schedule_base.Error,
						MessageBoxButtons.OK,
						MessageBoxIcon.Error);
				}
			}
		}
	}
}
