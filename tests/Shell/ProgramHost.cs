using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using AppKit;
using InternetProtocol;
using MailClient.Accounts;
using MailClient.Accounts.AutoDiscover;
using MailClient.Interop.MailClientApplication;
using MailClient.Mail;
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Mail;
using MailClient.UI;
using MailClient.UI.Controls;
using MailClient.UI.Controls.ControlDataGrid;
using MailClient.UI.Controls.ControlSidebar;
using MailClient.UI.Controls.ToolStripControls;
using MailClient.UI.Forms;
using Microsoft.ConsultingServices.HtmlEditor;
using static MailClient.Tests.Dialogs.DialogSupport;

namespace MailClient.Tests.Shell
{
	/// <summary>
	/// The program started through Program.Main with a temporary profile, in an application
	/// domain of its own: the profile's settings, database and accounts are statics of the
	/// program, and the other tests of this process keep theirs. The domain is kept when the
	/// program ends (as ProfileDomain keeps its own): under Mono, the next domain's program
	/// crashed in shared generic code of mscorlib after one was unloaded.
	/// </summary>
	public sealed class ProgramHost : IDisposable
	{
		public ProgramHost()
			: this(null)
		{
		}

		/// <summary>
		/// The program, with what is to be set in its domain before it starts.
		/// </summary>
		internal ProgramHost(Action<ProgramDriver> beforeStart)
		{
			ProfilePath = Path.Combine(Path.GetTempPath(), "mailclient-shell-" + Guid.NewGuid().ToString("N"));
			AppDomain domain = AppDomain.CreateDomain("MailClient program", null, AppDomain.CurrentDomain.SetupInformation);
			Program = (ProgramDriver)domain.CreateInstanceAndUnwrap(typeof(ProgramDriver).Assembly.FullName, typeof(ProgramDriver).FullName);
			if (beforeStart != null)
				beforeStart(Program);
			Program.Start(new[] { "--profile", ProfilePath });
		}

		public string ProfilePath { get; private set; }

		/// <summary>
		/// The running program, driven from inside its domain.
		/// </summary>
		public ProgramDriver Program { get; private set; }

		public void Dispose()
		{
			Program.Stop();
			Directory.Delete(ProfilePath, true);
		}
	}

	/// <summary>
	/// Runs Program.Main on a thread of its own and does on its main window what a user does;
	/// lives in the program's domain.
	/// </summary>
	public partial class ProgramDriver : MarshalByRefObject
	{
		private Thread thread;
		private formMain form;

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public void Start(string[] args)
		{
			// The program's class is set up here, before its thread runs: Mono sets up a class that
			// two threads ask for at once as a "recursive type definition", for good.
			RuntimeHelpers.RunClassConstructor(typeof(MailClient.Program).TypeHandle);
			thread = new Thread(() => MailClient.Program.Main(args));
			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start();
			form = WaitFor(() =>
			{
				formMain main = MailClient.Program.Initialized ? UIUtils.FindMainForm() : null;
				return main != null && main.IsHandleCreated && (bool)main.Invoke(new Func<bool>(() => main.Visible)) ? main : null;
			});
		}

		public void Stop()
		{
			onUi(() => { form.Close(); return 0; });
			thread.Join(TimeSpan.FromSeconds(30));
		}

		/// <summary>
		/// Ends the dialogs that a test left open over the main window, the last opened first:
		/// a modal dialog keeps the main window disabled for the tests after it.
		/// </summary>
		public void CloseDialogs()
		{
			for (Form open; (open = onUi(() => Application.OpenForms.Cast<Form>().LastOrDefault(each => each.Visible && each.Modal))) != null;)
			{
				onUi(() => open.DialogResult = DialogResult.Cancel);
				WaitFor(() => onUi(() => open.Visible ? null : open));
			}
		}

		private static T WaitFor<T>(Func<T> probe) where T : class
		{
			DateTime end = DateTime.UtcNow.AddSeconds(30);
			while (DateTime.UtcNow < end)
			{
				T result = probe();
				if (result != null)
					return result;
				Thread.Sleep(100);
			}
			throw new TimeoutException();
		}

