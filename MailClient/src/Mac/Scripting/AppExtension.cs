/*
 * Extends NSApplication as an Objective-C category so AppleScript can read and change the client's
 * main windows, compose windows and mail accounts, and run commands such as check mail, go to and
 * subscribe. Each collection getter rebuilds a cached NSMutableArray of wrappers, either from the
 * open WinForms forms or from the account manager. The insert and remove accessors edit those
 * caches and, for accounts, add or remove the underlying account configurations. The first call to
 * the accounts or delivery-accounts getter subscribes to the account manager's events, so later
 * account changes rebuild the requested caches on the main thread. Account creation and most
 * commands first block, pumping the UI loop, until the program reports it is initialized.
 */
using AppKit;
using Foundation;
using ObjCRuntime;
using MailClient.Protocols.Common;
using MailClient.UI.Forms;

namespace MailClient.Mac.Scripting
{
    [Category(typeof(NSApplication))]
    static class AppExtension
    {
        /// <summary>
        /// Cached wrapper arrays handed to scripting. Each getter replaces its array with the
        /// result of its Update call, while the insert and remove selectors edit the array
        /// directly, so a cache reflects the app only as of its last getter call or refresh.
        /// </summary>
        static NSMutableArray composeMessages = new NSMutableArray();
        static NSMutableArray mainForms = new NSMutableArray();
        static NSMutableArray deliveryAccounts = new NSMutableArray();
        static NSMutableArray receivingAccounts = new NSMutableArray();
        /// <summary>
        /// Account manager whose Disposing and CollectionChanged events are currently subscribed,
        /// or null when none is. It is read and replaced only under accountSyncLock.
        /// </summary>
        static MailClient.Accounts.AccountManager? observedAccountManager;
        /// <summary>
        /// Guards observedAccountManager against concurrent subscription changes from the getters,
        /// the Disposing handler and the queued refresh.
        /// </summary>
        static readonly Lock accountSyncLock = new();
        /// <summary>
        /// Set once the matching getter has run and never reset. RefreshObservedAccountWrappers
        /// rebuilds only the caches whose flag is set, so unrequested caches cost nothing.
        /// </summary>
        static bool receivingAccountsInitialized;
        static bool deliveryAccountsInitialized;

        #region Properties
        // Boolean type if the client is disposed for scripting synchronization
        [Export("disposed")]
        public static NSNumber IsDisposed(this NSApplication app)
        {
            // Returns a constant false and reads no client state.
            return new NSNumber(false);
        }

        // Boolean type if the client is running offline
        [Export("offline")]
        public static NSNumber IsOffline(this NSApplication app)
        {
            // Returns a constant false and reads no client state.
            return new NSNumber(false);
        }
        [Export("setOffline:")]
        public static void SetIsOffline(this NSApplication app, NSNumber value)
        {
        }

        // Boolean type for AppleScript synchronization
        [Export("applescriptOnline")]
        public static bool ApplescriptOnline(this NSApplication app)
        {
            // Reports false while no account manager exists, for example during startup.
            return Program.TryAccountManager?.IsOnline ?? false;
        }
        [Export("setApplescriptOnline:")]
        public static void SetApplescriptOnline(this NSApplication app, bool value)
        {
            var accountManager = Program.TryAccountManager;
            // With no account manager, the requested value is dropped and the call returns without
            // effect.
            if (accountManager is null) return;

            accountManager.UserOnline = value;
        }

        // String property type
        [Export("executablePath")]
        public static NSString ExecutablePath(this NSApplication a)
        {
            return new NSString(System.Windows.Forms.Application.ExecutablePath);
        }

        // String property type
        [Export("applicationVersion")]
        public static NSString ApplicationVersion(this NSApplication a)
        {
            return new NSString(System.Windows.Forms.Application.ProductVersion);
        }

        // Variable array of main window objects
        [Export("mainForms")]
        public static NSMutableArray MainForms(this NSApplication app)
        {
            // Only open formMain windows are exposed. UpdateMainForms receives the previous cache,
            // the live forms and the key name, and its result becomes the new cache.
            var forms = System.Windows.Forms.Application.OpenForms
                .Cast<System.Windows.Forms.Form>().Where(f => f is formMain)
                .Select(g => (formMain)g);
            return mainForms = app.UpdateMainForms(mainForms, forms, "mainForms");
        }

