/*
 * A thin horizontal splitter control for drag-resizing a sidebar area. Pressing the mouse captures
 * it and places a second, hatched instance of the class over it in the same parent. Moving the
 * mouse repositions that copy within Minimum and Maximum and raises SplitterMoving. Releasing the
 * mouse raises SplitterMoved with the vertical screen distance and disposes the copy. This
 * control's own position is not changed here; subscribers to the events act on the distance.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace MailClient.UI.Controls.ControlSidebar {
	public class ControlSidebarSplitter : Control {
		#region Private fields

		/// <summary>
		/// Mouse position in this control's coordinates at the press. Every drag distance is
		/// measured from it.
		/// </summary>
		Point originalPoint;
		/// <summary>
		/// Last position handled in OnMouseMove, so moves with no vertical change are skipped.
		/// </summary>
		Point oldLocation;
		/// <summary>
		/// Hatched copy shown while dragging. It exists only from mouse down until mouse up or
		/// StopMoving.
		/// </summary>
		ControlSidebarSplitter movingSplitter;
		/// <summary>
		/// True for the dragged copy, which OnPaint fills with a 50% hatch of ForeColor and
		/// BackColor.
		/// </summary>
		bool isMovingSplitter;
		/// <summary>
		/// Upper bound for the copy's Top in parent coordinates. Zero or less means no upper bound.
		/// </summary>
		int maximum;
		int minimum;
		bool enabled = true;
		bool showNoResizeCursor = true;

		#endregion

		#region Public properties

		public int Minimum {
			get {return minimum;}
			set {minimum = value;}
		}

		public int Maximum {
			get {return maximum;}
			set {maximum = value;}
		}

		/// <summary>
		/// Hides Control.Enabled without setting the base value, so the control still receives
		/// mouse events. When false, the mouse handlers ignore drags, and the cursor becomes the
		/// no-resize image or the default cursor depending on ShowNoResizeCursor.
		/// </summary>
		public new bool Enabled {
			get {return enabled;}
			set {
				enabled = value;

				if (enabled) {
					this.Cursor = Cursors.HSplit;
				}
				else {
					this.Cursor = showNoResizeCursor ? new Cursor( Properties.Resources.no_resize.GetHicon() ) : Cursors.Default;
				}
			}
		}

		public bool ShowNoResizeCursor {
			get {return showNoResizeCursor;}
			set {showNoResizeCursor = value;}
		}

		#endregion

		#region SplitterMovedEventArgs
	
	public class SplitterMovedEventArgs : EventArgs {
			int pixelsMoved;

			public int PixelsMoved {
				get {return pixelsMoved;}
			}

			public SplitterMovedEventArgs(int pixels) {
				this.pixelsMoved = pixels;
			}
		}

		#endregion

		#region Events

		#region SplitterMoved

		EventHandler<SplitterMovedEventArgs> splitterMoved;

		public event EventHandler<SplitterMovedEventArgs> SplitterMoved {
			add { splitterMoved += value; }
			remove { splitterMoved -= value; }
		}

		protected virtual void OnSplitterMoved(SplitterMovedEventArgs e) {
			if (splitterMoved != null) {
				splitterMoved(this, e);
			}
		}

		#endregion

		#region SplitterMoving

		EventHandler<SplitterMovedEventArgs> splitterMoving;

		public event EventHandler<SplitterMovedEventArgs> SplitterMoving {
			add {splitterMoving += value;}
			remove { splitterMoving -= value; }
		}

		protected virtual void OnSplitterMoving( SplitterMovedEventArgs e ) {
			if (splitterMoving != null) {
				splitterMoving( this, e );
			}
		}

		#endregion

		#endregion

		#region Constructors

		public ControlSidebarSplitter() {
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.UserPaint, true);
			this.Height = 3;
			this.Cursor = Cursors.HSplit;
		}

		public ControlSidebarSplitter(bool isMoving) : this() {
			this.isMovingSplitter = isMoving;
		}
		#endregion

		#region OnMouseDown

		protected override void OnMouseDown(MouseEventArgs e) {
			if (!Enabled) {
				return;
			}

			Capture = true;

			if (this.Parent != null) {
				this.originalPoint = e.Location;

				movingSplitter = new ControlSidebarSplitter(true);
				movingSplitter.Location = this.Location;
				movingSplitter.Parent = this.Parent;
				movingSplitter.Size = this.Size;

				movingSplitter.BringToFront();
			}

			base.OnMouseDown(e);
		}
		#endregion
		#region OnMouseUp

		protected override void OnMouseUp(MouseEventArgs e) {
			base.OnMouseUp(e);

			this.Capture = false;

			// For example, a press at Y 1 and a release at Y 41 give PixelsMoved 40. Releasing on
			// the press row raises nothing.
			if (Parent != null && this.Enabled && e.Y != this.originalPoint.Y) {
				Point np = this.PointToScreen( e.Location );
				Point op = this.PointToScreen( originalPoint );

				OnSplitterMoved( new SplitterMovedEventArgs( np.Y - op.Y ) );
			}

			if (movingSplitter != null) {
				movingSplitter.Visible = false;
				movingSplitter.Dispose();
				movingSplitter = null;
			}
		}
		#endregion
		#region OnMouseMove

		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);

			if (movingSplitter != null && this.Parent != null && this.Enabled && this.oldLocation.Y != e.Y) {
				this.oldLocation = e.Location;

				// The copy's Top follows the drag. With Top 200, a press at Y 1 and the mouse now
				// at Y 31, it moves to 230, then is clamped to Minimum and, when positive,
				// Maximum.
				int listViewTop = Math.Max(this.minimum, this.Top + e.Y - this.originalPoint.Y);

				if (this.maximum > 0) {
					listViewTop = Math.Min(this.maximum, listViewTop);
				}

				movingSplitter.Top = listViewTop;

				Point np = this.PointToScreen( e.Location );
				Point op = this.PointToScreen( originalPoint );

				OnSplitterMoving( new SplitterMovedEventArgs( np.Y - op.Y ) );
			}
		}
		#endregion
		#region OnPaint

		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint(e);

			if (this.isMovingSplitter) {
				using (HatchBrush hb = new HatchBrush(HatchStyle.Percent50, this.ForeColor, this.BackColor)) {
					e.Graphics.FillRectangle(hb, e.ClipRectangle);
				}
			}
		}

		#endregion
	#region Moving Splitter states

		/// <summary>
		/// Ends a drag from outside by removing the copy and releasing capture. It does not raise
		/// SplitterMoved itself.
		/// </summary>
		public void StopMoving() {
			if (movingSplitter != null) {
				movingSplitter.Visible = false;
				movingSplitter.Dispose();
				movingSplitter = null;
			}

			Capture = false;
		}

		#endregion
	}
}
