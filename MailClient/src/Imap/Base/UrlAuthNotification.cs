/*
 * Notification named "URLAUTH" that carries one authorized URL, readable but fixed after
 * construction.
 */
namespace MailClient.Imap.Base
{
	public sealed class UrlAuthNotification : Notification
	{
		public UrlAuthNotification(string authorizedUrl)
			: base("URLAUTH")
		{
			this.authorizedUrl = authorizedUrl;
		}

		public string AuthorizedUrl
		{
			get { return authorizedUrl; }
		}

		private readonly string authorizedUrl;
	}
}
