using System;
using System.Drawing;
using System.Windows.Forms;

namespace MailClient.Common.UI
{
	/// <summary>
	/// Scales sizes given for 96 DPI to the display.
	/// </summary>
	public static class ScaleUtils
	{
		/// <summary>
		/// Multiplies the width and the height by the factors and rounds.
		/// </summary>
		public static Size Scale(SizeF factor, Size size)
		{
			return new Size((int)Math.Round(size.Width * factor.Width), (int)Math.Round(size.Height * factor.Height));
		}

		/// <summary>
		/// Scales a size from 96 DPI to the DPI of the screen the control is on; a null control
		/// stands for the primary screen.
		/// </summary>
		public static Size Scale(Control control, Size size)
		{
			float dpiX, dpiY;
			using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
			{
				dpiX = graphics.DpiX;
				dpiY = graphics.DpiY;
			}
			return Scale(new SizeF(dpiX / 96f, dpiY / 96f), size);
		}
	}
}
