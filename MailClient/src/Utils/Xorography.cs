/*
 * XORs each byte of a buffer with a repeating ASCII key, so applying Encrypt twice restores the
 * input; the key is exposed as text and bytes.
 */
using System.Text;

namespace MailClient.Utils
{
    class Xorography
    {
        private static string key = "YOUR_XOR_KEY";
        private static byte[] keyData = Encoding.ASCII.GetBytes(key);

        public static byte[] Encrypt(byte[] source)
        {
            var b = new byte[source.Length];
            for (var i = 0; i < b.Length; i++) {
                // The key repeats: with a 3-byte key, byte 5 uses key byte 5 % 3 = 2.
                b[i] = (byte) (source[i] ^ keyData[i % keyData.Length]);
            }

            return b;
        }

        public static byte[] KeyData {
            get { return keyData; }
        }

        public static string Key {
            get { return key; }
        }

    }
}
