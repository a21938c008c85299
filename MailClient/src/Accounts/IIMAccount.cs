using System;
using MailClient.Contact;
using MailClient.IM;

namespace MailClient.Accounts
{
    /// <summary>
    /// An instant-messaging account: the user's presence, its changes, and the privacy list in
    /// force.
    /// </summary>
    public interface IIMAccount : IAccount
    {
        IIMAccountConfiguration IMConfiguration { get; }
        /// <summary>
        /// The user's own presence; setting it announces the new one.
        /// </summary>
        ExtendedOnlineStatus Status { get; set; }
        event EventHandler<PresenceStatusEventArgs> PresenceChanged;
        event EventHandler<ContactPropertiesChangeEventArgs> IMContactPropertiesChanged;
        IPrivacyList CurrentPrivacyList { get; }
        /// <summary>
        /// Whether the account is online and logged in to its server.
        /// </summary>
        bool IsConnected();
        /// <summary>
        /// The last presence a contact announced to this account.
        /// </summary>
        ExtendedOnlineStatus GetUinOnlineStatus(string uin);
        void AddContact(IContactIM contactim);
        void RemoveContact(IContactIM contactim);
        void RenameContact(IContactIM contactim, string newName);
        void SendMessage(IIMMessage msg);
        void GrantAuthorization(IContactIM user);
        void RequestAuthorization(IContactIM user);
        void RemoveAuthorization(IContactIM user);
        void SendFile(IContactIM user, string fileName, string description);
        /// <summary>
        /// The address under which a contact of another network is reached through this account.
        /// </summary>
        string GetSpecificUIN(string uin, IMType type);
        /// <summary>
        /// Asks the server for the contact's profile and stores it in the contact.
        /// </summary>
        void RefreshCachedProfileData(IContactIM user);
    }
}
