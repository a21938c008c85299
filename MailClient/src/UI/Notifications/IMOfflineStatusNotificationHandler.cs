/*
 * Matches contacts gone Offline; each status has its own type, so its settings are stored under
 * its own name.
 */
using MailClient.IM;

namespace MailClient.UI.Notifications
{
    public class IMOfflineStatusNotificationHandler : IMParticularStatusNotificationHandler
    {
        public IMOfflineStatusNotificationHandler()
            : base(OnlineStatus.Offline)
        {
        }
    }
}