        // Add main window to mainForms
        [Export("insertInMainForms:")]
        public static void InsertInMainForms(this NSApplication app, RENRILIOMainForm value)
        {
            // Without an explicit index, the new window wrapper goes to the front of the cache
            // (index 0).
            InsertInMainForms(app, value, 0);
        }

        // Add main window to mainForms at specific position
        [Export("insertInMainForms:atIndex:")]
        public static void InsertInMainForms(this NSApplication app, RENRILIOMainForm value, int index)
        {
            // Links the wrapper to the application under the mainForms key before it joins the
            // cache.
            value.SetContainerAndProperty(NSApplication.SharedApplication, "mainForms");
            mainForms.Insert(value, index);
        }

        // Remove main window in mainForms
        [Export("removeFromMainFormsAtIndex:")]
        public static void RemoveFromMainForms(this NSApplication app, int index)
        {
            // Edits only the cached array; this code does not close any window.
            mainForms.RemoveObject(index);
        }

        // Variable array of compose message objects
        [Export("composeMessages")]
        public static NSMutableArray ComposeMessages(this NSApplication app)
        {
            var forms = System.Windows.Forms.Application.OpenForms
                .Cast<System.Windows.Forms.Form>().Where(f => f is formSendMail)
                .Select(g => (formSendMail)g);
            // Same pattern as MainForms, but it selects open formSendMail windows and uses the
            // composeMessages key.
            return composeMessages = app.UpdateComposeMessages(composeMessages, forms, "composeMessages");
        }

        // Add new compose message
        [Export("insertInComposeMessages:")]
        public static void InsertInComposeMessages(this NSApplication app, RENRILIOOutgoingMessage message)
        {
            // Like main forms, a compose message without an index is inserted at position 0.
            InsertInComposeMessages(app, message, 0);
        }

        // Add new compose message at specific position
        [Export("insertInComposeMessages:atIndex:")]
        public static void InsertInComposeMessages(this NSApplication app, RENRILIOOutgoingMessage message, int index)
        {
            message.SetContainerAndProperty(NSApplication.SharedApplication, "composeMessages");
            composeMessages.Insert(message, index);
        }

        // Remove compose message
        [Export("removeFromComposeMessagesAtIndex:")]
        public static void RemoveFromComposeMessages(this NSApplication app, int index)
        {
            // Removes only the cached wrapper; no compose window is touched here.
            composeMessages.RemoveObject(index);
        }

        // Variable array of receiving account objects
        [Export("accounts")]
        public static NSMutableArray Accounts(this NSApplication app)
        {
            // Subscription must be in place before the cache is built, so any account change after
            // this point triggers a refresh.
            EnsureAccountCollectionSynchronization();
            IEnumerable<MailClient.Accounts.IAccount> accounts = GetAllReceivingAccountObjects();
            // Marks the receiving cache as requested, which enables RefreshObservedAccountWrappers
            // to rebuild it later.
            receivingAccountsInitialized = true;
            return receivingAccounts = app.UpdateReceivingAccounts(receivingAccounts, accounts, "accounts");
        }

        // Variable array of IMAP account objects
        [Export("imapAccounts")]
        public static NSMutableArray ImapAccounts(this NSApplication app)
        {
            // Called for its side effect of rebuilding receivingAccounts; its return value is
            // discarded.
            Accounts(app); // ensures receivingAccounts is up to date
            var imaps = receivingAccounts.OfType<EMFIMAPAccount>().Cast<NSObject>().ToArray();
            // Returns a new mutable copy filtered to IMAP wrappers, so scripting edits to the
            // returned array do not change receivingAccounts itself.
            return (NSMutableArray)NSArray.FromObjects(imaps).MutableCopy();
        }

        // Variable array of POP account objects
        [Export("popAccounts")]
        public static NSMutableArray PopAccounts(this NSApplication app)
        {
            Accounts(app); // ensures receivingAccounts is up to date
            var pops = receivingAccounts.OfType<EMFPOPAccount>().Cast<NSObject>().ToArray();
            // Same as ImapAccounts, but filtered to POP wrappers.
            return (NSMutableArray)NSArray.FromObjects(pops).MutableCopy();
        }

        // Variable array of delivery account objects
        [Export("deliveryAccounts")]
        public static NSMutableArray DeliveryAccounts(this NSApplication app)
        {
            // Mirrors Accounts for SMTP accounts. It shares the same subscription and sets its own
            // initialization flag.
            EnsureAccountCollectionSynchronization();
            IEnumerable<MailClient.Accounts.IAccount> accounts = GetAllDeliveryAccountObjects();
            deliveryAccountsInitialized = true;
            // Delivery wrappers are built by the same UpdateReceivingAccounts routine, stored
            // under the deliveryAccounts key.
            return deliveryAccounts = app.UpdateReceivingAccounts(deliveryAccounts, accounts, "deliveryAccounts");
        }

