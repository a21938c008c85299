/*
 * Tests that a parsed message stored in a local folder can be found by field and full-text
 * queries. It also checks that its flags and addresses survive a move to the trash and a restart
 * of the program. Steps run in separate application domains on one profile, so the second step
 * reads only what the first stored. Find builds a filtered folder from a query condition and
 * returns its items.
 */
using System.IO;
using System.Linq;
using System.Text;
using MailClient.Mail;
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Mail;
using MailClient.Storage.Query;
using Xunit;

namespace MailClient.Tests.Storage
{
    public class MailTests
    {
        private const string Message =
            "From: Alice <alice@example.org>\r\n" +
            "To: Bob <bob@example.org>\r\n" +
            "Subject: Quarterly figures\r\n" +
            "Date: Tue, 1 Jun 2021 10:00:00 +0000\r\n" +
            "Message-ID: <q1@example.org>\r\n" +
            "Content-Type: text/plain; charset=utf-8\r\n" +
            "\r\n" +
            "The turnover rose by seven percent.\r\n";

        [Fact]
        public void MessageIsFoundByQueryAndFullTextAndKeepsFlagsInTrash()
        {
            string profile = ProfileDomain.NewProfile();
            ProfileDomain.Run(profile, StoreAndMove);
            ProfileDomain.Run(profile, Check);
        }

        [Fact]
        public void AnEmptyAndConditionMatchesEveryMessage()
        {
            string profile = ProfileDomain.NewProfile();
            ProfileDomain.Run(profile, StoreAndFindWithEmptyAnd);
        }

        private static void StoreAndFindWithEmptyAnd()
        {
            Folder inbox = Local.Root.CreateFolder(new Folder(FolderType.Mail, "Inbox"));
            inbox.MailItems.Add(new MailItem(new MailParser(new MemoryStream(Encoding.ASCII.GetBytes(Message)))));

            // A BooleanQuery built with true and given no sub-conditions is expected to match the
            // only message in the folder.
            Assert.Equal("Quarterly figures", Find(inbox, new BooleanQuery(true)).Single().Envelope.Subject);
        }

        private static MailItem[] Find(Folder folder, QueryCondition condition)
        {
            // The filtered folder is read once into an array, so each call runs the query afresh.
            return folder.CreateFilteredFolder(new QueryDefinition(condition)).MailItems.ToArray();
        }

        private static void StoreAndMove()
        {
            Folder inbox = Local.Root.CreateFolder(new Folder(FolderType.Mail, "Inbox"));
            inbox.MailItems.Add(new MailItem(new MailParser(new MemoryStream(Encoding.ASCII.GetBytes(Message)))));

            // A Contains match on the subject finds the message by a single word of it.
            MailItem item = Find(inbox, new FieldQuery("subject", "Quarterly", FieldQuery.QueryMatchType.Contains)).Single();
            Assert.Equal("Alice", item.Envelope.From.Name);
            Assert.Single(Find(inbox, new FieldQuery("body", "turnover")));
            Assert.Empty(Find(inbox, new FieldQuery("body", "losses")));

            item.Flagged = true;
            item.IsUnread = false;
            // The flags are set before the move, so Check can tell that the move kept them.
            inbox.MailItems.MoveToTrash(item);
            Assert.Equal(0, inbox.MailItems.Count);
        }

        private static void Check()
        {
            // This runs in a new domain, so the trash and the item's flags are read back from the
            // profile files.
            Folder trash = Local.Account.GetSpecialFolder(SpecialFolderType.Trash);
            MailItem item = trash.MailItems.Single();
            Assert.Equal("Quarterly figures", item.Envelope.Subject);
            Assert.True(item.Flagged);
            Assert.False(item.IsUnread);
            Assert.Equal("bob@example.org", item.Envelope.To[0].Address);
            // Folder.AllItems spans every folder, so the full-text search still finds the message
            // while it sits in the trash.
            Assert.Equal(item, Find(Folder.AllItems, new FieldQuery("body", "seven")).Single());

            // A message already in the trash is removed for good.
            trash.MailItems.MoveToTrash(item);
            Assert.Equal(0, trash.MailItems.Count);
            // Once removed for good, the message no longer appears in the full-text results
            // either.
            Assert.Empty(Find(Folder.AllItems, new FieldQuery("body", "seven")));
        }
    }
}
