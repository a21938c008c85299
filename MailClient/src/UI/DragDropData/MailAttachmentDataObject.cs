/*
 * Offers one or more mail attachments as files for drag and drop. The constructors hand the
 * attachment file names to the base class, and DoWork later saves each attachment into the path at
 * the same index of Files, so both lists must stay in the same order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using MailClient.Mail;
using MailClient.Resources.UI;
using MailClient.UI.Mail;

namespace MailClient.UI.DragDropData
{
    public class MailAttachmentDataObject : ShellDataObject
    {
        IList<Attachment> attachments;

        public MailAttachmentDataObject(Attachment attachment)
        {
            attachments = new Attachment[] {attachment};
            SetFile(attachment.FileName);
        }

        public MailAttachmentDataObject(IEnumerable<Attachment> attachments)
        {
            this.attachments = new List<Attachment>(attachments);

            List<string> files = new List<string>();
            foreach (Attachment att in attachments)
            {
                files.Add(att.FileName);
            }
            SetFiles(files.ToArray());
        }

        protected override void DoWork(object sender, DoWorkEventArgs e)
        {
            for (int i = 0; i < attachments.Count; i++)
            {
                string fileName = Files[i];
                try 
                {
                    // FileMode.Create replaces an existing file of that name; the stream is
                    // disposed even if saving fails.
                    using (Stream file = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                    {
                        CommonOperations.SaveAttachmentWorker(sender as BackgroundWorker, e, attachments[i], file);
                    }
                }
                catch (SystemException exc)
                {
                    MessageBox.Show(
                        String.Format(Controls_base.ErrorOccurredWhenSavingAttachment, exc.Message),
                        Controls_base.AttachmentOpeningFailed,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Hand
                        );
                }
            }
        }
    }
}
