/*
 * Creates license tokens that DecryptAndVerify reads back: V1 via EncryptAndSignStringV1, V0 via
 * EncryptAndSignStringForStorage, V2 envelopes via EncodeAndSignStringV2, plus unsigned
 * EncryptString. The RSA paths sign with SHA-1 through signAlgorithm and encrypt with OAEP through
 * encryptAlgorithm; the constructor requires both keys. The V2 path needs an optional P-256
 * private key. Plaintext is cut into blocks 42 bytes smaller than the key size, and each
 * ciphertext block is key-sized. After Dispose every other public method throws.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Licensing.Encryption
{
    public class EncryptionAndSigningService : IEncryptionAndSigningService
    {
        private bool disposed;
        /// <summary>
        /// RSA key whose private half signs V0 and V1 content.
        /// </summary>
        private readonly RSACryptoServiceProvider signAlgorithm;
        private readonly RSACryptoServiceProvider encryptAlgorithm;
        private readonly SHA1 sha1;
        private readonly ECDsa? signAlgorithmV2;

        public EncryptionAndSigningService(string signKeyXml, string encryptKeyXml, string? signingKeyPem = null)
        {
            this.signAlgorithm = new RSACryptoServiceProvider();
            this.signAlgorithm.FromXmlString(signKeyXml);

            this.encryptAlgorithm = new RSACryptoServiceProvider();
            this.encryptAlgorithm.FromXmlString(encryptKeyXml);

            this.sha1 = SHA1.Create();

            if (!string.IsNullOrWhiteSpace(signingKeyPem))
            {
                this.signAlgorithmV2 = new BouncyCastleECDsa();
                this.signAlgorithmV2.ImportFromPem(signingKeyPem.AsSpan());
                if (!EcdsaKeyValidator.IsNistP256(this.signAlgorithmV2))
                {
                    throw new ArgumentException("v2 signing requires an ECDSA P-256 key.", nameof(signingKeyPem));
                }

                try
                {
                    // Exporting private parameters throws for a public-only key, which serves as
                    // the check that this key can sign.
                    this.signAlgorithmV2.ExportParameters(true);
                }
                catch (CryptographicException ex)
                {
                    throw new ArgumentException("v2 signing requires an ECDSA private key.", nameof(signingKeyPem), ex);
                }
            }
        }

        /// <summary>
        /// Uses a throwaway RSA object loaded from xmlKey; keySize drives only the block
        /// arithmetic, so it must equal that key's size in bits.
        /// </summary>
        public string EncryptString(string inputString, int keySize, string xmlKey)
        {
            this.ThrowIfDisposed();
            using var rsa = new RSACryptoServiceProvider(keySize);
            rsa.FromXmlString(xmlKey);
            return EncryptStringCore(inputString, rsa, keySize);
        }

        /// <summary>
        /// Encrypts with the configured key, but the block size comes from keySize, not the key, so
        /// callers pass the key's real size.
        /// </summary>
        public string EncryptString(string inputString, int keySize = 512)
        {
            this.ThrowIfDisposed();
            return EncryptStringCore(inputString, this.encryptAlgorithm, keySize);
        }

        private static string EncryptStringCore(string inputString, RSACryptoServiceProvider rsaCryptoServiceProvider, int keySize)
        {
            var keySizeInBytes = keySize / 8;
            // UTF-32 uses four bytes per character, so a 50-character string becomes 200 bytes.
            var bytes = Encoding.UTF32.GetBytes(inputString);
            // 42 bytes is OAEP overhead with SHA-1 (2*20+2); a 1024-bit key leaves 128-42 = 86
            // bytes, so 200 bytes take three blocks of 86, 86 and 28.
            var maxLength = keySizeInBytes - 42;
            var length = bytes.Length;
            var iterations = (length + maxLength - 1) / maxLength;
            var sb = new StringBuilder();
            for (var i = 0; i < iterations; i++)
            {
                var blockLength = length - maxLength * i > maxLength
                    ? maxLength
                    : length - maxLength * i;
                var temp = new byte[blockLength];
                Buffer.BlockCopy(bytes, maxLength * i, temp, 0, temp.Length);
                var encryptedBytes = rsaCryptoServiceProvider.Encrypt(temp, true);

                // Each block is Base64-encoded separately and the strings are concatenated; empty
                // input gives zero iterations and an empty string.
                sb.Append(Convert.ToBase64String(encryptedBytes));
            }

            return sb.ToString();
        }

		/// <summary>
		/// Encrypts the given bytes with the RSA key used for envelope encryption, chunking the
		/// payload into maximum-size blocks that fit inside a single RSA operation.
		/// </summary>
		/// <param name="bytes">Plaintext bytes to encrypt.</param>
		/// <returns>The concatenation of every encrypted block.</returns>
		private byte[] EncryptBytes(byte[] bytes)
		{
			// Unlike EncryptStringCore, the block size comes from the loaded key itself.
			var keySizeInBytes = this.encryptAlgorithm.KeySize / 8;
			var maxLength = keySizeInBytes - 42;
			var length = bytes.Length;
			var iterations = (length + maxLength - 1) / maxLength;
			using var ms = new MemoryStream();
			for (var i = 0; i < iterations; i++)
			{
				var blockLength = length - maxLength * i > maxLength
					? maxLength
					: length - maxLength * i;
				var temp = new byte[blockLength];
				Buffer.BlockCopy(bytes, maxLength * i, temp, 0, temp.Length);
				var encryptedBytes = this.encryptAlgorithm.Encrypt(temp, true);
				ms.Write(encryptedBytes, 0, encryptedBytes.Length);
			}

			// Every ciphertext block is KeySize/8 bytes, so readers can re-split the concatenation
			// at fixed offsets.
			return ms.ToArray();
		}

		public string EncryptAndSignStringV1(string inputString)
		{
			this.ThrowIfDisposed();
			var content = Encoding.UTF8.GetBytes(inputString);
			var signature = this.signAlgorithm.SignData(content, this.sha1);
			using var ms = new MemoryStream();
			using var bw = new BinaryWriter(ms);
			// BinaryWriter writes little-endian Int32 length prefixes, the layout
			// DecryptAndVerifyStringV1 reads back.
			bw.Write(content.Length);
			bw.Write(content);
			bw.Write(signature.Length);
			bw.Write(signature);
			bw.Flush();
			// The whole layout is encrypted and then Base64-encoded once, unlike the storage
			// format.
			return Convert.ToBase64String(this.EncryptBytes(ms.ToArray()));
		}

        public string EncryptAndSignStringForStorage(string inputString)
        {
            this.ThrowIfDisposed();
            var msg = Encoding.UTF32.GetBytes(inputString);
            // The signature is over the UTF-32 bytes of the raw input, not the XML.
            var msgSignature = this.signAlgorithm.SignData(msg, this.sha1);

            byte[] rawData;
            using (var sw = new StringWriter())
            {
                using (XmlTextWriter writer = new XmlTextWriter(sw))
                {
                    writer.WriteStartElement("msg");
                    writer.WriteElementString("sign", Convert.ToBase64String(msgSignature));
                    // XmlTextWriter escapes markup in the body and the reader on the verify side
                    // unescapes it, so the signed text round-trips.
                    writer.WriteElementString("body", inputString);
                    writer.WriteEndElement();
                }
                rawData = this.EncryptBytes(Encoding.UTF32.GetBytes(sw.ToString()));
            }

            var sb = new StringBuilder();
			// Base64 per key-sized block gives fixed-width chunks, such as 344 characters for a
			// 2048-bit key, which DecryptStringV0 splits on.
			var chunk = this.encryptAlgorithm.KeySize / 8;
            for (var i = 0; i < rawData.Length; i += chunk)
            {
                var length = Math.Min(chunk, rawData.Length - i);
                sb.Append(Convert.ToBase64String(rawData, i, length));
            }

            return sb.ToString();
        }

        public string EncodeAndSignStringV2(string inputString)
        {
            this.ThrowIfDisposed();
            if (this.signAlgorithmV2 == null)
            {
                throw new InvalidOperationException("v2 signing key is not configured.");
            }

            return EncodedLicenseEnvelopeCrypto.SignString(inputString, this.signAlgorithmV2);
        }

        public void Dispose()
        {
            if (this.disposed)
            {
                return;
            }

            this.disposed = true;
            this.signAlgorithmV2?.Dispose();
            this.encryptAlgorithm?.Dispose();
            this.sha1?.Dispose();
            this.signAlgorithm?.Dispose();
        }

        private void ThrowIfDisposed()
        {
            ObjectDisposedException.ThrowIf(this.disposed, this);
        }
    }
}
