// Stand-in for MacApi (the macOS helper library over Xamarin.Mac): the processor name, starting
// programs, and typed lookups in Foundation collections, done with .NET means on this machine.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Foundation;

namespace MacApi.Posix
{
	public static class LibC
	{
		/// <summary>The processor's brand name (from /proc/cpuinfo here), or the fallback.</summary>
		public static string GetCPUBrand(string fallback)
		{
			try
			{
				var line = File.ReadLines("/proc/cpuinfo").FirstOrDefault(l => l.StartsWith("model name", StringComparison.Ordinal));
				var brand = line?.Substring(line.IndexOf(':') + 1).Trim();
				return string.IsNullOrEmpty(brand) ? fallback : brand;
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
			{
				return fallback;
			}
		}
	}
}

namespace MacApi.AppKit
{
	public static class NSWorkspaceEx
	{
		/// <summary>
		/// Starts the program at the path with the arguments; returns its process id, or -1 when it
		/// cannot be started. An ".app" folder is started through its executable of the same name.
		/// </summary>
		public static int LaunchApplicationForPath(string path, string[] arguments, bool newInstance)
		{
			var executable = path;
			if (Directory.Exists(path) && path.TrimEnd('/').EndsWith(".app", StringComparison.OrdinalIgnoreCase))
				executable = Path.Combine(path, "Contents", "MacOS", Path.GetFileNameWithoutExtension(path.TrimEnd('/')));
			try
			{
				var info = new ProcessStartInfo(executable, string.Join(" ", arguments.Select(a => "\"" + a.Replace("\"", "\\\"") + "\"")))
				{
					UseShellExecute = false,
				};
				return Process.Start(info)?.Id ?? -1;
			}
			catch (Exception ex) when (ex is System.ComponentModel.Win32Exception || ex is FileNotFoundException)
			{
				return -1;
			}
		}
	}
}

namespace MacApi.Foundation
{
	public static class FoundationCollectionExtensions
	{
		/// <summary>The value under the key when it is a T.</summary>
		public static bool GetItem<T>(this NSDictionary dictionary, string key, out T value) where T : NSObject
		{
			value = dictionary.ObjectForKey(new NSString(key)) as T;
			return value != null;
		}

		/// <summary>The item at the index when the index is in range and the item is a T.</summary>
		public static bool GetItem<T>(this NSArray array, int index, out T value) where T : NSObject
		{
			value = index >= 0 && (nuint)index < array.Count ? array.GetItem<T>((nuint)index) : null;
			return value != null;
		}
	}
}

namespace MacApi.Foundation
{
	/// <summary>The notification settings the user chose for one program.</summary>
	public class BundleNotificationSettings
	{
		public string BundleId { get; set; }
		public long Flags { get; set; }
	}

	/// <summary>
	/// The user's notification settings per program, read from the notification centre's
	/// preferences file (~/Library/Preferences/com.apple.ncprefs.plist).
	/// </summary>
	public class NotificationCenterPreferences
	{
		public static NotificationCenterPreferences Shared { get; } = new NotificationCenterPreferences();

		public bool ReadPreferencesForBundleId(string bundleId, out BundleNotificationSettings settings)
		{
			settings = null;
			var path = Path.Combine(NSFileManager.HomeDirectory, "Library", "Preferences", "com.apple.ncprefs.plist");
			var apps = NSDictionary.FromFile(path)?.ObjectForKey(new NSString("apps")) as NSArray;
			var entry = apps?.OfType<NSDictionary>().FirstOrDefault(app => app.ObjectForKey(new NSString("bundle-id"))?.ToString() == bundleId);
			if (entry == null)
				return false;
			settings = new BundleNotificationSettings { BundleId = bundleId, Flags = (entry.ObjectForKey(new NSString("flags")) as NSNumber)?.Int64Value ?? 0 };
			return true;
		}
	}
}

namespace MacApi.CoreGraphics
{
	public static class Quartz
	{
		/// <summary>No screen lock is reported to programs here, so the screen counts as unlocked.</summary>
		public static bool IsScreenLocked() => false;
	}
}
