using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MailClient.Accounts;
using MailClient.Contact;
using MailClient.IM;
using MailClient.Jabber;
using MailClient.Storage.Application.Contact;
using MailClient.UI;
using MailClient.UI.Forms;
using MailClient.Tests.Storage;
using Xunit;

namespace MailClient.Tests.Jabber
{
	/// <summary>
	/// The program started through Program.Main on the profile of the test's domain, with one
	/// Jabber account of a test user added through the account classes once the main window is
	/// open. The program is one instance per user, so the tests that start it do not run beside
	/// others.
	/// </summary>
	internal sealed class ChatProgram : IDisposable
	{
		public JabberAccount Account;
		private formMain window;
		private Thread ui;

		/// <param name="importWizard">Whether the account offers, on its first connection, to import
		/// its contacts into the address book.</param>
		public static ChatProgram Start(string user, bool importWizard = false)
		{
			ChatProgram program = Open();
			program.Account = program.AddAccount(user, importWizard);
			return program;
		}

		/// <summary>
		/// Adds a Jabber account of the user and waits until it is online.
		/// </summary>
		public JabberAccount AddAccount(string user, bool importWizard = false)
		{
			string password = JabberServer.Start();
			JabberAccount account = null;
			window.Invoke(new MethodInvoker(delegate
			{
				account = CreateAccount(user, password, importWizard);
				AccountManager.Instance.Add(account);
			}));
			Assert.True(JabberServer.WaitFor(() => account.IsConnected()), user + "'s account did not go online");
			return account;
		}

		/// <summary>
		/// The program started with no Jabber account yet.
		/// </summary>
		public static ChatProgram Open()
		{
			ChatProgram program = new ChatProgram();
			program.ui = new Thread(() => MailClient.Program.Main(new[] { "--profile", ProfileDomain.Current }));
			program.ui.SetApartmentState(ApartmentState.STA);
			program.ui.IsBackground = true;
			program.ui.Start();
			Assert.True(JabberServer.WaitFor(() =>
			{
				formMain main = MailClient.Program.Initialized ? UIUtils.FindMainForm() : null;
				if (main == null || !main.IsHandleCreated || !(bool)main.Invoke(new Func<bool>(() => main.Visible)))
					return false;
				program.window = main;
				return true;
			}, 60), "the program did not start");
			return program;
		}

		/// <summary>
		/// A Jabber account as the account wizard makes it: its configuration (whose class is
		/// internal to the program) creates it.
		/// </summary>
		private static JabberAccount CreateAccount(string user, string password, bool importWizard)
		{
			Type type = typeof(JabberAccount).Assembly.GetType("MailClient.Jabber.Db.JabberAccountConfiguration", true);
			AccountConfiguration config = (AccountConfiguration)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
				new object[] { "Chat " + user, user + "@" + JabberServer.Domain, password, true, true, JabberServer.Host, JabberServer.Port, false, importWizard,
					OnlineStatus.Online, CredentialsModelTypes.UseAccountDefaults, new NotificationSettingCollection() }, null);
			return (JabberAccount)config.Account;
		}

		/// <summary>
		/// The contact of the account's folder that holds this address, or null.
		/// </summary>
		public ContactItem Contact(string bareJid)
		{
			return Account.AccountFolder.ContactItems.Cast<ContactItem>()
				.FirstOrDefault(item => item.InstantMessengers.Any(im => im.SpecificUin == bareJid));
		}

		public IContactIM ContactIM(string bareJid)
		{
			ContactItem item = Contact(bareJid);
			return item == null ? null : item.InstantMessengers.First(im => im.SpecificUin == bareJid);
		}

		public void Dispose()
		{
			if (window != null)
				window.BeginInvoke(new MethodInvoker(window.Close));
			ui.Join(30000);
		}
	}
}
