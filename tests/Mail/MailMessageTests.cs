/*
 * Tests that the mail model round-trips: a fixed multipart EML goes through MailParser and
 * MailView, and a MailEnvelope plus MailComposer.MimePart tree is written as MIME text and parsed
 * back. The static helpers Parse and Read are also used by MailRulesTests. Each Read call disposes
 * the stream it is given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MailClient.Mail;
using Xunit;

namespace MailClient.Tests.Mail
{
	/// <summary>
	/// The three jobs of the mail model: reading a message, composing one, and the view that the
	/// message window and SMTP send use.
	/// </summary>
	public class MailMessageTests
	{
		// multipart/mixed: multipart/alternative (plain + HTML) and a PDF attachment; RFC 2047
		// subject and display name; a preamble.
		internal const string Eml =
			"Return-Path: <anna@example.org>\r\n" +
			"From: =?utf-8?B?QW5uYSBNw7xsbGVy?= <anna@example.org>\r\n" +
			"To: bob@example.net, \"Carl, C.\" <carl@example.net>\r\n" +
			"Cc: dora@example.net\r\n" +
			"Subject: =?iso-8859-1?Q?Gr=FC=DFe_aus_K=F6ln?=\r\n" +
			"Date: Tue, 1 Apr 2025 10:00:00 +0200\r\n" +
			"Message-ID: <m1@example.org>\r\n" +
			"In-Reply-To: <m0@example.net>\r\n" +
			"X-Priority: 1 (Highest)\r\n" +
			"X-Mozilla-Status: 0001\r\n" +
			"MIME-Version: 1.0\r\n" +
			"Content-Type: multipart/mixed; boundary=\"outer\"\r\n" +
			"\r\n" +
			"This is a multi-part message in MIME format.\r\n" +
			"--outer\r\n" +
			"Content-Type: multipart/alternative; boundary=\"inner\"\r\n" +
			"\r\n" +
			"--inner\r\n" +
			"Content-Type: text/plain; charset=utf-8\r\n" +
			"Content-Transfer-Encoding: quoted-printable\r\n" +
			"\r\n" +
			"Hallo B=C3=B6b\r\n" +
			"--inner\r\n" +
			"Content-Type: text/html; charset=utf-8\r\n" +
			"\r\n" +
			"<p>Hallo</p>\r\n" +
			"--inner--\r\n" +
			"\r\n" +
			"--outer\r\n" +
			"Content-Type: application/pdf; name=\"report.pdf\"\r\n" +
			"Content-Transfer-Encoding: base64\r\n" +
			"Content-Disposition: attachment; filename*=utf-8''B%C3%BCro.pdf\r\n" +
			"\r\n" +
			"JVBERi0xLjQK\r\n" +
			"--outer--\r\n";

		/// <summary>
		/// Encodes the text as UTF-8 bytes and parses them from a MemoryStream. Eml holds only
		/// ASCII, so its byte count equals its length.
		/// </summary>
		internal static MailParser Parse(string eml)
		{
			return new MailParser(new MemoryStream(Encoding.UTF8.GetBytes(eml)));
		}

		/// <summary>
		/// Reads the whole stream as UTF-8 text and then disposes it, so pass a stream that is no
		/// longer needed.
		/// </summary>
		internal static string Read(Stream stream)
		{
			using (stream)
				return new StreamReader(stream, Encoding.UTF8).ReadToEnd();
		}

		[Fact]
		public void AnEmlParsesIntoEnvelopePartsAttachmentsAndHeaders()
		{
			// Eml has no Reply-To header, which is why ReplyTo below is expected to be the very
			// same object as From.
			MailParser mail = Parse(Eml);

			IMailEnvelope envelope = mail.Envelope;
			Assert.Equal("Grüße aus Köln", envelope.Subject);
			Assert.Equal("Anna Müller", envelope.From.Name);
			Assert.Equal("anna@example.org", envelope.From.Address);
			Assert.Same(envelope.From, envelope.ReplyTo);
			Assert.Equal(new[] { "bob@example.net", "carl@example.net" }, envelope.To.Select(a => a.Address));
			Assert.Equal("Carl, C.", envelope.To[1].Name);
			Assert.Equal("dora@example.net", envelope.CC[0].Address);
			// The +0200 offset is subtracted, so 10:00 in the header becomes 08:00 UTC.
			Assert.Equal(new DateTime(2025, 4, 1, 8, 0, 0, DateTimeKind.Utc), envelope.OriginationDate);
			Assert.Equal("m1@example.org", envelope.MessageId);
			Assert.Equal("m0@example.net", envelope.InReplyTo);
			// X-Priority 1 is expected to map to High.
			Assert.Equal(MailImportance.High, envelope.Importance);
			// Size counts the bytes of the encoded message, not its characters.
			Assert.Equal(Encoding.UTF8.GetByteCount(Eml), mail.Size);

			// The lookup key is lower case while the header is written in mixed case, so lookup
			// must ignore case.
			Assert.Equal("0001", mail.Headers["x-mozilla-status"]);
			// Headers keep the raw encoded-word form, and DecodeRfc2047Value is a separate step.
			Assert.Equal("Grüße aus Köln", MailHeaderDictionary.DecodeRfc2047Value(mail.Headers["Subject"]));

			IMimePart root = mail.MimeStructure;
			Assert.Equal("multipart/mixed", root.ContentType.MediaType);
			IMimePart alternative = root.Subparts[0];
			Assert.Equal("multipart/alternative", alternative.ContentType.MediaType);
			IMimePart plain = alternative.Subparts[0];
			Assert.Equal(ContentTransferEncoding.QuotedPrintable, plain.ContentTransferEncoding);
			// ContentStream undoes the quoted-printable transfer encoding and gives the decoded
			// content, not the encoded text.
			Assert.Equal("Hallo Böb", Read(plain.ContentStream));
			Assert.Equal("<p>Hallo</p>", Read(alternative.Subparts[1].ContentStream));

			// Only the PDF counts as an attachment; the plain and HTML alternatives are body
			// parts.
			Attachment attachment = Assert.Single(new MailView(mail).Attachments);
			Assert.Same(root.Subparts[1], attachment.MimePart);
			// The name comes from the RFC 2231 filename* of Content-Disposition, not from the name
			// parameter of Content-Type.
			Assert.Equal("Büro.pdf", attachment.FileName);
			Assert.Equal("application/pdf", attachment.ContentType);
			MemoryStream pdf = new MemoryStream();
			attachment.MimePart.ContentStream.CopyTo(pdf);
			Assert.Equal("%PDF-1.4\n", Encoding.ASCII.GetString(pdf.ToArray()));
		}

		[Fact]
		public void AComposedMessageWritesMimeThatParsesBackTheSame()
		{
			MailAddress from = new MailAddress("Jürgen Groß", "juergen@example.org");
			MailAddressCollection to = new MailAddressCollection();
			to.Add(new MailAddress("Doe, Jane", "jane@example.net"));
			MailAddressCollection bcc = new MailAddressCollection();
			bcc.Add(new MailAddress("hidden@example.net"));
			// The same address is passed three times; the asserts further down show that the
			// argument before the message ID is In-Reply-To.
			MailEnvelope envelope = new MailEnvelope(new DateTime(2025, 5, 6, 7, 8, 9, DateTimeKind.Utc), "Bericht für März", from, from, from, to, new MailAddressCollection(), bcc, "x@example.net", "c1@example.org", MailImportance.Low);

			MailComposer.MimePart text = new MailComposer.MimePart(Encoding.UTF8.GetBytes("Anbei der Bericht.\r\nGrüße"));
			text.MediaType = "text/plain";
			text.CharSet = "utf-8";
			text.ContentTransferEncoding = ContentTransferEncoding.QuotedPrintable;
			// Casting wraps at 256, so the 300 bytes are 0 to 255 and then 0 to 43. Every byte
			// value occurs, which tests that base64 keeps binary data intact.
			byte[] data = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
			MailComposer.MimePart file = new MailComposer.MimePart(new MemoryStream(data));
			file.MediaType = "application/octet-stream";
			file.Name = "daten.bin";
			file.ContentDisposition = new ContentDisposition("attachment");
			file.ContentDisposition.FileName = "daten.bin";
			file.ContentTransferEncoding = ContentTransferEncoding.Base64;
			// A multipart container has no content of its own, so it gets an empty stream and
			// holds its children in Subparts.
			MailComposer.MimePart mixed = new MailComposer.MimePart(Stream.Null);
			mixed.MediaType = "multipart/mixed";
			mixed.Subparts.Add(text);
			mixed.Subparts.Add(file);

			MailComposer composed = new MailComposer(envelope, mixed);
			string written = Read(new MailView(composed).Stream);
			// Bcc recipients must not appear anywhere in the written message.
			Assert.DoesNotContain("hidden@example.net", written);
			// No raw non-ASCII may remain: headers and body text both have to be encoded.
			Assert.DoesNotContain("ü", written);
			// Every written line, headers included, must be at most 78 characters.
			Assert.All(written.Replace("\r\n", "\n").Split('\n'), line => Assert.True(line.Length <= 78, line));

			// The text is read back as ASCII, which the previous checks showed to be enough.
			MailParser parsed = new MailParser(new MemoryStream(Encoding.ASCII.GetBytes(written)));
			// The size the composer reports must equal the byte count of what it writes.
			Assert.Equal(composed.Size, parsed.Size);
			Assert.Equal("Bericht für März", parsed.Envelope.Subject);
			Assert.Equal("Jürgen Groß", parsed.Envelope.From.Name);
			Assert.Equal("Doe, Jane", parsed.Envelope.To[0].Name);
			Assert.Equal(envelope.OriginationDate, parsed.Envelope.OriginationDate);
			Assert.Equal("c1@example.org", parsed.Envelope.MessageId);
			Assert.Equal("x@example.net", parsed.Envelope.InReplyTo);
			Assert.Equal(MailImportance.Low, parsed.Envelope.Importance);
			Assert.Equal(2, parsed.MimeStructure.Subparts.Count);
			// The quoted-printable round trip must keep the CRLF inside the text.
			Assert.Equal("Anbei der Bericht.\r\nGrüße", Read(parsed.MimeStructure.Subparts[0].ContentStream));
			MemoryStream bytes = new MemoryStream();
			parsed.MimeStructure.Subparts[1].ContentStream.CopyTo(bytes);
			Assert.Equal(data, bytes.ToArray());
			Assert.Equal("daten.bin", Assert.Single(new MailView(parsed).Attachments).FileName);
		}

		[Fact]
		public void TheViewStreamIsTheWholeMessageAndListsOnlyAttachments()
		{
			MailParser mail = Parse(Eml);
			// The view stream gives the message byte for byte, preamble included.
			Assert.Equal(Eml, Read(new MailView(mail).Stream));

			string plain = "From: a@example.org\r\nSubject: x\r\n\r\nHello\r\n";
			string html = "From: a@example.org\r\nContent-Type: text/html\r\n\r\n<b>Hi</b>\r\n";
			// The image is referenced by cid from the HTML, so it is content of the related part
			// and not an attachment.
			string related = "From: a@example.org\r\nContent-Type: multipart/related; boundary=r\r\n\r\n--r\r\nContent-Type: text/html\r\n\r\n<img src=cid:i1>\r\n--r\r\nContent-Type: image/png\r\nContent-ID: <i1>\r\n\r\nx\r\n--r--\r\n";
			Assert.Empty(new MailView(Parse(plain)).Attachments);
			Assert.Empty(new MailView(Parse(html)).Attachments);
			Assert.Empty(new MailView(Parse(related)).Attachments);
			// ContentId is expected without the angle brackets of the header.
			Assert.Equal("i1", Parse(related).MimeStructure.Subparts[1].ContentId);
			Assert.Equal(plain, Read(new MailView(Parse(plain)).Stream));
		}
	}
}
