// Stand-in for the macOS host (Xamarin.Mac, UserNotifications): the notification centre of this
// process. Requests are delivered to the centre's list when their trigger fires and shown to the
// delegate; there is no system notification service behind it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Foundation;

namespace UserNotifications
{
	[Flags]
	public enum UNAuthorizationOptions : ulong
	{
		None = 0,
		Badge = 1,
		Sound = 2,
		Alert = 4,
		TimeSensitive = 256,
	}

	public enum UNAuthorizationStatus : long
	{
		NotDetermined = 0,
		Denied = 1,
		Authorized = 2,
	}

	[Flags]
	public enum UNNotificationPresentationOptions : ulong
	{
		None = 0,
		Badge = 1,
		Sound = 2,
		Alert = 4,
		List = 8,
		Banner = 16,
	}

	[Flags]
	public enum UNNotificationActionOptions : ulong
	{
		None = 0,
		AuthenticationRequired = 1,
		Destructive = 2,
		Foreground = 4,
	}

	[Flags]
	public enum UNNotificationCategoryOptions : ulong
	{
		None = 0,
		CustomDismissAction = 1,
	}

	public enum UNNotificationInterruptionLevel : ulong
	{
		Passive = 0,
		Active = 1,
		TimeSensitive = 2,
		Critical = 3,
	}

	public class UNNotificationSettings : NSObject
	{
		internal UNNotificationSettings(UNAuthorizationStatus status)
		{
			AuthorizationStatus = status;
		}

		public UNAuthorizationStatus AuthorizationStatus { get; }

		public override string ToString() => $"AuthorizationStatus={AuthorizationStatus}";
	}

	public class UNNotificationSound : NSObject
	{
		UNNotificationSound(string name)
		{
			Name = name;
		}

		public string Name { get; }

		public static UNNotificationSound GetSound(string name) => new UNNotificationSound(name);
	}

	public class UNNotificationContent : NSObject
	{
		public string Title { get; protected set; } = string.Empty;
		public string Subtitle { get; protected set; } = string.Empty;
		public string Body { get; protected set; } = string.Empty;
		public string CategoryIdentifier { get; protected set; } = string.Empty;
		public UNNotificationSound Sound { get; protected set; }
		public NSDictionary UserInfo { get; protected set; } = new NSDictionary();
		public UNNotificationInterruptionLevel InterruptionLevel { get; protected set; } = UNNotificationInterruptionLevel.Active;
	}

	public class UNMutableNotificationContent : UNNotificationContent
	{
		public new string Title { get => base.Title; set => base.Title = value ?? string.Empty; }
		public new string Subtitle { get => base.Subtitle; set => base.Subtitle = value ?? string.Empty; }
		public new string Body { get => base.Body; set => base.Body = value ?? string.Empty; }
		public new string CategoryIdentifier { get => base.CategoryIdentifier; set => base.CategoryIdentifier = value ?? string.Empty; }
		public new UNNotificationSound Sound { get => base.Sound; set => base.Sound = value; }
		public new NSDictionary UserInfo { get => base.UserInfo; set => base.UserInfo = value ?? new NSDictionary(); }
		public new UNNotificationInterruptionLevel InterruptionLevel { get => base.InterruptionLevel; set => base.InterruptionLevel = value; }
	}

	public class UNNotificationTrigger : NSObject
	{
	}

	public class UNTimeIntervalNotificationTrigger : UNNotificationTrigger
	{
		/// <summary>
		/// The repeats argument is dropped, so a trigger fires once here. UserNotifications repeats
		/// it, and throws for an interval that is not positive, or under 60 seconds when repeating;
		/// there is no such check here.
		/// </summary>
		UNTimeIntervalNotificationTrigger(double timeInterval, bool repeats)
		{
			TimeInterval = timeInterval;
		}

		public double TimeInterval { get; }

		public static UNTimeIntervalNotificationTrigger CreateTrigger(double timeInterval, bool repeats) => new UNTimeIntervalNotificationTrigger(timeInterval, repeats);
	}

