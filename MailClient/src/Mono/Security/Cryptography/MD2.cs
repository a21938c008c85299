using System.Security.Cryptography;

namespace Mono.Security.Cryptography {
	public abstract class MD2 : HashAlgorithm {
		
		protected MD2 ()
		{
			// An MD2 digest is 128 bits, which is 16 bytes.
			HashSizeValue = 128;
		}


		public static new MD2 Create ()
		{
			return Create ("MD2");
		}
		
		public static new MD2 Create (string hashName)
		{
			// A registered implementation is used when present, with MD2Managed as the fallback.
			// The cast throws if the registered type is not MD2.
			object o = CryptoConfig.CreateFromName (hashName);
			// in the GAC?
			if (o == null) {
				// we only know managed implementation here
				o = new MD2Managed ();
			}
			return (MD2)o;
		}
	}
}
