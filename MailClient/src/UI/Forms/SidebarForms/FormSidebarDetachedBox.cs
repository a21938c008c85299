using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Globalization;
using System.Text;
using System.Resources;

namespace MailClient.UI.Forms.SidebarForms
{
	/// <summary>
	/// Summary description for FormSidebarDetachedBox.
	/// </summary>
	public class FormSidebarDetachedBox : ThemeForm
	{
		#region Variables

		private MailClient.UI.Controls.ControlSidebar.ControlSidebarBox detachedBox;
		private bool dragging = false;
		private Point oldMousePos = new Point();

		private MouseEventHandler mouseDown;
		private MouseEventHandler mouseMove;
		private MouseEventHandler mouseUp;
		private EventHandler boxAttach;

		protected MailClient.UI.Controls.ControlSidebar.SidebarBoxHeaderIconInfo onTopIcon;

		#endregion Variables

		#region Properties

		public MailClient.UI.Controls.ControlSidebar.ControlSidebarBox DetachedBox {
			get { return detachedBox; }
		}

		#endregion

		#region Construction and destruction

		/// <summary>
		/// Constructor
		/// </summary>
		public FormSidebarDetachedBox(MailClient.UI.Controls.ControlSidebar.ControlSidebarBox box) {
			InitializeComponent();

			this.SuspendLayout();

			// A spring label at index 0 takes up spare width and pushes the other status items to
			// the right.
			ToolStripStatusLabel emptyLabel = new ToolStripStatusLabel("");
			emptyLabel.Spring = true;
			this.controlStatus1.Items.Insert(0, emptyLabel);
			this.controlStatus1.RefreshInfo();

			this.detachedBox = box;
			this.Size = detachedBox.Size;

			// Fill docking sizes the box to the form's remaining area; SendToBack makes the status
			// strip dock first so it keeps the bottom.
			this.detachedBox.Dock = DockStyle.Fill; // Naplnime celu formu
			this.Controls.Add(this.detachedBox);
			this.controlStatus1.SendToBack(); // Controlu posleme aby bol dole

			// Nadstavime DragAndDrop
			mouseDown = new MouseEventHandler(sidebarBox_MouseDown);
			mouseMove = new MouseEventHandler(sidebarBox_MouseMove);
			mouseUp = new MouseEventHandler(sidebarBox_MouseUp);
			this.detachedBox.MouseDown += mouseDown;
			this.detachedBox.MouseMove += mouseMove;
			this.detachedBox.MouseUp += mouseUp;

			// Icon "Always on top"
			this.TopMost = Settings.Settings.Instance.GetBoolValue("SidebarDetachedBoxOnTop", true);
			this.onTopIcon = new Controls.ControlSidebar.SidebarBoxHeaderIconInfo(
				MailClient.Resources.UI.Controls.ControlSidebar_base.AlwaysOnTop,
				Properties.Resources.onTop_icon,
				Properties.Resources.onTop_icon,
				new MailClient.UI.Controls.ControlSidebar.HeaderIconClickAction(box_OnTopIconClick));
			// The icon starts in the same state as TopMost, so the first click toggles
			// consistently.
			onTopIcon.IsSelected = this.TopMost;
			box.Icons.Add(onTopIcon);

			// Attach needed
			boxAttach = new EventHandler(sidebarBox_AttachNeeded);
			box.AttachNeeded += boxAttach;
			this.ResumeLayout();
		}
		#endregion

		#region SnapToDesktopBorder

		/// <summary>
		/// Snapping runs before base.WndProc so the edited WINDOWPOS in LParam is what the default
		/// handling applies.
		/// </summary>
		protected override void WndProc(ref Message m) {
			const int WM_WINDOWPOSCHANGING = 70;

			switch (m.Msg) {
				case WM_WINDOWPOSCHANGING:
					SnapToDesktopBorder(this, m.LParam, 0);
					break;
			}
			base.WndProc(ref m);
		}

		/// <summary>
		/// The (WM_WINDOWPOSCHANGING)
		/// message is sent to a window whose size, position, or place in the
		/// Z order is about to change and has been altered by a call to
		/// uses this message structure to contain information about a window
		/// position change.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct WINDOWPOS
		{
			/// <summary>
			/// Window handle
			/// </summary>
			public IntPtr hwnd;

			/// <summary>
			/// Window to precede in Z-Order
			/// </summary>
			public IntPtr hwndInsertAfter;

			/// <summary>
			/// X-Position
			/// </summary>
			public int x;

			/// <summary>
			/// Y-Position
			/// </summary>
			public int y;

			/// <summary>
			/// Width
			/// </summary>
			public int cx;

			/// <summary>
			/// Height
			/// </summary>
			public int cy;

			/// <summary>
			/// Flags or'ed together
			/// </summary>
			public int flags;
		}

