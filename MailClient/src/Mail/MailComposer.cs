/*
 * Composes a new message. A message id is added to the envelope when it has none. The envelope
 * fields become header fields of a MimeKit message, and ToEntity turns the given part tree into
 * its body, recursively. The message is written once with CRLF line ends, its length is kept as
 * the size, and the bytes are parsed back and wrapped, so MimeStructure and Headers show what was
 * written. The nested MimePart keeps decoded content and rebuilds its MimeKit entity through
 * ToEntity each time its header or encoded streams are read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MimeKit;
using MimeKit.Utils;

namespace MailClient.Mail
{
	/// <summary>
	/// A new message made from an envelope and a MIME structure (usually of
	/// <see cref="MailComposer.MimePart"/>s). MimeKit writes it out in the constructor; the
	/// message is then read back, so its parts give the exact bytes that are sent and stored.
	/// </summary>
	/// <remarks>
	/// The Bcc addresses stay in the envelope only and are not written as a header field. A
	/// message id is made when the envelope has none.
	/// </remarks>
	public class MailComposer : IMail
	{
		private readonly IMailEnvelope envelope;
		private readonly Mail.MimePart structure;
		private readonly long size;

		public MailComposer(IMailEnvelope envelope, IMimePart mimeStructure)
		{
			// A copy of the envelope is made with a generated id; every other field is passed
			// through unchanged.
			if (envelope.MessageId == null)
				envelope = new MailEnvelope(envelope.OriginationDate, envelope.Subject, envelope.From, envelope.Sender, envelope.ReplyTo, envelope.To, envelope.CC, envelope.Bcc, envelope.InReplyTo, MimeUtils.GenerateMessageId(), envelope.Importance);
			this.envelope = envelope;

			MimeMessage message = new MimeMessage();
			// Starting from an empty header list means only the fields added below are written, in
			// this order.
			message.Headers.Clear();
			DateTime date = envelope.OriginationDate;
			// DateTime.MinValue is written as DateTimeOffset.MinValue. An Unspecified kind is
			// taken as UTC, and a Local or Utc kind keeps its own offset.
			message.Headers.Add(HeaderId.Date, date == DateTime.MinValue ? DateUtils.FormatDate(DateTimeOffset.MinValue) : DateUtils.FormatDate(new DateTimeOffset(date.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(date, DateTimeKind.Utc) : date)));
			if (envelope.From != null)
				message.Headers.Add(HeaderId.From, envelope.From.ToEncodedString());
			if (envelope.Sender != null && envelope.From != null && !String.Equals(envelope.Sender.Address, envelope.From.Address, StringComparison.OrdinalIgnoreCase))
				message.Headers.Add(HeaderId.Sender, envelope.Sender.ToEncodedString());
			if (envelope.ReplyTo != null && envelope.From != null && !String.Equals(envelope.ReplyTo.Address, envelope.From.Address, StringComparison.OrdinalIgnoreCase))
				message.Headers.Add(HeaderId.ReplyTo, envelope.ReplyTo.ToEncodedString());
			// Empty To and CC lists give no field, and Bcc is never written.
			if (envelope.To.Count > 0)
				message.Headers.Add(HeaderId.To, envelope.To.ToEncodedString());
			if (envelope.CC.Count > 0)
				message.Headers.Add(HeaderId.Cc, envelope.CC.ToEncodedString());
			// The subject is always present, empty when null, and is encoded as UTF-8 where it is
			// not ASCII.
			message.Headers.Add(HeaderId.Subject, Encoding.UTF8, envelope.Subject ?? String.Empty);
			message.Headers.Add(HeaderId.MessageId, "<" + envelope.MessageId + ">");
			if (envelope.InReplyTo != null)
				message.Headers.Add(HeaderId.InReplyTo, "<" + envelope.InReplyTo + ">");
			// High writes "high", and any other value that is not Normal writes "low".
			if (envelope.Importance != MailImportance.Normal)
				message.Headers.Add(HeaderId.Importance, envelope.Importance == MailImportance.High ? "high" : "low");
			message.Headers.Add(HeaderId.MimeVersion, "1.0");
			message.Body = ToEntity(mimeStructure);

			// The length of the buffer is the size of the whole message. The position is rewound
			// so that Load parses from the first byte.
			MemoryStream buffer = new MemoryStream();
			message.WriteTo(ContentType.FormatOptions, buffer);
			this.size = buffer.Length;
			buffer.Position = 0;
			this.structure = new Mail.MimePart(MimeMessage.Load(buffer));
		}

		/// <summary>
		/// Builds the MimeKit entity of a part: its content is read decoded and encoded again as
		/// the part's transfer encoding says (or as suits the content when that is 7bit, unknown
		/// or other). An embedded message that does not parse is kept as plain content.
		/// </summary>
		internal static MimeEntity ToEntity(IMimePart part)
		{
			ContentType type = part.ContentType;
			MimeEntity result;

			if (type.Type == "multipart")
			{
				// When no boundary is given, the one MimeKit chooses is kept.
				Multipart multipart = new Multipart(type.Subtype);
				if (type.Boundary != null)
					multipart.Boundary = type.Boundary;
				using (Stream preamble = part.ContentStream)
				{
					// The preamble is read as UTF-8, and an empty preamble is left unset.
					string text = new StreamReader(preamble, Encoding.UTF8).ReadToEnd();
					if (text.Length > 0)
						multipart.Preamble = text;
				}
				foreach (IMimePart subpart in part.Subparts)
					multipart.Add(ToEntity(subpart));
				result = multipart;
			}
			else
			{
				// The content is buffered in memory so it can be read again after a failed parse
				// of an embedded message.
				MemoryStream content = new MemoryStream();
				using (Stream stream = part.ContentStream)
					stream.CopyTo(content);
				content.Position = 0;

				MimeMessage embedded = null;
				// Only non-empty message/rfc822 content is tried as a message. On FormatException,
				// the rewound bytes become an ordinary leaf of that type.
				if (type.MediaType == "message/rfc822" && content.Length > 0)
				{
					try
					{
						embedded = MimeMessage.Load(content);
					}
					catch (FormatException)
					{
						content.Position = 0;
					}
				}

				if (embedded != null)
					result = new MessagePart(type.Subtype) { Message = embedded };
				else
				{
					MimeKit.MimePart leaf = new MimeKit.MimePart(type.Type, type.Subtype);
					leaf.Content = new MimeContent(content);
					// Base64, quoted-printable and 8bit are kept as given. SevenBit, Unknown and
					// Other let MimeKit pick an encoding that fits 7-bit transport for this
					// content.
					switch (part.ContentTransferEncoding)
					{
						case ContentTransferEncoding.Base64:			leaf.ContentTransferEncoding = ContentEncoding.Base64;			break;
						case ContentTransferEncoding.QuotedPrintable:	leaf.ContentTransferEncoding = ContentEncoding.QuotedPrintable;	break;
						case ContentTransferEncoding.EightBit:			leaf.ContentTransferEncoding = ContentEncoding.EightBit;		break;
						default:										leaf.ContentTransferEncoding = leaf.GetBestEncoding(EncodingConstraint.SevenBit);	break;
					}
					result = leaf;
				}
			}

			// The boundary is skipped for a multipart because it was already set through
			// Multipart.Boundary above.
			foreach (KeyValuePair<string, string> parameter in type.Parameters)
				if (!(result is Multipart && parameter.Key.Equals("boundary", StringComparison.OrdinalIgnoreCase)))
					result.ContentType.Parameters[parameter.Key] = parameter.Value;
			if (!String.IsNullOrEmpty(part.ContentId))
				result.ContentId = part.ContentId;
			if (!String.IsNullOrEmpty(part.ContentDescription))
				result.Headers.Add(HeaderId.ContentDescription, Encoding.UTF8, part.ContentDescription);
			if (part.ContentDisposition != null)
				result.ContentDisposition = part.ContentDisposition.ToMimeKit();
			if (!String.IsNullOrEmpty(part.ContentLocation))
				result.Headers.Add(HeaderId.ContentLocation, part.ContentLocation);
			// The languages are joined with ", " into one field.
			if (part.ContentLanguage != null && part.ContentLanguage.Count > 0)
				result.Headers.Add(HeaderId.ContentLanguage, String.Join(", ", new List<string>(part.ContentLanguage).ToArray()));
			if (!String.IsNullOrEmpty(part.ContentMD5))
				result.Headers.Add(HeaderId.ContentMd5, part.ContentMD5);
			return result;
		}

		public IMailEnvelope Envelope
		{
			get { return this.envelope; }
		}

		public IMimePart MimeStructure
		{
			get { return this.structure; }
		}

		public MailHeaderDictionary Headers
		{
			get { return this.structure.Headers; }
		}

		public long Size
		{
			get { return this.size; }
		}

		/// <summary>
		/// A part to compose: its content is given decoded and its header fields are set one by
		/// one. A multipart gets its children through <see cref="Subparts"/>; its content is the
		/// preamble. The content stream is read once, when the part is first used.
		/// </summary>
		public class MimePart : IMimePart
		{
			/// <summary>
			/// Until the first read of ContentStream, exactly one of these holds the content. After
			/// that, source is null and content holds the bytes.
			/// </summary>
			private Stream source;
			private byte[] content;
			private readonly ContentType contentType = new ContentType();
			private readonly List<IMimePart> subparts = new List<IMimePart>();

			public MimePart(Stream content)
			{
				// A null stream becomes Stream.Null, so the part has empty content.
				this.source = content ?? Stream.Null;
			}

			public MimePart(byte[] content)
			{
				this.content = content ?? new byte[0];
			}

			public string MediaType
			{
				get { return this.contentType.MediaType; }
				set { this.contentType.MediaType = value; }
			}

			public string CharSet
			{
				get { return this.contentType.CharSet; }
				set { this.contentType.CharSet = value; }
			}

			public string Name
			{
				get { return this.contentType.Name; }
				set { this.contentType.Name = value; }
			}

			public ContentType ContentType
			{
				get { return this.contentType; }
			}

			public string ContentId { get; set; }

			public string ContentDescription { get; set; }

			/// <summary>
			/// This defaults to Unknown, so ToEntity picks the encoding unless it is set.
			/// </summary>
			public ContentTransferEncoding ContentTransferEncoding { get; set; }

			public ContentDisposition ContentDisposition { get; set; }

			public string ContentLocation { get; set; }

			public IList<IMimePart> Subparts
			{
				get { return this.subparts; }
			}

			public Stream ContentStream
			{
				get
				{
					// The first read drains and disposes the source. Each call then returns a new
					// read-only stream over the same bytes, so callers such as ToEntity may
					// dispose it.
					if (this.content == null)
					{
						MemoryStream buffer = new MemoryStream();
						using (this.source)
							this.source.CopyTo(buffer);
						this.source = null;
						this.content = buffer.ToArray();
					}
					return new MemoryStream(this.content, false);
				}
			}

			public Stream HeaderStream
			{
				get
				{
					MemoryStream stream = new MemoryStream();
					// The whole entity is rebuilt on each call, including its content and, for a
					// multipart, all subparts.
					ToEntity(this).Headers.WriteTo(ContentType.FormatOptions, stream);
					stream.Position = 0;
					return stream;
				}
			}

			public Stream EncodedStream
			{
				get
				{
					MemoryStream stream = new MemoryStream();
					ToEntity(this).WriteTo(ContentType.FormatOptions, stream, true);
					stream.Position = 0;
					return stream;
				}
			}

			public MailHeaderDictionary Headers
			{
				// A new dictionary is parsed from freshly written headers on each call, so
				// changing it does not change the part.
				get { return new MailHeaderDictionary(this.HeaderStream); }
			}

			public string ContentMD5
			{
				// No Content-MD5 is set, so ToEntity writes none.
				get { return null; }
			}

			public IList<string> ContentLanguage
			{
				get { return new string[0]; }
			}

			/// <summary>
			/// The encoded size is only known once the part is written, so -1 is reported.
			/// </summary>
			public long ContentLength
			{
				get { return -1; }
			}
		}
	}
}
