using System;
using System.IO;
using System.Text;
using MailClient.Streams;
using MimeKit.Encodings;
using MimeKit.IO;
using MimeKit.IO.Filters;

namespace MailClient.Mail.Streams
{
	/// <summary>
	/// Base64 over another stream: reading decodes what the base stream holds (characters
	/// outside the alphabet are skipped), writing encodes into the base stream. Disposing a
	/// writing stream writes the last group.
	/// </summary>
	public class Base64Stream : Stream
	{
		// 57 bytes encode to one line of 76 characters.
		private const int LineBytes = 57;

		private readonly Stream baseStream;
		private readonly bool closeBaseStream;
		private readonly Base64FormattingOptions options;
		private Stream decoded;
		private readonly byte[] pending = new byte[LineBytes];
		private int pendingCount;

		/// <summary>
		/// A stream that decodes the base stream, and closes it when disposed.
		/// </summary>
		public Base64Stream(Stream baseStream) : this(baseStream, true, Base64FormattingOptions.InsertLineBreaks)
		{
		}

		/// <param name="closeBaseStream">Whether disposing this stream closes the base stream.</param>
		/// <param name="options">Whether writing breaks the encoded text into lines of 76 characters.</param>
		public Base64Stream(Stream baseStream, bool closeBaseStream, Base64FormattingOptions options)
		{
			if (baseStream == null)
				throw new ArgumentNullException("baseStream");
			this.baseStream = baseStream;
			this.closeBaseStream = closeBaseStream;
			this.options = options;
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
			if (this.decoded == null)
			{
				FilteredStream filtered = new FilteredStream(new UndisposableStream(this.baseStream));
				filtered.Add(new DecoderFilter(new Base64Decoder()));
				this.decoded = filtered;
			}
			return this.decoded.Read(buffer, offset, count);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			while (count > 0)
			{
				int n = Math.Min(count, LineBytes - this.pendingCount);
				Buffer.BlockCopy(buffer, offset, this.pending, this.pendingCount, n);
				this.pendingCount += n;
				offset += n;
				count -= n;
				if (this.pendingCount == LineBytes)
					this.WritePending(false);
			}
		}

		private void WritePending(bool last)
		{
			if (this.pendingCount == 0)
				return;
			string text = Convert.ToBase64String(this.pending, 0, this.pendingCount);
			if (this.options == Base64FormattingOptions.InsertLineBreaks && !last)
				text += "\r\n";
			byte[] bytes = Encoding.ASCII.GetBytes(text);
			this.baseStream.Write(bytes, 0, bytes.Length);
			this.pendingCount = 0;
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
				this.WritePending(true);
				if (this.decoded != null)
					this.decoded.Dispose();
				if (this.closeBaseStream)
					this.baseStream.Dispose();
				else if (this.baseStream.CanWrite)
					this.baseStream.Flush();
			}
			base.Dispose(disposing);
		}
	}
}
