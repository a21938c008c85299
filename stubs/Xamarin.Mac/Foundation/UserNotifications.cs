// Stand-in for the macOS host (Xamarin.Mac, Foundation): the older notification centre and user
// activities of this process. Delivered notifications are kept in the centre's list and shown to
// its delegate; there is no system notification service behind it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
	public enum NSUserNotificationActivationType : long
	{
		None = 0,
		ContentsClicked = 1,
		ActionButtonClicked = 2,
		Replied = 3,
		AdditionalActionClicked = 4,
	}

	public class NSAttributedString : NSObject
	{
		public NSAttributedString(string str)
		{
			Value = str;
		}

		public string Value { get; }
	}

	public class NSUserNotificationAction : NSObject
	{
		NSUserNotificationAction(string identifier, string title)
		{
			Identifier = identifier;
			Title = title;
		}

		public string Identifier { get; }
		public string Title { get; }

		public static NSUserNotificationAction GetAction(string identifier, string title) => new NSUserNotificationAction(identifier, title);
	}

	public class NSUserNotification : NSObject
	{
		public string Title { get; set; }
		public string Subtitle { get; set; }
		public string InformativeText { get; set; }
		public string Identifier { get; set; }
		public bool HasActionButton { get; set; }
		public string ActionButtonTitle { get; set; }
		public string OtherButtonTitle { get; set; }
		public bool HasReplyButton { get; set; }
		public string ResponsePlaceholder { get; set; }
		public NSDictionary UserInfo { get; set; }
		public NSUserNotificationAction[] AdditionalActions { get; set; }

		/// <summary>How the user answered; set by the centre when the notification is activated.</summary>
		public NSUserNotificationActivationType ActivationType { get; internal set; }
		public NSUserNotificationAction AdditionalActivationAction { get; internal set; }
		public NSAttributedString Response { get; internal set; }
	}

	public class NSUserNotificationCenterDelegate : NSObject
	{
		public virtual bool ShouldPresentNotification(NSUserNotificationCenter center, NSUserNotification notification) => false;

		public virtual void DidDeliverNotification(NSUserNotificationCenter center, NSUserNotification notification)
		{
		}

		public virtual void DidActivateNotification(NSUserNotificationCenter center, NSUserNotification notification)
		{
		}
	}

	public class NSUserNotificationCenter : NSObject
	{
		readonly List<NSUserNotification> delivered = new List<NSUserNotification>();

		public static NSUserNotificationCenter DefaultUserNotificationCenter { get; } = new NSUserNotificationCenter();

		public NSUserNotificationCenterDelegate Delegate { get; set; }

		public NSUserNotification[] DeliveredNotifications
		{
			get { lock (delivered) return delivered.ToArray(); }
		}

		/// <summary>A notification with the identifier of a delivered one replaces it.</summary>
		public void DeliverNotification(NSUserNotification notification)
		{
			lock (delivered)
			{
				if (notification.Identifier != null)
					delivered.RemoveAll(n => n.Identifier == notification.Identifier);
				delivered.Add(notification);
			}
			Delegate?.DidDeliverNotification(this, notification);
		}

		/// <summary>Notifications here have no delivery date, so they are delivered at once.</summary>
		public void ScheduleNotification(NSUserNotification notification) => DeliverNotification(notification);

		public void RemoveDeliveredNotification(NSUserNotification notification)
		{
			lock (delivered)
				delivered.Remove(notification);
		}
	}

	public static class NSUserActivityType
	{
		public static readonly NSString BrowsingWeb = new NSString("NSUserActivityTypeBrowsingWeb");
	}

	public class NSUserActivity : NSObject
	{
		public NSUserActivity(string activityType)
		{
			ActivityType = activityType;
		}

		public string ActivityType { get; }
		public NSUrl WebPageUrl { get; set; }
		public NSDictionary UserInfo { get; set; }
	}
}
