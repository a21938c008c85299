using System;
using System.IO;
using Google.Apis.Kiota.Calendar.Models;
using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Serialization;
using Microsoft.Kiota.Serialization.Json;

namespace Examples
{
    /// <summary>
    /// Reads a Google Calendar list (the file named by the first argument, or
    /// data/calendar-list.json), shows its calendars and writes one back with a name of the
    /// user's own, as the service takes it.
    /// </summary>
    internal static class CalendarExample
    {
        public static void Run(string[] args)
        {
            CalendarList list = ReadModel(args, "calendar-list.json", CalendarList.CreateFromDiscriminatorValue);
            foreach (CalendarListEntry entry in list.Items)
                Console.WriteLine(entry.Id + ": " + entry.Summary + ", " + entry.AccessRole + (entry.Primary == true ? ", primary" : "") + ", " + (entry.DefaultReminders?.Count ?? 0) + " default reminder(s)");
            Console.WriteLine("next sync token: " + list.NextSyncToken);

            CalendarListEntry first = list.Items[0];
            first.SummaryOverride = "My " + first.Summary;
            Console.WriteLine("written back: " + KiotaJsonSerializer.SerializeAsString(first));
        }

        /// <summary>
        /// Reads a model from the file named by the first argument, or from the sample file of
        /// that name in data/.
        /// </summary>
        internal static T ReadModel<T>(string[] args, string sample, ParsableFactory<T> factory) where T : IParsable
        {
            RegisterJson();
            using (FileStream file = File.OpenRead(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", sample)))
                return KiotaJsonSerializer.DeserializeAsync(file, factory).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Kiota's JSON reading and writing, which a part without a client class of its own
        /// does not register.
        /// </summary>
        internal static void RegisterJson()
        {
            ApiClientBuilder.RegisterDefaultSerializer<JsonSerializationWriterFactory>();
            ApiClientBuilder.RegisterDefaultDeserializer<JsonParseNodeFactory>();
        }
    }
}
