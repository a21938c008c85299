using System;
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
        IPrivacyList CurrentPrivacyList { get; }
    }
}
