/*
 * Holds one MIME part of a stored message together with its subpart tree. The tree is rebuilt
 * either from database fields or by copying any IMimePart, recursing through its subparts and
 * giving them dotted names. Header and body bytes live in memory. When they are null and the part
 * belongs to a stored message, the getters first load them through the mail repository. The body
 * is kept either transfer-encoded or decoded, as contentIsEncoded says, and EncodedStream and
 * ContentStream produce the other form on demand.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.IO;
using MailClient.Mail;
using MailClient.Utils;
using MailClient.Mail.Streams;
using MailClient.Storage.Data;
using System.Globalization;

namespace MailClient.Storage.Data.SQLite
{
    class DbMimePart : IStoredMimePart, IMimePart
    {
        internal DbMimePart parent;
        /// <summary>
        /// Non-zero when the part belongs to a message in the database; only then do the getters
        /// ask the repository for missing bytes.
        /// </summary>
        internal ulong messageId;
        internal string partName;

        private readonly ContentType contentType;
        private readonly string contentId;
        private readonly string contentDescription;
        private readonly ContentTransferEncoding contentTransferEncoding;
        private readonly string contentMD5;
        private readonly string[] contentLanguage;
        private readonly string contentLocation;
        /// <summary>
        /// True when content holds the transfer-encoded bytes, false when it holds the decoded
        /// bytes.
        /// </summary>
        internal bool contentIsEncoded;
        /// <summary>
        /// Null means the bytes are not in memory; a Stream.Null source also leaves them null.
        /// </summary>
        internal byte[] header;
        internal byte[] content;
        private readonly long contentLength;
        private object synchronizationKey;
        private readonly ContentDisposition contentDisposition;
        private MailHeaderDictionary headers;
        private bool isHeaderDownloaded;
        private bool isContentDownloaded;

        internal List<IMimePart> subParts;

        /// <summary>
        /// Builds a part from stored fields only: header and content stay null until loaded, and
        /// the subpart list starts empty.
        /// </summary>
        public DbMimePart(string partName, ContentType contentType, string contentId, string contentDescription, ContentTransferEncoding contentTransferEncoding, string contentMD5, ContentDisposition contentDisposition, string[] contentLanguage, string contentLocation, string synchronizationKey, ulong messageId, bool contentIsEncoded, long contentLength, bool isHeaderDownloaded, bool isContentDownloaded)
        {
            this.partName = partName;

            this.contentType = contentType;
            this.contentId = contentId;
            this.contentDescription = contentDescription;
            this.contentTransferEncoding = contentTransferEncoding;
            this.contentMD5 = contentMD5;
            this.contentDisposition = contentDisposition;
            this.contentLanguage = contentLanguage;
            this.contentLocation = contentLocation;

            this.synchronizationKey = synchronizationKey;
            this.messageId = messageId;
            this.contentIsEncoded = contentIsEncoded;
            this.contentLength = contentLength;

            this.isHeaderDownloaded = isHeaderDownloaded;
            this.isContentDownloaded = isContentDownloaded;

            this.subParts = new List<IMimePart>();
        }

        private DbMimePart(DbMimePart parent, IMimePart mimePart, string partName, bool contentIsEncoded)
        {
            this.parent = parent;

			// Only the root of a copied tree gets a null name and becomes "TEXT"; subpart names
			// are built from the parameter, not from this field.
			this.partName = partName ?? "TEXT";	   // Normal message

            this.contentType = mimePart.ContentType;
            this.contentId = mimePart.ContentId;
            this.contentDescription = mimePart.ContentDescription;
            this.contentTransferEncoding = mimePart.ContentTransferEncoding;
            this.contentMD5 = mimePart.ContentMD5;
            this.contentDisposition = mimePart.ContentDisposition;
            // Copies the language list, so later changes to the source list do not reach this
            // part.
            this.contentLanguage = new List<string>(mimePart.ContentLanguage).ToArray();
            this.contentLocation = mimePart.ContentLocation;
            this.contentLength = mimePart.ContentLength;

            this.header = this.StreamToArray(mimePart.HeaderStream);

            if (this.header != null)      // The header is downloaded.
                this.isHeaderDownloaded = true;

            IStoredMimePart storedPart = mimePart as IStoredMimePart;
            if (storedPart != null) this.synchronizationKey = storedPart.SynchronizationKey;

            if (this.contentType.MediaType.Equals("multipart/signed", StringComparison.OrdinalIgnoreCase))	 // Always kept encoded even when it says 7bit !
                this.contentIsEncoded = true;
            else
                this.contentIsEncoded = contentIsEncoded;

            // A multipart keeps its body as ContentStream gives it. Its children are copied with
            // this part's encoding flag, so every part under a multipart/signed is stored encoded
            // too.
            if (this.contentType.Type.Equals("multipart", StringComparison.OrdinalIgnoreCase))
            {
                this.subParts = new List<IMimePart>(mimePart.Subparts.Count);
                int counter = 1;

                foreach (IMimePart subPart in mimePart.Subparts)
                {
                    // Children are numbered from 1 in source order: the root's children are "1"
                    // and "2", and the children of "2" are "2.1" and "2.2".
                    this.subParts.Add(new DbMimePart(this,
                        subPart,
                        ((String.IsNullOrEmpty(partName) ? "" : partName + ".") + counter.ToString(CultureInfo.InvariantCulture)),
                        this.contentIsEncoded));
                    counter++;
                }

                this.content = this.StreamToArray(mimePart.ContentStream);

                if (this.content != null) this.isContentDownloaded = true;
            }
            else
            {
                this.subParts = new List<IMimePart>(0);

                // A leaf stores the encoded or the decoded body according to the flag. A
                // Stream.Null source leaves content null and the part not marked downloaded.
                if (this.contentIsEncoded)
                    this.content = this.StreamToArray(mimePart.EncodedStream);
                else
                    this.content = this.StreamToArray(mimePart.ContentStream);

                if (this.content != null) this.isContentDownloaded = true;
            }
        }

        /// <summary>
        /// Copies a whole tree with decoded leaf bodies, except under multipart/signed, where the
        /// bodies stay encoded.
        /// </summary>
        public DbMimePart(IMimePart mimePart) : this(null, mimePart, null, false) { }



        /// <summary>
        /// Returns null for Stream.Null, so missing bytes can be told apart from an empty body. A
        /// MemoryStream yields all of its bytes whatever its position. Any other stream is read
        /// from its current position, with the buffer presized to its length when it can seek.
        /// </summary>
        private byte[] StreamToArray(Stream stream)
        {
            if (stream == Stream.Null) return null;

            MemoryStream ms = stream as MemoryStream;
            if (ms != null) return ms.ToArray();

            ms = new MemoryStream(stream.CanSeek ? (int)stream.Length : 0);
            MailClient.Utils.Utils.CopyStream(stream, ms);
            return ms.ToArray();
        }

        #region IMimePart Members

        public string ContentDescription
        {
            get
            {
                return this.contentDescription;
            }
        }

        public ContentDisposition ContentDisposition
        {
            get
            {
                return this.contentDisposition;
            }
        }

        public string ContentId
        {
            get
            {
                return this.contentId;
            }
        }

        public IList<string> ContentLanguage
        {
            get
            {
                return new ReadOnlyCollection<string>(this.contentLanguage);
            }
        }

        public string ContentLocation
        {
            get
            {
                return this.contentLocation;
            }
        }

        public string ContentMD5
        {
            get
            {
                return this.contentMD5;
            }
        }

        public ContentTransferEncoding ContentTransferEncoding
        {
            get
            {
                return this.contentTransferEncoding;
            }
        }

        public ContentType ContentType
        {
            get
            {
                // A part without a stored type is treated as text/plain, with a new object made on
                // each call.
                return contentType ?? new ContentType("text/plain");
            }
        }

        /// <summary>
        /// Tries, in order: the stored encoded bytes of a leaf, Base64 or quoted-printable encoding
        /// of the decoded body, a rebuilt multipart body, and finally the decoded body as it is.
        /// </summary>
        public Stream EncodedStream
        {
            get
            {
                if (this.contentIsEncoded && !ContentType.MediaType.StartsWith("multipart/", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Missing bytes are loaded only for a part of a stored message; any other part
                    // returns Stream.Null.
                    if (this.messageId != 0 && this.content == null)
                    {
                        ((DbMailRepository)RepositoryFactory.MailRepository).LoadMimePartContent(this);
                    }

                    if (this.content != null)
                        return new MemoryStream(this.content);
                    else
                        return Stream.Null;
                }

                if (this.contentTransferEncoding == ContentTransferEncoding.Base64)
                {
                    Stream target = this.ContentStream;
                    if (target == Stream.Null) return Stream.Null;

                    Stream result = new MemoryStream();
                    // Re-encodes the decoded body into a new buffer with line breaks, then rewinds
                    // the buffer so the caller reads from the start.
                    using (Base64Stream b64stream = new Base64Stream(result, false, Base64FormattingOptions.InsertLineBreaks))
                    {
                        MailClient.Utils.Utils.CopyStream(target, b64stream);
                    }
                    
                    result.Position = 0;
                    return result;
                }

                if (this.contentTransferEncoding == ContentTransferEncoding.QuotedPrintable)
                {
                    Stream target = this.ContentStream;
                    if (target == Stream.Null) return Stream.Null;

                    Stream result = new MemoryStream();
                    using (QuotedPrintableStream qpstream = new QuotedPrintableStream(result, false))
                    {
                        MailClient.Utils.Utils.CopyStream(target, qpstream);
                    }

                    result.Position = 0;
                    return result;
                }

                // Reassembles the body: the part's own content, then a delimiter line, header and
                // encoded body for each subpart, then the closing delimiter. With boundary "b" and
                // two subparts this gives content, CRLF--b CRLF, header1, body1, CRLF--b CRLF,
                // header2, body2, CRLF--b-- CRLF.
                if (this.ContentType.MediaType.StartsWith("multipart/", StringComparison.InvariantCultureIgnoreCase))
                {
                    string boundary = this.ContentType.Boundary;
                    AggregatedStream result = new AggregatedStream();
                    result.AddStream(this.ContentStream);

                    foreach (IMimePart part in this.Subparts)
                    {
                     result.AddStream(new MemoryStream(Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n")));
                        result.AddStream(part.HeaderStream);
                        result.AddStream(part.EncodedStream);
                    }

                    result.AddStream(new MemoryStream(Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n")));
                    return result;
                }

				return this.ContentStream;
            }
        }

        public Stream ContentStream
        {
            get
            {
                // For an encoded leaf it wraps EncodedStream, which then returns the stored bytes
                // directly, so the two getters do not call each other in a loop. Base64 and
                // quoted-printable are decoded on read; other encodings are returned unchanged.
                if (this.contentIsEncoded && !this.ContentType.Type.Equals("multipart", StringComparison.OrdinalIgnoreCase))
                {
                    Stream encoded = this.EncodedStream;
                    if (encoded == Stream.Null) return Stream.Null;

                    if (this.contentTransferEncoding == ContentTransferEncoding.Base64)
                        return new Base64Stream(encoded);
                    
                    if (this.contentTransferEncoding == ContentTransferEncoding.QuotedPrintable)
                        return new QuotedPrintableStream(encoded);

                    return encoded;
                }

                if (this.messageId != 0 && this.content == null)
                {
                    ((DbMailRepository)RepositoryFactory.MailRepository).LoadMimePartContent(this);
                }

                if (this.content != null)
                    return new MemoryStream(this.content);
                else
                    return Stream.Null;
            }
        }

        public Stream HeaderStream
        {
            get
            {
                if (this.messageId != 0 && this.header == null)
                {
                    ((DbMailRepository)RepositoryFactory.MailRepository).LoadMimePartContent(this);
                }

                if (this.header != null)
                    return new MemoryStream(this.header);
                else
                    return Stream.Null;
            }
        }

        public MailHeaderDictionary Headers
        {
            get
            {
                // Parsed from HeaderStream on first access and reused afterwards.
                if (this.headers == null) this.headers = new MailHeaderDictionary(this.HeaderStream);

                return this.headers;
             }
        }

        public IList<IMimePart> Subparts
        {
            get
            {
                return this.subParts.AsReadOnly();
            }
        }
        #endregion

        #region IStoredMimePart Members

        public object SynchronizationKey
        {
            get
            {
                return this.synchronizationKey;
            }
            set
            {
                this.synchronizationKey = value;
            }
        }

        #endregion


        public bool IsHeaderDownloaded
        {
            get
            {
                return this.isHeaderDownloaded;
            }
        }

        public bool IsContentDownloaded
        {
            get
            {
                // A text/plain part not marked downloaded still counts as downloaded when its body
                // can be read; reading it may load the bytes from the repository.
                if (!this.isContentDownloaded && String.Equals(this.ContentType.MediaType, "text/plain", StringComparison.OrdinalIgnoreCase))
                {
                    return (this.ContentStream != Stream.Null);
                }

                return this.isContentDownloaded;
            }
        }

        public long ContentLength
        {
            get
            {
                return this.contentLength;
            }
        }

        /// <summary>
        /// Depth-first search by exact part name, root first, so "2.1" is found under child "2".
        /// Every subpart must be a DbMimePart, as in trees from the copying constructor, because
        /// the loop casts each one.
        /// </summary>
        public DbMimePart FindPart(string name)
        {
            if (this.ToString().Equals(name)) return this;

            DbMimePart result;
            foreach (DbMimePart part in this.Subparts)
            {
                result = part.FindPart(name);
                if (result != null) return result;
            }
            return null;
        }

		/// <summary>
		/// Replaces the header bytes and marks them downloaded. A Stream.Null argument leaves
		/// header null while still setting the flag.
		/// </summary>
		public void SetHeader(Stream stream)
		{
			this.header = this.StreamToArray(stream);
            this.isHeaderDownloaded = true;
		}

		/// <summary>
		/// When the incoming form matches the stored form, the bytes are kept as they are. Encoded
		/// input for a part stored decoded is wrapped in a Base64 or quoted-printable decoder, and
		/// stored unchanged for any other encoding. Decoded input for a part stored encoded throws.
		/// </summary>
		public void SetContent(Stream stream, bool encoded)
		{
			if (encoded != this.contentIsEncoded)
			{
				if (!this.contentIsEncoded)
				{
					if (this.contentTransferEncoding == ContentTransferEncoding.Base64)
					{
						stream = new Base64Stream(stream);
					}
					else if (this.contentTransferEncoding == ContentTransferEncoding.QuotedPrintable)
					{
						stream = new QuotedPrintableStream(stream);
					}
				}
				else
				{
					throw new NotSupportedException();
				}
			}
			this.content = this.StreamToArray(stream);
            this.isContentDownloaded = true;
		}

        /// <summary>
        /// The part name, such as "TEXT" or "1.2", which FindPart matches.
        /// </summary>
        public override string ToString()
        {
            return this.partName;
        }
    }
}
