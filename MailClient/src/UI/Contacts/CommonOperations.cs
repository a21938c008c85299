using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using MailClient.Contact;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Contact;

namespace MailClient.UI.Contacts
{
    /// <summary>
    /// What the contact list and the business cards do alike with contacts: save them as vCard
    /// files and the clipboard.
    /// </summary>
    public static class CommonOperations
    {
        /// <summary>
        /// Binds each instant messenger of a contact that has no account yet to the IM account it
        /// is best reached through.
        /// </summary>
        public static void UpdateIMBoundAccount(IContact contact)
        {
            foreach (IContactIM im in contact.InstantMessengers)
            {
                if (im.BoundAccount == null)
                    im.BoundAccount = MailClient.IM.Common.GetSuitableIMAccount(im);
            }
        }

        public static void SaveAs(IContact contact)
        {
            ItemFileOperations.SaveAs(contact, fileName, content);
        }

        /// <summary>
        /// Saves the contacts as .vcf files into a folder the user picks.
        /// </summary>
        public static void SaveAs<TItem>(IEnumerable<TItem> contacts) where TItem : IContact
        {
            ItemFileOperations.SaveAs(contacts, fileName, content);
        }

        public static void CopyToClipboard<TItem>(IEnumerable<TItem> contacts, bool cut) where TItem : IContact
        {
            ItemFileOperations.CopyToClipboard(contacts, cut, content);
        }

        /// <summary>
        /// Pastes contacts copied in this program into the folder as copies; cut contacts are
        /// moved there, once.
        /// </summary>
        public static void PasteFromClipboard(Folder targetFolder)
        {
            ItemFileOperations.ClipboardItems<ContactItem> clipboardItems = ItemFileOperations.GetClipboardItems<ContactItem>();
            if (clipboardItems == null || clipboardItems.Items.Count == 0)
            {
                return;
            }

            Dictionary<Folder, List<ContactItem>> bySource = new Dictionary<Folder, List<ContactItem>>();
            foreach (ContactItem contact in clipboardItems.Items)
            {
                List<ContactItem> group;
                if (!bySource.TryGetValue(contact.Folder, out group))
                {
                    group = new List<ContactItem>();
                    bySource.Add(contact.Folder, group);
                }
                group.Add(contact);
            }
            foreach (KeyValuePair<Folder, List<ContactItem>> pair in bySource)
            {
                if (clipboardItems.Cut)
                {
                    pair.Key.ContactItems.MoveRange(pair.Value, targetFolder);
                }
                else
                {
                    pair.Key.ContactItems.CopyRange(pair.Value, targetFolder);
                }
            }
            if (clipboardItems.Cut)
            {
                Clipboard.Clear();
            }
        }

        private static string fileName<TItem>(TItem contact) where TItem : IContact
        {
            return contact.Caption + ".vcf";
        }

        private static byte[] content<TItem>(TItem contact) where TItem : IContact
        {
            return Encoding.UTF8.GetBytes(contact.Card.Compose());
        }
    }
}
