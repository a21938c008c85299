using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MailClient.UI.Controls
{
	/// <summary>
	/// A flat button that shows only its bitmap, framed while the mouse is over it and pressed in
	/// while it is held down (the previous and next buttons of the calendar navigation).
	/// </summary>
	public class controlButton : Control
	{
		public enum ButtonType
		{
			/// <summary>
			/// A click does the action; the button does not stay pressed.
			/// </summary>
			PushOnly
		}

		private Image bitmapSource;
		private ButtonType type = ButtonType.PushOnly;
		private bool hot;
		private bool pressed;

		public controlButton()
		{
			this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw
				| ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor, true);
			this.SetStyle(ControlStyles.Selectable, false);
			this.BackColor = Color.Transparent;
			this.Cursor = Cursors.Hand;
		}

		/// <summary>
		/// The image drawn in the middle of the button.
		/// </summary>
		[DefaultValue(null)]
		public Image BitmapSource
		{
			get { return bitmapSource; }
			set
			{
				bitmapSource = value;
				Invalidate();
			}
		}

		[DefaultValue(ButtonType.PushOnly)]
		public ButtonType Type
		{
			get { return type; }
			set { type = value; }
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			hot = true;
			Invalidate();
			base.OnMouseEnter(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			hot = false;
			pressed = false;
			Invalidate();
			base.OnMouseLeave(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				pressed = true;
				Invalidate();
			}
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			pressed = false;
			Invalidate();
			base.OnMouseUp(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Rectangle bounds = new Rectangle(0, 0, Width - 1, Height - 1);

			if (pressed || hot)
			{
				using (Brush brush = new SolidBrush(pressed ? SystemColors.ControlDark : SystemColors.ControlLight))
					e.Graphics.FillRectangle(brush, bounds);
				e.Graphics.DrawRectangle(SystemPens.ControlDark, bounds);
			}

			if (bitmapSource != null)
			{
				// Pressed, the image moves one pixel down and right.
				int offset = pressed ? 1 : 0;
				int x = (Width - bitmapSource.Width) / 2 + offset;
				int y = (Height - bitmapSource.Height) / 2 + offset;

				e.Graphics.DrawImage(bitmapSource, x, y, bitmapSource.Width, bitmapSource.Height);
			}

			base.OnPaint(e);
		}
	}
}
