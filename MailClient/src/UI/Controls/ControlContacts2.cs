/*
 * Shows the contacts of a ContactFolder as an owner-drawn, scrollable list, with selection,
 * keyboard navigation, a type-to-filter panel and a context menu. Refresh and the folder's
 * NewItems, RemoveItems and RefreshItems events fill listContacts, sorted by ContactsComparer;
 * selectedContacts and focusedContact hold the selection, and all three are guarded by
 * contactListLocker because folder events can arrive off the UI thread. Painting, hit testing,
 * visibility checks and keyboard scrolling all walk the rows at the same fixed pitch (rowSize +
 * rowMargin = 17 pixels), starting at Padding.Top minus the scroll value, so the four must stay in
 * step. Typing a letter or digit opens the filter panel, whose text is turned into a query passed
 * to Refresh(query). The context menu is rebuilt each time it opens, adding items for the focused
 * contact's instant messengers.
 */
using System;
using System.Text;
using System.Web;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.Globalization;
using System.ComponentModel;
using System.Collections.Generic;

using MailClient.IM;
using MailClient.UI.IM;
using MailClient.UI.Forms;
using MailClient.Contact;
using MailClient.IM.Skype;
using MailClient.Accounts;
using MailClient.Storage;
using MailClient.Storage.Query;
using MailClient.Storage.EntityApi;
using MailClient.Storage.Application.Contact;
using MailClient.Resources.UI;
using MailClient.IM.GoogleTalk;
using MailClient.SkypeInterop;

namespace MailClient.UI.Controls {
	public partial class ControlContacts2 : UserControl {
		/// <summary>
		/// Stored by ViewStyle; ControlContacts2_Paint draws every row in the same way whatever
		/// this value is.
		/// </summary>
		public enum ContactListViewStyle {
			SingleCaption,
			DetailInfo,
		}

		/// <summary>
		/// Row and icon height in pixels; together with rowMargin it gives the 17-pixel row pitch
		/// used for painting, hit testing and scroll amounts.
		/// </summary>
		private const int rowSize = 16;
		private const int rowMargin = 1;

		private ContactFolder folder = null;

		private DateTime lastKeyPressed = DateTime.MinValue;
		private string filterString = string.Empty;

		/// <summary>
		/// The contacts in display order. Every read and write is done under contactListLocker.
		/// </summary>
		private List<ContactItem> listContacts;
		/// <summary>
		/// Subset of listContacts. Duplicates are kept out by a Contains check before each Add.
		/// </summary>
		private List<ContactItem> selectedContacts;

		private Object contactListLocker;

		/// <summary>
		/// Returns a copy, so callers cannot change the control's own selection list.
		/// </summary>
		public List<ContactItem> SelectedContacts {
			get {
				return new List<ContactItem>(selectedContacts);
			}
		}

		private bool doSendMail = false;

		/// <summary>
		/// Row with the keyboard focus and the anchor for arrow-key navigation. It may be null, and
		/// it is drawn specially only while it is also selected.
		/// </summary>
		private ContactItem focusedContact = null;
		public ContactItem FocusedContact {
			get {
				return focusedContact;
			}
		}

		private int FocusedIndex {
			get {
				return GetContactIndex(focusedContact);
			}
		}

