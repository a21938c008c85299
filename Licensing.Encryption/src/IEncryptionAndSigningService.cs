/*
 * Produces license tokens in the V1, storage, V2 and plain RSA-encrypted formats, and is
 * disposable.
 */
using System;

namespace Licensing.Encryption
{
	public interface IEncryptionAndSigningService : IDisposable
	{
		string EncryptAndSignStringV1(string inputString);

		string EncryptAndSignStringForStorage(string inputString);

        string EncodeAndSignStringV2(string inputString);

		string EncryptString(string licenseXml, int keySize = 512);
	}
}
