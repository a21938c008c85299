// Stand-in for the macOS host (Xamarin.Mac, CoreServices): the default handlers of URL schemes,
// kept for the life of the process.
using System;
using System.Collections.Generic;

namespace CoreServices
{
	public enum LSResult
	{
		Success = 0,
		ApplicationNotFound = -10814,
	}

	public static class LaunchServices
	{
		static readonly Dictionary<string, string> handlers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public static LSResult SetDefaultHandlerForUrlScheme(string urlScheme, string bundleId)
		{
			if (string.IsNullOrEmpty(bundleId))
				return LSResult.ApplicationNotFound;
			lock (handlers)
				handlers[urlScheme] = bundleId;
			return LSResult.Success;
		}
	}
}
