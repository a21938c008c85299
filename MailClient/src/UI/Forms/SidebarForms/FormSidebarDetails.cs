using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using MailClient.UI.Themes;
using MailClient.Utils;

namespace MailClient.UI.Forms.SidebarForms
{
	public partial class FormSidebarDetails : ThemeForm
	{
		#region POINT struct
		/// <summary>
		/// Sequential layout so it can be passed by value to WindowFromPoint; the implicit
		/// conversions let a Point be passed directly.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct POINT
		{
			public int X;
			public int Y;

			public POINT(int x, int y)
			{
				X = x;
				Y = y;
			}

			public static implicit operator Point(POINT p)
			{
				return new Point(p.X, p.Y);
			}

			public static implicit operator POINT(Point p)
			{
				return new POINT(p.X, p.Y);
			}
		}
		#endregion

		// Win32 API functions
		private static IntPtr WindowFromPoint(POINT Point) => WinApi.Win32.WindowFromPoint(Point);

		private static IntPtr GetWindow(IntPtr hWnd, uint uCmd) => WinApi.Win32.GetWindow(hWnd, uCmd);

		private static bool ShowWindow(IntPtr hWnd, int nCmdShow) => WinApi.Win32.ShowWindow(hWnd, nCmdShow);

		private static bool SetWindowPos(int hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags) => WinApi.Win32.SetWindowPos(new IntPtr(hWnd), hWndInsertAfter, X, Y, cx, cy, uFlags);

		private const int SW_SHOWNOACTIVATE = 4;
		private const uint SWP_NOACTIVATE = 0x0010;
		private const uint GW_HWNDPREV = 3;
		private const int WM_ACTIVATE = 6;

		private GraphicsPath borderPath;
		private Pen borderPen;

		/// <summary>
		/// showing and hiding mark fade-in and fade-out; both are false when the form is fully
		/// shown or fully hidden.
		/// </summary>
		private bool showing;
		private Timer timerFade;
		private bool hiding;

		/// <summary>
		/// Negated when the region is built: -20 places the anchor 20 pixels below the top.
		/// </summary>
		private int verticalOffset = -20;
		private Size anchorSize = new Size(10, 20);
		private Padding clientPadding = new Padding(5, 5, 5, 5);

		private object value;
		private bool anchorVisible;

		protected Font boldFont;
		private EventHandler controlLeave;
		private MouseMoveMessageFilter mouseMoveFilter;

