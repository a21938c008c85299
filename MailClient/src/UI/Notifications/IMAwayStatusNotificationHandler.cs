/*
 * Claims chat contacts whose status is Away; the base supplies the status check, the popup text
 * and Low priority.
 */
using MailClient.IM;

namespace MailClient.UI.Notifications
{
    public class IMAwayStatusNotificationHandler : IMParticularStatusNotificationHandler
    {
        public IMAwayStatusNotificationHandler()
            : base(OnlineStatus.Away)
        {
        }
    }
}
