/*
 * Converts a user's answer to a notification to and from a query string. ToQueryString joins the
 * non-null fields as escaped key=value pairs, in a fixed order. FromQueryString splits that text
 * back apart and unescapes each value. A round trip keeps every field, because escaping turns any
 * '&' or '=' inside a value into percent codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MailClient.Interop.MailClientApplication
{
    /// <summary>
    /// The user's answer to a notification, handed to the instance that owns the notification's
    /// profile as a query string ("handlerName=...&amp;itemId=...").
    /// </summary>
    public class NotificationResponseData
    {
        public string ProfilePath { get; set; }
        public string HandlerName { get; set; }
        public string ItemId { get; set; }
        public string Action { get; set; }
        public string ActionData { get; set; }
        public string InputValue { get; set; }

        /// <summary>
        /// The keys and their order here decide the text ToQueryString writes. FromQueryString
        /// reads the same keys, so a renamed key must change in both places.
        /// </summary>
        private IEnumerable<KeyValuePair<string, string>> Fields()
        {
            yield return new KeyValuePair<string, string>("profilePath", ProfilePath);
            yield return new KeyValuePair<string, string>("handlerName", HandlerName);
            yield return new KeyValuePair<string, string>("itemId", ItemId);
            yield return new KeyValuePair<string, string>("action", Action);
            yield return new KeyValuePair<string, string>("actionData", ActionData);
            yield return new KeyValuePair<string, string>("inputValue", InputValue);
        }

        /// <summary>
        /// Fields that are null are left out.
        /// </summary>
        public string ToQueryString()
        {
            // Example: HandlerName "a b", ItemId "7" and all other fields null give
            // "handlerName=a%20b&itemId=7".
            return string.Join("&", Fields().Where(f => f.Value != null).Select(f => f.Key + "=" + Uri.EscapeDataString(f.Value)));
        }

        /// <summary>
        /// Null for empty text; unknown fields are ignored.
        /// </summary>
        public static NotificationResponseData FromQueryString(string query)
        {
            if (string.IsNullOrEmpty(query))
                return null;

            // A leading '?' is dropped and parts without '=' are skipped. The split limit of 2
            // keeps any later '=' in the value, and a repeated key keeps its last value.
            var values = query.TrimStart('?').Split('&')
                .Select(part => part.Split(new[] { '=' }, 2))
                .Where(pair => pair.Length == 2)
                .GroupBy(pair => pair[0])
                .ToDictionary(g => g.Key, g => Uri.UnescapeDataString(g.Last()[1]));
            // A missing key gives null, matching the null fields that ToQueryString leaves out.
            string Get(string key) => values.TryGetValue(key, out var value) ? value : null;

            return new NotificationResponseData
            {
                ProfilePath = Get("profilePath"),
                HandlerName = Get("handlerName"),
                ItemId = Get("itemId"),
                Action = Get("action"),
                ActionData = Get("actionData"),
                InputValue = Get("inputValue"),
            };
        }
    }
}
