using System;
using System.Net;
using System.Xml.Serialization;
using MailClient.Mail;
using MailClient.Imap.Db;
using MailClient.Pop3.Db;
using MailClient.Smtp.Db;

namespace MailClient.Accounts.AutoDiscover
{
	/// <summary>
	/// Base of the providers that describe an account as a list of Outlook autodiscover
	/// protocols (POP3, IMAP, SMTP, each with server, port, login and encryption).
	/// </summary>
	public abstract class XmlProvider : Provider
	{
		/// <summary>
		/// Creates a mail account from the protocol settings: the first POP3 or IMAP protocol
		/// receives and the first SMTP protocol sends, both with the mail account's credentials.
		/// </summary>
		/// <param name="displayName">The user's name, or null to take the one of the address.</param>
		/// <returns>OK, or NotSupported when no protocol can receive mail.</returns>
		public static AutoDiscoverStatus TryCreateAccount(string displayName, ProtocolXml[] protocols, MailAddress email, ICredentials credentials, out IBindingAccount identity)
		{
			identity = null;
			if (protocols == null)
				return AutoDiscoverStatus.NotSupported;

			ProtocolXml receive = null;
			ProtocolXml send = null;
			foreach (ProtocolXml protocol in protocols)
			{
				string type = (protocol.Type ?? string.Empty).Trim().ToUpperInvariant();
				if (receive == null && (type == "POP3" || type == "IMAP"))
					receive = protocol;
				else if (send == null && type == "SMTP")
					send = protocol;
			}
			if (receive == null)
				return AutoDiscoverStatus.NotSupported;

			NetworkCredential credential = credentials == null ? null : credentials.GetCredential(new Uri("mailto:" + email.Address), "Basic");
			string userName = !string.IsNullOrEmpty(receive.LoginName) ? receive.LoginName :
				credential != null && !string.IsNullOrEmpty(credential.UserName) ? credential.UserName : email.Address;
			string password = credential == null ? string.Empty : credential.Password;

			MailAccountConfiguration mailConfiguration = new MailAccountConfiguration(email.Address,
				displayName ?? email.Name, email.Address, string.Empty,
				userName, password, !string.IsNullOrEmpty(password), true);
			MailAccount account = (MailAccount)mailConfiguration.Account;

			AccountConfiguration receiveConfiguration;
			if (receive.Type.Trim().ToUpperInvariant() == "IMAP")
				receiveConfiguration = new ImapAccountConfiguration(receive.Server, string.Empty, string.Empty, false, true,
					receive.Server, receive.GetPort(143, 993), receive.GetTlsType(),
					CredentialsModelTypes.UseBindingAccount, new NotificationSettingCollection());
			else
				receiveConfiguration = new Pop3AccountConfiguration(receive.Server, string.Empty, string.Empty, false, true,
					receive.Server, receive.GetPort(110, 995), receive.GetTlsType(),
					CredentialsModelTypes.UseBindingAccount, true, -1, false, new NotificationSettingCollection());
			mailConfiguration.AddAccount((IBindableAccount)receiveConfiguration.Account);

			if (send != null)
			{
				SmtpAccountConfiguration smtpConfiguration = new SmtpAccountConfiguration(send.Server, string.Empty, string.Empty, false, true,
					send.Server, send.GetPort(25, 465), send.GetTlsType(),
					send.AuthRequired == "off" ? CredentialsModelTypes.Anonymous : CredentialsModelTypes.UseBindingAccount);
				mailConfiguration.AddAccount((IBindableAccount)smtpConfiguration.Account);
			}

			identity = account;
			return AutoDiscoverStatus.OK;
		}

		/// <summary>
		/// One protocol of an Outlook autodiscover "Account" element.
		/// </summary>
		[XmlRoot(ElementName = "Protocol", Namespace = "http://schemas.microsoft.com/exchange/autodiscover/outlook/responseschema/2006a")]
		public class ProtocolXml
		{
			/// <summary>
			/// POP3, IMAP, SMTP, ...
			/// </summary>
			public string Type;

			public string Server;

			/// <summary>
			/// Empty for the protocol's default port.
			/// </summary>
			public string Port;

			/// <summary>
			/// Empty to log in with the address.
			/// </summary>
			public string LoginName;

			/// <summary>
			/// "on" (the default) or "off": whether the connection starts with SSL.
			/// </summary>
			public string SSL;

			/// <summary>
			/// None, SSL, TLS or Auto; when given it takes the place of SSL.
			/// </summary>
			public string Encryption;

			/// <summary>
			/// "on" (the default) or "off": whether the server asks for a login.
			/// </summary>
			public string AuthRequired;

			internal int GetPort(int plainPort, int sslPort)
			{
				int port;
				if (int.TryParse(Port, out port))
					return port;
				return GetTlsType() == TlsType.UseTlsOnSpecialPort ? sslPort : plainPort;
			}

			internal TlsType GetTlsType()
			{
				switch ((Encryption ?? string.Empty).Trim().ToUpperInvariant())
				{
					case "NONE": return TlsType.NoTls;
					case "SSL": return TlsType.UseTlsOnSpecialPort;
					case "TLS": return TlsType.UseTlsAlways;
					case "AUTO": return TlsType.UseTlsIfAvailable;
				}
				return SSL == "off" ? TlsType.NoTls : TlsType.UseTlsOnSpecialPort;
			}
		}
	}
}
