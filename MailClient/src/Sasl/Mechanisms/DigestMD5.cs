/*
 * Client side of the DIGEST-MD5 SASL mechanism, where the nested Client walks a fixed
 * two-challenge exchange tracked by step. On the first challenge it parses key/value pairs, draws
 * a random cnonce and builds a response holding an MD5 digest of the credentials. In the same step
 * it computes the digest the server must send back and stores it in expectedRsaAuth. The second
 * challenge is only checked against that stored value, which ends the exchange. Only the auth
 * quality of protection is offered, so streams pass through unwrapped.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.IO;

namespace Sasl.Mechanisms
{
    public sealed class DigestMD5 : ISaslMechanism
    {
        public string Name
        {
            get { return "DIGEST-MD5"; }
        }

        public DigestMD5() { }

        /// <summary>
        /// serviceType becomes the first part of the digest-uri, followed by a slash and the
        /// credential's domain.
        /// </summary>
        public ISaslClient CreateClient(IClientCredential credential, string serviceType)
        {
            return new Client(credential, serviceType);
        }

        public ISaslServer CreateServer(IServerAuthorizer authorizer)
        {
            // Only the client role exists; asking for a server always throws.
            throw new NotSupportedException();
        }

        private class Client : ISaslClient
        {
            private IClientCredential credential;
            private string serviceType;
            /// <summary>
            /// 1 before the first challenge, 2 after the response is sent, 3 once the server's
            /// rspauth matches; a call in any other state throws.
            /// </summary>
            private int step;
            private string expectedRsaAuth;

            public Client(IClientCredential credential, string serviceType)
            {
                this.credential = credential;
                this.serviceType = serviceType;
                step = 1;
            }

            public bool HasInitialResponse
            {
                // The client sends nothing until the server's first challenge arrives.
                get { return false; }
            }

            public byte[] EvaluateChallenge(byte[] challenge)
            {
                IDictionary<string, string> challengeValues;
                switch (step)
                {
                    case 1:
                        Dictionary<string, string> resValues = new Dictionary<string, string>();

                        string realm;
                        byte[] cnonce_base = new byte[16];
                        string cnonce_value;
                        string nonce;
                        string messageCharset;
                        Encoding charset = latin1;
                        string digest_uri_req;

                        challengeValues = ParseChallenge(System.Text.Encoding.UTF8.GetString(challenge));

                        // nonce is the only required field; a challenge without it is rejected.
                        if (!challengeValues.TryGetValue("nonce", out nonce))
                            throw new SaslException(MailClient.Resources.SASL.Mechanisms.GotAnUnexpectedServer);

                        // Falls back to the credential's domain when the server names no realm.
                        if (!challengeValues.TryGetValue("realm", out realm))
                            realm = credential.Domain;

                        if (challengeValues.TryGetValue("charset", out messageCharset))
                        {
                            // Only the exact lowercase "utf-8" switches the encoding; any other
                            // charset value keeps ISO-8859-1.
                            if (messageCharset.Equals("utf-8"))
                                charset = Encoding.UTF8;
                        }

                        RandomNumberGenerator.Create().GetBytes(cnonce_base);
                        // The 16 random bytes become a 32-character lowercase hex cnonce.
                        cnonce_value = HexString(cnonce_base);

                        digest_uri_req = String.Format("{0}/{1}", serviceType, credential.Domain);

                        resValues.Add("username", credential.UserName);
                        resValues.Add("realm", realm);
                        resValues.Add("nonce", nonce);
                        // Must agree with the nonce count of 1 passed to GenerateResponse, which
                        // formats it to the same eight digits.
                        resValues.Add("nc", "00000001");
                        resValues.Add("cnonce", cnonce_value);
                        resValues.Add("qop", "auth");
                        if (charset == Encoding.UTF8)
                            resValues.Add("charset", "utf-8");

                        resValues.Add("digest-uri", digest_uri_req);
                        resValues.Add("response", GenerateResponse(realm, nonce, 1, cnonce_value, digest_uri_req, true));

                        // The server's rspauth is computed with an empty A2 method and the same
                        // uri (RFC 2831 2.1.3).
                        expectedRsaAuth = GenerateResponse(realm, nonce, 1, cnonce_value, digest_uri_req, false);

                        step = 2;

                        // The reply uses the negotiated charset, while the digest inputs inside
                        // GenerateResponse are always encoded as ISO-8859-1.
                        return charset.GetBytes(GenerateChallenge(resValues));
                    case 2:
                        challengeValues = ParseChallenge(System.Text.Encoding.UTF8.GetString(challenge));

                        // A missing rspauth key makes the dictionary indexer throw
                        // KeyNotFoundException; a present but different value is rejected as an
                        // unexpected server.
                        if (challengeValues["rspauth"] != expectedRsaAuth)
                            throw new SaslException(MailClient.Resources.SASL.Mechanisms.GotAnUnexpectedServer);

                        step = 3;
                        // The empty reply acknowledges the server's final message.
                        return new byte[0];
                    default:
                        throw new SaslException(MailClient.Resources.SASL.Mechanisms.GotAnUnexpectedServer);
                }
            }

            private static Encoding latin1 = Encoding.GetEncoding("iso-8859-1");

            public IDictionary<string, string> ParseChallenge(string challenge)
            {
                Dictionary<string, string> result = new Dictionary<string, string>();
                // When a tag appears twice, the later value overwrites the earlier one.
                MatchCollection matches = CSV.Matches(challenge);
                foreach (Match match in matches)
                    result[match.Groups["tag"].Value] = match.Groups["data"].Value;
                return result;
            }

            /// <summary>
            /// Each match is tag=value with an optional trailing comma; the value is either an
            /// unquoted run without commas, quotes or whitespace, or the text between double
            /// quotes, so realm="mail",qop=auth yields realm mail and qop auth.
            /// </summary>
            private static readonly Regex CSV = new Regex("(?<tag>[^= \\t\\r\\n]+)=(?:(?<data>[^,\" \\t\\r\\n]+)|(?:\"(?<data>[^\"]*)\")),?", RegexOptions.ExplicitCapture);

            public string GenerateChallenge(IDictionary<string, string> challengeValues)
            {
                StringBuilder builder = new StringBuilder();
                foreach (KeyValuePair<string, string> pair in challengeValues)
                {
                    // These four fields are sent quoted, with backslashes and double quotes
                    // escaped by a backslash; every other field is sent bare.
                    if(pair.Key.Equals("username") || pair.Key.Equals("cnonce") || pair.Key.Equals("digest-uri")
                        || pair.Key.Equals("authzid")
                        )
                        builder.AppendFormat("{0}=\"{1}\",", pair.Key, pair.Value.Replace("\\", "\\\\").Replace("\"", "\\\""));
                    else
                        builder.AppendFormat("{0}={1},", pair.Key, pair.Value);
                }
                // Drops the trailing comma; an empty dictionary would give a length of -1 and
                // throw, but EvaluateChallenge always passes several pairs.
                return builder.ToString(0, builder.Length - 1);
            }

            private static char[] hexDigits = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' };

            public string GenerateResponse(string realm, string nonce, uint nonce_count, string cnonce, string uri, bool client)
            {
                MD5 md5 = MD5.Create();

                MemoryStream data = new MemoryStream();

                string x = String.Format("{0}:{1}:{2}", credential.UserName, realm, credential.Password);
                // A1 begins with the raw 16-byte MD5 of user:realm:password, not its hex form.
                data.Write(md5.ComputeHash(latin1.GetBytes(x)), 0, 16);

                byte[] pad1 = latin1.GetBytes(String.Format(":{0}:{1}", nonce, cnonce));
                data.Write(pad1, 0, pad1.Length);
                // ComputeHash reads from the stream's current position, so the stream is rewound
                // after writing or the hash would cover no data.
                data.Seek(0, SeekOrigin.Begin);
                byte[] a1 = md5.ComputeHash(data);
                

                // With client true, A2 is "AUTHENTICATE:" plus the uri for the response; with
                // false it is ":" plus the uri, the form the server's rspauth uses.
                string a2_data = String.Format("{0}:{1}", client ? "AUTHENTICATE" : String.Empty, uri);
                // Joins hex(A1), the nonce, the count padded to eight digits (1 becomes 00000001),
                // the cnonce, the qop and hex(MD5(A2)); the final MD5 is returned as 32 lowercase
                // hex characters.
                string client_data = String.Format("{0}:{1}:{2:00000000}:{3}:auth:{4}",
                                                   HexString(a1),
                                                   nonce,
                                                   nonce_count,
                                                   cnonce,
                                                   HexString(md5.ComputeHash(latin1.GetBytes(a2_data))));
                return HexString(md5.ComputeHash(latin1.GetBytes(client_data)));
            }

            public string HexString(byte[] inputBuffer)
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in inputBuffer)
                {
                    // High nibble first, so 0x3F becomes "3f".
                    sb.Append(hexDigits[b >> 4]);
                    sb.Append(hexDigits[b & 0xf]);
                }
                return sb.ToString();
            }

            public bool IsComplete
            {
                get { return step == 3; }
            }

            public Stream WrapStream(Stream stream)
            {
                // No integrity or privacy layer is negotiated, so the stream is returned
                // unchanged.
                return stream;
            }

        }

    }
}
