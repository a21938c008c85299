#pragma warning disable CS0618
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
namespace Google.Apis.Kiota.Drive.Models {
    // Request body for cancelling an approval. It has the same shape as the approve request: a
    // Message plus any extra fields kept in AdditionalData.
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public class CancelApprovalRequest : IAdditionalDataHolder, IParsable {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>The message to include with the reviewer response.</summary>
        public string Message { get; set; }
        /// <summary>
        /// Instantiates a new cancelApprovalRequest and sets the default values.
        /// </summary>
        public CancelApprovalRequest() {
            // AdditionalData must be non-null, so parsing and callers can add fields to it.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="CancelApprovalRequest"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static CancelApprovalRequest CreateFromDiscriminatorValue(IParseNode parseNode) {
            // This always returns a plain CancelApprovalRequest. A null node is rejected.
            if(parseNode == default) throw new ArgumentNullException(nameof(parseNode));
            return new CancelApprovalRequest();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary<string, Action<IParseNode>></returns>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            // Only "message" is mapped. Anything else read from JSON goes to AdditionalData.
            return new Dictionary<string, Action<IParseNode>> {
                {"message", n => { Message = n.GetStringValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            // Fail before writing if the writer is null.
            if (writer == null) {
                throw new ArgumentNullException(nameof(writer));
            }
            // Message is written first and the extra fields after it. A null Message is passed to
            // the writer as is.
            writer.WriteStringValue("message", Message);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
#pragma warning restore CS0618
