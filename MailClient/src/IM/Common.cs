using System;
using MailClient.Accounts;
using MailClient.Contact;

namespace MailClient.IM
{
    /// <summary>
    /// Helpers shared by the IM accounts and the windows that show IM contacts: the network an
    /// address belongs to, the name to show for it, the order of presence values, and the
    /// account to reach a contact through.
    /// </summary>
    public static partial class Common
    {
        /// <summary>
        /// The network of an address. Contacts of other networks are reached through gateways
        /// of the Jabber server, addressed as uin@icq.host, uin@msn.host and so on (see
        /// JabberAccount.GetSpecificUIN); a gateway itself is just its host name.
        /// </summary>
        public static IMType GuessIMType(string jid)
        {
            if (string.IsNullOrEmpty(jid))
                return IMType.Unknown;

            string domain = jid;
            int slash = domain.IndexOf('/');
            if (slash != -1)
                domain = domain.Substring(0, slash);
            int at = domain.LastIndexOf('@');
            if (at != -1)
                domain = domain.Substring(at + 1);
            domain = domain.ToLowerInvariant();

            if (domain.StartsWith("icq."))
                return IMType.ICQ;
            if (domain.StartsWith("msn."))
                return IMType.MSN;
            if (domain.StartsWith("aim."))
                return IMType.AIM;
            if (domain.StartsWith("gg."))
                return IMType.GaduGadu;
            if (domain.StartsWith("irc."))
                return IMType.IRC;
            if (domain.StartsWith("yahoo."))
                return IMType.Yahoo;
            if (domain == "gmail.com" || domain == "googlemail.com" || domain == "talk.google.com")
                return IMType.GoogleTalk;

            return IMType.Jabber;
        }

        /// <summary>
        /// The name to show for an address: its user part, or the host name for an address
        /// without one (a server or a gateway). Gateways write the '@' of a foreign address as
        /// '%' (name%hotmail.com@msn.host); it is shown as '@' again.
        /// </summary>
        public static string GetDisplayName(string jid)
        {
            if (string.IsNullOrEmpty(jid))
                return string.Empty;

            string bare = jid;
            int slash = bare.IndexOf('/');
            if (slash != -1)
                bare = bare.Substring(0, slash);
            int at = bare.LastIndexOf('@');
            if (at == -1)
                return bare;

            return bare.Substring(0, at).Replace('%', '@');
        }

        /// <summary>
        /// The status text sent with a presence that the user did not word himself.
        /// </summary>
        public static string GetDefaultOnlineStatusText(OnlineStatus status)
        {
            switch (status)
            {
                case OnlineStatus.Online:
                    return "Online";
                case OnlineStatus.FreeForChat:
                    return "Free for chat";
                case OnlineStatus.Away:
                    return "Away";
                case OnlineStatus.NotAvailable:
                    return "Not available";
                case OnlineStatus.DoNotDisturb:
                    return "Do not disturb";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// How available a status is, for picking the best of several: the more available, the
        /// higher; Unknown is 0.
        /// </summary>
        public static int GetOnlineStatusPriority(OnlineStatus status)
        {
            // OnlineStatus is declared from the least to the most available.
            return (int)status;
        }

        /// <summary>
        /// The account to reach a contact through: the one it is bound to; otherwise the first
        /// connected IM account, or the first IM account when none is connected.
        /// </summary>
        public static IIMAccount GetSuitableIMAccount(IContactIM im)
        {
            if (im == null)
                return null;
            if (im.BoundAccount != null)
                return im.BoundAccount;

            IIMAccount first = null;
            foreach (IAccount account in AccountManager.Instance.LocalIMAccounts)
            {
                IIMAccount imAccount = account as IIMAccount;
                if (imAccount == null || !imAccount.Enabled)
                    continue;
                if (imAccount.IsConnected())
                    return imAccount;
                if (first == null)
                    first = imAccount;
            }

            return first;
        }

        /// <summary>
        /// The name of a network as shown in menus ("Send {0} message").
        /// </summary>
        public static string IMTypeToString(IMType type)
        {
            switch (type)
            {
                case IMType.GoogleTalk:
                    return "Google Talk";
                case IMType.GaduGadu:
                    return "Gadu-Gadu";
                case IMType.Yahoo:
                    return "Yahoo!";
                case IMType.Unknown:
                    return string.Empty;
                default:
                    return type.ToString();
            }
        }
    }
}
