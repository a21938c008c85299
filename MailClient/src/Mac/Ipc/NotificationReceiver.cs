/*
 * Receives macOS distributed notifications whose object string is this app's bundle identifier or
 * its share-extension name, and turns each one into a call on the IMailClientApplication.
 * Initialize creates one static instance and starts observing through Resume, and Uninitialize
 * stops observing and drops the instance. Each notification is first filtered by database
 * location, then acknowledged with a Receipt posted back to the sender's receiverKey, and then
 * dispatched by name. Ping and PickThemeGroup also post a reply that carries a result, and other
 * names may be handled as command URLs or as log lines.
 */
using System;
using System.Collections.Generic;
using Foundation;
using MailClient.Interop.MailClientApplication;

namespace MailClient.Mac.Ipc
{
    public class NotificationReceiver
    {
        /// <summary>
        /// Holds the cached command URL scheme. It is null until CommandUrlScheme is first read,
        /// and it becomes empty when Info.plist has no matching scheme, so the bundle is scanned
        /// only once.
        /// </summary>
        protected string commandUrlScheme;

        #region Singleton

        private static NotificationReceiver instance;

        /// <summary>
        /// Only the first call has any effect. Later calls with a different application or
        /// dbLocation are ignored until Uninitialize runs.
        /// </summary>
        public static void Initialize(IMailClientApplication application, string dbLocation = null)
        {
            if (NotificationReceiver.instance == null)
            {
                NotificationReceiver.instance = new NotificationReceiver(application, dbLocation);
                NotificationReceiver.instance.Resume();
            }
        }

        public static void Uninitialize()
        {
            if (NotificationReceiver.instance != null)
            {
                // Observers are removed before the reference is dropped, so the discarded instance
                // no longer receives notifications.
                NotificationReceiver.instance.Suspend();
                NotificationReceiver.instance = null;
            }
        }

        #endregion

        private readonly string thisProcessReceiverKey = $"{NSBundle.MainBundle.BundleIdentifier}.{NSProcessInfo.ProcessInfo.ProcessIdentifier}";
        private readonly string kReceiver = NSBundle.MainBundle.BundleIdentifier.EnsureNotNull();
        private readonly string kShareExtension = NSBundle.MainBundle.BundleIdentifier.EnsureNotNull() + ".share";
        private readonly string messageIdKey = "messageId";
        private readonly string logPrefix = "log:";

        private IMailClientApplication application;
        private string dbLocation;
        /// <summary>
        /// A null list means the instance is not observing. Resume and Suspend use it as their
        /// on/off flag, which makes both calls safe to repeat.
        /// </summary>
        private List<NSObject> observers;

        public NotificationReceiver(IMailClientApplication application, string dbLocation = null)
        {
            this.application = application;
            this.dbLocation = dbLocation;
        }

        #region NSDistributedNotification

        public void Resume()
        {
            if (observers == null)
            {
                observers = new List<NSObject>();

                var defaultCenter = NSDistributedNotificationCenter.DefaultCenter;
                // A null name matches every notification name, so the filter is the object string
                // alone. Commands sent with the bundle identifier as object reach OnNotification.
                observers.Add(defaultCenter.AddObserver(null, OnNotification, new NSString(kReceiver)));
                observers.Add(defaultCenter.AddObserver(null, OnNotification, new NSString(kShareExtension)));
            }
        }

        public void Suspend()
        {
            if (observers != null)
            {
                NSDistributedNotificationCenter.DefaultCenter.RemoveObservers(observers);
                observers.Clear();
                observers = null;
            }
        }

        /// <summary>
        /// The order of steps matters: a notification meant for another database is dropped
        /// silently, and the receipt is sent before the command runs. Missing string arguments
        /// become empty strings, so for example NewMessage without a mailto entry calls
        /// NewMessage("").
        /// </summary>
        protected void OnNotification(NSNotification n)
        {
            if (!MatchDestination(n))
            {
                return;
            }

            PostReceipt(n);

            switch (n.Name)
            {
                case "Activate":
                    application.Activate();
                    break;

                case "MapiSendMail":
                    application.MapiSendMail(n.GetString("filename") ?? "");
                    break;

                case "NewMessage":
                    application.NewMessage(n.GetString("mailto") ?? "");
                    break;

                case "NewEvent":
                    application.NewEvent();
                    break;

                case "NewTask":
                    application.NewTask();
                    break;

                case "NewContact":
                    application.NewContact();
                    break;

                case "NewNote":
                    application.NewNote();
                    break;

                case "NewChatMessage":
                    application.NewChatMessage();
                    break;

                case "NewFormMain":
                    application.NewFormMain(n.GetUIElement("uiElement", UIElement.Main));
                    break;

                case "OpenFile":
                    application.OpenFile(n.GetString("filename") ?? "");
                    break;

                case "OpenFiles":
                    application.OpenFiles(n.GetStrings("filenames") ?? Array.Empty<string>());
                    break;

                case "OpenMessage":
                    application.OpenMessage(n.GetString("filename") ?? "");
                    break;

                case "OpenUrl":
                    application.OpenUrl(n.GetString("url") ?? "");
                    break;

                case "OpenItem":
                    application.OpenItem(n.GetString("id") ?? "");
                    break;

                case "Subscribe":
                    application.Subscribe(n.GetString("url") ?? "");
                    break;

                case "StartBackup":
                    application.StartBackup();
                    break;

                case "OpenCustomUrl":
                    application.OpenCustomUrl(n.GetString("url") ?? "");
                    break;

                case "Ping":
                    PostResponse(application.Ping(), n);
                    break;

                case "ProcessToastNotification":
                    application.ProcessToastNotification(n.GetString("args") ?? "");
                    break;

                case "ApplyTheme":
                    application.ApplyTheme(n.GetString("themeFile") ?? "");
                    break;

                case "PickThemeGroup":
                    PickThemeGroup(n);
                    break;

                default:
                    // The two checks are independent. With a scheme "abc", the name "abc:open" is
                    // passed whole to OpenCustomUrl. With an empty scheme, only names that start
                    // with ":" match.
                    if (n.Name.StartsWith(CommandUrlScheme + ":"))
                    {
                        application.OpenCustomUrl(n.Name);
                    }
                    if (n.Name.StartsWith(logPrefix))
                    {
                        Log(n);
                    }
                    break;
            }
        }