		/// <summary>
		/// Linear search by reference equality that returns -1 when the item is absent. The lock is
		/// re-entrant, so callers that already hold contactListLocker can use it.
		/// </summary>
		public int GetContactIndex(ContactItem item) {
			lock (contactListLocker) {
				for (int i = 0; i < this.listContacts.Count; i++) {

					if (this.listContacts[i] == item) {
						return i;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Raised by a double-click on a row, with the contact that is then focused.
		/// </summary>
		public delegate void ContactActionCallback(ContactItem contact);
		[Category("ContactList")]
		public event ContactActionCallback ContactDoubleClicked;

		[Category("ContactList")]
		private bool sortByOnlineStatus = false;
		/// <summary>
		/// A change is written to the ContactListSortStyle setting as "byonlinestatus" or
		/// "alphabetically". The list is then re-sorted and scrolled back to the top.
		/// </summary>
		public bool SortByOnlineStatus {
			get {
				return sortByOnlineStatus;
			}
			set {
				if (this.sortByOnlineStatus != value) {
					this.sortByOnlineStatus = value;
					
					if (this.sortByOnlineStatus) {
						Settings.Settings.Instance.SetValue("ContactListSortStyle", "byonlinestatus");
					}
					else {
						Settings.Settings.Instance.SetValue("ContactListSortStyle", "alphabetically");
					}

					lock (contactListLocker) {
						this.listContacts.Sort(new ContactsComparer(sortByOnlineStatus));
					}

					vScrollBar.Value = 0;
					Invalidate();
				}
			}
		}

		private ContactListViewStyle viewStyle = ContactListViewStyle.SingleCaption;
		[Category("ContactList")]
		public ContactListViewStyle ViewStyle {
			get {
				return this.viewStyle;
			}
			set {
				if (this.viewStyle != value) {
					this.viewStyle = value;
				}
			}
		}

		/// <summary>
		/// InitializeComponent runs before the lists exist, so handlers it wires (such as Resize)
		/// must tolerate null lists.
		/// </summary>
		public ControlContacts2() {
			InitializeComponent();
			DoubleBuffered = true;
			// The designer does not wire MouseWheel, so it is attached here.
			MouseWheel += new MouseEventHandler(controlContacts_MouseWheel);

			this.listContacts = new List<ContactItem>();
			this.selectedContacts = new List<ContactItem>();
			this.contactListLocker = new Object();

			if (!UIUtils.DesignMode) {
				// With no stored setting, the default "Alphabetically" differs in case from
				// "alphabetically", so the comparison is false and the list starts sorted by
				// online status; any stored value other than "alphabetically" does the same.
				sortByOnlineStatus = (Settings.Settings.Instance.GetValue("ContactListSortStyle", "Alphabetically") == "alphabetically" ? false : true);
			}
		}

		/// <summary>
		/// Detaches from and deactivates the old folder, then subscribes to and activates the new
		/// one and reloads the list. Setting null leaves listContacts as it was, because Refresh
		/// returns at once without a folder.
		/// </summary>
		public ContactFolder Folder {
			get {
				return this.folder;
			}
			set {
				if (this.folder != null) {
					folder.Deactivate();
					folder.NewItems -= new EventHandler<ItemEventArgs<ContactItem>>(folder_NewItems);
					folder.RemoveItems -= new EventHandler<ItemEventArgs<ContactItem>>(folder_RemoveItems);
					folder.RefreshItems -= new EventHandler<ItemPropertyChangedEventArgs<ContactItem>>(folder_RefreshItems);
				}

				this.folder = value;

				if (this.folder != null) {
					this.folder.NewItems += new EventHandler<ItemEventArgs<ContactItem>>(folder_NewItems);
					this.folder.RemoveItems += new EventHandler<ItemEventArgs<ContactItem>>(folder_RemoveItems);
					this.folder.RefreshItems += new EventHandler<ItemPropertyChangedEventArgs<ContactItem>>(folder_RefreshItems);
					this.folder.Activate();

					// This class's Refresh, which rebuilds listContacts from the folder rather
					// than only repainting.
					Refresh();
				}
			}
		}

		/// <summary>
		/// When true, Enter and double-click open a new mail addressed to the selected or focused
		/// contacts.
		/// </summary>
		[Category("Mail")]
		public bool DoSendMail {
			get {
				return this.doSendMail;
			}
			set {
				this.doSendMail = value;
			}
		}

		/// <summary>
		/// Sorts on the thread that raised the event, then posts itself to the UI thread, where it
		/// sorts again before repainting. Sorting is needed because item changes such as online
		/// status can move rows.
		/// </summary>
		private void folder_RefreshItems(object sender, ItemEventArgs<ContactItem> e) {
			MethodInvoker mi = null;

			lock (contactListLocker) {
				this.listContacts.Sort(new ContactsComparer(this.sortByOnlineStatus));
			}

			if (InvokeRequired) {
				if (mi == null) {
					mi = delegate {
						folder_RefreshItems(sender, e);
					};
				}
				BeginInvoke(mi);
				return;
			}

			Invalidate();
		}

		/// <summary>
		/// Marshals to the UI thread before touching the lists. Each removed contact is also
		/// dropped from the focus and the selection, so neither can refer to a row that no longer
		/// exists.
		/// </summary>
		private void folder_RemoveItems(object sender, ItemEventArgs<ContactItem> e) {
			MethodInvoker mi = null;

			if (InvokeRequired) {
				if (mi == null) {
					mi = delegate {
						folder_RemoveItems(sender, e);
					};
				}
				BeginInvoke(mi);
				return;
			}

			lock (contactListLocker) {
				foreach (ContactItem contact in e.Items) {
					this.listContacts.Remove(contact);

					if (contact == focusedContact) {
						focusedContact = null;
					}
					if (selectedContacts.Contains(contact)) {
						this.selectedContacts.Remove(contact);
					}
				}
			}

			refreshScrollbar();
			Invalidate();
		}

		/// <summary>
		/// Runs on the UI thread, appends the new contacts and re-sorts the whole list, then
		/// resizes the scrollbar for the new row count.
		/// </summary>
		private void folder_NewItems(object sender, ItemEventArgs<ContactItem> e) {
			MethodInvoker mi = null;

			if (InvokeRequired) {
				if (mi == null) {
					mi = delegate {
						folder_NewItems(sender, e);
					};
				}
				BeginInvoke(mi);
				return;
			}

			lock (contactListLocker) {
				foreach (ContactItem contact in e.Items) {
					this.listContacts.Add(contact);

					List<IContactTelephone> telephones = new List<IContactTelephone>(contact.Telephones);
				}

				this.listContacts.Sort(new ContactsComparer(this.sortByOnlineStatus));
			}

			refreshScrollbar();
			Invalidate();
		}

		public void Refresh() {
			Refresh(null);
		}

		/// <summary>
		/// Posts itself to the UI thread when needed. It asks the folder for a filtered folder (all
		/// items when query is null), copies its items into listContacts and sorts them. The
		/// selection is left as it is; the filter and close-panel paths rebuild it afterwards.
		/// </summary>
		public void Refresh(QueryDefinition query) {
			ContactFolder sortedContacts;
			MethodInvoker mi = delegate {
				Refresh(query);
			};

			if (this.folder == null) {
				return;
			}

			if (this.InvokeRequired) {
				this.BeginInvoke(mi);
				return;
			}

			sortedContacts = this.folder.CreateFilteredFolder(query);
			SuspendLayout();
			lock (contactListLocker) {
				this.listContacts.Clear();
				
				foreach (ContactItem contact in sortedContacts.Items) {
					this.listContacts.Add(contact);
				}
				
				this.listContacts.Sort(new ContactsComparer(this.sortByOnlineStatus));
			}

			refreshScrollbar();
			ResumeLayout();
			Invalidate();
		}

		/// <summary>
		/// Scroll values are in pixels. For example, with 30 contacts, height 300, no padding and
		/// the filter panel hidden, the content is 510 px, so the bar is shown with Maximum 510 and
		/// LargeChange 300, and Value is capped at 210, the largest value the thumb can reach. When
		/// the content fits, the bar is hidden and reset to 0. Nothing happens while the height
		/// does not exceed the panel.
		/// </summary>
		private void refreshScrollbar() {
			// Posted refreshes can run after the control has been disposed.
			if (IsDisposed) {
				return;
			}

			int innerHeight = panelFilter.Visible ? panelFilter.Height : 0;
			if (Height - innerHeight > 0) {
				if (this.listContacts.Count * (rowSize + rowMargin) >
						this.Height - (Padding.Top + Padding.Bottom) - innerHeight) {
					if (panelFilter.Visible) {
						vScrollBar.Height = this.Height - panelFilter.Height;
					}
					else {
						vScrollBar.Height = this.Height;
					}
					vScrollBar.Maximum = this.listContacts.Count * (rowSize + rowMargin) + (Padding.Top + Padding.Bottom);
					vScrollBar.LargeChange = this.Height - innerHeight;
					if (vScrollBar.Value > vScrollBar.Maximum - vScrollBar.LargeChange) {
						vScrollBar.Value = vScrollBar.Maximum - vScrollBar.LargeChange;
					}
					vScrollBar.Visible = true;
				}
				else {
					vScrollBar.Visible = false;
					vScrollBar.Value = 0;
				}
			}
		}

		/// <summary>
		/// Walks every contact at the 17-pixel pitch, starting at Padding.Top shifted up by the
		/// scroll value, and draws only rows that overlap the area above the filter panel. Each row
		/// gets a background by focus and selection state, then its status icons, then its caption.
		/// </summary>
		private void ControlContacts2_Paint(object sender, PaintEventArgs e) {
			const int paddingBetweenImages = 3;
			int top = Padding.Top;
			int left;
			int innerHeight = 0;

			if (vScrollBar.Visible) {
				top -= vScrollBar.Value;
			}

			e.Graphics.FillRectangle(SystemBrushes.Window, this.Bounds);
			lock (contactListLocker) {
				foreach (ContactItem contact in this.listContacts) {
					innerHeight = this.panelFilter.Visible ? panelFilter.Height : 0;
					// Skips rows lying completely above the top edge; the next test skips rows
					// below the list area.
					if (top + rowSize >= 0) {
						if (top <= this.Height - this.Padding.Top - this.Padding.Bottom - innerHeight) {
							bool hasOnlineContacts = false;
							left = Padding.Left;

							// The focused row is highlighted only if it is selected. With keyboard
							// focus in the control or its filter controls it gets a focus
							// rectangle and the highlight colour; otherwise it gets the grey
							// Control colour.
							if (contact == focusedContact) {
								if (selectedContacts.Contains(contact)) {

									if (Focused || textFilter.Focused || buttonClose.Focused) {
										e.Graphics.DrawLine(SystemPens.Window,
											left,
											top - rowMargin,
											vScrollBar.Visible ? this.Width - vScrollBar.Width - Padding.Right - 2 : this.Width - Padding.Right - 2,
											top - 1);
										ControlPaint.DrawFocusRectangle(e.Graphics,
											new Rectangle(left, top - rowMargin,
												vScrollBar.Visible ? this.Width - vScrollBar.Width - Padding.Left - Padding.Right : this.Width - Padding.Left - Padding.Right, rowSize + 2));
										e.Graphics.FillRectangle(SystemBrushes.Highlight,
											new Rectangle(left + 1, top, vScrollBar.Visible ? this.Width - vScrollBar.Width - Padding.Left - Padding.Right - 2 : this.Width - Padding.Left - Padding.Right - 2, rowSize));
									}
									else {
										e.Graphics.FillRectangle(SystemBrushes.Control,
											new Rectangle(left, top, vScrollBar.Visible ? this.Width - vScrollBar.Width - Padding.Left - Padding.Right : this.Width - Padding.Left - Padding.Right, rowSize + rowMargin));
									}
								}
							}
							else {
								// Other selected rows are filled in the highlight colour while the
								// control or its filter controls have focus, and in grey
								// otherwise.
								if (selectedContacts.Contains(contact)) {
									Brush brush;

									if (Focused || textFilter.Focused || buttonClose.Focused) {
										brush = SystemBrushes.Highlight;
									}
									else {
										brush = SystemBrushes.Control;
									}
									e.Graphics.FillRectangle(brush,
										new Rectangle(left, top,
											vScrollBar.Visible ? this.Width - vScrollBar.Width - Padding.Left - Padding.Right : this.Width - Padding.Left - Padding.Right, rowSize + rowMargin));
								}
							}

							left++;
							// One 16x16 status icon per messenger, 3 px apart. With two messengers
							// the caption starts at Padding.Left + 1 + 2 * 19.
							foreach (IContactIM i in contact.InstantMessengers) {
								Bitmap onlineStatusBitmap = OnlineStatusManager.GetOnlineStatusBitmap(i);
								e.Graphics.DrawImage(onlineStatusBitmap, new Rectangle(left, top, rowSize, rowSize));
								left += rowSize + paddingBetweenImages;
								hasOnlineContacts = true;
							}
							// Contacts without messengers get the generic contact icon, so their
							// captions line up with single-messenger rows.
							if (!hasOnlineContacts) {
								e.Graphics.DrawImage(Properties.Resources.contact.ToBitmap(),
									new Rectangle(left, top, rowSize, rowSize));
								left += rowSize + paddingBetweenImages;
							}

							Color color;
							if (selectedContacts.Contains(contact)) {
								if (Focused || textFilter.Focused || buttonClose.Focused) {
									color = SystemColors.HighlightText;
								}
								else {
									color = SystemColors.ControlText;
								}
							}
							else {
								color = SystemColors.ControlText;
							}

							// NoPrefix keeps an ampersand in a caption literal instead of turning
							// it into an underlined mnemonic.
							TextRenderer.DrawText(e.Graphics, contact.Caption, Font,
								new Rectangle(left, top, Width - left, rowSize),
								color,
								TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
						}
					}
					// Advances for skipped rows too, so row positions match those computed by
					// getContactItemByLocation and isItemVisible.
					top += (rowSize + rowMargin);
				}
			}
		}

		/// <summary>
		/// Keeps the filter panel pinned full-width along the bottom edge by hand.
		/// </summary>
		private void ControlContacts2_Resize(object sender, EventArgs e) {
			panelFilter.Left = 0;
			panelFilter.Width = this.Width;
			panelFilter.Top = this.Height - panelFilter.Height;

			// Resize can fire during InitializeComponent, before the constructor has created
			// listContacts.
			if (vScrollBar != null && listContacts != null && this.Height > 0) {
				refreshScrollbar();
				Invalidate();
			}
		}

		/// <summary>
		/// Delta is 120 per notch, so one notch up with 3 scroll lines gives 3 lines, which moves
		/// 30 pixels toward the top. The result is clamped to the reachable range. While the bar is
		/// hidden the value still changes, but painting ignores it.
		/// </summary>
		public void controlContacts_MouseWheel(object sender, MouseEventArgs e) {
			int numberOfTextLinesToMove = e.Delta * SystemInformation.MouseWheelScrollLines / 120;
			int newValue = vScrollBar.Value - numberOfTextLinesToMove * 10;

			if (newValue < vScrollBar.Minimum) {
				newValue = vScrollBar.Minimum;
			}
			else if (newValue > vScrollBar.Maximum - vScrollBar.LargeChange) {
				newValue = vScrollBar.Maximum - vScrollBar.LargeChange;
			}
			vScrollBar.Value = newValue;
			Invalidate();
		}

		private void vScrollBar_ValueChanged(object sender, EventArgs e) {
			Invalidate();
		}

		/// <summary>
		/// Uses the same row walk as painting. Row i covers y from top + 17*i through top + 17*i +
		/// 16, so there are no gaps: with no padding or scroll, y = 40 hits row 2 (34 to 50).
		/// Points below the last row return null.
		/// </summary>
		private ContactItem getContactItemByLocation(Point location) {
			int top = Padding.Top;

			if (vScrollBar.Visible) {
				top -= vScrollBar.Value;
			}

			lock (contactListLocker) {
				foreach (ContactItem contact in this.listContacts) {
					if (location.Y >= top && location.Y <= top + rowSize) {
						return contact;
					}

					top += (rowSize + rowMargin);
				}
			}
			return null;
		}

		/// <summary>
		/// Left and right buttons both change the selection, so a right-click selects before
		/// MouseUp opens the menu. Ctrl toggles the clicked row, Shift extends, and a plain click
		/// replaces the selection. In every case the clicked row becomes focused.
		/// </summary>
		private void ControlContacts2_MouseDown(object sender, MouseEventArgs e) {
			if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right) {
				ContactItem contact = getContactItemByLocation(e.Location);

				lock (contactListLocker) {
					if (contact != null) {
						// ModifierKeys is compared for equality, so holding Ctrl and Shift
						// together takes the plain-click branch.
						if (Control.ModifierKeys == Keys.Control) {
							if (!this.selectedContacts.Contains(contact)) {
								this.selectedContacts.Add(contact);
							}
							else {
								this.selectedContacts.Remove(contact);
							}
						}
						else if (Control.ModifierKeys == Keys.Shift) {
							// With an empty selection minIndex stays int.MaxValue and maxIndex
							// int.MinValue, so neither range branch runs and only the focus moves.
							int minIndex = int.MaxValue;
							int maxIndex = int.MinValue;
							int currentIndex = GetContactIndex(contact);
							
							foreach (ContactItem contact2 in this.selectedContacts) {
								minIndex = Math.Min(minIndex, GetContactIndex(contact2));
								maxIndex = Math.Max(maxIndex, GetContactIndex(contact2));
							}
							if (currentIndex < maxIndex) {
								for (int index = currentIndex; index < maxIndex; index++) {
									if (!this.selectedContacts.Contains(this.listContacts[index])) {
										this.selectedContacts.Add(this.listContacts[index]);
									}
								}
							}
							else if (currentIndex > minIndex) {
								for (int index = maxIndex; index <= currentIndex; index++) {
									if (!this.selectedContacts.Contains(this.listContacts[index])) {
										this.selectedContacts.Add(this.listContacts[index]);
									}
								}
							}
						}
						else {
							this.selectedContacts.Clear();
							if (!this.selectedContacts.Contains(contact)) {
								this.selectedContacts.Add(contact);
							}
						}
						focusedContact = contact;
						Invalidate();
					}
				}
			}
		}

		/// <summary>
		/// Whole rows that fit above the filter panel, ignoring padding. For example, a height of
		/// 300 gives 300 / 17 = 17.
		/// </summary>
		private int contactsPerPage {
			get {
				int innerHeight = panelFilter.Visible ? panelFilter.Height : 0;

				return (this.Height - innerHeight) / (rowSize + rowMargin);
			}
		}

		/// <summary>
		/// True only when the whole row lies within the list area. At height 300 with the panel
		/// hidden, top must be between 0 and 283. Returns false for contacts not in the list.
		/// </summary>
		private bool isItemVisible(ContactItem item) {
			int top = Padding.Top;
			int innerHeight;

			if (vScrollBar.Visible) {
				top -= vScrollBar.Value;
			}

			lock (contactListLocker) {
				foreach (ContactItem contact in this.listContacts) {
					if (contact == item) {
						innerHeight = panelFilter.Visible ? panelFilter.Height : 0;
						
						if (top >= 0 && top <= Height - innerHeight - rowSize - 1) {
							return true;
						}
						else {
							return false;
						}
					}

					top += (rowSize + rowMargin);
				}
			}
			return false;
		}

		/// <summary>
		/// Navigation keys are dialog keys, so they are handled here before KeyDown, and true is
		/// returned to consume them. The Shift variants extend the selection by not clearing it.
		/// The Shift state is read from ModifierKeys, so it still works when textFilter_KeyDown
		/// passes a bare key code.
		/// </summary>
		protected override bool ProcessDialogKey(Keys keyData) {
			int intermediateIndex;
			int index;
			switch (keyData) {
				case Keys.Up:
				case Keys.Up | Keys.Shift:
					if (focusedContact != null) {
						lock (contactListLocker) {
							// Starts at 1 because the first row has no row above it, so Up on the
							// first row does nothing. The Down loop likewise stops before the last
							// row.
							for (int iContact = 1; iContact < this.listContacts.Count; iContact++) {
								if (this.listContacts[iContact] == focusedContact) {
									if (Control.ModifierKeys != Keys.Shift) {
										this.selectedContacts.Clear();
									}
									focusedContact = this.listContacts[iContact - 1];
									if (!this.selectedContacts.Contains(focusedContact)) {
										this.selectedContacts.Add(focusedContact);
									}

									if (!isItemVisible(focusedContact)) {
										// Scrolls one row pitch, since the newly focused row is
										// adjacent to a visible one.
										vScrollBar.Value = Math.Max(0, vScrollBar.Value - (rowSize + rowMargin));
									}
									else {
										Invalidate();
									}
									// Leaves the for loop only; the case then returns true.
									break;
								}
							}
						}
					}
					return true;
				case Keys.Down:
				case Keys.Down | Keys.Shift:
					if (focusedContact != null) {
						lock (contactListLocker) {
							for (int iContact = 0; iContact < this.listContacts.Count - 1; iContact++) {
								if (this.listContacts[iContact] == focusedContact) {
									if (Control.ModifierKeys != Keys.Shift) {
										this.selectedContacts.Clear();
									}
									focusedContact = this.listContacts[iContact + 1];
									if (!this.selectedContacts.Contains(focusedContact)) {
										this.selectedContacts.Add(focusedContact);
									}

									if (!isItemVisible(focusedContact)) {
										vScrollBar.Value = Math.Max(0, vScrollBar.Value + (rowSize + rowMargin));
									}
									else {
										Invalidate();
									}
									break;
								}
							}
						}
					}
					return true;
				case Keys.PageUp:
				case Keys.PageUp | Keys.Shift:
					if (focusedContact != null) {
						lock (contactListLocker) {
							for (int iContact = 0; iContact < this.listContacts.Count; iContact++) {
								if (this.listContacts[iContact] == focusedContact) {
									// Moves a page minus one row. For example, focus at 20 with 17
									// rows per page moves to 3, and anything below 0 is clamped to
									// the first row.
									int iPageHomeContact = iContact - this.contactsPerPage + 1;
									if (iPageHomeContact < 0) {
										iPageHomeContact = 0;
									}

									if (Control.ModifierKeys != Keys.Shift) {
										this.selectedContacts.Clear();
									}
									else {
										// With Shift, every row from the new focus up to the old
										// focus is added, so the whole jumped-over range is
										// selected.
										for (intermediateIndex = iPageHomeContact; intermediateIndex < GetContactIndex(focusedContact); intermediateIndex++) {
											if (!this.selectedContacts.Contains(this.listContacts[intermediateIndex])) {
												this.selectedContacts.Add(this.listContacts[intermediateIndex]);
											}
										}
									}

									focusedContact = this.listContacts[iPageHomeContact];
									if (!this.selectedContacts.Contains(focusedContact)) {
										this.selectedContacts.Add(focusedContact);
									}

									if (!isItemVisible(focusedContact)) {
										vScrollBar.Value = Math.Max(0, vScrollBar.Value - (contactsPerPage - 1) * (rowSize + rowMargin));
									}
									else {
										Invalidate();
									}
									break;
								}
							}
						}
					}
					return true;
				case Keys.PageDown:
				case Keys.PageDown | Keys.Shift:
					if (focusedContact != null) {
						lock (contactListLocker) {
							for (int iContact = 0; iContact < this.listContacts.Count; iContact++) {
								if (this.listContacts[iContact] == focusedContact) {
									// Mirrors PageUp downward, clamped to the last row.
									int iPageBottomContact = iContact + contactsPerPage - 1;
									if (iPageBottomContact > this.listContacts.Count - 1) {
										iPageBottomContact = this.listContacts.Count - 1;
									}

									if (Control.ModifierKeys != Keys.Shift) {
										this.selectedContacts.Clear();
									}
									else {
										for (intermediateIndex = GetContactIndex(focusedContact); intermediateIndex < iPageBottomContact; intermediateIndex++) {
											if (!this.selectedContacts.Contains(this.listContacts[intermediateIndex])) {
												this.selectedContacts.Add(this.listContacts[intermediateIndex]);
											}
										}
									}

									focusedContact = this.listContacts[iPageBottomContact];
									if (!this.selectedContacts.Contains(focusedContact)) {
										this.selectedContacts.Add(focusedContact);
									}

									if (!isItemVisible(focusedContact)) {
										// Capped at the largest reachable scroll value, Maximum -
										// LargeChange.
										vScrollBar.Value = Math.Min(vScrollBar.Maximum - vScrollBar.LargeChange, vScrollBar.Value + (contactsPerPage - 1) * (rowSize + rowMargin));
									}
									else {
										Invalidate();
									}
									break;
								}
							}
						}
					}
					return true;
				// Jumps to the first row; with Shift, every row above the old focus is added to
				// the selection.
				case Keys.Home:
				case Keys.Home | Keys.Shift:
					if (focusedContact != null) {
						lock (contactListLocker) {
							if (this.listContacts.Count > 0) {
								index = 0;

								if (Control.ModifierKeys != Keys.Shift) {
									this.selectedContacts.Clear();
								}
								else {
									for (intermediateIndex = index; intermediateIndex < GetContactIndex(focusedContact); intermediateIndex++) {
										if (!this.selectedContacts.Contains(this.listContacts[intermediateIndex])) {
											this.selectedContacts.Add(this.listContacts[intermediateIndex]);
										}
									}
								}

								focusedContact = this.listContacts[index];
								if (!this.selectedContacts.Contains(focusedContact)) {
									this.selectedContacts.Add(focusedContact);
								}
								if (!isItemVisible(focusedContact)) {
									vScrollBar.Value = 0;
								}
								else {
									Invalidate();
								}
							}
						}
					}
					return true;
				// Jumps to the last row and, if needed, scrolls to the bottom; with Shift, the
				// rows from the old focus onward are added.
				case Keys.End:
				case Keys.End | Keys.Shift:
					if (focusedContact != null) {
						lock (contactListLocker) {
							if (this.listContacts.Count > 0) {
								intermediateIndex = this.listContacts.Count - 1;

								if (Control.ModifierKeys != Keys.Shift) {
									this.selectedContacts.Clear();
								}
								else {
									for (index = GetContactIndex(focusedContact); index < intermediateIndex; index++) {
										if (!this.selectedContacts.Contains(this.listContacts[index])) {
											this.selectedContacts.Add(this.listContacts[index]);
										}
									}
								}

								focusedContact = this.listContacts[intermediateIndex];
								if (!this.selectedContacts.Contains(focusedContact)) {
									this.selectedContacts.Add(focusedContact);
								}
								if (!isItemVisible(focusedContact)) {
									vScrollBar.Value = vScrollBar.Maximum - vScrollBar.LargeChange;
								}
								else {
									Invalidate();
								}
							}
						}
					}
					return true;
				// Closes the filter panel and reloads the unfiltered list, even if the panel is
				// already hidden.
				case Keys.Escape:
					closeFilterPanel();
					return true;
				default:
					return base.ProcessDialogKey(keyData);
			}
		}

		/// <summary>
		/// Delete asks to delete, Ctrl+A selects every row, Enter sends mail only when DoSendMail
		/// is set, and the Menu key or Shift+F10 opens the context menu beside the focused row.
		/// </summary>
		private void ControlContacts2_KeyDown(object sender, KeyEventArgs e) {
			if (e.KeyCode == Keys.Delete) {
				DeleteContact();
			}			
			else if (e.KeyCode == Keys.A && e.Control) {
				lock (contactListLocker) {
					foreach (ContactItem contact in this.listContacts) {
						if (!this.selectedContacts.Contains(contact)) {
							this.selectedContacts.Add(contact);
						}
					}
					Invalidate();
				}
			}
			else if (e.KeyCode == Keys.Enter) {
				lock (contactListLocker) {
					if (doSendMail) {
						this.SendMail();
					}
				}
			}
			else if (e.KeyCode == Keys.Apps || (e.Shift && e.KeyCode == Keys.F10)) {
				if (focusedContact != null) {
					// The row's y position is clamped into the control. For example, index 30 with
					// scroll 0 gives 510, which is past a height of 300, so the menu opens at 284.
					int top = Padding.Top + GetContactIndex(focusedContact) * (rowSize + rowMargin) - vScrollBar.Value;

					if (top < 0) {
						top = 0;
					}
					if (top > Height) {
						top = this.Height - rowSize;
					}

					// Opens the menu horizontally at 70% of the control width.
					menuContext.Show(this, new Point((int)(this.Width * 0.7), top));
				}
			}
		}

		/// <summary>
		/// Matches by ToString text rather than by reference, so a different instance with the same
		/// text counts as present.
		/// </summary>
		private bool isContactItemInContactList(ContactItem a) {
			lock (contactListLocker) {
				foreach (ContactItem item in this.listContacts) {
					if (item.ToString() == a.ToString()) {
						return true;
					}
				}
			}
			return false;
		}

		private void menuItem_Context_Open_Click(object sender, EventArgs e) {
			ShowContactProperties();
		}

		private void menuItem_Context_SendMail_Click(object sender, EventArgs e) {
			SendMail();
		}

		private void menuItem_Context_NewContact_Click(object sender, EventArgs e) {
			// The form is given the current folder to create the contact in.
			formContact f = new formContact(folder);

			f.Show();
		}

		/// <summary>
		/// Addresses the selection when there is one, otherwise the focused contact, and does
		/// nothing when neither exists. Contacts without a primary address are skipped, and the
		/// trailing separator is cut, so "a@x;b@y;" becomes "a@x;b@y".
		/// </summary>
		private void SendMail() {
			if (selectedContacts.Count > 0) {
				StringBuilder sb = new StringBuilder();

				foreach (ContactItem c in selectedContacts) {
					if (c.PrimaryEmail != null) {
						sb.AppendFormat("{0};", c.PrimaryEmail.Email.ToString());
					}
				}

				string contacts = sb.Length > 0 ? sb.ToString(0, sb.Length - 1) : string.Empty;
				formSendMail f = formSendMail.CreateNew(contacts);

				f.Show();
			}
			else if (focusedContact != null) {
				string contact = focusedContact.PrimaryEmail != null ? focusedContact.PrimaryEmail.Email.ToString() : string.Empty;
				formSendMail f = formSendMail.CreateNew(contact);

				f.Show();
			}
		}

		private void menuItem_Context_CommunicationHistory_Click(object sender, EventArgs e) {

			if (focusedContact != null) {
				ContactItem contact = focusedContact;
				formCommunicationHistory f = new formCommunicationHistory(contact);

				// Owned by the parent form.
				f.Show(this.ParentForm);
			}
		}

		private void menuItem_Context_AttachmentHistory_Click(object sender, EventArgs e) {
			if (focusedContact != null) {
				ContactItem contact = focusedContact;

				// Attachment history needs a non-empty primary address; otherwise an error box is
				// shown instead.
				if (contact.PrimaryEmail != null && contact.PrimaryEmail.Email.Address != null && contact.PrimaryEmail.Email.Address != string.Empty) {
					formAttachmentHistory f = new formAttachmentHistory(contact);

					f.Show(this.ParentForm);
				}
				else {
					MessageBox.Show(Controls_base.CannotShowAttachmentHistoryBecausePrimaryEmailAddressIsNotSet, Controls_base.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		/// <summary>
		/// Runs only while a contact is focused, but deletes the selection. The confirmation names
		/// the contact when exactly one is selected and otherwise shows the count.
		/// </summary>
		private void DeleteContact() {
			if (focusedContact != null) {
				string message;
				string caption;

				if (selectedContacts.Count == 1) {
					message = string.Format(Controls_base.AreYouSureYouWantToDeleteContact, selectedContacts[0].Name.DisplayName);
					caption = Controls_base.DeleteContact;
				}
				else {
					message = string.Format(Controls_base.AreYouSureYouWantToDeleteContacts, selectedContacts.Count);
					caption = Controls_base.DeleteContactS;
				}

				if (MessageBox.Show(message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
					int focusedIndex;
					lock (contactListLocker) {
						if (selectedContacts.Count == 1) {
							ContactItem selectedContact = selectedContacts[0];
							// The index is read before removal. Afterwards the contact at that
							// index in listContacts becomes focused, or the one before it when the
							// index is past the end. For example, deleting the last of 5 rows
							// (index 4) focuses index 3 once the list holds 4 entries.
							focusedIndex = GetContactIndex(selectedContact);
							
							folder.Items.Remove(selectedContact);
							if (listContacts.Count > 0) {
								if (focusedIndex < this.listContacts.Count) {
									focusedContact = this.listContacts[focusedIndex];
								}
								else {
									focusedContact = this.listContacts[focusedIndex - 1];
								}
							}
							else {
								focusedContact = null;
							}
						}
						else {
							// A copy is passed, so the list given to the folder stays fixed even
							// if selectedContacts changes while items are removed.
							this.folder.Items.RemoveRange(new List<ContactItem>(selectedContacts));
							focusedContact = null;
						}
					}
					
					Invalidate();
				}
			}
		}

		/// <summary>
		/// The clicked menu item's Tag holds the messenger. A messenger bound to an account starts
		/// the chat on that account. Otherwise the first local IM account is used, because the
		/// inner loop finds the tagged messenger on the first pass of the outer loop; with no local
		/// IM accounts, or if the tagged messenger is not among the contact's, nothing happens.
		/// </summary>
		private void menuItem_Context_SendIMChatMessage_Click(object sender, EventArgs e) {
			ContactItem contact = focusedContact;
			IContactIM im = (IContactIM)((ToolStripMenuItem)sender).Tag;

			if (im.BoundAccount != null) {
				IMManager.Instance.StartChat(im.BoundAccount, im);
			}
			else {
				if (contact.InstantMessengers.Count > 0) {
					foreach (IIMAccount account in AccountManager.Instance.LocalIMAccounts) {
						foreach (IContactIM im2 in contact.InstantMessengers) {
							if (im2 == (IContactIM)((ToolStripMenuItem)sender).Tag) {
								IMManager.Instance.StartChat(account, im2);
								return;
							}
						}
					}
				}
			}
		}

		private void menuItem_Context_DeleteContact_Click(object sender, EventArgs e) {
			DeleteContact();
		}

		/// <summary>
		/// Only the focused contact's first address is used, because the loop always breaks after
		/// one pass. An empty street falls back to the first line of the address text; otherwise
		/// the street number is appended. An empty country falls back to the current region's
		/// English name.
		/// </summary>
		private void menuItem_Context_FindAddressInGoogleMaps_Click(object sender, EventArgs e) {
			if (focusedContact != null && focusedContact.Addresses.Count > 0) {
				foreach (ContactAddress contactAddress in focusedContact.Addresses) {
					string street = contactAddress.Street;
					if (street == string.Empty) {
						string[] temp = contactAddress.ToString().Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
						if (temp.Length > 0) {
							street = temp[0];
						}
					}
					else {
						string streetNumber = contactAddress.StreetNumber;
						if (streetNumber != string.Empty) {
							street = street + " " + streetNumber;
						}
					}
					string country = contactAddress.Country;

					if (country == string.Empty) {
						country = RegionInfo.CurrentRegion.EnglishName;
					}
					if (street != string.Empty) {
						try {
							// Street and country are URL-encoded and joined by an encoded comma
							// and space. Process.Start opens the link with the system's default
							// handler, and any failure is ignored.
							string url = string.Format("http://maps.google.com/maps?f=q&hl=en&q={0}%2C%20{1}", HttpUtility.UrlEncode(street), HttpUtility.UrlEncode(country));
							Process.Start(url);
						}
						catch { }
					}
					break;
				}
			}
		}

		/// <summary>
		/// Calls the first Skype messenger of the focused contact, if there is one.
		/// </summary>
		private void menuItem_Context_MakeASkypeCall_Click(object sender, EventArgs e) {
			if (focusedContact != null) {
				ContactItem contact = focusedContact;
				foreach (IContactIM im in contact.InstantMessengers) {
					if (im.IMType == IMType.Skype) {
						SkypeListener.Instance.StartCall(im.Uin);
						break;
					}
				}
			}
		}

		private void menuItem_Context_SendSkypeChatMessage_Click(object sender, EventArgs e) {
			SkypeListener.Instance.OpenChatWindow(((IContactIM)((ToolStripMenuItem)sender).Tag).Uin);
		}

		/// <summary>
		/// Enables the contact actions only when the right-click hit a row. A click on empty space
		/// also clears the focus and the selection. New contact and sorting stay available either
		/// way.
		/// </summary>
		private void ControlContacts2_MouseUp(object sender, MouseEventArgs e) {
			if (e.Button == MouseButtons.Right) {
				ContactItem item = getContactItemByLocation(e.Location);

				if (item != null) {
					this.menuItem_Context_Open.Enabled = true;
					this.menuItem_Context_SendMail.Enabled = true;
					this.menuItem_Context_DeleteContact.Enabled = true;
					this.menuItem_Context_AttachmentHistory.Enabled = true;
					this.menuItem_Context_CommunicationHistory.Enabled = true;
					this.menuItem_Context_DeleteContact.Enabled = true;
					this.menuItem_Context_FindAddressInGoogleMaps.Enabled = true;
				}
				else {
					this.menuItem_Context_Open.Enabled = false;
					this.menuItem_Context_SendMail.Enabled = false;
					this.menuItem_Context_DeleteContact.Enabled = false;
					this.menuItem_Context_AttachmentHistory.Enabled = false;
					this.menuItem_Context_CommunicationHistory.Enabled = false;
					this.menuItem_Context_DeleteContact.Enabled = false;
					this.menuItem_Context_FindAddressInGoogleMaps.Enabled = false;
					focusedContact = null;
					selectedContacts.Clear();
					Invalidate();
				}
				
				// Opens at the cursor position.
				menuContext.Show(this, new Point(e.X, e.Y));
			}
		}

		private void ControlContacts2_DoubleClick(object sender, EventArgs e) {
			// DoubleClick carries no position, so the cursor's current position is converted to
			// client coordinates.
			ContactItem item = getContactItemByLocation(this.PointToClient(Control.MousePosition));

			if (item != null) {
				focusedContact = item;
				Invalidate();

				// SendMail prefers the selection over the focused contact; the preceding MouseDown
				// has usually already selected the clicked row.
				if (doSendMail) {
					SendMail();
				}

				if (this.ContactDoubleClicked != null) {
					this.ContactDoubleClicked(this.focusedContact);
				}
			}
		}

		public void ShowContactProperties() {
			if (focusedContact != null) {
				ContactItem contact = focusedContact;
				formContact f = new formContact(contact);

				f.Show();
			}
		}

		/// <summary>
		/// Rebuilds the messenger part of the menu on every opening. Items added last time are
		/// removed, the sort check marks are synced, and new items are inserted at index 8, just
		/// after the separator that follows Delete and before the sort submenu.
		/// </summary>
		private void menuContext_Opening(object sender, CancelEventArgs e) {
			List<ToolStripItem> removeThis = new List<ToolStripItem>();
			
			foreach (ToolStripItem item in this.menuContext.Items) {
				if (item.Tag != null) {
					// && binds tighter than ||, so this matches menu items tagged with a
					// messenger, or any item tagged "im_separator". Only top-level items are
					// examined; submenu children go with their parent.
					if (item is ToolStripMenuItem && item.Tag is IContactIM || (	item.Tag is string && (string)item.Tag == "im_separator")	) {
						removeThis.Add(item);
					}
				}
			}
			foreach (ToolStripItem item in removeThis) {
				this.menuContext.Items.Remove(item);
			}

			if (sortByOnlineStatus) {
				this.menuItem_Context_SortContacts_Alphabetically.Checked = false;
				this.menuItem_Context_SortContacts_ByOnlineStatus.Checked = true;
			}
			else {
				this.menuItem_Context_SortContacts_Alphabetically.Checked = true;
				this.menuItem_Context_SortContacts_ByOnlineStatus.Checked = false;
			}

			if (focusedContact != null) {
				ContactItem contact = focusedContact;
				bool isNonSkypeContact = false;
				bool isSkypeContact = false;

				foreach (IContactIM im in contact.InstantMessengers) {
					// A Skype messenger counts as Skype only when the interop setting (default
					// true) is on and Skype is installed; otherwise it counts as non-Skype.
					if (im.IMType == IMType.Skype && Settings.Settings.Instance.GetBoolValue("UseSkypeInterop", true) && SkypeListener.Instance.SkypeInstalled) {
						isSkypeContact = true;
					}
					else {
						isNonSkypeContact = true;
					}
				}

				int pos = 8;

				// There are three layouts. With only Skype messengers, chat and call items for the
				// first one are placed at the top level. With exactly one non-Skype messenger, its
				// chat, profile and authorization items are placed at the top level. Otherwise
				// each messenger gets its own submenu.
				if (isSkypeContact && !isNonSkypeContact) {
					foreach (IContactIM im in contact.InstantMessengers) {
						if (im.IMType == IMType.Skype) {
							this.addSkypeMenuItems(im, this.menuContext.Items, ref pos);
							ToolStripSeparator separator = new ToolStripSeparator();
							separator.Tag = "im_separator";
							this.menuContext.Items.Insert(pos, separator);
							break;
						}
					}
				}
				else if ((!isSkypeContact && isNonSkypeContact) && contact.InstantMessengers.Count == 1) {
					foreach (IContactIM im in contact.InstantMessengers) {
						ToolStripMenuItem mi = new ToolStripMenuItem(string.Format(Controls_base.SendChatMessage, Common.IMTypeToString(im.IMType)));
						mi.Tag = im;
						mi.Image = OnlineStatusManager.GetOnlineStatusBitmap(im);
						mi.Click += new EventHandler(this.menuItem_Context_SendIMChatMessage_Click);
						this.menuContext.Items.Insert(pos, mi);
						pos++;

						mi = new ToolStripMenuItem(Controls_base.ShowUserProfile);
						mi.Tag = im;
						mi.Image = OnlineStatusManager.GetOnlineStatusBitmap(im);
						mi.Click += new EventHandler(this.menuItem_Context_ShowProfile_Click);
						this.menuContext.Items.Insert(pos, mi);
						pos++;

						// This item has no Click handler; it only parents the request, grant and
						// remove authorization items.
						mi = new ToolStripMenuItem(Controls_base.Authorization);
						mi.Tag = im;
						mi.Image = OnlineStatusManager.GetOnlineStatusBitmap(im);
						this.menuContext.Items.Insert(pos, mi);
						pos++;

						ToolStripMenuItem mi2 = new ToolStripMenuItem(Controls_base.RequestAuthorization);
						mi2.Tag = im;
						mi2.Click += new EventHandler(this.menuItem_Context_RequestAuthorization_Click);
						mi.DropDownItems.Add(mi2);
						mi2 = new ToolStripMenuItem(Controls_base.GrantAuthorization);
						mi2.Tag = im;
						mi2.Click += new EventHandler(this.menuItem_Context_GrantAuthorization_Click);
						mi.DropDownItems.Add(mi2);
						mi2 = new ToolStripMenuItem(Controls_base.RemoveAuthorization);
						mi2.Tag = im;
						mi2.Click += new EventHandler(this.menuItem_Context_RemoveAuthorization_Click);
						mi.DropDownItems.Add(mi2);
						ToolStripSeparator separator = new ToolStripSeparator();
						separator.Tag = "im_separator";
						this.menuContext.Items.Insert(pos, separator);
						
						break;
					}
				}
				else if (isNonSkypeContact) {
					// A Skype-type messenger reaching this branch still gets Skype chat and call
					// items in its submenu.
					foreach (IContactIM im in contact.InstantMessengers) {
						ToolStripMenuItem mi = new ToolStripMenuItem(Common.IMTypeToString(im.IMType));
						mi.Tag = im;
						mi.Image = OnlineStatusManager.GetOnlineStatusBitmap(im);
						this.menuContext.Items.Insert(pos, mi);
						pos++;

						if (im.IMType == IMType.Skype) {
							// Starting at 0 means neither Skype entry gets a status image inside
							// the submenu. At the top level, position 8 gives both entries one.
							int skypePosition = 0;
							this.addSkypeMenuItems(im, mi.DropDownItems, ref skypePosition);
						}
						else {
							ToolStripMenuItem mi3 = new ToolStripMenuItem(string.Format(Controls_base.SendChatMessage, Common.IMTypeToString(im.IMType)));
							mi3.Tag = im;
							mi3.Click += new EventHandler(this.menuItem_Context_SendIMChatMessage_Click);
							mi.DropDownItems.Add(mi3);

							mi3 = new ToolStripMenuItem(Controls_base.ShowUserProfile);
							mi3.Tag = im;
							mi3.Click += new EventHandler(this.menuItem_Context_ShowProfile_Click);
							mi.DropDownItems.Add(mi3);

							mi3 = new ToolStripMenuItem(Controls_base.Authorization);
							mi3.Tag = im;
							mi.DropDownItems.Add(mi3);

							ToolStripMenuItem mi4 = new ToolStripMenuItem(Controls_base.RequestAuthorization);
							mi4.Tag = im;
							mi4.Click += new EventHandler(this.menuItem_Context_RequestAuthorization_Click);
							mi3.DropDownItems.Add(mi4);
							mi4 = new ToolStripMenuItem(Controls_base.GrantAuthorization);
							mi4.Tag = im;
							mi4.Click += new EventHandler(this.menuItem_Context_GrantAuthorization_Click);
							mi3.DropDownItems.Add(mi4);
							mi4 = new ToolStripMenuItem(Controls_base.RemoveAuthorization);
							mi4.Tag = im;
							mi4.Click += new EventHandler(this.menuItem_Context_RemoveAuthorization_Click);
							mi3.DropDownItems.Add(mi4);
						}
					}
					ToolStripSeparator separator = new ToolStripSeparator();
					separator.Tag = "im_separator";
					this.menuContext.Items.Insert(pos, separator);
					pos++;
				}
			}
		}

		/// <summary>
		/// Inserts the chat and call items at position and advances it by two, so the caller
		/// continues after them. A messenger that is not Skype adds nothing.
		/// </summary>
		private void addSkypeMenuItems(IContactIM im, ToolStripItemCollection items, ref int position) {
			if (im.IMType == IMType.Skype) {
				ToolStripMenuItem mi = new ToolStripMenuItem(Controls_base.SendSkypeChatMessage);
				if (position > 0) {
					mi.Image = OnlineStatusManager.GetOnlineStatusBitmap(im);
				}
				mi.Tag = im;
				mi.Click += new EventHandler(this.menuItem_Context_SendSkypeChatMessage_Click);
				items.Insert(position, mi);
				position++;

				mi = new ToolStripMenuItem(Controls_base.MakeASkypeCall);
				if (position > 1) {
					mi.Image = OnlineStatusManager.GetOnlineStatusBitmap(im);
				}
				mi.Tag = im;
				mi.Click += new EventHandler(this.menuItem_Context_MakeASkypeCall_Click);
				items.Insert(position, mi);
				position++;
			}
		}

		/// <summary>
		/// These handlers pass the messenger stored in the clicked item's Tag to IMManager.
		/// </summary>
		private void menuItem_Context_ShowProfile_Click(object sender, EventArgs e) {
			IMManager.Instance.ShowProfile((IContactIM)((ToolStripMenuItem)sender).Tag);
		}

		private void menuItem_Context_RequestAuthorization_Click(object sender, EventArgs e) {
			IMManager.Instance.RequestAuthorization((IContactIM)((ToolStripMenuItem)sender).Tag);
		}

		private void menuItem_Context_GrantAuthorization_Click(object sender, EventArgs e) {
			IMManager.Instance.GrantAuthorization((IContactIM)((ToolStripMenuItem)sender).Tag);
		}

		private void menuItem_Context_RemoveAuthorization_Click(object sender, EventArgs e) {
			IMManager.Instance.RemoveAuthorization((IContactIM)((ToolStripMenuItem)sender).Tag);
		}

		/// <summary>
		/// Goes through the property, so the choice is persisted and the list re-sorted.
		/// </summary>
		private void menuItem_Context_SortContacts_Alphabetically_Click(object sender, EventArgs e) {
			this.SortByOnlineStatus = false;
		}

		private void menuItem_Context_SortContacts_ByOnlineStatus_Click(object sender, EventArgs e) {
			this.SortByOnlineStatus = true;
		}

		/// <summary>
		/// Runs on the UI thread, so Refresh finishes synchronously and the list is already
		/// filtered before focus is restored below. A non-empty text becomes a BooleanQuery of
		/// StartsWith matches on name and address fields; empty text reloads the whole folder.
		/// </summary>
		private void textFilter_TextChanged(object sender, EventArgs e) {
			this.filterString = this.textFilter.Text;
			this.lastKeyPressed = DateTime.Now;
			// Keeps the focus from before the refresh; the local name shadows the field.
			ContactItem focusedContact = this.focusedContact;

			if (!string.IsNullOrEmpty(filterString)) {
				BooleanQuery filterQuery = new BooleanQuery(false,
					new FieldQuery("firstName", filterString, FieldQuery.QueryMatchType.StartsWith),
					new FieldQuery("lastName", filterString, FieldQuery.QueryMatchType.StartsWith),
					new FieldQuery("displayName", filterString, FieldQuery.QueryMatchType.StartsWith),
					new FieldQuery("fileAs", filterString, FieldQuery.QueryMatchType.StartsWith),
					new FieldQuery("address", filterString, FieldQuery.QueryMatchType.StartsWith),
					new FieldQuery("addressDisplayName", filterString, FieldQuery.QueryMatchType.StartsWith));
				QueryDefinition query = new QueryDefinition(filterQuery);

				Refresh(query);
			}
			else {
				Refresh();
			}

			lock(contactListLocker) {
				this.selectedContacts.Clear();

				bool found = false;
				if (focusedContact != null) {
					foreach (ContactItem contact in listContacts) {
						// Matched by ToString text, because the filtered folder may hold different
						// instances for the same contacts. Without a match, the first row is
						// focused, or nothing when the list is empty.
						if (contact.ToString() == focusedContact.ToString()) {
							this.focusedContact = contact;
							found = true;

							if (!this.selectedContacts.Contains(contact)) {
								this.selectedContacts.Add(contact);
							}
							break;
						}
					}
				}

				if (!found && this.listContacts.Count > 0) {
					this.focusedContact = this.listContacts[0];
					if (!this.selectedContacts.Contains(this.listContacts[0])) {
						this.selectedContacts.Add(this.listContacts[0]);
					}
				}
				else if (!found) {
					this.focusedContact = null;
				}
				refreshScrollbar();

				if (this.focusedContact != null && !isItemVisible(this.focusedContact)) {
					// Scrolls the focused row to the top when it is off screen. For example, index
					// 40 with no padding gives 680, capped at Maximum - LargeChange.
					vScrollBar.Value = Math.Min(vScrollBar.Maximum - vScrollBar.LargeChange, this.Padding.Top + GetContactIndex(this.focusedContact) * (rowSize + rowMargin));
				}
				Invalidate();
			}
		}

		/// <summary>
		/// Only the first letter or digit while the panel is hidden opens it. Later keys go
		/// straight to the text box, which then holds the focus.
		/// </summary>
		private void ControlContacts2_KeyPress(object sender, KeyPressEventArgs e) {
			if (char.IsLetterOrDigit(e.KeyChar)) {
				if (!panelFilter.Visible) {
					panelFilter.Visible = true;
					filterString = string.Empty;
					filterString += e.KeyChar;
					// Setting Text raises textFilter_TextChanged, which applies the one-character
					// filter at once.
					textFilter.Text = filterString;
					ActiveControl = textFilter;
					textFilter.SelectionStart = textFilter.Text.Length;
					// The now-visible panel reduces the list area, so the scroll range is
					// recalculated.
					refreshScrollbar();
				}
			}
		}

		private void buttonClose_Click(object sender, EventArgs e) {
			closeFilterPanel();
		}

		/// <summary>
		/// Reloads the unfiltered list and restores the previous focus by ToString, or else the
		/// first row. The panel is hidden before the scrollbar is recalculated so that the freed
		/// space is counted. Clearing ActiveControl takes focus off the text box.
		/// </summary>
		private void closeFilterPanel() {
			SuspendLayout();
			ContactItem oldFocusedContact = this.focusedContact;
			filterString = string.Empty;
			Refresh(null);

			lock (contactListLocker) {
				this.selectedContacts.Clear();

				bool found = false;
				if (oldFocusedContact != null) {
					lock (contactListLocker) {
						foreach (ContactItem contact in listContacts) {
							if (contact.ToString() == oldFocusedContact.ToString()) {
								this.focusedContact = contact;
								found = true;

								if (!this.selectedContacts.Contains(contact)) {
									this.selectedContacts.Add(contact);
								}
								break;
							}
						}
					}
				}

				if (!found && this.listContacts.Count > 0) {
					this.focusedContact = this.listContacts[0];
					if (!this.selectedContacts.Contains(this.listContacts[0])) {
						this.selectedContacts.Add(this.listContacts[0]);
					}
				}
				else if (!found) {
					this.focusedContact = null;
				}

				panelFilter.Visible = false;
				refreshScrollbar();
				ResumeLayout();
				ActiveControl = null;
				Invalidate();
			}
		}

		/// <summary>
		/// Navigation keys are forwarded so the list can be browsed while typing, and Handled stops
		/// the text box from also moving its caret. Return goes to the list's KeyDown handler,
		/// which sends mail when DoSendMail is set.
		/// </summary>
		private void textFilter_KeyDown(object sender, KeyEventArgs e) {
			if (	e.KeyCode == Keys.PageDown ||
						e.KeyCode == Keys.PageUp ||
						e.KeyCode == Keys.Home ||
						e.KeyCode == Keys.End ||
						e.KeyCode == Keys.Up ||
						e.KeyCode == Keys.Down) {
				ProcessDialogKey(e.KeyCode);
				e.Handled = true;
			}
			else if (e.KeyCode == Keys.Return) {
				this.ControlContacts2_KeyDown(sender, e);
			}
		}

		/// <summary>
		/// In online mode, a higher status priority sorts first: priorities 3 and 1 give 1 - 3 =
		/// -2, so the first contact comes first. Equal priorities, and alphabetical mode, fall back
		/// to a culture-sensitive caption comparison.
		/// </summary>
		private class ContactsComparer : IComparer<ContactItem> {
			private bool sortByOnlineStatus;

			public ContactsComparer(bool sortbyonlinestatus) {
				sortByOnlineStatus = sortbyonlinestatus;
			}

			public int Compare(ContactItem x, ContactItem y) {
				if (sortByOnlineStatus) {
					int xPriority = Common.GetOnlineStatusPriority(x.HighestIMOnlineStatus);
					int yPriority = Common.GetOnlineStatusPriority(y.HighestIMOnlineStatus);

					if (xPriority != yPriority) {
						return yPriority - xPriority;
					}
				}

				return string.Compare(x.Caption, y.Caption);
			}
		}

		/// <summary>
		/// Selection colours depend on whether the control has focus, so focus changes repaint it.
		/// </summary>
		private void ControlContacts2_Leave(object sender, EventArgs e) {
			this.Invalidate();
		}

		private void ControlContacts2_Enter(object sender, EventArgs e) {
			this.Invalidate();
		}

		/// <summary>
		/// Repaints on parent activation changes so the selection colours are redrawn.
		/// </summary>
		private void ParentForm_Deactivate(object sender, EventArgs e) {
			if (this.Visible) {
				this.Invalidate();
			}
		}

		private void ParentForm_Activated(object sender, EventArgs e) {
			if (this.Visible) {
				this.Invalidate();
			}
		}

		/// <summary>
		/// ParentForm is null when the control is not hosted on a form, and then no activation
		/// handlers are attached.
		/// </summary>
		private void ControlContacts2_Load(object sender, EventArgs e) {
			if (ParentForm != null) {
				this.ParentForm.Activated += new EventHandler(this.ParentForm_Activated);
				this.ParentForm.Deactivate += new EventHandler(this.ParentForm_Deactivate);
			}
		}

		private ToolStripSeparator toolStripSeparator2;
		private ToolStripSeparator toolStripSeparator1;
		private Label labelFilter;
		private Button buttonClose;
		private TextBox textFilter;
		private TableLayoutPanel panelFilter;
	}
}