        static IEnumerable<MailClient.Accounts.IAccount> GetAllReceivingAccountObjects()
        {
            // Keeps only IMAP and POP3 accounts from AllAccounts. When there is no manager, the
            // result is an empty sequence. The Where filter is deferred and runs only when the
            // caller enumerates it.
            return Program.TryAccountManager?.AllAccounts
                .Where(a => a is MailClient.Protocols.Imap.ImapAccount || a is MailClient.Protocols.Pop3.Pop3Account)
                ?? Enumerable.Empty<MailClient.Accounts.IAccount>();
        }

        static IEnumerable<MailClient.Accounts.IAccount> GetAllDeliveryAccountObjects()
        {
            // Keeps only SMTP accounts; when there is no manager, the result is an empty sequence.
            return Program.TryAccountManager?.AllAccounts
                .Where(a => a is MailClient.Protocols.Smtp.SmtpAccount)
                ?? Enumerable.Empty<MailClient.Accounts.IAccount>();
        }

        static void EnsureAccountCollectionSynchronization()
        {
            // Reads the current manager outside the lock, then compares it under the lock. A
            // change in either direction (to or from null, or to a different instance) swaps the
            // subscriptions.
            var accountManager = Program.TryAccountManager;
            using var __ = accountSyncLock.EnterScope();
            if (observedAccountManager == accountManager)
                return;

            // The old manager is unsubscribed before the new one is stored, so a replaced manager
            // can no longer trigger refreshes.
            if (observedAccountManager is not null)
                UnregisterAccountCollectionSynchronization(observedAccountManager);

            observedAccountManager = accountManager;
            if (accountManager is not null)
                RegisterAccountCollectionSynchronization(accountManager);
        }

        static void RegisterAccountCollectionSynchronization(MailClient.Accounts.AccountManager accountManager)
        {
            // Disposing lets the subscription be dropped when the manager goes away. The
            // collection handlers cover the manager and every nested binding account.
            accountManager.Disposing += AccountManager_Disposing;
            RegisterObservedAccountCollections(accountManager);
        }

        static void UnregisterAccountCollectionSynchronization(MailClient.Accounts.AccountManager accountManager)
        {
            // Reverses RegisterAccountCollectionSynchronization for the same manager.
            accountManager.Disposing -= AccountManager_Disposing;
            UnregisterObservedAccountCollections(accountManager);
        }

        /// <summary>
        /// Recurses through nested binding accounts, so each level's Accounts collection gets the
        /// handler. For example, with a manager holding a mail account that contains IMAP and SMTP
        /// accounts, both the manager's and the mail account's collections are subscribed.
        /// </summary>
        static void RegisterObservedAccountCollections(MailClient.Accounts.IBindingAccount bindingAccount)
        {
            bindingAccount.Accounts.CollectionChanged += ObservedAccounts_CollectionChanged;
            foreach (var child in bindingAccount.Accounts.OfType<MailClient.Accounts.IBindingAccount>())
                RegisterObservedAccountCollections(child);
        }

        static void UnregisterObservedAccountCollections(MailClient.Accounts.IBindingAccount bindingAccount)
        {
            // Walks the same tree as RegisterObservedAccountCollections, removing the handler at
            // every level.
            bindingAccount.Accounts.CollectionChanged -= ObservedAccounts_CollectionChanged;
            foreach (var child in bindingAccount.Accounts.OfType<MailClient.Accounts.IBindingAccount>())
                UnregisterObservedAccountCollections(child);
        }

        static void AccountManager_Disposing(object? sender, EventArgs e)
        {
            // Ignores senders that are not an AccountManager.
            if (sender is not MailClient.Accounts.AccountManager accountManager)
                return;

            using var __ = accountSyncLock.EnterScope();
            // Disposal of a manager other than the observed one is ignored, so a late event from
            // an old manager cannot drop the current subscription.
            if (observedAccountManager != accountManager)
                return;

            UnregisterAccountCollectionSynchronization(accountManager);
            // Cleared so the next getter call subscribes to whichever manager exists by then.
            observedAccountManager = null;
        }

