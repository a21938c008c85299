/*
 * Matches contacts in NotAvailable status; the popup text is that enum value's name.
 */
using MailClient.IM;

namespace MailClient.UI.Notifications
{
    public class IMNotAvailableStatusNotificationHandler : IMParticularStatusNotificationHandler
    {
        public IMNotAvailableStatusNotificationHandler()
            : base(OnlineStatus.NotAvailable)
        {
        }
    }
}
