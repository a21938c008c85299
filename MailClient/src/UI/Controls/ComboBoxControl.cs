/*
 * Draws a text-box style frame with a combo-box arrow button at its right edge and shows a
 * caller-supplied control in a popup when the control is clicked. The constructor that takes that
 * control wraps it in the private PanelDropDown and hands it to popupHelper. Each mouse press
 * either opens the popup through ShowDropDown, which raises BeforeDropDown and then DropDown, or
 * closes it through HideDropDown, which raises DropDownClosed. When the popup closes,
 * popupHelper_Closed clears the pushed look and records whether the mouse was over this control,
 * so the press that dismissed the popup does not open it again. Painting is split between
 * OnPaintBackground for the frame and OnPaint for the arrow button.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MailClient.UI.Controls.ToolStripControls;

namespace MailClient.UI.Controls
{
	public class ComboBoxControl : UserControl
	{
		Control control;
		protected bool buttonPushed = false;
		protected bool showing = false;
		/// <summary>
		/// Set by popupHelper_Closed when the popup closes while the mouse is inside this control.
		/// OnMouseDown reads it and then clears it, so only the one click that dismissed the popup
		/// is skipped.
		/// </summary>
		private bool popupClosedByDropDownArrow = false;

		private BorderStyle borderStyle;

		public EventHandler BeforeDropDown;
		public EventHandler DropDown;
		public EventHandler DropDownClosed;

		/// <summary>
		/// When a handler is attached, it replaces the built-in arrow drawing and receives the
		/// arrow rectangle and the current pushed state.
		/// </summary>
		public EventHandler<ComboBoxOwnerDrawEventArgs> DrawCustomDropDownButton;

		public class ComboBoxOwnerDrawEventArgs : EventArgs
		{
			private Graphics graphics;
			private Rectangle bounds;
			private bool pushed;

			public ComboBoxOwnerDrawEventArgs(Graphics graphics, Rectangle bounds, bool pushed)
			{
				this.graphics = graphics;
				this.bounds = bounds;
				this.pushed = pushed;
			}

			public Graphics Graphics {
				get { return graphics; }
			}

			public Rectangle Bounds {
				get { return bounds; }
			}

			public bool Pushed {
				get { return pushed; }
			}
		}

		private System.ComponentModel.IContainer components;
		private PopupWindowHelper popupHelper;

		public ComboBoxControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Wraps dropDownControl in a PanelDropDown and gives it to popupHelper as popup content;
		/// the styles give flicker-free repainting on resize.
		/// </summary>
		public ComboBoxControl(Control dropDownControl)
		{
			InitializeComponent();

			SetStyle(ControlStyles.ResizeRedraw, true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);

			this.control = dropDownControl;

			popupHelper.AssignControl(new PanelDropDown(dropDownControl));
		}

		protected Control Control {
			get { return control; }
		}

		public BorderStyle BorderStyle {
			get { return borderStyle; }
			set {
				borderStyle = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Also reports focus while the hosted drop-down control holds it, so the combo counts as
		/// focused while the user works inside the popup.
		/// </summary>
		public override bool Focused {
			get {
				if (base.Focused)
					return true;

				return control.Focused;
			}
		}

		/// <summary>
		/// Shrinks the client area by the border thickness for Fixed3D or FixedSingle, then keeps a
		/// strip one scroll bar wide at the right. Example: a 150x20 client with a 1-pixel single
		/// border and a 17-pixel scroll bar width gives an inner 1,1,148,18, then X = 149 - 17 =
		/// 132 and width 17.
		/// </summary>
		protected Rectangle DropDownArrowRectangle {
			get {
				Rectangle r = ClientRectangle;
				if (BorderStyle == BorderStyle.Fixed3D) {
					Size sz = SystemInformation.Border3DSize;
					r.Inflate(-sz.Width, -SystemInformation.Border3DSize.Height);
				} else if (BorderStyle == BorderStyle.FixedSingle) {
					Size sz = SystemInformation.BorderSize;
					r.Inflate(-sz.Width, -SystemInformation.BorderSize.Height);
				}

				// Setting X keeps the old Width, so the width has to be cut to the strip size
				// next. A width already at or below the strip size is kept, and only a negative
				// width is clamped to 0.
				r.X = r.Right - SystemInformation.VerticalScrollBarWidth;

				if (r.Width > SystemInformation.VerticalScrollBarWidth)
					r.Width = SystemInformation.VerticalScrollBarWidth;
				else
					r.Width = Math.Max(r.Width, 0);

				return r;
			}
		}

		protected override void OnSystemColorsChanged(EventArgs e)
		{
			base.OnSystemColorsChanged(e);
			Invalidate();
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			base.OnPaintBackground(e);

			// With visual styles, any border other than None is drawn as a themed text box;
			// without them, only FixedSingle and Fixed3D get a classic border.
			if (ComboBoxRenderer.IsSupported) {
				if (BorderStyle != BorderStyle.None) {
					ComboBoxRenderer.DrawTextBox(e.Graphics, ClientRectangle, System.Windows.Forms.VisualStyles.ComboBoxState.Normal);
				}
			} else {
				if (BorderStyle == BorderStyle.FixedSingle)
					ControlPaint.DrawBorder(e.Graphics, ClientRectangle, SystemColors.InactiveBorder, ButtonBorderStyle.Solid);
				else if (BorderStyle == BorderStyle.Fixed3D)
					ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, Border3DStyle.Sunken);
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			if (DrawCustomDropDownButton != null) {
				DrawCustomDropDownButton(this, new ComboBoxOwnerDrawEventArgs(e.Graphics, DropDownArrowRectangle, buttonPushed));
			} else {
				if (ComboBoxRenderer.IsSupported) {
					ComboBoxRenderer.DrawDropDownButton(e.Graphics, DropDownArrowRectangle,
					                                    buttonPushed ? System.Windows.Forms.VisualStyles.ComboBoxState.Pressed
					                                    : System.Windows.Forms.VisualStyles.ComboBoxState.Normal);
				} else
					ControlPaint.DrawComboButton(e.Graphics, DropDownArrowRectangle, buttonPushed ? ButtonState.Flat : ButtonState.Normal);
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);

			// Opens the popup only when it is hidden and was not just closed by this same click;
			// otherwise the press closes it. Either way, the flag is cleared afterwards.
			if (!popupHelper.Visible && !popupClosedByDropDownArrow) {
				buttonPushed = true;
				ShowDropDown();
				Invalidate();
			} else
				HideDropDown();

			popupClosedByDropDownArrow = false;
		}

		/// <summary>
		/// The base returns Point.Empty; derived controls override this to choose where the popup
		/// appears.
		/// </summary>
		protected virtual Point CalculateDropDownLocation()
		{
			return Point.Empty;
		}

		/// <summary>
		/// showing is true only while the popup is being opened and its events are raised.
		/// BeforeDropDown fires before the popup is shown and DropDown fires after.
		/// </summary>
		protected virtual void ShowDropDown()
		{
			showing = true;

			if (BeforeDropDown != null)
				BeforeDropDown(this, EventArgs.Empty);

			popupHelper.Show(CalculateDropDownLocation());

			if (DropDown != null)
				DropDown(this, EventArgs.Empty);

			showing = false;
		}

		protected virtual void HideDropDown()
		{
			buttonPushed = false;
			popupHelper.Close();

			if (DropDownClosed != null)
				DropDownClosed(this, EventArgs.Empty);
		}

		/// <summary>
		/// Moves focus into the hosted control as soon as the popup opens.
		/// </summary>
		private void popupHelper_Opened(object sender, EventArgs e)
		{
			control.Focus();
		}

		private void popupHelper_Closed(object sender, ToolStripDropDownClosedEventArgs e)
		{
			buttonPushed = false;
			Invalidate();

			// Remembers whether the mouse was over this control at close time, so the following
			// OnMouseDown can tell a click on the arrow from a fresh click.
			popupClosedByDropDownArrow = ClientRectangle.Contains(PointToClient(MousePosition));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.popupHelper = new PopupWindowHelper(this.components);
			this.SuspendLayout();
			// 
			// popupHelper
			// 
			this.popupHelper.DropShadowEnabled = false;
			this.popupHelper.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
			this.popupHelper.Name = "popupHelper";
			this.popupHelper.Size = new System.Drawing.Size(2, 4);
			this.popupHelper.Opened += new System.EventHandler(this.popupHelper_Opened);
			this.popupHelper.Closed += new System.Windows.Forms.ToolStripDropDownClosedEventHandler(this.popupHelper_Closed);
			// 
			// ComboBoxControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Name = "ComboBoxControl";
			this.Size = new System.Drawing.Size(150, 20);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Popup content: it fills the popup, draws a single border on the window background and
		/// autosizes to the hosted control. It is not selectable, so focus goes to the child
		/// control rather than the panel.
		/// </summary>
		private class PanelDropDown : Panel
		{
			public PanelDropDown(Control control)
			{
				SetStyle(ControlStyles.ResizeRedraw, true);
				SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
				SetStyle(ControlStyles.AllPaintingInWmPaint, true);
				SetStyle(ControlStyles.Selectable, false);

				SuspendLayout();

				BorderStyle = BorderStyle.FixedSingle;
				BackColor = SystemColors.Window;
				Margin = Padding.Empty;
				Dock = DockStyle.Fill;

				BackColor = SystemColors.Window;
				AutoSize = true;

				Controls.Add(control);

				ResumeLayout();
			}
		}
	}
}