        static void ObservedAccounts_CollectionChanged(object? sender,
            MailClient.Storage.NotifyCollectionChangedEventArgs<MailClient.Accounts.IAccount> e)
        {
            // Newly added binding accounts are subscribed and removed ones unsubscribed before the
            // refresh, so changes inside nested accounts stay tracked.
            if (e.NewItems is not null)
                foreach (var bindingAccount in e.NewItems.OfType<MailClient.Accounts.IBindingAccount>())
                    RegisterObservedAccountCollections(bindingAccount);

            if (e.OldItems is not null)
                foreach (var bindingAccount in e.OldItems.OfType<MailClient.Accounts.IBindingAccount>())
                    UnregisterObservedAccountCollections(bindingAccount);

            RefreshObservedAccountWrappers();
        }

        static void RefreshObservedAccountWrappers()
        {
            // Snapshots the observed manager under the lock and does the rest outside it.
            MailClient.Accounts.AccountManager? accountManager;
            using (accountSyncLock.EnterScope())
                accountManager = observedAccountManager;

            // Nothing to rebuild when no manager is observed or when no script has requested
            // either account cache yet.
            if (accountManager is null || (!receivingAccountsInitialized && !deliveryAccountsInitialized))
                return;

            // Queues the rebuild on the main thread instead of running it inside the
            // collection-change callback.
            NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
            {
                // Re-checks when the queued work runs. If the manager was replaced or disposed in
                // the meantime, the stale refresh is skipped; the return exits only this lambda.
                using (accountSyncLock.EnterScope())
                    if (observedAccountManager != accountManager)
                        return;

                if (receivingAccountsInitialized)
                    receivingAccounts = NSApplication.SharedApplication.UpdateReceivingAccounts(
                        receivingAccounts, GetAllReceivingAccountObjects(), "accounts");

                if (deliveryAccountsInitialized)
                    deliveryAccounts = NSApplication.SharedApplication.UpdateReceivingAccounts(
                        deliveryAccounts, GetAllDeliveryAccountObjects(), "deliveryAccounts");
            });
        }

        // Add pending IMAP account to AccountManager
        [Export("insertInImapAccounts:")]
        public static void InsertInImapAccounts(this NSApplication app, EMFIMAPAccount value)
        {
            // Without an index, the IMAP wrapper is appended after the last entry of the combined
            // receiving cache, unlike main forms and compose messages, which go to the front.
            app.InsertInImapAccounts(value, (int)receivingAccounts.Count);
        }

        // Add pending IMAP account to AccountManager at specific position
        [Export("insertInImapAccounts:atIndex:")]
        public static void InsertInImapAccounts(this NSApplication app, EMFIMAPAccount value, int index)
        {
            // Blocks until startup finishes, because account creation goes through
            // Program.AccountManager.
            WaitUntilInitialized();
            // Only a wrapper that is still pending creates an account. A non-pending wrapper is
            // ignored and the cache stays unchanged.
            if (value.IsPending)
            {
                var imapAccount = CreateImapAccount(value);
                // When the created account cannot be found by its configuration UID, creation
                // yields null and nothing is inserted.
                if (imapAccount is not null)
                {
                    value.underlyingAccount = imapAccount;
                    value.SetContainerAndProperty(NSApplication.SharedApplication, "accounts");
                    // The index is capped at the current count: with 3 cached accounts and index
                    // 10, the wrapper is inserted at position 3.
                    receivingAccounts.Insert(value, Math.Min((nint)index, (nint)receivingAccounts.Count));
                }
            }
        }

        // Add pending POP account to AccountManager
        [Export("insertInPopAccounts:")]
        public static void InsertInPopAccounts(this NSApplication app, EMFPOPAccount value)
        {
            // Default position is the end of the combined receiving cache.
            app.InsertInPopAccounts(value, (int)receivingAccounts.Count);
        }

        // Add pending POP account to AccountManager at specific position
        [Export("insertInPopAccounts:atIndex:")]
        public static void InsertInPopAccounts(this NSApplication app, EMFPOPAccount value, int index)
        {
            // Same flow as the IMAP insert, but it builds a POP3 account instead.
            WaitUntilInitialized();
            if (value.IsPending)
            {
                var popAccount = CreatePop3Account(value);
                if (popAccount is not null)
                {
                    value.underlyingAccount = popAccount;
                    value.SetContainerAndProperty(NSApplication.SharedApplication, "accounts");
                    // The POP wrapper joins the shared receiving cache under the accounts key,
                    // with the same index cap as IMAP.
                    receivingAccounts.Insert(value, Math.Min((nint)index, (nint)receivingAccounts.Count));
                }
            }
        }

