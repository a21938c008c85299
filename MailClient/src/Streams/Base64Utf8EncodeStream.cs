using System;
using System.IO;
using System.Text;

namespace MailClient.Streams
{
	/// <summary>
	/// Reads a stream and gives its bytes base64-encoded, as UTF-8 (ASCII) text on one line, so
	/// a large binary can be copied into a JSON string without holding it in memory.
	/// </summary>
	public class Base64Utf8EncodeStream : Stream
	{
		// 3 input bytes make 4 output characters; a block of 3 KB encodes to 4 KB.
		private const int BlockSize = 3 * 1024;

		private readonly Stream source;
		private readonly bool leaveOpen;
		private readonly byte[] input = new byte[BlockSize];
		private byte[] output = new byte[0];
		private int outputOffset;
		private bool sourceEnded;

		public Base64Utf8EncodeStream(Stream source, bool leaveOpen)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			this.source = source;
			this.leaveOpen = leaveOpen;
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
			int total = 0;
			while (count > 0)
			{
				if (this.outputOffset == this.output.Length && !this.FillOutput())
					break;
				int n = Math.Min(count, this.output.Length - this.outputOffset);
				Buffer.BlockCopy(this.output, this.outputOffset, buffer, offset, n);
				this.outputOffset += n;
				offset += n;
				count -= n;
				total += n;
			}
			return total;
		}

		/// <summary>
		/// Encodes the next block. Only the last block may be shorter than a multiple of three
		/// bytes, so padding appears at the very end only.
		/// </summary>
		private bool FillOutput()
		{
			if (this.sourceEnded)
				return false;
			int filled = 0;
			while (filled < BlockSize)
			{
				int n = this.source.Read(this.input, filled, BlockSize - filled);
				if (n <= 0)
				{
					this.sourceEnded = true;
					break;
				}
				filled += n;
			}
			if (filled == 0)
				return false;
			this.output = Encoding.ASCII.GetBytes(Convert.ToBase64String(this.input, 0, filled));
			this.outputOffset = 0;
			return true;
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
			if (disposing && !this.leaveOpen)
				this.source.Dispose();
			base.Dispose(disposing);
		}
	}
}
