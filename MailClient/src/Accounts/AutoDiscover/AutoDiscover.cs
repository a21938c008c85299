/*
 * Exposes one static array of two providers, XmlProviderServices first, then
 * XmlProviderAutodiscover.
 */
namespace MailClient.Accounts.AutoDiscover {
	public sealed class AutoDiscover {
		public AutoDiscover() { }


		static readonly Provider[] providers = new Provider[] {
				new XmlProviderServices(),
				new XmlProviderAutodiscover()
			};
		public static Provider[] Providers {
			get { return providers; }
		}
	}
}