		private T onUi<T>(Func<T> action)
		{
			return (T)form.Invoke(action);
		}

		private static Folder inbox
		{
			get { return MailClient.Program.AccountManager.DefaultLocalAccount.GetSpecialFolder(SpecialFolderType.Inbox); }
		}

		/// <summary>
		/// The names the folder tree shows at its top level and below each top node, after the
		/// names of the local account's folder and its Inbox.
		/// </summary>
		public string[] FolderTree(out string localAccount, out string localInbox)
		{
			localAccount = MailClient.Program.AccountManager.DefaultLocalAccount.AccountFolder.DisplayName;
			localInbox = inbox.DisplayName;
			return onUi(() =>
			{
				TreeView tree = (TreeView)form.Controls.Find("treeView", true)[0];
				List<string> names = new List<string>();
				foreach (TreeNode node in tree.Nodes)
				{
					node.Expand();
					names.Add(node.Text);
					foreach (TreeNode child in node.Nodes)
						names.Add(child.Text);
				}
				return names.ToArray();
			});
		}

		/// <summary>
		/// Whether the tool strip's Delete is enabled while the local account's folder of the
		/// type shows.
		/// </summary>
		public bool DeleteEnabledWith(SpecialFolderType type)
		{
			return onUi(() =>
			{
				form.SelectedFolder = MailClient.Program.AccountManager.DefaultLocalAccount.GetSpecialFolder(type);
				foreach (ToolStripItem item in ((ToolStrip)form.Controls.Find("toolStrip", true)[0]).Items)
				{
					if (item.Text == MailClient.Resources.UI.Controls_base.Delete)
						return item.Enabled;
				}
				return false;
			});
		}

		/// <summary>
		/// Stores the message in the Inbox of the local account, as received now.
		/// </summary>
		public void PutInInbox(string eml)
		{
			MailAccount account = MailClient.Program.AccountManager.DefaultLocalAccount;
			using (MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(eml)))
				inbox.MailItems.Add(new MailItem(new MailParser(stream), account, MailType.Received, DateTime.UtcNow, null, null, null));
		}

		/// <summary>
		/// Adds a certificate with its private key from a PKCS#12 file, as the certificate
		/// manager's import does.
		/// </summary>
		public void ImportPersonalCertificate(string file, string password)
		{
			MailClient.Security.SecurityManager.Instance.AddCertificate(new X509Certificate2(file, password, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet));
		}

		/// <summary>
		/// Shows the Inbox and returns the subjects its message list shows.
		/// </summary>
		public string[] ShowInbox()
		{
			onUi(() => { form.SelectedFolder = inbox; return 0; });
			return WaitFor(() => onUi(() =>
			{
				controlMails mails = (controlMails)form.Controls.Find("mails", true)[0];
				List<string> subjects = new List<string>();
				if (mails.DataGrid.DataSource == null)
					return null;
				foreach (MailItem mail in mails.DataGrid.DataSource)
					subjects.Add(mail.Envelope.Subject);
				return subjects.Count > 0 ? subjects.ToArray() : null;
			}));
		}

		/// <summary>
		/// Whether the status bar comes to show the Inbox's unread and total counts (the folder
		/// shown) within the wait.
		/// </summary>
		public bool StatusShowsInboxCounts()
		{
			MailItemCollection items = inbox.MailItems;
			int unread = 0;
			foreach (MailItem mail in items)
			{
				if ((mail.Flags & MailFlags.HasBeenRead) == 0)
					unread++;
			}
			string expected = string.Format(MailClient.Resources.UI.Controls_base.Unread0, unread) + "|" + string.Format(MailClient.Resources.UI.Controls_base.Total0, items.Count);
			try
			{
				return WaitFor(() => onUi(() =>
				{
					StatusStrip strip = (StatusStrip)form.Controls.Find("status", true)[0];
					return strip.Items["unreadLabel"].Text + "|" + strip.Items["totalLabel"].Text == expected ? "shown" : null;
				})) != null;
			}
			catch (TimeoutException)
			{
				return false;
			}
		}

