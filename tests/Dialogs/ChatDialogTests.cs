/*
 * Works the mail client's chat windows end to end against a local Jabber server. Each Fact starts
 * the server and runs a private method in a new profile through ProfileDomain.Run, where
 * ChatProgram opens or starts the program. Windows are found by polling Application.OpenForms
 * through JabberServer.WaitFor and are worked on their own thread with Invoke or BeginInvoke.
 * BeginInvoke is used where the action goes on to show another window, so the test thread can go
 * on and find it. The far side of each exchange is a plain JabberClient whose roster, presence and
 * messages are checked.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using jabber.client;
using jabber.protocol.client;
using jabber.protocol.iq;
using MailClient.Accounts;
using MailClient.IM;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Contact;
using MailClient.Tests.Jabber;
using MailClient.Tests.Storage;
using MailClient.UI.Controls;
using MailClient.UI.Forms;
using Xunit;

namespace MailClient.Tests.Dialogs
{
    /// <summary>
    /// The chat dialogs of the running program (alice, on prosody at 127.0.0.1), answered as the
    /// user would; the other side is a plain client.
    /// </summary>
    [Collection("Program")]
    public class ChatDialogTests
    {
        /// <summary>
        /// Bare addresses: they are compared with JID.Bare and used as message targets.
        /// </summary>
        private const string Alice = "alice@" + JabberServer.Domain;
        private const string Bob = "bob@" + JabberServer.Domain;

        /// <summary>
        /// Clicks the button of the window of the type with the text, once the window is shown.
        /// </summary>
        private static void click<T>(string button) where T : Form
        {
            T form = null;
            // Visible is read through Invoke on each form's own thread, and the poll runs until
            // WaitFor gives up.
            Assert.True(JabberServer.WaitFor(() => (form = Application.OpenForms.OfType<T>().FirstOrDefault(f => (bool)f.Invoke(new Func<bool>(() => f.Visible)))) != null),
                typeof(T).Name + " was not shown");
            // Single throws unless exactly one direct child button carries that text.
            form.Invoke(new MethodInvoker(() => form.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick()));
        }

        /// <summary>
        /// The shown window of the type that matches, once there is one.
        /// </summary>
        private static T shown<T>(Func<T, bool> match = null) where T : Form
        {
            T form = null;
            // The windows are listed on their own thread, which opens and closes them.
            Form main = Application.OpenForms[0];
            // Unlike click, the whole search and the match run on the first open form's thread, so
            // match may read the form's controls.
            Assert.True(JabberServer.WaitFor(() => (form = (T)main.Invoke(new Func<T>(() =>
                Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && (match == null || match(f)))))) != null),
                typeof(T).Name + " was not shown");
            return form;
        }

        /// <summary>
        /// A new user registers on the server from the options panel of the Jabber account being
        /// added, and the account goes online as that user.
        /// </summary>
        [Fact]
        public void AJabberAccountRegisteredAndAddedInTheAccountsWindowGoesOnline()
        {
            // JabberServer.Start hands back the test users' password (see its use with Connect),
            // and it is called again inside the profile.
            JabberServer.Start();
            ProfileDomain.Run(ProfileDomain.NewProfile(), AddJabberAccount);
        }

        private static void AddJabberAccount()
        {
            JabberServer.Start();
            // An eight-hex-digit suffix gives each run a user name the server has not seen, so
            // registration does not clash with earlier runs.
            string user = "dave" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (ChatProgram program = ChatProgram.Open())
            {
                Form main = Application.OpenForms.OfType<formMain>().First();
                // Tools > Accounts > Manage accounts..., Add..., the kind Jabber.
                main.BeginInvoke(new MethodInvoker(() => formAccounts.ShowAccountProperties(null)));
                formAccounts accounts = shown<formAccounts>();
                accounts.BeginInvoke(new MethodInvoker(() => DialogSupport.Click(accounts, "buttonAdd")));
                formNewAccount kind = shown<formNewAccount>();
                kind.BeginInvoke(new MethodInvoker(() =>
                {
                    // Index 3 depends on the order of the kinds in the combo box. A change to that
                    // order selects another kind.
                    DialogSupport.Find<ComboBox>(kind, "comboType").SelectedIndex = 3;
                    DialogSupport.Click(kind, "buttonOk");
                }));

                // The account's options panel: server, port and the domain, then Register.
                Form options = shown<Form>(f => f.Controls.OfType<MailClient.Jabber.OptionsControl>().Any());
                MailClient.Jabber.OptionsControl panel = null;
                // The panel's fields are private and are reached by reflection by their names.
                // field only works after panel is set inside the BeginInvoke below.
                Func<string, Control> field = name => (Control)typeof(MailClient.Jabber.OptionsControl).GetField(name,
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(panel);
                options.BeginInvoke(new MethodInvoker(() =>
                {
                    panel = options.Controls.OfType<MailClient.Jabber.OptionsControl>().Single();
                    field("text_Host").Text = JabberServer.Host;
                    field("text_Port").Text = JabberServer.Port.ToString();
                    // Only the domain part is given. The check further down expects registration
                    // to fill in the user part.
                    field("text_LoginName").Text = "@" + JabberServer.Domain;
                    ((Button)field("button_Register")).PerformClick();
                }));

                // The server's fields, once they are there.
                Form register = shown<Form>(f => f.Controls.OfType<Button>().Any(b => b.Text == "OK" && b.Enabled) && f.Controls.OfType<ControlJabberXForm>().Any());
                // The first text box of the server's form takes the user name and the second the
                // password, in the order the server lists its fields.
                register.Invoke(new MethodInvoker(() =>
                {
                    TextBox[] boxes = register.Controls.OfType<ControlJabberXForm>().Single().Controls.OfType<TextBox>().ToArray();
                    boxes[0].Text = user;
                    boxes[1].Text = "secret";
                    register.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
                }));
                // Registration has succeeded once the login name reads user@domain.
                Assert.True(JabberServer.WaitFor(() => (string)options.Invoke(new Func<string>(() => field("text_LoginName").Text)) == user + "@" + JabberServer.Domain),
                    "the registered user was not taken over");
                // OK on the options window adds the account.
                options.BeginInvoke(new MethodInvoker(() => options.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick()));

                // Any connected Jabber account among the local IM accounts counts as the one just
                // added.
                Assert.True(JabberServer.WaitFor(() => AccountManager.Instance.LocalIMAccounts.OfType<MailClient.Jabber.JabberAccount>().Any(a => a.IsConnected())),
                    "the account added did not go online");
                // No declines the first-connection offer, so no import wizard opens.
                // ImportContacts answers Yes instead.
                click<FormFirstIMConnection>("No");
                accounts.Invoke(new MethodInvoker(accounts.Close));
                // The program closes once the accounts window is gone.
                Assert.True(JabberServer.WaitFor(() => accounts.IsDisposed));
            }
        }

        /// <summary>
        /// Whether the client's roster, as the server keeps it, lets it see the presence of the
        /// address.
        /// </summary>
        private static bool seesPresence(JabberClient client, string address)
        {
            RosterIQ get = new RosterIQ(client.Document);
            get.Type = IQType.get;
            IQ answer = null;
            // The callback stores the server's reply. The wait below gives up after a bound of 5,
            // and a reply with no roster query counts as not seeing.
            client.Tracker.BeginIQ(get, (sender, iq, data) => answer = iq, null);
            if (!JabberServer.WaitFor(() => answer != null, 5) || !(answer.Query is Roster))
                return false;
            // Under XMPP, subscription "to" or "both" means the client receives the address's
            // presence.
            return ((Roster)answer.Query).GetItems().Any(item => item.JID.Bare == address &&
                (item.Subscription == Subscription.to || item.Subscription == Subscription.both));
        }

        [Fact]
        public void ARequestToSeeThePresenceIsAllowedFromItsWindow()
        {
            JabberServer.Start();
            ProfileDomain.Run(ProfileDomain.NewProfile(), AllowRequest);
        }

        private static void AllowRequest()
        {
            // Bob is a plain client, so only the program's side goes through windows.
            JabberClient bob = JabberServer.Connect("bob", JabberServer.Start());
            try
            {
                // Bob asks anew: nothing is left of an earlier subscription.
                bob.RemoveRosterItem(Alice);
                using (ChatProgram program = ChatProgram.Start("alice"))
                {
                    // The request makes the program, signed in as alice, show its subscription
                    // window.
                    bob.Subscribe(Alice, "Alice", null);

                    click<FormIMContactSubscription>("Allow");
                    // The roster is polled on the server until bob's subscription to alice is
                    // granted.
                    Assert.True(JabberServer.WaitFor(() => seesPresence(bob, Alice)), "bob was not allowed");
                }
            }
            finally
            {
                // Bob's connection is closed even when an assertion fails.
                bob.Close();
            }
        }

        [Fact]
        public void TheStatusPickedInTheChatMenuGoesOutWithTheMessageTyped()
        {
            JabberServer.Start();
            ProfileDomain.Run(ProfileDomain.NewProfile(), SetStatusMessage);
        }

        private static void SetStatusMessage()
        {
            string password = JabberServer.Start();
            JabberClient bob = JabberServer.Connect("bob", password);
            try
            {
                // Bob may see alice's presence: alice, on a plain client, allows him.
                JabberClient plainAlice = JabberServer.Connect("alice", password);
                // This RosterManager allows every subscription request that reaches plainAlice.
                // plainAlice is closed once bob's roster shows the grant, before the program signs
                // alice in.
                RosterManager allowing = new RosterManager();
                allowing.Stream = plainAlice;
                allowing.OnSubscription += (manager, item, presence) => manager.ReplyAllow(presence);
                bob.Subscribe(Alice, "Alice", null);
                Assert.True(JabberServer.WaitFor(() => seesPresence(bob, Alice)), "bob may not see alice's presence");
                plainAlice.Close();

                string said = null;
                // Registered before the program starts, so alice's first presence with a status is
                // caught too.
                bob.OnPresence += (sender, presence) => { if (presence.From.Bare == Alice && presence.Status != null) said = presence.Status; };
                // Bob has to be available himself for the server to pass alice's presence on to
                // him.
                bob.Presence(PresenceType.available, null, null, 0, null);
                using (ChatProgram program = ChatProgram.Start("alice"))
                {

                    // The user picks "Away" in the status bar's chat menu and types the message.
                    Form main = Application.OpenForms.OfType<formMain>().First();
                    // The status strip is found by name at any depth, and its chat button by item
                    // key.
                    ToolStripDropDownItem chat = (ToolStripDropDownItem)((StatusStrip)main.Controls.Find("status", true)[0]).Items["toolStripDropDownIM"];
                    // The menu is used only once the button shows alice online.
                    Assert.True(JabberServer.WaitFor(() => (string)main.Invoke(new Func<string>(() => chat.Text)) == "Online"), "the chat button does not show alice online");
                    main.Invoke(new MethodInvoker(() => chat.DropDownItems["toolStripIMAway"].PerformClick()));
                    FormIMChangeStatusMessage form = shown<FormIMChangeStatusMessage>();
                    // The dialog has a single text box for the message.
                    form.Invoke(new MethodInvoker(() => form.Controls.OfType<TextBox>().Single().Text = "In a meeting"));
                    click<FormIMChangeStatusMessage>("OK");

                    // Three effects are checked: the status reaches bob, the account status
                    // becomes Away, and the button text becomes Away.
                    Assert.True(JabberServer.WaitFor(() => said == "In a meeting"), "bob did not see the status message");
                    Assert.Equal(OnlineStatus.Away, program.Account.Status.Status);
                    Assert.Equal("Away", (string)main.Invoke(new Func<string>(() => chat.Text)));
                }
            }
            finally
            {
                bob.Close();
            }
        }

        /// <summary>
        /// A chat started with bob (as the contact boxes' chat button starts it) opens in a window:
        /// bob's message shows there, and what alice writes, with an emoticon picked, reaches bob.
        /// </summary>
        [Fact]
        public void AChatStartedOpensAWindowWhereTheMessagesGoBothWays()
        {
            JabberTests.Befriend(JabberServer.Start());
            ProfileDomain.Run(ProfileDomain.NewProfile(), Chat);
        }

        private static void Chat()
        {
            using (ChatProgram program = ChatProgram.Start("alice"))
            {
                // StartChat needs bob as a contact, so the test waits until the program knows him.
                Assert.True(JabberServer.WaitFor(() => program.ContactIM(Bob) != null));
                JabberClient bob = JabberServer.Connect("bob", JabberServer.Start());
                try
                {
                    jabber.protocol.client.Message received = null;
                    // Messages without a body are ignored, so only text bob receives is kept.
                    bob.OnMessage += (sender, message) => { if (message.Body != null) received = message; };
                    bob.Presence(PresenceType.available, null, null, 0, null);
                    Form main = Application.OpenForms.OfType<formMain>().First();
                    // The chat is started on the main window's thread.
                    main.Invoke(new MethodInvoker(() => IMManager.Instance.StartChat(program.Account, program.ContactIM(Bob))));
                    FormIMChat chat = shown<FormIMChat>();

                    jabber.protocol.client.Message hello = new jabber.protocol.client.Message(bob.Document);
                    hello.To = Alice;
                    hello.Type = jabber.protocol.client.MessageType.chat;
                    hello.Body = "Hello Alice";
                    bob.Write(hello);
                    TextBox conversation = DialogSupport.Find<TextBox>(chat, "textConversation");
                    // Bob's line is shown with the prefix "Bob: ".
                    Assert.True(JabberServer.WaitFor(() => ((string)chat.Invoke(new Func<string>(() => conversation.Text))).Contains("Bob: Hello Alice")),
                        "bob's message is not shown");

                    // alice writes, picks the first emoticon and sends.
                    chat.BeginInvoke(new MethodInvoker(() =>
                    {
                        // The trailing space sets the emoticon's text apart from the typed words.
                        DialogSupport.Find<TextBox>(chat, "textInput").AppendText("Hello Bob ");
                        DialogSupport.Click(chat, "buttonEmoticon");
                    }));
                    FormSelectEmoticon picker = shown<FormSelectEmoticon>();
                    // OnMouseDown is protected, so a left click at (3, 3) is raised through
                    // reflection. The test expects the first emoticon there and its text to be
                    // ":)".
                    picker.Invoke(new MethodInvoker(() => typeof(Control).GetMethod("OnMouseDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                        .Invoke(picker, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 3, 3, 0) })));
                    // The picker closes once a choice is made, and only then is Send clicked.
                    Assert.True(JabberServer.WaitFor(() => picker.IsDisposed));
                    chat.Invoke(new MethodInvoker(() => DialogSupport.Click(chat, "buttonSend")));

                    Assert.True(JabberServer.WaitFor(() => received != null), "bob got no message");
                    Assert.Equal("Hello Bob :)", received.Body);
                    // Alice's own line is echoed with the prefix "alice: ".
                    Assert.Contains("alice: Hello Bob :)", (string)chat.Invoke(new Func<string>(() => conversation.Text)));
                }
                finally
                {
                    bob.Close();
                }
            }
        }

        [Fact]
        public void OnTheFirstConnectionTheContactsAreImportedIntoTheAddressBook()
        {
            JabberServer.Start();
            ProfileDomain.Run(ProfileDomain.NewProfile(), ImportContacts);
        }

        private static void ImportContacts()
        {
            // Bob is on alice's contact list.
            JabberClient plainAlice = JabberServer.Connect("alice", JabberServer.Start());
            plainAlice.Subscribe(Bob, "Bob", null);
            plainAlice.Close();

            using (ChatProgram program = ChatProgram.Start("alice", true))
            {
                // Yes opens the import wizard.
                click<FormFirstIMConnection>("Yes");
                // In the wizard: all of them created as new, Next, Finish.
                WizardFileIMContacts wizard = shown<WizardFileIMContacts>(form => DialogSupport.Find<DataGridView>(form, "dgvContact").Rows.Count > 0);
                object[] pairCells = null;
                wizard.Invoke(new MethodInvoker(() =>
                {
                    DialogSupport.Click(wizard, "buttonSelectAll");
                    // Column 3 holds the pair. Its values are read after Select all and before
                    // Next and Finish, all within one call on the wizard's thread.
                    pairCells = DialogSupport.Find<DataGridView>(wizard, "dgvContact").Rows.Cast<DataGridViewRow>().Select(row => row.Cells[3].Value).ToArray();
                    DialogSupport.Click(wizard, "buttonNext");
                    DialogSupport.Click(wizard, "buttonFinish");
                }));
                // A row created as new pairs with nothing, so its pair cell holds no value outside its list.
                Assert.All(pairCells, Assert.Null);

                // Imported contacts land in the default contacts folder of the fallback mail
                // account.
                Folder addressBook = AccountManager.Instance.FallbackMailAccount.GetSpecialFolder(SpecialFolderType.DefaultContacts);
                // A contact counts as bob when one of its messenger entries has his address.
                Assert.True(JabberServer.WaitFor(() => addressBook.ContactItems.Cast<ContactItem>().Any(item => item.InstantMessengers.Any(im => im.SpecificUin == Bob))),
                    "bob was not imported");
                // Offered once only.
                Assert.True(JabberServer.WaitFor(() => !program.Account.JabberConfiguration.ShowImportWizardWhenConnected));
            }
        }

        /// <summary>
        /// With two accounts, the chat menu's Services lists each; an account's Privacy lists
        /// opens the privacy lists window.
        /// </summary>
        [Fact]
        public void TheChatMenuOpensThePrivacyListsFromAnAccountsServices()
        {
            JabberServer.Start();
            ProfileDomain.Run(ProfileDomain.NewProfile(), OpenPrivacyLists);
        }

        private static void OpenPrivacyLists()
        {
            using (ChatProgram program = ChatProgram.Start("alice"))
            {
                // The second account makes Services list more than one account.
                program.AddAccount("christine");
                Form main = Application.OpenForms.OfType<formMain>().First();
                main.BeginInvoke(new MethodInvoker(() =>
                {
                    ToolStripDropDownItem chat = (ToolStripDropDownItem)((StatusStrip)main.Controls.Find("status", true)[0]).Items["toolStripDropDownIM"];
                    // The drop-down is shown before its nested items are reached.
                    chat.ShowDropDown();
                    ToolStripDropDownItem services = (ToolStripDropDownItem)chat.DropDownItems["toolStripServices"];
                    // The account's entry is picked by its Tag, and Single throws unless exactly
                    // one entry matches.
                    ToolStripDropDownItem account = (ToolStripDropDownItem)services.DropDownItems.Cast<ToolStripItem>().Single(item => item.Tag == program.Account);
                    account.DropDownItems.Cast<ToolStripItem>().Single(item => item.Text == "Privacy lists").PerformClick();
                }));
                // The test passes once the window is shown.
                shown<FormIMPrivacyLists>();
            }
        }

        /// <summary>
        /// Without a chat account the privacy lists window still opens, with no account to pick.
        /// </summary>
        [Fact]
        public void ThePrivacyListsWindowOpensWithoutAChatAccount()
        {
            ProfileDomain.Run(ProfileDomain.NewProfile(), OpenPrivacyListsWithoutAccount);
        }

        private static void OpenPrivacyListsWithoutAccount()
        {
            // The form is built on the test thread and never shown. Only the contents of its
            // account list are checked.
            using (FormIMPrivacyLists form = new FormIMPrivacyLists())
            {
                Assert.Empty(DialogSupport.Find<ComboBox>(form, "comboAccounts").Items);
            }
        }

        [Fact]
        public void ServiceDiscoveryShowsTheServerOfTheAccount()
        {
            JabberServer.Start();
            ProfileDomain.Run(ProfileDomain.NewProfile(), DiscoverServices);
        }

        private static void DiscoverServices()
        {
            using (ChatProgram program = ChatProgram.Start("alice"))
            {
                Form main = Application.OpenForms.OfType<formMain>().First();
                FormIMServiceDiscovery form = null;
                // The form is created and shown on the main thread, so that thread's message loop
                // runs it.
                main.Invoke(new MethodInvoker(() =>
                {
                    form = new FormIMServiceDiscovery(program.Account);
                    form.Show();
                }));
                TreeView tree = (TreeView)form.Controls.Find("treeViewServices", true).Single();
                // Reads the first node's text on the form's thread, or null while the tree is
                // still empty.
                Func<string> root = () => (string)form.Invoke(new Func<string>(() => tree.Nodes.Count == 0 ? null : tree.Nodes[0].Text));
                Assert.True(JabberServer.WaitFor(() => root() != null), "no service was shown");
                // The root node names the account's server domain.
                Assert.Contains(JabberServer.Domain, root());
                // The form is closed on the thread that created it.
                main.Invoke(new MethodInvoker(form.Close));
            }
        }
    }
}
