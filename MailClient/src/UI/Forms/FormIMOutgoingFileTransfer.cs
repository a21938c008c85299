/*
 * Offers one file to an IM contact and shows how far the transfer has got. Send picks an IM
 * account for the contact, locks the description and asks the account to send. The form then
 * listens to the file transfer manager, takes the first outgoing transfer with the same file path
 * and follows its progress until it completes; the listener is dropped when the form closes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using MailClient.Accounts;
using MailClient.Contact;
using MailClient.IM;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// Sends a file to a contact: the user adds a description, the contact is offered the file,
	/// and the window shows how much of it the contact has fetched.
	/// </summary>
	public class FormIMOutgoingFileTransfer : Form
	{
		private Label labelFile;
		private TextBox textDescription;
		private ProgressBar progress;
		private Button buttonSend;
		private Button buttonClose;

		private readonly IContactIM im;
		private readonly string fileName;
		private IMFileTransfer transfer;

		public FormIMOutgoingFileTransfer(IContactIM im, string fileName)
		{
			InitializeComponent();
			this.im = im;
			this.fileName = fileName;
			// An empty or null DisplayName falls back to SpecificUin.
			this.Text = string.Format("Send file to {0}", string.IsNullOrEmpty(im.DisplayName) ? im.SpecificUin : im.DisplayName);
			this.labelFile.Text = Path.GetFileName(fileName);
			this.FormClosed += delegate { IMManager.Instance.FileTransferManager.FileTransferAdded -= fileTransferAdded; };
		}

		private void send()
		{
			IIMAccount account = MailClient.IM.Common.GetSuitableIMAccount(this.im);
			// With no account nothing happens, and Send stays enabled.
			if (account == null)
				return;

			this.buttonSend.Enabled = false;
			this.textDescription.ReadOnly = true;
			// Subscribed before SendFile, so a transfer added while that call runs is still seen.
			IMManager.Instance.FileTransferManager.FileTransferAdded += fileTransferAdded;
			account.SendFile(this.im, this.fileName, this.textDescription.Text);
		}

		/// <summary>
		/// The transfer of this file: its progress is followed until it ends.
		/// </summary>
		private void fileTransferAdded(object sender, FileTransferEventArgs e)
		{
			// Matching is by the full path; once a transfer is held, later ones are ignored.
			if (e.FileTransfer.Direction != FileTransferDirection.Outgoing || e.FileTransfer.FileName != this.fileName || this.transfer != null)
				return;

			this.transfer = e.FileTransfer;
			this.transfer.ProgressChanged += delegate(object s, FileTransferProgressEventArgs p)
			{
				// Out-of-range percentages are clamped: 120 shows as 100, and -5 shows as 0.
				Marshaling.SafeBeginInvoke(this, new MethodInvoker(delegate { this.progress.Value = Math.Max(0, Math.Min(100, p.PercentsDone)); }));
			};
			this.transfer.Completed += delegate
			{
				Marshaling.SafeBeginInvoke(this, new MethodInvoker(delegate { this.progress.Value = 100; }));
			};
		}

		private void InitializeComponent()
		{
			this.labelFile = new Label();
			this.textDescription = new TextBox();
			this.progress = new ProgressBar();
			this.buttonSend = new Button();
			this.buttonClose = new Button();
			this.SuspendLayout();

			this.labelFile.AutoEllipsis = true;
			this.labelFile.Location = new Point(12, 12);
			this.labelFile.Size = new Size(336, 18);

			this.textDescription.Multiline = true;
			this.textDescription.Location = new Point(12, 36);
			this.textDescription.Size = new Size(336, 48);

			this.progress.Location = new Point(12, 92);
			this.progress.Size = new Size(336, 16);

			this.buttonSend.Text = "Send";
			this.buttonSend.Location = new Point(192, 118);
			this.buttonSend.Size = new Size(75, 23);
			this.buttonSend.Click += delegate { send(); };

			this.buttonClose.Text = "Close";
			this.buttonClose.Location = new Point(273, 118);
			this.buttonClose.Size = new Size(75, 23);
			this.buttonClose.Click += delegate { this.Close(); };

			this.AcceptButton = this.buttonSend;
			this.CancelButton = this.buttonClose;
			this.ClientSize = new Size(360, 152);
			this.Controls.AddRange(new Control[] { this.labelFile, this.textDescription, this.progress, this.buttonSend, this.buttonClose });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
		}
	}
}
