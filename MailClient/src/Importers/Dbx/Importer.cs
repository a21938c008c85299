/*
 * Reads an Outlook Express folders.dbx file into a tree of MailFolder objects and copies the
 * messages of selected folders into the local account's folders. The constructor builds the tree
 * in two passes: it first loads every folder record into a dictionary keyed by id, then links each
 * folder to its parent. Parentless "LocalStore" folders become the roots. TryOpenRootFoldersFile
 * checks whether the file can be opened and asks the user what to do if it cannot.
 * ImportDataWorker runs on a BackgroundWorker and imports only ImportFolders, which the
 * constructor leaves empty, so it must be filled before the worker starts.
 */
using System;
using System.IO;
using System.Collections.Generic;
using MailClient.Mail;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Mail;
using System.Windows.Forms;
using MailClient.Resources.Importers;
using System.Resources;
using System.Threading;
using MailClient.Accounts;
using MailClient.Categories;
using MailClient.Utils;

namespace MailClient.Importers.Dbx
{
    using Dbx = MailClient.Resources.Importers.Dbx;
    using Eml = MailClient.Resources.Importers.Eml;

    class Importer : IImporterJob
    {
        public List<MailFolder> RootFolders;
        /// <summary>
        /// Folders whose items ImportDataWorker copies; each is mapped to a destination by
        /// GetDestinationFolder.
        /// </summary>
        public List<MailFolder> ImportFolders;

        /// <summary>
        /// Result of the open check: OK when the file opened, Retry when the user chose to retry
        /// after an I/O error, Fail otherwise.
        /// </summary>
        public enum TryOpenActions
        {
            OK,
            Retry,
            Fail
        }

        public Importer()
            : this(GetRootFileName())
        { }

