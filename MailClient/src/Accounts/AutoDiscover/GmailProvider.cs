/*
 * Decides whether an email domain's mail is handled by Google by checking its DNS MX records, and
 * if so builds a preconfigured account bundle. TryCreateAccount queries the MX records, picks the
 * exchanger with the lowest preference and checks its host suffix. On a match it calls
 * CreateAccount, which builds a mail account and attaches SMTP, IMAP, CalDAV and Jabber accounts
 * to it. Each attached account is created with CredentialsModelTypes.UseBindingAccount, and the
 * user's address is passed for each account's name and user fields.
 */
using System.Net;
using MailClient.CalDav;
using MailClient.CalDav.Db;
using MailClient.IM;
using MailClient.Jabber;
using MailClient.Jabber.Db;
using MailClient.Mail;
using MailClient.Accounts;
using MailClient.Accounts.Db;
using MailClient.Imap;
using MailClient.Imap.Db;
using MailClient.Smtp;
using MailClient.Smtp.Db;

namespace MailClient.Accounts.AutoDiscover
{
    public class GmailProvider : Provider
    {
        #region Methods

        /// <summary>
        /// Each service account is taken from its configuration's Account property and cast with
        /// "as", then attached to the mail account in this order: SMTP, IMAP, CalDAV, Jabber.
        /// </summary>
        public static IBindingAccount CreateAccount(MailAddress email)
        {
            MailAccountConfiguration mailConfiguration = new MailAccountConfiguration(email.Address, email.Name, email.Address, string.Empty,
                                                                                      email.Address, string.Empty,
                                                                                      false, true);
            MailAccount account = mailConfiguration.Account as MailAccount;

            // SMTP uses port 587 with TlsType.UseTlsAlways, while IMAP below uses 993 with
            // TlsType.UseTlsOnSpecialPort.
            SmtpAccountConfiguration smtpConfiguration = new SmtpAccountConfiguration(email.Address,
                                                                                      email.Address, string.Empty, false,
                                                                                      "smtp.gmail.com", 587,
                                                                                      TlsType.UseTlsAlways,
                                                                                      CredentialsModelTypes.
                                                                                          UseBindingAccount);
            IBindableAccount smtp = smtpConfiguration.Account as IBindableAccount;

            ImapAccountConfiguration imapConfiguration = new ImapAccountConfiguration(email.Address, email.Address,
                                                                                      string.Empty, false, "imap.gmail.com",
                                                                                      993, TlsType.UseTlsOnSpecialPort,
                                                                                      CredentialsModelTypes.
                                                                                          UseBindingAccount,
                                                                                      new NotificationSettingCollection());
            IBindableAccount imap = imapConfiguration.Account as IBindableAccount;

            CalDavAccountConfiguration caldavConfiguration =
                new CalDavAccountConfiguration(email.Address, email.Address, string.Empty, false,
                                               string.Format("https://www.google.com/calendar/dav/{0}/",
                                                             email.Address), CredentialsModelTypes.UseBindingAccount,
                                               new NotificationSettingCollection());
            IBindableAccount caldav = caldavConfiguration.Account as IBindableAccount;

            // The Jabber account targets talk.google.com on port 5223 and starts with
            // OnlineStatus.Offline.
            JabberAccountConfiguration gmailConfiguration = new JabberAccountConfiguration(email.Address, email.Address, string.Empty,
                false, "talk.google.com", 5223, true, true, OnlineStatus.Offline,
                CredentialsModelTypes.UseBindingAccount, new NotificationSettingCollection());
            IBindableAccount gmail = gmailConfiguration.Account as IBindableAccount;

            // Attaching the accounts here ties them to the mail account whose credentials they are
            // configured to use.
            account.MailConfiguration.AddAccount(smtp);
            account.MailConfiguration.AddAccount(imap);
            account.MailConfiguration.AddAccount(caldav);
            account.MailConfiguration.AddAccount(gmail);
            return account;
        }

        #endregion

        #region Provider Members

        /// <summary>
        /// Returns OK with a filled identity only when the most preferred MX host ends with
        /// ".l.google.com". Otherwise it returns NotFound with identity set to null.
        /// </summary>
        public override AutoDiscoverStatus TryCreateAccount(MailAddress email, ICredentials credentials, out IBindingAccount identity)
        {
            try
            {
                netlib.Dns.DnsRequest request = new netlib.Dns.DnsRequest(email.Host);
                netlib.Dns.DnsResponse response = request.GetResponse(netlib.Dns.DnsRecordType.MX) as netlib.Dns.DnsResponse;


                //Find Mail Exchanger with lowest preference/weight

                // '-1' - not found
                int index = -1;
                // Starting at int.MaxValue lets any record's preference win the first comparison.
                int minPreference = int.MaxValue;

                // If there are no MX records, the loop does not run, index stays -1, and the
                // method falls through to NotFound.
                for (int i = 0; i < response.MXRecords.Length; i++)
                {
                    // The strict "<" keeps the earliest record on ties. For example, preferences
                    // 10, 5, 5 select index 1.
                    if (response.MXRecords[i].Preference < minPreference)
                    {
                        index = i;
                        minPreference = response.MXRecords[i].Preference;
                    }
                }

                // ends with .l.google.com
                if (index != -1 &&
                    response.MXRecords[index].Exchange.EndsWith(".l.google.com", System.StringComparison.OrdinalIgnoreCase))
                {
                    identity = CreateAccount(email);
                    return AutoDiscoverStatus.OK;
                }
            }
            catch (netlib.Dns.DnsException)
            {
            }

            // This is reached when there is no MX match or when a DnsException was caught.
            identity = null;
            return AutoDiscoverStatus.NotFound;
        }

        #endregion
    }
}