        // Add pending SMTP account to AccountManager
        [Export("insertInDeliveryAccounts:")]
        public static void InsertInDeliveryAccounts(this NSApplication app, EMFSMTPAccount value)
        {
            // Default position is the end of the delivery cache.
            app.InsertInDeliveryAccounts(value, (int)deliveryAccounts.Count);
        }

        // Add pending SMTP account to AccountManager at specific position
        [Export("insertInDeliveryAccounts:atIndex:")]
        public static void InsertInDeliveryAccounts(this NSApplication app, EMFSMTPAccount value, int index)
        {
            // Same pending-only flow as the receiving inserts, but for a standalone SMTP account.
            WaitUntilInitialized();
            if (value.IsPending)
            {
                var smtpAccount = CreateSmtpAccount(value);
                if (smtpAccount is not null)
                {
                    value.underlyingAccount = smtpAccount;
                    value.SetContainerAndProperty(NSApplication.SharedApplication, "deliveryAccounts");
                    // Index is capped at the delivery cache count before inserting.
                    deliveryAccounts.Insert(value, Math.Min((nint)index, (nint)deliveryAccounts.Count));
                }
            }
        }

        // Remove receiving account from AccountManager
        [Export("removeFromAccountsAtIndex:")]
        public static void RemoveFromAccounts(this NSApplication app, int index)
        {
            // Fetches the wrapper at that position of the combined cache and deletes its
            // configuration before dropping it from the cache.
            var wrapper = receivingAccounts.GetItem<EMFMailAccount>((nuint)index);
            if (wrapper is not null)
                DeleteAccount(wrapper);

            receivingAccounts.RemoveObject(index);
            return;
        }

        // Remove IMAP account from AccountManager
        [Export("removeFromImapAccountsAtIndex:")]
        public static void RemoveFromImapAccounts(this NSApplication app, int index)
        {
            // Here the index counts IMAP wrappers only. With a cache of POP a, IMAP b and IMAP c
            // and index 1, c is deleted and the filter keeps a and b.
            var imaps = receivingAccounts.OfType<EMFIMAPAccount>().ToList();
            if (index >= 0 && index < imaps.Count)
                DeleteAccount(imaps[index]);

            var filtered = receivingAccounts.Where(w => w is not EMFIMAPAccount || imaps.IndexOf((EMFIMAPAccount)w) != index).ToArray();
            // The cache is replaced by a new array. With an out-of-range index nothing is deleted,
            // and the new array has the same contents as before.
            receivingAccounts = (NSMutableArray)NSArray.FromObjects(filtered).MutableCopy();
            return;
        }

        // Remove POP account from AccountManager
        [Export("removeFromPopAccountsAtIndex:")]
        public static void RemoveFromPopAccounts(this NSApplication app, int index)
        {
            // Index counts POP wrappers only, using the same delete-then-filter steps as the IMAP
            // removal.
            var pops = receivingAccounts.OfType<EMFPOPAccount>().ToList();
            if (index >= 0 && index < pops.Count)
                DeleteAccount(pops[index]);

            var filtered = receivingAccounts.Where(w => w is not EMFPOPAccount || pops.IndexOf((EMFPOPAccount)w) != index).ToArray();
            receivingAccounts = (NSMutableArray)NSArray.FromObjects(filtered).MutableCopy();
            return;
        }

        // Remove account from AccountManager
        [Export("removeFromDeliveryAccountsAtIndex:")]
        public static void RemoveFromDeliveryAccounts(this NSApplication app, int index)
        {
            // Index counts SMTP wrappers in the delivery cache, using the same delete-then-filter
            // steps.
            var smtps = deliveryAccounts.OfType<EMFSMTPAccount>().ToList();
            if (index >= 0 && index < smtps.Count)
                DeleteAccount(smtps[index]);

            var filtered = deliveryAccounts.Where(w => w is not EMFSMTPAccount || smtps.IndexOf((EMFSMTPAccount)w) != index).ToArray();
            deliveryAccounts = (NSMutableArray)NSArray.FromObjects(filtered).MutableCopy();
            return;
        }

