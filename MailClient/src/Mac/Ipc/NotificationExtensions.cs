using System;
using System.Linq;
using Foundation;

namespace MailClient.Interop.MailClientApplication
{
    /// <summary>
    /// Reads the arguments that <see cref="DistributedNotificationClient"/> puts in a notification's
    /// user info.
    /// </summary>
    public static class NotificationExtensions
    {
        public static string GetString(this NSNotification n, string key)
        {
            return n.UserInfo?[key]?.ToString();
        }

        public static string[] GetStrings(this NSNotification n, string key)
        {
            return (n.UserInfo?[key] as NSArray)?.Select(item => item.ToString()).ToArray();
        }

        /// <summary>
        /// A missing or unknown name gives the default value.
        /// </summary>
        public static UIElement GetUIElement(this NSNotification n, string key, UIElement defaultValue)
        {
            return Enum.TryParse(n.GetString(key), out UIElement value) ? value : defaultValue;
        }
    }
}

namespace MailClient
{
    public static class NullableExtensions
    {
        /// <summary>
        /// The value itself; a null value throws, where a non-null value is required.
        /// </summary>
        public static T EnsureNotNull<T>(this T value) where T : class
        {
            return value ?? throw new InvalidOperationException($"A {typeof(T).Name} value is required here.");
        }
    }
}
