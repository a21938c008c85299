/*
 * Shows, in a data grid, the attachments exchanged with the sidebar's current contact or mail
 * address, with a direction arrow, a file-type icon, the file name and the date. A contact change
 * calls ShowAttachmentHistory, which hands loading to the attachmentHistory component. Its
 * ListEmpty, ListUpdated and ListComplete events are posted to the control's thread and switch
 * between the waiting control and the grid. The incoming and outgoing toggles and the text filter
 * all go through filter(), which pushes a flag set and a text filter into that component; the
 * toggle states are kept in settings. Rows are acted on through the context menu, Enter,
 * double-click and drag, and the row layout changes when the width crosses 230 pixels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using MailClient.Collections;
using MailClient.Mail;
using MailClient.Storage.Application.Contact;
using MailClient.UI.Controls.ControlDataGrid;
using MailClient.UI.Controls.ControlSidebar;
using MailClient.UI.Forms;
using MailClient.UI.Forms.SidebarForms;
using MailClient.UI.History;
using MailClient.UI.Mail;
using MailClient.Contact;
using MailClient.UI.DragDropData;

namespace MailClient.UI.Controls.ControlSidebar
{
	public partial class ControlSidebarBoxAttachmentHistory : ControlSidebarBox
	{
		/// <summary>
		/// Width threshold in pixels. At or below it, the Resize handler wraps rows onto two lines
		/// and RefreshMultilineContentPosition uses the compact positions.
		/// </summary>
		private const int MULTILINEWIDTH = 230;
		protected SidebarBoxHeaderIconInfo filterIcon;
		/// <summary>
		/// Lock object, taken only around filter() in the filter text handler.
		/// </summary>
		private object listLocker;

		/// <summary>
		/// Shows the details form for grid rows. It is fed through the SettingValue handler and
		/// released in Dispose.
		/// </summary>
		private SidebarDetailsFormManager<FormSidebarAttachmentDetails, AttachmentHistoryItem> attachmentDetailsManager;

		/// <summary>
		/// Maps attachment file names to icons stored in imageListIcons; CellNeedImage uses the
		/// index it returns.
		/// </summary>
		private readonly IconListManager iconListManager;

		/// <summary>
		/// The resizable area is the grid's own bounds, so the filter and toolbar are not counted.
		/// </summary>
		public override Rectangle ResizeRectangle
		{
			get
			{
				return new Rectangle(controlDataGrid.Location, controlDataGrid.Size);
			}
		}

		public ControlSidebarBoxAttachmentHistory()
		{
			// Must run first, because every following line uses controls it creates.
			InitializeComponent();

			// show / hide BUTTONS
			toolStripLookButtonShowIncoming
				.IsChecked = Settings.Settings.Instance.GetBoolValue("SidebarAttachmentHistoryShowIncoming", true);
			// Both toggles default to checked, and they are restored before filter() at the end,
			// so the first TypeFilter matches the saved state.
			toolStripLookButtonShowOutgoing
				.IsChecked = Settings.Settings.Instance.GetBoolValue("SidebarAttachmentHistoryShowOutgoing", true);
			// Header icon with a localized tooltip, two images and a click callback that shows or
			// hides the filter.
			filterIcon = new SidebarBoxHeaderIconInfo(
				Resources.UI.Controls.ControlSidebar_base.Filter,
				global::MailClient.Properties.Resources.zoom_icon,
				global::MailClient.Properties.Resources.zoom_icon,
				new HeaderIconClickAction(filterIconClick)
			);
			icons.Add(filterIcon);

			// Adds the columns in the order direction, icon, filename, date.
			// RefreshMultilineContentPosition relies on exactly these four indexes.
			defineGridViewColumns();

			// create locker object that locks critical sections of the code
			listLocker = new object();

			// set up details form manager
			attachmentDetailsManager = new SidebarDetailsFormManager<FormSidebarAttachmentDetails, AttachmentHistoryItem>(
				controlDataGrid, this
			);
			attachmentDetailsManager.DetailsVisibleChanging += attachmentDetailsManager_DetailsVisibleChanging;
			attachmentDetailsManager.SettingValue += attachmentDetailsManager_SettingValue;

			// Small icons fill imageListIcons, which the icon column reads by index.
			iconListManager = new IconListManager(imageListIcons, IconReader.IconSize.Small);

			// Applies the restored toggles and the empty filter text to the history component.
			filter();
		}

		public override ResizeInfo GetResizeInfo(ResizeInfo maxPixelsToResize)
		{
			// The offered maximum is ignored; the answer comes from the grid's own state.
			return ResizeInfo.FromDatagrid(controlDataGrid);
		}

		public override void PerformResize(ResizeInfo info)
		{
			// Scrolls the grid content by the negated top resize, so growing the top by 10 pixels
			// scrolls by -10.
			controlDataGrid.ScrollContent(-info.TopPixelsResized);
		}

		protected override void OnCultureChanged(EventArgs e)
		{
			base.OnCultureChanged(e);

			// The tooltip was copied as a string at construction, so it must be set again from the
			// resources for the new culture.
			filterIcon.ToolTipText = Resources.UI.Controls.ControlSidebar_base.Filter;
		}

		protected override void SidebarContactChanged(ContactChangedEventArgs e)
		{
			// A known contact is preferred; a bare mail address is used when there is no contact
			// entry.
			if (e.Contact != null)
				ShowAttachmentHistory(e.Contact);
			else
				ShowAttachmentHistory(e.MailAddress);
		}

		// collumns of the contact data grid view
		private void defineGridViewColumns()
		{
			/* first collumn: type of sent/received email */
			DataGridColumn direction = new DataGridColumn("Direction", 20);
			// The fixed width of 25 takes the place of the width 20 given to the constructor.
			direction.UseFixedWidth = true;
			direction.FixedWidth = 25;

			//		add binding images
			Dictionary<object, Bitmap> directionBinding = new Dictionary<object, Bitmap>
				{
					{HistoryItemDirection.Incoming, Properties.Resources.arrow_incoming},
					{HistoryItemDirection.Outgoing, Properties.Resources.arrow_outgoing}
				};
			// Images are chosen by the HistoryItemDirection value of each row's Direction
			// property.
			direction.SetBindingImage("Direction", directionBinding);
			controlDataGrid.Columns.Add(direction);

			/* second collumn: file type */
			DataGridColumn icon = new DataGridColumn("Icon", 32);
			// This column has no Binding; its image comes from the CellNeedImage handler through
			// the icon list.
			icon.UseBindingImages = true;
			icon.UseFixedWidth = true;
			icon.FixedWidth = 32;
			controlDataGrid.Columns.Add(icon);

			/* third column: file name */
			DataGridColumn filename = new DataGridColumn("filename", 150);
			filename.Binding = "Filename";
			controlDataGrid.Columns.Add(filename);

			/* fourth collumn: email date */
			DataGridColumn date = new DataGridColumn("date", 70);
			date.Binding = "Date";
			controlDataGrid.Columns.Add(date);

			// Replaces the fixed grey from the designer with a mix of the window and light control
			// system colors, so it follows the theme.
			controlDataGrid.OddItemBackColor = ColorMixer.Mix(SystemColors.Window, SystemColors.ControlLight, 0.75f);
		}

		private void filterIconClick(SidebarBoxHeaderIconInfo info)
		{
			// The filter's visibility follows the icon's selected state, and the filter takes
			// focus only when shown.
			controlFilter.Visible = info.IsSelected;

			if (controlFilter.Visible)
				controlFilter.Focus();
		}

		private void controlFilter_CloseNeeded(object sender, EventArgs e)
		{
			// The filter and its header icon are reset together so they stay in step.
			controlFilter.Visible = false;
			filterIcon.IsSelected = false;

			Invalidate();
		}

		private void controlDataGrid_KeyPress(object sender, KeyPressEventArgs e)
		{
			// A letter or digit typed into the grid starts filtering. It replaces any existing
			// filter text with that one character and opens the filter as if the icon were
			// clicked.
			if(char.IsLetterOrDigit(e.KeyChar))
			{
				controlFilter.FilterText = e.KeyChar.ToString();

				filterIcon.IsSelected = true;
				filterIconClick(filterIcon);

				Invalidate();
			}
		}

		/// <summary>
		/// Intentionally empty: the grid keeps its contents.
		/// </summary>
		public void Clear()
		{
		}

		#region Attachment history

		public void ShowAttachmentHistory(ContactItem contact)
		{
			// Loading happens in the history component; the results arrive through the ListEmpty,
			// ListUpdated and ListComplete handlers.
			attachmentHistory.GetHistoryFor(contact);
		}

		public void ShowAttachmentHistory(MailAddress mailaddress)
		{
			attachmentHistory.GetHistoryFor(mailaddress);
		}

		public void RefreshAttachmentHistory()
		{
			attachmentHistory.Refresh();
		}

		private void attachmentHistory_ListEmpty(object sender, EventArgs e)
		{
			// These handlers touch controls, so the work is posted to the control's thread through
			// Marshaling.SafeBeginInvoke.
			Marshaling.SafeBeginInvoke(this,
				new MethodInvoker(
					delegate
					{
						// With an empty list, the waiting control takes the grid's place.
						controlDataGrid.Visible = false;
						controlWaiting.Visible = true;

						//clear data
						if (controlDataGrid.DataSource != null && controlDataGrid.DataSource.Count > 0)
						{
							// Only swapped when the grid still has rows; the new empty list leaves
							// it with zero rows.
							controlDataGrid.BeginUpdate();
							controlDataGrid.SetDataSource(new BindableList<AttachmentHistoryItem>());
							controlDataGrid.EndUpdate();
						}

						// clear icons
						iconListManager.ClearLists();
					}
				)
			);
		}

		private void attachmentHistory_ListUpdated(object sender, EventArgs e)
		{
			Marshaling.SafeBeginInvoke(this,
				new MethodInvoker(
					delegate
					{
						// Locks on the grid itself while the data source is swapped.
						lock (controlDataGrid)
						{
							// take new items and focussed item
							BindableList<AttachmentHistoryItem> list = attachmentHistory.Items;
							controlDataGrid.BeginUpdate();
							// The focused item is saved before SetDataSource and restored after,
							// so focus survives the list swap when the item is still present.
							object focussed = controlDataGrid.FocusedItem;

							// update collection
							controlDataGrid.SetDataSource(list);

							// reset focus
							controlDataGrid.FocusedItem = focussed;
							// After the update, the last row is scrolled into view; with 12 items
							// that is index 11.
							controlDataGrid.EndUpdate();

							// make sure the latest item is visible
							if (list.Count > 0)
								controlDataGrid.EnsureVisible(list.Count - 1);
						}

						// The grid is shown once it holds the new list.
						controlDataGrid.Visible = true;
						controlWaiting.Visible = false;
					}
				)
			);
		}

		private void attachmentHistory_ListComplete(object sender, EventArgs e)
		{
			Marshaling.SafeBeginInvoke(this,
				new MethodInvoker(
					delegate
					{
						// Shows the grid even if no ListUpdated came before completion.
						controlDataGrid.Visible = true;
						controlWaiting.Visible = false;
					}
				)
			);
		}

		#endregion Attachment history

		protected void filter()
		{
			// Flags combine per unchecked toggle. Incoming unchecked alone gives Incoming; both
			// unchecked give Incoming | Outgoing.
			AttachmentHistoryFilterOut filterOut = AttachmentHistoryFilterOut.Nothing;

			if (!toolStripLookButtonShowIncoming.IsChecked)
				filterOut |= AttachmentHistoryFilterOut.Incoming;
			if (!toolStripLookButtonShowOutgoing.IsChecked)
				filterOut |= AttachmentHistoryFilterOut.Outgoing;

			attachmentHistory.TypeFilter = filterOut;
			attachmentHistory.TextFilter = controlFilter.FilterText;
		}

		// handle double click and enter key presses
		private void controlDataGrid_CellDoubleClicked(object sender, DataGridCellClickedEventArgs e)
		{
			// Every bound object is cast to AttachmentHistoryItem.
			Attachment attachment = ((AttachmentHistoryItem)e.BoundObject).Attachment;

			if(attachment != null)
				CommonOperations.OpenOrSaveAttachment(ParentForm, attachment);
		}

		// filter text changed
		private void controlFilter_FilterTextChanged(object sender, EventArgs e)
		{
			// Filter text changes call filter() under listLocker.
			lock (listLocker)
			{
			    filter();
			}
		}

		// context menu - open -------------
		private void menuItem_Context_Open_Click(object sender, System.EventArgs e)
		{
			// open the focused row when one item is selected or the focused row is not selected
			if(controlDataGrid.SelectedItemsCount == 1
				|| (!controlDataGrid.IsFocusedItemSelected))
			{
				// FocusedItem may be null here when no row has focus.
				Attachment attachment = controlDataGrid.FocusedItem != null ? ((AttachmentHistoryItem)controlDataGrid.FocusedItem).Attachment : null;

				// Acts on the focused row when exactly one row is selected or the focused row is
				// not selected. With three selected and focus on an unselected row, only the
				// focused row opens.
				if (attachment != null)
					CommonOperations.OpenAttachment(attachment);
			}
			// on multiple
			else if(controlDataGrid.SelectedItemsCount > 1)
			{
				// Reached only with more than one selection that includes the focused row; every
				// selected attachment is opened.
				foreach (AttachmentHistoryItem item in controlDataGrid.SelectedItems)
					CommonOperations.OpenAttachment(item.Attachment);
			}
		}

		// context menu - save -------------
		private void menuItem_Context_Save_Click(object sender, System.EventArgs e)
		{
			// Same rule as Open: a single selection, or focus on an unselected row, saves only the
			// focused attachment.
			if(controlDataGrid.SelectedItemsCount == 1
				|| (!controlDataGrid.IsFocusedItemSelected))
			{
				// when we have only one
				Attachment attachment = controlDataGrid.FocusedItem != null ? ((AttachmentHistoryItem)controlDataGrid.FocusedItem).Attachment : null;
				if(attachment != null)
					CommonOperations.SaveAttachment(ParentForm, attachment);
			}
			else if(controlDataGrid.SelectedItemsCount > 1)
			{
				// Multiple attachments are passed to SaveAttachments in one call.
				List<Attachment> attachmentArray = new List<Attachment>();
				
				foreach (AttachmentHistoryItem item in controlDataGrid.SelectedItems)
					attachmentArray.Add(item.Attachment);

				if(attachmentArray.Count > 0)
					CommonOperations.SaveAttachments(ParentForm, attachmentArray);
			}
		}

		private void menuItem_Context_SelectAll_Click(object sender, System.EventArgs e)
		{
			controlDataGrid.SelectAll();
		}

		private void controlDataGrid_KeyDown(object sender, KeyEventArgs e)
		{
			// Enter mirrors a double-click on the focused row.
			if(e.KeyCode == Keys.Return)
			{
				if(controlDataGrid.FocusedItem != null)
				{
					Attachment attachment = ((AttachmentHistoryItem)controlDataGrid.FocusedItem).Attachment;
					
					if(attachment != null)
						CommonOperations.OpenOrSaveAttachment(ParentForm, attachment);
				}
			}
			else if(e.KeyCode == Keys.A && e.Control)
			{
				// Ctrl+A does the same as the Select All menu item.
				controlDataGrid.SelectAll();
			}
		}

		#region MULTILINE
		// set multiline position
		private void controlDataGrid_RefreshMultilineContentPosition(object sender, DataGridRefreshMultilineContentPositionsEventArgs e)
		{
			// Runs only with the four columns from defineGridViewColumns: 0 direction, 1 icon, 2
			// filename, 3 date.
			if (controlDataGrid.Columns.Count == 4)
			{
				DataGridColumn dataGridMultiLineHelper = controlDataGrid.Columns[0];
				DataGridColumn dataGridMultiLineReceiver = controlDataGrid.Columns[1];
				DataGridColumn dataGridMultiLineDate = controlDataGrid.Columns[2];
				DataGridColumn dataGridMultiLineContent = controlDataGrid.Columns[3];

				// Narrow widths get the compact positions, which pair with the two-line setting
				// from the Resize handler.
				if (Width <= MULTILINEWIDTH)
				{
					dataGridMultiLineHelper.MultiLineContentPosition
						= new DataGridMultiLineContentPosition(0, 0, 20, new Padding(6, 1, 5, 0), true, SystemColors.ControlText, TextFormatFlags.Right);
					dataGridMultiLineReceiver.MultiLineContentPosition
						= new DataGridMultiLineContentPosition(0, 1, 20, new Padding(3, 1, 3, 0), false, SystemColors.ControlText, TextFormatFlags.Default);
					dataGridMultiLineDate.MultiLineContentPosition
						= new DataGridMultiLineContentPosition(0, 2, 0, new Padding(0, 3, 0, 0), false, SystemColors.ControlText, TextFormatFlags.Default);
					dataGridMultiLineContent.MultiLineContentPosition
						= new DataGridMultiLineContentPosition(1, 0, 0, new Padding(23, 0, 0, 0), true, SystemColors.ControlDark, TextFormatFlags.Default);
					return;
				}
				// Wide layout: the four positions are rebuilt with larger top padding, and column
				// 3 is placed after column 2.
				dataGridMultiLineHelper.MultiLineContentPosition
					= new DataGridMultiLineContentPosition(0, 0, 20, new Padding(6, 3, 5, 0), true, SystemColors.ControlText, TextFormatFlags.Right);
				dataGridMultiLineReceiver.MultiLineContentPosition
					= new DataGridMultiLineContentPosition(0, 1, 20, new Padding(3, 3, 3, 0), false, SystemColors.ControlText, TextFormatFlags.Default);
				dataGridMultiLineContent.MultiLineContentPosition
					= new DataGridMultiLineContentPosition(0, 2, 0, new Padding(3, 5, 0, 0), true, SystemColors.ControlDark, TextFormatFlags.Right);
				dataGridMultiLineDate.MultiLineContentPosition
					= new DataGridMultiLineContentPosition(0, 3, 0, new Padding(0, 5, 0, 0), false, SystemColors.ControlText, TextFormatFlags.Default);
			}
		}
		#endregion MULTILINE

		#region Attachment details form
		private void attachmentDetailsManager_SettingValue(object sender, SettingDetailsFormValueEventArgs<AttachmentHistoryItem> e)
		{
			// The details form gets the row's attachment; a missing row or attachment cancels the
			// update.
			if(e.Value != null && e.Value.Attachment != null)
				e.NewValue = e.Value.Attachment;
			else
				e.Cancel = true;
		}

		private void attachmentDetailsManager_DetailsVisibleChanging(object sender, SidebarDetailsVisibleChangeEventArgs e)
		{
			// When the details form hides while the mouse is outside this box, MouseLeave is
			// raised so leave handling still runs.
			if (e.Change == SidebarDetailsVisibleChangeEventArgs.DetailsVisibleChange.DetailsHide)
			{
				if (!ClientRectangle.Contains(PointToClient(Control.MousePosition)))
					OnMouseLeave(EventArgs.Empty);
			}
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);

			// Scrolling changes which row is under the mouse, so the details form is updated.
			attachmentDetailsManager.Update();
		}
		#endregion Attachment details form

		// ------------------------ TOOLBAR EVENTS ------------------------
		private void toolStripLookButtonShowIncoming_ButtonClicked(object sender, EventArgs e)
		{
			// Saves the new state and filters again with it.
			Settings.Settings.Instance.SetBoolValue("SidebarAttachmentHistoryShowIncoming"
				, toolStripLookButtonShowIncoming.IsChecked);
			filter();
		}

		private void toolStripLookButtonShowOutgoing_ButtonClicked(object sender, EventArgs e)
		{
			Settings.Settings.Instance.SetBoolValue("SidebarAttachmentHistoryShowOutgoing"
				, toolStripLookButtonShowOutgoing.IsChecked);
			filter();
		}

		// ------------------------ FORM WIDE EVENTS ------------------------

		private void controlDataGrid_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			// hack to get full information
			if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right || e.KeyCode == Keys.Up
				|| e.KeyCode == Keys.Down || e.KeyCode == Keys.Next || e.KeyCode == Keys.Prior
				|| e.KeyCode == Keys.Home || e.KeyCode == Keys.End)
			{
				// Navigation keys are not marked as input keys; the method returns early and
				// leaves them to the default handling.
				e.IsInputKey = false;
				return;
			}

			// context menu check
			// we have a match so let the context menu strip handle it
			foreach (ToolStripItem item in contextMenuStrip.Items)
			{
				// A key that equals a menu item's shortcut is left to the context menu strip.
				if (item is ToolStripMenuItem && ((ToolStripMenuItem)item).ShortcutKeys == e.KeyData)
				{
					e.IsInputKey = false;
					return;
				}
			}

			// by default treat the key as an input key
			e.IsInputKey = true;
		}

		// drag the selected attachments
		private void controlDataGrid_ItemDrag(object sender, DataGridItemDragEventArgs e)
		{
			// get attachments
			List<Attachment> attachmentList = new List<Attachment>();
			// Drags the whole selection, not only the row under the mouse.
			foreach (AttachmentHistoryItem item in controlDataGrid.SelectedItems)
				attachmentList.Add(item.Attachment);

			if (attachmentList.Count > 0)
			{
				MailAttachmentDataObject dataObject = new MailAttachmentDataObject(attachmentList);
				// The list is also stored on the data object as a read-only collection.
				dataObject.SetData(attachmentList.AsReadOnly());

				DoDragDrop(dataObject, DragDropEffects.All);
			}
		}

		// fill images from file
		private void controlDataGrid_CellNeedImage(object sender, DataGridCellNeedValueEventArgs e)
		{
			// Adds the icon for this file name if needed and returns its index in imageListIcons.
			int index = iconListManager.AddNonexistingFileIcon(((AttachmentHistoryItem)e.BoundObject).Filename);
			e.Value = imageListIcons.Images[index];
		}

		private void ControlSidebarBoxAttachmentHistory_Resize(object sender, EventArgs e)
		{
			// Switches only when the width crosses the threshold; the line-count check keeps
			// repeated Resize events from reapplying it. At width 200 with one line it becomes
			// margin 0 and two lines; at 260 with two lines it returns to margin 3 and one line.
			if (Width <= MULTILINEWIDTH && controlDataGrid.MultilineMaxNumberOfLines == 1)
			{
				controlDataGrid.MultilineVerticalMargin = 0;
				controlDataGrid.MultilineMaxNumberOfLines = 2;
			}
			else if (Width > MULTILINEWIDTH && controlDataGrid.MultilineMaxNumberOfLines == 2)
			{
				controlDataGrid.MultilineVerticalMargin = 3;
				controlDataGrid.MultilineMaxNumberOfLines = 1;
			}
		}

		private void menuItem_Context_OpenMessage_Click(object sender, EventArgs e)
		{
			// Opens the mail that the focused row came from, and only when that row has an
			// attachment.
			if (controlDataGrid.FocusedItem != null)
			{
				Attachment attachment = ((AttachmentHistoryItem)controlDataGrid.FocusedItem).Attachment;
				if (attachment != null)
					formMail.ShowMailForm(((AttachmentHistoryItem)controlDataGrid.FocusedItem).Mail);
			}
		}
	}
}
