using System;
using System.Security.Cryptography;
using Licensing.Encryption;

namespace Examples
{
    /// <summary>
    /// Issues a licence token in each format with keys made here and now, and verifies it the
    /// way the client does. No key is stored anywhere.
    /// </summary>
    internal static class LicensingExample
    {
        public static void Run()
        {
            using RSACryptoServiceProvider signKey = new RSACryptoServiceProvider(1024);
            using RSACryptoServiceProvider encryptKey = new RSACryptoServiceProvider(1024);
            using BouncyCastleECDsa ecdsaKey = new BouncyCastleECDsa { KeySize = 256 };
            string privatePem = ToPem("PRIVATE KEY", ecdsaKey.ExportPkcs8PrivateKey());
            string publicPem = ToPem("PUBLIC KEY", ecdsaKey.ExportSubjectPublicKeyInfo());

            string licence = "<license><name>Example User</name><expires>2030-01-01</expires></license>";
            using EncryptionAndSigningService issuer = new EncryptionAndSigningService(signKey.ToXmlString(true), encryptKey.ToXmlString(true), privatePem);
            using DecryptAndVerify client = new DecryptAndVerify(signKey.ToXmlString(false), encryptKey.ToXmlString(true), publicPem);
            foreach (string token in new[] { issuer.EncryptAndSignStringForStorage(licence), issuer.EncryptAndSignStringV1(licence), issuer.EncodeAndSignStringV2(licence) })
            {
                bool valid = client.TryVerifyAndDecode(token, out string text, out LicenseFormatVersion version);
                Console.WriteLine($"{version}: valid={valid} {text}");
            }

            // The payload of one licence under the signature of another, and a licence signed with a
            // key the client does not know: both are refused.
            string[] signedParts = issuer.EncodeAndSignStringV2(licence).Split('.');
            string[] otherParts = issuer.EncodeAndSignStringV2(licence.Replace("2030", "2099")).Split('.');
            Console.WriteLine("changed token accepted: " + client.TryVerifyAndDecode(signedParts[0] + "." + otherParts[1] + "." + signedParts[2], out _));
            using BouncyCastleECDsa otherKey = new BouncyCastleECDsa { KeySize = 256 };
            using EncryptionAndSigningService otherIssuer = new EncryptionAndSigningService(signKey.ToXmlString(true), encryptKey.ToXmlString(true), ToPem("PRIVATE KEY", otherKey.ExportPkcs8PrivateKey()));
            Console.WriteLine("token of another key accepted: " + client.TryVerifyAndDecode(otherIssuer.EncodeAndSignStringV2(licence), out _));
        }

        private static string ToPem(string label, byte[] der)
        {
            return "-----BEGIN " + label + "-----\n" + Convert.ToBase64String(der, Base64FormattingOptions.InsertLineBreaks) + "\n-----END " + label + "-----\n";
        }
    }
}
