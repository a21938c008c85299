/*
 * Uploads a folder's new or locally modified calendar entries to a CalDAV server, one PUT per
 * entry. The constructor builds the repository query, and Execute runs each result through a small
 * per-item state machine: upload; on failure ask the user; optionally recreate the missing
 * calendar collection and retry. A successful PUT with an ETag writes the server address and
 * version back to the entry, and one without an ETag removes the local entry. The UploadItems
 * action on the shared FolderInfo is cleared under itemsLock when Execute finishes normally, and
 * AbortExecution sets it again under the same lock.
 */
namespace MailClient.CalDav
{
    using MailClient.CalDav.ProtocolCommands;
    using MailClient.Commands;
    using MailClient.Storage.Query;
    using MailClient.Storage;
    using MailClient.Storage.Application.Event;
    using MailClient.Storage.Data;
    using MailClient.UI.TaskDialog;
    using MailClient.Utils;
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    internal class UploadCommand : Command
    {
        private Synchronizer synchronizer;
        private FolderInfo folderInfo;
        /// <summary>
        /// Result of the repository query made in the constructor, enumerated entry by entry in
        /// Execute.
        /// </summary>
        private IEnumerable<IScheduleRepositoryItem> itemsToUpload;

        public UploadCommand(Synchronizer synchronizer, FolderInfo folderInfo)
        {
            this.synchronizer = synchronizer;
            this.folderInfo = folderInfo;
            // The inner condition group tests the Modified bit of syncFlags and a null uniqueId, so
            // this picks top-level entries (parent "0") of this folder with pending local changes
            // or without a server address yet.
            this.itemsToUpload = folderInfo.ItemRepository.Find(new QueryDefinition(new BooleanQuery(true, new QueryCondition[] { 
                new FieldQuery("folder", folderInfo.Folder.dataObject.Oid.ToString(CultureInfo.InvariantCulture)), new FieldQuery("parent", "0"),
                new BooleanQuery(false, new QueryCondition[] { new FieldQuery("syncFlags", ((ulong)SynchronizeFlags.Modified).ToString(), FieldQuery.QueryMatchType.BitAnd), new FieldQuery("uniqueId", (string)null) })
            })));
        }

        /// <summary>
        /// Sets UploadItems again, under the same itemsLock that Execute uses to clear it, so the
        /// folder stays marked as having uploads to do.
        /// </summary>
        public override void AbortExecution()
        {
            lock (folderInfo.itemsLock)
            {
                folderInfo.Actions |= SynchronizeActions.UploadItems;
            }
        }

        public override void Execute(WorkerStatus status)
        {
            // Host plus the folder's select path, used as the name prefix for entries without a
            // uniqueId and shown in the "folder is gone" dialog text.
            string selectPath = this.synchronizer.Account.CalDavConfiguration.Host + Synchronizer.GetSelectPath(this.synchronizer.Account, this.folderInfo.Folder);
            PutResponse putResponse = null;
            status.Caption = string.Format(CultureInfo.InvariantCulture, Globalization.Localize("Uploading items to {0}/{1}..."), new object[] { this.synchronizer.Account.Configuration.AccountName, Synchronizer.GetSelectPath(this.synchronizer.Account, this.folderInfo.Folder) });
            // Once set, stays true for every later entry. Because of the short-circuit && below,
            // later failures then neither offer Create again nor send another PROPFIND.
            bool includeCreate = false;
            foreach (IScheduleRepositoryItem item in this.itemsToUpload)
            {
                UploadItemState uploadItem = UploadItemState.UploadItem;
                // Example trace when the calendar was deleted on the server: UploadItem fails,
                // then AskUser, then CreateFolder, then UploadItem again, then Done if the retry
                // succeeds. If the retry fails, AskUser is shown without the Create button.
                while (uploadItem != UploadItemState.Done)
                {
                    switch (uploadItem)
                    {
                        case UploadItemState.UploadItem:
                            putResponse = this.DoUpload(selectPath, item);
                            if (putResponse.Success)
                            {
                                uploadItem = UploadItemState.Done;
                                break;
                            }
                            uploadItem = UploadItemState.AskUser;
                            break;

                        case UploadItemState.AskUser:
                        {
                            // The Create option is offered only while includeCreate is false,
                            // and only when the server says the calendar is gone.
                            AskUserResult result = this.AskUser(!includeCreate && this.FolderIsGone(), selectPath, item, putResponse);
                            if (result == AskUserResult.SkipItem)
                            {
                                uploadItem = UploadItemState.Done;
                            }
                            else
                            {
                                if (result != AskUserResult.CreateFolder)
                                {
                                    // GoOffline, Cancel or any other unexpected dialog value ends
                                    // the whole command here. The remaining entries are not
                                    // processed, and the UploadItems clear at the end of Execute
                                    // is skipped.
                                    throw new OperationCanceledException();
                                }
                                uploadItem = UploadItemState.CreateFolder;
                            }
                            break;
                        }
                        case UploadItemState.CreateFolder:
                            // Set before the create call, so an exception from CreateFolder does
                            // not matter for the flag. The retry that follows runs with the flag
                            // already set.
                            includeCreate = true;
                            // The calendar gone from the server is made again at its path.
                            lock (this.folderInfo.folderLock)
                            {
                                this.folderInfo.Actions |= SynchronizeActions.CreateFolder;
                            }
                            this.synchronizer.CreateFolder(this.folderInfo.Folder);
                            uploadItem = UploadItemState.UploadItem;
                            break;
                    }
                }
            }
            // Reached only when every entry ended in Done, whether uploaded or skipped.
            lock (this.folderInfo.itemsLock)
            {
                this.folderInfo.Actions &= ~SynchronizeActions.UploadItems;
            }
        }

        /// <summary>
        /// Button ids are the AskUserResult values cast to int, and the value returned by Show is
        /// cast back. With includeCreate, three buttons are offered and Create is the default.
        /// Otherwise the server's status message is shown with Skip as the default.
        /// </summary>
        private UploadCommand.AskUserResult AskUser(bool includeCreate, string selectPath, IScheduleRepositoryItem item, PutResponse response)
        {
            TaskDialog dialog = new TaskDialog { 
                WindowTitle = Globalization.Localize("Synchronization of account {0}", new object[] { this.synchronizer.Account.ToString() }), MainInstruction = Globalization.Localize("Failed to upload messsage \"{0}\"", new object[] { item.Summary })
             };
            if (includeCreate)
            {
                dialog.Content = Globalization.Localize("Item wasn't uploaded to Caldav server because the folder \"{0}\" doesn't exist on the server anymore. Which action do you want to take?", new object[] { selectPath });
                dialog.Buttons = new TaskDialogButton[] {
                    new TaskDialogButton((int)AskUserResult.CreateFolder, Globalization.Localize("&Create folder")),
                    new TaskDialogButton((int)AskUserResult.SkipItem, Globalization.Localize("&Skip upload")),
                    new TaskDialogButton((int)AskUserResult.GoOffline, Globalization.Localize("Abort and go &offline"))
                };
                dialog.DefaultButton = (int)AskUserResult.CreateFolder;
            }
            else
            {
                dialog.Content = Globalization.Localize("Item wasn't uploaded to Caldav server because the server returned error:\n {0}\nWhich action do you want to take?", new object[] { response.StatusMessage });
                dialog.Buttons = new TaskDialogButton[] {
                    new TaskDialogButton((int)AskUserResult.SkipItem, Globalization.Localize("&Skip upload")),
                    new TaskDialogButton((int)AskUserResult.GoOffline, Globalization.Localize("Abort and go &offline"))
                };
                dialog.DefaultButton = (int)AskUserResult.SkipItem;
            }
            return (UploadCommand.AskUserResult) dialog.Show();
        }

        /// <summary>
        /// Whether the server answers that the folder's calendar collection does not exist.
        /// </summary>
        private bool FolderIsGone()
        {
            // Sends a depth-0 PROPFIND on the folder's full path, asking only for
            // DAV:resourcetype.
            PropfindCommand command = new PropfindCommand(Synchronizer.GetFullPath(this.synchronizer.Account, this.folderInfo.Folder), 0,
                new KeyValuePair<string, string>[] { new KeyValuePair<string, string>("DAV:", "resourcetype") });
            // Only a 404 counts as gone. Any other status, including other errors, gives false, so
            // the dialog offers just Skip and Go offline.
            return this.synchronizer.Account.Connector.RunCommand(this.synchronizer, command).StatusCode == System.Net.HttpStatusCode.NotFound;
        }

        private MailClient.CalDav.ProtocolCommands.PutResponse DoUpload(string selectPath, IScheduleRepositoryItem item)
        {
            // An existing uniqueId is reused as the PUT target, so the server resource at that
            // address is overwritten. When uniqueId is null or DBNull, a new name is made as
            // selectPath followed by a fresh GUID.
            PutCommand command = new PutCommand(((item.UniqueId is DBNull) || (item.UniqueId == null)) ? (selectPath + Guid.NewGuid()) : (item.UniqueId as string), new EventItem(this.folderInfo.Folder, item));
            PutResponse response = this.synchronizer.Account.Connector.RunCommand(this.synchronizer, command) as PutResponse;
            if (response.Success)
            {
                // With an ETag, the address and version are stored and Modified is cleared. Only
                // these three fields are written back.
                if (!string.IsNullOrEmpty(response.ETag))
                {
                    item.UniqueId = response.Uri;
                    item.VersionId = response.ETag;
                    item.SynchronizationFlags &= ~(ulong)SynchronizeFlags.Modified;
                    this.folderInfo.ItemRepository.ModifyItem<IScheduleRepositoryItem>(item, new string[] { "uniqueId", "versionId", "syncFlags" });
                }
                else
                {
                    // With no ETag, the local entry is deleted from the repository instead of
                    // being updated.
                    this.folderInfo.ItemRepository.Remove(new IScheduleRepositoryItem[] { item });
                }
            }
            return response;
        }

        /// <summary>
        /// Values double as task dialog button ids: CreateFolder is 100, SkipItem 102 and GoOffline
        /// 103. No button is created with Cancel.
        /// </summary>
        private enum AskUserResult
        {
            CreateFolder = 100,
            SkipItem = 0x66,
            GoOffline = 0x67,
            Cancel = 2
        }

        /// <summary>
        /// Per-entry state for Execute's loop. Done ends the loop for the current entry, and the
        /// other states follow the order set in the switch.
        /// </summary>
        private enum UploadItemState
        {
            UploadItem,
            Done,
            AskUser,
            CreateFolder
        }
    }
}