		#region Properties
		/// <summary>
		/// Gets or sets the value associated with this form
		/// </summary>
		public virtual object Value
		{
			get { return value; }
			set { this.value = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the anchor shape is visible at the right side of the form
		/// </summary>
		public bool AnchorVisible
		{
			get { return anchorVisible; }
			set
			{
				if (anchorVisible != value) {
					this.anchorVisible = value;
					setPadding();
					setRegion();
				}
			}
		}

		/// <summary>
		/// Gets or sets the vertical offset of the anchor, in pixels. The anchor starts
		/// at the negated value below the top of the client area, e.g. -20 places it
		/// 20 pixels below the top
		/// </summary>
		public int VerticalOffset
		{
			get { return verticalOffset; }
			set
			{
				if (verticalOffset != value) {
					verticalOffset = value;
					setRegion();
				}
			}
		}

		/// <summary>
		/// Gets or sets the size of the anchor shape, in pixels
		/// </summary>
		public Size AnchorSize
		{
			get { return anchorSize; }
			set
			{
				anchorSize = value;
				setPadding();
				setRegion();
			}
		}

		/// <summary>
		/// Gets the paddings of the form surface
		/// </summary>
		public new Padding Padding
		{
			// Derived by setPadding from ClientPadding plus the anchor width, so it is read-only
			// here.
			get { return base.Padding; }
		}

		/// <summary>
		/// Gets or sets the paddings inside the client rectangle
		/// </summary>
		public Padding ClientPadding
		{
			get { return clientPadding; }
			set
			{
				clientPadding = value;
				setPadding();
			}
		}

		/// <summary>
		/// Gets the rectangle that represents the client area of the form
		/// </summary>
		public new Rectangle ClientRectangle
		{
			get
			{
				// Excludes the anchor strip on the right while the anchor is visible.
				Rectangle rect = base.ClientRectangle;
				if (anchorVisible)
					rect.Width = rect.Width - AnchorSize.Width;
				return rect;
			}
		}

		/// <summary>
		/// Gets or sets the size of inner area of the form, %i.e. the anchor is not taken in account
		/// </summary>
		public new Size ClientSize
		{
			get { return ClientRectangle.Size; }
			set
			{
				// The form is made wider by the anchor width, e.g. 200 becomes 210 with the
				// default 10-pixel anchor.
				Size = new Size(value.Width + anchorSize.Width, value.Height);
				setRegion();
			}
		}

		#region Overrides
		protected override bool ShowWithoutActivation
		{
			get { return true; }
		}
		#endregion
		#endregion

		#region Events
		public event EventHandler FormHidden;
		public event EventHandler FormHiding;
		public event EventHandler FormShowing;
		public event EventHandler FormShown;

		protected virtual void OnFormHidden(EventArgs e)
		{
			if (FormHidden != null)
				FormHidden(this, e);
		}

		protected virtual void OnFormHiding(EventArgs e)
		{
			if (FormHiding != null)
				FormHiding(this, e);
		}

		protected virtual void OnFormShowing(EventArgs e)
		{
			if (FormShowing != null)
				FormShowing(this, e);
		}

		protected virtual void OnFormShown(EventArgs e)
		{
			if (FormShown != null)
				FormShown(this, e);
		}
		#endregion

		public FormSidebarDetails()
		{
			// Set control styles
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.UserPaint, true);

			InitializeComponent();
			controlLeave = new EventHandler(control_MouseLeave);
			// Created after InitializeComponent so it follows the font applied from resources.
			boldFont = new Font(this.Font, FontStyle.Bold);

			borderPen = new Pen(ThemeManager.Instance.ActiveTheme.SidebarPopupFormBorder, 2);
			borderPen.Alignment = PenAlignment.Center;
			AnchorVisible = true;
			setPadding();
			setRegion();
		}

		protected override void setTheme()
		{
			base.setTheme();
			this.ForeColor = ThemeManager.Instance.ActiveTheme.SidebarPopupFormForeground;
		}

		/// <summary>
		/// Shows the form
		/// </summary>
		#region Show
		public new void Show()
		{
			Show(null);
		}

		/// <summary>
		/// A new show starts only from the idle, invisible state and fades in from 0.2 in 0.1
		/// steps, about eight 30 ms ticks. A call during fade-out reverses it at once to full
		/// opacity; a call during fade-in is ignored.
		/// </summary>
		public new void Show(IWin32Window owner)
		{
			// Check if the form is not in a transition phase
			if (!showing && !hiding && !this.Visible) {
				OnFormShowing(EventArgs.Empty);

				showing = true;
				hiding = false;
				Opacity = 0.2;

				/* The form is shown without activation, so it does not disturb the user. This is achieved by placing the
				 * form just above its owner in the z-order, which prevents the form from taking the focus, unlike in
				 * Show() method, thus the parent window stays on top of all other windows
				 * */
				IntPtr prev = (owner == null ? IntPtr.Zero : GetWindow(owner.Handle, GW_HWNDPREV));
				// prev is zero without an owner or when no window lies above it; the ordinary Show
				// is used then.
				if (prev != IntPtr.Zero) {
					ShowWindow(Handle, SW_SHOWNOACTIVATE);
					SetWindowPos(Handle.ToInt32(), prev, Location.X, Location.Y, this.Width, this.Height, SWP_NOACTIVATE);
					// owner must be a Form here, or the cast throws.
					Owner = (Form)owner;
				} else {
					base.Show(owner);
				}

				Visible = true;
				timerFade.Start();
				// The filter is removed only if anchorVisible is still true at the end of the
				// fade-out, so AnchorVisible should stay unchanged while the form is shown.
				if (anchorVisible) {
					mouseMoveFilter = new MouseMoveMessageFilter(this);
					mouseMoveFilter.MouseLeave += new EventHandler(mouseMoveFilter_MouseLeave);
					Application.AddMessageFilter(mouseMoveFilter);
				}
			}
			// Reset the state so it can be shown again
			else if (hiding) {
				Opacity = 1;
				timerFade.Stop();
				hiding = false;
				OnFormShown(EventArgs.Empty);
			}
		}
		#endregion

		/// <summary>
		/// Hides the form
		/// </summary>
		#region Hide
		public new void Hide()
		{
			// Starts fading out from the current opacity, even in the middle of a fade-in;
			// repeated calls while hiding are ignored.
			if (!hiding && Opacity >= 0) {
				showing = false;
				hiding = true;
				OnFormHiding(EventArgs.Empty);
				if (!timerFade.Enabled)
					timerFade.Start();
			}
		}
		#endregion

		#region Event forwading
		protected override void OnClosing(CancelEventArgs e)
		{
			// Closing is refused unless a fade-out is running, so the form closes only through the
			// timer at the end of Hide.
			e.Cancel = !hiding;
			base.OnClosing(e);
		}

		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);

