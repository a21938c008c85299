using System;
using System.Collections.Generic;
using Microsoft.Kiota.Abstractions.Serialization;
namespace MailClient.Sync.Client.Generated.Models {
    /// <summary>
    /// Per-org local state, keyed by org id. The response includes every org currently in sync-db AND every org the request mentions; orgs with matching GVs come back as cache-hit. Authorization-less ids are silently dropped.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    public class SyncRequest_lastKnownOrganizationsGlobalVersions : IAdditionalDataHolder, IParsable {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::MailClient.Sync.Client.Generated.Models.SyncRequest_lastKnownOrganizationsGlobalVersions"/> and sets the default values.
        /// </summary>
        public SyncRequest_lastKnownOrganizationsGlobalVersions() {
            // The dictionary is keyed by organization id, with the last known global version as
            // each value. Starting empty means no org state is sent, and the server then returns
            // only the orgs it knows for the user.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="global::MailClient.Sync.Client.Generated.Models.SyncRequest_lastKnownOrganizationsGlobalVersions"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::MailClient.Sync.Client.Generated.Models.SyncRequest_lastKnownOrganizationsGlobalVersions CreateFromDiscriminatorValue(IParseNode parseNode) {
            // There is no discriminator, so an empty map is returned.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::MailClient.Sync.Client.Generated.Models.SyncRequest_lastKnownOrganizationsGlobalVersions();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary&lt;string, Action&lt;IParseNode&gt;&gt;</returns>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            // The empty map is intended. Org ids are dynamic keys, so all of them end up in
            // AdditionalData.
            return new Dictionary<string, Action<IParseNode>> {
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            // Values are written untyped, so store numbers the server can read as global versions.
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
