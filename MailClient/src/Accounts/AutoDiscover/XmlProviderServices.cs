using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using MailClient.Accounts;
using MailClient.Mail;
using netlib.Dns;
using System.Drawing;
using System.Net.NetworkInformation;
using System.Globalization;
using System.Collections.Generic;
using System.Threading;

namespace MailClient.Accounts.AutoDiscover {
	/// <summary>
	/// Xml based service providers.
	/// </summary>
	public class XmlProviderServices : XmlProvider {

		/// <summary>
		/// Service providers namespace.
		/// </summary>
		public const string ServiceProvidersNamespace = "http://zaltavik.com/ns/autodiscover/2009";

		/// <summary>
		/// Initializes a new object.
		/// </summary>
		public XmlProviderServices() {
		}

		/// <summary>
		/// Basic pattern matching based on asterisk
		/// </summary>
		/// <param name="text"></param>
		/// <param name="pattern">Pattern includes one asterisk that match any number of characters.</param>
		/// <returns></returns>
		private static bool Match(string text, string pattern) {
			// Only a leading and/or trailing asterisk acts as a wildcard; an asterisk anywhere
			// else is compared as a literal character. For example "*.example.net" matches
			// "mx1.example.net", and "mx*" matches "mx1.example.net".
			bool startsWith = pattern.StartsWith("*", StringComparison.Ordinal);
			bool endsWith = pattern.EndsWith("*", StringComparison.Ordinal);

			if (startsWith && endsWith && pattern.Length > 1) {
				// Contains is ordinal, so matching is case-sensitive in every branch. A pattern of
				// just "*" falls through to the next branch and matches any text.
				return text.Contains(pattern.Substring(1, pattern.Length - 2));
			}
			else if (startsWith) {
				return text.EndsWith(pattern.Substring(1), StringComparison.Ordinal);
			}
			else if (endsWith) {
				return text.StartsWith(pattern.Substring(0, pattern.Length - 1), StringComparison.Ordinal);
			}
			else {
				return text.Equals(pattern, StringComparison.Ordinal);
			}
		}

		/// <inheritdoc/>
		public override AutoDiscoverStatus TryCreateAccount(MailAddress email, ICredentials credentials, out IBindingAccount identity, out string note) {
			// With no providers file, one that cannot be parsed or one without providers (the
			// shipped one), discovery reports NotFound instead of throwing.
			ServiceProvidersXml ispsXml = GetServiceProviders();
			if (ispsXml == null || ispsXml.Provider == null) {
				identity = null;
				note = null;
				return AutoDiscoverStatus.NotFound;
			}

			string host = email.Host;
			// Runs the DNS lookup before any provider is tried, and returns null when the lookup
			// fails or finds no MX records, which turns off matching by DNS.
			string mxHost = GetPreferredMxRecord(email.Host);

			// Providers are tried in file order, and the first match wins. Within one provider, an
			// MX match is checked before a domain match.
			foreach (ProviderXml ispXml in ispsXml.Provider) {
				if (ispXml.Match != null) {
					if ((mxHost != null) && (ispXml.Match.DNS != null)) {
						foreach (string pattern in ispXml.Match.DNS) {
							if (Match(mxHost, pattern)) {
								note = ispXml.LocalizedNote();
								// Whatever status creating the account returns is passed straight
								// back, so a provider that matches but fails does not fall through
								// to later providers.
								return XmlProvider.TryCreateAccount(null, ispXml.Account.Protocol, email, credentials, out identity);
							}
						}
					}
					if (ispXml.Match.Domain != null) {
						foreach (string mailDomain in ispXml.Match.Domain) {
							// Domains must match the whole host; subdomains do not match, and case
							// is ignored.
							if (host.Equals(mailDomain, StringComparison.InvariantCultureIgnoreCase)) {
								note = ispXml.LocalizedNote();
								return XmlProvider.TryCreateAccount(null, ispXml.Account.Protocol, email, credentials, out identity);
							}
						}
					}
				}
			}

			identity = null;
			note = null;
			return AutoDiscoverStatus.NotFound;
		}

