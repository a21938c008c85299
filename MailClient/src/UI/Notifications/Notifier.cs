using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MailClient.Accounts;
using MailClient.Common.UI;
using MailClient.UI;
using MailClient.UI.Notifications;
using Marshalling = MailClient.Common.UI.Marshalling;

namespace MailClient.UI.Notifications
{
	/// <summary>
	/// Manages the notifications of the client.
	/// </summary>
	public class Notifier
	{
		private static bool initialized;
		private static Notifier instance;

		/// <summary>
		/// Gets the instance of the Notifier.
		/// </summary>
		public static Notifier Instance
		{
			get
			{
				// The type object is the lock, so Initialize and Uninitialize are serialized with
				// this getter.
				lock (typeof(Notifier))
				{
					// After Uninitialize, the next access creates a fresh instance.
					if (!initialized)
					{
						instance = new Notifier();
						initialized = true;
					}

					return instance;
				}
			}
		}

		/// <summary>
		/// Initializes the Notifier instance.
		/// </summary>
		public static void Initialize()
		{
			lock (typeof(Notifier))
			{
				if (!initialized)
				{
					instance = new Notifier();
					initialized = true;
				}
			}
		}

		/// <summary>
		/// Uninitializes the Notifier instance.
		/// </summary>
		public static void Uninitialize()
		{
			lock (typeof(Notifier))
			{
				if (!initialized)
					return;

				if (instance != null)
				{
					if (instance.presenter != null)
						instance.presenter.Uninitialize();

					foreach (INotificationHandler handler in instance.notificationHandlers)
						handler.Uninitialize();

					// Setting this flag and then signalling wakes the queue thread so that it can
					// leave its loop.
					instance.killThread = true;
					instance.queueWaitHandle.Set();
				}

				initialized = false;
				instance = null;
			}
		}

		private readonly List<INotificationHandler> notificationHandlers = new List<INotificationHandler>();
		private readonly Dictionary<INotificationHandler, List<Notification>> trayNotifications = new Dictionary<INotificationHandler, List<Notification>>();
		private readonly Dictionary<INotificationHandler, List<Notification>> popupNotifications = new Dictionary<INotificationHandler, List<Notification>>();
		private readonly ConcurrentQueue<Notification> notificationQueue = new ConcurrentQueue<Notification>();
		private readonly Lock instanceLock = new Lock();
		private readonly EventWaitHandle queueWaitHandle = new AutoResetEvent(false);
		private System.Threading.Thread queueCheckingThread;
		private volatile bool killThread;
		private bool taskbarOverlayIconShown;
		private INotificationPresenter presenter;

		private Notifier()
		{
		}

		/// <summary>
		/// Gets a reference to the mail notification handler.
		/// </summary>
		public MailNotificationHandler MailNotificationHandler { get; private set; }

		/// <summary>
		/// Occurs when a notification is handled.
		/// </summary>
		public event NotificationEventHandler NotificationHandled;

		/// <summary>
		/// Called when [notification handled].
		/// </summary>
		/// <param name="e">The <see cref="NotificationEventArgs"/> instance containing the event data.</param>
		protected void OnNotificationHandled(NotificationEventArgs e)
		{
			if (NotificationHandled != null)
				NotificationHandled(this, e);
		}

		/// <summary>
		/// Lists the notification handlers.
		/// </summary>
		public IEnumerable<INotificationHandler> NotificationHandlers
		{
			get { return notificationHandlers; }
		}

		/// <summary>
		/// Gets whether the system notification center is used.
		/// </summary>
		public bool UseSystemNotificationCenter
		{
			get { return true; }
		}

