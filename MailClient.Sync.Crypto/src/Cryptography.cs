/*
 * Derives and wraps the keys of a sync account, and seals data with AES-GCM. A master password and
 * e-mail go through PBKDF2 to make a master key, which HKDF stretches to 64 bytes. The same
 * password and master key also give a hex password hash, which a second SHA-256 step turns into
 * another hex string. The stretched key seals the serialized user symmetric key, and that user key
 * seals a serialized RSA or ECDSA key pair, whose public key is stored beside it unencrypted. Each
 * sealed blob is nonce, ciphertext and tag, and scratch buffers are wiped in finally blocks.
 */
using System;
using System.Buffers;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

namespace MailClient.Sync.Crypto
{
	public class Cryptography
	{
		/// <summary>
		/// Fixed UTF-8 strings used as HKDF info and as AES-GCM associated data. Changing any byte
		/// changes the stretched key or fails GCM authentication, so every blob made with the old
		/// value can no longer be opened.
		/// </summary>
		private static readonly byte[] MasterKeyExpansionAd = Encoding.UTF8.GetBytes("eM-Sync-KeyExpansion-AES256-HMACSHA256");
		private static readonly byte[] ProtectedMasterKeyAd = Encoding.UTF8.GetBytes("eM-Sync-ProtectedMasterKey");
		private static readonly byte[] EncryptedRsaPrivateKeyAd = Encoding.UTF8.GetBytes("eM-Sync-EncryptedRsaPrivateKey");

		private const Int32 AesGcmKeySize = 32; // "recommended" key size instead of getting from settings
		private const Int32 AesGcmNonceSize = 12; // "recommended" nonce size instead of getting from settings
		public const int AesGcmTagSize = 16; // "recommended" tag size instead of getting from settings
		/// <summary>
		/// Checked before the UTF-8 bytes are placed on the stack, so each stackalloc of password
		/// data stays within about 1 KB plus the short prefix.
		/// </summary>
		public const int MaxPasswordBytes = 1024;
		public const int MaxPasswordHashBytes = 1024;
		/// <summary>
		/// Returns a new array filled by the platform's cryptographic random generator. Here it
		/// supplies the per-message nonces.
		/// </summary>
		private static Byte[] GenerateRandomBytes(int size)
		{
			Byte[] bytes = new Byte[size];
			RandomNumberGenerator.Fill(bytes);
			return bytes;
		}
		/// <summary>
		/// Split keys use their AesGcm member and other keys use Key. DecryptWithAesGcm makes the
		/// same choice, so a blob opens only with the member that sealed it.
		/// </summary>
		public Byte[] EncryptWithAesGcm(ReadOnlySpan<Byte> data, UserSymmetricKey key, byte[]? associatedData = null)
		{
			if (key is AesGcmUserSymmetricKey splitKey)
			{
				return EncryptWithAesGcm(data, splitKey.AesGcm, associatedData);
			}
			return EncryptWithAesGcm(data, key.Key, associatedData);
		}
		/// <summary>
		/// The AesGcm instance leaves the RevealAndUse callback through the StrongBox state
		/// argument, so the lambda captures nothing and the raw key span stays inside the callback.
		/// </summary>
		private Byte[] EncryptWithAesGcm(ReadOnlySpan<Byte> data, Secret<Byte> encryptionKey, byte[]? associatedData = null)
		{
			StrongBox<AesGcm?> aesGcmHolder = new ();
			try
			{
				encryptionKey.RevealAndUse(aesGcmHolder, (encryptionKeySpan, state) =>
				{
					state.Value = new AesGcm(encryptionKeySpan, AesGcmTagSize);
				});
				// Reached if RevealAndUse returned without running the callback, leaving no cipher
				// to use.
				if (aesGcmHolder.Value == null)
				{
					throw new InvalidOperationException("Failed to get encryption key.");
				}
				return EncryptWithAesGcm(data, aesGcmHolder.Value, associatedData);
			}
			finally
			{
				// Runs on success and on failure, so the key-holding AesGcm is always disposed
				// once it has been created.
				aesGcmHolder.Value?.Dispose();
			}
		}
		private static Byte[] EncryptWithAesGcm(ReadOnlySpan<Byte> data, AesGcm aes, byte[]? associatedData = null)
		{
			// A fresh random 12-byte nonce is used on every call. GCM loses its guarantees if a
			// nonce repeats under one key.
			Byte[] nonce = GenerateRandomBytes(AesGcmNonceSize);
			Byte[] ciphertext = new Byte[data.Length];
			Byte[] tag = new Byte[AesGcmTagSize];

			aes.Encrypt(nonce, data, ciphertext, tag, associatedData);

			// Ciphertext Structure: [ Nonce (12) | Ciphertext (?) | Tag (16) ]
			Byte[] combined = new Byte[nonce.Length + ciphertext.Length + tag.Length];
			// GCM ciphertext is exactly as long as the plaintext. For example, 100 plaintext bytes
			// give a 128-byte result: bytes 0–11 are the nonce, 12–111 the ciphertext and 112–127
			// the tag.
			Buffer.BlockCopy(nonce, 0, combined, 0, nonce.Length);
			Buffer.BlockCopy(ciphertext, 0, combined, nonce.Length, ciphertext.Length);
			Buffer.BlockCopy(tag, 0, combined, nonce.Length + ciphertext.Length, tag.Length);

			return combined;
		}

