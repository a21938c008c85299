/*
 * Bridges macOS application events into the WinForms message loop by acting as a message filter,
 * where custom window messages carry GCHandle pointers to files to open, URLs, dock menus and
 * notification responses. Requests that arrive before Program.Initialized is true are queued in
 * urlsToOpen, filesToOpen and delayedNotifications. The first Idle event after initialization
 * drains those queues through PerformDeferredTasks. A distributed notification named after the
 * bundle identifier supplies a jumplist dictionary, which is turned into NSMenuItems and copied
 * into the dock menu on request. Clicking one of those items forwards its stored arguments to the
 * running instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using AppKit;
using Foundation;
using MailClient.AppLinks;
using MailClient.Common;
using MailClient.Interop.MailClientApplication;
using MailClient.Utils;
using MailClient.Utils.Threading;
using UserNotifications;

namespace MailClient {
	public class AppDelegateMessageFilter : IMessageFilter {

		private NSObject observer;
		/// <summary>
		/// Rebuilt on each jumplist notification; it stays null until the first one arrives, and
		/// until then UpdateDockMenu leaves the dock menu untouched.
		/// </summary>
		private List<NSMenuItem> dockMenuItems;

		private IMailClientApplication application;
		private List<string> urlsToOpen;
		private List<string> filesToOpen;

		/// <summary>
		/// Set by the constructor, so it refers to the most recently constructed filter.
		/// </summary>
		public static AppDelegateMessageFilter Instance { get; private set; }

		/// <summary>
		/// Captured at construction; DeliverDelayedNotifications treats a current delegate that
		/// differs from this one as ready, and clears this field after its first pass.
		/// </summary>
		private IUNUserNotificationCenterDelegate originalUNUserNotificationCenterDelegate;
		/// <summary>
		/// Each entry keeps the center, response and completion handler together so the whole call
		/// can be replayed to the delegate later.
		/// </summary>
		private List<(UNUserNotificationCenter userNotificationCenter, UNNotificationResponse response, Action completionHandler)> delayedNotifications = new List<(UNUserNotificationCenter, UNNotificationResponse, Action)>();

		public AppDelegateMessageFilter(IMailClientApplication application) {
			Instance = this;

			this.application = application;
			// Only notifications posted under the bundle identifier plus ".JumplistChanged" reach
			// OnJumplistChanged and rebuild the dock items.
			observer = NSDistributedNotificationCenter.DefaultCenter.AddObserver((NSString)(NSBundle.MainBundle.BundleIdentifier + ".JumplistChanged"), OnJumplistChanged);
			urlsToOpen = new List<string>();
			filesToOpen = new List<string>();			
			// The Idle handler polls Program.Initialized and unsubscribes itself on the first idle
			// event after initialization, so the deferred work runs once.
			Application.Idle += Application_Idle;

			var nsApplication = NSApplication.SharedApplication;
			nsApplication.ContinueUserActivity += ContinueUserActivity;

			originalUNUserNotificationCenterDelegate = UNUserNotificationCenter.Current.Delegate;
		}

		private void Application_Idle(object sender, EventArgs e) {
            // Perform tasks when the app is initialized.
			if (Program.Initialized) {
                // Stop handling idle messages
                Application.Idle -= Application_Idle;

                // Perform tasks
                PerformDeferredTasks();
            }
        }

        private bool ContinueUserActivity(NSApplication app, NSUserActivity userActivity, ContinueUserActivityRestorationHandler restorationHandler) {
            // Only web-browsing activities whose URL passes AppLinkUtils.IsAppLink are claimed;
            // returning true tells AppKit the activity was handled, and false leaves it to other
            // handlers.
            if (userActivity.ActivityType == (string)NSUserActivityType.BrowsingWeb) {
                string url = userActivity.WebPageUrl?.AbsoluteString;
                if (url != null && AppLinkUtils.IsAppLink(url)) {                    
                    // Defer the app link handling until the app is initialized.
                    if (Program.Initialized) {
                        TryOpenUrl(url);
                    } else {
                        urlsToOpen.Add(url);
                    }
                    return true;
                }
            }
            return false;
        }

        public event EventHandler Activating;
		public event EventHandler Deactivating;

		public bool PreFilterMessage(ref Message m) {
			const int WM_ACTIVATEAPP = 0x001C;

			switch (m.Msg) {
				case WM_ACTIVATEAPP:
					return OnActivateApp(ref m);

				default:
					return PlatformPreFilterMessage(ref m);
			}
		}

		protected bool OnActivateApp(ref Message m) {
			// For WM_ACTIVATEAPP a nonzero WParam means the app is being activated and zero means
			// deactivated; returning false lets the message continue to normal dispatch.
			if (m.WParam != IntPtr.Zero) {
				Activating?.Invoke(this, EventArgs.Empty);
			} else {
				Deactivating?.Invoke(this, EventArgs.Empty);
			}
			return false;
		}

		public bool PlatformPreFilterMessage(ref Message m) {
			// Each handled ID returns true, which consumes the message; any other message returns
			// false and is dispatched normally.
			const int AppOpenFileMessageID = 0x400 + 16;
			const int AppOpenURLMessageID = 0x400 + 19;
			const int AppUpdateJumplistMessageID = 0x400 + 17;
			const int AppUserNotificationMessageID = 0x400 + 24;

			switch (m.Msg) {
				case AppOpenFileMessageID:
					return PerformOpenFiles(m);

				case AppOpenURLMessageID:
					return PerformOpenURLs(m);

				case AppUpdateJumplistMessageID:
					return UpdateDockMenu(m);

				case AppUserNotificationMessageID:
					return WmUNNotification(m);

				default:
					return false;
			}
		}

		// This is Idle event handler, make sure you will not block the UI thread
		// inside this method
		private void PerformDeferredTasks() {
			// Always activate the app when it's not launched on login,
			// because the window is already created but hidden.
			if (Array.IndexOf(Environment.GetCommandLineArgs(), "/no-activateapp") == -1) {
				NSRunningApplication.CurrentApplication.Activate(NSApplicationActivationOptions.ActivateAllWindows | NSApplicationActivationOptions.ActivateIgnoringOtherApps);
			}

			// URLs are handled before files, and each list is cleared after it is handed off so a
			// later pass does not reopen the same items.
			PerformOpenURLs(urlsToOpen);
			urlsToOpen.Clear();

			PerformOpenFiles(filesToOpen);
			filesToOpen.Clear();

			// Queued to the thread pool, so the cleanup does not block this idle handler.
			RemoveOldTemporaryFiles();

			DeliverDelayedNotifications();
		}

		private bool WmUNNotification(Message m) {
			// WParam and LParam hold GCHandle pointers; a target of the wrong type becomes null
			// through the as cast, and the message is still consumed without action.
			var response = GCHandle.FromIntPtr(m.WParam).Target as UNNotificationResponse;
			var completionHandler = GCHandle.FromIntPtr(m.LParam).Target as Action;

            if (response != null && completionHandler != null) {
                // The response is always queued first, so before and after initialization delivery
                // goes through the same DeliverDelayedNotifications path.
                EnqueueNotification(response, completionHandler);
                if (Program.Initialized) {
                    DeliverDelayedNotifications();
                }
            }

			return true;
		}

		private void EnqueueNotification(UNNotificationResponse response, Action completionHandler) {
			var center = UNUserNotificationCenter.Current;
			delayedNotifications.Add((center, response, completionHandler));
		}

		private void DeliverDelayedNotifications() {
			var currentDelegate = UNUserNotificationCenter.Current.Delegate;

			// Queued responses are replayed only once the current delegate differs from the one
			// captured at construction.
			if (currentDelegate != null && currentDelegate != originalUNUserNotificationCenterDelegate) {
				foreach (var item in delayedNotifications) {
					currentDelegate.DidReceiveNotificationResponse(item.userNotificationCenter, item.response, item.completionHandler);
				}
				delayedNotifications.Clear();
			}

			// Call the consumer handler (if registered)
			if (delayedNotifications.Count > 0) {
				foreach (var item in delayedNotifications) {
					currentDelegate?.DidReceiveNotificationResponse(item.userNotificationCenter ?? UNUserNotificationCenter.Current, item.response, item.completionHandler);
				}
				delayedNotifications.Clear();
			}

			// Mark as initialized
			originalUNUserNotificationCenterDelegate = null;
		}

		private bool PerformOpenFiles(Message m) {
			var pathList = GCHandle.FromIntPtr(m.LParam).Target as string[];
			if (pathList != null) {
				if (Program.Initialized) {
					PerformOpenFiles(pathList);
				} else {
					filesToOpen.AddRange(pathList);
				}
			}

			return true;
		}

		private void PerformOpenFiles(IEnumerable<string> files) {
			// Copies the sequence into an array, because OpenFiles takes a string array.
			application.OpenFiles(new List<string>(files).ToArray());
		}

		private bool PerformOpenURLs(Message m) {
			var urlList = GCHandle.FromIntPtr(m.LParam).Target as string[];
			if (urlList != null) {
				if (Program.Initialized) {
					PerformOpenURLs(urlList);
				} else {
					urlsToOpen.AddRange(urlList);
				}
			}

			return true;
		}

		private void PerformOpenURLs(IList<string> urls) {
			// Optimize for opening files with the same operation
			if (urls.Count > 0 && urls.All(url => url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))) {
				if (TryOpenFiles(urls)) {
					return;
				}
			}

			// Otherwise open all urls one by one
			foreach (var url in urls) {
				TryOpenUrl(url);
			}
		}

		private bool TryOpenFiles(IList<string> urls) {
			try {
				// Any exception, whether from Uri parsing or from OpenFiles itself, returns false
				// and makes the caller fall back to opening URLs one at a time.
				var localPaths = urls.Select(url => new Uri(url).LocalPath).ToArray();
				application.OpenFiles(localPaths);
				return true;
			} catch {
				// URL was not valid, try different options...
				return false;
			}
		}

		private bool TryOpenUrl(string url) {
			try {
				var uri = new Uri(url);
				// The scheme is compared in lowercase, so "MAILTO:" and "mailto:" both start a new
				// message; mailto URLs and custom-scheme URLs are passed as the full string, while
				// file URLs are reduced to their local path.
				switch (uri.Scheme.ToLowerInvariant()) {
					case "mailto":
						application.NewMessage(url);
						break;
					case "file":
						application.OpenFile(uri.LocalPath);
						break;
					default:
						// A scheme equal to Integration.RegisteredUriScheme goes to OpenCustomUrl;
						// every other scheme goes to OpenUrl.
						if (uri.Scheme.ToLowerInvariant() == Integration.RegisteredUriScheme) {
							application.OpenCustomUrl(url);
						} else {
							application.OpenUrl(url);
						}
						break;
				}

				return true;
			} catch {
				// URL was not valid, try different options...
				return false;
			}
		}

		private bool UpdateDockMenu(Message m) {
			var menu = GCHandle.FromIntPtr(m.LParam).Target as NSMenu;
			if (menu != null && dockMenuItems != null) {
				// The menu is cleared and refilled on every request, and the same cached
				// NSMenuItem instances are added each time.
				menu.RemoveAllItems();
				foreach (var item in dockMenuItems) {
					menu.AddItem(item);
				}
			}

			return true;
		}


		private void OnJumplistChanged(NSNotification notification) {
			var jumplist = notification.UserInfo;
			if (jumplist != null) {
				dockMenuItems = CreateDockMenuItems(jumplist);
			}
		}

		/// <summary>
		/// Expects the notification's UserInfo to hold an "items" array of dictionaries; a missing
		/// or non-array value, or entries that are not dictionaries, simply produce fewer or no
		/// items.
		/// </summary>
		private List<NSMenuItem> CreateDockMenuItems(NSDictionary jumplist) {
			var items = new List<NSMenuItem>();

			// Add jumplist items
			if (jumplist.TryGetValue(new NSString("items"), out var itemsObject)) {
				var itemsArray = itemsObject as NSArray;
				if (itemsArray != null) {
					for (uint i = 0; i < itemsArray.Count; i++) {
						var itemDictionary = itemsArray.GetItem<NSDictionary>(i);
						if (itemDictionary != null) {
							var menuItem = CreateMenuItem(itemDictionary);
							if (menuItem != null) {
								items.Add(menuItem);
							}
						}
					}
				}
			}

			return items;
		}

		private NSMenu CreateMenu(NSArray array) {
			var menu = new NSMenu();

			for (uint i = 0; i < array.Count; i++) {
				var d = array.GetItem<NSDictionary>(i);
				if (d != null) {
					var item = CreateMenuItem(d);
					if (item != null) {
						menu.AddItem(item);
					}
				}
			}

			return menu;
		}

		/// <summary>
		/// A title of "-" becomes a separator, and any other title becomes a clickable item that
		/// keeps its dictionary in RepresentedObject. A dictionary without a string title yields
		/// null, which callers skip. A nested "items" array becomes a submenu by recursing through
		/// CreateMenu.
		/// </summary>
		private NSMenuItem CreateMenuItem(NSDictionary d) {
			NSMenuItem item = null;

			if (d != null) {
				var titleObject = d.ObjectForKey(new NSString("title")) as NSString;

				if (titleObject != null) {
					var title = titleObject.ToString();

					if (title.Equals("-")) {
						item = NSMenuItem.SeparatorItem;
					} else {
						item = new NSMenuItem(title, MenuItemClicked) {
							RepresentedObject = d
						};
					}

					var itemsArray = d.ObjectForKey(new NSString("items")) as NSArray;
					if (itemsArray != null) {
						var itemsMenu = CreateMenu(itemsArray);
						if (itemsMenu != null) {
							item.Submenu = itemsMenu;
						}
					}
				}
			}

			return item;
		}

		void MenuItemClicked(object sender, EventArgs e) {
			if (sender is NSMenuItem item) {
				// Restore list of arguments
				if (item.RepresentedObject is NSDictionary d && d.ObjectForKey(new NSString("args")) is NSArray argsArray) {
					var cmdArgs = new List<string>();
					for (uint i = 0; i < argsArray.Count; i++) {
						var o = argsArray.GetItem<NSString>(i);
						if (o != null) {
							cmdArgs.Add(o.ToString());
						}
					}

					// Send a message to the other process.
					var startup = new Startup(cmdArgs);
					Program.ForwardToPreviousInstance(startup, out int result);

					// The app is brought to the front only when forwarding reported 0 and the
					// request asks for a new window.
					if (result == 0 && startup.RequestsNewWindow) {
						NSRunningApplication.CurrentApplication.Activate(NSApplicationActivationOptions.ActivateIgnoringOtherApps);
					}
				}
			}
		}

		protected void RemoveOldTemporaryFiles() {
			ThreadPool.QueueUserWorkItem((object arg) => {
				RemoveOldTempFilesFromShareExtension();
			});
		}

		protected void RemoveOldTempFilesFromShareExtension() {
			try {
				string bundleID = NSBundle.MainBundle.BundleIdentifier.EnsureNotNull();
				// Builds the share-extension folder as the unescaped temporary directory joined
				// with the bundle identifier, followed by ".share".
				string tempShareExtensionPath = Path.Combine(new NSString(NSFileManager.DefaultManager.GetTemporaryDirectory().Path).CreateStringByRemovingPercentEncoding().ToString(), bundleID) + ".share";

				DateTime utcDateTime = DateTime.UtcNow;
				// Subfolders created more than three minutes ago are deleted. At 12:10 UTC, for
				// example, a folder created at 12:05 is removed while one created at 12:08 is
				// kept.
				DateTime oldUtcDateTime = utcDateTime.AddMinutes(-3);

				if (Directory.Exists(tempShareExtensionPath)) {
					foreach (string dir in Directory.EnumerateDirectories(tempShareExtensionPath)) {
						if (Directory.GetCreationTimeUtc(dir) < oldUtcDateTime) {
							try {
								Directory.Delete(dir, true);
							} catch {
								// Don't crash when deleting fails
							}
						}
					}
				}

			} catch (Exception) {
                // Don't throw when something bad happens, we don't want to break the app when this
                // task is performed, it improves efficiency only.
			}
		}
	}
}
