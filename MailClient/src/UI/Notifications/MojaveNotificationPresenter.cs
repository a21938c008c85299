using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppKit;
using Foundation;
using MailClient.Accounts;
using MailClient.Interop.MailClientApplication;
using MailClient.Utils;
using System.Windows.Forms.Mac;
using UserNotifications;

namespace MailClient.UI.Notifications
{
    /// <summary>
    /// Presents notifications through UNUserNotificationCenter and acts as its delegate, so it both
    /// shows alerts and receives the user's responses. Everything a response needs for routing is
    /// stored in the notification's userInfo, because the response may arrive in a later process or
    /// a different profile.
    /// </summary>
    class MojaveNotificationPresenter : UNUserNotificationCenterDelegate, INotificationPresenter
    {
        Notifier notifier;

        // UserInfo dictionary keys
        const string HandlerKey = "Handler";
        const string ItemIdKey = "ItemId";
        const string ContentTypeKey = "ContentType";
        const string ProfilePathKey = "ProfilePath";
        const string RequestIdKey = "RequestId";
        /// <summary>
        /// Each native action ID is stored in userInfo under this prefix, mapping to the handler's
        /// action string, e.g. "ActionMap:renrilio.Action0" -&gt; the first regular button's Action.
        /// </summary>
        const string ActionMapPrefix = "ActionMap:";
        const string ActionDataMapPrefix = "ActionDataMap:";
        const string ReplyActionMapKey = "ReplyAction";
        const string DefaultActionName = "";

        // Command-line identifier for forwarded notification responses
        internal const string NotificationResponseArgName = "/notification-response";

        // Track registered categories to avoid duplicate registration
        private ConcurrentDictionary<string, UNNotificationCategory> registeredCategories = new ConcurrentDictionary<string, UNNotificationCategory>();

        public MojaveNotificationPresenter(Notifier notifier)
        {
            this.notifier = notifier;
            // The delegate is set before authorization is requested so that responses delivered at
            // launch are not missed.
            UNUserNotificationCenter.Current.Delegate = this;
            RequestAuthorizationIfNecessary();
        }

        public bool ShowNotification(INotificationHandler handler, Notification notification, string soundPath = null)
        {
            foreach (NotificationVisual visual in handler.GetVisual(notification))
            {
                AddNativeNotificationRequest(handler, visual, notification, soundPath);
            }
            return true;
        }

