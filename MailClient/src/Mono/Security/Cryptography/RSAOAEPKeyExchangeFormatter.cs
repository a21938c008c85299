//
// RSAOAEPKeyExchangeFormatter.cs: RFC2437 / PKCS #1 v2.0 RSAES-OAEP-Encrypt operations
//	Using OAEP with MGF #1
//

using System;
using System.Security.Cryptography;

namespace Mono.Security.Cryptography {

	[System.Runtime.InteropServices.ComVisible (true)]
	public class RSAOAEPKeyExchangeFormatter : AsymmetricKeyExchangeFormatter {

		private RSA rsa;
		private RandomNumberGenerator random;
		private byte[] param;

		public RSAOAEPKeyExchangeFormatter () 
		{
			rsa = null;
		}
		
		public RSAOAEPKeyExchangeFormatter (AsymmetricAlgorithm key) 
		{
			SetKey (key);
		}

		public byte[] Parameter {
			get { return param; }
			set { param = value; }
		}
		
		public override string Parameters {
			get { return null; }
		}
		
		public RandomNumberGenerator Rng {
			get { return random; }
			set { random = value; }
		}

		/// <summary>
		/// On the first call with no Rng set, a default generator is created and kept for later
		/// calls. It then requires a key and OAEP-encrypts rgbData with SHA-1 through
		/// PKCS1.Encrypt_OAEP.
		/// </summary>
		public override byte[] CreateKeyExchange (byte[] rgbData) 
		{
			if (random == null)
				random = RandomNumberGenerator.Create ();

			if (rsa == null) {
				string msg = "No RSA key specified";
				throw new CryptographicUnexpectedOperationException (msg);
			}

			SHA1 sha1 = SHA1.Create ();
			return PKCS1.Encrypt_OAEP (rsa, sha1, random, rgbData);
		}
	
		/// <summary>
		/// The symmetric algorithm type is ignored, so the result is produced the same way as by
		/// the one-argument overload.
		/// </summary>
		public override byte[] CreateKeyExchange (byte[] rgbData, Type symAlgType) 
		{
			return CreateKeyExchange (rgbData);
		}

		public override void SetKey (AsymmetricAlgorithm key) 
		{
			// A key that is not an RSA instance makes this cast throw InvalidCastException. Null
			// is accepted here, but CreateKeyExchange then throws.
			rsa = (RSA) key;
		}
	}
}