		/// <summary>
		/// Creates account from XmlProviderServices with its protocol based on <paramref name="email"/> and <paramref name="credentials"/>.
		/// </summary>
		/// <param name="email">User account email.</param>
		/// <param name="credentials">User account credentials.</param>
		/// <param name="providerXml">The ServiceProvidersXml.</param>
		/// <param name="note">Account's note.</param>
		/// <returns>Created account</returns>
		public static IBindingAccount CreateAccount(MailAddress email, ICredentials credentials, ProviderXml providerXml, out string note) {
			// Set before the attempt and cleared again on failure, so callers only get a note
			// together with an account.
			note = providerXml.LocalizedNote();

			IBindingAccount identity;
			if (XmlProvider.TryCreateAccount(null, providerXml.Account.Protocol, email, credentials, out identity) == AutoDiscoverStatus.OK) {
				return identity;
			}
			else {
				note = null;
				return null;
			}
		}

		#region Helpers

		/// <summary>
		/// Returns a local providers XML.
		/// </summary>
		/// <returns>XML document or null.</returns>
		public static ServiceProvidersXml GetServiceProviders() {
			ServiceProvidersXml ispsXml = null;
			string providersXPath = "providers.xml";

			try {
				// Read from the program's folder on every call; nothing is cached.
				string localFileName = Path.Combine(Application.StartupPath, providersXPath);

				// Only a missing path is caught. Errors from access rights or locked files still
				// reach the caller.
				using (Stream stream = File.OpenRead(localFileName)) {
				    ispsXml = GetServiceProviders(stream);
				}
			}
			catch (PathTooLongException) {
			}
			catch (DirectoryNotFoundException) {
			}
			catch (FileNotFoundException) {
			}

			return ispsXml;
		}

        ///<summary>
        ///Empty isp document.
        ///</summary>
        public static ServiceProvidersXml EmptyProviderXml {
			get { return new ServiceProvidersXml { Provider = new ProviderXml[0] }; }
		}

        /// <summary>
        /// Returns deserialized Service Providers document from <paramref name="stream"/>.
        /// </summary>
        /// <param name="stream">Input stream.</param>
        /// <returns>Deserialized Service Providers document.</returns>
        protected static ServiceProvidersXml GetServiceProviders(Stream stream) {
			using (StreamReader textReader = new StreamReader(stream)) {
				return GetServiceProviders(textReader);
			}
		}

		/// <summary>
		/// Returns deserialized Auto Discover configuration document from <paramref name="reader"/>.
		/// </summary>
		/// <param name="reader">Input text reader.</param>
		/// <returns>Deserialized Auto Discover configuration document.</returns>
		protected static ServiceProvidersXml GetServiceProviders(TextReader reader) {
			try {
				XmlSerializer s = new XmlSerializer(typeof(ServiceProvidersXml));
				XmlReaderSettings settings = new XmlReaderSettings();
				// Forbidding DTDs and leaving no resolver keeps parsing from fetching or expanding
				// outside entities.
				settings.DtdProcessing = DtdProcessing.Prohibit;
				settings.XmlResolver = null;
				using (XmlReader xmlReader = XmlReader.Create(reader, settings)) {
					// A root element or namespace that does not match makes Deserialize throw
					// InvalidOperationException, which is caught below like XmlException.
					return s.Deserialize(xmlReader) as ServiceProvidersXml;
				}
			}
			#region Exceptions
			catch (XmlException) {
			}
			catch (InvalidOperationException) {
			}
			#endregion
			return null;
		}

		/// <summary>
		/// Returns preferred host from the <paramref name="host"/> MX records.
		/// </summary>
		/// <param name="host">DNS host name to resolve.</param>
		/// <returns>Preferred host name.</returns>
		protected static string GetPreferredMxRecord(string host) {
			DnsResponse response;

			#region Get DNS Response
			try {
				response = new DnsRequest(host).GetResponse(DnsRecordType.MX);
			}
			catch (DnsException) {
				return null;
			}
			catch (NotSupportedException) {
				return null;
			}
			#endregion

			// Lowest preference wins, and on a tie the first record in the response is kept, since
			// only a strictly smaller value replaces it. Example: preferences 20, 10, 10 pick
			// index 1.
			int pref = -1;
			int minpref = int.MaxValue;
		
			for (int i = 0; i < response.MXRecords.Length; i++) {
				if (response.MXRecords[i].Preference < minpref) {
					pref = i;
					minpref = response.MXRecords[i].Preference;
				}
			}

			// Still -1 only when the response has no MX records.
			if (pref == -1) {
				return null;
			}

			return response.MXRecords[pref].Exchange;
		}
		#endregion

