// Stand-in for the macOS host (Xamarin.Mac, CoreFoundation): strings reached by handle.
using System;
using Foundation;

namespace CoreFoundation
{
	public static class CFString
	{
		/// <summary>The text of the string object with the handle, or null.</summary>
		public static string FromHandle(IntPtr handle) => (NSObject.Lookup(handle) as NSString)?.ToString();
	}
}