		/// <summary>
		/// Selects the message with the subject in the list and returns the page the message pane
		/// shows for it, as the msg: protocol serves it.
		/// </summary>
		public string SelectMessage(string subject)
		{
			string id = onUi(() =>
			{
				controlMails mails = (controlMails)form.Controls.Find("mails", true)[0];
				int index = 0;
				foreach (MailItem mail in mails.DataGrid.DataSource)
				{
					if (mail.Envelope.Subject == subject)
						break;
					index++;
				}
				mails.DataGrid.FocusedIndex = index;
				Control detail = form.Controls.Find("messageDetail", true)[0];
				return (string)detail.GetType().GetField("messageId", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(detail);
			});
			MsgProtocol protocol = (MsgProtocol)InternetSessionRegistry.GetFactory("msg").GetIInternetProtocol();
			using (Stream stream = protocol.Start("msg://" + id + "/viewable"))
			using (StreamReader reader = new StreamReader(stream))
				return reader.ReadToEnd();
		}

		/// <summary>
		/// Opens the message file as the start and File > Open message file do, and returns the
		/// text of the message box that comes up, which it closes.
		/// </summary>
		public string OpenMessageFile(string file)
		{
			form.BeginInvoke(new MethodInvoker(() => form.OpenMessage(file)));
			return WaitFor(() => onUi(() =>
			{
				foreach (Form open in Application.OpenForms)
				{
					if (open.GetType().Name != "MessageBoxForm")
						continue;
					// Mono's message box keeps its text in a field of its own.
					string text = (string)open.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(open);
					open.DialogResult = DialogResult.OK;
					return text;
				}
				return null;
			}));
		}

		/// <summary>
		/// Asks the program for a new message as another process does on macOS (a notification to
		/// the program's bundle for its profile) and as the system hands it a link (a web
		/// browsing activity).
		/// </summary>
		public void NewMessageThroughMacOS(string notified, string linked)
		{
			using (IMailClientApplication client = MailClientApplicationClient.ConnectToPreviousInstance(MailClient.Program.DbLocation))
				client.NewMessage(notified);
			NSApplication application = NSApplication.SharedApplication;
			application.ContinueUserActivity(application, new global::Foundation.NSUserActivity((string)global::Foundation.NSUserActivityType.BrowsingWeb) { WebPageUrl = new global::Foundation.NSUrl(linked) }, null);
		}

		/// <summary>
		/// Rests the mouse on the first row of the sidebar box of the type, once its grid has one,
		/// and returns whether a window of the details type comes up over it.
		/// </summary>
		public bool RestOnSidebarRow(Type boxType, Type detailsType)
		{
			Point row = (Point)WaitFor(() => onUi(() =>
			{
				foreach (ControlSidebarBox box in ((ControlSidebar)form.Controls.Find("sidebar", true)[0]).Boxes)
				{
					MailClient.UI.Controls.ControlDataGrid.ControlDataGrid grid = box.GetType() == boxType ? (MailClient.UI.Controls.ControlDataGrid.ControlDataGrid)box.Controls.Find("controlDataGrid", true)[0] : null;
					for (int y = 0; grid != null && grid.Visible && y < grid.Height; y++)
					{
						if (grid.GetItem(new Point(grid.Width / 2, y)) != null)
							return (object)grid.PointToScreen(new Point(grid.Width / 2, y + 2));
					}
				}
				return null;
			}));
			onUi(() => { Cursor.Position = new Point(row.X, row.Y - 1); Cursor.Position = row; return 0; });
			try
			{
				return WaitFor(() => onUi(() =>
				{
					foreach (Form open in Application.OpenForms)
					{
						if (open.GetType() == detailsType && open.Visible)
							return open;
					}
					return null;
				})) != null;
			}
			catch (TimeoutException)
			{
				return false;
			}
		}

		/// <summary>
		/// Turns the backups on, as their options do.
		/// </summary>
		public void TurnBackupsOn()
		{
			MailClient.Utils.RegistrySettings.SetValue("BackupIsEnabled", 1);
		}

		/// <summary>
		/// The launch agent file that schedules the backups, or null when there is none.
		/// </summary>
		public string BackupLaunchAgent()
		{
			string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "LaunchAgents", MailClient.Utils.Integration.BackupBundleIdentifier + ".plist");
			return File.Exists(path) ? path : null;
		}