        static MailClient.Protocols.Imap.ImapAccount? CreateImapAccount(EMFIMAPAccount pending)
        {
            // Builds the IMAP configuration from the pending fields. TLS is chosen from
            // pendingUsesSSL, and the credentials model is fixed to RfcPlain.
            var credentials = BuildCredentials(pending.pendingLoginName, pending.pendingPassword);
            var imapConfig = new MailClient.Protocols.Imap.ImapAccountConfiguration(
                pending.pendingAccountName, credentials, true, 0,
                pending.pendingHost, pending.pendingPort,
                pending.pendingUsesSSL ? MailClient.Accounts.TlsType.SSL : MailClient.Accounts.TlsType.None,
                MailClient.Accounts.CredentialsModelTypes.RfcPlain,
                new MailClient.Accounts.NotificationSettingCollection());
            // The IMAP configuration becomes a child of a new mail account configuration, together
            // with any pending delivery account.
            var mailConfig = BuildMailConfig(pending, credentials, imapConfig);

            // Adds the whole mail configuration to the manager. The new IMAP account is then
            // looked up by its own configuration UID.
            Program.AccountManager.Add(mailConfig, "AppleScript");

            var account = Program.AccountManager.GetAccountById(imapConfig.ConfigurationUID)
                as MailClient.Protocols.Imap.ImapAccount;
            // When a delivery account was pending, its wrapper is pointed at the first SMTP
            // account found under the new binding mail account, whose configuration
            // AttachPendingDeliveryAccount added.
            if (account?.BindingAccount is MailClient.Accounts.Mail.MailAccount bindingAccount
                && pending.pendingDeliveryAccount is not null)
                pending.pendingDeliveryAccount.underlyingAccount = bindingAccount.Accounts
                    .OfType<MailClient.Protocols.Smtp.SmtpAccount>().FirstOrDefault();

            return account;
        }

        static MailClient.Protocols.Pop3.Pop3Account? CreatePop3Account(EMFPOPAccount pending)
        {
            var credentials = BuildCredentials(pending.pendingLoginName, pending.pendingPassword);
            // POP3 configuration uses the same pending fields, TLS choice and credentials model as
            // IMAP.
            var popConfig = new MailClient.Protocols.Pop3.Pop3AccountConfiguration(
                pending.pendingAccountName, credentials, true, 0,
                pending.pendingHost, pending.pendingPort,
                pending.pendingUsesSSL ? MailClient.Accounts.TlsType.SSL : MailClient.Accounts.TlsType.None,
                MailClient.Accounts.CredentialsModelTypes.RfcPlain, false, 0, false,
                new MailClient.Accounts.NotificationSettingCollection());
            var mailConfig = BuildMailConfig(pending, credentials, popConfig);

            // Added to the manager through a mail configuration, then looked up by the POP
            // configuration's UID.
            Program.AccountManager.Add(mailConfig, "AppleScript");

            var account = Program.AccountManager.GetAccountById(popConfig.ConfigurationUID)
                as MailClient.Protocols.Pop3.Pop3Account;
            if (account?.BindingAccount is MailClient.Accounts.Mail.MailAccount bindingAccount
                && pending.pendingDeliveryAccount is not null)
                pending.pendingDeliveryAccount.underlyingAccount = bindingAccount.Accounts
                    .OfType<MailClient.Protocols.Smtp.SmtpAccount>().FirstOrDefault();

            return account;
        }

        static MailClient.Protocols.Smtp.SmtpAccount? CreateSmtpAccount(EMFSMTPAccount pending)
        {
            // The SMTP configuration is built by the wrapper class and added at the manager's top
            // level, not under a mail account.
            var smtpConfig = EMFSMTPAccount.BuildConfiguration(pending);
            Program.AccountManager.Add(smtpConfig, "AppleScript");
            return Program.AccountManager.GetAccountById(smtpConfig.ConfigurationUID)
                as MailClient.Protocols.Smtp.SmtpAccount;
        }

        static MailClient.Accounts.CredentialsConfiguration BuildCredentials(string username, System.Buffers.Secret<char> password)
        {
            // When Sensitive.IsClear reports the password as clear, the credentials use
            // Sensitive.None with the flag false; otherwise the given password is stored with the
            // flag true.
            return !Sensitive.IsClear(password)
                ? new MailClient.Accounts.CredentialsConfiguration(MailClient.Accounts.SecretType.ClearPassword, username, password, true)
                : new MailClient.Accounts.CredentialsConfiguration(MailClient.Accounts.SecretType.ClearPassword, username, Sensitive.None, false);
        }

