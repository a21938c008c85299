/*
 * Exposes a mail account to AppleScript through Cocoa scripting. Each exported selector reads or
 * writes the account's configuration, preferring the binding account's configuration (via
 * BindingBase) and falling back to the account's own. An instance made without an account is
 * pending, and values set through scripting for name, login, password and delivery account are
 * kept in the pending fields instead. Delivery (SMTP) accounts are handled by moving or creating
 * an SmtpAccountConfiguration inside the binding's MailAccountConfiguration and then re-reading
 * the bound child account. The mailboxes property keeps a cached wrapper array that
 * UpdateMailboxes reconciles against the current top-level folders on each read.
 */
using MailClient.Accounts;
using Foundation;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using MailClient.Accounts.Mail;
using MailClient.Abstractions;
using MailClient.Mac.Common;
using MailClient.Mail;
using MailClient.Protocols.Common;
using MailClient.Protocols.Smtp;
using MailClient.Storage.Application;

namespace MailClient.Mac.Scripting
{
    /// <summary>
    /// Registered under this Objective-C name so scripting can create and address it; both
    /// constructors pass true to the base.
    /// </summary>
    [Register("EMFMailAccount")]
    public class EMFMailAccount : RENRILIOElement
    {
        /// <summary>
        /// Null while pending, which makes IsPending true and sends setters to the pending fields
        /// below; SetDeliveryAccount also reassigns it on EMFSMTPAccount wrappers.
        /// </summary>
        internal IAccount underlyingAccount;

        public EMFMailAccount() : base(true)
        {
        }

        public EMFMailAccount(IAccount account) : base(true)
        {
            underlyingAccount = account;
        }

        internal bool IsPending => underlyingAccount is null;
        internal string pendingAccountName = string.Empty;
        internal string pendingLoginName = string.Empty;
        /// <summary>
        /// Starts as Sensitive.None; SetAccountPassword stores the password here while the account
        /// is pending.
        /// </summary>
        internal Secret<char> pendingPassword = Sensitive.None;
        internal EMFSMTPAccount pendingDeliveryAccount;

        /// <summary>
        /// Cached wrappers for the top-level mailboxes; replaced on every Mailboxes read so that
        /// wrappers for folders already seen are reused.
        /// </summary>
        private NSMutableArray topMailboxWrappers = new NSMutableArray();

        /// <summary>
        /// Null when the account is not bindable, has no binding account, or its binding is not a
        /// BindingAccountBase; members that read it then fall back or return a default.
        /// </summary>
        private BindingAccountBase BindingBase => (underlyingAccount as IBindableAccount)?.BindingAccount as BindingAccountBase;

        [Export("accountName")]
        public virtual NSString AccountName
        {
            // Checks the binding configuration, then the account's own configuration, then the
            // pending name, so a pending account returns whatever SetAccountName stored.
            get => (NSString)(BindingBase?.Configuration.AccountName
                              ?? underlyingAccount?.Configuration.AccountName
                              ?? pendingAccountName);
        }

        [Export("setAccountName:")]
        public virtual void SetAccountName(NSString value)
        {
            // Writes go to the first configuration the getter reads, so a later read returns the
            // new value; only when neither exists does the value stay pending.
            if (BindingBase?.Configuration is { } bindingC)
            {
                bindingC.AccountName = value.ToString();
                return;
            }

            if (underlyingAccount?.Configuration is { } rootConfig)
            {
                rootConfig.AccountName = value.ToString();
                return;
            }

            pendingAccountName = value.ToString();
        }

        /// <summary>
        /// A pending account reports an empty unique id.
        /// </summary>
        public override NSObject UniqueId => (NSString)(underlyingAccount?.Configuration.ConfigurationUID ?? string.Empty);

        /// <summary>
        /// A pending account reads as active, and SetIsActive does nothing while pending because
        /// there is no configuration to write.
        /// </summary>
        [Export("isActive")]
        public virtual bool IsActive => underlyingAccount?.Configuration.Enabled ?? true;

