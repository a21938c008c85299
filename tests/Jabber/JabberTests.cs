using System;
using System.Linq;
using System.Threading;
using System.Xml;
using jabber.client;
using jabber.protocol.client;
using jabber.protocol.iq;
using MailClient.Contact;
using MailClient.IM;
using MailClient.Storage.Application.Contact;
using MailClient.Storage.Data;
using MailClient.Storage.Query;
using MailClient.Tests.Storage;
using Xunit;

namespace MailClient.Tests.Jabber
{
	/// <summary>
	/// Tests that run the program itself (one instance per user): none runs beside another test.
	/// </summary>
	[CollectionDefinition("Program", DisableParallelization = true)]
	public class ProgramCollection
	{
	}

	/// <summary>
	/// The jobs of a Jabber account, through the account classes as the program runs them, with
	/// alice in the program and bob on a plain client, against prosody on 127.0.0.1.
	/// </summary>
	[Collection("Program")]
	public class JabberTests
	{
		private const string Alice = "alice@" + JabberServer.Domain;
		private const string Bob = "bob@" + JabberServer.Domain;
		private const string Carol = "carol@" + JabberServer.Domain;

		/// <summary>
		/// alice and bob see each other's presence (bob is "Bob" on alice's roster); carol is on
		/// nobody's.
		/// </summary>
		internal static void Befriend(string password)
		{
			JabberClient alice = JabberServer.Connect("alice", password);
			JabberClient bob = JabberServer.Connect("bob", password);
			try
			{
				RosterManager aliceRoster = allowing(alice);
				allowing(bob);
				alice.RemoveRosterItem(Carol);
				alice.Subscribe(Bob, "Bob", null);
				Assert.True(JabberServer.WaitFor(() => aliceRoster[Bob] != null && aliceRoster[Bob].Subscription == Subscription.both), "alice and bob did not subscribe to each other");
			}
			finally
			{
				alice.Close();
				bob.Close();
			}
		}

		private static RosterManager allowing(JabberClient client)
		{
			RosterManager roster = new RosterManager();
			roster.AutoSubscribe = true;
			roster.Stream = client;
			roster.OnSubscription += (manager, item, presence) => manager.ReplyAllow(presence);
			// The server pushes roster changes only to a client that fetched the roster, and hands
			// subscription requests only to one that is available.
			RosterIQ get = new RosterIQ(client.Document);
			get.Type = IQType.get;
			client.Tracker.BeginIQ(get, null, null);
			client.Presence(PresenceType.available, null, null, 0, null);
			return roster;
		}

		[Fact]
		public void AJabberAccountGoesOnlineAndMirrorsItsRosterIntoItsContactFolder()
		{
			Befriend(JabberServer.Start());
			ProfileDomain.Run(ProfileDomain.NewProfile(), OnlineWithRoster);
		}

		private static void OnlineWithRoster()
		{
			using (ChatProgram program = ChatProgram.Start("alice"))
			{
				Assert.True(JabberServer.WaitFor(() => program.Contact(Bob) != null), "bob is not in alice's contact folder");
				Assert.Equal("Bob", program.Contact(Bob).FileAs);
				Assert.Equal(IMType.Jabber, program.ContactIM(Bob).IMType);
				Assert.Null(program.Contact(Carol));
			}
		}

		/// <summary>
		/// The server's answer to christine's bind request is 128 bytes long, a read buffer's
		/// length: the account goes online all the same (ChatProgram.Start waits for it).
		/// </summary>
		[Fact]
		public void AnAccountWhoseBindAnswerFillsAReadBufferGoesOnline()
		{
			JabberServer.Start();
			ProfileDomain.Run(ProfileDomain.NewProfile(), OnlineAsChristine);
		}

		private static void OnlineAsChristine()
		{
			using (ChatProgram.Start("christine"))
			{
			}
		}

		[Fact]
		public void PresenceAndAChatMessageGoBetweenTheTwoUsers()
		{
			Befriend(JabberServer.Start());
			ProfileDomain.Run(ProfileDomain.NewProfile(), PresenceAndChat);
		}

