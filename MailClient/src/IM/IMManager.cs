using System;
using System.Collections.Generic;
using MailClient.Accounts;
using MailClient.Contact;
using MailClient.Storage.Application.Contact;
using MailClient.Storage.Application.IM;
using MailClient.Storage.Application.PrivacyList;

namespace MailClient.IM
{
    /// <summary>
    /// The one place the program goes to for instant messaging across all IM accounts: contact
    /// presence, authorizations, privacy lists, file transfers, incoming messages and the chat
    /// and profile requests of the user interface. Each request is passed to the account the
    /// contact is bound to.
    /// </summary>
    public partial class IMManager
    {
        private static IMManager instance;
        private static readonly object instanceLock = new object();

        private readonly PrivacyListManager privacyListManager;
        private readonly FileTransferManager fileTransferManager;
        private readonly IMHistory history;

        /// <summary>
        /// Raised when an IM account has connected and synchronised its contact list for the first
        /// time.
        /// </summary>
        public event EventHandler<ConnectedForTheFirstTimeEventArgs> ConnectedForTheFirstTime;

        /// <summary>
        /// Raised when a contact of any IM account changed its presence or profile.
        /// </summary>
        public event EventHandler<ContactPropertiesChangeEventArgs> IMContactPropertiesChanged;

        /// <summary>
        /// Raised after an incoming message was stored in the history.
        /// </summary>
        public event EventHandler<IMChatEventArgs> MessageReceived;

        /// <summary>
        /// Raised when the user asks to see a contact's profile, after a fresh copy was asked
        /// for; the contact window shows it.
        /// </summary>
        public event EventHandler<IMChatEventArgs> ProfileRequested;

        /// <summary>
        /// Raised when the user starts a chat with a contact; the chat window opens on it.
        /// </summary>
        public event EventHandler<IMChatEventArgs> ChatStarted;

        private IMManager()
        {
            this.privacyListManager = new PrivacyListManager();
            this.fileTransferManager = new FileTransferManager();
            this.history = new IMHistory();
        }