        /// <summary>
        /// Registers the notification and creates a <see cref="UNNotificationRequest"/> to present it.
        /// </summary>
        protected virtual void AddNativeNotificationRequest(INotificationHandler handler, NotificationVisual visual, Notification notification, string soundPath)
        {
            Console.WriteLine($"AddNativeNotificationRequest({visual.Caption}, {visual.Text})");

            // Returns null when soundPath is null, which makes the category token "nosound".
            string soundName = Path.GetFileName(soundPath);

            // Generates unique identifier for the UNNotificationRequest
            string identifier = Guid.NewGuid().ToString();

            // Create a content-aware category identifier
            var categoryId = BuildCategoryId(handler, notification, visual, soundName ?? "nosound");

            // Collect actions
            var nativeActions = new List<UNNotificationAction>();
            var categoryOptions = UNNotificationCategoryOptions.None;
            var actionMap = new Dictionary<string, string>();
            var actionDataMap = new Dictionary<string, string>();

            // Reply text input action — separate for correct foreground/background handling
            var replyButton = visual.Buttons.FirstOrDefault(b => b.IsReplyButton);
            // At most one reply button is used; the first one with IsReplyButton wins and any
            // others are treated as regular buttons.
            if (replyButton != null)
            {
                var replyLabel = replyButton.Text ?? "Reply";
                var replyActionId = GetNativeActionIdentifier(ReplyActionMapKey);
                var textInputAction = UNTextInputNotificationAction.FromIdentifier(
                    replyActionId, replyLabel, UNNotificationActionOptions.Foreground,
                    replyLabel, visual.TextBoxDefaultText ?? string.Empty);
                nativeActions.Add(textInputAction);
                actionMap[replyActionId] = replyButton.Action ?? DefaultActionName;
                if (!string.IsNullOrEmpty(replyButton.Data))
                    actionDataMap[replyActionId] = replyButton.Data;
            }

            // Regular buttons with foreground/background options from action name
            var regularButtons = visual.Buttons.Where(b => b != replyButton).ToArray();
            // Action IDs come from the button's position, "renrilio.Action0", "renrilio.Action1", and so on.
            // They are resolved back through the per-notification action map, so the same ID can
            // mean different actions in different notifications of one category.
            for (int i = 0; i < regularButtons.Length; i++)
            {
                var button = regularButtons[i];
                var actionId = GetNativeActionIdentifier($"Action{i}");
                var options = GetOptionsFromAction(button.Action ?? DefaultActionName);

                var native = UNNotificationAction.FromIdentifier(actionId, button.Text ?? string.Empty, options);
                nativeActions.Add(native);
                actionMap[actionId] = button.Action ?? DefaultActionName;
                if (!string.IsNullOrEmpty(button.Data))
                    actionDataMap[actionId] = button.Data;
            }

            // Register category if this is a new content pattern
            RegisterCategoryIfNeeded(categoryId, nativeActions, categoryOptions);

            var content = new UNMutableNotificationContent
            {
                Title = visual.Caption ?? string.Empty,
                Body = visual.Text ?? string.Empty,

                // Represents the content type that corresponds to the UNNotificationRequest
                CategoryIdentifier = categoryId
            };

            // The subtitle is skipped when it would repeat the title.
            if (!string.IsNullOrEmpty(visual.Header?.Text) && !content.Title.Equals(visual.Header.Text, StringComparison.CurrentCulture))
            {
                content.Subtitle = visual.Header.Text;
            }
            if (!string.IsNullOrWhiteSpace(visual.AdditionalText))
            {
                content.Body = content.Body + Environment.NewLine + visual.AdditionalText;
            }
            if (!string.IsNullOrWhiteSpace(visual.AttributionText))
            {
                content.Body = content.Body + Environment.NewLine + visual.AttributionText;
            }

            // Store handler, item, and action map in userInfo so response handler can route events back
            var userInfo = BuildUserInfo(handler, notification, visual, actionMap, actionDataMap);
            userInfo[(NSString)RequestIdKey] = (NSString)identifier;
            content.UserInfo = userInfo;

            if (soundPath != null)
            {
                content.Sound = UNNotificationSound.GetSound(Path.GetFileName(soundPath));
            }

            // TimeSensitive is applied only on Monterey or later and only for the highest
            // priority.
            if (NSProcessInfo.ProcessInfo.IsMontereyOrHigher() && handler.Priority == NotificationPriorty.Highest)
            {
                // Must be exercised cautiously, under certain circumstances, the Focus (Do Not Disturb) can be enabled by the user that suppress all notifications.
                // https://developer.apple.com/documentation/usernotifications/unnotificationinterruptionlevel/timesensitive
                content.InterruptionLevel = UNNotificationInterruptionLevel.TimeSensitive;
            }

            if (handler.IsForcedPopup)
            {
                // Remove any existing (delivered or pending) forced-popup notifications for the
                // same handler, content type and item before adding the new one.
                RemoveDuplicateForcedNotificationsForHandler(handler, notification, visual, identifier);
            }

            // The one-second, non-repeating trigger delivers the notification almost at once; the
            // random GUID identifier means each call adds a new request rather than replacing an
            // earlier one.
            UNTimeIntervalNotificationTrigger trigger = UNTimeIntervalNotificationTrigger.CreateTrigger(1, false);
            var request = UNNotificationRequest.FromIdentifier(identifier, content, trigger);

            UNUserNotificationCenter.Current.AddNotificationRequest(request, (NSError error) =>
            {
            });
        }

