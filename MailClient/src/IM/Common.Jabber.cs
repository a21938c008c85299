using System.Collections.Generic;
using MailClient.Accounts;
using MailClient.Contact;
using MailClient.Jabber;

namespace MailClient.IM
{
    /// <summary>
    /// The helpers of <see cref="Common"/> that work on Jabber addresses, clients and services.
    /// </summary>
    public static partial class Common
    {
        public static IMType GuessIMType(jabber.JID jid)
        {
            return GuessIMType(jid == null ? null : jid.ToString());
        }

        public static string GetDisplayName(jabber.JID jid)
        {
            return GetDisplayName(jid == null ? null : jid.ToString());
        }

        /// <summary>
        /// The account that owns a connection.
        /// </summary>
        public static IIMAccount GetSuitableIMAccount(jabber.client.JabberClient jabberClient)
        {
            foreach (IAccount account in AccountManager.Instance.LocalIMAccounts)
            {
                JabberAccount jabberAccount = account as JabberAccount;
                if (jabberAccount != null && jabberAccount.JabberManager != null && jabberAccount.JabberManager.JabberClient == jabberClient)
                    return jabberAccount;
            }

            return null;
        }

        /// <summary>
        /// The gateways the connected accounts are registered with.
        /// </summary>
        public static IEnumerable<JabberService> GetAllServices()
        {
            List<JabberService> services = new List<JabberService>();
            foreach (IAccount account in AccountManager.Instance.LocalIMAccounts)
            {
                JabberAccount jabberAccount = account as JabberAccount;
                if (jabberAccount != null && jabberAccount.IsConnected())
                    services.AddRange(jabberAccount.JabberManager.SubscribedServices);
            }

            return services;
        }

        /// <summary>
        /// Logs in to a gateway, or out of it when logged in, on the accounts registered with it.
        /// </summary>
        public static void ToggleServiceOnlineStatus(jabber.JID jid)
        {
            foreach (IAccount account in AccountManager.Instance.LocalIMAccounts)
            {
                JabberAccount jabberAccount = account as JabberAccount;
                if (jabberAccount == null || !jabberAccount.IsConnected())
                    continue;

                foreach (JabberService service in jabberAccount.JabberManager.SubscribedServices)
                {
                    if (service.JID == jid)
                    {
                        jabberAccount.JabberManager.ToggleServiceOnlineStatus(jid);
                        break;
                    }
                }
            }
        }
    }
}
