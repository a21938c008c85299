/*
 * Concatenates the added streams behind a read-only, forward-only Stream. The current field
 * indexes the stream being read, and each Read returns data from that stream alone, moving on only
 * when it reports end of data.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace MailClient.Mail.Streams
{
	/// <summary>
	/// Reads the streams added to it one after the other, as one stream. Disposing it disposes
	/// them.
	/// </summary>
	public class AggregatedStream : Stream
	{
		private readonly List<Stream> streams = new List<Stream>();
		/// <summary>
		/// Only grows, so a stream that is used up is never read again.
		/// </summary>
		private int current;

		public AggregatedStream()
		{
		}

		public void AddStream(Stream stream)
		{
			if (stream != null)
				this.streams.Add(stream);
		}

		public override bool CanRead
		{
			get { return true; }
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override bool CanWrite
		{
			get { return false; }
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
			while (this.current < this.streams.Count)
			{
				int n = this.streams[this.current].Read(buffer, offset, count);
				// Without the count check, a zero-byte request would step current past every
				// stream. A short read returns as it is, without filling the rest from the next
				// stream.
				if (n > 0 || count == 0)
					return n;
				this.current++;
			}
			return 0;
		}

		public override void Flush()
		{
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}

		protected override void Dispose(bool disposing)
		{
			// Streams that Read never reached are disposed too.
			if (disposing)
				foreach (Stream stream in this.streams)
					stream.Dispose();
			base.Dispose(disposing);
		}
	}
}