		/// <summary>
		/// Picks the key member by the same rule as EncryptWithAesGcm.
		/// </summary>
		public Byte[] DecryptWithAesGcm(ReadOnlySpan<Byte> data, UserSymmetricKey key, byte[]? associatedData = null)
		{
			if (key is AesGcmUserSymmetricKey splitKey)
			{
				return DecryptWithAesGcm(data, splitKey.AesGcm, associatedData);
			}
			return DecryptWithAesGcm(data, key.Key, associatedData);
		}
		/// <summary>
		/// Builds a temporary AesGcm from the revealed key in the same way as the encrypt path, and
		/// disposes it in the finally block.
		/// </summary>
		private Byte[] DecryptWithAesGcm(ReadOnlySpan<Byte> data, Secret<Byte> key, byte[]? associatedData = null)
		{
			StrongBox<AesGcm?> aesGcmHolder = new ();
			try
			{
				key.RevealAndUse(aesGcmHolder, (encryptionKeySpan, state) =>
				{
					state.Value = new AesGcm(encryptionKeySpan, AesGcmTagSize);
				});
				if (aesGcmHolder.Value == null)
				{
					throw new InvalidOperationException("Failed to get decryption key.");
				}
				return DecryptWithAesGcm(data, aesGcmHolder.Value, associatedData);
			}
			finally
			{
				aesGcmHolder.Value?.Dispose();
			}
		}
		/// <summary>
		/// Input shorter than 28 bytes is rejected, and exactly 28 bytes decrypts to empty
		/// plaintext. For example, a 128-byte blob gives cipherLen = 128 − 12 − 16 = 100.
		/// </summary>
		private static Byte[] DecryptWithAesGcm(ReadOnlySpan<Byte> data, AesGcm aes, byte[]? associatedData = null)
		{
			// Extract Nonce, Tag and Ciphertext from memory
			if (data.Length < AesGcmNonceSize + AesGcmTagSize)
			{
				throw new ArgumentException("Ciphertext too short to contain nonce and tag.", nameof(data));
			}

			Byte[] nonce = new Byte[AesGcmNonceSize];
			data.Slice(0, AesGcmNonceSize).CopyTo(nonce);

			Byte[] tag = new Byte[AesGcmTagSize];
			Int32 cipherLen = data.Length - AesGcmNonceSize - AesGcmTagSize;
			Byte[] cipherText = new Byte[cipherLen];
			data.Slice(AesGcmNonceSize, cipherLen).CopyTo(cipherText);

			data.Slice(AesGcmNonceSize + cipherLen, AesGcmTagSize).CopyTo(tag);

			// Execute Decryption
			Byte[] plaintext = new Byte[cipherLen];
			// Throws a CryptographicException when the tag does not match the key, nonce,
			// ciphertext or associated data. A wrong key or any altered byte therefore never
			// returns plaintext.
			aes.Decrypt(nonce, cipherText, tag, plaintext, associatedData);
			return plaintext;
		}