        [Export("setIsActive:")]
        public virtual void SetIsActive(bool value)
        {
            var config = underlyingAccount?.Configuration;
            if (config is not null)
            {
                config.Enabled = value;
            }
        }

        [Export("applescriptEmailAddresses")]
        public virtual NSArray ApplescriptEmailAddresses
        {
            get
            {
                if (underlyingAccount is null)
                {
                    // A pending login of "jo" has no '@', so the account name is returned instead
                    // of the login.
                    var fallback = pendingLoginName.Contains('@') ? pendingLoginName : pendingAccountName;
                    return NSArray.FromObjects(new NSString(fallback));
                }

                var binding = BindingBase;
                // results is null only when there is no binding; with a binding that has no
                // addresses the array is simply empty.
                var results = binding?.MailAddresses.Select((MailAddress a) =>
                {
                    return (NSObject)new NSString(a.Address);
                }).ToArray();

                // Without a binding, the single entry is the account name from the account's own
                // configuration.
                return NSArray.FromObjects(results ?? [
                    new NSString(underlyingAccount.Configuration.AccountName)
                ]);
            }
        }

        /// <summary>
        /// Returns an empty string when there is no binding account.
        /// </summary>
        [Export("applescriptFullUserName")]
        public virtual NSString ApplescriptFullUserName => (NSString)(BindingBase?.UserDisplayName ?? string.Empty);

        [Export("applescriptAliases")]
        public virtual NSArray ApplescriptAliases
        {
            get
            {
                // Aliases exist only on a MailAccountConfiguration binding; every other case
                // yields an empty array.
                if (BindingBase?.Configuration is not MailAccountConfiguration bindingConfig)
                {
                    return NSArray.FromObjects();
                }

                NSObject[] results = [.. bindingConfig.Aliases.Select((MailAddress a) =>
                {
                    return (NSObject)new NSString(a.Address);
                })];

                return NSArray.FromObjects(results);
            }
        }

        [Export("setApplescriptAliases:")]
        public virtual void SetApplescriptAliases(NSArray value)
        {
            // Ignored without a MailAccountConfiguration binding.
            if (BindingBase?.Configuration is not MailAccountConfiguration bindingConfig)
            {
                return;
            }

            // Non-string elements are skipped; each string becomes an address with an empty
            // display name, and the result replaces all existing aliases.
            var parsed = value
                .OfType<NSString>()
                .Select((NSString s) => MailAddress.Create(string.Empty, s.ToString()))
                .ToArray();

            bindingConfig.Aliases = parsed;
        }

        [Export("applescriptProviderName")]
        public virtual NSString ApplescriptProviderName => BindingBase?.Configuration switch
        {
            MailAccountConfiguration mailConfig => (NSString)mailConfig.ProviderName,
            _ => (NSString)string.Empty,
        };

        /// <summary>
        /// Reads true when there is no mail binding configuration, and the setter is ignored then.
        /// </summary>
        [Export("includeInGlobalOperations")]
        public virtual bool IncludeInGlobalOperations => (BindingBase?.Configuration as MailAccountConfiguration)?.IncludeInGlobalOperations ?? true;

        [Export("setIncludeInGlobalOperations:")]
        public virtual void SetIncludeInGlobalOperations(bool value)
        {
            if (BindingBase?.Configuration as MailAccountConfiguration is not MailAccountConfiguration bindingConfig) { return; }
            bindingConfig.IncludeInGlobalOperations = value;
        }

        [Export("applescriptAccountColor")]
        public virtual NSNumber ApplescriptAccountColor => new NSNumber((BindingBase?.Configuration as MailAccountConfiguration)?.AccountColor ?? 0);

        [Export("setApplescriptAccountColor:")]
        public virtual void SetApplescriptAccountColor(NSNumber value)
        {
            if (BindingBase?.Configuration as MailAccountConfiguration is not MailAccountConfiguration bindingConfig) { return; }
            // Zero stores null, clearing the color; the getter turns null back into 0, so both
            // read as 0.
            bindingConfig.AccountColor = value.Int32Value != 0 ? value.Int32Value : null;
        }

