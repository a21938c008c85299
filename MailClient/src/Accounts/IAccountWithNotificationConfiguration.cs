/*
 * Exposes a configuration's notification settings through a getter-only collection property.
 */
using MailClient.Accounts;

namespace MailClient.Accounts
{
    public interface IAccountWithNotificationConfiguration
    {
        NotificationSettingCollection NotificationSettings { get; }
    }
}