        static MailClient.Accounts.Mail.MailAccountConfiguration BuildMailConfig(
            EMFMailAccount pending,
            MailClient.Accounts.CredentialsConfiguration credentials,
            MailClient.Accounts.IBindableAccountConfiguration subConfig)
        {
            // The login name doubles as the email address only when it contains '@'; a login
            // without one gives an empty address.
            var email = pending.pendingLoginName.Contains('@') ? pending.pendingLoginName : string.Empty;
            // Account name is passed for both of the first two constructor arguments.
            var mailConfig = new MailClient.Accounts.Mail.MailAccountConfiguration(
                pending.pendingAccountName, pending.pendingAccountName, email,
                MailClient.Accounts.Mail.AuthenticationSource.Local,
                credentials, true, true, 0);

            // Child configuration is tied to the mail configuration's UID before being added to
            // its list.
            subConfig.BindingConfigurationUID = mailConfig.ConfigurationUID;
            mailConfig.AccountConfigurations.Add(subConfig);
            // Must run after the mail configuration exists, because the SMTP configuration is
            // bound to that configuration's UID.
            AttachPendingDeliveryAccount(mailConfig, pending.pendingDeliveryAccount);

            return mailConfig;
        }

        static void AttachPendingDeliveryAccount(MailClient.Accounts.Mail.MailAccountConfiguration mailConfig,
            EMFSMTPAccount? pendingDeliveryAccount)
        {
            if (pendingDeliveryAccount is null)
                return;

            // An SMTP wrapper that already has a live account has its configuration moved. The
            // configuration is removed from its current parent, or from the manager's top level
            // when it has no parent, and then re-parented under the new mail configuration.
            if (pendingDeliveryAccount.underlyingAccount is MailClient.Protocols.Smtp.SmtpAccount existingSmtpAccount)
            {
                var smtpConfig = existingSmtpAccount.SMTPConfiguration;
                if (existingSmtpAccount.BindingAccount?.Configuration is MailClient.Accounts.IBindingAccountConfiguration existingBindingConfig)
                    existingBindingConfig.AccountConfigurations.Remove(smtpConfig);
                else
                    Program.AccountManager.AccountConfigurations.Remove(smtpConfig);

                smtpConfig.BindingConfigurationUID = mailConfig.ConfigurationUID;
                mailConfig.AccountConfigurations.Add(smtpConfig);
            }
            else
            {
                // A still-pending SMTP wrapper gets a freshly built configuration under the mail
                // configuration. Its underlyingAccount is set later, by the create methods.
                var smtpConfig = EMFSMTPAccount.BuildConfiguration(pendingDeliveryAccount);
                smtpConfig.BindingConfigurationUID = mailConfig.ConfigurationUID;
                mailConfig.AccountConfigurations.Add(smtpConfig);
            }
        }

        static void DeleteAccount(EMFMailAccount wrapper)
        {
            // An SMTP account nested under a binding account is removed only from its parent's
            // configuration list, leaving the parent account in place.
            if (wrapper.underlyingAccount is MailClient.Protocols.Smtp.SmtpAccount savedSmtpAccount
                && savedSmtpAccount.BindingAccount?.Configuration is MailClient.Accounts.IBindingAccountConfiguration parentBindingConfig)
            {
                parentBindingConfig.AccountConfigurations.Remove(savedSmtpAccount.SMTPConfiguration);
                return;
            }

            // Other wrappers have the configuration returned by GetRootConfiguration removed from
            // the manager's top-level list; a null root leaves the manager untouched.
            var accountConfiguration = wrapper.GetRootConfiguration();
            if (accountConfiguration is not null)
                Program.AccountManager.AccountConfigurations.Remove(accountConfiguration);
        }
        #endregion

        #region Commands
        // Handle test recipient script command
        [Export("handleTestRecipient:")]
        internal static NSObject? TestRecipient(this NSApplication app, NSScriptCommand cmd)
        {
            // Returns a new, empty addressee registered under the recipients key of the
            // application.
            EMFMessageAddressee addressee = new();
            addressee.SetContainerAndProperty(NSApplication.SharedApplication, "recipients");
            return addressee;
        }

        // Handle activate application script command
        [Export("handleActivateScriptCommand:")]
        internal static void HandleActivate(this NSApplication app, NSScriptCommand command)
        {
            // Errors are swallowed, so the script command finishes without reporting a failure.
            try { WaitUntilInitialized().Activate(); }
            catch { /* Ignore errors during activation */ }
        }

