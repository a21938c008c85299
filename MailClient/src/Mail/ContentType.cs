using System;
using System.Globalization;
using System.Text;

namespace MailClient.Mail
{
	/// <summary>
	/// A Content-Type value. <see cref="MediaType"/> is the whole "type/subtype" in lower case.
	/// </summary>
	[Serializable]
	public class ContentType
	{
		private string type;
		private string subtype;
		private readonly ParameterDictionary parameters = new ParameterDictionary();

		/// <summary>
		/// text/plain, the type of a part without a Content-Type field.
		/// </summary>
		public ContentType() : this("text/plain")
		{
		}

		/// <summary>
		/// Parses a header value such as "text/plain; charset=utf-8" (RFC 2231 and RFC 2047 encoded
		/// parameters are decoded). A value that does not parse is taken as
		/// application/octet-stream.
		/// </summary>
		public ContentType(string value)
		{
			MimeKit.ContentType parsed;
			if (value != null && MimeKit.ContentType.TryParse(value, out parsed))
			{
				this.type = parsed.MediaType.ToLowerInvariant();
				this.subtype = parsed.MediaSubtype.ToLowerInvariant();
				foreach (MimeKit.Parameter parameter in parsed.Parameters)
					this.parameters[parameter.Name] = parameter.Value;
			}
			else
			{
				this.type = "application";
				this.subtype = "octet-stream";
			}
		}

		public string MediaType
		{
			get { return this.type + "/" + this.subtype; }
			internal set
			{
				ContentType parsed = new ContentType(value);
				this.type = parsed.type;
				this.subtype = parsed.subtype;
			}
		}

		public string Type
		{
			get { return this.type; }
		}

		public string Subtype
		{
			get { return this.subtype; }
		}

		public ParameterDictionary Parameters
		{
			get { return this.parameters; }
		}

		public string Name
		{
			get { return this.parameters["name"]; }
			set { this.SetParameter("name", value); }
		}

		public string CharSet
		{
			get { return this.parameters["charset"]; }
			set { this.SetParameter("charset", value); }
		}

		public string Boundary
		{
			get { return this.parameters["boundary"]; }
			set { this.SetParameter("boundary", value); }
		}

		private void SetParameter(string name, string value)
		{
			if (value == null)
				this.parameters.Remove(name);
			else
				this.parameters[name] = value;
		}

		internal MimeKit.ContentType ToMimeKit()
		{
			MimeKit.ContentType result = new MimeKit.ContentType(this.type, this.subtype);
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
			return HeaderValue(this.ToMimeKit().ToString(FormatOptions, Encoding.UTF8, true));
		}

		internal static readonly MimeKit.FormatOptions FormatOptions = CreateFormatOptions();

		private static MimeKit.FormatOptions CreateFormatOptions()
		{
			MimeKit.FormatOptions options = MimeKit.FormatOptions.Default.Clone();
			options.NewLineFormat = MimeKit.NewLineFormat.Dos;
			return options;
		}

		/// <summary>
		/// MimeKit writes "Field: value" folded over lines; this keeps the value on one line.
		/// </summary>
		internal static string HeaderValue(string field)
		{
			int colon = field.IndexOf(':');
			string value = colon < 0 ? field : field.Substring(colon + 1);
			return value.Replace("\r\n", "").Replace("\n", "").Trim();
		}
	}
}
