using System;
using MailClient.Sync.Client.Generated.Models;
using Microsoft.Kiota.Abstractions.Serialization;

namespace Examples
{
    /// <summary>
    /// Reads the sync service's answer for one scope (the file named by the first argument,
    /// or data/scope-sync-result.json), shows what it accepted, refused and changed, and writes
    /// the request for the next round from its version.
    /// </summary>
    internal static class SyncModelsExample
    {
        public static void Run(string[] args)
        {
            ScopeSyncResult result = CalendarExample.ReadModel(args, "scope-sync-result.json", ScopeSyncResult.CreateFromDiscriminatorValue);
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
