/*
 * Imports .eml files from a directory tree into a mail folder as a background-worker job.
 * ImportDataWorker first counts the files with CalculateTotalCount, then ImportFolder walks the
 * same tree: when includeSubfolders is set it mirrors each subdirectory as a new child Folder, and
 * for each file it parses the message, merges flags from its X-Mozilla-Status headers and adds the
 * item. Progress counters are fields shared across the recursion, so the percentage and speed
 * cover the whole import. Cancellation is checked after every file and subfolder and stops the
 * walk. Two static helpers read a Store Root path from the current user's registry.
 */
using System;
using System.IO;
using MailClient.Mail;
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Mail;

namespace MailClient.Importers.Eml
{
    /// <summary>
    /// Import job for importing from EML files
    /// </summary>
    class EmlImport : IImporterJob
    {
        /// <summary>
        /// Set once before importing; it is the denominator of the progress percentage. alreadyDone
        /// counts files imported so far across all folders.
        /// </summary>
        int totalCount;
        int alreadyDone;

        /// <summary>
        /// Speed sampling state: the count and tick time at the last sample, and the rate computed
        /// then, in files per second.
        /// </summary>
        int lastDone;
        long lastTime;
        long startTime;
        float lastSpeed;

        string path;
        Folder destinationFolder;
        bool includeSubfolders;

        public EmlImport(string path, Folder destinationFolder, bool includeSubfolders)
        {
            this.path = path;
            this.destinationFolder = destinationFolder;
            this.includeSubfolders = includeSubfolders;
        }
               
        /// <summary>
        /// Counts files by the same rule ImportFolder follows: *.eml in this directory, plus
        /// subdirectories recursively only when includeSubfolders is set.
        /// </summary>
        int CalculateTotalCount(string path)
        {
            int count = 0;

            if (includeSubfolders)
            {
                foreach (string folder in Directory.GetDirectories(path))
                {
                    count += CalculateTotalCount(folder);                    
                }
            }

            count += Directory.GetFiles(path, "*.eml").Length;

            return count;
        }

