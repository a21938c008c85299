/*
 * Imports mail, contacts, calendar events and tasks from a local Outlook profile over COM into the
 * application's storage, under a new mail folder of the fallback mail account. The constructor
 * connects once to read every store and folder into RootFolders, a tree of OutlookImportFolder
 * nodes whose Import flags decide what is copied, and records the paths of Outlook's default
 * folders. ImportDataWorker then runs on a BackgroundWorker: it opens a fresh Outlook connection,
 * counts the items in selected folders for progress, and walks each store through importFolder,
 * which picks a per-type import method by the folder's default item type and recurses into
 * subfolders. Per-item COM failures are put to the user through a dialog run on the main form's
 * thread, and MailBodyComposer builds the MIME tree for each imported message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using MailClient.UI;
using MailClient.UI.TaskDialog;
using MailClient.Windows;
using MailClient.Utils;
using MailClient.ErrorReporting;
using MailClient.Importers.Outlook.ComWrappers;
using MailClient.TimeZone;
using MailClient.Mail;
using MailClient.Contact;
using Microsoft.Win32;
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Accounts;
using System.Reflection;
using MailClient.Storage.Application.Mail;
using MailClient.Storage.Application.Contact;
using MailClient.iCalendar;
using MailClient.Storage.Application.Event;
using MailClient.Storage.Application.Task;
using MailClient.Schedule;
using MailClient.Schedule.Task;
using MailClient.Attachments;
using MailClient.Schedule.Recurrence;
using MailClient.Schedule.Event;
using MailClient.Threading;
using System.Security.Principal;
using MailClient.Schedule.Attendee;
using System.Drawing;
using Application = MailClient.Importers.Outlook.ComWrappers.Application;
using Attachment = MailClient.Importers.Outlook.ComWrappers.Attachment;
using Exception = System.Exception;
using MailItem = MailClient.Storage.Application.Mail.MailItem;
using ContactItem = MailClient.Storage.Application.Contact.ContactItem;
using TaskItem = MailClient.Storage.Application.Task.TaskItem;
using TaskStatus = MailClient.Schedule.Task.TaskStatus;
using TimeZoneInfo = MailClient.TimeZone.TimeZoneInfo;
using OlDefaultFolders = Microsoft.Office.Interop.Outlook.OlDefaultFolders;
using OlItemType = Microsoft.Office.Interop.Outlook.OlItemType;
using OlMailRecipientType = Microsoft.Office.Interop.Outlook.OlMailRecipientType;
using OlFlagStatus = Microsoft.Office.Interop.Outlook.OlFlagStatus;
using OlSensitivity = Microsoft.Office.Interop.Outlook.OlSensitivity;
using OlRecurrenceState = Microsoft.Office.Interop.Outlook.OlRecurrenceState;
using OlRecurrenceType = Microsoft.Office.Interop.Outlook.OlRecurrenceType;
using OlDaysOfWeek = Microsoft.Office.Interop.Outlook.OlDaysOfWeek;
using OlTaskStatus = Microsoft.Office.Interop.Outlook.OlTaskStatus;
using _PropertyAccessor = Microsoft.Office.Interop.Outlook._PropertyAccessor;
using _MailItem = Microsoft.Office.Interop.Outlook._MailItem;
using ContactName = MailClient.Contact.ContactName;
using ContactEmail = MailClient.Contact.ContactEmail;
using ContactTelephone = MailClient.Contact.ContactTelephone;
using ContactAddress = MailClient.Contact.ContactAddress;
using ContactHomepage = MailClient.Contact.ContactHomepage;

namespace MailClient.Importers.Outlook
{
    /// <summary>
    /// Summary description for Outlook.
    /// </summary>
    class OutlookImport : IImporterJob
    {
        /// <summary>
        /// COM wrapper for the Outlook application. Both connect and ImportDataWorker assign it a
        /// new instance and dispose it at the end of their using block, so it is only valid inside
        /// those blocks.
        /// </summary>
        private Application application;
        /// <summary>
        /// MAPI namespace of the current connection. Like application, it is reassigned and
        /// disposed by each connection, and every folder and item lookup in this class goes through
        /// it while it is live.
        /// </summary>
        private NameSpace nameSpace;
        #region Properties
        /// <summary>
        /// Selection tree filled by connect: one node per accessible store, with its subfolders as
        /// children. findOutlookImportFolder matches live MAPI folders against these nodes by
        /// FolderPath, and each node's Import flag decides whether that folder's items are copied.
        /// </summary>
        private List<OutlookImportFolder> rootFolders;
        /// <summary>
        /// Exposes the same list instance, not a copy, so changing a node's Import flag through it
        /// changes what a later ImportDataWorker run imports.
        /// </summary>
        public List<OutlookImportFolder> RootFolders
        {
            get { return rootFolders; }
        }

        /// <summary>
        /// Leading number of Outlook's version string, parsed in connect. It stays 0 if parsing
        /// fails, and the mail import then takes the code paths for the oldest versions: no
        /// property accessor and the reply-based sender lookup.
        /// </summary>
        private int majorVersion;

        #endregion

        #region Constructors

        /// <summary>
        /// Connecting in the constructor means a failed connection surfaces as an exception from
        /// new OutlookImport(), and RootFolders is filled before any caller can set selections.
        /// </summary>
        public OutlookImport()
        {
            rootFolders = new List<OutlookImportFolder>();
            connect();
        }

        #endregion

        /// <summary>
        /// Paths of Outlook's default folders, compared as strings against MAPIFolder.FolderPath.
        /// Any of them stays null when its GetDefaultFolder call or an earlier one in connect
        /// throws a COMException.
        /// </summary>
        private string inboxFolderPath;
        private string outboxFolderPath;
        private string sentMailFolderPath;
        private string deletedItemsFolderPath;
        private string draftsFolderPath;
        private string junkFolderPath;
        private string contactsFolderPath;
        private string calendarFolderPath;
        /// <summary>
        /// Number of items in folders selected for import, computed once per ImportDataWorker run.
        /// It is the denominator of the progress percentage.
        /// </summary>
        private int totalCount;
        /// <summary>
        /// Running count of items handled in the current run, whether imported, skipped by the user
        /// or skipped because they were of the wrong type. It is reset to 0 at the start of
        /// ImportDataWorker.
        /// </summary>
        private int alreadyDone;

        /// <summary>
        /// Sums messageCount over the first-level folders of every store, so items stored directly
        /// in a store's root folder are not counted. The selection checks inside messageCount need
        /// rootFolders to be filled already.
        /// </summary>
        private int calculateTotalCount()
        {
            int count = 0;
            foreach (MAPIFolder folder in nameSpace.Folders)
            {
                // Disposing each enumerated folder releases its COM reference as soon as the
                // folder has been counted.
                using (folder)
                {
                    try
                    {
                        // accessing with this property results in a COM exception for some folders
                        var fp = folder.FolderPath;
                        foreach (MAPIFolder subfolder in folder.Folders)
                        {
                            using (subfolder)
                            {
                                // Each subfolder is counted recursively, so a selected folder
                                // nested deep under unselected parents still adds its items.
                                count += messageCount(subfolder);
                            }
                        }
                    }
                    catch (COMException)
                    {
                        // MS Outlook faults when retrieiving folder.FolderPath of a non-existing folder
                        continue;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Reads Outlook's version, the default folder paths and the full folder tree in one pass.
        /// Any exception is rethrown to the constructor after the interop application object is
        /// released.
        /// </summary>
        private void connect()
        {
            Microsoft.Office.Interop.Outlook._Application app = null;
            try
            {           
                // Creates the interop application object. It is released only in the catch block
                // below.
                app = new Microsoft.Office.Interop.Outlook.ApplicationClass();
                using (this.application = new Application())
                {
                    // Takes the text before the first dot, e.g. a version of "12.0.4518" gives
                    // "12" and majorVersion 12. If the string had no dot, IndexOf would return -1
                    // and Substring would throw, and the outer catch would rethrow that exception.
                    string major = application.Version.Substring(0, application.Version.IndexOf('.'));
                    // TryParse leaves majorVersion at 0 if the text is not a number, instead of
                    // throwing.
                    int.TryParse(major, out this.majorVersion);
                    this.nameSpace = application.GetNamespace("MAPI");

                    if (this.nameSpace == null) return; // no Outlook installed? wat? impossible!

                    using (this.nameSpace)
                    {
                        try
                        {
                            // fill default folders
                            using (var defaultFolder = this.nameSpace.GetDefaultFolder(OlDefaultFolders.olFolderInbox))
                            {
                                inboxFolderPath = defaultFolder.FolderPath;
                            }

                            using (var defaultFolder = this.nameSpace.GetDefaultFolder(OlDefaultFolders.olFolderOutbox))
                            {
                                outboxFolderPath = defaultFolder.FolderPath;
                            }

                            using (var defaultFolder = this.nameSpace.GetDefaultFolder(OlDefaultFolders.olFolderSentMail))
                            {
                                sentMailFolderPath = defaultFolder.FolderPath;
                            }

                            using (var defaultFolder = this.nameSpace.GetDefaultFolder(OlDefaultFolders.olFolderDeletedItems))
                            {
                                deletedItemsFolderPath = defaultFolder.FolderPath;
                            }

                            using (var defaultFolder = this.nameSpace.GetDefaultFolder(OlDefaultFolders.olFolderDrafts))
                            {
                                draftsFolderPath = defaultFolder.FolderPath;
                            }

                            using (var defaultFolder = this.nameSpace.GetDefaultFolder(OlDefaultFolders.olFolderJunk))
                            {
                                junkFolderPath = defaultFolder.FolderPath;
                            }

                            // contacts
                            using (var defaultFolder = this.nameSpace.GetDefaultFolder(OlDefaultFolders.olFolderContacts))
                            {
                                contactsFolderPath = defaultFolder.FolderPath;
                            }

                            // calendar items
                            using (var defaultFolder = this.nameSpace.GetDefaultFolder(OlDefaultFolders.olFolderCalendar))
                            {
                                calendarFolderPath = defaultFolder.FolderPath;
                            }
                        }
                        catch (COMException)
                        {
                            // cannot get default folder? eh.
                        }

                        // Builds one root node per store. A store whose FolderPath cannot be read
                        // is left out of rootFolders entirely, so none of its folders can be
                        // selected or found later.
                        foreach (MAPIFolder folder in this.nameSpace.Folders)
                        {
                            using (folder)
                            {
                                try
                                {
                                    // accessing with this property results in a COM exception for some folders
                                    var fp = folder.FolderPath;

                                    // The node records FolderPath, which is the only key
                                    // findOutlookImportFolder uses to match it again, plus the
                                    // name and default item type.
                                    OutlookImportFolder outlookFolder = new OutlookImportFolder(folder.FolderPath, folder.Name, folder.DefaultItemType);
                                    rootFolders.Add(outlookFolder);
                                    retrieveSubfolders(folder, outlookFolder);
                                }
                                catch (COMException)
                                {
                                    // MS Outlook faults when retrieiving folder.FolderPath of a non-existing folder
                                    continue;
                                }
                            }
                        }
                    }
                }
            } catch (Exception ex) {
                // Releases only the interop application object; the wrapped application and
                // namespace are disposed by their using blocks as the exception passes through
                // them.
                if (app!=null) Marshal.ReleaseComObject(app);
                throw ex;
            }
        }

        /// <summary>
        /// Builds the selection tree recursively. A COMException on one child skips only that
        /// child, so later sibling folders are still listed.
        /// </summary>
        private void retrieveSubfolders(MAPIFolder mapifolder, OutlookImportFolder parentfolder)
        {
            // Probe read: a folder whose FolderPath throws gets no children, and the caller keeps
            // the node it already added for it.
            try
            {
                // accessing with this property results in a COM exception for some folders
                var fp = mapifolder.FolderPath;
            }
            catch (COMException)
            {
                // skip non-existing folder
                return;
            }
            foreach (MAPIFolder subfolder in mapifolder.Folders)
            {
                try
                {
                    // The subfolder is disposed after its whole subtree has been read, because the
                    // recursive call still enumerates its Folders.
                    using (subfolder) { 
                    OutlookImportFolder outlookFolder = new OutlookImportFolder(subfolder.FolderPath, subfolder.Name, subfolder.DefaultItemType);
                    parentfolder.SubFolders.Add(outlookFolder);
                    retrieveSubfolders(subfolder, outlookFolder);
                    }
                }
                catch (COMException)
                {
                    // skip non-existing folder
                    continue;
                }
            }
        }

        /// <summary>
        /// Entry point for a BackgroundWorker's DoWork event. It expects sender to be a
        /// BackgroundWorker that supports cancellation and progress reports, and it needs
        /// RootFolders with its Import flags already set, because every selection check reads that
        /// tree.
        /// </summary>
        public void ImportDataWorker(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // Registers the worker thread with CultureChanger, so the resource strings used in
            // progress and error messages are read with the same culture settings the registered
            // threads use.
            CultureChanger.Instance.AddThread(System.Threading.Thread.CurrentThread);
            try
            {
                //import mail items
                using (this.application = new Application())
                {
                    this.nameSpace = application.GetNamespace("MAPI");

                    if (this.nameSpace == null) return; // no Outlook installed? wat? impossible!

                    using (this.nameSpace)
                    {
                        // Counters must be reset and totalCount computed before any import method
                        // runs, since reportProgress divides by totalCount and the skip logic adds
                        // to alreadyDone.
                        this.alreadyDone = 0;
                        this.totalCount = this.calculateTotalCount();

                        // create import folder
                        Folder rootfolder = AccountManager.Instance.FallbackMailAccount.AccountFolder.CreateFolder(
                            new Folder(FolderType.Mail, Resources.Importers.Outlook.OutlookImport));

                        foreach (MAPIFolder folder in nameSpace.Folders)
                        {
                            using (folder)
                            {
                                //we can't stop it in the middle, so we do check between whole folder
                                if (worker.CancellationPending == true)
                                {
                                    e.Cancel = true;
                                    return;
                                }

                                // importFolder does nothing for a store with no selected folder
                                // anywhere in its tree.
                                this.importFolder(worker, folder, rootfolder);
                            }
                        }
                    }
                }
            }
            catch (COMException exception)
            {
                e.Cancel = true;
                string errormsg;
                // The mask keeps bit 31 and the low 20 bits, so codes that differ only in bits 20
                // to 30 reach the same case; e.g. 0x80070005 passes unchanged, because its 7 lies
                // in bits 16 to 19.
                uint errorcode = (uint) exception.ErrorCode & 0x800FFFFF;
                switch (errorcode)
                {
                    case 0x80004004:
                        // This case tells the user to restart the product and allow access; the
                        // product name fills the message's format placeholder.
                        errormsg = string.Format(Resources.Importers.Outlook.AccessDeniedPleaseRestartAndAllow, System.Windows.Forms.Application.ProductName);
                        break;
                    case 0x80040154:
                        errormsg = Resources.Importers.Outlook.OutlookIsNotInstalledPleaseInstallOutlookFirst;
                        break;
                    case 0x80070005:
                        errormsg = exception.Message;
                        break;
                    default:
                        // Any other code is shown in the message and also sent to the error
                        // reporter in Safe mode. The three known codes above are not reported.
                        errormsg = string.Format(Resources.Importers.Outlook.MSOutlookThrewAnExceptionWithCode, exception.ErrorCode, System.Windows.Forms.Application.ProductName);
                        Program.ErrorReporterFactory.Create().ReportException(exception, ErrorReporter.ReporterMode.Safe);
                        break;
                }

                // The message box is shown on the main form's thread and the worker continues only
                // after it returns, so completion is reported after the user dismisses it.
                invokeShowError(errormsg);
            }
            catch (Exception generalException)
            {
                // Non-COM failures, including exceptions from the storage layer, also mark the run
                // as cancelled, but they are shown without error reporting.
                e.Cancel = true;
                invokeShowError(string.Format(Resources.Importers.Outlook.AnExceptionHappened, generalException.Message));
            }

            // send signal that we have completed
            worker.ReportProgress(100, Resources.UI.Forms.Completed);
            return;
        }

        /// <summary>
        /// Finds the selection node for a live MAPI folder by comparing FolderPath strings,
        /// searching depth-first through each root and its subtree in list order. It returns the
        /// first match, or null when the folder is inaccessible or absent from the tree.
        /// </summary>
        private OutlookImportFolder findOutlookImportFolder(MAPIFolder searchfolder)
        {
            try
            {
                // once the folder wasn't found, a com exception is thrown when this is accessed
                var fp = searchfolder.FolderPath;
            }
            catch (COMException)
            {
                //folder isn't available skip it
                return null;
            }

            // A match on a root node wins before that root's subtree is searched, and earlier
            // roots are fully searched before later ones.
            foreach (OutlookImportFolder folder in this.rootFolders)
            {
                /* unfortunatelly it isn't possible to compare at the moment
                 */
                if (searchfolder.FolderPath == folder.FolderPath)
                {
                    return folder;
                }

                OutlookImportFolder sub = this.findOutlookImportFolderRecursively(searchfolder, folder);
                if (sub != null)
                {
                    return sub;
                }
            }

            return null;
        }

        /// <summary>
        /// Same FolderPath match as findOutlookImportFolder, restricted to the descendants of
        /// parentfolder, depth-first: each child is compared, and then its subtree is searched
        /// before the next child.
        /// </summary>
        private OutlookImportFolder findOutlookImportFolderRecursively(MAPIFolder searchfolder, OutlookImportFolder parentfolder)
        {
            try
            {
                // once the folder wasn't found, a com exception is thrown when this is accessed
                var fp = searchfolder.FolderPath;
            }
            catch (COMException)
            {
                //folder isn't available skip it and whole subfolders
                return null;
            }

            foreach (OutlookImportFolder folder in parentfolder.SubFolders)
            {
                /* unfortunatelly it isn't possible to compare at the moment
                 */
                if (searchfolder.FolderPath == folder.FolderPath)
                {
                    return folder;
                }
                OutlookImportFolder sub = this.findOutlookImportFolderRecursively(searchfolder, folder);
                if (sub != null)
                {
                    return sub;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true when the folder or any folder below it in the selection tree is marked for
        /// import. importFolder uses this to decide whether a folder must be created and descended
        /// into even though its own items are not selected.
        /// </summary>
        private bool containsSomeSelectedFolders(MAPIFolder searchfolder)
        {
            OutlookImportFolder outlookImportFolder = this.findOutlookImportFolder(searchfolder);
            if(outlookImportFolder == null)
            {
                return false;
            }
            else if(outlookImportFolder.Import == true)
            {
                return true;
            }

            foreach (OutlookImportFolder sub in outlookImportFolder.SubFolders)
            {
                if (this.containsSomeSelectedFoldersRecursively(sub) == true)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Depth-first check that stops at the first node with Import set; e.g. root unselected,
        /// child unselected, grandchild selected gives true after three node visits.
        /// </summary>
        private bool containsSomeSelectedFoldersRecursively(OutlookImportFolder currentfolder)
        {
            //null-check from recursing down
            if (currentfolder == null) return false;
            if(currentfolder.Import == true)
            {
                return true;
            }

            foreach (OutlookImportFolder sub in currentfolder.SubFolders)
            {
                if(this.containsSomeSelectedFoldersRecursively(sub) == true)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Decides whether a folder's own items are copied. A folder not found in the tree, e.g.
        /// one added in Outlook after connect built it, counts as unselected.
        /// </summary>
        private bool isSelectedForImport(MAPIFolder searchfolder)
        {
            OutlookImportFolder outlookImportFolder = this.findOutlookImportFolder(searchfolder);
            if(outlookImportFolder == null)
            {
                return false;
            }
            return outlookImportFolder.Import;
        }

        /// <summary>
        /// Maps an Outlook mail folder to the fallback account's special folder of the same role by
        /// comparing FolderPath with the default folder paths recorded in connect. It returns null
        /// for non-mail folders and for mail folders that match none of them; a null recorded path
        /// never matches, because Equals on a non-null path returns false for null.
        /// </summary>
        private Folder getDestinationMailFolder(MAPIFolder searchfolder)
        {
            Folder destinationfolder = null;
            // process here only email foders
            if (searchfolder.DefaultItemType == OlItemType.olMailItem)
            {
                if (searchfolder.FolderPath.Equals(this.inboxFolderPath) == true)
                {
                    destinationfolder = AccountManager.Instance.FallbackMailAccount.GetSpecialFolder(SpecialFolderType.Inbox);
                }
                else if (searchfolder.FolderPath.Equals(this.outboxFolderPath) == true)
                {
                    destinationfolder = AccountManager.Instance.FallbackMailAccount.GetSpecialFolder(SpecialFolderType.Outbox);
                }
                else if (searchfolder.FolderPath.Equals(this.sentMailFolderPath) == true)
                {
                    destinationfolder = AccountManager.Instance.FallbackMailAccount.GetSpecialFolder(SpecialFolderType.Sent);
                }
                else if (searchfolder.FolderPath.Equals(this.deletedItemsFolderPath) == true)
                {
                    destinationfolder = AccountManager.Instance.FallbackMailAccount.GetSpecialFolder(SpecialFolderType.Trash);
                }
                else if (searchfolder.FolderPath.Equals(this.draftsFolderPath) == true)
                {
                    destinationfolder = AccountManager.Instance.FallbackMailAccount.GetSpecialFolder(SpecialFolderType.Draft);
                }
                else if (searchfolder.FolderPath.Equals(this.junkFolderPath) == true)
                {
                    destinationfolder = AccountManager.Instance.FallbackMailAccount.GetSpecialFolder(SpecialFolderType.Spam);
                }
                else
                {
                    destinationfolder = null;
                }
            }
            return destinationfolder;
        }

        /// <summary>
        /// Counts the items of this folder, if it is selected, plus those of every selected folder
        /// below it. All items are counted regardless of type, matching the import loops, which
        /// also count items of the wrong type as done.
        /// </summary>
        private int messageCount(MAPIFolder folder)
        {
            int count = 0;

            if (isSelectedForImport(folder))
            {
                // Items is disposed right after its Count is read, so only the count is kept and
                // no item is loaded.
                using (Items items = folder.Items)
                {
                    count += items.Count;
                }
            }

            foreach (MAPIFolder subfolder in folder.Folders)
            {
                using (subfolder)
                {
                    count += messageCount(subfolder);
                }
            }

            return count;
        }

        /// <summary>
        /// Copies the items of one Outlook mail folder into a new mail folder created under
        /// rootfolder and returns the folder that subfolders should be imported into. The
        /// destination is created even when this folder is unselected, so that selected subfolders
        /// have a parent. Messages are buffered in chunk and written to storage in batches.
        /// </summary>
        Folder importMailFolder(BackgroundWorker worker, MAPIFolder outlookfolder, Folder rootfolder)
        {
            List<MailItem> chunk = new List<MailItem>();
            // Sum of importedMail.Size over the messages in chunk; it decides when the chunk is
            // written.
            long chunksize = 0;
            Folder currentfolder = rootfolder.CreateFolder(new Folder(FolderType.Mail, outlookfolder.Name));
            if(isSelectedForImport(outlookfolder)) {
                using (Items items = outlookfolder.Items) {
                    // totalitems and itemdone are only used by SkipFolder, to add the items not
                    // yet handled in this folder to alreadyDone.
                    int totalitems = items.Count;
                    int itemdone = 0;
                    foreach (object item in items)
                    {
                        // Because this is an outer loop, we can let the transfer process
                        // here.  We do this before we do anything else in each loop to 
                        // free up resources.
                        //
                        if (worker.CancellationPending)
                        {
                            {
                                // anyway do cancellation
                                //only possible, when all import items are added to storage
                                //unfortunatelly even this can't protect from storange corupption - because the client can be abruptly terminated with sigkill etc
                                break;
                            }
                        }

                        // get current mailitem
                        Microsoft.Office.Interop.Outlook.MailItem outlookmail = item as Microsoft.Office.Interop.Outlook.MailItem;
                        // Items that are not mail, such as meeting requests or reports kept in a
                        // mail folder, are released and counted as done without being imported, so
                        // the progress total still adds up.
                        if (outlookmail == null)
                        {
                            Marshal.ReleaseComObject(item);
                            this.alreadyDone++;
                            itemdone++;
                            this.reportProgress(worker, outlookfolder.Name);
                            continue;
                        }
                        try
                        {
                            using (ComWrappers.MailItem mailitem = new ComWrappers.MailItem(outlookmail))
                            {
                                if (worker.CancellationPending == true)
                                {
                                    // if we have NOT committed data yet, discard any uncommited data 
                                    return currentfolder;
                                }
                                // A new composer per message, since it keeps the body and
                                // attachment parts of one message only.
                                OutlookImport.MailBodyComposer bodyComposer = new OutlookImport.MailBodyComposer();
                                // Either body may be null; SetMainBody picks the MIME layout from
                                // which ones are present.
                                bodyComposer.SetMainBody(mailitem.HTMLBody, mailitem.Body);
                                foreach (Attachment attachment in mailitem.Attachments)
                                {
                                    using (attachment)
                                    {
                                        if (worker.CancellationPending == true)
                                        {
                                            // if we have NOT committed data yet, discard any uncommited data 
                                            return currentfolder;
                                        }
                                        // unfortunatelly there isn't any built in way how to stream the attachment, even from read-only item
                                        string filename = System.IO.Path.GetTempFileName();
                                        attachment.SaveAsFile(filename);

                                        MailComposer.MimePart attachmentPart = bodyComposer.AddAttachment(attachment.FileName, "application", "octet-stream",
                                            new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete));
                                        // The part's Name is replaced with the attachment's
                                        // display name, while the disposition filename set by
                                        // AddAttachment stays attachment.FileName.
                                        attachmentPart.Name = attachment.DisplayName;
                                        //parsing the same properties as we export
                                        if (this.majorVersion >= 12)
                                        {
                                            try
                                            {
                                                // The value read here replaces the generic
                                                // application/octet-stream media type set by
                                                // AddAttachment. If it is not a string, the as cast
                                                // yields null and MediaType becomes null.
                                                attachmentPart.MediaType = ((_PropertyAccessor)attachment.ComObject.PropertyAccessor).GetProperty("http://schemas.microsoft.com/mapi/proptag/0x370e001e") as string;
                                            }
                                            catch { }
                                            try
                                            {
                                                attachmentPart.ContentId = ((_PropertyAccessor)attachment.ComObject.PropertyAccessor).GetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001e") as string;
                                            }
                                            catch { }
                                            try
                                            {
                                                attachmentPart.ContentLocation = ((_PropertyAccessor)attachment.ComObject.PropertyAccessor).GetProperty("http://schemas.microsoft.com/mapi/proptag/0x3713001e") as string;
                                            }
                                            catch { }
                                            try
                                            {
                                                // Marks the part inline only when the property
                                                // converts to exactly 1; any other value sets Inline
                                                // to false, and a failed read leaves the disposition
                                                // as it was.
                                                attachmentPart.ContentDisposition.Inline = Convert.ToInt32(((_PropertyAccessor)attachment.ComObject.PropertyAccessor).GetProperty("http://schemas.microsoft.com/mapi/proptag/0x7ffe000b")) == 1;
                                            }
                                            catch { }

                                        }
                                        // Deleting the temporary file here keeps one temporary
                                        // file per attachment from outliving the loop; the open
                                        // stream still holds the data.
                                        File.Delete(filename);
                                    }
                                }
                                // determine sender/from address
                                // sender handling here
                                // outlook has 2 props senderEmail and senderName, smart outlook, it doesn't contain NULL as sender
                                MailEnvelope envelope = null;

                                try
                                {
                                        // Transport headers are not available for internal emails.
                                    if(majorVersion >= 12)
                                    {
                                        string transportHeaders;
                                        // Reads the message's raw header block as one string. When
                                        // it is present, the envelope is built from the parsed
                                        // headers and the recipient-based path below is skipped.
                                        transportHeaders = ((_PropertyAccessor)((_MailItem)mailitem.ComObject).PropertyAccessor).GetProperty("http://schemas.microsoft.com/mapi/proptag/0x007d001e") as string;
                                        if(!String.IsNullOrEmpty(transportHeaders)) {
                                            // ASCII encoding turns any non-ASCII character in the
                                            // header text into '?' before MailHeaderDictionary
                                            // parses the stream.
                                            MailHeaderDictionary headers = new MailHeaderDictionary(new MemoryStream(Encoding.ASCII.GetBytes(transportHeaders)));
                                            envelope = new MailEnvelope(headers);
                                        }
                                    }
                                }
                                catch { }
                                //excpetion-free access to important item properties
                                // rather first try to explain this: http://social.msdn.microsoft.com/forums/en-US/vsto/thread/69b0935c-a1b7-4492-a0c3-b651d8f06b86/
                                // technical details can be found in: http://msdn.microsoft.com/en-us/library/bb176437(office.12).aspx

                                if (envelope == null)
                                {
                                    // Fallback path: the envelope is assembled from the recipient
                                    // list. Recipients without an Address are ignored, and a
                                    // recipient of type olOriginator becomes the sender.
                                    MailAddress sender = null;

                                    MailAddressCollection to = new MailAddressCollection();
                                    MailAddressCollection cc = new MailAddressCollection();
                                    MailAddressCollection bcc = new MailAddressCollection();
                                    using (Recipients recipients = mailitem.Recipients)
                                    {
                                        foreach (Recipient recipient in recipients)
                                        {
                                            using (recipient)
                                            {
                                                if (recipient.Address != null)
                                                {
                                                    MailAddress address = new MailAddress(recipient.Name, recipient.Address);
                                                    // Recipient types other than the four listed fall
                                                    // through the switch and are ignored.
                                                    switch ((OlMailRecipientType)recipient.Type)
                                                    {
                                                        case OlMailRecipientType.olOriginator: sender = address; break;
                                                        case OlMailRecipientType.olTo: to.Add(address); break;
                                                        case OlMailRecipientType.olCC: cc.Add(address); break;
                                                        case OlMailRecipientType.olBCC: bcc.Add(address); break;
                                                    }

                                                }
                                            }
                                        }
                                    }
                                    // When no originator recipient was found, versions below 11
                                    // take the first addressed recipient of a reply to the
                                    // message. Later versions use SenderEmailAddress, and either
                                    // path ends with an empty string converted by MailAddress's
                                    // explicit cast when nothing is found.
                                    if (sender == null)
                                    {
                                        if (majorVersion < 11)
                                        {   // version 10 and lower
                                            // Reply() creates a new item whose recipients hold the
                                            // original sender; it is disposed at the end of the
                                            // block and only its first addressed recipient is
                                            // used.
                                            using (ComWrappers.MailItem mi = mailitem.Reply())
                                            {
                                                using (Recipients recipients = mi.Recipients)
                                                {
                                                    foreach (Recipient recipient in recipients)
                                                    {
                                                        using (recipient)
                                                        {
                                                            if (recipient.Address != null)
                                                            {
                                                                MailAddress address = new MailAddress(
                                                                   recipient.Name, recipient.Address);
                                                                sender = address;
                                                                // This break leaves only the foreach over the
                                                                // reply's recipients, after the first recipient with
                                                                // an address.
                                                                break;
                                                            }
                                                           
                                                        }
                                                    }
                                                }
                                            }
                                            if(sender == null)
                                            {
                                                sender = (MailAddress) string.Empty;
                                            }
                                        }
                                        else
                                        {
                                            sender = (MailAddress) (mailitem.SenderEmailAddress ?? string.Empty);
                                        }
                                    }

                                    MailAddress replyTo;

                                    using (Recipients recipients = mailitem.ReplyRecipients)
                                    {
                                        // Only the first reply recipient is used; with no reply
                                        // recipients, the sender found above is used as reply-to.
                                        if (recipients.Count > 0)
                                        {
                                            using (Recipient recipient = recipients[1]) //index starts from one
                                            {
                                                MailAddress address = new MailAddress(
                                                    recipient.Name, recipient.Address);
                                                replyTo = address;
                                            }
                                        }
                                        else // if there isn't anything just use cached sender
                                        {
                                            replyTo = sender;
                                        }
                                    }
                                    // standard mail settings, nothing related to Importing, just MIME type
                                    envelope = new MailEnvelope((mailitem.SentOn.Year < 4000) ? mailitem.SentOn : mailitem.ReceivedTime, mailitem.Subject ?? string.Empty, sender, sender, replyTo, to, cc, bcc, null, null);
                                }

                                // The message is stored as received on the fallback account, with
                                // ReceivedTime as its timestamp, even for items from sent, draft
                                // or outbox folders.
                                MailItem importedMail = new MailItem(
                                    new Mail.MailComposer(envelope, bodyComposer.GenerateStructure()),
                                    AccountManager.Instance.FallbackMailAccount, MailType.Received, mailitem.ReceivedTime, null, null, null);
                                // Read state and flag are copied: any flag status other than
                                // olNoFlag, including a completed flag, becomes Flagged.
                                if (mailitem.UnRead == false)
                                {
                                    importedMail.Flags |= MailFlags.HasBeenRead;
                                }
                                if (mailitem.FlagStatus != OlFlagStatus.olNoFlag)
                                {
                                    importedMail.Flags |= MailFlags.Flagged;
                                }

                                // once we have stored at least one message - UNSAFE region begins here
                                //message can be imported only once imported, otherwise UNDO is necessary

                                this.alreadyDone++;
                                itemdone++;

                                chunk.Add(importedMail);

                                //stats for memory saving
                                chunksize += importedMail.Size;    
                                // The chunk is written when its messages exceed 1 MiB in total or
                                // when this is the last counted item of the run; e.g. three 400
                                // KiB messages give 1,228,800 bytes, over the 1,048,576 limit, so
                                // all three are stored at once. Otherwise messages wait in memory.
                                if (this.alreadyDone >= totalCount || chunksize > 1024 * 1024)
                                {
                                    currentfolder.MailItems.AddRange(chunk.ToArray());
                                    chunk.Clear();
                                    chunksize = 0;
                                }
                                //update interface
                                this.reportProgress(worker, outlookfolder.Name);
                            }
                            // move to the next row

                        }
                        catch (COMException exception)
                        {
                            // Blocks this worker thread until the user chooses in the dialog; the
                            // choice decides whether to go on with the next item, leave the
                            // folder, or stop the run.
                            AskUserResult decision = invokeAskUserOnFailure(exception);
                            switch (decision)
                            {
                                case AskUserResult.SkipItem:
                                    this.alreadyDone++;
                                    itemdone++;
                                    break;
                                case AskUserResult.SkipFolder:
                                    // SkipFolder counts the items not yet handled as done, so the
                                    // progress percentage stays consistent, e.g. 40 items with 10
                                    // handled adds 30. It returns rootfolder without writing
                                    // chunk, so subfolders are imported under rootfolder and the
                                    // buffered messages are not stored.
                                    this.alreadyDone += totalitems - itemdone;
                                    return rootfolder;
                                case AskUserResult.Cancel:
                                    // CancelAsync only raises CancellationPending; importFolder
                                    // and ImportDataWorker check that flag afterwards to stop the
                                    // run.
                                    worker.CancelAsync();
                                    return rootfolder;
                            }
                        }
                    }

                    // unsafe region end - from this moment it's possible to leave Import without cleaning $app.storage 
                    // current folder
                    if (chunk.Count > 0)
                    {
                        currentfolder.MailItems.AddRange(chunk.ToArray());
                        chunk.Clear();
                    }
                    // unsafe region end
                }
            }
            return currentfolder;
        }

        /// <summary>
        /// Reports progress as alreadyDone / totalCount * 100, truncated to an int; e.g. 37 of 150
        /// gives 24.67, reported as 24. When alreadyDone has passed totalCount, 100 is reported,
        /// while the text still shows the real counts.
        /// </summary>
        private void reportProgress(BackgroundWorker worker, string foldername)
        {
            string progresstext = string.Format(Resources.Importers.Outlook.ImportingFolderCompleted, foldername, this.alreadyDone.ToString(), this.totalCount.ToString());
            // we can't just rely on this value, because once the folder item and errors occured
            // we can't continue rightly only way to notify is showing more than 100%
            if (this.alreadyDone > this.totalCount)
            {
                worker.ReportProgress(100, progresstext);
            }
            else
            {
                worker.ReportProgress((int)(((float)this.alreadyDone / (float)this.totalCount) * 100), progresstext);
            }
        }

        /// <summary>
        /// Copies the contacts of one Outlook contact folder into a new contact folder under
        /// rootfolder, mapping Outlook's fixed fields onto a ContactComposer. It returns the folder
        /// to import subfolders into, which is the new folder or, after cancel or SkipFolder,
        /// rootfolder.
        /// </summary>
        Folder importContactFolder(BackgroundWorker worker, MAPIFolder outlookfolder, Folder rootfolder)
        {
            Folder currentfolder = rootfolder.CreateFolder(new Folder(FolderType.Contact, outlookfolder.Name));

            if (!isSelectedForImport(outlookfolder))
            {
                return currentfolder;
            }

            using (Items items = outlookfolder.Items)
            {
                int totalitems = items.Count;
                int itemdone = 0;
                foreach (object item in items)
                {
                    // Because this is an outer loop, we can let the transfer process
                    // here.  We do this before we do anything else in each loop to 
                    // free up resources.
                    //
                    if (worker.CancellationPending)
                    {
                        {
                            // anyway do cancellation
                            //only possible, when all import items are added to storage
                            //unfortunatelly even this can't protect from storange corupption - because the client can be abruptly terminated with sigkill etc
                            return rootfolder;
                        }
                    }

                    // get current contact item
                    Microsoft.Office.Interop.Outlook.ContactItem outlookcontact = item as Microsoft.Office.Interop.Outlook.ContactItem;
                    // Items that are not contacts are released and counted as done; totalitems is
                    // also raised, so SkipFolder's remaining-items sum stays correct.
                    if (outlookcontact == null)
                    {
                        Marshal.ReleaseComObject(item);
                        totalitems++;
                        this.alreadyDone++;
                        this.reportProgress(worker, outlookfolder.Name);
                        continue;
                    }
                    try
                    {
                        ComWrappers.ContactItem contact = new ComWrappers.ContactItem(outlookcontact);
                        ScheduleClass scheduleClass;
                        // Maps Outlook sensitivity onto a schedule class: olNormal becomes Public,
                        // olPrivate and olPersonal both become Private, olConfidential becomes
                        // Confidential, and any other value is passed on by its enum name.
                        switch (contact.Sensitivity)
                        {
                            case OlSensitivity.olNormal:
                                scheduleClass = new ScheduleClass(StandardScheduleClass.Public);
                                break;
                            case OlSensitivity.olPrivate:
                            case OlSensitivity.olPersonal:
                                scheduleClass = new ScheduleClass(StandardScheduleClass.Private);
                                break;
                            case OlSensitivity.olConfidential:
                                scheduleClass = new ScheduleClass(StandardScheduleClass.Confidential);
                                break;
                            default:
                                scheduleClass = new ScheduleClass(contact.Sensitivity.ToString());
                                break;
                        }

                        using (contact)
                        {
                            // Every string field goes through ?? string.Empty, so the composer
                            // never receives null for them; the composer's reference-type slots
                            // that Outlook has no field for are passed as null.
                            ContactComposer composer = new ContactComposer(
                                ContactType.Contact, Gender.Unknown, contact.Birthday,
                                new ContactName(
                                    contact.Title ?? string.Empty, contact.FirstName ?? string.Empty, contact.MiddleName ?? string.Empty, contact.LastName ?? string.Empty,
                                    contact.Suffix ?? string.Empty, string.Empty, contact.NickName ?? string.Empty, contact.Initials ?? string.Empty, string.Empty),
                                contact.FileAs ?? string.Empty, string.Empty, string.Empty, string.Empty,
                                null, null, null, null, null, contact.Body ?? string.Empty, string.Empty, contact.CompanyName ?? string.Empty, contact.JobTitle ?? string.Empty,
                                null, null, null, contact.AssistantName ?? string.Empty, contact.AssistantTelephoneNumber ?? string.Empty,
                                contact.ManagerName ?? string.Empty, string.Empty, contact.ReferredBy ?? string.Empty, contact.Spouse ?? string.Empty, contact.Children ?? string.Empty, contact.Anniversary,
                                contact.Hobby ?? string.Empty,
                                contact.Department ?? string.Empty, DateTime.MinValue, DateTime.MinValue,
                                contact.Profession ?? string.Empty, contact.OfficeLocation ?? string.Empty, contact.Account ?? string.Empty,
                                scheduleClass, null);

                            // Joins the non-empty first, middle and last names with a space after
                            // each of the first two; e.g. "Ann", "" and "Lee" give "Ann Lee",
                            // while a contact with only a first name gets "Ann " with a trailing
                            // space.
                            composer.Name.DisplayName = (string.IsNullOrEmpty(composer.Name.FirstName) ? string.Empty : composer.Name.FirstName + " ")
                                                        + (string.IsNullOrEmpty(composer.Name.MiddleName) ? string.Empty : composer.Name.MiddleName + " ")
                                                        + (string.IsNullOrEmpty(composer.Name.LastName) ? string.Empty : composer.Name.LastName);

                            //dumb mail import
                            if (!string.IsNullOrEmpty(contact.Email1Address))
                            {
                                composer.Emails.Add(
                                    new ContactEmail((MailAddress) (contact.Email1Address ?? string.Empty), "EMAIL_1", string.Empty, true));
                            }

                            if (!string.IsNullOrEmpty(contact.Email2Address))
                            {
                                composer.Emails.Add(
                                    new ContactEmail((MailAddress) (contact.Email2Address ?? string.Empty), "EMAIL_2", string.Empty, true));
                            }
                            if (!string.IsNullOrEmpty(contact.Email3Address))
                            {
                                composer.Emails.Add(
                                    new ContactEmail((MailAddress) (contact.Email3Address ?? string.Empty), "EMAIL_3", string.Empty, true));
                            }
                            
                            //dumb telephones
                            if (!string.IsNullOrEmpty(contact.PrimaryTelephoneNumber))
                            {
                                composer.Telephones.Add(
                                    new ContactTelephone(string.Empty, contact.PrimaryTelephoneNumber, string.Empty, "OTHER_1", string.Empty, true));
                            }
                            if (!string.IsNullOrEmpty(contact.MobileTelephoneNumber))
                            {
                                composer.Telephones.Add(
                                    new ContactTelephone(string.Empty, contact.MobileTelephoneNumber, string.Empty, "CELL_1", string.Empty, composer.Telephones.Count == 0));
                            }
                            if (!string.IsNullOrEmpty(contact.HomeTelephoneNumber))
                            {
                                composer.Telephones.Add(
                                    new ContactTelephone(string.Empty, contact.HomeTelephoneNumber, string.Empty, "HOME_1", string.Empty, composer.Telephones.Count == 0));
                            }
                            if (!string.IsNullOrEmpty(contact.Home2TelephoneNumber))
                            {
                                composer.Telephones.Add(
                                    new ContactTelephone(string.Empty, contact.Home2TelephoneNumber, string.Empty, "HOME_2", string.Empty, composer.Telephones.Count == 0));
                            }
                            if (!string.IsNullOrEmpty(contact.BusinessTelephoneNumber))
                            {
                                composer.Telephones.Add(
                                    new ContactTelephone(string.Empty, contact.BusinessTelephoneNumber, string.Empty, "WORK_1", string.Empty, composer.Telephones.Count == 0));
                            }
                            if (!string.IsNullOrEmpty(contact.Business2TelephoneNumber))
                            {
                                composer.Telephones.Add(
                                    new ContactTelephone(string.Empty, contact.Business2TelephoneNumber, string.Empty, "WORK_2", string.Empty, composer.Telephones.Count == 0));
                            }
                            if (!string.IsNullOrEmpty(contact.BusinessFaxNumber))
                            {
                                composer.Telephones.Add(
                                    new ContactTelephone(string.Empty, contact.BusinessFaxNumber, string.Empty, "FAXWORK_1", string.Empty, false));
                            }
                            
                            // Both addresses are added even when all their fields are empty. The
                            // mailing address is added while the list is empty, so it gets true
                            // and the business address gets false.
                            composer.Addresses.Add(
                                new ContactAddress(
                                    string.Empty, 
                                    contact.MailingAddressStreet ?? string.Empty, 
                                    string.Empty,
                                    contact.MailingAddressCity ?? string.Empty, 
                                    contact.MailingAddressCountry ?? string.Empty, 
                                    contact.MailingAddressPostalCode ?? string.Empty, 
                                    "HOME_1", 
                                    string.Empty, 
                                    string.Empty, 
                                    composer.Addresses.Count == 0));
                            
                            composer.Addresses.Add(
                                new ContactAddress(
                                    string.Empty, contact.BusinessAddressStreet ?? string.Empty, 
                                    string.Empty,
                                    contact.BusinessAddressCity ?? string.Empty, 
                                    contact.BusinessAddressCountry ?? string.Empty, 
                                    contact.BusinessAddressPostalCode ?? string.Empty, 
                                    "WORK_1", 
                                    string.Empty, 
                                    string.Empty, 
                                    composer.Addresses.Count == 0));

                            if (!string.IsNullOrEmpty(contact.WebPage))
                            {
                                composer.URIs.Add(new ContactHomepage(contact.WebPage, "URL_1", string.Empty));
                            }

                            // The IM address is stored as a homepage entry with the label "IM",
                            // next to the web page.
                            if (!string.IsNullOrEmpty(contact.IMAddress))
                            {
                                composer.URIs.Add(new ContactHomepage(contact.IMAddress, "IM", string.Empty));
                            }

                            currentfolder.ContactItems.Add(new ContactItem(composer));
                            // Progress is reported before alreadyDone is raised, so the count
                            // shown for a contact lags one behind the items actually handled.
                            this.reportProgress(worker, outlookfolder.Name);

                            alreadyDone++;
                            itemdone++;
                            // move to the next
                        }
                    }
                    catch (COMException exception)
                    {
                        AskUserResult decision = invokeAskUserOnFailure(exception);
                        switch (decision)
                        {
                            case AskUserResult.SkipItem:
                                alreadyDone++;
                                itemdone++;
                                break;
                            case AskUserResult.SkipFolder:
                                alreadyDone += totalitems - itemdone;
                                return rootfolder;
                            case AskUserResult.Cancel:
                                worker.CancelAsync();
                                return rootfolder;
                        }
                    }
                }
            }

            return currentfolder;
        }

        /// <summary>
        /// Copies the appointments of one Outlook calendar folder as events, including recurrence
        /// rules, deleted occurrences and modified occurrences. It returns the new event folder, or
        /// rootfolder after SkipFolder or Cancel. Unlike the mail and task loops, cancellation is
        /// checked after each appointment has been added, not before.
        /// </summary>
        Folder importCalendarFolder(BackgroundWorker worker, MAPIFolder outlookfolder, Folder rootfolder)
        {
            Folder currentfolder = rootfolder.CreateFolder(rootfolder.CreateFolder(new Folder(FolderType.Event, outlookfolder.Name)));

            Items items = outlookfolder.Items;
            if (!isSelectedForImport(outlookfolder))
            {
                return currentfolder;
            }

            using (items)
            {
                int totalitems = items.Count;
                int itemdone = 0;
                foreach (object item in items)
                {
                    // get current appointment
                    Microsoft.Office.Interop.Outlook.AppointmentItem outlookappointment = item as Microsoft.Office.Interop.Outlook.AppointmentItem;
                    if (outlookappointment == null)
                    {
                        Marshal.ReleaseComObject(item);
                        this.alreadyDone++;
                        itemdone++;
                        this.reportProgress(worker, outlookfolder.Name);
                        continue;
                    }
                    try
                    {
                        // The master item is imported first with no parent and DateTime.MinValue
                        // as its recurrence id. Modified occurrences are imported later with this
                        // event as their parent.
                        using (AppointmentItem appointment = new AppointmentItem(outlookappointment))
                        {
                            EventItem import = this.ImportEventItem(appointment, null, DateTime.MinValue);
                            // Only a recurrence master gets a recurrence rule; single
                            // appointments, occurrences and exceptions are imported as plain
                            // events.
                            bool isRecurring = (appointment.RecurrenceState == OlRecurrenceState.olApptMaster);

                            using (RecurrencePattern recurrence = isRecurring ? appointment.GetRecurrencePattern() : null)
                            {
                                if (isRecurring)
                                {
                                    import.Recurrence.RecurrenceStart = import.Start;
                                    import.Recurrence.RecurrenceDuration = import.End - import.Start;

                                    // Maps Outlook recurrence types onto frequency plus BYDAY,
                                    // BYMONTHDAY and BYMONTH style fields. Both "Nth" types pass
                                    // the pattern's Instance into GetDaysFromMask, and a type not
                                    // listed leaves only the start and duration set.
                                    switch (recurrence.RecurrenceType)
                                    {
                                        case OlRecurrenceType.olRecursDaily:
                                            import.Recurrence.Frequency = RecurrenceFrequency.Daily;
                                            import.Recurrence.Interval = recurrence.Interval;
                                            break;
                                        case OlRecurrenceType.olRecursWeekly:
                                            import.Recurrence.Frequency = RecurrenceFrequency.Weekly;
                                            import.Recurrence.Interval = recurrence.Interval;
                                            if (recurrence.DayOfWeekMask != 0)
                                            {
                                                import.Recurrence.ByDay = GetDaysFromMask(recurrence.DayOfWeekMask, 0);
                                            }
                                            break;
                                        case OlRecurrenceType.olRecursMonthly:
                                            import.Recurrence.Frequency = RecurrenceFrequency.Monthly;
                                            import.Recurrence.Interval = recurrence.Interval;
                                            import.Recurrence.ByMonthDay = new int[] { recurrence.DayOfMonth };
                                            break;
                                        case OlRecurrenceType.olRecursMonthNth:
                                            import.Recurrence.Frequency = RecurrenceFrequency.Monthly;
                                            import.Recurrence.Interval = recurrence.Interval;
                                            if (recurrence.DayOfWeekMask != 0)
                                            {
                                                import.Recurrence.ByDay = GetDaysFromMask(recurrence.DayOfWeekMask, recurrence.Instance == 5 ? -1 : recurrence.Instance);
                                            }
                                            break;
                                        case OlRecurrenceType.olRecursYearly:
                                            import.Recurrence.Frequency = RecurrenceFrequency.Yearly;
                                            import.Recurrence.Interval = recurrence.Interval;
                                            import.Recurrence.ByMonth = new int[] { recurrence.MonthOfYear };
                                            import.Recurrence.ByMonthDay = new int[] { recurrence.DayOfMonth };
                                            break;
                                        case OlRecurrenceType.olRecursYearNth:
                                            import.Recurrence.Frequency = RecurrenceFrequency.Yearly;
                                            import.Recurrence.Interval = recurrence.Interval;
                                            if (recurrence.DayOfWeekMask != 0)
                                            {
                                                import.Recurrence.ByDay = GetDaysFromMask(recurrence.DayOfWeekMask, recurrence.Instance == 5 ? -1 : recurrence.Instance);
                                            }
                                            import.Recurrence.ByMonth = new int[] { recurrence.MonthOfYear };
                                            break;
                                    }

                                    // An end date or an occurrence count in Outlook both become a
                                    // Count of occurrences; a pattern with no end gets no Count.
                                    if (!recurrence.NoEndDate)
                                    {
                                        import.Recurrence.Count = recurrence.Occurrences;
                                    }
                                }

                                // The master is added before its exceptions, which are collected
                                // in a separate list and added after the loop.
                                currentfolder.EventItems.Add(import);

                                if (isRecurring)
                                {
                                    using (var recur = appointment.GetRecurrencePattern())
                                    {
                                        List<EventItem> exceptions = new List<EventItem>();

                                        // Deleted occurrences become entries in
                                        // ExceptionRecurrenceIds; changed ones become separate
                                        // events that refer back to the master and are listed in
                                        // OverriddenRecurrenceIds.
                                        foreach (ComWrappers.Exception exception in recur.Exceptions)
                                        {
                                            if (exception.Deleted)
                                            {
                                                int length = import.Recurrence.ExceptionRecurrenceIds.Length;
                                                
                                                var exceptionids = import.Recurrence.ExceptionRecurrenceIds;

                                                // Array.Resize creates a new array one longer than
                                                // before, so the result is assigned back to the
                                                // recurrence; each deletion therefore copies the
                                                // whole array.
                                                Array.Resize<DateTime>(ref exceptionids, length + 1);
                                                // The deleted occurrence's id combines the original
                                                // date with the master's start time of day; e.g. a
                                                // deleted 10:30 occurrence on day D gets D at
                                                // 10:30:00.
                                                exceptionids[length] = new DateTime(exception.OriginalDate.Year,
                                                    exception.OriginalDate.Month, exception.OriginalDate.Day,
                                                    import.Start.Hour, import.Start.Minute, import.Start.Second);

                                                import.Recurrence.ExceptionRecurrenceIds = exceptionids;
                                            }
                                            else
                                            {
                                                // The modified occurrence is imported with the
                                                // master as parent and its original date as
                                                // recurrence id, converted to UTC inside
                                                // ImportEventItem.
                                                EventItem imported = this.ImportEventItem(exception.AppointmentItem, import, exception.OriginalDate);
                                                exceptions.Add(imported);
                                                int length = import.Recurrence.OverriddenRecurrenceIds.Length;

                                                var overriddenids = import.Recurrence.OverriddenRecurrenceIds;

                                                // The resized array is assigned back first, and the
                                                // new slot is filled through the property
                                                // afterwards; this works because the property then
                                                // returns that same array.
                                                Array.Resize<DateTime>(ref overriddenids, length + 1);

                                                import.Recurrence.OverriddenRecurrenceIds = overriddenids;

                                                import.Recurrence.OverriddenRecurrenceIds[length] = exception.OriginalDate;
                                            }
                                        }

                                        currentfolder.EventItems.AddRange(exceptions);
                                    }
                                }
                            }
                            
                            // Checked after the current appointment and its exceptions have been
                            // added, so a cancel never leaves a master without its exceptions.
                            if (worker.CancellationPending == true)
                            {
                                return currentfolder;
                            }
                            //otherwise process the import
                            this.reportProgress(worker, outlookfolder.Name);

                            alreadyDone++;
                            itemdone++;
                            // move to the next
                        }
                    }
                    catch (COMException exception)
                    {
                        AskUserResult decision = invokeAskUserOnFailure(exception);
                        switch (decision)
                        {
                            case AskUserResult.SkipItem:
                                alreadyDone++;
                                itemdone++;
                                break;
                            case AskUserResult.SkipFolder:
                                alreadyDone += totalitems - itemdone;
                                return rootfolder;
                            case AskUserResult.Cancel:
                                worker.CancelAsync();
                                return rootfolder;
                        }
                    }
                }
            }
            return currentfolder;
        }

        /// <summary>
        /// Copies the tasks of one Outlook task folder through ImportTaskItem into a new task
        /// folder under rootfolder. It follows the same counting, cancellation and user-decision
        /// rules as the mail loop, without chunking.
        /// </summary>
        Folder importTaskFolder(BackgroundWorker worker, MAPIFolder outlookfolder, Folder rootfolder)
        {
            Folder currentfolder = rootfolder.CreateFolder(new Folder(FolderType.Task, outlookfolder.Name));

            Items items = outlookfolder.Items;
            if (!isSelectedForImport(outlookfolder))
            {
                return currentfolder;
            }

            using (items)
            {
                int totalitems = items.Count;
                int itemdone = 0;
                foreach (object item in items)
                {
                    // Because this is an outer loop, we can let the transfer process
                    // here.  We do this before we do anything else in each loop to 
                    // free up resources.
                    //
                    if (worker.CancellationPending)
                    {
                        return currentfolder;
                    }

                    // get current task item
                    Microsoft.Office.Interop.Outlook.TaskItem outlooktask = item as Microsoft.Office.Interop.Outlook.TaskItem;
                    if (outlooktask == null)
                    {
                        Marshal.ReleaseComObject(item);
                        alreadyDone++;
                        itemdone++;
                        this.reportProgress(worker, outlookfolder.Name);
                        continue;
                    }
                    try
                    {
                        // The wrapper is disposed right after the task has been converted, and
                        // progress is reported before alreadyDone is raised.
                        using (ComWrappers.TaskItem task = new ComWrappers.TaskItem(outlooktask))
                        {
                            currentfolder.TaskItems.Add(this.ImportTaskItem(task, null, DateTime.MinValue));
                        }
                        this.reportProgress(worker, outlookfolder.Name);
                        alreadyDone++;
                        itemdone++;
                        // move to the next
                    }
                    catch (COMException exception)
                    {
                        AskUserResult decision = invokeAskUserOnFailure(exception);
                        switch (decision)
                        {
                            case AskUserResult.SkipItem:
                                alreadyDone++;
                                itemdone++;
                                break;
                            case AskUserResult.SkipFolder:
                                alreadyDone += totalitems - itemdone;
                                return rootfolder;
                            case AskUserResult.Cancel:
                                worker.CancelAsync();
                                return rootfolder;
                        }
                    }
                }
            }
            return currentfolder;
        }

        /// <summary>
        /// Builds an EventItem from an appointment, treating every time as local time and
        /// converting it to UTC. When parent is non-null, the event is an override of that
        /// recurring event at recurrenceId.
        /// </summary>
        private EventItem ImportEventItem(AppointmentItem outlookappointment, EventItem parent, DateTime recurrenceId)
        {
            DateTime start = outlookappointment.Start;
            DateTime end = outlookappointment.End;

            // An all-day appointment from midnight to midnight gets its end moved back 1 ms, e.g.
            // a single day D runs from D 00:00 to D 23:59:59.999, so the end falls on the event's
            // last day instead of the next one.
            if (start.Hour == 0 && start.Minute == 0 && start.Second == 0 && end.Hour == 0 && end.Minute == 0 && start.Second == 0 && outlookappointment.AllDayEvent)
            {
                end = end - new TimeSpan(0, 0, 0, 0, 1);
            }
            TimeZoneInfo timeZoneInfo = TimeZoneInfo.Local; // outlook zone? what da fuck, outlook cannot even use it's own event time zones
            // For a master, recurrenceId is DateTime.MinValue; either way it goes through the same
            // local-to-UTC conversion as start and end.
            DateTime timereference = timeZoneInfo.ConvertTimeToUtc(recurrenceId);
            EventComposer composer =
                new EventComposer(
                parent, null, outlookappointment.CreationTime, start, timeZoneInfo.ConvertTimeToUtc(start), 
                timeZoneInfo, end, timeZoneInfo.ConvertTimeToUtc(end), timeZoneInfo, 
                outlookappointment.Subject ?? string.Empty, outlookappointment.Body ?? string.Empty, outlookappointment.Location ?? string.Empty,
                null, null, null, string.Empty, 
                string.Empty, new ScheduleClass(StandardScheduleClass.Public), ScheduleTransparency.Opaque, 
                new TimeSpan(0, outlookappointment.ReminderMinutesBeforeStart, 0), 
                default(DateTime), recurrenceId, timereference, 
                timeZoneInfo, null);

            EventItem rt = new EventItem(composer);
            return rt;
        }
        
        /// <summary>
        /// Builds a TaskItem from an Outlook task. Start and due dates with a year above 4000 are
        /// replaced before conversion, and the status is mapped onto the application's TaskStatus
        /// values.
        /// </summary>
        private TaskItem ImportTaskItem(ComWrappers.TaskItem outlooktask, TaskItem parent, DateTime recurrenceId)
        {
            
            DateTime start = outlooktask.Start;
            // A start of 1 January 4501 becomes DateTime.MinValue; any other year above 4000 is
            // replaced by the task's creation time. The due date below gets the same rules.
            if (start.Year == 4501 && start.Month == 1 && start.Day == 1)
            {
                start = DateTime.MinValue;
            }
            else if (start.Year > 4000)
            {
                start = outlooktask.CreationTime;
            }

            DateTime due = outlooktask.DueDate;
            if (due.Year == 4501 && due.Month == 1 && due.Day == 1)
            {
                due = DateTime.MinValue;
            }
            else if (due.Year > 4000)
            {
                due = outlooktask.CreationTime;
            }
            
            TimeZoneInfo timeZoneInfo = TimeZoneInfo.Local;
            TaskStatus status;
            // olTaskWaiting becomes NeedsAction, and any status not listed, such as
            // olTaskDeferred, becomes Cancelled.
            switch (outlooktask.Status)
            {
                case OlTaskStatus.olTaskNotStarted:
                    status = TaskStatus.NoStatus;
                    break;
                case OlTaskStatus.olTaskInProgress:
                    status = TaskStatus.InProcess;
                    break;
                case OlTaskStatus.olTaskComplete:
                    status = TaskStatus.Completed;
                    break;
                case OlTaskStatus.olTaskWaiting:
                    status = TaskStatus.NeedsAction;
                    break;
                default:
                    status = TaskStatus.Cancelled;
                    break;
            }
            // Start and due are treated as local time and converted to UTC. The recurrence fields
            // are left at DateTime.MinValue with TimeZoneInfo.Floating, since tasks are imported
            // without recurrence.
            TaskComposer composer = new TaskComposer(parent, null, outlooktask.CreationTime,
                start, timeZoneInfo.ConvertTimeToUtc(start), timeZoneInfo,
                due, timeZoneInfo.ConvertTimeToUtc(due), timeZoneInfo,
                outlooktask.DateCompleted, outlooktask.PercentComplete, status,
                outlooktask.Subject ?? string.Empty, outlooktask.Body ?? string.Empty,
                string.Empty, null, null, null, string.Empty,
                string.Empty, new ScheduleClass(StandardScheduleClass.Public), ScheduleTransparency.Opaque,
                new TimeSpan(-1), default(DateTime), DateTime.MinValue, DateTime.MinValue,
                TimeZoneInfo.Floating, null);
            
            TaskItem taskItem = new TaskItem(composer);

            return taskItem;
        }

        /// <summary>
        /// Turns a day-of-week bit mask into one WeekDayNum per set day, each carrying orderWeek;
        /// weekly rules pass 0, and the "Nth" rules pass the pattern's Instance, with 5 (last) as -1.
        /// </summary>
        WeekDayNum[] GetDaysFromMask(OlDaysOfWeek daysMask, int orderWeek)
        {
            // Sizes the result array by counting the set bits of the mask: three-bit groups are
            // first reduced to their own bit counts, then adjacent groups are summed, and mod 63
            // adds up the six-bit fields.
            int count = (int) daysMask;
            count = (int) (count - ((count >> 1) & /*33333333333*/ 0xDB6DB6DB) -
                           ((count >> 2) & /*11111111111*/ 0x49249249));

            // E.g. Monday, Wednesday and Friday (2, 8 and 32, mask 42): the first step gives 42 -
            // 17 - 8 = 17, then 17 + 2 = 19, masked to 3, and 3 % 63 = 3, so three slots.
            count = (int) (((count + (count >> 3)) & /*30707070707*/ 0xC71C71C7)%63);
            WeekDayNum[] rt = new WeekDayNum[count];

            // Days are filled from Sunday to Saturday, so the result is in week order whatever
            // order the days were set in, and j ends equal to the counted length.
            int j = 0;

            if (((int) daysMask & (int) OlDaysOfWeek.olSunday) != 0)
            {
                rt[j++] = new WeekDayNum(orderWeek, System.DayOfWeek.Sunday);
            }
            if (((int) daysMask & (int) OlDaysOfWeek.olMonday) != 0)
            {
                rt[j++] = new WeekDayNum(orderWeek, System.DayOfWeek.Monday);
            }
            if (((int) daysMask & (int) OlDaysOfWeek.olTuesday) != 0)
            {
                rt[j++] = new WeekDayNum(orderWeek, System.DayOfWeek.Tuesday);
            }
            if (((int) daysMask & (int)OlDaysOfWeek.olWednesday) != 0)
            {
                rt[j++] = new WeekDayNum(orderWeek, System.DayOfWeek.Wednesday);
            }
            if (((int) daysMask & (int)OlDaysOfWeek.olThursday) != 0)
            {
                rt[j++] = new WeekDayNum(orderWeek, System.DayOfWeek.Thursday);
            }
            if (((int) daysMask & (int)OlDaysOfWeek.olFriday) != 0)
            {
                rt[j++] = new WeekDayNum(orderWeek, System.DayOfWeek.Friday);
            }
            if (((int) daysMask & (int)OlDaysOfWeek.olSaturday) != 0)
            {
                rt[j++] = new WeekDayNum(orderWeek, System.DayOfWeek.Saturday);
            }

            return rt;
        }


        /// <summary>
        /// Imports one Outlook folder and then its subfolders into the returned destination.
        /// Nothing happens when neither this folder nor any folder below it is selected, so
        /// unselected branches create no empty folders.
        /// </summary>
        void importFolder(BackgroundWorker worker, MAPIFolder outlookfolder, Folder rootfolder)
        {
            // containsSomeSelectedFolders + isSelectedForImport is more effective than method below
            if (containsSomeSelectedFolders(outlookfolder))
            {
                //process one folder
                /* NOTE: how import actually works
                    a/ a folder is being checked - if this folder contains subfolders that are checked to be imported the folder is imported
                    b/ before actually processing a folder there has to be created one with appropriate content type (mail ,contacts, calendar, tasks...)
                    c/ after successfully finishing this folder it's recursively starting up each subfolder 
                 */
                Folder folder = null;
                // Folders whose default item type is not mail, contact, appointment or task, e.g.
                // notes or journal, leave folder null, so neither their items nor their subfolders
                // are imported.
                switch (outlookfolder.DefaultItemType)
                {
                    // importing mail folder
                    case OlItemType.olMailItem:
                        folder = this.importMailFolder(worker, outlookfolder, rootfolder);
                        break;
                    // importing contact folder
                    case OlItemType.olContactItem:
                        folder = this.importContactFolder(worker, outlookfolder, rootfolder);
                        break;
                    case OlItemType.olAppointmentItem:
                        folder = this.importCalendarFolder(worker, outlookfolder, rootfolder);
                        break;
                    case OlItemType.olTaskItem:
                        folder = this.importTaskFolder(worker, outlookfolder, rootfolder);
                        break;
                }
                // After a cancel no further subfolders are started; the stores loop in
                // ImportDataWorker then sees the same flag.
                if (worker.CancellationPending) { return; }
                foreach (MAPIFolder subfolder in outlookfolder.Folders)
                {
                    using (subfolder)
                    {
                        // Subfolders are placed in the folder the type method returned: the new
                        // folder, or rootfolder when the user chose SkipFolder.
                        if (folder != null)
                        {
                            this.importFolder(worker, subfolder, folder);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The values double as TaskDialog button ids, so the id of the button the user clicks
        /// casts straight back to a member. CreateFolder is declared but not offered as a button.
        /// </summary>
        private enum AskUserResult
        {
            Cancel = 2,
            CreateFolder = 100,
            SkipItem = 102,
            SkipFolder = 103
        }

        /// <summary>
        /// Delegate type that lets the dialog callback return the user's choice through SafeInvoke.
        /// </summary>
        private delegate AskUserResult DelegateAskUserOnFailure(Exception exception);

        /// <summary>
        /// Called from the worker thread. SafeInvoke runs the dialog on the main form's thread and
        /// its return value is cast back to AskUserResult, so the worker waits for the user's
        /// answer. SkipItem is the default button.
        /// </summary>
        private AskUserResult invokeAskUserOnFailure(Exception exception)
        {
            return (AskUserResult) UI.Marshaling.SafeInvoke(UI.UIUtils.FindMainForm(), new DelegateAskUserOnFailure(delegate(Exception ex)
            {
                AskUserResult rt = (AskUserResult) new UI.TaskDialog.TaskDialog
                    {
                        WindowTitle = Resources.Importers.Outlook.ImportError,
                        MainInstruction = Resources.Importers.Outlook.ImportingOfCurrentItemFailed,
                        Content = string.Format(Resources.Importers.Outlook.ErrorMessage0WhatAction, exception.Message),
                        Buttons = new[]
                            {
                                new TaskDialogButton((int) AskUserResult.SkipItem,
                                                     Resources.Importers.Outlook.SkipItem),
                                new TaskDialogButton((int) AskUserResult.SkipFolder,
                                                     Resources.Importers.Outlook.SkipFolder),
                                new TaskDialogButton((int) AskUserResult.Cancel, Resources.Importers.Outlook.AbortImport)
                            },
                        VerificationText = null,
                        DefaultButton = (int) AskUserResult.SkipItem
                    }.Show(UI.UIUtils.FindMainForm());

                return rt;
            }), exception);
        }


        /// <summary>
        /// Shows an error message box on the main form's thread; ImportDataWorker uses it for
        /// failures that end the whole run.
        /// </summary>
        private void invokeShowError(string error)
        {
            UI.Marshaling.SafeInvoke(UI.UIUtils.FindMainForm(), new MethodInvoker(delegate()
                                        {
                                            MessageBox.Show(error, Resources.UI.Forms.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                        }));
        }

        #region IImporterJob Members

        /// <summary>
        /// Name under which this job is shown as an importer; it comes from resources, so it
        /// follows the UI culture.
        /// </summary>
        public string Name
        {
            get { return Resources.Importers.Outlook.ImportingFromOutlook; }
        }
        #endregion

        /// <summary>
        /// Collects one message's body parts and attachment parts and builds its MIME tree.
        /// SetMainBody must be called before GenerateStructure, because bodyPart stays null until
        /// then.
        /// </summary>
        public class MailBodyComposer
        {
            public MailBodyComposer()
            {
                attachments = new List<IMimePart>();
            }


            /// <summary>
            /// With attachments, returns a multipart/mixed part holding the body first and then the
            /// attachments in the order they were added; without attachments, the body part itself
            /// is returned.
            /// </summary>
            public IMimePart GenerateStructure()
            {
                if (attachments.Count > 0)
                {
                    MailComposer.MimePart multipart = new MailComposer.MimePart(Stream.Null);
                    multipart.MediaType = "multipart/mixed";
                    multipart.Subparts.Add(bodyPart);

                    foreach (IMimePart part in attachments)
                    {
                        multipart.Subparts.Add(part);
                    }

                    return multipart;
                }
                return bodyPart;
            }

            private MailComposer.MimePart bodyPart;
            private List<IMimePart> attachments;

            /// <summary>
            /// Chooses the body layout from which bodies are non-null: both give a
            /// multipart/alternative with HTML first and plain text second, one gives that part
            /// alone, and neither gives an empty text/plain part. An empty string counts as
            /// present. Bodies are stored as UTF-8 with quoted-printable transfer encoding.
            /// </summary>
            public virtual void SetMainBody(string htmlBody, string plainBody)
            {
                MailComposer.MimePart htmlPart = null;
                MailComposer.MimePart plainPart = null;

                if (htmlBody != null)
                {
                    htmlPart = new MailComposer.MimePart(Encoding.UTF8.GetBytes(htmlBody));
                    htmlPart.MediaType = "text/html";
                    htmlPart.CharSet = "utf-8";
                    htmlPart.ContentDisposition = new ContentDisposition("inline");
                    htmlPart.ContentTransferEncoding = ContentTransferEncoding.QuotedPrintable;
                }

                if (plainBody != null)
                {
                    plainPart = new MailComposer.MimePart(Encoding.UTF8.GetBytes(plainBody));
                    plainPart.MediaType = "text/plain";
                    plainPart.CharSet = "utf-8";
                    plainPart.ContentDisposition = new ContentDisposition("inline");
                    plainPart.ContentTransferEncoding = ContentTransferEncoding.QuotedPrintable;
                }

                if (htmlBody != null && plainBody != null)
                {
                    // A multipart container has no content of its own, so it is created on
                    // Stream.Null and only its subparts carry data.
                    bodyPart = new MailComposer.MimePart(Stream.Null);
                    bodyPart.MediaType = "multipart/alternative";
                    bodyPart.Subparts.Add(htmlPart);
                    bodyPart.Subparts.Add(plainPart);
                }
                else if (htmlBody != null)
                {
                    bodyPart = htmlPart;
                }
                else if (plainBody != null)
                {
                    bodyPart = plainPart;
                }
                else
                {
                    // empty plain text part
                    bodyPart = new MailComposer.MimePart(Stream.Null);
                    bodyPart.MediaType = "text/plain";
                    bodyPart.CharSet = "utf-8";
                    bodyPart.ContentTransferEncoding = ContentTransferEncoding.QuotedPrintable;
                }
            }


            /// <summary>
            /// Adds an already built part as-is, unlike AddAttachment, which sets the attachment
            /// headers itself.
            /// </summary>
            public virtual void AddAttachmentPart(IMimePart part)
            {
                attachments.Add(part);
            }

            /// <summary>
            /// Creates a Base64 part with an "attachment" disposition whose filename and name are
            /// both the given name, adds it to the attachment list and returns it so the caller can
            /// adjust its headers. The part reads from the given stream, which stays open after
            /// this call.
            /// </summary>
            public virtual MailComposer.MimePart AddAttachment(string name, string type, string subType, Stream stream)
            {
                MailComposer.MimePart part = new MailComposer.MimePart(stream);
                part.MediaType = type + "/" + subType;
                part.Name = name;
                part.ContentDisposition = new ContentDisposition("attachment");
                part.ContentDisposition.FileName = name;
                part.ContentTransferEncoding = ContentTransferEncoding.Base64;
                attachments.Add(part);
                return part;
            }

        }
    }
}
