/*
 * Verifies license tokens and returns their text in three formats. V0 is fixed-width Base64 chunks
 * of RSA blocks holding UTF-32 XML with sign and body elements. V1 is one Base64 string of RSA
 * blocks holding a length-prefixed body and signature. V2 is an ECDSA P-256 envelope checked by
 * EncodedLicenseEnvelopeCrypto. TryVerifyAndDecode asks LicenseFormatDetector for the format and
 * dispatches, turning exceptions into false. Keys are optional, each method throws
 * InvalidOperationException when one it needs is absent, and after Dispose every other public
 * method throws ObjectDisposedException.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Licensing.Encryption
{
	public class DecryptAndVerify : IDisposable
	{
		private bool disposed;
		/// <summary>
		/// RSA key whose VerifyData checks the SHA-1 signatures of both V0 and V1 tokens.
		/// </summary>
		private readonly RSACryptoServiceProvider signAlgorithm;
		/// <summary>
		/// RSA key that decrypts V0 and V1 blocks, so it must hold the private half; its KeySize
		/// sets the block width.
		/// </summary>
		private readonly RSACryptoServiceProvider encryptAlgorithm;
		private readonly SHA1 sha1;
		private readonly ECDsa signatureVerificationAlgorithmV2;

		public DecryptAndVerify(string signatureVerificationKeyPem)
			: this(signKeyXml: null, encryptKeyXml: null, signatureVerificationKeyPem)
		{
		}

		public DecryptAndVerify(string signKeyXml, string encryptKeyXml, string signatureVerificationKeyPem = null)
		{
			if (!string.IsNullOrWhiteSpace(signKeyXml))
			{
				this.signAlgorithm = new RSACryptoServiceProvider();
				this.signAlgorithm.FromXmlString(signKeyXml);
			}

			if (!string.IsNullOrWhiteSpace(encryptKeyXml))
			{
				this.encryptAlgorithm = new RSACryptoServiceProvider();
				this.encryptAlgorithm.FromXmlString(encryptKeyXml);
			}

			this.sha1 = SHA1.Create();

			if (!string.IsNullOrWhiteSpace(signatureVerificationKeyPem))
			{
				this.signatureVerificationAlgorithmV2 = new BouncyCastleECDsa();
				this.signatureVerificationAlgorithmV2.ImportFromPem(signatureVerificationKeyPem.AsSpan());
				if (!EcdsaKeyValidator.IsNistP256(this.signatureVerificationAlgorithmV2))
				{
					this.signatureVerificationAlgorithmV2.Dispose();
					throw new ArgumentException("v2 verification requires an ECDSA P-256 key.", nameof(signatureVerificationKeyPem));
				}
			}
		}

		public bool DecryptAndVerifyStringV1(string inputString, out string decryptedText)
		{
			this.ThrowIfDisposed();
			if (this.encryptAlgorithm == null || this.signAlgorithm == null)
			{
				throw new InvalidOperationException("RSA decryption and signing keys are not configured.");
			}

			var bytes = Convert.FromBase64String(inputString);
			// Every RSA ciphertext block is KeySize/8 bytes, so a 2048-bit key splits a 512-byte
			// input into 256-byte blocks: numBlocks = (512+255)/256 = 2.
			var blockSize = this.encryptAlgorithm.KeySize / 8;
			var numBlocks = (bytes.Length + blockSize - 1) / blockSize;

			using var ms = new MemoryStream();
			for (var i = 0; i < numBlocks; i++)
			{
				var blockLength = bytes.Length - blockSize * i > blockSize
					? blockSize
					: bytes.Length - blockSize * i;
				var block = new byte[blockLength];
				Buffer.BlockCopy(bytes, blockSize * i, block, 0, block.Length);
				// true selects OAEP padding, matching the encryption in
				// EncryptionAndSigningService.EncryptBytes.
				var decryptedBytes = this.encryptAlgorithm.Decrypt(block, true);
				ms.Write(decryptedBytes, 0, decryptedBytes.Length);
			}

			ms.Position = 0;
			using var br = new BinaryReader(ms);
			// Reads the layout EncryptAndSignStringV1 writes with BinaryWriter: Int32 body length,
			// UTF-8 body, Int32 signature length, signature.
			var messageLength = br.ReadInt32();
			var content = br.ReadBytes(messageLength);
			var signatureLength = br.ReadInt32();
			var signature = br.ReadBytes(signatureLength);
			// The text is set before the signature check, so it is filled even when the method
			// returns false.
			decryptedText = Encoding.UTF8.GetString(content);
			return this.signAlgorithm.VerifyData(content, this.sha1, signature);
		}

        public bool DecryptAndVerifyStringV0(string inputString, out string decryptedText)
		{
			this.ThrowIfDisposed();
			if (this.encryptAlgorithm == null || this.signAlgorithm == null)
			{
				throw new InvalidOperationException("RSA decryption and signing keys are not configured.");
			}

			using (StringReader sr = new StringReader(DecryptStringV0(inputString)))
			{
				using (XmlTextReader reader = new XmlTextReader(sr))
				{
					reader.DtdProcessing = DtdProcessing.Prohibit;
					var signString = string.Empty;
					var bodyString = string.Empty;
					var currElementName = string.Empty;
					while (reader.Read())
					{
						switch (reader.NodeType)
						{
							case XmlNodeType.Element: // Element
								currElementName = reader.Name;
								break;
							case XmlNodeType.Text: // Text
								// Text is attributed to the most recently opened element, so when
								// several sign or body text nodes appear the last one wins.
								if (currElementName == "sign")
									signString = reader.Value;
								else if (currElementName == "body")
									bodyString = reader.Value;
								break;
						}
					}

					if (string.IsNullOrEmpty(signString) || string.IsNullOrEmpty(bodyString))
					{
						throw new FormatException("Invalid License Format");
					}

					decryptedText = bodyString;
					var b = Convert.FromBase64String(signString);
					// The signature covers the UTF-32 bytes of the body, matching what
					// EncryptAndSignStringForStorage signed.
					return this.signAlgorithm.VerifyData(Encoding.UTF32.GetBytes(bodyString), this.sha1, b);
				}
			}
		}

		public string DecryptStringV0(string inputString)
		{
			this.ThrowIfDisposed();
			if (this.encryptAlgorithm == null)
			{
				throw new InvalidOperationException("RSA decryption key is not configured.");
			}

			using var ms = new MemoryStream();
			// Width in characters of one Base64-encoded RSA block, 4*ceil(bytes/3): a 2048-bit key
			// gives 256 bytes, 256 % 3 = 1, so 85*4+4 = 344 characters.
			var keySize = this.encryptAlgorithm.KeySize / 8 % 3 != 0
				? this.encryptAlgorithm.KeySize / 8 / 3 * 4 + 4
				: this.encryptAlgorithm.KeySize / 8 / 3 * 4;

			// Integer division drops trailing characters shorter than a full chunk; each chunk is
			// decoded and decrypted on its own.
			var iterations = inputString.Length / keySize;
			for (var i = 0; i < iterations; i++)
			{
				var encryptedBytes = Convert.FromBase64String(inputString.Substring(keySize * i, keySize));
				var rawBytes = this.encryptAlgorithm.Decrypt(encryptedBytes, true);
				ms.Write(rawBytes, 0, rawBytes.Length);
			}

			// Blocks are joined before decoding, so a UTF-32 character split across two blocks
			// still decodes.
			return Encoding.UTF32.GetString(ms.ToArray());
		}

		public bool DecodeAndVerifyStringV2(string inputString, out string decryptedText)
		{
			this.ThrowIfDisposed();
			if (this.signatureVerificationAlgorithmV2 == null)
			{
				throw new InvalidOperationException("v2 verification key is not configured.");
			}

			return EncodedLicenseEnvelopeCrypto.VerifyString(inputString, this.signatureVerificationAlgorithmV2, out decryptedText);
		}

		public bool TryVerifyAndDecode(string inputString, out string decryptedText, out LicenseFormatVersion detectedVersion)
		{
			this.ThrowIfDisposed();
			decryptedText = null;
			detectedVersion = LicenseFormatVersion.Legacy;

			// Tokens that are empty, carry an unrecognized prefix, contain a delimiter without a
			// prefix, or are not Base64 are rejected here.
			if (!LicenseFormatDetector.TryDetect(inputString, out detectedVersion))
			{
				return false;
			}

			try
			{
				switch (detectedVersion)
				{
					case LicenseFormatVersion.Encrypted:
						// Encrypted tokens may be V1 or V0, so V1 is tried first and an exception
						// or failed signature falls through to V0.
						try
						{
							if (this.DecryptAndVerifyStringV1(inputString, out decryptedText))
							{
								return true;
							}
						}
						catch
						{
						}

						try
						{
							if (this.DecryptAndVerifyStringV0(inputString, out decryptedText))
							{
								// A V0 success is reported as Legacy even though detection said
								// Encrypted.
								detectedVersion = LicenseFormatVersion.Legacy;
								return true;
							}
						}
						catch
						{
						}

						return false;
					case LicenseFormatVersion.EcdsaSigned:
						return this.DecodeAndVerifyStringV2(inputString, out decryptedText);
					default:
						return false;
				}
			}
			catch
			{
				return false;
			}
		}

		public bool TryVerifyAndDecode(string inputString, out string decryptedText)
		{
			return this.TryVerifyAndDecode(inputString, out decryptedText, out _);
		}

        public void Dispose()
        {
            if (this.disposed)
            {
                return;
            }

            this.disposed = true;
            this.signAlgorithm?.Dispose();
            this.encryptAlgorithm?.Dispose();
            this.sha1?.Dispose();
            this.signatureVerificationAlgorithmV2?.Dispose();
        }

        private void ThrowIfDisposed()
        {
            ObjectDisposedException.ThrowIf(this.disposed, this);
        }
	}
}