			// Detect that the form is deactivated
			if (m.Msg == WM_ACTIVATE) {
				// A zero WParam means the window became inactive.
				if ((int)m.WParam == 0) {
					if (Visible && !hiding)
						// The form has been deactivated
						Hide();
				}
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Rectangle rect = new Rectangle(0, 0, this.Width, this.Height);
			using (LinearGradientBrush brush = new LinearGradientBrush(
				rect,
				ThemeManager.Instance.ActiveTheme.SidebarPopupFormBackgroundStart,
				ThemeManager.Instance.ActiveTheme.SidebarPopupFormBackgroundEnd,
				LinearGradientMode.BackwardDiagonal)
				)
				e.Graphics.FillRectangle(brush, rect);

			e.Graphics.DrawPath(borderPen, borderPath);
		}

		/// <summary>
		/// Inside the client rectangle only the base handling runs; outside it, the window under
		/// the cursor decides.
		/// </summary>
		protected override void OnMouseLeave(EventArgs e)
		{
			// Check that the mouse is really out of the form
			if (ClientRectangle.Contains(PointToClient(Control.MousePosition))) {
				base.OnMouseLeave(e);
				return;
			}

			IntPtr handle = WindowFromPoint(Control.MousePosition);
			// Null for windows that do not belong to a control of this application.
			Control ctrl = Control.FromChildHandle(handle);

			// Currently, the context menu is shown, so do not hide the
			// sidebar form
			if (ctrl is ContextMenuStrip || ctrl is ToolStripDropDown)
				return;

			// Hides when the cursor is over a window that is not part of this form.
			if (ctrl == null || ctrl.FindForm() != this) {
				if (!hiding) Hide();
			}
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			Hide();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			setRegion();
		}

		protected override void OnControlAdded(ControlEventArgs e)
		{
			base.OnControlAdded(e);
			addControlEvents(e.Control);
		}

		/// <summary>
		/// Hooks every descendant present when the control is added; controls added to a child
		/// later are not hooked. A WebBrowser reports leaving through its document after each load.
		/// </summary>
		private void addControlEvents(Control ctrl)
		{
			foreach (Control c in ctrl.Controls)
				addControlEvents(c);
			if (ctrl is WebBrowser) {
				(ctrl as WebBrowser).DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser_DocumentCompleted);
			} else
				ctrl.MouseLeave += controlLeave;
		}

