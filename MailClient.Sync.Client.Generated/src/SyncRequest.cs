using System;
using System.Collections.Generic;
using Microsoft.Kiota.Abstractions.Serialization;
namespace MailClient.Sync.Client.Generated.Models {
    /// <summary>
    /// Client pull-sync request. The response mirrors this shape. See docs/collection-entity-sync.md and docs/organizations-in-sync.md.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    public class SyncRequest : IParsable {
        /// <summary>Optional. When omitted, the full pull covers the requested scope(s). When set, narrows the pull to one type AND surfaces tuples whose dependencies extend that type. See docs/lazy-entity-download.md.</summary>
        public global::MailClient.Sync.Client.Generated.Models.EntityType? EntityFilter { get; set; }
        /// <summary>The Filters property</summary>
        public global::MailClient.Sync.Client.Generated.Models.SyncRequest_filters? Filters { get; set; }
        /// <summary>The user's state. Omitted = user doesn't participate.</summary>
        public int? GlobalVersion { get; set; }
        /// <summary>The reconciliation safety net: when true, the server returns every organization the user is currently a member of plus all Organization non-membership tuples, so the client can repair divergence. The lean org path (claims + per-org Organization tuples, see lastKnownOrganizationsGlobalVersions) is the happy path; this is the catch-all, deliberately off the lean return. Checked independently of the lean path. Default false keeps a normal poll lean.</summary>
        public bool? IncludeOrganizationsData { get; set; }
        /// <summary>Per-org local state, keyed by org id. The response includes every org currently in sync-db AND every org the request mentions; orgs with matching GVs come back as cache-hit. Authorization-less ids are silently dropped.</summary>
        public global::MailClient.Sync.Client.Generated.Models.SyncRequest_lastKnownOrganizationsGlobalVersions? LastKnownOrganizationsGlobalVersions { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::MailClient.Sync.Client.Generated.Models.SyncRequest"/> and sets the default values.
        /// </summary>
        public SyncRequest() {
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="global::MailClient.Sync.Client.Generated.Models.SyncRequest"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::MailClient.Sync.Client.Generated.Models.SyncRequest CreateFromDiscriminatorValue(IParseNode parseNode) {
            // This pull request model has no discriminator, so the node is null-checked and then
            // unused.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::MailClient.Sync.Client.Generated.Models.SyncRequest();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary&lt;string, Action&lt;IParseNode&gt;&gt;</returns>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            // GlobalVersion is read as an int. A null value leaves the user scope out of the pull.
            // EntityFilter is an enum: a value that cannot be mapped to EntityType leaves it null,
            // which here means a full pull.
            return new Dictionary<string, Action<IParseNode>> {
                { "entityFilter", n => { EntityFilter = n.GetEnumValue<global::MailClient.Sync.Client.Generated.Models.EntityType>(); } },
                { "filters", n => { Filters = n.GetObjectValue<global::MailClient.Sync.Client.Generated.Models.SyncRequest_filters>(global::MailClient.Sync.Client.Generated.Models.SyncRequest_filters.CreateFromDiscriminatorValue); } },
                { "globalVersion", n => { GlobalVersion = n.GetIntValue(); } },
                { "includeOrganizationsData", n => { IncludeOrganizationsData = n.GetBoolValue(); } },
                { "lastKnownOrganizationsGlobalVersions", n => { LastKnownOrganizationsGlobalVersions = n.GetObjectValue<global::MailClient.Sync.Client.Generated.Models.SyncRequest_lastKnownOrganizationsGlobalVersions>(global::MailClient.Sync.Client.Generated.Models.SyncRequest_lastKnownOrganizationsGlobalVersions.CreateFromDiscriminatorValue); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            // Null members are left to the writer, so an unset GlobalVersion or EntityFilter keeps
            // its "omitted" meaning rather than being sent as a default.
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteEnumValue<global::MailClient.Sync.Client.Generated.Models.EntityType>("entityFilter", EntityFilter);
            writer.WriteObjectValue<global::MailClient.Sync.Client.Generated.Models.SyncRequest_filters>("filters", Filters);
            writer.WriteIntValue("globalVersion", GlobalVersion);
            // A null IncludeOrganizationsData is treated as false by the server, keeping the poll
            // lean. Set it to true only for a reconciliation pass.
            writer.WriteBoolValue("includeOrganizationsData", IncludeOrganizationsData);
            // Org ids the user cannot access are dropped by the server without error, so a missing
            // org in the response is not a failure signal.
            writer.WriteObjectValue<global::MailClient.Sync.Client.Generated.Models.SyncRequest_lastKnownOrganizationsGlobalVersions>("lastKnownOrganizationsGlobalVersions", LastKnownOrganizationsGlobalVersions);
        }
    }
}
