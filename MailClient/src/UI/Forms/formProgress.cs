/*
 * Runs the caller's work handler on a BackgroundWorker that starts once the window is shown, and
 * updates the bar and status from the worker's reports. Completion of the work sets the finished
 * flag. Until then, both the button and any attempt to close the window only ask the work to stop.
 * After it, the button closes the dialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// Runs a piece of work (an import) on a background worker and shows the progress and the
	/// status text it reports; Cancel asks the work to stop. The dialog closes when the work is
	/// done if closeWhenDone is set, otherwise it shows the last status until it is closed.
	/// </summary>
	public class formProgress : Form
	{
		private readonly BackgroundWorker worker;
		private readonly bool closeWhenDone;
		/// <summary>
		/// Set only when the work completes; until then the button cancels and closing is refused.
		/// </summary>
		private bool finished;

		private Label labelStatus;
		private ProgressBar progressBar;
		private Button buttonCancel;

		public formProgress(string title, DoWorkEventHandler work, bool closeWhenDone)
		{
			InitializeComponent();

			this.Text = title;
			this.closeWhenDone = closeWhenDone;

			worker = new BackgroundWorker();
			worker.WorkerReportsProgress = true;
			worker.WorkerSupportsCancellation = true;
			worker.DoWork += work;
			worker.ProgressChanged += worker_ProgressChanged;
			worker.RunWorkerCompleted += worker_RunWorkerCompleted;
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			// Starting here rather than in the constructor means reports arrive at a window that
			// is already visible.
			worker.RunWorkerAsync();
		}

		private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// Out-of-range reports are clamped to the bar's range: 150 shows as 100, -5 as 0.
			progressBar.Value = Math.Max(progressBar.Minimum, Math.Min(progressBar.Maximum, e.ProgressPercentage));
			string status = e.UserState as string;
			if (status != null)
				labelStatus.Text = status;
		}

		private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			finished = true;
			buttonCancel.Text = "Close";
			buttonCancel.Enabled = true;

			if (e.Error != null)
			{
				labelStatus.Text = e.Error.Message;
				MessageBox.Show(this, e.Error.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else if (e.Cancelled || closeWhenDone)
			{
				// Close now goes through, because finished is already true when OnFormClosing
				// runs.
				this.DialogResult = e.Cancelled ? DialogResult.Cancel : DialogResult.OK;
				Close();
			}
			else
			{
				progressBar.Value = progressBar.Maximum;
			}
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			if (finished)
			{
				Close();
				return;
			}
			// Disabled so cancellation is requested once; the completion handler enables the
			// button again as Close.
			buttonCancel.Enabled = false;
			worker.CancelAsync();
		}

		/// <summary>
		/// The window stays open while the work runs; closing it asks the work to stop.
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (!finished)
			{
				// Closing before completion becomes a cancellation request; a cancelled run then
				// closes the window itself.
				e.Cancel = true;
				buttonCancel.Enabled = false;
				worker.CancelAsync();
			}
			base.OnFormClosing(e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				worker.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.labelStatus = new Label();
			this.progressBar = new ProgressBar();
			this.buttonCancel = new Button();
			this.SuspendLayout();

			this.labelStatus.AutoEllipsis = true;
			this.labelStatus.Location = new Point(12, 12);
			this.labelStatus.Size = new Size(376, 32);
			this.labelStatus.Name = "labelStatus";

			this.progressBar.Location = new Point(12, 50);
			this.progressBar.Size = new Size(376, 20);
			this.progressBar.Minimum = 0;
			this.progressBar.Maximum = 100;
			this.progressBar.Name = "progressBar";

			this.buttonCancel.Location = new Point(313, 82);
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.Click += buttonCancel_Click;

			this.ClientSize = new Size(400, 117);
			this.Controls.Add(this.labelStatus);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Name = "formProgress";
			this.ResumeLayout(false);
		}
	}
}