        /// <summary>
        /// Reads true when there is no mail binding configuration.
        /// </summary>
        [Export("applescriptSaveToSent")]
        public virtual bool ApplescriptSaveToSent => (BindingBase?.Configuration as MailAccountConfiguration)?.SaveToSent ?? true;

        [Export("setApplescriptSaveToSent:")]
        public virtual void SetApplescriptSaveToSent(bool value)
        {
            if (BindingBase?.Configuration as MailAccountConfiguration is not MailAccountConfiguration bindingConfig) { return; }
            bindingConfig.SaveToSent = value;
        }

        [Export("handleGoOnlineCommand:")]
        public virtual void HandleGoOnlineCommand(NSScriptCommand command)
        {
            // Acts on the binding account when there is one, otherwise on the account itself; a
            // pending account does nothing.
            if (underlyingAccount is IBindableAccount account
                && account.BindingAccount is BindingAccountBase bindingAccount)
            {
                bindingAccount.GoOnline();
                return;
            }

            underlyingAccount?.GoOnline();
        }

        [Export("handleGoOfflineCommand:")]
        public virtual void HandleGoOfflineCommand(NSScriptCommand command)
        {
            if (underlyingAccount is IBindableAccount account
                && account.BindingAccount is BindingAccountBase bindingAccount)
            {
                // Going offline through scripting is recorded as the user's intent.
                bindingAccount.GoOffline(OfflineReason.UserIntent);
                return;
            }

            underlyingAccount?.GoOffline(OfflineReason.UserIntent);
        }

        /// <summary>
        /// Reports the binding account's state when there is one, otherwise the account's own;
        /// false while pending.
        /// </summary>
        [Export("applescriptIsOnline")]
        public virtual bool ApplescriptIsOnline => underlyingAccount is IBindableAccount account
                                                   && account.BindingAccount is BindingAccountBase bindingAccount
                                                       ? bindingAccount.IsOnline
                                                       : underlyingAccount?.IsOnline ?? false;

        [Export("loginName")]
        public virtual NSString LoginName
        {
            get
            {
                if (underlyingAccount is null)
                {
                    return (NSString)pendingLoginName;
                }

                return (NSString)underlyingAccount.Configuration.Credentials.Username;
            }
        }

        [Export("setLoginName:")]
        public virtual void SetLoginName(NSString value)
        {
            if (underlyingAccount is null)
            {
                pendingLoginName = value.ToString();
                return;
            }

            var loginName = value.ToString();
            // The credentials come from whichever account AccountUtils.GetCredentialsAccount
            // returns, which need not be underlyingAccount.
            var account = AccountUtils.GetCredentialsAccount(underlyingAccount);
            var oldConfig = account.Configuration.Credentials;
            // Only the username changes; type, secret and save flag are copied, so equality with
            // the old value means the name is unchanged and nothing is written.
            var credentials = new CredentialsConfiguration(oldConfig.Type, loginName, oldConfig.Secret, oldConfig.SaveSecret);

            if (oldConfig == credentials)
            {
                return;
            }

            // Live credentials re-store their current password with the save flag before the
            // configuration is replaced.
            if (account.Credentials is { } c)
            {
                c.UpdateStoredPassword(Sensitive.From(c.Password), credentials.SaveSecret);
            }

            account.Configuration.Credentials = credentials;
        }

        /// <summary>
        /// Reads never reveal the password and always return an empty string; writes go through the
        /// overridable SetAccountPassword.
        /// </summary>
        [Export("accountPassword")]
        public virtual NSString AccountPassword
        {
            get => (NSString)string.Empty;
            set => SetAccountPassword(value);
        }

        /// <summary>
        /// Codes reported by accountType; this class always reports AccountTypeUnknown through a
        /// virtual property.
        /// </summary>
        protected const uint AccountTypeImap = 1702127981;
        protected const uint AccountTypePop = 1702129775;
        protected const uint AccountTypeSmtp = 1702130541;
        protected const uint AccountTypeUnknown = 1702131054;

