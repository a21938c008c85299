using System;
using System.IO;
using MailClient.Sync.Client.Generated.Models;
using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Serialization;
using Microsoft.Kiota.Serialization.Json;

namespace Examples
{
    /// <summary>
    /// 014: reads the sync service's answer for one scope (the file named by the first argument,
    /// or data/scope-sync-result.json), shows what it accepted, refused and changed, and writes
    /// the request for the next round from its version.
    /// </summary>
    internal static class SyncModelsExample
    {
        public static void Run(string[] args)
        {
            ApiClientBuilder.RegisterDefaultSerializer<JsonSerializationWriterFactory>();
            ApiClientBuilder.RegisterDefaultDeserializer<JsonParseNodeFactory>();
            ScopeSyncResult result;
            using (FileStream file = File.OpenRead(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "scope-sync-result.json")))
                result = KiotaJsonSerializer.DeserializeAsync(file, ScopeSyncResult.CreateFromDiscriminatorValue).GetAwaiter().GetResult();
            Console.WriteLine("version " + result.GlobalVersion + (result.More == true ? ", more to come" : ""));
            foreach (EntityChangeConfirmation accepted in result.Accepted)
                Console.WriteLine("accepted: " + accepted.AdditionalData["id"]);
            foreach (ConflictRecord conflict in result.Conflicts)
                Console.WriteLine("conflict: " + conflict.AdditionalData["id"]);
            foreach (ChangedItem item in result.Items)
                Console.WriteLine("changed: " + KiotaJsonSerializer.SerializeAsString(item));

            SyncRequest next = new SyncRequest { GlobalVersion = (int?)result.GlobalVersion, IncludeOrganizationsData = true };
            Console.WriteLine("next request: " + KiotaJsonSerializer.SerializeAsString(next));
        }
    }
}