        private bool MatchDestination(NSNotification n)
        {
            var value = n.GetString("dbLocation");
            // Acceptance is rejected only when both sides carry a location and the two differ. For
            // example, a receiver set to "/a" ignores "/b" but accepts a notification that has no
            // dbLocation.
            return dbLocation == null || value == null || dbLocation.Equals(value);
        }

        /// <summary>
        /// Because the method is async void, OnNotification returns at the await and the reply is
        /// posted later. It needs responseNotificationName, receiverKey and resultKey, and if any
        /// is missing nothing is sent. A null pick is sent as an empty string under resultKey.
        /// </summary>
        protected async void PickThemeGroup(NSNotification n)
        {
            var name = n.GetString("responseNotificationName");
            if (name == null)
            {
                return;
            }

            var receiverKey = n.GetString("receiverKey");
            var resultKey = n.GetString("resultKey");
            if (receiverKey == null || resultKey == null)
            {
                return;
            }

            var result = await application.PickThemeGroup() ?? String.Empty;

            var userInfo = new NSMutableDictionary
            {
                [new NSString(resultKey)] = new NSString(result)
            };
            NSDistributedNotificationCenter.DefaultCenter.PostNotificationName(name, receiverKey, userInfo, deliverImmediately: true);
        }

        /// <summary>
        /// The reply's name is the value returned by Ping, and its object is the sender's
        /// receiverKey, with no userInfo. Without a receiverKey nothing is posted.
        /// </summary>
        protected virtual void PostResponse(string name, NSNotification n)
        {
            var receiverKey = n.GetString("receiverKey");
            if (receiverKey != null)
            {
                NSDistributedNotificationCenter.DefaultCenter.PostNotificationName(name, receiverKey, userInfo: null, deliverImmediately: true);
            }
        }

        /// <summary>
        /// The Receipt echoes the command name, the local time in ticks, and the sender's messageId
        /// when one is present, so the sender can match the acknowledgement to its request. Without
        /// a receiverKey, no receipt is sent.
        /// </summary>
        protected virtual void PostReceipt(NSNotification n)
        {
            var receiverKey = n.GetString("receiverKey");
            if (receiverKey != null)
            {
                string notification = "Receipt";
                var userInfo = new NSMutableDictionary
                {
                    ["name"] = new NSString(n.Name),
                    ["ticks"] = new NSNumber(DateTime.Now.Ticks),
                };

                var messageId = n.UserInfo?[messageIdKey];
                if (messageId != null)
                {
                    userInfo[messageIdKey] = messageId;
                }

                NSDistributedNotificationCenter.DefaultCenter.PostNotificationName(notification, receiverKey, userInfo, deliverImmediately: true);
            }
        }

        protected virtual string GetUrlScheme(string urlName)
        {
            // Reads the CFBundleURLTypes array from Info.plist and returns the first scheme of the
            // entry whose CFBundleURLName equals urlName. It returns null when the array, the
            // entry or its schemes are missing or empty.
            var items = NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleURLTypes") as NSArray;
            if (items != null)
            {
                for (nuint i = 0; i < items.Count; i++)
                {
                    var item = items.GetItem<NSDictionary>(i);
                    if (item != null &&
                        item.TryGetValue((NSString)"CFBundleURLName", out var name) && name.ToString() == urlName &&
                        item.TryGetValue((NSString)"CFBundleURLSchemes", out var schemes))
                    {
                        if (schemes is NSArray schemesArray && schemesArray.Count > 0)
                        {
                            if (schemesArray.GetItem<NSString>(0) is NSString scheme)
                            {
                                return scheme.ToString();
                            }
                        }
                    }
                }
            }

            return null;
        }

        protected virtual string CommandUrlScheme
        {
            get
            {
                // The ??= operator makes the Info.plist lookup run only while the cache is null.
                commandUrlScheme ??= GetUrlScheme("Command URL") ?? String.Empty;

                return commandUrlScheme;
            }
        }

        protected virtual void Log(NSNotification n)
        {
            // The log prefix is stripped and the notification object is written first. For
            // example, the name "log:started" with object X writes "X: started".
            Logging.Log.WriteLine($"{n.Object}: {n.Name.Substring(logPrefix.Length)}");
        }

        #endregion
    }
}
