using System;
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
            ProfileDomain.Run(profile, OpenNewer);
        }

        private static void MarkNewer()
        {
            Database.Instance.CommandNonQuery("PRAGMA main.user_version=1000");
        }

        private static void OpenNewer()
        {
            Assert.Throws<DatabaseNewerVersionException>(() => Database.Instance);
        }

        [Fact]
        public void SpaceOfRemovedMessagesIsGivenBack()
        {
            ProfileDomain.Run(ProfileDomain.NewProfile(), StoreAndRemove);
        }

        private static void StoreAndRemove()
        {
            Folder folder = Local.Root.CreateFolder(new Folder(FolderType.Mail, "Big"));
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
            Assert.True(new FileInfo(data).Length < full / 2);
        }
    }
}