        [Export("accountType")]
        public virtual NSNumber AccountType => new NSNumber(AccountTypeUnknown);

        [Export("deliveryAccount")]
        public virtual NSObject DeliveryAccount
        {
            get
            {
                // No SMTP child in the binding means no delivery account; otherwise a new wrapper
                // is built on every read, with this account as its container under
                // "deliveryAccount".
                if (GetBoundChildAccount<SmtpAccount>() is not { } smtpAccount)
                {
                    return null;
                }

                var wrapper = new EMFSMTPAccount(smtpAccount);
                wrapper.SetContainerAndProperty(this, "deliveryAccount");
                return wrapper;
            }
        }

        [Export("setDeliveryAccount:")]
        public virtual void SetDeliveryAccount(NSObject value)
        {
            // While pending, only an EMFSMTPAccount is kept; any other value, including null,
            // clears it.
            if (underlyingAccount is null)
            {
                pendingDeliveryAccount = value as EMFSMTPAccount;
                return;
            }

            if (BindingBase?.Configuration as MailAccountConfiguration is not { } mailConfig)
            {
                return;
            }

            // A null or non-SMTP value leaves incomingValue null, which ends up removing the
            // current delivery account.
            var incomingValue = value as EMFSMTPAccount;

            // Only the first SMTP configuration in the mail configuration counts as the current
            // delivery account.
            var existingSmtpConfig = mailConfig.AccountConfigurations
                .OfType<SmtpAccountConfiguration>()
                .FirstOrDefault();

            var incomingAccount = incomingValue?.underlyingAccount as SmtpAccount;
            var incomingSmtpConfig = incomingAccount?.SMTPConfiguration;

            // Assigning the wrapper of the current delivery account changes nothing.
            if (existingSmtpConfig is not null && ReferenceEquals(existingSmtpConfig, incomingSmtpConfig))
            {
                return;
            }

            // The existing SMTP configuration is removed before any other is attached, so this
            // path leaves at most one in place.
            if (existingSmtpConfig is not null)
            {
                mailConfig.AccountConfigurations.Remove(existingSmtpConfig);
            }

            if (incomingValue is null)
            {
                return;
            }

            // An existing SMTP account's configuration is moved from its current owner; the
            // wrapper is then pointed at the account the binding now exposes.
            if (incomingSmtpConfig is not null)
            {
                MoveSmtpConfigurationToMailAccount(
                    mailConfig,
                    incomingSmtpConfig,
                    incomingAccount?.BindingAccount
                );
                incomingValue.underlyingAccount = GetBoundChildAccount<SmtpAccount>();
                return;
            }

            // A wrapper without an account gets a fresh configuration built from its values and
            // linked to this mail account by UID.
            var newSmtpConfig = EMFSMTPAccount.BuildConfiguration(incomingValue);
            newSmtpConfig.BindingConfigurationUID = mailConfig.ConfigurationUID;
            mailConfig.AccountConfigurations.Add(newSmtpConfig);
            incomingValue.underlyingAccount = GetBoundChildAccount<SmtpAccount>();
        }

        internal TAccount GetBoundChildAccount<TAccount>() where TAccount : class, IAccount
        {
            // Returns the first child of the requested type, or null without a binding.
            return BindingBase?.Accounts.OfType<TAccount>().FirstOrDefault();
        }

        internal IAccountConfiguration GetRootConfiguration()
        {
            // Prefers the binding account's configuration, otherwise the account's own; null while
            // pending.
            return ((underlyingAccount as IBindableAccount)?.BindingAccount as IAccount)?.Configuration ?? underlyingAccount?.Configuration;
        }

