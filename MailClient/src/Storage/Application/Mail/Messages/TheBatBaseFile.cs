using System;
using System.Collections.Generic;
using System.IO;
using MailClient.Mail;

namespace MailClient.Storage.Application.Mail.Messages
{
	/// <summary>
	/// Reads the messages of a message base (.tbb) of The Bat!. The file starts with a 3080-byte
	/// header (the base's own settings, not needed here); then each message follows as a 48-byte
	/// head and the message itself as it was received. Numbers are little-endian. The head:
	/// <code>
	/// 0x00  uint  (marker)
	/// 0x04  uint  length of the head (48)
	/// 0x08  uint  time the message was received, seconds since 1970-01-01 UTC
	/// 0x0C  uint  message id
	/// 0x10  uint  status: 0x01 deleted, 0x02 read, 0x04 replied, 0x08 forwarded, 0x10 flagged
	/// 0x14  uint  length of the message that follows the head
	/// </code>
	/// </summary>
	public class TheBatBaseFile
	{
		public const int HeaderLength = 3080;
		public const int MessageHeadLength = 48;

		[Flags]
		private enum MessageStatus : uint
		{
			Deleted = 0x01,
			Read = 0x02,
			Replied = 0x04,
			Forwarded = 0x08,
			Flagged = 0x10
		}

		private readonly Stream stream;

		public TheBatBaseFile(Stream stream)
		{
			if (stream.Length < HeaderLength)
				throw new InvalidDataException("The file is too short for a message base.");
			this.stream = stream;
		}

		/// <summary>
		/// The messages of the base that are not deleted, in the order they are stored. They are
		/// read one by one as the enumeration goes on, so the stream must stay open until it ends.
		/// </summary>
		public IEnumerable<MailItem> Messages
		{
			get
			{
				BinaryReader reader = new BinaryReader(stream);
				long position = HeaderLength;
				while (position + MessageHeadLength <= stream.Length)
				{
					stream.Seek(position, SeekOrigin.Begin);
					reader.ReadUInt32();
					uint headLength = reader.ReadUInt32();
					uint received = reader.ReadUInt32();
					reader.ReadUInt32();
					MessageStatus status = (MessageStatus)reader.ReadUInt32();
					uint length = reader.ReadUInt32();

					long start = position + Math.Max(headLength, (uint)MessageHeadLength);
					if (start + length > stream.Length)
						throw new InvalidDataException("A message runs beyond the end of the message base.");
					position = start + length;

					if ((status & MessageStatus.Deleted) != 0)
						continue;

					stream.Seek(start, SeekOrigin.Begin);
					byte[] message = reader.ReadBytes((int)length);
					MailItem mail = new MailItem(new MailParser(new MemoryStream(message)), new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(received), null, null, null);

					MailFlags flags = MailFlags.None;
					if ((status & MessageStatus.Read) != 0)
						flags |= MailFlags.HasBeenRead;
					if ((status & MessageStatus.Replied) != 0)
						flags |= MailFlags.RepliedTo;
					if ((status & MessageStatus.Forwarded) != 0)
						flags |= MailFlags.Forwarded;
					if ((status & MessageStatus.Flagged) != 0)
						flags |= MailFlags.Flagged;
					mail.Flags |= flags;

					yield return mail;
				}
			}
		}
	}
}
