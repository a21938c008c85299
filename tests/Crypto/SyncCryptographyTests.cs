/*
 * Checks the sync key chain. A master key is derived from the password and email, and a login hash
 * and key id come from it. A random user key is protected with the stretched master key, and ECDSA
 * and RSA key pairs are protected with the user key. Each protected key must survive its JSON
 * form. Wrong keys, tampered bytes, mismatched associated data and malformed JSON must all be
 * refused.
 */
using System;
using System.Buffers;
using System.Security.Cryptography;
using System.Text;
using MailClient.Sync.Crypto;
using Org.BouncyCastle.Asn1.X509;
using Xunit;

namespace MailClient.Tests.Crypto
{
    /// <summary>
    /// The master key (PBKDF2 with 800,000 iterations) is derived once for the class; only the
    /// wrong-password test derives a second one.
    /// </summary>
    public class SyncCryptographyTests : IClassFixture<SyncCryptographyTests.Account>
    {
        private const string Email = "user@example.org";
        private readonly Account account;
        private readonly Cryptography cryptography = new Cryptography();

        public SyncCryptographyTests(Account account)
        {
            this.account = account;
        }

        /// <summary>
        /// xUnit creates one Account for the whole class and disposes it after its last test; the
        /// keys are disposed in the reverse order of their creation.
        /// </summary>
        public sealed class Account : IDisposable
        {
            public readonly Secret<char> Password = new Secret<char>("correct horse battery staple".AsSpan());
            public readonly MasterKey MasterKey;
            public readonly StretchedMasterKey StretchedMasterKey;

            public Account()
            {
                Cryptography cryptography = new Cryptography();
                MasterKey = cryptography.GetMasterKey(Password, Email);
                StretchedMasterKey = cryptography.GetStretchedMasterKey(MasterKey);
            }

            public void Dispose()
            {
                StretchedMasterKey.Dispose();
                MasterKey.Dispose();
                Password.Dispose();
            }
        }

        /// <summary>
        /// Gives uppercase hex without separators, as BitConverter.ToString writes it with the
        /// dashes removed; for example, {0x0A, 0xFF} becomes 0AFF.
        /// </summary>
        private static string Hex(byte[] bytes) => BitConverter.ToString(bytes).Replace("-", "");

        [Fact]
        public void TheLoginHashIsOneMorePbkdf2RoundOverTheMasterKey()
        {
            string hash = cryptography.GetMasterPasswordHash(account.Password, account.MasterKey);

            // The server sees only this hash: one PBKDF2-SHA256 round over the master key, salted with the
            // password; the key id is SHA-256 over a fixed prefix and that hash.
            byte[] expected;
            // The master key is the input and the password's UTF-8 bytes are the salt, with one
            // iteration and 32 bytes out, which is 64 hex characters.
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(account.MasterKey.Value.RevealToArray(), Encoding.UTF8.GetBytes(account.Password.RevealToArray()), 1, HashAlgorithmName.SHA256))
                expected = pbkdf2.GetBytes(32);
            Assert.Equal(Hex(expected), hash);
            using (SHA256 sha256 = SHA256.Create())
                Assert.Equal(Hex(sha256.ComputeHash(Encoding.UTF8.GetBytes("em-sync-key-id-v1:" + hash))), cryptography.GetProtectedSymmetricKeyHash(hash.AsSpan()));
            Assert.Equal(32, account.MasterKey.Value.GetLength());
        }

        [Fact]
        public void AUserKeyIsProtectedWithTheMasterKeyAndSurvivesItsJson()
        {
            using UserSymmetricKey userKey = cryptography.CreateNewUserSymmetricKey();
            // The message is encrypted before the key is protected, so decrypting it at the end
            // shows that the recovered key and IV work on data made with the original.
            byte[] message = cryptography.Encrypt(new byte[] { 1, 2, 3 }, userKey);

            string json = new ProtectedSymmetricKeyDto(cryptography.GetProtectedSymmetricKey(userKey, account.StretchedMasterKey)).ToJson();
            ProtectedSymmetricKeyDto dto = ProtectedSymmetricKeyDto.FromJson(json);
            using UserSymmetricKey unprotected = cryptography.DecryptSymmetricKey(dto.ToProtectedSymmetricKey(), account.StretchedMasterKey);

            // A DTO rebuilt from the parsed bytes must equal the parsed one, so DTOs compare by
            // content.
            Assert.Equal(new ProtectedSymmetricKeyDto(dto.EncryptedSymmetricKey), dto);
            Assert.Equal(userKey.Key.RevealToArray(), unprotected.Key.RevealToArray());
            Assert.Equal(userKey.Iv.RevealToArray(), unprotected.Iv.RevealToArray());
            Assert.Equal(new byte[] { 1, 2, 3 }, cryptography.Decrypt(message, unprotected));
        }

        [Fact]
        public void TheWrongPasswordCannotUnprotectTheUserKey()
        {
            using UserSymmetricKey userKey = cryptography.CreateNewUserSymmetricKey();
            ProtectedSymmetricKey protectedKey = cryptography.GetProtectedSymmetricKey(userKey, account.StretchedMasterKey);

            using Secret<char> wrongPassword = new Secret<char>("correct horse battery stapler".AsSpan());
            using MasterKey wrongMasterKey = cryptography.GetMasterKey(wrongPassword, Email);
            using StretchedMasterKey wrongStretched = cryptography.GetStretchedMasterKey(wrongMasterKey);

            // ThrowsAny also accepts subclasses of CryptographicException; the wrong password
            // differs from the right one by a single character.
            Assert.ThrowsAny<CryptographicException>(() => cryptography.DecryptSymmetricKey(protectedKey, wrongStretched));
            // An empty password is refused as an argument.
            Assert.Throws<ArgumentException>(() => cryptography.GetMasterKey(new Secret<char>(ReadOnlySpan<char>.Empty), Email));
        }

