/*
 * Reports whether an account configuration supports a profile name, which holds only for OAuth
 * configurations whose provider scopes for the account type include "profile".
 */
using System.Linq;
using MailClient.Accounts;

namespace MailClient.Accounts.Mail
{
    internal static class MailAccountExtensions
    {
        public static bool SupportsProfileName(this IAccountConfiguration accountConfiguration)
        {
            // If either check fails, whether the configuration lacks OAuth or TryCreate rejects
            // the provider name, control reaches the false return.
            if (accountConfiguration is IAccountConfigurationWithOAuth oauthConfiguration
                && OAuthHelper.TryCreate(oauthConfiguration.ProviderName, out OAuthHelper? oauthHelper))
            {
                return oauthHelper.Scopes(accountConfiguration.AccountType).Contains("profile");
            }

            return false;
        }
    }
}
