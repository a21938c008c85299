/*
 * Instant-messaging account settings with change notification. They hold the online status, the
 * ignored contacts, and the names of the primary and invisibility privacy lists.
 */
using MailClient.IM;
using System.Collections.Generic;
using System.ComponentModel;

namespace MailClient.Accounts
{
    public interface IIMAccountConfiguration : IAccountConfiguration, INotifyPropertyChanged
    {
        OnlineStatus UserStatus { get; set; }
        IEnumerable<string> IgnoredContacts { get; set; }
        string PrimaryPrivacyListName { get; set; }
        string InvisibilityPrivacyListName { get; set; }
    }
}
