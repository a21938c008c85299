using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using InternetProtocol;
using MailClient.Accounts;
using MailClient.Accounts.AutoDiscover;
using MailClient.Mail;
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Mail;
using MailClient.UI;
using MailClient.UI.Controls;
using MailClient.UI.Forms;
using Microsoft.ConsultingServices.HtmlEditor;

namespace MailClient.Tests.Shell
{
	/// <summary>
	/// The program started through Program.Main with a temporary profile, in an application
	/// domain of its own: the profile's settings, database and accounts are statics of the
	/// program, and the other tests of this process keep theirs.
	/// </summary>
	public sealed class ProgramHost : IDisposable
	{
		private readonly AppDomain domain;

		public ProgramHost()
		{
			ProfilePath = Path.Combine(Path.GetTempPath(), "mailclient-shell-" + Guid.NewGuid().ToString("N"));
			domain = AppDomain.CreateDomain("MailClient program", null, AppDomain.CurrentDomain.SetupInformation);
			Program = (ProgramDriver)domain.CreateInstanceAndUnwrap(typeof(ProgramDriver).Assembly.FullName, typeof(ProgramDriver).FullName);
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
			AppDomain.Unload(domain);
			MailClient.Tests.Storage.ProfileDomain.RestoreDisplayErrorHandler();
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
		/// Adds a mail account that sends through the SMTP server on 127.0.0.1.
		/// </summary>
		public void AddAccount(string user, string password, int pop3Port, int smtpPort)
		{
			XmlProvider.ProtocolXml pop3 = new XmlProvider.ProtocolXml { Type = "POP3", Server = "127.0.0.1", Port = pop3Port.ToString(), SSL = "off" };
			XmlProvider.ProtocolXml smtp = new XmlProvider.ProtocolXml { Type = "SMTP", Server = "127.0.0.1", Port = smtpPort.ToString(), SSL = "off" };
			IBindingAccount identity;
			XmlProvider.TryCreateAccount("Shell " + user, new[] { pop3, smtp }, new MailAddress(user + "@mail.test"), new NetworkCredential(user, password), out identity);
			MailClient.Program.AccountManager.Add(identity);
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
		/// The subjects in the Sent folder of the account of the address, once there are any.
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
					foreach (MailItem mail in mailAccount.GetSpecialFolder(SpecialFolderType.Sent).MailItems)
						subjects.Add(mail.Envelope.Subject);
					return subjects.Count > 0 ? subjects.ToArray() : null;
				}
				return null;
			});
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
