/*
 * Runs the client side of the SASL OTP exchange in two calls to EvaluateChallenge. The first, with
 * an empty challenge, sends the user name. The second parses an "otp-md5" or "otp-sha1" challenge
 * and derives a 64-bit one-time password from the seed and the credential's password, returning it
 * as "hex:" plus 16 hex digits. Two flags track progress, and a third call throws.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace Sasl.Mechanisms {
    public sealed class Otp : ISaslMechanism {
        public string Name { get { return "OTP"; } }

        public Otp() { }

        public ISaslClient CreateClient(IClientCredential credential, string serviceType) {
            return new Client(credential);
        }
        public ISaslServer CreateServer(IServerAuthorizer authorizer) {
            throw new NotSupportedException();
        }

        class Client : ISaslClient {
            IClientCredential credential;
            bool sentUsername;
            bool sentHash;
            static Encoding encoding = Encoding.GetEncoding("iso-8859-1");

            public Client(IClientCredential credential) {
                this.credential = credential;
            }

            #region ISaslClient Members

            public bool HasInitialResponse {
                get { return true; }
            }

            public byte[] EvaluateChallenge(byte[] challenge) {
                if(!sentUsername) {
                    if(challenge.Length != 0) {
                        throw new SaslException(MailClient.Resources.SASL.Mechanisms.NoChallengeWasExpected);
                    }
                    sentUsername = true;
                    // The leading NUL leaves the authorization identity empty, e.g. user "bob" is
                    // sent as bytes 00 62 6F 62.
                    return Encoding.UTF8.GetBytes("\0" + credential.UserName);
                } else if(!sentHash) {
                    // The challenge is split on single spaces and needs at least the hash name,
                    // sequence and seed, while extra fields are ignored; e.g. "otp-md5 499 ke1234
                    // ext" gives sequence 499 and seed ke1234.
                    string []challengeParameters = Encoding.ASCII.GetString(challenge).Split(' ');
                    if(challengeParameters.Length < 3) {
                        throw new SaslException(MailClient.Resources.SASL.Mechanisms.InvalidChallengeString);
                    }

                    HashAlgorithm hashAlgorithm;

                    if (challengeParameters[0] == "otp-md5")
                    {
                        hashAlgorithm = MD5.Create();
                    }
                    else if (challengeParameters[0] == "otp-sha1")
                    {
                        hashAlgorithm = SHA1.Create();
                    }
                    else
                    {
                        throw new SaslException(MailClient.Resources.SASL.Mechanisms.UnsupportedHashEncountered);
                    }

                    uint sequence;
                    string seed;

                    if(!uint.TryParse(challengeParameters[1], out sequence)) {
                        throw new SaslException(MailClient.Resources.SASL.Mechanisms.UnableToParseSequence);
                    }

                    seed = challengeParameters[2].ToLower();

                    // The lowercased seed goes in front of the password for the first hash.
                    byte []hash = hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(seed + credential.Password));

                    // Folds the digest to 8 bytes by XORing each byte from index 8 on into
                    // position i % 8; a 20-byte SHA-1 digest puts bytes 8–15 on 0–7, then 16–19 on
                    // 0–3.
                    for(int i = 8; i < hash.Length; i++) {
                        hash[i % 8] ^= hash[i];
                    }

                    // For SHA-1 the 8 bytes are reversed within each 4-byte group: the index
                    // formula maps 0,1,2,3 to 3,2,1,0 and 4,5,6,7 to 7,6,5,4.
                    if (hashAlgorithm is SHA1)
                    {
                        byte[] newHash = new byte[8];
                        for (int i = 0; i < 8; i++)
                        {
                            newHash[i] = hash[(i & ~3) + (3 - (i & 3))];
                        }
                        hash = newHash;
                    }


                    // Rehashes the 8-byte value sequence more times, folding and reordering after
                    // each round as above; a sequence of 0 skips the loop and sends the first
                    // folded value.
                    while(sequence-- > 0) {
                        hash = hashAlgorithm.ComputeHash(hash, 0, 8);
                        for(int i = 8; i < hash.Length; i++) {
                            hash[i % 8] ^= hash[i];
                        }

                        if (hashAlgorithm is SHA1)
                        {
                            byte[] newHash = new byte[8];
                            for (int i = 0; i < 8; i++)
                            {
                                newHash[i] = hash[(i & ~3) + (3 - (i & 3))];
                            }
                            hash = newHash;
                        }
                    }

                    // Each byte becomes two lowercase hex digits, high nibble first, so 0x3A gives
                    // "3a".
                    StringBuilder responseString = new StringBuilder("hex:");
                    char []trans = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' };
                    for(int i = 0; i < 8; i++) {
                        responseString.Append(trans[hash[i] >> 4]);
                        responseString.Append(trans[hash[i] & 0xf]);
                    }

                    sentHash = true;

                    return Encoding.ASCII.GetBytes(responseString.ToString());
                } else {
                    throw new SaslException(MailClient.Resources.SASL.Mechanisms.InvalidState);
                }
            }

            public bool IsComplete {
                get { return sentHash; }
            }

            #endregion

            #region IDecoratable Members

            public System.IO.Stream WrapStream(System.IO.Stream stream) {
                return stream;
            }

            #endregion
        }
    }
}
