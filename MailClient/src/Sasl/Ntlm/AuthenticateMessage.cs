using System;
using System.Security.Cryptography;
using System.Text;

namespace Sasl.Ntlm
{
	/// <summary>
	/// The third NTLM message, the client's answer to a challenge. It carries an NTLMv2 response
	/// (MS-NLMP 3.3.2) and the LMv2 response; no session key is exchanged, so nothing is signed or
	/// sealed afterwards.
	/// </summary>
	public class AuthenticateMessage : NtlmMessage
	{
		private readonly byte[] lmResponse;
		private readonly byte[] ntResponse;
		private readonly string domain;
		private readonly string workstation;
		private readonly string userName;

		/// <summary>
		/// Computes the responses to the challenge at once. The strings are sent in Unicode when
		/// the challenge chose Unicode, else in OEM (ASCII).
		/// </summary>
		public AuthenticateMessage(ChallengeMessage challenge, string domain, string workstation, string userName, string password, NtlmFlags flags)
			: base(NtlmMessageType.Authenticate)
		{
			this.domain = domain ?? string.Empty;
			this.workstation = workstation ?? string.Empty;
			this.userName = userName ?? string.Empty;

			this.Flags = flags | NtlmFlags.NegotiateNtlm |
				((challenge.Flags & NtlmFlags.NegotiateUnicode) != 0 ? NtlmFlags.NegotiateUnicode : NtlmFlags.NegotiateOEM);
			this.Flags &= ~NtlmFlags.NegotiateVersion;

			// NTOWFv2: HMAC-MD5 keyed with the MD4 hash of the password, over the upper-cased
			// user name and the domain.
			byte[] ntHash;
			using (HashAlgorithm md4 = Mono.Security.Cryptography.MD4.Create())
			{
				ntHash = md4.ComputeHash(Encoding.Unicode.GetBytes(password ?? string.Empty));
			}
			byte[] responseKey;
			using (HMACMD5 hmac = new HMACMD5(ntHash))
			{
				responseKey = hmac.ComputeHash(Encoding.Unicode.GetBytes(this.userName.ToUpperInvariant() + this.domain));
			}

			byte[] serverChallenge = challenge.ServerChallenge;
			byte[] clientChallenge = new byte[8];
			RandomNumberGenerator.Create().GetBytes(clientChallenge);

			// The server's time stamp when it sent one, else now, as a FILETIME.
			byte[] targetInfo = new byte[0];
			byte[] timestamp = BitConverter.GetBytes(DateTime.UtcNow.ToFileTimeUtc());
			AttributeValuePair[] pairs = challenge.TargetInformation;
			if (pairs != null)
			{
				targetInfo = new byte[GetTargetInformationLength(pairs)];
				GetTargetInformation(pairs, targetInfo, 0);
				foreach (AttributeValuePair pair in pairs)
				{
					if (pair.Type == AttributeType.Timestamp && pair.Value.Length == 8)
						timestamp = pair.Value;
				}
			}

			// The NTLMv2 client challenge blob: version 1.1, reserved, time stamp, client
			// challenge, reserved, target information, reserved.
			byte[] blob = new byte[28 + targetInfo.Length + 4];
			blob[0] = 1;
			blob[1] = 1;
			Buffer.BlockCopy(timestamp, 0, blob, 8, 8);
			Buffer.BlockCopy(clientChallenge, 0, blob, 16, 8);
			Buffer.BlockCopy(targetInfo, 0, blob, 28, targetInfo.Length);

			using (HMACMD5 hmac = new HMACMD5(responseKey))
			{
				byte[] proof = hmac.ComputeHash(Concat(serverChallenge, blob));
				ntResponse = Concat(proof, blob);
				lmResponse = Concat(hmac.ComputeHash(Concat(serverChallenge, clientChallenge)), clientChallenge);
			}
		}

		/// <summary>
		/// Layout: signature and type, then six fields (length, maximum length, offset) for the LM
		/// response, NT response, domain, user, workstation and session key at 12 to 52, the flags
		/// at 60, and the payload from byte 64 in that order.
		/// </summary>
		public override byte[] GetBytes()
		{
			Encoding encoding = (Flags & NtlmFlags.NegotiateUnicode) != 0 ? Encoding.Unicode : Encoding.ASCII;
			byte[][] fields = new byte[][]
			{
				lmResponse,
				ntResponse,
				encoding.GetBytes(domain),
				encoding.GetBytes(userName),
				encoding.GetBytes(workstation.ToUpperInvariant()),
				new byte[0]
			};

			int length = 64;
			foreach (byte[] field in fields)
				length += field.Length;

			byte[] message = PrepareMessage(length);
			int offset = 64;
			for (int i = 0; i < fields.Length; i++)
			{
				int at = 12 + i * 8;
				message[at] = message[at + 2] = (byte)fields[i].Length;
				message[at + 1] = message[at + 3] = (byte)(fields[i].Length >> 8);
				message[at + 4] = (byte)offset;
				message[at + 5] = (byte)(offset >> 8);
				Buffer.BlockCopy(fields[i], 0, message, offset, fields[i].Length);
				offset += fields[i].Length;
			}

			uint flags = (uint)Flags;
			message[60] = (byte)flags; message[61] = (byte)(flags >> 8); message[62] = (byte)(flags >> 16); message[63] = (byte)(flags >> 24);
			return message;
		}

		private static byte[] Concat(byte[] first, byte[] second)
		{
			byte[] result = new byte[first.Length + second.Length];
			Buffer.BlockCopy(first, 0, result, 0, first.Length);
			Buffer.BlockCopy(second, 0, result, first.Length, second.Length);
			return result;
		}
	}
}
