#pragma warning disable CS0618
using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
namespace Google.Apis.Kiota.Drive.Models {
    // Model for an approval on a file. CompleteTime, CreateTime, ModifyTime and Status have
    // private setters. They can only be filled by parsing and are never written by Serialize.
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public class Approval : IAdditionalDataHolder, IParsable {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>The ID of the approval.</summary>
        public string ApprovalId { get; set; }
        /// <summary>The time when the status transitions to completed.</summary>
        public string CompleteTime { get; private set; }
        /// <summary>The time when the approval was created, formatted as an RFC 3339 timestamp.</summary>
        public string CreateTime { get; private set; }
        /// <summary>The time when the approval is due, formatted as an RFC 3339 timestamp.</summary>
        public string DueTime { get; set; }
        /// <summary>
        /// Parsed as a nested User object and written back the same way. It stays null when the
        /// field is absent.
        /// </summary>
        public User Initiator { get; set; }
        /// <summary>The type of the resource.</summary>
        public string Kind { get; set; }
        /// <summary>The time when the approval was last modified due to a response being changed, a reviewer being added or removed, or when any other property is changed (e.g. due time), formatted as an RFC 3339 timestamp.</summary>
        public string ModifyTime { get; private set; }
        /// <summary>The list of reviewer responses on the approval.</summary>
        public List<ReviewerResponse> ReviewerResponses { get; set; }
        /// <summary>The current status of the approval</summary>
        public Approval_status? Status { get; private set; }
        /// <summary>The file that the approval is on.</summary>
        public string TargetFileId { get; set; }
        /// <summary>
        /// Instantiates a new approval and sets the default values.
        /// </summary>
        public Approval() {
            // There is no Kind default here, unlike App, so Kind stays null until it is parsed or
            // set.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="Approval"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static Approval CreateFromDiscriminatorValue(IParseNode parseNode) {
            // This always returns a plain Approval. The only check rejects a null node.
            if(parseNode == default) throw new ArgumentNullException(nameof(parseNode));
            return new Approval();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary<string, Action<IParseNode>></returns>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            // The private-set fields can be assigned here because the lambdas run inside the
            // class. Time values stay as strings and are not parsed into dates. Status goes
            // through the enum parser.
            return new Dictionary<string, Action<IParseNode>> {
                {"approvalId", n => { ApprovalId = n.GetStringValue(); } },
                {"completeTime", n => { CompleteTime = n.GetStringValue(); } },
                {"createTime", n => { CreateTime = n.GetStringValue(); } },
                {"dueTime", n => { DueTime = n.GetStringValue(); } },
                {"initiator", n => { Initiator = n.GetObjectValue<User>(User.CreateFromDiscriminatorValue); } },
                {"kind", n => { Kind = n.GetStringValue(); } },
                {"modifyTime", n => { ModifyTime = n.GetStringValue(); } },
                {"reviewerResponses", n => { ReviewerResponses = n.GetCollectionOfObjectValues<ReviewerResponse>(ReviewerResponse.CreateFromDiscriminatorValue)?.AsList(); } },
                {"status", n => { Status = n.GetEnumValue<Approval_status>(); } },
                {"targetFileId", n => { TargetFileId = n.GetStringValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            // Reject a null writer before anything is emitted.
            if (writer == null) {
                throw new ArgumentNullException(nameof(writer));
            }
            // Only fields the client may set are written. The read-only times and Status are left
            // out, so a parsed approval serialized again loses them unless they arrive through
            // AdditionalData.
            writer.WriteStringValue("approvalId", ApprovalId);
            writer.WriteStringValue("dueTime", DueTime);
            writer.WriteObjectValue<User>("initiator", Initiator);
            writer.WriteStringValue("kind", Kind);
            writer.WriteCollectionOfObjectValues<ReviewerResponse>("reviewerResponses", ReviewerResponses);
            writer.WriteStringValue("targetFileId", TargetFileId);
            // Unknown fields are appended after the known ones.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
#pragma warning restore CS0618
