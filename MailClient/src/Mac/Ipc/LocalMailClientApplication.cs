using System.Threading.Tasks;

namespace MailClient.Interop.MailClientApplication
{
	/// <summary>
	/// The running program's side of the calls that other processes (through
	/// <see cref="MailClient.Mac.Ipc.NotificationReceiver"/>) and the macOS application delegate
	/// make. Those a second start makes too (activate, a new message, a message file; a file
	/// handed over is a message file, as on the command line) reach the main window the same way
	/// (zaltaVik); the others are no second start's requests, and are dropped, as zaltaVik drops
	/// a request while there is no main window.
	/// </summary>
	public class LocalMailClientApplication : IMailClientApplication
	{
		private readonly zaltaVik instance = new zaltaVik();

		public void Activate() => instance.Activate();
		public void NewMessage(string mailto) => instance.NewMessage(mailto);
		public void OpenMessage(string filename) => instance.OpenMessage(filename);
		public void OpenFile(string filename) => instance.OpenMessage(filename);

		public void OpenFiles(string[] filenames)
		{
			foreach (string filename in filenames)
				instance.OpenMessage(filename);
		}

		public string Ping() => "pong";

		public void MapiSendMail(string filename) { }
		public void NewEvent() { }
		public void NewTask() { }
		public void NewContact() { }
		public void NewNote() { }
		public void NewChatMessage() { }
		public void NewFormMain(UIElement uiElement) { }
		public void OpenUrl(string url) { }
		public void OpenItem(string id) { }
		public void Subscribe(string url) { }
		public void StartBackup() { }
		public void OpenCustomUrl(string url) { }
		public void ProcessToastNotification(string args) { }
		public void ApplyTheme(string themeFile) { }
		public Task<string> PickThemeGroup() => Task.FromResult<string>(null);
		public void Dispose() { }
	}
}
