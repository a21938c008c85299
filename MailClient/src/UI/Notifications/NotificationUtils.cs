/*
 * Helpers for notifications. They encode a dictionary as an escaped key=value string, flatten a
 * grouped notification into its items, and pick from the Notifier's registered handlers those
 * shown in mail or chat settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MailClient.UI.Notifications
{
	/// <summary>
	/// Utility methods used when working with notifications.
	/// </summary>
	internal static class NotificationUtils
	{
		/// <summary>
		/// Pairs whose value is null, or whose ToString returns null, are skipped. For example,
		/// {a:1, b:null, c:"x y"} gives "a=1&amp;c=x%20y", and an empty dictionary gives an empty
		/// string.
		/// </summary>
		public static string EncodeDictionary(IDictionary<string, object> dict)
		{
			StringBuilder builder = new StringBuilder();
			foreach (var (key, value) in dict)
			{
				string text = value?.ToString();
				if (text != null)
				{
					if (builder.Length > 0)
						builder.Append('&');

					builder.AppendFormat("{0}={1}", Uri.EscapeDataString(key), Uri.EscapeDataString(text));
				}
			}

			return builder.ToString();
		}

		/// <summary>
		/// Retrieves an IEnumerable{Notification} with the specified notification.
		/// </summary>
		/// <param name="notification">The notification which will provide the Notification references.</param>
		/// <returns>The contained notifications.</returns>
		public static IEnumerable<Notification> GetContainedNotifications(Notification notification)
		{
			// A group yields its Items lazily, and anything else yields itself once, so callers
			// can handle both alike.
			if (notification is GroupedNotification)
			{
				foreach (Notification subNotification in ((GroupedNotification)notification).Items)
					yield return subNotification;
			}
			else
			{
				yield return notification;
			}
		}

		public static IEnumerable<INotificationHandler> GetMailNotificationHandlersForSettings()
		{
			return Notifier.Instance.NotificationHandlers.Where(h => h is MailNotificationHandler || h is WatchForReplyNotificationHandler);
		}

		public static IEnumerable<INotificationHandler> GetChatNotificationHandlersForSettings()
		{
			return Notifier.Instance.NotificationHandlers.Where(h => h is IMMessageNotificationHandler || h is ChatChannelMessageNotificationHandler || h is FileTransferNotificationHandler || h is IMOnlineStatusNotificationHandler);
		}
	}
}
