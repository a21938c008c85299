using System.Runtime.Serialization;
namespace MailClient.Sync.Client.Generated.Models {
    /// <summary>The kind of entity a pull is restricted to.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public enum EntityType
    #pragma warning restore CS1591
    {
        // No file of the sync client names the entity kinds, so no member is declared yet: an
        // entityFilter read into SyncRequest parses to null, which SyncRequest treats as a full pull.
    }
}
