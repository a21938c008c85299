#pragma warning disable CS0618
using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
namespace Google.Apis.Kiota.Drive.Models {
    // One page of approvals. A null or empty NextPageToken marks the last page. A non-empty one is
    // passed to the next list request to continue.
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public class ApprovalList : IAdditionalDataHolder, IParsable {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>The list of approvals.</summary>
        public List<Approval> Items { get; set; }
        /// <summary>This is always drive#approvalList.</summary>
        public string Kind { get; set; }
        /// <summary>The token for continuing a previous list request on the next page. This field is empty on the last page.</summary>
        public string NextPageToken { get; set; }
        /// <summary>
        /// Instantiates a new approvalList and sets the default values.
        /// </summary>
        public ApprovalList() {
            // Kind is not defaulted here, even though its comment gives a fixed value. It stays
            // null until parsed or set.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="ApprovalList"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static ApprovalList CreateFromDiscriminatorValue(IParseNode parseNode) {
            // This always returns a plain ApprovalList for a non-null node.
            if(parseNode == default) throw new ArgumentNullException(nameof(parseNode));
            return new ApprovalList();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary<string, Action<IParseNode>></returns>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            // Each item is built through Approval's factory, so the read-only approval fields are
            // filled from the page data. An absent items field leaves Items null rather than
            // empty.
            return new Dictionary<string, Action<IParseNode>> {
                {"items", n => { Items = n.GetCollectionOfObjectValues<Approval>(Approval.CreateFromDiscriminatorValue)?.AsList(); } },
                {"kind", n => { Kind = n.GetStringValue(); } },
                {"nextPageToken", n => { NextPageToken = n.GetStringValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            // Throw before writing if the writer is missing.
            if (writer == null) {
                throw new ArgumentNullException(nameof(writer));
            }
            writer.WriteCollectionOfObjectValues<Approval>("items", Items);
            writer.WriteStringValue("kind", Kind);
            // The page token is written as a plain string. A null token is passed to the writer
            // unchanged.
            writer.WriteStringValue("nextPageToken", NextPageToken);
            // Unknown fields are written last.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
#pragma warning restore CS0618