	public class UNNotificationRequest : NSObject
	{
		UNNotificationRequest(string identifier, UNNotificationContent content, UNNotificationTrigger trigger)
		{
			Identifier = identifier;
			Content = content;
			Trigger = trigger;
		}

		public string Identifier { get; }
		public UNNotificationContent Content { get; }
		public UNNotificationTrigger Trigger { get; }

		public static UNNotificationRequest FromIdentifier(string identifier, UNNotificationContent content, UNNotificationTrigger trigger) => new UNNotificationRequest(identifier, content, trigger);
	}

	public class UNNotification : NSObject
	{
		internal UNNotification(UNNotificationRequest request)
		{
			Request = request;
		}

		public UNNotificationRequest Request { get; }
	}

	public class UNNotificationAction : NSObject
	{
		protected UNNotificationAction(string identifier, string title, UNNotificationActionOptions options)
		{
			Identifier = identifier;
			Title = title;
			Options = options;
		}

		public string Identifier { get; }
		public string Title { get; }
		public UNNotificationActionOptions Options { get; }

		public static UNNotificationAction FromIdentifier(string identifier, string title, UNNotificationActionOptions options) => new UNNotificationAction(identifier, title, options);
	}

	public class UNTextInputNotificationAction : UNNotificationAction
	{
		UNTextInputNotificationAction(string identifier, string title, UNNotificationActionOptions options, string textInputButtonTitle, string textInputPlaceholder)
			: base(identifier, title, options)
		{
			TextInputButtonTitle = textInputButtonTitle;
			TextInputPlaceholder = textInputPlaceholder;
		}

		public string TextInputButtonTitle { get; }
		public string TextInputPlaceholder { get; }

		public static UNTextInputNotificationAction FromIdentifier(string identifier, string title, UNNotificationActionOptions options, string textInputButtonTitle, string textInputPlaceholder) =>
			new UNTextInputNotificationAction(identifier, title, options, textInputButtonTitle, textInputPlaceholder);
	}

	public class UNNotificationCategory : NSObject
	{
		UNNotificationCategory(string identifier, UNNotificationAction[] actions, string[] intentIdentifiers, UNNotificationCategoryOptions options)
		{
			Identifier = identifier;
			Actions = actions;
			IntentIdentifiers = intentIdentifiers;
			Options = options;
		}

		public string Identifier { get; }
		public UNNotificationAction[] Actions { get; }
		public string[] IntentIdentifiers { get; }
		public UNNotificationCategoryOptions Options { get; }

		public static UNNotificationCategory FromIdentifier(string identifier, UNNotificationAction[] actions, string[] intentIdentifiers, UNNotificationCategoryOptions options) =>
			new UNNotificationCategory(identifier, actions, intentIdentifiers, options);
	}

	public class UNNotificationResponse : NSObject
	{
		public const string DefaultActionIdentifier = "com.apple.UNNotificationDefaultActionIdentifier";
		public const string DismissActionIdentifier = "com.apple.UNNotificationDismissActionIdentifier";

		public UNNotificationResponse(UNNotification notification, string actionIdentifier)
		{
			Notification = notification;
			ActionIdentifier = actionIdentifier;
		}

		public UNNotification Notification { get; }
		public string ActionIdentifier { get; }
		public bool IsDefaultAction => ActionIdentifier == DefaultActionIdentifier;
		public bool IsDismissAction => ActionIdentifier == DismissActionIdentifier;
	}

	public class UNTextInputNotificationResponse : UNNotificationResponse
	{
		public UNTextInputNotificationResponse(UNNotification notification, string actionIdentifier, string userText) : base(notification, actionIdentifier)
		{
			UserText = userText;
		}

		public string UserText { get; }
	}

	public interface IUNUserNotificationCenterDelegate
	{
		void WillPresentNotification(UNUserNotificationCenter center, UNNotification notification, Action<UNNotificationPresentationOptions> completionHandler);
		void DidReceiveNotificationResponse(UNUserNotificationCenter center, UNNotificationResponse response, Action completionHandler);
	}

