/*
 * Imports one calendar file and one calendar served over HTTP in a single run, then checks the
 * occurrences that fall in June 2021. A local HttpListener answers one request with the Served
 * text while ImportRun blocks on the import.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MailClient.Schedule.Recurrence;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Event;
using MailClient.Tests.Storage;
using Xunit;

namespace MailClient.Tests.Importers
{
    public class IcsImportTests
    {
        // The moved occurrence comes before its series, which the importer must still find.
        private const string Weekly =
            "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//test//EN\r\n" +
            "BEGIN:VEVENT\r\nUID:weekly-1@example.org\r\nDTSTAMP:20210601T000000Z\r\nRECURRENCE-ID:20210614T100000Z\r\n" +
            "DTSTART:20210614T120000Z\r\nDTEND:20210614T130000Z\r\nSUMMARY:Team meeting (moved)\r\nEND:VEVENT\r\n" +
            "BEGIN:VEVENT\r\nUID:weekly-1@example.org\r\nDTSTAMP:20210601T000000Z\r\n" +
            "DTSTART:20210607T100000Z\r\nDTEND:20210607T110000Z\r\nSUMMARY:Team meeting\r\n" +
            "RRULE:FREQ=WEEKLY;COUNT=3\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n";

        private const string Served =
            "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//test//EN\r\n" +
            "BEGIN:VEVENT\r\nUID:served-1@example.org\r\nDTSTAMP:20210601T000000Z\r\n" +
            "DTSTART:20210609T090000Z\r\nDTEND:20210609T100000Z\r\nSUMMARY:Served event\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n";

        [Fact]
        public void FileAndWebAddressAreImportedWithTheMovedOccurrence()
        {
            ProfileDomain.Run(ProfileDomain.NewProfile(), Import);
        }

        private static void Import()
        {
            string file = ProfileDomain.Current + "weekly.ics";
            File.WriteAllText(file, Weekly);
            Folder folder = Local.Root.CreateFolder(new Folder(FolderType.Event, "Calendar"));

            // Binding to port 0 lets the system pick a free port, which is then released and
            // handed to HttpListener, since its prefix needs a fixed port number.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                // Answers one request with the Served calendar as text/calendar and then ends.
                Thread server = new Thread(delegate()
                {
                    HttpListenerContext context = listener.GetContext();
                    byte[] body = Encoding.UTF8.GetBytes(Served);
                    context.Response.ContentType = "text/calendar";
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                });
                server.IsBackground = true;
                server.Start();

                // Both sources go in one argument, joined by a semicolon: the file path and the
                // URL on the listener's port.
                ImportRun.Run(ImportRun.Create("MailClient.Importers.Ics.IcsImport", file + ";http://127.0.0.1:" + port + "/served.ics", folder));
            }

            EventItemCollection items = folder.EventItems;
            // Boundaries set the range the collection lists occurrences in; here that is June 2021
            // in UTC.
            items.Boundaries = new[] { new TimeInterval(new DateTime(2021, 6, 1, 0, 0, 0, DateTimeKind.Utc), new DateTime(2021, 6, 30, 0, 0, 0, DateTimeKind.Utc)) };
            // COUNT=3 from 7 June gives 7, 14 and 21 June at 10:00. The moved instance replaces
            // the 14 June one with 12:00, and the served event falls on 9 June at 09:00.
            Assert.Equal(new[] { "07 10 Team meeting", "09 09 Served event", "14 12 Team meeting (moved)", "21 10 Team meeting" },
                items.OrderBy(e => e.StartUtc).Select(e => e.StartUtc.ToString("dd HH") + " " + e.Summary).ToArray());
        }
    }
}
