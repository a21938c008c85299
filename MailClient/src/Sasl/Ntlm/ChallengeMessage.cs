/*
 * Builds and parses the NTLM challenge message. The first constructor answers a received negotiate
 * message: it derives the flags from it and draws a random 8-byte challenge. The byte-array
 * constructor fills the same fields through Decode instead. GetBytes writes the fields back as a
 * 48-byte header followed by the target name and then the target information, so anything changed
 * through the properties appears in the next GetBytes call. The challenge buffer is copied on
 * every property read and write, and the finalizer zeroes it.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace Sasl.Ntlm
{
	public class ChallengeMessage : NtlmMessage
	{
		private string				targetName			= null;
		private AttributeValuePair[]targetInformation	= null;
		private byte[]				serverChallenge		= new byte[8];

		public ChallengeMessage(NegotiateMessage negotiateMessage, string targetName) : base(NtlmMessageType.Challenge)
		{
			NtlmFlags messageFlags = NtlmFlags.NegotiateNtlm;

			// Unicode is echoed only when the client offered it; otherwise OEM is chosen, so
			// exactly one of the two encodings is set.
			messageFlags |= ( (negotiateMessage.Flags & NtlmFlags.NegotiateUnicode)!=0? NtlmFlags.NegotiateUnicode: NtlmFlags.NegotiateOEM );
			// The target name is kept only when the client asked for it and a name was supplied; a
			// null name leaves RequestTarget off.
			if((negotiateMessage.Flags & NtlmFlags.RequestTarget) != 0 && targetName!=null)
			{
				this.targetName = targetName;
				messageFlags |= NtlmFlags.RequestTarget|NtlmFlags.TargetTypeDomain;
			}
			Flags = messageFlags;

			// The challenge comes from the cryptographic random generator, so each new instance
			// carries its own value.
			RandomNumberGenerator csp = RandomNumberGenerator.Create();
			csp.GetBytes(serverChallenge);
		}
		
		public ChallengeMessage(byte[] message): base(NtlmMessageType.Challenge)
		{
			Decode(message);
		}

		~ChallengeMessage()
		{
			if(serverChallenge!=null)
			{
				Array.Clear(serverChallenge,0,serverChallenge.Length);
			}
		}

		#region Public_Properties

		public string TargetName
		{
			get{ return targetName; }
			set{ targetName = value; }
		}

		public byte[] ServerChallenge
		{
			// A copy is returned, so callers cannot alter the stored challenge.
			get{ return (byte[])serverChallenge.Clone(); }
			set
			{
				if(value==null)
				{
					throw new ArgumentNullException("ServerChallenge");
				}
				if(value.Length!=8)
				{
					throw new FormatException("Invalid ServerChallenge length.");
				}
				serverChallenge = (byte[])value.Clone();
			}
		}

		public AttributeValuePair[] TargetInformation
		{
			get
			{
				// Returns null whenever NegotiateTargetInfo is not in Flags, even if a list was
				// stored through the setter.
				return (Flags & NtlmFlags.NegotiateTargetInfo) == 0 ? null : (AttributeValuePair[])targetInformation.Clone();
			}
			set
			{
				if(value==null)
				{
					throw new ArgumentNullException("TargetInformation");
				}
				targetInformation = (AttributeValuePair[])value.Clone();
			}
		}

		#endregion

		protected override void Decode(byte[] message)
		{
			base.Decode(message);
			//targetName
			//serverChallenge
			//flags
			//targetInfo

			if(message.Length < 32)
			{
				throw new FormatException("Invalid challenge message length.");
			}

			// Header layout read here: target name length at 12 and its offset at 16, flags at 20,
			// challenge at 24 to 31. Target information length at 40 and its offset at 44 are read
			// only when that flag is set, which is why 48 bytes are then required.
			Flags = (NtlmFlags)BitConverter.ToUInt32(message,20);

			if((Flags & NtlmFlags.RequestTarget) != 0)
			{
				ushort		byteCount = BitConverter.ToUInt16(message,12);
				uint		offset = BitConverter.ToUInt32(message,16);
				// The sum is widened to long so a large offset cannot wrap around and slip past
				// the bounds check.
				if((long)offset + byteCount > message.Length)
				{
					throw new FormatException("Invalid target name.");
				}
				if((Flags & NtlmFlags.NegotiateUnicode) != 0)
				{
					targetName = Encoding.Unicode.GetString(message,(int)offset,byteCount);
				}
				else
				{
					targetName = Encoding.ASCII.GetString(message,(int)offset,byteCount);
				}
			}

			Buffer.BlockCopy(message,24,serverChallenge,0,8);

			if((Flags & NtlmFlags.NegotiateTargetInfo) != 0)
			{
				if(message.Length < 48)
				{
					throw new FormatException("Invalid challenge message length.");
				}

				ushort byteCount = BitConverter.ToUInt16(message,40);
				uint offset = BitConverter.ToUInt32(message,44);

				long end = (long)offset + byteCount;
				if(end > message.Length)
				{
					throw new FormatException("Invalid target information.");
				}

				// The first pass checks every record (2-byte type, 2-byte length, then the value)
				// against the block end and counts the records, so the array can be sized before
				// the second pass copies the values. For example, a 12-byte block holding a record
				// of length 4 and then one of length 0 steps through 0, 8 and 12 and yields two
				// pairs.
				int tiCount = 0;

				for(uint i=offset;i<offset+byteCount;i += BitConverter.ToUInt16(message,(int)i+2)+4u)
				{
					if((long)i + 4 > end || (long)i + 4 + BitConverter.ToUInt16(message,(int)i+2) > end)
					{
						throw new FormatException("Invalid target information.");
					}
					tiCount++;
				}
				targetInformation = new AttributeValuePair[tiCount];

				uint p=0;
				for(uint i=offset;i<offset+byteCount;i += BitConverter.ToUInt16(message,(int)i+2)+4u)
				{
					byte[] buffer = new byte[BitConverter.ToUInt16(message,(int)i+2)];
					Buffer.BlockCopy(message,(int)i+4,buffer,0,buffer.Length);
					targetInformation[p] = new AttributeValuePair((AttributeType)BitConverter.ToUInt16(message,(int)i),buffer);
					p++;
				}
			}
		}

		public override byte[] GetBytes()
		{
			ushort targetNameByteCount = 0;
			// The target name always starts right after the 48-byte header, and the target
			// information follows it. A three-character Unicode name takes 6 bytes, which puts the
			// information at offset 54.
			uint targetNameOffset = 48;
			byte[] targetNameBytes = null;

			ushort targetInformationByteCount = 0;
			uint targetInformationOffset = 48;

			//remove unsupported flags.
			Flags &= ~( NtlmFlags.RequestTarget | NtlmFlags.NegotiateTargetInfo | NtlmFlags.NegotiateVersion );

			// RequestTarget and NegotiateTargetInfo, cleared just above, are added back only when
			// the matching field is non-null, so the flags agree with what is written;
			// NegotiateVersion stays cleared.
			if(targetName!=null)
			{
				Flags |= NtlmFlags.RequestTarget;

				if((Flags & NtlmFlags.NegotiateUnicode) != 0)
				{
					targetNameBytes = Encoding.Unicode.GetBytes(targetName);
				}
				else
				{
					targetNameBytes = Encoding.ASCII.GetBytes(targetName);
				}

				targetNameByteCount = (ushort)targetNameBytes.Length;
				targetInformationOffset += targetNameByteCount;
			}

			if(targetInformation!=null)
			{
				Flags |= NtlmFlags.NegotiateTargetInfo;
				targetInformationByteCount += NtlmMessage.GetTargetInformationLength(targetInformation);
			}

			byte[] message = PrepareMessage(48+targetNameByteCount+targetInformationByteCount);

			// Each payload descriptor holds the same 16-bit length twice, followed by a
			// little-endian 32-bit offset; the target information descriptor at 40 to 47 uses the
			// same layout.
			message[12] = message[14] = (byte)targetNameByteCount;
			message[13] = message[15] = (byte)(targetNameByteCount >> 8);

			message[16] = (byte)	targetNameOffset;
			message[17] = (byte)   (targetNameOffset >> 8);
			message[18] = (byte)   (targetNameOffset >> 16);
			message[19] = (byte)   (targetNameOffset >> 24);

			message[20] = (byte)	(uint)Flags;
			message[21] = (byte)    ((uint)Flags >> 8);
			message[22] = (byte)    ((uint)Flags >> 16);
			message[23] = (byte)    ((uint)Flags >> 24);

			Buffer.BlockCopy(serverChallenge,0,message,24,serverChallenge.Length);

			//Reserved 8  bytes 32-39

			message[40] = message[42] = (byte)targetInformationByteCount;
			message[41] = message[43] = (byte)(targetInformationByteCount >> 8);

			message[44] = (byte)targetInformationOffset;
			message[45] = (byte)(targetInformationOffset >> 8);
			message[46] = (byte)(targetInformationOffset >> 16);
			message[47] = (byte)(targetInformationOffset >> 24);

			if(targetName!=null)
			{
				Buffer.BlockCopy(targetNameBytes,0,message,(int)targetNameOffset,targetNameByteCount);
			}

			if(targetInformation!=null)
			{
				NtlmMessage.GetTargetInformation(targetInformation,message,(int)targetInformationOffset);
			}

			return message;
		}
	}
}