        internal NSMutableArray UpdateMailboxes(
            NSMutableArray wrappers,
            IEnumerable<Folder> current,
            NSObject container,
            string property)
        {
            // Only folders flagged InboxOrchestrator become mailboxes.
            var currentList = current.Where(f => f.Type.HasFlag(FolderTypes.InboxOrchestrator)).ToList();

            // Existing wrappers whose folder Oid is still in the filtered list are kept, so their
            // identity survives and stale wrappers drop out.
            var removed = wrappers
                .OfType<EMFMailbox>()
                .Where(w => currentList.Any(f => f.Oid == w.underlyingFolder.Oid))
                .Cast<NSObject>()
                .ToList();

            // Folders without a wrapper get a new EMFMailbox; with wrappers for A and B and
            // current folders A and C, the result is [A, C] with A reused.
            var added = currentList
                .Where(f => !wrappers.OfType<EMFMailbox>().Any(w => w.underlyingFolder.Oid == f.Oid))
                .Select((Folder f) => (NSObject)new EMFMailbox(f, this, container, property))
                .ToList();

            var updated = removed.Concat(added).ToArray();
            // Returned as a fresh mutable copy that the caller stores as its new cache.
            return (NSMutableArray)NSArray.FromObjects(updated).MutableCopy();
        }

        [Export("mailboxes")]
        public virtual NSArray Mailboxes
        {
            get
            {
                // Prefers the account's own folder cache, then the binding's; with neither, the
                // array and cache become empty.
                IEnumerable<Folder> current = ((underlyingAccount as IAccountWithFolder)?.FolderCache.AccountFolder
                              ?? BindingBase?.FolderCache.AccountFolder)?.Subfolders
                              ?? Enumerable.Empty<Folder>();

                return topMailboxWrappers = UpdateMailboxes(topMailboxWrappers, current, this, "mailboxes");
            }
        }

        protected virtual void SetAccountPassword(NSString value)
        {
            if (underlyingAccount is null)
            {
                // A null value is passed to Sensitive.From as null.
                pendingPassword = Sensitive.From(value?.ToString());
                return;
            }

            var password = Sensitive.From(value?.ToString());
            var account = AccountUtils.GetCredentialsAccount(underlyingAccount);
            var username = account.Configuration.Credentials.Username;

            // A cleared password yields credentials with no secret and no saving; any other
            // password is saved.
            var credentials = Sensitive.IsClear(password) switch
            {
                true => new CredentialsConfiguration(SecretType.Password, username, Sensitive.None, false),
                _ => new CredentialsConfiguration(SecretType.Password, username, password, true)
            };

            // If nothing changes, nothing is written and the authentication source stays as it is.
            if (account.Configuration.Credentials == credentials)
            {
                return;
            }

            // Setting a password switches a binding configuration back to default authentication.
            if (account.Configuration is BindingAccountConfiguration bindingConfig)
            {
                bindingConfig.Authentication = AuthenticationSource.Default;
            }

            // When live credentials exist, the password goes only through UpdateStoredPassword and
            // Credentials is not assigned here.
            if (account.Credentials is { } c)
            {
                c.UpdateStoredPassword(password, credentials.SaveSecret);
                return;
            }

            account.Configuration.Credentials = credentials;
        }

        /// <summary>
        /// Detaches the configuration from its current owner first so it is not listed twice; when
        /// the owner is the AccountManager or has no binding configuration, the global manager's
        /// list is used.
        /// </summary>
        private static void MoveSmtpConfigurationToMailAccount(MailAccountConfiguration mailConfig, SmtpAccountConfiguration smtpConfig, IBindingAccount currentBinding)
        {
            if (currentBinding is not AccountManager
                && (currentBinding as IAccount)?.Configuration is IBindingAccountConfiguration currentBindingConfig)
            {
                currentBindingConfig.AccountConfigurations.Remove(smtpConfig);
            }
            else
            {
                Program.AccountManager.AccountConfigurations.Remove(smtpConfig);
            }

            // The UID links the moved configuration to its new mail account.
            smtpConfig.BindingConfigurationUID = mailConfig.ConfigurationUID;
            mailConfig.AccountConfigurations.Add(smtpConfig);
        }
    }
}
