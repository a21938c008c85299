using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using MailClient.Protocols.Jabber.HTTPServer;
using Xunit;

namespace MailClient.Tests.Jabber
{
	/// <summary>
	/// The HTTP server of out-of-band file transfers: the contact is sent a URL and fetches the
	/// offered file from it. It listens on loopback here (the OOBAddress setting).
	/// </summary>
	public class OobServerTests
	{
		[Fact]
		public void AnOfferedFileIsServedAndAnyOtherNameIsNotFound()
		{
			string file = Path.Combine(Path.GetTempPath(), "oob-" + Guid.NewGuid().ToString("N") + ".txt");
			File.WriteAllText(file, "the offered file");
			HTTPServer server = new HTTPServer(15236);
			server.LocalAddress = IPAddress.Loopback;
			string started = null, completed = null, failed = null;
			server.OnSendStarted += (sender, e) => started = e.Filename;
			server.OnSendCompleted += (sender, e) => completed = e.Filename;
			server.OnError += (sender, e) => failed = e.Filename;
			try
			{
				server.AddFileMapping("Notes.txt", file);
				server.Listen();
				Assert.True(server.Listening);

				using (WebClient client = new WebClient())
				{
					Assert.Equal("the offered file", Encoding.UTF8.GetString(client.DownloadData("http://127.0.0.1:15236/notes.txt")));
					Assert.True(JabberServer.WaitFor(() => completed != null, 5));
					Assert.Equal("notes.txt", started);
					Assert.Equal("notes.txt", completed);

					WebException notFound = Assert.Throws<WebException>(() => client.DownloadData("http://127.0.0.1:15236/other.txt"));
					Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)notFound.Response).StatusCode);
					Assert.True(JabberServer.WaitFor(() => failed != null, 5));
					Assert.Equal("other.txt", failed);
				}
			}
			finally
			{
				server.Close();
				File.Delete(file);
			}
		}

		[Fact]
		public void ClosingTheServerWhileItWaitsForAClientLeavesTheProcessRunning()
		{
			HTTPServer server = new HTTPServer(15237);
			server.LocalAddress = IPAddress.Loopback;
			server.Listen();
			Assert.True(server.Listening);
			server.Close();
			// The pending accept ends on an I/O thread once the socket is closed.
			Thread.Sleep(1000);
		}

		/// <summary>
		/// The out-of-band manager closes the server after the last offer and starts it again for
		/// the next one when it is not listening.
		/// </summary>
		[Fact]
		public void AServerClosedAfterAnOfferListensAgainForTheNext()
		{
			string file = Path.Combine(Path.GetTempPath(), "oob-" + Guid.NewGuid().ToString("N") + ".txt");
			File.WriteAllText(file, "the next file");
			HTTPServer server = new HTTPServer(15238);
			server.LocalAddress = IPAddress.Loopback;
			try
			{
				server.Listen();
				server.Close();
				server.AddFileMapping("next.txt", file);
				if (!server.Listening)
					server.Listen();

				using (WebClient client = new WebClient())
					Assert.Equal("the next file", Encoding.UTF8.GetString(client.DownloadData("http://127.0.0.1:15238/next.txt")));
			}
			finally
			{
				server.Close();
				File.Delete(file);
			}
		}
	}
}
