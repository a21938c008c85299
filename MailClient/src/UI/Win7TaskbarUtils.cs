// Stand-in for the Windows 7 taskbar's overlay icons: the desktops here have no such taskbar, so
// it is not supported and showing or hiding an overlay does nothing.
using System.Drawing;

namespace MailClient.UI
{
	public static class Win7TaskbarUtils
	{
		public static bool IsSupported
		{
			get { return false; }
		}

		public static void ShowOverlayIcon(Icon icon, string accessibilityText)
		{
		}

		public static void HideOverlayIcon()
		{
		}
	}
}
