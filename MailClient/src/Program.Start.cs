using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using MailClient.Accounts;
using MailClient.Db;
using MailClient.Interop.MailClientApplication;
using MailClient.Mac.Ipc;
using MailClient.Storage.Data;
using MailClient.UI;
using MailClient.UI.Backup;
using MailClient.UI.Forms;

namespace MailClient
{
	public static partial class Program
	{
		/// <summary>
		/// The name under which the running instance offers itself to later starts.
		/// </summary>
		private const string instanceObjectUri = "RemoteObject.rem";

		private static AccountManager accountManager;

		private static readonly IMailClientApplication sharedInstance = new LocalMailClientApplication();

		/// <summary>
		/// The program's side of the calls that other processes and the macOS application
		/// delegate make.
		/// </summary>
		public static IMailClientApplication SharedInstance
		{
			get { return sharedInstance; }
		}

		/// <summary>
		/// The accounts of the profile.
		/// </summary>
		public static AccountManager AccountManager
		{
			get { return accountManager ?? AccountManager.Instance; }
		}

		/// <summary>
		/// The accounts of the profile, or null while the profile is not open.
		/// </summary>
		public static AccountManager TryAccountManager
		{
			get { return accountManager; }
		}

		/// <summary>
		/// The backups of the profile, made when it opens: with backups on, their schedule goes
		/// through Utils.Integration.
		/// </summary>
		public static BackupManager BackupManager { get; private set; }

		/// <summary>
		/// The profile folder used when the command line names none.
		/// </summary>
		public static string DefaultProfilePath
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MailClient"); }
		}

		/// <summary>
		/// Starts the program. A start while another instance runs hands its request (a new
		/// message, a message file, or just the window) to that instance and ends. Otherwise it
		/// opens the profile, shows the main window and runs until it closes; then the accounts
		/// and the storage of the profile close.
		/// </summary>
		[STAThread]
		public static int Main(string[] args)
		{
			Startup startup = new Startup(args);
			if (startup.McpServer)
				return RunMcpServer(startup.ProfilePath ?? DefaultProfilePath);
			// Each profile runs as an instance of its own: a start on another profile opens it
			// instead of handing over to the instance of this one.
			Utils.Utils.InstanceString += "-" + ProfileKey(startup.ProfilePath ?? DefaultProfilePath);

			int result;
			if (ForwardToPreviousInstance(startup, out result))
				return result;

			IChannel channel = OfferInstance();
			try
			{
				Application.EnableVisualStyles();
				Marshaling.Initialize();

				OpenProfile(startup.ProfilePath ?? DefaultProfilePath);
				// What shows windows or icons belongs to the windowed start: the notifications and
				// the tray icon, the reminders, the chat windows; and the backup schedule.
				InitializeNotifications();
				FormIMChat.Initialize();
				BackupManager = new BackupManager(BrandingUtils.BrandName, Application.ExecutablePath, ErrorReporterFactory);
				// The macOS start layer: the application delegate's files, links and notification
				// answers, and the requests of other processes to this profile.
				Application.AddMessageFilter(new AppDelegateMessageFilter(SharedInstance));
				NotificationReceiver.Initialize(SharedInstance, DbLocation);

				formMain mainForm = new formMain();
				mainForm.FormClosing += Context_LastFormClosing;
				mainForm.FormClosed += Context_LastFormClosed;
				if (startup.MailTo != null)
					mainForm.Shown += delegate { mainForm.ShowNewMessage(startup.MailTo); };
				else if (startup.MessageFile != null)
					mainForm.Shown += delegate { mainForm.OpenMessage(startup.MessageFile); };
				Context = new ApplicationContext(mainForm);
				Initialized = true;

				if (!QuitBeforeRun)
					Application.Run(Context);
			}
			finally
			{
				ShuttingDown = true;
				NotificationReceiver.Uninitialize();
				CloseProfile();
				ChannelServices.UnregisterChannel(channel);
			}
			return 0;
		}

		/// <summary>
		/// A short name of the profile folder that an IPC port name can carry.
		/// </summary>
		private static string ProfileKey(string folder)
		{
			using (MD5 md5 = MD5.Create())
				return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar)))).Replace("-", "").Substring(0, 12);
		}

		/// <summary>
		/// Hands the request of this start to the instance already running, if there is one.
		/// Returns false when none runs; result is what this start then ends with.
		/// </summary>
		public static bool ForwardToPreviousInstance(Startup startup, out int result)
		{
			result = 0;
			zaltaVik previousInstance = InterProcessClient.ConnectToPreviousInstance();
			if (previousInstance == null)
				return false;

			try
			{
				if (startup.MailTo != null)
					previousInstance.NewMessage(startup.MailTo);
				else if (startup.MessageFile != null)
					previousInstance.OpenMessage(startup.MessageFile);
				else
					previousInstance.Activate();
				return true;
			}
			catch (RemotingException)
			{
				// Nobody listens: this is the first instance.
				return false;
			}
		}

		/// <summary>
		/// Offers this instance to later starts, at the address InterProcessClient connects to.
		/// The object is made anew for each call, so no lease can end it.
		/// </summary>
		private static IChannel OfferInstance()
		{
			IDictionary properties = new Hashtable();
			// InterProcessClient's own channel is called "ipc"; a second one needs another name.
			properties["name"] = "zaltaVik";
			properties["portName"] = Utils.Utils.InstanceString;
			IpcChannel channel = new IpcChannel(properties, null, null);
			// Mono's IPC channel is not securable and refuses ensureSecurity.
			ChannelServices.RegisterChannel(channel, false);
			RemotingConfiguration.RegisterWellKnownServiceType(typeof(zaltaVik), instanceObjectUri, WellKnownObjectMode.SingleCall);
			return channel;
		}

		/// <summary>
		/// Opens the profile in the folder: its settings, its databases and its accounts, which go
		/// online.
		/// </summary>
		private static void OpenProfile(string folder)
		{
			Directory.CreateDirectory(folder);
			MailClient.Settings.Settings.Instance = new Settings.Settings(new DataStore(Path.Combine(folder, "settings.dat")));
			// The settings' DBLocation is the profile folder (with a path separator at its end).
			_ = Database.Instance;
			MailClient.Categories.CategoriesManager.Instance.Initialize();

			InitializeContacts();
			InitializeFilters();

			accountManager = AccountManager.Instance;
			accountManager.GoOnline();
		}

		/// <summary>
		/// Closes the accounts and the storage of the profile.
		/// </summary>
		private static void CloseProfile()
		{
			UninitializeNotifications();
			if (accountManager != null)
			{
				accountManager.Dispose();
				accountManager = null;
			}
			UninitializeFilters();
			RepositoryFactory.Unload();
			if (Settings != null)
				Settings.Dispose();
		}

		// The parts below are each in a file of their own (Program.Contacts.cs, ...), built as
		// soon as all that part needs is; until then the start goes on without them.

		static partial void InitializeContacts();

		static partial void InitializeFilters();

		static partial void UninitializeFilters();

		static partial void InitializeNotifications();

		static partial void UninitializeNotifications();
	}
}