		/// <summary>
		/// Has the Facebook service give a friend of the name, imports through File, Import,
		/// Facebook friends, and returns the names of the contacts in the local Facebook folders
		/// once the import is done.
		/// </summary>
		public string[] ImportFacebookFriend(string firstName, string lastName)
		{
			lock (Facebook.API.FacebookAPI.Friends)
				Facebook.API.FacebookAPI.Friends.Add(new Facebook.Entity.User { Name = firstName + " " + lastName, FirstName = firstName, LastName = lastName, Picture = new Bitmap(8, 8) });
			form.BeginInvoke(new MethodInvoker(() =>
			{
				ToolStripMenuItem import = (ToolStripMenuItem)((ToolStripMenuItem)form.MainMenuStrip.Items["menuItem_File"]).DropDownItems["menuItem_Import"];
				foreach (ToolStripItem item in import.DropDownItems)
				{
					if (item.Text == "&Facebook friends")
						item.PerformClick();
				}
			}));
			Form progress = WaitFor(() => onUi(() =>
			{
				foreach (Form open in Application.OpenForms)
				{
					if (open is formProgress && open.Controls.Find("buttonCancel", true)[0].Text == "Close")
						return open;
				}
				return null;
			}));
			onUi(() => { progress.Close(); return 0; });

			List<string> names = new List<string>();
			foreach (Folder folder in MailClient.Program.AccountManager.DefaultLocalAccount.GetSpecialFolder(SpecialFolderType.DefaultContacts).Subfolders)
			{
				if (folder.Name == "Facebook")
					foreach (MailClient.Storage.Application.Contact.ContactItem contact in folder.ContactItems)
						names.Add(contact.Name.DisplayName);
			}
			return names.ToArray();
		}

		/// <summary>
		/// Adds a mail account that receives (POP3, or the receive type) from and sends through
		/// the servers on 127.0.0.1, with its Inbox (as its first receive makes it: the mail
		/// section shows an account with its mail folders).
		/// </summary>
		public void AddAccount(string user, string password, int pop3Port, int smtpPort, string receiveType = "POP3")
		{
			XmlProvider.ProtocolXml pop3 = new XmlProvider.ProtocolXml { Type = receiveType, Server = "127.0.0.1", Port = pop3Port.ToString(), SSL = "off" };
			XmlProvider.ProtocolXml smtp = new XmlProvider.ProtocolXml { Type = "SMTP", Server = "127.0.0.1", Port = smtpPort.ToString(), SSL = "off" };
			IBindingAccount identity;
			XmlProvider.TryCreateAccount("Shell " + user, new[] { pop3, smtp }, new MailAddress(user + "@mail.test"), new NetworkCredential(user, password), out identity);
			MailClient.Program.AccountManager.Add(identity);
			((MailAccount)identity).GetSpecialFolder(SpecialFolderType.Inbox);
		}

		/// <summary>
		/// Writes a message in the compose window, as the New message command opens it, from the
		/// account of the address, and sends it.
		/// </summary>
		public void ComposeAndSend(string from, string to, string subject, string text)
		{
			onUi(() =>
			{
				form.ShowNewMessage(null);
				// The window just opened is the last one.
				List<formSendMail> windows = composeWindows();
				formSendMail compose = windows[windows.Count - 1];
				ComboBox accounts = (ComboBox)compose.Controls.Find("comboFrom", true)[0];
				foreach (MailAccount account in accounts.Items)
				{
					if (account.MailConfiguration.Address == from)
						accounts.SelectedItem = account;
				}
				compose.Controls.Find("textTo", true)[0].Text = to;
				compose.Controls.Find("textSubject", true)[0].Text = subject;
				((Microsoft.ConsultingServices.HtmlEditor.HtmlEditorControl)compose.Controls.Find("editor", true)[0]).InnerText = text;
				((ToolStrip)compose.Controls.Find("toolStrip", true)[0]).Items["buttonSend"].PerformClick();
				return 0;
			});
		}

