using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using InternetProtocol;
using MailClient.Mail;
using MailClient.UI.Mail;
using Xunit;

namespace MailClient.Tests.UI
{
	/// <summary>
	/// The message view hands a message to the msg: protocol and navigates its browser to
	/// msg://id/viewable; the protocol serves the page the display handlers make of it.
	/// </summary>
	public class MsgProtocolTests
	{
		// multipart/mixed: multipart/alternative (plain + HTML with a remote picture) and an
		// attachment.
		private const string Eml =
			"From: Anna <anna@example.org>\r\n" +
			"To: bob@example.net\r\n" +
			"Subject: Report\r\n" +
			"Date: Tue, 1 Apr 2025 10:00:00 +0200\r\n" +
			"MIME-Version: 1.0\r\n" +
			"Content-Type: multipart/mixed; boundary=\"outer\"\r\n" +
			"\r\n" +
			"--outer\r\n" +
			"Content-Type: multipart/alternative; boundary=\"inner\"\r\n" +
			"\r\n" +
			"--inner\r\n" +
			"Content-Type: text/plain; charset=utf-8\r\n" +
			"\r\n" +
			"Hallo <Bob>\r\n" +
			"--inner\r\n" +
			"Content-Type: text/html; charset=iso-8859-1\r\n" +
			"Content-Transfer-Encoding: quoted-printable\r\n" +
			"\r\n" +
			"<p>Gr=FC=DFe</p><img src=3D\"http://tracker.example.com/p.gif\">\r\n" +
			"--inner--\r\n" +
			"--outer\r\n" +
			"Content-Type: application/pdf; name=\"a.pdf\"\r\n" +
			"Content-Disposition: attachment; filename=\"a.pdf\"\r\n" +
			"Content-Transfer-Encoding: base64\r\n" +
			"\r\n" +
			"JVBERi0xLjQK\r\n" +
			"--outer--\r\n";

		/// <summary>
		/// Returns the protocol as well as the page, so callers can check the ContentType it
		/// reported.
		/// </summary>
		private static MsgProtocol open(string url, out string page)
		{
			InternetSessionRegistry.Register("msg", new MsgProtocolHandlerFactory());
			MsgProtocol protocol = (MsgProtocol)InternetSessionRegistry.GetFactory("msg").GetIInternetProtocol();
			using (Stream stream = protocol.Start(url))
			using (MemoryStream buffer = new MemoryStream())
			{
				stream.CopyTo(buffer);
				ContentType type = new ContentType(protocol.ContentType);
				// Decoding by the charset the protocol reports, not a fixed one, keeps the text
				// check valid for whatever charset it serves.
				page = CharsetEncoding.GetEncoding(type.CharSet).GetString(buffer.ToArray());
			}
			return protocol;
		}

		[Fact]
		public void ServesTheHtmlAlternativeAndBlocksRemoteContent()
		{
			IMail mail = new MailParser(new MemoryStream(Encoding.ASCII.GetBytes(Eml)));
			List<string> asked = new List<string>();
			// The callback records each remote URL it is asked about and returns false to refuse
			// it. The test expects exactly one request, for the image, and its src replaced by
			// about:blank.
			string id = MsgProtocol.AddMessage(mail, new MailView(mail), url => { asked.Add(url); return false; }, null);
			// The finally removes the message so its id stays registered after this test only if
			// removal fails.
			try
			{
				string page;
				MsgProtocol protocol = open("msg://" + id + "/viewable", out page);

				Assert.StartsWith("text/html", protocol.ContentType);
				// The HTML alternative is chosen over the plain one, with its quoted-printable and
				// iso-8859-1 encoding decoded.
				Assert.Contains("<p>Grüße</p>", page);
				Assert.DoesNotContain("Hallo", page);
				Assert.Equal(new[] { "http://tracker.example.com/p.gif" }, asked);
				Assert.Contains("src=\"about:blank\"", page);

				// The plain alternative, escaped, when the user reads in plain text.
				open("msg://" + id + "/viewable-plain", out page);
				// The plain alternative comes back HTML-escaped, so "<Bob>" appears as an
				// entity-encoded string.
				Assert.Contains("Hallo &lt;Bob&gt;", page);

				// The attachment by its index in the view.
				open("msg://" + id + "/attachment:0", out page);
				// Index 0 is the message's only attachment, served decoded from base64.
				Assert.StartsWith("%PDF", page);
			}
			finally
			{
				MsgProtocol.RemoveMessage(id);
			}
		}

		[Fact]
		public void ASignedMessageWithoutPartsIsDecodedAsItCame()
		{
			IMail mail = new MailParser(new MemoryStream(Encoding.ASCII.GetBytes(
				"From: anna@example.org\r\nSubject: Signed\r\nContent-Type: multipart/signed; boundary=\"s\"\r\n\r\nNo parts here.\r\n")));
			Task<IMail> decoding = Task.Run(() => (IMail)new SMimeDecoder(mail));
			// The decoder runs on a task with a 10 second limit, so a hang fails the test instead
			// of stalling the run.
			Assert.True(decoding.Wait(10000));
			Assert.Equal("multipart/signed", decoding.Result.MimeStructure.ContentType.MediaType);
			// A multipart/signed message with no parts keeps its media type and ends up with an
			// empty list of subparts.
			Assert.Empty(decoding.Result.MimeStructure.Subparts);
		}

		[Fact]
		public void RefusesAnUnknownOrRemovedMessage()
		{
			IMail mail = new MailParser(new MemoryStream(Encoding.ASCII.GetBytes(Eml)));
			string id = MsgProtocol.AddMessage(mail, new MailView(mail), null, null);
			MsgProtocol.RemoveMessage(id);

			string page;
			// Start throws FileNotFoundException both for a removed id and for one that was never
			// added.
			Assert.Throws<FileNotFoundException>(() => open("msg://" + id + "/viewable", out page));
			Assert.Throws<FileNotFoundException>(() => open("msg://999999/viewable", out page));
		}
	}
}
