/*
 * Tests a licence token scheme end to end with keys generated for the test class. A shared fixture
 * creates two 1024-bit RSA keys, one for signing and one for encryption, and a P-256 ECDSA key.
 * From these it builds an issuer that holds the private keys, and a client that holds the public
 * signing key, the private encryption key and the public ECDSA key. The tests make tokens in the
 * legacy, V1 and V2 formats and check that the client accepts each one and reports its format.
 * They also check that altered tokens, tokens from other keys and unsuitable keys are refused.
 * ECDSA keys are passed as PEM text built from DER exports.
 */
using System;
using System.Security.Cryptography;
using Licensing.Encryption;
using Xunit;

namespace MailClient.Tests.Licensing
{
    /// <summary>
    /// Every key is made at run time: RSA keys for the V0/V1 formats and P-256 ECDSA keys for V2.
    /// </summary>
    public class LicenceTokenTests : IClassFixture<LicenceTokenTests.Keys>
    {
        private const string Licence = "<license><name>Test User</name><seats>1</seats></license>";
        private readonly Keys keys;

        public LicenceTokenTests(Keys keys)
        {
            this.keys = keys;
        }

        /// <summary>
        /// Because of IClassFixture, xUnit creates one Keys instance for the class and disposes it
        /// after the last test, so keys are generated once and every test uses the same ones.
        /// </summary>
        public sealed class Keys : IDisposable
        {
            public readonly RSACryptoServiceProvider Sign = new RSACryptoServiceProvider(1024);
            public readonly RSACryptoServiceProvider Encrypt = new RSACryptoServiceProvider(1024);
            public readonly BouncyCastleECDsa Ecdsa = new BouncyCastleECDsa { KeySize = 256 };

            /// <summary>
            /// Optional keys replace the shared signing and ECDSA keys, which builds an issuer
            /// whose tokens the client must reject. The encryption key is always the shared one.
            /// </summary>
            public EncryptionAndSigningService Issuer(RSA sign = null, ECDsa ecdsa = null) =>
                new EncryptionAndSigningService((sign ?? Sign).ToXmlString(true), Encrypt.ToXmlString(true), PrivatePem(ecdsa ?? Ecdsa));

            /// <summary>
            /// The client gets only the public half of the signing and ECDSA keys but the full
            /// encryption key, so it can verify signatures and also decrypt.
            /// </summary>
            public DecryptAndVerify Client() =>
                new DecryptAndVerify(Sign.ToXmlString(false), Encrypt.ToXmlString(true), PublicPem(Ecdsa));

            public void Dispose()
            {
                Sign.Dispose();
                Encrypt.Dispose();
                Ecdsa.Dispose();
            }
        }

        private static string PrivatePem(ECDsa key) => Pem("PRIVATE KEY", key.ExportPkcs8PrivateKey());

        private static string PublicPem(ECDsa key) => Pem("PUBLIC KEY", key.ExportSubjectPublicKeyInfo());

        /// <summary>
        /// InsertLineBreaks wraps the Base64 body every 76 characters between the BEGIN and END
        /// lines.
        /// </summary>
        private static string Pem(string label, byte[] der) =>
            "-----BEGIN " + label + "-----\n" + Convert.ToBase64String(der, Base64FormattingOptions.InsertLineBreaks) + "\n-----END " + label + "-----\n";

        [Fact]
        public void TokensOfEachFormatVerifyAndDecode()
        {
            using EncryptionAndSigningService issuer = keys.Issuer();
            using DecryptAndVerify client = keys.Client();

            (string Token, LicenseFormatVersion Version)[] tokens =
            {
                (issuer.EncryptAndSignStringForStorage(Licence), LicenseFormatVersion.Legacy),
                (issuer.EncryptAndSignStringV1(Licence), LicenseFormatVersion.Encrypted),
                (issuer.EncodeAndSignStringV2(Licence), LicenseFormatVersion.EcdsaSigned),
            };
            foreach ((string token, LicenseFormatVersion version) in tokens)
            {
                // The format name is the failure message, so a failed check shows which token did
                // not verify.
                Assert.True(client.TryVerifyAndDecode(token, out string text, out LicenseFormatVersion detected), version.ToString());
                Assert.Equal(Licence, text);
                Assert.Equal(version, detected);
            }
        }

        [Fact]
        public void AChangedTokenIsRefused()
        {
            using EncryptionAndSigningService issuer = keys.Issuer();
            using DecryptAndVerify client = keys.Client();

            // The first and third parts of one V2 token are joined with the middle part of a token
            // for a different seat count, and the client must refuse the result.
            string[] signed = issuer.EncodeAndSignStringV2(Licence).Split('.');
            string[] other = issuer.EncodeAndSignStringV2(Licence.Replace("<seats>1", "<seats>9")).Split('.');
            Assert.False(client.TryVerifyAndDecode(signed[0] + "." + other[1] + "." + signed[2], out _));

            byte[] v1 = Convert.FromBase64String(issuer.EncryptAndSignStringV1(Licence));
            // Flipping the lowest bit of the middle byte of the decoded V1 token, for example byte
            // 128 of 256, must make verification fail.
            v1[v1.Length / 2] ^= 1;
            Assert.False(client.TryVerifyAndDecode(Convert.ToBase64String(v1), out _));

            // Text that matches no known format is refused with false rather than an exception.
            Assert.False(client.TryVerifyAndDecode("not a licence", out _));
        }

        [Fact]
        public void ATokenSignedWithAnotherKeyIsRefused()
        {
            using RSACryptoServiceProvider otherSign = new RSACryptoServiceProvider(1024);
            using BouncyCastleECDsa otherEcdsa = new BouncyCastleECDsa { KeySize = 256 };
            using EncryptionAndSigningService forger = keys.Issuer(otherSign, otherEcdsa);
            using DecryptAndVerify client = keys.Client();

            // Each of the three formats must check its signature against the client's keys, so a
            // well-formed token made with other keys fails.
            Assert.False(client.TryVerifyAndDecode(forger.EncryptAndSignStringForStorage(Licence), out _));
            Assert.False(client.TryVerifyAndDecode(forger.EncryptAndSignStringV1(Licence), out _));
            Assert.False(client.TryVerifyAndDecode(forger.EncodeAndSignStringV2(Licence), out _));
        }

        [Fact]
        public void OnlyP256KeysAreAcceptedAndTheIssuerNeedsThePrivateKey()
        {
            using BouncyCastleECDsa p384 = new BouncyCastleECDsa { KeySize = 384 };

            // The client constructor rejects a public key on a 384-bit curve with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => new DecryptAndVerify(PublicPem(p384)));
            // The issuer also throws when it is given the public ECDSA PEM where it needs the
            // private key.
            Assert.Throws<ArgumentException>(() => new EncryptionAndSigningService(keys.Sign.ToXmlString(true), keys.Encrypt.ToXmlString(true), PublicPem(keys.Ecdsa)));
        }
    }
}
