using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using MailClient.Mail;
using MailClient.Schedule;
using MailClient.Storage.Application.Contact;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// Shows an item as the text it is stored or sent as: the header lines or the whole source of
	/// a message, the iCalendar text of an event or task, the vCard of a contact. The text can be
	/// saved to a file.
	/// </summary>
	public class formSource : Form
	{
		private readonly string fileName;

		private TextBox textSource;
		private Button buttonSave;
		private Button buttonClose;

		private formSource(string title, string text, string fileName)
		{
			InitializeComponent();

			this.Text = title;
			this.fileName = fileName;
			textSource.Text = text.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
			textSource.Select(0, 0);
		}

		/// <summary>
		/// The header lines of the message.
		/// </summary>
		public static formSource CreateMailHeaderView(IMail mail)
		{
			return new formSource(subject(mail) + " - Header", readMail(mail, false), "header.txt");
		}

		/// <summary>
		/// The whole message as it is transferred: header lines and encoded body.
		/// </summary>
		public static formSource CreateMailSourceView(IMail mail)
		{
			return new formSource(subject(mail) + " - Source", readMail(mail, true), "message.eml");
		}

		/// <summary>
		/// The iCalendar text of an event or a task.
		/// </summary>
		public static formSource CreateICalendarView(IScheduleObject item)
		{
			return new formSource(item.Summary + " - iCalendar", item.Calendar.Compose(), "item.ics");
		}

		/// <summary>
		/// The vCard of a contact.
		/// </summary>
		public static formSource CreateVCardView(ContactItem item)
		{
			return new formSource(item.Caption + " - vCard", item.Card.Compose(), "contact.vcf");
		}

		private static string subject(IMail mail)
		{
			return mail.Envelope == null ? String.Empty : mail.Envelope.Subject;
		}

		private static string readMail(IMail mail, bool withBody)
		{
			try
			{
				MemoryStream buffer = new MemoryStream();
				using (Stream header = mail.MimeStructure.HeaderStream)
					header.CopyTo(buffer);
				if (withBody)
				{
					using (Stream body = mail.MimeStructure.EncodedStream)
						body.CopyTo(buffer);
				}
				// Header lines are ASCII, or UTF-8 where a sender wrote it raw; 8-bit bodies in
				// other charsets show as replacement characters here.
				return Encoding.UTF8.GetString(buffer.ToArray());
			}
			catch (MailExceptions.NotDownloadedException)
			{
				return "The message has not been downloaded.";
			}
		}

		private void buttonSave_Click(object sender, EventArgs e)
		{
			using (SaveFileDialog dialog = new SaveFileDialog())
			{
				dialog.FileName = fileName;
				if (dialog.ShowDialog(this) == DialogResult.OK)
					File.WriteAllText(dialog.FileName, textSource.Text, new UTF8Encoding(false));
			}
		}

		private void InitializeComponent()
		{
			this.textSource = new TextBox();
			this.buttonSave = new Button();
			this.buttonClose = new Button();
			this.SuspendLayout();

			this.textSource.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
			this.textSource.Font = new Font(FontFamily.GenericMonospace, 9f);
			this.textSource.Multiline = true;
			this.textSource.ReadOnly = true;
			this.textSource.ScrollBars = ScrollBars.Both;
			this.textSource.WordWrap = false;
			this.textSource.BackColor = SystemColors.Window;
			this.textSource.Location = new Point(12, 12);
			this.textSource.Size = new Size(616, 380);
			this.textSource.Name = "textSource";

			this.buttonSave.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
			this.buttonSave.Location = new Point(12, 402);
			this.buttonSave.Size = new Size(90, 23);
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.Text = "&Save as...";
			this.buttonSave.Click += buttonSave_Click;

			this.buttonClose.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
			this.buttonClose.DialogResult = DialogResult.Cancel;
			this.buttonClose.Location = new Point(553, 402);
			this.buttonClose.Size = new Size(75, 23);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Text = "Close";
			this.buttonClose.Click += delegate { Close(); };

			this.CancelButton = this.buttonClose;
			this.ClientSize = new Size(640, 437);
			this.Controls.Add(this.textSource);
			this.Controls.Add(this.buttonSave);
			this.Controls.Add(this.buttonClose);
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Name = "formSource";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
