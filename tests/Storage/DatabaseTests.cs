using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using MailClient.Db;
using MailClient.Mail;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Mail;
using Xunit;

namespace MailClient.Tests.Storage
{
    public class DatabaseTests
    {
        [Fact]
        public void ProfileOfANewerVersionIsRefused()
        {
            string profile = ProfileDomain.NewProfile();
            ProfileDomain.Run(profile, MarkNewer);
            // This runs in a new domain, so Database.Instance has not yet been read there and must
            // open the file marked in the previous step.
            ProfileDomain.Run(profile, OpenNewer);
        }

        private static void MarkNewer()
        {
            Database.Instance.CommandNonQuery("PRAGMA main.user_version=1000");
        }

        private static void OpenNewer()
        {
            // The test expects the Instance getter itself to throw when the stored version is
            // above the program's, so the lambda only reads the property.
            Assert.Throws<DatabaseNewerVersionException>(() => Database.Instance);
        }

        [Fact]
        public void ProfileOfAnOlderVersionIsUpgradedWhenItOpens()
        {
            string profile = ProfileDomain.NewProfile();
            ProfileDomain.Run(profile, MarkOlder);
            ProfileDomain.Run(profile, OpenOlder);
        }

        /// <summary>
        /// The profile as an older version wrote it: no schema version, and a message whose
        /// addresses are in columns of its own, with no address index.
        /// </summary>
        private static void MarkOlder()
        {
            // The six address columns and the row are written through one open connection to the
            // mail_index database, before the version is reset.
            using (IDbConnection connection = Database.Instance.OpenConnection("mail_index"))
            {
                foreach (string column in new[] { "from", "sender", "replyTo", "to", "cc", "bcc" })
                    Database.Instance.CommandNonQuery(connection, "ALTER TABLE LocalMails ADD COLUMN \"" + column + "\" TEXT NOT NULL DEFAULT ''");
                Database.Instance.CommandNonQuery(connection, "INSERT INTO LocalMails (\"subject\", \"from\", \"to\") VALUES ('Minutes', 'Ann Lee <ann@example.org>', 'Bob <bob@example.org>, carl@example.org')");
            }
            // The version is reset last, so the next domain finds version 0 and upgrades the older
            // layout it sees.
            Database.Instance.CommandNonQuery("PRAGMA main.user_version=0");
        }

        private static void OpenOlder()
        {
            using (IDbConnection connection = Database.Instance.OpenConnection("mail_index"))
            using (IDbCommand command = connection.CreateCommand())
            {
                // Empty addresses are skipped and the rest are joined in id order. The expected
                // string therefore holds the From address first and then the two To addresses in
                // the order they were written.
                command.CommandText = "SELECT group_concat(\"address\", ' ') FROM (SELECT \"address\" FROM MailAddresses WHERE \"address\" <> '' ORDER BY \"id\")";
                Assert.Equal("ann@example.org bob@example.org carl@example.org", command.ExecuteScalar());
            }
        }

        [Fact]
        public void SpaceOfRemovedMessagesIsGivenBack()
        {
            ProfileDomain.Run(ProfileDomain.NewProfile(), StoreAndRemove);
        }

        private static void StoreAndRemove()
        {
            Folder folder = Local.Root.CreateFolder(new Folder(FolderType.Mail, "Big"));
            // Each attachment is 200,000 zero bytes, which is 266,668 base64 characters, so five
            // messages push the data file past the 1,000,000-byte check below.
            string attachment = Convert.ToBase64String(new byte[200000]);
            for (int i = 0; i < 5; i++)
                folder.MailItems.Add(new MailItem(new MailParser(new MemoryStream(Encoding.ASCII.GetBytes(
                    "From: a@example.org\r\nSubject: Big " + i + "\r\nMIME-Version: 1.0\r\nContent-Type: application/octet-stream\r\nContent-Transfer-Encoding: base64\r\n\r\n" + attachment + "\r\n")))));

            string data = ProfileDomain.Current + "mail_data.dat";
            long full = new FileInfo(data).Length;
            Assert.True(full > 1000000);

            folder.MailItems.RemoveRange(folder.MailItems.ToArray());

            // The compactor runs on its own thread shortly after a removal.
            for (int i = 0; i < 100 && new FileInfo(data).Length > full / 2; i++)
                Thread.Sleep(100);
            // The wait above gives up after 100 polls of 100 ms, about ten seconds, so this fails
            // if compaction has not yet halved the file.
            Assert.True(new FileInfo(data).Length < full / 2);
        }
    }
}
