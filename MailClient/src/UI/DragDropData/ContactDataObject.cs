/*
 * Exports contacts as vCard files for drag and drop. The constructors register one ".vcf" name per
 * contact with the base class, built from the contact's caption. DoWork then runs on a
 * BackgroundWorker and writes each contact's card to the file at the same index. Because
 * contacts[i] is paired with Files[i] by position, the two lists must keep the same order and
 * length.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Resources;
using System.Windows.Forms;
using System.IO;
using MailClient.Data;
using MailClient.Data.Settings;
using MailClient.Data.Events.Contacts;
using MailClient.Data.Events;
using MailClient.SettingsLib;
using MailClient.UI;
using MailClient.Storage.Application.Contact;
using MailClient.Utils;

namespace MailClient.UI.DragDropData
{
    public class ContactDataObject : ShellDataObject
    {
        private IList<ContactItem> contacts;

        public ContactDataObject(ContactItem contact)
        {
            // Wrapping the single contact in an array lets DoWork index it the same way as the
            // list case.
            contacts = new ContactItem[] { contact };

            SetFile(contact.Caption + ".vcf");
        }

        public ContactDataObject(IEnumerable<ContactItem> contacts)
        {
            this.contacts = new List<ContactItem>(contacts);
            List<string> list = new List<string>();
            foreach (ContactItem contact in contacts)
            {
                list.Add(contact.Caption + ".vcf");
            }
            SetFiles(list.ToArray());
        }

        protected override void DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            System.ComponentModel.BackgroundWorker bg = sender as System.ComponentModel.BackgroundWorker;

            if (contacts.Count == 0)
            {
                return;
            }

            for (int i = 0; i < contacts.Count; i++)
            {
                bg.ReportProgress(i * 100 / contacts.Count);

                string filename = Files[i];

                try
                {
                    using (Stream streamOut = new FileStream(filename, FileMode.Create))
                    {
                        iCalendar.Card card = contacts[i].Card;
                        // A new Guid UID is set on the contact's own card every time it is
                        // exported.
                        card.CreateUid();

                        using (Stream streamIn = new MemoryStream(Encoding.UTF8.GetBytes(card.Compose())))
                        {
                            // If CopyStream returns false, the work is marked as cancelled.
                            e.Cancel = !Utils.Utils.CopyStream(streamIn, streamOut, bg);
                        }
                    }
                }
                catch (SystemException ex)
                {
                    // When one contact fails, an error box is shown and the loop goes on to the
                    // next contact.
                    MessageBox.Show(string.Format(Resources.UI.Contact.ErrorWhenSavingContact, filename, ex.Message),
                                    Resources.Schedule_base.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            bg.ReportProgress(100);
        }
    }
}