	public class UNUserNotificationCenterDelegate : NSObject, IUNUserNotificationCenterDelegate
	{
		public virtual void WillPresentNotification(UNUserNotificationCenter center, UNNotification notification, Action<UNNotificationPresentationOptions> completionHandler) =>
			completionHandler(UNNotificationPresentationOptions.None);

		public virtual void DidReceiveNotificationResponse(UNUserNotificationCenter center, UNNotificationResponse response, Action completionHandler) =>
			completionHandler();
	}

	public class UNUserNotificationCenter : NSObject
	{
		readonly List<UNNotificationRequest> pending = new List<UNNotificationRequest>();
		readonly List<UNNotification> delivered = new List<UNNotification>();
		NSSet<UNNotificationCategory> categories = new NSSet<UNNotificationCategory>();
		UNAuthorizationStatus status = UNAuthorizationStatus.NotDetermined;

		public static UNUserNotificationCenter Current { get; } = new UNUserNotificationCenter();

		public IUNUserNotificationCenterDelegate Delegate { get; set; }

		/// <summary>Nobody is asked here: the request is granted.</summary>
		public void RequestAuthorization(UNAuthorizationOptions options, Action<bool, NSError> completionHandler)
		{
			status = UNAuthorizationStatus.Authorized;
			completionHandler(true, null);
		}

		/// <summary>
		/// Only the authorization status is reported here; UserNotifications also reports alert,
		/// sound and badge settings.
		/// </summary>
		public void GetNotificationSettings(Action<UNNotificationSettings> completionHandler) => completionHandler(new UNNotificationSettings(status));

		public void SetNotificationCategories(NSSet<UNNotificationCategory> categories) => this.categories = categories;

		/// <summary>Queues the request; it is delivered, and shown to the delegate, when its trigger fires.</summary>
		public void AddNotificationRequest(UNNotificationRequest request, Action<NSError> completionHandler)
		{
			lock (pending)
			{
				pending.RemoveAll(r => r.Identifier == request.Identifier);
				pending.Add(request);
			}
			// A trigger that is not a time interval, or no trigger, fires after zero seconds here.
			var seconds = (request.Trigger as UNTimeIntervalNotificationTrigger)?.TimeInterval ?? 0;
			Timer timer = null;
			timer = new Timer(_ =>
			{
				timer.Dispose();
				Deliver(request);
			}, null, TimeSpan.FromSeconds(seconds), Timeout.InfiniteTimeSpan);
			completionHandler?.Invoke(null);
		}

		void Deliver(UNNotificationRequest request)
		{
			UNNotification notification;
			lock (pending)
			{
				if (!pending.Remove(request))
					return;
				notification = new UNNotification(request);
				delivered.RemoveAll(n => n.Request.Identifier == request.Identifier);
				delivered.Add(notification);
			}
			// The delegate is called on every delivery here, and the presentation options it
			// passes back are ignored. In UserNotifications it is called only while the app is in
			// the foreground, and those options decide how the notification is shown.
			Delegate?.WillPresentNotification(this, notification, _ => { });
		}

		public void GetDeliveredNotifications(Action<UNNotification[]> completionHandler)
		{
			UNNotification[] result;
			lock (pending)
				result = delivered.ToArray();
			completionHandler(result);
		}

		public void GetPendingNotificationRequests(Action<UNNotificationRequest[]> completionHandler)
		{
			UNNotificationRequest[] result;
			lock (pending)
				result = pending.ToArray();
			completionHandler(result);
		}

		public void RemoveDeliveredNotifications(string[] identifiers)
		{
			lock (pending)
				delivered.RemoveAll(n => identifiers.Contains(n.Request.Identifier));
		}

		public void RemovePendingNotificationRequests(string[] identifiers)
		{
			lock (pending)
				pending.RemoveAll(r => identifiers.Contains(r.Identifier));
		}
	}
}
