using System;
using System.IO;

namespace MailClient.Mail
{
	/// <summary>
	/// A part of a message that is shown as an attachment rather than as the message text.
	/// </summary>
	public class Attachment
	{
		private readonly IMimePart mimePart;

		public Attachment(IMimePart mimePart)
		{
			this.mimePart = mimePart;
		}

		public IMimePart MimePart
		{
			get { return this.mimePart; }
		}

		/// <summary>
		/// The file name as the message gives it (disposition filename, else the Content-Type
		/// name); null when it gives none.
		/// </summary>
		public string RawFileName
		{
			get
			{
				string name = this.mimePart.ContentDisposition == null ? null : this.mimePart.ContentDisposition.FileName;
				if (String.IsNullOrEmpty(name))
					name = this.mimePart.ContentType.Name;
				return String.IsNullOrEmpty(name) ? null : name;
			}
		}

		/// <summary>
		/// The name to show: the file name, else the description, else the media type.
		/// </summary>
		public string DisplayName
		{
			get
			{
				string name = this.RawFileName;
				if (name == null && !String.IsNullOrEmpty(this.mimePart.ContentDescription))
					name = this.mimePart.ContentDescription;
				return name ?? this.mimePart.ContentType.MediaType;
			}
		}

		/// <summary>
		/// A name to save the attachment under: the file name without any folder and with
		/// characters that are not allowed in file names replaced by '_'; "attachment" plus an
		/// extension from the media type when the message gives none.
		/// </summary>
		public string FileName
		{
			get
			{
				string name = this.RawFileName;
				if (name == null)
				{
					string mediaType = this.mimePart.ContentType.MediaType;
					name = "attachment" + (mediaType == "message/rfc822" ? ".eml" : mediaType.StartsWith("text/", StringComparison.Ordinal) ? ".txt" : "");
				}
				name = name.Replace('\\', '/');
				name = name.Substring(name.LastIndexOf('/') + 1);
				foreach (char c in Path.GetInvalidFileNameChars())
					name = name.Replace(c, '_');
				return name.Length == 0 ? "attachment" : name;
			}
		}

		/// <summary>
		/// The media type, "type/subtype".
		/// </summary>
		public string ContentType
		{
			get { return this.mimePart.ContentType.MediaType; }
		}

		/// <summary>
		/// The encoded size in octets, -1 when unknown.
		/// </summary>
		public long Size
		{
			get { return this.mimePart.ContentLength; }
		}
	}
}