        public Importer(string path)
        {
            // A null path falls back to the store root read from the registry.
            if (path == null)
                path = GetRootFileName();
            using (FileStream dbxStream = new FileStream(Path.Combine(path, "folders.dbx"), FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                FileHeader fh = new FileHeader(dbxStream);

                Dictionary<long, MailFolder> directory = new Dictionary<long, MailFolder>();
                RootFolders = new List<MailFolder>();
                ImportFolders = new List<MailFolder>();

                // Enumerates the file offsets of folder records, starting from the index node
                // pointer held in the file header.
                TreeCollection treecol = new TreeCollection(dbxStream, fh.Index2NodePtr);
                foreach (long p in treecol)
                {
                    FolderInfo fi = new FolderInfo(dbxStream, p);
                    MailFolder mf = new MailFolder(path, fi);
                    // Dictionary.Add throws on a duplicate folder id.
                    directory.Add(fi.Id, mf);
                }

                // Linking waits until every record is loaded, so a parent stored after its child
                // is still found.
                foreach (MailFolder folder in directory.Values)
                {
                    // uint.MaxValue marks a folder with no parent; parentless folders from any
                    // other data store are dropped.
                    if (folder.folderInfo.Parent == uint.MaxValue)
                    {
                        if (folder.folderInfo.DataStore == "LocalStore")
                            RootFolders.Add(folder);
                    }
                    else
                    {
                        MailFolder parent;
                        // A folder whose parent id is not among the loaded records stays
                        // unattached and is not reachable from any root.
                        if (directory.TryGetValue(folder.folderInfo.Parent, out parent))
                        {
                            parent.subFolders.Add(folder);
                            folder.parentFolder = parent;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null if either registry key is missing, and an empty string if the "Store Root"
        /// value is absent.
        /// </summary>
        public static string GetRootFileName()
        {
            Microsoft.Win32.RegistryKey rootKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Identities");
            if (rootKey == null)
                return null;
            rootKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                @"Identities\" + (string)rootKey.GetValue("Default User ID") + @"\Software\Microsoft\Outlook Express\5.0");
            if (rootKey == null)
                return null;
            return (string)rootKey.GetValue("Store Root", "");
        }

        /// <summary>
        /// Opens the file and closes it immediately, only to test that it is reachable and
        /// readable.
        /// </summary>
        public static TryOpenActions TryOpenRootFoldersFile(string path)
        {
            try
            {
                if (path == null)
                    path = GetRootFileName();
                if (path == null || !Directory.Exists(path))
                    throw new FileNotFoundException();
                using (FileStream dbxStream = new FileStream(Path.Combine(path, "folders.dbx"), FileMode.Open, FileAccess.Read, FileShare.Read))
                { }
            }
            catch (FileNotFoundException)
            {
                MessageBox.Show(Dbx.CannotFindOutlookExpress, Dbx.CouldNotFindFile, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return TryOpenActions.Fail;
            }
            catch (IOException)
            {
                // FileNotFoundException derives from IOException, so it must be caught first; this
                // handler gets the remaining I/O failures, such as a file locked for writing.
                if (MessageBox.Show(Dbx.CannotOpenOutlookExpress, Dbx.CouldNotOpenFile, MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
                    return TryOpenActions.Fail;
                else
                    return TryOpenActions.Retry;
            }
            return TryOpenActions.OK;
        }

        /// <summary>
        /// Maps a source path to a local folder, creating missing folders along the way. For
        /// example, "Local Folders/Sent Items/Old/" stays as is, because only exact whole-path
        /// matches are renamed, and becomes Sent Items, then Old, under the account folder.
        /// </summary>
        private static Folder GetDestinationFolder(MailFolder dbxFolder)
        {
            string path = dbxFolder.InternalPath;
            if (path == "Local Folders/Deleted Items/")
                path = "Local Folders/Trash/";
            else if (path == "Local Folders/Sent Items/")
                path = "Local Folders/Sent/";

            // "Local Folders" (where every path starts) is the local account's folder.
            Folder EMFolder = AccountManager.Instance.DefaultLocalAccount.AccountFolder;
            // Drops the leading "Local Folders/" segment, which the account folder already stands
            // for.
            path = path.Substring(path.IndexOf('/') + 1);
            while (path.Length > 0)
            {
                int p = path.IndexOf('/');
                // InternalPath must end with '/'. Each pass takes one segment, so "Inbox/Sub/"
                // yields "Inbox" and then "Sub", leaving path empty.
                string name = path.Substring(0, p);
                path = path.Substring(p + 1);
                Folder foundFolder = null;
                foreach (Folder folder in EMFolder.Subfolders)
                    if (folder.Name == name)
                    {
                        foundFolder = folder;
                        break;
                    }
                if (foundFolder == null)
                    EMFolder = EMFolder.CreateFolder(new Folder(FolderType.Mail, name));
                else
                    EMFolder = foundFolder;
            }

            return EMFolder;
        }

        public void ImportDataWorker(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            System.ComponentModel.BackgroundWorker worker = (System.ComponentModel.BackgroundWorker)sender;
            ulong items = 0;
            ulong itemsIndex = 0;

            CultureChanger.Instance.AddThread(Thread.CurrentThread);

            try
            {

                // The grand total is needed before any copying so that progress can be reported as
                // a percentage.
                foreach (MailFolder folder in ImportFolders)
                    items += (ulong)folder.Items.Count;

                // Skipping the loop when there are no items avoids dividing by zero.
                if (items > 0)
                {
                    foreach (MailFolder importFolder in ImportFolders)
                    {
                        Folder mailFolder = GetDestinationFolder(importFolder);
                        foreach (MailItem mailItem in importFolder.Items)
                        {
                            string report = String.Format(Dbx.ImportingFolder0Completed12, importFolder.Name, itemsIndex, items);
                            // Progress is reported before each copy: with 20 items and 5 done,
                            // this reports 25.
                            worker.ReportProgress((int)(itemsIndex * 100 / items), report);
                            // Cancellation is checked once per item; mails already added stay in
                            // their destination folders.
                            if (worker.CancellationPending)
                            {
                                e.Cancel = true;
                                return;
                            }

                            // Each mail is wrapped with the fallback account while keeping its
                            // original type and received date.
                            var mail = new MailClient.Storage.Application.Mail.MailItem(mailItem, AccountManager.Instance.FallbackMailAccount, mailItem.Type, mailItem.ReceivedDate, null, null, null);
                            mail.Flags = mailItem.Flags;
                            mailFolder.MailItems.Add(mail);
                            itemsIndex++;
                        }
                    }
                }
                // Reported as 100 even when there was nothing to import.
                worker.ReportProgress(100, Eml.Completed);
            }
            catch (IOException)
            {
                // After an I/O error the worker returns without setting Cancel, so it ends as a
                // normal completion.
                MessageBox.Show(Dbx.ErrorWhenImportingFrom, Dbx.Error, MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }


        public string Name
        {
            get { return Dbx.ImportingFromOutlookExpress; }
        }

    }
}
