using System.Text;

namespace MailClient.Utils
{
	/// <summary>
	/// Maps each byte to the character of the same code and back, so protocol lines pass through
	/// unchanged whatever their charset. Characters above 255 become '?'.
	/// </summary>
	public class Trivial8BitEncoding : Encoding
	{
		public override int GetByteCount(char[] chars, int index, int count)
		{
			return count;
		}

		public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex)
		{
			for (int i = 0; i < charCount; i++)
			{
				char c = chars[charIndex + i];
				bytes[byteIndex + i] = c <= '\u00ff' ? (byte)c : (byte)'?';
			}
			return charCount;
		}

		public override int GetCharCount(byte[] bytes, int index, int count)
		{
			return count;
		}

		public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
		{
			for (int i = 0; i < byteCount; i++)
			{
				chars[charIndex + i] = (char)bytes[byteIndex + i];
			}
			return byteCount;
		}

		public override int GetMaxByteCount(int charCount)
		{
			return charCount;
		}

		public override int GetMaxCharCount(int byteCount)
		{
			return byteCount;
		}
	}
}
