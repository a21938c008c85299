using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Mail;
using MailClient.UI.Controls;
using MailClient.UI.Controls.ControlDataGrid;
using MailClient.UI.Forms;

namespace MailClient.Tests.Shell
{
	/// <summary>
	/// What a user does with the keyboard, the folder tree, the message list and the message pane
	/// of the main window.
	/// </summary>
	public partial class ProgramDriver
	{
		/// <summary>
		/// Presses the keys in the main window and returns the kind of the folder shown then.
		/// </summary>
		public SpecialFolderType PressKeys(Keys keys)
		{
			return onUi(() =>
			{
				// What the message loop asks of the window on a key press, with the modifiers held.
				Message press = Message.Create(form.Handle, 0x100, (IntPtr)(int)(keys & Keys.KeyCode), IntPtr.Zero);
				typeof(Control).GetMethod("ProcessCmdKey", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { press, keys });
				return form.SelectedFolder.SpecialType;
			});
		}

		/// <summary>
		/// Makes a mail folder of the name in the local account, renames it in the folder tree as
		/// its Rename command does (the new name typed into the node's edit box) and returns the
		/// names of the local account's folders then.
		/// </summary>
		public string[] RenameInTree(string name, string newName)
		{
			Folder root = newFolder(name).ParentFolder;
			onUi(() =>
			{
				TreeNode node = folderNode(name);
				node.BeginEdit();
				foreach (Control edit in node.TreeView.Controls)
				{
					if (edit is TextBox && edit.Visible)
						edit.Text = newName;
				}
				node.EndEdit(false);
				return 0;
			});
			List<string> names = new List<string>();
			foreach (Folder folder in root.Subfolders)
				names.Add(folder.Name);
			return names.ToArray();
		}

		/// <summary>
		/// Clicks the Flag cell of the message with the subject in the Inbox's list and returns
		/// whether the stored message is flagged then.
		/// </summary>
		public bool ClickFlag(string subject)
		{
			ShowInbox();
			onUi(() =>
			{
				ControlDataGrid grid = ((controlMails)form.Controls.Find("mails", true)[0]).DataGrid;
				Point cell = cellCentre(grid, "Flag", subject);
				mouse(grid, "OnMouseDown", cell, MouseButtons.Left);
				mouse(grid, "OnMouseUp", cell, MouseButtons.Left);
				return 0;
			});
			foreach (MailItem mail in inbox.MailItems)
			{
				if (mail.Envelope.Subject == subject)
					return mail.Flagged;
			}
			return false;
		}

		/// <summary>
		/// Selects the messages with the subjects in the Inbox's list and drags them with the
		/// mouse onto a new folder of the name in the tree; returns the subjects the folder holds
		/// then.
		/// </summary>
		public string[] DragToNewFolder(string name, params string[] subjects)
		{
			Folder target = newFolder(name);
			ShowInbox();
			onUi(() =>
			{
				ControlDataGrid grid = ((controlMails)form.Controls.Find("mails", true)[0]).DataGrid;
				grid.SelectedIndices.Clear();
				foreach (string subject in subjects)
					grid.SelectedIndices.Add(indexOf(grid, subject));
				TreeNode node = folderNode(name);
				Point drop = node.TreeView.PointToScreen(new Point(node.Bounds.X + node.Bounds.Width / 2, node.Bounds.Y + node.Bounds.Height / 2));
				// While the drag runs, the pointer moves onto the folder and the button is let go.
				Timer timer = new Timer();
				timer.Interval = 300;
				timer.Tick += delegate
				{
					if (Cursor.Position != drop)
					{
						Cursor.Position = drop;
						return;
					}
					timer.Stop();
					// The button is let go (WM_LBUTTONUP) through Mono's message queue, which the drag reads.
					Type msg = typeof(Control).Assembly.GetType("System.Windows.Forms.Msg");
					typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethod("PostMessage", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(IntPtr), msg, typeof(IntPtr), typeof(IntPtr) }, null)
						.Invoke(null, new object[] { grid.Handle, Enum.ToObject(msg, 0x202), IntPtr.Zero, IntPtr.Zero });
				};
				Point start = cellCentre(grid, "Subject", subjects[0]);
				mouse(grid, "OnMouseDown", start, MouseButtons.Left);
				timer.Start();
				mouse(grid, "OnMouseMove", new Point(start.X + 20, start.Y + 20), MouseButtons.Left);
				return 0;
			});
			return WaitFor(() =>
			{
				List<string> held = new List<string>();
				foreach (MailItem mail in target.MailItems)
					held.Add(mail.Envelope.Subject);
				return held.Count > 0 ? held.ToArray() : null;
			});
		}

