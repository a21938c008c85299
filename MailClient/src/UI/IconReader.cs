using System.Drawing;

namespace MailClient.UI
{
	/// <summary>
	/// Icons for files by their names. The desktop here offers no icons for file types, so every
	/// file gets the attachment picture in the size asked for.
	/// </summary>
	public static class IconReader
	{
		public enum IconSize
		{
			/// <summary>
			/// 32 by 32 pixels.
			/// </summary>
			Large,
			/// <summary>
			/// 16 by 16 pixels.
			/// </summary>
			Small
		}

		/// <summary>
		/// The icon of a file with the given name; a new image the caller owns.
		/// </summary>
		public static Bitmap GetFileIcon(string name, IconSize size)
		{
			int side = size == IconSize.Small ? 16 : 32;
			return new Bitmap(Properties.Resources.attachment, side, side);
		}
	}
}
