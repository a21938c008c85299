/*
 * RSA helpers built on RSACryptoServiceProvider, with keys passed as XML strings. EncryptString
 * and DecryptString split UTF-32 text into OAEP-sized chunks and join the Base64 ciphertext
 * blocks, while HashAndSignBytes and VerifySignedHash make and check SHA-1 signatures.
 * EncryptAndSignString signs a string, wraps signature and body in a msg XML element and encrypts
 * that. DecryptAndValidate reverses these steps, returning the body and whether its signature
 * verifies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mono.Security.Cryptography;
using System.Security.Cryptography;
using System.Xml;
using System.IO;
using RSACryptoServiceProvider = System.Security.Cryptography.RSACryptoServiceProvider;

namespace MailClient.Licensing
{
	public class RSAUtils
    {
		public static string EncryptString(string inputString, int keySize, string xmlKey)
		{			
			RSACryptoServiceProvider rsaCryptoServiceProvider = new RSACryptoServiceProvider(keySize);
			rsaCryptoServiceProvider.FromXmlString(xmlKey);
			int keySizeInBytes = keySize / 8;

			byte[] bytes = Encoding.UTF32.GetBytes(inputString);

			// OAEP with SHA-1 takes 42 bytes of padding per block. A 1024-bit key gives 128 bytes,
			// so each chunk holds at most 86 plaintext bytes.
			int maxLength = keySizeInBytes - 42;

			int dataLength = bytes.Length;
			// UTF-32 uses four bytes per character, so a 30-character string is 120 bytes:
			// iterations is 1 and the loop makes chunks of 86 and 34. When the length is an exact
			// multiple, the last pass encrypts an empty chunk.
			int iterations = dataLength / maxLength;

			StringBuilder stringBuilder = new StringBuilder();

			for (int i = 0; i <= iterations; i++)
			{
				byte[] tempBytes = new byte[
					(dataLength - maxLength * i > maxLength) ? maxLength :
					dataLength - maxLength * i];
				Buffer.BlockCopy(bytes, maxLength * i, tempBytes, 0,
								 tempBytes.Length);

				// Each block's ciphertext is the key size in bytes, so every Base64 piece has the
				// same length, and DecryptString relies on this to split them.
				byte[] encryptedBytes = rsaCryptoServiceProvider.Encrypt(tempBytes, true);

				//Why convert to base 64?
				//Because it is the largest power-of-two base printable using only ASCII characters
				stringBuilder.Append(Convert.ToBase64String(encryptedBytes));
			}
			return stringBuilder.ToString();
		}

		public static string DecryptString(string inputString, int dwKeySize, string xmlKey)
		{
			RSACryptoServiceProvider rsaCryptoServiceProvider = new RSACryptoServiceProvider(dwKeySize);
			rsaCryptoServiceProvider.FromXmlString(xmlKey);
			// Base64 length of one ciphertext block: for 128 bytes, 128 % 3 is 2, so 42 * 4 + 4 =
			// 172 characters.
			int base64BlockSize = ((dwKeySize / 8) % 3 != 0) ?
				(((dwKeySize / 8) / 3) * 4) + 4 : ((dwKeySize / 8) / 3) * 4;
			// Characters beyond the last whole block are ignored.
			int iterations = inputString.Length / base64BlockSize;

			var arrayList = new List<byte>();

			for (int i = 0; i < iterations; i++)
			{
				byte[] encryptedBytes = Convert.FromBase64String(
						 inputString.Substring(base64BlockSize * i, base64BlockSize));
				arrayList.AddRange(rsaCryptoServiceProvider.Decrypt(encryptedBytes, true));
			}
			return Encoding.UTF32.GetString(arrayList.ToArray());
		}

		public static byte[] HashAndSignBytes(byte[] DataToSign, string xmlKey)
		{
			try
			{
				// the private key
				RSACryptoServiceProvider RSAalg = new RSACryptoServiceProvider();
				RSAalg.FromXmlString(xmlKey);
				// Sign the data, using SHA1 as the hashing algorithm algorithm 
				return RSAalg.SignData(DataToSign, new SHA1CryptoServiceProvider());
				
			}
			catch (CryptographicException e)
			{
				Console.WriteLine(e.Message);

				// Returns null on a cryptographic failure instead of throwing.
				return null;
			}

		}

		public static bool VerifySignedHash(byte[] DataToVerify, byte[] SignedData, string xmlKey)
		{
			try
			{
				// the public key 
				RSACryptoServiceProvider RSAalg = new RSACryptoServiceProvider();
				RSAalg.FromXmlString(xmlKey);

				// Verify the data using the signature.
				return RSAalg.VerifyData(DataToVerify, new SHA1CryptoServiceProvider(), SignedData);
			}
			catch (CryptographicException e)
			{
				Console.WriteLine(e.Message);

				// Any cryptographic failure, such as an unusable key, counts as not verified.
				return false;
			}

		}

		public static string EncryptAndSignString(string str, string xmlPrivateSignKey, string xmlPublicEncryptKey, int keySize)
		{
			// The signature covers the UTF-32 bytes of the body, matching what DecryptAndValidate
			// verifies.
			string signedString = System.Convert.ToBase64String(
				RSAUtils.HashAndSignBytes(Encoding.UTF32.GetBytes(str),xmlPrivateSignKey));

			//Create XMLDocument
			StringWriter stringWriter = new StringWriter();
			XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);
			xmlTextWriter.WriteStartElement("msg");
			xmlTextWriter.WriteElementString("sign", signedString);
			xmlTextWriter.WriteElementString("body", str);
			xmlTextWriter.WriteEndElement();
			xmlTextWriter.Close();

			//Encrypt Xml string using public key
			return RSAUtils.EncryptString(stringWriter.ToString(), keySize, xmlPublicEncryptKey);
		}

		public static bool DecryptAndValidate(string src, string xmlPublicSignKey, string xmlPrivateDecryptKey, int keySize, out string decryptedText)
		{
			//Decrypt Xml data
			string data = RSAUtils.DecryptString(src, keySize, xmlPrivateDecryptKey);

			//Load Xml data
			StringReader stringReader = new StringReader(data);
			XmlTextReader textReader = new XmlTextReader(stringReader);

			string signedString = String.Empty;
			string decryptedString = String.Empty;

			string tag = String.Empty;

			// tag holds the most recent element name, so a text node is taken as the sign or body
			// value it sits under.
			while (textReader.Read())
			{
				switch (textReader.NodeType)
				{
					case XmlNodeType.Element:
						tag = textReader.Name;
						break;
					case XmlNodeType.Text:
						{
							if (tag == "sign")
								signedString = textReader.Value;
							else if (tag == "body")
								decryptedString = textReader.Value;
						}
						break;
				}
			}

			// A missing or empty sign or body makes the input invalid rather than merely
			// unverified.
			if (signedString == String.Empty || decryptedString == String.Empty)
				throw new FormatException("Invalid License Format");

			//Verify signature
				decryptedText = decryptedString;
				// The body is already returned through decryptedText when this check fails, so
				// callers must test the return value.
				return RSAUtils.VerifySignedHash(Encoding.UTF32.GetBytes(decryptedString), 
					Convert.FromBase64String(signedString),
					xmlPublicSignKey);
		}		
	}
}
