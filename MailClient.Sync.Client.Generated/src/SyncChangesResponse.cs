using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
namespace MailClient.Sync.Client.Generated.Models {
    /// <summary>
    /// 200 OK: per-scope sync results. The wire property names preserve the request's `user` and `organizations` member names; ScopeSyncResultBagDto is the reusable schema name. The user block is nullable: the server omits it when the input user PushCommand was rejected at the envelope level (so the client gets a single envelope-level error rather than a per-scope one).
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    public class SyncChangesResponse : ApiException, IParsable {
        /// <inheritdoc />
        public override string Message { get => base.Message; }
        /// <summary>The per-org push result bag. The wire member name is `organizations`; ScopeSyncResultBagDto is the reusable schema name.</summary>
        public global::MailClient.Sync.Client.Generated.Models.SyncChangesResponse_organizations? Organizations { get; set; }
        /// <summary>Per-scope (user / org) push response.</summary>
        public global::MailClient.Sync.Client.Generated.Models.ScopeSyncResult? User { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::MailClient.Sync.Client.Generated.Models.SyncChangesResponse"/> and sets the default values.
        /// </summary>
        public SyncChangesResponse() {
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="global::MailClient.Sync.Client.Generated.Models.SyncChangesResponse"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::MailClient.Sync.Client.Generated.Models.SyncChangesResponse CreateFromDiscriminatorValue(IParseNode parseNode) {
            // The node is only null-checked, and an empty response is always built. Because the
            // class derives from ApiException, it can also be raised as an error, not only
            // returned.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::MailClient.Sync.Client.Generated.Models.SyncChangesResponse();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary&lt;string, Action&lt;IParseNode&gt;&gt;</returns>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            // Either block may be absent. A null User means the user push was rejected at the
            // envelope level, not that it produced no changes.
            return new Dictionary<string, Action<IParseNode>> {
                { "organizations", n => { Organizations = n.GetObjectValue<global::MailClient.Sync.Client.Generated.Models.SyncChangesResponse_organizations>(global::MailClient.Sync.Client.Generated.Models.SyncChangesResponse_organizations.CreateFromDiscriminatorValue); } },
                { "user", n => { User = n.GetObjectValue<global::MailClient.Sync.Client.Generated.Models.ScopeSyncResult>(global::MailClient.Sync.Client.Generated.Models.ScopeSyncResult.CreateFromDiscriminatorValue); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            // Only the two scope blocks are written. Message and the other exception state are not
            // sent over the wire.
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteObjectValue<global::MailClient.Sync.Client.Generated.Models.SyncChangesResponse_organizations>("organizations", Organizations);
            writer.WriteObjectValue<global::MailClient.Sync.Client.Generated.Models.ScopeSyncResult>("user", User);
        }
    }
}
