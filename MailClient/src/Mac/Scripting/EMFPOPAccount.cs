/*
 * Wraps a Pop3Account for the Objective-C runtime, using the same attached-or-pending pattern as
 * the other account wrappers. Host, port and SSL are kept in pending fields until an account is
 * attached, and are then read and written through POP3Configuration. The deletion-related
 * selectors work only on an attached account. When unattached, their setters do nothing and their
 * getters return false or 0.
 */
using Foundation;
using MailClient.Accounts;
using MailClient.Protocols.Pop3;

namespace MailClient.Mac.Scripting
{
    [Register("EMFPOPAccount")]
    public class EMFPOPAccount : EMFMailAccount
    {
        /// <summary>
        /// Null when unattached or when the underlying account is not a Pop3Account.
        /// </summary>
        internal Pop3Account? Pop3Account => underlyingAccount as Pop3Account;

        internal string pendingHost = string.Empty;
        /// <summary>
        /// Defaults for a new, unattached wrapper: port 995 with SSL on.
        /// </summary>
        internal int pendingPort = 995;
        internal bool pendingUsesSSL = true;

        public EMFPOPAccount()
        {
        }

        public EMFPOPAccount(Pop3Account account) : base(account)
        {
        }

        [Export("accountType")]
        public override NSNumber AccountType => new NSNumber(EMFMailAccount.AccountTypePop);

        [Export("serverName")]
        public virtual NSString Host => (NSString)(Pop3Account?.POP3Configuration.Host ?? pendingHost);

        [Export("setServerName:")]
        public virtual void SetHost(NSString value)
        {
            if (Pop3Account != null)
            {
                Pop3Account.POP3Configuration.Host = value.ToString();
            }
            else
            {
                pendingHost = value.ToString();
            }
        }

        [Export("portNumber")]
        public virtual NSNumber PortNumber => new NSNumber(Pop3Account?.POP3Configuration.Port ?? pendingPort);

        [Export("setPortNumber:")]
        public virtual void SetPortNumber(NSNumber value)
        {
            if (Pop3Account != null)
            {
                Pop3Account.POP3Configuration.Port = value.Int32Value;
            }
            else
            {
                pendingPort = value.Int32Value;
            }
        }

        [Export("usesSSL")]
        public virtual bool UsesSSL => Pop3Account != null
            ? Pop3Account.POP3Configuration.SSL != TlsType.None
            : pendingUsesSSL;

        [Export("setUsesSSL:")]
        public virtual void SetUsesSSL(bool value)
        {
            if (Pop3Account != null)
            {
                Pop3Account.POP3Configuration.SSL = value ? TlsType.Implicit : TlsType.None;
            }
            else
            {
                pendingUsesSSL = value;
            }
        }

        [Export("deleteMessagesOnServer")]
        public virtual bool DeleteMessagesOnServer =>
            Pop3Account != null && !Pop3Account.POP3Configuration.LeaveMessagesOnServer;

        [Export("setDeleteMessagesOnServer:")]
        public virtual void SetDeleteMessagesOnServer(bool value)
        {
            if (Pop3Account != null)
            {
                Pop3Account.POP3Configuration.LeaveMessagesOnServer = !value;
            }
        }

        [Export("delayedMessageDeletionInterval")]
        public virtual NSNumber DelayedMessageDeletionInterval =>
            new NSNumber(Pop3Account?.POP3Configuration.DeleteMessageInDays ?? 0);

        [Export("setDelayedMessageDeletionInterval:")]
        public virtual void SetDelayedMessageDeletionInterval(NSNumber value)
        {
            if (Pop3Account != null)
            {
                // The NSNumber is read with Int32Value, so the value is taken as a 32-bit integer.
                Pop3Account.POP3Configuration.DeleteMessageInDays = value.Int32Value;
            }
        }

        [Export("deleteMessagesWhenMovedFromInbox")]
        public virtual bool DeleteMessagesWhenMovedFromInbox =>
            Pop3Account?.POP3Configuration.RemoveWhenDeleted ?? false;

        [Export("setDeleteMessagesWhenMovedFromInbox:")]
        public virtual void SetDeleteMessagesWhenMovedFromInbox(bool value)
        {
            if (Pop3Account != null)
            {
                Pop3Account.POP3Configuration.RemoveWhenDeleted = value;
            }
        }

        [Export("leaveMessagesOnServer")]
        public virtual bool LeaveMessagesOnServer =>
            Pop3Account?.POP3Configuration.LeaveMessagesOnServer ?? false;

        [Export("setLeaveMessagesOnServer:")]
        public virtual void SetLeaveMessagesOnServer(bool value)
        {
            if (Pop3Account != null)
            {
                Pop3Account.POP3Configuration.LeaveMessagesOnServer = value;
            }
        }
    }
}
