/*
 * Rebuilds a message body stored in a DBX file as a chain of segments. Each segment starts with a
 * header that gives its data length and the offset of the next segment. The constructor follows
 * the chain until the offset is 0 or 0xFFFFFFFF, reads each segment's data, and joins the pieces
 * into one array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using MailClient.Utils;

namespace MailClient.Importers.Dbx
{
	internal class Message
	{
		private byte[] body;

		public byte[] Body
		{
			get { return body; }
		}

		/// <summary>
		/// Pack = 1 keeps the four UInt32 fields at 16 contiguous bytes with no padding.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		private struct BodyHeaderStruct
		{
			public UInt32 ObjectMarker;
			public UInt32 BodyLength;
			public UInt32 SegmentLength;
			public UInt32 NextSegmentPtr;
		}

		internal Message(Stream inputStream, Int64 offset)
		{
			List<byte[]> data = new List<byte[]>();
			int count = 0;
			int position = 0;
			BinaryReader reader = new BinaryReader(inputStream);
			HashSet<Int64> visitedOffsets = new HashSet<Int64>();

			while (offset != 0 && offset != 0xFFFFFFFF)
			{
				// An offset that has been visited before means the chain is circular, so reading
				// stops with an exception.
				if (!visitedOffsets.Add(offset))
					throw new InvalidDataException("Message body segments form a loop.");
				inputStream.Seek(offset, SeekOrigin.Begin);
				BodyHeaderStruct structure = Utils.Utils.ReadStruct<BodyHeaderStruct>(reader);
				Int64 remaining = Math.Max(0L, inputStream.Length - inputStream.Position);
				// The read is capped by the bytes left in the stream; if a segment claims 512
				// bytes but only 100 remain, 100 are read.
				int length = (int)Math.Min((Int64)structure.SegmentLength, Math.Min(remaining, (Int64)Int32.MaxValue));
				data.Add(reader.ReadBytes(length));
				offset = structure.NextSegmentPtr;
				// checked makes a total beyond Int32.MaxValue throw instead of wrapping to a
				// negative size.
				count = checked(count + length);
			}

			body = new byte[count];
			foreach (byte[] item in data)
			{
				Array.Copy(item, 0, body, position, item.Length);
				position += item.Length;
			}
		}
	}
}
