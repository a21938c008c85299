using System;
using System.Collections.Generic;
using Microsoft.Kiota.Abstractions.Serialization;
namespace MailClient.Sync.Client.Generated.Models {
    /// <summary>
    /// Request body for POST /sync/changes. The user block carries user-scope entities AND the two user.protectedKeys entities (user.encryptionKeys, user.signingKeys). Each organization block carries org-side membership keys (organization.encryptionKey, organization.signingKey) and org-scoped members.external pushes. The wire property name for the user block is `user`; ScopeUpdateRequestDto is the reusable schema name. Symmetric to ScopeSyncResult on the response side.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    public class SyncChangesRequest : IParsable {
        /// <summary>Client-identifying metadata (platform, app version, OS, device label, fingerprint). Rides one level up from the per-scope pushes so exactly one ActivityLog row records the request, with per-scope outcomes nested as OutcomeResult children.</summary>
        public global::MailClient.Sync.Client.Generated.Models.ClientActivityLog? Client { get; set; }
        /// <summary>Organization blocks to push. The wire member name is `organizations`; ScopeUpdateBagDto is the reusable schema name.</summary>
        public global::MailClient.Sync.Client.Generated.Models.SyncChangesRequest_organizations? Organizations { get; set; }
        /// <summary>The SettingsFilter property</summary>
        public global::MailClient.Sync.Client.Generated.Models.LabelFilter? SettingsFilter { get; set; }
        /// <summary>One scope's push payload, shared by the user block and each org block. Matches POST /changes' ScopeUpdateRequest.</summary>
        public global::MailClient.Sync.Client.Generated.Models.ScopeUpdateRequest? User { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::MailClient.Sync.Client.Generated.Models.SyncChangesRequest"/> and sets the default values.
        /// </summary>
        public SyncChangesRequest() {
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="global::MailClient.Sync.Client.Generated.Models.SyncChangesRequest"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::MailClient.Sync.Client.Generated.Models.SyncChangesRequest CreateFromDiscriminatorValue(IParseNode parseNode) {
            // The node is null-checked and otherwise unused. One request type covers both the user
            // block and the org bag.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::MailClient.Sync.Client.Generated.Models.SyncChangesRequest();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary&lt;string, Action&lt;IParseNode&gt;&gt;</returns>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            // The organization bag is parsed into SyncChangesRequest_organizations, whose per-org
            // entries all land in AdditionalData because that type declares no fields. A missing
            // block leaves its property null.
            return new Dictionary<string, Action<IParseNode>> {
                { "client", n => { Client = n.GetObjectValue<global::MailClient.Sync.Client.Generated.Models.ClientActivityLog>(global::MailClient.Sync.Client.Generated.Models.ClientActivityLog.CreateFromDiscriminatorValue); } },
                { "organizations", n => { Organizations = n.GetObjectValue<global::MailClient.Sync.Client.Generated.Models.SyncChangesRequest_organizations>(global::MailClient.Sync.Client.Generated.Models.SyncChangesRequest_organizations.CreateFromDiscriminatorValue); } },
                { "settingsFilter", n => { SettingsFilter = n.GetObjectValue<global::MailClient.Sync.Client.Generated.Models.LabelFilter>(global::MailClient.Sync.Client.Generated.Models.LabelFilter.CreateFromDiscriminatorValue); } },
                { "user", n => { User = n.GetObjectValue<global::MailClient.Sync.Client.Generated.Models.ScopeUpdateRequest>(global::MailClient.Sync.Client.Generated.Models.ScopeUpdateRequest.CreateFromDiscriminatorValue); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            // Client metadata sits beside the scopes rather than inside each one, so there is a
            // single activity record per request and not one per scope.
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteObjectValue<global::MailClient.Sync.Client.Generated.Models.ClientActivityLog>("client", Client);
            writer.WriteObjectValue<global::MailClient.Sync.Client.Generated.Models.SyncChangesRequest_organizations>("organizations", Organizations);
            writer.WriteObjectValue<global::MailClient.Sync.Client.Generated.Models.LabelFilter>("settingsFilter", SettingsFilter);
            // The user scope goes under the wire name "user". Leaving User null omits user-scope
            // pushes from the request entirely.
            writer.WriteObjectValue<global::MailClient.Sync.Client.Generated.Models.ScopeUpdateRequest>("user", User);
        }
    }
}
