/*
 * Finds mail server settings for an email address by posting an autodiscover XML request to a list
 * of candidate HTTPS endpoints and turning the first usable answer into an account.
 * TryCreateAccount collects candidates in a fixed order: SRV targets, then MX hosts, then the
 * address's own domain, then the "autodiscover." subdomain. It probes each with TryDiscoverUrl
 * until one answers with settings, an error, a redirect or a 401. The nested classes are
 * XmlSerializer shapes for the request and response bodies. Settings found are passed with the
 * user's display name to the five-argument TryCreateAccount overload, which builds the identity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Xml.Serialization;
using MailClient.Mail;
using MailClient.Utils;
using MailClient.Accounts;
using System.Net.Configuration;

namespace MailClient.Accounts.AutoDiscover
{
    /// <summary>
    /// XmlProvider implementace podle Microsoft Alternative Companion XML pro AutoDiscover
    /// </summary>
    public class XmlProviderAutodiscover: XmlProvider
    {
        /// <summary>
        /// Microsoft XML namespace
        /// </summary>
        public const string OutlookRequestNamespace = "http://schemas.microsoft.com/exchange/autodiscover/outlook/requestschema/2006";
        /// <summary>
        /// Microsoft XML namespace
        /// </summary>
        public const string AutodiscoverResponseNamespace = "http://schemas.microsoft.com/exchange/autodiscover/responseschema/2006";
        /// <summary>
        /// Service providers XML namespace
        /// </summary>
        public const string ServiceProvidersNamespace = "http://schemas.zaltavik.com/autodiscover/responseschema/2009";

        /// <summary>
        /// Constructor
        /// </summary>
        public XmlProviderAutodiscover()
        {
        }

        /// <summary>
        /// Pokus o vytvoreni uctu podle parametru v responseXml
        /// </summary>
        /// <param name="responseXml">Response data</param>
        /// <param name="email">email uzivatele</param>
        public AutoDiscoverStatus TryCreateAccount(AutodiscoverResponseXml responseXml, MailAddress email, System.Net.ICredentials credentials, out IBindingAccount identity)
        {
            // Callers must ensure OutlookData and Account are non-null, as the settings branch
            // below does; User may be missing.
            var user = responseXml.OutlookData.User;
            var account = responseXml.OutlookData.Account;

            // A response without a User element gives a null display name instead of throwing; the
            // protocol array is passed on as deserialized.
            return TryCreateAccount(user == null ? null : user.DisplayName, account.Protocol, email, credentials, out identity);
        }

        /// <summary>
        /// Try to find XmlProvider for domain in email
        /// </summary>
        /// <param name="email">email, for identify</param>
        /// <param name="note">note for user</param>
        public override AutoDiscoverStatus TryCreateAccount(MailAddress email, System.Net.ICredentials credentials, out IBindingAccount identity, out string note)
        {
            note = null;

            // Candidate URIs are deduplicated with Contains, so each endpoint is probed at most
            // once even when SRV, MX and the fixed patterns name the same host.
            var uris = new List<Uri>(2);

            // SRV
            foreach (var uri in GetSrvUris(email.Host))
            {
                if (!uris.Contains(uri))
                    uris.Add(uri);
            }

            // MX
            foreach (var uri in GetMxUris(email.Host))
            {
                if (!uris.Contains(uri))
                    uris.Add(uri);
            }

            AutodiscoverResponseXml responseXml;
            AutoDiscoverStatus status;

            // autodiscover/autodiscover.xml
            var uriCurrent = new UriBuilder("https", email.Host, 443, "/autodiscover/autodiscover.xml").Uri;
            if (!uris.Contains(uriCurrent))
                uris.Add(uriCurrent);

            // autodiscover.host/autodiscover/autodiscover.xml
            uriCurrent = new UriBuilder("https", "autodiscover." + email.Host, 443, "/autodiscover/autodiscover.xml").Uri;
            if (!uris.Contains(uriCurrent))
                uris.Add(uriCurrent);

            // parse
            foreach (var uri in uris)
            {
                // A 401 from any candidate ends the whole search at once, so the remaining hosts
                // are not tried with the same credentials.
                if ((status = TryDiscoverUrl(email, credentials, uri, out responseXml)) == AutoDiscoverStatus.Unauthorized)
                {
                    identity = null;
                    return status;
                }

                // NotFound results fall through to the next candidate. An OK answer whose body has
                // neither a usable Account nor an ErrorResponse also moves on, including a null
                // responseXml.
                if (status == AutoDiscoverStatus.OK)
                {
                    if (responseXml != null && responseXml.OutlookData != null && responseXml.OutlookData.Account != null)
                    {
                        // A redirectAddr answer ends discovery with NotSupported.
                        if (responseXml.OutlookData.Account.Action == "redirectAddr")
                        {
                            string redirectEmail = responseXml.OutlookData.Account.RedirectAddr;

                            identity = null;
                            return AutoDiscoverStatus.NotSupported;
                        }
                        else if (responseXml.OutlookData.Account.Action == "settings")
                        {
                            // A settings answer is the only path that can yield an identity.
                            return TryCreateAccount(responseXml, email, credentials, out identity);
                        }
                        else
                        {
                            // Any other Action value, including a missing one, stops the search as
                            // NotSupported.
                            identity = null;
                            return AutoDiscoverStatus.NotSupported;
                        }
                    }
                    else if (responseXml != null && responseXml.ErrorResponse != null)
                    {
                        // An error document from the server stops the search instead of trying
                        // further hosts.
                        identity = null;
                        return AutoDiscoverStatus.NotSupported;
                    }
                }
            }

            // => NotFound
            identity = null;
            // Reached only when every candidate failed or gave an OK answer that held nothing
            // usable.
            return AutoDiscoverStatus.NotFound;
        }

        private static AutoDiscoverStatus TryDiscoverUrl(MailAddress email, System.Net.ICredentials credentials, Uri uri, out AutodiscoverResponseXml responseXml)
        {
            // Set first so the out parameter is assigned on every return path, including the 302
            // and exception paths.
            responseXml = null;

            try
            {
                // build
                var req = WebRequest.Create(uri);

                // credentials, only for the address's own domain: a host that SRV or MX records
                // name elsewhere gets none
                if (credentials != null && (uri.Host.Equals(email.Host, StringComparison.OrdinalIgnoreCase) || uri.Host.EndsWith("." + email.Host, StringComparison.OrdinalIgnoreCase)))
                {
                    req.PreAuthenticate = true;
                    req.Credentials = credentials;
                }

                // method
                ((HttpWebRequest)req).AllowAutoRedirect = false;
                // The body is the XML request, so the call is a POST with text/xml.
                req.Method = "POST";
                req.ContentType = "text/xml";

                // write
                using (var streamRequest = req.GetRequestStream())
                {
                    // The request names the email address and asks for the 2006a response schema,
                    // which is the namespace OutlookDataXml binds to.
                    var msRequest = AutodiscoverRequestXml.NewRequest(email.Address);

                    var xmlRequest = new XmlSerializer(typeof(AutodiscoverRequestXml));

                    // Serializing inside the using block closes the request stream before
                    // GetResponse is called, which the request needs before the response can be
                    // read.
                    xmlRequest.Serialize(streamRequest, msRequest);
                }

                // read
                using (var response = req.GetResponse() as HttpWebResponse)
                {
                    // Redirects are not followed automatically, so a 302 arrives here as a normal
                    // response; it counts as NotFound and the caller moves to the next candidate.
                    if (response.StatusCode == System.Net.HttpStatusCode.Found) return AutoDiscoverStatus.NotFound;

                    var xmlResponse = new XmlSerializer(typeof(AutodiscoverResponseXml));
                    // Malformed XML or an unexpected root makes Deserialize throw
                    // InvalidOperationException, which is caught below and reported as NotFound.
                    responseXml = xmlResponse.Deserialize(response.GetResponseStream()) as AutodiscoverResponseXml;

                    // OK only means a body was parsed; the caller still checks what it contains.
                    return AutoDiscoverStatus.OK;
                }
            }
            catch (WebException ex)
            {
                // Only HTTP 401 is told apart; other HTTP errors, DNS failures and connection
                // errors all become NotFound, so the caller keeps going.
                if (ex.Response != null && (ex.Response as HttpWebResponse).StatusCode == HttpStatusCode.Unauthorized)
                    return AutoDiscoverStatus.Unauthorized;
                else
                    return AutoDiscoverStatus.NotFound;
            }
            catch (InvalidOperationException)
            {
                responseXml = null;
                return AutoDiscoverStatus.NotFound;
            }
        }

        /// <summary>
        /// Try to discover AutoDiscover server by SRV RR.
        /// </summary>
        /// <param name="host">Počáteční host.</param>
        protected static IEnumerable<Uri> GetSrvUris(string host)
        {
            //_autodiscover._tcp

            netlib.Dns.DnsResponse response;

            try
            {
                // Built lazily: the DNS query runs only when the caller enumerates. For
                // example.com the query name is _autodiscover._tcp.example.com.
                response = new netlib.Dns.DnsRequest("_autodiscover._tcp." + host).GetResponse(netlib.Dns.DnsRecordType.SRV);
            }
            catch (netlib.Dns.DnsException)
            {
                // A failed or unsupported lookup yields an empty sequence, so discovery goes on to
                // MX and the fixed URIs.
                yield break;
            }
            catch (NotSupportedException)
            {
                yield break;
            }

            var srvs = response.SRVRecords;

            for (int i = 0; i < srvs.Length; i++)
            {
                var srv = srvs[i];
                yield return new UriBuilder("https", srv.NameNext, srv.Port, "/autodiscover/autodiscover.xml").Uri;
            }
        }

        /// <summary>
        /// Try to discover AutoDiscover server by MX RR.
        /// </summary>
        /// <param name="host">Počáteční host.</param>
        protected static IEnumerable<Uri> GetMxUris(string host)
        {
            netlib.Dns.DnsResponse response;

            try
            {
                var q = new netlib.Dns.DnsRequest(host);
                // Queries the bare domain for MX records; like the SRV lookup, the query runs only
                // on enumeration.
                response = q.GetResponse(netlib.Dns.DnsRecordType.MX);
            }
            catch (netlib.Dns.DnsException)
            {
                // Lookup failures give no candidates instead of an exception.
                yield break;
            }
            catch (NotSupportedException)
            {
                yield break;
            }

            var mxs = response.MXRecords;

            for (int i = 0; i < mxs.Length; i++)
            {
                var mx = mxs[i];
                // MX records carry no port, so every MX host is probed on 443 with the standard
                // path.
                yield return new UriBuilder("https", mx.Exchange, 443, "/autodiscover/autodiscover.xml").Uri;
            }
        }

        #region XML structures

        /// <summary>
        /// Request for AutoDiscover
        /// </summary>
        /// <seealso cref="AutodiscoverResponseXml"/>
        [XmlRoot(ElementName = "Autodiscover", Namespace = OutlookRequestNamespace)]
        public class AutodiscoverRequestXml
        {
            /// <summary>
            /// Request
            /// </summary>
            [XmlElement(IsNullable = false)]
            public RequestXml Request;

            /// <summary>
            /// Vytvori novy request z adresy
            /// </summary>
            public static AutodiscoverRequestXml NewRequest(string address)
            {
                var req = new RequestXml();
                req.EMailAddress = address;
                // This schema matches the namespace of the Response element that fills
                // OutlookData.
                req.AcceptableResponseSchema = "http://schemas.microsoft.com/exchange/autodiscover/outlook/responseschema/2006a";

                return new AutodiscoverRequestXml { Request = req };
            }
        }

        /// <summary>
        /// Request for AutoDiscover
        /// </summary>
        /// <seealso cref="AutodiscoverResponseXml"/>
        [XmlRoot(ElementName = "Request", Namespace = OutlookRequestNamespace)]
        public class RequestXml
        {
            /// <summary>
            /// Response email address
            /// </summary>
            public string EMailAddress;
            /// <summary>
            /// XML Namespace
            /// </summary>
            public string AcceptableResponseSchema;
        }

        /// <summary>
        /// Reponse for AutoDiscover
        /// </summary>
        /// <seealso cref="AutodiscoverRequestXml"/>
        [XmlRoot(ElementName = "Autodiscover", Namespace = AutodiscoverResponseNamespace)]
        public class AutodiscoverResponseXml
        {
            /// <summary>
            /// Both fields use the element name Response; the serializer tells them apart by
            /// namespace. A 2006a Response fills OutlookData, and one in the plain response
            /// namespace fills ErrorResponse.
            /// </summary>
            [XmlElement(IsNullable = false, ElementName = "Response", Namespace = "http://schemas.microsoft.com/exchange/autodiscover/outlook/responseschema/2006a")]
            public OutlookDataXml OutlookData;
            [XmlElement(IsNullable = false, ElementName = "Response", Namespace = AutodiscoverResponseNamespace)]
            public ErrorResponseXml ErrorResponse;
        }

        /// <summary>
        /// Reponse for AutoDiscover
        /// </summary>
        /// <seealso cref="AutodiscoverRequestXml"/>
        [XmlRoot(ElementName = "Response", Namespace = "http://schemas.microsoft.com/exchange/autodiscover/outlook/responseschema/2006a")]
        public class OutlookDataXml
        {
            /// <summary>
            /// Either element may be absent; the discovery loop checks Account before use, and User
            /// is optional.
            /// </summary>
            public UserXml User;
            public AccountXml Account;
        }

        /// <summary>
        /// Reponse for AutoDiscover
        /// </summary>
        /// <seealso cref="AutodiscoverRequestXml"/>
        [XmlRoot(ElementName = "User", Namespace = "http://schemas.microsoft.com/exchange/autodiscover/outlook/responseschema/2006a")]
        public class UserXml
        {
            /// <summary>
            /// Uzivatelske jmeno 
            /// </summary>
            public string DisplayName;
            public string LegacyDN;
            public string DeploymentId;
        }

        /// <summary>
        /// Reponse for AutoDiscover
        /// </summary>
        /// <seealso cref="AutodiscoverRequestXml"/>
        [XmlRoot(ElementName = "Account", Namespace = "http://schemas.microsoft.com/exchange/autodiscover/outlook/responseschema/2006a")]
        public class AccountXml
        {
            public string AccountType;
            /// <summary>
            /// Compared against "redirectAddr" and "settings"; any other value is treated as
            /// unsupported.
            /// </summary>
            public string Action;
            /// <summary>
            /// Only read when Action is redirectAddr.
            /// </summary>
            public string RedirectAddr;
            /// <summary>
            /// Without a wrapper element, each Protocol child of Account becomes one array entry.
            /// </summary>
            [XmlElement]
            public XmlProvider.ProtocolXml[] Protocol;
            public string SSL;
            public string AuthPackage;
        }

        /// <summary>
        /// Reponse for AutoDiscover
        /// </summary>
        /// <seealso cref="AutodiscoverRequestXml"/>
        [XmlRoot(ElementName = "Response", Namespace = AutodiscoverResponseNamespace)]
        public class ErrorResponseXml
        {
            public ErrorXml Error;
        }

        /// <summary>
        /// Reponse for AutoDiscover
        /// </summary>
        /// <seealso cref="AutodiscoverRequestXml"/>
        [XmlRoot(ElementName = "Error", Namespace = AutodiscoverResponseNamespace)]
        public class ErrorXml
        {
            /// <summary>
            /// Time and Id are read from attributes of the Error element, not from child elements.
            /// </summary>
            [XmlAttribute]
            public string Time;
            [XmlAttribute]
            public string Id;
            /// <summary>
            /// The error fields are deserialized but only the presence of ErrorResponse affects the
            /// discovery result.
            /// </summary>
            public string ErrorCode;
            public string Message;
            public string DebugData;
        }

        #endregion
    }
}
