/*
 * Runs the mail filter jobs end to end against the test POP3 and SMTP servers, each job in a fresh
 * profile through ProfileDomain. A job makes an account, stores rules the way the rule wizard
 * does, puts raw messages on the servers, calls Receive or Send, and then checks which folders
 * hold which subjects. The first test runs two methods on one profile, so the second finds the
 * account and rule only through what the profile kept from the first. Subjects sorts the subjects
 * so assertions do not depend on the order messages were stored in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using MailClient.Accounts;
using MailClient.Accounts.AutoDiscover;
using MailClient.Filters;
using MailClient.Filters.UserRules;
using MailClient.Mail;
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Mail;
using MailClient.Storage.Rule;
using MailClient.Tests.Accounts;
using MailClient.Tests.Storage;
using Xunit;

namespace MailClient.Tests.Filters
{
	/// <summary>
	/// The jobs of the mail filters as the accounts run them: a user rule made with the rule model
	/// and kept in the profile acts on mail received over POP3 and on mail sent over SMTP, and a
	/// read receipt marks the sent message delivered. Against the test servers of tests/Accounts;
	/// each job in a fresh profile in its own application domain.
	/// </summary>
	public class FilterJobsTests
	{
		private static MailAccount CreateAccount(string user)
		{
			// Both protocols point at the local test servers with SSL off, on the ports the test
			// servers publish.
			XmlProvider.ProtocolXml pop3 = new XmlProvider.ProtocolXml { Type = "POP3", Server = "127.0.0.1", Port = TestServers.Pop3Port.ToString(), SSL = "off" };
			XmlProvider.ProtocolXml smtp = new XmlProvider.ProtocolXml { Type = "SMTP", Server = "127.0.0.1", Port = TestServers.SmtpPort.ToString(), SSL = "off" };
			IBindingAccount identity;
			// The password is the string TestServers.Start returns; the identity is used only
			// after autodiscovery reports OK.
			Assert.Equal(AutoDiscoverStatus.OK, XmlProvider.TryCreateAccount("Test " + user, new[] { pop3, smtp },
				new MailAddress(user + "@mail.test"), new NetworkCredential(user, TestServers.Start()), out identity));
			AccountManager.Instance.Add(identity);
			// Each bound account is brought online so Receive and Send can reach the servers.
			foreach (IBindableAccount bound in identity.Accounts)
				bound.GoOnline();
			return (MailAccount)identity;
		}

		private static MailAccount FindAccount(string user)
		{
			// Finds the account an earlier run in the same profile made, by its address, and
			// brings its bound accounts online again before use.
			MailAccount account = AccountManager.Instance.LocalAccounts.OfType<MailAccount>().Single(a => a.MailConfiguration.Address == user + "@mail.test");
			foreach (IBindableAccount bound in account.Accounts)
				bound.GoOnline();
			return account;
		}

		private static string[] Subjects(Folder folder)
		{
			return folder.MailItems.Cast<MailItem>().Select(item => item.Envelope.Subject).OrderBy(s => s).ToArray();
		}

		/// <summary>
		/// Stores the rule as the rule wizard does: its Sieve code and its composer XML.
		/// </summary>
		private static void CreateRule(UIRule rule)
		{
			// The scope is SpecifiedAccount with the account data only when usingAccount is set,
			// otherwise AllAccounts with null; the Sieve code is generated with
			// SieveConversionOptions.NoSpam.
			MailFilterManager.Instance.UserRules.CreateRule(rule.name, rule.active, rule.invocation, rule.ToSieve(SieveConversionOptions.NoSpam),
				rule.usingAccount ? Rule.RuleScope.SpecifiedAccount : Rule.RuleScope.AllAccounts, rule.usingAccount ? rule.usingAccountData : null, RuleType.FilterRule, rule.Serialize(), UIRule.SieveCodeVersion);
		}

		[Fact]
		public void AReceiveRuleKeptInTheProfileFilesFlagsAndRedirectsReceivedMail()
		{
			string profile = ProfileDomain.NewProfile();
			// The first run makes the account and rule, the second receives with them in the same
			// profile.
			ProfileDomain.Run(profile, MakeReceiveRule);
			ProfileDomain.Run(profile, ReceiveWithRule);
		}

		private static void MakeReceiveRule()
		{
			MailAccount account = CreateAccount("f1");
			Folder invoices = account.AccountFolder.CreateFolder(new Folder(FolderType.Mail, "Invoices"));
			CreateRule(new UIRule
			{
				name = "Invoices",
				fromPeople = true,
				fromPeopleData = new[] { "alice@mail.test" },
				markAsRead = true,
				moveToFolder = true,
				moveToFolderData = invoices.Path,
				forwardToPeople = true,
				forwardToPeopleData = new[] { "accounts@mail.test" }
			});
			AccountManager.Instance.Dispose();
		}

		private static void ReceiveWithRule()
		{
			// The maildir is emptied first so only the two messages delivered here are received.
			TestServers.EmptyMaildir("f1");
			TestServers.Deliver("f1", "1.test", "From: alice@mail.test\r\nTo: f1@mail.test\r\nSubject: Invoice 7\r\nMessage-ID: <i7@mail.test>\r\n\r\nPlease pay.\r\n");
			TestServers.Deliver("f1", "2.test", "From: bob@mail.test\r\nTo: f1@mail.test\r\nSubject: Lunch\r\nMessage-ID: <l1@mail.test>\r\n\r\nShall we?\r\n");
			string sink = Path.Combine(TestServers.State, "smtp");
			// Files already in the SMTP sink are remembered so only newly written files count as
			// the redirected copy.
			HashSet<string> sentBefore = new HashSet<string>(Directory.GetFiles(sink, "*.eml"));

			MailAccount account = FindAccount("f1");
			// The rule stored in the first run must be the only rule found in the profile.
			Assert.Equal("Invoices", Assert.Single(MailFilterManager.Instance.UserRules.GetRules()).Name);
			account.Receive();

			// Only the message from the other sender stays in the Inbox; the matching one was
			// moved out.
			Assert.Equal(new[] { "Lunch" }, Subjects(account.GetSpecialFolder(SpecialFolderType.Inbox)));
			Folder invoices = Folder.GetFolder(account.AccountFolder.Path + account.AccountFolder.Delimiter + "Invoices");
			MailItem invoice = Assert.Single(invoices.MailItems.Cast<MailItem>());
			Assert.Equal("Invoice 7", invoice.Envelope.Subject);
			Assert.True((invoice.Flags & MailFlags.HasBeenRead) != 0);

			// The copy goes out through the account's Outbox, on the account's own queue.
			string redirected = null;
			// Polls up to 300 times at 100 ms, about 30 seconds, because the copy is sent on a
			// queue and not during Receive.
			for (int i = 0; i < 300 && redirected == null; i++)
			{
				redirected = Directory.GetFiles(sink, "*.eml").Where(file => !sentBefore.Contains(file)).Select(File.ReadAllText).FirstOrDefault(text => text.Contains("Subject: Fw: Invoice 7"));
				Thread.Sleep(100);
			}
			Assert.NotNull(redirected);
			Assert.Contains("To: accounts@mail.test", redirected);
		}

		/// <summary>
		/// The rules run in their order on each received message: an inactive rule, a send rule and
		/// a rule for another account are passed over; a rule's conditions must all hold, any of a condition's words will do;
		/// a rule that stops processing keeps the rules after it from the message; and each action
		/// kind (flag, copy, to junk, to trash, delete for good) does its work.
		/// </summary>
		[Fact]
		public void ReceiveRulesRunInOrderUntilOneStopsAndDoEachAction()
		{
			ProfileDomain.Run(ProfileDomain.NewProfile(), ReceiveWithRules);
		}

		private static void ReceiveWithRules()
		{
			MailAccount account = CreateAccount("f4");
			Folder archive = account.AccountFolder.CreateFolder(new Folder(FolderType.Mail, "Archive"));
			// The first three rules must be passed over: one inactive, one run only on send, one
			// scoped to the default local account.
			CreateRule(new UIRule { name = "Off", active = false, moveToJunk = true });
			CreateRule(new UIRule { name = "On send", invocation = Rule.RuleInvocation.OnSend, permanentlyDeleteMail = true });
			CreateRule(new UIRule { name = "Local mail", usingAccount = true, usingAccountData = AccountManager.Instance.DefaultLocalAccount.Configuration.ConfigurationUID, permanentlyDeleteMail = true });
			CreateRule(new UIRule
			{
				name = "Boss's plans",
				fromPeople = true,
				fromPeopleData = new[] { "boss@" },
				wordsInSubject = true,
				wordsInSubjectData = new[] { "plans", "budget" },
				markAsFlagged = true,
				moveCopyToFolder = true,
				moveCopyToFolderData = archive.Path,
				terminateProcessing = true
			});
			// Would delete the boss's mail for good, but only messages the rule before did not
			// stop reach it.
			CreateRule(new UIRule { name = "Boss", fromPeople = true, fromPeopleData = new[] { "boss@" }, permanentlyDeleteMail = true });
			CreateRule(new UIRule { name = "Junk", usingAccount = true, usingAccountData = account.Configuration.ConfigurationUID, wordsInSubject = true, wordsInSubjectData = new[] { "win" }, moveToJunk = true });
			CreateRule(new UIRule { name = "Trash", wordsInSubject = true, wordsInSubjectData = new[] { "unsubscribe" }, deleteMail = true });

			TestServers.EmptyMaildir("f4");
			// Traced through the rules: the budget message matches the boss's plans rule, is
			// flagged, copied to Archive and stops there, staying in the Inbox; Lunch fails its
			// subject words and is deleted for good by the next rule; the win message goes to
			// junk, the unsubscribe one to trash; Plans is not from the boss and stays unflagged.
			string[][] messages = { new[] { "boss", "Budget 2027" }, new[] { "boss", "Lunch" }, new[] { "ann", "You win" }, new[] { "ann", "Please unsubscribe" }, new[] { "ann", "Plans" } };
			for (int i = 0; i < messages.Length; i++)
				TestServers.Deliver("f4", i + ".test", "From: " + messages[i][0] + "@mail.test\r\nTo: f4@mail.test\r\nSubject: " + messages[i][1] + "\r\nMessage-ID: <m" + i + "@mail.test>\r\n\r\nText.\r\n");

			account.Receive();

			Folder inbox = account.GetSpecialFolder(SpecialFolderType.Inbox);
			Assert.Equal(new[] { "Budget 2027", "Plans" }, Subjects(inbox));
			// Flags in subject order: the budget message is flagged, Plans is not.
			Assert.Equal(new[] { true, false }, inbox.MailItems.Cast<MailItem>().OrderBy(item => item.Envelope.Subject).Select(item => (item.Flags & MailFlags.Flagged) != 0).ToArray());
			Assert.Equal(new[] { "Budget 2027" }, Subjects(archive));
			Assert.Equal(new[] { "You win" }, Subjects(account.GetSpecialFolder(SpecialFolderType.Spam)));
			Assert.Equal(new[] { "Please unsubscribe" }, Subjects(account.GetSpecialFolder(SpecialFolderType.Trash)));
		}

		[Fact]
		public void ASendRuleMovesTheSentMessageOnToItsFolder()
		{
			ProfileDomain.Run(ProfileDomain.NewProfile(), SendWithRule);
		}

		private static void SendWithRule()
		{
			MailAccount account = CreateAccount("f2");
			Folder clients = account.AccountFolder.CreateFolder(new Folder(FolderType.Mail, "Clients"));
			CreateRule(new UIRule
			{
				name = "Clients",
				invocation = Rule.RuleInvocation.OnSend,
				sentToPeople = true,
				sentToPeopleData = new[] { "client@mail.test" },
				moveToFolder = true,
				moveToFolderData = clients.Path
			});

			// One message goes to the address the send rule matches and one to an address it does
			// not.
			foreach (string to in new[] { "client@mail.test", "friend@mail.test" })
			{
				MailAddressCollection recipients = new MailAddressCollection();
				recipients.Add(new MailAddress(to));
				MailEnvelope envelope = new MailEnvelope(DateTime.UtcNow, "To " + to, account.MailConfiguration.EmailAddress,
					account.MailConfiguration.EmailAddress, account.MailConfiguration.EmailAddress, recipients, new MailAddressCollection(),
					new MailAddressCollection(), null, Guid.NewGuid().ToString("N") + "@mail.test", MailImportance.Normal);
				MailComposer.MimePart text = new MailComposer.MimePart(Encoding.ASCII.GetBytes("Hello"));
				text.MediaType = "text/plain";
				account.GetSpecialFolder(SpecialFolderType.Outbox).MailItems.Add(
					new MailItem(new MailComposer(envelope, text), account, MailType.Outbox, DateTime.UtcNow, null, null, null));
			}

			// After sending, the Outbox must be empty and the matched message must be in Clients
			// instead of Sent.
			account.Send();

			Assert.Empty(account.GetSpecialFolder(SpecialFolderType.Outbox).MailItems);
			Assert.Equal(new[] { "To friend@mail.test" }, Subjects(account.GetSpecialFolder(SpecialFolderType.Sent)));
			Assert.Equal(new[] { "To client@mail.test" }, Subjects(clients));
		}

		[Fact]
		public void AReadReceiptMarksTheSentMessageDelivered()
		{
			ProfileDomain.Run(ProfileDomain.NewProfile(), ReceiveReceipt);
		}

		private static void ReceiveReceipt()
		{
			MailAccount account = CreateAccount("f3");
			Folder sent = account.GetSpecialFolder(SpecialFolderType.Sent);
			// This Message-ID is the one the report below names in Original-Message-ID.
			sent.MailItems.Add(new MailItem(new MailParser(new MemoryStream(Encoding.ASCII.GetBytes(
				"From: f3@mail.test\r\nTo: carol@mail.test\r\nSubject: Offer\r\nMessage-ID: <offer-1@mail.test>\r\n\r\nHere it is.\r\n")))));

			TestServers.EmptyMaildir("f3");
			// A multipart/report whose disposition-notification part reports the sent message as
			// displayed.
			TestServers.Deliver("f3", "1.test",
				"From: carol@mail.test\r\nTo: f3@mail.test\r\nSubject: Read: Offer\r\nMessage-ID: <r1@mail.test>\r\nMIME-Version: 1.0\r\n" +
				"Content-Type: multipart/report; report-type=disposition-notification; boundary=\"r\"\r\n\r\n" +
				"--r\r\nContent-Type: text/plain\r\n\r\nYour message was displayed.\r\n" +
				"--r\r\nContent-Type: message/disposition-notification\r\n\r\n" +
				"Final-Recipient: rfc822; carol@mail.test\r\nOriginal-Message-ID: <offer-1@mail.test>\r\nDisposition: manual-action/MDN-sent-manually; displayed\r\n" +
				"--r--\r\n");

			account.Receive();

			// The sent message is still the only one in Sent and now carries the Delivered flag,
			// while the report itself lands in the Inbox.
			MailItem offer = Assert.Single(sent.MailItems.Cast<MailItem>());
			Assert.True((offer.Flags & MailFlags.Delivered) != 0);
			Assert.Equal(new[] { "Read: Offer" }, Subjects(account.GetSpecialFolder(SpecialFolderType.Inbox)));
		}
	}
}