		/// <summary>
		/// Thin wrappers over the AES-GCM path, giving the same blob layout and the same
		/// exceptions.
		/// </summary>
		public Byte[] Encrypt(ReadOnlySpan<Byte> data, UserSymmetricKey key, byte[]? associatedData = null)
		{
			return this.EncryptWithAesGcm(data, key, associatedData);
		}
		public Byte[] Decrypt(ReadOnlySpan<Byte> data, UserSymmetricKey key, byte[]? associatedData = null)
		{
			return this.DecryptWithAesGcm(data, key, associatedData);
		}

		/// <summary>
		/// HKDF-Extract with a null salt and then Expand with MasterKeyExpansionAd as info. This
		/// turns the 32-byte master key into 64 bytes.
		/// </summary>
		public StretchedMasterKey GetStretchedMasterKey(MasterKey masterKey)
		{
			Byte[] masterKeyBytes = masterKey.Value.RevealToArray();
			Byte[] prk = Array.Empty<Byte>();
			Byte[] stretchedBytes = Array.Empty<Byte>();
			try
			{
				prk = HKDF.Extract(HashAlgorithmName.SHA256, masterKeyBytes, null);
				stretchedBytes = HKDF.Expand(HashAlgorithmName.SHA256, prk, 64, MasterKeyExpansionAd);
				return new StretchedMasterKey(stretchedBytes);
			}
			finally
			{
				// The finally block wipes stretchedBytes after the constructor returns, so
				// StretchedMasterKey must keep its own copy of the bytes.
				CryptographicOperations.ZeroMemory(masterKeyBytes);
				CryptographicOperations.ZeroMemory(prk);
				CryptographicOperations.ZeroMemory(stretchedBytes);
			}
		}

		/// <summary>
		/// Rejects a null password, an empty or whitespace e-mail, and an empty password. It then
		/// derives the key inside RevealAndUse, so the characters exist only as a span.
		/// </summary>
		public MasterKey GetMasterKey(Secret<Char> masterPassword, String email)
		{
			ArgumentNullException.ThrowIfNull(masterPassword, nameof(masterPassword));
			ArgumentException.ThrowIfNullOrWhiteSpace(email, nameof(email));
			if (masterPassword.GetLength() == 0)
			{
				throw new ArgumentException("Master password cannot be empty.", nameof(masterPassword));
			}
			StrongBox<MasterKey?> masterKeyHolder = new ();
			masterPassword.RevealAndUse(masterKeyHolder, (masterPasswordSpan, state) =>
			{
				state.Value = GetMasterKey(masterPasswordSpan, email);
			});
			if (masterKeyHolder.Value == null)
			{
				throw new InvalidOperationException("Failed to get master password.");
			}
			return masterKeyHolder.Value;
		}
		// Returns PBKDF2 key derivation from master password and email (username) as salt
		public MasterKey GetMasterKey(ReadOnlySpan<Char> masterPassword, String email)
		{
			// The e-mail is used unchanged as the salt. "A@x" and "a@x" therefore give different
			// master keys, and callers must pass the same form each time.
			Byte[] saltBytes = Encoding.UTF8.GetBytes(email);
			Byte[] keyBytes = Array.Empty<Byte>();
			try
			{
				// Note: Currently using heavy-weight PBKDF2 of 800000 iterations (same as Bitwarden Web Vault as of 2026-03-15).
				keyBytes = Rfc2898DeriveBytes.Pbkdf2(masterPassword, saltBytes, 800000, HashAlgorithmName.SHA256, AesGcmKeySize);
				return new MasterKey(keyBytes);
			}
			finally
			{
				CryptographicOperations.ZeroMemory(saltBytes);
				CryptographicOperations.ZeroMemory(keyBytes);
			}
		}

		/// <summary>
		/// Validates its inputs and then runs the span overload inside RevealAndUse, passing the
		/// hex string out through the StrongBox.
		/// </summary>
		public String GetMasterPasswordHash(Secret<Char> masterPassword, MasterKey masterKey)
		{
			ArgumentNullException.ThrowIfNull(masterPassword, nameof(masterPassword));
			ArgumentNullException.ThrowIfNull(masterKey, nameof(masterKey));
			if (masterPassword.GetLength() == 0)
			{
				throw new ArgumentException("Master password cannot be empty.", nameof(masterPassword));
			}
			StrongBox<String?> hashHolder = new ();
			masterPassword.RevealAndUse(hashHolder, (masterPasswordSpan, state) =>
			{
				state.Value = GetMasterPasswordHash(masterPasswordSpan, masterKey);
			});
			if (hashHolder.Value == null)
			{
				throw new InvalidOperationException("Failed to get master password.");
			}
			return hashHolder.Value;
		}