        public static IMManager Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                        instance = new IMManager();
                    return instance;
                }
            }
        }

        public PrivacyListManager PrivacyListManager
        {
            get { return this.privacyListManager; }
        }

        public FileTransferManager FileTransferManager
        {
            get { return this.fileTransferManager; }
        }

        /// <summary>
        /// The presence of a contact as its account last heard it; a contact without a bound
        /// account, or whose account is not connected, is Offline.
        /// </summary>
        public ExtendedOnlineStatus GetItemStatus(IContactIM im)
        {
            IIMAccount account = im.BoundAccount;
            if (account == null || string.IsNullOrEmpty(im.SpecificUin))
                return new ExtendedOnlineStatus(OnlineStatus.Offline, string.Empty);

            return account.GetUinOnlineStatus(im.SpecificUin);
        }

        public void GrantAuthorization(IContactIM im)
        {
            IIMAccount account = Common.GetSuitableIMAccount(im);
            if (account != null)
                account.GrantAuthorization(im);
        }

        public void RequestAuthorization(IContactIM im)
        {
            IIMAccount account = Common.GetSuitableIMAccount(im);
            if (account != null)
                account.RequestAuthorization(im);
        }

        public void RemoveAuthorization(IContactIM im)
        {
            IIMAccount account = Common.GetSuitableIMAccount(im);
            if (account != null)
                account.RemoveAuthorization(im);
        }

        /// <summary>
        /// Renames the contact in the contact list on the server; the account mirrors the new
        /// name back into the stored contact.
        /// </summary>
        public void RenameContact(IContactIM im, string newName)
        {
            IIMAccount account = Common.GetSuitableIMAccount(im);
            if (account != null)
                account.RenameContact(im, newName);
        }

        /// <summary>
        /// Asks the contact's account for a fresh profile; the answer is stored in the contact
        /// when it arrives.
        /// </summary>
        public void RefreshProfileData(IContactIM im)
        {
            if (im.BoundAccount != null)
                im.BoundAccount.RefreshCachedProfileData(im);
        }

        public void ShowProfile(IContactIM im)
        {
            IIMAccount account = Common.GetSuitableIMAccount(im);
            if (account == null)
                return;

            if (im.BoundAccount == account)
                this.RefreshProfileData(im);

            if (this.ProfileRequested != null)
                this.ProfileRequested(this, new IMChatEventArgs(account, im, null));
        }

        /// <summary>
        /// The profile of an address seen through an account (a contact, a service): the stored
        /// contact bound to the account when there is one.
        /// </summary>
        public void ShowProfile(IIMAccount account, string jid)
        {
            IContactIM contact = null;
            foreach (MailClient.Storage.Application.Contact.ContactIM im in ContactItem.FindContactIMBySpecificUin(jid))
            {
                if (im.BoundAccount == account)
                {
                    contact = im;
                    break;
                }
            }

            if (contact == null)
                contact = new MailClient.Contact.ContactIM(Common.GetDisplayName(jid), Common.GuessIMType(jid), jid, string.Empty, jid,
                    account, account.GetUinOnlineStatus(jid).Status, string.Empty, string.Empty, null);

            this.ShowProfile(contact);
        }

        /// <summary>
        /// The user's own profile on an account.
        /// </summary>
        public void ShowProfile(IIMAccount account)
        {
            string user = account.Configuration.Username ?? string.Empty;
            this.ShowProfile(account, user);
        }

        public void OnIMContactPropertiesChanged(object sender, ContactPropertiesChangeEventArgs e)
        {
            if (this.IMContactPropertiesChanged != null)
                this.IMContactPropertiesChanged(sender, e);
        }

        public void FirstConnectionNotify(IIMAccount account)
        {
            if (this.ConnectedForTheFirstTime != null)
                this.ConnectedForTheFirstTime(this, new ConnectedForTheFirstTimeEventArgs(account));
        }

        /// <summary>
        /// Opens a chat with the contact through the given account, or through the one best suited
        /// when none is given.
        /// </summary>
        public void StartChat(IIMAccount account, IContactIM im)
        {
            if (account == null)
                account = Common.GetSuitableIMAccount(im);
            if (account == null)
                return;

            if (this.ChatStarted != null)
                this.ChatStarted(this, new IMChatEventArgs(account, im, null));
        }

        /// <summary>
        /// A message that came in on an account: it is stored in the history under the sender's
        /// contact (the stored contact bound to the account when there is one) and announced.
        /// Messages without text (typing notices and the like) are not stored.
        /// </summary>
        public void ProcessIncomingIMMessage(IIMAccount account, string from, string thread, string subject, string body)
        {
            if (string.IsNullOrEmpty(body))
                return;

            IContactIM sender = null;
            foreach (MailClient.Storage.Application.Contact.ContactIM im in ContactItem.FindContactIMBySpecificUin(from))
            {
                if (im.BoundAccount == account)
                {
                    sender = im;
                    break;
                }
            }

            if (sender == null)
                sender = new MailClient.Contact.ContactIM(Common.GetDisplayName(from), Common.GuessIMType(from), from, string.Empty, from,
                    account, OnlineStatus.Unknown, string.Empty, string.Empty, null);

            IIMMessage message = new IMMessageComposer(account, sender, sender.IMType, from, IMFlags.Incoming,
                MessageType.ChatMessage, DateTime.Now, thread ?? string.Empty, subject ?? string.Empty, body);

            this.history.AddIMMessage(message);

            if (this.MessageReceived != null)
                this.MessageReceived(this, new IMChatEventArgs(account, sender, message));
        }
    }

    /// <summary>
    /// A chat event: the account, the contact, and the message when there is one.
    /// </summary>
    public class IMChatEventArgs : EventArgs
    {
        public readonly IIMAccount Account;
        public readonly IContactIM Contact;
        public readonly IIMMessage Message;

        public IMChatEventArgs(IIMAccount account, IContactIM contact, IIMMessage message)
        {
            this.Account = account;
            this.Contact = contact;
            this.Message = message;
        }
    }
}
