/*
 * Imports contacts from an address-book file into a contacts folder as a BackgroundWorker job. The
 * constructor supplies defaults: a null file name is read from the registry, and a null folder
 * becomes the default local account's contacts folder. ImportDataWorker then enumerates a
 * WABContactList, stores each contact as a ContactItem and reports progress, stopping when
 * cancellation is requested.
 */
using MailClient.Accounts;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Contact;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace MailClient.Importers.Wab
{
    class WABImporter : IImporterJob
    {
        String fileName;
        Folder targetFolder;

        public WABImporter(String fileName, Folder targetFolder)
        {
            // The registry value can itself be null or empty, in which case ImportDataWorker skips
            // the import and only reports completion.
            this.fileName = fileName ?? GetRootFileName();
            this.targetFolder = targetFolder ?? GetDefaultTargetFolder();
        }

        /// <summary>
        /// Runs as a DoWork handler, so sender must be the BackgroundWorker.
        /// </summary>
        public void ImportDataWorker(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;

            try
            {
                if (!String.IsNullOrEmpty(this.fileName))
                {
                    UInt64 i = 0;
                    WABContactList contactList = new WABContactList(fileName);
                    foreach (Contact.IContact contact in contactList)
                    {
                        String progress = String.Format(MailClient.Resources.Importers.Wab.ImportingContact0Completed12, contact.Caption, i, contactList.Count);
                        // The percentage counts contacts already stored before this one, computed
                        // in 64-bit arithmetic. Example: Count 200 and i 50 give 25.
                        worker.ReportProgress((int)((i * 100) / contactList.Count), progress);

                        this.targetFolder.ContactItems.Add(new ContactItem(contact));
                        i++;

                        // Checked after the add, so the current contact is kept; the return then
                        // skips the final 100 report.
                        if (worker.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }
                    }
                }
            }
            catch (System.IO.FileNotFoundException)
            {
                // FileNotFoundException derives from IOException, so this catch has to come first
                // for its own message to be shown.
                e.Cancel = true;
                MessageBox.Show(MailClient.Resources.Importers.Wab.CannotFindWindowsAddress, MailClient.Resources.Importers.Wab.CouldNotFindFile, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (System.IO.IOException)
            {
                e.Cancel = true;
                MessageBox.Show(MailClient.Resources.Importers.Wab.CannotOpenWindowsAddress, MailClient.Resources.Importers.Wab.CouldNotFindFile2, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Reached after a normal finish, a skipped import or a caught IO error, but not after
            // cancellation.
            worker.ReportProgress(100, MailClient.Resources.Importers.Wab.Completed2);
        }

        public static String GetRootFileName()
        {
            Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\WAB\WAB4\Wab File Name");
            if (rk == null)
                return null;
            // GetValue(null, "") reads the key's default value and gives "" when none is set.
            return (String)rk.GetValue(null, "");
        }

        public static Folder GetDefaultTargetFolder()
        {
            return AccountManager.Instance.DefaultLocalAccount.GetSpecialFolder(Storage.Application.SpecialFolderType.DefaultContacts);
        }

        public String Name
        {
            get { return MailClient.Resources.Importers.Wab.ImportingFromWAB; }
        }
    }
}