		/// <returns>Hexadecimal string</returns>
		public String GetMasterPasswordHash(ReadOnlySpan<Char> masterPassword, MasterKey masterKey)
		{
			// GetByteCount gives the exact UTF-8 length, so the stack buffer below is filled
			// completely. Passwords over 1024 bytes are refused before any stackalloc.
			Int32 passwordBytesMaxLength = Encoding.UTF8.GetByteCount(masterPassword);
			if (passwordBytesMaxLength > MaxPasswordBytes)
			{
				throw new ArgumentException($"Master password is too long, limit is {MaxPasswordBytes} bytes.", nameof(masterPassword));
			}
			Span<Byte> masterPasswordBytesSpan = stackalloc Byte[passwordBytesMaxLength];
			Encoding.UTF8.GetBytes(masterPassword, masterPasswordBytesSpan);
			Span<Byte> masterKeyBytesSpan = stackalloc Byte[masterKey.Value.GetLength()];
			// The hash is PBKDF2 with the roles swapped: the master key acts as the password and
			// the master password's bytes act as the salt. It yields 32 bytes, shown as 64
			// uppercase hex characters.
			Byte[] masterPostKeyBytes = Array.Empty<Byte>();
			try
			{
				// A short read would leave zero bytes at the end of the key buffer and give a
				// different hash, so anything less than the full length throws.
				if (masterKey.Value.RevealInto(masterKeyBytesSpan) != masterKeyBytesSpan.Length)
				{
					throw new InvalidOperationException("Failed to read master key.");
				}
				// Note: Currently using just-a-bit-more-than-lightweight PBKDF2 with 1 iteration (same as Bitwarden Web Vault as of 2026-03-15).
				masterPostKeyBytes = Rfc2898DeriveBytes.Pbkdf2(masterKeyBytesSpan, masterPasswordBytesSpan, 1, HashAlgorithmName.SHA256, AesGcmKeySize);
				// ASP.Net Identity accepts Hex/UTF-8 case-insensitively
				return Convert.ToHexString(masterPostKeyBytes);
			}
			finally
			{
				CryptographicOperations.ZeroMemory(masterPostKeyBytes);
				CryptographicOperations.ZeroMemory(masterPasswordBytesSpan);
				CryptographicOperations.ZeroMemory(masterKeyBytesSpan);
			}
		}

		/// <returns>Hexadecimal string</returns>
		public String GetProtectedSymmetricKeyHash(ReadOnlySpan<Char> masterPasswordHash)
		{
			// Limits the stack buffer to 1024 bytes plus the prefix.
			Int32 hashMaxByteCount = Encoding.UTF8.GetByteCount(masterPasswordHash);
			if (hashMaxByteCount > MaxPasswordHashBytes)
			{
				throw new ArgumentException($"Master password hash must have maximally {MaxPasswordHashBytes} bytes.", nameof(masterPasswordHash));
			}
			// The prefix is 18 UTF-8 bytes. A 64-character hex hash therefore gives an 82-byte
			// input: prefix first, then the hash text.
			Byte[] prefix = Encoding.UTF8.GetBytes("em-sync-key-id-v1:");
			Span<Byte> inputSpan = stackalloc Byte[hashMaxByteCount + prefix.Length];
			Encoding.UTF8.GetBytes("em-sync-key-id-v1:", inputSpan);
			Encoding.UTF8.GetBytes(masterPasswordHash, inputSpan[prefix.Length..]);
			// The hash text is hashed as given, so uppercase and lowercase forms of the same hash
			// give different results.
			Byte[] hashBytes = SHA256.HashData(inputSpan);
			try
			{
				// ASP.Net Identity accepts Hex/UTF-8 case-insensitively
				return Convert.ToHexString(hashBytes);
			}
			finally
			{
				CryptographicOperations.ZeroMemory(inputSpan);
				CryptographicOperations.ZeroMemory(hashBytes);
			}
		}

