/*
 * Picks the 16x16 status picture for a chat contact. A Skype contact gets the Skype picture, and
 * any other contact's status is mapped through the private switch. The partial part for services
 * also calls that switch, with Online.
 */
using System;
using System.Drawing;
using MailClient.Contact;
using MailClient.IM;

namespace MailClient.UI.IM
{
    /// <summary>
    /// The small status pictures shown beside instant-messaging contacts and services.
    /// </summary>
    public static partial class OnlineStatusManager
    {
        /// <summary>
        /// The picture of the contact's current status; Skype contacts show the Skype picture.
        /// </summary>
        public static Bitmap GetOnlineStatusBitmap(IContactIM im)
        {
            // Checked first, so a Skype contact's own status is never looked at.
            if (im.IMType == IMType.Skype)
            {
                return Resources.IM.OnlineStatus.Skype_Online_16x16;
            }
            return GetOnlineStatusBitmap(im.Status);
        }

        private static Bitmap GetOnlineStatusBitmap(OnlineStatus status)
        {
            switch (status)
            {
                case OnlineStatus.Online:
                    return Resources.IM.OnlineStatus.jabber_online_16x16;
                case OnlineStatus.FreeForChat:
                    return Resources.IM.OnlineStatus.jabber_chat_16x16;
                case OnlineStatus.Away:
                    return Resources.IM.OnlineStatus.jabber_away_16x16;
                case OnlineStatus.NotAvailable:
                    return Resources.IM.OnlineStatus.jabber_xa_16x16;
                case OnlineStatus.DoNotDisturb:
                    return Resources.IM.OnlineStatus.jabber_dnd_16x16;
                case OnlineStatus.Invisible:
                    return Resources.IM.OnlineStatus.jabber_invisible_16x16;
                // Any status not named in the cases above gets the offline picture.
                default:
                    return Resources.IM.OnlineStatus.jabber_offline_16x16;
            }
        }
    }
}
