/*
 * Wraps stored folder records in live objects that resolve parents, subfolders, special types and
 * display names, and that carry out create, copy, move and delete through the folder repository
 * and, when the owning account supplies one, a folder synchronizer. A static cache keyed by Oid
 * holds one shared wrapper per loaded record; GetFolderObject and GetFolderObjectByOid fill it,
 * and the repository's removal callback empties it. The static constructor subscribes to the
 * repository's added, removing, modifying and modified events and turns them into NewFolder,
 * RemoveFolder and PropertyChanged notifications. Each notification is either queued on an
 * EventScope that arrives as the sender or posted to a shared TaskQueue. Mutating methods open an
 * EventScope, lock instanceLock and pass the scope to repository calls. Removed folders are later
 * pointed at one shared ghost record flagged Deleted.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Data.Common;
using System.Security.Cryptography;
using System.Text;
using System.Globalization;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using MailClient.Storage.Data;
using MailClient.Storage.Synchronization;
using MailClient.Storage.Query;
using MailClient.Storage;
using MailClient.Storage.Application.Mail;
using MailClient.Storage.Application.Contact;
using MailClient.Storage.Application.Event;
using MailClient.Storage.Application.Task;
using MailClient.Accounts;
using MailClient.AccessControl;
using MailClient.UI;
using MailClient.Imap;
using MailClient.Utils;

namespace MailClient.Storage.Application {
    /// <summary>
    /// Implements <see cref="Folder"/> class, which is a part of application framework. A folder corresponds to a folder or directory in user's mailbox. It is also used in contact and event management.
    /// </summary>
    public class Folder : IComparable, INotifyPropertyChanged, IUIColumnFolder {
        /// <summary>
        /// The stored record that almost every property reads. Invalidate(true) replaces it with
        /// the shared ghost record, after which IsGhost is true. It is internal so that
        /// CreateFolder, Move and the static handlers can read and write the records of other
        /// Folder objects directly.
        /// </summary>
        internal IFolder dataObject = null;
        /// <summary>
        /// Taken from the account when that account implements ISynchronizableAccount, and null
        /// otherwise. When it is null, operations touch only the local repository. Invalidate
        /// clears it, and CreateFilteredFolder copies it onto the filtered folder.
        /// </summary>
        private IFolderSynchronizer folderSynchronizer = null;
        /// <summary>
        /// Opaque per-folder value for the synchronizer's use; this class only stores and returns
        /// it, and CreateFilteredFolder copies it along.
        /// </summary>
        private object folderSynchronizerContext = null;
        /// <summary>
        /// Set only for account root folders, meaning records that carry an "account" property or
        /// were built from an IAccount. DisplayName shows the account name whenever this is
        /// non-null.
        /// </summary>
        private IAccount account = null;
        /// <summary>
        /// Extra filter merged into Query. Only the filtered-folder constructor sets it, and it
        /// stays null for ordinary folders.
        /// </summary>
        private QueryDefinition restrictionQuery = null;

        /// <summary>
        /// Serializes CreateFolder, Copy, Move and Delete on one object. Recursive calls on
        /// subfolders take the subfolders' own locks, not this one.
        /// </summary>
        internal object instanceLock = new object();

        /// <summary>
        /// Creates new instance of a folder from existing data object.
        /// </summary>
        /// <param name="folder"></param>
        protected Folder(IFolder folder) {
            // The record must be assigned first: the AccountFolder lookup below reads Type and
            // ParentFolder from it.
            dataObject = folder;

            // Account roots persist the account id as a string property. int.Parse turns it back
            // into the id used to look the account up among local accounts, and the synchronizer
            // comes from that account if it supports synchronization.
            if (dataObject.Properties.ContainsKey("account")) {
                account = AccountManager.Instance.LocalAccounts.GetAccountById(int.Parse((string)dataObject.Properties["account"]));
                folderSynchronizer = (account as ISynchronizableAccount)?.GetFolderSynchronizer();

                // The binding mail account's configuration is watched when one exists, otherwise
                // the account's own. This way an AccountName change re-raises "Name" on this
                // folder through Configuration_PropertyChanged.
                IAccount primaryAccount = MailClient.Utils.Accounts.GetBindingMailAccount(account);
                if (primaryAccount == null) {
                    primaryAccount = account;
                }

                RegisterPropertyChangedWeakHandler(primaryAccount.Configuration);
            } else if (AccountFolder != null) {
                // Non-root folders borrow the synchronizer of the account folder found by walking
                // up the parent chain. This local variable shadows the field, so the account field
                // stays null for them.
                var account = AccountFolder.Account as ISynchronizableAccount;
                folderSynchronizer = account?.GetFolderSynchronizer();
            }
        }

        /// <summary>
        /// Creates new instance of a folder with restriction query.
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="query"></param>
        protected Folder(IFolder folder, QueryDefinition query) : this(folder) {
            // Runs after the chained constructor, so the restriction is in place only once the
            // base setup is finished.
            restrictionQuery = query;
        }

        /// <summary>
        /// Creates a new account folder bound to specified account with default parameters.
        /// </summary>
        /// <param name="account"></param>
        public Folder(IAccount account) : this(account, FolderType.Undefined, FolderFlags.None) { }

        /// <summary>
        /// Creates a new account folder bound to specified account with specified parameters.
        /// </summary>
        /// <param name="account"></param>
        /// <param name="type"></param>
        /// <param name="flags"></param>
        public Folder(IAccount account, FolderType type, FolderFlags flags) : this(new MailClient.Storage.Data.Folder(0, "ACCOUNT:" + account.Configuration.ConfigurationUID, '/', null, flags)) {
            this.account = account;

            // The Root bit is always OR-ed in so that AccountFolder and SpecialType recognise this
            // folder as an account root. For example, a requested type of Mail is stored as
            // Root|Mail.
            dataObject.Properties.Add("type", (long)FolderType.Root | (long)type);
            dataObject.Properties.Add("account", account.Configuration.ConfigurationUID);

            // Same lookup as the record-based constructor, repeated because the "account" property
            // did not exist when that constructor ran.
            folderSynchronizer = (account as ISynchronizableAccount)?.GetFolderSynchronizer();

            IAccount primaryAccount = MailClient.Utils.Accounts.GetBindingMailAccount(account);
            if (primaryAccount == null) {
                primaryAccount = account;
            }

            // Watches the binding account's configuration, or this account's own when there is
            // none, so renaming the account refreshes this folder's name.
            RegisterPropertyChangedWeakHandler(primaryAccount.Configuration);
        }

        /// <summary>
        /// Creates new, fake folder.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="name"></param>
        public Folder(FolderType type, string name) : this(type, name, '/', FolderFlags.None) { }

        /// <summary>
        /// Creates new, fake folder.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="name"></param>
        /// <param name="delimiter"></param>
        /// <param name="flags"></param>
        public Folder(FolderType type, string name, char delimiter, FolderFlags flags) : this(new MailClient.Storage.Data.Folder(0, name, delimiter, null, flags)) {
            // A folder built this way has no account and Oid 0. Until it is stored, IsPhysical is
            // false, Subfolders is empty, and Query returns only the restriction query.
            dataObject.Properties.Add("type", (long)type);
        }

        /// <summary>
        /// Gets or sets the name of the folder.
        /// </summary>
        public virtual string Name {
            get {
                return dataObject.Name;
            }
            set {
                // SpecialType reports AccountRoot for root folders, so account roots are refused
                // here too, not only inbox-like folders.
                if (SpecialType != SpecialFolderType.Undefined) {
                    throw new MailExceptions.OperationException(MailClient.Resources.Storage.Application.Mail.CannotRenameSpecialFolders);
                }
                // Renaming to the current name returns early, before any synchronizer call or
                // repository write.
                if (dataObject.Name == value) return;
                string oldName = dataObject.Name;
                try {
                    // With a synchronizer, the local name changes only if Rename returns true. A
                    // false result leaves the name unchanged without an error.
                    if (folderSynchronizer == null || folderSynchronizer.Rename(this, value)) {
                        dataObject.Name = value;
                        RepositoryFactory.FolderRepository.ModifyItem(dataObject, "name");
                    }
                }
                catch {
                    // Any exception from the synchronizer or the repository restores the old
                    // in-memory name and is reported with the same name-already-exists message,
                    // whatever the real cause.
                    dataObject.Name = oldName;
                    throw new MailExceptions.OperationException(MailClient.Resources.Storage.Application_base.FolderWithThisNameAlreadyExists);
                }
            }
        }

        /// <summary>
        /// Gets the account folder for this folder.
        /// </summary>
        public virtual Folder AccountFolder {
            get {
                // The test is bitwise, so a stored type of Root|Mail still counts as an account
                // root.
                if ((Type & FolderType.Root) != 0) {
                    return this;
                }

                // Recurses up through ParentFolder. The result is null when the chain ends without
                // meeting a Root-typed folder.
                Folder parentFolder = ParentFolder;
                if (parentFolder != null) {
                    return parentFolder.AccountFolder;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the parent folder of this folder.
        /// </summary>
        public Folder ParentFolder {
            get {
                // ParentFolderId 0 means there is no parent. Any other id goes through the static
                // cache and is loaded from the repository on a miss; the result is null if that
                // record no longer exists.
                if (dataObject.ParentFolderId == 0) {
                    return null;
                }
                return GetFolderObjectByOid(dataObject.ParentFolderId);
            }
        }

        /// <summary>
        /// Gets all direct subfolders of this folder.
        /// </summary>
        public IEnumerable<Folder> Subfolders {
            get {
                // This is an iterator, so the synchronization and the query run lazily, and again
                // on every enumeration. Unsaved folders (Oid 0) and folders flagged Deleted yield
                // nothing.
                if (dataObject.Oid == 0 || (dataObject.Flags & FolderFlags.Deleted) != 0) {
                    yield break;
                }
                if (folderSynchronizer != null) {
                    // Gives the synchronizer a chance to bring server-side subfolders into the
                    // repository before the local query reads it.
                    folderSynchronizer.SynchronizeSubfolders(this);
                }

                // Selects children by parentFolderId and excludes any whose flags have the Deleted
                // bit set, using a bitwise match on the flags field.
                QueryDefinition query = new QueryDefinition(new BooleanQuery(true,
                    new FieldQuery("parentFolderId", dataObject.Oid.ToString()),
                    new NotQuery(new FieldQuery("flags", ((int)FolderFlags.Deleted).ToString(), FieldQuery.QueryMatchType.BitAnd))
                    ));
                foreach (IFolder folder in RepositoryFactory.FolderRepository.Find(query)) {
                    // Wrappers come from the Oid cache, so repeated enumerations return the same
                    // Folder instances.
                    Folder obj = GetFolderObject(folder);
                    yield return obj;
                }
            }
        }

        /// <summary>
        /// Gets <c>True</c> if this folder has subfolders, otherwise false.
        /// </summary>
        public bool HasSubfolders {
            get {
                // Unlike Subfolders, the count below matches every record with this
                // parentFolderId, including those flagged Deleted, and has no Oid 0 shortcut.
                if (folderSynchronizer != null) {
                    folderSynchronizer.SynchronizeSubfolders(this);
                }
                return RepositoryFactory.FolderRepository.GetCount(
                    new QueryDefinition(new FieldQuery("parentFolderId", dataObject.Oid.ToString(CultureInfo.InvariantCulture)))) > 0;
            }
        }

        /// <summary>
        /// Gets the path of this folder.
        /// </summary>
        public string Path {
            get {
                return dataObject.Path;
            }
        }

        /// <summary>
        /// Gets the path component delimiter.
        /// </summary>
        public char Delimiter {
            get {
                return dataObject.Delimiter;
            }
        }

        /// <summary>
        /// Gets or sets the folder synchronizer context. This is an arbitrary object which can be useful for implementing the synchronization.
        /// </summary>
        public object FolderSynchronizerContext {
            get {
                return folderSynchronizerContext;
            }
            set {
                folderSynchronizerContext = value;
            }
        }

        /// <summary>
        /// Gets the display name of the folder.
        /// </summary>
        public virtual string DisplayName {
            get {
                // Only account roots have account set, so they always show the account's
                // configured name.
                if (account != null) {
                    return account.Configuration.AccountName;
                }
                // Exact equality, not a bit test: only a folder whose type is plain Root gets the
                // local-folders label.
                if (Type == FolderType.Root) {
                    return MailClient.Resources.Storage.Application_base.LocalFolders;
                }

                // Reads SpecialType, which walks up to the account folder; special folders get a
                // localized resource name instead of their stored name.
                switch (SpecialType) {
                    case (SpecialFolderType.Inbox):
                        return MailClient.Resources.Storage.Application.Mail.InboxName;
                    case (SpecialFolderType.Outbox):
                        return MailClient.Resources.Storage.Application.Mail.OutboxName;
                    case (SpecialFolderType.Sent):
                        return MailClient.Resources.Storage.Application.Mail.SentName;
                    case (SpecialFolderType.Trash):
                        return MailClient.Resources.Storage.Application.Mail.TrashName;
                    case (SpecialFolderType.Draft):
                        return MailClient.Resources.Storage.Application.Mail.DraftsName;
                    case (SpecialFolderType.Spam):
                        return MailClient.Resources.Storage.Application.Mail.SpamName;
                    case (SpecialFolderType.DefaultCalendar):
                        return MailClient.Resources.Storage.Application.Event.CalendarName;
                    case (SpecialFolderType.DefaultTasks):
                        return MailClient.Resources.Storage.Application.Task.TasksName;
                    case (SpecialFolderType.DefaultContacts):
                        return MailClient.Resources.Storage.Application.Contact.ContactsName;
                }

                // A stored "displayName" wins over Name. It is read with "as", so a value that is
                // not a string yields null rather than an exception.
                if (dataObject.Properties.TryGetValue("displayName", out object displayName)) {
                    return displayName as string;
                }

                return Name;
            }
        }

        /// <summary>
        /// Gets if this folder is a physical folder (container of data items).
        /// Non-physical folders are, for example, search folders.
        /// </summary>
        public bool IsPhysical {
            get {
                // Unsaved folders and records that carry a stored "query" property do not hold
                // items of their own.
                if (dataObject.Oid == 0) {
                    return false;
                }
                if (dataObject.Properties.ContainsKey("query")) {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Gets if this folder is a ghost folder.
        /// Ghost folders are detached and are logically equivalent to deleted folders.
        /// </summary>
        public bool IsGhost {
            get {
                // A reference comparison against the single shared ghost record that
                // Invalidate(true) installs.
                return dataObject == ghostFolderDataObject;
            }
        }

        /// <summary>
        /// Gets the type of the folder.
        /// </summary>
        public FolderType Type {
            get {
                // A missing "type" property means Undefined. The stored value must be a boxed
                // long, because unboxing it with (long) fails on any other boxed type.
                FolderType type = FolderType.Undefined;
                object obj;
                if (dataObject.Properties.TryGetValue("type", out obj)) {
                    type = (FolderType)(long)obj;
                }
                return type;
            }
        }

        /// <summary>
        /// Gets the query which is used to fetch the items of this folder.
        /// </summary>
        public QueryDefinition Query {
            get {
                object query;
                dataObject.Properties.TryGetValue("query", out query);

                // An unsaved folder with no stored query uses the restriction alone. AllItems
                // relies on this: its Oid is 0, so its Query is just its filter, with no folder
                // clause, and spans every folder.
                if (query == null && dataObject.Oid == 0) {
                    return restrictionQuery;
                }

                // A stored QueryDefinition, as on search folders, is used as is. Otherwise the
                // default selects items whose folder field equals this Oid and whose mail flags
                // lack the Deleted bit.
                QueryDefinition queryDefinition = query as QueryDefinition;
                if (queryDefinition == null) {
                    queryDefinition = new QueryDefinition(
                        new BooleanQuery(true,
                        new FieldQuery("folder", dataObject.Oid.ToString(CultureInfo.InvariantCulture)),
                        new NotQuery(new FieldQuery("flags", ((int)MailFlags.Deleted).ToString(CultureInfo.InvariantCulture), FieldQuery.QueryMatchType.BitAnd))
                    ));
                }

                // The restriction is merged in, so a filtered folder gets both the folder clause
                // and its filter.
                return QueryDefinition.Merge(queryDefinition, restrictionQuery);
            }
        }

        /// <summary>
        /// Gets the special type of the folder.
        /// This only works if the folder is located inside account folder and its name has not been changed.
        /// </summary>
        public SpecialFolderType SpecialType {
            get {
                // Roots are classified before any path check, which keeps them from being matched
                // as ordinary folders below.
                if ((Type & FolderType.Root) != 0) {
                    return SpecialFolderType.AccountRoot;
                }

                Folder accountFolder = AccountFolder;
                // Folders outside any account, such as local folders, are never special.
                if (accountFolder == null) {
                    return SpecialFolderType.Undefined;
                }

                // An account root whose account does not implement IAccountWithFolder, including
                // one with a null account, falls back to the fallback mail account for the
                // special-folder lookup.
                IAccountWithFolder accountWithFolder = accountFolder.Account as IAccountWithFolder ?? AccountManager.Instance.FallbackMailAccount;

                string path = Path;
                string accountPath = accountWithFolder.AccountFolder.Path;
                // A delimiter is appended to both paths so the prefix test matches whole path
                // segments. For example, with account path "ACCOUNT:7", the path
                // "ACCOUNT:70/Inbox" becomes "ACCOUNT:70/Inbox/", which does not start with
                // "ACCOUNT:7/" and so is not matched.
                if ((path + Delimiter).StartsWith(accountPath + accountWithFolder.AccountFolder.Delimiter)) {
                    return accountWithFolder.GetSpecialFolderType(this);
                }

                return SpecialFolderType.Undefined;
            }
        }

        /// <summary>
        /// Backing delegate for PropertyChanged. The Synchronized attribute makes add and remove
        /// lock the instance; the raise methods read the delegate without that lock.
        /// </summary>
        private PropertyChangedEventHandler ph = null;
        /// <summary>
        /// Occurs when a property on the folder has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { ph += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { ph -= value; }
        }
        /// <summary>
        /// Raises property changed event on the dispatcher thread.
        /// </summary>
        protected void OnAsyncPropertyChanged(object senderContext, PropertyChangedEventArgs e) {
            // When the sender is an EventScope, the current handler delegate is queued on that
            // scope with a null sender. Otherwise the raise is posted to the shared task queue,
            // where OnPropertyChanged later passes this folder as the sender and reads ph at that
            // time.
            EventScope senderScope = senderContext as EventScope;
            if (senderScope != null) {
                if (ph != null) {
                    senderScope.Enqueue(ph, null, e);
                }
                return;
            }

            taskQueue.Enqueue(delegate() {
                OnPropertyChanged(e);
            });
        }
        /// <summary>
        /// Raises property changed event.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs e) {
            // Runs the handlers synchronously on the caller's thread. The property setters below
            // use this path directly.
            if (ph != null) {
                ph(this, e);
            }
        }

        /// <summary>
        /// Creates a new folder as subfolder of this folder.
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        public Folder CreateFolder(Folder folder) {
            using (EventScope senderScope = new EventScope()) {
                lock (instanceLock) {
                    // The incoming record is reparented before anything else, so the record added
                    // later carries this folder's Oid as its parent.
                    folder.dataObject.ParentFolderId = dataObject.Oid;

                    // The path query has no Deleted filter, so a soft-deleted folder at the same
                    // path is found too and reused rather than duplicated.
                    foreach (IFolder foundFolder in RepositoryFactory.FolderRepository.Find(new QueryDefinition(
                        new FieldQuery("path", dataObject.Path + dataObject.Delimiter + folder.dataObject.Name)))) {
                        Folder existingFolder = GetFolderObject(foundFolder);
                        if (existingFolder == null) {
                            throw new MailExceptions.OperationException(MailClient.Resources.Storage.Application_base.AnotherFolderWithSame);
                        }

                        // The requested type bits are OR-ed into the existing folder's cached
                        // record. For example, an existing Mail folder asked for as Contact
                        // becomes Mail|Contact.
                        existingFolder.dataObject.Properties["type"] = (long)(existingFolder.Type | folder.Type);
                        // A soft-deleted match is revived only when there is a synchronizer: the
                        // Deleted flag is cleared, the folder is recreated on the server, and the
                        // flags are then written.
                        if ((foundFolder.Flags & FolderFlags.Deleted) != 0 && folderSynchronizer != null) {
                            existingFolder.dataObject.Flags &= ~FolderFlags.Deleted;
                            folderSynchronizer.Create(existingFolder);
                            // The write is skipped when the folder has meanwhile been switched to
                            // the ghost record, because the shared ghost record is never written
                            // to the repository.
                            if (existingFolder.dataObject != ghostFolderDataObject) {
                                RepositoryFactory.FolderRepository.ModifyItem(senderScope, existingFolder.dataObject, "flags");
                            }
                        }
                        return existingFolder;
                    }

                    if (folderSynchronizer != null) {
                        // With a synchronizer, the new record is stored flagged Deleted. The
                        // added-items handler skips Deleted records, so NewFolder is withheld at
                        // this point.
                        folder.dataObject.Flags |= FolderFlags.Deleted;
                    }

                    // A child always takes its parent's delimiter, whatever delimiter the fake
                    // folder was built with.
                    folder.dataObject.Delimiter = dataObject.Delimiter;
                    foreach (IFolder data in RepositoryFactory.FolderRepository.Add(senderScope, new IFolder[] { folder.dataObject })) {
                        Folder obj = GetFolderObject(data);
                        if (folderSynchronizer != null) {
                            // After the server create, clearing the flag and writing it makes the
                            // modified-items handler see a deleted-to-live change and raise
                            // NewFolder. If Create throws, the record stays flagged Deleted and
                            // hidden from Subfolders.
                            obj.dataObject.Flags &= ~FolderFlags.Deleted;
                            folderSynchronizer.Create(obj);
                            if (obj.dataObject != ghostFolderDataObject) {
                                RepositoryFactory.FolderRepository.ModifyItem(senderScope, obj.dataObject, "flags");
                            }
                        }
                        // Only the first stored record is wrapped and returned. The method returns
                        // null if Add yields nothing.
                        return obj;
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Copies this folder into a destination. Returns the copied folder.
        /// This only works with folders of Folder type.
        /// </summary>
        /// <param name="destinationFolder"></param>
        /// <returns></returns>
        public virtual Folder Copy(Folder destinationFolder) {
            // Rejects copying into itself or into one of its own descendants. For example, copying
            // "A/B" into "A/B/C" gives "A/B/C/", which starts with "A/B/", so it throws; copying
            // into "A/BC" gives "A/BC/", which does not, so it is allowed.
            if ((destinationFolder.Path + destinationFolder.dataObject.Delimiter).StartsWith(Path + dataObject.Delimiter)) {
                throw new MailExceptions.OperationException(MailClient.Resources.Storage.Application_base.CannotCopyFolderIntoItself);
            }

            using (EventScope senderScope = new EventScope()) {
                // The destination receives a fake folder with this folder's type and name, so
                // CreateFolder may merge into an existing folder of the same name there.
                Folder newFolder = destinationFolder.CreateFolder(new Folder(Type, Name));

                lock (instanceLock) {
                    if (folderSynchronizer != null) {
                        // The synchronizer is told about the copy before the local recursion. It
                        // is passed the destination folder, not newFolder, and each subfolder's
                        // Copy calls its own synchronizer again.
                        folderSynchronizer.Copy(this, destinationFolder);
                    }
                    foreach (Folder subfolder in Subfolders) {
                        subfolder.Copy(newFolder);
                    }
                }

                var type = Type;
                // Each item collection getter throws NotSupportedException when its type bit is
                // missing, so every copy is guarded by the matching bit.
                if ((type & FolderType.Mail) != 0) {
                    MailItems.CopyRange(MailItems, newFolder);
                }
                if ((type & FolderType.Contact) != 0) {
                    ContactItems.CopyRange(ContactItems, newFolder);
                }
                if ((type & FolderType.Event) != 0) {
                    EventItems.CopyRange(EventItems, newFolder);
                }
                if ((type & FolderType.Task) != 0) {
                    TaskItems.CopyRange(TaskItems, newFolder);
                }

                // The column configuration is duplicated under a new id, while color and display
                // name are copied as they are. All of these are saved in a single properties
                // write, and only if at least one was present.
                bool copyResult = false;
                object columnConfigId;
                if (dataObject.Properties.TryGetValue("columnConfigId", out columnConfigId)) {
                    newFolder.dataObject.Properties["columnConfigId"] = ColumnConfig.CreateDuplicateConfig(this);
                    copyResult = true;
                }
                object folderColor;
                if (dataObject.Properties.TryGetValue("color", out folderColor)) {
                    newFolder.dataObject.Properties["color"] = folderColor;
                    copyResult = true;
                }
                object displayName;
                if (dataObject.Properties.TryGetValue("displayName", out displayName)) {
                    newFolder.dataObject.Properties["displayName"] = displayName;
                    copyResult = true;
                }
                if (copyResult) {
                    RepositoryFactory.FolderRepository.ModifyItem(senderScope, newFolder.dataObject, "properties");
                }

                return newFolder;
            }
        }

        /// <summary>
        /// Moves this folder into a destination folder.
        /// This only works with folders of Folder type.
        /// </summary>
        /// <param name="destinationFolder"></param>
        /// <returns></returns>
        public virtual void Move(Folder destinationFolder) {
            // Special folders cannot move; account roots are included, because SpecialType reports
            // AccountRoot for them.
            if (SpecialType != SpecialFolderType.Undefined) {
                throw new MailExceptions.OperationException(MailClient.Resources.Storage.Application.Mail.CannotMoveSpecialFolder);
            }

            // Uses the same whole-segment prefix test as Copy to refuse moving a folder under
            // itself.
            if ((destinationFolder.Path + destinationFolder.Delimiter).StartsWith(Path + Delimiter)) {
                throw new MailExceptions.OperationException(MailClient.Resources.Storage.Application_base.CannotMoveFolderIntoItself);
            }
            // A live folder with the same name at the destination blocks the move, while a
            // soft-deleted one does not. This check runs before the lock is taken.
            Folder conflictFolder = GetFolder(destinationFolder.Path + destinationFolder.Delimiter + Name);
            if (conflictFolder != null && (conflictFolder.dataObject.Flags & FolderFlags.Deleted) == 0) {
                throw new MailExceptions.OperationException(MailClient.Resources.Storage.Application_base.FolderWithTheSameName);
            }

            using (EventScope senderScope = new EventScope()) {
                lock (instanceLock) {
                    if (folderSynchronizer != null) {
                        // The synchronizer can demand DeleteAndCopy. The move then becomes a copy
                        // plus a delete, and Delete also asks the synchronizer to remove the
                        // server folder.
                        if (folderSynchronizer.Move(this, destinationFolder) == MoveResult.DeleteAndCopy) {
                            Copy(destinationFolder);
                            Delete();
                            return;
                        }
                    }
                    // Moving across accounts is likewise carried out as a copy followed by a
                    // delete.
                    if (!AccountFolder.Equals(destinationFolder.AccountFolder)) {
                        // getting back the moved folder is not possible, so we copy and delete the original
                        Copy(destinationFolder);
                        Delete();
                        return;
                    }

                    ulong oldFolderId = dataObject.ParentFolderId;
                    // Within one account, RemoveFolder is raised first with invalidate false, so
                    // the object keeps its record. The parent id is then changed and saved.
                    OnAsyncRemoveFolder(senderScope, new FolderEventArgs(this), false);

                    dataObject.ParentFolderId = destinationFolder.dataObject.Oid;
                    try {
                        try {
                            RepositoryFactory.FolderRepository.ModifyItem(senderScope, dataObject, "parentFolderId");
                        } catch (DbException) {
                            dataObject.ParentFolderId = oldFolderId;
                            throw new MailExceptions.OperationException(MailClient.Resources.Storage.Application_base.CannotMoveTheFolderTo);
                        }
                    } finally {
                        // In a finally block, so listeners get NewFolder whether or not the save
                        // succeeded; after a failure the event describes the original location.
                        OnAsyncNewFolder(senderScope, new FolderEventArgs(this));
                    }
                }
            }
        }

        /// <summary>
        /// Deletes this folder.
        /// This only works with folders of Folder type.
        /// </summary>
        public virtual void Delete() {
            using (EventScope senderScope = new EventScope()) {
                lock (instanceLock) {
                    // Checked inside the lock, after the EventScope is opened. An exception here
                    // leaves the folder and its items untouched.
                    if (SpecialType != SpecialFolderType.Undefined) {
                        throw new MailExceptions.OperationException(MailClient.Resources.Storage.Application.Mail.CannotDeleteSpecialFolders);
                    }

                    var type = Type;
                    // Items are removed type by type first, each guarded by its bit because the
                    // collection getters throw for types the folder lacks.
                    if ((type & FolderType.Mail) != 0) {
                        MailItems.RemoveRange(MailItems);
                    }
                    if ((type & FolderType.Contact) != 0) {
                        ContactItems.RemoveRange(ContactItems);
                    }
                    if ((type & FolderType.Event) != 0) {
                        EventItems.RemoveRange(EventItems);
                    }
                    if ((type & FolderType.Task) != 0) {
                        TaskItems.RemoveRange(TaskItems);
                    }

                    // delete all subfolders
                    foreach (Folder folder in new List<Folder>(Subfolders)) {
                        // Subfolders is copied into a list before this loop because each Delete
                        // changes the repository that the lazy Subfolders query reads. Each child
                        // deletes its own items and descendants first.
                        folder.Delete();
                    }

                    if (folderSynchronizer != null) {
                        // The server folder is removed before the local record, after all children
                        // have gone.
                        folderSynchronizer.Remove(this);
                    }

                    // Records flagged Deleted are not removed from the repository here. The ghost
                    // record carries that flag, so ghost folders never reach Remove.
                    if ((dataObject.Flags & FolderFlags.Deleted) == 0) {
                        RepositoryFactory.FolderRepository.Remove(senderScope, new IFolder[] { dataObject });
                    }
                }
            }
        }

        /// <summary>
        /// Moves this folder to the trash folder of root account folder. If folder already is in trash, then it gets deleted.
        /// This only works with folders of Folder type.
        /// </summary>
        public void MoveToTrash() {
            // Looks up the trash through the account folder's account, or through the fallback
            // mail account when that account does not implement IAccountWithFolder.
            Folder trash = (AccountFolder.Account as IAccountWithFolder ?? AccountManager.Instance.FallbackMailAccount).GetSpecialFolder(SpecialFolderType.Trash);
            // With no trash folder, or when this folder already sits inside trash, the folder is
            // deleted outright. For example, "Trash/Old" gives "Trash/Old/", which starts with
            // "Trash/", so it is deleted; the trash folder itself also matches, and Delete then
            // throws because it is special.
            if (trash == null || (Path + dataObject.Delimiter).StartsWith(trash.Path + trash.Delimiter)) {
                Delete();
                return;
            }

            Move(trash);
        }

        /// <summary>
        /// Invalidates this folder. This clears any cached object graphs and detaches folder from the repository.
        /// </summary>
        /// <param name="afterCallbacks"></param>
        protected virtual void Invalidate(bool afterCallbacks) {
            // Invalidate(false), called by the removing-items handler, only drops the
            // synchronizer, so listeners can still read the record. Invalidate(true) swaps in the
            // ghost record, which has Oid 0, the Deleted flag and all four item type bits, so the
            // item collection getters keep working.
            if (afterCallbacks) {
                dataObject = ghostFolderDataObject;
            }
            folderSynchronizer = null;
        }

        /// <summary>
        /// Gets if ACL can be read or written to on this folder.
        /// </summary>
        public bool HasAcl {
            get {
                // False when there is no synchronizer or when the synchronizer does not implement
                // IAccessControlSynchronizer.
                return (folderSynchronizer as IAccessControlSynchronizer)?.HasAcl(this) ?? false;
            }
        }

        /// <summary>
        /// Gets the ACL on this folder.
        /// </summary>
        /// <param name="privilegeMap"></param>
        /// <param name="restrictions"></param>
        /// <param name="acl"></param>
        public void GetAcl(out PrivilegeMap privilegeMap, out Restrictions restrictions, out AccessControlList acl) {
            // Throws NotSupportedException without ACL support, so callers should check HasAcl
            // first.
            if (!(folderSynchronizer is IAccessControlSynchronizer accessControlSynchronizer)) {
                privilegeMap = default(PrivilegeMap);
                restrictions = default(Restrictions);
                acl = default(AccessControlList);

                throw new NotSupportedException();
            }
            accessControlSynchronizer.GetAcl(this, out privilegeMap, out restrictions, out acl);
        }

        /// <summary>
        /// Gets the identities known by the server on this folder.
        /// </summary>
        /// <param name="searchString"></param>
        /// <param name="principals"></param>
        public void GetPrincipals(string searchString, out IList<PrincipalReference> principals) {
            // Same guard as GetAcl: principals is set to null and NotSupportedException is thrown
            // when ACLs are unsupported.
            if (!(folderSynchronizer is IAccessControlSynchronizer accessControlSynchronizer)) {
                principals = null;

                throw new NotSupportedException();
            }
            accessControlSynchronizer.GetPrincipals(this, searchString, out principals);
        }

        /// <summary>
        /// Sets the ACL on this folder.
        /// </summary>
        /// <param name="acl"></param>
        public void SetAcl(AccessControlList acl) {
            // Unlike the getters, SetAcl returns silently when ACLs are unsupported.
            if (!(folderSynchronizer is IAccessControlSynchronizer accessControlSynchronizer)) {
                return;
            }
            accessControlSynchronizer.SetAcl(this, acl);
        }

        /// <summary>
        /// Gets if this folder supports offline options.
        /// </summary>
        public bool HasOfflineOptions {
            get {
                // Roots never have offline options; other folders have them only when their
                // account folder's account is an ImapAccount.
                if ((Type & FolderType.Root) != 0) {
                    return false;
                }
                if (AccountFolder.Account is ImapAccount) {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets the offline synchronization mode.
        /// </summary>
        public OfflineSynchronizationMode OfflineSynchronizationMode {
            get {
                // Stored as an int. Convert.ToInt32 also accepts other boxed numeric types read
                // back from storage.
                if (dataObject.Properties.TryGetValue("offlineSynchronizationMode", out object mode)) {
                    return (OfflineSynchronizationMode)Convert.ToInt32(mode);
                }
                return OfflineSynchronizationMode.None;
            }
            set {
                // None is represented by the absence of the key. The setter always saves and then
                // raises, synchronously, the lower-case name "offlineSynchronizationMode".
                if (value == OfflineSynchronizationMode.None) {
                    dataObject.Properties.Remove("offlineSynchronizationMode");
                } else {
                    dataObject.Properties["offlineSynchronizationMode"] = (int)value;
                }

                RepositoryFactory.FolderRepository.ModifyItem(dataObject, "properties");
                OnPropertyChanged(new PropertyChangedEventArgs("offlineSynchronizationMode"));
            }
        }



        private MailClient.Storage.Application.Mail.MailItemCollection mailItems = null;
        /// <summary>
        /// Gets the mail item collection of this folder. Use this collection to add, remove, or move mail items.
        /// </summary>
        public MailClient.Storage.Application.Mail.MailItemCollection MailItems {
            get {
                // The collection is created on first access and reused by this Folder object
                // afterwards. Folders without the Mail bit throw NotSupportedException instead.
                if ((Type & FolderType.Mail) == 0) {
                    throw new NotSupportedException();
                }

                return (mailItems == null) ? (mailItems = new MailClient.Storage.Application.Mail.MailItemCollection(this)) : mailItems;
            }
        }

        private ContactItemCollection contactItems = null;
        /// <summary>
        /// Gets the contact item collection of this folder. Use this collection to add, remove, or move contact items.
        /// </summary>
        public virtual ContactItemCollection ContactItems {
            get {
                // Same lazy pattern as MailItems, guarded by the Contact bit.
                if ((Type & FolderType.Contact) == 0) {
                    throw new NotSupportedException();
                }

                return (contactItems == null) ? (contactItems = new ContactItemCollection(this)) : contactItems;
            }
        }

        private EventItemCollection eventItems = null;
        /// <summary>
        /// Gets the event item collection of this folder. Use this collection to add, remove, or move event items.
        /// </summary>
        public virtual EventItemCollection EventItems {
            get {
                // Same lazy pattern as MailItems, guarded by the Event bit.
                if ((Type & FolderType.Event) == 0) {
                    throw new NotSupportedException();
                }

                return (eventItems == null) ? (eventItems = new EventItemCollection(this)) : eventItems;
            }
        }

        private TaskItemCollection taskItems = null;
        /// <summary>
        /// Gets the task item collection of this folder. Use this collection to add, remove, or move task items.
        /// </summary>
        public virtual TaskItemCollection TaskItems {
            get {
                // Same lazy pattern as MailItems, guarded by the Task bit.
                if ((Type & FolderType.Task) == 0) {
                    throw new NotSupportedException();
                }

                return (taskItems == null) ? (taskItems = new TaskItemCollection(this)) : taskItems;
            }
        }

        /// <summary>
        /// Gets the appropriate item collection for specified type in a type-safe way.
        /// Do not use this if the type is known ahead of time.
        /// </summary>
        /// <typeparam name="TItem"></typeparam>
        /// <returns></returns>
        public IItemCollection<TItem> GetItems<TItem>() {
            // Matches exact types only, so a subclass of MailItem falls through to
            // NotSupportedException. A folder lacking the requested bit throws from the collection
            // getter.
            if (typeof(TItem) == typeof(MailItem)) {
                return MailItems as IItemCollection<TItem>;
            }
            if (typeof(TItem) == typeof(ContactItem)) {
                return ContactItems as IItemCollection<TItem>;
            }
            if (typeof(TItem) == typeof(EventItem)) {
                return EventItems as IItemCollection<TItem>;
            }
            if (typeof(TItem) == typeof(TaskItem)) {
                return TaskItems as IItemCollection<TItem>;
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// Create filtered folder using the query, which can be used to create a new view, or be compared to other filtered view using IItemCollection.Equals method.
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public virtual Folder CreateFilteredFolder(QueryDefinition query) {
            // The filtered folder shares this record, and so the same Oid; it compares equal to
            // the original but is not placed in the cache. Restrictions are combined, so filtering
            // a filtered folder narrows it further.
            return new Folder(dataObject, QueryDefinition.Merge(restrictionQuery, query)) { folderSynchronizer = folderSynchronizer, folderSynchronizerContext = folderSynchronizerContext };
        }

        /// <summary>
        /// Creates a new view on the folder.
        /// </summary>
        /// <typeparam name="TItem"></typeparam>
        /// <param name="dispatcher"></param>
        /// <param name="sortFields"></param>
        /// <returns></returns>
        public virtual IItemCollectionView<TItem> CreateView<TItem>(IUIDispatcher dispatcher, params SortField[] sortFields) {
            return CreateView<TItem>(dispatcher, null, sortFields);
        }

        /// <summary>
        /// Creates a new view on the folder.
        /// </summary>
        /// <typeparam name="TItem"></typeparam>
        /// <param name="dispatcher"></param>
        /// <param name="filterCallback"></param>
        /// <param name="sortFields"></param>
        /// <returns></returns>
        public virtual IItemCollectionView<TItem> CreateView<TItem>(IUIDispatcher dispatcher, FilterCallback<TItem> filterCallback, params SortField[] sortFields) {
            // Both the array and every element are checked. A null element is reported under a
            // parameter name that carries its index, such as "sortFields[2]".
            if (sortFields == null) {
                throw new ArgumentNullException(nameof(sortFields));
            }
            int ind = Array.IndexOf(sortFields, null);
            if (ind != -1) {
                throw new ArgumentNullException($"{nameof(sortFields)}[{ind}]");
            }

            // Event and task views always use the custom view over schedule repository items, with
            // or without a filter callback.
            if (typeof(TItem) == typeof(EventItem)) {
                return new CustomItemCollectionView<EventItem, IScheduleRepositoryItem>(this, dispatcher,
                    filterCallback as FilterCallback<EventItem>,
                    sortFields) as IItemCollectionView<TItem>;
            }

            if (typeof(TItem) == typeof(TaskItem)) {
                return new CustomItemCollectionView<TaskItem, IScheduleRepositoryItem>(this, dispatcher,
                    filterCallback as FilterCallback<TaskItem>,
                    sortFields) as IItemCollectionView<TItem>;
            }

            if (typeof(TItem) == typeof(MailItem)) {
                IItemCollectionView<TItem> ret;
                if (filterCallback == null) {
                    // Mail views without a filter use the plain view, which is created before the
                    // collection is synchronized. The MailItems getter throws if the folder lacks
                    // the Mail bit.
                    ret = new ItemCollectionView<MailItem, IMailRepositoryItem>(this, dispatcher, sortFields) as IItemCollectionView<TItem>;
                    MailItems.Synchronize();
                } else {
                    ret = new CustomItemCollectionView<MailItem, IMailRepositoryItem>(this, dispatcher,
                        filterCallback as FilterCallback<MailItem>,
                        sortFields) as IItemCollectionView<TItem>;
                }
                return ret;
            }

            if (typeof(TItem) == typeof(ContactItem)) {
                IItemCollectionView<TItem> ret;
                if (filterCallback == null) {
                    // Contact views follow the same order as mail: the plain view is created
                    // first, then the contact collection is synchronized.
                    ret = new ItemCollectionView<ContactItem, IContactRepositoryItem>(this, dispatcher, sortFields) as IItemCollectionView<TItem>;
                    ContactItems.Synchronize();
                } else {
                    ret = new CustomItemCollectionView<ContactItem, IContactRepositoryItem>(this, dispatcher,
                        filterCallback as FilterCallback<ContactItem>,
                        sortFields) as IItemCollectionView<TItem>;
                }
                return ret;
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Creates a new view on the folder.
        /// </summary>
        /// <typeparam name="TItem"></typeparam>
        /// <param name="dispatcher"></param>
        /// <param name="sortCallback"></param>
        /// <param name="sortOrder"></param>
        /// <returns></returns>
        public virtual IItemCollectionView<TItem> CreateView<TItem>(IUIDispatcher dispatcher, SortKeyCallback<TItem> sortCallback, SortField.SortOrder sortOrder) {
            return CreateView<TItem>(dispatcher, null, sortCallback, sortOrder);
        }

        /// <summary>
        /// Creates a new view on the folder.
        /// </summary>
        /// <typeparam name="TItem"></typeparam>
        /// <param name="dispatcher"></param>
        /// <param name="filterCallback"></param>
        /// <param name="sortCallback"></param>
        /// <param name="sortOrder"></param>
        /// <returns></returns>
        public virtual IItemCollectionView<TItem> CreateView<TItem>(IUIDispatcher dispatcher, FilterCallback<TItem> filterCallback, SortKeyCallback<TItem> sortCallback, SortField.SortOrder sortOrder) {
            // Views sorted by a callback always use the custom view type, whatever the item type.
            if (typeof(TItem) == typeof(EventItem)) {
                return new CustomItemCollectionView<EventItem, IScheduleRepositoryItem>(this, dispatcher,
                    filterCallback as FilterCallback<EventItem>,
                    sortCallback as SortKeyCallback<EventItem>, sortOrder) as IItemCollectionView<TItem>;
            }

            if (typeof(TItem) == typeof(TaskItem)) {
                return new CustomItemCollectionView<TaskItem, IScheduleRepositoryItem>(this, dispatcher,
                    filterCallback as FilterCallback<TaskItem>,
                    sortCallback as SortKeyCallback<TaskItem>, sortOrder) as IItemCollectionView<TItem>;
            }

            if (typeof(TItem) == typeof(MailItem)) {
                return new CustomItemCollectionView<MailItem, IMailRepositoryItem>(this, dispatcher,
                    filterCallback as FilterCallback<MailItem>,
                    sortCallback as SortKeyCallback<MailItem>, sortOrder) as IItemCollectionView<TItem>;
            }

            if (typeof(TItem) == typeof(ContactItem)) {
                return new CustomItemCollectionView<ContactItem, IContactRepositoryItem>(this, dispatcher,
                    filterCallback as FilterCallback<ContactItem>,
                    sortCallback as SortKeyCallback<ContactItem>, sortOrder) as IItemCollectionView<TItem>;
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the account which this folder is bound to.
        /// </summary>
        public IAccount Account {
            get {
                // Null for every folder that is not an account root.
                return account;
            }
        }



        /// <summary>
        /// Gets the contact folder.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never), Obsolete]
        public Folder ContactFolder {
            get {
                // Every read calls CreateFolder, which returns the existing "Contacts" child with
                // the Contact bit merged into its type, or creates that child.
                return CreateFolder(new Folder(FolderType.Contact, "Contacts"));
            }
        }


        private void Configuration_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // An account rename is re-raised synchronously as "Name" on the thread that raised the
            // configuration event.
            if (e.PropertyName == "AccountName") {
                OnPropertyChanged(new PropertyChangedEventArgs("Name"));
            }
        }

        /// <summary>
        /// Gets the ID of column configuration.
        /// </summary>
        public virtual long ColumnConfigId {
            get {
                object columnConfigId;
                // An existing id is returned after making sure its missing default configurations
                // exist; this check runs on every read. The stored value must be a boxed long.
                if(dataObject.Properties.TryGetValue("columnConfigId", out columnConfigId)) {
                    ColumnConfig.CreateMissingDefaultConfigs(this, (long)columnConfigId);
                    return (long)columnConfigId;
                }

                // Unsaved folders report 0 and create no configuration.
                if(dataObject.Oid == 0) {
                    return 0;
                }
                
                // Otherwise a default configuration is created, its id is stored as a property and
                // saved, and later reads take the first branch.
                columnConfigId = ColumnConfig.CreateDefaultConfig(this);
                dataObject.Properties.Add("columnConfigId", columnConfigId);

                RepositoryFactory.FolderRepository.Modify(new IFolder[] {
                    dataObject
                }, "properties");

                return (long)columnConfigId;
            }
        }

        /// <summary>
        /// Gets or sets the color applied to items inside this folder.
        /// </summary>
        public Color Color {
            get {
                object intValue;
                if(dataObject.Properties.TryGetValue("color", out intValue)) {
                    // Stored as a signed ARGB int; Color.FromArgb reverses the value that ToArgb
                    // wrote in the setter.
                    return Color.FromArgb(Convert.ToInt32(intValue));
                }
                // The fixed default returned whenever no "color" property has been stored.
                return Color.FromArgb(unchecked((int)0xFF3EB7EE));
            }
            set {
                dataObject.Properties["color"] = value.ToArgb();

                RepositoryFactory.FolderRepository.ModifyItem(dataObject, "properties");
                OnPropertyChanged(new PropertyChangedEventArgs("Color"));
            }
        }

        /// <summary>
        /// Gets or sets processing of reminders for items inside this folder.
        /// </summary>
        public bool ProcessReminders {
            get {
                object number;
                // A missing property means true, and any non-zero stored number also means true.
                return !dataObject.Properties.TryGetValue("processReminders", out number) || Convert.ToInt32(number) != 0;
            }
            set {
                // Stored as 1 or 0, saved immediately, and then announced synchronously.
                dataObject.Properties["processReminders"] = value ? 1 : 0;

                RepositoryFactory.FolderRepository.ModifyItem(dataObject, "properties");
                OnPropertyChanged(new PropertyChangedEventArgs("ProcessReminders"));
            }
        }

        /// <summary>
        /// Gets a value indicating the folder type.
        /// </summary>
        public string CustomType {
            get {
                object o;
                // Read with "as", so a stored value that is not a string comes back as null.
                if(dataObject.Properties.TryGetValue("customFolderType", out o)) {
                    return o as string;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets a type-specific display path.
        /// </summary>
        public string DisplayPath {
            get {
                StringBuilder sb = new StringBuilder();
                Folder folder = this;
                // Walks up until it reaches TopFolder, compared by reference, or null, prepending
                // each display name and delimiter. An inbox under an account root gives
                // "AccountName/Inbox/", always ending with a delimiter.
                while(folder != TopFolder && folder != null) {
                    sb.Insert(0, folder.Delimiter);
                    sb.Insert(0, folder.DisplayName);

                    folder = folder.ParentFolder;
                }
                return sb.ToString();
            }
        }



        #region Events and static code
        /// <summary>
        /// Dispatches notifications for new folders.
        /// </summary>
        private static event EventHandler<FolderEventArgs> newFolder = null;
        /// <summary>
        /// Dispatches notifications for removed folders.
        /// </summary>
        private static event EventHandler<FolderEventArgs> removeFolder = null;
        /// <summary>
        /// Occurs when a new folder has been created.
        /// </summary>
        public static event EventHandler<FolderEventArgs> NewFolder {
            // Both add and remove take eventLock, the same lock the raise paths take, so
            // subscribing cannot interleave with reading the handler list.
            add {
                lock (eventLock) {
                    newFolder += value;
                }
            }
            remove {
                lock (eventLock) {
                    newFolder -= value;
                }
            }
        }
        /// <summary>
        /// Occurs when a folder has been deleted.
        /// </summary>
        public static event EventHandler<FolderEventArgs> RemoveFolder {
            // Same locking as NewFolder, again on eventLock.
            add {
                lock (eventLock) {
                    removeFolder += value;
                }
            }
            remove {
                lock (eventLock) {
                    removeFolder -= value;
                }
            }
        }
        /// <summary>
        /// Initialized before the static constructor body runs, like every static field
        /// initializer.
        /// </summary>
        private static object eventLock = new object();

        /// <summary>
        /// Raises the NewFolder event on the dispatcher thread.
        /// </summary>
        private static void OnAsyncNewFolder(object senderContext, FolderEventArgs e) {
            // On the scope path the current handler delegate is queued under eventLock with a null
            // sender. On the queue path the handler is snapshotted under the lock and invoked
            // outside it.
            EventScope senderScope = senderContext as EventScope;
            if (senderScope != null) {
                lock (eventLock) {
                    if (newFolder != null) {
                        senderScope.Enqueue(newFolder, null, e);
                    }
                }
                return;
            }

            taskQueue.Enqueue(delegate() {
                EventHandler<FolderEventArgs> _newFolder;
                lock (eventLock) {
                    _newFolder = newFolder;
                }
                if (_newFolder != null) {
                    _newFolder(null, e);
                }
            });
        }
        /// <summary>
        /// Raises the RemovedFolder event on the dispatcher thread.
        /// </summary>
        private static void OnAsyncRemoveFolder(object senderContext, FolderEventArgs e, bool invalidate) {
            // On the scope path the invalidation is queued after the event, so handlers still see
            // the real record. It is skipped if the record has the Deleted flag by the time it
            // runs.
            EventScope senderScope = senderContext as EventScope;
            if (senderScope != null) {
                lock (eventLock) {
                    if (removeFolder != null) {
                        senderScope.Enqueue(removeFolder, null, e);
                    }
                    if (invalidate) {
                        senderScope.Enqueue(new MethodInvoker(delegate {
                            if ((e.Folder.dataObject.Flags & FolderFlags.Deleted) == 0) {
                                e.Folder.Invalidate(true);
                            }
                        }));
                    }
                }
                return;
            }

            // Unlike the new-folder path, these handlers are invoked while eventLock is held; the
            // invalidation follows them, outside the lock.
            taskQueue.Enqueue(delegate () {
                lock (eventLock) {
                    if (removeFolder != null) {
                        removeFolder(null, e);
                    }
                }
                if (invalidate && (e.Folder.dataObject.Flags & FolderFlags.Deleted) == 0) {
                    e.Folder.Invalidate(true);
                }
            });
        }

        /// <summary>
        /// Top-level folder, contains all account folders and standalone folders.
        /// Its path is "".
        /// </summary>
        public static Folder TopFolder {
            get {
                // The record with Oid 1, loaded when the type initializes.
                return rootFolder;
            }
        }

        /// <summary>
        /// A fake folder carrying all four item bits with a filter: items not flagged Deleted and
        /// not in folders flagged Reminders. Static field initializers run before the static
        /// constructor body, so this is built before the repository handlers are attached.
        /// </summary>
        public static readonly Folder AllItems = new Folder(FolderType.Mail | FolderType.Contact | FolderType.Event | FolderType.Task, "AllItems").
            CreateFilteredFolder(new QueryDefinition(new BooleanQuery(true,
                new NotQuery(new FieldQuery("flags", ((int)MailFlags.Deleted).ToString(), FieldQuery.QueryMatchType.BitAnd)),
                new NotQuery(new FieldQuery("folderFlags", ((int)FolderFlags.Reminders).ToString(), FieldQuery.QueryMatchType.BitAnd))
            )));

        /// <summary>
        /// Same as AllItems, but only deleted items are excluded, so items in Reminders-flagged
        /// folders are included.
        /// </summary>
        public static readonly Folder AllItemsInternal = new Folder(FolderType.Mail | FolderType.Contact | FolderType.Event | FolderType.Task, "AllItems").
            CreateFilteredFolder(new QueryDefinition(
                new NotQuery(new FieldQuery("flags", ((int)MailFlags.Deleted).ToString(), FieldQuery.QueryMatchType.BitAnd))));

        /// <summary>
        /// Gets the folder specified by its path.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static Folder GetFolder(string path) {
            // Exact path match; the first record found is returned, or null when there is none.
            QueryDefinition query = new QueryDefinition(new FieldQuery("path", path, FieldQuery.QueryMatchType.Equal));
            foreach (IFolder folder in RepositoryFactory.FolderRepository.Find(query)) {
                return GetFolderObject(folder);
            }
            return null;
        }

        /// <summary>
        /// Gets the non-search folder of the ordinary or search folder.
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        public static Folder GetNonsearchFolder(Folder folder) {
            // A SearchFolder resolves to its ActiveFolder; any other folder, including null, is
            // returned as it is.
            SearchFolder searchFolder = folder as SearchFolder;
            return searchFolder != null ? searchFolder.ActiveFolder : folder;
        }



        /// <summary>
        /// Guards oidFolders; both cache helpers hold it across lookup and insertion.
        /// </summary>
        private static object staticLock = new object();
        /// <summary>
        /// Maps each Oid to its shared wrapper. The removing-items handler deletes entries, so a
        /// later lookup builds a fresh wrapper.
        /// </summary>
        private static Dictionary<ulong, Folder> oidFolders = new Dictionary<ulong, Folder>();
        private static Folder rootFolder;
        /// <summary>
        /// One shared record for every invalidated folder. It is never stored, because each write
        /// path checks against it or its Deleted flag.
        /// </summary>
        private static MailClient.Storage.Data.Folder ghostFolderDataObject;
        /// <summary>
        /// Shared queue that runs notifications raised without an EventScope.
        /// </summary>
        protected internal static TaskQueue taskQueue;

        static Folder() {
            // The handlers are attached once, when the type initializes, before the top folder is
            // loaded.
            RepositoryFactory.FolderRepository.AddedItems += new EventHandler<ItemEventArgs<IFolder>>(FolderRepository_AddedItems);
            RepositoryFactory.FolderRepository.RemovingItems += new EventHandler<ItemEventArgs<IFolder>>(FolderRepository_RemovingItems);
            RepositoryFactory.FolderRepository.ModifyingItems += new EventHandler<ItemPropertyChangedEventArgs<IFolder>>(FolderRepository_ModifyingItems);
            RepositoryFactory.FolderRepository.ModifiedItems += new EventHandler<ItemPropertyChangedEventArgs<IFolder>>(FolderRepository_ModifiedItems);

            rootFolder = GetFolderObjectByOid(1);
            ghostFolderDataObject = new MailClient.Storage.Data.Folder(0, "Ghost Folder", '/', string.Empty, FolderFlags.Deleted);
            // All four item bits let ghost folders answer the item collection getters instead of
            // throwing.
            ghostFolderDataObject.Properties["type"] = (long)(FolderType.Mail | FolderType.Contact | FolderType.Event | FolderType.Task);

            taskQueue = new TaskQueue();
        }

        /// <summary>
        /// Shuts down the folders.
        /// </summary>
        public static void Unload() {
            // Disposes the shared queue used for asynchronous notifications.
            taskQueue.Dispose();
        }


        private static void FolderRepository_AddedItems(object sender, ItemEventArgs<IFolder> e) {
            // A wrapper is cached for every added record, but NewFolder is raised only for records
            // not flagged Deleted. Records that CreateFolder stores flagged Deleted announce
            // themselves later, through the flags change.
            foreach (IFolder data in e.Items) {
                Folder folder = GetFolderObject(data);
                if ((data.Flags & FolderFlags.Deleted) == 0) {
                    OnAsyncNewFolder(sender, new FolderEventArgs(folder));
                }
            }
        }
        private static void FolderRepository_RemovingItems(object sender, ItemEventArgs<IFolder> e) {
            var items = e.Items;
            // Several records are processed deepest first, by descending path length. For example,
            // "A/B/C" (5) is handled before "A/B" (3), which comes before "A" (1).
            if (items.Count > 1) {
                var items2 = new List<IFolder>(items);
                items2.Sort((f1, f2) => f2.Path.Length - f1.Path.Length);
                items = items2;
            }
            foreach (IFolder data in items) {
                Folder folder = GetFolderObject(data);

                // The synchronizer is dropped immediately; the swap to the ghost record is queued
                // with RemoveFolder. Records already flagged Deleted get neither the event nor the
                // invalidation, but still leave the cache.
                folder.Invalidate(false);
                if ((data.Flags & FolderFlags.Deleted) == 0) {
                    OnAsyncRemoveFolder(sender, new FolderEventArgs(folder), true);
                }
                lock (staticLock) {
                    oidFolders.Remove(data.Oid);
                }
            }
        }
        private static void FolderRepository_ModifyingItems(object sender, ItemPropertyChangedEventArgs<IFolder> e) {
            // Before a flags write, the stored Deleted state is read from the repository, because
            // callers such as CreateFolder have already changed the in-memory Flags. It is stashed
            // on the record under "deletedHack" for the modified-items handler.
            if (e.PropertyNames.Contains("flags")) {
                foreach (IFolder data in e.Items) {
                    bool isDeleted = ((ulong)RepositoryFactory.FolderRepository.GetCount(
                            new QueryDefinition(new BooleanQuery(true,
                                new FieldQuery("id", data.Oid.ToString()),
                                new FieldQuery("flags", ((uint)FolderFlags.Deleted).ToString(), FieldQuery.QueryMatchType.BitAnd)
                            ))) != 0);
                    data.Properties.Add("deletedHack", isDeleted);
                }
            }
        }
        private static void FolderRepository_ModifiedItems(object sender, ItemPropertyChangedEventArgs<IFolder> e) {
            bool notify = false;
            foreach (string propertyName in e.PropertyNames) {
                // Any property other than parentFolderId requests PropertyChanged. A move writes
                // only parentFolderId and raises its own RemoveFolder and NewFolder instead.
                if (!String.Equals(propertyName, "parentFolderId")) {
                    notify = true;
                }
            }

            if (e.PropertyNames.Contains("flags")) {
                foreach (IFolder data in e.Items) {
                    // Compares the stashed state with the current flags and removes the key. For
                    // example, after CreateFolder clears the flag, wasDeleted is true and
                    // isDeleted is false, so NewFolder is raised; the opposite change raises
                    // RemoveFolder with invalidation.
                    bool wasDeleted = (bool)data.Properties["deletedHack"];
                    bool isDeleted = ((data.Flags & FolderFlags.Deleted) != 0);
                    data.Properties.Remove("deletedHack");

                    if (wasDeleted != isDeleted) {
                        Folder folder = GetFolderObject(data);
                        if (!wasDeleted) {
                            OnAsyncRemoveFolder(sender, new FolderEventArgs(folder), true);
                        } else {
                            OnAsyncNewFolder(sender, new FolderEventArgs(folder));
                        }
                    }
                }
            }
            if (notify) {
                // Raises one PropertyChanged per changed property name on each affected folder,
                // skipping parentFolderId.
                foreach (IFolder data in e.Items) {
                    Folder folder = GetFolderObject(data);
                    foreach (string propertyName in e.PropertyNames) {
                        if (!String.Equals(propertyName, "parentFolderId")) {
                            folder.OnAsyncPropertyChanged(sender, new PropertyChangedEventArgs(propertyName));
                        }
                    }
                }
            }
        }

        private static Folder GetFolderObject(IFolder folder) {
            Folder obj;
            lock (staticLock) {
                // Lookup and creation happen under one lock. The constructor may call back into
                // GetFolderObjectByOid, which takes the same lock again on the same thread.
                if (oidFolders.TryGetValue(folder.Oid, out obj)) {
                    return obj;
                }

                obj = new Folder(folder);
                oidFolders.Add(folder.Oid, obj);
                return obj;
            }
        }
        internal static Folder GetFolderObjectByOid(ulong oid) {
            Folder obj;
            lock (staticLock) {
                if (oidFolders.TryGetValue(oid, out obj)) {
                    return obj;
                }

                // On a miss the record is loaded from the repository while the lock is held; the
                // result is null when no record has that Oid.
                IFolder folder = RepositoryFactory.FolderRepository.FindByOid(oid);
                return (folder == null) ? null : GetFolderObject(folder);
            }
        }

        #endregion


        public override bool Equals(object obj) {
            Folder folder = obj as Folder;
            if (folder != null) {
                // Equality by Oid. All unsaved folders and ghosts share Oid 0 and so compare
                // equal, and filtered folders equal their source folder.
                return folder.dataObject.Oid == dataObject.Oid;
            }
            // Objects that are not Folders fall back to reference equality.
            return base.Equals(obj);
        }

        public override int GetHashCode() {
            // Truncates the Oid to int, which stays consistent with Equals because equal Oids give
            // equal hashes.
            return (int)dataObject.Oid;
        }

        public override string ToString() {
            // Returns the Oid formatted with the invariant culture.
            return dataObject.Oid.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        int IComparable.CompareTo(object obj) {
            Folder folder = obj as Folder;
            // Anything that is not a Folder compares as equal (0); Folders are ordered by the
            // difference of their Oids.
            if (folder == null) {
                return 0;
            }
            return (int)dataObject.Oid - (int)folder.dataObject.Oid;
        }

        protected void RegisterPropertyChangedWeakHandler(IAccountConfiguration account) {
            PropertyChangedEventHandler eh_call = null;
            EventHandler<PropertyChangedEventArgs> evnt = new EventHandler<PropertyChangedEventArgs>(Configuration_PropertyChanged);
            // MakeWeak receives a callback that unsubscribes eh_call from the configuration. The
            // lambda captures the variable, so it sees the delegate assigned on the next line.
            evnt = EventHandlerUtils.MakeWeak(evnt, eh => account.PropertyChanged -= eh_call);

            // eh_call is the delegate actually subscribed; it forwards each event to the wrapped
            // handler with a null sender.
            eh_call = delegate (object sender, PropertyChangedEventArgs e) {
                evnt(null, e);
            };
            account.PropertyChanged += eh_call;
        }
    }
}
