using System;
using System.Collections.Generic;
using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
namespace MailClient.Sync.Client.Generated.Models {
    /// <summary>
    /// Per-scope (user / org) push response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    public class ScopeSyncResult : IParsable {
        /// <summary>The Accepted property</summary>
        public List<global::MailClient.Sync.Client.Generated.Models.EntityChangeConfirmation>? Accepted { get; set; }
        /// <summary>The Conflicts property</summary>
        public List<global::MailClient.Sync.Client.Generated.Models.ConflictRecord>? Conflicts { get; set; }
        /// <summary>The scope's current Gv.</summary>
        public long? GlobalVersion { get; set; }
        /// <summary>The Items property</summary>
        public List<global::MailClient.Sync.Client.Generated.Models.ChangedItem>? Items { get; set; }
        /// <summary>True iff the server returned the most criteria tuples it is willing to loop within a single response.</summary>
        public bool? More { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::MailClient.Sync.Client.Generated.Models.ScopeSyncResult"/> and sets the default values.
        /// </summary>
        public ScopeSyncResult() {
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="global::MailClient.Sync.Client.Generated.Models.ScopeSyncResult"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::MailClient.Sync.Client.Generated.Models.ScopeSyncResult CreateFromDiscriminatorValue(IParseNode parseNode) {
            // This response model has no discriminator, so parsing always starts from an empty
            // instance.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::MailClient.Sync.Client.Generated.Models.ScopeSyncResult();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary&lt;string, Action&lt;IParseNode&gt;&gt;</returns>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            // Each list stays null when its member is absent, not empty. Treat null and an empty
            // list alike when reading accepted, conflicts or items. GlobalVersion is read as a
            // long here, so values beyond the int range survive parsing.
            return new Dictionary<string, Action<IParseNode>> {
                { "accepted", n => { Accepted = n.GetCollectionOfObjectValues<global::MailClient.Sync.Client.Generated.Models.EntityChangeConfirmation>(global::MailClient.Sync.Client.Generated.Models.EntityChangeConfirmation.CreateFromDiscriminatorValue)?.AsList(); } },
                { "conflicts", n => { Conflicts = n.GetCollectionOfObjectValues<global::MailClient.Sync.Client.Generated.Models.ConflictRecord>(global::MailClient.Sync.Client.Generated.Models.ConflictRecord.CreateFromDiscriminatorValue)?.AsList(); } },
                { "globalVersion", n => { GlobalVersion = n.GetLongValue(); } },
                { "items", n => { Items = n.GetCollectionOfObjectValues<global::MailClient.Sync.Client.Generated.Models.ChangedItem>(global::MailClient.Sync.Client.Generated.Models.ChangedItem.CreateFromDiscriminatorValue)?.AsList(); } },
                { "more", n => { More = n.GetBoolValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            // Write order is alphabetical by wire name and does not affect meaning.
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteCollectionOfObjectValues("accepted", Accepted);
            writer.WriteCollectionOfObjectValues("conflicts", Conflicts);
            writer.WriteLongValue("globalVersion", GlobalVersion);
            writer.WriteCollectionOfObjectValues("items", Items);
            // More is true when the server stopped at its per-response cap. The caller should pull
            // again from GlobalVersion to get the rest, rather than treat items as complete.
            writer.WriteBoolValue("more", More);
        }
    }
}