        // Handle Mail to script command
        [Export("handleMailToCommand:")]
        internal static void HandleMailTo(this NSApplication app, NSScriptCommand command)
        {
            // A missing or non-string direct argument becomes an empty string for NewMessage.
            try { WaitUntilInitialized().NewMessage((command.GetDirectArgument() as NSString)?.ToString() ?? ""); }
            catch { /* Ignore errors during mail to */ }
        }

        // Handle start backup script command
        [Export("handleStartBackupScriptCommand:")]
        internal static void HandleStartBackup(this NSApplication app, NSScriptCommand command)
        {
            try { WaitUntilInitialized().StartBackup(); }
            catch { /* Ignore errors during backup start */ }
        }

        // Handle subscribe script command
        [Export("handleSubscribeScriptCommand:")]
        internal static void HandleSubscribe(this NSApplication app, NSScriptCommand command)
        {
            // Same argument handling as mail to: a non-string direct argument becomes an empty
            // string.
            try { WaitUntilInitialized().Subscribe((command.GetDirectArgument() as NSString)?.ToString() ?? ""); }
            catch { /* Ignore errors during subscribe */ }
        }

        // Handle go to script command
        [Export("handleGoToScriptCommand:")]
        internal static void HandleGoTo(this NSApplication app, NSScriptCommand command)
        {
            try
            {
                // Acts only when the direct argument is a number; that number is cast to UISection
                // and then mapped to a display item type.
                if (command.GetDirectArgument() is NSNumber number)
                {
                    WaitUntilInitialized();
                    var type = ((UISection)(uint)number.Int32Value).ToDisplayItemType();
                    // Uses the first open formMain, creating a new one when none is returned, then
                    // shows it and switches to the requested section.
                    var form = System.Windows.Forms.Application.OpenForms.First<formMain>() ?? new formMain();
                    form.Visible = true;
                    form.ActivateFolders(type, false);
                }
            }
            catch { }
        }

        // Handle check mail script command
        [Export("handleCheckMailCommand:")]
        internal static void HandleCheckMail(this NSApplication app, NSScriptCommand command)
        {
            try
            {
                WaitUntilInitialized();
                var evalArgs = command.GetEvaluatedArguments();
                EMFMailAccount? wrapper = null;
                // The AccountName argument is used only when it evaluates to an account wrapper.
                if (evalArgs?.TryGetValue(new NSString("AccountName"), out NSObject account_name) == true)
                    wrapper = account_name as EMFMailAccount;
                // A wrapper with an underlying account triggers send and receive for that account
                // alone. Any other case, including no argument, triggers send and receive for all
                // accounts as a user action.
                if (wrapper?.underlyingAccount is { } account)
                    Program.AccountManager.SendAndReceive(account);
                else
                    Program.AccountManager.SendAndReceiveAll(userInitiated: true);
            }
            catch { }
        }

        // Handle account-specific or global synchronization script command.
        [Export("handleSynchronizeAccountCommand:")]
        internal static void HandleSynchronizeAccount(this NSApplication app, NSScriptCommand command)
        {
            try
            {
                WaitUntilInitialized();
                var evalArgs = command.GetEvaluatedArguments();
                EMFMailAccount? wrapper = null;
                if (evalArgs?.TryGetValue(new NSString("AccountName"), out NSObject account_name) == true)
                    wrapper = account_name as EMFMailAccount;
                // Synchronizable accounts sync at user priority, other accounts go through
                // SendAndReceive, and with no usable wrapper every account is processed.
                if (wrapper?.underlyingAccount is MailClient.Accounts.ISynchronizableAccount synchronizableAccount)
                    synchronizableAccount.Synchronize(MailClient.Storage.Synchronization.SynchronizationPriority.User);
                else if (wrapper?.underlyingAccount is MailClient.Accounts.IAccount account)
                    Program.AccountManager.SendAndReceive(account);
                else
                    Program.AccountManager.SendAndReceiveAll(userInitiated: true);
            }
            catch { }
        }

        /// <summary>
        /// Spins DoEvents until Program.Initialized is true, with no timeout, so UI messages keep
        /// being processed while a script command waits during startup. It then returns the shared
        /// application instance that the commands act on.
        /// </summary>
        public static MailClient.Interop.MailClientApplication.IMailClientApplication WaitUntilInitialized()
        {
            while (!Program.Initialized)
                System.Windows.Forms.Application.DoEvents();
            return Program.SharedInstance;
        }
        #endregion
    }
}
