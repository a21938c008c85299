/*
 * Shows app notifications through the macOS user notification center and sends the user's clicks
 * back to the handler that made them. ShowNotification turns each visual from a handler into an
 * NSUserNotification. It writes button actions, the handler's type name, a fresh GUID tag and the
 * item id into the notification's userInfo, and records tag to Notification in a map guarded by
 * locker. DidActivateNotification reads those keys back, finds the handler and the Notification,
 * and runs PerformAction on the main thread. The removal methods find a notification by its tag,
 * and DidDeliverNotification plays an optional sound no more often than minSoundInterval allows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

using AppKit;
using Foundation;
using ObjCRuntime;

using MacApi.Foundation;

using MailClient.ErrorReporter;
using MailClient.Reminders;

namespace MailClient.UI.Notifications
{
	internal class SystemNotificationPresenter : NSUserNotificationCenterDelegate, INotificationPresenter
	{
		/// <summary>
		/// Supplies the NotificationHandlers that FindHandler searches by type name.
		/// </summary>
		private readonly Notifier notifier;
		/// <summary>
		/// The constructor makes this object the center's delegate, so delivery and activation
		/// callbacks arrive here.
		/// </summary>
		private NSUserNotificationCenter unc;
		/// <summary>
		/// Maps the GUID tag stored in each notification's userInfo to its Notification, and is
		/// only touched under locker. One Notification gets several tags when GetVisual yields
		/// several visuals.
		/// </summary>
		private Dictionary<string, Notification> notificationTags = new Dictionary<string, Notification>();
		/// <summary>
		/// Content type names whose delivered notifications a forced popup has already swept once;
		/// nothing here removes entries, so each type is swept once per presenter.
		/// </summary>
		private HashSet<string> cleared = new HashSet<string>();
		private object locker = new object();

		/// <summary>
		/// MinValue lets the first sound always play; minSoundInterval is in seconds.
		/// </summary>
		private DateTime lastSoundTime = DateTime.MinValue;
		internal double minSoundInterval = 4;

		public SystemNotificationPresenter(Notifier notifier)
		{
			this.notifier = notifier;
			unc = NSUserNotificationCenter.DefaultUserNotificationCenter;
			unc.Delegate = this;
		}

		public void ProcessResponse(string args)
		{
		}

		public bool ShowNotification(INotificationHandler notHandler, Notification n, string soundPath = null)
		{
			foreach (var nv in notHandler.GetVisual(n))
			{
				NSUserNotification un = new NSUserNotification();

				string title = nv.Caption ?? String.Empty;
				string subtitle = nv.Header?.Text;
				string text = nv.Text ?? String.Empty;

				un.Title = title;
				un.InformativeText = text;

				// Culture-sensitive comparison; a header equal to the caption, such as "Reminder"
				// and "Reminder", is not repeated as a subtitle.
				if (!string.IsNullOrEmpty(subtitle) && !title.Equals(subtitle, StringComparison.CurrentCulture))
				{
					un.Subtitle = subtitle;
				}

				NSMutableDictionary userInfo = new NSMutableDictionary();

				// Layout: the first reply button becomes inline reply, then the remaining buttons
				// in order give the other button, the action button and the additional menu. For
				// example, [Reply, Snooze, Open, Dismiss] maps Snooze to other, Open to action and
				// Dismiss to AdditionalAction0.
				if (nv.Buttons.Count > 0)
				{
					un.ShowsButtons(true);

					NotificationButton replyButton = nv.Buttons.FirstOrDefault(b => b.IsReplyButton);

					if (replyButton != null)
					{
						un.HasReplyButton = true;
						un.ResponsePlaceholder = nv.TextBoxDefaultText;
						userInfo[ReplyActionKey] = replyButton.Action;

						if (replyButton.Data != null)
						{
							userInfo[ReplyActionDataKey] = replyButton.Data;
						}
					}

					// With no reply button this keeps every button.
					var notReplyButtons = nv.Buttons.Where(b => b != replyButton).ToArray();
					if (notReplyButtons.Length > 0)
					{
						un.OtherButtonTitle = notReplyButtons[0].Text ?? String.Empty;
						userInfo[OtherActionKey] = notReplyButtons[0].Action;

						if (notReplyButtons[0].Data != null)
						{
							userInfo[OtherActionDataKey] = notReplyButtons[0].Data;
						}
					}

					if (notReplyButtons.Length > 1)
					{
						un.HasActionButton = true;
						un.ActionButtonTitle = notReplyButtons[1].Text ?? String.Empty;

						userInfo[PrimaryActionKey] = notReplyButtons[1].Action;

						if (notReplyButtons[1].Data != null)
						{
							userInfo[PrimaryActionDataKey] = notReplyButtons[1].Data;
						}
					}

					if (notReplyButtons.Length > 2)
					{
						// The menu identifier and the userInfo key are the same string, so
						// TryGetAdditionalActionIndex can recover the index on activation.
						var actions = new NSUserNotificationAction[notReplyButtons.Length - 2];

						for (int i = 0; i < actions.Length; i++)
						{
							var additionalButton = notReplyButtons[2 + i];

							userInfo[GetAdditionalActionKey(i)] = additionalButton.Action;

							if (additionalButton.Data != null)
							{
								userInfo[GetAdditionalActionDataKey(i)] = additionalButton.Data;
							}

							actions[i] = NSUserNotificationAction.GetAction(GetAdditionalActionIdentifier(i), additionalButton.Text);
						}

						un.AdditionalActions = actions;
						un.AlwaysShowAlternateActionMenu(true);
					}
				}

				// A fresh tag per visual, stored both as Identifier and under TagKey, links the
				// delivered notification back to n through notificationTags.
				string tag = Guid.NewGuid().ToString();
				un.Identifier = tag;

				lock (locker)
				{
					notificationTags[tag] = n;
				}

				// The content type lets a later forced popup sweep earlier notifications of the
				// same type.
				if (n.ContentType.FullName != null)
				{
					userInfo[ContentTypeKey] = n.ContentType.FullName;
				}

				userInfo[TagKey] = tag;

				if (!string.IsNullOrEmpty(nv.ItemId))
				{
					userInfo[ItemIdKey] = nv.ItemId;
				}

				// FindHandler later returns the first handler whose type Name equals this string.
				userInfo[HandlerKey] = notHandler.GetType().Name;

				if (soundPath != null)
				{
					userInfo[SoundPathKey] = soundPath;
				}

				un.UserInfo = userInfo;

				// TimeSpan.MinValue means no auto-hide. Otherwise a timer removes the notification
				// after ShowInterval and is kept in n.Tag so the callback can invalidate it.
				if (nv.ShowInterval != TimeSpan.MinValue)
				{
					n.Tag = NSTimer.CreateScheduledTimer(nv.ShowInterval, obj =>
					{
						RemoveNotificationFromTimer(n, un);
					});
				}

				// Forced popups are delivered at once, after clearing older delivered
				// notifications of this content type (first time per type only) and any with the
				// same item id. A null item id makes that second sweep return early.
				if (notHandler.IsForcedPopup)
				{
					if (!cleared.Contains(n.ContentType.FullName))
					{
						RemoveNotificationsWithUserInfoString(ContentTypeKey, n.ContentType.FullName);
						cleared.Add(n.ContentType.FullName);
					}

					RemoveNotificationsWithUserInfoString(ItemIdKey, un.ItemId());

					unc.DeliverNotification(un);
				}
				else
				{
					unc.ScheduleNotification(un);
				}
			}

			// Returns true whatever happened, including when GetVisual yields nothing.
			return true;
		}

		/// <summary>
		/// Collects matches first and removes them after the scan. An inner failure is reported
		/// silently as "Inner" and skips one entry. An outer failure is reported as "Outer", and
		/// matches already found are still removed.
		/// </summary>
		private void RemoveNotificationsWithUserInfoString(string key, string value)
		{
			var deliveredNotifications = unc.DeliveredNotifications;

			if (deliveredNotifications is null || deliveredNotifications.Length == 0 || value is null)
			{
				return;
			}

			var forRemoval = new List<NSUserNotification>();

			try
			{
				for (int i = 0; i < deliveredNotifications.Length; i++)
				{
					try
					{
						var n = deliveredNotifications[i];

						if (n is not null)
						{
							if (n.UserInfoString(key) == value)
							{
								forRemoval.Add(n);
							}
						}
					}
					catch (Exception ex)
					{
						ex.Data["Where"] = "Inner";
						Program.ErrorReporterFactory.Create().ReportException(ex, ReporterMode.Silent);
					}
				}
			}
			catch (Exception ex)
			{
				ex.Data["Where"] = "Outer";
				Program.ErrorReporterFactory.Create().ReportException(ex, ReporterMode.Silent);
			}

			foreach (var n in forRemoval)
			{
				unc.RemoveDeliveredNotification(n);
			}
		}

		public void RemoveNotification(INotificationHandler notHandler, Notification n)
		{
			RemoveNotification(n);
		}

		/// <summary>
		/// The search by value finds only the first tag for n. A missing n gives a default pair
		/// with a null key. If the center has no delivered list, the map entry is kept.
		/// </summary>
		public void RemoveNotification(Notification n)
		{
			lock (locker)
			{
				var pair = notificationTags.FirstOrDefault(k => k.Value == n);
				var tag = pair.Key;

				if (tag == null)
				{
					return;
				}

				if (unc.DeliveredNotifications == null)
				{
					return;
				}

				foreach (var not in unc.DeliveredNotifications)
				{
					if (not.Tag() == tag)
					{
						unc.RemoveDeliveredNotification(not);

						break;
					}
				}

				notificationTags.Remove(tag);
			}
		}

		/// <summary>
		/// Timer callback: withdraws the notification and stops the timer kept in n.Tag.
		/// </summary>
		private void RemoveNotificationFromTimer(Notification n, NSUserNotification un)
		{
			unc.RemoveDeliveredNotification(un);

			(n.Tag as NSTimer)?.Invalidate();
		}

		/// <summary>
		/// Takes a copy of notificationTags under locker and removes matches from that copy.
		/// </summary>
		public void RemoveNotificationForItem(object item)
		{
			KeyValuePair<string, Notification>[] snapshot;

			lock (locker)
			{
				snapshot = notificationTags.ToArray();
			}

			// Iterating a copy lets RemoveNotification delete map entries without breaking this
			// enumeration.
			foreach (var n in snapshot)
			{
				if (n.Value.Item is ReminderItem ri && ri.Item.Equals(item))
				{
					RemoveNotification(n.Value);
				}
			}
		}

		public void Uninitialize()
		{
		}

		/// <summary>
		/// Returning true asks the center to show notifications even while the app is frontmost.
		/// </summary>
		public override bool ShouldPresentNotification(NSUserNotificationCenter center, NSUserNotification notification)
		{
			return true;
		}

		/// <summary>
		/// Exceptions from reading preferences or playing the sound are swallowed so delivery is
		/// not disturbed.
		/// </summary>
		public override void DidDeliverNotification(NSUserNotificationCenter center, NSUserNotification n)
		{
			try
			{
				if (n.ShouldPlaySound(out string? path))
				{
					if (EnsureSufficientIntervalBetweenSounds())
					{
						var soundUrl = new NSUrl(path, false);
						var nsSound = new NSSound(soundUrl, false);
						nsSound.Play();
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Example with the default 4: a sound at t=0 s allows the next at t=4 s. A delivery at t=3
		/// s is silent and leaves lastSoundTime unchanged.
		/// </summary>
		private bool EnsureSufficientIntervalBetweenSounds()
		{
			var now = DateTime.UtcNow;
			if (now >= lastSoundTime.AddSeconds(minSoundInterval))
			{
				lastSoundTime = now;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Acts only when a handler is found and either the tag maps to a Notification or an item
		/// id exists. In every case, even after an exception, the delivered notification is
		/// withdrawn at the end.
		/// </summary>
		public override void DidActivateNotification(NSUserNotificationCenter center, NSUserNotification un)
		{
			try
			{
				INotificationHandler handler = FindHandler(un);

				if (handler != null)
				{
					var tag = un.Tag();
					var itemId = un.ItemId();
					Notification notification = null;

					lock (locker)
					{
						if (tag != null)
						{
							notificationTags.TryGetValue(tag, out notification);
						}
					}

					if (notification != null || !string.IsNullOrEmpty(itemId))
					{
						var action = string.Empty;
						string data = null;
						string text = null;

						switch (un.ActivationType)
						{
							// A body click keeps action empty, so the handler gets "" for a plain
							// open.
							case NSUserNotificationActivationType.ContentsClicked:
								// Do nothing
								break;

							case NSUserNotificationActivationType.ActionButtonClicked:
								action = un.UserInfo?[PrimaryActionKey]?.ToString();
								data = un.UserInfo?[PrimaryActionDataKey]?.ToString();
								break;

							case NSUserNotificationActivationType.AdditionalActionClicked:
								{
									// The menu identifier, such as "AdditionalAction1", selects
									// which stored action and data keys to read.
									if (TryGetAdditionalActionIndex(un.AdditionalActivationAction?.Identifier?.ToString(), out var index))
									{
										action = un.UserInfo?[GetAdditionalActionKey(index)]?.ToString();
										data = un.UserInfo?[GetAdditionalActionDataKey(index)]?.ToString();
									}
								}
								break;

							case NSUserNotificationActivationType.Replied:
								action = un.UserInfo?[ReplyActionKey]?.ToString();
								data = un.UserInfo?[ReplyActionDataKey]?.ToString();
								text = un.Response?.Value;
								break;

							default:
								break;
						}

						// Missing userInfo keys yield null, so the handler always gets a non-null
						// action.
						if (action == null)
						{
							action = String.Empty;
						}

						// The lambda captures notification before the tag is dropped below, so it
						// still has the object when it runs.
						NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
						{
							if (notification != null)
							{
								handler.PerformAction(notification, action, data, itemId: itemId, text: text);
							}
							else
							{
								if (itemId != null)
								{
									handler.PerformAction(itemId, action, data, text);
								}
							}
						});

						if (tag != null)
						{
							lock (locker)
							{
								notificationTags.Remove(tag);
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}

			unc.RemoveDeliveredNotification(un);
		}

		// https://github.com/xamarin/xamarin-macios/issues/22322
		[Export("userNotificationCenter:didDismissAlert:")]
		public virtual void DidDismissAlert(NSUserNotificationCenter center, NSUserNotification un)
		{
		}

		/// <summary>
		/// Returns null when userInfo has no handler name or no handler's type Name matches.
		/// </summary>
		private INotificationHandler FindHandler(NSUserNotification un)
		{
			var handler = un.UserInfo?[HandlerKey]?.ToString();

			if (handler != null)
			{
				foreach (INotificationHandler h in notifier.NotificationHandlers)
				{
					if (h.GetType().Name == handler)
					{
						return h;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Example: index 1 gives "AdditionalAction1", and the data key below gives
		/// "AdditionalAction1Data".
		/// </summary>
		private static NSString GetAdditionalActionKey(int index)
		{
			return $"{AdditionalActionIdentifierPrefix}{index}";
		}

		private static NSString GetAdditionalActionDataKey(int index)
		{
			return $"{AdditionalActionIdentifierPrefix}{index}Data";
		}

		private static string GetAdditionalActionIdentifier(int index)
		{
			return $"{AdditionalActionIdentifierPrefix}{index}";
		}

		/// <summary>
		/// NumberStyles.None rejects signs and spaces, so "AdditionalAction-1" fails, while
		/// "AdditionalAction12" gives 12. Failure sets index to -1.
		/// </summary>
		private static bool TryGetAdditionalActionIndex(string identifier, out int index)
		{
			if (
				identifier != null &&
				identifier.StartsWith(AdditionalActionIdentifierPrefix, StringComparison.Ordinal) &&
				int.TryParse(
					identifier.Substring(AdditionalActionIdentifierPrefix.Length),
					NumberStyles.None,
					CultureInfo.InvariantCulture,
					out index))
			{
				return true;
			}

			index = -1;
			return false;
		}

		/// <summary>
		/// userInfo keys shared by ShowNotification, which writes them, and activation, which reads
		/// them. ShouldPlaySound uses the literal "SoundName", which must stay equal to
		/// SoundPathKey.
		/// </summary>
		public const string OtherActionKey = "OtherAction";
		public const string OtherActionDataKey = "OtherActionData";
		public const string PrimaryActionKey = "PrimaryAction";
		public const string PrimaryActionDataKey = "PrimaryActionData";
		public const string ReplyActionKey = "ReplyAction";
		public const string ReplyActionDataKey = "ReplyActionData";
		public const string AdditionalActionIdentifierPrefix = "AdditionalAction";

		public const string ItemIdKey = "ItemId";
		public const string ContentTypeKey = "ContentType";
		public const string SoundPathKey = "SoundName";
		public const string TagKey = "Tag";
		public const string HandlerKey = "Handler";
	}

	/// <summary>
	/// The setters below write underscored keys by key-value coding only when the selector is
	/// answered, and do nothing otherwise.
	/// </summary>
	internal static class Extensions
	{
		public static void ShowsButtons(this NSUserNotification n, bool value)
		{
			Selector s = new Selector("set_showsButtons:");

			if (n.RespondsToSelector(s))
			{
				n.SetValueForKey(NSNumber.FromBoolean(value), new NSString("_showsButtons"));
			}
		}

		public static void AlwaysShowAlternateActionMenu(this NSUserNotification n, bool value)
		{
			Selector s = new Selector("set_alwaysShowAlternateActionMenu:");

			if (n.RespondsToSelector(s))
			{
				n.SetValueForKey(new NSNumber(value ? 1 : 0), new NSString("_alwaysShowAlternateActionMenu"));
			}
		}

		public static void AlternateActionButtonTitles(this NSUserNotification n, string[] titles)
		{
			Selector s = new Selector("set__alternateActionButtonTitles:");

			if (n.RespondsToSelector(s))
			{
				n.SetValueForKey(NSArray.FromStrings(titles), new NSString("_alternateActionButtonTitles"));
			}
		}

		/// <summary>
		/// Sets path once the plays-sound flag is set, yet may still return false when the
		/// screen-locked flag is set and the screen is locked. Without a string sound entry or
		/// readable preferences, it returns false with path null.
		/// </summary>
		public static bool ShouldPlaySound(this NSUserNotification n, [NotNullWhen(true)] out string? path)
		{
			if (n.UserInfo != null && n.UserInfo.TryGetValue(new NSString("SoundName"), out NSObject val))
			{
				if (val is NSString s)
				{
					string bid = NSBundle.MainBundle.BundleIdentifier;

					if (NotificationCenterPreferences.Shared.ReadPreferencesForBundleId(bid, out var bundleSettings))
					{
						if (((int)bundleSettings.Flags & 4) != 0) // kPlaysSoundFlag
						{
							path = s.ToString();
							return ((int)bundleSettings.Flags & 4096) == 0 || !MacApi.CoreGraphics.Quartz.IsScreenLocked(); // kScreenLockedFlag
						}
					}
				}
			}

			path = null;
			return false;
		}

		/// <summary>
		/// Returns null when there is no userInfo, the key is absent, or the value is not an
		/// NSString.
		/// </summary>
		public static string UserInfoString(this NSUserNotification n, string key)
		{
			if (n.UserInfo != null && n.UserInfo.TryGetValue(new NSString(key), out NSObject val))
			{
				if (val is NSString str)
				{
					return str.ToString();
				}
			}

			return null;
		}

		/// <summary>
		/// Tag, ItemId and ContentType read back the keys ShowNotification wrote.
		/// </summary>
		public static string Tag(this NSUserNotification n)
		{
			return UserInfoString(n, SystemNotificationPresenter.TagKey);
		}

		public static string ItemId(this NSUserNotification n)
		{
			return UserInfoString(n, SystemNotificationPresenter.ItemIdKey);
		}

		public static string ContentType(this NSUserNotification n)
		{
			return UserInfoString(n, SystemNotificationPresenter.ContentTypeKey);
		}
	}
}
