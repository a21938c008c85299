/*
 * Connects the mail client to macOS system services. It registers the app as the mailto handler
 * and as a login item, schedules recurring runs of an executable through per-user launchd agent
 * plists, finds and copies notification sounds, and reports process details such as CPU brand, OS
 * version and open file counts. The scheduling methods share one order: build an agent dictionary,
 * remove existing agents whose first program argument is the same executable, write a new plist
 * under a free name in the user's LaunchAgents folder, then unload and load it with launchctl. Old
 * startup agents that launch the app's own executable are found by the same directory walk and
 * moved to the SMAppService login item. Shell work goes through RunCommand, with single-quote
 * escaping for paths and labels.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using AppKit;
using CoreFoundation;
using CoreServices;
using Foundation;
using MacApi;
using MacApi.Foundation;
using MailClient;
using MailClient.Data.Collections;
using MailClient.Defaults;
using MailClient.ErrorReporter;
using MailClient.Jobs;
using MailClient.Settings;
using MailClient.Threading;
using MailClient.UI;
using MailClient.UI.Notifications;
using MailClient.Utils;
using MailClient.Utils.IO;
using MailClient.Utils.Json;
using MailClient.Utils.Network;
using MailClient.WindowManagement;
using Microsoft.Extensions.DependencyInjection;
using ServiceManagement;
using Utils.Reflection;

namespace MailClient.Utils
{
	internal static class Integration
	{
		/// <summary>
		/// Scheme passed to LaunchServices when making this app the default mail handler.
		/// </summary>
		const string URLScheme = "mailto";

		/// <summary>
		/// Used only when the main bundle reports no identifier.
		/// </summary>
		const string DefaultBundleIdentifier = "com.zaltavik.mail.client";
		const string DefaultBackupBundleIdentifier = "com.zaltavik.mail.backup";

		/// <summary>
		/// Adds up the counts for the given keys, or for every key when keys is null; keys missing
		/// from the dictionary add nothing. With {REG:3, IPv4:2}, a null key list gives 5 and
		/// ["REG","PIPE"] gives 3. Meant for the result of GetOpenFileHandlesByType.
		/// </summary>
		public static int Sum(this Dictionary<string, int> countsByType, string[] keys = null)
		{
			var s = 0;
			foreach (var x in keys ?? countsByType.Keys.ToArray())
			{
				if (countsByType.TryGetValue(x, out var y)) s += y;
			}
			return s;
		}

		/// <summary>
		/// Builds a new list on each read: the stored setting, split like a command line, followed
		/// by the process's own command-line arguments, so stored parameters come before anything
		/// passed at launch.
		/// </summary>
		public static List<string> AdvancedParameters
		{
			get
			{
				var x = RegistrySettings.GetValue<string>("AdvancedParameters").SplitAsCommandLineArgs();
				x.AddRange(Environment.GetCommandLineArgs());
				return x;
			}
		}

		/// <summary>
		/// Compared against each CFBundleURLName in Info.plist to pick the scheme that
		/// GetRegisteredUriScheme returns.
		/// </summary>
		const string RegisteredCommandUrlKey = "Command URL";
		/// <summary>
		/// Fallback scheme when Info.plist has no matching URL type.
		/// </summary>
		const string DefaultRegisteredUrlScheme = "zaltavik";
		/// <summary>
		/// Holds the result of the first RegisteredUriScheme lookup.
		/// </summary>
		static string registeredUriScheme = null;

		public static bool DisableWindowsEmojiRendering => true;

		public static string GetCPUBrand()
		{
			return MacApi.Posix.LibC.GetCPUBrand("N/A");
		}

		public static string GetOSVersionString()
		{
			return NSProcessInfo.ProcessInfo.OperatingSystemVersionString;
		}

		/// <summary>
		/// Looks up Mono's internal Mono.Runtime type by reflection and calls its static
		/// GetDisplayName. It returns "unknown" when the type or method is absent or the call
		/// yields no string.
		/// </summary>
		public static string GetMonoRuntimeVersion()
		{
			var x = Type.GetType("Mono.Runtime");
			if (x != null)
			{
				var z = x.GetMethod("GetDisplayName", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
				if (z != null)
				{
					return z.Invoke(null, null) as string ?? "unknown";
				}
			}
			return "unknown";
		}

		public static string	BundleIdentifier		=> NSBundle.MainBundle?.BundleIdentifier ?? DefaultBundleIdentifier;
		
		/// <summary>
		/// Replaces the last dot-separated segment of the bundle identifier with "backup", so
		/// "a.b.c" becomes "a.b.backup"; a single-segment identifier "x" becomes just "backup".
		/// </summary>
		public static string BackupBundleIdentifier
		{ 
			get
			{
				var a = new List<string>(BundleIdentifier.Split('.'));
				a.RemoveAt(a.Count - 1);
				a.Add("backup");
				return string.Join(".", a);
			} 
		}

		public static string	BundlePath				=> NSBundle.MainBundle.BundlePath;

		/// <summary>
		/// Asks LaunchServices to route mailto URLs to this bundle. A failure throws
		/// IntegrationException, except while a debugger is attached, where it is ignored.
		/// </summary>
		public static void SetAsDefaultClient()
		{
			var x = LaunchServices.SetDefaultHandlerForUrlScheme(URLScheme, BundleIdentifier);
			if (x != LSResult.Success)
			{
				if (Debugger.IsAttached) return;
				throw new IntegrationException($"Failed setting the default mail client: {x}");
			}
		}

		public static bool IsRegisteredRunAtStartup()
		{
			var x = SMAppService.MainApp;
			return x.Status == SMAppServiceStatus.Enabled;
		}

		/// <summary>
		/// Success covers both "already enabled" and a fresh registration. If macOS holds the item
		/// pending user approval, the System Settings login-items pane is opened instead of
		/// throwing. Any other failure throws with the NSError text when there is one.
		/// </summary>
		public static void RegisterRunAtStartup()
		{
			if (TryRegisterLoginItem(out var error)) return;

			if (SMAppService.MainApp.Status == SMAppServiceStatus.RequiresApproval)
			{
				SMAppService.OpenSystemSettingsLoginItems();
				return;
			}

			throw new IntegrationException(error?.LocalizedDescription ?? "Failed registering the login item.");
		}

		static bool TryRegisterLoginItem(out NSError error)
		{
			// Needed because when the item is already enabled the || short-circuits and Register
			// never assigns the out parameter.
			error = null;

			var app = SMAppService.MainApp;
			return app.Status == SMAppServiceStatus.Enabled ||
				app.Register(out error);
		}

		/// <summary>
		/// Old launch agents are removed first, so they go away even when the SMAppService item was
		/// never registered and the method returns early.
		/// </summary>
		public static void UnregisterRunAtStartup()
		{
			RemoveLegacyStartupLaunchAgents();

			var x = SMAppService.MainApp;
			if (x.Status == SMAppServiceStatus.NotRegistered) return;
			if (!x.Unregister(out var error)) throw new IntegrationException(error?.LocalizedDescription ?? "Failed unregistering the login item.");
		}

		/// <summary>
		/// The lambda returns false once a legacy agent is seen, which stops EnumerateLaunchAgents
		/// at the first match and leaves found true. If registration fails, the message is traced
		/// and the old agents stay, so startup is not left without either mechanism.
		/// </summary>
		public static void MigrateRunAtStartup()
		{
			var found = false;
			EnumerateLaunchAgents(path => !(found = IsLegacyStartupLaunchAgent(path, out _)));
			if (!found) return;

			if (!TryRegisterLoginItem(out var error))
			{
				Trace.WriteLine("Failed registering the login item: " + error?.LocalizedDescription);
				return;
			}

			RemoveLegacyStartupLaunchAgents();
		}

		/// <summary>
		/// Stores the full path of the program's database location under a settings key and returns
		/// true in every case. GetRegisteredApplicationUri reads it back and
		/// UnregisterApplicationUri clears it to null.
		/// </summary>
		public static bool TryRegisterApplicationUri()
		{
			RegistrySettings.SetValue<string>(LastOAuthRequestDbLocationKey, MailClient.Program.DbLocation.GetFullPath());
			return true;
		}

		const string LastOAuthRequestDbLocationKey = "LastOAuthRequestDbLocation";

		public static string GetRegisteredApplicationUri()
		{
			return RegistrySettings.GetValue<string>(LastOAuthRequestDbLocationKey);
		}

		public static void UnregisterApplicationUri()
		{
			RegistrySettings.SetValue<string>(LastOAuthRequestDbLocationKey, null);
		}

		/// <summary>
		/// A single StartCalendarInterval dictionary with only Hour and Minute makes launchd run
		/// the job daily at that time. For a reference of 14:30 that means Hour 14, Minute 30,
		/// every day.
		/// </summary>
		public static void RunEveryDay(string id, string path, string[] args, DateTime reference)
		{
			var agent = CreateLaunchAgentDictionaryForAppPath(path, id, args);
			var calendarInterval = new NSMutableDictionary();
			calendarInterval["Minute"] = NSNumber.FromInt32(reference.Minute);
			calendarInterval["Hour"] = NSNumber.FromInt32(reference.Hour);
			agent["StartCalendarInterval"] = calendarInterval;

			// Deletes every agent whose first program argument is this executable, so a new
			// schedule replaces any earlier one instead of running alongside it.
			RemoveAllLaunchAgentsForFilename(path);

			// Write the new plist to disk with the same name as specified in its Label key
			var plistPath = CreateLaunchAgentPlist(id, agent);

			// launchctl load
			ReloadLaunchAgent(plistPath);
		}

		/// <summary>
		/// Steps the reference day back by n to the earliest day of the month on that cycle, then
		/// lists every n-th day up to 31. For day 17 and n = 5 this goes 17, 12, 7, 2 and yields
		/// entries for days 2, 7, 12, 17, 22 and 27, all at the reference hour and minute. The same
		/// days repeat each month, so spacing across a month boundary differs from n.
		/// </summary>
		public static void RunEveryNthDay(string id, string path, int n, string[] args, DateTime reference)
		{
			var agent = CreateLaunchAgentDictionaryForAppPath(path, id, args);
			var day = reference.Day;
			while (day - n > 0 && n > 0) day -= n;

			var dict1 = new NSMutableArray();
			for (int i = day; i <= 31; i += n)
			{
				var dict = new NSMutableDictionary();
				dict["Minute"] = NSNumber.FromInt32(reference.Minute);
				dict["Hour"] = NSNumber.FromInt32(reference.Hour);
				dict["Day"] = NSNumber.FromInt32(i);
				dict1.Add(dict);
			}

			agent["StartCalendarInterval"] = dict1;

			RemoveAllLaunchAgentsForFilename(path);

			// Write the new plist to disk with the same name as specified in its Label key
			var plistPath = CreateLaunchAgentPlist(id, agent);

			// launchctl load
			ReloadLaunchAgent(plistPath);
        }

        /// <summary>
        /// Starts the bundled Relauncher helper with the watched pid, the app path and its
        /// arguments. The helper path goes up from the executable in Contents/MacOS to Contents,
        /// then into Helpers/Relauncher.app.
        /// </summary>
        public static void LaunchApplicationWhenProcessTerminates(int pid, string path, string[] arguments)
		{
            string me = Process.GetCurrentProcess().MainModule.FileName;
			string relauncher = Path.GetFullPath(Path.Combine(me, "..", "..", "Helpers", "Relauncher.app"));

            var args = new List<string>();
            args.Add($"{pid}");
            args.Add("-path"); args.Add(Unquote(Path.GetFullPath(path)));
            // Arguments are stripped of one pair of surrounding quotes, and those left empty are
            // dropped, before being passed after "-args".
            if (arguments != null && arguments.Length > 0)
            {
                args.Add("-args");
                foreach (var x in arguments)
                {
                    var q = Unquote(x);
                    if (q.Length > 0) args.Add(Unquote(q));
                }
            }
            
			// This quoted string is only built for the console log line; the helper gets the
			// argument array itself.
			var t = string.Join("", args.Select(a => "\"" + a + "\" "));
			Console.WriteLine("Launching \"" + relauncher + "\" " + t);

			var pid2 = MacApi.AppKit.NSWorkspaceEx.LaunchApplicationForPath(relauncher, args.ToArray(), true);
			Console.WriteLine($"PID: {pid2}");
        }

		/// <summary>
		/// Inserts the prefix in front of a temp file's name and appends ".txt". A temp path
		/// "/tmp/tmpAB12.tmp" with prefix "log" becomes "/tmp/logtmpAB12.tmp.txt". GetTempFileName
		/// also creates the empty temp file itself.
		/// </summary>
		private static string GetLogPath(string prefix)
		{
			var path = Path.GetTempFileName();
			var fileName = Path.GetFileName(path);
			var directory = path.Substring(0, path.Length - fileName.Length);

			var processName = prefix;
			var newPath = directory + processName + path.Substring(directory.Length) + ".txt";

			path = newPath;
			return path;
		}

		/// <summary>
		/// Removes exactly one pair of enclosing double quotes: "\"a b\"" becomes "a b". Strings
		/// shorter than two characters, such as a lone quote, come back unchanged.
		/// </summary>
		internal static string Unquote(string text)
		{
			if (text.Length < 2) return text;
			if (!text.StartsWith("\"")) return text;
			if (!text.EndsWith("\"")) return text;
            return text.Substring(1, text.Length - 2);
        }

        /// <summary>
        /// Same scheme as RunEveryNthDay with a step of n weeks. For n = 2 and day 20, the day
        /// steps back to 6 and the entries are days 6 and 20; 34 is past 31 and is left out.
        /// </summary>
        internal static void RunEveryNthWeek(string id, string path, string[] args, int n, DateTime reference)
		{
			var agent = CreateLaunchAgentDictionaryForAppPath(path, id, args);

			var day = reference.Day;
			while (day - (n * 7) > 0 && n > 0) day -= n * 7;

			var days = new NSMutableArray();

			for (int i = day; i <= 31; i += n * 7)
			{
				var dict = new NSMutableDictionary();
				dict["Minute"] = NSNumber.FromInt32(reference.Minute);
				dict["Hour"] = NSNumber.FromInt32(reference.Hour);
				dict["Day"] = NSNumber.FromInt32(i);
				days.Add(dict);
			}

			agent["StartCalendarInterval"] = days;

			RemoveAllLaunchAgentsForFilename(path);

			// Write the new plist to disk with the same name as specified in its Label key
			var plistPath = CreateLaunchAgentPlist(id, agent);

			// launchctl load
			ReloadLaunchAgent(plistPath);
		}

		/// <summary>
		/// The day is capped at 27, so a reference on the 31st schedules the 27th, a day that
		/// exists in every month.
		/// </summary>
		public static void RunEveryMonth(string id, string path, string[] args, DateTime reference)
		{
			var agent = CreateLaunchAgentDictionaryForAppPath(path, id, args);
			var calendarInterval = new NSMutableDictionary();
			calendarInterval["Minute"] = NSNumber.FromInt32(reference.Minute);
			calendarInterval["Hour"] = NSNumber.FromInt32(reference.Hour);
			calendarInterval["Day"] = NSNumber.FromInt32(Math.Min(27, reference.Day));
			agent["StartCalendarInterval"] = calendarInterval;

			RemoveAllLaunchAgentsForFilename(path);

			// Write the new plist to disk with the same name as specified in its Label key
			var plistPath = CreateLaunchAgentPlist(id, agent);

			// launchctl load
			ReloadLaunchAgent(plistPath);
		}

		/// <summary>
		/// Steps the reference month back by n to the first month on that cycle, then lists every
		/// n-th month up to December. Month 11 with n = 3 gives 11, 8, 5, 2 and entries for months
		/// 2, 5, 8 and 11, each on the capped day at the reference time.
		/// </summary>
		public static void RunEveryNthMonth(string id, string path, string[] args, int n, DateTime reference)
		{
			var agent = CreateLaunchAgentDictionaryForAppPath(path, id, args);
			var month = reference.Month;
			while (month - n > 0 && n > 0) month -= n;

			var months = new NSMutableArray();

			for (int i = month; i <= 12; i += n)
			{
				var dict = new NSMutableDictionary();
				dict["Minute"] = NSNumber.FromInt32(reference.Minute);
				dict["Hour"] = NSNumber.FromInt32(reference.Hour);
				dict["Day"] = NSNumber.FromInt32(Math.Min(27, reference.Day));
				dict["Month"] = NSNumber.FromInt32(i);
				months.Add(dict);
			}

			agent["StartCalendarInterval"] = months;

			RemoveAllLaunchAgentsForFilename(path);

			// Write the new plist to disk with the same name as specified in its Label key
			var plistPath = CreateLaunchAgentPlist(id, agent);

			// launchctl load
			ReloadLaunchAgent(plistPath);
		}

		/// <summary>
		/// Unloading before loading makes launchd drop any copy it already holds and read the file
		/// again. A null path is skipped; CreateLaunchAgentPlist returns null when it finds no free
		/// file name.
		/// </summary>
		public static void ReloadLaunchAgent(string path)
		{
			if (path != null)
			{
                RunCommand("launchctl unload " + QuoteForShell(path));
                RunCommand("launchctl load " + QuoteForShell(path));
            }
            
        }

        public static void UnloadLaunchAgent(string path)
        {
            RunCommand("launchctl unload " + QuoteForShell(path));
        }

		/// <summary>
		/// Wraps the value in single quotes and turns each embedded quote into '\'' so /bin/sh sees
		/// one literal word: O'Brien becomes 'O'\''Brien'. Null becomes ''.
		/// </summary>
		static string QuoteForShell(string value)
		{
			return "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
		}

		/// <summary>
		/// Runs lsof on this process with -P and -n, so ports and addresses stay numeric without
		/// lookups. It finds the TYPE column in the header line and counts rows by their value
		/// there. Rows REG, REG, KQUEUE give {REG:2, KQUEUE:1}. An empty output or a header without
		/// TYPE gives an empty dictionary.
		/// </summary>
		public static Dictionary<string, int> GetOpenFileHandlesByType()
		{
			string command = "/usr/sbin/lsof";
			string arguments = $"-P -n -p {NSProcessInfo.ProcessInfo.ProcessIdentifier}";

			var startInfo = new ProcessStartInfo(command, arguments);

			startInfo.UseShellExecute = false;
			startInfo.RedirectStandardOutput = true;
			startInfo.RedirectStandardError = true;


			using var process = Process.Start(startInfo);
			
			var result = process.StandardOutput.ReadToEnd();
			// Output is read to the end before waiting, so a full output pipe cannot keep the
			// child from exiting.
			process.WaitForExit();

			var space = new char[] { '\t', ' ' };
			using var reader = new StringReader(result);
			string line = reader.ReadLine();

			var typesToCount = new Dictionary<string, int>();
			if (line == null) return typesToCount;

			var typeIndex = Array.IndexOf(line.Split(space, StringSplitOptions.RemoveEmptyEntries), "TYPE");

			if (typeIndex >= 0)
			{
				while ((line = reader.ReadLine()) != null)
				{
					var tokens = line.Split(space, StringSplitOptions.RemoveEmptyEntries);
					var type = tokens[typeIndex];
					typesToCount[type] = 1 + (typesToCount.TryGetValue(type, out var n) ? n : 0);
				}
			}

			return typesToCount;
		}

		// Use this to get around sandbox containers on Sonoma
		public static string HomeDirectory => NSFileManager.HomeDirectory;
		/// <summary>
		/// Falls back to ~/Library when the search path lookup returns nothing; Application Support
		/// falls back under that in the same way.
		/// </summary>
		public static string LibraryDirectory => FirstSearchPathFor(NSSearchPathDirectory.LibraryDirectory) ?? Path.Combine(HomeDirectory, "Library");
		public static string ApplicationSupportDirectory => FirstSearchPathFor(NSSearchPathDirectory.ApplicationSupportDirectory) ?? Path.Combine(LibraryDirectory, "Application Support");

		/// <summary>
		/// Returns the first directory Foundation reports for the domain, or null when the list is
		/// empty.
		/// </summary>
		static string FirstSearchPathFor(NSSearchPathDirectory directory, NSSearchPathDomain domainMask = NSSearchPathDomain.UserDomainMask, bool expandTilde = true)
		{
			string[] searchPathDirectories = NSSearchPath.GetDirectories(directory, domainMask, expandTilde);
			if (searchPathDirectories.Length == 0) return null;

			return searchPathDirectories[0];
		}

		public static string LegacyApplicationData { get; private set; } = string.Empty;
		public static string LegacyLocalApplicationData { get; private set; } = string.Empty;

		/// <summary>
		/// On runtimes older than 8 it records the folders Environment reports and points
		/// XDG_CONFIG_HOME at Application Support. On 8 and later it records ~/.config and
		/// ~/.local/share as the legacy locations. It returns true either way.
		/// </summary>
		public static bool FixEnvironmentFolderPaths()
		{
			if (Environment.Version.Major < 8)
			{
				LegacyApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
				LegacyLocalApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ApplicationSupportDirectory);
			}
			else
			{
				// Default for .NET 8 is "{LocalApplicationData}/.config/" but we want to be backward compatible so we'll use ~/.config/
				LegacyApplicationData = Path.Combine(HomeDirectory, ".config");

				LegacyLocalApplicationData = Path.Combine(HomeDirectory, ".local/share");
			}
			return true;
		}

		// If we're reading custom notification sounds, macOS requires them to be copied to a special places
		public static string CopyFileToSoundFolderIfNeeded(string fileName)
		{
			// If it's already supplied in our bundle, it should work as-is
			var b = NSBundle.MainBundle;
			// A file name without a root is treated as a bundle resource, so "Ping.aiff" is
			// checked as "Resources/Ping.aiff". A rooted path inside the resource folder has its
			// bundle Contents prefix removed to get the same relative form used in the signature
			// manifest.
			var r = b.ResourcePath.EnsureNotNull();
			var relativeFrom = !Path.IsPathRooted(fileName);
			if (relativeFrom || fileName.StartsWith(r, StringComparison.OrdinalIgnoreCase))
			{
				var relativePath = relativeFrom ? Path.Combine("Resources", fileName) : fileName.Substring(Path.Combine(b.BundlePath, "Contents").Length).TrimStart(Path.DirectorySeparatorChar);
				if (b.IsFileInSignedResources(relativePath)) return fileName;
			}

			// Find all paths where we can store our sounds and check if we're already placed there
			var directory = Path.GetDirectoryName(fileName);
			// A file that already sits in any existing sound folder is used where it is.
			if (GetNotificationSoundFolders().Any(folder => PathUtils.PointsToSameLocationAs(folder, directory))) return fileName;

			// Check that our file is a supported sound type
			if (!NotificationSoundFile.IsAvailableLocally(fileName)) return fileName;
			// Files that are not local or not playable are returned unchanged and not copied.
			if (NotificationSoundFile.Check(fileName, out var _) != NotificationSoundFile.Compatibility.Playable) return fileName;

			// Find one of the sound folders available in this order
			var soundFolder = GetPreferredSoundFolder(createIfNotExist: true);
			if (soundFolder == null) return fileName;

			// Null here means the copy failed, and the original path is kept.
			var newPath = NotificationSoundFile.CopyToSoundFolderKeepingExistingFiles(fileName, soundFolder);
			if (newPath != null) return newPath;

			Console.Error.WriteLine($"Failed copying file \"{fileName}\" to sound folder \"{soundFolder}\". Using original path.");

			return fileName;
		}

		/// <summary>
		/// Returns Library/Sounds under the user Library folder reported by NSFileManager, creating
		/// it on request. Any exception, including an empty URL list, leads to null.
		/// </summary>
		public static string GetPreferredSoundFolder(bool createIfNotExist)
		{
			// Ever since we're sandboxed, this refers to user's Library folder inside the app container
			if (Environment.GetFolderPath(Environment.SpecialFolder.UserProfile, Environment.SpecialFolderOption.DoNotVerify) != null)
			{
				try
				{
					var path = NSFileManager.DefaultManager.GetUrls(NSSearchPathDirectory.LibraryDirectory, NSSearchPathDomain.UserDomainMask)[0].Path;
					if (path != null)
					{
						// There may be a better place, but the concept of sound folders doesn't exist in sandbox anymore
						var soundFolder = Path.Combine(path, "Sounds");
						if (createIfNotExist) Directory.CreateDirectory(soundFolder);
						return soundFolder;
					}
				}
				catch
				{
					// Ignore
				}
			}

			return null;
		}

		/// <summary>
		/// Built anew on each access. The order matters: TryFindNotificationSoundPath returns the
		/// first root holding the file, so bundle sounds take precedence over user, local, network
		/// and system ones.
		/// </summary>
		static string[] SoundRoots => [
				Path.Combine(MailClient.Program.ResourcePath), // app bundle
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Sounds"), // user
                "/Library/Sounds", // local to this computer
                "/Network/Library/Sounds", // local to this network of macs
                "/System/Library/Sounds" // Apple system defaults
            ];

		/// <summary>
		/// Leaves out blank or missing roots and removes duplicates without regard to case.
		/// </summary>
		public static IEnumerable<string> GetNotificationSoundFolders()
		{
			return SoundRoots.OfType<string>().Where(root => !string.IsNullOrWhiteSpace(root) && Directory.Exists(root)).Distinct(StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Joins the file name to each root in order and returns the first existing file. IO errors
		/// on one root move the search on to the next.
		/// </summary>
		public static bool TryFindNotificationSoundPath(string fileName, out string expandedPath)
		{
			expandedPath = null;
			if (string.IsNullOrWhiteSpace(fileName)) return false;

			foreach (var root in SoundRoots)
			{
				if (string.IsNullOrWhiteSpace(root)) continue;
				try
				{
					if (!Directory.Exists(root)) continue;
					string path = Path.Combine(root, fileName);
					if (File.Exists(path))
					{
						expandedPath = path;
						return true;
					}
				}
				catch { /* best-effort, ignore unexpected IO errors */ }
			}
			return false;
		}

		/// <summary>
		/// Reads the bundle's code signature manifest and checks whether its "files" dictionary has
		/// the given path as a key. Keys are relative to Contents, for example
		/// "Resources/Ping.aiff". A missing or malformed manifest counts as not signed.
		/// </summary>
		public static bool IsFileInSignedResources(this NSBundle bundle, string filePathRelativeToContents)
		{
			var codeResourcesPath = Path.Combine(bundle.BundlePath, "Contents/_CodeSignature/CodeResources");
			if (!File.Exists(codeResourcesPath)) return false;

			var codeResources = NSDictionary.FromFile(codeResourcesPath);
			if (codeResources == null) return false;

			if (!codeResources.ContainsKey(new NSString("files"))) return false;
			if (!(codeResources["files"] is NSDictionary)) return false;

			var files = (NSDictionary)codeResources["files"];
			return files.ContainsKey(new NSString(filePathRelativeToContents));
        }

		/// <summary>
		/// Runs the string through /bin/sh -c, so callers must quote arguments, as QuoteForShell
		/// does. Only standard output is captured, and reading blocks until the child closes it.
		/// Bytes that do not decode as UTF-8 give an empty string.
		/// </summary>
		internal static string RunCommand(string command) 
        {
			var task = new NSTask();
            task.LaunchPath = "/bin/sh";
            string[] arguments = { "-c", command };
            task.Arguments = arguments;

            var pipe = new NSPipe();
            task.StandardOutput = pipe;
            NSFileHandle file = pipe.ReadHandle;
            
            task.Launch();
            
            var result = NSString.FromData(file.ReadDataToEndOfFile(), NSStringEncoding.UTF8);
			return result?.ToString() ?? string.Empty;
        }

        internal static string GetLauncherPath()
		{
			// The app's own executable path; an agent whose first program argument equals it
			// counts as a legacy startup agent.
			return Foundation.NSBundle.MainBundle.ExecutablePath.EnsureNotNull();
        }

		internal delegate bool StringEnumeratorDelegate(string value);

        /// <summary>
        /// Walks the entries of LaunchAgents in each user Library folder and passes full paths to
        /// the delegate. A false return ends the whole walk, not only the current folder.
        /// </summary>
        internal static void EnumerateLaunchAgents(StringEnumeratorDelegate dlg)
		{
			var manager = NSFileManager.DefaultManager;
			foreach (string libraryPath in NSSearchPath.GetDirectories(NSSearchPathDirectory.LibraryDirectory, NSSearchPathDomain.UserDomainMask, true))
			{
				string launchAgentsPath = Path.Combine(libraryPath, "LaunchAgents");
				NSDirectoryEnumerator enumerator = manager.GetEnumerator(launchAgentsPath);
				if (enumerator != null)
				{
					string fileName = null;
					while ((fileName = (string)(enumerator.NextObject() as NSString)) != null)
					{
						if (!dlg(Path.Combine(launchAgentsPath, fileName))) return;
					}
				}
			}
		}
		/// <summary>
		/// An agent matches when its file ends in .plist and its first ProgramArguments entry
		/// equals forExecutable. CreateLaunchAgentDictionaryForAppPath puts the executable there.
		/// </summary>
		internal static bool IsLaunchAgent(string path, string forExecutable = null)
		{
			if (!path.EndsWith(".plist", StringComparison.InvariantCultureIgnoreCase)) return false;
			NSDictionary dictionary = new NSDictionary(path);
			if (dictionary == null) return true;
			NSObject value;
			if (!dictionary.TryGetValue(new NSString("ProgramArguments"), out value) || !(value is NSArray programArguments) || programArguments.Count <= 0U || CFString.FromHandle(programArguments.ValueAt(0U)) != forExecutable) return false;
			return true;
		}

		/// <summary>
		/// Same first-argument test against the launcher path, also returning the job's Label so
		/// launchd can be told to stop it.
		/// </summary>
		static bool IsLegacyStartupLaunchAgent(string path, out string label)
		{
			label = null;

			if (!path.EndsWith(".plist", StringComparison.InvariantCultureIgnoreCase)) return false;

			var stored = NSMutableDictionary.FromFile(path);
			if (stored == null || !stored.GetItem("ProgramArguments", out NSArray arguments) || arguments.Count == 0) return false;
			if (CFString.FromHandle(arguments.ValueAt(0)) != GetLauncherPath()) return false;

			label = stored.GetItem("Label", out NSString _label) ? _label.ToString() : null;
			return true;
		}

		/// <summary>
		/// Paths are gathered first and deleted only after the walk ends, so the folder is not
		/// changed while it is being enumerated.
		/// </summary>
		static void RemoveLegacyStartupLaunchAgents()
		{
			var paths = new List<string>();
			var labels = new List<string>();
			EnumerateLaunchAgents(path =>
			{
				if (IsLegacyStartupLaunchAgent(path, out var label))
				{
					paths.Add(path);
					if (label != null) labels.Add(label);
				}
				return true;
			});

			foreach (var path in paths)
			{
				TryDeleteFile(path);
			}
			if (labels.Count > 0) TryBootOutLegacyStartupJobs(labels);
		}

		// Booting out the labels of legacy launch agents stops running instances started by them. Skip when the running instance is the one launchd may have started from such a job, or when another instance could be already running.
		static void TryBootOutLegacyStartupJobs(List<string> labels)
		{
			var label = Environment.GetEnvironmentVariable("XPC_SERVICE_NAME");
			if (label != null && labels.Contains(label)) return;

			if (NSRunningApplication.GetRunningApplications(BundleIdentifier).Length > 1) return;

			foreach (var x in labels)
			{
				// The shell expands $(id -u) inside the double quotes, and the quoted label joins
				// it as one word, so the target for uid 501 and label x becomes gui/501/x. Errors
				// are sent to /dev/null.
				RunCommand("/bin/launchctl bootout \"gui/$(id -u)/\"" + QuoteForShell(x) + " 2>/dev/null");
			}
		}

		/// <summary>
		/// Gets a free file name under LaunchAgents, creates the folder if needed and writes the
		/// dictionary atomically. It returns the path written, or null when no name was free.
		/// </summary>
		internal static string CreateLaunchAgentPlist(string fileName, NSMutableDictionary d)
		{
			var path = CreateLaunchAgentPathForFilename(fileName);
			if (path != null)
			{
				var dirPath = path != null ? Path.GetDirectoryName(path) : null;
				Directory.CreateDirectory(dirPath);
				d.WriteToFile(path, true);
			}
			return path;
		}

		/// <summary>
		/// ProgramArguments is laid out as [executable, -bundleIdentifier, id, -scheme, scheme,
		/// -args, extra args...]. The executable comes first because the agent lookups compare that
		/// entry. LimitLoadToSessionType "Aqua" keeps launchd from loading the job outside a
		/// graphical login session, and both output streams go to /dev/null.
		/// </summary>
		internal static NSMutableDictionary CreateLaunchAgentDictionaryForAppPath(string executablePath, string label, string[] args = null)
		{
			var arguments = new NSMutableArray();
			arguments.Add(new NSString(executablePath));
			arguments.Add(new NSString("-bundleIdentifier"));
			arguments.Add(new NSString(BundleIdentifier ?? ""));
			arguments.Add(new NSString("-scheme"));
			arguments.Add(new NSString(GetRegisteredUriScheme() ?? ""));
			arguments.Add(new NSString("-args"));
			if (args != null)
			{
				foreach (string x in args)
				{
					arguments.Add((NSString)x);
				}	
			}

			var dict = new NSMutableDictionary();
			dict["Label"] = new NSString(label);
			dict["ProgramArguments"] = arguments;
			dict["LimitLoadToSessionType"] = new NSString("Aqua");
			dict["StandardErrorPath"] = new NSString("/dev/null");
			dict["StandardOutPath"] = new NSString("/dev/null");
			return dict;
		}

		/// <summary>
		/// Tries "name.plist", then "name 1.plist", "name 2.plist" and so on, returning the first
		/// that does not exist. With "job.plist" and "job 1.plist" present it returns "job
		/// 2.plist". A limit of zero or less becomes 1000, and with 1000 the last name tried is
		/// "name 999.plist".
		/// </summary>
		internal static string CreateLaunchAgentPathForFilename(string filename, int maxAttempts = 1000)
		{
			var paths = NSSearchPath.GetDirectories(NSSearchPathDirectory.LibraryDirectory, NSSearchPathDomain.UserDomainMask, true);

			maxAttempts = maxAttempts <= 0 ? 1000 : maxAttempts;
			foreach (var path in paths)
			{
				var fileUrl = new NSUrl("file", "", path).Append("LaunchAgents", true);

				var tag = "";
				for (int i = 1; i <= maxAttempts; i++)
				{
					var fileUrl1 = fileUrl.Append(filename + tag + ".plist", false);
					var filePath = fileUrl1.Path;
					if (filePath != null && !NSFileManager.DefaultManager.FileExists(filePath))
					{
						return filePath;
					}
					tag = " " + i.ToString();
				}
			}
			return null;
		}

		internal static void RemoveAllLaunchAgentsForFilename(string executablePath, bool unload = false)
		{
			var paths = new List<string>();
			EnumerateLaunchAgents(path =>
			{
				if (IsLaunchAgent(path, executablePath))
				{
					paths.Add(path);
				}
				return true;
			});

			// Unloading happens before deletion, so launchctl can still read each file by its
			// path.
			if (unload)
			{
				foreach (var path in paths)
				{
					UnloadLaunchAgent(path);
				}
			}
			foreach (var path in paths)
			{
				TryDeleteFile(path);	
			}

		}

		/// <summary>
		/// The result and error are not checked, so callers carry on whether or not the file was
		/// removed.
		/// </summary>
		internal static void TryDeleteFile(string path)
		{
			var result = NSFileManager.DefaultManager.Remove(path, out var error);
		}

		/// <summary>
		/// The first read is cached in the static field, so later reads skip the Info.plist scan.
		/// </summary>
		public static string RegisteredUriScheme => registeredUriScheme ?? (registeredUriScheme = GetRegisteredUriScheme());

		/// <summary>
		/// Scans CFBundleURLTypes for the entry whose CFBundleURLName is "Command URL" and returns
		/// the first scheme it lists. If none matches, it returns the default scheme.
		/// </summary>
		static string GetRegisteredUriScheme()
		{
			if (NSBundle.MainBundle.InfoDictionary is { } d &&
				d.GetItem("CFBundleURLTypes", out NSArray cfUrlTypes))
			{
				for (int i = 0; i < (int)cfUrlTypes.Count; ++i)
				{
					if (cfUrlTypes.GetItem(i, out NSDictionary cfUrlType) &&
						cfUrlType.GetItem("CFBundleURLName", out NSString cfBundleURLName) &&
						cfBundleURLName.ToString() == RegisteredCommandUrlKey &&
						cfUrlType.GetItem("CFBundleURLSchemes", out NSArray cfBundleURLSchemes) &&
						cfBundleURLSchemes.GetItem(0, out NSString urlScheme))
					{
						return urlScheme.ToString();
					}
				}
			}

			return DefaultRegisteredUrlScheme;
		}
	}

	/// <summary>
	/// Thrown by the default-client and login-item methods, carrying the LaunchServices result or
	/// the NSError description as its message.
	/// </summary>
	internal class IntegrationException : Exception
	{
		public IntegrationException(string message) : base(message)
		{
		}

		public IntegrationException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
