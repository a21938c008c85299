using System.Net;
using MailClient.Mail;

namespace MailClient.Accounts.AutoDiscover
{
	/// <summary>
	/// A source of account settings for an e-mail address.
	/// </summary>
	public abstract class Provider
	{
		/// <summary>
		/// Creates the mail account (with its receive and send accounts) for the address, when
		/// this provider knows its settings.
		/// </summary>
		/// <param name="email">The user's address.</param>
		/// <param name="credentials">The user's credentials, or null.</param>
		/// <param name="identity">The created mail account, not yet added to the profile.</param>
		/// <param name="note">A note for the user from the provider, or null.</param>
		public abstract AutoDiscoverStatus TryCreateAccount(MailAddress email, ICredentials credentials, out IBindingAccount identity, out string note);
	}
}