		/// <summary>
		/// Shows the message with the subject in the message pane, the read interval set to one
		/// second as Options sets it, and returns whether it is marked read within the wait.
		/// </summary>
		public bool ShowUntilRead(string subject)
		{
			ShowInbox();
			onUi(() =>
			{
				Settings.Settings.Instance.SetIntValue("MarkInterval", 1);
				((controlMessageDetail)form.Controls.Find("messageDetail", true)[0]).UpdateMarkInterval();
				return 0;
			});
			SelectMessage(subject);
			return WaitFor(() =>
			{
				foreach (MailItem mail in inbox.MailItems)
				{
					if (mail.Envelope.Subject == subject && !mail.IsUnread)
						return "read";
				}
				return null;
			}) != null;
		}

		/// <summary>
		/// Chooses View source in the message pane's menu and returns what the source window
		/// shows; the window is closed.
		/// </summary>
		public string ViewSourceFromPane()
		{
			return onUi(() =>
			{
				Control detail = form.Controls.Find("messageDetail", true)[0];
				detail.ContextMenuStrip.Items["menuItem_Context_ViewSource"].PerformClick();
				formSource source = null;
				foreach (Form open in Application.OpenForms)
					source = open as formSource ?? source;
				string text = source.Controls.Find("textSource", true)[0].Text;
				source.Close();
				return text;
			});
		}

		private Folder newFolder(string name)
		{
			Folder root = MailClient.Program.AccountManager.DefaultLocalAccount.AccountFolder;
			Folder folder = root.CreateFolder(new Folder(FolderType.Mail, name));
			WaitFor(() => onUi(() => folderNode(name)));
			return folder;
		}

		/// <summary>
		/// The node of the folder tree with the name, its parents expanded; null while there is none.
		/// </summary>
		private TreeNode folderNode(string name)
		{
			Stack<TreeNode> nodes = new Stack<TreeNode>();
			foreach (TreeNode top in ((TreeView)form.Controls.Find("treeView", true)[0]).Nodes)
				nodes.Push(top);
			while (nodes.Count > 0)
			{
				TreeNode node = nodes.Pop();
				if (node.Text == name)
					return node;
				node.Expand();
				foreach (TreeNode child in node.Nodes)
					nodes.Push(child);
			}
			return null;
		}

		private static int indexOf(ControlDataGrid grid, string subject)
		{
			int index = 0;
			foreach (MailItem mail in grid.DataSource)
			{
				if (mail.Envelope.Subject == subject)
					return index;
				index++;
			}
			return -1;
		}

		private static Point cellCentre(ControlDataGrid grid, string column, string subject)
		{
			DataGridColumn shown = null;
			foreach (DataGridColumn each in grid.Columns)
				shown = each.Name == column ? each : shown;
			Rectangle cell = (Rectangle)typeof(ControlDataGrid).GetMethod("getCellBounds", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(grid, new object[] { shown, indexOf(grid, subject), true });
			return new Point(cell.X + cell.Width / 2, cell.Y + cell.Height / 2);
		}

		/// <summary>
		/// Raises the mouse event of the grid at the point, as the pointer does.
		/// </summary>
		private static void mouse(ControlDataGrid grid, string handler, Point at, MouseButtons button)
		{
			typeof(ControlDataGrid).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(grid, new object[] { new MouseEventArgs(button, 1, at.X, at.Y, 0) });
		}
	}
}