		/// <summary>
		/// Initializes the notification handlers.
		/// </summary>
		/// <param name="guiTrayIcon">The GUI tray icon.</param>
		public void InitNotificationHandlers(GUITrayIcon guiTrayIcon)
		{
			// Order matters, because GetHandler takes the first compatible handler. Handlers
			// registered earlier get precedence.
			AddNotificationHandler(new UnsnoozedMailNotificationHandler(guiTrayIcon));
			this.MailNotificationHandler = new MailNotificationHandler(guiTrayIcon);
			AddNotificationHandler(this.MailNotificationHandler);
			AddNotificationHandler(new IMMessageNotificationHandler());
			AddNotificationHandler(new ChatChannelMessageNotificationHandler());
			AddNotificationHandler(new FileTransferNotificationHandler());
			AddNotificationHandler(new IMAwayStatusNotificationHandler());
			AddNotificationHandler(new IMDoNotDisturbStatusNotificationHandler());
			AddNotificationHandler(new IMFreeForChatStatusNotificationHandler());
			AddNotificationHandler(new IMInvisibleStatusNotificationHandler());
			AddNotificationHandler(new IMNotAvailableStatusNotificationHandler());
			AddNotificationHandler(new IMOfflineStatusNotificationHandler());
			AddNotificationHandler(new IMOnlineStatusNotificationHandler());
			AddNotificationHandler(new TelemetryNotificationHandler());
			AddNotificationHandler(new UpdateNotificationHandler());
			AddNotificationHandler(new ServerSettingsNotificationHandler());
			AddNotificationHandler(new ScheduleObjectReminderNotificationHandler());
			AddNotificationHandler(new WatchForReplyNotificationHandler());
			AddNotificationHandler(new BackupFinishedNotificationHandler());
			AddNotificationHandler(new ActivationNotificationHandler());
			AddNotificationHandler(new OAuthNotificationHandler());

			InitPresenter();
		}

		/// <summary>
		/// Shows the notifications.
		/// </summary>
		public void ShowNotifications()
		{
			queueCheckingThread = new System.Threading.Thread(checkQueue);
			queueCheckingThread.IsBackground = true;
			queueCheckingThread.Start();
		}

		/// <summary>
		/// Adds the notification handler.
		/// </summary>
		/// <param name="handler">The handler.</param>
		public void AddNotificationHandler(INotificationHandler handler)
		{
			using (instanceLock.EnterScope())
			{
				foreach (INotificationHandler containedHandler in notificationHandlers)
				{
					// Only one handler per exact type is kept, and later duplicates are dropped
					// without notice. Registration order decides which handler GetHandler picks.
					if (containedHandler.GetType() == handler.GetType())
						return;
				}

				handler.NotificationHandled += handler_NotificationHandled;
				notificationHandlers.Add(handler);
			}
		}

		/// <summary>
		/// Adds an item as notification.
		/// </summary>
		/// <param name="notification">The notification.</param>
		public void AddNotification(Notification notification)
		{
			notificationQueue.Enqueue(notification);

			queueWaitHandle.Set();
		}

		public void AddNotification(object notification)
		{
			AddNotification(new Notification(notification, null));
		}

		/// <summary>
		/// Adds the notification.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <param name="account">The account.</param>
		public void AddNotification(object item, IAccount account)
		{
			AddNotification(item, account, null);
		}

		/// <summary>
		/// Adds the notification.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <param name="account">The account.</param>
		/// <param name="soundFilename">The sound filename.</param>
		public void AddNotification(object item, IAccount account, string soundFilename)
		{
			// Paths that do not exist, and null, become null, so the account's configured sound is
			// used instead.
			if (!System.IO.Path.Exists(soundFilename))
				soundFilename = null;

			AddNotification(new Notification(item, account, soundFilename));
		}

		/// <summary>
		/// Adds the grouped notification.
		/// </summary>
		/// <param name="notifications">The notifications.</param>
		/// <param name="account">The account.</param>
		/// <param name="soundFilename">The sound filename.</param>
		public void AddGroupedNotification(System.Collections.IEnumerable notifications, IAccount account, string soundFilename)
		{
			if (!System.IO.Path.Exists(soundFilename))
				soundFilename = null;

			AddNotification(new GroupedNotification(notifications, account, soundFilename));
		}