		/// <summary>
		/// The subjects in the Sent folder of the account of the address (of its IMAP account, if
		/// it has one), once there are any.
		/// </summary>
		public string[] SentSubjects(string address)
		{
			return WaitFor(() =>
			{
				foreach (IAccount account in MailClient.Program.AccountManager.LocalAccounts)
				{
					MailAccount mailAccount = account as MailAccount;
					if (mailAccount == null || mailAccount.MailConfiguration.Address != address)
						continue;
					List<string> subjects = new List<string>();
					IAccountWithFolder folders = mailAccount.MailConfiguration.PrimarySynchronizableAccount as IAccountWithFolder ?? mailAccount;
					foreach (MailItem mail in folders.GetSpecialFolder(SpecialFolderType.Sent).MailItems)
						subjects.Add(mail.Envelope.Subject);
					return subjects.Count > 0 ? subjects.ToArray() : null;
				}
				return null;
			});
		}

		/// <summary>
		/// Waits, up to the seconds and collecting garbage meanwhile (as a busy program does),
		/// until the status bar's action shows the text; returns the subjects then in the Outbox
		/// of the account of the address, or null when the text did not show.
		/// </summary>
		public string[] OutboxOnceStatusShows(string address, string text, int seconds)
		{
			for (DateTime end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end; Thread.Sleep(200))
			{
				GC.Collect();
				if (onUi(() => ((StatusStrip)form.Controls.Find("status", true)[0]).Items["actionLabel"].Text) != text)
					continue;
				List<string> subjects = new List<string>();
				foreach (IAccount account in MailClient.Program.AccountManager.LocalAccounts)
				{
					MailAccount mailAccount = account as MailAccount;
					if (mailAccount != null && mailAccount.MailConfiguration.Address == address)
					{
						foreach (MailItem mail in mailAccount.GetSpecialFolder(SpecialFolderType.Outbox).MailItems)
							subjects.Add(mail.Envelope.Subject);
					}
				}
				return subjects.ToArray();
			}
			return null;
		}

		/// <summary>
		/// The recipients and subject of each open compose window, once one is open.
		/// </summary>
		public string[] ComposeWindows()
		{
			return WaitFor(() => onUi(() =>
			{
				List<string> windows = new List<string>();
				foreach (formSendMail compose in composeWindows())
					windows.Add(compose.Controls.Find("textTo", true)[0].Text + "|" + compose.Controls.Find("textSubject", true)[0].Text);
				return windows.Count > 0 ? windows.ToArray() : null;
			}));
		}

		/// <summary>
		/// The name of the pane the centre of the window shows.
		/// </summary>
		public string ShownPane()
		{
			return onUi(() =>
			{
				foreach (Control pane in form.Controls.Find("panelCenter", true)[0].Controls)
				{
					if (pane.Visible)
						return pane.Name;
				}
				return null;
			});
		}

		/// <summary>
		/// Clicks the item of the menu (names and texts without their ampersands) if it is
		/// enabled, answering Yes to a message box it asks with if confirm is set; says whether it
		/// was enabled.
		/// </summary>
		public bool ClickMenu(string menu, string item, bool confirm = false)
		{
			return onUi(() =>
			{
				foreach (ToolStripItem command in ((ToolStripMenuItem)form.MainMenuStrip.Items["menuItem_" + menu]).DropDownItems)
				{
					if (command.Text.Replace("&", "") != item || !command.Enabled)
						continue;
					if (confirm)
						MailClient.Tests.Dialogs.DialogSupport.AnswerMessageBox(DialogResult.Yes);
					command.PerformClick();
					return true;
				}
				return false;
			});
		}