		/// <summary>
		/// Serializes the user key on the stack and seals it with the stretched key's EncryptionKey
		/// under ProtectedMasterKeyAd. The associated data stops this blob from opening as an
		/// asymmetric-key blob, and the stack copy is wiped afterwards.
		/// </summary>
		public ProtectedSymmetricKey GetProtectedSymmetricKey(UserSymmetricKey key, StretchedMasterKey stretchedMasterKey)
		{
			Span<Byte> keySerialBytes = stackalloc Byte[SymmetricKeySerializer.GetSerializedKeyLength(key)];
			SymmetricKeySerializer.Serialize(key, keySerialBytes);
			try
			{
				Byte[] encryptedKey = this.EncryptWithAesGcm(keySerialBytes, stretchedMasterKey.EncryptionKey, ProtectedMasterKeyAd);
				// Note: current version has empty MasterKeyHMAC, we just seperated the wireformats to have place for that in the future.
				Byte[] masterKeyHMAC = Array.Empty<Byte>();
				return new ProtectedSymmetricKey(encryptedKey, masterKeyHMAC);
			}
			finally
			{
				CryptographicOperations.ZeroMemory(keySerialBytes);
			}
		}
		/// <summary>
		/// Reverses GetProtectedSymmetricKey with the same key and associated data, then wipes both
		/// the encrypted copy and the decrypted serial bytes.
		/// </summary>
		public UserSymmetricKey DecryptSymmetricKey(ProtectedSymmetricKey protectedSymmetricKey, StretchedMasterKey stretchedMasterKey)
		{
			Byte[] encryptedKey = protectedSymmetricKey.Key.RevealToArray();
			Byte[] key = Array.Empty<Byte>();
			try
			{
				key = this.DecryptWithAesGcm(encryptedKey, stretchedMasterKey.EncryptionKey, ProtectedMasterKeyAd);
				return SymmetricKeySerializer.Deserialize(key);
			}
			finally
			{
				CryptographicOperations.ZeroMemory(key);
				CryptographicOperations.ZeroMemory(encryptedKey);
			}
		}

		/// <summary>
		/// Makes a 32-byte AES key and a separate 16-byte random value, both from the cryptographic
		/// random generator, on the stack. AesGcmUserSymmetricKey receives them as spans.
		/// </summary>
		public UserSymmetricKey CreateNewUserSymmetricKey()
		{
			Span<Byte> encryptionKey = stackalloc Byte[AesGcmKeySize];
			RandomNumberGenerator.Fill(encryptionKey);
			Span<Byte> mac = stackalloc Byte[AesGcmTagSize];
			RandomNumberGenerator.Fill(mac);
			return new AesGcmUserSymmetricKey(encryptionKey, mac);
		}

		/// <summary>
		/// Generates an RSA pair and exports the private and public keys in PKCS#1 form. The
		/// exported arrays are wiped after UserAsymmetricKey is built, so it has to copy them.
		/// </summary>
		private UserAsymmetricKey CreateNewUserAsymmetricKey(Int32 keySizeInBits)
		{
			using RSA rsa = new RSACryptoServiceProvider(keySizeInBits);
			Byte[] privateKey = Array.Empty<Byte>();
			Byte[] publicKey = Array.Empty<Byte>();
			try
			{
				privateKey = rsa.ExportRSAPrivateKey();
				publicKey = rsa.ExportRSAPublicKey();
				return new UserAsymmetricKey(privateKey, publicKey);
			}
			finally
			{
				CryptographicOperations.ZeroMemory(privateKey);
				CryptographicOperations.ZeroMemory(publicKey);
			}
		}

		/// <summary>
		/// Uses a 4096-bit RSA modulus.
		/// </summary>
		public UserAsymmetricKey CreateNewUserAsymmetricKey()
		{
			return CreateNewUserAsymmetricKey(4096);
		}

