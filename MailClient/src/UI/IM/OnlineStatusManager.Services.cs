using System;
using System.Drawing;
using MailClient.IM;

namespace MailClient.UI.IM
{
    public static partial class OnlineStatusManager
    {
        public static Bitmap GetOnlineStatusBitmapForService(jabber.JID jid)
        {
            string imageKey;
            return GetOnlineStatusBitmapForService(jid, out imageKey);
        }

        /// <summary>
        /// The picture of a server-side service (a transport to another network), and the key
        /// under which callers cache it: the kind of network the service reaches, guessed from
        /// its address. Services are shown as available.
        /// </summary>
        public static Bitmap GetOnlineStatusBitmapForService(jabber.JID jid, out string imageKey)
        {
            imageKey = MailClient.IM.Common.GuessIMType(jid.ToString()).ToString();
            return GetOnlineStatusBitmap(OnlineStatus.Online);
        }
    }
}