		/// <summary>
		/// Gets the tray notifications.
		/// </summary>
		/// <param name="handler">The handler.</param>
		/// <returns>The list of the tray notifications.</returns>
		public IList<Notification> GetTrayNotifications(INotificationHandler handler)
		{
			using (instanceLock.EnterScope())
			{
				// A copy is returned so callers can iterate without holding the lock.
				trayNotifications.TryGetValue(handler, out var result);
				if (result == null)
					return new List<Notification>();
				return new List<Notification>(result);
			}
		}

		/// <summary>
		/// Gets the popup notifications.
		/// </summary>
		/// <param name="handler">The handler.</param>
		/// <returns>The popup notifications list.</returns>
		public IList<Notification> GetPopupNotifications(INotificationHandler handler)
		{
			using (instanceLock.EnterScope())
			{
				popupNotifications.TryGetValue(handler, out var result);
				if (result == null)
					return new List<Notification>();
				return new List<Notification>(result);
			}
		}

		/// <summary>
		/// Hides the notification windows.
		/// </summary>
		public void HideNotificationWindows()
		{
			if (presenter is FormNotificationPresenter)
				((FormNotificationPresenter)presenter).HideNotificationWindows();
		}

		public void InitPresenter()
		{
			if (presenter != null)
				presenter.Uninitialize();

			presenter = null;
			GetPresenter();
		}

		private void checkQueue()
		{
			while (!killThread)
			{
				if (notificationQueue.TryDequeue(out var current))
				{
					// Flow is suppressed so the caller's execution context is not captured into
					// the UI-thread invocation.
					using (ExecutionContext.SuppressFlow())
					{
						// Each notification is processed on the UI form's thread, one at a time.
						Marshalling.SafeInvoke(Marshalling.InvokeForm, () =>
						{
							processNotification(current);
						});
					}
				}
				else
				{
					// An auto-reset event: a Set that arrives while processing makes the next wait
					// return at once, so no item is stranded.
					queueWaitHandle.WaitOne();
				}
			}
		}

		private void addNotificationIntoList(Dictionary<INotificationHandler, List<Notification>> dict, INotificationHandler handler, Notification notification)
		{
			using (instanceLock.EnterScope())
			{
				if (!dict.TryGetValue(handler, out var list))
				{
					list = new List<Notification>();
					dict.Add(handler, list);
				}
				list.Add(notification);
			}
		}