		/// <summary>
		/// Exports the private key as PKCS#8 and the public key as SubjectPublicKeyInfo. These
		/// formats differ from the PKCS#1 ones in the RSA path, but both end up in the same
		/// UserAsymmetricKey type.
		/// </summary>
		public UserAsymmetricKey CreateNewEcdsaAsymmetricKey()
		{
			using ECDsa ecdsa = new BouncyCastleECDsa();
			Byte[] privateKey = Array.Empty<Byte>();
			Byte[] publicKey = Array.Empty<Byte>();
			try
			{
				privateKey = ecdsa.ExportPkcs8PrivateKey();
				publicKey = ecdsa.ExportSubjectPublicKeyInfo();
				return new UserAsymmetricKey(privateKey, publicKey);
			}
			finally
			{
				CryptographicOperations.ZeroMemory(privateKey);
				CryptographicOperations.ZeroMemory(publicKey);
			}
		}

		/// <summary>
		/// Seals the whole serialized key pair with the user key under EncryptedRsaPrivateKeyAd. A
		/// second copy of the public key is placed unencrypted in the envelope.
		/// </summary>
		public ProtectedAsymmetricKey GetProtectedAsymmetricKey(UserAsymmetricKey asymmetricKey, UserSymmetricKey key)
		{
			Span<Byte> serializedAsymmetricKeyBytes = stackalloc Byte[UserAsymmetricKeySerializer.GetSerializedKeyLength(asymmetricKey)];
			UserAsymmetricKeySerializer.Serialize(asymmetricKey, serializedAsymmetricKeyBytes);
			Byte[] publicKeyBytes = Array.Empty<Byte>();
			try
			{
				Byte[] encryptedAsymmetricKey = this.EncryptWithAesGcm(serializedAsymmetricKeyBytes, key, EncryptedRsaPrivateKeyAd);
				publicKeyBytes = asymmetricKey.PublicKey.RevealToArray();
				return new ProtectedAsymmetricKey(encryptedAsymmetricKey, publicKeyBytes);
			}
			finally
			{
				CryptographicOperations.ZeroMemory(publicKeyBytes);
				CryptographicOperations.ZeroMemory(serializedAsymmetricKeyBytes);
			}
		}

		public UserAsymmetricKey DecryptAsymmetricKey(ProtectedAsymmetricKey protectedAsymmetricKey, UserSymmetricKey key)
		{
			Byte[] encryptedAsymmetricKey = protectedAsymmetricKey.EncryptedAsymmetricKey.RevealToArray();
			Byte[] claimedPublicKey = protectedAsymmetricKey.PublicKey.RevealToArray();
			Byte[] decryptedPublicKey = Array.Empty<Byte>();
			Byte[] serializedAsymmetricKey = Array.Empty<Byte>();
			try
			{
				// Both the serialized pair and the public key must be non-empty after
				// deserializing, or the call fails.
				serializedAsymmetricKey = this.DecryptWithAesGcm(encryptedAsymmetricKey, key.Key, EncryptedRsaPrivateKeyAd);
				UserAsymmetricKey userAsymmetricKey = UserAsymmetricKeySerializer.Deserialize(serializedAsymmetricKey) ?? throw new InvalidOperationException("Failed to deserialize decrypted asymmetric key.");
				if (userAsymmetricKey.PrivateKey.GetLength() == 0 || userAsymmetricKey.PublicKey.GetLength() == 0)
				{
					throw new InvalidOperationException("Decrypted asymmetric key JSON is missing required 'PrivateKey' or 'PublicKey' properties.");
				}

				decryptedPublicKey = userAsymmetricKey.PublicKey.RevealToArray();
				// Compares the envelope's unencrypted public key with the one inside the
				// authenticated payload, in constant time. An envelope whose outer public key was
				// replaced is rejected even though its ciphertext decrypts.
				if (!CryptographicOperations.FixedTimeEquals(claimedPublicKey, decryptedPublicKey))
				{
					// Disposes the decrypted pair before throwing, so its key material does not
					// reach the caller.
					userAsymmetricKey.Dispose();
					throw new CryptographicException("Protected asymmetric key envelope public key does not match the decrypted payload.");
				}

				return userAsymmetricKey;
			}
			finally
			{
				CryptographicOperations.ZeroMemory(serializedAsymmetricKey);
				CryptographicOperations.ZeroMemory(encryptedAsymmetricKey);
				CryptographicOperations.ZeroMemory(decryptedPublicKey);
				CryptographicOperations.ZeroMemory(claimedPublicKey);
			}
		}
	}
}
