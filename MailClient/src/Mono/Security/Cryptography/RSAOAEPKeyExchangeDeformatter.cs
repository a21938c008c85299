/*
 * Decrypts an OAEP-padded RSA key exchange blob with SHA-1 as the OAEP hash; the key must be set
 * through the constructor or SetKey before decrypting.
 */
using System.Security.Cryptography;
using System.Runtime.InteropServices;
namespace Mono.Security.Cryptography {
	[ComVisible (true)]
	public class RSAOAEPKeyExchangeDeformatter : AsymmetricKeyExchangeDeformatter {
		private RSA rsa;
		public RSAOAEPKeyExchangeDeformatter ()
		{
		}
		public RSAOAEPKeyExchangeDeformatter (AsymmetricAlgorithm key) 
		{
			SetKey (key);
		}
		public override string Parameters {
			get { return null; }
			set {}
		}
		public override byte[] DecryptKeyExchange (byte[] rgbData) 
		{
			if (rsa == null) {
				string msg = "No RSA key specified";
				throw new CryptographicUnexpectedOperationException (msg);
			}
			HashAlgorithm hash = SHA1.Create ();
			byte[] result = PKCS1.Decrypt_OAEP (rsa, hash, rgbData);
			// A null result from the OAEP decode is reported as a decoding error.
			if (result != null)
				return result;
			throw new CryptographicException ("OAEP decoding error.");
		}
		public override void SetKey (AsymmetricAlgorithm key) 
		{
			// A key that is not an RSA instance fails this cast with InvalidCastException.
			rsa = (RSA) key;
		}
	}
}
