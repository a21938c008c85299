using System;
using System.Text;

namespace MailClient.Imap.Base
{
	/// <summary>
	/// The modified UTF-7 of IMAP folder names (RFC 3501 5.1.3): printable ASCII stays as it is
	/// ("&amp;" becomes "&amp;-"), any other run of characters is written as "&amp;", its UTF-16 in
	/// base64 with "," for "/" and no padding, and "-".
	/// </summary>
	public sealed class WTF7Encoding : Encoding
	{
		public override int GetByteCount(char[] chars, int index, int count)
		{
			return Encode(new string(chars, index, count)).Length;
		}

		public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex)
		{
			string encoded = Encode(new string(chars, charIndex, charCount));
			for (int i = 0; i < encoded.Length; i++)
				bytes[byteIndex + i] = (byte)encoded[i];
			return encoded.Length;
		}

		public override int GetCharCount(byte[] bytes, int index, int count)
		{
			return Decode(bytes, index, count).Length;
		}

		public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
		{
			string decoded = Decode(bytes, byteIndex, byteCount);
			decoded.CopyTo(0, chars, charIndex, decoded.Length);
			return decoded.Length;
		}

		public override int GetMaxByteCount(int charCount)
		{
			// Worst case: every character alone in its own shifted run, e.g. "&AAA-".
			return charCount * 5 + 2;
		}

		public override int GetMaxCharCount(int byteCount)
		{
			return byteCount;
		}

		private static string Encode(string text)
		{
			StringBuilder result = new StringBuilder();
			int i = 0;
			while (i < text.Length)
			{
				char c = text[i];
				if (c >= 0x20 && c <= 0x7e)
				{
					result.Append(c == '&' ? "&-" : c.ToString());
					i++;
					continue;
				}

				int start = i;
				while (i < text.Length && (text[i] < 0x20 || text[i] > 0x7e))
					i++;
				byte[] utf16 = Encoding.BigEndianUnicode.GetBytes(text.Substring(start, i - start));
				result.Append('&').Append(System.Convert.ToBase64String(utf16).TrimEnd('=').Replace('/', ',')).Append('-');
			}
			return result.ToString();
		}

		private static string Decode(byte[] bytes, int index, int count)
		{
			StringBuilder result = new StringBuilder();
			int end = index + count;
			int i = index;
			while (i < end)
			{
				if (bytes[i] != '&')
				{
					result.Append((char)bytes[i]);
					i++;
					continue;
				}

				int close = Array.IndexOf(bytes, (byte)'-', i + 1, end - i - 1);
				if (close == -1)
				{
					// Not closed: taken as it is.
					result.Append((char)bytes[i]);
					i++;
					continue;
				}
				if (close == i + 1)
				{
					result.Append('&');
				}
				else
				{
					string base64 = Encoding.ASCII.GetString(bytes, i + 1, close - i - 1).Replace(',', '/');
					base64 = base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=');
					byte[] utf16 = System.Convert.FromBase64String(base64);
					result.Append(Encoding.BigEndianUnicode.GetString(utf16, 0, utf16.Length & ~1));
				}
				i = close + 1;
			}
			return result.ToString();
		}
	}
}
