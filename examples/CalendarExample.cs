using System;
using System.IO;
using Google.Apis.Kiota.Calendar.Models;
using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Serialization;
using Microsoft.Kiota.Serialization.Json;

namespace Examples
{
    /// <summary>
    /// 008: reads a Google Calendar list (the file named by the first argument, or
    /// data/calendar-list.json), shows its calendars and writes one back with a name of the
    /// user's own, as the service takes it.
    /// </summary>
    internal static class CalendarExample
    {
        public static void Run(string[] args)
        {
            ApiClientBuilder.RegisterDefaultSerializer<JsonSerializationWriterFactory>();
            ApiClientBuilder.RegisterDefaultDeserializer<JsonParseNodeFactory>();
            CalendarList list;
            using (FileStream file = File.OpenRead(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "calendar-list.json")))
                list = KiotaJsonSerializer.DeserializeAsync(file, CalendarList.CreateFromDiscriminatorValue).GetAwaiter().GetResult();
            foreach (CalendarListEntry entry in list.Items)
                Console.WriteLine(entry.Id + ": " + entry.Summary + ", " + entry.AccessRole + (entry.Primary == true ? ", primary" : "") + ", " + (entry.DefaultReminders?.Count ?? 0) + " default reminder(s)");
            Console.WriteLine("next sync token: " + list.NextSyncToken);

            CalendarListEntry first = list.Items[0];
            first.SummaryOverride = "My " + first.Summary;
            Console.WriteLine("written back: " + KiotaJsonSerializer.SerializeAsString(first));
        }
    }
}