		private void processNotification(Notification notification)
		{
			INotificationPresenter notificationPresenter = GetPresenter();

#if MACOS
			bool useSystemPresenter = notificationPresenter is SystemNotificationPresenter;
#else
			bool useSystemPresenter = false;
#endif

			// The fullscreen rule applies only when the system presenter is not in use.
			bool disableNotificationsFullscreen = !useSystemPresenter && Program.Settings.NotificationsDisableFullscreen && !UserNotificationState.ShouldNotifyUser();
			bool disableNotificationsActive = Form.ActiveForm != null && Form.ActiveForm == UIUtils.FindTopLevelForm() && !CommonUIUtils.IsLockScreenVisible();

			bool isIMAccount = notification.Account is IIMAccount;

			// IM accounts ignore both the fullscreen and the active-window suppression.
			bool disableSound = !isIMAccount && (disableNotificationsFullscreen || (disableNotificationsActive && Program.Settings.NotificationsDisableWhileActiveSound));
			bool disablePopup = !isIMAccount && (disableNotificationsFullscreen || (disableNotificationsActive && Program.Settings.NotificationsDisableWhileActivePopup));

			try
			{
				INotificationHandler handler = GetHandler(notification);
				if (handler != null)
				{
					// The Mac presenter can choose per notification whether to use the system
					// center, which changes how the sound is routed.
#if MACOS
					if (notificationPresenter is MacNotificationPresenter macNotificationPresenter)
					{
						useSystemPresenter = macNotificationPresenter.WillUseSystemPresenter(handler, notification);
					}
#endif

					String filename = null;

					AccountNotificationSetting accountSetting = new AccountNotificationSetting(new UINotificationSetting(handler), notification.Account, handler);

					bool playSound = !disableSound
						&& accountSetting.PlaySound
						&& handler.ShouldPlaySound(notification.Item)
						&& System.IO.File.Exists(UINotificationSetting.ExpandSoundPath(accountSetting.SoundPath));

					bool showPopup = (!disablePopup || handler.IsForcedPopup) && accountSetting.ShowPopup;

					if (accountSetting.ShowTrayIcon)
					{
						addNotificationIntoList(trayNotifications, handler, notification);
					}

					if (playSound)
					{
						// When the system presenter shows the popup, it plays the sound through
						// the file name passed to it, so it is not played here as well.
						if (useSystemPresenter && showPopup)
						{
							filename = notification.SoundFilename
								?? UINotificationSetting.ExpandSoundPath(accountSetting.SoundPath);
						}
						else
						{
							SoundPlayer.Play(notification.SoundFilename
								?? UINotificationSetting.ExpandSoundPath(accountSetting.SoundPath));
						}
					}

					if (showPopup)
					{
						addNotificationIntoList(popupNotifications, handler, notification);
						notificationPresenter.ShowNotification(handler, notification, filename);
					}

					if (accountSetting.ShowTrayIcon)
						processTrayAndTaskbarIconShowing();
				}
			}
			catch (Exception ex)
			{
				// The stack is saved in Data before rethrowing. This throws if a "stack" key is
				// already present.
				ex.Data.Add("stack", ex.StackTrace);
				throw;
			}
		}

		/// <summary>
		/// Gets the presenter.
		/// </summary>
		public INotificationPresenter GetPresenter()
		{
			if (presenter != null)
				return presenter;

#if MACOS
			presenter = new MacNotificationPresenter(this);
#else
			// The macOS notification centre is not here: notifications show in windows of their own.
			presenter = new FormNotificationPresenter();
#endif
			return presenter;
		}

		/// <summary>
		/// Gets the handler.
		/// </summary>
		/// <param name="notification">The notification.</param>
		protected internal INotificationHandler GetHandler(Notification notification)
		{
			if (notification == null)
				return null;

			// Returns null when no handler accepts the notification, and processing then ignores
			// it.
			return notificationHandlers.FirstOrDefault(h => h.IsCompatibleObject(notification));
		}

		/// <summary>
		/// Gets the handler.
		/// </summary>
		/// <typeparam name="THandler">The type of the handler.</typeparam>
		/// <returns>The notification handler.</returns>
		public INotificationHandler GetHandler<THandler>() where THandler : INotificationHandler
		{
			// Requires the exact type, so subclasses of THandler do not match.
			return notificationHandlers.OfType<THandler>().FirstOrDefault(h => h.GetType() == typeof(THandler));
		}



