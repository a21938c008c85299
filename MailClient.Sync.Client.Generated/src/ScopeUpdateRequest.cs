using System;
using System.Collections.Generic;
using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
namespace MailClient.Sync.Client.Generated.Models {
    /// <summary>
    /// One scope's push payload, shared by the user block and each org block. Matches POST /changes' ScopeUpdateRequest.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    public class ScopeUpdateRequest : IParsable {
        /// <summary>The GVs the client's local state already extends. Optional; when present the server enforces it for this scope and flags stale-GV updates as GvBehind.</summary>
        public int? BaseGlobalVersion { get; set; }
        /// <summary>The Updates property</summary>
        public List<global::MailClient.Sync.Client.Generated.Models.UpdateCommand>? Updates { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::MailClient.Sync.Client.Generated.Models.ScopeUpdateRequest"/> and sets the default values.
        /// </summary>
        public ScopeUpdateRequest() {
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="global::MailClient.Sync.Client.Generated.Models.ScopeUpdateRequest"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::MailClient.Sync.Client.Generated.Models.ScopeUpdateRequest CreateFromDiscriminatorValue(IParseNode parseNode) {
            // This request model has no discriminator, so the node is only null-checked before an
            // empty instance is returned.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::MailClient.Sync.Client.Generated.Models.ScopeUpdateRequest();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary&lt;string, Action&lt;IParseNode&gt;&gt;</returns>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            // BaseGlobalVersion is read as an int. A null value means the member was omitted,
            // which the property summary says disables the server's stale-version check for this
            // scope.
            return new Dictionary<string, Action<IParseNode>> {
                { "baseGlobalVersion", n => { BaseGlobalVersion = n.GetIntValue(); } },
                { "updates", n => { Updates = n.GetCollectionOfObjectValues<global::MailClient.Sync.Client.Generated.Models.UpdateCommand>(global::MailClient.Sync.Client.Generated.Models.UpdateCommand.CreateFromDiscriminatorValue)?.AsList(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            // Omitting baseGlobalVersion opts this scope out of GvBehind detection, so leave it
            // null only when that is intended.
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteIntValue("baseGlobalVersion", BaseGlobalVersion);
            // Updates are written in list order.
            writer.WriteCollectionOfObjectValues("updates", Updates);
        }
    }
}
