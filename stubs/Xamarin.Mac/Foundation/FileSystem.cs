// Stand-in for the macOS host (Xamarin.Mac, Foundation): the file manager, search paths and
// tasks of this machine, done with System.IO and System.Diagnostics. The user's folders keep the
// macOS layout under the home folder (~/Library, ~/Library/Application Support).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Foundation
{
	public enum NSSearchPathDirectory : ulong
	{
		ApplicationDirectory = 1,
		LibraryDirectory = 5,
		DocumentDirectory = 9,
		CachesDirectory = 13,
		ApplicationSupportDirectory = 14,
	}

	[Flags]
	public enum NSSearchPathDomain : ulong
	{
		None = 0,
		User = 1,
		UserDomainMask = 1,
		Local = 2,
		LocalDomainMask = 2,
		All = 0xffff,
	}

	public static class NSSearchPath
	{
		static string Relative(NSSearchPathDirectory directory)
		{
			switch (directory)
			{
				case NSSearchPathDirectory.ApplicationDirectory: return "Applications";
				case NSSearchPathDirectory.LibraryDirectory: return "Library";
				case NSSearchPathDirectory.DocumentDirectory: return "Documents";
				case NSSearchPathDirectory.CachesDirectory: return Path.Combine("Library", "Caches");
				case NSSearchPathDirectory.ApplicationSupportDirectory: return Path.Combine("Library", "Application Support");
				default: return null;
			}
		}

		public static string[] GetDirectories(NSSearchPathDirectory directory, NSSearchPathDomain domainMask, bool expandTilde = true)
		{
			var relative = Relative(directory);
			var result = new List<string>();
			if (relative == null)
				return result.ToArray();
			if ((domainMask & NSSearchPathDomain.User) != 0)
				result.Add(expandTilde ? Path.Combine(NSFileManager.HomeDirectory, relative) : "~/" + relative);
			if ((domainMask & NSSearchPathDomain.Local) != 0)
				result.Add("/" + relative);
			return result.ToArray();
		}
	}

	public class NSFileManager : NSObject
	{
		public static NSFileManager DefaultManager { get; } = new NSFileManager();

		public static string HomeDirectory => Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

		public NSUrl[] GetUrls(NSSearchPathDirectory directory, NSSearchPathDomain domains) =>
			NSSearchPath.GetDirectories(directory, domains).Select(path => new NSUrl(path, true)).ToArray();

		public NSUrl GetTemporaryDirectory() => new NSUrl(Path.GetTempPath(), true);

		public bool FileExists(string path) => File.Exists(path) || Directory.Exists(path);

		public string DisplayName(string path) => Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar));

		/// <summary>Every file and folder below the path, relative to it; null when the folder does not exist.</summary>
		public NSDirectoryEnumerator GetEnumerator(string path) =>
			Directory.Exists(path) ? new NSDirectoryEnumerator(Directory.EnumerateFileSystemEntries(path, "*", SearchOption.AllDirectories).Select(entry => entry.Substring(path.TrimEnd(Path.DirectorySeparatorChar).Length + 1))) : null;

		public bool Remove(string path, out NSError error)
		{
			error = null;
			try
			{
				if (Directory.Exists(path))
					Directory.Delete(path, true);
				else if (File.Exists(path))
					File.Delete(path);
				else
				{
					error = new NSError(new NSString("NSCocoaErrorDomain"), 4, new NSDictionary(new NSString("NSLocalizedDescription"), new NSString($"\"{Path.GetFileName(path)}\" couldn't be removed because it doesn't exist.")));
					return false;
				}
				return true;
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
			{
				// Every IOException or UnauthorizedAccessException is reported with code 513,
				// whatever its cause.
				error = new NSError(new NSString("NSCocoaErrorDomain"), 513, new NSDictionary(new NSString("NSLocalizedDescription"), new NSString(ex.Message)));
				return false;
			}
		}
	}

	public class NSDirectoryEnumerator : NSObject
	{
		readonly IEnumerator<string> entries;

		internal NSDirectoryEnumerator(IEnumerable<string> entries)
		{
			this.entries = entries.GetEnumerator();
		}

		public NSObject NextObject() => entries.MoveNext() ? new NSString(entries.Current) : null;
	}

	public class NSFileHandle : NSObject
	{
		readonly Func<Stream> stream;

		internal NSFileHandle(Func<Stream> stream)
		{
			this.stream = stream;
		}

		public NSData ReadDataToEndOfFile()
		{
			using (var buffer = new MemoryStream())
			{
				stream()?.CopyTo(buffer);
				return NSData.FromArray(buffer.ToArray());
			}
		}
	}

	public class NSPipe : NSObject
	{
		internal Stream Stream;

		public NSPipe()
		{
			ReadHandle = new NSFileHandle(() => Stream);
		}

		public NSFileHandle ReadHandle { get; }
	}

	/// <summary>A program run as a process of this machine.</summary>
	public class NSTask : NSObject
	{
		Process process;

		public string LaunchPath { get; set; }

		public string[] Arguments { get; set; }

		public NSObject StandardOutput { get; set; }

		/// <summary>
		/// Output is redirected only when StandardOutput is an NSPipe. Any other object, such as a
		/// file handle, is ignored and the child writes to the console of this process.
		/// </summary>
		public void Launch()
		{
			var info = new ProcessStartInfo(LaunchPath)
			{
				UseShellExecute = false,
				RedirectStandardOutput = StandardOutput is NSPipe,
				Arguments = string.Join(" ", (Arguments ?? new string[0]).Select(Quote)),
			};
			process = Process.Start(info);
			if (StandardOutput is NSPipe pipe)
				pipe.Stream = process.StandardOutput.BaseStream;
		}

		/// <summary>
		/// NSTask hands each argument to the program as it is. Here the arguments are joined into
		/// one command line instead: an argument that is empty or holds whitespace, a quote or a
		/// backslash is put in quotes, with each backslash and quote escaped by a backslash.
		/// </summary>
		static string Quote(string argument) =>
			argument.Length > 0 && argument.All(c => !char.IsWhiteSpace(c) && c != '"' && c != '\\') ? argument : "\"" + argument.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
	}
}