		private static void PresenceAndChat()
		{
			using (ChatProgram program = ChatProgram.Start("alice"))
			{
				Assert.True(JabberServer.WaitFor(() => program.ContactIM(Bob) != null));
				JabberClient bob = JabberServer.Connect("bob", JabberServer.Start());
				try
				{
					Presence alicePresence = null;
					Message received = null;
					bob.OnPresence += (sender, presence) => { if (presence.From.Bare == Alice && presence.Type == PresenceType.available) alicePresence = presence; };
					bob.OnMessage += (sender, message) => { if (message.Body != null) received = message; };
					bob.Presence(PresenceType.available, "at lunch", "away", 0, null);

					// bob's presence reaches alice's account, and alice's reaches bob.
					Assert.True(JabberServer.WaitFor(() => program.Account.GetUinOnlineStatus(Bob).Status == OnlineStatus.Away), "alice did not see bob away");
					Assert.Equal("at lunch", program.Account.GetUinOnlineStatus(Bob).Text);
					Assert.True(JabberServer.WaitFor(() => alicePresence != null), "bob did not see alice online");

					// bob writes to alice: the message is stored in alice's chat history.
					Message hello = new Message(bob.Document);
					hello.To = Alice;
					hello.Type = jabber.protocol.client.MessageType.chat;
					hello.Body = "Hello Alice";
					bob.Write(hello);
					Assert.True(JabberServer.WaitFor(() => history(Bob).Any(m => m.Message == "Hello Alice" && (m.Flags & IMFlags.Incoming) != 0)), "the message is not in alice's history");

					// alice answers through her account.
					program.Account.SendMessage(new IMMessageComposer(program.Account, program.ContactIM(Bob), IMType.Jabber, Bob,
						IMFlags.Outgoing, MailClient.IM.MessageType.ChatMessage, DateTime.Now, string.Empty, string.Empty, "Hello Bob"));
					Assert.True(JabberServer.WaitFor(() => received != null), "bob got no message");
					Assert.Equal("Hello Bob", received.Body);
					Assert.Equal(Alice, received.From.Bare);
				}
				finally
				{
					bob.Close();
				}
			}
		}

		private static IIMMessageRepositoryItem[] history(string uin)
		{
			return RepositoryFactory.IMMessageRepository.Find(new QueryDefinition(new FieldQuery("userUin", uin))).ToArray();
		}

		[Fact]
		public void AContactAddedThroughTheAccountAppearsInItsFolderAndLeavesWhenRemoved()
		{
			Befriend(JabberServer.Start());
			ProfileDomain.Run(ProfileDomain.NewProfile(), AddAndRemove);
		}

		private static void AddAndRemove()
		{
			using (ChatProgram program = ChatProgram.Start("alice"))
			{
				Assert.True(JabberServer.WaitFor(() => program.Contact(Bob) != null));
				Assert.Null(program.Contact(Carol));

				program.Account.AddContact(new MailClient.Contact.ContactIM("Carol", IMType.Jabber, Carol, string.Empty, Carol, program.Account,
					OnlineStatus.Unknown, string.Empty, string.Empty, null));
				Assert.True(JabberServer.WaitFor(() => program.Contact(Carol) != null), "carol was not added");
				Assert.Equal("Carol", program.Contact(Carol).FileAs);

				program.Account.RemoveContact(program.ContactIM(Carol));
				Assert.True(JabberServer.WaitFor(() => program.Contact(Carol) == null), "carol was not removed");
				Assert.NotNull(program.Contact(Bob));
			}
		}

		[Fact]
		public void AContactsProfileIsReadIntoTheContact()
		{
			string password = JabberServer.Start();
			Befriend(password);
			JabberClient bob = JabberServer.Connect("bob", password);
			try
			{
				IQ set = new IQ(bob.Document);
				set.Type = IQType.set;
				XmlElement vcard = bob.Document.CreateElement("vCard", "vcard-temp");
				vcard.InnerXml = "<FN xmlns='vcard-temp'>Bob Builder</FN><NICKNAME xmlns='vcard-temp'>bob</NICKNAME>" +
					"<ORG xmlns='vcard-temp'><ORGNAME>Builders Ltd</ORGNAME></ORG><DESC xmlns='vcard-temp'>Can we fix it?</DESC>";
				set.AppendChild(vcard);
				IQ answer = null;
				bob.Tracker.BeginIQ(set, (sender, iq, data) => answer = iq, null);
				Assert.True(JabberServer.WaitFor(() => answer != null) && answer.Type == IQType.result, "bob's profile was not stored");
			}
			finally
			{
				bob.Close();
			}
			ProfileDomain.Run(ProfileDomain.NewProfile(), ReadProfile);
		}

		private static void ReadProfile()
		{
			using (ChatProgram program = ChatProgram.Start("alice"))
			{
				Assert.True(JabberServer.WaitFor(() => program.ContactIM(Bob) != null));
				program.Account.RefreshCachedProfileData(program.ContactIM(Bob));
				// The description is stored after the names and the organization.
				Assert.True(JabberServer.WaitFor(() => program.Contact(Bob).Description == "Can we fix it?"), "bob's profile was not read");
				ContactItem bob = program.Contact(Bob);
				Assert.Equal("Bob Builder", bob.Name.DisplayName);
				Assert.Equal("bob", bob.Name.NickName);
				Assert.Equal("Builders Ltd", bob.Organization);
			}
		}
	}
}
