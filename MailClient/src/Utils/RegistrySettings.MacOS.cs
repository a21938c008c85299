/*
 * Keeps settings in macOS user defaults as nested dictionaries, with subkeys written as
 * backslash-separated paths that are walked one component at a time. After UseInMemoryStore runs,
 * the settings go instead to a case-insensitive dictionary keyed by normalized path. Each public
 * method checks for that in-memory store and otherwise calls a Platform* method under mainLock.
 * Writes swap immutable nested dictionaries for mutable copies, then store the top-level
 * dictionary again so the change is persisted. Every change arms one shared timer, which later
 * writes a timestamp marker and synchronizes the defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Foundation;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms.Mac;
using MailClient.ErrorReporter;

namespace MailClient.Utils;

/// <summary>
/// Provides access to persistently stored application settings.
/// </summary>
public static partial class RegistrySettings
{
	public const string ShowProfileManagerKey = "ShowProfileManager";
	public const string LastRunningVersion = "LastRunningVersion";

	private static object mainLock = new object();
	private static NSUserDefaults _defaults;

	/// <summary>
	/// Delay in milliseconds between the first change and the synchronization; changes made inside
	/// that window share the one pending sync.
	/// </summary>
	private static int syncMinInterval = 200;
	/// <summary>
	/// True while a sync is pending, and guarded by syncLock, so only the first change in a window
	/// arms the timer.
	/// </summary>
	private static bool syncScheduled = false;
	private static object syncLock = new object();
	/// <summary>
	/// Built with no due time, so it fires only when SetNeedsSynchronization arms it through
	/// Change.
	/// </summary>
	private static Timer syncTimer = new Timer(SyncTimerCallback);

	/// <summary>
	/// Gets or sets the object which creates <see cref="MailClient.ErrorReporter.IErrorReporter"/> error reports.
	/// </summary>
	public static IErrorReporterFactory ErrorReporterFactory
	{
		[return: NotNull]
		get;
		set;
	}

	/// <summary>
	/// Set the application's executable path.
	/// </summary>
	public static string FakedExecutablePath
	{
		get;
		set;
	}

	private static NSUserDefaults defaults
	{
		get
		{
			_defaults ??= NSUserDefaults.StandardUserDefaults;
			return _defaults;
		}
	}

	/// <summary>
	/// SyncTimerCallback writes this marker key at the root, and SetNeedsSynchronization ignores a
	/// root-level change to it.
	/// </summary>
	static string TimestampKey = "__LastModified__";

	// InMemoryStore replaces the NSUserDefaults-backed store.
	private sealed partial class InMemoryStore
	{
		/// <summary>
		/// The outer key is a normalized path such as "A\\B", and the inner dictionary maps value
		/// names to values; both compare case-insensitively.
		/// </summary>
		private readonly Dictionary<string, Dictionary<string, object>> keys = new Dictionary<string, Dictionary<string, object>>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Trims backslashes at both ends, so "\\A\\B\\" and "A\\B" address the same entry, and
		/// null becomes the root path "".
		/// </summary>
		private static string Normalize(string subKey) => subKey?.Trim('\\') ?? string.Empty;

		public T GetValue<T>(string valueName, T defaultValue, string subKey)
		{
			lock (keys)
			{
				if (!keys.TryGetValue(Normalize(subKey), out var values) || !values.TryGetValue(valueName, out var value))
				{
					return defaultValue;
				}

				if (value is T typed)
				{
					return typed;
				}

				// A stored value of another type is converted, so a stored int 5 read as long?
				// becomes 5L through long; incompatible values make Convert.ChangeType throw.
				return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
			}
		}

		public void SetValue<T>(string valueName, T newValue, string subKey)
		{
			lock (keys)
			{
				var path = Normalize(subKey);
				if (!keys.TryGetValue(path, out var values))
				{
					// Only the written path gets an entry, not its ancestors; GetSubkeys derives
					// the intermediate names from longer paths.
					keys[path] = values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
				}
				values[valueName] = newValue;
			}
		}

		public void RemoveSubkey(string key)
		{
			lock (keys)
			{
				var path = Normalize(key);

				// ToList takes the matches first, because removing while enumerating Keys would
				// throw; "A" removes "A" and "A\\B" but not "AB".
				foreach (var existing in keys.Keys.Where(k => IsSelfOrDescendant(k, path)).ToList())
				{
					keys.Remove(existing);
				}
			}
		}

		public string[] GetSubkeys(string key)
		{
			lock (keys)
			{
				var prefix = Normalize(key);
				if (prefix.Length > 0)
				{
					// With key "A" the prefix is "A\\", so the paths "A\\B\\C" and "A\\D" yield
					// "B" and "D"; for the root, every path yields its first component.
					prefix += "\\";
				}

				return keys.Keys
					.Where(k => k.Length > prefix.Length && k.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
					.Select(k => k.Substring(prefix.Length).Split('\\')[0])
					.Distinct(StringComparer.OrdinalIgnoreCase)
					.ToArray();
			}
		}

		public string[] GetSubkeyValues(string subKey)
		{
			lock (keys)
			{
				return keys.TryGetValue(Normalize(subKey), out var values) ? values.Keys.ToArray() : Array.Empty<string>();
			}
		}

		public void Clear()
		{
			lock (keys)
			{
				keys.Clear();
			}
		}

		private static bool IsSelfOrDescendant(string path, string ancestor)
		{
			return path.Equals(ancestor, StringComparison.OrdinalIgnoreCase) ||
				path.StartsWith(ancestor + "\\", StringComparison.OrdinalIgnoreCase);
		}
	}

	private static InMemoryStore inMemoryStore;

	internal static NSUserDefaults GetSuite()
	{
		// For the identifier "a.b.app" this gives "a.b.shared"; an identifier without a dot makes
		// LastIndexOf return -1, and Substring then throws.
		var bundleId = NSBundle.MainBundle.BundleIdentifier!;
		var suitePath = bundleId.Substring(0, bundleId.LastIndexOf('.')) + ".shared";
		return new NSUserDefaults(suitePath, NSUserDefaultsType.SuiteName);
	}

	private static T PlatformGetValue<T>(string key, T defaultValue, string subKey)
	{
		lock (mainLock)
		{
			// GetNode returns null as soon as a path component is missing, and the default is
			// returned in that case.
			var node = GetNode(subKey);
			if (node != null)
			{
				return node.GetValue(key, defaultValue);
			}
			return defaultValue;
		}
	}

	private static void PlatformSetValue<T>(string key, T newValue, string subKey)
	{
		lock (mainLock)
		{
			// make copies of all nodes that need mutation
			GetOrCreateMutableNode(subKey, node =>
				{
					node.SetValue(key, newValue);
				});
			// Schedules a deferred sync instead of synchronizing on each write.
			SetNeedsSynchronization(key, subKey);
		}
	}

	private static NSObject GetNode(string path)
	{
		NSObject node = defaults;
		// A null or empty path yields the defaults object itself, and "A\\B" looks up "A" and then
		// "B" inside it; a component whose value is not a dictionary ends the walk with null.
		foreach (var component in string.IsNullOrEmpty(path) ? Array.Empty<string>() : path.Split('\\'))
		{
			var didLookup = node.ValueForKey((NSString)component) as NSDictionary;
			if (didLookup != null)
			{
				node = didLookup;
			}
			else
			{
				return null;
			}
		}

		return node;
	}

	private static void GetOrCreateMutableNode(string key, Action<NSObject> action)
	{
		NSObject node = defaults;
		// Receives only the first dictionary on the path, the one stored directly under defaults.
		NSMutableDictionary mutableTop = null;
		var components = string.IsNullOrEmpty(key) ? Array.Empty<string>() : key.Split('\\');
		foreach (var component in components)
		{
			var nsComponent = (NSString)component;
			NSMutableDictionary mutableNode;
			var prevNode = node.ValueForKey(nsComponent);
			if (prevNode is NSDictionary existingDict)
			{
				// Dictionaries read back from defaults can be immutable, so a mutable copy
				// replaces the original in its parent before the walk descends.
				if ((mutableNode = existingDict as NSMutableDictionary) == null)
				{
					// immutable node
					// create a mutable copy
					mutableNode = (NSMutableDictionary)existingDict.MutableCopy();
					// replace the immutable node with the mutable copy
					node.SetValueForKey(mutableNode, nsComponent);
					SetNeedsSynchronization(key, null);
				}
			}
			else
			{
				mutableNode = new NSMutableDictionary();
				node.SetValueForKey(mutableNode, nsComponent);
				SetNeedsSynchronization(key, null);
			}
			node = mutableNode;
			mutableTop ??= node as NSMutableDictionary;
		}

		action(node);

		// mutableTop stays null only for an empty path, where the action changed defaults
		// directly.
		if (mutableTop != null)
		{
			// since our value is serialized only on synchronize,
			// we need to remove and readd the root node to actually refresh the entire data structure
			var removeKey = components[0];
			// The root entry is removed and set again so that defaults sees a changed top-level
			// object.
			defaults.RemoveObject(removeKey);
			defaults[removeKey] = (NSObject)mutableTop;
		}
	}

	private static void PlatformRemoveSubkey(string key)
	{
		// "A\\B\\C" gives the leaf "C" and the parent "A\\B", while "A" gives the parent "", so
		// its leaf is cleared at the defaults level.
		string[] components = key.Split('\\');
		if (components.Length == 0)
		{
			return;
		}
		var leaf = components[^1];
		var parent = string.Join("\\", components, 0, components.Length - 1);
		lock (mainLock)
		{
			// Acts only if the parent already exists, so removing under a missing path creates no
			// dictionaries.
			if (GetNode(parent) != null)
			{
				GetOrCreateMutableNode(parent, node =>
				{
					node.SetValue<string>(leaf, null);
				});
				SetNeedsSynchronization(key, null);
			}
		}
	}

	private static string[] PlatformGetSubkeys(string subKey)
	{
		List<string> subKeys = new List<string>();
		lock (mainLock)
		{
			// A multi-part path is followed through nested dictionaries.
			var node = string.IsNullOrEmpty(subKey) ? defaults.ToDictionary() : GetNode(subKey) as NSDictionary;
			if (node != null)
			{
				foreach (var nsKey in node.Keys)
				{
					if (node[nsKey] is NSDictionary)
					{
						subKeys.Add(nsKey.ToString()!);
					}
				}
			}
		}
		return subKeys.ToArray();
	}

	private static string[] PlatformGetSubkeyValues(string subKey)
	{
		lock (mainLock)
		{
			// Unlike PlatformGetSubkeys, this returns every entry name, including the names of
			// nested dictionaries.
			var node = string.IsNullOrEmpty(subKey) ? defaults.ToDictionary() : GetNode(subKey) as NSDictionary;
			if (node != null)
			{
				return node.Keys.Select(x => x.ToString()!).ToArray();
			}
			return Array.Empty<string>();
		}
	}

	private static void PlatformClear()
	{

	}

	public static void SetNeedsSynchronization(string key, string subKey)
	{
		// ignore changes to ourselves or notification markers
		if (subKey == null && key == TimestampKey)
		{
			return;
		}
		lock (syncLock)
		{
			// The first change arms a one-shot timer, since a period of -1 turns repeating off;
			// later changes do nothing until it fires.
			if (!syncScheduled)
			{
				syncScheduled = true;
				syncTimer.Change(syncMinInterval, -1);
			}
		}
	}

	private static void SyncTimerCallback(object state)
	{
		lock (syncLock)
		{
			// The flag is cleared before syncing, so a change made during Synchronize schedules a
			// new sync.
			syncScheduled = false;
		}
		lock (mainLock)
		{
			// add notification marker that will be propagated to Shared Data
			defaults.SetValueForKey((NSString)(DateTime.UtcNow.Ticks.ToString()), (NSString)TimestampKey);
			defaults.Synchronize();
		}
	}

	public static void UseInMemoryStore()
	{
		// Replaces any earlier in-memory store with an empty one; from then on, the dispatching
		// methods below bypass defaults.
		inMemoryStore = new InMemoryStore();
	}

	public static T GetValue<T>(string valueName, T defaultValue = default, string subKey = null)
		=> inMemoryStore is { } store ? store.GetValue(valueName, defaultValue, subKey) : PlatformGetValue(valueName, defaultValue, subKey);

	public static void SetValue<T>(string valueName, T newValue, string subKey = null)
	{
		if (inMemoryStore is { } store) { store.SetValue(valueName, newValue, subKey); return; }
		PlatformSetValue(valueName, newValue, subKey);
	}

	public static void RemoveSubkey(string key)
	{
		if (inMemoryStore is { } store) { store.RemoveSubkey(key); return; }
		PlatformRemoveSubkey(key);
	}

	public static string[] GetSubkeys(string key)
		=> inMemoryStore is { } store ? store.GetSubkeys(key) : PlatformGetSubkeys(key);

	public static string[] GetSubkeyValues(string subKey)
		=> inMemoryStore is { } store ? store.GetSubkeyValues(subKey) : PlatformGetSubkeyValues(subKey);

	public static void Clear()
	{
		if (inMemoryStore is { } store) { store.Clear(); return; }
		PlatformClear();
	}
}