		// the number of pixel's to the right or bottom where the form will snap or jump to nearest location
		private const int SNAP_OFFSET = 15;

		/// <summary>
		/// Rewrites the proposed position inside the WM_WINDOWPOSCHANGING structure so the window
		/// jumps to a working-area edge when within SNAP_OFFSET pixels. ArgumentException from
		/// marshalling is swallowed, leaving the position unchanged.
		/// </summary>
		public void SnapToDesktopBorder(Form clientForm, IntPtr LParam, int widthAdjustment) {
			if (clientForm == null) {
				throw new ArgumentNullException();
			}

			try {
				// this is the edge of the users form in screen coords
				WINDOWPOS wp = new WINDOWPOS();
				wp = (WINDOWPOS)System.Runtime.InteropServices.Marshal.PtrToStructure(LParam, wp.GetType());

				// A proposed x or y of exactly 0 leaves the position as proposed.
				if (wp.y == 0 || wp.x == 0)
					return; // Panel betwason attached to mouse pointer.

				// Coordinates of complete form (including border and title)
				Rectangle windowRectangle = clientForm.RectangleToScreen(clientForm.ClientRectangle);
				// Widens the client rectangle by the frame and caption so the edge tests use the
				// outer window size.
				windowRectangle.Width = windowRectangle.Width + (SystemInformation.FrameBorderSize.Width - widthAdjustment);
				windowRectangle.Height = windowRectangle.Height + (SystemInformation.FrameBorderSize.Height + SystemInformation.CaptionHeight);

				// this is the only screen
				Rectangle curScreen = Screen.FromControl(clientForm).WorkingArea;

				if (wp.x >= curScreen.X - SNAP_OFFSET && wp.x <= curScreen.X + SNAP_OFFSET) {
					wp.x = curScreen.X;
				}

				// dont snap X since if the form snaps left it might hide the form on the right

				Rectangle scr = Screen.FromControl(clientForm).WorkingArea;
				int visibleScreenHeight = scr.Height = curScreen.Height;

				if (wp.y >= -SNAP_OFFSET && curScreen.Y > 0 && wp.y <= (visibleScreenHeight + SNAP_OFFSET)
					|| curScreen.Y <= 0 && wp.y <= SNAP_OFFSET) {
					if (visibleScreenHeight > 0) {
						// Ak je table v tomto okne alebo sa zdraha premiestnenia ploche.
						wp.y = curScreen.Y;
					} else {
						wp.y = 0;
					}
				}

				// Right-edge example: working area right at 1920, window width 300 and frame 4
				// give x = 1920 - 304 = 1616.
				if (wp.x + windowRectangle.Width <= curScreen.Right + SNAP_OFFSET
					&& wp.x + windowRectangle.Width >= curScreen.Right - SNAP_OFFSET) {
					// the current right border of the form is in snap range of the desktop
					wp.x = (curScreen.Right - (windowRectangle.Width + SystemInformation.FrameBorderSize.Width));
				}

				// Same as the right edge, applied vertically, using the frame height.
				if (wp.y + windowRectangle.Height <= curScreen.Bottom + SNAP_OFFSET
					&& wp.y + windowRectangle.Height >= curScreen.Bottom - SNAP_OFFSET) {
					// the current bottom border of the form is in snap range of the desktop
					wp.y = (curScreen.Bottom - (windowRectangle.Height + SystemInformation.FrameBorderSize.Height));
				}

				// Writes the edited structure back into the message memory.
				System.Runtime.InteropServices.Marshal.StructureToPtr(wp, LParam, true);
			} catch (ArgumentException) {
			}
		}
		#endregion

		/// <summary>
		/// Takes the on-top icon out of the box before it is attached again, so it does not appear
		/// outside this window.
		/// </summary>
		private void sidebarBox_AttachNeeded(object sender, EventArgs e) {
			// vytiahneme z troench ikonu pricpinenia
			if (onTopIcon != null) {
				this.detachedBox.Icons.Remove(onTopIcon);
				onTopIcon = null;
			}
		}

