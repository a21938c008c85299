using System;
using System.Text;

namespace MailClient.Mail
{
	/// <summary>
	/// A Content-Disposition value: inline or attachment, and its parameters.
	/// </summary>
	[Serializable]
	public class ContentDisposition
	{
		private string disposition;
		private readonly ParameterDictionary parameters = new ParameterDictionary();

		/// <summary>
		/// An attachment disposition.
		/// </summary>
		public ContentDisposition() : this("attachment")
		{
		}

		/// <summary>
		/// Parses a header value such as "attachment; filename=a.pdf" or just "inline".
		/// </summary>
		public ContentDisposition(string value)
		{
			MimeKit.ContentDisposition parsed;
			if (value != null && MimeKit.ContentDisposition.TryParse(value, out parsed))
			{
				this.disposition = parsed.Disposition.ToLowerInvariant();
				foreach (MimeKit.Parameter parameter in parsed.Parameters)
					this.parameters[parameter.Name] = parameter.Value;
			}
			else
				this.disposition = value == null ? "attachment" : value.Trim().ToLowerInvariant();
		}

		public bool Inline
		{
			get { return this.disposition == "inline"; }
			set { this.disposition = value ? "inline" : "attachment"; }
		}

		public string FileName
		{
			get { return this.parameters["filename"]; }
			set
			{
				if (value == null)
					this.parameters.Remove("filename");
				else
					this.parameters["filename"] = value;
			}
		}

		public ParameterDictionary Parameters
		{
			get { return this.parameters; }
		}

		internal MimeKit.ContentDisposition ToMimeKit()
		{
			MimeKit.ContentDisposition result = new MimeKit.ContentDisposition(this.disposition);
			foreach (var parameter in this.parameters)
				result.Parameters[parameter.Key] = parameter.Value;
			return result;
		}

		/// <summary>
		/// The header value, with non-ASCII parameters encoded (RFC 2231); the constructor reads it
		/// back.
		/// </summary>
		public override string ToString()
		{
			return ContentType.HeaderValue(this.ToMimeKit().ToString(ContentType.FormatOptions, Encoding.UTF8, true));
		}
	}
}
