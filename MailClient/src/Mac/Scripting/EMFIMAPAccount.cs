/*
 * Wraps an ImapAccount for the Objective-C runtime, exposing its server, security, special-folder
 * and limited-sync settings as exported getter and setter selectors. Each accessor checks
 * ImapAccount first. When the wrapper is attached, reads and writes go straight to the account's
 * IMAPConfiguration. When it is not, host, port and SSL fall back to pending fields so they can be
 * set before an account exists, while every other setter does nothing and its getter returns a
 * fixed default.
 */
using Foundation;
using MailClient.Accounts;
using MailClient.Protocols.Imap;

namespace MailClient.Mac.Scripting
{
    [Register("EMFIMAPAccount")]
    public class EMFIMAPAccount : EMFMailAccount
    {
        /// <summary>
        /// Null both when no underlying account is set and when it is some other account type,
        /// which sends every accessor below down its unattached path.
        /// </summary>
        internal ImapAccount? ImapAccount => underlyingAccount as ImapAccount;

        /// <summary>
        /// These hold values set while unattached; once an account is attached, setters stop
        /// updating them and getters ignore them.
        /// </summary>
        internal string pendingHost = string.Empty;
        internal int pendingPort = 993;
        internal bool pendingUsesSSL = true;

        public EMFIMAPAccount()
        {
        }

        public EMFIMAPAccount(ImapAccount account) : base(account)
        {
        }

        [Export("accountType")]
        public override NSNumber AccountType => new NSNumber(EMFMailAccount.AccountTypeImap);

        [Export("serverName")]
        public virtual NSString Host => (NSString)(ImapAccount?.IMAPConfiguration.Host ?? pendingHost);

        [Export("setServerName:")]
        public virtual void SetHost(NSString value)
        {
            if (ImapAccount != null)
            {
                ImapAccount.IMAPConfiguration.Host = value.ToString();
            }
            else
            {
                pendingHost = value.ToString();
            }
        }

        [Export("portNumber")]
        public virtual NSNumber PortNumber => new NSNumber(ImapAccount?.IMAPConfiguration.Port ?? pendingPort);

        [Export("setPortNumber:")]
        public virtual void SetPortNumber(NSNumber value)
        {
            if (ImapAccount != null)
            {
                ImapAccount.IMAPConfiguration.Port = value.Int32Value;
            }
            else
            {
                pendingPort = value.Int32Value;
            }
        }

        [Export("usesSSL")]
        public virtual bool UsesSSL => ImapAccount != null
            ? ImapAccount.IMAPConfiguration.SSL != TlsType.None
            : pendingUsesSSL;

        [Export("setUsesSSL:")]
        public virtual void SetUsesSSL(bool value)
        {
            if (ImapAccount != null)
            {
                // Writing true always stores Implicit, so reading true and writing it back
                // replaces any other non-None type.
                ImapAccount.IMAPConfiguration.SSL = value ? TlsType.Implicit : TlsType.None;
            }
            else
            {
                pendingUsesSSL = value;
            }
        }

        [Export("storeDraftsOnServer")]
        public virtual bool StoreDraftsOnServer => !string.IsNullOrEmpty(ImapAccount?.IMAPConfiguration.DraftsPath);

        [Export("storeJunkOnServer")]
        public virtual bool StoreJunkOnServer => !string.IsNullOrEmpty(ImapAccount?.IMAPConfiguration.SpamPath);

        [Export("storeSentMessagesOnServer")]
        public virtual bool StoreSentOnServer => !string.IsNullOrEmpty(ImapAccount?.IMAPConfiguration.SentPath);

        [Export("storeTrashOnServer")]
        public virtual bool StoreTrashOnServer => !string.IsNullOrEmpty(ImapAccount?.IMAPConfiguration.TrashPath);

        [Export("applescriptSentPath")]
        public virtual NSString ApplescriptSentPath => (NSString)(ImapAccount?.IMAPConfiguration.SentPath ?? string.Empty);

        [Export("setApplescriptSentPath:")]
        public virtual void SetApplescriptSentPath(NSString value)
        {
            if (ImapAccount != null)
            {
                ImapAccount.IMAPConfiguration.SentPath = value.ToString();
            }
        }

        [Export("applescriptDraftsPath")]
        public virtual NSString ApplescriptDraftsPath => (NSString)(ImapAccount?.IMAPConfiguration.DraftsPath ?? string.Empty);

        [Export("setApplescriptDraftsPath:")]
        public virtual void SetApplescriptDraftsPath(NSString value)
        {
            if (ImapAccount != null)
            {
                ImapAccount.IMAPConfiguration.DraftsPath = value.ToString();
            }
        }

        [Export("applescriptTrashPath")]
        public virtual NSString ApplescriptTrashPath => (NSString)(ImapAccount?.IMAPConfiguration.TrashPath ?? string.Empty);

        [Export("setApplescriptTrashPath:")]
        public virtual void SetApplescriptTrashPath(NSString value)
        {
            if (ImapAccount != null)
            {
                ImapAccount.IMAPConfiguration.TrashPath = value.ToString();
            }
        }

        [Export("applescriptSpamPath")]
        public virtual NSString ApplescriptSpamPath => (NSString)(ImapAccount?.IMAPConfiguration.SpamPath ?? string.Empty);

        [Export("setApplescriptSpamPath:")]
        public virtual void SetApplescriptSpamPath(NSString value)
        {
            if (ImapAccount != null)
            {
                ImapAccount.IMAPConfiguration.SpamPath = value.ToString();
            }
        }

        [Export("applescriptArchivePath")]
        public virtual NSString ApplescriptArchivePath => (NSString)(ImapAccount?.IMAPConfiguration.ArchivePath ?? string.Empty);

        [Export("setApplescriptArchivePath:")]
        public virtual void SetApplescriptArchivePath(NSString value)
        {
            if (ImapAccount != null)
            {
                ImapAccount.IMAPConfiguration.ArchivePath = value.ToString();
            }
        }

        [Export("applescriptLimitedSyncEnabled")]
        public virtual bool ApplescriptLimitedSyncEnabled => ImapAccount?.IMAPConfiguration.LimitedSyncEnabled ?? false;

        [Export("setApplescriptLimitedSyncEnabled:")]
        public virtual void SetApplescriptLimitedSyncEnabled(bool value)
        {
            if (ImapAccount != null)
            {
                ImapAccount.IMAPConfiguration.LimitedSyncEnabled = value;
            }
        }

        [Export("applescriptLimitedSyncDays")]
        public virtual NSNumber ApplescriptLimitedSyncDays => new NSNumber(
            (int)(ImapAccount?.IMAPConfiguration.LimitedSyncWindow.TotalDays ?? 14));

        [Export("setApplescriptLimitedSyncDays:")]
        public virtual void SetApplescriptLimitedSyncDays(NSNumber value)
        {
            if (ImapAccount != null)
            {
                // Only whole days can be set: a value of 7 stores a 7-day TimeSpan, and fractional
                // windows can't be written through this selector.
                ImapAccount.IMAPConfiguration.LimitedSyncWindow = System.TimeSpan.FromDays(value.Int32Value);
            }
        }

        [Export("applescriptServerType")]
        public virtual NSString ApplescriptServerType => (NSString)(ImapAccount?.IMAPConfiguration.ServerType.ToString() ?? "Unknown");
    }
}
