// Stand-in for the macOS host (Xamarin.Mac, Foundation): the bundle, the process, user defaults,
// notification centres, timers and URLs of this process, done with .NET means.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Foundation
{
	public class NSBundle : NSObject
	{
		static NSBundle mainBundle;

		NSBundle(string bundlePath)
		{
			BundlePath = bundlePath;
			var plist = new[] { Path.Combine(bundlePath, "Contents", "Info.plist"), Path.Combine(bundlePath, "Info.plist") }.FirstOrDefault(File.Exists);
			InfoDictionary = plist != null ? new NSDictionary(plist) : null;
		}

		/// <summary>
		/// The bundle of the running program: the folder of its files, or the ".app" folder that
		/// holds it.
		/// </summary>
		public static NSBundle MainBundle => mainBundle ??= new NSBundle(FindBundlePath());

		public string BundlePath { get; }

		public NSDictionary InfoDictionary { get; }

		public string ResourcePath => Directory.Exists(Path.Combine(BundlePath, "Contents")) ? Path.Combine(BundlePath, "Contents", "Resources") : BundlePath;

		/// <summary>
		/// This is the file of the running process, which need not be an executable inside the
		/// bundle.
		/// </summary>
		public string ExecutablePath => Process.GetCurrentProcess().MainModule?.FileName;

		public string BundleIdentifier => ObjectForInfoDictionary("CFBundleIdentifier")?.ToString();

		public NSObject ObjectForInfoDictionary(string key) => InfoDictionary?.ObjectForKey(new NSString(key));

		static string FindBundlePath()
		{
			var folder = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory).TrimEnd(Path.DirectorySeparatorChar);
			for (var dir = folder; dir != null; dir = Path.GetDirectoryName(dir))
				if (dir.EndsWith(".app", StringComparison.OrdinalIgnoreCase))
					return dir;
			return folder;
		}
	}

	public class NSProcessInfo : NSObject
	{
		public static NSProcessInfo ProcessInfo { get; } = new NSProcessInfo();

		public int ProcessIdentifier => Process.GetCurrentProcess().Id;

		/// <summary>
		/// This gives the .NET form of the operating system's version string, not the macOS form.
		/// </summary>
		public string OperatingSystemVersionString => Environment.OSVersion.VersionString;

	}

	public enum NSUserDefaultsType
	{
		UserName,
		SuiteName,
	}

	/// <summary>
	/// The defaults of a user or a suite, held in memory for the life of the process; every
	/// instance of one suite shares its values.
	/// </summary>
	public class NSUserDefaults : NSObject
	{
		static readonly Dictionary<string, NSMutableDictionary> domains = new Dictionary<string, NSMutableDictionary>();
		readonly NSMutableDictionary values;

		public NSUserDefaults(string name, NSUserDefaultsType type)
		{
			lock (domains)
			{
				var key = type + ":" + name;
				if (!domains.TryGetValue(key, out values))
					domains[key] = values = new NSMutableDictionary();
			}
		}

		public static NSUserDefaults StandardUserDefaults { get; } = new NSUserDefaults(Environment.UserName, NSUserDefaultsType.UserName);

		public NSObject this[string key]
		{
			get { lock (values) return values[key]; }
			set { lock (values) values[key] = value; }
		}

		public override NSObject ValueForKey(NSString key) => this[key];

		public override void SetValueForKey(NSObject value, NSString key) => this[key] = value;

		public void RemoveObject(string defaultName)
		{
			lock (values)
				values.Remove(new NSString(defaultName));
		}

		public NSDictionary DictionaryForKey(string defaultName) => this[defaultName] as NSDictionary;

		public NSDictionary ToDictionary()
		{
			lock (values)
				return values.MutableCopy();
		}

		/// <summary>The values are held in memory only, so there is nothing to write.</summary>
		public bool Synchronize() => true;
	}

	public class NSNotification : NSObject
	{
		public NSNotification(string name, NSObject obj, NSDictionary userInfo)
		{
			Name = name;
			Object = obj;
			UserInfo = userInfo;
		}

		public string Name { get; }
		public NSObject Object { get; }
		public NSDictionary UserInfo { get; }
	}

	/// <summary>Delivers notifications to the observers registered in this process.</summary>
	public class NSNotificationCenter : NSObject
	{
		sealed class Observer : NSObject
		{
			public string Name;
			public NSObject Sender;
			public Action<NSNotification> Handler;
		}

		readonly List<Observer> observers = new List<Observer>();

		public NSObject AddObserver(NSString aName, Action<NSNotification> notify, NSObject fromObject = null)
		{
			var observer = new Observer { Name = aName?.ToString(), Sender = fromObject, Handler = notify };
			lock (observers)
				observers.Add(observer);
			return observer;
		}

		public void RemoveObserver(NSObject observer)
		{
			lock (observers)
				observers.Remove(observer as Observer);
		}

		public void RemoveObservers(IEnumerable<NSObject> keys)
		{
			foreach (var key in keys.ToList())
				RemoveObserver(key);
		}

		protected void Post(NSNotification notification)
		{
			List<Observer> matching;
			lock (observers)
				matching = observers.Where(o => (o.Name == null || o.Name == notification.Name) &&
					(o.Sender == null || Equals(o.Sender, notification.Object))).ToList();
			foreach (var observer in matching)
				observer.Handler(notification);
		}
	}

	/// <summary>
	/// Notifications between programs; here only the observers of this process receive them.
	/// </summary>
	public class NSDistributedNotificationCenter : NSNotificationCenter
	{
		public static NSDistributedNotificationCenter DefaultCenter { get; } = new NSDistributedNotificationCenter();

		/// <summary>
		/// deliverImmediately is ignored. The matching observers of this process run at once, on
		/// the posting thread, before this returns, and no other program receives the notification.
		/// </summary>
		public void PostNotificationName(string name, string anObject, NSDictionary userInfo, bool deliverImmediately) =>
			Post(new NSNotification(name, anObject == null ? null : new NSString(anObject), userInfo));
	}

	public class NSTimer : NSObject
	{
		readonly Timer timer;

		NSTimer(double seconds, bool repeats, Action<NSTimer> block)
		{
			var period = TimeSpan.FromSeconds(seconds);
			// The block runs on a thread-pool thread, not on the run loop of the thread that
			// scheduled it as with NSTimer. A negative interval makes this constructor throw
			// rather than fire after a short delay.
			timer = new Timer(_ => block(this), null, period, repeats ? period : Timeout.InfiniteTimeSpan);
		}

		public static NSTimer CreateScheduledTimer(double seconds, Action<NSTimer> block) => new NSTimer(seconds, false, block);

		public static NSTimer CreateScheduledTimer(TimeSpan interval, Action<NSTimer> block) => new NSTimer(interval.TotalSeconds, false, block);

		public void Invalidate() => timer.Dispose();

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				timer.Dispose();
		}
	}
}
