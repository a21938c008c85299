/*
 * Draws the contacts of a folder as a grid of hand-painted business cards, and handles scrolling,
 * mouse and keyboard selection, drag and drop, and context menus. Setting Folder builds a sorted
 * view of the folder and subscribes to its change events. Each change re-runs layout, which works
 * out the column count, the scroll bars and the range of visible indices; OnPaint and
 * GetContactByPosition both depend on that range. Selection is kept in selectedContacts plus
 * selectionMark, the anchor for Shift ranges. Each change of focusedContact restarts a timer, and
 * the timer's tick raises FocusedContactChanged. Calls arriving through IUIDispatcher.Dispatch are
 * queued and replayed on the UI thread by ProcessNotifications.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Extended;
using System.IO;
using System.Runtime.InteropServices; 
using System.Windows.Forms;
using MailClient.Categories;
using MailClient.Collections;
using MailClient.Collections.Concurrent;
using MailClient.Contact;
using MailClient.Helpers;
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Contact;
using MailClient.Storage.Application.Mail;
using MailClient.Storage.Query;
using MailClient.UI.Contacts;
using MailClient.UI.DragDropData;
using MailClient.UI.Forms;
using MailClient.UI.Forms.PrintingForms;
using MailClient.UI.Themes;
using MailClient.UI.Controls.ToolStripControls;
using MailClient.Resources.UI;

namespace MailClient.UI.Controls
{
	/// <summary>
	/// Implements IUIDispatcher, and the control passes itself to CreateView when it builds the
	/// folder view. Implements ICategoryGroupEditable so the Categorize menu item can act on the
	/// contacts chosen here.
	/// </summary>
	public class ControlContactBusinessCards : UserControl, IUIDispatcher, ICategoryGroupEditable
	{
		/// <summary>
		/// Gap in pixels between cards and around the edge of the grid; it is also the dead zone
		/// used by hit testing.
		/// </summary>
		private const int CARDS_PADDING = 10;
		/// <summary>
		/// Height of the gradient caption strip at the top of each card.
		/// </summary>
		private const int CARDS_HEADER_HEIGHT = 20;
		/// <summary>
		/// Windows mouse wheel message, forwarded to the vertical scroll bar.
		/// </summary>
		private const int WM_MOUSEWHEEL = 0x20A;

		static int SendMessage(int hWnd, int Msg, IntPtr wParam, IntPtr lParam) => (int)WinApi.Win32.SendMessage(new IntPtr(hWnd), Msg, wParam, lParam);
		/// <summary>
		/// Wheel messages are re-sent to vScrollBar after normal handling, so the wheel scrolls the
		/// card grid while the control itself has focus.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);

			if (m.Msg == WM_MOUSEWHEEL)
			{
				SendMessage((int)vScrollBar.Handle, m.Msg, m.WParam, m.LParam);
			}
		}

		private IContainer components;
		private KeyDownVScrollBar vScrollBar;
		private KeyDownHScrollBar hScrollBar;
		private ContextMenuStrip menuStripContext;
		private ToolStripMenuItem menuItem_Context_Open;
		private ToolStripMenuItem menuItem_Context_SaveAs;
		private ToolStripMenuItem menuItem_Context_Print;
		private ToolStripSeparator menuItem_Context_Separator1;
		private ToolStripMenuItem menuItem_Context_MoveToFolder;
		private ToolStripMenuItem menuItem_Context_CopyToFolder;
		private ToolStripMenuItem menuItem_Context_Delete;
		private ToolStripSeparator menuItem_Context_Separator2;
		private ToolStripMenuItem menuItem_Context_CommunicationHistory;
		private ToolStripMenuItem menuItem_Context_AttachmentHistory;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripMenuItem menuItem_Context_ShowAsVCard;
		private ContextMenuStrip menuStripNoDataLocationContext;
		private ToolStripMenuItem menuItem_NoData_NewContact;
		private Timer timer_FocusedItem;
		private ToolStripMenuItem menuItem_NoData_NewDistributionList;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripCategorize menuItem_Context_Categorize;
		/// <summary>
		/// Inclusive range of indices in contactList that OnPaint draws; both are -1 when nothing
		/// is visible.
		/// </summary>
		private int firstVisibleContactIndex;
		private int lastVisibleContactIndex;
		/// <summary>
		/// Cards per row from the last layout; while a list exists it is at least 1.
		/// </summary>
		private int columnsCount;
		/// <summary>
		/// Whole rows that fit in DisplayRectangle; PageUp, PageDown and scrollToRow use it.
		/// </summary>
		private int visibleRowsCount;
		/// <summary>
		/// Anchor index for Shift range selection; -1 means no anchor.
		/// </summary>
		private int selectionMark;
		/// <summary>
		/// Vertical step between text lines in a card body; OnLayout sets it to the font height
		/// plus 6.
		/// </summary>
		private int lineHeight = 15;
		private Size cardSize = new Size(200, 100);
		/// <summary>
		/// The mouse handlers set dragged and clickedOnSelected. OnMouseUp reads them to apply a
		/// deferred selection change, and only when a click on a selected card did not start a
		/// drag.
		/// </summary>
		private bool dragged;
		private bool clickedOnSelected;
		private Folder folder;
		/// <summary>
		/// String form of the folder at the time it was assigned. Reassigning the same Folder
		/// object rebuilds the view when its ToString has changed.
		/// </summary>
		private string lastFolderId;
		private SortField sortField = ContactSort.Caption;
		private ContactItem focusedContact;
		private Size maxAvatarSize = new Size(70, 60);
		private Point lastClickLocation;
		/// <summary>
		/// The handler is stored once so that exactly the same delegate instance can later be
		/// unsubscribed.
		/// </summary>
		private EventHandler<NotifyCollectionChangedEventArgs<ContactItem>> contactListChanged;
		private IBindableList<ContactItem> contactList;
		private List<IAsyncResult> asyncInvokesList = new List<IAsyncResult>();
		private List<ContactItem> selectedContacts = new List<ContactItem>();
		/// <summary>
		/// Delegates and arguments handed in by Dispatch, in arrival order, waiting to run on the
		/// UI thread.
		/// </summary>
		private ConcurrentQueue<KeyValuePair<Delegate, object[]>> notificationQueue = new ConcurrentQueue<KeyValuePair<Delegate, object[]>>();
		/// <summary>
		/// Set to 1 while a ProcessNotifications call is posted and not yet started; only
		/// Interlocked calls change it.
		/// </summary>
		private int notificationFlag;


		/// <summary>
		/// Creates the scroll bars, the card context menu, the empty-area context menu and the
		/// focus timer. It wires their handlers and applies localized resources to each item.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ControlContactBusinessCards));
			this.vScrollBar = new MailClient.UI.Controls.ControlContactBusinessCards.KeyDownVScrollBar();
			this.hScrollBar = new MailClient.UI.Controls.ControlContactBusinessCards.KeyDownHScrollBar();
			this.menuStripContext = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.menuItem_Context_Open = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem_Context_SaveAs = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem_Context_Print = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem_Context_Separator1 = new System.Windows.Forms.ToolStripSeparator();
			this.menuItem_Context_MoveToFolder = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem_Context_CopyToFolder = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem_Context_Delete = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem_Context_Separator2 = new System.Windows.Forms.ToolStripSeparator();
			this.menuItem_Context_CommunicationHistory = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem_Context_AttachmentHistory = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.menuItem_Context_ShowAsVCard = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.menuItem_Context_Categorize = new MailClient.UI.Controls.ToolStripControls.ToolStripCategorize();
			this.menuStripNoDataLocationContext = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.menuItem_NoData_NewContact = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem_NoData_NewDistributionList = new System.Windows.Forms.ToolStripMenuItem();
			this.timer_FocusedItem = new System.Windows.Forms.Timer(this.components);
			this.menuStripContext.SuspendLayout();
			this.menuStripNoDataLocationContext.SuspendLayout();
			this.SuspendLayout();
			// 
			// vScrollBar
			// 
			resources.ApplyResources(this.vScrollBar, "vScrollBar");
			this.vScrollBar.Name = "vScrollBar";
			this.vScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.vScrollBar_Scroll);
			this.vScrollBar.KeyDown += new System.Windows.Forms.KeyEventHandler(this.vScrollBar_KeyDown);
			// 
			// hScrollBar
			// 
			resources.ApplyResources(this.hScrollBar, "hScrollBar");
			this.hScrollBar.Name = "hScrollBar";
			this.hScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.hScrollBar_Scroll);
			this.hScrollBar.KeyDown += new System.Windows.Forms.KeyEventHandler(this.hScrollBar_KeyDown);
			// 
			// menuStripContext
			// 
			this.menuStripContext.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItem_Context_Open,
            this.menuItem_Context_SaveAs,
            this.menuItem_Context_Print,
            this.menuItem_Context_Separator1,
            this.menuItem_Context_MoveToFolder,
            this.menuItem_Context_CopyToFolder,
            this.menuItem_Context_Delete,
            this.menuItem_Context_Separator2,
            this.menuItem_Context_CommunicationHistory,
            this.menuItem_Context_AttachmentHistory,
            this.toolStripSeparator1,
            this.menuItem_Context_ShowAsVCard,
            this.toolStripSeparator2,
            this.menuItem_Context_Categorize});
			this.menuStripContext.Name = "contextMenuMessages";
			resources.ApplyResources(this.menuStripContext, "menuStripContext");
			this.menuStripContext.Opening += new System.ComponentModel.CancelEventHandler(this.menuStripContext_Opening);
			// 
			// menuItem_Context_Open
			// 
			this.menuItem_Context_Open.Name = "menuItem_Context_Open";
			resources.ApplyResources(this.menuItem_Context_Open, "menuItem_Context_Open");
			this.menuItem_Context_Open.Click += new System.EventHandler(this.menuItem_Context_Open_Click);
			// 
			// menuItem_Context_SaveAs
			// 
			this.menuItem_Context_SaveAs.Name = "menuItem_Context_SaveAs";
			resources.ApplyResources(this.menuItem_Context_SaveAs, "menuItem_Context_SaveAs");
			this.menuItem_Context_SaveAs.Click += new System.EventHandler(this.menuItem_Context_SaveAs_Click);
			// 
			// menuItem_Context_Print
			// 
			this.menuItem_Context_Print.Name = "menuItem_Context_Print";
			resources.ApplyResources(this.menuItem_Context_Print, "menuItem_Context_Print");
			this.menuItem_Context_Print.Click += new System.EventHandler(this.menuItem_Context_Print_Click);
			// 
			// menuItem_Context_Separator1
			// 
			this.menuItem_Context_Separator1.Name = "menuItem_Context_Separator1";
			resources.ApplyResources(this.menuItem_Context_Separator1, "menuItem_Context_Separator1");
			// 
			// menuItem_Context_MoveToFolder
			// 
			this.menuItem_Context_MoveToFolder.Name = "menuItem_Context_MoveToFolder";
			resources.ApplyResources(this.menuItem_Context_MoveToFolder, "menuItem_Context_MoveToFolder");
			this.menuItem_Context_MoveToFolder.Click += new System.EventHandler(this.menuItem_Context_MoveToFolder_Click);
			// 
			// menuItem_Context_CopyToFolder
			// 
			this.menuItem_Context_CopyToFolder.Name = "menuItem_Context_CopyToFolder";
			resources.ApplyResources(this.menuItem_Context_CopyToFolder, "menuItem_Context_CopyToFolder");
			this.menuItem_Context_CopyToFolder.Click += new System.EventHandler(this.menuItem_Context_CopyToFolder_Click);
			// 
			// menuItem_Context_Delete
			// 
			this.menuItem_Context_Delete.Name = "menuItem_Context_Delete";
			resources.ApplyResources(this.menuItem_Context_Delete, "menuItem_Context_Delete");
			this.menuItem_Context_Delete.Click += new System.EventHandler(this.menuItem_Context_Delete_Click);
			// 
			// menuItem_Context_Separator2
			// 
			this.menuItem_Context_Separator2.Name = "menuItem_Context_Separator2";
			resources.ApplyResources(this.menuItem_Context_Separator2, "menuItem_Context_Separator2");
			// 
			// menuItem_Context_CommunicationHistory
			// 
			this.menuItem_Context_CommunicationHistory.Name = "menuItem_Context_CommunicationHistory";
			resources.ApplyResources(this.menuItem_Context_CommunicationHistory, "menuItem_Context_CommunicationHistory");
			this.menuItem_Context_CommunicationHistory.Click += new System.EventHandler(this.menuItem_Context_CommunicationHistory_Click);
			// 
			// menuItem_Context_AttachmentHistory
			// 
			this.menuItem_Context_AttachmentHistory.Name = "menuItem_Context_AttachmentHistory";
			resources.ApplyResources(this.menuItem_Context_AttachmentHistory, "menuItem_Context_AttachmentHistory");
			this.menuItem_Context_AttachmentHistory.Click += new System.EventHandler(this.menuItem_Context_AttachmentHistory_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
			// 
			// menuItem_Context_ShowAsVCard
			// 
			this.menuItem_Context_ShowAsVCard.Name = "menuItem_Context_ShowAsVCard";
			resources.ApplyResources(this.menuItem_Context_ShowAsVCard, "menuItem_Context_ShowAsVCard");
			this.menuItem_Context_ShowAsVCard.Click += new System.EventHandler(this.menuItem_Context_ShowAsVCard_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
			// 
			// menuItem_Context_Categorize
			// 
			this.menuItem_Context_Categorize.CategoryGroupEditable = null;
			this.menuItem_Context_Categorize.Name = "menuItem_Context_Categorize";
			resources.ApplyResources(this.menuItem_Context_Categorize, "menuItem_Context_Categorize");
			this.menuItem_Context_Categorize.UseActiveItems = false;
			// 
			// menuStripNoDataLocationContext
			// 
			this.menuStripNoDataLocationContext.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItem_NoData_NewContact,
            this.menuItem_NoData_NewDistributionList});
			this.menuStripNoDataLocationContext.Name = "menuStripNoDataLocationContext";
			resources.ApplyResources(this.menuStripNoDataLocationContext, "menuStripNoDataLocationContext");
			// 
			// menuItem_NoData_NewContact
			// 
			this.menuItem_NoData_NewContact.Name = "menuItem_NoData_NewContact";
			resources.ApplyResources(this.menuItem_NoData_NewContact, "menuItem_NoData_NewContact");
			this.menuItem_NoData_NewContact.Click += new System.EventHandler(this.menuItem_NoData_NewContact_Click);
			// 
			// menuItem_NoData_NewDistributionList
			// 
			this.menuItem_NoData_NewDistributionList.Name = "menuItem_NoData_NewDistributionList";
			resources.ApplyResources(this.menuItem_NoData_NewDistributionList, "menuItem_NoData_NewDistributionList");
			this.menuItem_NoData_NewDistributionList.Click += new System.EventHandler(this.menuItem_NoData_NewDistributionList_Click);
			// 
			// timer_FocusedItem
			// 
			this.timer_FocusedItem.Tick += new System.EventHandler(this.timer_FocusedItem_Tick);
			// 
			// ControlContactBusinessCards
			// 
			this.AllowDrop = true;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.hScrollBar);
			this.Controls.Add(this.vScrollBar);
			this.Name = "ControlContactBusinessCards";
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.ControlContactBusinessCards_DragDrop);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this.ControlContactBusinessCards_DragEnter);
			this.menuStripContext.ResumeLayout(false);
			this.menuStripNoDataLocationContext.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		public ControlContactBusinessCards()
		{
			// Custom double-buffered painting, a repaint on every resize, and Selectable so the
			// control can take keyboard focus.
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.ResizeRedraw, true);
			SetStyle(ControlStyles.Selectable, true);

			InitializeComponent();

			// Initial placement of the bar only; OnLayout places it again on every layout.
			vScrollBar.Width = SystemInformation.VerticalScrollBarWidth;
			vScrollBar.Left = Width - vScrollBar.Width;

			contactListChanged = contactList_CollectionChanged;

      // Makes this control the target of the Categorize submenu for contact categories.
      menuItem_Context_Categorize.SetCategoryGroup(this, CategoryParentTypes.Contact, true);
		}

    protected override void Dispose(bool disposing)
    {
      // Pending dispatched calls are dropped so they do not run against a disposed control.
      notificationQueue.Clear();
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

		#region Public interface

		/// <summary>
		/// The card last clicked or reached with the keyboard. It may be null, and it need not be
		/// in the selection.
		/// </summary>
		public ContactItem FocusedContact
		{
			get { return focusedContact; }
		}

		public List<ContactItem> SelectedContacts
		{
			// Returns a new list on each call, so callers cannot change the selection through it.
			get { return new List<ContactItem>(selectedContacts); }
		}

		/// <summary>
		/// Columns, scroll ranges and hit testing all depend on the card size, so a new size
		/// re-runs layout.
		/// </summary>
		public Size CardSize
		{
			get { return cardSize; }
			set
			{
				cardSize = value;
				this.PerformLayout();
			}
		}

		public Folder Folder
		{
			get { return folder; }
			set
			{
				// Rebuilds when a different folder is assigned, or when the same folder now gives
				// a ToString different from lastFolderId.
				if (folder != value ||
					(folder != null && lastFolderId != folder.ToString()))
				{
					folder = value;
					lastFolderId = (folder == null) ? string.Empty : folder.ToString();

					if (contactList != null)
					{
						// The old view is unsubscribed first, so it no longer triggers layout on
						// this control.
						contactList.CollectionChanged -= contactListChanged;
					}

					if (folder != null)
					{
						// The new view is sorted by sortField, and this control is passed to it.
						contactList = folder.CreateView<ContactItem>(this, sortField);
						contactList.CollectionChanged += contactListChanged;
					}
					else
					{
						contactList = null;
					}
					// Selection and anchor are reset because they refer to the old list.
					selectedContacts.Clear();
					selectionMark = -1;

					this.PerformLayout();
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Selects every contact in view order and focuses the last one, or nothing when the list
		/// is empty. A Folder must be set first, because contactList is enumerated directly.
		/// </summary>
		public void SelectAll()
		{
			selectedContacts.Clear();
			foreach (ContactItem ci in contactList)
			{
				selectedContacts.Add(ci);
			}

			setFocusedContact(selectedContacts.Count <= 0 ? null : selectedContacts[selectedContacts.Count - 1]);

			this.Invalidate();
		}

		/// <summary>
		/// Called for Remove notifications. A removed focused contact clears the focus, and each
		/// removed contact leaves the selection; a null list is ignored.
		/// </summary>
		protected void handleRemovedItems(IList<ContactItem> removedContacts)
		{
			if (removedContacts != null)
			{
				foreach (ContactItem c in removedContacts)
				{
					if (FocusedContact != null && c.Equals(FocusedContact))
					{
						setFocusedContact(null);
					}
					selectedContacts.Remove(c);
				}
			}
		}

		/// <summary>
		/// Old and new items are paired by position. The focus moves straight to the replacement
		/// without restarting the timer, so FocusedContactChanged is not raised. A replaced
		/// selected contact is appended at the end of the selection.
		/// </summary>
		protected void handleReplacedItems(IList<ContactItem> oldContacts, IList<ContactItem> newContacts)
		{
			if (oldContacts != null)
			{
				for (int i = 0; i < oldContacts.Count; i++)
				{
					if (FocusedContact != null && oldContacts[i].Equals(FocusedContact))
					{
						focusedContact = newContacts[i];
					}
					if (selectedContacts.Remove(oldContacts[i]))
					{
						selectedContacts.Add(newContacts[i]);
					}
				}
			}
		}

		/// <summary>
		/// A null target makes MoveOrCopyToFolder ask the user for a folder with a dialog.
		/// </summary>
		public void MoveToFolder()
		{
			MoveOrCopyToFolder(null, true);
		}

		public void CopyToFolder()
		{
			MoveOrCopyToFolder(null, false);
		}

		public void MoveToFolder(Folder targetFolder)
		{
			MoveOrCopyToFolder(targetFolder, true);
		}

		public void CopyToFolder(Folder targetFolder)
		{
			MoveOrCopyToFolder(targetFolder, false);
		}

		/// <summary>
		/// Copies the selection to the clipboard; false marks it as a copy rather than a cut.
		/// </summary>
		public void CopyToClipboard()
		{
			CommonOperations.CopyToClipboard(SelectedContacts, false);
		}

		public void PasteFromClipboard()
		{
			// The paste target is the folder that Folder.GetNonsearchFolder resolves from the
			// current Folder.
			Folder selFolder = Folder.GetNonsearchFolder(Folder);
			CommonOperations.PasteFromClipboard(selFolder);
		}

		public void CutToClipboard()
		{
			// Cutting happens only with a non-empty selection; true marks the clipboard content as
			// a cut.
			if (selectedContacts.Count > 0)
			{
				CommonOperations.CopyToClipboard(selectedContacts, true);
			}
		}

		public void Delete()
		{
			DeleteSelected();
		}

		public void Print()
		{
			// Shows a modal print preview of a copy of the selection, and only when something is
			// selected.
			if (SelectedContacts.Count > 0)
			{
				FormContactPrintPreview printPreview = new FormContactPrintPreview();
				printPreview.Contacts = SelectedContacts;
				printPreview.ShowDialog();
			}
		}

    /// <summary>
    /// When the focused contact is part of the selection, every selected contact is yielded.
    /// Otherwise only the focused contact is yielded, and nothing at all when there is no focus.
    /// </summary>
    public IEnumerable<ICategoriesItem> ActiveCategoriesItems
    {
      get
      {
        if (SelectedContacts.Contains(FocusedContact))
        {
          foreach(ICategoriesItem catItem in SelectedContacts)
          {
            yield return catItem;
          }
        }
        else if(FocusedContact != null)
        {
          yield return FocusedContact;
        }
      }
    }

    /// <summary>
    /// Yields every selected contact, whether or not it has the focus.
    /// </summary>
    public IEnumerable<ICategoriesItem> SelectedCategoriesItems
    {
      get
      {
        foreach (ICategoriesItem catItem in SelectedContacts)
        {
          yield return catItem;
        }
      }
    }

    #region ICategoryGroupEditable Members

    /// <summary>
    /// Empty here, so this control does not batch category edits.
    /// </summary>
    public void BeginUpdate()
    {
    }

    public void EndUpdate()
    {
    }

    #endregion

		#endregion
		#region Protected methods

    /// <summary>
    /// Raised by the focus timer once focus changes settle, and directly from OnGotFocus.
    /// </summary>
    public event System.EventHandler FocusedContactChanged;

    public virtual void OnFocusedContactChanged(EventArgs e)
    {
      if (FocusedContactChanged != null)
      {
        FocusedContactChanged(this, e);
      }
    }

		/// <summary>
		/// Only Remove and Replace change selection or focus. Every action, including adds and
		/// resets, re-runs layout and repaints.
		/// </summary>
		private void contactList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs<ContactItem> e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Remove:
					handleRemovedItems(e.OldItems);
					break;
				case NotifyCollectionChangedAction.Replace:
					handleReplacedItems(e.OldItems, e.NewItems);
					break;
			}
			this.PerformLayout();
			this.Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			// Positions are computed relative to firstVisibleContactIndex, so rows scrolled off
			// the top are never drawn. For example, with 200x100 cards, 3 columns, first index 6,
			// no horizontal offset and i = 10, the offset is 4, giving column 1 and row 1. The
			// card's top-left corner is then (10 + 210, 10 + 110) = (220, 120).
			if (contactList != null && firstVisibleContactIndex >= 0 && lastVisibleContactIndex >= 0)
			{
				ExtendedGraphics xgfx = new ExtendedGraphics(e.Graphics);

				for (int i = firstVisibleContactIndex; i <= lastVisibleContactIndex; i++)
				{
					ContactItem contact = contactList[i];
					int col = (i - firstVisibleContactIndex) % columnsCount;
					int row = (i - firstVisibleContactIndex) / columnsCount;
					Point cardLeftTop = new Point(CARDS_PADDING - hScrollBar.Value + col * (cardSize.Width + CARDS_PADDING), CARDS_PADDING + row * (cardSize.Height + CARDS_PADDING));

					Rectangle header = new Rectangle(cardLeftTop.X, cardLeftTop.Y, cardSize.Width, CARDS_HEADER_HEIGHT);

					// The rounded path is first the clip for the header and body fills, then the
					// outline for the border.
					GraphicsPath path = xgfx.GetRoundedRect(new RectangleF(cardLeftTop.X, cardLeftTop.Y, cardSize.Width, cardSize.Height), 3.5f);
					e.Graphics.SetClip(path);

					//Header
					bool selected = selectedContacts.Contains(contact);
					using (LinearGradientBrush brush = selected ?
							new LinearGradientBrush(header, ThemeManager.Instance.ActiveTheme.BusinessCardsSelectedHeaderStart, ThemeManager.Instance.ActiveTheme.BusinessCardsSelectedHeaderEnd, LinearGradientMode.Vertical) :
							new LinearGradientBrush(header,ThemeManager.Instance.ActiveTheme.BusinessCardsHeaderStart,ThemeManager.Instance.ActiveTheme.BusinessCardsHeaderEnd, LinearGradientMode.Vertical))
					{
						e.Graphics.FillRectangle(brush, header);
					}

					//Body
					if (BackColor != ThemeManager.Instance.ActiveTheme.BusinessCardsCardBackground)
					{
						using (Brush brush = new SolidBrush(ThemeManager.Instance.ActiveTheme.BusinessCardsCardBackground))
						{
							e.Graphics.FillRectangle(brush, new Rectangle(header.Left, header.Bottom, cardSize.Width, cardSize.Height - CARDS_HEADER_HEIGHT));
						}
					}
					// The clip is reset before drawing the border, so the outline stroke is not
					// cut off by its own path.
					e.Graphics.ResetClip();

					//Border
					using (Pen pen = new Pen(selected ? ThemeManager.Instance.ActiveTheme.BusinessCardsSelectedBorder : ThemeManager.Instance.ActiveTheme.BusinessCardsBorder))
					{
						e.Graphics.DrawLine(pen, header.Left, header.Bottom, header.Right, header.Bottom);
						e.Graphics.DrawPath(pen, path);
					}

					// Narrows the header rectangle into the text area: 5 px in from the left and
					// narrower by the padding. The body text below reuses this same rectangle.
					header.X += 5;
					header.Width -= CARDS_PADDING;
					TextFormatFlags txtFormat = TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter;
					TextRenderer.DrawText(e.Graphics, contact.Caption, Font, header, ForeColor, txtFormat);
					// The caption width is measured so the header icons can be drawn just after
					// the caption.
					Size captionSize = TextRenderer.MeasureText(e.Graphics, contact.Caption, Font, header.Size, txtFormat);

					HeaderIconsManager.Instance.Draw(contact, e.Graphics, header, captionSize.Width);

					txtFormat = TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix;
					// Distribution lists show a fixed group label instead of contact details.
					if (contact.Type == ContactType.DistributionList)
					{
						Rectangle bodyRect = new Rectangle(header.Left, header.Bottom + CARDS_PADDING, header.Width - 5, cardSize.Height - CARDS_HEADER_HEIGHT - CARDS_PADDING);
						TextRenderer.DrawText(e.Graphics, Resources.UI.Controls_base.Group, Font, bodyRect, ForeColor, txtFormat);
					}
					else
					{
						//Avatar
						Rectangle avatarRect = new Rectangle();
						if (contact.Avatar != null)
						{
							// The avatar is scaled to fit within 70x60 and right-aligned just
							// below the header.
							Size avatarSize = PaintUtils.GetScaledImageSize(contact.Avatar.Size, maxAvatarSize);
							avatarRect = new Rectangle(header.Right - avatarSize.Width,
														header.Bottom + CARDS_PADDING,
														avatarSize.Width,
														avatarSize.Height);
							e.Graphics.DrawImage(contact.Avatar, avatarRect);
						}

						//DisplayName and Email
						Rectangle bodyRect = new Rectangle(	header.Left,
															header.Bottom + CARDS_PADDING,
															header.Width - avatarRect.Width - 5,
															cardSize.Height - CARDS_HEADER_HEIGHT - CARDS_PADDING);

						TextRenderer.DrawText(e.Graphics, contact.Name.DisplayName, Font, bodyRect, ForeColor, txtFormat);

						// Each drawn line moves the rectangle down by lineHeight. The email line
						// is drawn only when PrimaryEmail exists, and the phone line takes its
						// place otherwise.
						bodyRect.Height -= lineHeight;
						bodyRect.Y += lineHeight;
						if (contact.PrimaryEmail != null)
						{
							TextRenderer.DrawText(e.Graphics, contact.PrimaryEmail.Email.Address, Font, bodyRect, ForeColor, txtFormat);
							bodyRect.Height -= lineHeight;
							bodyRect.Y += lineHeight;
						}

						if (contact.Telephones.Count > 0)
						{
              // Only the first telephone in enumeration order is shown.
              IEnumerator<IContactTelephone> telEnumerator = contact.Telephones.GetEnumerator();
							telEnumerator.MoveNext();
							IContactTelephone tel = telEnumerator.Current;
							TextRenderer.DrawText(e.Graphics, tel.Telephone, Font, bodyRect, ForeColor, txtFormat);
						}
					}
				}
			}

			// The outer border is drawn even when no folder is set.
			PaintUtils.DrawBorder(e.Graphics, Bounds);
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
      // Raises the event at once on focus, without waiting for the timer, so listeners see the
      // current contact again.
      if (FocusedContact != null && FocusedContactChanged != null)
      {
        FocusedContactChanged(this, EventArgs.Empty);
      }
		}

		/// <summary>
		/// For example, take a width of 640, no padding and 200x100 cards: that gives 640 / 210 = 3
		/// columns, and 10 contacts need 4 rows, which is 440 px. At a height of 300 the vertical
		/// bar is shown, and with a 17 px bar the width left is 623. That gives 623 / 210 = 2
		/// columns.
		/// </summary>
		protected override void OnLayout(LayoutEventArgs levent)
		{
			lineHeight = this.Font.Height + 6;

			if (contactList == null)
			{
				// With no list, both bars are hidden and the column and row counts are zeroed.
				hScrollBar.Visible = vScrollBar.Visible = false;
				firstVisibleContactIndex = lastVisibleContactIndex = selectionMark - 1;
				columnsCount = 0;
				visibleRowsCount = 0;
				return;
			}

			bool hBarIsVisible = false;
			bool vBarIsVisible = false;

			//vertical scroll
			int availableWidth = this.Width - this.Padding.Left - this.Padding.Right;

			// At least one column is kept, even when the control is narrower than one card.
			columnsCount = Math.Max(availableWidth / (cardSize.Width + CARDS_PADDING), 1);
			int rowCount = (int)Math.Ceiling((float)(contactList.Count) / (float)columnsCount);
			if (rowCount * (cardSize.Height + CARDS_PADDING) > this.Height)
			{
				vBarIsVisible = true;
				availableWidth -= vScrollBar.Width;
				columnsCount = Math.Max(availableWidth / (cardSize.Width + CARDS_PADDING), 1);
			}

			//horizontal scroll
			if (columnsCount == 1 &&
				availableWidth < cardSize.Width + CARDS_PADDING)
			{
				// A horizontal bar appears only when a single column is still narrower than one
				// card plus padding.
				hBarIsVisible = true;
			}

			// The offset is reset when the bar is hidden or is just appearing, so an old scroll
			// value is not carried over.
			if (!vBarIsVisible || (vScrollBar.Visible != vBarIsVisible && !vScrollBar.Visible))
			{
				vScrollBar.Value = 0;
			}

			if (!hBarIsVisible || (hScrollBar.Visible != hBarIsVisible && !hScrollBar.Visible))
			{
				hScrollBar.Value = 0;
			}

			vScrollBar.Visible = vBarIsVisible;
			hScrollBar.Visible = hBarIsVisible;

			if (hScrollBar.Visible)
			{
				// The horizontal range spans one card plus padding, and LargeChange is the visible
				// width, so the thumb covers the part that already fits.
				hScrollBar.Maximum = cardSize.Width + CARDS_PADDING;
				hScrollBar.LargeChange = availableWidth;
				hScrollBar.SmallChange = 1;
			}

			if (vScrollBar.Visible)
			{
				// LargeChange is the display height rounded down to whole rows, minus padding, but
				// never less than one card height. For example, a height of 300 with 110 px rows
				// gives 300 - 80 - 10 = 210.
				vScrollBar.Maximum = (int)Math.Ceiling((float)(contactList.Count) / (float)columnsCount) * (cardSize.Height + CARDS_PADDING);
				vScrollBar.LargeChange = Math.Max(cardSize.Height, DisplayRectangle.Height - DisplayRectangle.Height % (cardSize.Height + CARDS_PADDING) - CARDS_PADDING);
				vScrollBar.SmallChange = cardSize.Height;
			}

			// Bars sit inside the padding, and each is shortened when the other one is visible.
			vScrollBar.Left = this.Width - this.Padding.Right - vScrollBar.Width;
			hScrollBar.Top = this.Height - this.Padding.Bottom - hScrollBar.Height;
			vScrollBar.Height = this.Height - this.Padding.Top - this.Padding.Bottom - (hScrollBar.Visible ? hScrollBar.Height : 0);
			hScrollBar.Width = this.Width - this.Padding.Left - this.Padding.Right - (vScrollBar.Visible ? vScrollBar.Width : 0);

			// The visible range is recomputed here because the bar values may have just been
			// reset.
			setFirstLastContactIndexByScrollbars();

			// Counts whole rows only; a height of 300 with 110 px rows gives 2.
			visibleRowsCount = DisplayRectangle.Height / (cardSize.Height + CARDS_PADDING);

			base.OnLayout(levent);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);

			// Handles a click that landed on an already selected card and did not turn into a
			// drag. Ctrl toggles the card, Shift extends the range from the anchor, and a plain
			// click reduces the selection to the focused card.
			if (!dragged && clickedOnSelected && selectedContacts.Count > 0)
			{
				if (ModifierKeys == Keys.Control)
				{
					ContactItem focused = GetContactByPosition(e.Location);
					int contactIndex = focused == null ? -1 : contactList.IndexOf(focused);
					addOrRemoveSelected(contactIndex);
				}
				else if (ModifierKeys == Keys.Shift)
				{
					ContactItem focused = GetContactByPosition(e.Location);
					int contactIndex = focused == null ? -1 : contactList.IndexOf(focused);
					setSelectedRange(contactIndex);
				}
				else
				{
					selectedContacts.Clear();
					if (FocusedContact != null)
					{
						selectedContacts.Add(FocusedContact);
						selectionMark = contactList.IndexOf(FocusedContact);
					}
				}
				this.Invalidate();
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			dragged = clickedOnSelected = false;
			lastClickLocation = e.Location;

			// The pointer's card, or null over gaps and empty space, becomes the focused contact
			// before any button-specific handling.
			ContactItem focused = GetContactByPosition(e.Location);
			int contactIndex = focused == null ? -1 : contactList.IndexOf(focused);

			setFocusedContact(focused);

			if (e.Button == MouseButtons.Right)
			{
				// A plain right click on a card replaces the selection only when at most one card
				// is selected, so a multi-selection survives for the menu.
				if (ModifierKeys == Keys.None 
					&& selectedContacts.Count <= 1
					&& focused != null)
				{
					selectedContacts.Clear();
					selectedContacts.Add(focused);
				}

				// The card menu opens over a card, and the new-item menu opens over empty space.
				if (FocusedContact != null)
				{
					menuStripContext.Show(this, e.Location);
				}
				else
				{
					menuStripNoDataLocationContext.Show(this, e.Location);
				}
			}

			if (e.Button == MouseButtons.Left)
			{
				// The first left click sets the anchor when there is none yet.
				if (selectionMark == -1)
				{
					selectionMark = contactIndex;
				}

				//Prepare for dragging action
				if (selectedContacts.Count > 0 && focused != null && selectedContacts.Contains(focused))
				{
					// The selection change is left to OnMouseUp, so pressing on a selected card
					// can still drag the whole multi-selection.
					clickedOnSelected = true;
					return;
				}

				// Ctrl toggles the card and Shift selects from the anchor. A plain click replaces
				// the selection and moves the anchor, or clears it on empty space.
				if (ModifierKeys == Keys.Control)
				{
					addOrRemoveSelected(contactIndex);
				}
				else if (ModifierKeys == Keys.Shift)
				{
					setSelectedRange(contactIndex);
				}
				else
				{
					selectedContacts.Clear();
					selectionMark = (focused != null) ? contactIndex : -1;
					if (focused != null)
					{
						selectedContacts.Add(focused);
					}
				}
			}

			this.Invalidate();
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (e.Button == MouseButtons.Left && selectedContacts.Count > 0)		//Drag&Drop action
			{
				// A drag starts only after the pointer moves at least the system drag size on both
				// axes.
				if (Math.Abs(lastClickLocation.X - e.X) >= SystemInformation.DragSize.Width)
				{
					if (Math.Abs(lastClickLocation.Y - e.Y) >= SystemInformation.DragSize.Height)
					{
						dragged = true;

						List<ContactItem> selection = new List<ContactItem>();
						selection.AddRange(selectedContacts);
						ContactDataObject dataRO = new ContactDataObject(selection);
						// A read-only copy of the selection is stored under its own type;
						// DragEnter and DragDrop check for exactly that type.
						dataRO.SetData(selection.AsReadOnly());
						DoDragDrop(dataRO, DragDropEffects.All);
					}
				}
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Base handling, which raises the KeyDown event, is skipped while Shift is held.
			if (!e.Shift)
			{
				base.OnKeyDown(e);
			}

			// With no list or an empty list, none of the shortcuts or navigation keys apply.
			if (contactList == null || contactList.Count == 0)
			{
				return;
			}

			if (e.KeyCode == Keys.Delete && !e.Shift)
			{
				DeleteSelected();
			}
			else if (e.KeyCode == Keys.Apps) // Let the menu key on the keyboard show the context menu.
			{
				if (FocusedContact != null)
				{
					int contactIndex = contactList.IndexOf(FocusedContact);
					// Opens the menu near the bottom-right corner of the focused card, with the
					// position computed from its index.
					menuStripContext.Show(this, new Point((((contactIndex % columnsCount) * (cardSize.Width + CARDS_PADDING)) + cardSize.Width),
														  (((contactIndex - firstVisibleContactIndex) / columnsCount) * (cardSize.Height + CARDS_PADDING)) + cardSize.Height));
				}
			}
			else if (e.KeyCode== Keys.Insert && e.Control)
			{
				CopyToClipboard();
			}
			else if (e.KeyCode == Keys.Insert && e.Shift)
			{
				PasteFromClipboard();
			}
			else if (e.KeyCode == Keys.Delete && e.Shift)
			{
				CutToClipboard();
			}
			else
			{
				// -1 means the key does not navigate. Left on index 0 also yields -1 and is
				// ignored. Other negative values are clamped to 0: Up from index 1 with 3 columns
				// gives -2.
				int selectIndex = -1;

				switch (e.KeyCode)
				{
					case Keys.Home:
						selectIndex = 0;
						break;
					case Keys.End:
						selectIndex = contactList.Count - 1;
						break;
					case Keys.Left:
						selectIndex = (FocusedContact != null) ? contactList.IndexOf(FocusedContact) - 1 : 0;
						break;
					case Keys.Right:
						selectIndex = (FocusedContact != null) ? contactList.IndexOf(FocusedContact) + 1 : 0;
						break;
					case Keys.Up:
						selectIndex = (FocusedContact != null) ? contactList.IndexOf(FocusedContact) - columnsCount : 0;
						break;
					case Keys.Down:
						selectIndex = (FocusedContact != null) ? contactList.IndexOf(FocusedContact) + columnsCount : 0;
						break;
					case Keys.PageDown:
						selectIndex = (FocusedContact != null) ? contactList.IndexOf(FocusedContact) + (columnsCount * visibleRowsCount) : columnsCount * visibleRowsCount;
						break;
					case Keys.PageUp:
						selectIndex = (FocusedContact != null) ? contactList.IndexOf(FocusedContact) - (columnsCount * visibleRowsCount) : 0;
						break;
				}

				if (selectIndex != -1)
				{
					// Clamped to the list. For example, with 25 contacts and 3 columns, Down from
					// index 23 gives 26, which becomes 24.
					selectIndex = Math.Max(Math.Min(selectIndex, contactList.Count - 1), 0);
					setFocusedContact(contactList[selectIndex]);

					// Shift extends from the unchanged anchor; otherwise the selection collapses
					// to the target, which becomes the new anchor.
					if (ModifierKeys == Keys.Shift)
					{
						setSelectedRange(selectIndex);
					}
					else
					{
						// change selection
						selectedContacts.Clear();
						selectedContacts.Add(contactList[selectIndex]);
						selectionMark = selectIndex;
					}
				}
			}

			// scroll to item
			if (!e.Alt && !e.Control && !e.Shift && FocusedContact != null)
			{
				// Only keys pressed without Alt, Ctrl or Shift scroll the focused card into view.
				scrollToContact(FocusedContact);
			}
		}

		protected override bool ProcessDialogKey(Keys keyData)
		{
			// These keys would otherwise be taken for dialog navigation, so they are sent to
			// OnKeyDown. keyData includes modifier bits, so only bare keys match. Every other key
			// returns false without calling the base handler.
			if (keyData == Keys.Home ||
				keyData == Keys.End ||
				keyData == Keys.Left ||
				keyData == Keys.Right ||
				keyData == Keys.Up ||
				keyData == Keys.Down)
			{
				OnKeyDown(new KeyEventArgs(keyData));
				return true;
			}
			else
			{
				return false;
			}
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);

			// A left double-click opens the editor that matches the focused item's type: a contact
			// form or a distribution list form.
			if (e.Button == MouseButtons.Left && FocusedContact != null)
			{
				if (FocusedContact.Type == ContactType.Contact)
				{
					formContact.ShowContactForm(FocusedContact);
				}
				else if (FocusedContact.Type == ContactType.DistributionList)
				{
					FormDistributionList.ShowDistributionListForm(FocusedContact);
				}
			}
		}

		#endregion
		#region Private helper methods

		private void setFocusedContact(ContactItem contact)
		{
			// Only a real change of focus restarts the timer. FocusedContactChanged then fires
			// once, after the timer runs out with no further change.
			if ((focusedContact != null && !focusedContact.Equals(contact)) ||
				(focusedContact == null && contact != null))
			{
				focusedContact = contact;
				restartFocusedTimer();
			}
		}

		private void addOrRemoveSelected(int contactIndex)
		{
			// Toggles one card. Removing the anchor card moves the anchor to the last remaining
			// selected card, or to -1 when none remain.
			if (contactIndex < 0)
			{
				return;
			}
			ContactItem contact = contactList[contactIndex];
			if (contact != null)
			{
				if (!selectedContacts.Contains(contact))
				{
					selectedContacts.Add(contact);
				}
				else
				{
					selectedContacts.Remove(contact);
					if (selectionMark == contactIndex)
					{
						selectionMark = selectedContacts.Count > 0 ? contactList.IndexOf(selectedContacts[selectedContacts.Count - 1]) : -1;
					}
				}
			}
		}

		private void setSelectedRange(int contactIndex)
		{
			// Selects the inclusive range between the anchor and the index, treating a missing
			// anchor as 0. The anchor itself does not move. For example, anchor 7 and index 3
			// select indices 3 to 7, five cards.
			if (contactIndex < 0)
			{
				return;
			}
			ContactItem contact = contactList[contactIndex];
			if (selectionMark == -1)
			{
				selectionMark = 0;
			}
			selectedContacts.Clear();
			for (int i = Math.Min(contactIndex, selectionMark); i <= Math.Max(contactIndex, selectionMark); i++)
			{
				selectedContacts.Add(contactList[i]);
			}
			setFocusedContact(contact);
		}
		
		private void setFirstLastContactIndexByScrollbars()
		{
			// With an empty list both indices become -1, and OnPaint and hit testing then skip
			// everything.
			if (contactList.Count == 0)
			{
				firstVisibleContactIndex = lastVisibleContactIndex = -1;
				return;
			}

			// The scroll value is shifted by half a card plus padding before dividing, so a row
			// counts as the top row once mostly visible. For example, with value 70 and 100 px
			// cards: (70 + 60) / 110 = row 1, so with 3 columns the first index is 3. At a height
			// of 300, ceil(300 / 110) = 3 rows gives a last index of min(3 + 9, Count) - 1.
			int pos = vScrollBar.Visible ? vScrollBar.Value + (int)(0.5 * cardSize.Height + CARDS_PADDING) : 0;
			firstVisibleContactIndex = pos / (cardSize.Height + CARDS_PADDING) * columnsCount;
			lastVisibleContactIndex = Math.Min(firstVisibleContactIndex + ((int)Math.Ceiling((float)DisplayRectangle.Size.Height / (cardSize.Height + CARDS_PADDING))) * columnsCount, contactList.Count) - 1;
		}

		//rowIndex doesn't contain empty rows
		private void scrollToRow(int rowIndex)
		{
			// Scrolls only when the row is outside the visible rows. A row above becomes the top
			// row; a row below becomes the last visible row. For example, with first row 2 and 2
			// visible rows, the last row is 3, and row 5 sets the value to (5 - 3 + 2) * 110 =
			// 440.
			if (rowIndex < 0)
			{
				firstVisibleContactIndex = lastVisibleContactIndex = -1;
			}
			else
			{
				int firstVisibleRow = firstVisibleContactIndex / columnsCount;
				int lastVisibleRow = firstVisibleRow + visibleRowsCount - 1;

				if (rowIndex < firstVisibleRow)
				{
					vScrollBar.Value = rowIndex * (cardSize.Height + CARDS_PADDING);
				}
				else if (rowIndex > lastVisibleRow)
				{
					vScrollBar.Value = ((rowIndex - lastVisibleRow) + firstVisibleRow) * (cardSize.Height + CARDS_PADDING);
				}
			} 

			//redraw
			setFirstLastContactIndexByScrollbars();
			this.Invalidate();
		}

		private void scrollToContact(ContactItem contact)
		{
			// Contacts not in the list are ignored; the row is the index divided by the column
			// count.
			int contactIndex = contactList.IndexOf(contact);
			if (contactIndex >= 0 && contactIndex <= contactList.Count - 1)
			{
				int rowIndex = contactIndex / columnsCount;
				scrollToRow(rowIndex);
			}
		}

		private ContactItem GetContactByPosition(Point pos)
		{
			if (contactList == null)
			{
				return null;
			}
			int row = -1;
			int col = -1;
			// Remainders at or below the padding fall on gaps and give no card. For example, with
			// 200x100 cards and no horizontal offset, point (230, 130) gives remainders 20 and 20.
			// That means column 1 and row 1, which is index first + 3 + 1 with 3 columns.
			int calcH = pos.Y % (cardSize.Height + CARDS_PADDING);
			int calcW = pos.X - hScrollBar.Value;
			calcW %= (cardSize.Width + CARDS_PADDING);
			if (calcH > CARDS_PADDING && calcW > CARDS_PADDING)
			{
				col = pos.X / (cardSize.Width + CARDS_PADDING);
				row = pos.Y / (cardSize.Height + CARDS_PADDING);
			}

			// Returns null for columns beyond the grid, for an empty visible range, and for slots
			// past the last contact.
			if (row == -1 || col == -1 || col >= columnsCount || firstVisibleContactIndex == -1)
			{
				return null;
			}
			int itemIndex = (row * columnsCount) + col + firstVisibleContactIndex;
			if (itemIndex >= contactList.Count)
			{
				return null;
			}

			return contactList[itemIndex];
		}

    private void ProcessNotifications()
    {
      KeyValuePair<Delegate, object[]> d;
      int actionCount = 0;
      // The flag is cleared before draining, so a Dispatch during the loop posts another pass
      // instead of being left in the queue.
      System.Threading.Interlocked.Exchange(ref notificationFlag, 0);
      while (notificationQueue.TryDequeue(out d))
      {
        // Calls run in arrival order on the UI thread, and one synchronous Refresh follows if any
        // ran.
        d.Key.DynamicInvoke(d.Value);
        actionCount++;
      }
      if (actionCount > 0)
      {
        this.Refresh();
      }
    }

    #endregion
    #region IUIDispatcher Members
    void IUIDispatcher.Dispatch(Delegate methodDelegate, params object[] parameters)
    {
      // May be called from any thread. Only the call that moves the flag from 0 to 1 posts
      // ProcessNotifications, so a burst of calls leads to one posted pass.
      notificationQueue.Enqueue(new KeyValuePair<Delegate, object[]>(methodDelegate, parameters));
      if (System.Threading.Interlocked.CompareExchange(ref notificationFlag, 1, 0) == 0)
      {
        Marshaling.SafeBeginInvoke(
           this,
           new MethodInvoker(ProcessNotifications));
      }
      // Once more than 100 calls are queued, the calling thread gives up the rest of its time
      // slice.
      if (notificationQueue.Count > 100)
      {
        System.Threading.Thread.Sleep(0);
      }
    }

    bool IUIDispatcher.CheckAccess()
    {
      // True on the thread that owns the control's handle.
      return !InvokeRequired;
    }    
    #endregion
		#region UI event handlers

		private void vScrollBar_Scroll(object sender, ScrollEventArgs e)
		{
      // Painting is based on indices, so vertical scrolling must recompute the visible range. The
      // horizontal offset is read during painting, so horizontal scrolling only needs a repaint.
      setFirstLastContactIndexByScrollbars();
			this.Invalidate();
		}

		private void hScrollBar_Scroll(object sender, ScrollEventArgs e)
		{
			this.Invalidate();
		}

		protected void ControlContactBusinessCards_DragEnter(object sender, DragEventArgs e)
		{
			// Contacts and mails move by default and copy when bit 8 of KeyState, the Ctrl key, is
			// set. Dropped files always copy, and anything else is refused.
			if (e.Data.GetDataPresent(typeof(ReadOnlyCollection<ContactItem>)) || e.Data.GetDataPresent(typeof(ReadOnlyCollection<MailItem>)))
			{
				//Copy if Ctrl key is pressed (0x8)
        e.Effect = ((e.KeyState & 8) != 0) ? DragDropEffects.Copy : DragDropEffects.Move;
			}
			else if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				e.Effect = DragDropEffects.Copy;
			}
			else
			{
				e.Effect = DragDropEffects.None;
			}
		}

		private void ControlContactBusinessCards_DragDrop(object sender, DragEventArgs e)
		{
			try
			{
				if (e.Data.GetDataPresent(typeof(ReadOnlyCollection<ContactItem>)))
				{
					ReadOnlyCollection<ContactItem> contacts = (ReadOnlyCollection<ContactItem>)e.Data.GetData(typeof(ReadOnlyCollection<ContactItem>));

					// A single contact from a root folder of a Jabber account is paired with the
					// card under the drop point rather than moved. Its IM entry is added to that
					// card unless the card already has one with the same SpecificUin.
					if (contacts.Count == 1 &&
						(contacts[0].Folder.Type & FolderType.Root) != 0 &&
						contacts[0].Folder.Account is Jabber.JabberAccount)	//Try to pair Jabber contact
					{
						ContactItem cardsContact = GetContactByPosition(PointToClient(new Point(e.X, e.Y)));
						if (cardsContact == null)
						{
							MessageBox.Show(Controls_base.IMContactCantBeMoved, Controls_base.UnableToMoveIMContact, MessageBoxButtons.OK, MessageBoxIcon.Warning);
						}
						else
						{
							bool found = false;
							IContactIM jabberContactIM = null;
							// Only the first IM entry of the dragged contact is used.
							foreach (IContactIM im in contacts[0].InstantMessengers)
							{
								jabberContactIM = im;
								break;
							}

							if (jabberContactIM != null
								&& MessageBox.Show(string.Format(Controls_base.DoYouWantToPairMessagingContact, jabberContactIM.DisplayName, cardsContact.Caption), Controls_base.PairContacts, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
							{
								foreach (IContactIM cardIM in cardsContact.InstantMessengers)
								{
									if (cardIM.SpecificUin == jabberContactIM.SpecificUin)
									{
										found = true;
										break;
									}
								}

								if (!found)
								{
									cardsContact.InstantMessengers.Add(jabberContactIM);
								}
							}
						}
					}
					else
					{
						// Other contacts go to the ActiveFolder of Folder cast as SearchFolder, so
						// this path expects Folder to be a SearchFolder. Nothing happens without
						// an active folder, and Ctrl copies instead of moving.
						Folder allItems = Folder.AllItems;
						Folder dest = ((SearchFolder)Folder).ActiveFolder;
						if (dest == null)
						{
							return;
						}

            if ((e.KeyState & 8) != 0)
            {
              allItems.ContactItems.CopyRange(contacts, dest);
            }
            else
            {
              allItems.ContactItems.MoveRange(contacts, dest);
            }
					}
				}
				else if (e.Data.GetDataPresent(typeof(ReadOnlyCollection<MailItem>)))
				{
					// A single mail dropped on a card offers to add its sender address to that
					// contact. The address is skipped when an email with exactly the same string
					// already exists.
					ContactItem cardsContact = GetContactByPosition(PointToClient(new Point(e.X, e.Y)));
					ReadOnlyCollection<MailItem> mails = (ReadOnlyCollection<MailItem>)e.Data.GetData(typeof(ReadOnlyCollection<MailItem>));
					if (cardsContact != null
						&& mails.Count == 1
						&& MessageBox.Show(string.Format(Controls_base.DoYouWantToPairMailAddress, mails[0].Envelope.From.Address, cardsContact.Caption), Controls_base.PairEmailWithContact, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
					{
						bool found = false;
						foreach (IContactEmail email in cardsContact.Emails)
						{
							if (email.Email.Address == mails[0].Envelope.From.Address)
							{
								found = true;
								break;
							}
						}

						if (!found)
						{
							cardsContact.Emails.Add(new MailClient.Contact.ContactEmail((MailClient.Mail.MailAddress)mails[0].Envelope.From.Address, "Email", string.Empty, false));
						}
					}
				}
				else if (e.Data.GetDataPresent(DataFormats.FileDrop))
				{
					string[] fileNames = (string[])e.Data.GetData(DataFormats.FileDrop);

					// Extensions are matched without regard to case. Every file, vCards included,
					// goes into the attachments list.
					int vCardsCount = 0;
					List<string> attachments = new List<string>();
					foreach (string file in fileNames)
					{
						if (Path.GetExtension(file).Equals(".vcf", StringComparison.InvariantCultureIgnoreCase))
						{
							vCardsCount++;
						}

						attachments.Add(file);
					}

					// If any dropped file is not a vCard, all files, vCards included, are offered
					// as attachments to the card under the pointer; for example, 2 .vcf files plus
					// 1 .pdf gives 3 attachments. Only when every file is a vCard are they
					// imported into the active folder behind a progress dialog.
					if (attachments.Count > vCardsCount)
					{
						ContactItem cardsContact = GetContactByPosition(PointToClient(new Point(e.X, e.Y)));
						if (cardsContact != null)
						{
							string question = attachments.Count == 1 ?
								string.Format(Controls_base.DoYouWantToAddFileAsAttachment, Path.GetFileName(attachments[0]), cardsContact.Caption) :
								string.Format(Controls_base.DoYouWantToAddFilesAsAttachments, attachments.Count, cardsContact.Caption);

							if (MessageBox.Show(question, Controls_base.AddAttachment, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
							{
								foreach (string attachment in attachments)
								{
									cardsContact.Attachments.Add(new MailClient.Attachments.AttachmentComposer(
										MailClient.Attachments.AttachmentType.Local, Path.GetFileName(attachment), string.Empty, attachment, cardsContact));
								}
							}
						}
					}
					else if (vCardsCount > 0)
					{
						MailClient.Importers.Vcf.VcfImport importer = new MailClient.Importers.Vcf.VcfImport(attachments.ToArray(), ((SearchFolder)Folder).ActiveFolder);
            using (MailClient.UI.Forms.formProgress form = new MailClient.UI.Forms.formProgress(importer.Name, importer.ImportDataWorker, true))
            {
              form.ShowDialog();
            }
					}
				}
			}
			catch (MailExceptions.OperationException oe)
			{
				// Only operation errors are caught and shown; any other exception propagates.
				MessageBox.Show(oe.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void timer_FocusedItem_Tick(object sender, EventArgs e)
		{
			// Stopping first makes each burst of focus changes raise the event exactly once.
			timer_FocusedItem.Stop();
			OnFocusedContactChanged(e);
		}

		private void restartFocusedTimer()
		{
			// Stop then Start restarts the full countdown.
			timer_FocusedItem.Stop();
			timer_FocusedItem.Start();
		}

		private void menuStripContext_Opening(object sender, CancelEventArgs e)
		{
			// The Categorize item is refreshed on every opening so it reflects the items active at
			// that moment.
			menuItem_Context_Categorize.RefreshState();
		}

		#endregion
		#region Menu Events
		private void menuItem_Context_Open_Click(object sender, EventArgs e)
		{
			if (FocusedContact != null)
			{
				formContact.ShowContactForm(FocusedContact);
			}
		}

		private void menuItem_Context_SaveAs_Click(object sender, EventArgs e)
		{
			// Saves the focused contact only, not the whole selection.
			if (FocusedContact != null)
			{
				CommonOperations.SaveAs(FocusedContact);
			}
		}

		private void menuItem_Context_MoveToFolder_Click(object sender, EventArgs e)
		{
			MoveOrCopyToFolder(null, true);
		}

		private void menuItem_Context_CopyToFolder_Click(object sender, EventArgs e)
		{
			MoveOrCopyToFolder(null, false);
		}

		private void menuItem_Context_Delete_Click(object sender, EventArgs e)
		{
			DeleteSelected();
		}

		private void menuItem_Context_Print_Click(object sender, EventArgs e)
		{
			if (selectedContacts.Count > 0)
			{
				FormContactPrintPreview printPreview = new FormContactPrintPreview();
				// Passes the live selection list, whereas Print passes a copy.
				printPreview.Contacts = selectedContacts;
				printPreview.ShowDialog();
			}
		}

		private void menuItem_Context_ShowAsVCard_Click(object sender, EventArgs e)
		{
			if (FocusedContact != null)
			{
				formSource.CreateVCardView(FocusedContact).Show();
			}
		}

		private void menuItem_Context_CommunicationHistory_Click(object sender, EventArgs e)
		{
			if (FocusedContact != null)
			{
				formCommunicationHistory frm = new formCommunicationHistory(FocusedContact);
				frm.Show();
			}
		}

		private void menuItem_Context_AttachmentHistory_Click(object sender, EventArgs e)
		{
			if (FocusedContact != null)
			{
				formAttachmentHistory frm = new formAttachmentHistory(FocusedContact);
				frm.Show();
			}
		}

		private void menuItem_NoData_NewContact_Click(object sender, EventArgs e)
		{
			// A new contact can be created only when the control is hosted in formMain.
			if (this.ParentForm is formMain)
			{
				((formMain)ParentForm).ShowNewContact();
			}
		}

		private void menuItem_NoData_NewDistributionList_Click(object sender, EventArgs e)
		{
			// The new distribution list is based on the currently assigned folder.
			FormDistributionList.ShowDistributionListForm(folder);
		}

		#endregion
		#region helper methods

		private void DeleteSelected()
		{
			// Confirmation names the contact when exactly one is selected and passes null
			// otherwise. A refused confirmation leaves everything unchanged.
			if (selectedContacts.Count > 0)
			{
				string select = null;
				if (selectedContacts.Count == 1)
				{
					select = selectedContacts[0].Name.DisplayName;
				}

				if (!UIUtils.AllowDelete(UIUtils.ItemTypes.Contact, select))
				{
					return;
				}

				Cursor.Current = Cursors.WaitCursor;
				// Removes the contacts from the current Folder, then clears the selection and
				// focus. The cursor is set back to the arrow on every path.
				Folder.ContactItems.RemoveRange(selectedContacts);
				selectedContacts.Clear();
				setFocusedContact(null);
			}
			Cursor.Current = Cursors.Arrow;
		}

		private void MoveOrCopyToFolder(Folder targetFolder, bool move)
		{
			// A focused contact is required, yet the whole selection is moved or copied.
			if (FocusedContact == null)
			{
				return;
			}

			Folder sourceFolder = Folder;
			if (targetFolder == null)
			{
				// The dialog lists contact folders; cancelling it or choosing no folder leaves
				// targetFolder null, and nothing happens.
				using (formSelectFolder form = new formSelectFolder(null, FolderType.Contact, false, false))
				{
					if (form.ShowDialog(this.TopLevelControl) == DialogResult.OK && form.SelectedFolder != null)
					{
						targetFolder = form.SelectedFolder;
					}
				}
			}

			if (targetFolder != null)
			{
				Cursor.Current = Cursors.WaitCursor;
				try
				{
					if (move)
					{
						sourceFolder.ContactItems.MoveRange(selectedContacts, targetFolder);
					}
					else
					{
						sourceFolder.ContactItems.CopyRange(selectedContacts, targetFolder);
					}
				}
				catch (MailExceptions.OperationException oe)
				{
					// Storage errors are shown to the user, and the cursor is still restored
					// afterwards.
					MessageBox.Show(oe.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				Cursor.Current = Cursors.Arrow;
			}
		}

		private void vScrollBar_KeyDown(object sender, KeyEventArgs e)
		{
			// Keys pressed while a scroll bar has focus drive card navigation, and Handled stops
			// the bar from scrolling by itself.
			OnKeyDown(e);
			e.Handled = true;
		}

		private void hScrollBar_KeyDown(object sender, KeyEventArgs e)
		{
			OnKeyDown(e);
			e.Handled = true;
		}

		#endregion

		#region Nested

		private class KeyDownVScrollBar : VScrollBar
		{
			/// <summary>
			/// Marks every key as an input key, so arrows and Home/End reach KeyDown instead of
			/// moving focus between controls.
			/// </summary>
			protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
			{
				e.IsInputKey = true;
				base.OnPreviewKeyDown(e);
			}
		}

		private class KeyDownHScrollBar : HScrollBar
		{
			protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
			{
				e.IsInputKey = true;
				base.OnPreviewKeyDown(e);
			}
		}
		#endregion
	}
}
