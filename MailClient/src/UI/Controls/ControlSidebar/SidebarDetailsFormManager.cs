/*
 * Shows a hover details popup beside a data grid in a sidebar box. When the cursor moves onto a
 * new row item, SettingValue is raised and may cancel or substitute the value. The popup is then
 * created or reused and placed left of the row, kept inside the screen's working area, and a 500
 * ms timer shows it owned by the parent form. Leaving the grid or popup, a drag entering, and
 * resizing or deactivating the parent form all hide it. The manager subclasses the parent form's
 * window through NativeWindow to see its messages, and re-hooks when the box moves to another
 * form.
 */
using System;
using MailClient.UI.Controls.ControlDataGrid;
using System.Windows.Forms;
using System.Drawing;
using MailClient.UI.Forms.SidebarForms;
using WinApi;

namespace MailClient.UI.Controls.ControlSidebar {
	public class SidebarDetailsFormManager<FormType, DataType>
 :NativeWindow, IDisposable
  where FormType : FormSidebarDetails, new()
  where DataType : class	{
		#region Declartarions X User32

		/// <summary>
		/// Win32 message numbers compared in WndProc.
		/// </summary>
		const int WM_CONTEXTMENU = 0x007b;
		const int WM_ACTIVATEAPP = 0x001C;
		const int WM_NCACTIVATE = 0x0086;
		const int WM_ACTIVATE = 6;

		#endregion

		#region private fields

		ControlDataGrid.ControlDataGrid dataGrid;
		FormType detailsForm;
		/// <summary>
		/// Item under the cursor at the last mouse move, or null. It is compared with Equals to
		/// detect a change of row.
		/// </summary>
		DataType mouseOverItem;
		System.Windows.Forms.Timer timerDetailsShow = new System.Windows.Forms.Timer();
		bool mouseOverDataGrid;
		ControlSidebarBox sidebarBox;
		/// <summary>
		/// Screen position computed by prepareDetailsForm. The timer tick reapplies it just before
		/// Show.
		/// </summary>
		Point detailsFormLocation;
		/// <summary>
		/// VerticalOffset of the popup when created. prepareDetailsForm adjusts from this base and
		/// restores it.
		/// </summary>
		int detailsFormOriginalVerticalOffset;
		Form parentForm;
		/// <summary>
		/// These delegates are kept in fields so the same instances can be removed from an old
		/// parent form.
		/// </summary>
		EventHandler parentDeativate;
		EventHandler parentResize;

		#endregion

		#region Properties
		public FormType SidebarDetailsForm {
			get {return detailsForm;}
		}
		#endregion

		#region Events

		#region DetailsVisibleChanged

		EventHandler<SidebarDetailsVisibleChangeEventArgs> detailsVisibleChanged;

		public event EventHandler<SidebarDetailsVisibleChangeEventArgs> DetailsVisibleChanged
		{
			add {detailsVisibleChanged += value;}
			remove {detailsVisibleChanged -= value;}
		}

		protected virtual void OnDetailsVisibleChanged( SidebarDetailsVisibleChangeEventArgs e )
		{
			if (detailsVisibleChanged != null)
				detailsVisibleChanged( this, e );
		}

		#endregion

		#region DetailsVisibleChanging

		EventHandler<SidebarDetailsVisibleChangeEventArgs> detailsVisibleChanging;

		public event EventHandler<SidebarDetailsVisibleChangeEventArgs> DetailsVisibleChanging
		{
			add {detailsVisibleChanging += value;}
			remove {detailsVisibleChanging -= value;}
		}

		protected virtual void OnDetailsVisibleChanging( SidebarDetailsVisibleChangeEventArgs e )
		{
			if (detailsVisibleChanging != null)
				detailsVisibleChanging( this, e );
		}

		#endregion

		#region SettingValue

		EventHandler<SettingDetailsFormValueEventArgs<DataType>> settingValue;

		public event EventHandler<SettingDetailsFormValueEventArgs<DataType>> SettingValue
		{
			add {settingValue += value;}
			remove {settingValue -= value;}
		}

		protected virtual void OnSettingDetailsFormValue( SettingDetailsFormValueEventArgs<DataType> e )
		{
			if (settingValue != null)
				settingValue( this, e );
		}

		#endregion

		#endregion

		#region Constructors

		public SidebarDetailsFormManager( ControlDataGrid.ControlDataGrid dataGrid, ControlSidebarBox sidebarBox ) {
			this.dataGrid = dataGrid;
			this.dataGrid.MouseMove += dataGrid_MouseMove;
			this.dataGrid.MouseEnter += dataGrid_MouseEnter;
			this.dataGrid.MouseLeave += dataGrid_MouseLeave;
			this.dataGrid.Leave += dataGrid_Leave;
			this.dataGrid.MouseWheel += dataGrid_MouseWheel;
			this.dataGrid.DragEnter += dataGrid_DragEnter;
			sidebarBox.MouseLeaveToAnotherWindow += sidebarBox_MouseLeaveToAnotherWindow;

			timerDetailsShow.Enabled = false;
			timerDetailsShow.Interval = 500;
			this.timerDetailsShow.Tick += new System.EventHandler( this.timerDetailsShow_Tick );
			this.sidebarBox = sidebarBox;
			this.sidebarBox.ParentChanged += sidebarBox_ParentChanged;

			// The parent window is hooked now only if the box is created and already on a form;
			// otherwise hooking waits for sidebarBox_ParentChanged.
			parentForm = sidebarBox.FindForm( );
			parentDeativate = new EventHandler( parentForm_Deactivate );
			parentResize = new EventHandler( parentForm_Resize );

			if (sidebarBox.Created && parentForm != null) {
				AssignHandle( parentForm.Handle );
				parentForm.Resize += parentResize;
				parentForm.Deactivate += parentDeativate;
			}
		}

		#endregion

		#region WndProc

		protected override void WndProc(ref System.Windows.Forms.Message m) {
			// The message reaches the form first. While the popup is visible: a context menu hides
			// it. A title-bar deactivation (WParam 0) is answered by sending WM_NCACTIVATE with 1,
			// so the parent keeps drawing as active. The application losing activation hides the
			// popup and posts the deactivation.
			base.WndProc(ref m);

			if (detailsForm != null && detailsForm.Visible) {
				if (m.Msg == WM_CONTEXTMENU) {
					detailsForm.Hide();
				} else if (m.Msg == WM_NCACTIVATE && m.WParam.ToInt32() == 0) {
					Win32.SendMessage(this.Handle, WM_NCACTIVATE, 1, IntPtr.Zero);
				} else if (m.Msg == WM_ACTIVATEAPP && m.WParam.ToInt32() == 0) {
					detailsForm.Hide();
					Win32.PostMessage(this.Handle, WM_NCACTIVATE, 0, IntPtr.Zero);
				}
			}
		}

		#endregion

		#region Dispose implementation

		/// <summary>
		/// Disposes the popup and timer, then stops subclassing the parent window.
		/// </summary>
		public void Dispose( ) {
			if (detailsForm != null) {
				detailsForm.Dispose( );
			}

			if (timerDetailsShow != null) {
				timerDetailsShow.Dispose( );
				timerDetailsShow = null;
			}

			ReleaseHandle( );
		}

		#endregion

		/// <summary>
		/// Runs when the box is reparented. It unhooks the old form's handlers and, if the box now
		/// sits on a form, moves the subclass to that form's handle.
		/// </summary>
		private void sidebarBox_ParentChanged( object sender , EventArgs e ) {
			Form newForm = sidebarBox.FindForm( );

			if (parentForm == newForm) {
				return;
			}

			if (parentForm != null) {
				parentForm.Deactivate -= parentDeativate;
				parentForm.Resize -= parentResize;
			}

			parentForm = newForm;

			if (sidebarBox.Parent != null && parentForm != null) {
				if (this.Handle != IntPtr.Zero) {
					this.ReleaseHandle( );
				}

				AssignHandle( parentForm.Handle );
				parentForm.Deactivate += parentDeativate;
				parentForm.Resize += parentResize;
			}
		}

		#region parentForm_Events

		private void parentForm_Resize( object sender , EventArgs e ) {
			if (detailsForm != null) {
				detailsForm.Hide( );
			}
		}

		private void parentForm_Deactivate( object sender , EventArgs e ) {
			// DoEvents processes pending messages first. The popup is then hidden only if the
			// active form is the one containing the grid.
			if (Form.ActiveForm != null) {
				Application.DoEvents( );

				if (Form.ActiveForm == dataGrid.FindForm( ) && detailsForm != null) {
					detailsForm.Hide( );
				}
			}
		}

		#endregion
		#region Public methods

		/// <summary>
		/// Re-reads the item under the current mouse position and, if it differs from the last one,
		/// refreshes the popup's value and position. It neither starts the timer nor shows the
		/// form.
		/// </summary>
		public void Update( )
		{
			DataType mouseOverItem = dataGrid.GetItem( dataGrid.PointToClient( Control.MousePosition ) ) as DataType;
			if (mouseOverItem != null) {
				if (!mouseOverItem.Equals( this.mouseOverItem ) || this.mouseOverItem == null ) {
					this.mouseOverItem = mouseOverItem;
					prepareDetailsForm( mouseOverItem );
				}
			}
		}

		#endregion

		#region Timer alert handler

		void timerDetailsShow_Tick( object sender, EventArgs e ) {
			// Stopping first makes each timer start lead to at most one Show.
			timerDetailsShow.Stop( );

			// Nothing is shown if the cursor has left the grid or no item is under it.
			if (this.mouseOverItem == null || !this.mouseOverDataGrid) {
				return;
			}

			// FormHidden clears detailsForm, so a hidden popup is rebuilt for the item now under
			// the cursor. A cancelled SettingValue aborts the show.
			if (detailsForm == null) {
				Point p = dataGrid.PointToClient( Control.MousePosition );
				if (!prepareDetailsForm( dataGrid.GetItem( p ) as DataType )) {
					return;
				}
			}

			detailsForm.Location = detailsFormLocation;
			detailsForm.Show( parentForm );
		}

		#endregion

		#region MouseLeave for dataGrid

		void dataGrid_MouseWheel( object sender, MouseEventArgs e ) {
		}

		void dataGrid_Leave( object sender, EventArgs e ) {
			tryHideDetailsForm( );
		}

		void dataGrid_MouseLeave( object sender, EventArgs e ) {
			mouseOverItem = null;
			mouseOverDataGrid = false;
			tryHideDetailsForm( );
		}

		void dataGrid_MouseEnter( object sender, EventArgs e ) {
			mouseOverDataGrid = true;
		}

		void dataGrid_DragEnter( object sender , DragEventArgs e ) {
			if (detailsForm != null && detailsForm.Visible) {
				detailsForm.Hide( );
			}
		}

		#endregion

		#region MouseMove in dataGrid handler

		void dataGrid_MouseMove( object sender, MouseEventArgs e ) {
			// Only a change of item refreshes the popup and restarts the timer, so moves within
			// one row do nothing. Moving over empty space hides a visible popup.
			DataType item = dataGrid.GetItem( e.Location ) as DataType;
			DataType tmpItem = this.mouseOverItem;
			this.mouseOverItem = item;

			if (item != null) {
				if (!item.Equals( tmpItem ) || tmpItem == null) {
					this.timerDetailsShow.Stop( );

					if (prepareDetailsForm( item )) {
						// If the popup is already visible, the new value and position apply at
						// once. Otherwise the 500 ms delay starts.
						if (!detailsForm.Visible) {
							this.timerDetailsShow.Start( );
						}
					}
				}
			}
			else {
				if (detailsForm != null && detailsForm.Visible) {
					detailsForm.Hide( );
				}
			}
		}

		#endregion
		#region Private methods

		/// <summary>
		/// Returns false when a SettingValue handler cancels. A handler may also replace the value
		/// given to the form.
		/// </summary>
		bool prepareDetailsForm( DataType item ) {
			SettingDetailsFormValueEventArgs<DataType> eventArgs = new SettingDetailsFormValueEventArgs<DataType>( item );
			OnSettingDetailsFormValue( eventArgs );

			if (eventArgs.Cancel) {
				return false;
			}

			object value = eventArgs.NewValueSet ? eventArgs.NewValue : item;

			// A form is created only when none exists or the last one was disposed; its show and
			// hide events are wired and its initial VerticalOffset is recorded.
			if ( detailsForm == null || detailsForm.IsDisposed) {
				detailsForm = new FormType( );
				detailsForm.Visible = false;

				detailsForm.FormHidden += formDetails_FormHidden;
				detailsForm.FormHiding += formDetails_FormHiding;
				detailsForm.FormShowing += formDetails_FormShowing;
				detailsForm.FormShown += formDetails_FormShown;
				detailsForm.MouseLeave += formDetails_MouseLeave;

				detailsFormOriginalVerticalOffset = detailsForm.VerticalOffset;
			}

			detailsForm.Value = value;
			Point p = dataGrid.PointToClient( Control.MousePosition );
			// With the anchor shown, for example, VerticalOffset 20, anchor height 10 and row
			// height 18 give 20 - 5 + 9 = 24.
			int anchorOffset = detailsForm.AnchorVisible ?
				detailsFormOriginalVerticalOffset - detailsForm.AnchorSize.Height / 2 + dataGrid.CurrentRowHeight / 2 : 0;

			// Finds the row top from the cursor. With VerticalOffset 0 and row height 20, cursor Y
			// 57 gives 57 % 20 = 17, so the row top is 40.
			int headerHeight = dataGrid.VerticalOffset > 0 ? dataGrid.CurrentRowHeight - dataGrid.VerticalOffset : 0;
			int itemTopVerticallOffset = p.Y - headerHeight > 0 ?
				( p.Y - headerHeight ) % dataGrid.CurrentRowHeight : p.Y;
			Point coord = dataGrid.PointToScreen( new Point( -detailsForm.Width, p.Y - itemTopVerticallOffset + anchorOffset ) );

			// A positive value is how far the popup would run past the bottom, or above the top,
			// of the working area. The popup is shifted back by that much, and when the anchor is
			// visible, VerticalOffset changes by the same amount from its original.
			int verticalScreenOffset = ( coord.Y + detailsForm.Height ) -
				Screen.FromControl( dataGrid ).WorkingArea.Bottom;

			int verticalPositiveScreenOffset = Screen.FromControl( dataGrid ).WorkingArea.Top - coord.Y;

			if (verticalScreenOffset > 0) {
				if (detailsForm.AnchorVisible) {
					detailsForm.VerticalOffset = detailsFormOriginalVerticalOffset - verticalScreenOffset;
				}
				coord.Y -= verticalScreenOffset;
			}
			else if (verticalPositiveScreenOffset > 0) {
				if (detailsForm.AnchorVisible) {
					detailsForm.VerticalOffset = detailsFormOriginalVerticalOffset + verticalPositiveScreenOffset;
				}
				coord.Y += verticalPositiveScreenOffset;
			}
			else {
				// With no overflow, the original offset is restored, undoing an earlier
				// adjustment.
				detailsForm.VerticalOffset = detailsFormOriginalVerticalOffset;
			}


			detailsForm.Location = coord;
			detailsFormLocation = coord;
			return true;
		}

		void formDetails_MouseLeave( object sender, EventArgs e ) {
			tryHideDetailsForm( );
		}

		/// <summary>
		/// Clearing detailsForm makes the next prepareDetailsForm create a new form. All four
		/// handlers skip their work while the form or box is disposed or disposing.
		/// </summary>
		void formDetails_FormHidden( object sender, EventArgs e ) {
			if (!detailsForm.IsDisposed &&
				!detailsForm.Disposing &&
				!sidebarBox.IsDisposed &&
				!sidebarBox.Disposing) {
				OnDetailsVisibleChanged( new SidebarDetailsVisibleChangeEventArgs( SidebarDetailsVisibleChangeEventArgs.DetailsVisibleChange.DetailsHide ) );
				detailsForm = null;
			}
		}

		/// <summary>
		/// Showing and hiding also set sidebarBox.IsActive before the Changing events are raised.
		/// </summary>
		void formDetails_FormHiding( object sender, EventArgs e ) {
			if (!detailsForm.IsDisposed &&
				!detailsForm.Disposing &&
				!sidebarBox.IsDisposed &&
				!sidebarBox.Disposing) {
				sidebarBox.IsActive = false;
				OnDetailsVisibleChanging( new SidebarDetailsVisibleChangeEventArgs( SidebarDetailsVisibleChangeEventArgs.DetailsVisibleChange.DetailsHide ) );
			}
		}

		void formDetails_FormShown( object sender, EventArgs e ) {
			if (!detailsForm.IsDisposed &&
				!detailsForm.Disposing &&
				!sidebarBox.IsDisposed &&
				!sidebarBox.Disposing) {
				OnDetailsVisibleChanged( new SidebarDetailsVisibleChangeEventArgs( SidebarDetailsVisibleChangeEventArgs.DetailsVisibleChange.DetailsShow ) );
			}
		}

		void formDetails_FormShowing( object sender, EventArgs e ) {
			if (!detailsForm.IsDisposed &&
				!detailsForm.Disposing &&
				!sidebarBox.IsDisposed &&
				!sidebarBox.Disposing) {
				sidebarBox.IsActive = true;
				OnDetailsVisibleChanging( new SidebarDetailsVisibleChangeEventArgs( SidebarDetailsVisibleChangeEventArgs.DetailsVisibleChange.DetailsShow ) );
			}
		}

		void sidebarBox_MouseLeaveToAnotherWindow( object sender, EventArgs e ) {
			if (detailsForm != null) {
				detailsForm.Hide( );
			}
		}

		/// <summary>
		/// Any pending show is cancelled first. The popup is hidden only when the cursor is outside
		/// both the grid's client area (less the scroll bar width plus one pixel) and the popup, so
		/// moving from the grid onto the popup keeps it open.
		/// </summary>
		void tryHideDetailsForm( ) {
			if (this.timerDetailsShow.Enabled)
				timerDetailsShow.Stop( );

			Point p = Control.MousePosition;

			if (dataGrid.IsDisposed ||
				detailsForm == null ||
				detailsForm.IsDisposed ||
				dataGrid.ParentForm == null) {
				return;
			}

			Point pDataGridCursorPoint = dataGrid.PointToClient( p );
			Rectangle dataGridClientRectangle = dataGrid.ClientRectangle;

			dataGridClientRectangle.Width -= SystemInformation.VerticalScrollBarWidth + 1;

			if (detailsForm.Visible && !dataGridClientRectangle.Contains( pDataGridCursorPoint )) {
				if (!detailsForm.Bounds.Contains( p )) {
					detailsForm.Hide( );
				}
			}
		}

		#endregion
	}
}