		private void box_OnTopIconClick(MailClient.UI.Controls.ControlSidebar.SidebarBoxHeaderIconInfo info) {
			// The icon's selection drives TopMost and is stored for the next detach.
			this.TopMost = info.IsSelected;
			Settings.Settings.Instance.SetBoolValue("SidebarDetachedBoxOnTop", this.TopMost);
		}

		/// <summary>
		/// Overided from Control
		/// </summary>
		/// <param name="e">CancelEventArgs</param>
		protected override void OnClosing(CancelEventArgs e) {
			base.OnClosing(e);

			// The handlers are removed because the box outlives this form and would otherwise keep
			// references to it.
			detachedBox.MouseDown -= mouseDown;
			detachedBox.MouseMove -= mouseMove;
			detachedBox.AttachNeeded -= boxAttach;

			if (onTopIcon != null) {
				this.detachedBox.Icons.Remove(onTopIcon);
				onTopIcon = null;
			}
		}

		/// <summary>
		/// A drag starts only when the press is inside the header strip at the top of the box.
		/// </summary>
		private void sidebarBox_MouseDown(object sender, MouseEventArgs e) {
			// Ak sme v horame, sme v podstate v hlavicke
			Rectangle detachedRect = new Rectangle(0, 0, this.detachedBox.Width, this.detachedBox.HeaderHeight);
			this.dragging = detachedRect.Contains(e.Location);

			if (this.dragging) {
				this.oldMousePos = e.Location;
			}
		}

		private void sidebarBox_MouseUp(object sender, MouseEventArgs e) {
			// Uvolnime capture
			this.dragging = false;
		}

		private void sidebarBox_MouseMove(object sender, MouseEventArgs e) {
			// Presunieme formu
			if (dragging) {
				// e is in box coordinates, and the box moves with the form. Keeping the pointer at
				// the same offset within the box therefore drags the form by the pointer's
				// movement.
				this.Location = new Point(Location.X + e.X - this.oldMousePos.X, this.Location.Y + e.Y - this.oldMousePos.Y);
			}
		}

		private void controlStatus1_Paint(object sender, PaintEventArgs e) {
			// The gradient is drawn over the clip rectangle only, using the active theme's tool
			// strip colours.
			using (LinearGradientBrush brush = new LinearGradientBrush(e.ClipRectangle, MailClient.UI.Themes.ThemeManager.Instance.ActiveTheme.ToolStripColors.ToolStripGradientBegin, MailClient.UI.Themes.ThemeManager.Instance.ActiveTheme.ToolStripColors.ToolStripGradientEnd, LinearGradientMode.Vertical)) {
				e.Graphics.FillRectangle(brush, e.ClipRectangle);
			}
		}

		#region Designer

		private System.ComponentModel.IContainer components = null;
		private MailClient.RestoreState.RealPosition realPosition;
		private MailClient.UI.Controls.controlStatus controlStatus1;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSidebarDetachedBox));
			this.controlStatus1 = new MailClient.UI.Controls.controlStatus(this.components);
			this.realPosition = new MailClient.RestoreState.RealPosition(this.components);
			((System.ComponentModel.ISupportInitialize)(this.realPosition)).BeginInit();
			this.SuspendLayout();
			// 
			// controlStatus1
			// 
			this.controlStatus1.ActionLabelVisible = false;
			this.controlStatus1.ActionProgressVisible = false;
			resources.ApplyResources(this.controlStatus1, "controlStatus1");
			this.controlStatus1.IMButtonVisible = true;
			this.controlStatus1.Name = "controlStatus1";
			this.controlStatus1.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
			this.controlStatus1.SizingGrip = false;
			this.controlStatus1.TotalVisible = false;
			this.controlStatus1.UnreadVisible = false;
			this.controlStatus1.Paint += new System.Windows.Forms.PaintEventHandler(this.controlStatus1_Paint);
			// 
			// realPosition
			// 
			this.realPosition.Parent = this;
			// 
			// FormSidebarDetachedBox
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ControlBox = false;
			this.Controls.Add(this.controlStatus1);
			this.DoubleBuffered = true;
			this.Name = "FormSidebarDetachedBox";
			this.realPosition.SetRestoreLocation(this, true);
			this.ShowInTaskbar = false;
			this.TopMost = true;
			((System.ComponentModel.ISupportInitialize)(this.realPosition)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
