using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using MimeKit;

namespace MailClient.Mail
{
	/// <summary>
	/// A MIME part read by MimeKit. The streams give the bytes of the part as they are written
	/// with CRLF line ends: <see cref="HeaderStream"/> plus <see cref="EncodedStream"/> is the
	/// whole entity.
	/// </summary>
	public class MimePart : IMimePart
	{
		/// <summary>
		/// An empty text/plain part with no data, for a message whose structure is unknown.
		/// </summary>
		public static readonly MimePart Empty = new MimePart((Stream)null);

		private readonly MimeEntity entity;
		private readonly MimeMessage message;
		private readonly bool empty;
		private ContentType contentType;
		private ContentDisposition contentDisposition;
		private IList<IMimePart> subparts;
		private byte[] header;
		private byte[] encoded;

		/// <summary>
		/// Parses one entity (header and body) from the stream; null gives an empty part like
		/// <see cref="Empty"/>.
		/// </summary>
		public MimePart(Stream stream)
		{
			if (stream == null)
			{
				this.empty = true;
				this.contentType = new ContentType();
				this.subparts = new ReadOnlyCollection<IMimePart>(new IMimePart[0]);
				return;
			}
			this.entity = MimeEntity.Load(stream);
		}

		/// <summary>
		/// The top-level part of a message; its header holds the message header fields too.
		/// </summary>
		internal MimePart(MimeMessage message) : this(message.Body, message)
		{
		}

		private MimePart(MimeEntity entity, MimeMessage message)
		{
			this.entity = entity;
			this.message = message;
		}

		public MailHeaderDictionary Headers
		{
			get { return new MailHeaderDictionary(this.HeaderStream); }
		}

		public Stream HeaderStream
		{
			get
			{
				if (this.empty)
					return Stream.Null;
				if (this.header == null)
				{
					MemoryStream stream = new MemoryStream();
					if (this.message != null)
						this.message.WriteTo(ContentType.FormatOptions, stream, true);
					else
						this.entity.Headers.WriteTo(ContentType.FormatOptions, stream);
					this.header = stream.ToArray();
				}
				return new MemoryStream(this.header, false);
			}
		}

		public Stream EncodedStream
		{
			get
			{
				if (this.empty)
					return Stream.Null;
				if (this.encoded == null)
				{
					MemoryStream stream = new MemoryStream();
					this.entity.WriteTo(ContentType.FormatOptions, stream, true);
					this.encoded = stream.ToArray();
				}
				return new MemoryStream(this.encoded, false);
			}
		}

		/// <summary>
		/// The decoded body; the preamble of a multipart, without the line end that belongs to
		/// the first boundary; the embedded message of a message/rfc822 part.
		/// </summary>
		public Stream ContentStream
		{
			get
			{
				if (this.empty)
					return Stream.Null;

				Multipart multipart = this.entity as Multipart;
				if (multipart != null)
				{
					string preamble = multipart.Preamble ?? String.Empty;
					if (preamble.EndsWith("\r\n", StringComparison.Ordinal))
						preamble = preamble.Substring(0, preamble.Length - 2);
					else if (preamble.EndsWith("\n", StringComparison.Ordinal))
						preamble = preamble.Substring(0, preamble.Length - 1);
					return new MemoryStream(Encoding.UTF8.GetBytes(preamble), false);
				}

				MimeKit.MimePart leaf = this.entity as MimeKit.MimePart;
				if (leaf != null)
				{
					MemoryStream stream = new MemoryStream();
					if (leaf.Content != null)
						leaf.Content.DecodeTo(stream);
					stream.Position = 0;
					return stream;
				}

				return this.EncodedStream;
			}
		}

		public IList<IMimePart> Subparts
		{
			get
			{
				if (this.subparts == null)
				{
					List<IMimePart> list = new List<IMimePart>();
					Multipart multipart = this.entity as Multipart;
					if (multipart != null)
						foreach (MimeEntity child in multipart)
							list.Add(new MimePart(child, null));
					this.subparts = list.AsReadOnly();
				}
				return this.subparts;
			}
		}

		public ContentType ContentType
		{
			get
			{
				if (this.contentType == null)
					this.contentType = new ContentType(ContentType.HeaderValue(this.entity.ContentType.ToString(ContentType.FormatOptions, Encoding.UTF8, true)));
				return this.contentType;
			}
		}

		public string ContentId
		{
			get { return this.empty ? null : this.entity.ContentId; }
		}

		public string ContentDescription
		{
			get { return MailHeaderDictionary.DecodeRfc2047Value(this.GetHeader("Content-Description")); }
		}

		public ContentTransferEncoding ContentTransferEncoding
		{
			get
			{
				MimeKit.MimePart leaf = this.entity as MimeKit.MimePart;
				if (leaf == null)
					return this.entity is MessagePart ? ContentTransferEncoding.SevenBit : ContentTransferEncoding.Unknown;

				switch (leaf.ContentTransferEncoding)
				{
					case ContentEncoding.Base64:			return ContentTransferEncoding.Base64;
					case ContentEncoding.QuotedPrintable:	return ContentTransferEncoding.QuotedPrintable;
					case ContentEncoding.EightBit:			return ContentTransferEncoding.EightBit;
					// A part without the field is 7bit (RFC 2045).
					case ContentEncoding.Default:
					case ContentEncoding.SevenBit:			return ContentTransferEncoding.SevenBit;
					default:								return ContentTransferEncoding.Other;
				}
			}
		}

		public string ContentMD5
		{
			get { return this.GetHeader("Content-MD5"); }
		}

		/// <summary>
		/// As for IMAP body structures, an embedded message without a disposition is an
		/// attachment named after its subject.
		/// </summary>
		public ContentDisposition ContentDisposition
		{
			get
			{
				if (this.contentDisposition == null && !this.empty)
				{
					if (this.entity.ContentDisposition != null)
						this.contentDisposition = new ContentDisposition(ContentType.HeaderValue(this.entity.ContentDisposition.ToString(ContentType.FormatOptions, Encoding.UTF8, true)));
					else if (this.ContentType.MediaType == "message/rfc822")
					{
						MessagePart part = this.entity as MessagePart;
						this.contentDisposition = new ContentDisposition();
						this.contentDisposition.FileName = (part != null && part.Message != null ? part.Message.Subject : "message") + ".eml";
					}
				}
				return this.contentDisposition;
			}
		}

		public IList<string> ContentLanguage
		{
			get
			{
				List<string> result = new List<string>();
				string value = this.GetHeader("Content-Language");
				if (value != null)
					foreach (string language in value.Split(','))
						if (language.Trim().Length > 0)
							result.Add(language.Trim());
				return result.AsReadOnly();
			}
		}

		public string ContentLocation
		{
			get { return this.GetHeader("Content-Location"); }
		}

		/// <summary>
		/// The encoded size of a single part; -1 for a multipart.
		/// </summary>
		public long ContentLength
		{
			get
			{
				if (this.empty)
					return 0;
				if (this.entity is Multipart)
					return -1;
				if (this.encoded == null)
					this.EncodedStream.Dispose();
				return this.encoded.Length;
			}
		}

		private string GetHeader(string field)
		{
			if (this.empty)
				return null;
			return this.Headers[field];
		}
	}
}
