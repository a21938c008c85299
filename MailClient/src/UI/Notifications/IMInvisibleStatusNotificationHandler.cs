using MailClient.IM;

namespace MailClient.UI.Notifications
{
    /// <summary>
    /// Defaults for when a contact's status becomes invisible. Popup, sound and tray icon are all
    /// off by default.
    /// </summary>
    public class IMInvisibleStatusNotificationHandler : IMParticularStatusNotificationHandler
    {
        public IMInvisibleStatusNotificationHandler()
            : base(OnlineStatus.Invisible)
        {
        }

        public override bool DefaultShowPopup
        {
            get { return false; } // We don't want to popup next to system tray
        }

        public override bool DefaultPlaySound
        {
            get { return false; }
        }

        public override bool DefaultShowNotifyIcon
        {
            get { return false; } // If user is already online, we don't want to show an icon.
        }
    }
}
