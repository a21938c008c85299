using System;
using System.IO;

namespace MailClient.Streams
{
	/// <summary>
	/// Passes everything through to the stream it wraps, except that closing or disposing it
	/// leaves that stream open.
	/// </summary>
	public class UndisposableStream : Stream
	{
		private readonly Stream stream;

		public UndisposableStream(Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");
			this.stream = stream;
		}

		public override bool CanRead
		{
			get { return this.stream.CanRead; }
		}

		public override bool CanSeek
		{
			get { return this.stream.CanSeek; }
		}

		public override bool CanWrite
		{
			get { return this.stream.CanWrite; }
		}

		public override long Length
		{
			get { return this.stream.Length; }
		}

		public override long Position
		{
			get { return this.stream.Position; }
			set { this.stream.Position = value; }
		}

		public override void Flush()
		{
			this.stream.Flush();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return this.stream.Read(buffer, offset, count);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return this.stream.Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			this.stream.SetLength(value);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			this.stream.Write(buffer, offset, count);
		}

		protected override void Dispose(bool disposing)
		{
			// Written data still reaches the wrapped stream; the stream itself stays open.
			if (disposing && this.stream.CanWrite)
				this.stream.Flush();
			base.Dispose(disposing);
		}
	}
}
