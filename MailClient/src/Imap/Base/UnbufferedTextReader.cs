/*
 * Decodes ASCII text from a stream one byte at a time, so the stream is never read past the
 * returned character or line terminator. Read and ReadLine share the byte buffer and its fill
 * count.
 */
using System.IO;
using System.Text;

namespace MailClient.Imap.Base
{
    public sealed class UnbufferedTextReader : TextReader
    {
        private Stream stream;
        private Decoder decoder;
        private byte[] buffer;
        private char[] charBuffer;
        /// <summary>
        /// Count of undecoded bytes in buffer, reset to zero after each decode.
        /// </summary>
        private int index;

        public UnbufferedTextReader(Stream stream)
        {
            this.stream = stream;
            decoder = Encoding.ASCII.GetDecoder();
            buffer = new byte[Encoding.ASCII.GetMaxByteCount(1024)];
            charBuffer = new char[1024];
        }

        protected override void Dispose(bool disposing)
        {
            charBuffer = null;
            buffer = null;
            decoder = null;
            stream = null;
            base.Dispose(disposing);
        }

        public override int Read()
        {
            // Bytes are added until the decoder reports a complete character, which for ASCII is
            // each byte.
            do
            {
                int b = stream.ReadByte();
                if (b == -1) return -1;
                buffer[index++] = (byte)b;
            }
            while (decoder.GetCharCount(buffer, 0, index) == 0);

            decoder.GetChars(buffer, 0, index, charBuffer, 0, false);
            index = 0;
            return charBuffer[0];
        }

        public override string ReadLine()
        {
            int current = 0;
            int previous;
            StringBuilder sb = new StringBuilder();
            while (true)
            {
                previous = current;
                current = stream.ReadByte();
                if (current == -1)
                {
                    // A partial line before end of stream is discarded.
                    return null;
                }
                // Pending bytes are decoded into sb at CRLF or once 1024 are held, before the
                // current byte is stored, so buffer cannot overflow.
                if ((current == 10 && previous == 13) || index == 1024)
                {
                    int len = decoder.GetChars(buffer, 0, index, charBuffer, 0, false);
                    sb.Append(charBuffer, 0, len);
                    index = 0;
                }
                if (current == 10 && previous == 13) break;
                buffer[index++] = (byte)current;
            }
            // The CR was decoded but the LF never stored, so dropping the last char strips the CR:
            // "A1 OK\r\n" gives "A1 OK".
            return sb.ToString(0, sb.Length - 1);
        }

        public Stream BaseStream
        {
            get { return stream; }
        }
    }
}
