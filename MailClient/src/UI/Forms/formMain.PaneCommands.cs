using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MailClient.UI.Controls;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// The commands of the panes in the menus of the main window: File, Print and Print preview;
	/// Edit, Undo, Redo, Copy, Select all, Move to folder, Copy to folder, Follow up and Contact
	/// properties; Message, Send mail to contact. Each runs the pane's own command for the pane
	/// shown and is enabled while a pane that has it shows; Undo and Redo while the calendar has a
	/// delete to undo or redo.
	/// </summary>
	public partial class formMain
	{
		private ToolStripMenuItem menuItem_Undo;
		private ToolStripMenuItem menuItem_Redo;

		partial void InitializePaneCommands()
		{
			controlCalendar calendar = calendarPanel.ControlCalendar;

			// Before the separator and Exit.
			menuItem_File.DropDownItems.Insert(Math.Max(0, menuItem_File.DropDownItems.Count - 2), paneCommand("&Print...", new Dictionary<Control, MethodInvoker>
			{
				{ splitMail, delegate { messageDetail.Print(true); } }, { calendarPanel, calendar.Print }, { tasks, tasks.Print }, { contacts, contacts.Print }, { businessCards, businessCards.Print }
			}));
			menuItem_File.DropDownItems.Insert(Math.Max(0, menuItem_File.DropDownItems.Count - 2), paneCommand("Print pre&view...", new Dictionary<Control, MethodInvoker> { { splitMail, messageDetail.PrintPreview } }));

			ToolStripMenuItem menuItem_Edit = new ToolStripMenuItem("&Edit");
			menuItem_Edit.Name = "menuItem_Edit";
			menuItem_Undo = new ToolStripMenuItem("&Undo", null, delegate { calendar.Undo(); });
			menuItem_Redo = new ToolStripMenuItem("&Redo", null, delegate { calendar.Redo(); });
			calendar.UndoStatusChanged += calendar_UndoStatusChanged;
			calendarPanel.VisibleChanged += delegate { calendar_UndoStatusChanged(calendar.CurrentUndoStatus); };
			calendar_UndoStatusChanged(controlCalendar.UndoStatus.CannotUseUndo);
			menuItem_Edit.DropDownItems.Add(menuItem_Undo);
			menuItem_Edit.DropDownItems.Add(menuItem_Redo);
			menuItem_Edit.DropDownItems.Add(new ToolStripSeparator());
			menuItem_Edit.DropDownItems.Add(paneCommand("&Copy", new Dictionary<Control, MethodInvoker> { { splitMail, messageDetail.Copy } }));
			menuItem_Edit.DropDownItems.Add(paneCommand("Select &all", new Dictionary<Control, MethodInvoker> { { calendarPanel, calendar.SelectAll }, { businessCards, businessCards.SelectAll } }));
			menuItem_Edit.DropDownItems.Add(new ToolStripSeparator());
			menuItem_Edit.DropDownItems.Add(paneCommand("&Move to folder...", new Dictionary<Control, MethodInvoker>
			{
				{ calendarPanel, calendar.MoveToFolder }, { tasks, tasks.MoveToFolder }, { contacts, contacts.MoveToFolder }, { businessCards, businessCards.MoveToFolder }
			}));
			menuItem_Edit.DropDownItems.Add(paneCommand("Cop&y to folder...", new Dictionary<Control, MethodInvoker>
			{
				{ calendarPanel, calendar.CopyToFolder }, { tasks, tasks.CopyToFolder }, { contacts, contacts.CopyToFolder }, { businessCards, businessCards.CopyToFolder }
			}));
			menuItem_Edit.DropDownItems.Add(new ToolStripSeparator());
			menuItem_Edit.DropDownItems.Add(paneCommand("&Follow up", new Dictionary<Control, MethodInvoker> { { calendarPanel, calendar.FollowUp }, { tasks, tasks.FollowUp } }));
			menuItem_Edit.DropDownItems.Add(paneCommand("Contact &properties", new Dictionary<Control, MethodInvoker> { { contacts, contacts.ShowContactProperties } }));
			menuStrip.Items.Insert(1, menuItem_Edit);

			((ToolStripMenuItem)menuStrip.Items["menuItem_Message"]).DropDownItems.Add(paneCommand("&Send mail to contact", new Dictionary<Control, MethodInvoker> { { contacts, contacts.SendMail } }));
		}

		/// <summary>
		/// Undo and Redo are enabled while the calendar shows and has a delete to undo or redo.
		/// </summary>
		private void calendar_UndoStatusChanged(controlCalendar.UndoStatus undoStatus)
		{
			menuItem_Undo.Enabled = calendarPanel.Visible && undoStatus == controlCalendar.UndoStatus.CanUseUndo;
			menuItem_Redo.Enabled = calendarPanel.Visible && undoStatus == controlCalendar.UndoStatus.CanUseRedo;
		}
	}
}
