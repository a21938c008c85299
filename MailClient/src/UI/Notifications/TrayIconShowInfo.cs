/*
 * Holds tray icon state: visibility, flashing, image and text, each settable after construction.
 * It also lets code in the same assembly raise IconClick to subscribers.
 */
using System;
using System.Drawing;

namespace MailClient.UI.Notifications
{
	public class TrayIconShowInfo
	{
		public TrayIconShowInfo(bool showIcon, bool flashing, Icon icon, string text)
		{
			this.showIcon = showIcon;
			iconFlashing = flashing;
			this.icon = icon;
			this.text = text;
		}

		private bool iconFlashing;
		private Icon icon;
		private bool showIcon = true;
		private string text;

		public event EventHandler IconClick;

		public bool IconFlashing
		{
			get => iconFlashing;
			set { iconFlashing = value; }
		}

		public Icon Icon
		{
			get => icon;
			set { icon = value; }
		}

		public bool ShowIcon
		{
			get => showIcon;
			set { showIcon = value; }
		}

		public string Text
		{
			get => text;
			set { text = value; }
		}

		/// <summary>
		/// Raises IconClick with this object as sender; nothing happens when no handler is
		/// subscribed.
		/// </summary>
		internal void OnIconClick(EventArgs e)
		{
			IconClick?.Invoke(this, e);
		}
	}
}
