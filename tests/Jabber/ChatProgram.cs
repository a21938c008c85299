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
using Xunit;

namespace MailClient.Tests.Jabber
{
	/// <summary>
	/// The program with one Jabber account of a test user, started as Program.Main starts it:
	/// accounts online, then the main window and its message loop; the account is added through
	/// the account classes and connects once the main window is open.
	/// </summary>
	internal sealed class ChatProgram : IDisposable
	{
		public JabberAccount Account;
		private formMain window;
		private Thread ui;

		public static ChatProgram Start(string user)
		{
			string password = JabberServer.Start();
			ChatProgram program = new ChatProgram();
			Exception error = null;
			using (ManualResetEvent ready = new ManualResetEvent(false))
			{
				program.ui = new Thread(delegate()
				{
					try
					{
						Marshaling.Initialize();
						AccountManager.Instance.GoOnline();
						program.Account = CreateAccount(user, password);
						AccountManager.Instance.Add(program.Account);
						program.window = new formMain();
						program.window.Show();
					}
					catch (Exception e)
					{
						error = e;
					}
					ready.Set();
					if (error == null)
						Application.Run(program.window);
				});
				program.ui.SetApartmentState(ApartmentState.STA);
				program.ui.IsBackground = true;
				program.ui.Start();
				ready.WaitOne();
			}
			if (error != null)
				throw new Exception("The program did not start", error);
			Assert.True(JabberServer.WaitFor(() => program.Account.IsConnected()), user + "'s account did not go online");
			return program;
		}

		/// <summary>
		/// A Jabber account as the account wizard makes it: its configuration (whose class is
		/// internal to the program) creates it.
		/// </summary>
		private static JabberAccount CreateAccount(string user, string password)
		{
			Type type = typeof(JabberAccount).Assembly.GetType("MailClient.Jabber.Db.JabberAccountConfiguration", true);
			AccountConfiguration config = (AccountConfiguration)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
				new object[] { "Chat " + user, user + "@" + JabberServer.Domain, password, true, true, JabberServer.Host, JabberServer.Port, false, false,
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
			ui.Join(10000);
			Account.GoOffline();
		}
	}
}
