// Stand-in for the macOS host (Xamarin.Mac, Foundation): URLs over System.Uri; resource values
// come from the local file system.
using System;
using System.IO;

namespace Foundation
{
	public class NSUrl : NSObject
	{
		public static readonly NSString VolumeIsLocalKey = new NSString("NSURLVolumeIsLocalKey");
		public static readonly NSString IsVolumeKey = new NSString("NSURLIsVolumeKey");
		public static readonly NSString IsUbiquitousItemKey = new NSString("NSURLIsUbiquitousItemKey");
		public static readonly NSString UbiquitousItemDownloadingStatusKey = new NSString("NSURLUbiquitousItemDownloadingStatusKey");
		public static readonly NSString UbiquitousItemDownloadingStatusNotDownloaded = new NSString("NSURLUbiquitousItemDownloadingStatusNotDownloaded");

		readonly Uri uri;

		public NSUrl(string urlString)
		{
			uri = new Uri(urlString, UriKind.RelativeOrAbsolute);
		}

		public NSUrl(string path, bool isDir)
		{
			var full = System.IO.Path.GetFullPath(path);
			if (isDir && !full.EndsWith("/", StringComparison.Ordinal))
				full += "/";
			uri = new Uri(full);
		}

		public NSUrl(string scheme, string host, string path)
		{
			uri = new UriBuilder(scheme, host) { Path = path }.Uri;
		}

		public static NSUrl FromFilename(string path) => new NSUrl(path, Directory.Exists(path));

		public string AbsoluteString => uri.IsAbsoluteUri ? uri.AbsoluteUri : uri.OriginalString;

		public bool IsFileUrl => uri.IsAbsoluteUri && uri.IsFile;

		public string Path => uri.IsAbsoluteUri ? (uri.IsFile ? uri.LocalPath.TrimEnd('/') is { Length: > 0 } p ? p : "/" : uri.AbsolutePath) : uri.OriginalString;

		public NSUrl Append(string pathComponent, bool isDirectory) =>
			new NSUrl(new Uri(uri.AbsoluteUri.TrimEnd('/') + "/" + Uri.EscapeDataString(pathComponent) + (isDirectory ? "/" : "")).AbsoluteUri);

		/// <summary>
		/// Reads a resource value of a file URL from the local file system: local volumes only, no
		/// cloud items.
		/// </summary>
		public bool TryGetResource(NSString key, out NSObject value)
		{
			value = null;
			// VolumeIsLocal is always true and IsUbiquitousItem always false here, whatever volume
			// the file is on; Foundation reads both from the file system. Any other key, the
			// downloading-status key included, gives false and no value.
			if (!IsFileUrl || !(File.Exists(Path) || Directory.Exists(Path)))
				return false;
			switch (key.ToString())
			{
				case "NSURLVolumeIsLocalKey":
					value = new NSNumber(true);
					return true;
				case "NSURLIsUbiquitousItemKey":
					value = new NSNumber(false);
					return true;
				case "NSURLIsVolumeKey":
					value = new NSNumber(Array.Exists(DriveInfo.GetDrives(), d => d.RootDirectory.FullName.TrimEnd('/') == Path.TrimEnd('/')));
					return true;
				default:
					return false;
			}
		}

		public override string ToString() => AbsoluteString;

		public override bool Equals(object obj) => obj is NSUrl other && other.AbsoluteString == AbsoluteString;

		public override int GetHashCode() => AbsoluteString.GetHashCode();
	}
}