		#region Helper type

		/// <summary>
		/// Helper type deserializing the service providers.
		/// </summary>
		[XmlRootAttribute(ElementName = "Services", Namespace = "http://zaltavik.com/ns/autodiscover/2009")]
		public class ServiceProvidersXml {
			/// <summary>
			/// List provider.
			/// </summary>
			[XmlElement]
			public ProviderXml[] Provider;
		}
		/// <summary>
		/// Helper type deserializing the service provider.
		/// </summary>
		[XmlRootAttribute(ElementName = "Provider", Namespace = "http://zaltavik.com/ns/autodiscover/2009")]
		public class ProviderXml {
			/// <summary>
			/// Provider's name.
			/// </summary>
			public string Name;

			/// <summary>
			/// Url address.
			/// </summary>
			public string Web;

			/// <summary>
			/// Url address where the user register.
			/// </summary>
			public string WebRegister;

			/// <summary>
			/// Company name.
			/// </summary>
			public string Company;

			/// <summary>
			/// Url address.
			/// </summary>
			public string WebCompany;

			/// <summary>
			/// Provider's group.
			/// </summary>
			public string Group;

			/// <summary>
			/// Match for host name.
			/// </summary>
			[XmlElement]
			public MatchXml Match;

			/// <summary>
			/// Messages shown to the user.
			/// </summary>
			[XmlElement]
			public NotesXml Notes;

			/// <summary>
			/// Display.
			/// </summary>
			[XmlElement]
			public DisplayXml Display;

			/// <summary>
			/// Provider's account.
			/// </summary>
			[XmlElement]
			public ProviderAccountXml Account;

			/// <summary>
			/// Holds a base64-encoded image that Image decodes.
			/// </summary>
			public string Icon;

			[XmlIgnore]
			private Image imageCache;

			[XmlIgnore]
			public Image Image {
				get {
					if (imageCache == null && !string.IsNullOrEmpty(Icon)) {
						try {
							// A failed decode is swallowed and leaves the cache null, so the
							// decode is tried again on every access.
							imageCache = new Bitmap(new MemoryStream(System.Convert.FromBase64String(Icon)));
						}
						catch (Exception) {

						}
					}
					return imageCache;
				}
			}

			/// <summary>
			/// Determines whether an item can be displayed with respect to current thread culture.
			/// </summary>
			/// <returns><c>True</c> if  the item can be displayed; <c>false</c> otherwise.</returns>
			public bool CanDisplay() {
				// Walks the culture up through its parents to the invariant culture. At each level
				// a Yes entry is checked before a No entry. Example: with culture "de-AT", the
				// order is "de-AT", then "de", then "". A provider is shown only if some level
				// finds a Yes.
				CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;

				// XML contains null value
				if(Display != null) {
					do {
						var cultureName = cultureInfo.Name; // non-culture-specific value is ""

						if (Display.Yes != null) {
							foreach (var listItem in Display.Yes) {
								if (cultureName.Equals(listItem, StringComparison.InvariantCultureIgnoreCase))
									return true;
							}
						}

						if (Display.No != null) {
							foreach (var listItem in Display.No) {
								if (cultureName.Equals(listItem, StringComparison.InvariantCultureIgnoreCase))
									return false;
							}
						}

						// The invariant culture is its own parent, so without this check the loop
						// would never end.
						if (cultureInfo == CultureInfo.InvariantCulture)
							break;
						cultureInfo = cultureInfo.Parent;
					} while (true);
				}
				// A provider with no Display element is never shown.
				return false;
			}