        [Fact]
        public void TamperedCiphertextOrAssociatedDataIsRefused()
        {
            using UserSymmetricKey userKey = cryptography.CreateNewUserSymmetricKey();
            byte[] associatedData = { 7 };
            byte[] ciphertext = cryptography.Encrypt(new byte[] { 1, 2, 3 }, userKey, associatedData);
            // The output is 12 bytes plus the plaintext plus the tag: 12 + 3 + AesGcmTagSize.
            Assert.Equal(12 + 3 + Cryptography.AesGcmTagSize, ciphertext.Length);

            // Associated data {8} instead of {7} must fail even though the ciphertext is intact.
            Assert.ThrowsAny<CryptographicException>(() => cryptography.Decrypt(ciphertext, userKey, new byte[] { 8 }));
            // Flipping one bit at index 13 must also make decryption fail.
            ciphertext[13] ^= 1;
            Assert.ThrowsAny<CryptographicException>(() => cryptography.Decrypt(ciphertext, userKey, associatedData));
            // A bare 27-byte buffer is refused with ArgumentException, not with a cryptographic
            // error.
            Assert.Throws<ArgumentException>(() => cryptography.Decrypt(new byte[27], userKey));

            byte[] protectedKey = cryptography.GetProtectedSymmetricKey(userKey, account.StretchedMasterKey).Key.RevealToArray();
            // Flipping a bit in the last byte of the protected user key must stop it from
            // unprotecting.
            protectedKey[protectedKey.Length - 1] ^= 1;
            Assert.ThrowsAny<CryptographicException>(() => cryptography.DecryptSymmetricKey(new ProtectedSymmetricKey(protectedKey), account.StretchedMasterKey));
        }

        [Fact]
        public void AnEcdsaKeyIsProtectedWithTheUserKeyAndSurvivesItsJson()
        {
            using UserSymmetricKey userKey = cryptography.CreateNewUserSymmetricKey();
            using UserAsymmetricKey ecdsaKey = cryptography.CreateNewEcdsaAsymmetricKey();

            string json = new ProtectedAsymmetricKeyDto(cryptography.GetProtectedAsymmetricKey(ecdsaKey, userKey)).ToJson();
            using UserAsymmetricKey unprotected = cryptography.DecryptAsymmetricKey(ProtectedAsymmetricKeyDto.FromJson(json).ToProtectedAsymmetricKey(), userKey);

            Assert.Equal(ecdsaKey.PrivateKey.RevealToArray(), unprotected.PrivateKey.RevealToArray());
            Assert.Equal(ecdsaKey.PublicKey.RevealToArray(), unprotected.PublicKey.RevealToArray());
            // The ECDSA public key parses as an X.509 SubjectPublicKeyInfo; BouncyCastle reads it
            // here so that its algorithm identifier can be checked.
            Assert.Equal("1.2.840.10045.2.1", SubjectPublicKeyInfo.GetInstance(unprotected.PublicKey.RevealToArray()).Algorithm.Algorithm.Id);
        }

        [Fact]
        public void AnRsaKeyOf4096BitsIsCreatedAndProtected()
        {
            using UserSymmetricKey userKey = cryptography.CreateNewUserSymmetricKey();
            using UserAsymmetricKey rsaKey = cryptography.CreateNewUserAsymmetricKey();

            // The RSA public key parses as a bare PKCS#1 RSAPublicKey, unlike the ECDSA key, and
            // its modulus must be 4096 bits long.
            Assert.Equal(4096, RsaPublicKeyStructure.GetInstance(rsaKey.PublicKey.RevealToArray()).Modulus.BitLength);
            ProtectedAsymmetricKey protectedKey = cryptography.GetProtectedAsymmetricKey(rsaKey, userKey);
            using UserAsymmetricKey unprotected = cryptography.DecryptAsymmetricKey(protectedKey, userKey);
            Assert.Equal(rsaKey.PrivateKey.RevealToArray(), unprotected.PrivateKey.RevealToArray());
        }

        [Fact]
        public void AProtectedKeyWithASwappedPublicKeyIsRefused()
        {
            using UserSymmetricKey userKey = cryptography.CreateNewUserSymmetricKey();
            using UserAsymmetricKey ecdsaKey = cryptography.CreateNewEcdsaAsymmetricKey();
            using UserAsymmetricKey otherKey = cryptography.CreateNewEcdsaAsymmetricKey();
            ProtectedAsymmetricKey protectedKey = cryptography.GetProtectedAsymmetricKey(ecdsaKey, userKey);

            // Keeps the encrypted private key but pairs it with the public key of a different key
            // pair.
            ProtectedAsymmetricKey swapped = new ProtectedAsymmetricKey(protectedKey.EncryptedAsymmetricKey.RevealToArray(), otherKey.PublicKey.RevealToArray());

            // Throws demands exactly CryptographicException, not a subclass of it.
            Assert.Throws<CryptographicException>(() => cryptography.DecryptAsymmetricKey(swapped, userKey));
        }

        [Theory]
        [InlineData("{\"Version\":2,\"EncryptedSymmetricKey\":\"AAAA\"}")]
        [InlineData("{\"Version\":1}")]
        [InlineData("{\"Version\":1,\"EncryptedSymmetricKey\":\" \"}")]
        [InlineData("null")]
        [InlineData("{")]
        public void MalformedProtectedKeyJsonIsRefused(string json)
        {
            // An unknown version 2, a missing or blank key, the JSON literal null and truncated
            // JSON must each throw ArgumentException.
            Assert.Throws<ArgumentException>(() => ProtectedSymmetricKeyDto.FromJson(json));
        }
    }
}