		private void processTrayAndTaskbarIconShowing()
		{
			INotificationHandler greatestTrayHandler = null;
			TrayIconShowInfo greatestTrayInfo = null;
			TaskbarIconShowInfo greatestTaskbarInfo = null;

			using (instanceLock.EnterScope())
			{
				foreach (KeyValuePair<INotificationHandler, List<Notification>> pair in trayNotifications)
				{
					TrayIconShowInfo trayInfo = pair.Key.SetTrayIcon(pair.Value);
					TaskbarIconShowInfo taskbarInfo = pair.Key.SetTaskbarIcon(pair.Value);

					if (greatestTaskbarInfo == null)
						greatestTaskbarInfo = taskbarInfo;

					if (greatestTrayInfo == null)
						greatestTrayInfo = trayInfo;

					// The highest-priority handler wins. Before that, the first entry supplies
					// defaults so some info exists even if that handler gives none.
					if (greatestTrayHandler == null || pair.Key.Priority > greatestTrayHandler.Priority)
					{
						greatestTrayHandler = pair.Key;

						// Only set to show info when show icon is true and the icon is not null.
						if(trayInfo != null && trayInfo.ShowIcon && trayInfo.Icon != null)
							greatestTrayInfo = trayInfo;

						if(taskbarInfo != null)
							greatestTaskbarInfo = taskbarInfo;
					}
				}
			}

			GUITrayIcon.Instance.ShowInfo(greatestTrayInfo);

			// The overlay is hidden only if it was shown earlier.
			if (greatestTaskbarInfo == null && taskbarOverlayIconShown)
			{
				taskbarOverlayIconShown = false;

#pragma warning disable CA1416 // This call site is reachable on: 'windows' 7.0 and later.
				Win7TaskbarUtils.HideOverlayIcon();
#pragma warning restore CA1416
			}
			else if (greatestTaskbarInfo != null && greatestTaskbarInfo.ShowIcon && Win7TaskbarUtils.IsSupported)
			{
				taskbarOverlayIconShown = true;

#pragma warning disable CA1416 // This call site is reachable on: 'windows' 7.0 and later.
				Win7TaskbarUtils.ShowOverlayIcon(greatestTaskbarInfo.Icon, greatestTaskbarInfo.AccessibilityText);
#pragma warning restore CA1416
			}
		}

		private void handler_NotificationHandled(object sender, NotificationEventArgs e)
		{
			if (presenter != null)
				presenter.RemoveNotification(e.Handler, e.Notification);

			List<Notification> popups = null;
			List<Notification> tray = null;
			using (instanceLock.EnterScope())
			{
				if (trayNotifications.TryGetValue(e.Handler, out tray))
				{
					// If the exact notification is absent, its contained items are removed
					// instead; this covers groups that were handled item by item.
					if (tray.Contains(e.Notification))
						tray.Remove(e.Notification);
					else
						removeHandledNotifications(tray, NotificationUtils.GetContainedNotifications(e.Notification));
				}

				if (popupNotifications.TryGetValue(e.Handler, out popups))
				{
					if (popups.Contains(e.Notification))
						popups.Remove(e.Notification);
					else
						removeHandledNotifications(popups, NotificationUtils.GetContainedNotifications(e.Notification));
				}
			}

			// Subscribers are called outside the lock.
			OnNotificationHandled(e);

			// Refresh the icons only once the handler's tray list is empty; the refresh is posted
			// to the UI thread.
			if (tray != null && tray.Count == 0)
			{
				using (instanceLock.EnterScope())
				{
					trayNotifications.Remove(e.Handler);
				}

				Marshalling.SafeBeginInvoke(Marshalling.InvokeForm, () =>
				{
					processTrayAndTaskbarIconShowing();
				});
			}
		}

		private void removeHandledNotifications(List<Notification> containerList, IEnumerable<Notification> handledNotifications)
		{
			foreach (Notification handledSubNotification in handledNotifications)
			{
				foreach (Notification containerSubNotification in containerList)
				{
					if (containerSubNotification == handledSubNotification)
					{
						// Modifying the list is allowed here only because the loop breaks right
						// after.
						containerList.Remove(handledSubNotification);

						break;
					}
					else if (containerSubNotification is GroupedNotification)
					{
						GroupedNotification groupedNotification = (GroupedNotification)containerSubNotification;

						if (groupedNotification.Items.Contains(handledSubNotification))
						{
							groupedNotification.RemoveNotification(handledSubNotification);
							// A group that has lost its last item is removed from the list.
							if (groupedNotification.Items.Count() == 0)
							{
								containerList.Remove((Notification)groupedNotification);
							}

							break;
						}
					}
				}
			}
		}
	}
}
