using System;
using System.Collections.Generic;
using Microsoft.Kiota.Abstractions.Serialization;
namespace MailClient.Sync.Client.Generated.Models {
    /// <summary>
    /// Response envelope for POST /sync.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    public class SyncResponse : IParsable {
        /// <summary>The per-organization bag.</summary>
        public global::MailClient.Sync.Client.Generated.Models.SyncResponse_organizations? Organizations { get; set; }
        /// <summary>Response carrier for the user scope: folders, tags, sessions, user/contact keys, optional settings.</summary>
        public global::MailClient.Sync.Client.Generated.Models.SyncResponseFolder? User { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::MailClient.Sync.Client.Generated.Models.SyncResponse"/> and sets the default values.
        /// </summary>
        public SyncResponse() {
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="global::MailClient.Sync.Client.Generated.Models.SyncResponse"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::MailClient.Sync.Client.Generated.Models.SyncResponse CreateFromDiscriminatorValue(IParseNode parseNode) {
            // This response model has no discriminator, so the node is null-checked and an empty
            // instance returned.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::MailClient.Sync.Client.Generated.Models.SyncResponse();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary&lt;string, Action&lt;IParseNode&gt;&gt;</returns>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            // The user block is parsed as SyncResponseFolder. Either block stays null when
            // omitted, for example when the request left GlobalVersion out.
            return new Dictionary<string, Action<IParseNode>> {
                { "organizations", n => { Organizations = n.GetObjectValue<global::MailClient.Sync.Client.Generated.Models.SyncResponse_organizations>(global::MailClient.Sync.Client.Generated.Models.SyncResponse_organizations.CreateFromDiscriminatorValue); } },
                { "user", n => { User = n.GetObjectValue<global::MailClient.Sync.Client.Generated.Models.SyncResponseFolder>(global::MailClient.Sync.Client.Generated.Models.SyncResponseFolder.CreateFromDiscriminatorValue); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            // Both blocks are written through their own models, and null blocks are left to the
            // writer.
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteObjectValue<global::MailClient.Sync.Client.Generated.Models.SyncResponse_organizations>("organizations", Organizations);
            writer.WriteObjectValue<global::MailClient.Sync.Client.Generated.Models.SyncResponseFolder>("user", User);
        }
    }
}
