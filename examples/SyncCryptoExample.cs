/*
 * Runs the sync key chain once: a master key from a password and an e-mail address, the login hash
 * and key id from that, then a new user key wrapped under the stretched master key and a new ECDSA
 * key wrapped under the user key. Both wrapped keys pass through their JSON form and are unwrapped
 * in the same order. The user key comes back first because it is needed to unwrap the ECDSA key.
 * The using declarations dispose every key and the password when Run ends.
 */
using System;
using System.Buffers;
using MailClient.Sync.Crypto;

namespace Examples
{
    /// <summary>
    /// Derives the master key from a password and e-mail, creates the user's keys, protects
    /// them for the server and unprotects them again.
    /// </summary>
    internal static class SyncCryptoExample
    {
        public static void Run()
        {
            Cryptography cryptography = new Cryptography();
            using Secret<char> password = new Secret<char>("correct horse battery staple".AsSpan());
            using MasterKey masterKey = cryptography.GetMasterKey(password, "user@example.org");
            string passwordHash = cryptography.GetMasterPasswordHash(password, masterKey);
            Console.WriteLine("login hash: " + passwordHash);
            // The key id is derived from the login hash string, not from the key itself.
            Console.WriteLine("key id:     " + cryptography.GetProtectedSymmetricKeyHash(passwordHash.AsSpan()));

            using StretchedMasterKey stretched = cryptography.GetStretchedMasterKey(masterKey);
            using UserSymmetricKey userKey = cryptography.CreateNewUserSymmetricKey();
            using UserAsymmetricKey ecdsaKey = cryptography.CreateNewEcdsaAsymmetricKey();
            ProtectedSymmetricKeyDto protectedKey = new ProtectedSymmetricKeyDto(cryptography.GetProtectedSymmetricKey(userKey, stretched));
            // The ECDSA key is wrapped under the user key, not the master key, so recovering it
            // needs the user key.
            ProtectedAsymmetricKeyDto protectedEcdsaKey = new ProtectedAsymmetricKeyDto(cryptography.GetProtectedAsymmetricKey(ecdsaKey, userKey));
            Console.WriteLine("protected symmetric key:  " + protectedKey.ToJson());
            // Substring needs the JSON to be at least 80 characters long; only its start is
            // printed.
            Console.WriteLine("protected asymmetric key: " + protectedEcdsaKey.ToJson().Substring(0, 80) + "...");

            using UserSymmetricKey unprotectedKey = cryptography.DecryptSymmetricKey(ProtectedSymmetricKeyDto.FromJson(protectedKey.ToJson()).ToProtectedSymmetricKey(), stretched);
            using UserAsymmetricKey unprotectedEcdsaKey = cryptography.DecryptAsymmetricKey(ProtectedAsymmetricKeyDto.FromJson(protectedEcdsaKey.ToJson()).ToProtectedAsymmetricKey(), unprotectedKey);
            // Encrypts with the original user key and decrypts with the one recovered from JSON,
            // so 01-02-03 is printed only if the round trip kept the key intact.
            byte[] message = cryptography.Encrypt(new byte[] { 1, 2, 3 }, userKey);
            Console.WriteLine("user key unprotected, decrypts: " + BitConverter.ToString(cryptography.Decrypt(message, unprotectedKey)));
            Console.WriteLine("ECDSA key unprotected, public key bytes: " + unprotectedEcdsaKey.PublicKey.GetLength());
        }
    }
}
