/*
 * Claims contacts whose status is DoNotDisturb, through the status check shared in the base class.
 */
using MailClient.IM;

namespace MailClient.UI.Notifications
{
    public class IMDoNotDisturbStatusNotificationHandler : IMParticularStatusNotificationHandler
    {
        public IMDoNotDisturbStatusNotificationHandler()
            : base(OnlineStatus.DoNotDisturb)
        {
        }
    }
}
