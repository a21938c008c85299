/*
 * Exposes two helpers over the process-wide shared URL cache: one empties every cached response,
 * and the other reports disk and memory capacity and current usage as newline-separated text.
 */
namespace Xilium.CefGlue
{
    using System;

    using Foundation;
    using WebKit;

    public static class CefExtensions
    {
        public static void ClearCachedResponses()
        {
            NSUrlCache.SharedCache.RemoveAllCachedResponses();
        }

        public static string GetCacheInfo()
        {
            var nl = Environment.NewLine;
            var urlCache = NSUrlCache.SharedCache;
            // Indices 0, 2, 4 and 6 pick the four figures, and every line ends with the newline at
            // index 1.
            return string.Format(
                "Url cache disk capacity: {0}{1}Url cache current disk usage: {2}{1}Url cache memory capacity: {4}{1}Url cache current memory usage: {6}{1}",
                 urlCache.DiskCapacity, nl,
                 urlCache.CurrentDiskUsage, nl,
                 urlCache.MemoryCapacity, nl,
                 urlCache.CurrentMemoryUsage, nl);
        }
    }
}
