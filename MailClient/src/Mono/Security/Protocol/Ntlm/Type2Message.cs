/*
 * Builds and parses the NTLM type 2 (challenge) message, which carries an 8-byte nonce and the
 * negotiation flags. A new instance gets a random nonce and default flags; the byte-array
 * constructor fills both from the message through Decode. GetBytes writes them back into a 40-byte
 * layout, with the length at offsets 16–17, the flags at 20–23 and the nonce at 24–31.
 */
extern alias MonoSecurity;
using System;
using System.Security.Cryptography;

namespace Mono.Security.Protocol.Ntlm
{
	public class Type2Message : MessageBase
	{
		private byte[] _nonce;

		public Type2Message()
			: base(2)
		{
			_nonce = new byte[8];
			RandomNumberGenerator rng = RandomNumberGenerator.Create();
			rng.GetBytes(_nonce);
			Flags = (MonoSecurity::Mono.Security.Protocol.Ntlm.NtlmFlags)(NtlmFlags.NegotiateUnicode | NtlmFlags.NegotiateNtlm | NtlmFlags.NegotiateAlwaysSign);
		}

		public Type2Message(byte[] message)
			: base(2)
		{
			_nonce = new byte[8];
			Decode(message);
		}

		/// <summary>
		/// Zeroes the nonce when the object is finalized, so the challenge bytes do not stay in
		/// released memory.
		/// </summary>
		~Type2Message()
		{
			if (_nonce != null)
				Array.Clear(_nonce, 0, _nonce.Length);
		}

		public byte[] Nonce
		{
			// Returns a copy, so callers cannot change the stored nonce through the returned
			// array.
			get { return (byte[])_nonce.Clone(); }
			set
			{
				if (value == null)
					throw new ArgumentNullException("Nonce");
				if (value.Length != 8)
					throw new ArgumentException("Invalid Nonce Length (should be 8 bytes).", "Nonce");
				_nonce = (byte[])value.Clone();
			}
		}

		protected override void Decode(byte[] message)
		{
			base.Decode(message);
			// Flags sit at bytes 20–23 and the nonce at 24–31.
			// MessageBase comes from Mono.Security, whose NtlmFlags is another type than this copy.
			Flags = (MonoSecurity::Mono.Security.Protocol.Ntlm.NtlmFlags)BitConverter.ToUInt32(message, 20);
			Buffer.BlockCopy(message, 24, _nonce, 0, 8);
		}

		public override byte[] GetBytes()
		{
			byte[] data = PrepareMessage(40);
			// The buffer length is written low byte first into offsets 16 and 17.
			short messageLength = (short)data.Length;
			data[16] = (byte)messageLength;
			data[17] = (byte)(messageLength >> 8);
			int flags = (int)Flags;
			data[20] = (byte)flags;
			data[21] = (byte)((uint)flags >> 8);
			data[22] = (byte)((uint)flags >> 16);
			data[23] = (byte)((uint)flags >> 24);
			Buffer.BlockCopy(_nonce, 0, data, 24, _nonce.Length);
			return data;
		}
	}
}
