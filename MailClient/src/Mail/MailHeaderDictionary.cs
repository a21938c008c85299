using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MimeKit;
using MimeKit.Utils;

namespace MailClient.Mail
{
	/// <summary>
	/// The header fields of a part, by case-insensitive name. A value is the field as written,
	/// unfolded onto one line; encoded words stay encoded (<see cref="DecodeRfc2047Value"/>
	/// decodes them). A field that occurs more than once keeps its first value; the indexer
	/// gives null for a field that is absent.
	/// </summary>
	public class MailHeaderDictionary : Dictionary<string, string>
	{
		/// <summary>
		/// Reads header lines up to the empty line that ends them, or to the end of the stream.
		/// An empty stream gives no fields.
		/// </summary>
		public MailHeaderDictionary(Stream stream) : base(StringComparer.OrdinalIgnoreCase)
		{
			MemoryStream buffer = new MemoryStream();
			if (stream != null && stream != Stream.Null)
				stream.CopyTo(buffer);
			if (buffer.Length == 0)
				return;

			// A header block cut off without its empty line still parses when one is added.
			buffer.Write(new byte[] { 13, 10, 13, 10 }, 0, 4);
			buffer.Position = 0;

			HeaderList headers;
			try
			{
				headers = HeaderList.Load(buffer);
			}
			catch (FormatException)
			{
				return;
			}

			foreach (Header header in headers)
			{
				if (this.ContainsKey(header.Field))
					continue;
				byte[] raw = header.RawValue;
				string value = CharsetEncoding.GetEncoding(null, raw).GetString(raw);
				base[header.Field] = value.Replace("\r", "").Replace("\n", "").Trim();
			}
		}

		public new string this[string name]
		{
			get
			{
				string value;
				return this.TryGetValue(name, out value) ? value : null;
			}
		}

		/// <summary>
		/// Decodes the RFC 2047 encoded words of an unstructured header value, such as a subject.
		/// </summary>
		public static string DecodeRfc2047Value(string value)
		{
			if (String.IsNullOrEmpty(value) || value.IndexOf("=?", StringComparison.Ordinal) < 0)
				return value;
			return Rfc2047.DecodeText(Encoding.UTF8.GetBytes(value));
		}
	}
}