        void RegisterCategoryIfNeeded(string categoryId, List<UNNotificationAction> actions, UNNotificationCategoryOptions options)
        {
            // A category is registered once per ID; later notifications reuse the actions that
            // were registered first.
            if (registeredCategories.ContainsKey(categoryId)) return;

            var category = UNNotificationCategory.FromIdentifier(categoryId, actions.ToArray(), Array.Empty<string>(), options);
            if (registeredCategories.TryAdd(categoryId, category))
            {
                // SetNotificationCategories replaces the whole set, so every known category is
                // passed each time, not only the new one.
                UNUserNotificationCenter.Current.SetNotificationCategories(new NSSet<UNNotificationCategory>(registeredCategories.Values.ToArray()));
            }
        }

        protected virtual void RegisterCategory(INotificationHandler handler, NotificationVisual visual, Notification notification)
        {

        }

        /// <summary>
        /// Removes notification.
        /// </summary>
        public void RemoveNotification(INotificationHandler notHandler, Notification n)
        {
            string handlerName = notHandler.GetType().Name;
            // This has to match the ContentType value written by BuildUserInfo, or nothing is
            // removed.
            string contentType = n.ContentType.FullName ?? n.ContentType.Name;

            ScanDeliveredAndRemove(ui =>
                ReadUserInfoString(ui, HandlerKey) == handlerName &&
                ReadUserInfoString(ui, ContentTypeKey) == contentType);
        }

        /// <summary>
        /// Removes a notification for a specific item (MailItem, EventItem, TaskItem)
        /// that has the same AccountId and PersistentId.
        /// </summary>
        public void RemoveNotificationForItem(object item)
        {
            if (TryGetItemIdFromObject(item, out string itemId))
            {
                // Scanning and removing are skipped while the app is terminating.
                if (!AppKit.NSApplication.SharedApplication.IsTerminating())
                {
                    ScanDeliveredAndRemove(ui => ReadUserInfoString(ui, ItemIdKey) == itemId);
                }
            }
        }

        /// <summary>
        /// Releases all unmanaged resources used by this object.
        /// </summary>
        public void Uninitialize()
        {
            Console.WriteLine("Uninitailize");
            // If this presenter is still installed, clear the delegate.
            if (UNUserNotificationCenter.Current.Delegate == this)
            {
                UNUserNotificationCenter.Current.Delegate = null;
            }
            registeredCategories.Clear();
        }

        /// <summary>
        /// A method that requests to be shown when the user interacts with notifications.
        /// </summary>
        public void RequestAuthorizationIfNecessary()
        {
            UNUserNotificationCenter center = UNUserNotificationCenter.Current;
            center.GetNotificationSettings(settings =>
            {
                Console.WriteLine($"GetNotificationSettings => {settings}");
                // Calling other methods of UNUserNotificationCenter only works if our app has permission to display alerts, 
                // play sounds, or badge its icon. Our app requests these permissions when it launches by calling the 
                // requestAuthorization(options:completion:) method.
                var request = UNAuthorizationOptions.Alert | UNAuthorizationOptions.Sound | UNAuthorizationOptions.Badge | UNAuthorizationOptions.TimeSensitive;
                // Authorization is requested on every call, whatever the current settings are.
                center.RequestAuthorization(request, (granted, error) =>
                {
                    Console.WriteLine($"RequestAuthorization => {granted}, {error}");
                });
            });
        }


        // --- Helpers ---

        /// <summary>
        /// Build the NSDictionary userInfo for notification callbacks.
        /// Stores handler name, content type, item ID, and a map of native action IDs to our action strings.
        /// </summary>
        static NSMutableDictionary BuildUserInfo(INotificationHandler handler, Notification notification, NotificationVisual visual, Dictionary<string, string> actionMap, Dictionary<string, string> actionDataMap)
        {
            var dict = new NSMutableDictionary
            {
                [(NSString)HandlerKey] = (NSString)handler.GetType().Name,
                [(NSString)ContentTypeKey] = (NSString)(notification.ContentType.FullName ?? notification.ContentType.Name),
                [(NSString)ProfilePathKey] = (NSString)(Program.DbLocation ?? string.Empty)
            };
            // Item removal and PerformAction both depend on ItemId; without it, responses do
            // nothing.
            if (!string.IsNullOrEmpty(visual.ItemId))
            {
                dict[(NSString)ItemIdKey] = (NSString)visual.ItemId;
            }
            foreach (var kv in actionMap)
            {
                dict[(NSString)(ActionMapPrefix + kv.Key)] = (NSString)kv.Value;
            }
            foreach (var kv in actionDataMap)
            {
                dict[(NSString)(ActionDataMapPrefix + kv.Key)] = (NSString)kv.Value;
            }
            return dict;
        }

