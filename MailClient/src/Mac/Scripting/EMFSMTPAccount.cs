/*
 * Wraps an SmtpAccount for the Objective-C runtime, with the same attached-or-pending handling of
 * host, port and SSL as the incoming-account wrappers. It adds a static builder that turns an
 * unattached wrapper's pending values into a new SmtpAccountConfiguration. It also adds an
 * object-specifier override that addresses the account as the container's deliveryAccount
 * property.
 */
using System;
using Foundation;
using MailClient.Accounts;
using MailClient.Protocols.Smtp;

namespace MailClient.Mac.Scripting
{
    [Register("EMFSMTPAccount")]
    public class EMFSMTPAccount : EMFMailAccount
    {
        internal SmtpAccount? SmtpAccount => underlyingAccount as SmtpAccount;

        internal string pendingHost = string.Empty;
        /// <summary>
        /// Defaults for an unattached wrapper: port 25 with SSL off, since the bool field starts
        /// false.
        /// </summary>
        internal int pendingPort = 25;
        internal bool pendingUsesSSL;

        public EMFSMTPAccount()
        {
        }

        public EMFSMTPAccount(SmtpAccount account) : base(account)
        {
        }

        protected override nint CreateObjectSpecifier(NSObject container, NSString property, NSObject uniqueId)
        {
            // For the deliveryAccount property, this returns a property specifier built from the
            // container's class description and its own specifier, ignoring uniqueId; every other
            // property uses the base behavior.
            if (property == (NSString)"deliveryAccount")
            {
                return NSPropertySpecifier.Create(container.GetClassDescription(), container.GetObjectSpecifier(), property);
            }

            return base.CreateObjectSpecifier(container, property, uniqueId);
        }

        /// <summary>
        /// Reads only pending fields, including the login name, password and account name the class
        /// inherits, so values set after attaching are not seen. Pending SSL true becomes Implicit
        /// and false becomes None.
        /// </summary>
        internal static SmtpAccountConfiguration BuildConfiguration(EMFSMTPAccount pending)
        {
            // When Sensitive.IsClear holds for the pending password, the credentials carry
            // Sensitive.None and false; otherwise they carry the password and true.
            CredentialsConfiguration credentials = Sensitive.IsClear(pending.pendingPassword)
                ? new CredentialsConfiguration(SecretType.Password, pending.pendingLoginName, Sensitive.None, false)
                : new CredentialsConfiguration(SecretType.Password, pending.pendingLoginName, pending.pendingPassword, true);

            return new SmtpAccountConfiguration(
                pending.pendingAccountName,
                credentials,
                true,
                0,
                pending.pendingHost,
                pending.pendingPort,
                pending.pendingUsesSSL ? TlsType.Implicit : TlsType.None,
                CredentialsModelTypes.None);
        }

        [Export("accountType")]
        public override NSNumber AccountType => new NSNumber(EMFMailAccount.AccountTypeSmtp);

        [Export("serverName")]
        public virtual NSString Host => (NSString)(SmtpAccount?.SMTPConfiguration.Host ?? pendingHost);

        [Export("setServerName:")]
        public virtual void SetHost(NSString value)
        {
            if (SmtpAccount != null)
            {
                SmtpAccount.SMTPConfiguration.Host = value.ToString();
            }
            else
            {
                pendingHost = value.ToString();
            }
        }

        [Export("portNumber")]
        public virtual NSNumber PortNumber => new NSNumber(SmtpAccount?.SMTPConfiguration.Port ?? pendingPort);

        [Export("setPortNumber:")]
        public virtual void SetPortNumber(NSNumber value)
        {
            if (SmtpAccount != null)
            {
                SmtpAccount.SMTPConfiguration.Port = value.Int32Value;
            }
            else
            {
                pendingPort = value.Int32Value;
            }
        }

        [Export("usesSSL")]
        public virtual bool UsesSSL => SmtpAccount != null
            ? SmtpAccount.SMTPConfiguration.SSL != TlsType.None
            : pendingUsesSSL;

        [Export("setUsesSSL:")]
        public virtual void SetUsesSSL(bool value)
        {
            if (SmtpAccount != null)
            {
                SmtpAccount.SMTPConfiguration.SSL = value ? TlsType.Implicit : TlsType.None;
            }
            else
            {
                pendingUsesSSL = value;
            }
        }
    }
}
