/*
 * Holds taskbar icon state; only ShowIcon can change after construction, while the icon and
 * accessibility text stay fixed.
 */
using System.Drawing;

namespace MailClient.UI.Notifications
{
	public class TaskbarIconShowInfo
	{
		public TaskbarIconShowInfo(bool showIcon, Icon icon, string accessibilityText)
		{
			ShowIcon = showIcon;
			this.icon = icon;
			this.accessibilityText = accessibilityText;
		}

		private Icon icon;
		private string accessibilityText;

		public bool ShowIcon { get; set; }
		public Icon Icon => icon;
		public string AccessibilityText => accessibilityText;
	}
}
