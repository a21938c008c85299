/*
 * Matches contacts now Online, with settings kept under this type's name, apart from other
 * statuses.
 */
using MailClient.IM;

namespace MailClient.UI.Notifications
{
    public class IMOnlineStatusNotificationHandler : IMParticularStatusNotificationHandler
    {
        public IMOnlineStatusNotificationHandler()
            : base(OnlineStatus.Online)
        {
        }
    }
}
