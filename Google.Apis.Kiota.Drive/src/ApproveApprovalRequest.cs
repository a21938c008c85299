#pragma warning disable CS0618
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
namespace Google.Apis.Kiota.Drive.Models {
    // Request body for approving an approval. Its only known field is Message, and anything else
    // travels through AdditionalData.
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public class ApproveApprovalRequest : IAdditionalDataHolder, IParsable {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>The message to include with the reviewer response.</summary>
        public string Message { get; set; }
        /// <summary>
        /// Instantiates a new approveApprovalRequest and sets the default values.
        /// </summary>
        public ApproveApprovalRequest() {
            // AdditionalData must exist, so extra fields can be attached before sending or
            // collected while parsing.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="ApproveApprovalRequest"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static ApproveApprovalRequest CreateFromDiscriminatorValue(IParseNode parseNode) {
            // This always returns a plain ApproveApprovalRequest. A null node is rejected.
            if(parseNode == default) throw new ArgumentNullException(nameof(parseNode));
            return new ApproveApprovalRequest();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary<string, Action<IParseNode>></returns>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            // Only "message" is mapped. Any other incoming field lands in AdditionalData.
            return new Dictionary<string, Action<IParseNode>> {
                {"message", n => { Message = n.GetStringValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            // Reject a null writer before any output.
            if (writer == null) {
                throw new ArgumentNullException(nameof(writer));
            }
            // Message is handed to the writer even when it is null. Extra fields are written after
            // it.
            writer.WriteStringValue("message", Message);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
#pragma warning restore CS0618
