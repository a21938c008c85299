/*
 * Passes FreeForChat to the base, which matches contacts by status and shows their name.
 */
using MailClient.IM;

namespace MailClient.UI.Notifications
{
    public class IMFreeForChatStatusNotificationHandler : IMParticularStatusNotificationHandler
    {
        public IMFreeForChatStatusNotificationHandler()
            : base(OnlineStatus.FreeForChat)
        {
        }
    }
}
