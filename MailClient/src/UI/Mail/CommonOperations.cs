using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using MailClient.Mail;
using MailClient.Resources.UI;

namespace MailClient.UI.Mail
{
    /// <summary>
    /// What several windows do alike with messages and attachments: temporary files, the text of
    /// a header, opening and saving attachments, saving messages as files, the clipboard.
    /// </summary>
    public static class CommonOperations
    {
        /// <summary>
        /// A new empty folder for temporary files (attachments being opened, files of a drag);
        /// the caller deletes it.
        /// </summary>
        public static string GetTempDirectory()
        {
            string path = Path.Combine(Path.GetTempPath(), Application.ProductName + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// The header of a mail as text: sender, recipients, date and subject, one to a line,
        /// followed by an empty line.
        /// </summary>
        public static string GetTextRepresentation(IMail mail)
        {
            IMailEnvelope envelope = mail.Envelope;
            StringBuilder text = new StringBuilder();
            if (envelope.From != null)
            {
                text.AppendLine(Controls_base.From + ": " + envelope.From);
            }
            if (envelope.To != null && envelope.To.Count > 0)
            {
                text.AppendLine(Controls_base.To + ": " + String.Join(", ", addresses(envelope.To)));
            }
            if (envelope.CC != null && envelope.CC.Count > 0)
            {
                text.AppendLine(Controls_base.Cc + ": " + String.Join(", ", addresses(envelope.CC)));
            }
            text.AppendLine(Controls_base.Date + ": " + envelope.OriginationDate.ToLocalTime());
            text.AppendLine(Controls_base.Subject + ": " + envelope.Subject);
            text.AppendLine();
            return text.ToString();
        }

        private static string[] addresses(IEnumerable<MailAddress> list)
        {
            List<string> result = new List<string>();
            foreach (MailAddress address in list)
            {
                result.Add(address.ToString());
            }
            return result.ToArray();
        }

        /// <summary>
        /// Saves the attachment into a temporary folder and opens it with the program the
        /// desktop uses for its type.
        /// </summary>
        public static void OpenAttachment(Attachment attachment)
        {
            try
            {
                string file = Path.Combine(GetTempDirectory(), attachment.FileName);
                using (Stream output = new FileStream(file, FileMode.Create, FileAccess.Write))
                using (Stream input = attachment.MimePart.ContentStream)
                {
                    Utils.Utils.CopyStream(input, output);
                }
                Process.Start(new ProcessStartInfo(file) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                if (!(e is IOException || e is Win32Exception || e is UnauthorizedAccessException))
                {
                    throw;
                }
                MessageBox.Show(Controls_base.ErrorOccurredWhenOpeningAttachment + ": " + e.Message, Controls_base.AttachmentOpeningFailed, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Asks whether to open the attachment; otherwise offers to save it.
        /// </summary>
        public static void OpenOrSaveAttachment(IWin32Window owner, Attachment attachment)
        {
            DialogResult answer = MessageBox.Show(owner, Controls_base.WouldYouLikeToOpenThe + " " + attachment.DisplayName + "?", Controls_base.OpeningMailAttachment, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (answer == DialogResult.Yes)
            {
                OpenAttachment(attachment);
            }
            else if (answer == DialogResult.No)
            {
                SaveAttachment(owner, attachment);
            }
        }

        /// <summary>
        /// Asks where to save the attachment and saves it there.
        /// </summary>
        public static void SaveAttachment(IWin32Window owner, Attachment attachment)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.FileName = attachment.FileName;
                dialog.OverwritePrompt = true;
                if (dialog.ShowDialog(owner) == DialogResult.OK)
                {
                    saveAttachment(attachment, dialog.FileName);
                }
            }
        }

        /// <summary>
        /// Asks for a folder and saves every attachment into it under its own file name.
        /// </summary>
        public static void SaveAttachments(IWin32Window owner, IList<Attachment> attachments)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog(owner) == DialogResult.OK)
                {
                    foreach (Attachment attachment in attachments)
                    {
                        saveAttachment(attachment, Path.Combine(dialog.SelectedPath, attachment.FileName));
                    }
                }
            }
        }

        private static void saveAttachment(Attachment attachment, string file)
        {
            try
            {
                using (Stream output = new FileStream(file, FileMode.Create, FileAccess.Write))
                using (Stream input = attachment.MimePart.ContentStream)
                {
                    Utils.Utils.CopyStream(input, output);
                }
            }
            catch (Exception e)
            {
                if (!(e is IOException || e is UnauthorizedAccessException))
                {
                    throw;
                }
                MessageBox.Show(Controls_base.ErrorOccurredWhenSavingAttachment + ": " + e.Message, Controls_base.AttachmentSavingFailed, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public static void SaveAs(IMail mail)
        {
            ItemFileOperations.SaveAs(mail, fileName, content);
        }

        /// <summary>
        /// Saves the messages as .eml files into a folder the user picks.
        /// </summary>
        public static void SaveAs<TItem>(IEnumerable<TItem> mails) where TItem : IMail
        {
            ItemFileOperations.SaveAs(mails, fileName, content);
        }

        public static void CopyToClipboard<TItem>(IEnumerable<TItem> mails, bool cut) where TItem : IMail
        {
            ItemFileOperations.CopyToClipboard(mails, cut, content);
        }

        private static string fileName<TItem>(TItem mail) where TItem : IMail
        {
            return mail.Envelope.Subject + ".eml";
        }

        /// <summary>
        /// The message in RFC 5322 form, as an .eml file holds it.
        /// </summary>
        private static byte[] content<TItem>(TItem mail) where TItem : IMail
        {
            using (Stream input = new MailView(mail).Stream)
            using (MemoryStream buffer = new MemoryStream())
            {
                input.CopyTo(buffer);
                return buffer.ToArray();
            }
        }

        /// <summary>
        /// Writes the attachment to the stream inside a BackgroundWorker's work, reporting
        /// progress; a cancelled copy marks the work cancelled.
        /// </summary>
        public static void SaveAttachmentWorker(BackgroundWorker worker, DoWorkEventArgs e, Attachment attachment, Stream file)
        {
            using (Stream input = attachment.MimePart.ContentStream)
            {
                e.Cancel = !Utils.Utils.CopyStream(input, file, worker);
            }
        }
    }
}
