using System;
using System.IO;
using MailClient.Streams;
using MimeKit.Encodings;
using MimeKit.IO;
using MimeKit.IO.Filters;

namespace MailClient.Mail.Streams
{
	/// <summary>
	/// Quoted-printable over another stream: reading decodes what the base stream holds,
	/// writing encodes into the base stream in lines of at most 76 characters ending in CRLF.
	/// Disposing a writing stream writes what is still held back.
	/// </summary>
	public class QuotedPrintableStream : Stream
	{
		private readonly Stream baseStream;
		private readonly bool closeBaseStream;
		private FilteredStream filtered;
		private bool writing;

		/// <summary>
		/// A stream that decodes the base stream, and closes it when disposed.
		/// </summary>
		public QuotedPrintableStream(Stream baseStream) : this(baseStream, true)
		{
		}

		/// <param name="closeBaseStream">Whether disposing this stream closes the base stream.</param>
		public QuotedPrintableStream(Stream baseStream, bool closeBaseStream)
		{
			if (baseStream == null)
				throw new ArgumentNullException("baseStream");
			this.baseStream = baseStream;
			this.closeBaseStream = closeBaseStream;
		}

		public override bool CanRead
		{
			get { return this.baseStream.CanRead; }
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override bool CanWrite
		{
			get { return this.baseStream.CanWrite; }
		}

		public override long Length
		{
			get { throw new NotSupportedException(); }
		}

		public override long Position
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (this.filtered == null)
			{
				this.filtered = new FilteredStream(new UndisposableStream(this.baseStream));
				this.filtered.Add(new DecoderFilter(new QuotedPrintableDecoder()));
			}
			return this.filtered.Read(buffer, offset, count);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (this.filtered == null)
			{
				this.filtered = new FilteredStream(new UndisposableStream(this.baseStream));
				this.filtered.Add(new EncoderFilter(new QuotedPrintableEncoder(76)));
				this.filtered.Add(new Unix2DosFilter());
				this.writing = true;
			}
			this.filtered.Write(buffer, offset, count);
		}

		public override void Flush()
		{
			this.baseStream.Flush();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.filtered != null)
				{
					if (this.writing)
						this.filtered.Flush();
					this.filtered.Dispose();
				}
				if (this.closeBaseStream)
					this.baseStream.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
