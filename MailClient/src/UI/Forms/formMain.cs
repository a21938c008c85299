using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using MailClient.Accounts;
using MailClient.Mail;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Mail;
using MailClient.UI.Controls;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// The main window: the left spine with the folder trees of the accounts on the left and,
	/// beside it, what the selected folder holds: for a mail folder its message list above the
	/// selected message. The spine, the message pane, the panes of the other kinds of folder
	/// (calendar, tasks, contacts), the widgets, the sidebar and the status bar are joined in
	/// formMain.*.cs. The menu and the tool strip carry the commands of the panes and forms.
	/// </summary>
	public partial class formMain : Form
	{
		/// <summary>
		/// The kinds of item the window shows a section for.
		/// </summary>
		public enum DisplayItemType
		{
			Mail,
			Event,
			Task,
			Contact,
			IndexedAttachment,
			Note,
			Chat,
			Widget
		}

		private MenuStrip menuStrip;
		private ToolStripMenuItem menuItem_File;
		internal ToolStripMenuItem menuItem_DataAccounts;
		private ToolStrip toolStrip;
		private SplitContainer splitMain;
		private SplitContainer splitMail;
		private Panel panelCenter;
		private controlMails mails;
		private Folder selectedFolder;
		private readonly List<ToolStripItem> mailCommands = new List<ToolStripItem>();
		private readonly List<ToolStripItem> deleteCommands = new List<ToolStripItem>();
		/// <summary>
		/// The delete command of each pane that has one, by pane.
		/// </summary>
		private readonly Dictionary<Control, MethodInvoker> paneDeletes = new Dictionary<Control, MethodInvoker>();
		/// <summary>
		/// The commands that the pane shown serves with its own command (Print, Copy, Move to
		/// folder, ...): for each, the command of each pane that has it.
		/// </summary>
		private readonly Dictionary<ToolStripItem, Dictionary<Control, MethodInvoker>> paneCommands = new Dictionary<ToolStripItem, Dictionary<Control, MethodInvoker>>();

		public formMain()
		{
			InitializeComponent();

			InitializeFolders();
			InitializeMessagePane();
			InitializeCalendarPane();
			InitializeTasksPane();
			InitializeContactsPane();
			InitializeSidebar();
			InitializeStatus();
			InitializeSearch();
			InitializeAccounts();
			InitializeNewItems();
			InitializeImport();
			InitializeWidgets();
			InitializePaneCommands();

			showPane(splitMail);
			ActivateFolders(DisplayItemType.Mail, false);
		}

		private void InitializeComponent()
		{
			this.menuStrip = new MenuStrip();
			this.toolStrip = new ToolStrip();
			this.splitMain = new SplitContainer();
			this.splitMail = new SplitContainer();
			this.panelCenter = new Panel();
			this.mails = new controlMails();

			this.SuspendLayout();

			// menu and tool strip
			this.menuItem_File = new ToolStripMenuItem("&File");
			this.menuItem_File.Name = "menuItem_File";
			this.menuItem_File.DropDownItems.Add(new ToolStripMenuItem("&New message", Properties.Resources.createemail2, delegate { ShowNewMessage(null); }) { ShortcutKeys = Keys.Control | Keys.N });
			this.menuItem_File.DropDownItems.Add(new ToolStripMenuItem("&Open message file...", Properties.Resources.open, delegate { openMessageFile(); }));
			this.menuItem_File.DropDownItems.Add(new ToolStripSeparator());
			this.menuItem_File.DropDownItems.Add(new ToolStripMenuItem("E&xit", null, delegate { Close(); }));

			ToolStripMenuItem menuItem_Message = new ToolStripMenuItem("&Message");
			menuItem_Message.Name = "menuItem_Message";
			menuItem_Message.DropDownItems.Add(mailCommand(new ToolStripMenuItem("&Reply", null, delegate { reply(false); }) { ShortcutKeys = Keys.Control | Keys.R }));
			menuItem_Message.DropDownItems.Add(mailCommand(new ToolStripMenuItem("Reply &all", null, delegate { reply(true); }) { ShortcutKeys = Keys.Control | Keys.Shift | Keys.R }));
			menuItem_Message.DropDownItems.Add(mailCommand(new ToolStripMenuItem("&Forward", null, delegate { forward(); }) { ShortcutKeys = Keys.Control | Keys.F }));
			menuItem_Message.DropDownItems.Add(mailCommand(new ToolStripMenuItem("&Open", Properties.Resources.open, delegate { mails.OpenCurrentMail(); })));
			menuItem_Message.DropDownItems.Add(deleteCommand(new ToolStripMenuItem(Resources.UI.Controls_base.Delete, Properties.Resources.cross, delegate { deleteInPane(); })));

			ToolStripMenuItem menuItem_Tools = new ToolStripMenuItem("&Tools");
			menuItem_Tools.Name = "menuItem_Tools";
			menuItem_Tools.DropDownItems.Add(new ToolStripMenuItem("&Send and receive", null, delegate { SendAndReceive(); }) { ShortcutKeys = Keys.F9 });
			this.menuItem_DataAccounts = new ToolStripMenuItem("&Accounts");
			this.menuItem_DataAccounts.Name = "menuItem_DataAccounts";
			menuItem_Tools.DropDownItems.Add(this.menuItem_DataAccounts);
			menuItem_Tools.DropDownItems.Add(new ToolStripMenuItem("&Rules...", null, delegate { using (FormRuleManager form = new FormRuleManager()) form.ShowDialog(this); }));
			menuItem_Tools.DropDownItems.Add(new ToolStripMenuItem("&Certificates...", null, delegate { using (FormEditCertificates form = new FormEditCertificates()) form.ShowDialog(this); }));
			menuItem_Tools.DropDownItems.Add(new ToolStripMenuItem("Security &profiles...", null, delegate { using (FormEditSecurityProfiles form = new FormEditSecurityProfiles()) form.ShowDialog(this); }));
			menuItem_Tools.DropDownItems.Add(new ToolStripMenuItem("&Options...", null, delegate { using (formSettings form = new formSettings(0)) if (form.ShowDialog(this) == DialogResult.OK) calendarPanel.ControlCalendar.ForceRefreshWorkDaysSettings(); }));

			ToolStripMenuItem menuItem_Go = new ToolStripMenuItem("&Go");
			menuItem_Go.Name = "menuItem_Go";
			menuItem_Go.DropDownItems.Add(new ToolStripMenuItem("&Mail", Properties.Resources.email, delegate { ActivateFolders(DisplayItemType.Mail, false); }) { ShortcutKeys = Keys.Control | Keys.D1 });
			menuItem_Go.DropDownItems.Add(new ToolStripMenuItem("&Calendar", null, delegate { ActivateFolders(DisplayItemType.Event, false); }) { ShortcutKeys = Keys.Control | Keys.D2 });
			menuItem_Go.DropDownItems.Add(new ToolStripMenuItem("&Tasks", Properties.Resources.task, delegate { ActivateFolders(DisplayItemType.Task, false); }) { ShortcutKeys = Keys.Control | Keys.D3 });
			menuItem_Go.DropDownItems.Add(new ToolStripMenuItem("C&ontacts", Properties.Resources.user, delegate { ActivateFolders(DisplayItemType.Contact, false); }) { ShortcutKeys = Keys.Control | Keys.D4 });

			this.menuStrip.Name = "menuStrip";
			this.menuStrip.Items.AddRange(new ToolStripItem[] { menuItem_File, menuItem_Message, menuItem_Go, menuItem_Tools });

			this.toolStrip.Name = "toolStrip";
			this.toolStrip.Items.Add(new ToolStripButton("New message", Properties.Resources.createemail2, delegate { ShowNewMessage(null); }));
			this.toolStrip.Items.Add(new ToolStripSeparator());
			this.toolStrip.Items.Add(mailCommand(new ToolStripButton("Reply", null, delegate { reply(false); })));
			this.toolStrip.Items.Add(mailCommand(new ToolStripButton("Reply all", null, delegate { reply(true); })));
			this.toolStrip.Items.Add(mailCommand(new ToolStripButton("Forward", null, delegate { forward(); })));
			this.toolStrip.Items.Add(deleteCommand(new ToolStripButton(Resources.UI.Controls_base.Delete, Properties.Resources.cross, delegate { deleteInPane(); })));
			this.toolStrip.Items.Add(new ToolStripSeparator());
			this.toolStrip.Items.Add(new ToolStripButton("Send and receive", null, delegate { SendAndReceive(); }));

			// folder tree | centre pane; the tree and the message pane join in their own files
			this.mails.Name = "mails";
			this.mails.Dock = DockStyle.Fill;
			this.mails.SelectedMailChanged += mails_SelectedMailChanged;
			this.paneDeletes[this.splitMail] = this.mails.DeleteSelected;

			this.splitMail.Name = "splitMail";
			this.splitMail.Dock = DockStyle.Fill;
			this.splitMail.Orientation = Orientation.Horizontal;
			this.splitMail.Panel1.Controls.Add(this.mails);
			this.splitMail.Panel2Collapsed = true;

			this.panelCenter.Name = "panelCenter";
			this.panelCenter.Dock = DockStyle.Fill;

			this.splitMain.Name = "splitMain";
			this.splitMain.Dock = DockStyle.Fill;
			this.splitMain.Panel1Collapsed = true;
			this.splitMain.Panel2.Controls.Add(this.panelCenter);

			this.Controls.Add(this.splitMain);
			this.Controls.Add(this.toolStrip);
			this.Controls.Add(this.menuStrip);
			this.MainMenuStrip = this.menuStrip;
			this.Name = "formMain";
			this.Text = BrandingUtils.BrandName;
			this.Icon = BrandingUtils.ApplicationIcon;
			this.ClientSize = new Size(1100, 720);
			this.StartPosition = FormStartPosition.CenterScreen;
			this.ResumeLayout(false);
			this.PerformLayout();

			this.splitMain.SplitterDistance = 220;
			this.splitMail.SplitterDistance = 260;
		}

		/// <summary>
		/// Marks a command as one that works on the message list, enabled while it shows.
		/// </summary>
		private ToolStripItem mailCommand(ToolStripItem item)
		{
			mailCommands.Add(item);
			return item;
		}

		/// <summary>
		/// Marks a command as the Delete of the pane shown, enabled while a pane with a delete
		/// command shows.
		/// </summary>
		private ToolStripItem deleteCommand(ToolStripItem item)
		{
			deleteCommands.Add(item);
			return item;
		}

		/// <summary>
		/// Makes a command that the pane shown serves with its own command, enabled while a pane
		/// that has one shows.
		/// </summary>
		private ToolStripMenuItem paneCommand(string text, Dictionary<Control, MethodInvoker> commands)
		{
			ToolStripMenuItem item = new ToolStripMenuItem(text, null, delegate { commandInPane(commands); });
			paneCommands[item] = commands;
			return item;
		}

		/// <summary>
		/// Deletes what is selected in the pane shown, through the pane's own delete command.
		/// </summary>
		private void deleteInPane()
		{
			commandInPane(paneDeletes);
		}

		/// <summary>
		/// Runs the command of the pane shown, if it has one.
		/// </summary>
		private void commandInPane(Dictionary<Control, MethodInvoker> commands)
		{
			foreach (Control pane in panelCenter.Controls)
			{
				if (pane.Visible && commands.ContainsKey(pane))
					commands[pane]();
			}
		}

		#region Panes

		/// <summary>
		/// The folder the window shows; setting it selects the folder in the tree.
		/// </summary>
		public Folder SelectedFolder
		{
			get { return selectedFolder; }
			set
			{
				bool selected = false;
				SelectInTree(value, ref selected);
				if (!selected)
					showFolder(value);
			}
		}

		/// <summary>
		/// The message selected in the message list, or null.
		/// </summary>
		public MailItem CurrentMessage
		{
			get { return mails.Visible ? mails.CurrentItem : null; }
		}

		/// <summary>
		/// Shows the pane in the centre of the window, in place of the one before.
		/// </summary>
		private void showPane(Control pane)
		{
			if (pane != null && !panelCenter.Controls.Contains(pane))
			{
				pane.Dock = DockStyle.Fill;
				panelCenter.Controls.Add(pane);
			}
			foreach (Control control in panelCenter.Controls)
				control.Visible = control == pane;
			foreach (ToolStripItem item in mailCommands)
				item.Enabled = pane == splitMail;
			foreach (ToolStripItem item in deleteCommands)
				item.Enabled = pane != null && paneDeletes.ContainsKey(pane);
			foreach (KeyValuePair<ToolStripItem, Dictionary<Control, MethodInvoker>> command in paneCommands)
				command.Key.Enabled = pane != null && command.Value.ContainsKey(pane);
		}

		/// <summary>
		/// Shows the folder: the centre shows the pane of its kind.
		/// </summary>
		private void showFolder(Folder folder)
		{
			selectedFolder = folder;
			Control pane = null;
			if (folder != null)
			{
				if ((folder.Type & FolderType.Mail) != 0)
				{
					mails.Folder = folder;
					ShowMessage(null);
					pane = splitMail;
				}
				else if ((folder.Type & FolderType.Event) != 0)
					ShowEventFolder(folder, ref pane);
				else if ((folder.Type & FolderType.Task) != 0)
					ShowTaskFolder(folder, ref pane);
				else if ((folder.Type & FolderType.Contact) != 0)
					ShowContactFolder(folder, ref pane);
			}
			if (pane != null)
				showPane(pane);
			ShowFolderLabels(folder);
		}

		private void mails_SelectedMailChanged(object sender, EventArgs e)
		{
			MailItem mail = mails.CurrentItem;
			ShowMessage(mail);
			ShowSidebarContact(mail);
		}

		/// <summary>
		/// Shows the section of the kind of item, opened in the left spine: the default folder of
		/// that kind of the local account is selected, unless keepSelection is set and a folder of
		/// that kind already is. The widgets show in their own pane.
		/// </summary>
		public void ActivateFolders(DisplayItemType type, bool keepSelection)
		{
			SpecialFolderType special;
			FolderType folderType;
			switch (type)
			{
				case DisplayItemType.Event:
					special = SpecialFolderType.DefaultCalendar;
					folderType = FolderType.Event;
					break;
				case DisplayItemType.Task:
					special = SpecialFolderType.DefaultTasks;
					folderType = FolderType.Task;
					break;
				case DisplayItemType.Contact:
					special = SpecialFolderType.DefaultContacts;
					folderType = FolderType.Contact;
					break;
				case DisplayItemType.Widget:
					SelectedFolder = null;
					showPane(widgets);
					return;
				default:
					special = SpecialFolderType.Inbox;
					folderType = FolderType.Mail;
					break;
			}
			OpenSpineSection(type);
			if (keepSelection && selectedFolder != null && (selectedFolder.Type & folderType) != 0)
				return;
			Folder folder = Program.AccountManager.DefaultLocalAccount.GetSpecialFolder(special);
			if (folder != null)
				SelectedFolder = folder;
		}

		#endregion

		#region Commands

		/// <summary>
		/// Opens the compose window for a new message; mailto is a "mailto:" URL or addresses, or
		/// null. The message goes from the account of the selected folder.
		/// </summary>
		public void ShowNewMessage(string mailto)
		{
			Folder folder = selectedFolder;
			MailAccount account = folder == null || folder.Account == null ? null : Utils.Accounts.GetBindingMailAccount(folder.Account);
			formSendMail form = formSendMail.CreateNew(mailto ?? String.Empty, account);
			form.Show();
			form.Activate();
		}

		/// <summary>
		/// Opens a message file (.eml) in a window of its own. A file that cannot be read or is
		/// not a message is reported, and the user is told so.
		/// </summary>
		public void OpenMessage(string file)
		{
			IMail mail;
			try
			{
				using (FileStream stream = File.OpenRead(file))
					mail = new MailParser(stream);
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is FormatException)
			{
				Program.ErrorReporterFactory.Create().ReportException(ex, ErrorReporter.ReporterMode.Safe);
				MessageBox.Show(this, String.Format("The message file {0} cannot be opened: {1}", file, ex.Message), Resources.UI.Forms.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			ShowMailWindow(mail);
		}

		private void openMessageFile()
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Filter = "E-mail (*.eml)|*.eml|*.*|*.*";
				if (dialog.ShowDialog(this) == DialogResult.OK)
					OpenMessage(dialog.FileName);
			}
		}


		private void reply(bool replyAll)
		{
			MailItem mail = CurrentMessage;
			if (mail != null)
				formSendMail.CreateReply(mail, replyAll).Show();
		}

		private void forward()
		{
			if (CurrentMessage == null)
				return;
			List<MailItem> selected = new List<MailItem>(mails.SelectedItems);
			if (selected.Count > 1 && mails.IsFocusedItemSelected)
				formSendMail.CreateForwardMultiple(selected).Show();
			else
				formSendMail.CreateForward(CurrentMessage).Show();
		}

		/// <summary>
		/// Sends what waits in the Outboxes and receives new mail, and synchronizes the calendars
		/// of the CalDAV accounts, for each account that takes part in operations on all accounts.
		/// </summary>
		public void SendAndReceive()
		{
			foreach (IStandaloneAccount account in Program.AccountManager.StandaloneAccounts)
			{
				MailAccount mailAccount = account as MailAccount;
				if (!account.Enabled || (mailAccount != null && !mailAccount.MailConfiguration.IncludeInGlobalOperations))
					continue;
				if (account.CanSend)
					account.SendAsync();
				if (account.CanReceive)
					account.ReceiveAsync();
			}
			foreach (IAccount account in Program.AccountManager.LocalAccounts)
			{
				CalDav.CalDavAccount calDavAccount = account as CalDav.CalDavAccount;
				if (calDavAccount == null || !calDavAccount.Enabled)
					continue;
				MailAccount binding = calDavAccount.BindingAccount as MailAccount;
				if (binding == null || binding.MailConfiguration.IncludeInGlobalOperations)
					calDavAccount.Synchronize();
			}
		}

		#endregion

		// The panes and commands below are each in a file of their own (formMain.Calendar.cs,
		// ...), built as soon as all that pane needs is; until then the window goes without them.

		partial void InitializeFolders();

		partial void SelectInTree(Folder folder, ref bool selected);

		partial void OpenSpineSection(DisplayItemType type);

		partial void InitializeMessagePane();

		partial void ShowMessage(MailItem mail);

		partial void ShowMailWindow(IMail mail);

		partial void InitializeCalendarPane();

		partial void ShowEventFolder(Folder folder, ref Control pane);

		partial void InitializeTasksPane();

		partial void ShowTaskFolder(Folder folder, ref Control pane);

		partial void InitializeContactsPane();

		partial void ShowContactFolder(Folder folder, ref Control pane);

		partial void InitializeSidebar();

		partial void ShowSidebarContact(MailItem mail);

		partial void InitializeStatus();

		partial void ShowFolderLabels(Folder folder);

		partial void InitializeSearch();

		partial void InitializeAccounts();

		partial void InitializeNewItems();

		partial void InitializeImport();

		partial void InitializeWidgets();

		partial void InitializePaneCommands();
	}
}
