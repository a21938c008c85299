using System;
using System.Collections.Generic;
using Microsoft.Kiota.Abstractions.Serialization;
namespace MailClient.Sync.Client.Generated.Models {
    /// <summary>
    /// Organization blocks to push. The wire member name is `organizations`; ScopeUpdateBagDto is the reusable schema name.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    public class SyncChangesRequest_organizations : IAdditionalDataHolder, IParsable {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::MailClient.Sync.Client.Generated.Models.SyncChangesRequest_organizations"/> and sets the default values.
        /// </summary>
        public SyncChangesRequest_organizations() {
            // The bag is keyed by organization id and has no fixed members, so AdditionalData
            // starts empty. Serialize writes it straight through, and an empty dictionary sends no
            // organization blocks.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="global::MailClient.Sync.Client.Generated.Models.SyncChangesRequest_organizations"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::MailClient.Sync.Client.Generated.Models.SyncChangesRequest_organizations CreateFromDiscriminatorValue(IParseNode parseNode) {
            // There is no discriminator, so an empty bag is returned and later filled from unknown
            // keys.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::MailClient.Sync.Client.Generated.Models.SyncChangesRequest_organizations();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary&lt;string, Action&lt;IParseNode&gt;&gt;</returns>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            // The map is empty on purpose. Every member of this object is an organization key and
            // falls through to AdditionalData, so values stay untyped objects rather than
            // ScopeUpdateRequest instances.
            return new Dictionary<string, Action<IParseNode>> {
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            // Entries are written exactly as stored. Callers must put values into AdditionalData
            // that the writer can serialize as scope blocks.
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