        /// <summary>
        /// Removes existing delivered or pending forced-popup notifications for the same handler,
        /// content type, and item before a new one is added.
        /// </summary>
        void RemoveDuplicateForcedNotificationsForHandler(INotificationHandler handler, Notification notification, NotificationVisual visual)
        {
            string handlerName = handler.GetType().Name;
            string contentType = notification.ContentType.FullName ?? notification.ContentType.Name;
            string itemId = visual.ItemId;

            // An empty itemId widens the match to every notification from this handler and content
            // type.
            ScanDeliveredAndRemove(ui =>
                ReadUserInfoString(ui, HandlerKey) == handlerName &&
                ReadUserInfoString(ui, ContentTypeKey) == contentType &&
                (string.IsNullOrEmpty(itemId) || ReadUserInfoString(ui, ItemIdKey) == itemId));
        }

        void RemoveDuplicateForcedNotificationsForHandler(INotificationHandler handler, Notification notification, NotificationVisual visual, string keepIdentifier)
        {
            string handlerName = handler.GetType().Name;
            string contentType = notification.ContentType.FullName ?? notification.ContentType.Name;
            string itemId = visual.ItemId;

            ScanDeliveredAndRemove(ui =>
                ReadUserInfoString(ui, RequestIdKey) != keepIdentifier &&
                ReadUserInfoString(ui, HandlerKey) == handlerName &&
                ReadUserInfoString(ui, ContentTypeKey) == contentType &&
                (string.IsNullOrEmpty(itemId) || ReadUserInfoString(ui, ItemIdKey) == itemId));
        }

        INotificationHandler FindHandlerByName(string handlerName)
        {
            if (handlerName == null) return null;
            // Handlers are matched by simple type name, the same value written under HandlerKey.
            return notifier.NotificationHandlers.FirstOrDefault(h => h.GetType().Name == handlerName);
        }

        /// <summary>
        /// Builds a stable, content-aware category ID so that each notification "type"
        /// has its own UNNotificationCategory with the correct actions.
        /// </summary>
        static string BuildCategoryId(INotificationHandler handler, Notification notification, NotificationVisual visual, string soundName)
        {
            // Example result: "renrilio-mailhandler-mailitem-sdefault-a2-nosound-h&lt;hash&gt;" for a mail
            // handler with two buttons and no sound; the hash covers the button labels and kinds.
            string scenario = NormalizeCategoryToken(visual.Scenario.ToString());
            int buttonCount = visual.Buttons.Count;
            string handlerName = NormalizeCategoryToken(handler.GetType().Name);
            string contentType = NormalizeCategoryToken(notification.ContentType.Name);
            string sound = NormalizeCategoryToken(soundName);
            string signature = string.Join("\u001f", visual.Buttons.Select(b =>
                (b.IsReplyButton ? "r" : "b") + ":" + GetOptionsFromAction(b.Action ?? DefaultActionName) + ":" + (b.Text ?? string.Empty)))
                + "\u001f" + (visual.TextBoxDefaultText ?? string.Empty);
            string actionsHash;
            using (var sha = System.Security.Cryptography.SHA256.Create())
                actionsHash = BitConverter.ToString(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(signature)), 0, 8).Replace("-", "").ToLowerInvariant();
            return $"renrilio-{handlerName}-{contentType}-s{scenario}-a{buttonCount}-{sound}-h{actionsHash}";
        }

