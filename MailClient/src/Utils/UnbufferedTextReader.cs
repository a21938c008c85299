/*
 * Decodes text from a stream one byte at a time, so a call never reads the stream past the bytes
 * it consumes, and the stream can still be used directly afterwards through BaseStream. Bytes wait
 * in the byte buffer, with index counting them, until the decoder yields characters.
 */
namespace MailClient.Utils
{
	using System.IO;
	using System.Text;


	public sealed class UnbufferedTextReader : TextReader
	{
		private Stream stream;
		private Decoder decoder;
		private byte[] buffer;
		private char[] charBuffer;
		private int index;


		public UnbufferedTextReader(Stream stream)
		{
			Encoding byteEncoding = new Trivial8BitEncoding();
			this.stream = stream;
			this.decoder = byteEncoding.GetDecoder();
			this.buffer = new byte[byteEncoding.GetMaxByteCount(1024)];
			this.charBuffer = new char[1024];
		}

		/// <summary>
		/// Only drops references; the stream itself is not closed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			this.charBuffer = null;
			this.buffer = null;
			this.decoder = null;
			this.stream = null;
			base.Dispose(disposing);
		}

		public override int Read()
		{
			while (true)
			{
				int ch = this.stream.ReadByte();
				if (ch == -1)
					return -1;
				this.buffer[this.index] = (byte)ch;
				this.index++;
				// Multi-byte sequences keep accumulating until the decoder can produce a
				// character.
				if (this.decoder.GetCharCount(this.buffer, 0, this.index) > 0)
					break;
			}
			this.decoder.GetChars(this.buffer, 0, this.index, this.charBuffer, 0, false);
			this.index = 0;
			return this.charBuffer[0];
		}

		public override string ReadLine()
		{
			int ch = 0;
			int lastCh;
			StringBuilder str = new StringBuilder();
			while (true)
			{
				lastCh = ch;
				ch = this.stream.ReadByte();
				if (ch == -1)
				{
					return null;
				}
				// Lines end only at CR followed by LF; pending bytes are also flushed every 1024
				// to bound the buffer.
				if ((ch == 10 && lastCh == 13) || this.index == 1024)
				{
					int count = this.decoder.GetChars(this.buffer, 0, this.index, this.charBuffer, 0, false);
					str.Append(this.charBuffer, 0, count);
					this.index = 0;
				}
				if (ch == 10 && lastCh == 13)
				{
					break;
				}
				this.buffer[this.index] = (byte)ch;
				this.index++;
			}
			// Drops the CR, which was buffered before the LF arrived; at end of stream null is
			// returned instead.
			return str.ToString(0, str.Length - 1);
		}


		public Stream BaseStream
		{
			get { return this.stream; }
		}
	}
}
