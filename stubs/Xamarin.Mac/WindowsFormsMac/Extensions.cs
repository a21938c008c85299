// Stand-in for the macOS host: helpers that the Cocoa port of System.Windows.Forms adds (reading
// and writing .NET values as Foundation objects, the state of the application and the system).
using System;
using System.Globalization;
using System.Linq;
using Foundation;

namespace System.Windows.Forms.Mac
{
	public static class NSObjectValueExtensions
	{
		/// <summary>
		/// The value under the key converted to T; the default when there is none.
		/// </summary>
		public static T GetValue<T>(this NSObject node, string key, T defaultValue)
		{
			var value = node.ValueForKey(new NSString(key));
			if (value == null)
				return defaultValue;
			var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			if (value is T same)
				return same;
			if (type == typeof(string))
				return (T)(object)value.ToString();
			if (type == typeof(string[]) && value is NSArray array)
				return (T)(object)array.Select(item => item.ToString()).ToArray();
			if (type == typeof(DateTime) && value is NSDate date)
				return (T)(object)((DateTime)date).ToLocalTime();
			if (type.IsEnum)
				return (T)(value is NSNumber n ? Enum.ToObject(type, n.Int64Value) : Enum.Parse(type, value.ToString()));
			if (value is NSNumber number)
				return (T)Convert.ChangeType(number.Value, type, CultureInfo.InvariantCulture);
			return (T)Convert.ChangeType(value.ToString(), type, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Stores the value under the key; null removes the key.
		/// </summary>
		public static void SetValue<T>(this NSObject node, string key, T value)
		{
			NSObject stored = value switch
			{
				null => null,
				string[] strings => NSArray.FromStrings(strings),
				Enum e => new NSNumber(Convert.ToInt64(e, CultureInfo.InvariantCulture)),
				_ => NSObject.FromObject(value),
			};
			node.SetValueForKey(stored, new NSString(key));
		}
	}
}

namespace System.Windows.Forms.Mac
{
	public static class ApplicationExtensions
	{
		static bool terminating;

		static ApplicationExtensions()
		{
			Application.ApplicationExit += (sender, e) => terminating = true;
		}

		/// <summary>True once the program has begun to quit.</summary>
		public static bool IsTerminating(this AppKit.NSApplication application) => terminating;

		/// <summary>True on macOS 12 (Monterey) or later; false on other systems.</summary>
		public static bool IsMontereyOrHigher(this NSProcessInfo processInfo)
		{
			const string systemVersion = "/System/Library/CoreServices/SystemVersion.plist";
			return IO.File.Exists(systemVersion) && new NSDictionary(systemVersion).ObjectForKey(new NSString("ProductVersion")) is NSString version &&
				Version.TryParse(version.ToString(), out var parsed) && parsed.Major >= 12;
		}
	}
}
