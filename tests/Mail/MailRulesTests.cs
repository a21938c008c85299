/*
 * Tests the lower-level rules that the mail model rests on: parsing and encoding addresses, the
 * header dictionary, the ContentType and ContentDisposition strings, the transfer-encoding
 * streams, and charset fallback. Most checks are round trips, where a value is written and then
 * read back. Rebuild joins a parsed multipart back into its bytes the way the doc comment on its
 * test describes. ReadAll disposes each stream after copying it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using MailClient.Mail;
using MailClient.Mail.Streams;
using Xunit;

namespace MailClient.Tests.Mail
{
	/// <summary>
	/// The rules the storage, IMAP and SMTP code rest on: address checks, header values, stored
	/// Content-Type strings, the transfer-encoding streams and how a multipart is rebuilt from its
	/// parts.
	/// </summary>
	public class MailRulesTests
	{
		[Fact]
		public void AnInvalidAddressIsRefusedAndAValidOneKeepsItsName()
		{
			MailAddress address;
			// A failed TryCreate still sets the out value to the shared Invalid instance, not to
			// null.
			Assert.False(MailAddress.TryCreate("not an address", out address));
			Assert.Same(MailAddress.Invalid, address);
			// An address with an empty host is refused as well.
			Assert.False(MailAddress.TryCreate("Name", "user@", out address));
			Assert.Same(MailAddress.Invalid, address);

			Assert.True(MailAddress.TryCreate("\"Doe, Jane\" <jane@example.net>", out address));
			Assert.Equal("Doe, Jane", address.Name);
			Assert.Equal("example.net", address.Host);
			// The comma in the name means it has to be quoted again in the display form.
			Assert.Equal("\"Doe, Jane\" <jane@example.net>", address.ToDisplayString());

			// Stored and typed forms read back the same; text that is no address is kept as given.
			MailAddress encoded = MailAddress.FromEncoded(new MailAddress("Zoë", "zoe@example.org").ToEncodedString());
			Assert.Equal("Zoë", encoded.Name);
			Assert.Equal("zoe@example.org", MailAddress.CreateFromDisplay("Zoë <zoe@example.org>").Address);
			// Converting an empty string gives an address whose Address is empty.
			Assert.Equal(String.Empty, ((MailAddress)String.Empty).Address);
			// The list is split at the commas between addresses, and encoded-word names (here in
			// lower-case q encoding) are decoded.
			MailAddressCollection list = MailAddressCollection.FromEncodedString("a@example.org, =?utf-8?q?B=C3=A4r?= <b@example.org>");
			Assert.Equal("Bär", list[1].Name);
			Assert.Equal(list.Select(a => a.Address), MailAddressCollection.FromEncodedString(list.ToEncodedString()).Select(a => a.Address));
			// AsReadOnly gives a view that throws on Add.
			Assert.Throws<NotSupportedException>(() => list.AsReadOnly().Add(encoded));
		}

		[Fact]
		public void HeaderValuesAreUnfoldedFoundByAnyCaseAndNullWhenAbsent()
		{
			// Header parsing stops at the blank line, so the body line that follows is not read as
			// a header.
			MailHeaderDictionary headers = new MailHeaderDictionary(new MemoryStream(Encoding.ASCII.GetBytes(
				"Received: first\r\nReceived: second\r\nSubject: =?utf-8?q?a?=\r\n =?utf-8?q?b?=\r\n\r\nbody: no header\r\n")));
			// When a header occurs twice, the first value is returned, and the name is matched in
			// any case.
			Assert.Equal("first", headers["RECEIVED"]);
			// A folded header is unfolded: the CRLF plus leading space becomes a single space.
			Assert.Equal("=?utf-8?q?a?= =?utf-8?q?b?=", headers["subject"]);
			// The whitespace between two adjacent encoded words is dropped when they are decoded.
			Assert.Equal("ab", MailHeaderDictionary.DecodeRfc2047Value(headers["subject"]));
			Assert.Null(headers["body"]);
			Assert.Empty(new MailHeaderDictionary(Stream.Null));

			MailEnvelope envelope = new MailEnvelope(new MailHeaderDictionary(new MemoryStream(Encoding.ASCII.GetBytes("Importance: low\r\nDate: not a date\r\n"))));
			Assert.Equal(MailImportance.Low, envelope.Importance);
			// A Date that cannot be parsed gives DateTime.MinValue rather than an exception.
			Assert.Equal(DateTime.MinValue, envelope.OriginationDate);
			// A missing From gives an address with an empty Address, not null.
			Assert.Equal(String.Empty, envelope.From.Address);
		}

		[Fact]
		public void StoredContentTypeAndDispositionStringsReadBackTheSame()
		{
			ContentType type = new ContentType("text/plain");
			type.CharSet = "utf-8";
			type.Name = "Grüße, 2025.txt";
			// ToString must encode the non-ASCII name with its comma so that parsing it again
			// gives the same name.
			ContentType read = new ContentType(type.ToString());
			Assert.Equal("text/plain", read.MediaType);
			// Parameter keys are matched without regard to case.
			Assert.Equal("utf-8", read.Parameters["CHARSET"]);
			Assert.Equal("Grüße, 2025.txt", read.Name);
			Assert.Null(read.Boundary);

			ContentDisposition disposition = new ContentDisposition("inline");
			disposition.FileName = "Bild ä.png";
			ContentDisposition readDisposition = new ContentDisposition(disposition.ToString());
			Assert.True(readDisposition.Inline);
			Assert.Equal("Bild ä.png", readDisposition.FileName);
			// Text that is no media type falls back to application/octet-stream.
			Assert.Equal("application/octet-stream", new ContentType("no type").MediaType);
		}

		[Fact]
		public void TheTransferEncodingStreamsDecodeWhatTheyEncode()
		{
			byte[] data = Enumerable.Range(0, 200).Select(i => (byte)i).ToArray();
			MemoryStream encoded = new MemoryStream();
			// Setting encoded.Position below requires encoded to stay open after this using block.
			using (Base64Stream stream = new Base64Stream(encoded, false, Base64FormattingOptions.InsertLineBreaks))
				stream.Write(data, 0, data.Length);
			string text = Encoding.ASCII.GetString(encoded.ToArray());
			// Lines break after 76 characters. 200 bytes give 268 characters, in lines of 76, 76,
			// 76 and 40.
			Assert.Equal(76, text.IndexOf("\r\n", StringComparison.Ordinal));
			encoded.Position = 0;
			// Built with only the inner stream, Base64Stream decodes as it is read.
			Assert.Equal(data, ReadAll(new Base64Stream(encoded)));

			// The line of a dot and 100 x's is longer than 76 characters and has to be split with
			// soft line breaks.
			byte[] plain = Encoding.UTF8.GetBytes("Grüße aus Köln\r\n." + new string('x', 100) + "\r\nEnde");
			encoded = new MemoryStream();
			using (QuotedPrintableStream stream = new QuotedPrintableStream(encoded, false))
				stream.Write(plain, 0, plain.Length);
			text = Encoding.ASCII.GetString(encoded.ToArray());
			// Each non-ASCII UTF-8 byte becomes =XX in upper-case hex, and the CRLF stays a hard
			// line break.
			Assert.StartsWith("Gr=C3=BC=C3=9Fe aus K=C3=B6ln\r\n", text);
			Assert.All(text.Split(new[] { "\r\n" }, StringSplitOptions.None), line => Assert.True(line.Length <= 76, line));
			encoded.Position = 0;
			Assert.Equal(plain, ReadAll(new QuotedPrintableStream(encoded)));

			AggregatedStream joined = new AggregatedStream();
			joined.AddStream(new MemoryStream(new byte[] { 1, 2 }));
			joined.AddStream(Stream.Null);
			joined.AddStream(new MemoryStream(new byte[] { 3 }));
			// The parts are read one after another, and the empty middle stream adds nothing.
			Assert.Equal(new byte[] { 1, 2, 3 }, ReadAll(joined));

			// The MCP transport copies blobs as one base64 line, read in blocks.
			byte[] blob = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
			// Compared with Convert.ToBase64String there are no line breaks. 5000 bytes make 1667
			// groups, which is 6668 characters, and the last group has one pad character.
			Assert.Equal(Convert.ToBase64String(blob), Encoding.ASCII.GetString(ReadAll(new MailClient.Streams.Base64Utf8EncodeStream(new MemoryStream(blob), false))));
		}

		/// <summary>
		/// The stored message and the IMAP item rebuild a multipart body as its preamble, then for
		/// each part CRLF "--boundary" CRLF, the part header and its encoded body, and the closing
		/// boundary; the S/MIME check hashes the header and encoded body of the signed part. Both
		/// must give the bytes of the message as it came.
		/// </summary>
		[Fact]
		public void AMultipartRebuiltFromItsPartsGivesTheOriginalBytes()
		{
			string body = "This is an S/MIME signed message\r\n" +
				"--s\r\nContent-Type: text/plain\r\n\r\nsigned text\r\n" +
				"--s\r\nContent-Type: application/pkcs7-signature; name=smime.p7s\r\nContent-Transfer-Encoding: base64\r\n\r\nAAAA\r\n" +
				"--s--\r\n";
			IMimePart root = MailMessageTests.Parse("From: a@example.org\r\nContent-Type: multipart/signed; boundary=s\r\n\r\n" + body).MimeStructure;
			// The EncodedStream of the root multipart returns the body after the header exactly,
			// preamble included.
			Assert.Equal(body, MailMessageTests.Read(root.EncodedStream));
			Assert.Equal(body, Rebuild(root));
			// HeaderStream ends with the blank line that separates the header from the body, and
			// EncodedStream leaves out the CRLF that belongs to the next boundary.
			Assert.Equal("Content-Type: text/plain\r\n\r\nsigned text", MailMessageTests.Read(root.Subparts[0].HeaderStream) + MailMessageTests.Read(root.Subparts[0].EncodedStream));
		}

		private static string Rebuild(IMimePart part)
		{
			// A leaf part gives its encoded body without the header, which the caller writes
			// before it.
			if (part.ContentType.Type != "multipart")
				return MailMessageTests.Read(part.EncodedStream);
			// For a multipart, ContentStream is expected to hold the preamble, which is why the
			// rebuild starts with it.
			StringBuilder result = new StringBuilder(MailMessageTests.Read(part.ContentStream));
			foreach (IMimePart subpart in part.Subparts)
				result.Append("\r\n--" + part.ContentType.Boundary + "\r\n").Append(MailMessageTests.Read(subpart.HeaderStream)).Append(Rebuild(subpart));
			// The closing delimiter ends with CRLF, like the parsed body in the test.
			return result.Append("\r\n--" + part.ContentType.Boundary + "--\r\n").ToString();
		}

		[Fact]
		public void AnUnknownCharsetFallsBackByContent()
		{
			byte[] latin1 = { 0x47, 0x72, 0xFC, 0xDF, 0x65 };
			// With no charset, the bytes are not valid UTF-8, so the expected text shows them
			// decoded as a single-byte charset.
			Assert.Equal("Grüße", CharsetEncoding.GetEncoding(null, latin1).GetString(latin1));
			// An unknown charset name is ignored, and bytes that are valid UTF-8 are read as
			// UTF-8.
			Assert.Equal("Grüße", CharsetEncoding.GetEncoding("x-unknown", Encoding.UTF8.GetBytes("Grüße")).GetString(Encoding.UTF8.GetBytes("Grüße")));
			// A known charset name is used as given.
			Assert.Equal("Grüße", CharsetEncoding.GetEncoding("ISO-8859-1").GetString(latin1));
		}

		private static byte[] ReadAll(Stream stream)
		{
			// Copies the whole stream and then disposes it, so the stream cannot be used again.
			MemoryStream result = new MemoryStream();
			using (stream)
				stream.CopyTo(result);
			return result.ToArray();
		}
	}
}