		/// <summary>
		/// Releases the left button on the header of the left spine's section (0 mail, 1 calendar,
		/// 2 tasks, 3 contacts) and returns the pane shown then.
		/// </summary>
		public string ClickSpineSection(int section)
		{
			onUi(() =>
			{
				ToolStrip sections = (ToolStrip)form.Controls.Find("toolStrip1", true)[0];
				Rectangle header = sections.Items[section].Bounds;
				typeof(ToolStrip).GetMethod("OnMouseUp", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(sections, new object[] { new MouseEventArgs(MouseButtons.Left, 1, header.X + 10, header.Y + 5, 0) });
				return 0;
			});
			return ShownPane();
		}

		/// <summary>
		/// Whether each section of the left spine is open, in the order of its headers.
		/// </summary>
		public bool[] SpineSectionsOpen()
		{
			return onUi(() =>
			{
				ToolStrip sections = (ToolStrip)form.Controls.Find("toolStrip1", true)[0];
				bool[] open = new bool[sections.Items.Count];
				for (int i = 0; i < open.Length; i++)
					open[i] = ((ToolStripExpandableButton)sections.Items[i]).Expanded;
				return open;
			});
		}

		/// <summary>
		/// Closes the sections after the mail section with a click on each open one's header, as
		/// the window opens with them.
		/// </summary>
		public void CloseSpineSectionsAfterMail()
		{
			for (int section = 1; section < SpineSectionsOpen().Length; section++)
			{
				if (SpineSectionsOpen()[section])
					ClickSpineSection(section);
			}
		}

		/// <summary>
		/// Clicks the control of the widget pane with the name and returns the pane shown then and
		/// the calendar's view.
		/// </summary>
		public string ClickWidget(string name)
		{
			return onUi(() =>
			{
				typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form.Controls.Find(name, true)[0], new object[] { EventArgs.Empty });
				return ShownPane() + " " + ((controlCalendarPanel)form.Controls.Find("calendarPanel", true)[0]).ControlCalendar.ActualViewType;
			});
		}

		/// <summary>
		/// Stores an event of today in the local account's calendar.
		/// </summary>
		public void AddEvent(string summary)
		{
			MailClient.Storage.Application.Event.EventItem item = new MailClient.Storage.Application.Event.EventItem();
			item.Summary = summary;
			item.SetStartAndEndLocal(DateTime.Today.AddHours(10), DateTime.Today.AddHours(11));
			MailClient.Program.AccountManager.DefaultLocalAccount.GetSpecialFolder(SpecialFolderType.DefaultCalendar).EventItems.Add(item);
		}

		/// <summary>
		/// How many events of the summary the local account's calendar holds, and how many of them
		/// are flagged.
		/// </summary>
		public int[] CountEvents(string summary)
		{
			int[] count = new int[2];
			foreach (MailClient.Storage.Application.Event.EventItem item in MailClient.Program.AccountManager.DefaultLocalAccount.GetSpecialFolder(SpecialFolderType.DefaultCalendar).EventItems)
			{
				if (item.Summary == summary)
				{
					count[0]++;
					if (item.Flagged)
						count[1]++;
				}
			}
			return count;
		}