			/// <summary>
			/// Gets the provider's note in the current thread culture.
			/// </summary>
			/// <returns>The provider's note.</returns>
			public string LocalizedNote() {
				CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;
				string localeNote = null;

				if ((Notes != null) && (Notes.Note != null)) {
					// Uses the same parent walk as CanDisplay. At the invariant level, a note with
					// no lang attribute matches the empty culture name.
					while (localeNote == null) {
						var cultureName = cultureInfo.Name; // non-culture-specific value is ""
						foreach (var n in Notes.Note) {
							if (string.IsNullOrEmpty(n.Lang) && string.IsNullOrEmpty(cultureName)) {
								localeNote = n.Text;
								break;
							}
							else if (cultureName.Equals(n.Lang, StringComparison.InvariantCultureIgnoreCase)) {
								localeNote = n.Text;
								break;
							}
						}
						if (cultureInfo == CultureInfo.InvariantCulture)
							break;
						cultureInfo = cultureInfo.Parent;
					}

					// Default note
					if ((localeNote == null) && (Notes.Note.Length > 0)) {
						localeNote = Notes.Note[0].Text;
					}
				}

				// Lines trimming
				if (localeNote != null) {
					// Each line is trimmed so that indentation from the XML file does not appear
					// in the note. Trimming also removes the '\r' of CRLF line endings.
					string[] lines = localeNote.Trim().Split('\n');
					List<string> trimmedLines = new List<string>();
					foreach (string line in lines) {
						trimmedLines.Add(line.Trim());
					}
					localeNote = string.Join("\n", trimmedLines.ToArray());
				}

				return localeNote;
			}
		}

		/// <summary>
		/// Helper type deserializing the email match rule.
		/// </summary>
		[XmlRootAttribute(ElementName = "Match", Namespace = "http://zaltavik.com/ns/autodiscover/2009")]
		public class MatchXml {
			/// <summary>
			/// Specifies match email by domain.
			/// </summary>
			[XmlElement("Domain")]
			public string[] Domain;

			/// <summary>
			/// Specifies match email by DNS host.
			/// </summary>
			[XmlElement("DNS")]
			public string[] DNS;
		}

		/// <summary>
		/// Helper type deserializing the provider's display when to show.
		/// </summary>
		[XmlRootAttribute(ElementName = "Display", Namespace = "http://zaltavik.com/ns/autodiscover/2009")]
		public class DisplayXml {
			/// <summary>
			/// Specifies cultures which can display the provider.
			/// </summary>
			[XmlElement("Yes")]
			public string[] Yes;

			/// <summary>
			/// Specifies cultures which can't display the provider.
			/// </summary>
			[XmlElement("No")]
			public string[] No;
		}

		/// <summary>
		/// Helper type deserializing the provider's notes.
		/// </summary>
		[XmlRootAttribute(ElementName = "Notes", Namespace = "http://zaltavik.com/ns/autodiscover/2009")]
		public class NotesXml {
            /// <summary>
            /// Localized notes to display.
            /// </summary>
			[XmlElement("Note")]
			public NoteXml[] Note;
		}

		/// <summary>
		/// Helper type deserializing the note from the provider's notes.
		/// </summary>
		[XmlRootAttribute(ElementName = "Note", Namespace = "http://zaltavik.com/ns/autodiscover/2009")]
		public class NoteXml {
			/// <summary>
			/// Language code.
			/// </summary>
			[XmlAttribute("lang")]
			public string Lang;

			/// <summary>
			/// Note text.
			/// </summary>
			[XmlText]
			public string Text;
		}

		/// <summary>
		/// Helper type deserializing provider's account.
		/// </summary>
		[XmlRootAttribute(ElementName = "Account", Namespace = "http://zaltavik.com/ns/autodiscover/2009")]
		public class ProviderAccountXml {
			/// <summary>
			/// Exchange ActiveSync (EAS) protocol setting.
			/// </summary>
			[XmlElement("Protocol", Namespace = "http://schemas.microsoft.com/exchange/autodiscover/outlook/responseschema/2006a")]
			public ProtocolXml[] Protocol;
		}

		#endregion
	}
}
