/*
 * Checks the SASL client mechanisms against fixed expected values and against the test IMAP
 * server. CRAM-MD5 and NTLM are run on hand-built challenges, and their answers are compared byte
 * by byte. The factory's choice is checked for several lists of offered mechanisms. Authenticate
 * drives a whole AUTHENTICATE exchange over TCP, feeding each server challenge to the client and
 * returning the tagged status. Pair, Field and Concat build and read the NTLM byte layouts.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using MailClient.Tests.Accounts;
using Sasl;
using Sasl.Mechanisms;
using Xunit;

namespace MailClient.Tests.Sasl
{
	/// <summary>
	/// The SASL mechanisms the protocols log in with: a published vector, the choice among the
	/// mechanisms a server offers, and whole exchanges with dovecot's IMAP server.
	/// </summary>
	public class SaslTests
	{
		/// <summary>
		/// A settable credential; the tests fill only the properties a mechanism needs.
		/// </summary>
		private sealed class Credential : IClientCredential
		{
			public string UserName { get; set; }
			public string Password { get; set; }
			public string Domain { get; set; }
		}

		[Fact]
		public void CramMD5AnswersTheRfc2195Challenge()
		{
			ISaslClient client = new CramMD5().CreateClient(new Credential { UserName = "tim", Password = "tanstaaftanstaaf" }, "imap");
			// CRAM-MD5 sends nothing until the server's challenge arrives, and one answer
			// completes it.
			Assert.False(client.HasInitialResponse);
			byte[] response = client.EvaluateChallenge(Encoding.ASCII.GetBytes("<1896.697170952@postoffice.reston.mci.net>"));
			// The answer is the user name, a space, and the digest in lower-case hex.
			Assert.Equal("tim b913a602c7eda7a495b4e6e7334d3890", Encoding.ASCII.GetString(response));
			Assert.True(client.IsComplete);
		}

		/// <summary>
		/// The cases show that names match regardless of case, that PLAIN is passed over even when
		/// offered, and that a list with no supported mechanism gives null.
		/// </summary>
		[Theory]
		[InlineData("CRAM-MD5", new[] { "PLAIN", "LOGIN", "cram-md5" })]
		[InlineData("DIGEST-MD5", new[] { "LOGIN", "DIGEST-MD5", "NTLM" })]
		[InlineData("LOGIN", new[] { "PLAIN", "LOGIN", "ANONYMOUS" })]
		[InlineData(null, new[] { "PLAIN", "XOAUTH2", "OTP", "EXTERNAL" })]
		public void TheFactoryPicksTheStrongestOfferedPasswordMechanism(string expected, string[] offered)
		{
			ISaslMechanism mechanism = SaslFactory.GetMechanism(offered);
			Assert.Equal(expected, mechanism == null ? null : mechanism.Name);
		}

		[Theory]
		[InlineData("CRAM-MD5")]
		[InlineData("DIGEST-MD5")]
		[InlineData("LOGIN")]
		public void DovecotAcceptsTheRightPasswordAndRefusesAWrongOne(string name)
		{
			string password = TestServers.Start();
			ISaslMechanism mechanism = SaslFactory.GetMechanism(new[] { name });
			// The password comes from TestServers.Start; appending one character must turn OK into
			// NO for each mechanism.
			Assert.Equal("OK", Authenticate(mechanism, new Credential { UserName = "u1", Password = password, Domain = string.Empty }));
			Assert.Equal("NO", Authenticate(mechanism, new Credential { UserName = "u1", Password = password + "x", Domain = string.Empty }));
		}

		[Fact]
		public void NtlmAnswersWithAnNtlmV2ResponseUnderTheMsNlmpKey()
		{
			// MS-NLMP 4.2.4: user "User", domain "Domain", password "Password", server challenge
			// 0123456789abcdef, target information NetBIOS domain "Domain" and computer "Server".
			byte[] serverChallenge = { 0x01, 0x23, 0x45, 0x67, 0x89, 0xab, 0xcd, 0xef };
			// Each target-information pair is a type, a byte length and UTF-16 text, and four zero
			// bytes end the list.
			byte[] targetInfo = Concat(Pair(2, "Domain"), Pair(1, "Server"), new byte[4]);
			// The challenge's fixed part takes 48 bytes, and the target information follows right
			// after it.
			byte[] challenge = new byte[48 + targetInfo.Length];
			// Writes the signature, message type 2 at offset 8, the flags at 20 and the server
			// challenge at 24. It then writes the target information's length twice, at 40 and 42,
			// and its offset, 48, at 44.
			Buffer.BlockCopy(Encoding.ASCII.GetBytes("NTLMSSP\0"), 0, challenge, 0, 8);
			challenge[8] = 2;
			BitConverter.GetBytes(0x00800000u | 0x00080000u | 0x200u | 0x1u).CopyTo(challenge, 20);
			serverChallenge.CopyTo(challenge, 24);
			BitConverter.GetBytes((ushort)targetInfo.Length).CopyTo(challenge, 40);
			BitConverter.GetBytes((ushort)targetInfo.Length).CopyTo(challenge, 42);
			BitConverter.GetBytes(48).CopyTo(challenge, 44);
			targetInfo.CopyTo(challenge, 48);

			ISaslClient client = new Ntlm().CreateClient(new Credential { UserName = "User", Password = "Password", Domain = "Domain" }, "imap");
			Assert.True(client.HasInitialResponse);
			// The initial response is a type 1 message, read from its type byte at offset 8.
			Assert.Equal(1, client.EvaluateChallenge(new byte[0])[8]);
			// The client answers the challenge with a type 3 message, after which the exchange is
			// complete.
			byte[] message = client.EvaluateChallenge(challenge);
			Assert.True(client.IsComplete);

			Assert.Equal(3, message[8]);
			// Field reads a length at the given offset and the data's offset four bytes later;
			// here 28, 36 and 20 hold the domain, the user and the NT response.
			Assert.Equal("Domain", Encoding.Unicode.GetString(Field(message, 28)));
			Assert.Equal("User", Encoding.Unicode.GetString(Field(message, 36)));
			byte[] ntResponse = Field(message, 20);
			// The first 16 bytes of the NT response are the proof, and the rest is the blob it was
			// computed over.
			byte[] blob = new byte[ntResponse.Length - 16];
			Buffer.BlockCopy(ntResponse, 16, blob, 0, blob.Length);
			Assert.Equal(new byte[] { 1, 1, 0, 0 }, new[] { blob[0], blob[1], blob[2], blob[3] });
			// Base64 strings of equal byte counts have equal length, so Contains holds only when
			// the blob's bytes from offset 28 match the target information.
			Assert.Contains(Convert.ToBase64String(targetInfo), Convert.ToBase64String(blob, 28, targetInfo.Length));

			// NTOWFv2 of the vector, as published.
			byte[] responseKey = { 0x5e, 0xC6, 0xe8, 0x18, 0x07, 0xc9, 0x40, 0xFF, 0xa2, 0x39, 0x6e, 0xd1, 0x62, 0x88, 0x55, 0x5d };
			using (var hmac = new System.Security.Cryptography.HMACMD5(responseKey))
			{
				// Recomputes the proof as HMAC-MD5 of the server challenge followed by the blob,
				// under the expected key, and compares it with the response's first 16 bytes.
				byte[] proof = hmac.ComputeHash(Concat(serverChallenge, blob));
				Assert.Equal(BitConverter.ToString(proof), BitConverter.ToString(ntResponse, 0, 16));
			}
		}

		private static byte[] Pair(ushort type, string value)
		{
			byte[] bytes = Encoding.Unicode.GetBytes(value);
			return Concat(BitConverter.GetBytes(type), BitConverter.GetBytes((ushort)bytes.Length), bytes);
		}

		private static byte[] Field(byte[] message, int at)
		{
			// The length is a 16-bit value at the offset, and the data offset is a 32-bit value
			// four bytes after it.
			byte[] value = new byte[BitConverter.ToUInt16(message, at)];
			Buffer.BlockCopy(message, BitConverter.ToInt32(message, at + 4), value, 0, value.Length);
			return value;
		}

		private static byte[] Concat(params byte[][] parts)
		{
			MemoryStream result = new MemoryStream();
			foreach (byte[] part in parts)
				result.Write(part, 0, part.Length);
			return result.ToArray();
		}

		/// <summary>
		/// Runs AUTHENTICATE over a plain IMAP connection and returns the tagged status.
		/// </summary>
		private static string Authenticate(ISaslMechanism mechanism, IClientCredential credential)
		{
			using (TcpClient tcp = new TcpClient("127.0.0.1", TestServers.ImapPort))
			using (NetworkStream stream = tcp.GetStream())
			{
				tcp.ReceiveTimeout = 10000;
				StreamReader reader = new StreamReader(stream, Encoding.ASCII);
				StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
				// Reads and drops the server's greeting before the command is sent.
				reader.ReadLine();

				ISaslClient client = mechanism.CreateClient(credential, "imap");
				string command = "a AUTHENTICATE " + mechanism.Name;
				if (client.HasInitialResponse)
					command += " " + Convert.ToBase64String(client.EvaluateChallenge(new byte[0]));
				writer.WriteLine(command);
				while (true)
				{
					string line = reader.ReadLine();
					// A line tagged "a" ends the exchange, and its second word is the status, such
					// as OK or NO.
					if (line.StartsWith("a "))
						return line.Split(' ')[1];
					Assert.StartsWith("+", line);
					byte[] challenge = Convert.FromBase64String(line.Substring(1).Trim());
					// Once the client is complete, a further challenge is answered with an empty
					// line, which lets the server finish with its tagged status.
					writer.WriteLine(client.IsComplete ? string.Empty : Convert.ToBase64String(client.EvaluateChallenge(challenge)));
				}
			}
		}
	}
}
