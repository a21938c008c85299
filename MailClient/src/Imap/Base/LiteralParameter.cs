/*
 * Handles literals, whose byte count is written in braces before the raw bytes. Output writes the
 * "{size}" marker, then waits until Literal signals or the command completes, and only after the
 * signal copies exactly size bytes. FromStream reads an announced literal from the reader's base
 * stream, then reads the rest of that line.
 */
using System;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Globalization;

using MailClient.Utils;

namespace MailClient.Imap.Base
{
	public sealed class LiteralParameter : SpecialParameter, IDisposable
	{
		private readonly Stream stream;
		private readonly long streamSize;
		private readonly AutoResetEvent eventLiteral;

		public LiteralParameter(Stream stream, long streamSize)
		{
			// A size of -1 marks a stream without a known length, so it is buffered in memory
			// first. For example, a 300-byte non-seekable stream becomes a MemoryStream of length
			// 300.
			if (streamSize == -1)
			{
				MemoryStream memoryStream = new MemoryStream();
				Utils.Utils.CopyStream(stream, memoryStream);
				stream = memoryStream;
				stream.Position = 0;

				streamSize = stream.Length;
			}

			this.stream = stream;
			this.streamSize = streamSize;
			eventLiteral = new AutoResetEvent(false);
		}

		public LiteralParameter(Stream stream) : this(stream, stream.CanSeek ? stream.Length : -1)
		{
		}

		~LiteralParameter()
		{
			Dispose();
		}

		public void Dispose()
		{
			eventLiteral.Close();

			GC.SuppressFinalize(this);
		}

		public override string ToString()
		{
			return "{" + streamSize.ToString(CultureInfo.InvariantCulture) + "}";
		}

		public override bool Output(TextWriter wrStream, Command command)
		{
			long bytesRemaining = streamSize;
			byte[] buffer = new byte[65536];
			WaitHandle[] handles = new WaitHandle[] { eventLiteral, command.CompletionEvent };

			Trace.WriteLine(ToString());
			wrStream.WriteLine(ToString());
			wrStream.Flush();

			// Index 1 is the command's completion event, which means the command ended before the
			// go-ahead arrived, so nothing is sent.
			if (WaitHandle.WaitAny(handles) == 1)
			{
				return false;
			}

			while (bytesRemaining > 0)
			{
				int bytesRead = stream.Read(buffer, 0, (int) Math.Min(bytesRemaining, buffer.Length));
				if (bytesRead <= 0)
				{
					throw new EndOfStreamException();
				}
				((StreamWriter) wrStream).BaseStream.Write(buffer, 0, bytesRead);
				bytesRemaining -= bytesRead;
			}

			wrStream.Flush();

			return true;
		}

		/// <summary>
		/// Releases the wait in Output. Because this is an AutoResetEvent, one call releases one
		/// waiter, and the writer and line arguments are not used.
		/// </summary>
		public override void Literal(TextWriter wrStream, string line)
		{
			eventLiteral.Set();
		}

		public static byte[] FromStream(UnbufferedTextReader rdStream, ref string input)
		{
			int bytesRead = 0;
			int length = 0;
			byte[] buffer;

			// Skips the "{", or two characters when the input starts with '~', so "{42}" and
			// "~{42}" both yield "42".
			string sSize = input.Substring(input[0]=='~' ? 2 : 1, input.IndexOf('}')-(input[0]=='~' ? 2 : 1));
			length = int.Parse(sSize, NumberStyles.Integer, CultureInfo.InvariantCulture);
			if (length < 0)
			{
				throw new FormatException();
			}

			byte[] chunk = new byte[Math.Min(length, 65536)];
			using (MemoryStream memoryStream = new MemoryStream())
			{
				while (bytesRead < length)
				{
					int count = rdStream.BaseStream.Read(chunk, 0, Math.Min(chunk.Length, length-bytesRead));
					if (count <= 0)
					{
						throw new EndOfStreamException();
					}
					memoryStream.Write(chunk, 0, count);
					bytesRead += count;
				}

				buffer = memoryStream.ToArray();
			}

			// Hands back the rest of the line that follows the literal, so the caller can keep
			// parsing after it.
			input = rdStream.ReadLine();

			return buffer;
		}
	}
}
