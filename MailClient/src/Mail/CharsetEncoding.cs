using System;
using System.Text;

namespace MailClient.Mail
{
	/// <summary>
	/// Finds the .NET encoding for a MIME charset name.
	/// </summary>
	public static class CharsetEncoding
	{
		private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

		/// <summary>
		/// The encoding of the charset; UTF-8 when the charset is missing or unknown.
		/// </summary>
		public static Encoding GetEncoding(string charset)
		{
			return Find(charset) ?? Encoding.UTF8;
		}

		/// <summary>
		/// The encoding of the charset; when the charset is missing or unknown, UTF-8 if the
		/// content is valid UTF-8, else ISO-8859-1.
		/// </summary>
		public static Encoding GetEncoding(string charset, byte[] content)
		{
			Encoding result = Find(charset);
			if (result != null)
				return result;
			if (content == null)
				return Encoding.UTF8;
			try
			{
				new UTF8Encoding(false, true).GetCharCount(content);
				return Encoding.UTF8;
			}
			catch (DecoderFallbackException)
			{
				return Latin1;
			}
		}

		private static Encoding Find(string charset)
		{
			if (String.IsNullOrEmpty(charset))
				return null;
			charset = charset.Trim().Trim('"');
			// Names that mail programs write but .NET does not know.
			if (charset.Equals("utf8", StringComparison.OrdinalIgnoreCase))
				charset = "utf-8";
			else if (charset.Equals("latin1", StringComparison.OrdinalIgnoreCase))
				charset = "iso-8859-1";
			try
			{
				return Encoding.GetEncoding(charset);
			}
			catch (ArgumentException)
			{
				return null;
			}
			catch (NotSupportedException)
			{
				return null;
			}
		}
	}
}