		/// <summary>
		/// Sets the work day (1 Monday to 7 Sunday) in the options that the calendar's Preferences
		/// opens, and returns the work days the calendar then shows, by DayOfWeek.
		/// </summary>
		public bool[] SetWorkDayInCalendarPreferences(int day, bool work)
		{
			return onUi(() =>
			{
				controlCalendar calendar = ((controlCalendarPanel)form.Controls.Find("calendarPanel", true)[0]).ControlCalendar;
				MailClient.Tests.Dialogs.DialogSupport.Answer<formSettings>(delegate(formSettings options)
				{
					((CheckBox)options.Controls.Find("checkWorkDay" + day, true)[0]).Checked = work;
					((Button)options.Controls.Find("buttonOk", true)[0]).PerformClick();
				});
				((ToolStripItem)typeof(controlCalendar).GetField("menuItem_Context_Preferences", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(calendar)).PerformClick();
				return (bool[])calendar.WorkDays.Clone();
			});
		}

		/// <summary>
		/// Makes a mail folder of the name in the local account, shows the Inbox and clicks Open
		/// in the mail folder tree's context menu on the new folder; returns the name of the folder
		/// shown then.
		/// </summary>
		public string OpenFromFolderMenu(string name)
		{
			Folder folder = MailClient.Program.AccountManager.DefaultLocalAccount.AccountFolder.CreateFolder(new Folder(FolderType.Mail, name));
			return onUi(() =>
			{
				form.SelectedFolder = inbox;
				controlFolders tree = (controlFolders)form.Controls.Find("leftSpine", true)[0].Controls.Find("treeView", true)[0].Parent;
				typeof(controlFolders).GetMethod("OpenContextMenu", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tree, new object[] { Point.Empty, folder });
				ContextMenuStrip menu = (ContextMenuStrip)typeof(controlFolders).GetField("menuContext", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tree);
				menu.Items["menuItem_Context_Open"].PerformClick();
				menu.Close();
				return form.SelectedFolder.DisplayName;
			});
		}

		/// <summary>
		/// Through Tools > Certificates imports the PKCS#12 file (Import, the file dialog, the
		/// password prompt); through Tools > Security profiles adds a profile of the name that signs
		/// with that certificate (of the subject); returns what that window lists when it opens again ("name|signing
		/// certificate" for each profile).
		/// </summary>
		public string[] ImportCertificateAndMakeProfile(string file, string password, string subject, string name)
		{
			List<string> listed = new List<string>();
			onUi(() =>
			{
				Answer<FormEditCertificates>(certificates =>
				{
					// Mono's file dialog: its file name box and Open button.
					Answer<Form>(dialog =>
					{
						object fileDialog = dialog.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
						((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(fileDialog)).Text = file;
						((Button)typeof(FileDialog).GetField("openSaveButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(fileDialog)).PerformClick();
					}, dialog => dialog.GetType().Name == "DialogForm");
					Answer<Form>(prompt =>
					{
						foreach (Control control in prompt.Controls)
						{
							if (control is TextBox)
								control.Text = password;
						}
						((Button)prompt.AcceptButton).PerformClick();
					}, prompt => prompt.GetType() == typeof(Form));
					AnswerMessageBox(DialogResult.OK);
					Click(certificates, "button_Personal_Import");
					Click(certificates, "button_Close");
				});
				ClickMenu("Tools", "Certificates...");

				Answer<FormEditSecurityProfiles>(profiles =>
				{
					Click(profiles, "buttonAddProfile");
					Find<TextBox>(profiles, "textName").Text = name;
					Answer<FormSelectCertificate>(select =>
					{
						ControlDataGrid grid = Find<ControlDataGrid>(select, "controlDataGridCertificates");
						int index = 0;
						foreach (object row in grid.DataSource)
						{
							if (row.GetType().GetProperty("Certificate").GetValue(row, null).ToString().Contains(subject))
								break;
							index++;
						}
						grid.FocusedIndex = index;
						// A self-signed certificate is not trusted: it is taken all the same.
						AnswerMessageBox(DialogResult.Yes);
						Click(select, "buttonOk");
					});
					Click(profiles, "buttonSelectSigningCertificate");
					Click(profiles, "buttonOk");
				});
				ClickMenu("Tools", "Security profiles...");

				Answer<FormEditSecurityProfiles>(profiles =>
				{
					ListBox list = Find<ListBox>(profiles, "listSecurityProfiles");
					for (int i = 0; i < list.Items.Count; i++)
					{
						list.SelectedIndex = i;
						listed.Add(Find<TextBox>(profiles, "textName").Text + "|" + Find<TextBox>(profiles, "textCertificateSign").Text);
					}
					Click(profiles, "button_Close");
				});
				ClickMenu("Tools", "Security profiles...");
				return 0;
			});
			return listed.ToArray();
		}

		/// <summary>
		/// Opens the settings of the account of the address from the Accounts menu, types the
		/// name and closes them with OK; returns the password characters of the incoming password
		/// box and of the outgoing logon's, as they show.
		/// </summary>
		public string NameAccount(string address, string name)
		{
			formMailAccountDetail detail = openAccountSettings(address);
			char incoming = onUi(() =>
			{
				detail.Controls.Find("text_General_UserName", true)[0].Text = name;
				TabControl pages = (TabControl)detail.Controls.Find("tabControl1", true)[0];
				pages.SelectedTab = pages.TabPages["tabServers"];
				detail.BeginInvoke(new Action(((Button)detail.Controls.Find("button_Servers_OutgoingAuthentication", true)[0]).PerformClick));
				return ((TextBox)detail.Controls.Find("text_Servers_Password", true)[0]).PasswordChar;
			});
			formOutgoingAuthentication logon = dialog<formOutgoingAuthentication>();
			char outgoing = onUi(() =>
			{
				logon.DialogResult = DialogResult.Cancel;
				return ((TextBox)logon.Controls.Find("textPassword", true)[0]).PasswordChar;
			});
			WaitFor(() => onUi(() => logon.Visible ? null : detail));
			onUi(() => { ((Button)detail.Controls.Find("buttonOk", true)[0]).PerformClick(); return 0; });
			WaitFor(() => onUi(() => detail.Visible ? null : detail));
			return new string(new[] { incoming, outgoing });
		}

		/// <summary>
		/// Types the address in the e-mail box of the settings of the account of the address,
		/// leaves the box and answers Yes to each provider setting offered; returns the incoming
		/// and the outgoing server and port then shown ("server:port|server:port"). The settings
		/// close with Cancel.
		/// </summary>
		public string TypeAddressInAccountSettings(string account, string address)
		{
			formMailAccountDetail detail = openAccountSettings(account);
			onUi(() =>
			{
				Control email = detail.Controls.Find("text_General_Email", true)[0];
				detail.ActiveControl = email;
				email.Text = address;
				detail.BeginInvoke(new Action(() => detail.ActiveControl = detail.Controls.Find("text_General_UserName", true)[0]));
				return 0;
			});
			for (int i = 0; i < 2; i++)
			{
				Form box = dialog<Form>(open => open.GetType().Name.Contains("MessageBox"));
				onUi(() => { box.DialogResult = DialogResult.Yes; return 0; });
				WaitFor(() => onUi(() => box.Visible ? null : box));
			}
			return onUi(() =>
			{
				Func<string, string> text = name => detail.Controls.Find(name, true)[0].Text;
				string servers = text("text_Servers_IncomingServer") + ":" + text("text_Advanced_IncomingPort") + "|" + text("text_Servers_OutgoingServer") + ":" + text("text_Advanced_OutgoingPort");
				detail.DialogResult = DialogResult.Cancel;
				return servers;
			});
		}

		/// <summary>
		/// Opens the settings of the account of the address from the Accounts menu.
		/// </summary>
		private formMailAccountDetail openAccountSettings(string address)
		{
			onUi(() =>
			{
				((ToolStripMenuItem)form.menuItem_DataAccounts.OwnerItem).ShowDropDown();
				form.menuItem_DataAccounts.ShowDropDown();
				foreach (ToolStripItem item in form.menuItem_DataAccounts.DropDownItems)
				{
					if (item.Text == address)
						form.BeginInvoke(new Action(item.PerformClick));
				}
				return 0;
			});
			return dialog<formMailAccountDetail>();
		}

		/// <summary>
		/// The shown dialog of the type (that matches), once it shows.
		/// </summary>
		private T dialog<T>(Predicate<T> match = null) where T : Form
		{
			return WaitFor(() => onUi(() =>
			{
				foreach (Form open in Application.OpenForms)
				{
					if (open is T && open.Visible && (match == null || match((T)open)))
						return (T)open;
				}
				return null;
			}));
		}

		private static List<formSendMail> composeWindows()
		{
			List<formSendMail> windows = new List<formSendMail>();
			foreach (Form open in Application.OpenForms)
			{
				formSendMail compose = open as formSendMail;
				if (compose != null)
					windows.Add(compose);
			}
			return windows;
		}
	}
}