        static string NormalizeCategoryToken(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return "none";

            var sb = new System.Text.StringBuilder(value.Length);
            foreach (var ch in value)
            {
                // Any other character becomes '-', so different inputs can map to the same token.
                if (char.IsLetterOrDigit(ch) || ch == '-' || ch == '_')
                    sb.Append(char.ToLowerInvariant(ch));
                else
                    sb.Append('-');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Stable native action identifier from a logical suffix.
        /// </summary>
        static string GetNativeActionIdentifier(string suffix)
        {
            return "renrilio." + suffix;
        }

        /// <summary>
        /// Infers foreground/background options based on action name patterns.
        /// </summary>
        internal static UNNotificationActionOptions GetOptionsFromAction(string action)
        {
            // A case-insensitive substring match, so an action such as "AddReminder" opens the
            // app. A null action throws here, which is why callers pass DefaultActionName.
            var foregroundPatterns = new[] { "Create", "Reply", "Forward", "Add", "Custom" };
            foreach (var pattern in foregroundPatterns)
            {
                if (action.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0)
                    return UNNotificationActionOptions.Foreground;
            }
            return UNNotificationActionOptions.None;
        }

        static string ReadUserInfoString(NSDictionary dict, string key)
        {
            // Missing keys, non-string values and a null dictionary all read as empty, so
            // comparisons against these keys never have to deal with null.
            if (dict == null) return string.Empty;
            if (dict.TryGetValue((NSString)key, out NSObject value) && value is NSString str)
                return str.ToString();
            return string.Empty;
        }

        /// <summary>
        /// Scans both delivered (in notification center) and pending (queued, not yet displayed)
        /// notifications and removes those whose userInfo matches the predicate.
        /// </summary>
        static void ScanDeliveredAndRemove(Func<NSDictionary, bool> predicate)
        {
            var center = UNUserNotificationCenter.Current;

            // Both scans run asynchronously; removal happens after this method returns, in
            // callback order.
            center.GetDeliveredNotifications(delivered =>
            {
                var ids = delivered
                    .Where(n => predicate(n.Request.Content.UserInfo))
                    .Select(n => n.Request.Identifier)
                    .ToArray();
                if (ids.Length > 0)
                    center.RemoveDeliveredNotifications(ids);
            });

            center.GetPendingNotificationRequests(pending =>
            {
                var ids = pending
                    .Where(r => predicate(r.Content.UserInfo))
                    .Select(r => r.Identifier)
                    .ToArray();
                if (ids.Length > 0)
                    center.RemovePendingNotificationRequests(ids);
            });
        }

        static bool TryGetItemIdFromObject(object item, out string itemId)
        {
            if (item is MailClient.Storage.Application.Event.EventItem ev)
            {
                itemId = $"EVENT#{ev.AccountId}#{ev.ComponentUid}";
                // Recurring instances add their recurrence ID so that a single occurrence can be
                // removed without touching others in the series.
                if (ev.Type == MailClient.Schedule.Recurrence.RecurringItemType.RecurringInstance)
                    itemId += $"#{ev.RecurrenceIdUtc}";
                return true;
            }
            if (item is MailClient.Storage.Application.Task.TaskItem task)
            {
                itemId = $"TASK#{task.AccountId}#{task.ComponentUid}";
                if (task.Type == MailClient.Schedule.Recurrence.RecurringItemType.RecurringInstance)
                    itemId += $"#{task.RecurrenceIdUtc}";
                return true;
            }
            if (item is MailClient.Storage.Application.Mail.MailItem mail)
            {
                var persistentId = mail.GetPersistentId();
                // Mail without a persistent ID cannot be matched, so nothing is removed for it.
                if (!string.IsNullOrEmpty(persistentId))
                {
                    itemId = $"MAIL#{persistentId}";
                    return true;
                }
            }
            itemId = null;
            return false;
        }

        /// <summary>
        /// Asks the delegate how to handle a notification that arrived while the app is in the foreground.
        /// </summary>
        public override void WillPresentNotification(UNUserNotificationCenter center, UNNotification notification, Action<UNNotificationPresentationOptions> completionHandler)
        {
            // Make sure you call this method at the end.
            Console.WriteLine($"WillPresentNotification: {notification}");
            // Foreground notifications are still shown as a banner, added to the list and play
            // their sound.
            completionHandler(UNNotificationPresentationOptions.Sound | UNNotificationPresentationOptions.List | UNNotificationPresentationOptions.Banner);
        }

        /// <summary>
        /// Asks the delegate to process the users response to a delivered notification or launch app from notification.
        /// </summary>
        public override void DidReceiveNotificationResponse(UNUserNotificationCenter center, UNNotificationResponse response, Action completionHandler)
        {
            // Take the appropriate action for selectedAction
            Console.WriteLine($"DidReceiveNotificationResponse: {response}");

            try
            {
                var request = response.Notification.Request;
                var userInfo = request.Content.UserInfo;
                var profilePath = ReadUserInfoString(userInfo, ProfilePathKey);

                // A notification from another profile is routed to that profile; an empty path is
                // handled locally.
                if (!string.IsNullOrEmpty(profilePath) && !IsCurrentProfile(profilePath))
                {
                    // Marshal to main thread for Launch Services and AppKit calls
                    AppKit.NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
                        RouteToProfile(profilePath, response, userInfo));
                }
                else
                {
                    // Current profile path matches — process locally.
                    ProcessResponseLocally(userInfo, response, center, request.Identifier);
                }
            }
            catch (Exception)
            {
            }

            // Acknowledge the response ASAP — deferred notifications keep Notification Center busy.
            completionHandler();
        }

        static bool IsCurrentProfile(string profilePath)
        {
            var dbLocation = Program.DbLocation;
            // If there is no current DB location, every profile counts as current.
            if (string.IsNullOrEmpty(dbLocation)) return true;
            return PathUtils.GetFullPath(dbLocation).Equals(PathUtils.GetFullPath(profilePath), StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Routes a notification response to the correct profile that owns the notification.
        /// Tries IPC to a running instance first, then launches the process if needed.
        /// </summary>
        private void RouteToProfile(string profilePath, UNNotificationResponse response, NSDictionary userInfo)
        {
            var responseData = BuildResponseData(userInfo, response, profilePath);

            var profile = ProfileManager.Instance.ProfileFromPath(profilePath);
            if (profile == null)
            {
                // Profile not found — process locally
                System.Diagnostics.Trace.WriteLine("Profile not found for path: " + profilePath + ", processing locally as fallback");
                ProcessResponseLocally(userInfo, response, UNUserNotificationCenter.Current, response.Notification.Request.Identifier);
                // Note: completionHandler is called by the caller (DidReceiveNotificationResponse) after this returns
                return;
            }

            // A null client means no running instance answered the ping.
            using (var client = ConnectToProfile(profile.Path))
            {
                if (client != null)
                {
                    // Profile instance is running — forward via IPC
                    System.Diagnostics.Trace.WriteLine("Profile '" + profile.Name + "' is running, forwarding notification via IPC");
                    client.Activate();
                    client.ProcessToastNotification(responseData.ToQueryString());
                }
                else
                {
                    // Profile instance is not running — launch it with notification data
                    System.Diagnostics.Trace.WriteLine("Profile '" + profile.Name + "' is not running, launching with notification data");
                    // The query string is passed quoted as the value of /notification-response.
                    ProfileManager.LaunchProfile(null, profile,
                        NotificationResponseArgName + " \"" + responseData.ToQueryString() + "\"");
                }
                // Note: completionHandler is called by the caller (DidReceiveNotificationResponse) after this returns
            }
        }

        /// <summary>
        /// Connects to a MailClientApplication instance at the given profile path.
        /// </summary>
        private static IMailClientApplication ConnectToProfile(string path)
        {
            IMailClientApplication result = null;
            try
            {
                result = MailClientApplicationClient.ConnectToPreviousInstance(path);
                // Ping confirms the instance is actually alive; any failure disposes the partial
                // client and returns null.
                result.Ping();
                return result;
            }
            catch
            {
                result?.Dispose();
                return null;
            }
        }

        /// <summary>
        /// Builds NotificationResponseData from the notification userInfo and response.
        /// </summary>
        private static NotificationResponseData BuildResponseData(NSDictionary userInfo, UNNotificationResponse response, string profilePath)
        {
            var handlerName = ReadUserInfoString(userInfo, HandlerKey);
            var itemId = ReadUserInfoString(userInfo, ItemIdKey);
            string action = DefaultActionName;
            string actionData = null;

            // A tap on the notification body or a dismissal forwards an empty action.
            if (!response.IsDefaultAction && !response.IsDismissAction)
            {
                var responseActionId = response.ActionIdentifier?.ToString() ?? string.Empty;
                action = ReadUserInfoString(userInfo, ActionMapPrefix + responseActionId);
                actionData = ReadUserInfoString(userInfo, ActionDataMapPrefix + responseActionId);
            }

            string inputValue = null;
            if (response is UNTextInputNotificationResponse textInputResponse)
            {
                inputValue = textInputResponse.UserText;
            }

            return new NotificationResponseData
            {
                ProfilePath = profilePath,
                HandlerName = handlerName,
                ItemId = itemId,
                Action = action,
                ActionData = actionData,
                InputValue = inputValue
            };
        }

        void ProcessResponseLocally(NSDictionary userInfo, UNNotificationResponse response, UNUserNotificationCenter center, string requestIdentifier)
        {
            var handlerName = ReadUserInfoString(userInfo, HandlerKey);
            var handler = FindHandlerByName(handlerName);
            if (handler != null)
            {
                var itemId = ReadUserInfoString(userInfo, ItemIdKey);
                string action = DefaultActionName;
                string actionData = null;

                // A default tap and a dismissal both resolve to DefaultActionName with no action
                // data.
                if (!response.IsDefaultAction)
                {
                    if (response.IsDismissAction)
                    {
                        action = DefaultActionName;
                    }
                    else
                    {
                        var responseActionId = response.ActionIdentifier?.ToString() ?? string.Empty;
                        action = ReadUserInfoString(userInfo, ActionMapPrefix + responseActionId);
                        actionData = ReadUserInfoString(userInfo, ActionDataMapPrefix + responseActionId);
                    }
                }

                string inputValue = null;
                if (response is UNTextInputNotificationResponse textInputResponse)
                {
                    inputValue = textInputResponse.UserText;
                }

                // Marshal back to main thread — handler does synchronous SQLite reads/writes
                if (!string.IsNullOrEmpty(itemId))
                {
                    AppKit.NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
                        handler.PerformAction(itemId, action, actionData, inputValue));
                }

                // Remove the launch notification
                center.RemoveDeliveredNotifications(new[] { requestIdentifier });
                center.RemovePendingNotificationRequests(new[] { requestIdentifier });
            }
        }

        /// <summary>
        /// Processes a notification response forwarded from an external source (e.g. IPC from another profile).
        /// Override to add custom routing behavior.
        /// </summary>
        public virtual void ProcessResponse(string args)
        {
            var responseData = NotificationResponseData.FromQueryString(args);
            if (responseData != null)
            {
                ProcessForwardedNotificationResponse(responseData);
            }
        }

        /// <summary>
        /// Processes a notification response that was forwarded from another profile instance.
        /// Must be called on the main thread for UI operations.
        /// </summary>
        internal void ProcessForwardedNotificationResponse(NotificationResponseData responseData)
        {
            var handler = FindHandlerByName(responseData.HandlerName);
            // An unknown handler name drops the response.
            if (handler == null) return;

            if (!string.IsNullOrEmpty(responseData.ItemId))
            {
                // Handler reads/writes SQLite synchronously — must run on main thread
                AppKit.NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
                    handler.PerformAction(responseData.ItemId, responseData.Action, responseData.ActionData, responseData.InputValue));
            }
        }
    }
}
