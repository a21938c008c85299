// Stand-in for the macOS host (Xamarin.Mac, AppKit): the application object of this process, the
// running programs, menus and sounds, done with .NET means.
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Foundation;

namespace AppKit
{
	public delegate void ContinueUserActivityRestorationHandler(NSObject[] restorableObjects);

	public delegate bool NSApplicationContinueUserActivity(NSApplication application, NSUserActivity userActivity, ContinueUserActivityRestorationHandler restorationHandler);

	public class NSApplication : NSObject
	{
		public static NSApplication SharedApplication { get; } = new NSApplication();

		/// <summary>Asked to continue an activity handed over from another device or Spotlight.</summary>
		public NSApplicationContinueUserActivity ContinueUserActivity { get; set; }

		/// <summary>Runs the action on the thread of the program's windows (at once when there are none).</summary>
		public void BeginInvokeOnMainThread(Action action)
		{
			var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.IsHandleCreated && !f.IsDisposed);
			if (form != null)
				form.BeginInvoke(action);
			else
				action();
		}
	}

	[Flags]
	public enum NSApplicationActivationOptions : ulong
	{
		Default = 0,
		ActivateAllWindows = 1,
		ActivateIgnoringOtherApps = 2,
	}

	public class NSRunningApplication : NSObject
	{
		readonly Process process;

		NSRunningApplication(Process process, string bundleIdentifier)
		{
			this.process = process;
			BundleIdentifier = bundleIdentifier;
		}

		public string BundleIdentifier { get; }

		public string LocalizedName => process.ProcessName;

		public static NSRunningApplication CurrentApplication =>
			new NSRunningApplication(Process.GetCurrentProcess(), NSBundle.MainBundle.BundleIdentifier);

		/// <summary>
		/// The running programs with the bundle identifier. A process here has a bundle identifier
		/// only when it is this program, so only this program can be found.
		/// </summary>
		public static NSRunningApplication[] GetRunningApplications(string bundleIdentifier)
		{
			var current = CurrentApplication;
			return bundleIdentifier != null && current.BundleIdentifier == bundleIdentifier ? new[] { current } : new NSRunningApplication[0];
		}

		public bool Activate(NSApplicationActivationOptions options)
		{
			if (process.Id != Process.GetCurrentProcess().Id)
				return false;
			var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible);
			form?.Activate();
			return form != null;
		}
	}
}

namespace AppKit
{
	public class NSMenu : NSObject
	{
		readonly System.Collections.Generic.List<NSMenuItem> items = new System.Collections.Generic.List<NSMenuItem>();

		public void AddItem(NSMenuItem newItem)
		{
			items.Add(newItem);
			newItem.Menu = this;
		}

		public void RemoveAllItems()
		{
			foreach (var item in items)
				item.Menu = null;
			items.Clear();
		}
	}

	public class NSMenuItem : NSObject
	{
		public NSMenuItem(string title, EventHandler handler)
		{
			Title = title;
			Activated += handler;
		}

		NSMenuItem()
		{
			Title = string.Empty;
		}

		/// <summary>A new separator each time, as an item can be in one menu only.</summary>
		public static NSMenuItem SeparatorItem => new NSMenuItem();

		public string Title { get; set; }
		public NSObject RepresentedObject { get; set; }
		public NSMenu Submenu { get; set; }
		public NSMenu Menu { get; internal set; }

		public event EventHandler Activated;
	}

	/// <summary>A sound file, played through Mono's sound player (WAVE files).</summary>
	public class NSSound : NSObject
	{
		readonly string path;

		public NSSound(NSUrl url, bool byRef)
		{
			path = url.Path;
		}

		public bool Play()
		{
			try
			{
				new System.Media.SoundPlayer(path).Play();
				return true;
			}
			catch (Exception ex) when (ex is InvalidOperationException || ex is System.IO.IOException || ex is TimeoutException)
			{
				return false;
			}
		}
	}
}