		private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			(sender as WebBrowser).Document.MouseLeave += new HtmlElementEventHandler(Document_MouseLeave);
		}

		private void Document_MouseLeave(object sender, HtmlElementEventArgs e)
		{
			OnMouseLeave(e);
		}

		private void control_MouseLeave(object sender, EventArgs e)
		{
			OnMouseLeave(e);
		}

		private void mouseMoveFilter_MouseLeave(object sender, EventArgs e)
		{
			OnMouseLeave(e);
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Right padding also reserves room for the anchor, e.g. 5 + 10 = 15 with the defaults.
		/// </summary>
		private void setPadding()
		{
			int right = (anchorVisible ? ClientPadding.Right + anchorSize.Width : ClientPadding.Right);
			base.Padding = new Padding(ClientPadding.Left, ClientPadding.Top, right, ClientPadding.Bottom);
		}

		private void setRegion()
		{
			borderPath = new GraphicsPath();

			if (anchorVisible) {
				// With the defaults (offset -20, anchor 10x20) the right edge runs down to y 20,
				// out to the form edge at y 30 and back at y 40.
				int dy = anchorSize.Height / 2;
				int off = -verticalOffset;

				borderPath.AddLines(new Point[] {
				new Point(ClientRectangle.Right, ClientRectangle.Top),
				new Point(ClientRectangle.Right, ClientRectangle.Top + off),
				new Point(this.Width, ClientRectangle.Top + off + dy),
				new Point(ClientRectangle.Right, ClientRectangle.Top + off + 2*dy),
				new Point(ClientRectangle.Right, ClientRectangle.Bottom),
				new Point(ClientRectangle.Left, ClientRectangle.Bottom),
				new Point(ClientRectangle.Left, ClientRectangle.Top), });
				borderPath.CloseAllFigures();
			} else {
				borderPath.AddRectangle(ClientRectangle);
			}

			// In design mode the path is still built for painting, but the window shape is left
			// unchanged.
			if (UIUtils.DesignMode) return;

			Region = new Region(borderPath);
		}

		private void timerFade_Tick(object sender, EventArgs e)
		{
			// Each 30 ms tick moves the opacity by 0.1, so a fade-out from full opacity takes
			// about ten ticks.
			float step = (showing ? 0.1f : -0.1f);
			Opacity += step;
			if (Opacity >= 1) {
				timerFade.Stop();
				showing = false;
				hiding = false;
				OnFormShown(EventArgs.Empty);
			} else if (Opacity <= 0) {
				timerFade.Stop();
				this.Visible = false;
				if (anchorVisible)
					Application.RemoveMessageFilter(mouseMoveFilter);
				OnFormHidden(EventArgs.Empty);
				// hiding is still true when OnClosing runs, so the close is allowed. A closed
				// modeless form is disposed and cannot be shown again.
				this.Close();
			}
		}
		#endregion

		/// <summary>
		/// Application-wide WM_MOUSEMOVE watcher that never consumes messages. It raises MouseLeave
		/// when the cursor leaves the form bounds after being captured over the border or anchor.
		/// </summary>
		private class MouseMoveMessageFilter : IMessageFilter
		{
			private const int WM_MOUSEMOVE = 0x0200;
			private FormSidebarDetails form;
			private bool mouseOver;

			#region Events
			public event EventHandler MouseLeave;

			protected virtual void OnMouseLeave(EventArgs e)
			{
				if (MouseLeave != null)
					MouseLeave(this, e);
			}
			#endregion

			public bool PreFilterMessage(ref Message m)
			{
				if (m.Msg == WM_MOUSEMOVE && form != null && !form.IsDisposed) {
					Rectangle rect = form.Bounds;
					if (rect.Contains(Control.MousePosition)) {
						mouseOver = true;

						// Capture the mouse in case it is over the border, because in such a case the form would not
						// receive any WM_MOUSEMOVE message in order to capture it if it starts moving outside the form
						if (!form.ClientRectangle.Contains(form.PointToClient(Control.MousePosition)))
							form.Capture = true;
						else
							form.Capture = false;
					} else {
						// Release the captured border (not client) area
						if (mouseOver && form.Capture)
							OnMouseLeave(EventArgs.Empty);

						mouseOver = false;
						form.Capture = false;
					}
				}
				return false;
			}

			public MouseMoveMessageFilter(FormSidebarDetails form)
			{
				this.form = form;
			}
		}
	}
}