        public void ImportDataWorker(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            System.ComponentModel.BackgroundWorker worker = sender as System.ComponentModel.BackgroundWorker;
            Utils.CultureChanger.Instance.AddThread(System.Threading.Thread.CurrentThread);

            // The timing fields are reset here, so each run of the worker starts its speed
            // measurement from zero.
            startTime = System.DateTime.Now.Ticks;

            lastTime = System.DateTime.Now.Ticks;
            lastDone = 0;
            lastSpeed = 0;

            try
            {
                totalCount = CalculateTotalCount(path);

                // ImportFolder returns false only when cancellation was requested, and that result
                // is passed to the worker as a cancelled run.
                e.Cancel = !ImportFolder(worker, path, string.Empty, destinationFolder);
            }
            catch (System.Exception ex)
            {
                // An exception anywhere in counting or importing marks the run as cancelled and
                // shows the message on the worker's thread.
                e.Cancel = true;
                System.Windows.Forms.MessageBox.Show(Resources.Importers.Eml.AnErrorOccuredDuringThe + ex.Message, Resources.Importers.Eml.Error, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }

            // Reported whether the run finished, was cancelled or failed.
            worker.ReportProgress(100, Resources.Importers.Eml.Completed);
        }

        /// <summary>
        /// Only five status bits are translated; any other bit in the value is dropped.
        /// </summary>
        private MailFlags MozillaStatusToFlags(MozillaStatus status)
        {
            MailFlags ret = 0;

            if ((status & MozillaStatus.Flagged) != 0)
                ret |= MailFlags.Flagged;
            if ((status & MozillaStatus.Forwarded) != 0)
                ret |= MailFlags.Forwarded;
            if ((status & MozillaStatus.MdnReportSent) != 0)
                ret |= MailFlags.DispositionNotified;
            if ((status & MozillaStatus.HasBeenRead) != 0)
                ret |= MailFlags.HasBeenRead;
            if ((status & MozillaStatus.RepliedTo) != 0)
                ret |= MailFlags.RepliedTo;

            return ret;
        }

        bool ImportFolder(System.ComponentModel.BackgroundWorker worker, string folder, string baseFolder, Folder mailFolder)
        {
            if (includeSubfolders)
            {
                foreach (string subfolder in Directory.GetDirectories(folder))
                {
                    string name = Path.GetFileName(subfolder);
                    // The child folder is created before its files are imported, and baseFolder
                    // grows by "/name" per level, so "" becomes "/Inbox", then "/Inbox/Old".
                    Folder newFolder = mailFolder.CreateFolder(new Folder(FolderType.Mail, name));
                    ImportFolder(worker, subfolder, baseFolder + "/" + name, newFolder);

                    if (worker.CancellationPending)
                        return false;
                }
            }

            foreach (string filename in Directory.GetFiles(folder, "*.eml"))
            {
                IMail mail;
                // The file stream is disposed as soon as the parser is constructed, so later steps
                // use only the parsed mail.
                using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))                
                    mail = new MailParser(fs);
                

                MailItem mailItem = new MailItem(mail, mail.Envelope.OriginationDate, null, null, null);

                string v;

                // Both status headers are read as hexadecimal and ORed into Flags; a missing or
                // unparsable header leaves the flags unchanged.
                if (mail.Headers.TryGetValue("X-Mozilla-Status", out v))
                {
                    uint res;
                    if (uint.TryParse(v, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out res))
                        mailItem.Flags |= MozillaStatusToFlags((MozillaStatus)res);
                }

                if (mail.Headers.TryGetValue("X-Mozilla-Status2", out v))
                {
                    uint res;
                    if (uint.TryParse(v, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out res))
                        mailItem.Flags |= MozillaStatusToFlags((MozillaStatus)res);
                }

                mailFolder.MailItems.Add(mailItem);

                alreadyDone++;

                // One tick is 100 ns, so the rate is resampled at most every 0.5 s. For example,
                // 20 files in 6,000,000 ticks (0.6 s) gives 20 / 0.6 = 33.3 files per second.
                if (System.DateTime.Now.Ticks - lastTime > 5000000)
                {
                    lastSpeed = (float)(alreadyDone - lastDone) / (((float)(System.DateTime.Now.Ticks - lastTime)) / 10000000);
                    lastTime = System.DateTime.Now.Ticks;

                    lastDone = alreadyDone;
                }

                string progressMessage = string.Format(Resources.Importers.Eml.ImportingFolder0Completed123, baseFolder, alreadyDone.ToString(), totalCount.ToString(), lastSpeed);
                // With 3 of 8 files done this is 37.5, truncated to 37; Math.Min holds it at 100
                // if more files are imported than were counted.
                int perc = Math.Min((int)((float)alreadyDone / (float)totalCount * 100), 100);

                worker.ReportProgress(perc, progressMessage);

                if (worker.CancellationPending)
                    return false;
            }

            return true;
        }

        public string Name
        {
            get { return Resources.Importers.Eml.ImportingFromFolder; }
        }

        /// <summary>
        /// Locates Windows Mail's root folder. 
        /// </summary>
        /// <returns>Windows Mail's root folder or null if it isn't set in registry.</returns>
        public static string GetWindowsMailRootFileName()
        {
            Microsoft.Win32.RegistryKey mailKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows Mail");
            if (mailKey == null)
                return null;
            // Returns null when the registry key is absent and an empty string when the key exists
            // without a Store Root value.
            return (string)mailKey.GetValue("Store Root", "");
        }

        /// <summary>
        /// Locates Windows Live Mail's root folder. 
        /// </summary>
        /// <returns>Windows Live Mail's root folder or null if it isn't set in registry.</returns>
        public static string GetWindowsLiveMailRootFileName()
        {
            Microsoft.Win32.RegistryKey mailKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows Live Mail");
            if (mailKey == null)
                return null;
            return (string)mailKey.GetValue("Store Root", "");
        }
    }
}
